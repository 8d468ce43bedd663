/*
 * Checks GOST support end to end. Each hash URI must resolve through HashAlgorithm.Create to its
 * class and give the expected digest both in one call and in two pieces. GOST certificates must
 * read their key OID and key size and survive an export round trip. XML signed with each test key
 * must verify against its certificate and fail once the body changes. The static constructor runs
 * once before any test: it sets the key container folder and creates an XMLSignature whose result
 * is dropped.
 */
using System;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using System.Xml;
using Xunit;
using ZalroRio.Algorithms;

namespace ZalroRio.Tests
{
    public class GostTests
    {
        static GostTests()
        {
            // Points the key stub at the containers folder under Data, beside the test assembly,
            // before any test asks for a key.
            Environment.SetEnvironmentVariable("ZALRORIO_KEY_CONTAINERS", Path.Combine(Path.GetDirectoryName(typeof(GostTests).Assembly.Location), "Data", "containers"));
            new XMLSignature();
        }

        /// <summary>
        /// Lowercase hex without dashes, the form the InlineData rows use for their digests.
        /// </summary>
        private static string Hex(byte[] bytes)
        {
            return BitConverter.ToString(bytes).Replace("-", "").ToLowerInvariant();
        }

        [Theory]
        [InlineData("urn:ietf:params:xml:ns:cpxmlsec:algorithms:gostr3411", typeof(Gost3411), "This is message, length=32 bytes", "2cefc2f7b7bdc514e18ea57fa74ff357e7fa17d652c75f69cb1be7893ede48eb")]
        [InlineData("http://www.w3.org/2001/04/xmldsig-more#gostr3411", typeof(Gost3411), "", "981e5f3ca30c841487830f84fb433e13ac1101569b9c13584ac483234cd656c0")]
        [InlineData("urn:ietf:params:xml:ns:cpxmlsec:algorithms:gostr34112012-256", typeof(Gost3411_2012_256), "012345678901234567890123456789012345678901234567890123456789012", "9d151eefd8590b89daa6ba6cb74af9275dd051026bb149a452fd84e5e57b5500")]
        [InlineData("urn:ietf:params:xml:ns:cpxmlsec:algorithms:gostr34112012-512", typeof(Gost3411_2012_512), "012345678901234567890123456789012345678901234567890123456789012", "1b54d01a4af5b9d5cc3d86d68d285462b19abc2475222f35c085122be4ba1ffa00ad30f8767b3a82384c6574f024c311e2a481332b08ef7f41797891c1646f48")]
        public void HashGivesTheStandardDigestInOneBlockAndInSeveral(string uri, Type type, string message, string digest)
        {
            var data = Encoding.ASCII.GetBytes(message);
            using (var hash = HashAlgorithm.Create(uri))
            {
                Assert.IsType(type, hash);
                Assert.Equal(digest, Hex(hash.ComputeHash(data)));
                // Hashing twice with one object checks that ComputeHash leaves it ready for the
                // next message.
                Assert.Equal(digest, Hex(hash.ComputeHash(data)));
            }

            using (var hash = HashAlgorithm.Create(uri))
            {
                // Feeds the message in two calls. The 63-byte messages go as 31 then 32 bytes, the
                // 32-byte one as 16 and 16, and the empty message as 0 and 0.
                var half = data.Length / 2;
                // With a null output buffer, TransformBlock only feeds the hash.
                hash.TransformBlock(data, 0, half, null, 0);
                hash.TransformFinalBlock(data, half, data.Length - half);
                Assert.Equal(digest, Hex(hash.Hash));
            }
        }

        /// <summary>
        /// Key sizes count both public-key coordinates: 512 for the 256-bit curves of GOST R
        /// 34.10-2001 and 2012-256, and 1024 for the 512-bit curve.
        /// </summary>
        [Theory]
        [InlineData("gost2001.pem", "1.2.643.2.2.19", 512)]
        [InlineData("gost2012_256.pem", "1.2.643.7.1.1.1.1", 512)]
        [InlineData("gost2012_512.pem", "1.2.643.7.1.1.1.2", 1024)]
        public void ImportOfGostCertificateReadsItsFields(string file, string keyOid, int keySize)
        {
            var certificate = TestData.Import(file);

            Assert.StartsWith("O=ZalroRio, CN=ZalroRio GOST ", certificate.SubjectName);
            Assert.Equal("O=ZalroRio, CN=ZalroRio GOST CA", certificate.IssuerName);
            // All three certificates are expected to carry the same signature algorithm, whatever
            // their own key type.
            Assert.Equal("1.2.643.7.1.1.3.2", certificate.Algorithm);
            Assert.Equal(keyOid, certificate.PublicKey.KeyValueOid);
            Assert.Equal(keySize, certificate.PublicKey.AlgorithmIdentifier.KeySize);
            Assert.False(certificate.HasPrivateKey);
            var exported = new Certificate();
            // A round trip through Export and Import must keep the thumbprint.
            exported.Import(certificate.Export());
            Assert.Equal(certificate.Thumbprint, exported.Thumbprint);
        }

        /// <summary>
        /// Each row names a key container, which is also the base name of its certificate file. It
        /// also gives the SignatureMethod and DigestMethod URIs that the signed XML must carry.
        /// </summary>
        public static readonly object[][] Keys =
        {
            new object[] { "gost2001", "http://www.w3.org/2001/04/xmldsig-more#gostr34102001-gostr3411", "http://www.w3.org/2001/04/xmldsig-more#gostr3411" },
            new object[] { "gost2012_256", "urn:ietf:params:xml:ns:cpxmlsec:algorithms:gostr34102012-gostr34112012-256", "urn:ietf:params:xml:ns:cpxmlsec:algorithms:gostr34112012-256" },
            new object[] { "gost2012_512", "urn:ietf:params:xml:ns:cpxmlsec:algorithms:gostr34102012-gostr34112012-512", "urn:ietf:params:xml:ns:cpxmlsec:algorithms:gostr34112012-512" },
        };

        /// <summary>
        /// Opens an existing container by name, with the given provider type and no provider name,
        /// in the class for that key: Gost3410 for gost2001, then the 2012 classes for 256 and 512.
        /// </summary>
        private static AsymmetricAlgorithm Key(string name, int providerType)
        {
            var parameters = new CspParameters(providerType, null, name) { Flags = CspProviderFlags.UseExistingKey };
            return name == "gost2001" ? new Gost3410(parameters)
                : name == "gost2012_256" ? (AsymmetricAlgorithm)new Gost3410_2012_256(parameters)
                : new Gost3410_2012_512(parameters);
        }

        [Theory]
        [MemberData(nameof(Keys))]
        public void SignWithGostKeyVerifiesWithItsCertificate(string name, string signatureMethod, string digestMethod)
        {
            // Signs once with provider type 77 and once with 75, so each key must load and sign
            // under either.
            foreach (var providerType in new[] { 77, 75 })
            {
                var signature = new XMLSignature { Content = XMLSignatureTests.Load("<doc><body Id='b'>text</body></doc>") };
                signature.AddReferenceByXPath("/doc/body", true, null, null, null);
                signature.SignWitPrivateKey(new AsymmetricAlgorithmIdentifier(Key(name, providerType)));

                var xml = signature.SignedContent.Xml;
                Assert.Contains("SignatureMethod Algorithm=\"" + signatureMethod + "\"", xml);
                Assert.Contains("DigestMethod Algorithm=\"" + digestMethod + "\"", xml);
                // Appends a KeyInfo holding the matching certificate as bare base64 just before
                // the Signature's closing tag, which gives the verifier a public key. KeyInfo lies
                // outside SignedInfo, so adding it leaves the signature intact.
                var keyInfo = string.Format("<ds:KeyInfo><ds:X509Data><ds:X509Certificate>{0}</ds:X509Certificate></ds:X509Data></ds:KeyInfo></ds:Signature>",
                    TestData.Import(name + ".pem").Export());
                var received = xml.Replace("</ds:Signature>", keyInfo);
                Assert.True(new XMLSignature { SignedContent = XMLSignatureTests.Load(received) }.Verify());
                // Changing the signed body text must fail verification, because the reference's
                // digest no longer matches.
                Assert.False(new XMLSignature { SignedContent = XMLSignatureTests.Load(received.Replace(">text<", ">other<")) }.Verify());
            }
        }
    }
}
