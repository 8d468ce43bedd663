/*
 * Creates and checks CMS signed messages for COM callers, with the content and the messages passed
 * as Base64. Sign wraps Content, signs it with the signer's certificate and any signed attributes,
 * and returns the encoded message. Verify decodes a message, checks its signature, then rates the
 * signer's certificate. Both methods replace Certificates with those the message carries, and
 * Verify also replaces Content unless the message is detached, so the object holds the state of
 * the last call. CRLs added with AddCRL stay in one list that Verify consults.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;
using System.Security.Cryptography;
using System.Security.Cryptography.Pkcs;
using ZalroRio.Helpers;

namespace ZalroRio
{
    /// <summary>
    /// CMS signed data over Content (Base64), as in EnvelopedData.
    /// </summary>
    [ComVisible(true)]
    [ClassInterface(ClassInterfaceType.None)]
    [ProgId("SystematicCOM.SignedData")]
    [Guid("8C4400D8-911B-4B8D-A5C0-2E3C15F589C7")]
    [ComDefaultInterface(typeof(ISignedData))]
    public class SignedData : ISignedData
    {
        private readonly List<CRL> _crls = new List<CRL>();

        public SignedData()
        {
            Certificates = new Certificates();
        }

        public string Content { get; set; }

        public ICertificates Certificates { get; private set; }

        /// <summary>
        /// Signs with signer.Certificate's private key; verifyCert also checks the signer's
        /// certificate chain.
        /// </summary>
        public string Sign(Signer signer, object detachedParam, object verifyCertParam)
        {
            // If omitted or null, these give an attached signature with no chain check.
            var detached = Helper.GetOptional(detachedParam, Convert.ToBoolean, false);
            var verifyCert = Helper.GetOptional(verifyCertParam, Convert.ToBoolean, false);

            // The signer is identified by issuer and serial number, and Signer.Options decides
            // which certificates of the chain go into the message.
            var cmsSigner = new CmsSigner(SubjectIdentifierType.IssuerAndSerialNumber, Helper.ExtractDotNetCertificate(signer.Certificate))
            {
                IncludeOption = SignerOptionsHelper.ToX509(signer.Options)
            };
            var attributes = signer.AuthenticatedAttributes;
            // Each attribute is added only when set. DateTime.Parse uses the current culture, so
            // unreadable date text throws here, before anything is signed.
            if (!string.IsNullOrEmpty(attributes.DateOfSign))
                cmsSigner.SignedAttributes.Add(new Pkcs9SigningTime(DateTime.Parse(attributes.DateOfSign)));
            if (!string.IsNullOrEmpty(attributes.DocumentName))
                cmsSigner.SignedAttributes.Add(new Pkcs9DocumentName(attributes.DocumentName));
            if (!string.IsNullOrEmpty(attributes.DocumentDescription))
                cmsSigner.SignedAttributes.Add(new Pkcs9DocumentDescription(attributes.DocumentDescription));

            // Content must be Base64. Its decoded bytes are the signed data, and they are left out
            // of the message when detached is true.
            var signedCms = new SignedCms(new ContentInfo(Convert.FromBase64String(Content)), detached);
            signedCms.ComputeSignature(cmsSigner);
            // CheckSignature(false) checks the new signature and also validates the signer's
            // certificate chain, throwing on failure.
            if (verifyCert)
                signedCms.CheckSignature(false);

            Certificates = new Certificates(signedCms.Certificates);
            return Convert.ToBase64String(signedCms.Encode());
        }

        /// <summary>
        /// verifyCert selects how far the check goes (SignedDataVerifyOptions): the signature alone;
        /// also the signer's certificate in the message; also that certificate within its dates
        /// and revoked by none of the CRLs added with AddCRL.
        /// </summary>
        public int Verify(string sign, object detachedParam, object verifyCertParam)
        {
            var detached = Helper.GetOptional(detachedParam, Convert.ToBoolean, false);
            // An omitted verifyCert means SignatureOnly; a given value is read as a number.
            var options = (SignedDataVerifyOptions)Helper.GetOptional(verifyCertParam, Convert.ToInt32, (int)SignedDataVerifyOptions.SignatureOnly);

            // For a detached message, Content must already hold the Base64 data that was signed.
            // An attached message carries its own content.
            var signedCms = detached
                ? new SignedCms(new ContentInfo(Convert.FromBase64String(Content)), true)
                : new SignedCms();
            try
            {
                signedCms.Decode(Convert.FromBase64String(sign));
                // CheckSignature(true) checks the signature alone, and the certificate is rated
                // below. Invalid Base64 raises FormatException, which this catch does not take;
                // decode and signature failures give Faild.
                signedCms.CheckSignature(true);
            }
            catch (CryptographicException)
            {
                return (int)SignedDataVerificationResult.Faild;
            }

            // Content and Certificates change only after a good signature; on Faild they keep
            // their earlier values.
            if (!detached)
                Content = Convert.ToBase64String(signedCms.ContentInfo.Content);
            Certificates = new Certificates(signedCms.Certificates);

            // Only the first signer is rated. Its certificate is null when the message does not
            // carry it, and then every option except SignatureOnly gives
            // OkButCertificateIsInvalid.
            var certificate = signedCms.SignerInfos[0].Certificate;
            // Example: under an option beyond SignatureAndCertificate, a certificate whose
            // NotAfter has passed gives OkButCertificateIsInvalid although the signature is good.
            // With no CRLs added, All is true, so the dates alone decide.
            var certificateValid = options == SignedDataVerifyOptions.SignatureOnly
                || (certificate != null && (options == SignedDataVerifyOptions.SignatureAndCertificate
                    || (certificate.NotBefore <= DateTime.Now && DateTime.Now <= certificate.NotAfter
                        && _crls.All(crl => crl.IsValid(certificate.SerialNumber)))));
            return (int)(certificateValid ? SignedDataVerificationResult.Ok : SignedDataVerificationResult.OkButCertificateIsInvalid);
        }

        public void AddCRL(CRL crl)
        {
            // The same CRL can be added twice, and RemoveCRL then takes out only the first match.
            _crls.Add(crl);
        }

        public void RemoveCRL(CRL crl)
        {
            _crls.Remove(crl);
        }

        public ICRLs GetCRLs()
        {
            // The view shares this list, so later AddCRL and RemoveCRL calls show in it.
            return new CRLs(_crls);
        }
    }
}
