/*
 * A dialog that edits an EngineConnectionsEntry's Info in place. Setting Entry copies its
 * description, address, port and auto-connect flag into the controls, and clicking OK copies them
 * back before the dialog closes. Cancel, or closing without OK, leaves Info unchanged. Entry must
 * be set before the dialog is shown for the fields to be filled, and with no Entry, OK writes
 * nothing.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

namespace RENNOTIX.Tools.Editor.Views.EngineConnections
{
	/// <summary>
	/// Edits a manual passive engine connection: its description, address, port and whether it
	/// connects automatically. OK writes the values into the entry's info.
	/// </summary>
	internal sealed class EngineConnectionDialog : Form
	{
		private readonly TextBox descriptionBox = new TextBox { Dock = DockStyle.Fill };
		private readonly TextBox addressBox = new TextBox { Dock = DockStyle.Fill };
		/// <summary>
		/// 0 to 65535 is the full range of a TCP or UDP port number.
		/// </summary>
		private readonly NumericUpDown portBox = new NumericUpDown { Dock = DockStyle.Fill, Minimum = 0, Maximum = 65535 };
		private readonly CheckBox autoConnectBox = new CheckBox { Text = "Connect automatically", Dock = DockStyle.Fill };
		private EngineConnectionsEntry entry;

		public EngineConnectionDialog ()
		{
			Text = "Edit Engine Connection";
			FormBorderStyle = FormBorderStyle.FixedDialog;
			StartPosition = FormStartPosition.CenterParent;
			MaximizeBox = false;
			MinimizeBox = false;
			ShowInTaskbar = false;
			ClientSize = new Size (320, 150);

			// Rows 0 to 2 hold label and field pairs, row 3 holds the checkbox under the fields,
			// and row 4 holds the buttons.
			var layout = new TableLayoutPanel { Dock = DockStyle.Fill, ColumnCount = 2, RowCount = 5 };
			layout.ColumnStyles.Add (new ColumnStyle (SizeType.Absolute, 90));
			layout.ColumnStyles.Add (new ColumnStyle (SizeType.Percent, 100));
			layout.Controls.Add (new Label { Text = "Description", Dock = DockStyle.Fill }, 0, 0);
			layout.Controls.Add (descriptionBox, 1, 0);
			layout.Controls.Add (new Label { Text = "Address", Dock = DockStyle.Fill }, 0, 1);
			layout.Controls.Add (addressBox, 1, 1);
			layout.Controls.Add (new Label { Text = "Port", Dock = DockStyle.Fill }, 0, 2);
			layout.Controls.Add (portBox, 1, 2);
			layout.Controls.Add (autoConnectBox, 1, 3);

			// Right-to-left flow puts Cancel, added first, at the far right, with OK to its left.
			var buttons = new FlowLayoutPanel { Dock = DockStyle.Fill, FlowDirection = FlowDirection.RightToLeft };
			var cancelButton = new Button { Text = "Cancel", DialogResult = DialogResult.Cancel };
			var okButton = new Button { Text = "OK", DialogResult = DialogResult.OK };
			// The Click handler runs before the OK DialogResult closes the form, so Info is
			// already updated when ShowDialog returns.
			okButton.Click += OnOkClick;
			buttons.Controls.Add (cancelButton);
			buttons.Controls.Add (okButton);
			layout.Controls.Add (buttons, 1, 4);
			Controls.Add (layout);
			AcceptButton = okButton;
			CancelButton = cancelButton;
		}

		public EngineConnectionsEntry Entry {
			get {
				return entry;
			}
			set {
				entry = value;
				if (entry != null) {
					// The description box shows and writes Info.id.
					descriptionBox.Text = entry.Info.id;
					addressBox.Text = entry.Info.addr;
					// NumericUpDown throws if Value is outside its range, so the stored port is
					// clamped first. For example, 70000 shows as 65535 and -1 shows as 0.
					portBox.Value = Math.Max (portBox.Minimum, Math.Min (portBox.Maximum, entry.Info.port));
					autoConnectBox.Checked = entry.Info.autoConnect;
				}
			}
		}

		private void OnOkClick (object sender, EventArgs e)
		{
			if (entry == null)
				return;
			entry.Info.id = descriptionBox.Text;
			entry.Info.addr = addressBox.Text;
			// The cast cannot overflow, because the control limits the value to 0 to 65535 and has
			// no decimal places.
			entry.Info.port = (int)portBox.Value;
			entry.Info.autoConnect = autoConnectBox.Checked;
		}
	}
}
