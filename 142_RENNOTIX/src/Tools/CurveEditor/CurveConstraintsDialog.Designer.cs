namespace RENNOTIX.Tools.CurveEditor
{
	partial class CurveConstraintsDialog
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
			this.btnOK = new System.Windows.Forms.Button();
			this.btnCancel = new System.Windows.Forms.Button();
			this.label1 = new System.Windows.Forms.Label();
			this.edTime1 = new System.Windows.Forms.NumericUpDown();
			this.label2 = new System.Windows.Forms.Label();
			this.edTime2 = new System.Windows.Forms.NumericUpDown();
			this.label3 = new System.Windows.Forms.Label();
			this.edTimeUnit = new System.Windows.Forms.NumericUpDown();
			this.cbTimeUnit = new System.Windows.Forms.CheckBox();
			this.cbMinValue = new System.Windows.Forms.CheckBox();
			this.edMinValue = new System.Windows.Forms.NumericUpDown();
			this.label4 = new System.Windows.Forms.Label();
			this.cbMaxValue = new System.Windows.Forms.CheckBox();
			this.edMaxValue = new System.Windows.Forms.NumericUpDown();
			this.label5 = new System.Windows.Forms.Label();
			this.cbValueUnit = new System.Windows.Forms.CheckBox();
			this.edValueUnit = new System.Windows.Forms.NumericUpDown();
			this.label6 = new System.Windows.Forms.Label();
			((System.ComponentModel.ISupportInitialize)(this.edTime1)).BeginInit();
			((System.ComponentModel.ISupportInitialize)(this.edTime2)).BeginInit();
			((System.ComponentModel.ISupportInitialize)(this.edTimeUnit)).BeginInit();
			((System.ComponentModel.ISupportInitialize)(this.edMinValue)).BeginInit();
			((System.ComponentModel.ISupportInitialize)(this.edMaxValue)).BeginInit();
			((System.ComponentModel.ISupportInitialize)(this.edValueUnit)).BeginInit();
			this.SuspendLayout();
			// 
			// btnOK
			// 
			this.btnOK.Anchor = ((System.Windows.Forms.AnchorStyles) ((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
			this.btnOK.DialogResult = System.Windows.Forms.DialogResult.OK;
			this.btnOK.Location = new System.Drawing.Point(80, 171);
			this.btnOK.Name = "btnOK";
			this.btnOK.Size = new System.Drawing.Size(75, 23);
			this.btnOK.TabIndex = 0;
			this.btnOK.Text = "OK";
			this.btnOK.UseVisualStyleBackColor = true;
			// 
			// btnCancel
			// 
			this.btnCancel.Anchor = ((System.Windows.Forms.AnchorStyles) ((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
			this.btnCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
			this.btnCancel.Location = new System.Drawing.Point(161, 171);
			this.btnCancel.Name = "btnCancel";
			this.btnCancel.Size = new System.Drawing.Size(75, 23);
			this.btnCancel.TabIndex = 1;
			this.btnCancel.Text = "Cancel";
			this.btnCancel.UseVisualStyleBackColor = true;
			// 
			// label1
			// 
			this.label1.AutoSize = true;
			this.label1.Location = new System.Drawing.Point(12, 14);
			this.label1.Name = "label1";
			this.label1.Size = new System.Drawing.Size(63, 13);
			this.label1.TabIndex = 2;
			this.label1.Text = "Time range:";
			// 
			// edTime1
			// 
			this.edTime1.DecimalPlaces = 2;
			this.edTime1.Increment = new decimal(new int[] {
            1,
            0,
            0,
            131072});
			this.edTime1.Location = new System.Drawing.Point(81, 12);
			this.edTime1.Maximum = new decimal(new int[] {
            99999,
            0,
            0,
            0});
			this.edTime1.Name = "edTime1";
			this.edTime1.Size = new System.Drawing.Size(69, 20);
			this.edTime1.TabIndex = 3;
			// 
			// label2
			// 
			this.label2.AutoSize = true;
			this.label2.Location = new System.Drawing.Point(153, 14);
			this.label2.Margin = new System.Windows.Forms.Padding(0);
			this.label2.Name = "label2";
			this.label2.Size = new System.Drawing.Size(10, 13);
			this.label2.TabIndex = 4;
			this.label2.Text = "-";
			// 
			// edTime2
			// 
			this.edTime2.DecimalPlaces = 2;
			this.edTime2.Increment = new decimal(new int[] {
            1,
            0,
            0,
            131072});
			this.edTime2.Location = new System.Drawing.Point(166, 12);
			this.edTime2.Maximum = new decimal(new int[] {
            99999,
            0,
            0,
            0});
			this.edTime2.Name = "edTime2";
			this.edTime2.Size = new System.Drawing.Size(69, 20);
			this.edTime2.TabIndex = 5;
			this.edTime2.Value = new decimal(new int[] {
            1,
            0,
            0,
            0});
			// 
			// label3
			// 
			this.label3.AutoSize = true;
			this.label3.Location = new System.Drawing.Point(12, 40);
			this.label3.Name = "label3";
			this.label3.Size = new System.Drawing.Size(53, 13);
			this.label3.TabIndex = 6;
			this.label3.Text = "Time unit:";
			// 
			// edTimeUnit
			// 
			this.edTimeUnit.BackColor = System.Drawing.SystemColors.Control;
			this.edTimeUnit.DecimalPlaces = 2;
			this.edTimeUnit.Enabled = false;
			this.edTimeUnit.Increment = new decimal(new int[] {
            1,
            0,
            0,
            131072});
			this.edTimeUnit.Location = new System.Drawing.Point(81, 38);
			this.edTimeUnit.Margin = new System.Windows.Forms.Padding(3, 3, 0, 3);
			this.edTimeUnit.Maximum = new decimal(new int[] {
            1,
            0,
            0,
            0});
			this.edTimeUnit.Minimum = new decimal(new int[] {
            1,
            0,
            0,
            131072});
			this.edTimeUnit.Name = "edTimeUnit";
			this.edTimeUnit.Size = new System.Drawing.Size(69, 20);
			this.edTimeUnit.TabIndex = 7;
			this.edTimeUnit.Value = new decimal(new int[] {
            1,
            0,
            0,
            131072});
			// 
			// cbTimeUnit
			// 
			this.cbTimeUnit.AutoSize = true;
			this.cbTimeUnit.Location = new System.Drawing.Point(150, 40);
			this.cbTimeUnit.Margin = new System.Windows.Forms.Padding(0, 3, 3, 3);
			this.cbTimeUnit.Name = "cbTimeUnit";
			this.cbTimeUnit.Size = new System.Drawing.Size(15, 14);
			this.cbTimeUnit.TabIndex = 8;
			this.cbTimeUnit.UseVisualStyleBackColor = true;
			this.cbTimeUnit.CheckedChanged += new System.EventHandler(this.cbTimeUnit_CheckedChanged);
			// 
			// cbMinValue
			// 
			this.cbMinValue.AutoSize = true;
			this.cbMinValue.Location = new System.Drawing.Point(150, 75);
			this.cbMinValue.Margin = new System.Windows.Forms.Padding(0, 3, 3, 3);
			this.cbMinValue.Name = "cbMinValue";
			this.cbMinValue.Size = new System.Drawing.Size(15, 14);
			this.cbMinValue.TabIndex = 11;
			this.cbMinValue.UseVisualStyleBackColor = true;
			this.cbMinValue.CheckedChanged += new System.EventHandler(this.cbMinValue_CheckedChanged);
			// 
			// edMinValue
			// 
			this.edMinValue.BackColor = System.Drawing.SystemColors.Control;
			this.edMinValue.DecimalPlaces = 2;
			this.edMinValue.Enabled = false;
			this.edMinValue.Increment = new decimal(new int[] {
            1,
            0,
            0,
            131072});
			this.edMinValue.Location = new System.Drawing.Point(81, 73);
			this.edMinValue.Margin = new System.Windows.Forms.Padding(3, 3, 0, 3);
			this.edMinValue.Maximum = new decimal(new int[] {
            99999,
            0,
            0,
            0});
			this.edMinValue.Minimum = new decimal(new int[] {
            99999,
            0,
            0,
            -2147483648});
			this.edMinValue.Name = "edMinValue";
			this.edMinValue.Size = new System.Drawing.Size(69, 20);
			this.edMinValue.TabIndex = 10;
			// 
			// label4
			// 
			this.label4.AutoSize = true;
			this.label4.Location = new System.Drawing.Point(12, 75);
			this.label4.Name = "label4";
			this.label4.Size = new System.Drawing.Size(60, 13);
			this.label4.TabIndex = 9;
			this.label4.Text = "Min. Value:";
			// 
			// cbMaxValue
			// 
			this.cbMaxValue.AutoSize = true;
			this.cbMaxValue.Location = new System.Drawing.Point(150, 101);
			this.cbMaxValue.Margin = new System.Windows.Forms.Padding(0, 3, 3, 3);
			this.cbMaxValue.Name = "cbMaxValue";
			this.cbMaxValue.Size = new System.Drawing.Size(15, 14);
			this.cbMaxValue.TabIndex = 14;
			this.cbMaxValue.UseVisualStyleBackColor = true;
			this.cbMaxValue.CheckedChanged += new System.EventHandler(this.cbMaxValue_CheckedChanged);
			// 
			// edMaxValue
			// 
			this.edMaxValue.BackColor = System.Drawing.SystemColors.Control;
			this.edMaxValue.DecimalPlaces = 2;
			this.edMaxValue.Enabled = false;
			this.edMaxValue.Increment = new decimal(new int[] {
            1,
            0,
            0,
            131072});
			this.edMaxValue.Location = new System.Drawing.Point(81, 99);
			this.edMaxValue.Margin = new System.Windows.Forms.Padding(3, 3, 0, 3);
			this.edMaxValue.Maximum = new decimal(new int[] {
            99999,
            0,
            0,
            0});
			this.edMaxValue.Minimum = new decimal(new int[] {
            99999,
            0,
            0,
            -2147483648});
			this.edMaxValue.Name = "edMaxValue";
			this.edMaxValue.Size = new System.Drawing.Size(69, 20);
			this.edMaxValue.TabIndex = 13;
			// 
			// label5
			// 
			this.label5.AutoSize = true;
			this.label5.Location = new System.Drawing.Point(12, 101);
			this.label5.Name = "label5";
			this.label5.Size = new System.Drawing.Size(63, 13);
			this.label5.TabIndex = 12;
			this.label5.Text = "Max. Value:";
			// 
			// cbValueUnit
			// 
			this.cbValueUnit.AutoSize = true;
			this.cbValueUnit.Location = new System.Drawing.Point(150, 127);
			this.cbValueUnit.Margin = new System.Windows.Forms.Padding(0, 3, 3, 3);
			this.cbValueUnit.Name = "cbValueUnit";
			this.cbValueUnit.Size = new System.Drawing.Size(15, 14);
			this.cbValueUnit.TabIndex = 17;
			this.cbValueUnit.UseVisualStyleBackColor = true;
			this.cbValueUnit.CheckedChanged += new System.EventHandler(this.cbValueUnit_CheckedChanged);
			// 
			// edValueUnit
			// 
			this.edValueUnit.BackColor = System.Drawing.SystemColors.Control;
			this.edValueUnit.DecimalPlaces = 2;
			this.edValueUnit.Enabled = false;
			this.edValueUnit.Increment = new decimal(new int[] {
            1,
            0,
            0,
            131072});
			this.edValueUnit.Location = new System.Drawing.Point(81, 125);
			this.edValueUnit.Margin = new System.Windows.Forms.Padding(3, 3, 0, 3);
			this.edValueUnit.Maximum = new decimal(new int[] {
            1,
            0,
            0,
            0});
			this.edValueUnit.Minimum = new decimal(new int[] {
            1,
            0,
            0,
            131072});
			this.edValueUnit.Name = "edValueUnit";
			this.edValueUnit.Size = new System.Drawing.Size(69, 20);
			this.edValueUnit.TabIndex = 16;
			this.edValueUnit.Value = new decimal(new int[] {
            1,
            0,
            0,
            131072});
			// 
			// label6
			// 
			this.label6.AutoSize = true;
			this.label6.Location = new System.Drawing.Point(12, 127);
			this.label6.Name = "label6";
			this.label6.Size = new System.Drawing.Size(57, 13);
			this.label6.TabIndex = 15;
			this.label6.Text = "Value unit:";
			// 
			// CurveConstraintsDialog
			// 
			this.AcceptButton = this.btnOK;
			this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			this.CancelButton = this.btnCancel;
			this.ClientSize = new System.Drawing.Size(248, 206);
			this.Controls.Add(this.cbValueUnit);
			this.Controls.Add(this.edValueUnit);
			this.Controls.Add(this.label6);
			this.Controls.Add(this.cbMaxValue);
			this.Controls.Add(this.edMaxValue);
			this.Controls.Add(this.label5);
			this.Controls.Add(this.cbMinValue);
			this.Controls.Add(this.edMinValue);
			this.Controls.Add(this.label4);
			this.Controls.Add(this.cbTimeUnit);
			this.Controls.Add(this.edTimeUnit);
			this.Controls.Add(this.label3);
			this.Controls.Add(this.edTime2);
			this.Controls.Add(this.label2);
			this.Controls.Add(this.edTime1);
			this.Controls.Add(this.label1);
			this.Controls.Add(this.btnCancel);
			this.Controls.Add(this.btnOK);
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.Name = "CurveConstraintsDialog";
			this.ShowIcon = false;
			this.ShowInTaskbar = false;
			this.StartPosition = System.Windows.Forms.FormStartPosition.Manual;
			this.Text = "Edit Curve Constraints";
			((System.ComponentModel.ISupportInitialize)(this.edTime1)).EndInit();
			((System.ComponentModel.ISupportInitialize)(this.edTime2)).EndInit();
			((System.ComponentModel.ISupportInitialize)(this.edTimeUnit)).EndInit();
			((System.ComponentModel.ISupportInitialize)(this.edMinValue)).EndInit();
			((System.ComponentModel.ISupportInitialize)(this.edMaxValue)).EndInit();
			((System.ComponentModel.ISupportInitialize)(this.edValueUnit)).EndInit();
			this.ResumeLayout(false);
			this.PerformLayout();
		}
		#endregion

		private System.Windows.Forms.Button btnOK;
		private System.Windows.Forms.Button btnCancel;
		private System.Windows.Forms.Label label1;
		private System.Windows.Forms.NumericUpDown edTime1;
		private System.Windows.Forms.Label label2;
		private System.Windows.Forms.NumericUpDown edTime2;
		private System.Windows.Forms.Label label3;
		private System.Windows.Forms.NumericUpDown edTimeUnit;
		private System.Windows.Forms.CheckBox cbTimeUnit;
		private System.Windows.Forms.CheckBox cbMinValue;
		private System.Windows.Forms.NumericUpDown edMinValue;
		private System.Windows.Forms.Label label4;
		private System.Windows.Forms.CheckBox cbMaxValue;
		private System.Windows.Forms.NumericUpDown edMaxValue;
		private System.Windows.Forms.Label label5;
		private System.Windows.Forms.CheckBox cbValueUnit;
		private System.Windows.Forms.NumericUpDown edValueUnit;
		private System.Windows.Forms.Label label6;
	}
}
