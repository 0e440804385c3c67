using System;
using System.Drawing;
using System.Windows.Forms;

namespace RENNOTIX.Apps.Sweet.SweetDLL
{
	/// <summary>
	/// A small window with a progress bar (set up by its users through ProgressBar) and its
	/// Text as caption; MainForm.RunAsyncWithProgress adds a cancel button.
	/// </summary>
	public class ProgressBarForm : Form
	{
		public ProgressBar ProgressBar { get; private set; }

		public event EventHandler CancelClicked;

		public ProgressBarForm()
		{
			FormBorderStyle = FormBorderStyle.FixedDialog;
			ControlBox = false;
			ShowInTaskbar = false;
			StartPosition = FormStartPosition.CenterScreen;
			ClientSize = new Size(400, 70);
			ProgressBar = new ProgressBar { Location = new Point(10, 10), Size = new Size(380, 20) };
			Controls.Add(ProgressBar);
		}

		public void AddCancelButton(string cancelButtonText)
		{
			var cancelButton = new Button { Text = cancelButtonText, Location = new Point(315, 38) };
			cancelButton.Click += (s, e) =>
			{
				cancelButton.Enabled = false;
				CancelClicked?.Invoke(this, EventArgs.Empty);
			};
			Controls.Add(cancelButton);
		}

		public void SetProgress(int value)
		{
			ProgressBar.Value = Math.Max(ProgressBar.Minimum, Math.Min(ProgressBar.Maximum, value));
		}
	}
}
