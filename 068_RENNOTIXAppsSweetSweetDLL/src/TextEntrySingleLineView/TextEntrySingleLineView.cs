/*
 * Asks for one line of text in a fixed-size modal dialog; callers use the static Show, since the
 * constructor is private.
 */
using System.Drawing;
using System.Windows.Forms;

namespace RENNOTIX.Apps.Sweet.SweetDLL.TextEntrySingleLineView
{
	/// <summary>
	/// A small modal window asking for one line of text.
	/// </summary>
	public class TextEntrySingleLineView : Form
	{
		readonly TextBox textBox;

		TextEntrySingleLineView(string title, string prompt, string text)
		{
			Text = title;
			FormBorderStyle = FormBorderStyle.FixedDialog;
			MaximizeBox = false;
			MinimizeBox = false;
			StartPosition = FormStartPosition.CenterParent;
			ClientSize = new Size(420, 95);
			Controls.Add(new Label { Text = prompt, Location = new Point(10, 8), AutoSize = true });
			textBox = new TextBox { Text = text, Location = new Point(10, 30), Width = 400 };
			Controls.Add(textBox);
			var okButton = new Button { Text = "OK", DialogResult = DialogResult.OK, Location = new Point(254, 62) };
			var cancelButton = new Button { Text = "Cancel", DialogResult = DialogResult.Cancel, Location = new Point(335, 62) };
			Controls.Add(okButton);
			Controls.Add(cancelButton);
			// Enter confirms and Escape cancels through these buttons, which close the dialog with
			// their result.
			AcceptButton = okButton;
			CancelButton = cancelButton;
		}

		/// <summary>
		/// Shows the window; returns the entered text, or null when cancelled.
		/// </summary>
		public static string Show(string title, string prompt, string text)
		{
			// A form shown with ShowDialog is not disposed when it closes, so the using block
			// disposes it after the text has been read.
			using (var view = new TextEntrySingleLineView(title, prompt, text))
			{
				// Closing through the title bar also counts as cancelled and yields null; an empty
				// entry confirmed with OK yields an empty string.
				return view.ShowDialog() == DialogResult.OK ? view.textBox.Text : null;
			}
		}
	}
}
