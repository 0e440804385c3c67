/*
 * Builds a small fixed-size dialog with one text box and OK and Cancel buttons. Callers preset and
 * read the text through EditText around ShowDialog.
 */
using System;
using System.Windows.Forms;

namespace SoundMatrixEditor
{
    /// <summary>
    /// Asks for one value as text, with OK and Cancel.
    /// </summary>
    public class NumericInputDialog : Form
    {
        private readonly TextBox textBox = new TextBox();

        public NumericInputDialog()
        {
            Button okButton = new Button { Text = "OK", DialogResult = DialogResult.OK, Dock = DockStyle.Right };
            Button cancelButton = new Button { Text = "Cancel", DialogResult = DialogResult.Cancel, Dock = DockStyle.Right };
            // Both buttons dock to the right inside this bottom panel, while the text box docks to
            // the top of the form.
            Panel buttons = new Panel { Dock = DockStyle.Bottom, Height = 28 };
            buttons.Controls.Add(okButton);
            buttons.Controls.Add(cancelButton);
            textBox.Dock = DockStyle.Top;

            Text = "Enter value";
            FormBorderStyle = FormBorderStyle.FixedDialog;
            StartPosition = FormStartPosition.CenterParent;
            MinimizeBox = false;
            MaximizeBox = false;
            ShowInTaskbar = false;
            ClientSize = new System.Drawing.Size(240, 56);
            Controls.Add(textBox);
            Controls.Add(buttons);
            // Enter triggers OK and Escape triggers Cancel. Each button's DialogResult closes the
            // dialog with that result.
            AcceptButton = okButton;
            CancelButton = cancelButton;
        }

        /// <summary>
        /// The text in the input box.
        /// </summary>
        public string EditText
        {
            // The text is returned exactly as typed; nothing here parses it or checks that it is a
            // number.
            get { return textBox.Text; }
            set { textBox.Text = value; }
        }
    }
}
