/*
 * Declares the standard COM message-filter interface under its fixed interface ID, so managed code
 * can implement the callbacks COM makes for incoming, rejected and pending calls.
 */
using System;
using System.Runtime.InteropServices;
using System.Runtime.CompilerServices;

namespace RENNOTIX.Tools.Base
{
	[ComImport, InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
	[Guid("00000016-0000-0000-C000-000000000046")]
	internal interface IOleMessageFilter
	{
		/// <summary>
		/// PreserveSig makes each method hand its int status code straight to COM instead of
		/// mapping it to exceptions.
		/// </summary>
		[MethodImpl(MethodImplOptions.PreserveSig)]
		int HandleInComingCall(
			int dwCallType,
			IntPtr hTaskCaller,
			int dwTickCount,
			IntPtr lpInterfaceInfo);

		[MethodImpl(MethodImplOptions.PreserveSig)]
		int RetryRejectedCall(
			IntPtr hTaskCallee,
			int dwTickCount,
			int dwRejectType);

		[MethodImpl(MethodImplOptions.PreserveSig)]
		int MessagePending(
			IntPtr hTaskCallee,
			int dwTickCount,
			int dwPendingType);
	}
}
