using System.Drawing;
using System.Windows.Forms;
using RENNOTIX.Tools.G2Utility;

namespace RENNOTIX.Tools.ResourceEditorHelpers
{
	/// <summary>
	/// Tells why a resource cannot be saved where it is and asks whether to save it elsewhere:
	/// OK means "Save As...", Cancel leaves it unsaved.
	/// </summary>
	public class SaveAsQuestionDialog : Form
	{
		public SaveAsQuestionDialog(string title, string message, ResourceID resourceID)
		{
			Text = title;
			FormBorderStyle = FormBorderStyle.FixedDialog;
			StartPosition = FormStartPosition.CenterParent;
			MinimizeBox = false;
			MaximizeBox = false;
			ShowInTaskbar = false;
			ClientSize = new Size(420, 120);

			var messageLabel = new Label
			{
				Text = message + "\n\n" + resourceID.AsString() + "\n\nDo you want to save it under another name?",
				Location = new Point(12, 12),
				Size = new Size(396, 70)
			};
			var saveAsButton = new Button { Text = "Save As...", DialogResult = DialogResult.OK, Location = new Point(252, 88), Size = new Size(75, 23) };
			var cancelButton = new Button { Text = "Cancel", DialogResult = DialogResult.Cancel, Location = new Point(333, 88), Size = new Size(75, 23) };
			Controls.AddRange(new Control[] { messageLabel, saveAsButton, cancelButton });
			AcceptButton = saveAsButton;
			CancelButton = cancelButton;
		}
	}
}
