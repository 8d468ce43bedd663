/*
 * Verifies GOST 34.10-2012 512-bit signatures over a precomputed hash through a Gost3410_2012_512
 * key for the .NET signature framework.
 */
using ZalroRio.Algorithms;
using ZalroRio.Helpers;
using System.Security.Cryptography;

namespace ZalroRio.XmlSignature
{
    /// <summary>
    /// Десериализация подписи
    /// </summary>
    public class Gost3410_2012_512SignatureDeformatter : AsymmetricSignatureDeformatter
    {
        private Gost3410_2012_512 _key;

        /// <inheritdoc />
        public override void SetKey(AsymmetricAlgorithm key)
        {
            // Rejects any key whose simple type name differs from that of Gost3410_2012_512 before
            // the cast.
            if (!key.IsKnownGost3410_2012_512())
                throw new ZalroRioException("Gost 3410_2012_512 has to be supported");
            _key = (Gost3410_2012_512)key;
        }

        /// <inheritdoc />
        public override void SetHashAlgorithm(string strName)
        {
        }

        /// <inheritdoc />
        public override bool VerifySignature(byte[] rgbHash, byte[] rgbSignature)
        {
            // Without a prior SetKey, _key is null here.
            return _key.VerifyHash(rgbHash, rgbSignature);
        }
    }
}
