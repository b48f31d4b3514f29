/*
 * Implements the COM IOleMessageFilter so outgoing COM calls from the current thread are retried
 * when the callee answers retry-later. Register installs a new filter for the calling thread and
 * Revoke removes it; DebugHelper calls them around its COM calls.
 */
using System;
using System.Runtime.InteropServices;

namespace Common.Utils.Misc
{
    // http://msdn.microsoft.com/en-us/library/ms228772.aspx
    public class MessageFilter : IOleMessageFilter
    {
        /// <summary>
        /// CoRegisterMessageFilter sets the filter per thread and works only on single-threaded
        /// apartment threads; its HRESULT is discarded by both callers below.
        /// </summary>
        [DllImport("Ole32.dll")]
        private static extern int CoRegisterMessageFilter(IOleMessageFilter newFilter, out IOleMessageFilter? oldFilter);

        #region IOleMessageFilter Members
        //
        // Handle incoming thread requests.
        int IOleMessageFilter.HandleInComingCall(int dwCallType, IntPtr hTaskCaller, int dwTickCount, IntPtr lpInterfaceInfo)
        {
            // Every incoming call is accepted for handling.
            return (int)SERVERCALL.SERVERCALL_ISHANDLED;
        }

        // Thread call was rejected, so try again.
        int IOleMessageFilter.RetryRejectedCall(IntPtr hTaskCallee, int dwTickCount, int dwRejectType)
        {
            // Only the retry-later rejection is retried; any other rejection type cancels the
            // call.
            if (dwRejectType == (int)SERVERCALL.SERVERCALL_RETRYLATER)
            {
                // Retry the thread call immediately if return >= 0 & 
                // <100.
                return 99;
            }
            // Too busy; cancel call.
            return -1;
        }

        /// <summary>
        /// Pending messages get default processing while an outgoing call waits.
        /// </summary>
        int IOleMessageFilter.MessagePending(IntPtr hTaskCallee, int dwTickCount, int dwPendingType)
        {
            return (int)PENDINGMSG.PENDINGMSG_WAITDEFPROCESS;
        }

        #endregion

        public static void Register()
        {
            IOleMessageFilter newFilter = new MessageFilter();
            IOleMessageFilter? oldFilter = null;
            _ = CoRegisterMessageFilter(newFilter, out oldFilter);
        }

        public static void Revoke()
        {
            IOleMessageFilter? oldFilter = null;
            // Passing null removes the current thread's filter.
            _ = CoRegisterMessageFilter(null!, out oldFilter);
        }
    }
}
