/*
 * Groups winscard.h values for smart card calls: context scope, share mode, card disposition on
 * disconnect, and protocol flags.
 */
namespace ZalroRio.WinAPI
{
    /// <summary>
    /// The winscard.h values that WinSmartCardAPIInvoke names.
    /// </summary>
    internal static class WinSCard
    {
        public const int SCARD_SCOPE_USER = 0;
        public const int SCARD_SCOPE_SYSTEM = 2;

        public const int SCARD_SHARE_EXCLUSIVE = 1;
        public const int SCARD_SHARE_SHARED = 2;
        public const int SCARD_SHARE_DIRECT = 3;

        public const int SCARD_LEAVE_CARD = 0;
        public const int SCARD_RESET_CARD = 1;

        /// <summary>
        /// Protocol values are bits, so T0 | T1 gives 3 and accepts either protocol.
        /// </summary>
        public const int SCARD_PROTOCOL_T0 = 1;
        public const int SCARD_PROTOCOL_T1 = 2;
    }
}
