/*
 * Describes the Gost3410_2012_512 signature to SignatureDescription users such as SignedXml. It
 * pairs the Gost3410_2012_512 key with the Gost3411_2012_512 digest and the matching formatter and
 * deformatter types.
 */
using System.Security.Cryptography;

using ZalroRio.Algorithms;

namespace ZalroRio.XmlSignature
{
  public class Gost3410_2012_512SignatureDescription : SignatureDescription
  {
    public Gost3410_2012_512SignatureDescription()
    {
      KeyAlgorithm = typeof(Gost3410_2012_512).AssemblyQualifiedName;
      DigestAlgorithm = typeof(Gost3411_2012_512).AssemblyQualifiedName;
      FormatterAlgorithm = typeof(Gost3410_2012_512SignatureFormatter).AssemblyQualifiedName;
      DeformatterAlgorithm = typeof(Gost3410_2012_512SignatureDeformatter).AssemblyQualifiedName;
    }

    public override HashAlgorithm CreateDigest()
    {
      // Each call returns a new digest object, so callers never share hash state.
      return new Gost3411_2012_512();
    }

    public override AsymmetricSignatureFormatter CreateFormatter(AsymmetricAlgorithm key)
    {
      var item = new Gost3410_2012_512SignatureFormatter();
      // The key is bound before the formatter is returned, so callers can sign without another
      // setup step.
      item.SetKey(key);
      return item;
    }

    public override AsymmetricSignatureDeformatter CreateDeformatter(AsymmetricAlgorithm key)
    {
      var item = new Gost3410_2012_512SignatureDeformatter();
      item.SetKey(key);
      return item;      
    }
  }
}
