/*
 * Owns a provider context handle and releases it with CryptReleaseContext, returning the result of
 * that call. Zero or minus one is never released.
 */
using Microsoft.Win32.SafeHandles;

namespace ZalroRio.WinAPI.Handles
{
    internal class SafeProvHandle : SafeHandleZeroOrMinusOneIsInvalid
    {
        public SafeProvHandle()
            : base(true)
        {
        }

        protected override bool ReleaseHandle()
        {
            return WinCryptoApiInvoke.CryptReleaseContext(handle, 0);
        }
    }
}
