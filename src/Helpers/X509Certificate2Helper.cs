using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using ZalroRio.CryptoPro;

namespace ZalroRio.Helpers
{
    /// <summary>
    /// These helpers read and write private members of X509Certificate2 and PublicKey by name, so
    /// they depend on those framework internals keeping the same field and method names.
    /// </summary>
    public static class X509Certificate2Helper
    {
        public static CspParameters GetPrivateKeyCspParameters(this X509Certificate2 certificate)
        {
            CspParameters parameters = new CspParameters();
            // The private key location is read from the certificate's native context through the
            // framework's own private GetPrivateKeyInfo, which fills parameters in place.
            object m_safeCertContext = ReflectionHelper.GetPrivateFieldValue<X509Certificate2>(certificate, "m_safeCertContext");
            ReflectionHelper.CallPrivateStaticMethod<X509Certificate2>("GetPrivateKeyInfo", new object[] { m_safeCertContext, parameters });
            return parameters;
        }

        public static void SetPrivateKey(this X509Certificate2 certificate, AsymmetricAlgorithm privateKey)
        {
            // Stores the key directly so the certificate's PrivateKey returns this object.
            ReflectionHelper.SetPrivateField<X509Certificate2>(certificate, "m_privateKey", privateKey);
        }

        /// <summary>
        /// The PublicKey field that holds its key object: m_key on .NET Framework, _key on Mono.
        /// </summary>
        public static readonly string PublicKeyField = Helper.IsMono ? "_key" : "m_key";

        /// <summary>
        /// The key object of a PublicKey: the one injected by SetPublicKey, which Mono's PublicKey.Key
        /// does not read, or else PublicKey.Key.
        /// </summary>
        public static AsymmetricAlgorithm GetKey(this System.Security.Cryptography.X509Certificates.PublicKey publicKey)
        {
            return (AsymmetricAlgorithm)ReflectionHelper.GetPrivateFieldValue(publicKey, PublicKeyField) ?? publicKey.Key;
        }

        public static void SetPublicKey(this X509Certificate2 certificate, AsymmetricAlgorithm publicKey)
        {
            ReflectionHelper.SetPrivateField<System.Security.Cryptography.X509Certificates.PublicKey>(certificate.PublicKey, PublicKeyField, publicKey);
        }
    }
}
