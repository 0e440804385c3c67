namespace RENNOTIX.Tools.Editor.MaterialEditor
{
    partial class DialogInputNodeSelector
    {
        /// <summary>
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.IContainer components = null;

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        /// <param name="disposing">true if managed resources should be disposed; otherwise, false.</param>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Windows Form Designer generated code

        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            this.comboBoxInputNodes = new System.Windows.Forms.ComboBox();
            this.SuspendLayout();
            // 
            // comboBoxInputNodes
            // 
            this.comboBoxInputNodes.FormattingEnabled = true;
            this.comboBoxInputNodes.Location = new System.Drawing.Point(12, 13);
            this.comboBoxInputNodes.Name = "comboBoxInputNodes";
            this.comboBoxInputNodes.Size = new System.Drawing.Size(330, 21);
            this.comboBoxInputNodes.TabIndex = 0;
            // 
            // DialogInputNodeSelector
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(354, 46);
            this.Controls.Add(this.comboBoxInputNodes);
            this.Name = "DialogInputNodeSelector";
            this.Text = "Select Input Node";
            this.ResumeLayout(false);

        }

        #endregion

        private System.Windows.Forms.ComboBox comboBoxInputNodes;
    }
}
