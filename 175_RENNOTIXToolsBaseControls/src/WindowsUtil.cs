/*
 * Strips the minimize and maximize buttons from a WPF window by editing its native style. The
 * window needs a native handle, since WindowInteropHelper.Handle is zero before one exists.
 */
using System;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Interop;

namespace RENNOTIX.ToolsBase.Controls
{
    public static class WindowsUtil
    {
        [DllImport("user32.dll")]
        internal static extern int SetWindowLong(IntPtr hwnd, int index, int value);

        [DllImport("user32.dll")]
        internal static extern int GetWindowLong(IntPtr hwnd, int index);

        public static void HideMinimizeAndMaximizeButtons(Window window)
        {
            IntPtr hwnd = new WindowInteropHelper(window).Handle;
            long style = GetWindowLong(hwnd, -16);
            // Reads the style word at index -16, clears two bits (each mask is the complement of
            // one bit, 1 << 17 and 1 << 16), then writes it back.
            SetWindowLong(hwnd, -16, (int)(style & -131073L & -65537L));
        }
    }
}
