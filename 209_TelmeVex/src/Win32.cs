using System;
using System.Drawing;
using System.Runtime.InteropServices;

namespace TelmeVex
{
	/// <summary>
	/// Window messages and user32 calls used by the controls.
	/// </summary>
	internal static class Win32
	{
		public const int WM_LBUTTONDOWN = 0x0201;
		public const int WM_RBUTTONDOWN = 0x0204;
		public const int WM_MBUTTONDOWN = 0x0207;
		public const int WM_NCLBUTTONDOWN = 0x00A1;
		public const int WM_NCRBUTTONDOWN = 0x00A4;
		public const int WM_NCMBUTTONDOWN = 0x00A7;

		[DllImport("user32.dll")]
		public static extern IntPtr SendMessage(IntPtr hWnd, uint msg, int wParam, int lParam);

		[StructLayout(LayoutKind.Sequential)]
		private struct POINT
		{
			public int X;
			public int Y;
		}

		[DllImport("user32.dll")]
		private static extern IntPtr WindowFromPoint(POINT point);

		/// <summary>
		/// The window under a point in screen coordinates.
		/// </summary>
		public static IntPtr WindowHandleFromPoint(Point screenPoint)
		{
			POINT p;
			p.X = screenPoint.X;
			p.Y = screenPoint.Y;
			return WindowFromPoint(p);
		}
	}

	/// <summary>
	/// Window class styles.
	/// </summary>
	[Flags]
	internal enum ClassStyleFlags
	{
		CS_DROPSHADOW = 0x00020000
	}
}

namespace TelmeVex
{
	/// <summary>
	/// Window styles.
	/// </summary>
	[System.Flags]
	internal enum WindowStyleFlags : uint
	{
		WS_POPUP = 0x80000000
	}

	/// <summary>
	/// Extended window styles.
	/// </summary>
	[System.Flags]
	internal enum WindowExStyleFlags : uint
	{
		WS_EX_TOPMOST = 0x00000008,
		WS_EX_NOACTIVATE = 0x08000000
	}
}
