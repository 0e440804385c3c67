/*
 * Declares the user32 entry points, plus sequential-layout structures and flag enums that match
 * the data of native list view, header and tooltip messages. Callers talk to a control through the
 * SendMessage overloads, each typed for one lParam shape: plain ints, a string, an int array, or a
 * structure passed by reference so the control can write into it. Notification handlers read the
 * structure behind a message's LParam with GetLParam and dispatch on its header code. Field order
 * and field sizes must stay as declared, because the native side reads each structure by position.
 */
using System;
using System.Drawing;
using System.Runtime.InteropServices;
using System.Windows.Forms;

namespace RENNOTIX.ToolsBase.Controls
{
	/// <summary>
	/// user32 calls, structures and flags of the native list view, header and tooltip controls.
	/// </summary>
	internal static class NativeMethods
	{
		#region Structures

		[StructLayout(LayoutKind.Sequential)]
		internal struct POINT
		{
			public int x;
			public int y;

			/// <summary>
			/// Explicit, so a System.Drawing.Point becomes a native POINT only through a cast that
			/// copies both coordinates.
			/// </summary>
			public static explicit operator POINT(Point p)
			{
				return new POINT { x = p.X, y = p.Y };
			}
		}

		[StructLayout(LayoutKind.Sequential)]
		internal struct RECT
		{
			public int left;
			public int top;
			public int right;
			public int bottom;

			/// <summary>
			/// Right and bottom come from Rectangle.Right and Bottom, so Rectangle(10, 20, 30, 40)
			/// gives left 10, top 20, right 40, bottom 60.
			/// </summary>
			public static explicit operator RECT(Rectangle r)
			{
				return new RECT { left = r.Left, top = r.Top, right = r.Right, bottom = r.Bottom };
			}
		}

		[StructLayout(LayoutKind.Sequential)]
		internal struct WINDOWPOS
		{
			public IntPtr hwnd;
			public IntPtr hwndInsertAfter;
			public int x;
			public int y;
			public int cx;
			public int cy;
			public SetWindowPosFlags flags;
		}

		/// <summary>
		/// Shared header of every notification structure; code holds a Notification value.
		/// </summary>
		[StructLayout(LayoutKind.Sequential)]
		internal struct NMHDR
		{
			public IntPtr hwndFrom;
			public IntPtr idFrom;
			public int code;
		}

		[StructLayout(LayoutKind.Sequential)]
		internal struct NMLISTVIEW
		{
			/// <summary>
			/// The header has to stay the first field so the same LParam can be read as NMHDR first
			/// and as the full structure afterwards.
			/// </summary>
			public NMHDR hdr;
			public int iItem;
			public int iSubItem;
			public ListItemStateFlags uNewState;
			public ListItemStateFlags uOldState;
			public uint uChanged;
			public POINT ptAction;
			public IntPtr lParam;
		}

		[StructLayout(LayoutKind.Sequential)]
		internal struct NMLVODSTATECHANGE
		{
			public NMHDR hdr;
			public int iFrom;
			public int iTo;
			public ListItemStateFlags uNewState;
			public ListItemStateFlags uOldState;
		}

		/// <summary>
		/// Unicode layout, to match the wide-character TTN_GETDISPINFOW notification.
		/// </summary>
		[StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
		internal struct NMTTDISPINFO
		{
			public NMHDR hdr;
			[MarshalAs(UnmanagedType.LPWStr)]
			public string lpszText;
			/// <summary>
			/// Held inline as a fixed buffer of 80 characters, unlike lpszText, which is marshaled
			/// as a pointer to a string.
			/// </summary>
			[MarshalAs(UnmanagedType.ByValTStr, SizeConst = 80)]
			public string szText;
			public IntPtr hinst;
			public int uFlags;
			public IntPtr lParam;
		}

		[StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
		internal struct LV_ITEM
		{
			public uint mask;
			public int iItem;
			public int iSubItem;
			public ListItemStateFlags state;
			public ListItemStateFlags stateMask;
			/// <summary>
			/// A raw pointer, so whoever sends the message owns and frees any text buffer.
			/// </summary>
			public IntPtr pszText;
			public int cchTextMax;
			public int iImage;
			public IntPtr lParam;
			public int iIndent;
			public int iGroupId;
			public uint cColumns;
			public IntPtr puColumns;
		}

		[StructLayout(LayoutKind.Sequential)]
		internal struct HD_HITTESTINFO
		{
			public POINT pt;
			public HeaderHitTestInfoFlags flags;
			public int iItem;
		}

		[StructLayout(LayoutKind.Sequential)]
		internal struct HD_LAYOUT
		{
			public IntPtr prc;
			public IntPtr pwpos;
		}

		[StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
		internal struct HD_ITEM
		{
			public HeaderItemFlags mask;
			public int cxy;
			public IntPtr pszText;
			public IntPtr hbm;
			public int cchTextMax;
			public HeaderFormatFlags fmt;
			public IntPtr lParam;
			public int iImage;
			public int iOrder;
			public uint type;
			public IntPtr pvFilter;
		}

		#endregion
		#region Flags

		/// <summary>
		/// Only the bits this code names are declared, so any other bit in a received state shows
		/// up as an unnamed value.
		/// </summary>
		[Flags]
		internal enum ListItemStateFlags : uint
		{
			LVIS_FOCUSED = 0x0001,
			LVIS_SELECTED = 0x0002,
		}

		[Flags]
		internal enum ListViewSetItemCountFlags : int
		{
			LVSICF_NOINVALIDATEALL = 0x0001,
			LVSICF_NOSCROLL = 0x0002,
		}

		[Flags]
		internal enum HeaderHitTestInfoFlags : uint
		{
			HHT_NOWHERE = 0x0001,
			HHT_ONHEADER = 0x0002,
			HHT_ONDIVIDER = 0x0004,
		}

		[Flags]
		internal enum HeaderItemFlags : uint
		{
			HDI_FORMAT = 0x0004,
			HDI_IMAGE = 0x0020,
		}

		[Flags]
		internal enum HeaderFormatFlags : int
		{
			HDF_STRING = 0x4000,
			HDF_IMAGE = 0x0800,
		}

		[Flags]
		internal enum SetWindowPosFlags : uint
		{
			SWP_NOSIZE = 0x0001,
			SWP_NOMOVE = 0x0002,
			SWP_NOZORDER = 0x0004,
			SWP_NOREDRAW = 0x0008,
			SWP_NOACTIVATE = 0x0010,
		}

		[Flags]
		internal enum ChildWindowFromPointExFlags : uint
		{
			/// <summary>
			/// Zero, so it sets no bit and leaves any flags it is combined with unchanged.
			/// </summary>
			CWP_ALL = 0x0000,
			CWP_SKIPINVISIBLE = 0x0001,
		}

		#endregion
		#region Calls

		/// <summary>
		/// The overloads differ only in how lParam is marshaled, and the return value depends on
		/// the message sent.
		/// </summary>
		[DllImport("user32.dll", CharSet = CharSet.Auto)]
		internal static extern IntPtr SendMessage(IntPtr hWnd, WindowsMessage msg, IntPtr wParam, IntPtr lParam);

		[DllImport("user32.dll", CharSet = CharSet.Auto)]
		internal static extern IntPtr SendMessage(IntPtr hWnd, WindowsMessage msg, int wParam, int lParam);

		/// <summary>
		/// The string goes to the control as a pointer to a null-terminated copy that lasts only
		/// for the call.
		/// </summary>
		[DllImport("user32.dll", CharSet = CharSet.Auto)]
		internal static extern IntPtr SendMessage(IntPtr hWnd, WindowsMessage msg, IntPtr wParam, string lParam);

		[DllImport("user32.dll", CharSet = CharSet.Auto)]
		internal static extern IntPtr SendMessage(IntPtr hWnd, WindowsMessage msg, int wParam, ListViewSetItemCountFlags lParam);

		/// <summary>
		/// The array goes as a pointer to its first element.
		/// </summary>
		[DllImport("user32.dll", CharSet = CharSet.Auto)]
		internal static extern IntPtr SendMessage(IntPtr hWnd, WindowsMessage msg, int wParam, int[] lParam);

		/// <summary>
		/// Passed by ref so the control can fill fields the caller reads back after the call.
		/// </summary>
		[DllImport("user32.dll", CharSet = CharSet.Auto)]
		internal static extern IntPtr SendMessage(IntPtr hWnd, WindowsMessage msg, int wParam, ref LV_ITEM lParam);

		[DllImport("user32.dll", CharSet = CharSet.Auto)]
		internal static extern IntPtr SendMessage(IntPtr hWnd, WindowsMessage msg, IntPtr wParam, ref HD_HITTESTINFO lParam);

		[DllImport("user32.dll", CharSet = CharSet.Auto)]
		internal static extern IntPtr SendMessage(IntPtr hWnd, WindowsMessage msg, IntPtr wParam, ref HD_LAYOUT lParam);

		[DllImport("user32.dll", CharSet = CharSet.Auto)]
		internal static extern IntPtr SendMessage(IntPtr hWnd, WindowsMessage msg, int wParam, ref HD_ITEM lParam);

		/// <summary>
		/// Returns nonzero on success and zero on failure.
		/// </summary>
		[DllImport("user32.dll")]
		internal static extern int SetWindowPos(IntPtr hWnd, IntPtr hWndInsertAfter, int x, int y, int cx, int cy, SetWindowPosFlags flags);

		/// <summary>
		/// The POINT is passed by value and is taken in the client coordinates of hWndParent.
		/// </summary>
		[DllImport("user32.dll")]
		internal static extern IntPtr ChildWindowFromPointEx(IntPtr hWndParent, POINT pt, ChildWindowFromPointExFlags flags);

		/// <summary>
		/// The structure a message's LParam points to.
		/// </summary>
		internal static T GetLParam<T>(Message m) where T : struct
		{
			// The structure is copied out of native memory and unboxed, so changing the result
			// does not change the message's data.
			return (T)m.GetLParam(typeof(T));
		}

		#endregion
	}
}
