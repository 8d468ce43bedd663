/*
 * Declares the WinSCard functions and enums that SCardProvider uses, and turns their status codes
 * into exceptions. These functions return their status directly rather than through the thread's
 * last error, so CheckLastError is given the returned value.
 */
using System;
using System.ComponentModel;
using System.Runtime.InteropServices;
using System.Runtime.ConstrainedExecution;
using Microsoft.Win32.SafeHandles;
using System.Security.Permissions;

namespace ZalroRio.WinAPI
{
    internal static class WinSmartCardAPIInvoke
    {
        public enum SCOPE
        {
            System = WinSCard.SCARD_SCOPE_SYSTEM,
            User = WinSCard.SCARD_SCOPE_USER
        };

        /// <summary>
        /// phContext points at memory the caller allocates, and the new context handle is written
        /// there.
        /// </summary>
        [DllImport("winscard.dll")]
        public static extern uint SCardEstablishContext(
            uint scope, IntPtr pvReserved1, IntPtr pvReserved2, IntPtr phContext
        );

        [DllImport("winscard.dll", SetLastError = true)]
        public static extern uint SCardIsValidContext(
            IntPtr hContext
        );

        [DllImport("winscard.dll")]
        public static extern uint SCardReleaseContext(
            IntPtr hContext
        );

        [DllImport("winscard.dll")]
        public static extern uint SCardListReaders(
            IntPtr hContext, string mszGroups,
            IntPtr mszReaders, out uint pcchReaders
        );

        [DllImport("winscard.dll")]
        public static extern uint SCardConnect(
            IntPtr hContext, string mszReader,
            uint dwShareMode, uint dwPreferredProtocols,
            out IntPtr phCard, out uint pdwActiveProtocol
        );

        /// <summary>
        /// Shared, Exclusive and Direct are share modes for SCardConnect; Leave and Reset are
        /// dispositions for SCardDisconnect.
        /// </summary>
        public enum CardAccessMode
        {
            Shared = WinSCard.SCARD_SHARE_SHARED,
            Exclusive = WinSCard.SCARD_SHARE_EXCLUSIVE,
            Direct = WinSCard.SCARD_SHARE_DIRECT,
            Leave = WinSCard.SCARD_LEAVE_CARD,
            Reset = WinSCard.SCARD_RESET_CARD
        };

        public enum CardProtocol
        {
            T0 = WinSCard.SCARD_PROTOCOL_T0,
            T1 = WinSCard.SCARD_PROTOCOL_T1
        };

        [DllImport("winscard.dll")]
        public static extern uint SCardDisconnect(
            IntPtr hCard, uint dwDisposition
        );

        /// <summary>
        /// Zero means success. Any other value, warnings included, throws a Win32Exception built
        /// from that code, whose message the system supplies.
        /// </summary>
        public static void CheckLastError(uint retValue)
        {
            if (retValue > 0)
                throw new Win32Exception((int)retValue);
        }
    }
}
