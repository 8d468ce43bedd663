/*
 * Wraps CMS enveloped data for COM clients, with all binary content exchanged as Base64 strings.
 * Encrypt envelopes Content for every certificate in Recipients, and Decrypt reverses it, filling
 * Content and Algorithm from the decoded message.
 */
using System;
using System.Runtime.InteropServices;
using System.Security.Cryptography.Pkcs;

namespace ZalroRio
{
    [Guid("366EC935-8023-44EF-ADEF-C275AF78F6D4")]
    [ComDefaultInterface(typeof(IEnvelopedData))]
    [ClassInterface(ClassInterfaceType.None)]
    [ComVisible(true)]
    public class EnvelopedData : IEnvelopedData
    {
        public EnvelopedData()
        {
            Recipients = new Certificates();
        }

        #region Implement methods

        public string Encrypt()
        {
            var contentInfo = new ContentInfo(Convert.FromBase64String(Content));
            // The symmetric algorithm is the one set in Algorithm, or the framework's default.
            var envelopedCms = Algorithm == null
                ? new EnvelopedCms(contentInfo)
                : new EnvelopedCms(contentInfo, new AlgorithmIdentifier(new System.Security.Cryptography.Oid(Algorithm.Oid), Algorithm.KeyLength));

            // Each recipient is identified in the message by its certificate's issuer name and
            // serial number.
            var collection = new CmsRecipientCollection(SubjectIdentifierType.IssuerAndSerialNumber, Recipients.NativeCertificates);
            envelopedCms.Encrypt(collection);

            return Convert.ToBase64String(envelopedCms.Encode());
        }

        public void Decrypt(string envelopedMessage)
        {
            var envCms = new EnvelopedCms();
            envCms.Decode(Convert.FromBase64String(envelopedMessage));

            // When recipient certificates are set, they are searched for the decryption key in
            // addition to the system stores; otherwise only the system stores are used.
            if (Recipients != null && Recipients.Count > 0)
                envCms.Decrypt(Recipients.NativeCertificates);
            else
                envCms.Decrypt();
            Content = Convert.ToBase64String(envCms.ContentInfo.Content);

            // Records the algorithm the message was encrypted with, so a later Encrypt on the same
            // object uses that algorithm again.
            Algorithm = new SymmetricAlgorithmIdentifier
            {
                Oid = envCms.ContentEncryptionAlgorithm.Oid.Value,
                KeyLength = envCms.ContentEncryptionAlgorithm.KeyLength
            };
        }

        #endregion

        #region Properties
        
        public string Content { get; set; }
        public Certificates Recipients { get; set; }
        public ISymmetricAlgorithmIdentifier Algorithm { get; set; }

        #endregion
    }
}
