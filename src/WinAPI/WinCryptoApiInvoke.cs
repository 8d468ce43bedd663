using System;
using Microsoft.Win32;
using System.Security.Cryptography;
using System.Runtime.InteropServices;
using ZalroRio.WinAPI.Blob;
using ZalroRio.WinAPI.Handles;

namespace ZalroRio.WinAPI
{
    public static class WinCryptoApiInvoke
    {
        /// <summary>
        /// Unicode names allow container and provider names outside the ANSI code page.
        /// </summary>
        [DllImport(WinCrypto.DLL_ADVAPI32, CharSet = CharSet.Unicode)]
        internal extern static bool CryptAcquireContext(ref SafeProvHandle phProv, [MarshalAs(UnmanagedType.LPWStr)] string pszContainer, [MarshalAs(UnmanagedType.LPWStr)] string pszProvider, uint dwProvType, uint dwFlags);

        [DllImport(WinCrypto.DLL_ADVAPI32)]
        internal extern static bool CryptContextAddRef(IntPtr hProv, IntPtr pdwReserved, uint dwFlags);

        [DllImport(WinCrypto.DLL_ADVAPI32)]
        internal extern static bool CryptImportKey(SafeProvHandle hProv, [MarshalAs(UnmanagedType.LPArray)] byte[] pbData, UInt32 dwDataLen, SafeKeyHandle hPubKey, UInt32 dwFlags, ref SafeKeyHandle phKey);

        [DllImport(WinCrypto.DLL_ADVAPI32)]
        internal extern static bool CryptCreateHash(SafeProvHandle hProv, uint Algid, SafeKeyHandle hKey, uint dwFlags, out SafeHashHandle phHash);

        [DllImport(WinCrypto.DLL_ADVAPI32)]
        internal extern static bool CryptSetHashParam(SafeHashHandle hHash, uint dwParam, [MarshalAs(UnmanagedType.LPArray)] byte[] pbData, uint dwFlags);

        [DllImport(WinCrypto.DLL_ADVAPI32)]
        internal extern static bool CryptDestroyKey(IntPtr hKey);

        [DllImport(WinCrypto.DLL_ADVAPI32)]
        internal extern static bool CryptReleaseContext(IntPtr hProv, uint dwFlags);

        [DllImport(WinCrypto.DLL_ADVAPI32)]
        internal extern static bool CryptGetUserKey(SafeProvHandle hProv, uint dwKeySpec, ref SafeKeyHandle phUserKey);

        [DllImport(WinCrypto.DLL_ADVAPI32)]
        internal extern static bool CryptDestroyHash(IntPtr hHash);

        [DllImport(WinCrypto.DLL_ADVAPI32)]
        internal extern static bool CryptHashData(SafeHashHandle hHash, [MarshalAs(UnmanagedType.LPArray)] byte[] pbData, uint dwDataLen, uint dwFlags);

        [DllImport(WinCrypto.DLL_ADVAPI32)]
        internal extern static bool CryptGetHashParam(SafeHashHandle hHash, uint dwParam, byte[] pbData, out uint pdwDataLen, uint dwFlags);

        /// <summary>
        /// Called with a buffer and a size; on return the size holds the signature's real length.
        /// </summary>
        [DllImport(WinCrypto.DLL_ADVAPI32)]
        internal extern static bool CryptSignHash(SafeHashHandle hHash, uint dwKeySpec, string sDescription, uint dwFlags, [MarshalAs(UnmanagedType.LPArray)] byte[] pbSignature, ref uint pdwSigLen);

        [DllImport(WinCrypto.DLL_ADVAPI32)]
        internal extern static bool CryptVerifySignature(SafeHashHandle hHash, [MarshalAs(UnmanagedType.LPArray)] byte[] pbSignature, uint dwSigLen, SafeKeyHandle hPubKey, string sDescription, uint dwFlags);

        [DllImport(WinCrypto.DLL_ADVAPI32)]
        internal extern static bool CrackSignature(ref ASN1_TSTSignature signatureASN, uint size, byte[] pbSignature, out uint pcbDecoded);
    }
}
