/*
 * Stops the combo box from acting on mouse wheel messages. Each one goes to the parent window for
 * the parent to handle, instead of to the base handler, and with no parent the message is dropped.
 */
using System;
using System.Runtime.InteropServices;
using System.Windows.Forms;

namespace RENNOTIX.ToolsBase.Controls
{
	public class NoWheelComboBox : System.Windows.Forms.ComboBox
	{
		[DllImport("user32.dll")]
		private static extern IntPtr SendMessage(IntPtr hWnd, int msg, IntPtr wParam, IntPtr lParam);
		private static readonly bool OnMono = Type.GetType("Mono.Runtime") != null;
		protected override void WndProc(ref Message m)
		{
			if (m.Msg == Win32.WM_MOUSEWHEEL)
			{
				// Mono has no user32, and its ReflectMessage passes the message on unchanged.
				if (Parent != null && OnMono) { ReflectMessage(Parent.Handle, ref m); }
				else if (Parent != null) { m.Result = SendMessage(Parent.Handle, m.Msg, m.WParam, m.LParam); }
			}
			else
			{
				base.WndProc(ref m);
			}
		}
	}
}
