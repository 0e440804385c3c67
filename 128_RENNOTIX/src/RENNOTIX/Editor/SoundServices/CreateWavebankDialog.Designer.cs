namespace RENNOTIX.Editor.SoundServices
{
	public partial class CreateWavebankDialog
	{
		#region Fields

		private System.ComponentModel.IContainer components			= null;
		private System.Windows.Forms.ComboBox loadTypeDropDown		= null;
		private System.Windows.Forms.Label label1					= null;
		private System.Windows.Forms.GroupBox packSettingsGroup		= null;
		private System.Windows.Forms.CheckBox loopCheckBox			= null;
		private System.Windows.Forms.CheckBox compressCheckBox		= null;
		private System.Windows.Forms.CheckBox optimizeSampleRateCheckBox = null;
		private System.Windows.Forms.NumericUpDown qualityUpDown			= null;
		private System.Windows.Forms.Button OKButton					= null;
		private System.Windows.Forms.Button cancelButton				= null;
		private System.Windows.Forms.Label label2					= null;
		private System.Windows.Forms.TextBox wavebankNameTextBox	= null;
		private System.Windows.Forms.CheckBox makeSingleWavebankCheckBox = null;
		private System.Windows.Forms.CheckBox autoSourceControlCheckBox = null;
		private System.Windows.Forms.CheckBox placeholderCheckBox		= null;
		private System.Windows.Forms.CheckBox downmixToMonoCheckBox		= null;
		private System.Windows.Forms.CheckBox notDuckingCheckBox		= null;
		#endregion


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
            this.loadTypeDropDown = new System.Windows.Forms.ComboBox();
            this.label1 = new System.Windows.Forms.Label();
            this.packSettingsGroup = new System.Windows.Forms.GroupBox();
            this.downmixToMonoCheckBox = new System.Windows.Forms.CheckBox();
            this.loopCheckBox = new System.Windows.Forms.CheckBox();
            this.compressCheckBox = new System.Windows.Forms.CheckBox();
            this.optimizeSampleRateCheckBox = new System.Windows.Forms.CheckBox();
            this.qualityUpDown = new System.Windows.Forms.NumericUpDown();
            this.OKButton = new System.Windows.Forms.Button();
            this.cancelButton = new System.Windows.Forms.Button();
            this.label2 = new System.Windows.Forms.Label();
            this.wavebankNameTextBox = new System.Windows.Forms.TextBox();
            this.makeSingleWavebankCheckBox = new System.Windows.Forms.CheckBox();
            this.autoSourceControlCheckBox = new System.Windows.Forms.CheckBox();
            this.placeholderCheckBox = new System.Windows.Forms.CheckBox();
            this.notDuckingCheckBox = new System.Windows.Forms.CheckBox();
            this.packSettingsGroup.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.qualityUpDown)).BeginInit();
            this.SuspendLayout();
            // 
            // loadTypeDropDown
            // 
            this.loadTypeDropDown.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.loadTypeDropDown.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.loadTypeDropDown.FormattingEnabled = true;
            this.loadTypeDropDown.Items.AddRange(new object[] {
            "Load into memory compressed",
            "Load into memory expanded",
            "Stream from disk"});
            this.loadTypeDropDown.Location = new System.Drawing.Point(96, 12);
            this.loadTypeDropDown.Name = "loadTypeDropDown";
            this.loadTypeDropDown.Size = new System.Drawing.Size(247, 21);
            this.loadTypeDropDown.TabIndex = 0;
            this.loadTypeDropDown.SelectedIndexChanged += new System.EventHandler(this.loadTypeDropDown_SelectedIndexChanged);
            // 
            // label1
            // 
            this.label1.AutoSize = true;
            this.label1.Location = new System.Drawing.Point(19, 15);
            this.label1.Name = "label1";
            this.label1.Size = new System.Drawing.Size(73, 13);
            this.label1.TabIndex = 1;
            this.label1.Text = "When loading";
            // 
            // packSettingsGroup
            // 
            this.packSettingsGroup.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.packSettingsGroup.Controls.Add(this.downmixToMonoCheckBox);
            this.packSettingsGroup.Controls.Add(this.loopCheckBox);
            this.packSettingsGroup.Controls.Add(this.compressCheckBox);
            this.packSettingsGroup.Controls.Add(this.optimizeSampleRateCheckBox);
            this.packSettingsGroup.Controls.Add(this.qualityUpDown);
            this.packSettingsGroup.Location = new System.Drawing.Point(12, 62);
            this.packSettingsGroup.Name = "packSettingsGroup";
            this.packSettingsGroup.Size = new System.Drawing.Size(331, 90);
            this.packSettingsGroup.TabIndex = 7;
            this.packSettingsGroup.TabStop = false;
            this.packSettingsGroup.Text = "When packing";
            // 
            // downmixToMonoCheckBox
            // 
            this.downmixToMonoCheckBox.AutoSize = true;
            this.downmixToMonoCheckBox.Location = new System.Drawing.Point(204, 67);
            this.downmixToMonoCheckBox.Name = "downmixToMonoCheckBox";
            this.downmixToMonoCheckBox.Size = new System.Drawing.Size(110, 17);
            this.downmixToMonoCheckBox.TabIndex = 7;
            this.downmixToMonoCheckBox.Text = "Downmix to mono";
            this.downmixToMonoCheckBox.UseVisualStyleBackColor = true;
            this.downmixToMonoCheckBox.CheckedChanged += new System.EventHandler(this.downmixToMonoCheckBox_CheckedChanged);
            // 
            // loopCheckBox
            // 
            this.loopCheckBox.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            this.loopCheckBox.AutoSize = true;
            this.loopCheckBox.Checked = true;
            this.loopCheckBox.CheckState = System.Windows.Forms.CheckState.Checked;
            this.loopCheckBox.Location = new System.Drawing.Point(204, 42);
            this.loopCheckBox.Name = "loopCheckBox";
            this.loopCheckBox.Size = new System.Drawing.Size(99, 17);
            this.loopCheckBox.TabIndex = 6;
            this.loopCheckBox.Text = "Make loop safe";
            this.loopCheckBox.UseVisualStyleBackColor = true;
            this.loopCheckBox.CheckedChanged += new System.EventHandler(this.loopCheckBox_CheckedChanged);
            // 
            // compressCheckBox
            // 
            this.compressCheckBox.AutoSize = true;
            this.compressCheckBox.Checked = true;
            this.compressCheckBox.CheckState = System.Windows.Forms.CheckState.Checked;
            this.compressCheckBox.Location = new System.Drawing.Point(9, 19);
            this.compressCheckBox.Name = "compressCheckBox";
            this.compressCheckBox.Size = new System.Drawing.Size(127, 17);
            this.compressCheckBox.TabIndex = 3;
            this.compressCheckBox.Text = "Compress with quality";
            this.compressCheckBox.UseVisualStyleBackColor = true;
            this.compressCheckBox.CheckedChanged += new System.EventHandler(this.compressCheckBox_CheckedChanged);
            // 
            // optimizeSampleRateCheckBox
            // 
            this.optimizeSampleRateCheckBox.AutoSize = true;
            this.optimizeSampleRateCheckBox.Checked = true;
            this.optimizeSampleRateCheckBox.CheckState = System.Windows.Forms.CheckState.Checked;
            this.optimizeSampleRateCheckBox.Location = new System.Drawing.Point(10, 42);
            this.optimizeSampleRateCheckBox.Name = "optimizeSampleRateCheckBox";
            this.optimizeSampleRateCheckBox.Size = new System.Drawing.Size(126, 17);
            this.optimizeSampleRateCheckBox.TabIndex = 5;
            this.optimizeSampleRateCheckBox.Text = "Optimize sample rate ";
            this.optimizeSampleRateCheckBox.UseVisualStyleBackColor = true;
            this.optimizeSampleRateCheckBox.CheckedChanged += new System.EventHandler(this.optimizeSampleRateCheckBox_CheckedChanged);
            // 
            // qualityUpDown
            // 
            this.qualityUpDown.Location = new System.Drawing.Point(146, 18);
            this.qualityUpDown.Name = "qualityUpDown";
            this.qualityUpDown.Size = new System.Drawing.Size(40, 20);
            this.qualityUpDown.TabIndex = 4;
            this.qualityUpDown.TextAlign = System.Windows.Forms.HorizontalAlignment.Center;
            this.qualityUpDown.Value = new decimal(new int[] {
            40,
            0,
            0,
            0});
            this.qualityUpDown.ValueChanged += new System.EventHandler(this.qualityUpDown_ValueChanged);
            // 
            // OKButton
            // 
            this.OKButton.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            this.OKButton.DialogResult = System.Windows.Forms.DialogResult.OK;
            this.OKButton.Location = new System.Drawing.Point(103, 307);
            this.OKButton.Name = "OKButton";
            this.OKButton.Size = new System.Drawing.Size(75, 23);
            this.OKButton.TabIndex = 8;
            this.OKButton.Text = "OK";
            this.OKButton.UseVisualStyleBackColor = true;
            // 
            // cancelButton
            // 
            this.cancelButton.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            this.cancelButton.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this.cancelButton.Location = new System.Drawing.Point(204, 307);
            this.cancelButton.Name = "cancelButton";
            this.cancelButton.Size = new System.Drawing.Size(75, 23);
            this.cancelButton.TabIndex = 9;
            this.cancelButton.Text = "Cancel";
            this.cancelButton.UseVisualStyleBackColor = true;
            // 
            // label2
            // 
            this.label2.AutoSize = true;
            this.label2.Location = new System.Drawing.Point(19, 180);
            this.label2.Name = "label2";
            this.label2.Size = new System.Drawing.Size(89, 13);
            this.label2.TabIndex = 10;
            this.label2.Text = "Wavebank name";
            // 
            // wavebankNameTextBox
            // 
            this.wavebankNameTextBox.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.wavebankNameTextBox.Location = new System.Drawing.Point(114, 180);
            this.wavebankNameTextBox.Name = "wavebankNameTextBox";
            this.wavebankNameTextBox.Size = new System.Drawing.Size(229, 20);
            this.wavebankNameTextBox.TabIndex = 11;
            this.wavebankNameTextBox.TextChanged += new System.EventHandler(this.wavebankNameTextBox_TextChanged);
            // 
            // makeSingleWavebankCheckBox
            // 
            this.makeSingleWavebankCheckBox.AutoSize = true;
            this.makeSingleWavebankCheckBox.Checked = true;
            this.makeSingleWavebankCheckBox.CheckState = System.Windows.Forms.CheckState.Checked;
            this.makeSingleWavebankCheckBox.Location = new System.Drawing.Point(124, 206);
            this.makeSingleWavebankCheckBox.Name = "makeSingleWavebankCheckBox";
            this.makeSingleWavebankCheckBox.Size = new System.Drawing.Size(136, 17);
            this.makeSingleWavebankCheckBox.TabIndex = 12;
            this.makeSingleWavebankCheckBox.Text = "Make single wavebank";
            this.makeSingleWavebankCheckBox.UseVisualStyleBackColor = true;
            this.makeSingleWavebankCheckBox.CheckedChanged += new System.EventHandler(this.makeSingleWavebankCheckBox_CheckedChanged);
            // 
            // autoSourceControlCheckBox
            // 
            this.autoSourceControlCheckBox.AutoSize = true;
            this.autoSourceControlCheckBox.Checked = true;
            this.autoSourceControlCheckBox.CheckState = System.Windows.Forms.CheckState.Checked;
            this.autoSourceControlCheckBox.Location = new System.Drawing.Point(124, 229);
            this.autoSourceControlCheckBox.Name = "autoSourceControlCheckBox";
            this.autoSourceControlCheckBox.Size = new System.Drawing.Size(161, 17);
            this.autoSourceControlCheckBox.TabIndex = 13;
            this.autoSourceControlCheckBox.Text = "Auto source control handling";
            this.autoSourceControlCheckBox.UseVisualStyleBackColor = true;
            // 
            // placeholderCheckBox
            // 
            this.placeholderCheckBox.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            this.placeholderCheckBox.AutoSize = true;
            this.placeholderCheckBox.Location = new System.Drawing.Point(78, 39);
            this.placeholderCheckBox.Name = "placeholderCheckBox";
            this.placeholderCheckBox.Size = new System.Drawing.Size(122, 17);
            this.placeholderCheckBox.TabIndex = 7;
            this.placeholderCheckBox.Tag = "";
            this.placeholderCheckBox.Text = "Mark as placeholder";
            this.placeholderCheckBox.UseVisualStyleBackColor = true;
            this.placeholderCheckBox.CheckedChanged += new System.EventHandler(this.placeholderCheckBox_CheckedChanged);
            // 
            // notDuckingCheckBox
            // 
            this.notDuckingCheckBox.AutoSize = true;
            this.notDuckingCheckBox.Enabled = false;
            this.notDuckingCheckBox.Location = new System.Drawing.Point(213, 39);
            this.notDuckingCheckBox.Name = "notDuckingCheckBox";
            this.notDuckingCheckBox.Size = new System.Drawing.Size(138, 17);
            this.notDuckingCheckBox.TabIndex = 14;
            this.notDuckingCheckBox.Text = "Ignore in ducking group";
            this.notDuckingCheckBox.UseVisualStyleBackColor = true;
            this.notDuckingCheckBox.CheckedChanged += new System.EventHandler(this.notDuckingCheckBox_CheckedChanged);
            // 
            // CreateWavebankDialog
            // 
            this.AcceptButton = this.OKButton;
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.CancelButton = this.cancelButton;
            this.ClientSize = new System.Drawing.Size(355, 342);
            this.Controls.Add(this.notDuckingCheckBox);
            this.Controls.Add(this.placeholderCheckBox);
            this.Controls.Add(this.autoSourceControlCheckBox);
            this.Controls.Add(this.makeSingleWavebankCheckBox);
            this.Controls.Add(this.wavebankNameTextBox);
            this.Controls.Add(this.label2);
            this.Controls.Add(this.cancelButton);
            this.Controls.Add(this.OKButton);
            this.Controls.Add(this.packSettingsGroup);
            this.Controls.Add(this.label1);
            this.Controls.Add(this.loadTypeDropDown);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "CreateWavebankDialog";
            this.ShowInTaskbar = false;
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
            this.Text = "Create Wavebank Settings";
            this.packSettingsGroup.ResumeLayout(false);
            this.packSettingsGroup.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.qualityUpDown)).EndInit();
            this.ResumeLayout(false);
            this.PerformLayout();

		}
		#endregion
	}
}
