/*
 * Requests an RFC 3161 timestamp for a hash over HTTP, and reads the time back out of a stored
 * token, using Bouncy Castle's TSP classes. GetTimestampFromHash builds a request that asks for
 * the TSA certificate and posts it, then parses the reply. When the reply carries both
 * signing-certificate attributes it drops one of them, then validates the reply against the
 * request and returns the encoded token.
 */
using System;
using System.IO;
using System.Net;
using System.Security.Cryptography;
using Org.BouncyCastle.Asn1;
using Org.BouncyCastle.Asn1.Cms;
using Org.BouncyCastle.Asn1.Pkcs;
using Org.BouncyCastle.Asn1.X509;
using Org.BouncyCastle.Cms;
using Org.BouncyCastle.Tsp;
using AttributeTable = Org.BouncyCastle.Asn1.Cms.AttributeTable;
using ZalroRio.CryptoPro;

namespace ZalroRio.XmlSignature.XadesTimestampProvider
{
    public class Rfc3161TimestampProvider
    {
        public static byte[] GetTimestampFromHash(string url, byte[] hash, string digestMethod)
        {
            object digestAlg = CryptoConfig.CreateFromName(digestMethod);
            if (digestAlg == null)
                throw new ZalroRioException("Unknown digest alg: " + digestMethod);

	        // The OID is looked up from the created object's full type name, so that
	        // implementation type must be registered in CryptoConfig; an unknown type name gives
	        // null.
	        var oid = CryptoConfig.MapNameToOID(digestAlg.GetType().ToString());
            TimeStampRequestGenerator tspGenerator = new TimeStampRequestGenerator();
            // Asking for the certificate makes the TSA include its certificate in the token.
            tspGenerator.SetCertReq(true);
            TimeStampRequest tsq = tspGenerator.Generate(oid, hash);
            byte[] requestBinary = tsq.GetEncoded();
            
            WebRequest request = WebRequest.Create(url);
            request.ContentType = "application/timestamp-query";
            request.Method = "POST";
            request.ContentLength = requestBinary.Length;
            using (Stream requestStream = request.GetRequestStream())
            {
                requestStream.Write(requestBinary, 0, requestBinary.Length);
            }
            TimeStampResponse tsp;
            using (WebResponse response = request.GetResponse())
            {
                Stream responseStream = response.GetResponseStream();
                // The reply stream is parsed inside the using block, before the response is
                // closed.
                if (response.ContentType != "application/timestamp-reply")
                    throw new ZalroRioException(
                        "Response with invalid content type of the TSA: " + response.ContentType);
                tsp = new TimeStampResponse(responseStream);
            }
            // A rejected request comes back without a token, and its status text goes into the
            // exception.
            if (tsp.TimeStampToken == null)
                throw new ZalroRioException("Rfc3161 server provided invalid response: " + tsp.GetStatusString());
            AttributeTable tsa = tsp.TimeStampToken.SignedAttributes;
            if (tsa[PkcsObjectIdentifiers.IdAASigningCertificateV2] != null && tsa[PkcsObjectIdentifiers.IdAASigningCertificate] != null)
            {
                // fix PCA TSA sends both SigningCert and SigningCertV2 as signed attributes, although user can assign only one of them as signed attribute; RFC3161 - 5.4
                // Delete SigningCert as we compute only SigningCertV2 (gost3411 hash)
                var attributes = (System.Collections.Hashtable)ReflectionHelper.GetPrivateFieldValue<AttributeTable>(tsa, "attributes");
                attributes[PkcsObjectIdentifiers.IdAASigningCertificate] = null;
            }
            try
            {
                // Validate checks the reply against the request, including the message imprint;
                // any failure is rethrown wrapped in ZalroRioException.
                tsp.Validate(tsq);
            }
            catch (Exception e)
            {
                throw new ZalroRioException("Rfc3161 server provided invalid response",e);
            }
            return tsp.TimeStampToken.GetEncoded();
        }

        public static DateTime DecodeToken(byte[] timeStampTokenBin)
        {
            // GenTime is the time the TSA wrote into the token's TSTInfo.
            var token = new TimeStampToken(new CmsSignedData(timeStampTokenBin));
            return token.TimeStampInfo.GenTime;
        }
    }
}
