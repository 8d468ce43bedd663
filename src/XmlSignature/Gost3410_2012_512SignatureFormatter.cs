/*
 * Adapts a Gost3410_2012_512 key to the AsymmetricSignatureFormatter contract. SetKey accepts only
 * keys that AsymmetricAlgorithmHelper recognizes, and CreateSignature passes the hash straight to
 * the key. SetKey must run first, because _key is null until then; the hash name is ignored.
 */
using System.Security.Cryptography;
using ZalroRio.Algorithms;
using ZalroRio.Helpers;

namespace ZalroRio.XmlSignature
{
    public class Gost3410_2012_512SignatureFormatter : AsymmetricSignatureFormatter
    {
        private Gost3410_2012_512 _key;

        public override void SetKey(AsymmetricAlgorithm key)
        {
            if(!AsymmetricAlgorithmHelper.IsKnownGost3410_2012_512(key))
                throw new ZalroRioException("Gost 3410_2012_512 has to be supported");
            _key = (Gost3410_2012_512)key;
        }

        public override void SetHashAlgorithm(string strName)
        {
            //Should work for Gost3411_2012_512
        }

        public override byte[] CreateSignature(byte[] rgbHash)
        {
            return _key.SignHash(rgbHash);
        }
    }
}
