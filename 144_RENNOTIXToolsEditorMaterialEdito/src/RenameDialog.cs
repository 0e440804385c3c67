/*
 * Small fixed-size modal dialog with one text box and OK and Cancel buttons. The caller can preset
 * the text through RenameName and reads it back after the dialog closes.
 */
using System.Windows.Forms;

namespace RENNOTIX.Tools.Editor.MaterialEditor
{
    /// <summary>
    /// Asks for a new name; RenameName holds the text entered when the dialog closes with OK.
    /// </summary>
    public class RenameDialog : Form
    {
        private readonly TextBox textBoxName = new TextBox();

        public RenameDialog()
        {
            Text = "Rename";
            FormBorderStyle = FormBorderStyle.FixedDialog;
            MaximizeBox = false;
            MinimizeBox = false;
            ShowInTaskbar = false;
            StartPosition = FormStartPosition.CenterParent;
            ClientSize = new System.Drawing.Size(260, 70);

            textBoxName.SetBounds(10, 10, 240, 20);
            // The button's DialogResult closes a dialog shown with ShowDialog and returns that
            // result.
            Button ok = new Button { Text = "OK", DialogResult = DialogResult.OK };
            ok.SetBounds(94, 38, 75, 23);
            Button cancel = new Button { Text = "Cancel", DialogResult = DialogResult.Cancel };
            cancel.SetBounds(175, 38, 75, 23);
            Controls.AddRange(new Control[] { textBoxName, ok, cancel });
            // Enter triggers OK and Escape triggers Cancel.
            AcceptButton = ok;
            CancelButton = cancel;
        }

        public string RenameName
        {
            // Reads and writes the text box directly, so it can be set before showing the dialog
            // and read afterwards.
            get { return textBoxName.Text; }
            set { textBoxName.Text = value; }
        }
    }
}
