/*
 * Owns a CryptoAPI hash handle and destroys it with CryptDestroyHash when it is released; zero and
 * minus one count as no handle.
 */
using Microsoft.Win32.SafeHandles;

namespace ZalroRio.WinAPI.Handles
{
    public class SafeHashHandle : SafeHandleZeroOrMinusOneIsInvalid
    {
        public SafeHashHandle()
            : base(true)
        {
        }

        protected override bool ReleaseHandle()
        {
            WinCryptoApiInvoke.CryptDestroyHash(handle);
            return true;
        }
    }
}
