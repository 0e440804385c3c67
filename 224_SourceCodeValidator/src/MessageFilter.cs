/*
 * Provides a COM message filter so that calls into the separate Visual Studio automation process
 * are retried while that process is busy and not failed at once. Parser calls Register before it
 * creates the automation object and Revoke after it quits. When Ole32 can't be loaded, both calls
 * do nothing.
 */
using System;
using System.Runtime.InteropServices;
using System.Runtime.InteropServices.ComTypes;
using Microsoft.VisualStudio.OLE.Interop;

namespace SourceCodeValidator
{
    public class MessageFilter : IOleMessageFilter
    {
        [DllImport("Ole32.dll")]
        private static extern int
            CoRegisterMessageFilter(IOleMessageFilter newFilter, out IOleMessageFilter oldFilter);

        public static void Register()
        {
            IOleMessageFilter newFilter = new MessageFilter();
            IOleMessageFilter oldFilter = null;
            try
            {
                // The filter that was registered before is not kept, so Revoke does not restore
                // it.
                CoRegisterMessageFilter(newFilter, out oldFilter);
            }
            catch (DllNotFoundException)
            {
                // No Ole32 (Mono): there are no COM calls to retry.
            }
        }

        public static void Revoke()
        {
            IOleMessageFilter oldFilter = null;
            try
            {
                // Registering null removes the current filter from the calling thread.
                CoRegisterMessageFilter(null, out oldFilter);
            }
            catch (DllNotFoundException)
            {
            }
        }

        int IOleMessageFilter.HandleInComingCall(int dwCallType, System.IntPtr hTaskCaller, int dwTickCount, System.IntPtr lpInterfaceInfo)
        {
            // Incoming calls are always accepted.
            return (int)SERVERCALL.SERVERCALL_ISHANDLED;
        }

        int IOleMessageFilter.RetryRejectedCall(System.IntPtr hTaskCallee, int dwTickCount, int dwRejectType)
        {
            // Only "retry later" rejections are retried; a non-negative return asks COM to try
            // again, and -1 cancels the call so the caller sees the rejection.
            if (dwRejectType == (int)SERVERCALL.SERVERCALL_RETRYLATER)
            {
                // Retry the thread call every 99ms.
                return 99;
            }
            return -1;
        }

        int IOleMessageFilter.MessagePending(System.IntPtr hTaskCallee, int dwTickCount, int dwPendingType)
        {
            // Keeps waiting while messages arrive during an outgoing call.
            return (int)PENDINGMSG.PENDINGMSG_WAITDEFPROCESS;
        }
    }
}
