/*
 * Presents a GOST 34.11 hash as a HashAlgorithm by forwarding each block to an inner
 * implementation chosen once in the constructor. When Helper.IsCryptoProInstalled is true, that is
 * the Sharpei service provider; otherwise it is a CspGost3411 built over the provider type from
 * Helper.GetDefaultGost3410CspTypeId.
 */
using System.Security.Cryptography;
using ZalroRio.Helpers;

namespace ZalroRio.Algorithms
{
    public class Gost3411 : HashAlgorithm
    {
        private readonly HashAlgorithm _target;

        public Gost3411()
        {
            if (Helper.IsCryptoProInstalled())
            {
                _target = new global::CryptoPro.Sharpei.Gost3411CryptoServiceProvider();
            }
            else
            {
                _target = new CspGost3411(Helper.GetDefaultGost3410CspTypeId());
            }
        }

        public override void Initialize()
        {
            _target.Initialize();
        }

        protected override void HashCore(byte[] array, int ibStart, int cbSize)
        {
            _target.TransformBlock(array, ibStart, cbSize, null, 0);
        }

        protected override byte[] HashFinal()
        {
            // An empty final block closes the inner hash, so its Hash property then holds the
            // digest.
            _target.TransformFinalBlock(new byte[0], 0, 0);
            return _target.Hash;
        }
    }
}
