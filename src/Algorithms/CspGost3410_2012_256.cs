/*
 * Wraps a CryptoProvider as an AsymmetricAlgorithm that signs and verifies a precomputed GOST
 * 34.11-2012 256-bit hash. The provider comes either from CspParameters at construction or from
 * ImportCspBlob, which swaps in a verify-only context holding an imported public key. The int
 * constructor opens nothing, so one of these must happen before signing or verifying. Each sign or
 * verify call creates a short-lived hash object on the provider, loads the caller's hash value
 * into it and passes it to the provider.
 */
using System.Security.Cryptography;
using ZalroRio.Helpers;
using ZalroRio.WinAPI;
using ZalroRio.WinAPI.Handles;

namespace ZalroRio.Algorithms
{
    public class CspGost3410_2012_256 : AsymmetricAlgorithm
    {
        private readonly int _cspTypeId;
        private CryptoProvider _csp;

        /// <summary>
        /// Opens no provider. _csp stays null until ImportCspBlob runs, and both the signing and
        /// the verifying method need it.
        /// </summary>
        public CspGost3410_2012_256(int cspTypeId)
        {
            _cspTypeId = cspTypeId;
            KeySizeValue = 512;
        }

        public CspGost3410_2012_256(CspParameters cspParameters)
        {
            _cspTypeId = cspParameters.ProviderType;
            KeySizeValue = 512;
            // With no container name and NoFlags, CryptoProvider.Open acquires a verify-only
            // context, which holds no container keys.
            _csp = CryptoProvider.Open(cspParameters);
        }

        public int CspTypeId
        {
            get
            {
                return _cspTypeId;
            }
        }

        /// <summary>
        /// Replaces the provider with a verify-only one that holds the imported public key blob;
        /// any earlier provider is disposed first.
        /// </summary>
        public void ImportCspBlob(byte[] rawData)
        {
            _csp?.Dispose();
            _csp = CryptoProvider.Open(rawData, _cspTypeId);
        }

        public void PreloadContainer()
        {
            _csp.LoadContainerKeys();
        }

        public byte[] SignDataGost3411_2012_256HashValue(byte[] hashValue)
        {
            // The finished digest is placed into the hash object through SetHashValue, so
            // hashValue must already be the hash; no data is hashed here. The using block disposes
            // the hash object after signing.
            using (CryptoProviderHash hash = _csp.CreateHash(CryptoProviderAlg.HashGost3411_2012_256))
            {
                hash.SetHashValue(hashValue);
                return _csp.SignHash(hash);
            }
        }

        public bool VerifyGost3411_2012_256HashSignature(byte[] hashValue, byte[] signature)
        {
            // Returns false only when the provider rejects the signature as bad. Other failures
            // throw CryptoProviderException, and so does a provider without an imported public
            // key.
            using (CryptoProviderHash hash = _csp.CreateHash(CryptoProviderAlg.HashGost3411_2012_256))
            {
                hash.SetHashValue(hashValue);
                return _csp.VerifyHash(hash, signature);
            }
        }


        #region Implementation of AsymmetricAlgorithm

        public override void FromXmlString(string xmlString)
        {
        }

        public override string ToXmlString(bool includePrivateParameters)
        {
            return null;
        }

        public override string SignatureAlgorithm
        {
            get
            {
                return null;
            }
        }

        public override string KeyExchangeAlgorithm
        {
            get { return null; }
        }


        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                // Clearing _csp makes a second Dispose do nothing.
                if (_csp != null)
                {
                    _csp.Dispose();
                    _csp = null;
                }
            }
        }
        #endregion
    }
}
