/*
 * Tests XAdES RFC 3161 timestamping of XML signatures against a TimeStampAuthority that listens on
 * a local port for the length of each using block. Signed builds and signs a small document. The
 * tests then check the stamp's time and message imprint, the error raised for a reply with the
 * wrong content type, and that XadesTimestampAppender puts the stamp under the signature it is
 * given. An environment variable set once for the class points at the key containers.
 */
using System;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Security.Cryptography.Xml;
using System.Xml;
using Org.BouncyCastle.Cms;
using Org.BouncyCastle.Tsp;
using Xunit;
using ZalroRio.Tsa;
using ZalroRio.XmlSignature;
using ZalroRio.XmlSignature.XadesTimestampProvider;

namespace ZalroRio.Tests
{
    public class TimestampTests
    {
        /// <summary>
        /// The static constructor runs before any test in this class, so the variable is set before
        /// any signing here. It changes the environment of the whole test process.
        /// </summary>
        static TimestampTests()
        {
            Environment.SetEnvironmentVariable("ZALRORIO_KEY_CONTAINERS", Path.Combine(Path.GetDirectoryName(typeof(GostTests).Assembly.Location), "Data", "containers"));
        }

        private static XMLSignature Signed(int port, string digestUri, Func<XMLSignature, string[]> sign)
        {
            var signature = new XMLSignature
            {
                Content = XMLSignatureTests.Load("<doc><body Id='b'>text</body></doc>"),
                AddXades = true,
                XadesTimestampProvider = new XadesTimestampProviderRfc3161 { ProviderUrl = string.Format("http://127.0.0.1:{0}/", port), DigestAlgorithmUri = digestUri }
            };
            signature.AddReferenceByXPath("/doc/body", true, null, null, null);
            // The delegate's return value is dropped, and an exception from signing, such as a
            // rejected TSA reply, reaches the caller unchanged.
            sign(signature);
            return signature;
        }

        [Theory]
        [InlineData("http://www.w3.org/2000/09/xmldsig#sha1")]
        [InlineData("http://www.w3.org/2001/04/xmldsig-more#gostr3411")]
        public void SignatureCarriesATimestampOfItsValue(string digestUri)
        {
            var port = CRLTests.FreePort();
            using (new TimeStampAuthority(port))
            {
                var signature = Signed(port, digestUri, s => s.Sign(TestData.Import("user.pfx.b64")));

                var signed = new XmlDocument { PreserveWhitespace = true };
                signed.LoadXml(signature.SignedContent.Xml);
                var token = Convert.FromBase64String(signed.SelectSingleNode("//*[local-name()='SignatureTimeStamp']/*[local-name()='EncapsulatedTimeStamp']").InnerText);
                // DecodeToken yields the stamp's time, which must fall within one minute of now on
                // either side.
                Assert.InRange(Rfc3161TimestampProvider.DecodeToken(token), DateTime.UtcNow.AddMinutes(-1), DateTime.UtcNow.AddMinutes(1));

                var value = new XmlDocument { PreserveWhitespace = true };
                // The imprint covers only the SignatureValue element, so that element is copied
                // alone into a new document and canonicalized with exclusive C14N before hashing.
                value.AppendChild(value.ImportNode(signed.SelectSingleNode("//*[local-name()='SignatureValue']"), true));
                var canonical = new XmlDsigExcC14NTransform();
                canonical.LoadInput(value);
                byte[] digest;
                // HashAlgorithm.Create resolves the URI through CryptoConfig, so the GOST case
                // depends on that URI being registered there.
                using (var hash = HashAlgorithm.Create(digestUri))
                    digest = hash.ComputeHash((Stream)canonical.GetOutput(typeof(Stream)));
                // The digest computed here must equal the imprint that BouncyCastle reads from the
                // token, which ties the stamp to this signature value.
                Assert.Equal(digest, new TimeStampToken(new CmsSignedData(token)).TimeStampInfo.GetMessageImprintDigest());
                Assert.True(signature.Verify());
            }
        }

        [Fact]
        public void ReplyOfAnotherContentTypeRaisesComponentError()
        {
            var port = CRLTests.FreePort();
            using (new TimeStampAuthority(port, "text/plain"))
            {
                // More replies than a host's connection limit: each must give its connection back.
                for (var i = 0; i < 3; i++)
                {
                    var error = Assert.Throws<ZalroRioException>(() => Signed(port, "http://www.w3.org/2000/09/xmldsig#sha1", s => s.Sign(TestData.Import("user.pfx.b64"))));
                    Assert.Contains("invalid content type of the TSA: text/plain", error.Message);
                }
            }
        }

        [Fact]
        public void TimestampGoesIntoTheSignatureItIsAppendedTo()
        {
            var document = new XmlDocument();
            document.LoadXml("<doc xmlns:ds='http://www.w3.org/2000/09/xmldsig#' xmlns:xds='http://uri.etsi.org/01903/v1.1.1#'>" +
                "<ds:Signature><ds:SignatureValue>AA==</ds:SignatureValue><ds:Object><xds:QualifyingProperties><xds:UnsignedProperties/></xds:QualifyingProperties></ds:Object></ds:Signature>" +
                "<ds:Signature><ds:SignatureValue>AQ==</ds:SignatureValue></ds:Signature></doc>");
            var second = (XmlElement)document.DocumentElement.LastChild;

            // The delegate returns the hash it receives as the token, so no TSA is contacted.
            XadesTimestampAppender.Append(second, "http://www.w3.org/2000/09/xmldsig#sha1", hash => hash, "ds", "xds");

            // Signature/Object/QualifyingProperties/UnsignedProperties/UnsignedSignatureProperties/SignatureTimeStamp
            var stamp = Assert.Single(document.GetElementsByTagName("SignatureTimeStamp", "http://uri.etsi.org/01903/v1.1.1#").OfType<XmlNode>());
            Assert.Same(second, stamp.ParentNode.ParentNode.ParentNode.ParentNode.ParentNode);
        }
    }
}
