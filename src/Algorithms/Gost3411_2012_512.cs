/*
 * Exposes a HashAlgorithm that forwards every call to one inner implementation chosen in the
 * constructor. It uses Gost3411_2012_512CryptoServiceProvider when Helper.IsCryptoProInstalled is
 * true, and otherwise CspGost3411_2012_512 with Helper's default provider type.
 */
using System.Security.Cryptography;
using CryptoPro.Sharpei;
using ZalroRio.Helpers;

namespace ZalroRio.Algorithms
{
    public class Gost3411_2012_512 : HashAlgorithm
    {
        private readonly HashAlgorithm _target;
	
        public Gost3411_2012_512()
        {
            if (Helper.IsCryptoProInstalled())
                _target = new Gost3411_2012_512CryptoServiceProvider();
            else
                _target = new CspGost3411_2012_512(Helper.GetDefaultGost3410CspTypeId());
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
            // Finishing the inner hash with an empty block leaves its Hash holding the digest of
            // every byte passed through HashCore.
            _target.TransformFinalBlock(new byte[0], 0, 0);
            return _target.Hash;
        }
    }
}
