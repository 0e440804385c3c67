/*
 * Declares user32 window and device-context imports plus the ShowWindow command codes. Callers
 * obtain a DC with GetDC or GetWindowDC and must return it with ReleaseDC on the same window
 * handle. FindWindow, SendMessage and SetForegroundWindow locate and drive other top-level
 * windows.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using System.Runtime.InteropServices;

namespace RENNOTIX.Tools.ColorSelector.NativeMethods
{
   /// <summary>
   /// Command codes for ShowWindow; several names share a value (SW_NORMAL equals SW_SHOWNORMAL,
   /// SW_MAXIMIZE equals SW_SHOWMAXIMIZED), so a switch on this enum cannot list both aliases as
   /// separate cases.
   /// </summary>
   internal enum ShowWindowMessages
   {
      SW_HIDE = 0,
      SW_SHOWNORMAL = 1,
      SW_NORMAL = 1,
      SW_SHOWMINIMIZED = 2,
      SW_SHOWMAXIMIZED = 3,
      SW_MAXIMIZE = 3,
      SW_SHOWNOACTIVATE = 4,
      SW_SHOW = 5,
      SW_MINIMIZE = 6,
      SW_SHOWMINNOACTIVE = 7,
      SW_SHOWNA = 8,
      SW_RESTORE = 9,
      SW_SHOWDEFAULT = 10,
      SW_FORCEMINIMIZE = 11,
      SW_MAX = 12,
   } ;

   [SuppressMessage("Microsoft.Interoperability", "CA1401:PInvokesShouldNotBeVisible", 
                    Scope = "member", Target = "RENNOTIX.Tools.ColorSelector.NativeMethods.User32.#ShowWindow(System.IntPtr,RENNOTIX.Tools.ColorSelector.NativeMethods.ShowWindowMessages)")]
   [SuppressMessage("Microsoft.Interoperability", "CA1401:PInvokesShouldNotBeVisible", 
                    Scope = "member", Target = "RENNOTIX.Tools.ColorSelector.NativeMethods.User32.#PostMessage(System.IntPtr,System.UInt32,System.IntPtr,System.IntPtr)")]
      internal static class User32
   {
      [DllImport("User32.dll", SetLastError = true)]
      private static extern bool StretchBlt(IntPtr destDC,
                                            int dX, int dY, int dWidth, int dHeight,
                                            IntPtr sourceDC,
                                            int sX, int sY, int sWidth, int sHeight,
                                            Int32 opCode);

      /// <summary>
      /// SetLastError lets callers read Marshal.GetLastWin32Error when a zero handle comes back.
      /// </summary>
      [DllImport("user32.dll", SetLastError = true)]
      public static extern IntPtr GetDC(IntPtr windowHandle);

      [DllImport("user32.dll", SetLastError = true)]
      public static extern IntPtr GetWindowDC(IntPtr windowHandle);

      [DllImport("user32.dll", SetLastError = true)]
      public static extern int ReleaseDC(IntPtr windowHandle, IntPtr dc);

      /// <summary>
      /// Takes the command as a plain int, so callers cast a ShowWindowMessages value, e.g.
      /// (int)ShowWindowMessages.SW_RESTORE gives 9.
      /// </summary>
      [DllImport("user32.dll", SetLastError = true)]
      public static extern bool ShowWindow(IntPtr handle, int message);

      [DllImport("user32.dll", SetLastError = true)]
      public static extern IntPtr FindWindow(String className, String windowName);

      /// <summary>
      /// Blocks until the target window's procedure has handled the message.
      /// </summary>
      [DllImport("user32.dll", CharSet = CharSet.Auto, SetLastError = true)]
      public static extern IntPtr SendMessage(IntPtr hWnd, uint Msg, IntPtr wParam, IntPtr lParam);

      [DllImport("user32.dll", SetLastError = true)]
      public static extern bool SetForegroundWindow(IntPtr hWnd);
   }
}
