using CryptoPro.Sharpei;
using ZalroRio.Helpers;
using ZalroRio.WinAPI;
using System.Security.Cryptography;

namespace ZalroRio.Algorithms
{
    /// <summary>
    /// Реализация алгоритмов вычисления подписи ГОСТ 34.10-2001
    /// </summary>
    public class Gost3410 : AsymmetricAlgorithm
    {
        private readonly AsymmetricAlgorithm _asymmetricAlgorithm;

        /// <summary>
        /// Конструктор
        /// </summary>
        public Gost3410()
        {
            // Uses CryptoPro's provider when it is installed. Otherwise it falls back to CspGost3410
            // with the default GOST 34.10 provider type.
            if (Helper.IsCryptoProInstalled())
            {
                _asymmetricAlgorithm = new Gost3410CryptoServiceProvider();
                return;
            }

            _asymmetricAlgorithm = new CspGost3410(Helper.GetDefaultGost3410CspTypeId());
        }

        /// <summary>
        /// Конструктор
        /// </summary>
        public Gost3410(CspParameters cspParameters)
        {
            // Only this provider type goes to CryptoPro. Every other type is handled by CspGost3410.
            if (cspParameters.ProviderType == CryptoProviderDefinitions.CryptoProCSP)
            {
                _asymmetricAlgorithm = new Gost3410CryptoServiceProvider(cspParameters);
                return;
            }

            _asymmetricAlgorithm = new CspGost3410(cspParameters);
        }

        /// <summary>
        /// Описывает импорт Blob - объекта
        /// </summary>
        /// <param name="rawData"></param>
        public void ImportCspBlob(byte[] rawData)
        {
            // Every operation dispatches on the wrapped implementation. Anything that is not
            // CryptoPro is assumed to be CspGost3410, and the cast throws if it is not.
            Gost3410CryptoServiceProvider cryptoServiceProvider = _asymmetricAlgorithm as Gost3410CryptoServiceProvider;
            if(cryptoServiceProvider != null)
            {
                cryptoServiceProvider.ImportCspBlob(rawData);
                return;
            }

            CspGost3410 cspGost3410 = (CspGost3410)_asymmetricAlgorithm;
            cspGost3410.ImportCspBlob(rawData);
        }

        /// <summary>
        /// Предзагрузить контейнер
        /// </summary>
        public void PreloadContainer()
        {
            Gost3410CryptoServiceProvider cryptoServiceProvider = _asymmetricAlgorithm as Gost3410CryptoServiceProvider;
            if (cryptoServiceProvider != null)
            {
                cryptoServiceProvider.PreloadContainer();
                return;
            }

            CspGost3410 cspGost3410 = (CspGost3410)_asymmetricAlgorithm;
            cspGost3410.PreloadContainer();
        }

        /// <summary>
        /// Подписать хеширование
        /// </summary>
        /// <param name="hash"></param>
        /// <returns></returns>
        public byte[] SignHash(byte[] hash)
        {
            Gost3410CryptoServiceProvider gost3410CryptoServiceProvider = _asymmetricAlgorithm as Gost3410CryptoServiceProvider;

            if (gost3410CryptoServiceProvider != null)
            {
                return gost3410CryptoServiceProvider.SignHash(hash);
            }

            CspGost3410 cspGost3410 = (CspGost3410)_asymmetricAlgorithm;
            // The CspGost3410 path signs the precomputed GOST 34.11 hash value.
            return cspGost3410.SignDataGost3411HashValue(hash);
        }

        /// <summary>
        /// Проверить хеширование
        /// </summary>
        /// <param name="hash"></param>
        /// <param name="signature"></param>
        /// <returns></returns>
        public bool VerifyHash(byte[] hash, byte[] signature)
        {
            Gost3410CryptoServiceProvider gost3410CryptoServiceProvider = _asymmetricAlgorithm as Gost3410CryptoServiceProvider;
            if (gost3410CryptoServiceProvider != null)
            {
                return gost3410CryptoServiceProvider.VerifySignature(hash, signature);
            }

            CspGost3410 cspGost3410 = (CspGost3410)_asymmetricAlgorithm;
            return cspGost3410.VerifyGost3411HashSignature(hash, signature);

        }

        /// <inheritdoc />
        public override void FromXmlString(string xmlString)
        {
            _asymmetricAlgorithm.FromXmlString(xmlString);
        }

        /// <inheritdoc />
        public override string ToXmlString(bool includePrivateParameters)
        {
            return _asymmetricAlgorithm.ToXmlString(includePrivateParameters);
        }

        /// <inheritdoc />
        public override int KeySize
        {
            get { return _asymmetricAlgorithm.KeySize; }
        }

        /// <inheritdoc />
        public override string SignatureAlgorithm
        {
            get { return _asymmetricAlgorithm.SignatureAlgorithm; }
        }

        /// <inheritdoc />
        public override string KeyExchangeAlgorithm
        {
            get { return _asymmetricAlgorithm.KeyExchangeAlgorithm; }
        }

        /// <inheritdoc />
        protected override void Dispose(bool disposing)
        {
            if (disposing)
                _asymmetricAlgorithm.Dispose();
            base.Dispose(disposing);
        }
    }
}
