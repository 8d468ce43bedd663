/*
 * Declares the CryptoAPI and certificate-store functions that the provider, key and hash wrappers
 * call, plus the structure layouts that CRL and certificate-name calls exchange with native code.
 * Handle parameters use the SafeHandle types, so the marshaler fills them on output and keeps them
 * alive during a call. The destroy and release functions take a raw IntPtr because ReleaseHandle
 * passes its own raw handle. The crypt32 imports set SetLastError, so their error codes can be
 * read with Marshal.GetLastWin32Error after a failure.
 */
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
        /// CharSet.Unicode binds to the wide-character entry point, so container and provider names
        /// pass as UTF-16, and a null name passes a null pointer.
        /// </summary>
        [DllImport(WinCrypto.DLL_ADVAPI32, CharSet = CharSet.Unicode)]
        internal extern static bool CryptAcquireContext(ref SafeProvHandle phProv, [MarshalAs(UnmanagedType.LPWStr)] string pszContainer, [MarshalAs(UnmanagedType.LPWStr)] string pszProvider, uint dwProvType, uint dwFlags);

        [DllImport(WinCrypto.DLL_ADVAPI32)]
        internal extern static bool CryptContextAddRef(IntPtr hProv, IntPtr pdwReserved, uint dwFlags);

        /// <summary>
        /// hPubKey is the key that decrypts the blob; CryptoProvider passes
        /// SafeKeyHandle.InvalidHandle when importing a plain public key blob.
        /// </summary>
        [DllImport(WinCrypto.DLL_ADVAPI32)]
        internal extern static bool CryptImportKey(SafeProvHandle hProv, [MarshalAs(UnmanagedType.LPArray)] byte[] pbData, UInt32 dwDataLen, SafeKeyHandle hPubKey, UInt32 dwFlags, ref SafeKeyHandle phKey);

        [DllImport(WinCrypto.DLL_ADVAPI32)]
        internal extern static bool CryptCreateHash(SafeProvHandle hProv, uint Algid, SafeKeyHandle hKey, uint dwFlags, ref SafeHashHandle phHash);

        /// <summary>
        /// Sets one property of a hash object, such as its value, from pbData.
        /// </summary>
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

        /// <summary>
        /// pdwDataLen is in and out: the buffer size on entry, and the count of bytes written or
        /// needed on return.
        /// </summary>
        [DllImport(WinCrypto.DLL_ADVAPI32)]
        internal extern static bool CryptGetHashParam(SafeHashHandle hHash, uint dwParam, byte[] pbData, ref uint pdwDataLen, uint dwFlags);

        /// <summary>
        /// pdwSigLen is in and out in the same way; CryptoProvider passes sDescription as null.
        /// </summary>
        [DllImport(WinCrypto.DLL_ADVAPI32)]
        internal extern static bool CryptSignHash(SafeHashHandle hHash, uint dwKeySpec, string sDescription, uint dwFlags, [MarshalAs(UnmanagedType.LPArray)] byte[] pbSignature, ref uint pdwSigLen);

        /// <summary>
        /// dwSigLen gives the signature length in bytes; hPubKey is the imported public key to
        /// check against.
        /// </summary>
        [DllImport(WinCrypto.DLL_ADVAPI32)]
        internal extern static bool CryptVerifySignature(SafeHashHandle hHash, [MarshalAs(UnmanagedType.LPArray)] byte[] pbSignature, uint dwSigLen, SafeKeyHandle hPubKey, string sDescription, uint dwFlags);

        [DllImport(WinCrypto.DLL_ADVAPI32)]
        internal extern static bool CrackSignature(ref ASN1_TSTSignature signatureASN, uint size, byte[] pbSignature, out uint pcbDecoded);

        /// <summary>
        /// dwParam values for CryptGetHashParam, selecting the hash value itself or its size.
        /// </summary>
        public static class CryptGetHashParamParam
        {
            public const uint HashVal = 2;
            public const uint HashSize = 4;
        }

        /// <summary>
        /// Encoding type flags, combined with bitwise OR where both encodings are accepted.
        /// </summary>
        public const int X509_ASN_ENCODING = 0x00000001;
        public const int PKCS_7_ASN_ENCODING = 0x00010000;

        /// <summary>
        /// Most pointer parameters are IntPtr, so callers can pass IntPtr.Zero for outputs they do
        /// not need; the store and context outputs come back by reference.
        /// </summary>
        [DllImport("crypt32.dll", SetLastError = true)]
        internal extern static bool CryptQueryObject(int dwObjectType, IntPtr pvObject, int dwExpectedContentTypeFlags, int dwExpectedFormatTypeFlags, int dwFlags,
            IntPtr pdwMsgAndCertEncodingType, IntPtr pdwContentType, IntPtr pdwFormatType, ref IntPtr phCertStore, IntPtr phMsg, ref IntPtr ppvContext);

        /// <summary>
        /// Frees a CRL context, such as one returned by CryptQueryObject.
        /// </summary>
        [DllImport("crypt32.dll", SetLastError = true)]
        internal extern static bool CertFreeCRLContext(IntPtr pCrlContext);

        /// <summary>
        /// Writes the formatted name into psz. csz is the buffer size in characters, and the return
        /// value counts the characters written including the terminating null.
        /// </summary>
        [DllImport("crypt32.dll", CharSet = CharSet.Unicode, SetLastError = true)]
        internal extern static int CertNameToStr(int dwCertEncodingType, ref CRYPTOAPI_BLOB pName, int dwStrType, System.Text.StringBuilder psz, int csz);

        /// <summary>
        /// A length-and-pointer pair: pbData points at cbData bytes of native memory.
        /// </summary>
        [StructLayout(LayoutKind.Sequential)]
        public struct CRYPTOAPI_BLOB
        {
            public int cbData;
            public IntPtr pbData;
        }

        /// <summary>
        /// A 64-bit count of 100-nanosecond intervals, split into two 32-bit halves with the low
        /// part first.
        /// </summary>
        [StructLayout(LayoutKind.Sequential)]
        public struct FILETIME
        {
            public uint dwLowDateTime;
            public uint dwHighDateTime;
        }

        [StructLayout(LayoutKind.Sequential)]
        public struct CRYPT_ALGORITHM_IDENTIFIER
        {
            [MarshalAs(UnmanagedType.LPStr)] public string pszObjId;
            public CRYPTOAPI_BLOB Parameters;
        }

        /// <summary>
        /// pbCrlEncoded and cbCrlEncoded describe the encoded CRL, and pCrlInfo points at its
        /// decoded CRL_INFO.
        /// </summary>
        [StructLayout(LayoutKind.Sequential)]
        public struct CRL_CONTEXT
        {
            public int dwCertEncodingType;
            public IntPtr pbCrlEncoded;
            public int cbCrlEncoded;
            public IntPtr pCrlInfo;
            public IntPtr hCertStore;
        }

        /// <summary>
        /// cCRLEntry counts the CRL_ENTRY items at rgCRLEntry, and cExtension counts the
        /// CERT_EXTENSION items at rgExtension.
        /// </summary>
        [StructLayout(LayoutKind.Sequential)]
        public struct CRL_INFO
        {
            public int dwVersion;
            public CRYPT_ALGORITHM_IDENTIFIER SignatureAlgorithm;
            public CRYPTOAPI_BLOB Issuer;
            public FILETIME ThisUpdate;
            public FILETIME NextUpdate;
            public int cCRLEntry;
            public IntPtr rgCRLEntry;
            public int cExtension;
            public IntPtr rgExtension;
        }

        [StructLayout(LayoutKind.Sequential)]
        public struct CRL_ENTRY
        {
            public CRYPTOAPI_BLOB SerialNumber;
            public FILETIME RevocationDate;
            public int cExtension;
            public IntPtr rgExtension;
        }

        [StructLayout(LayoutKind.Sequential)]
        public struct CERT_EXTENSION
        {
            [MarshalAs(UnmanagedType.LPStr)] public string pszObjId;
            /// <summary>
            /// By default bool marshals as a four-byte Win32 BOOL, matching the native field.
            /// </summary>
            public bool fCritical;
            public CRYPTOAPI_BLOB Value;
        }
    }

    /// <summary>
    /// Named only by the CrackSignature declaration, which nothing calls.
    /// </summary>
    internal struct ASN1_TSTSignature
    {
    }
}
