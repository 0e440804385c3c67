namespace RENNOTIX.Tools.ResourceEditorHelpers
{
	partial class StandardResourceEditorFrame
	{
		/// <summary> 
		/// Required designer variable.
		/// </summary>
		private System.ComponentModel.IContainer components = null;

		#region Component Designer generated code

		/// <summary> 
		/// Required method for Designer support - do not modify 
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
			this.toolStrip1 = new System.Windows.Forms.ToolStrip();
			this.toolStripSeparator1 = new System.Windows.Forms.ToolStripSeparator();
			this.toolStripSeparator2 = new System.Windows.Forms.ToolStripSeparator();
			this.resourceNameText = new System.Windows.Forms.ToolStripTextBox();
			this.newResourceButton = new System.Windows.Forms.ToolStripButton();
			this.saveResourceButton = new System.Windows.Forms.ToolStripButton();
			this.saveAsResourceButton = new System.Windows.Forms.ToolStripButton();
			this.checkOutResourceButton = new System.Windows.Forms.ToolStripButton();
			this.recentFilesSelector = new System.Windows.Forms.ToolStripDropDownButton();
			this.toolStrip1.SuspendLayout();
			this.SuspendLayout();
			// 
			// toolStrip1
			// 
			this.toolStrip1.AllowDrop = true;
			this.toolStrip1.Dock = System.Windows.Forms.DockStyle.Fill;
			this.toolStrip1.GripStyle = System.Windows.Forms.ToolStripGripStyle.Hidden;
			this.toolStrip1.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.newResourceButton,
            this.saveResourceButton,
            this.saveAsResourceButton,
            this.toolStripSeparator1,
            this.checkOutResourceButton,
            this.toolStripSeparator2,
            this.recentFilesSelector,
            this.resourceNameText});
			this.toolStrip1.Location = new System.Drawing.Point(0, 0);
			this.toolStrip1.Name = "toolStrip1";
			this.toolStrip1.Size = new System.Drawing.Size(348, 26);
			this.toolStrip1.Stretch = true;
			this.toolStrip1.TabIndex = 0;
			this.toolStrip1.Text = "toolStrip1";
			this.toolStrip1.Resize += new System.EventHandler(this.toolStrip1_Resize);
			this.toolStrip1.DragEnter += new System.Windows.Forms.DragEventHandler(this.toolStrip1_DragEnter);
			this.toolStrip1.DragDrop += new System.Windows.Forms.DragEventHandler(this.toolStrip1_DragDrop);
			// 
			// toolStripSeparator1
			// 
			this.toolStripSeparator1.Name = "toolStripSeparator1";
			this.toolStripSeparator1.Overflow = System.Windows.Forms.ToolStripItemOverflow.Never;
			this.toolStripSeparator1.Size = new System.Drawing.Size(6, 26);
			// 
			// toolStripSeparator2
			// 
			this.toolStripSeparator2.Name = "toolStripSeparator2";
			this.toolStripSeparator2.Overflow = System.Windows.Forms.ToolStripItemOverflow.Never;
			this.toolStripSeparator2.Size = new System.Drawing.Size(6, 26);
			// 
			// resourceNameText
			// 
			this.resourceNameText.AutoSize = false;
			this.resourceNameText.BorderStyle = System.Windows.Forms.BorderStyle.None;
			this.resourceNameText.Name = "resourceNameText";
			this.resourceNameText.Overflow = System.Windows.Forms.ToolStripItemOverflow.Never;
			this.resourceNameText.ReadOnly = true;
			this.resourceNameText.Size = new System.Drawing.Size(120, 26);
			// 
			// newResourceButton
			// 
			this.newResourceButton.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
            this.newResourceButton.Image = global::RENNOTIX.Tools.ResourceEditorHelpers.Resource1.page_white;
			this.newResourceButton.ImageTransparentColor = System.Drawing.Color.Magenta;
			this.newResourceButton.Name = "newResourceButton";
			this.newResourceButton.Overflow = System.Windows.Forms.ToolStripItemOverflow.Never;
			this.newResourceButton.Size = new System.Drawing.Size(23, 23);
			this.newResourceButton.Text = "New";
			this.newResourceButton.Click += new System.EventHandler(this.newResourceButton_Click);
			// 
			// saveResourceButton
			// 
			this.saveResourceButton.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
			this.saveResourceButton.Enabled = false;
            this.saveResourceButton.Image = global::RENNOTIX.Tools.ResourceEditorHelpers.Resource1.disk;
			this.saveResourceButton.ImageTransparentColor = System.Drawing.Color.Magenta;
			this.saveResourceButton.Name = "saveResourceButton";
			this.saveResourceButton.Overflow = System.Windows.Forms.ToolStripItemOverflow.Never;
			this.saveResourceButton.Size = new System.Drawing.Size(23, 23);
			this.saveResourceButton.Text = "Save";
			this.saveResourceButton.Click += new System.EventHandler(this.saveResourceButton_Click);
			// 
			// saveAsResourceButton
			// 
			this.saveAsResourceButton.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
            this.saveAsResourceButton.Image = global::RENNOTIX.Tools.ResourceEditorHelpers.Resource1.disk_multiple;
			this.saveAsResourceButton.ImageTransparentColor = System.Drawing.Color.Magenta;
			this.saveAsResourceButton.Name = "saveAsResourceButton";
			this.saveAsResourceButton.Overflow = System.Windows.Forms.ToolStripItemOverflow.Never;
			this.saveAsResourceButton.Size = new System.Drawing.Size(23, 23);
			this.saveAsResourceButton.Text = "Save as";
			this.saveAsResourceButton.Click += new System.EventHandler(this.saveAsResourceButton_Click);
			// 
			// checkOutResourceButton
			// 
			this.checkOutResourceButton.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
			this.checkOutResourceButton.Enabled = false;
            this.checkOutResourceButton.Image = global::RENNOTIX.Tools.ResourceEditorHelpers.Resource1.lock_go;
			this.checkOutResourceButton.ImageTransparentColor = System.Drawing.Color.Magenta;
			this.checkOutResourceButton.Name = "checkOutResourceButton";
			this.checkOutResourceButton.Overflow = System.Windows.Forms.ToolStripItemOverflow.Never;
			this.checkOutResourceButton.Size = new System.Drawing.Size(23, 23);
			this.checkOutResourceButton.Text = "Check out";
			this.checkOutResourceButton.Click += new System.EventHandler(this.checkOutResourceButton_Click);
			// 
			// recentFilesSelector
			// 
			this.recentFilesSelector.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
            this.recentFilesSelector.Image = global::RENNOTIX.Tools.ResourceEditorHelpers.Resource1.wand;
			this.recentFilesSelector.ImageTransparentColor = System.Drawing.Color.Magenta;
			this.recentFilesSelector.Name = "recentFilesSelector";
			this.recentFilesSelector.Size = new System.Drawing.Size(29, 23);
			this.recentFilesSelector.Text = "Recent files";
			this.recentFilesSelector.DropDownOpening += new System.EventHandler(this.recentFilesSelector_DropDownOpening);
			// 
			// StandardResourceEditorFrame
			// 
			this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			this.Controls.Add(this.toolStrip1);
			this.Name = "StandardResourceEditorFrame";
			this.Size = new System.Drawing.Size(348, 26);
			this.toolStrip1.ResumeLayout(false);
			this.toolStrip1.PerformLayout();
			this.ResumeLayout(false);
			this.PerformLayout();
		}

		#endregion

		private System.Windows.Forms.ToolStrip toolStrip1;
		private System.Windows.Forms.ToolStripButton newResourceButton;
		private System.Windows.Forms.ToolStripButton saveResourceButton;
		private System.Windows.Forms.ToolStripButton saveAsResourceButton;
		private System.Windows.Forms.ToolStripSeparator toolStripSeparator1;
		private System.Windows.Forms.ToolStripButton checkOutResourceButton;
		private System.Windows.Forms.ToolStripSeparator toolStripSeparator2;
		private System.Windows.Forms.ToolStripTextBox resourceNameText;
		private System.Windows.Forms.ToolStripDropDownButton recentFilesSelector;
	}
}
