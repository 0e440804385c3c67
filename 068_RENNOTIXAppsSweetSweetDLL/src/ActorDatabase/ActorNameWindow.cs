/*
 * Prompts for one actor name in a modal window. The constructor snapshots the names already taken,
 * and Init puts a starting name in the text box. OK accepts the text only if it is non-empty and
 * not in the snapshot; it then stores the text in NewName and closes with OK. Otherwise it shows a
 * message and leaves the window open, and Cancel closes with NewName set to null.
 */
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;

namespace RENNOTIX.Apps.Sweet.SweetDLL.ActorDatabase
{
    public class ActorNameWindow : Form
    {
        private IContainer components;
        private Label NameLabel;
        private TextBox nameTextBox;
        private Button buttonOK;
        private Button buttonCancel;
        private List<string> existingNames;
        private string oldName;
        public string NewName;
        private bool renameMode;

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            this.NameLabel = new System.Windows.Forms.Label();
            this.nameTextBox = new System.Windows.Forms.TextBox();
            this.buttonOK = new System.Windows.Forms.Button();
            this.buttonCancel = new System.Windows.Forms.Button();
            this.SuspendLayout();
            // 
            // NameLabel
            // 
            this.NameLabel.AutoSize = true;
            this.NameLabel.Location = new System.Drawing.Point(9, 24);
            this.NameLabel.Name = "NameLabel";
            this.NameLabel.Size = new System.Drawing.Size(44, 15);
            this.NameLabel.TabIndex = 0;
            this.NameLabel.Text = "Name : ";
            // 
            // nameTextBox
            // 
            this.nameTextBox.Location = new System.Drawing.Point(12, 43);
            this.nameTextBox.Name = "nameTextBox";
            this.nameTextBox.Size = new System.Drawing.Size(268, 22);
            this.nameTextBox.TabIndex = 1;
            // 
            // buttonOK
            // 
            this.buttonOK.Location = new System.Drawing.Point(205, 91);
            this.buttonOK.Name = "buttonOK";
            this.buttonOK.Size = new System.Drawing.Size(75, 27);
            this.buttonOK.TabIndex = 2;
            this.buttonOK.Text = "OK";
            this.buttonOK.UseVisualStyleBackColor = true;
            this.buttonOK.Click += new System.EventHandler(this.buttonOK_Click);
            // 
            // buttonCancel
            // 
            this.buttonCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this.buttonCancel.Location = new System.Drawing.Point(12, 91);
            this.buttonCancel.Name = "buttonCancel";
            this.buttonCancel.Size = new System.Drawing.Size(75, 27);
            this.buttonCancel.TabIndex = 3;
            this.buttonCancel.Text = "Cancel";
            this.buttonCancel.UseVisualStyleBackColor = true;
            this.buttonCancel.Click += new System.EventHandler(this.buttonCancel_Click);
            // 
            // ActorNameWindow
            // 
            this.AcceptButton = this.buttonOK;
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 15F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.CancelButton = this.buttonCancel;
            this.ClientSize = new System.Drawing.Size(292, 132);
            this.Controls.Add(this.buttonCancel);
            this.Controls.Add(this.buttonOK);
            this.Controls.Add(this.nameTextBox);
            this.Controls.Add(this.NameLabel);
            this.Font = new System.Drawing.Font("Arial Unicode MS", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte) (0)));
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.Name = "ActorNameWindow";
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
            this.Text = "Actor Name";
            this.ResumeLayout(false);
            this.PerformLayout();
        }

        public ActorNameWindow(IEnumerable<string> existingNames)
        {
            InitializeComponent();
            // ToList evaluates the caller's sequence now, so later changes to the actor list do
            // not affect the check.
            this.existingNames = existingNames.ToList();
        }

        public void Init(string oldNameStr)
        {
            nameTextBox.Text = oldNameStr;
            renameMode = !string.IsNullOrEmpty(oldNameStr);
            oldName = oldNameStr;
        }

        private void buttonOK_Click(object sender, System.EventArgs e)
        {
            // The check is exact and case-sensitive, so with "Bob" taken, "bob" is accepted.
            if (!existingNames.Contains(nameTextBox.Text) && !string.IsNullOrEmpty(nameTextBox.Text))
            {
                NewName = nameTextBox.Text;
                // Setting DialogResult closes the modal form, and ShowDialog returns OK to the
                // caller.
                DialogResult = DialogResult.OK;
                return;
            }

            if (existingNames.Contains(nameTextBox.Text))
            {
                MessageBox.Show("This actor name is already in the list!", "Information", MessageBoxButtons.OK, MessageBoxIcon.Asterisk, MessageBoxDefaultButton.Button1, 0);
                return;
            }

            if (string.IsNullOrEmpty(nameTextBox.Text))
            {
                MessageBox.Show("Invalid actor name!", "Information", MessageBoxButtons.OK, MessageBoxIcon.Asterisk, MessageBoxDefaultButton.Button1, 0);
            }
        }

        private void buttonCancel_Click(object sender, System.EventArgs e)
        {
            // This button is also the form's CancelButton, so Escape runs this handler too and
            // also clears NewName.
            NewName = null;
            DialogResult = DialogResult.Cancel;
        }
    }
}
