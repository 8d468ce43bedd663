/*
 * Adapts a native provider's GOST R 34.11-2012 256-bit hash to HashAlgorithm. The Csp and HashAlg
 * properties open the context and the hash handle lazily, on first use. HashCore feeds blocks into
 * the handle and HashFinal reads the digest.
 */
using System.Security.Cryptography;
using ZalroRio.WinAPI;

namespace ZalroRio.Algorithms
{
    public class CspGost3411_2012_256 : HashAlgorithm
    {
        private readonly int _cspTypeId;
        private CryptoProvider _csp;
        private CryptoProviderHash _hashAlg;

        public CspGost3411_2012_256(int cspTypeId)
        {
            _cspTypeId = cspTypeId;
        }

        private CryptoProvider Csp
        {
            // The context is opened on first access and kept for the instance's lifetime. Every
            // hash handle comes from it.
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
            // A finished hash handle can't be reused, so each computation starts with a new one.
            _hashAlg?.Dispose();
            _hashAlg = null;
            InitializeHashAlg();
        }

        protected override void HashCore(byte[] array, int ibStart, int cbSize)
        {
            // HashAlgorithm passes non-negative offsets and counts, so the uint casts keep their
            // values.
            HashAlg.HashData(array, (uint) ibStart, (uint) cbSize);
        }

        protected override byte[] HashFinal()
        {
            return HashAlg.GetHash();
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                // The handle is released before its context. It is only ever created through Csp,
                // so it cannot exist while _csp is null.
                if (_csp != null)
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
        }

        private void InitializeHashAlg()
        {
            // A handle is created only when none exists, so successive HashCore calls extend the
            // same running hash.
            if (_hashAlg == null)
            {
                _hashAlg = Csp.CreateHash(CryptoProviderAlg.HashGost3411_2012_256);
            }
        }
    }
}
