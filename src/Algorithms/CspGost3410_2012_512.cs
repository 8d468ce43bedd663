/*
 * Wraps a CryptoProvider as an AsymmetricAlgorithm that signs and verifies hash values computed
 * elsewhere, labelled CryptoProviderAlg.HashGost3411_2012_512. The provider comes either from the
 * CspParameters constructor or from a key blob given to ImportCspBlob, which reuses the provider
 * type stored at construction. PreloadContainer and both hash methods all work through that one
 * provider, so one of these two paths must run first. Dispose releases the provider.
 */
using System;
using System.Security.Cryptography;
using ZalroRio.WinAPI;

namespace ZalroRio.Algorithms
{
    public class CspGost3410_2012_512 : AsymmetricAlgorithm
    {
        private readonly int _cspTypeId;

        private CryptoProvider _csp;

        /// <summary>
        /// Opens no provider here. Only the type id is kept, for a later ImportCspBlob call.
        /// </summary>
        public CspGost3410_2012_512(int cspTypeId)
        {
            _cspTypeId = cspTypeId;
            KeySizeValue = 1024;

        }

        public CspGost3410_2012_512(CspParameters cspParameters)
        {
            _cspTypeId = cspParameters.ProviderType;
            KeySizeValue = 1024;
            _csp = CryptoProvider.Open(cspParameters);
        }

	    public int CspTypeId
	    {
	        get { return _cspTypeId; }
	    }

	    public void ImportCspBlob(byte[] rawData)
        {
            // Replaces any provider opened earlier, which is disposed first.
            _csp?.Dispose();
            // The blob is opened with the type captured at construction. For the CspParameters
            // constructor that is cspParameters.ProviderType.
            _csp = CryptoProvider.Open(rawData, _cspTypeId);
        }

	    public void PreloadContainer()
        {
            _csp.LoadContainerKeys();
        }

	    public byte[] SignDataGost3411_2012_512HashValue(byte[] hashValue)
        {
            // The hash object only carries the caller's value, because SetHashValue sets its
            // contents directly and no data is hashed here. The using block frees it once the
            // signature is produced.
            using (var hash = _csp.CreateHash(CryptoProviderAlg.HashGost3411_2012_512))
            {
                hash.SetHashValue(hashValue);
                return _csp.SignHash(hash);
            }
        }

        public bool VerifyGost3411_2012_512HashSignature(byte[] hashValue, byte[] signature)
        {
            using (var hash = _csp.CreateHash(CryptoProviderAlg.HashGost3411_2012_512))
            {
                hash.SetHashValue(hashValue);
                return _csp.VerifyHash(hash, signature);
            }
        }

        public override void FromXmlString(string xmlString)
        {
        }

        public override string ToXmlString(bool includePrivateParameters)
        {
            return null;
        }

        public override string SignatureAlgorithm
        {
            get { return null; }
        }

        public override string KeyExchangeAlgorithm
        {
            get { throw new NotSupportedException(); }
        }

        protected override void Dispose(bool disposing)
        {
            // Clearing _csp after disposal turns any later Dispose call into a no-op.
            if (disposing && _csp != null)
            {
                _csp.Dispose();
                _csp = null;
            }
        }
    }
}
