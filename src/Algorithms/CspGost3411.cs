/*
 * Computes GOST R 34.11-94 digests through a native cryptographic provider by plugging it into the
 * HashAlgorithm pipeline. The provider is opened on first use from the stored type id and kept
 * until Dispose, while the hash object is created lazily and replaced on each Initialize. HashCore
 * feeds data into the current hash object and HashFinal reads its value; Dispose releases the hash
 * object before the provider.
 */
using System.Security.Cryptography;
using ZalroRio.WinAPI;

namespace ZalroRio.Algorithms
{
    public class CspGost3411 : HashAlgorithm
    {
        private readonly int _cspTypeId;
        private CryptoProvider _csp;
        private CryptoProviderHash _hashAlg;

        public CspGost3411(int cspTypeId)
        {
            _cspTypeId = cspTypeId;
        }

        private CryptoProvider Csp
        {
            // Opens the provider only on first access; later calls reuse the same instance until
            // Dispose clears it.
            get { return _csp ?? (_csp = CryptoProvider.Open(_cspTypeId)); }
        }

        private CryptoProviderHash HashAlg
        {
            get
            {
                InitializeHashAlg();
                return _hashAlg;
            }
        }

        public override void Initialize()
        {
            // A finished hash object can't be reused, so each computation starts with a new one.
            _hashAlg?.Dispose();
            _hashAlg = null;
            InitializeHashAlg();
        }

        protected override void HashCore(byte[] array, int ibStart, int cbSize)
        {
            HashAlg.HashData(array, (uint)ibStart, (uint)cbSize);
        }

        protected override byte[] HashFinal()
        {
            return HashAlg.GetHash();
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && _csp != null)
            {
                if (_hashAlg != null)
                {
                    _hashAlg.Dispose();
                    _hashAlg = null;
                }
                _csp.Dispose();
                _csp = null;
            }
        }

        private void InitializeHashAlg()
        {
            // Creates a hash object only when none exists, so consecutive HashCore calls keep
            // adding to one running digest.
            if (_hashAlg == null)
                _hashAlg = Csp.CreateHash(CryptoProviderAlg.HashGost3411_94);
        }
    }
}
