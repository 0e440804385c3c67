using TelmeVex;
using System.Windows.Forms;

namespace RENNOTIX.ToolsBase.View.EntityPropertyGrid
{
    partial class InlinePropertyEditorPanel
    {
        /// <summary>
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.IContainer components = null;

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        /// <param name="disposing">true if managed resources should be disposed;
        /// otherwise, false.</param>
        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                // Detach factory
                this.Factory = null;
                // Detach target
                this.Target = null;

                if (components != null)
                {
                    components.Dispose();
                }
            }
            base.Dispose(disposing);
        }

        #region Component Designer generated code

        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            this.externalEditorButton = new TelmeVex.NxButton();
            this.flyOutButton = new TelmeVex.NxButton();
            this.SuspendLayout();
            // 
            // externalEditorButton
            // 
            this.externalEditorButton.Dock = System.Windows.Forms.DockStyle.Right;
            this.externalEditorButton.Location = new System.Drawing.Point(252, 1);
            this.externalEditorButton.Name = "externalEditorButton";
            this.externalEditorButton.Rounding = 0;
            this.externalEditorButton.Size = new System.Drawing.Size(21, DEFAULT_HEIGHT);
            this.externalEditorButton.Style = TelmeVex.TelmeVextyle.Flat;
            this.externalEditorButton.TabIndex = 2;
            this.externalEditorButton.TabStop = false;
            this.externalEditorButton.Text = "...";
            this.externalEditorButton.Click += new System.EventHandler(this.externalEditorButton_Click);
            // 
            // flyOutButton
            // 
            this.flyOutButton.Dock = System.Windows.Forms.DockStyle.Right;
            this.flyOutButton.Font = new System.Drawing.Font("Arial", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.flyOutButton.Location = new System.Drawing.Point(231, 1);
            this.flyOutButton.Name = "flyOutButton";
            this.flyOutButton.Rounding = 0;
            this.flyOutButton.Size = new System.Drawing.Size(21, DEFAULT_HEIGHT);
            this.flyOutButton.Style = TelmeVex.TelmeVextyle.Flat;
            this.flyOutButton.TabIndex = 1;
            this.flyOutButton.TabStop = false;
            this.flyOutButton.Text = "^";
            this.flyOutButton.Click += new System.EventHandler(this.flyOutButton_Click);
            // 
            // InlinePropertyEditorPanel
            // 
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.None;
            this.Controls.Add(this.flyOutButton);
            this.Controls.Add(this.externalEditorButton);
            this.Name = "InlinePropertyEditorPanel";
            this.Padding = new System.Windows.Forms.Padding(1);
            this.Size = new System.Drawing.Size(274, 21);
            this.ResumeLayout(false);
        }

        #endregion

        private NxButton externalEditorButton;
        private NxButton flyOutButton;
    }
}
