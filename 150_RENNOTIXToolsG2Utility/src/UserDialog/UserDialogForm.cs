/*
 * Shows a DialogQuestion as a fixed-size window: a read-only multiline text box above a bottom
 * strip of buttons. The Question setter, run by the constructor, fills in the caption, text and
 * buttons and presets Result. Each button's click stores that button's index and closes the form.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

namespace RENNOTIX.Tools.UserDialog
{
	/// <summary>
	/// The window of a DialogQuestion: its text above one button per answer. Result is the index
	/// of the pressed button (the default button's index until one is pressed).
	/// </summary>
	public class UserDialogForm : Form
	{
		private readonly TextBox textBox = new TextBox();
		private readonly FlowLayoutPanel buttonPanel = new FlowLayoutPanel();
		private DialogQuestion question;

		public UserDialogForm(DialogQuestion question)
		{
			FormBorderStyle = FormBorderStyle.FixedDialog;
			StartPosition = FormStartPosition.CenterParent;
			MinimizeBox = false;
			MaximizeBox = false;
			ShowInTaskbar = false;
			ClientSize = new Size(460, 180);

			textBox.Multiline = true;
			textBox.ReadOnly = true;
			textBox.BorderStyle = BorderStyle.None;
			textBox.ScrollBars = ScrollBars.Vertical;
			textBox.Dock = DockStyle.Fill;
			buttonPanel.FlowDirection = FlowDirection.RightToLeft;
			buttonPanel.Dock = DockStyle.Bottom;
			buttonPanel.Height = 36;
			Controls.Add(textBox);
			// Docking is laid out from the last-added control back, so the Bottom panel claims its
			// strip first and the Fill text box takes only the rest.
			Controls.Add(buttonPanel);

			Question = question;
		}

		public int Result { get; private set; }

		public DialogQuestion Question
		{
			get { return question; }
			set
			{
				question = value;
				Text = value.Caption;
				// CRLF is turned into LF first so the second Replace does not double it, e.g.
				// "a\r\nb\nc" becomes "a\r\nb\r\nc". A null text shows as empty.
				textBox.Text = (value.Text ?? string.Empty).Replace("\r\n", "\n").Replace("\n", Environment.NewLine);
				// A default missing from Buttons gives -1, which is clamped to 0, so the first
				// button becomes the default.
				Result = Math.Max(0, Array.IndexOf(value.Buttons, value.DefaultButton));
				buttonPanel.Controls.Clear();
				// RightToLeft flow puts the first-added button at the right, so adding in reverse
				// shows Yes No Cancel in array order.
				for (int i = value.Buttons.Length - 1; i >= 0; --i)
				{
					// A per-iteration copy is needed; the shared loop variable would be -1 in
					// every handler by the time of the click.
					int index = i;
					var button = new Button { Text = value.Buttons[i], AutoSize = true };
					button.Click += (sender, e) => { Result = index; Close(); };
					buttonPanel.Controls.Add(button);
					if (i == Result)
						AcceptButton = button;
				}
			}
		}
	}
}
