/*
 * Defines the exception raised for cryptographic provider failures, and a helper that turns the
 * most recent error code into a readable message. GetLastErrorText reads the code once from
 * WinCommon.GetLastError and looks it up in a single switch. The switch covers a few small numeric
 * codes and a run of CryptoProviderErrorCode values. Any code it does not list gets a generic
 * "Error #" text. Callers must call the helper right after the failing operation, so that no other
 * call replaces the stored code first.
 */
using System;
using System.Runtime.Serialization;

namespace ZalroRio.WinAPI
{
    /// <summary>
    /// Adds no state of its own; every constructor hands its arguments unchanged to
    /// ZalroRioException, so catch blocks can tell provider failures apart by type alone.
    /// </summary>
    public class CryptoProviderException : ZalroRioException
    {

        /// <summary>
        /// Parameterless form, leaving the message to whatever default the base class supplies.
        /// </summary>
        public CryptoProviderException()
            : base()
        {
        }

        /// <summary>
        /// Carries a message, typically the text built by GetLastErrorText.
        /// </summary>
        public CryptoProviderException(string message)
            : base(message)
        {
        }

        /// <summary>
        /// Keeps the original exception as the inner exception so its stack trace survives being
        /// wrapped.
        /// </summary>
        public CryptoProviderException(string message, Exception innerException)
            : base(message,innerException)
        {
        }

        /// <summary>
        /// Deserialization constructor, protected so only runtime serialization and derived types
        /// call it; it rebuilds the state stored in info.
        /// </summary>
        protected CryptoProviderException(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
        }
        /// <summary>
        /// Static, so a caller can build the message before it creates the exception.
        /// </summary>
        public static string GetLastErrorText()
        {
            // Reads the code exactly once; every branch below tests this saved copy, so later
            // calls that overwrite the stored error cannot affect the result.
            long error = WinCommon.GetLastError();

            switch (error)
            {

                // These plain numbers are tested before the enum values; each has its own
                // explanatory text instead of a hexadecimal prefix.
                case 2L:
                    return "The profile of the user is not loaded and cannot be found. This happens when the application impersonates a user, for example, the IUSR_ComputerName account.";

                case 87L:
                    return "One of the parameters contains a value that is not valid. This is most often a pointer that is not valid.";

                case 8L:
                    return "The operating system ran out of memory during the operation.";

                case 170L:
                    return "Some CSPs set this error if the CRYPT_DELETEKEYSET flag value is set and another thread or process is using this key container.";


                // Each enum member is cast to long to match the type of error; C# rejects
                // duplicate case labels, so each code maps to exactly one message.
                case (long)CryptoProviderErrorCode.NTE_BAD_UID:
                    return "#0x80090001 - Bad UID.";

                case (long)CryptoProviderErrorCode.NTE_BAD_HASH:
                    return "#0x80090002 - Bad hash.";

                case (long)CryptoProviderErrorCode.NTE_BAD_KEY:
                    return "#0x80090003 - Bad key.";

                case (long)CryptoProviderErrorCode.NTE_BAD_LEN:
                    return "#0x80090004 - Bad length.";



                // From here on each message carries its code in hexadecimal, counting up by one
                // per case, so a logged text can be matched to its code directly.
                case (long)CryptoProviderErrorCode.NTE_BAD_DATA:
                    return "#0x80090005 - Bad data.";

                case (long)CryptoProviderErrorCode.NTE_BAD_SIGNATURE:
                    return "#0x80090006 - Invalid signature.";

                case (long)CryptoProviderErrorCode.NTE_BAD_VER:
                    return "#0x80090007 - Bad version of provider.";

                case (long)CryptoProviderErrorCode.NTE_BAD_ALGID:
                    return "#0x80090008 - Invalid algorithm specified.";

                case (long)CryptoProviderErrorCode.NTE_BAD_FLAGS:
                    return "#0x80090009 - Invalid flags specified.";

                case (long)CryptoProviderErrorCode.NTE_BAD_TYPE:
                    return "#0x8009000A - Invalid type specified.";

                case (long)CryptoProviderErrorCode.NTE_BAD_KEY_STATE:
                    return "#0x8009000B - Key not valid for use in specified state.";

                case (long)CryptoProviderErrorCode.NTE_BAD_HASH_STATE:
                    return "#0x8009000C - Hash not valid for use in specified state.";



                case (long)CryptoProviderErrorCode.NTE_NO_KEY:
                    return "#0x8009000D - Key does not exist.";

                case (long)CryptoProviderErrorCode.NTE_NO_MEMORY:
                    return "#0x8009000E - Insufficient memory available for the operation.";

                case (long)CryptoProviderErrorCode.NTE_EXISTS:
                    return "#0x8009000F - Object already exists.";

                case (long)CryptoProviderErrorCode.NTE_PERM:
                    return "#0x80090010 - Access denied.";

                case (long)CryptoProviderErrorCode.NTE_NOT_FOUND:
                    return "#0x80090011 - Object was not found.";

                case (long)CryptoProviderErrorCode.NTE_DOUBLE_ENCRYPT:
                    return "#0x80090012 - Data already encrypted.";

                case (long)CryptoProviderErrorCode.NTE_BAD_PROVIDER:
                    return "#0x80090013 - Invalid provider specified.";

                case (long)CryptoProviderErrorCode.NTE_BAD_PROV_TYPE:
                    return "#0x80090014 - Invalid provider type specified.";



                case (long)CryptoProviderErrorCode.NTE_BAD_PUBLIC_KEY:
                    return "#0x80090015 - Invalid provider public key.";

                case (long)CryptoProviderErrorCode.NTE_BAD_KEYSET:
                    return "#0x80090016 - Keyset does not exist";

                case (long)CryptoProviderErrorCode.NTE_PROV_TYPE_NOT_DEF:
                    return "#0x80090017 - Provider type not defined.";

                case (long)CryptoProviderErrorCode.NTE_PROV_TYPE_ENTRY_BAD:
                    return "#0x80090018 - Invalid registration for provider type.";



                case (long)CryptoProviderErrorCode.NTE_KEYSET_NOT_DEF:
                    return "#0x80090019 - The keyset not defined.";

                case (long)CryptoProviderErrorCode.NTE_KEYSET_ENTRY_BAD:
                    return "#0x8009001A - Invalid keyset registration.";

                case (long)CryptoProviderErrorCode.NTE_PROV_TYPE_NO_MATCH:
                    return "#0x8009001B - Provider type does not match registered value.";

                case (long)CryptoProviderErrorCode.NTE_SIGNATURE_FILE_BAD:
                    return "#0x8009001C - Corrupt digital signature file.";

                case (long)CryptoProviderErrorCode.NTE_PROVIDER_DLL_FAIL:
                    return "#0x8009001D - Provider DLL failed to initialize correctly.";

                case (long)CryptoProviderErrorCode.NTE_PROV_DLL_NOT_FOUND:
                    return "#0x8009001E - Provider DLL not found.";

                case (long)CryptoProviderErrorCode.NTE_BAD_KEYSET_PARAM:
                    return "#0x8009001F - Invalid keyset parameter.";

                case (long)CryptoProviderErrorCode.NTE_FAIL:
                    return "#0x80090020 - Internal error occurred.";

                case (long)CryptoProviderErrorCode.NTE_SYS_ERR:
                    return "#0x80090021 - Base error occurred.";

            }

            // Fallback for any unlisted code, printed in decimal; for example, an error of 5
            // yields "Error #5".
            return "Error #" + error.ToString();
        }
    }
}
