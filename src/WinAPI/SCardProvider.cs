/*
 * Answers two smart-card questions through the WinSCard API: which readers exist, and whether a
 * card is in a given reader. Each public method opens its own user-scope context, makes its calls
 * and releases the context when its using block ends. The nested Context class owns that handle
 * and also releases it from its finalizer if Dispose is never reached. CheckLastError turns any
 * non-zero status into a Win32Exception, apart from the two no-card codes that IsCardInside treats
 * as false.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Runtime.InteropServices;
using Microsoft.Win32;
using System.Security.Cryptography;

namespace ZalroRio.WinAPI
{
    class SCardProvider
    {
        /// <summary>
        /// Holds one context handle; zero means none is held, which Close relies on.
        /// </summary>
        private class Context : IDisposable
        {
            private IntPtr _hContext = System.IntPtr.Zero;

            private Context()
            {
            }

            public static Context Open(WinSmartCardAPIInvoke.SCOPE scope)
            {
                Context context = new Context();

                // SCardEstablishContext writes the handle through a pointer, so a pointer-sized
                // unmanaged cell is allocated for it and freed in finally whether or not the call
                // succeeds. If the call fails, the new Context keeps a zero handle, and its
                // finalizer has nothing to release.
                IntPtr ppContext = Marshal.AllocHGlobal(Marshal.SizeOf(context._hContext));

                try
                {
                    WinSmartCardAPIInvoke.CheckLastError(
                        WinSmartCardAPIInvoke.SCardEstablishContext((uint) scope, IntPtr.Zero, IntPtr.Zero, ppContext)
                    );

                    context._hContext = Marshal.ReadIntPtr(ppContext);
                }
                finally
                {
                    Marshal.FreeHGlobal(ppContext);
                }

                return context;
            }

            public void Close()
            {
                // The handle is cleared before the calls, so neither Dispose nor the finalizer
                // releases the same context twice, even when a call below throws.
                if (_hContext != System.IntPtr.Zero)
                {
                    IntPtr hContext = _hContext;
                    _hContext = IntPtr.Zero;

                    // The validity check runs first, so an invalid context throws and
                    // SCardReleaseContext is not called for it.
                    WinSmartCardAPIInvoke.CheckLastError(
                        WinSmartCardAPIInvoke.SCardIsValidContext(hContext)
                    );

                    WinSmartCardAPIInvoke.CheckLastError(
                        WinSmartCardAPIInvoke.SCardReleaseContext(hContext)
                    );
                }
            }

            public IntPtr ContextPtr
            {
                get { return _hContext; }
            }

            public void Dispose()
            {
                Close();
                GC.SuppressFinalize(this);
            }

            /// <summary>
            /// Runs on the finalizer thread when Dispose was never called or its Close threw; a
            /// context that Close already took is not released again.
            /// </summary>
            ~Context()
            {
                Close();
            }
        }

        #region Методы

        /// <summary>
        /// List of available smart-card readers
        /// </summary>
        public static string[] ListReaders()
        {
            using (Context context = Context.Open(WinSmartCardAPIInvoke.SCOPE.User))
            {
                uint bufferSize;

                // With mszGroups null, readers from all groups are listed. This first call passes
                // no buffer and only reports the list size; the second call fills a buffer of that
                // size.
                WinSmartCardAPIInvoke.CheckLastError(
                    WinSmartCardAPIInvoke.SCardListReaders(context.ContextPtr, null, System.IntPtr.Zero, out bufferSize)
                );

                byte[] buffer = new byte[bufferSize];

                // Pinning keeps the buffer's address fixed while native code writes to it; finally
                // unpins it even when the second call throws.
                GCHandle pbBuffer = GCHandle.Alloc(buffer, GCHandleType.Pinned);

                try
                {
                    WinSmartCardAPIInvoke.CheckLastError(
                        WinSmartCardAPIInvoke.SCardListReaders(context.ContextPtr, null, pbBuffer.AddrOfPinnedObject(), out bufferSize)
                    );

                    // The result is a multi-string of names, each ended by NUL with an extra NUL
                    // at the end, read in the system ANSI code page. For example, R1 NUL R2 NUL
                    // NUL trims to R1 NUL R2 and splits into R1 and R2.
                    string str = System.Text.Encoding.Default.GetString(buffer);
                    return str.Trim(new char[] { '\0' }).Split(new char[] { '\0' });
                }
                finally
                {
                    if (pbBuffer.IsAllocated)
                        pbBuffer.Free();
                }
            }
        }


        /// <summary>
        /// Проверяет, вставлена ли смарт карта в указанный считыватель
        /// </summary>
        /// <param name="readerName">Имя считывателя</param>
        /// <returns>true если карта вставлена и false если нет</returns>
        public static bool IsCardInside(string readerName)
        {
            using (Context context = Context.Open(WinSmartCardAPIInvoke.SCOPE.User))
            {
                IntPtr hConnection;
                uint dwActiveProtocol;

                // The test is a shared-mode connection that accepts either T0 or T1; a successful
                // connection means a card is present.
                uint retValue = WinSmartCardAPIInvoke.SCardConnect(context.ContextPtr,
                                                                   readerName,
                                                                   (uint)WinSmartCardAPIInvoke.CardAccessMode.Shared,
                                                                   (uint)WinSmartCardAPIInvoke.CardProtocol.T0 | (uint)WinSmartCardAPIInvoke.CardProtocol.T1,
                                                                   out hConnection,
                                                                   out dwActiveProtocol);
                //2148532240 - SCARD_E_NOT_READY
                //2148532329 - SCARD_W_REMOVED_CARD
                if ((retValue == 2148532240u) || (retValue == 2148532329u))
                    return false;

                // Any other failure throws instead of returning false.
                WinSmartCardAPIInvoke.CheckLastError(retValue);

                //Закрыть соединение
                WinSmartCardAPIInvoke.CheckLastError(
                    WinSmartCardAPIInvoke.SCardDisconnect(hConnection, (uint)WinSmartCardAPIInvoke.CardAccessMode.Leave)
                );

                // True is reached only when both connect and disconnect succeed; the card is left
                // in its current state.
                return true;
            }
        }
        #endregion
    }


}
