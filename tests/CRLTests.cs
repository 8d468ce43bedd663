/*
 * Checks the CRL class against one test list: Import of the PEM text and of the bare base64 body,
 * IsValid on serials, on certificates and on a wrong argument type, the provider error on data
 * that is not a CRL, and Load from an HTTP URL. For Load, a local HttpListener serves the list,
 * once with no timeout and once with one. Every path that reads the list ends in AssertListed, so
 * issuer, validity, serial and both entries are held to the same expected values.
 */
using System;
using System.ComponentModel;
using System.Net;
using System.Net.Sockets;
using System.Threading.Tasks;
using Xunit;

namespace ZalroRio.Tests
{
    public class CRLTests
    {
        /// <summary>
        /// The CRL's issue time in UTC. The CRL's date properties are strings; the asserts parse
        /// them and compare them with this moment in local time, so they expect those strings in
        /// the machine's time zone. DateTime equality compares ticks only, so the Kind does not
        /// matter.
        /// </summary>
        private static readonly DateTime Issued = new DateTime(2026, 12, 13, 10, 56, 13, DateTimeKind.Utc);

        private static string Pem
        {
            get { return TestData.Read("list.crl.pem"); }
        }

        private static string Bare
        {
            // Keeps only the base64 body by dropping the armour lines and the newlines. One test
            // imports it as text, and the URL test decodes it to the DER bytes it serves.
            get { return Pem.Replace("-----BEGIN X509 CRL-----", "").Replace("-----END X509 CRL-----", "").Replace("\n", ""); }
        }

        private static void AssertListed(CRL crl)
        {
            Assert.Equal("CN=ZalroRio Test CA, O=ZalroRio", crl.IssuerName);
            Assert.Equal(Issued.ToLocalTime(), DateTime.Parse(crl.ValidFromDate));
            Assert.Equal(new DateTime(2036, 12, 10, 10, 56, 13, DateTimeKind.Utc).ToLocalTime(), DateTime.Parse(crl.ValidToDate));
            // Serials are expected as uppercase hex of the stored bytes, leading zero bytes
            // included: 020120 here and 008F01 for the first entry.
            Assert.Equal("020120", crl.SerialNumber);
            Assert.Equal(2, crl.CRLItemList.Count);
            Assert.Equal("008F01", crl.CRLItemList.Item(0).CertSerialNumber);
            // Reason codes follow RFC 5280, where 1 is keyCompromise; the first entry is expected
            // to give 0.
            Assert.Equal(0, crl.CRLItemList.Item(0).ReasonCode);
            Assert.Equal("1A2B3C", crl.CRLItemList.Item(1).CertSerialNumber);
            Assert.Equal(1, crl.CRLItemList.Item(1).ReasonCode);
            // The second entry's revocation time is two seconds before the list's issue time, that
            // is 10:56:11 UTC.
            Assert.Equal(Issued.AddSeconds(-2).ToLocalTime(), DateTime.Parse(crl.CRLItemList.Item(1).RevocationDate));
        }

        [Fact]
        public void ImportOfPemAndOfBareBase64ReadsTheList()
        {
            var pem = new CRL();
            pem.Import(Pem);
            AssertListed(pem);

            var bare = new CRL();
            bare.Import(Bare);
            AssertListed(bare);
        }

        [Fact]
        public void IsValidTellsRevokedSerialsAndCertificates()
        {
            var crl = new CRL();
            // With nothing imported, IsValid already returns false, so an empty CRL never reports
            // a serial as valid.
            Assert.False(crl.IsValid("1A2B3C"));
            crl.Import(Pem);

            // Serials match without regard to case: lowercase 1a2b3c is still found revoked, while
            // 4D5E, which is not listed, counts as valid.
            Assert.False(crl.IsValid("1a2b3c"));
            Assert.True(crl.IsValid("4D5E"));
            // IsValid also takes a Certificate. The results match the serials that
            // CertificateTests asserts: 1A2B3C for user.pem and 4D5E for other.pem.
            Assert.False(crl.IsValid(TestData.Import("user.pem")));
            Assert.True(crl.IsValid(TestData.Import("other.pem")));
            // Any other argument type, here an int, must raise ZalroRioException rather than
            // return false.
            Assert.Throws<ZalroRioException>(() => crl.IsValid(42));
        }

        [Fact]
        public void ImportOfTextThatIsNotACrlRaisesTheProviderError()
        {
            // Three bytes of base64 that are not a CRL must give a Win32Exception with this
            // HRESULT as NativeErrorCode. The cast needs unchecked because 0x80091009 is above
            // int.MaxValue.
            var error = Assert.Throws<Win32Exception>(() => new CRL().Import(Convert.ToBase64String(new byte[] { 1, 2, 3 })));
            Assert.Equal(unchecked((int)0x80091009), error.NativeErrorCode);
        }

        [Fact]
        public void LoadFromUrlWithAndWithoutTimeOut()
        {
            var port = FreePort();
            using (var listener = new HttpListener())
            {
                listener.Prefixes.Add(string.Format("http://127.0.0.1:{0}/", port));
                listener.Start();
                var server = Task.Run(() =>
                {
                    // Serves exactly two requests, one for each Load call below, each with the
                    // same DER body. server.Wait then confirms that both arrived within five
                    // seconds.
                    for (var i = 0; i < 2; i++)
                    {
                        var context = listener.GetContext();
                        var body = Convert.FromBase64String(Bare);
                        context.Response.ContentType = "application/pkix-crl";
                        context.Response.OutputStream.Write(body, 0, body.Length);
                        context.Response.Close();
                    }
                });

                var crl = new CRL();
                // Missing.Value passes the timeout as omitted, the way a COM caller leaves out an
                // optional argument; the second Load gives 5000 instead.
                crl.Load(string.Format("http://127.0.0.1:{0}/list.crl", port), System.Reflection.Missing.Value);
                AssertListed(crl);
                var withTimeOut = new CRL();
                withTimeOut.Load(string.Format("http://127.0.0.1:{0}/list.crl", port), 5000);
                AssertListed(withTimeOut);
                Assert.True(server.Wait(5000));
            }
        }

        /// <summary>
        /// Lets the system pick a free loopback port by binding port 0, reads that port and
        /// releases it for the HttpListener to take.
        /// </summary>
        internal static int FreePort()
        {
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            var port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            return port;
        }
    }
}
