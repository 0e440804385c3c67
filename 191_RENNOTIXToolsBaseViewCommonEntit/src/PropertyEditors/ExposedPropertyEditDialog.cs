/*
 * A fixed modal form with three labeled text boxes and OK and Cancel, both of which close through
 * their DialogResult. The caller sets the Field properties, shows the dialog and reads them back
 * after OK. The dialog itself does no validation.
 */
using System.Drawing;
using System.Windows.Forms;

namespace RENNOTIX.ToolsBase.Controls.PropertyEditors
{
    /// <summary>
    /// Dialog editing the name, display name and description of an exposed property.
    /// </summary>
    public class ExposedPropertyEditDialog : Form
    {
        private readonly TextBox nameTextBox = new TextBox();
        private readonly TextBox displayNameTextBox = new TextBox();
        private readonly TextBox descriptionTextBox = new TextBox();

        public ExposedPropertyEditDialog(string title)
        {
            Text = title;
            ClientSize = new Size(400, 178);
            FormBorderStyle = FormBorderStyle.FixedDialog;
            MaximizeBox = false;
            MinimizeBox = false;
            ShowInTaskbar = false;
            StartPosition = FormStartPosition.CenterParent;

            // Rows sit at y 12, 40 and 68. The description is 66 pixels high and ends at 134,
            // above the buttons at 144.
            AddRow("Name", nameTextBox, 12, 21);
            AddRow("Display Name", displayNameTextBox, 40, 21);
            // Multiline is set before AddRow, because a single-line TextBox keeps its own height
            // and would ignore the 66 given there.
            descriptionTextBox.Multiline = true;
            AddRow("Description", descriptionTextBox, 68, 66);

            var okButton = new Button { Text = "OK", DialogResult = DialogResult.OK };
            okButton.SetBounds(232, 144, 75, 25);
            var cancelButton = new Button { Text = "Cancel", DialogResult = DialogResult.Cancel };
            cancelButton.SetBounds(313, 144, 75, 25);
            Controls.Add(okButton);
            Controls.Add(cancelButton);
            // AcceptsReturn stays false, so Enter in the multiline description also presses OK.
            AcceptButton = okButton;
            CancelButton = cancelButton;
        }

        public string NameField
        {
            get { return nameTextBox.Text; }
            set { nameTextBox.Text = value; }
        }

        public string DisplayNameField
        {
            get { return displayNameTextBox.Text; }
            set { displayNameTextBox.Text = value; }
        }

        public string DescriptionField
        {
            get { return descriptionTextBox.Text; }
            set { descriptionTextBox.Text = value; }
        }

        /// <summary>
        /// A disabled description still returns its text through DescriptionField.
        /// </summary>
        public bool DescriptionFieldEnabled
        {
            get { return descriptionTextBox.Enabled; }
            set { descriptionTextBox.Enabled = value; }
        }

        /// <summary>
        /// Labels are 90 wide at x 12, and controls run from 108 to 388, leaving 12 pixels in the
        /// 400-wide client area.
        /// </summary>
        private void AddRow(string label, Control control, int y, int height)
        {
            var rowLabel = new Label { Text = label };
            rowLabel.SetBounds(12, y + 3, 90, 20);
            control.SetBounds(108, y, 280, height);
            Controls.Add(rowLabel);
            Controls.Add(control);
        }
    }
}
