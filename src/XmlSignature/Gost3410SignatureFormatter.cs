/*
 * Signs a hash with a GOST 34.10 key for SignatureDescription users. SetKey must run first,
 * because CreateSignature passes the hash unchanged to the stored key's SignHash.
 */
using System.Security.Cryptography;

using ZalroRio.Algorithms;
using ZalroRio.Helpers;

namespace ZalroRio.XmlSignature
{
  public class Gost3410SignatureFormatter : AsymmetricSignatureFormatter
  {
    private Gost3410 _key;

    public override void SetKey(AsymmetricAlgorithm key)
    {
      // Only keys that AsymmetricAlgorithmHelper recognises pass; any other key throws and leaves
      // the previous key in place.
      if (!AsymmetricAlgorithmHelper.IsKnownGost3410(key))
      {
        throw new ZalroRioException("Gost 3410 has to be supported");
      }

      _key = (Gost3410)key;
    }

    public override void SetHashAlgorithm(string strName)
    {
    }

    public override byte[] CreateSignature(byte[] rgbHash)
    {
      return _key.SignHash(rgbHash);
    }
  }
}
