/*
 * Adapts a Gost3410_2012_256 key to the AsymmetricSignatureDeformatter contract. SetKey accepts
 * only keys that AsymmetricAlgorithmHelper recognizes, and VerifySignature passes the hash and
 * signature straight to the key. SetKey must run first, because _key is null until then; the hash
 * name is ignored.
 */
using System.Security.Cryptography;
using ZalroRio.Algorithms;
using ZalroRio.Helpers;

namespace ZalroRio.XmlSignature
{
    public class Gost3410_2012_256SignatureDeformatter : AsymmetricSignatureDeformatter
    {
        private Gost3410_2012_256 _key;

        public override void SetKey(AsymmetricAlgorithm key)
        {
            if(!AsymmetricAlgorithmHelper.IsKnownGost3410_2012_256(key))
                throw new ZalroRioException("Gost 3410_2012_256 has to be supported");
            _key = (Gost3410_2012_256)key;
        }

        public override void SetHashAlgorithm(string strName)
        {
            //Should work for Gost3411_2012_256
        }

        public override bool VerifySignature(byte[] rgbHash, byte[] rgbSignature)
        {
            return _key.VerifyHash(rgbHash, rgbSignature);
        }
    }
}
