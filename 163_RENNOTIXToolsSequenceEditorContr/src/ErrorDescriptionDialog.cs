/*
 * Dialog that shows a block of error text in a read-only, vertically scrolling text box above a
 * single OK button. The text is set through SetErrorText after construction and can be replaced at
 * any time.
 */
namespace RENNOTIX.Tools.SequenceEditorControl
{
    using System.Drawing;
    using System.Windows.Forms;

    /// <summary>
    /// Shows the error descriptions of a track item in a read-only text box.
    /// </summary>
    internal class ErrorDescriptionDialog : Form
    {
        private readonly TextBox textBox;

        public ErrorDescriptionDialog()
        {
            Text = "Error Description";
            StartPosition = FormStartPosition.CenterParent;
            ShowInTaskbar = false;
            MinimizeBox = false;
            MaximizeBox = false;
            ClientSize = new Size(400, 200);

            textBox = new TextBox { Multiline = true, ReadOnly = true, ScrollBars = ScrollBars.Vertical, Dock = DockStyle.Fill };
            Button okButton = new Button { Text = "OK", DialogResult = DialogResult.OK, Dock = DockStyle.Bottom };
            // The fill-docked text box is added before the bottom-docked button, so the button
            // takes its strip first and the text box fills the rest instead of lying under it.
            Controls.Add(textBox);
            Controls.Add(okButton);
            // One button serves as both AcceptButton and CancelButton, so Enter and Escape both
            // act as OK and return DialogResult.OK.
            AcceptButton = okButton;
            CancelButton = okButton;
        }

        public void SetErrorText(string text)
        {
            textBox.Text = text;
        }
    }
}
