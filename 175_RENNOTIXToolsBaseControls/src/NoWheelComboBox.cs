using System.Windows.Forms;

namespace RENNOTIX.ToolsBase.Controls
{
	public class NoWheelComboBox : System.Windows.Forms.ComboBox
	{
		protected override void WndProc(ref Message m)
		{
			// Wheel messages are passed to the parent so the form can still scroll, and the
			// selection does not change.
			if (m.Msg == Win32.WM_MOUSEWHEEL)
			{
				if (Parent != null) { ReflectMessage(Parent.Handle, ref m); }
			}
			else
			{
				base.WndProc(ref m);
			}
		}
	}
}
