/*
 * Computes a GOST 34.11-2012 512-bit digest through a crypto provider chosen by a provider type
 * id, as a standard HashAlgorithm. The provider is opened on first use and kept. The provider's
 * hash object is created lazily from it, fed by HashCore and read by HashFinal. Initialize swaps
 * in a fresh hash object, and Dispose releases the hash before the provider.
 */
using ZalroRio.WinAPI;
using ZalroRio.WinAPI.Handles;
using System.Security.Cryptography;

namespace ZalroRio.Algorithms
{
    /// <summary>
    /// Реализация хеширования по ГОСТ 34.11-2012 (512)
    /// </summary>
    public class CspGost3411_2012_512 : HashAlgorithm
    {
        /// <summary>
        /// Provider type passed to CryptoProvider.Open; it is only read when Csp is first used.
        /// </summary>
        private readonly int _cspTypeId;
        private CryptoProvider _csp;
        private CryptoProviderHash _hashAlg;

        /// <summary>
        /// Конструктор
        /// </summary>
        public CspGost3411_2012_512(int cspTypeId)
        {
            _cspTypeId = cspTypeId;
        }

        private CryptoProvider Csp
        {
            get
            {
                if (_csp == null)
                {
                    _csp = CryptoProvider.Open(_cspTypeId);
                }
                return _csp;
            }
        }

        private CryptoProviderHash HashAlg
        {
            get
            {
                InitializeHashAlg();
                return _hashAlg;
            }
        }

        /// <summary>
        /// Инициализация
        /// </summary>
        public override void Initialize()
        {
            // A finished hash object can't be reused, so each computation starts with a new one.
            _hashAlg?.Dispose();
            _hashAlg = null;
            InitializeHashAlg();
        }

        /// <summary>
        /// Захешировать данные
        /// </summary>
        /// <param name="array"></param>
        /// <param name="ibStart"></param>
        /// <param name="cbSize"></param>
        protected override void HashCore(byte[] array, int ibStart, int cbSize)
        {
            // The base class passes offsets as int; they are non-negative here, so the uint casts
            // keep their values.
            HashAlg.HashData(array, (uint)ibStart, (uint)cbSize);
        }

        /// <summary>
        /// Зафиксировать хеширование
        /// </summary>
        /// <returns></returns>
        protected override byte[] HashFinal()
        {
            return HashAlg.GetHash();
        }

        /// <inheritdoc />
        protected override void Dispose(bool disposing)
        {
            // The hash object is created from the provider, so when _csp is null there is no hash
            // to release either.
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
            if (_hashAlg == null)
            {
                _hashAlg = Csp.CreateHash(CryptoProviderAlg.HashGost3411_2012_512);
            }
        }
    }
}
