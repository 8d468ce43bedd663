using System.Security;
using System.Security.Permissions;
using System.Security.Cryptography.X509Certificates;
using ZalroRio.Algorithms;
using ZalroRio.Helpers;

namespace ZalroRio.CryptoPro
{
    // Used to wrap certificate's private and public key with Gost3410/Gost34102012 objects
    // that are able to work with encoded permissions (enabled by default in CryptoPro CSP)
    public static class CertificateWrapper
    {
        // PermissionSet - ReflectionPermission
        [ReflectionPermission(SecurityAction.Demand, MemberAccess = true)]
        public static void TryToWrapGostCertificatePublicKey(X509Certificate2 certificate)
        {
            // Check if it is a gost certificate and its PublicKey is not initialized
            if (certificate.PublicKey.Oid.Value == "1.2.643.2.2.19"  && ReflectionHelper.GetPrivateFieldValue<System.Security.Cryptography.X509Certificates.PublicKey>(certificate.PublicKey, X509Certificate2Helper.PublicKeyField) == null)
            {
                // Only when the certificate has no key object yet, so a key that was already
                // injected is never replaced.
                var gostAlg = new Gost3410();
                // The blob comes from decoding the certificate's own key bytes and parameters, so
                // no key container is opened here.
                gostAlg.ImportCspBlob(certificate.ExtractGostPublicKeyBlob());

                // Inject the Gost key into the public key object
                X509Certificate2Helper.SetPublicKey(certificate, gostAlg);
            }
            // These checks are separate ifs rather than else-ifs; since the OIDs differ, at most
            // one branch can run.
            if (certificate.PublicKey.Oid.Value == "1.2.643.7.1.1.1.1"  && ReflectionHelper.GetPrivateFieldValue<System.Security.Cryptography.X509Certificates.PublicKey>(certificate.PublicKey, X509Certificate2Helper.PublicKeyField) == null)
            {
                var gostAlg = new Gost3410_2012_256();
                gostAlg.ImportCspBlob(certificate.ExtractGostPublicKeyBlob());

                // Inject the Gost key into the public key object
                X509Certificate2Helper.SetPublicKey(certificate, gostAlg);
            }
            if (certificate.PublicKey.Oid.Value == "1.2.643.7.1.1.1.2"  && ReflectionHelper.GetPrivateFieldValue<System.Security.Cryptography.X509Certificates.PublicKey>(certificate.PublicKey, X509Certificate2Helper.PublicKeyField) == null)
            {
                var gostAlg = new Gost3410_2012_512();
                gostAlg.ImportCspBlob(certificate.ExtractGostPublicKeyBlob());

                // Inject the Gost key into the public key object
                X509Certificate2Helper.SetPublicKey(certificate, gostAlg);
            }

        }

        [ReflectionPermission(SecurityAction.Demand, MemberAccess = true)]
        public static void TryToWrapGostCertificatePrivateKey(X509Certificate2 certificate)
        {
            // Check if it is a gost certificate and it has private key
            if (certificate.PublicKey.Oid.Value == "1.2.643.2.2.19"  && certificate.HasPrivateKey)
            {
                // Get CSP for this Gost key container 
                var cspObject = X509Certificate2Helper.GetPrivateKeyCspParameters(certificate);
                // The key is bound to the certificate's container, not to a copy of the key.
                var wrapper = new Gost3410(cspObject);
                wrapper.PreloadContainer();
                // Inject the Gost key pair into the private key certificate object
                X509Certificate2Helper.SetPrivateKey(certificate, wrapper);
            }
            // The 2012-256 branch follows the same order: open the container, preload it, then
            // inject.
            if (certificate.PublicKey.Oid.Value == "1.2.643.7.1.1.1.1"  && certificate.HasPrivateKey)
            {
                // Get CSP for this Gost key container 
                var cspObject = X509Certificate2Helper.GetPrivateKeyCspParameters(certificate);
                var wrapper = new Gost3410_2012_256(cspObject);
                wrapper.PreloadContainer();
                // Inject the Gost key pair into the private key certificate object
                X509Certificate2Helper.SetPrivateKey(certificate, wrapper);
            }
            // The 2012-512 branch follows the same order; a certificate with any other OID is left
            // as it is.
            if (certificate.PublicKey.Oid.Value == "1.2.643.7.1.1.1.2"  && certificate.HasPrivateKey)
            {
                // Get CSP for this Gost key container 
                var cspObject = X509Certificate2Helper.GetPrivateKeyCspParameters(certificate);
                var wrapper = new Gost3410_2012_512(cspObject);
                wrapper.PreloadContainer();
                // Inject the Gost key pair into the private key certificate object
                X509Certificate2Helper.SetPrivateKey(certificate, wrapper);
            }
        }
    }
}
