/*
 * Describes GOST R 34.10-2012 256-bit signatures for the .NET signature framework: it names the
 * key, digest, formatter and deformatter types, and creates the digest along with a formatter and
 * deformatter already bound to a given key.
 */
using System.Security.Cryptography;
using ZalroRio.Algorithms;

namespace ZalroRio.XmlSignature
{
    public class Gost3410_2012_256SignatureDescription : SignatureDescription
    {
        public Gost3410_2012_256SignatureDescription()
        {
            KeyAlgorithm = typeof(Gost3410_2012_256).AssemblyQualifiedName;
            DigestAlgorithm = typeof(Gost3411_2012_256).AssemblyQualifiedName;
            FormatterAlgorithm = typeof(Gost3410_2012_256SignatureFormatter).AssemblyQualifiedName;
            DeformatterAlgorithm = typeof(Gost3410_2012_256SignatureDeformatter).AssemblyQualifiedName;
        }

        public override HashAlgorithm CreateDigest()
        {
            return new Gost3411_2012_256();
        }

        public override AsymmetricSignatureFormatter CreateFormatter(AsymmetricAlgorithm key)
        {
            var result = new Gost3410_2012_256SignatureFormatter();
            // The formatter is tied to the supplied key here, so callers can sign straight away;
            // the deformatter below is prepared the same way for verification.
            result.SetKey(key);
            return result;
        }

        public override AsymmetricSignatureDeformatter CreateDeformatter(AsymmetricAlgorithm key)
        {
            var result = new Gost3410_2012_256SignatureDeformatter();
            result.SetKey(key);
            return result;
        }
    }
}
