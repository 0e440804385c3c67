/*
 * Declares the Win32 structure, flag values and P/Invoke signatures for flashing a window, logging
 * on a user, duplicating a token and closing handles.
 */
using System;
using System.Runtime.InteropServices;

namespace RENNOTIX.Tools.Base
{
	/// <summary>
	/// Platform calls used by FlashWindowHelper and NetworkImpersonation.
	/// </summary>
	internal static class NativeMethods
	{
		/// <summary>
		/// Sequential layout keeps the field order that FLASHWINFO expects; cbSize must hold the
		/// struct's marshalled size before the call.
		/// </summary>
		[StructLayout(LayoutKind.Sequential)]
		public struct FLASHWINFO
		{
			public uint cbSize;
			public IntPtr hwnd;
			public uint dwFlags;
			public uint uCount;
			public int dwTimeout;
		}

		[Flags]
		public enum FlashWindowFlags : uint
		{
			FLASHW_STOP = 0,
			FLASHW_CAPTION = 1,
			FLASHW_TRAY = 2,
			FLASHW_TIMER = 4,
			FLASHW_TIMERNOFG = 12
		}

		public enum LogonType
		{
			NewCredentials = 9
		}

		public enum LogonProvider
		{
			Default = 0
		}

		public enum SecurityImpersonationLevel
		{
			Impersonation = 2
		}

		[DllImport("user32.dll")]
		[return: MarshalAs(UnmanagedType.Bool)]
		public static extern bool FlashWindowEx(ref FLASHWINFO pwfi);

		/// <summary>
		/// SetLastError lets callers read the failure code through Marshal.GetLastWin32Error; the
		/// token returned in phToken is released with CloseHandle.
		/// </summary>
		[DllImport("advapi32.dll", SetLastError = true, CharSet = CharSet.Unicode)]
		public static extern bool LogonUser(string lpszUsername, string lpszDomain, string lpszPassword, LogonType dwLogonType, LogonProvider dwLogonProvider, ref IntPtr phToken);

		[DllImport("advapi32.dll", SetLastError = true)]
		public static extern bool DuplicateToken(IntPtr existingTokenHandle, SecurityImpersonationLevel impersonationLevel, out IntPtr duplicateTokenHandle);

		[DllImport("kernel32.dll", SetLastError = true)]
		public static extern bool CloseHandle(IntPtr handle);
	}
}
