using System.Net;
using CryptoPro.Cryptography.Tsp;
using CryptoPro.Tsp;
using Org.BouncyCastle.Cms;
using Org.BouncyCastle.Tsp;
using Org.BouncyCastle.X509.Store;

namespace ZalroRio.XmlSignature.XadesTimestampProvider
{
    public static class Rfc3161TimestampProvider
    {
        public static byte[] GetTimestampFromHash(string providerUrl, byte[] documentDigest, string digestOID)
        {
            const int timeout = TimeStampProvider.MIN_TIMEOUT; // recommended timemout for main time stamp provider

            // Sets TLS 1.2 process-wide for ServicePointManager, which affects every other HTTPS
            // call in the process.
            ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls12;
            // case 4.6 TSP Request Generation
            TimeStampRequestGenerator requestGen = new TimeStampRequestGenerator();
            // Asks the service to include its certificate in the response.
            requestGen.SetCertReq(true);

            TimeStampRequest request = requestGen.Generate(digestOID, documentDigest);

            // case 4.7 Sending TSP Request
            byte[] requestBytes = request.GetEncoded();

            TimeStampProvider provider = new TimeStampProvider(providerUrl);
            TspTransportStream transportStream;
            try
            {
                transportStream = provider.GetTspResponse(requestBytes, timeout);
            }
            catch (System.Threading.ThreadAbortException ex)
            {
                // A thread abort during the request is rethrown as the component's own exception,
                // though the runtime raises the abort again at the end of the catch.
                throw new ZalroRioException(ex.Message, ex);
            }
            byte[] responseBytes;
            try
            {
                responseBytes = transportStream.ReadAll();
            }
            finally
            {
                // The stream is closed even when reading fails.
                transportStream.Close();
            }

            // case 4.8 TSP Response Validation
            TimeStampResponse response = new TimeStampResponse(responseBytes);
            // Check TST validity
            response.Validate(request);

            // The raw encoded response is returned, not a parsed token.
            return responseBytes;
        }
    }
}
