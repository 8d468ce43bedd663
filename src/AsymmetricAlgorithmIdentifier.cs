/*
 * Wraps a .NET AsymmetricAlgorithm in a COM-visible class so that COM clients can hold a key
 * object and read its signature algorithm and key size.
 */
namespace ZalroRio
{
    using System.Runtime.InteropServices;
    using System.Security.Cryptography;

    [ClassInterface(ClassInterfaceType.None)]
    [ComDefaultInterface(typeof(IAsymmetricAlgorithmIdentifier))]
    [ComVisible(true)]
    [Guid("4455E4AD-ADDC-4A16-AE34-1CEB86715F2C")]
    public class AsymmetricAlgorithmIdentifier : IAsymmetricAlgorithmIdentifier
    {
        public AsymmetricAlgorithmIdentifier(AsymmetricAlgorithm cryptoProvider)
        {
            CryptoProvider = cryptoProvider;
        }

        /// <summary>
        /// Internal, so only this assembly can reach the underlying algorithm. Both public
        /// properties read straight through it, and the constructor accepts null, so a null
        /// provider makes them throw NullReferenceException.
        /// </summary>
        internal AsymmetricAlgorithm CryptoProvider { get; private set; }

        public string SignatureAlgorithm
        {
            get
            {
                return CryptoProvider.SignatureAlgorithm;
            }
        }

        public int KeySize
        {
            get
            {
                return CryptoProvider.KeySize;
            }
        }
    }
}
