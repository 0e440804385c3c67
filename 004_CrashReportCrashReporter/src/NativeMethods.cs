/*
 * Win32 window-style access through user32, with the constants that go with it.
 */
using System;
using System.Runtime.InteropServices;

namespace CrashReport.CrashReporter
{
	/// <summary>
	/// user32 calls to change the window's styles.
	/// </summary>
	internal static class NativeMethods
	{
		[DllImport("user32.dll", SetLastError = true)]
		public static extern int GetWindowLong(IntPtr hWnd, int nIndex);

		[DllImport("user32.dll", SetLastError = true)]
		public static extern int SetWindowLong(IntPtr hWnd, int nIndex, int dwNewLong);
	}

	internal static class NativeConstants
	{
		/// <summary>
		/// Indexes for GetWindowLong and SetWindowLong; SetLastError = true lets callers read the
		/// error code through Marshal.GetLastWin32Error after a failed call.
		/// </summary>
		public const int GWL_STYLE = -16;
		public const int GWL_EXSTYLE = -20;
		public const int WM_SYSCOMMAND = 0x0112;
		public const int SC_CONTEXTHELP = 0xF180;
	}
}
