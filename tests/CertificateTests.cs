/*
 * Checks Certificate against files from TestData. It covers the fields read from user.pem, an
 * unchanged thumbprint after re-importing the object's own Export output, the replacement of every
 * cached field when a second certificate is imported into the same object, the private key from a
 * PFX, and IsValid failing without a trusted chain. ComponentManager's version string is checked
 * here too.
 */
using System;
using System.Globalization;
using System.Security.Cryptography.X509Certificates;
using Xunit;

namespace ZalroRio.Tests
{
    public class CertificateTests
    {
        [Fact]
        public void ComponentManagerReportsVersion()
        {
            Assert.Equal("0.0.0.0", new ComponentManager().GetVersion());
        }

        [Fact]
        public void ImportOfPemReadsItsFields()
        {
            var certificate = TestData.Import("user.pem");

            // Names come with O before CN here, while CRLTests expects the CRL issuer as CN then
            // O.
            Assert.Equal("O=ZalroRio, CN=ZalroRio User", certificate.SubjectName);
            Assert.Equal("O=ZalroRio, CN=ZalroRio Test CA", certificate.IssuerName);
            Assert.Equal("1A2B3C", certificate.SerialNumber);
            Assert.Equal("BBE83D33675AB43D49A880AB6B35DE5863C370FA", certificate.Thumbprint);
            // sha256WithRSAEncryption is the certificate's signature algorithm;
            // 1.2.840.113549.1.1.1 below is the rsaEncryption key OID.
            Assert.Equal("1.2.840.113549.1.1.11", certificate.Algorithm);
            Assert.True(DateTime.Parse(certificate.ValidFromDate) < DateTime.Now);
            Assert.True(DateTime.Parse(certificate.ValidToDate) > DateTime.Now.AddYears(5));
            Assert.True(certificate.KeyUsage.IsDigitalSignatureEnabled);
            Assert.True(certificate.KeyUsage.IsKeyEnciphermentEnabled);
            Assert.False(certificate.KeyUsage.IsKeyCertSignEnabled);
            Assert.Equal(2048, certificate.PublicKey.AlgorithmIdentifier.KeySize);
            Assert.Equal("1.2.840.113549.1.1.1", certificate.PublicKey.KeyValueOid);
            Assert.Equal("BQA=", certificate.PublicKey.ParametersRawData);
            // 270 is the DER size of an RSA public key with a 2048-bit modulus. That is 4 bytes of
            // sequence header, 261 for the modulus integer with its tag, length and leading zero
            // byte, and 5 for a 3-byte exponent.
            Assert.Equal(270, Convert.FromBase64String(certificate.PublicKey.KeyValueRawData).Length);
            Assert.Equal(4, certificate.Extensions.Count);
            Assert.Equal("2.5.29.15", certificate.Extensions.Item(0).Oid);
            Assert.True(certificate.Extensions.Item(0).IsCritical);
            // A PEM certificate carries no private key, so both checks see none.
            Assert.False(certificate.HasPrivateKey);
            Assert.Null(certificate.PrivateKey);
        }

        [Fact]
        public void ImportOfBareBase64GivesTheSameCertificateAndExportsIt()
        {
            var pem = TestData.Import("user.pem");
            var bare = new Certificate();
            // Export gives bare base64 of the DER, which Import accepts as well and which the next
            // assert decodes with Convert.FromBase64String.
            bare.Import(pem.Export());

            Assert.Equal(pem.Thumbprint, bare.Thumbprint);
            Assert.Equal(new X509Certificate2(Convert.FromBase64String(bare.Export())).Thumbprint, pem.Thumbprint);
        }

        [Fact]
        public void ImportIntoACertificateThatHoldsOneReplacesItAndItsCaches()
        {
            var certificate = TestData.Import("user.pem");
            Assert.Equal(4, certificate.Extensions.Count);

            // Importing into an object that already holds user.pem must replace every cached
            // field. The extension count falling from 4 to 0 shows that the cached collection is
            // rebuilt.
            certificate.Import(TestData.Read("other.pem"));

            Assert.Equal("O=ZalroRio, CN=ZalroRio Other", certificate.SubjectName);
            Assert.Equal("4D5E", certificate.SerialNumber);
            Assert.Equal("48C09CEF29DE51BF235D39EE67D9D67B269D4F8E", certificate.Thumbprint);
            Assert.Equal(0, certificate.Extensions.Count);
        }

        [Fact]
        public void ImportOfPfxGivesThePrivateKey()
        {
            // user.pfx.b64 holds the PFX as base64 text; unlike the PEM, it carries the private
            // key.
            var certificate = TestData.Import("user.pfx.b64");

            Assert.True(certificate.HasPrivateKey);
            Assert.Equal(2048, certificate.PrivateKey.KeySize);
            Assert.Equal("http://www.w3.org/2000/09/xmldsig#rsa-sha1", certificate.PrivateKey.SignatureAlgorithm);
        }

        [Fact]
        public void IsValidIsFalseWithoutATrustedChain()
        {
            Assert.False(TestData.Import("user.pem").IsValid());
        }
    }
}
