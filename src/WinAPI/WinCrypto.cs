/*
 * Holds CryptoAPI constants for platform calls and error handling: flags for acquiring a provider
 * context, and the provider error codes. In CryptoProviderErrorCode, only the first member has an
 * explicit value; each later member is one more than the one before, so the order of the members
 * fixes their values.
 */
namespace ZalroRio.WinAPI
{
    /// <summary>
    /// CryptoAPI names and values from wincrypt.h and winerror.h.
    /// </summary>
    public static class WinCrypto
    {
        public const string DLL_ADVAPI32 = "advapi32.dll";
        public const uint CRYPT_VERIFYCONTEXT = 0xF0000000;
        public const uint CRYPT_MACHINE_KEYSET = 0x20;
        public const uint CRYPT_SILENT = 0x40;
        /// <summary>
        /// This equals CryptoProviderErrorCode.NTE_BAD_SIGNATURE, which is the sixth member
        /// counting up from 0x80090001.
        /// </summary>
        public const uint NTE_BAD_SIGNATURE = 0x80090006;
    }

    /// <summary>
    /// The NTE_ codes of winerror.h, 0x80090001 to 0x80090021.
    /// </summary>
    public enum CryptoProviderErrorCode : uint
    {
        NTE_BAD_UID = 0x80090001,
        NTE_BAD_HASH,
        NTE_BAD_KEY,
        NTE_BAD_LEN,
        NTE_BAD_DATA,
        NTE_BAD_SIGNATURE,
        NTE_BAD_VER,
        NTE_BAD_ALGID,
        NTE_BAD_FLAGS,
        NTE_BAD_TYPE,
        NTE_BAD_KEY_STATE,
        NTE_BAD_HASH_STATE,
        NTE_NO_KEY,
        NTE_NO_MEMORY,
        NTE_EXISTS,
        NTE_PERM,
        NTE_NOT_FOUND,
        NTE_DOUBLE_ENCRYPT,
        NTE_BAD_PROVIDER,
        NTE_BAD_PROV_TYPE,
        NTE_BAD_PUBLIC_KEY,
        NTE_BAD_KEYSET,
        NTE_PROV_TYPE_NOT_DEF,
        NTE_PROV_TYPE_ENTRY_BAD,
        NTE_KEYSET_NOT_DEF,
        NTE_KEYSET_ENTRY_BAD,
        NTE_PROV_TYPE_NO_MATCH,
        NTE_SIGNATURE_FILE_BAD,
        NTE_PROVIDER_DLL_FAIL,
        NTE_PROV_DLL_NOT_FOUND,
        NTE_BAD_KEYSET_PARAM,
        NTE_FAIL,
        /// <summary>
        /// Counting up from 0x80090001 across 33 members, NTE_SYS_ERR lands on 0x80090021.
        /// </summary>
        NTE_SYS_ERR
    }
}
