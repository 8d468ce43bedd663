/*
 * Describes the GOST 34.10 signature to code that works through SignatureDescription, such as
 * SignedXml. It names the key, digest, formatter and deformatter types, and creates the digest and
 * the key-bound formatter or deformatter.
 */
using System.Security.Cryptography;

using ZalroRio.Algorithms;

namespace ZalroRio.XmlSignature
{
  public class Gost3410SignatureDescription : SignatureDescription
  {
    public Gost3410SignatureDescription()
    {
      // Assembly-qualified names let these types be resolved by name from outside this assembly.
      KeyAlgorithm = typeof(Gost3410).AssemblyQualifiedName;
      DigestAlgorithm = typeof(Gost3411).AssemblyQualifiedName;
      FormatterAlgorithm = typeof(Gost3410SignatureFormatter).AssemblyQualifiedName;
      DeformatterAlgorithm = typeof(Gost3410SignatureDeformatter).AssemblyQualifiedName;
    }

    public override HashAlgorithm CreateDigest()
    {
      return new Gost3411();
    }

    public override AsymmetricSignatureFormatter CreateFormatter(AsymmetricAlgorithm key)
    {
      var item = new Gost3410SignatureFormatter();
      // SetKey runs before the formatter is returned, so it is ready to sign; an unsuitable key
      // throws ZalroRioException here.
      item.SetKey(key);
      return item;
    }

    public override AsymmetricSignatureDeformatter CreateDeformatter(AsymmetricAlgorithm key)
    {
      var item = new Gost3410SignatureDeformatter();
      item.SetKey(key);
      return item;      
    }
  }
}
