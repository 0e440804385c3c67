/*
 * Shows a fixed-size prompt dialog with a text box filled with a default value and OK and Cancel
 * buttons, then exposes the typed text.
 */
using System.Drawing;
using System.Windows.Forms;

namespace RENNOTIX.Tools.Editor.Scripting
{
    /// <summary>
    /// The dialog of the ShowInputBox script function: a prompt, a text box with a default
    /// value, OK and Cancel; Value is the entered text.
    /// </summary>
    public class ScriptCommandsInputBox : Form
    {
        private readonly TextBox textBox;

        public ScriptCommandsInputBox(string prompt, string defaultValue, string title)
        {
            Text = title;
            FormBorderStyle = FormBorderStyle.FixedDialog;
            MaximizeBox = false;
            MinimizeBox = false;
            ShowInTaskbar = false;
            ClientSize = new Size(360, 110);

            var promptLabel = new Label { Text = prompt, Location = new Point(10, 10), Size = new Size(340, 30) };
            textBox = new TextBox { Text = defaultValue, Location = new Point(10, 45), Width = 340 };
            // Setting DialogResult on the buttons makes a click close a form shown with ShowDialog
            // and return that result.
            var okButton = new Button { Text = "OK", DialogResult = DialogResult.OK, Location = new Point(190, 75) };
            var cancelButton = new Button { Text = "Cancel", DialogResult = DialogResult.Cancel, Location = new Point(275, 75) };
            Controls.AddRange(new Control[] { promptLabel, textBox, okButton, cancelButton });
            // Enter triggers OK and Escape triggers Cancel.
            AcceptButton = okButton;
            CancelButton = cancelButton;
        }

        public string Value
        {
            // Returns the text whichever button closed the form, so callers must check the dialog
            // result to tell Cancel from an empty entry.
            get { return textBox.Text; }
        }
    }
}
