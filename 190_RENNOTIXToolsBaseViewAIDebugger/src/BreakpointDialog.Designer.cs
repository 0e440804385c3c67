namespace RENNOTIX.ToolsBase.View.AIDebugger
{
    partial class BreakpointDialog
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
            this.txtCondition = new System.Windows.Forms.TextBox();
            this.rbPause = new System.Windows.Forms.RadioButton();
            this.rbBreak = new System.Windows.Forms.RadioButton();
            this.lbOperation = new System.Windows.Forms.Label();
            this.lbCondition = new System.Windows.Forms.Label();
            this.btnOk = new System.Windows.Forms.Button();
            this.btnCancel = new System.Windows.Forms.Button();
            this.lbCheck = new System.Windows.Forms.Label();
            this.rbTrackOnly = new System.Windows.Forms.RadioButton();
            this.rbLogOnly = new System.Windows.Forms.RadioButton();
            this.rbTrackAndLog = new System.Windows.Forms.RadioButton();
            this.lbOptionalBreakpointID = new System.Windows.Forms.Label();
            this.txtBreakpointID = new System.Windows.Forms.TextBox();
            this.gbMatch = new System.Windows.Forms.GroupBox();
            this.gbAction = new System.Windows.Forms.GroupBox();
            this.gbMatch.SuspendLayout();
            this.gbAction.SuspendLayout();
            this.SuspendLayout();
            // 
            // txtCondition
            // 
            this.txtCondition.Location = new System.Drawing.Point(146, 27);
            this.txtCondition.Name = "txtCondition";
            this.txtCondition.Size = new System.Drawing.Size(321, 20);
            this.txtCondition.TabIndex = 1;
            this.txtCondition.TextChanged += new System.EventHandler(this.txtCondition_TextChanged);
            // 
            // rbPause
            // 
            this.rbPause.AutoSize = true;
            this.rbPause.Location = new System.Drawing.Point(143, 27);
            this.rbPause.Name = "rbPause";
            this.rbPause.Size = new System.Drawing.Size(55, 17);
            this.rbPause.TabIndex = 2;
            this.rbPause.TabStop = true;
            this.rbPause.Text = "Pause";
            this.rbPause.UseVisualStyleBackColor = true;
            this.rbPause.CheckedChanged += new System.EventHandler(this.rbPause_CheckedChanged);
            // 
            // rbBreak
            // 
            this.rbBreak.AutoSize = true;
            this.rbBreak.Location = new System.Drawing.Point(224, 27);
            this.rbBreak.Name = "rbBreak";
            this.rbBreak.Size = new System.Drawing.Size(53, 17);
            this.rbBreak.TabIndex = 3;
            this.rbBreak.TabStop = true;
            this.rbBreak.Text = "Break";
            this.rbBreak.UseVisualStyleBackColor = true;
            this.rbBreak.CheckedChanged += new System.EventHandler(this.rbBreak_CheckedChanged);
            // 
            // lbOperation
            // 
            this.lbOperation.AutoSize = true;
            this.lbOperation.Location = new System.Drawing.Point(6, 29);
            this.lbOperation.Name = "lbOperation";
            this.lbOperation.Size = new System.Drawing.Size(53, 13);
            this.lbOperation.TabIndex = 4;
            this.lbOperation.Text = "Operation";
            // 
            // lbCondition
            // 
            this.lbCondition.AutoSize = true;
            this.lbCondition.Location = new System.Drawing.Point(6, 30);
            this.lbCondition.Name = "lbCondition";
            this.lbCondition.Size = new System.Drawing.Size(92, 13);
            this.lbCondition.TabIndex = 5;
            this.lbCondition.Text = "Condition (regexp)";
            // 
            // btnOk
            // 
            this.btnOk.DialogResult = System.Windows.Forms.DialogResult.OK;
            this.btnOk.Location = new System.Drawing.Point(303, 226);
            this.btnOk.Name = "btnOk";
            this.btnOk.Size = new System.Drawing.Size(91, 22);
            this.btnOk.TabIndex = 6;
            this.btnOk.Text = "Ok";
            this.btnOk.UseVisualStyleBackColor = true;
            // 
            // btnCancel
            // 
            this.btnCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this.btnCancel.Location = new System.Drawing.Point(400, 226);
            this.btnCancel.Name = "btnCancel";
            this.btnCancel.Size = new System.Drawing.Size(95, 22);
            this.btnCancel.TabIndex = 7;
            this.btnCancel.Text = "Cancel";
            this.btnCancel.UseVisualStyleBackColor = true;
            // 
            // lbCheck
            // 
            this.lbCheck.AutoSize = true;
            this.lbCheck.Location = new System.Drawing.Point(6, 61);
            this.lbCheck.Name = "lbCheck";
            this.lbCheck.Size = new System.Drawing.Size(38, 13);
            this.lbCheck.TabIndex = 8;
            this.lbCheck.Text = "Check";
            // 
            // rbTrackOnly
            // 
            this.rbTrackOnly.AutoSize = true;
            this.rbTrackOnly.Location = new System.Drawing.Point(146, 59);
            this.rbTrackOnly.Name = "rbTrackOnly";
            this.rbTrackOnly.Size = new System.Drawing.Size(74, 17);
            this.rbTrackOnly.TabIndex = 9;
            this.rbTrackOnly.TabStop = true;
            this.rbTrackOnly.Text = "Item name";
            this.rbTrackOnly.UseVisualStyleBackColor = true;
            this.rbTrackOnly.CheckedChanged += new System.EventHandler(this.rbTrackOnly_CheckedChanged);
            // 
            // rbLogOnly
            // 
            this.rbLogOnly.AutoSize = true;
            this.rbLogOnly.Location = new System.Drawing.Point(227, 59);
            this.rbLogOnly.Name = "rbLogOnly";
            this.rbLogOnly.Size = new System.Drawing.Size(43, 17);
            this.rbLogOnly.TabIndex = 10;
            this.rbLogOnly.TabStop = true;
            this.rbLogOnly.Text = "Log";
            this.rbLogOnly.UseVisualStyleBackColor = true;
            this.rbLogOnly.CheckedChanged += new System.EventHandler(this.rbLogOnly_CheckedChanged);
            // 
            // rbTrackAndLog
            // 
            this.rbTrackAndLog.AutoSize = true;
            this.rbTrackAndLog.Location = new System.Drawing.Point(298, 59);
            this.rbTrackAndLog.Name = "rbTrackAndLog";
            this.rbTrackAndLog.Size = new System.Drawing.Size(47, 17);
            this.rbTrackAndLog.TabIndex = 11;
            this.rbTrackAndLog.TabStop = true;
            this.rbTrackAndLog.Text = "Both";
            this.rbTrackAndLog.UseVisualStyleBackColor = true;
            this.rbTrackAndLog.CheckedChanged += new System.EventHandler(this.rbTrackAndLog_CheckedChanged);
            // 
            // lbOptionalBreakpointID
            // 
            this.lbOptionalBreakpointID.AutoSize = true;
            this.lbOptionalBreakpointID.Location = new System.Drawing.Point(6, 61);
            this.lbOptionalBreakpointID.Name = "lbOptionalBreakpointID";
            this.lbOptionalBreakpointID.Size = new System.Drawing.Size(113, 13);
            this.lbOptionalBreakpointID.TabIndex = 12;
            this.lbOptionalBreakpointID.Text = "Optional breakpoint ID";
            // 
            // txtBreakpointID
            // 
            this.txtBreakpointID.Location = new System.Drawing.Point(143, 58);
            this.txtBreakpointID.Name = "txtBreakpointID";
            this.txtBreakpointID.Size = new System.Drawing.Size(199, 20);
            this.txtBreakpointID.TabIndex = 13;
            this.txtBreakpointID.TextChanged += new System.EventHandler(this.txtBreakpointID_TextChanged);
            // 
            // gbMatch
            // 
            this.gbMatch.Controls.Add(this.txtCondition);
            this.gbMatch.Controls.Add(this.rbTrackAndLog);
            this.gbMatch.Controls.Add(this.rbLogOnly);
            this.gbMatch.Controls.Add(this.rbTrackOnly);
            this.gbMatch.Controls.Add(this.lbCheck);
            this.gbMatch.Controls.Add(this.lbCondition);
            this.gbMatch.Location = new System.Drawing.Point(9, 11);
            this.gbMatch.Name = "gbMatch";
            this.gbMatch.Size = new System.Drawing.Size(486, 99);
            this.gbMatch.TabIndex = 14;
            this.gbMatch.TabStop = false;
            this.gbMatch.Text = "Match";
            // 
            // gbAction
            // 
            this.gbAction.Controls.Add(this.txtBreakpointID);
            this.gbAction.Controls.Add(this.lbOptionalBreakpointID);
            this.gbAction.Controls.Add(this.lbOperation);
            this.gbAction.Controls.Add(this.rbBreak);
            this.gbAction.Controls.Add(this.rbPause);
            this.gbAction.Location = new System.Drawing.Point(12, 116);
            this.gbAction.Name = "gbAction";
            this.gbAction.Size = new System.Drawing.Size(483, 94);
            this.gbAction.TabIndex = 15;
            this.gbAction.TabStop = false;
            this.gbAction.Text = "Action";
            // 
            // BreakpointDialog
            // 
            this.AcceptButton = this.btnOk;
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.CancelButton = this.btnCancel;
            this.ClientSize = new System.Drawing.Size(507, 260);
            this.Controls.Add(this.gbAction);
            this.Controls.Add(this.gbMatch);
            this.Controls.Add(this.btnCancel);
            this.Controls.Add(this.btnOk);
            this.Name = "BreakpointDialog";
            this.Text = "Setup Breakpoint";
            this.gbMatch.ResumeLayout(false);
            this.gbMatch.PerformLayout();
            this.gbAction.ResumeLayout(false);
            this.gbAction.PerformLayout();
            this.ResumeLayout(false);

        }

        #endregion

        private System.Windows.Forms.TextBox txtCondition;
        private System.Windows.Forms.RadioButton rbPause;
        private System.Windows.Forms.RadioButton rbBreak;
        private System.Windows.Forms.Label lbOperation;
        private System.Windows.Forms.Label lbCondition;
        private System.Windows.Forms.Button btnOk;
        private System.Windows.Forms.Button btnCancel;
        private System.Windows.Forms.Label lbCheck;
        private System.Windows.Forms.RadioButton rbTrackOnly;
        private System.Windows.Forms.RadioButton rbLogOnly;
        private System.Windows.Forms.RadioButton rbTrackAndLog;
        private System.Windows.Forms.Label lbOptionalBreakpointID;
        private System.Windows.Forms.TextBox txtBreakpointID;
        private System.Windows.Forms.GroupBox gbMatch;
        private System.Windows.Forms.GroupBox gbAction;
    }
}
