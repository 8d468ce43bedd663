using Microsoft.Win32.SafeHandles;

namespace ZalroRio.WinAPI.Handles
{
    public class SafeKeyHandle : SafeHandleZeroOrMinusOneIsInvalid
    {
        public SafeKeyHandle()
            : base(true)
        {
        }

        /// <summary>
        /// No key: what CryptoAPI takes as a zero HCRYPTKEY.
        /// </summary>
        public static SafeKeyHandle InvalidHandle
        {
            get { return new SafeKeyHandle(); }
        }

        protected override bool ReleaseHandle()
        {
            return WinCryptoApiInvoke.CryptDestroyKey(handle);
        }
    }
}
