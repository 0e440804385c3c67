/*
 * Wraps the user32 hook functions: SetWindowsHookEx installs a HookProc for one of the
 * WindowsHooksType kinds and returns a handle. CallNextHookEx forwards that handle along the
 * chain, and UnhookWindowsHookEx releases it.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using System.Runtime.InteropServices;

namespace RENNOTIX.Tools.ColorSelector.Win32
{
   internal enum WindowsHooksType
   {
      WH_JOURNALRECORD = 0,
      WH_JOURNALPLAYBACK = 1,
      WH_KEYBOARD = 2,
      WH_GETMESSAGE = 3,
      WH_CALLWNDPROC = 4,
      WH_CBT = 5,
      WH_SYSMSGFILTER = 6,
      WH_MOUSE = 7,
      WH_HARDWARE = 8,
      WH_DEBUG = 9,
      WH_SHELL = 10,
      WH_FOREGROUNDIDLE = 11,
      WH_CALLWNDPROCRET = 12,
      WH_KEYBOARD_LL = 13,
      WH_MOUSE_LL = 14,
   }

   /// <summary>
   /// The delegate instance passed to SetWindowsHookEx must stay referenced until unhooking, since
   /// native code keeps calling it and the garbage collector cannot see that reference.
   /// </summary>
   public delegate Int32 HookProc(Int32 nCode, IntPtr wParam, IntPtr lParam);

    [SuppressMessage("Microsoft.Interoperability", "CA1401:PInvokesShouldNotBeVisible")]
    internal static class WindowsHooks
    {
       [DllImport("user32.dll", EntryPoint="SetWindowsHookEx")]
       public static extern Int32 SetWindowsHookEx(Int32 idHook, HookProc lpfn, 
                                                   IntPtr hInstance, Int32 threadId);

       [DllImport("user32.dll", EntryPoint = "UnhookWindowsHookEx")]
       public static extern bool UnhookWindowsHookEx(Int32 idHook);

       [DllImport("user32.dll", EntryPoint = "CallNextHookEx")]
       public static extern Int32 CallNextHookEx(Int32 idHook, Int32 nCode, 
                                                 IntPtr wParam, IntPtr lParam);

    }
}
