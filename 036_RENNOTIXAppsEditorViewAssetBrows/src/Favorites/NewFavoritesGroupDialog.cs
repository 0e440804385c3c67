/*
 * Builds a fixed-size WinForms dialog in code: a label, a name text box, and OK and Cancel buttons
 * whose DialogResult values close the form. OK starts disabled and is enabled only while the
 * trimmed text is non-empty, so a blank or spaces-only name cannot be confirmed by clicking it.
 * AcceptButton and CancelButton tie Enter and Escape to the two buttons.
 */
using System.Drawing;
using System.Windows.Forms;

namespace RENNOTIX.Apps.Editor.Favorites
{
    /// <summary>
    /// Asks for the name of a new favourites group.
    /// </summary>
    public class NewFavoritesGroupDialog : Form
    {
        /// <summary>
        /// Public so that the caller can read the entered name after ShowDialog. The text is not
        /// trimmed here.
        /// </summary>
        public TextBox textBoxGroupName;
        private Button buttonOk;
        private Button buttonCancel;

        public NewFavoritesGroupDialog()
        {
            var label = new Label { Text = "Group name:", Location = new Point(12, 15), AutoSize = true };
            textBoxGroupName = new TextBox { Location = new Point(90, 12), Width = 200 };
            // The lambda reads the buttonOk field when it runs, not when it is created, so
            // assigning the button on the next line is enough, since the text does not change
            // before that.
            textBoxGroupName.TextChanged += (sender, e) => buttonOk.Enabled = textBoxGroupName.Text.Trim().Length > 0;
            buttonOk = new Button { Text = "OK", DialogResult = DialogResult.OK, Location = new Point(134, 44), Enabled = false };
            buttonCancel = new Button { Text = "Cancel", DialogResult = DialogResult.Cancel, Location = new Point(215, 44) };

            Text = "New Favorites Group";
            FormBorderStyle = FormBorderStyle.FixedDialog;
            StartPosition = FormStartPosition.CenterParent;
            MaximizeBox = false;
            MinimizeBox = false;
            ShowInTaskbar = false;
            ClientSize = new Size(302, 79);
            AcceptButton = buttonOk;
            CancelButton = buttonCancel;
            Controls.AddRange(new Control[] { label, textBoxGroupName, buttonOk, buttonCancel });
        }
    }
}
