/*
 * Flashes a window's caption and taskbar button through the Win32 FlashWindowEx call. An instance
 * holds one window handle and forwards to the static methods, which work for any handle. Each
 * static method fills a FLASHWINFO through CreateFlashInfoStruct and passes it by reference.
 */
using System;
using System.Runtime.InteropServices;

namespace RENNOTIX.Tools.Base
{
	public class FlashWindowHelper
	{
		private IntPtr _windowHWnd;

		public FlashWindowHelper(IntPtr windowHWnd)
		{
			this._windowHWnd = windowHWnd;
		}

		public void FlashWindow()
		{
			// Five flashes when no count is given.
			this.FlashWindow(5u);
		}

		public void FlashWindow(uint count)
		{
			FlashWindowHelper.Flash(this._windowHWnd, count);
		}

		public void StopFlashingWindow()
		{
			FlashWindowHelper.StopFlashing(this._windowHWnd);
		}

		public static bool Flash(IntPtr handle, uint count)
		{
			// Uses the same flag set as FlashIndefinitely; only the count differs, and the native
			// call's result is returned unchanged.
			NativeMethods.FLASHWINFO fI = FlashWindowHelper.CreateFlashInfoStruct(handle, NativeMethods.FlashWindowFlags.FLASHW_CAPTION | NativeMethods.FlashWindowFlags.FLASHW_TRAY | NativeMethods.FlashWindowFlags.FLASHW_TIMERNOFG | NativeMethods.FlashWindowFlags.FLASHW_TIMER, count, 0);
			return NativeMethods.FlashWindowEx(ref fI);
		}

		public static bool FlashIndefinitely(IntPtr handle)
		{
			// uint.MaxValue is passed as the flash count.
			NativeMethods.FLASHWINFO fI = FlashWindowHelper.CreateFlashInfoStruct(handle, NativeMethods.FlashWindowFlags.FLASHW_CAPTION | NativeMethods.FlashWindowFlags.FLASHW_TRAY | NativeMethods.FlashWindowFlags.FLASHW_TIMERNOFG | NativeMethods.FlashWindowFlags.FLASHW_TIMER, 4294967295u, 0);
			return NativeMethods.FlashWindowEx(ref fI);
		}

		public static void StopFlashing(IntPtr handle)
		{
			// FLASHW_STOP with a zero count ends flashing started by either method; the native
			// result is dropped here.
			NativeMethods.FLASHWINFO fI = FlashWindowHelper.CreateFlashInfoStruct(handle, NativeMethods.FlashWindowFlags.FLASHW_STOP, 0u, 0);
			NativeMethods.FlashWindowEx(ref fI);
		}

		private static NativeMethods.FLASHWINFO CreateFlashInfoStruct(IntPtr handle, NativeMethods.FlashWindowFlags flags, uint count, int timeout)
		{
			NativeMethods.FLASHWINFO result = default(NativeMethods.FLASHWINFO);
			// cbSize must hold the struct's own marshalled size for the native call; a zero
			// timeout leaves the flash rate to the system default.
			result.cbSize = Convert.ToUInt32(Marshal.SizeOf(result));
			result.hwnd = handle;
			result.dwFlags = (uint)flags;
			result.uCount = count;
			result.dwTimeout = timeout;
			return result;
		}
	}
}
