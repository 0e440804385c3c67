/*
 * Modal prompt whose OK click checks the trimmed text against the existing names and closes the
 * dialog only when it passes; otherwise a red message explains why. Callers read NewName after a
 * DialogResult of OK.
 */
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;

namespace RENNOTIX.Apps.Sweet.SweetDLL.NameDialog
{
	/// <summary>
	/// Asks for a new name that is not empty and not one of the existing names.
	/// </summary>
	public class NameDialog : Form
	{
		readonly HashSet<string> existingNames;
		readonly TextBox nameTextBox = new TextBox { Location = new Point(10, 10), Width = 300 };
		readonly Label errorLabel = new Label { Location = new Point(10, 38), AutoSize = true, ForeColor = Color.Red };

		public NameDialog(IEnumerable<string> existingNames)
		{
			// Uses the default, case-sensitive comparer, so "Intro" is refused when "Intro" exists
			// but "intro" is accepted.
			this.existingNames = new HashSet<string>(existingNames);
			FormBorderStyle = FormBorderStyle.FixedDialog;
			MaximizeBox = false;
			MinimizeBox = false;
			StartPosition = FormStartPosition.CenterParent;
			ClientSize = new Size(320, 95);
			var okButton = new Button { Text = "OK", Location = new Point(154, 62) };
			var cancelButton = new Button { Text = "Cancel", DialogResult = DialogResult.Cancel, Location = new Point(235, 62) };
			okButton.Click += (s, e) =>
			{
				// Whitespace-only input trims to empty and gets the please-enter message.
				string name = NewName;
				if (string.IsNullOrEmpty(name))
				{
					errorLabel.Text = "Please enter a name.";
				}
				else if (this.existingNames.Contains(name))
				{
					errorLabel.Text = "'" + name + "' exists already.";
				}
				else
				{
					DialogResult = DialogResult.OK;
				}
			};
			Controls.AddRange(new Control[] { nameTextBox, errorLabel, okButton, cancelButton });
			// Enter runs the same checks as the OK button.
			AcceptButton = okButton;
			CancelButton = cancelButton;
		}

		public string NewName
		{
			get { return nameTextBox.Text.Trim(); }
		}
	}
}
