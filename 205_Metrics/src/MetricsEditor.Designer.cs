namespace Metrics
{
    partial class MetricsEditor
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
            this.Output = new System.Windows.Forms.RichTextBox();
            this.ExitButton = new System.Windows.Forms.Button();
            this.GenerateButton = new System.Windows.Forms.Button();
            this.AddMetricButton = new System.Windows.Forms.Button();
            this.RemoveMetricButton = new System.Windows.Forms.Button();
            this.statusStrip1 = new System.Windows.Forms.StatusStrip();
            this.menuStrip1 = new System.Windows.Forms.MenuStrip();
            this.fileToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.exitToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.helpToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.aboutToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.AddStatButton = new System.Windows.Forms.Button();
            this.RemoveStatButton = new System.Windows.Forms.Button();
            this.StatView = new System.Windows.Forms.DataGridView();
            this.StatName = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.StatType = new System.Windows.Forms.DataGridViewComboBoxColumn();
            this.MetricView = new System.Windows.Forms.DataGridView();
            this.CommitButton = new System.Windows.Forms.Button();
            this.ReloadButton = new System.Windows.Forms.Button();
            this.splitContainer1 = new System.Windows.Forms.SplitContainer();
            this.MetricName = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.MetricCurrentTemplate = new System.Windows.Forms.DataGridViewComboBoxColumn();
            this.menuStrip1.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.StatView)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.MetricView)).BeginInit();
            this.splitContainer1.Panel1.SuspendLayout();
            this.splitContainer1.Panel2.SuspendLayout();
            this.splitContainer1.SuspendLayout();
            this.SuspendLayout();
            // 
            // Output
            // 
            this.Output.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.Output.Location = new System.Drawing.Point(12, 398);
            this.Output.Name = "Output";
            this.Output.ReadOnly = true;
            this.Output.Size = new System.Drawing.Size(712, 103);
            this.Output.TabIndex = 2;
            this.Output.Text = "";
            this.Output.TextChanged += new System.EventHandler(this.Output_TextChanged);
            // 
            // ExitButton
            // 
            this.ExitButton.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            this.ExitButton.Location = new System.Drawing.Point(642, 507);
            this.ExitButton.Name = "ExitButton";
            this.ExitButton.Size = new System.Drawing.Size(80, 38);
            this.ExitButton.TabIndex = 3;
            this.ExitButton.Text = "Exit";
            this.ExitButton.UseVisualStyleBackColor = true;
            this.ExitButton.Click += new System.EventHandler(this.ExitButton_Click);
            // 
            // GenerateButton
            // 
            this.GenerateButton.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)));
            this.GenerateButton.Location = new System.Drawing.Point(260, 507);
            this.GenerateButton.Name = "GenerateButton";
            this.GenerateButton.Size = new System.Drawing.Size(118, 38);
            this.GenerateButton.TabIndex = 4;
            this.GenerateButton.Text = "Generate Entities";
            this.GenerateButton.UseVisualStyleBackColor = true;
            this.GenerateButton.Click += new System.EventHandler(this.GenerateButton_Click);
            // 
            // AddMetricButton
            // 
            this.AddMetricButton.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)));
            this.AddMetricButton.Location = new System.Drawing.Point(12, 348);
            this.AddMetricButton.Name = "AddMetricButton";
            this.AddMetricButton.Size = new System.Drawing.Size(96, 43);
            this.AddMetricButton.TabIndex = 6;
            this.AddMetricButton.Text = "Add Metric";
            this.AddMetricButton.UseVisualStyleBackColor = true;
            this.AddMetricButton.Click += new System.EventHandler(this.AddMetricButton_Click);
            // 
            // RemoveMetricButton
            // 
            this.RemoveMetricButton.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)));
            this.RemoveMetricButton.Location = new System.Drawing.Point(114, 348);
            this.RemoveMetricButton.Name = "RemoveMetricButton";
            this.RemoveMetricButton.Size = new System.Drawing.Size(96, 43);
            this.RemoveMetricButton.TabIndex = 7;
            this.RemoveMetricButton.Text = "Remove Metric";
            this.RemoveMetricButton.UseVisualStyleBackColor = true;
            this.RemoveMetricButton.Click += new System.EventHandler(this.RemoveMetricButton_Click);
            // 
            // statusStrip1
            // 
            this.statusStrip1.Location = new System.Drawing.Point(0, 550);
            this.statusStrip1.Name = "statusStrip1";
            this.statusStrip1.Size = new System.Drawing.Size(733, 22);
            this.statusStrip1.TabIndex = 8;
            this.statusStrip1.Text = "statusStrip1";
            // 
            // menuStrip1
            // 
            this.menuStrip1.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.fileToolStripMenuItem,
            this.helpToolStripMenuItem});
            this.menuStrip1.Location = new System.Drawing.Point(0, 0);
            this.menuStrip1.Name = "menuStrip1";
            this.menuStrip1.Size = new System.Drawing.Size(733, 24);
            this.menuStrip1.TabIndex = 9;
            this.menuStrip1.Text = "menuStrip1";
            // 
            // fileToolStripMenuItem
            // 
            this.fileToolStripMenuItem.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.exitToolStripMenuItem});
            this.fileToolStripMenuItem.Name = "fileToolStripMenuItem";
            this.fileToolStripMenuItem.Size = new System.Drawing.Size(37, 20);
            this.fileToolStripMenuItem.Text = "File";
            // 
            // exitToolStripMenuItem
            // 
            this.exitToolStripMenuItem.Name = "exitToolStripMenuItem";
            this.exitToolStripMenuItem.Size = new System.Drawing.Size(92, 22);
            this.exitToolStripMenuItem.Text = "Exit";
            this.exitToolStripMenuItem.Click += new System.EventHandler(this.exitToolStripMenuItem_Click);
            // 
            // helpToolStripMenuItem
            // 
            this.helpToolStripMenuItem.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.aboutToolStripMenuItem});
            this.helpToolStripMenuItem.Name = "helpToolStripMenuItem";
            this.helpToolStripMenuItem.Size = new System.Drawing.Size(44, 20);
            this.helpToolStripMenuItem.Text = "Help";
            // 
            // aboutToolStripMenuItem
            // 
            this.aboutToolStripMenuItem.Name = "aboutToolStripMenuItem";
            this.aboutToolStripMenuItem.Size = new System.Drawing.Size(107, 22);
            this.aboutToolStripMenuItem.Text = "About";
            // 
            // AddStatButton
            // 
            this.AddStatButton.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            this.AddStatButton.Location = new System.Drawing.Point(518, 348);
            this.AddStatButton.Name = "AddStatButton";
            this.AddStatButton.Size = new System.Drawing.Size(99, 43);
            this.AddStatButton.TabIndex = 11;
            this.AddStatButton.Text = "Add Stat";
            this.AddStatButton.UseVisualStyleBackColor = true;
            this.AddStatButton.Click += new System.EventHandler(this.AddStatButton_Click);
            // 
            // RemoveStatButton
            // 
            this.RemoveStatButton.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            this.RemoveStatButton.Location = new System.Drawing.Point(623, 347);
            this.RemoveStatButton.Name = "RemoveStatButton";
            this.RemoveStatButton.Size = new System.Drawing.Size(99, 44);
            this.RemoveStatButton.TabIndex = 12;
            this.RemoveStatButton.Text = "Remove Stat";
            this.RemoveStatButton.UseVisualStyleBackColor = true;
            this.RemoveStatButton.Click += new System.EventHandler(this.RemoveStatButton_Click);
            // 
            // StatView
            // 
            this.StatView.AllowUserToAddRows = false;
            this.StatView.AllowUserToDeleteRows = false;
            this.StatView.AllowUserToResizeRows = false;
            this.StatView.BackgroundColor = System.Drawing.SystemColors.Window;
            this.StatView.ColumnHeadersHeightSizeMode = System.Windows.Forms.DataGridViewColumnHeadersHeightSizeMode.AutoSize;
            this.StatView.Columns.AddRange(new System.Windows.Forms.DataGridViewColumn[] {
            this.StatName,
            this.StatType});
            this.StatView.Dock = System.Windows.Forms.DockStyle.Fill;
            this.StatView.Location = new System.Drawing.Point(0, 0);
            this.StatView.Name = "StatView";
            this.StatView.RowHeadersVisible = false;
            this.StatView.SelectionMode = System.Windows.Forms.DataGridViewSelectionMode.FullRowSelect;
            this.StatView.Size = new System.Drawing.Size(476, 315);
            this.StatView.TabIndex = 13;
            this.StatView.CellValueChanged += new System.Windows.Forms.DataGridViewCellEventHandler(this.StatView_CellValueChanged);
            this.StatView.CellEnter += new System.Windows.Forms.DataGridViewCellEventHandler(this.StatView_CellEnter);
            // 
            // StatName
            // 
            this.StatName.AutoSizeMode = System.Windows.Forms.DataGridViewAutoSizeColumnMode.Fill;
            this.StatName.HeaderText = "Stat";
            this.StatName.Name = "StatName";
            // 
            // StatType
            // 
            this.StatType.AutoSizeMode = System.Windows.Forms.DataGridViewAutoSizeColumnMode.Fill;
            this.StatType.HeaderText = "Type";
            this.StatType.Name = "StatType";
            this.StatType.Resizable = System.Windows.Forms.DataGridViewTriState.True;
            this.StatType.SortMode = System.Windows.Forms.DataGridViewColumnSortMode.Automatic;
            // 
            // MetricView
            // 
            this.MetricView.AllowUserToAddRows = false;
            this.MetricView.AllowUserToDeleteRows = false;
            this.MetricView.AllowUserToResizeColumns = false;
            this.MetricView.AllowUserToResizeRows = false;
            this.MetricView.BackgroundColor = System.Drawing.SystemColors.Window;
            this.MetricView.ColumnHeadersHeightSizeMode = System.Windows.Forms.DataGridViewColumnHeadersHeightSizeMode.AutoSize;
            this.MetricView.Columns.AddRange(new System.Windows.Forms.DataGridViewColumn[] {
            this.MetricName,
            this.MetricCurrentTemplate});
            this.MetricView.Dock = System.Windows.Forms.DockStyle.Fill;
            this.MetricView.Location = new System.Drawing.Point(0, 0);
            this.MetricView.MultiSelect = false;
            this.MetricView.Name = "MetricView";
            this.MetricView.RowHeadersVisible = false;
            this.MetricView.SelectionMode = System.Windows.Forms.DataGridViewSelectionMode.FullRowSelect;
            this.MetricView.Size = new System.Drawing.Size(229, 315);
            this.MetricView.TabIndex = 14;
            this.MetricView.CellValueChanged += new System.Windows.Forms.DataGridViewCellEventHandler(this.MetricView_CellValueChanged);
            this.MetricView.CellEnter += new System.Windows.Forms.DataGridViewCellEventHandler(this.MetricView_CellEnter);
            this.MetricView.SelectionChanged += new System.EventHandler(this.MetricView_SelectionChanged);
            // 
            // CommitButton
            // 
            this.CommitButton.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)));
            this.CommitButton.Location = new System.Drawing.Point(136, 507);
            this.CommitButton.Name = "CommitButton";
            this.CommitButton.Size = new System.Drawing.Size(118, 38);
            this.CommitButton.TabIndex = 15;
            this.CommitButton.Text = "Commit";
            this.CommitButton.UseVisualStyleBackColor = true;
            this.CommitButton.Click += new System.EventHandler(this.CommitButton_Click);
            // 
            // ReloadButton
            // 
            this.ReloadButton.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)));
            this.ReloadButton.Location = new System.Drawing.Point(12, 507);
            this.ReloadButton.Name = "ReloadButton";
            this.ReloadButton.Size = new System.Drawing.Size(118, 38);
            this.ReloadButton.TabIndex = 16;
            this.ReloadButton.Text = "Reload";
            this.ReloadButton.UseVisualStyleBackColor = true;
            this.ReloadButton.Click += new System.EventHandler(this.ReloadButton_Click);
            // 
            // splitContainer1
            // 
            this.splitContainer1.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
            | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.splitContainer1.Location = new System.Drawing.Point(12, 27);
            this.splitContainer1.Name = "splitContainer1";
            // 
            // splitContainer1.Panel1
            // 
            this.splitContainer1.Panel1.Controls.Add(this.MetricView);
            // 
            // splitContainer1.Panel2
            // 
            this.splitContainer1.Panel2.Controls.Add(this.StatView);
            this.splitContainer1.Size = new System.Drawing.Size(709, 315);
            this.splitContainer1.SplitterDistance = 229;
            this.splitContainer1.TabIndex = 17;
            // 
            // MetricName
            // 
            this.MetricName.AutoSizeMode = System.Windows.Forms.DataGridViewAutoSizeColumnMode.Fill;
            this.MetricName.HeaderText = "Metric";
            this.MetricName.Name = "MetricName";
            // 
            // MetricCurrentTemplate
            // 
            this.MetricCurrentTemplate.HeaderText = "Template";
            this.MetricCurrentTemplate.Name = "MetricCurrentTemplate";
            this.MetricCurrentTemplate.Resizable = System.Windows.Forms.DataGridViewTriState.True;
            this.MetricCurrentTemplate.SortMode = System.Windows.Forms.DataGridViewColumnSortMode.Automatic;
            // 
            // MetricsEditor
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(733, 572);
            this.Controls.Add(this.splitContainer1);
            this.Controls.Add(this.ReloadButton);
            this.Controls.Add(this.CommitButton);
            this.Controls.Add(this.RemoveStatButton);
            this.Controls.Add(this.AddStatButton);
            this.Controls.Add(this.statusStrip1);
            this.Controls.Add(this.menuStrip1);
            this.Controls.Add(this.RemoveMetricButton);
            this.Controls.Add(this.AddMetricButton);
            this.Controls.Add(this.GenerateButton);
            this.Controls.Add(this.ExitButton);
            this.Controls.Add(this.Output);
            this.MainMenuStrip = this.menuStrip1;
            this.Name = "MetricsEditor";
            this.Text = "MetricsEditor";
            this.menuStrip1.ResumeLayout(false);
            this.menuStrip1.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.StatView)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.MetricView)).EndInit();
            this.splitContainer1.Panel1.ResumeLayout(false);
            this.splitContainer1.Panel2.ResumeLayout(false);
            this.splitContainer1.ResumeLayout(false);
            this.ResumeLayout(false);
            this.PerformLayout();

        }

        #endregion
        private System.Windows.Forms.RichTextBox Output;
        private System.Windows.Forms.Button ExitButton;
        private System.Windows.Forms.Button GenerateButton;
        private System.Windows.Forms.Button AddMetricButton;
        private System.Windows.Forms.Button RemoveMetricButton;
        private System.Windows.Forms.StatusStrip statusStrip1;
        private System.Windows.Forms.MenuStrip menuStrip1;
        private System.Windows.Forms.ToolStripMenuItem fileToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem exitToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem helpToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem aboutToolStripMenuItem;
        private System.Windows.Forms.Button AddStatButton;
        private System.Windows.Forms.Button RemoveStatButton;
        private System.Windows.Forms.DataGridView StatView;
        private System.Windows.Forms.DataGridView MetricView;
        private System.Windows.Forms.Button CommitButton;
        private System.Windows.Forms.Button ReloadButton;
        private System.Windows.Forms.DataGridViewTextBoxColumn StatName;
        private System.Windows.Forms.DataGridViewComboBoxColumn StatType;
        private System.Windows.Forms.SplitContainer splitContainer1;
        private System.Windows.Forms.DataGridViewTextBoxColumn MetricName;
        private System.Windows.Forms.DataGridViewComboBoxColumn MetricCurrentTemplate;
    }
}
