/*
 * Verifies GOST 34.10-2001 signatures over a precomputed hash through a Gost3410 key, as a .NET
 * signature deformatter.
 */
using ZalroRio.Algorithms;
using ZalroRio.Helpers;
using System.Security.Cryptography;

namespace ZalroRio.XmlSignature
{
    /// <summary>
    /// Десериализация подписи
    /// </summary>
    public class Gost3410SignatureDeformatter : AsymmetricSignatureDeformatter
    {
        private Gost3410 _key;

        /// <inheritdoc />
        public override void SetKey(AsymmetricAlgorithm key)
        {
            if (!key.IsKnownGost3410())
                throw new ZalroRioException("Gost 3410 has to be supported");
            _key = (Gost3410)key;
        }

        /// <inheritdoc />
        public override void SetHashAlgorithm(string strName)
        {
        }

        /// <inheritdoc />
        public override bool VerifySignature(byte[] rgbHash, byte[] rgbSignature)
        {
            // SetKey has to run first, otherwise _key is null. The hash algorithm name is ignored,
            // so rgbHash is used as given.
            return _key.VerifyHash(rgbHash, rgbSignature);
        }
    }
}
