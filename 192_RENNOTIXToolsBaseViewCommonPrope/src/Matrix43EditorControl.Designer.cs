namespace RENNOTIX.ToolsBase.View.CommonPropertyEditors
{
    partial class Matrix43EditorControl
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

        #region Component Designer generated code

        /// <summary> 
        /// Required method for Designer support - do not modify 
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            this.lblPos = new System.Windows.Forms.Label();
            this.lblY = new System.Windows.Forms.Label();
            this.edRot = new RENNOTIX.ToolsBase.Controls.VectorSpinners();
            this.edPos = new RENNOTIX.ToolsBase.Controls.VectorSpinners();
            this.SuspendLayout();
            // 
            // lblPos
            // 
            this.lblPos.AutoSize = true;
            this.lblPos.Location = new System.Drawing.Point(0, 9);
            this.lblPos.Margin = new System.Windows.Forms.Padding(3, 0, 0, 0);
            this.lblPos.Name = "lblPos";
            this.lblPos.Size = new System.Drawing.Size(28, 13);
            this.lblPos.TabIndex = 0;
            this.lblPos.Text = "Pos:";
            // 
            // lblY
            // 
            this.lblY.AutoSize = true;
            this.lblY.Location = new System.Drawing.Point(0, 34);
            this.lblY.Margin = new System.Windows.Forms.Padding(3, 0, 0, 0);
            this.lblY.Name = "lblY";
            this.lblY.Size = new System.Drawing.Size(27, 13);
            this.lblY.TabIndex = 2;
            this.lblY.Text = "Rot:";
            // 
            // edRot
            // 
            this.edRot.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.edRot.BackColor = System.Drawing.SystemColors.Window;
            this.edRot.BigChange = new decimal(new int[] {
            5,
            0,
            0,
            0});
            this.edRot.ButtonBackColor = System.Drawing.SystemColors.Control;
            this.edRot.ButtonForeColor = System.Drawing.SystemColors.ControlText;
            this.edRot.ButtonWidth = 13;
            this.edRot.DecimalPlaces = 2;
            this.edRot.ForeColor = System.Drawing.SystemColors.WindowText;
            this.edRot.Location = new System.Drawing.Point(31, 30);
            this.edRot.Margin = new System.Windows.Forms.Padding(3, 1, 3, 1);
            this.edRot.Name = "edRot";
            this.edRot.Size = new System.Drawing.Size(206, 20);
            this.edRot.SmallChange = new decimal(new int[] {
            1,
            0,
            0,
            0});
            this.edRot.TabIndex = 3;
            this.edRot.ValueChanged += new RENNOTIX.ToolsBase.Controls.VectorSpinnerValueChangedHandler(this.spinner_ValueChanged);
            this.edRot.ValueChangesFinished += new RENNOTIX.ToolsBase.Controls.VectorSpinnerValueChangedHandler(this.spinner_ValueChangesFinished);
            this.edRot.ValueChangesStarted += new RENNOTIX.ToolsBase.Controls.VectorSpinnerValueChangedHandler(this.spinner_ValueChangesBegin);
            // 
            // edPos
            // 
            this.edPos.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.edPos.BackColor = System.Drawing.SystemColors.Window;
            this.edPos.BigChange = new decimal(new int[] {
            1,
            0,
            0,
            0});
            this.edPos.ButtonBackColor = System.Drawing.SystemColors.Control;
            this.edPos.ButtonForeColor = System.Drawing.SystemColors.ControlText;
            this.edPos.ButtonWidth = 13;
            this.edPos.DecimalPlaces = 2;
            this.edPos.ForeColor = System.Drawing.SystemColors.WindowText;
            this.edPos.Location = new System.Drawing.Point(31, 5);
            this.edPos.Margin = new System.Windows.Forms.Padding(3, 1, 3, 1);
            this.edPos.Name = "edPos";
            this.edPos.Size = new System.Drawing.Size(206, 20);
            this.edPos.SmallChange = new decimal(new int[] {
            1,
            0,
            0,
            131072});
            this.edPos.TabIndex = 0;
            this.edPos.ValueChanged += new RENNOTIX.ToolsBase.Controls.VectorSpinnerValueChangedHandler(this.spinner_ValueChanged);
            this.edPos.ValueChangesFinished += new RENNOTIX.ToolsBase.Controls.VectorSpinnerValueChangedHandler(this.spinner_ValueChangesFinished);
            this.edPos.ValueChangesStarted += new RENNOTIX.ToolsBase.Controls.VectorSpinnerValueChangedHandler(this.spinner_ValueChangesBegin);
            // 
            // Matrix43EditorControl
            // 
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.None;
            this.BackColor = System.Drawing.SystemColors.Control;
            this.Controls.Add(this.edRot);
            this.Controls.Add(this.lblY);
            this.Controls.Add(this.edPos);
            this.Controls.Add(this.lblPos);
            this.ForeColor = System.Drawing.SystemColors.ControlText;
            this.MaximumSize = new System.Drawing.Size(500, 55);
            this.MinimumSize = new System.Drawing.Size(200, 55);
            this.Name = "Matrix43EditorControl";
            this.Size = new System.Drawing.Size(240, 55);
            this.ResumeLayout(false);
            this.PerformLayout();
        }

        #endregion
        private System.Windows.Forms.Label lblPos;
        private RENNOTIX.ToolsBase.Controls.VectorSpinners edPos;
        private System.Windows.Forms.Label lblY;
        private RENNOTIX.ToolsBase.Controls.VectorSpinners edRot;
    }
}
