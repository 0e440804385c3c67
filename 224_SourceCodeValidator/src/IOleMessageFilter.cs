/*
 * Declares the COM message filter interface so that managed code can implement it and receive COM
 * callbacks about incoming calls, rejected outgoing calls and messages that arrive while a call
 * waits.
 */
using System;
using System.Runtime.InteropServices;

#pragma warning disable 1591
#pragma warning disable 1658

namespace SourceCodeValidator
{
    /// <summary>
    /// Interface containing the IOleMessageFilter
    /// thread error-handling functions.
    /// </summary>
    [ComImport(), Guid("00000016-0000-0000-C000-000000000046"),
    InterfaceTypeAttribute(ComInterfaceType.InterfaceIsIUnknown)]
    interface IOleMessageFilter
    {
        [PreserveSig]
        int HandleInComingCall(
            int dwCallType,
            IntPtr hTaskCaller,
            int dwTickCount,
            IntPtr lpInterfaceInfo);

        /// <summary>
        /// PreserveSig makes the int return value go back to COM as the raw result, instead of
        /// being turned into an exception.
        /// </summary>
        [PreserveSig]
        int RetryRejectedCall(
            IntPtr hTaskCallee,
            int dwTickCount,
            int dwRejectType);

        [PreserveSig]
        int MessagePending(
            IntPtr hTaskCallee,
            int dwTickCount,
            int dwPendingType);
    }
}
