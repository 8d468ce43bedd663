/*
 * Wraps a native crypto provider context as an AsymmetricAlgorithm that signs and verifies
 * ready-made GOST R 34.11-94 hash values. The context comes from CspParameters at construction or
 * from a key blob through ImportCspBlob. The int constructor opens none, so one of those must come
 * before signing, verifying or PreloadContainer.
 */
using System;
using System.Security.Cryptography;
using Org.BouncyCastle.Crypto;
using Org.BouncyCastle.Crypto.Generators;
using Org.BouncyCastle.Math;
using Org.BouncyCastle.Security;
using ZalroRio.WinAPI;

namespace ZalroRio.Algorithms
{
    public class CspGost3410 : AsymmetricAlgorithm
    {
        private readonly int _cspTypeId;
        private CryptoProvider _csp;

        /// <summary>
        /// Stores only the provider type and opens no context until ImportCspBlob supplies a blob.
        /// </summary>
        public CspGost3410(int cspTypeId)
        {
            _cspTypeId = cspTypeId;
            // KeySizeValue is the base-class field behind KeySize. It is fixed here, not read from
            // the provider.
            KeySizeValue = 512;
        }

        public CspGost3410(CspParameters cspParameters)
        {
            _cspTypeId = cspParameters.ProviderType;
            KeySizeValue = 512;
            _csp = CryptoProvider.Open(cspParameters);
        }

        public int CspTypeId
        {
            get { return _cspTypeId; }
        }
      
       public void ImportCspBlob(byte[] rawData)
        {
            // Replaces any context already held, which is disposed first.
            _csp?.Dispose();
            _csp = CryptoProvider.Open(rawData, _cspTypeId);
        }

        public void PreloadContainer()
        {
            _csp.LoadContainerKeys();
        }

        public byte[] SignDataGost3411HashValue(byte[] hashValue)
        {
            using (CryptoProviderHash hash = _csp.CreateHash(CryptoProviderAlg.HashGost3411_94))
            {
                // The caller's value becomes the hash result directly, with no data hashed here,
                // so it must already be the digest.
                hash.SetHashValue(hashValue);
                return _csp.SignHash(hash);
            }
        }

        public bool VerifyGost3411HashSignature(byte[] hashValue, byte[] signature)
        {
            using (CryptoProviderHash hash = _csp.CreateHash(CryptoProviderAlg.HashGost3411_94))
            {
                hash.SetHashValue(hashValue);
                return _csp.VerifyHash(hash, signature);
            }
        }

        public override void FromXmlString (string xmlString) {
			return;
		}
        public override string ToXmlString(bool includePrivateParameters) {
		    return null;
        }        
        public override string SignatureAlgorithm {
			get {
				return null;
				
			}
		}
        public override string KeyExchangeAlgorithm {
			get {
				throw new NotImplementedException ();
			}
		}
        
        protected override void Dispose(bool disposing)
        {
            // Only the managed path releases the context, and nulling it makes a second Dispose do
            // nothing.
            if (disposing && _csp != null)
            {
                _csp.Dispose();
                _csp = null;
            }
        }
    }
}
