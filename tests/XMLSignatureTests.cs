/*
 * Tests XMLSignature signing and verification. Covered cases include references chosen by XPath or
 * by an existing id, XAdES properties, placement at a placeholder, keys held in CryptoAPI
 * containers, reversed signature values, GOST algorithm registration, and the exceptions for bad
 * references. Most tests build a DOMDocument through Load and sign it. They then read
 * SignedContent.Xml back with the platform XML classes, or load it into a fresh XMLSignature
 * through SignedContent. Tampering is tested by replacing text in the serialized XML and expecting
 * verification to fail.
 */
using System;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Security.Cryptography.Xml;
using System.Xml;
using Xunit;

namespace ZalroRio.Tests
{
    public class XMLSignatureTests
    {
        private const string Wsu = "http://docs.oasis-open.org/wss/2004/01/oasis-200401-wss-wssecurity-utility-1.0.xsd";
        private const string Wsse = "http://docs.oasis-open.org/wss/2004/01/oasis-200401-wss-wssecurity-secext-1.0.xsd";

        /// <summary>
        /// head carries a plain Id, while body has only a prefixed wsu:Id in a namespace of its
        /// own, so the tests can tell which attribute a reference uses.
        /// </summary>
        private const string Document =
            "<doc xmlns:wsu='urn:wsu'><head Id='h1'>title</head><body wsu:Id='b1'>text</body><place/></doc>";

        internal static DOMDocument Load(string xml)
        {
            var document = new DOMDocument();
            // A false result from Load fails the calling test here, before any signing.
            // TimestampTests also uses this helper.
            Assert.True(document.Load(xml));
            return document;
        }

        private static XMLSignature Signature()
        {
            return new XMLSignature { Content = Load(Document) };
        }

        private static bool VerifyAltered(XMLSignature signature, string from, string to)
        {
            // Verification runs on a fresh instance, so no state left on the signing instance can
            // make it pass.
            var verifier = new XMLSignature { SignedContent = Load(signature.SignedContent.Xml.Replace(from, to)) };
            return verifier.Verify();
        }

        [Fact]
        public void SignByXPathWithGeneratedIdVerifies()
        {
            var signature = Signature();
            // body has no Id attribute, so one is generated from the pattern and the Reference URI
            // must point to it.
            signature.AddReferenceByXPath("/doc/body", false, "id-%GUID%", null, null);

            var values = signature.Sign(TestData.Import("user.pfx.b64"));

            Assert.Single(values);
            var signed = new XmlDocument();
            signed.LoadXml(signature.SignedContent.Xml);
            var reference = signed.SelectSingleNode("//*[local-name()='Reference']/@URI").Value;
            Assert.Equal("#" + signed.SelectSingleNode("/doc/body/@Id").Value, reference);
            // The Signature element must sit directly under the root, in the XML-DSig namespace,
            // with the ds prefix.
            Assert.NotNull(signed.SelectSingleNode("/doc/*[local-name()='Signature' and namespace-uri()='http://www.w3.org/2000/09/xmldsig#' and starts-with(name(), 'ds:')]"));
            Assert.True(signature.Verify());
            Assert.False(VerifyAltered(signature, ">text<", ">changed<"));
        }

        [Fact]
        public void SignByXPathCatchingTheIdAndByRefIdWithXades()
        {
            var signature = Signature();
            // With the second argument true, the Id already on head is reused, which gives URI #h1
            // instead of a generated one.
            signature.AddReferenceByXPath("/doc/head", true, null, null, null);
            // The prefix argument selects body's wsu:Id, which gives URI #b1.
            signature.AddReferenceByRefId("b1", "wsu", null);
            signature.AddXades = true;

            signature.Sign(TestData.Import("user.pfx.b64"));

            var xml = signature.SignedContent.Xml;
            Assert.Contains("URI=\"#h1\"", xml);
            Assert.Contains("URI=\"#b1\"", xml);
            Assert.Contains("xds:SigningCertificate", xml);
            Assert.True(signature.Verify());
            Assert.False(VerifyAltered(signature, ">title<", ">other<"));
        }

        [Fact]
        public void SignaturePutInPlaceOfThePlaceholder()
        {
            var signature = Signature();
            // The last argument is the XPath of a placeholder that the Signature element replaces.
            signature.AddReferenceByXPath("/doc/head", true, null, null, "/doc/place");

            signature.Sign(TestData.Import("user.pfx.b64"));

            var signed = new XmlDocument();
            signed.LoadXml(signature.SignedContent.Xml);
            Assert.Null(signed.SelectSingleNode("/doc/place"));
            Assert.Equal("Signature", signed.DocumentElement.LastChild.LocalName);
            Assert.True(signature.Verify());

            var first = new XMLSignature { Content = Load("<doc><place/><head Id='h1'>title</head></doc>") };
            first.AddReferenceByXPath("/doc/head", true, null, null, "/doc/place");
            first.Sign(TestData.Import("user.pfx.b64"));
            signed.LoadXml(first.SignedContent.Xml);
            // With the placeholder first, the signature lands first, so placement follows the
            // placeholder rather than always appending.
            Assert.Equal("Signature", signed.DocumentElement.FirstChild.LocalName);
        }

        private static string NewContainer()
        {
            // A fresh container name keeps the keys of different tests and runs apart.
            return "zalrorio-test-" + Guid.NewGuid().ToString("N");
        }

        private static XmlElement SignatureElement(XmlDocument signed)
        {
            return (XmlElement)signed.GetElementsByTagName("Signature", SignedXml.XmlDsigNamespaceUrl)[0];
        }

        private static SignedXml LoadSignedXml(XmlDocument signed)
        {
            // SignedXml is built over the whole document so that references to ids elsewhere in it
            // resolve.
            var signedXml = new SignedXml(signed);
            signedXml.LoadXml(SignatureElement(signed));
            return signedXml;
        }

        [Fact]
        public void SignWithKeyFromCspVerifiesWithThatKeyAndThroughTheTokenReference()
        {
            var container = NewContainer();
            // Exportable is needed so that ExportParameters(true) can read the private key and
            // copy it into the container.
            var pfx = new X509Certificate2(Convert.FromBase64String(TestData.Read("user.pfx.b64")), "", X509KeyStorageFlags.Exportable);
            using (var rsa = new RSACryptoServiceProvider(new CspParameters(1, null, container)))
            {
                rsa.ImportParameters(((RSA)pfx.PrivateKey).ExportParameters(true));
                // PersistKeyInCsp keeps the key in the named container after disposal, where
                // CreateKeyFromCSP and the later checks open it.
                rsa.PersistKeyInCsp = true;
            }

            var signature = new XMLSignature { Content = Load("<doc xmlns:wsu='" + Wsu + "'><head Id='h1'>title</head><tok wsu:Id='cert'>" + Convert.ToBase64String(pfx.RawData) + "</tok></doc>") };
            var key = signature.CreateKeyFromCSP("PROV_RSA_FULL", null, container);
            signature.AddReferenceByXPath("/doc/head", true, null, null, null);

            var value = signature.SignWitPrivateKey(key)[0];

            var signed = new XmlDocument { PreserveWhitespace = true };
            signed.LoadXml(signature.SignedContent.Xml);
            var signatureElement = SignatureElement(signed);
            // xUnit's EndsWith takes the expected suffix first, so this asserts that the returned
            // value ends with the element's text.
            Assert.EndsWith(signatureElement["ds:SignatureValue"].InnerText, value);
            Assert.True(LoadSignedXml(signed).CheckSignature(new RSACryptoServiceProvider(new CspParameters(1, null, container))));
            // Verify fails here, yet the same signature passes once the KeyInfo with a token
            // reference to the embedded certificate is added below.
            Assert.False(signature.Verify());

            var keyInfo = signed.CreateElement("ds", "KeyInfo", SignedXml.XmlDsigNamespaceUrl);
            var tokenReference = keyInfo.AppendChild(signed.CreateElement("o", "SecurityTokenReference", Wsse));
            // URI #cert points to the tok element, whose wsu:Id is cert and whose text is the
            // base64 certificate.
            tokenReference.AppendChild(signed.CreateElement("o", "Reference", Wsse)).Attributes.Append(signed.CreateAttribute("URI")).Value = "#cert";
            // KeyInfo goes after SignatureValue, the order XML-DSig requires. No reference covers
            // it, so adding it leaves the value valid.
            signatureElement.InsertAfter(keyInfo, signatureElement["ds:SignatureValue"]);
            var verifier = new XMLSignature { SignedContent = Load(signed.OuterXml) };
            Assert.True(verifier.Verify());
            Assert.False(VerifyAltered(verifier, ">title<", ">other<"));
        }

        [Fact]
        public void SignWithDssKeyFromCspUsesDsaSha1()
        {
            var signature = Signature();
            var container = NewContainer();
            signature.AddReferenceByXPath("/doc/head", true, null, null, null);

            // The container starts without an imported key, yet the DSA check below passes through
            // a key held under that container name.
            signature.SignWitPrivateKey(signature.CreateKeyFromCSP("PROV_DSS_DH", null, container));

            var signed = new XmlDocument { PreserveWhitespace = true };
            signed.LoadXml(signature.SignedContent.Xml);
            var signedXml = LoadSignedXml(signed);
            Assert.Equal("http://www.w3.org/2000/09/xmldsig#dsa-sha1", signedXml.SignatureMethod);
            Assert.True(signedXml.CheckSignature(new DSACryptoServiceProvider(new CspParameters(13, null, container))));
        }

        [Fact]
        public void ReverseSignatureValueReversesTheBytesAndPutsBackTheTransform()
        {
            var signature = Signature();
            signature.ReverseSignatureValue = true;
            signature.AddReferenceByXPath("/doc/head", true, null, null, null);
            signature.Sign(TestData.Import("user.pfx.b64"));
            // The stored value is byte-reversed, so it does not verify as written.
            Assert.False(signature.Verify());

            var signed = new XmlDocument { PreserveWhitespace = true };
            signed.LoadXml(signature.SignedContent.Xml);
            var value = signed.SelectSingleNode("//*[local-name()='SignatureValue']");
            var bytes = Convert.FromBase64String(value.InnerText);
            // Reversing the decoded bytes again restores the order the verifier accepts.
            Array.Reverse(bytes);
            value.InnerText = Convert.ToBase64String(bytes);
            Assert.True(new XMLSignature { SignedContent = Load(signed.OuterXml) }.Verify());
            // After signing, CryptoConfig must again map the exclusive C14N URI to the platform's
            // standard transform class.
            Assert.IsType<XmlDsigExcC14NTransform>(CryptoConfig.CreateFromName("http://www.w3.org/2001/10/xml-exc-c14n#"));
        }

        [Fact]
        public void GostAlgorithmsAreRegisteredInCryptoConfig()
        {
            // The constructor call comes first because the asserts below expect the GOST names to
            // be registered by then.
            new XMLSignature();

            Assert.IsType<ZalroRio.XmlSignature.Gost3410SignatureDescription>(CryptoConfig.CreateFromName("http://www.w3.org/2001/04/xmldsig-more#gostr34102001-gostr3411"));
            Assert.IsType<ZalroRio.XmlSignature.Gost3410_2012_256SignatureDescription>(CryptoConfig.CreateFromName("urn:ietf:params:xml:ns:cpxmlsec:algorithms:gostr34102012-gostr34112012-256"));
            Assert.IsType<ZalroRio.XmlSignature.Gost3410_2012_512SignatureDescription>(CryptoConfig.CreateFromName("urn:ietf:params:xml:ns:cpxmlsec:algorithms:gostr34102012-gostr34112012-512"));
            Assert.Equal("1.2.643.2.2.9", CryptoConfig.MapNameToOID("GOST3411"));
            Assert.Equal("1.2.643.7.1.1.2.2", CryptoConfig.MapNameToOID(typeof(ZalroRio.Algorithms.Gost3411_2012_256).ToString()));
            Assert.Equal("1.2.643.7.1.1.2.3", CryptoConfig.MapNameToOID("GOST3411_2012_512"));
            Assert.Equal(typeof(ZalroRio.Algorithms.Gost3411), ZalroRio.Helpers.CryptoConfigHelper.GetTypeByKey("urn:ietf:params:xml:ns:cpxmlsec:algorithms:gostr3411"));
        }

        [Fact]
        public void SignWithoutReferenceRaisesComponentError()
        {
            Assert.Throws<ZalroRioException>(() => Signature().Sign(TestData.Import("user.pfx.b64")));
        }

        [Fact]
        public void RefIdThatIsNotInTheDocumentRaisesComponentError()
        {
            var signature = Signature();
            signature.AddReferenceByRefId("missing", null, null);
            // The unknown id is detected only at Sign; AddReferenceByRefId itself does not throw.
            Assert.Throws<ZalroRioException>(() => signature.Sign(TestData.Import("user.pfx.b64")));
        }
    }
}
