/*
 * Runs a delegate on a control's UI thread: directly when already on it, otherwise queued with
 * BeginInvoke, so callers on other threads return without waiting.
 */
using System;
using System.Windows.Forms;

using static RENNOTIX.Tools.G2Utility.GenericDelegates;

namespace RENNOTIX.Tools.Editor
{
  public static class SafeInvoker
  {
    public static void Invoke<T>(Control control, Action<T> action, T param)
    {
      if(control.InvokeRequired)
        control.BeginInvoke(action, param);
      else
        action(param);
    }

    public static void Invoke<T>(Control control, VoidFunc method)
    {
      if(control.InvokeRequired)
        control.BeginInvoke(method);
      else
        method();
    }
  }
}
