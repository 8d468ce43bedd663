/*
 * Exposes a certificate's key usage extension to COM clients as one boolean per usage flag. Each
 * property tests its own bit in the extension's KeyUsages mask, so several can be true at once; a
 * mask with DigitalSignature and NonRepudiation set reports exactly those two as enabled.
 */
using System.Security.Cryptography.X509Certificates;

namespace ZalroRio
{
    using System.Runtime.InteropServices;

    [ComVisible(true)]
    [ClassInterface(ClassInterfaceType.None)]
    [Guid("88311C31-33D1-4296-BD82-B84D5D5D474C")]
    [ComDefaultInterface(typeof(IKeyUsage))]
    public class KeyUsage : IKeyUsage
    {
        /// <summary>
        /// Must be non-null: every property reads it without a check, so a null extension makes
        /// each getter throw NullReferenceException.
        /// </summary>
        private readonly X509KeyUsageExtension _extension;

        public KeyUsage(X509KeyUsageExtension extension)
        {
            _extension = extension;
        }

        public bool IsKeyCertSignEnabled
        {
            // A nonzero result of the AND means the flag's bit is set, whatever other bits the
            // mask holds.
            get { return (_extension.KeyUsages & X509KeyUsageFlags.KeyCertSign) != 0; }
        }

        public bool IsCRLSignEnabled
        {
            get { return (_extension.KeyUsages & X509KeyUsageFlags.CrlSign) != 0; }
        }

        public bool IsDataEnciphermentEnabled
        {
            get { return (_extension.KeyUsages & X509KeyUsageFlags.DataEncipherment) != 0; }
        }

        public bool IsDigitalSignatureEnabled
        {
            get { return (_extension.KeyUsages & X509KeyUsageFlags.DigitalSignature) != 0; }
        }

        public bool IsNonRepudationEnabled
        {
            get { return (_extension.KeyUsages & X509KeyUsageFlags.NonRepudiation) != 0; }
        }

        public bool IsKeyEnciphermentEnabled
        {
            get { return (_extension.KeyUsages & X509KeyUsageFlags.KeyEncipherment) != 0; }
        }

        public bool IsKeyAgreementEnabled
        {
            get { return (_extension.KeyUsages & X509KeyUsageFlags.KeyAgreement) != 0; }
        }

        public bool IsEncipherOnlyEnabled
        {
            get { return (_extension.KeyUsages & X509KeyUsageFlags.EncipherOnly) != 0; }
        }

        public bool IsDecipherOnlyEnabled
        {
            get { return (_extension.KeyUsages & X509KeyUsageFlags.DecipherOnly) != 0; }
        }
    }
}
