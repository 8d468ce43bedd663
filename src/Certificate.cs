/*
 * Wraps an X509Certificate2 for COM callers and exposes its fields as strings and wrapper objects.
 * Reads go through ExtractDotNetCertificate, which on first need asks CertificateWrapper to attach
 * GOST public and private keys to the stored certificate and remembers that it has done so. The
 * key usage, private key, public key and extensions wrappers are built on first read and cached.
 * Import parses Base64 or PEM-armoured text, replaces or reloads the stored certificate, and
 * clears every cache and wrap flag so later reads rebuild from the new data.
 */
using ZalroRio.CryptoPro;
using ZalroRio.Helpers;
using System;
using System.Runtime.InteropServices;
using System.Security.Cryptography.X509Certificates;

namespace ZalroRio
{
    /// <summary>
    /// Обёртка для сертификата стандарта X509
    /// </summary>
    [Guid("D9512118-1373-4E5B-832E-BF49506EA8C2")]
    [ClassInterface(ClassInterfaceType.None)]
    [ComVisible(true)]
    [ComDefaultInterface(typeof(ICertificate))]
    // ReSharper disable once InconsistentNaming
    public class Certificate : ICertificate
    {
        /// <summary>
        /// Stored certificate; Import may replace it with a new object, so holders of an earlier
        /// ExtractDotNetCertificate result can be left with the old one.
        /// </summary>
        private X509Certificate2 _certificateStorage;
        /// <summary>
        /// Set once a wrap of the public key has been attempted, whether or not it succeeded; reset
        /// only by Import.
        /// </summary>
        private bool _isCertificatePublicKeyWrapped;
        private bool _isCertificatePrivateKeyWrapped;
        /// <summary>
        /// True until Import succeeds; it tells Import whether the stored object is a blank
        /// placeholder that should be replaced.
        /// </summary>
        private bool _isEmpty;
        private KeyUsage _keyUsage;
        private IAsymmetricAlgorithmIdentifier _privateKey;
        private IPublicKey _publicKey;
        private IExtensions _extensions;

        /// <summary>
        /// Конструктор по умолчанию
        /// </summary>
        public Certificate()
        {
            _isEmpty = true;
            _certificateStorage = new X509Certificate2();
            // An empty certificate has no extensions, so KeyUsage is pre-filled with a no-flags
            // usage instead of being searched for.
            _keyUsage = new KeyUsage(new X509KeyUsageExtension(X509KeyUsageFlags.None, false));
        }

        /// <summary>
        /// Конструктор с параметрами
        /// </summary>
        /// <param name="certificate"></param>
        public Certificate(X509Certificate2 certificate)
        {
            _isEmpty = false;
            _certificateStorage = certificate;
        }

        /// <summary>
        /// Вернуть хранилище сертификата, как объекта стандарта X509Certificate2
        /// </summary>
        /// <param name="initializePrivateKey"></param>
        /// <returns></returns>
        public X509Certificate2 ExtractDotNetCertificate(bool initializePrivateKey)
        {
            // Shorthand that always wraps the public key too; the property getters pass false, so
            // they wrap only the public key.
            return ExtractDotNetCertificate(true, initializePrivateKey);
        }

        /// <summary>
        /// Вернуть хранилище сертификата, как объекта стандарта X509Certificate2
        /// </summary>
        /// <param name="initializePublicKey"></param>
        /// <param name="initializePrivateKey"></param>
        /// <returns></returns>
        public X509Certificate2 ExtractDotNetCertificate(bool initializePublicKey, bool initializePrivateKey)
        {
            // The private key is wrapped before the public key, and each wrap runs at most once
            // per loaded certificate.
            if (initializePrivateKey && _isCertificatePrivateKeyWrapped == false)
            {
                CertificateWrapper.TryToWrapGostCertificatePrivateKey(_certificateStorage);
                _isCertificatePrivateKeyWrapped = true;
            }

            if (initializePublicKey && _isCertificatePublicKeyWrapped == false)
            {
                CertificateWrapper.TryToWrapGostCertificatePublicKey(_certificateStorage);
                _isCertificatePublicKeyWrapped = true;
            }

            return _certificateStorage;
        }

        /// <inheritdoc />
        public bool HasPrivateKey
        {
            get { return ExtractDotNetCertificate(false).HasPrivateKey; }
        }

        /// <inheritdoc />
        public string SubjectName
        {
            get { return ExtractDotNetCertificate(false).SubjectName.Name; }
        }

        /// <inheritdoc />
        public string IssuerName
        {
            get { return ExtractDotNetCertificate(false).IssuerName.Name; }
        }

        /// <inheritdoc />
        public string SerialNumber
        {
            get { return ExtractDotNetCertificate(false).SerialNumber; }
        }

        /// <inheritdoc />
        public string Thumbprint
        {
            get { return ExtractDotNetCertificate(false).Thumbprint; }
        }

        /// <inheritdoc />
        public string ValidFromDate
        {
            get { return ExtractDotNetCertificate(false).GetEffectiveDateString(); }
        }

        /// <inheritdoc />
        public string ValidToDate
        {
            get { return ExtractDotNetCertificate(false).GetExpirationDateString(); }
        }

        /// <inheritdoc />
        public string Algorithm
        {
            // Mono's SignatureAlgorithm rejects OIDs missing from its own table, GOST among them.
            get { return Helper.IsMono ? new Org.BouncyCastle.X509.X509CertificateParser().ReadCertificate(ExtractDotNetCertificate(false).RawData).SigAlgOid : ExtractDotNetCertificate(false).SignatureAlgorithm.Value; }
        }

        /// <inheritdoc />
        public IKeyUsage KeyUsage
        {
            // ExtractKeyUsage can return null, and a null result is not cached, so a certificate
            // without the extension is rescanned on every read.
            get { return _keyUsage ?? (_keyUsage = ExtractKeyUsage(ExtractDotNetCertificate(false))); }
        }

        /// <inheritdoc />
        public IAsymmetricAlgorithmIdentifier PrivateKey
        {
            get
            {
                // Passing true wraps the private key first; a certificate without one leaves
                // _privateKey null, and the check repeats on each read.
                if (_privateKey == null && ExtractDotNetCertificate(true).HasPrivateKey)
                {
                    _privateKey = new AsymmetricAlgorithmIdentifier(ExtractDotNetCertificate(true).PrivateKey);
                }
                return _privateKey;
            }
        }

        /// <inheritdoc />
        public IPublicKey PublicKey
        {
            get { return _publicKey ?? (_publicKey = new PublicKey(ExtractDotNetCertificate(false).PublicKey)); }
        }

        /// <inheritdoc />
        public IExtensions Extensions
        {
            get { return _extensions ?? (_extensions = new Extensions(ExtractDotNetCertificate(false).Extensions)); }
        }

        /// <inheritdoc />
        public void Display()
        {
            X509Certificate2UI.DisplayCertificate(ExtractDotNetCertificate(false));
        }

        /// <inheritdoc />
        public bool IsValid()
        {
            return ExtractDotNetCertificate(false).Verify();
        }

        /// <inheritdoc />
        public string Export()
        {
            // Gives bare Base64 of the raw encoded bytes, without PEM markers.
            return Convert.ToBase64String(ExtractDotNetCertificate(false).RawData);
        }

        /// <inheritdoc />
        public void Import(string data)
        {
            // Разбор файла
            string fileDataString = Helper.PrepareBase64DataString(
                data,
                "-----BEGIN CERTIFICATE-----",
                "-----END CERTIFICATE-----"
            );

            // Throws FormatException when the prepared text is not valid Base64, and nothing has
            // been changed at that point.
            byte[] rawdata = Convert.FromBase64String(fileDataString);

            // An empty instance gets a new X509Certificate2. Otherwise the existing object is
            // re-imported in place, except on Mono, where an X509Certificate2 is immutable.
            if (_isEmpty || Helper.IsMono)
                _certificateStorage = new X509Certificate2(rawdata);
            else
                _certificateStorage.Import(rawdata);

            // Очистка кеша
            _isCertificatePublicKeyWrapped = false;
            // Both wrap flags are cleared because the keys belong to the new certificate and must
            // be wrapped again.
            _isCertificatePrivateKeyWrapped = false;
            _keyUsage = null;
            _privateKey = null;
            _publicKey = null;
            _extensions = null;

            // Состояние
            _isEmpty = false;
        }


        /// <summary>
        /// Returns the first key usage extension found, or null when the certificate has none.
        /// </summary>
        private static KeyUsage ExtractKeyUsage(X509Certificate2 certificate)
        {
            foreach (X509Extension extension in certificate.Extensions)
            {
                X509KeyUsageExtension keyUsageExtension = extension as X509KeyUsageExtension;

                if (keyUsageExtension != null)
                    return new KeyUsage(keyUsageExtension);
            }

            return null;
        }
    }
}
