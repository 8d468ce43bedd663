/*
 * Holds general Win32 interop: the SECURITY_ATTRIBUTES layout, and a direct import of kernel32's
 * GetLastError, which CryptoProvider.VerifyHash reads after a failed verification.
 */
using System;
using System.Runtime.InteropServices;

namespace ZalroRio.WinAPI
{
    public class WinCommon
    {
        [StructLayout(LayoutKind.Sequential)]
        public struct SECURITY_ATTRIBUTES
        {
            public int nLength;
            public IntPtr lpSecurityDescriptor;
            public int bInheritHandle;
        }

        [DllImport("kernel32.dll", CharSet = CharSet.Auto)]
        public static extern uint GetLastError();
    }
}
