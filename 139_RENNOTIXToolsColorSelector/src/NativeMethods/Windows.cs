/*
 * Defines the window message codes for hit testing and key presses, and imports the calls that
 * hide and show a window's text caret.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using System.Runtime.InteropServices;

namespace RENNOTIX.Tools.ColorSelector.NativeMethods
{
   internal enum WindowsMessages
   {
      WM_NCHITTEST = 0x0084,
      WM_KEYDOWN = 0x0100,
      WM_KEYUP = 0x0101,
   } ;

   [SuppressMessage("Microsoft.Interoperability", "CA1401:PInvokesShouldNotBeVisible")]
   internal static class Caret
   {
      [DllImport("user32.dll")]
      public static extern int HideCaret(IntPtr hwnd);

      [DllImport("user32.dll")]
      public static extern int ShowCaret(IntPtr hwnd);
   }
}
