// Stand-in for an RFC 3161 time-stamp authority: a small HTTP server on 127.0.0.1 at a given port
// that answers application/timestamp-query with application/timestamp-reply, the tokens signed
// with its own RSA key and certificate, made when it starts, for the digest algorithm asked.
// BouncyCastle's TSP classes do the work. By hand: mono ZalroRio.Tsa.exe <port>
using System;
using System.Collections;
using System.IO;
using System.Net;
using System.Threading;
using Org.BouncyCastle.Asn1.X509;
using Org.BouncyCastle.Crypto;
using Org.BouncyCastle.Crypto.Generators;
using Org.BouncyCastle.Crypto.Operators;
using Org.BouncyCastle.Math;
using Org.BouncyCastle.Security;
using Org.BouncyCastle.Tsp;
using Org.BouncyCastle.X509;
using Org.BouncyCastle.X509.Store;

namespace ZalroRio.Tsa
{
    public sealed class TimeStampAuthority : IDisposable
    {
        private readonly HttpListener _listener = new HttpListener();
        private readonly TimeStampTokenGenerator _tokens;
        private readonly Thread _thread;
        private long _serial;

        public TimeStampAuthority(int port, string replyContentType = "application/timestamp-reply")
        {
            var keys = new RsaKeyPairGenerator();
            keys.Init(new KeyGenerationParameters(new SecureRandom(), 2048));
            var key = keys.GenerateKeyPair();
            var certificate = new X509V3CertificateGenerator();
            var name = new X509Name("CN=ZalroRio stand-in TSA");
            certificate.SetSerialNumber(BigInteger.One);
            certificate.SetIssuerDN(name);
            certificate.SetSubjectDN(name);
            certificate.SetNotBefore(DateTime.UtcNow.AddDays(-1));
            certificate.SetNotAfter(DateTime.UtcNow.AddYears(1));
            certificate.SetPublicKey(key.Public);
            certificate.AddExtension(X509Extensions.ExtendedKeyUsage, true, new ExtendedKeyUsage(KeyPurposeID.IdKPTimeStamping));
            Certificate = certificate.Generate(new Asn1SignatureFactory("SHA256WITHRSA", key.Private));

            _tokens = new TimeStampTokenGenerator(key.Private, Certificate, TspAlgorithms.Sha256, "1.2.3.4.1");
            _tokens.SetCertificates(X509StoreFactory.Create("Certificate/Collection", new X509CollectionStoreParameters(new[] { Certificate })));
            ReplyContentType = replyContentType;

            _listener.Prefixes.Add(string.Format("http://127.0.0.1:{0}/", port));
            _listener.Start();
            _thread = new Thread(Serve) { IsBackground = true };
            _thread.Start();
        }

        public X509Certificate Certificate { get; private set; }

        public string ReplyContentType { get; private set; }

        private void Serve()
        {
            while (_listener.IsListening)
            {
                HttpListenerContext context;
                try
                {
                    context = _listener.GetContext();
                }
                catch (HttpListenerException)
                {
                    return;
                }
                catch (ObjectDisposedException)
                {
                    return;
                }

                try
                {
                    var request = new TimeStampRequest(context.Request.InputStream);
                    var generator = new TimeStampResponseGenerator(_tokens, (IList)TspAlgorithms.Allowed);
                    var reply = generator.Generate(request, BigInteger.ValueOf(Interlocked.Increment(ref _serial)), DateTime.UtcNow).GetEncoded();
                    context.Response.ContentType = ReplyContentType;
                    context.Response.OutputStream.Write(reply, 0, reply.Length);
                }
                catch (Exception e)
                {
                    // Any exception here, such as a request body that cannot be parsed, gives HTTP
                    // 400 with the exception message as plain text. RFC 3161 answers a malformed
                    // request with a TimeStampResp whose status is rejection and whose failure
                    // info is badDataFormat.
                    context.Response.StatusCode = 400;
                    var text = System.Text.Encoding.UTF8.GetBytes(e.Message);
                    context.Response.OutputStream.Write(text, 0, text.Length);
                }
                context.Response.Close();
            }
        }

        public void Dispose()
        {
            _listener.Close();
        }

        public static void Main(string[] args)
        {
            using (new TimeStampAuthority(int.Parse(args[0])))
            {
                Console.WriteLine("Time-stamp authority on http://127.0.0.1:{0}/, Enter stops it", args[0]);
                Console.ReadLine();
            }
        }
    }
}
