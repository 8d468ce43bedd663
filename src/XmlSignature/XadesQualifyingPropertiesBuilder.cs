/*
 * Builds the XAdES QualifyingProperties element for an XML signature. Callers set the signature
 * id, signed-properties id, signing time and certificate through the chained Add methods, then
 * call Build with the two namespace prefixes. Build creates the element in a fresh document and,
 * when a signed-properties id is present, adds SignedProperties with the signing time and, if a
 * certificate was given, its digest, issuer name and serial number.
 */
using System;
using System.Globalization;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Xml;
using ZalroRio.Helpers;

namespace ZalroRio.XmlSignature
{
    public class XadesQualifyingPropertiesBuilder
    {
        private readonly string _hashAlgorithmUri;
        private string _signedId;
        private string _signatureId;
        private DateTime _signingTime;
        private X509Certificate2 _certificate;

        private XadesQualifyingPropertiesBuilder(string hashAlgorithmUri)
        {
            _hashAlgorithmUri = hashAlgorithmUri;
        }

        /// <summary>
        /// The URI serves both as the DigestMethod Algorithm attribute and as the name passed to
        /// CryptoConfig to create the hash, so it must be a name CryptoConfig maps to a
        /// HashAlgorithm.
        /// </summary>
        public static XadesQualifyingPropertiesBuilder Create(string hashAlgorithmUri)
        {
            return new XadesQualifyingPropertiesBuilder(hashAlgorithmUri);
        }

        public XadesQualifyingPropertiesBuilder AddSignatureId(string signatureId)
        {
            _signatureId = signatureId;
            return this;
        }

        public XadesQualifyingPropertiesBuilder AddSignedPropertiesId(string signedId)
        {
            _signedId = signedId;
            return this;
        }

        public XadesQualifyingPropertiesBuilder AddSigningTime(DateTime signingTime)
        {
            _signingTime = signingTime;
            return this;
        }

        public XadesQualifyingPropertiesBuilder AddSigningCertificate(X509Certificate2 certificate)
        {
            _certificate = certificate;
            return this;
        }

        public XmlElement Build(string xmldsigNamespacePrefix, string xadesNamespacePrefix)
        {
            var builder = new XmlElementsBuilder(xmldsigNamespacePrefix, xadesNamespacePrefix);

            var xmlDoc = new XmlDocument();
            var xadesQualifyingPropertiesElement = xmlDoc.CreateElement(xadesNamespacePrefix, "QualifyingProperties", XadesConstants.XadesNamespace);
            xmlDoc.AppendChild(xadesQualifyingPropertiesElement);

            // Target points back to the signature by fragment reference; an id of "sig1" gives
            // "#sig1".
            if (!String.IsNullOrEmpty(_signatureId))
                builder.AddAttribute(xadesQualifyingPropertiesElement, "Target", "#" + _signatureId);

            // Without a signed-properties id only the bare QualifyingProperties element is
            // returned, and the signing time and certificate are not used.
            if (!String.IsNullOrEmpty(_signedId))
            {
                var xadesSignedPropertiesElement = builder.AddXadesElement(xadesQualifyingPropertiesElement, "SignedProperties");
                builder.AddAttribute(xadesSignedPropertiesElement, "Id", _signedId);

                var xadesSignedSignaturePropertiesElement = builder.AddXadesElement(xadesSignedPropertiesElement, "SignedSignatureProperties");

                // DateTime.MinValue is the field's default value, so it marks a signing time that
                // was never set.
                if (_signingTime != DateTime.MinValue)
                {
                    var signingTimeElement = builder.AddXadesElement(xadesSignedSignaturePropertiesElement, "SigningTime");
                    // The K specifier appends the UTC offset for local times, "Z" for UTC times
                    // and nothing for unspecified ones.
                    signingTimeElement.InnerText = _signingTime.ToString("yyyy-MM-ddTHH:mm:ssK", CultureInfo.InvariantCulture);
                }
                else
                    throw new Exception("SigningTime has to be set");

                if (_certificate != null)
                {
                    var signingCertificateElement = builder.AddXadesElement(xadesSignedSignaturePropertiesElement, "SigningCertificate");
                    var certElement = builder.AddXadesElement(signingCertificateElement, "Cert");

                    var certDigestElement = builder.AddXadesElement(certElement, "CertDigest");
                    var digestMethodElement = builder.AddXmlDsigElement(certDigestElement, "DigestMethod");
                    builder.AddAttribute(digestMethodElement, "Algorithm", _hashAlgorithmUri);

                    using (var hashObject = (HashAlgorithm)CryptoConfig.CreateFromName(_hashAlgorithmUri))
                    {
                        var digestValueElement = builder.AddXmlDsigElement(certDigestElement, "DigestValue");
                        // The digest covers the certificate's full DER encoding as returned by
                        // RawData.
                        digestValueElement.InnerText = Convert.ToBase64String(hashObject.ComputeHash(_certificate.RawData));
                    }

                    var issuerSerialElement = builder.AddXadesElement(certElement, "IssuerSerial");
                    var x509IssuerNameElement = builder.AddXmlDsigElement(issuerSerialElement, "X509IssuerName");
                    var x509SerialNumberElement = builder.AddXmlDsigElement(issuerSerialElement, "X509SerialNumber");
                    x509IssuerNameElement.InnerText = _certificate.Issuer;

                    // GetSerialNumber returns little-endian bytes, the order the BigInteger
                    // constructor reads; bytes 01 02 give 0x0201, written as 513.
                    var serialNumber = new System.Numerics.BigInteger(_certificate.GetSerialNumber());
                    x509SerialNumberElement.InnerText = serialNumber.ToString(CultureInfo.InvariantCulture);
                }
            }

            return xadesQualifyingPropertiesElement;
        }
    }
}
