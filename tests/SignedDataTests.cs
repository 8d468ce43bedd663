/*
 * Tests CMS signing and verification through SignedData, along with access to the Windows
 * certificate store and registry. Sign returns a base64 signature. Each signature is checked by
 * the component's Verify, whose int result is compared with SignedDataVerificationResult values,
 * and in the first test also by decoding it with SignedCms. CRLs added to a verifier stay on it
 * across Verify calls, so one instance can add, verify and remove. The store and registry tests
 * change current-user state and remove it again.
 */
using System;
using System.Security.Cryptography.Pkcs;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using Xunit;

namespace ZalroRio.Tests
{
    public class SignedDataTests
    {
        /// <summary>
        /// SignedData.Content is base64 text, so the same string is later compared with the Content
        /// that Verify leaves on the verifier.
        /// </summary>
        private static readonly string Content = Convert.ToBase64String(Encoding.UTF8.GetBytes("signed text"));

        private static CRL Crl()
        {
            var crl = new CRL();
            crl.Import(TestData.Read("list.crl.pem"));
            return crl;
        }

        private static Signer Signer(string pfx)
        {
            // With EndCertOnly, the attached test expects exactly one certificate among those
            // Verify reports: the signer's own.
            var signer = new Signer { Certificate = TestData.Import(pfx), Options = SignerOptions.EndCertOnly };
            signer.AuthenticatedAttributes.DocumentName = "contract.txt";
            signer.AuthenticatedAttributes.DocumentDescription = "a contract";
            signer.AuthenticatedAttributes.DateOfSign = "2026-12-01T10:00:00Z";
            return signer;
        }

        [Fact]
        public void AttachedSignVerifiesAndCarriesAttributesAndCertificate()
        {
            var sign = new SignedData { Content = Content }.Sign(Signer("other.pfx.b64"), false, null);

            var cms = new SignedCms();
            cms.Decode(Convert.FromBase64String(sign));
            Assert.False(cms.Detached);
            // Attributes are looked up by OID and cast to the matching Pkcs9 type. If an attribute
            // is absent, Find returns null and the member access throws.
            Assert.Equal("contract.txt", ((Pkcs9DocumentName)Find(cms, "1.3.6.1.4.1.311.88.2.1")).DocumentName);
            Assert.Equal("a contract", ((Pkcs9DocumentDescription)Find(cms, "1.3.6.1.4.1.311.88.2.2")).DocumentDescription);
            // ToUniversalTime normalizes the decoded time's kind before it is compared with a UTC
            // value.
            Assert.Equal(new DateTime(2026, 12, 1, 10, 0, 0, DateTimeKind.Utc), ((Pkcs9SigningTime)Find(cms, "1.2.840.113549.1.9.5")).SigningTime.ToUniversalTime());

            var verifier = new SignedData();
            verifier.AddCRL(Crl());
            Assert.Equal((int)SignedDataVerificationResult.Ok, verifier.Verify(sign, null, (int)SignedDataVerifyOptions.SignatureAndValidCertificate));
            Assert.Equal(Content, verifier.Content);
            Assert.Equal(1, verifier.Certificates.Count);
            Assert.Equal("O=ZalroRio, CN=ZalroRio Other", verifier.Certificates.Item(0).SubjectName);
        }

        private static Pkcs9AttributeObject Find(SignedCms cms, string oid)
        {
            // Only the first signer's signed attributes are searched, and only the first value of
            // the first matching attribute is returned.
            foreach (var attribute in cms.SignerInfos[0].SignedAttributes)
                if (attribute.Oid.Value == oid)
                    return (Pkcs9AttributeObject)attribute.Values[0];
            return null;
        }

        [Fact]
        public void DetachedSignVerifiesOnlyAgainstTheSameContent()
        {
            // The second argument requests a detached signature, so any verifier must be given the
            // original content through its Content.
            var sign = new SignedData { Content = Content }.Sign(Signer("other.pfx.b64"), true, System.Reflection.Missing.Value);

            Assert.Equal((int)SignedDataVerificationResult.Ok, new SignedData { Content = Content }.Verify(sign, true, null));
            var altered = Convert.ToBase64String(Encoding.UTF8.GetBytes("altered text"));
            // The same signature over different content yields Faild rather than an exception.
            Assert.Equal((int)SignedDataVerificationResult.Faild, new SignedData { Content = altered }.Verify(sign, true, null));
        }

        [Fact]
        public void CertificateRevokedByAnAddedCrlIsInvalid()
        {
            var sign = new SignedData { Content = Content }.Sign(Signer("user.pfx.b64"), false, false);
            var verifier = new SignedData();
            var crl = Crl();
            verifier.AddCRL(crl);

            Assert.Equal(1, verifier.GetCRLs().Count);
            // The added CRL makes the user certificate invalid under full certificate validation,
            // while SignatureAndCertificate still returns Ok.
            Assert.Equal((int)SignedDataVerificationResult.OkButCertificateIsInvalid, verifier.Verify(sign, false, (int)SignedDataVerifyOptions.SignatureAndValidCertificate));
            Assert.Equal((int)SignedDataVerificationResult.Ok, verifier.Verify(sign, false, (int)SignedDataVerifyOptions.SignatureAndCertificate));
            // Once the CRL is removed, the same verifier returns Ok again, so the invalid result
            // came from the added CRL.
            verifier.RemoveCRL(crl);
            Assert.Equal((int)SignedDataVerificationResult.Ok, verifier.Verify(sign, false, (int)SignedDataVerifyOptions.SignatureAndValidCertificate));
        }
    }

    public class StoreAndRegistryTests
    {
        [Fact]
        public void StoreListsACertificatePutIntoIt()
        {
            // Export returns base64, so the certificate is rebuilt from the decoded bytes for the
            // platform store API.
            var certificate = new X509Certificate2(Convert.FromBase64String(TestData.Import("other.pem").Export()));
            using (var my = new X509Store(StoreName.My, StoreLocation.CurrentUser))
            {
                my.Open(OpenFlags.ReadWrite);
                my.Add(certificate);
                // The finally removes the certificate even when the assert fails, so the user's
                // store is not left changed.
                try
                {
                    var store = new Store();
                    store.Open((int)StoreLocation.CurrentUser, "My", (int)OpenFlags.ReadOnly);
                    Assert.Equal(1, store.Certificates.Find((int)X509FindType.FindByThumbprint, certificate.Thumbprint, null).Count);
                }
                finally
                {
                    my.Remove(certificate);
                }
            }
        }

        [Theory]
        [InlineData("REG_SZ", "text")]
        [InlineData("REG_EXPAND_SZ", "expandable")]
        [InlineData("REG_DWORD", "4660")]
        [InlineData("REG_BINARY", "0A1B2C")]
        public void RegistryValueReadsBackAndIsGoneAfterDelete(string type, string value)
        {
            var registry = new Registry();
            // Each registry type writes to its own value name, so theory cases do not overwrite
            // one another.
            var name = @"HKCU\Software\ZalroRioTests\" + type;

            registry.RegWrite(name, value, type);
            // RegRead returns text for every type: the DWORD comes back as decimal and the binary
            // value as hex digits.
            Assert.Equal(value, registry.RegRead(name));

            registry.RegDelete(name);
            // Reading a deleted value throws the component exception instead of returning a value.
            Assert.Throws<ZalroRioException>(() => registry.RegRead(name));
        }
    }
}
