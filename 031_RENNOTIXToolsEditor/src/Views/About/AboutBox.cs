/*
 * Builds a small fixed-size About dialog in code, showing the product name and the version of the
 * assembly containing this class above an OK button.
 */
using System;
using System.Drawing;
using System.Reflection;
using System.Windows.Forms;

namespace RENNOTIX.Tools.Editor.Views.About
{
    /// <summary>
    /// Help > About: the program name and the version of the editor assembly.
    /// </summary>
    public class AboutBox : Form
    {
        public AboutBox()
        {
            Text = "About";
            FormBorderStyle = FormBorderStyle.FixedDialog;
            MaximizeBox = false;
            MinimizeBox = false;
            ShowInTaskbar = false;
            ClientSize = new Size(320, 120);

            var okButton = new Button { Text = "OK", DialogResult = DialogResult.OK, Anchor = AnchorStyles.Bottom | AnchorStyles.Right };
            // The button is placed from ClientSize, so the size must be set first. With the
            // default 75 by 23 button this gives (235, 87), a 10-pixel margin from the
            // bottom-right corner.
            okButton.Location = new Point(ClientSize.Width - okButton.Width - 10, ClientSize.Height - okButton.Height - 10);
            Controls.Add(new Label
            {
                Text = string.Format("{0}\nVersion {1}", Application.ProductName, Assembly.GetExecutingAssembly().GetName().Version),
                Location = new Point(10, 10),
                Size = new Size(300, 60)
            });
            Controls.Add(okButton);
            // AcceptButton lets Enter press OK, and the button's DialogResult closes the dialog
            // when it is shown modally.
            AcceptButton = okButton;
        }
    }
}
