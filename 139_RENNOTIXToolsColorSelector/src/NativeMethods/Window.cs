/*
 * Holds the WM_NCHITTEST result codes and a ShowWindow import that accepts the ShowWindowMessages
 * enum directly instead of an int.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using System.Runtime.InteropServices;

namespace RENNOTIX.Tools.ColorSelector.NativeMethods
{
   /// <summary>
   /// Values a window procedure can return for WM_NCHITTEST; returning HTCAPTION for a client
   /// point, for example, lets the user drag the window by that point.
   /// </summary>
   internal enum HitTestValues
   {
      HTERROR = -2,
      HTTRANSPARENT = -1,
      HTNOWHERE = 0,
      HTCLIENT = 1,
      HTCAPTION = 2,
      HTSYSMENU = 3,
      HTGROWBOX = 4,
      HTMENU = 5,
      HTHSCROLL = 6,
      HTVSCROLL = 7,
      HTMINBUTTON = 8,
      HTMAXBUTTON = 9,
      HTLEFT = 10,
      HTRIGHT = 11,
      HTTOP = 12,
      HTTOPLEFT = 13,
      HTTOPRIGHT = 14,
      HTBOTTOM = 15,
      HTBOTTOMLEFT = 16,
      HTBOTTOMRIGHT = 17,
      HTBORDER = 18,
      HTOBJECT = 19,
      HTCLOSE = 20,
      HTHELP = 21,
   }

   [SuppressMessage("Microsoft.Interoperability", "CA1401:PInvokesShouldNotBeVisible")]
   internal static class Window
   {
      [DllImport("User32.dll")]
      public static extern IntPtr ShowWindow(IntPtr hwnd, ShowWindowMessages cmdShow);
   }
}
