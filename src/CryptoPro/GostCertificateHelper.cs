/*
 * Adds an extension method that decodes a certificate's encoded key value and encoded algorithm
 * parameters into a provider key blob through CspBlobAsnDecoder.
 */
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using ZalroRio.Helpers;

namespace ZalroRio.CryptoPro
{
    public static class GostCertificateHelper
    {
        public static byte[] ExtractGostPublicKeyBlob(this X509Certificate2 certificate)
        {
            // Any OID other than the three listed throws ZalroRioException, so other certificates
            // never reach the decoder.
            if (certificate.PublicKey.Oid.Value != "1.2.643.2.2.19" && 
                certificate.PublicKey.Oid.Value != "1.2.643.7.1.1.1.1" &&
                certificate.PublicKey.Oid.Value != "1.2.643.7.1.1.1.2" )
                throw new ZalroRioException("a gost certificate is required");

            return CspBlobAsnDecoder.DecodePublicKeyObject(certificate.PublicKey.EncodedKeyValue.RawData, certificate.PublicKey.EncodedParameters.RawData);
        }
    }
}
