/*
 * Presents a GOST 34.11-2012 256-bit hash as a HashAlgorithm by forwarding each block to an inner
 * implementation chosen once in the constructor. When Helper.IsCryptoProInstalled is true, that is
 * the Sharpei 2012-256 service provider; otherwise it is a CspGost3411_2012_256 over the default
 * GOST 34.10 provider type.
 */
using System.Security.Cryptography;
using ZalroRio.WinAPI.Handles;
using ZalroRio.WinAPI;
using ZalroRio.Helpers;

namespace ZalroRio.Algorithms
{
    public class Gost3411_2012_256 : HashAlgorithm
    {
        private readonly HashAlgorithm _target;

        public Gost3411_2012_256()
        {
            if (Helper.IsCryptoProInstalled())
            {
                _target = new global::CryptoPro.Sharpei.Gost3411_2012_256CryptoServiceProvider();
            }
            else
            {
                _target = new CspGost3411_2012_256(Helper.GetDefaultGost3410CspTypeId());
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
