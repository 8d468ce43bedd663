using System;
using System.Collections.Generic;
using System.Security.Cryptography;
using System.Security.Cryptography.Xml;
using System.Xml;
using ZalroRio.CryptoPro;

namespace ZalroRio.XmlSignature
{
    /// <summary>
    /// SignedXml that writes the XMLDSig elements with a prefix and signs the SignedInfo as it is
    /// written, and that finds referenced elements by any Id attribute (wsu:Id too), in the
    /// elements chosen for signing and in the signature's own objects (XAdES).
    /// </summary>
    public class SystematicSignedXml : SignedXml
    {
        public SystematicSignedXml(XmlDocument document)
            : base(document)
        {
            ElementsToSign = new Dictionary<string, XmlElement>();
        }

        /// <summary>
        /// Reference URI to the element it signs.
        /// </summary>
        public Dictionary<string, XmlElement> ElementsToSign { get; private set; }

        public override XmlElement GetIdElement(XmlDocument document, string idValue)
        {
            XmlElement element;
            if (ElementsToSign.TryGetValue("#" + idValue, out element))
                return element;

            element = base.GetIdElement(document, idValue) ?? FindById(document, idValue);
            foreach (DataObject dataObject in Signature.ObjectList)
            {
                element = element ?? FindById(dataObject.GetXml(), idValue);
            }
            return element;
        }

        public void ComputeSignature(string prefix, bool reverseSignatureValue)
        {
            ReflectionHelper.CallPrivateMethod<SignedXml>(this, "BuildDigestedReferences");

            var description = CryptoConfig.CreateFromName(SignedInfo.SignatureMethod) as SignatureDescription;
            if (description == null)
                throw new CryptographicException("Unknown signature method: " + SignedInfo.SignatureMethod);

            var signedInfo = new XmlDocument { PreserveWhitespace = true };
            signedInfo.AppendChild(SetPrefix(signedInfo.ImportNode(SignedInfo.GetXml(), true), prefix));
            // Created through CryptoConfig, so that a transform registered there for the URI is used.
            var canonicalization = (Transform)CryptoConfig.CreateFromName(SignedInfo.CanonicalizationMethod);
            canonicalization.LoadInput(signedInfo);

            var signatureValue = description.CreateFormatter(SigningKey)
                .CreateSignature(canonicalization.GetDigestedOutput(description.CreateDigest()));
            if (reverseSignatureValue)
                Array.Reverse(signatureValue);
            m_signature.SignatureValue = signatureValue;
        }

        public XmlElement GetXml(string prefix)
        {
            return (XmlElement)SetPrefix(GetXml(), prefix);
        }

        private static XmlNode SetPrefix(XmlNode node, string prefix)
        {
            if (node.NamespaceURI == XmlDsigNamespaceUrl)
                node.Prefix = prefix;
            foreach (XmlNode child in node.ChildNodes)
                SetPrefix(child, prefix);
            return node;
        }

        private static XmlElement FindById(XmlNode node, string idValue)
        {
            return node.SelectSingleNode(string.Format("//*[@*[local-name()='Id']='{0}']", idValue)) as XmlElement;
        }
    }
}
