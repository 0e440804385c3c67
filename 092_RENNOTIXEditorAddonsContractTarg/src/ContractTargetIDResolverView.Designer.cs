namespace RENNOTIX.Editor.Addons.ContractTargetIDResolver
{
	partial class ContractTargetIDResolverView
	{
		/// <summary> 
		/// Required designer variable.
		/// </summary>
		private System.ComponentModel.IContainer components = null;

		/// <summary> 
		/// Clean up any resources being used.
		/// </summary>
		/// <param name="disposing">true if managed resources should be disposed; otherwise, false.</param>
		protected override void Dispose( bool disposing )
		{
			if(disposing)
			{
				UnsubscribeFromSelectionChangedEvents();

				UnsubscribeFromSceneEvents(currentDocument);
				UnsubscribeFromRepositoryServiceEvents(repositoryService);
				UnsubscribeFromDomServiceEvents(domService);
				if(components != null)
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
            this.toolStripContainer1 = new System.Windows.Forms.ToolStripContainer();
            this.publishStatusStrip = new System.Windows.Forms.StatusStrip();
            this.PublishButton = new System.Windows.Forms.ToolStripStatusLabel();
            this.PublishingProgress = new System.Windows.Forms.ToolStripProgressBar();
            this.publishingStatusLabel = new System.Windows.Forms.ToolStripStatusLabel();
            this.conflictStatusStrip = new System.Windows.Forms.StatusStrip();
            this.statusLabelRepositoryIDs = new System.Windows.Forms.ToolStripStatusLabel();
            this.ConflictToolStripStatusLabel = new System.Windows.Forms.ToolStripStatusLabel();
            this.ActorTargets = new System.Windows.Forms.DataGridView();
            this.toolStripContainer1.BottomToolStripPanel.SuspendLayout();
            this.toolStripContainer1.ContentPanel.SuspendLayout();
            this.toolStripContainer1.SuspendLayout();
            this.publishStatusStrip.SuspendLayout();
            this.conflictStatusStrip.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.ActorTargets)).BeginInit();
            this.SuspendLayout();
            // 
            // toolStripContainer1
            // 
            // 
            // toolStripContainer1.BottomToolStripPanel
            // 
            this.toolStripContainer1.BottomToolStripPanel.Controls.Add(this.publishStatusStrip);
            this.toolStripContainer1.BottomToolStripPanel.Controls.Add(this.conflictStatusStrip);
            // 
            // toolStripContainer1.ContentPanel
            // 
            this.toolStripContainer1.ContentPanel.Controls.Add(this.ActorTargets);
            this.toolStripContainer1.ContentPanel.Size = new System.Drawing.Size(605, 381);
            this.toolStripContainer1.Dock = System.Windows.Forms.DockStyle.Fill;
            this.toolStripContainer1.Location = new System.Drawing.Point(0, 0);
            this.toolStripContainer1.Name = "toolStripContainer1";
            this.toolStripContainer1.Size = new System.Drawing.Size(605, 452);
            this.toolStripContainer1.TabIndex = 0;
            this.toolStripContainer1.Text = "toolStripContainer1";
            // 
            // publishStatusStrip
            // 
            this.publishStatusStrip.Dock = System.Windows.Forms.DockStyle.None;
            this.publishStatusStrip.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.PublishButton,
            this.PublishingProgress,
            this.publishingStatusLabel});
            this.publishStatusStrip.Location = new System.Drawing.Point(0, 0);
            this.publishStatusStrip.Name = "publishStatusStrip";
            this.publishStatusStrip.Size = new System.Drawing.Size(605, 24);
            this.publishStatusStrip.TabIndex = 0;
            // 
            // PublishButton
            // 
            this.PublishButton.BackColor = System.Drawing.SystemColors.Control;
            this.PublishButton.BorderSides = System.Windows.Forms.ToolStripStatusLabelBorderSides.All;
            this.PublishButton.Font = new System.Drawing.Font("Segoe UI", 9F, System.Drawing.FontStyle.Bold);
            this.PublishButton.Name = "PublishButton";
            this.PublishButton.Size = new System.Drawing.Size(128, 19);
            this.PublishButton.Text = "Publish to Repository";
            this.PublishButton.ToolTipText = "Publishes Actor IDs and Names into the Repository. Will automatically check out R" +
    "epository Files";
            this.PublishButton.Click += new System.EventHandler(this.PublishButton_Click);
            // 
            // PublishingProgress
            // 
            this.PublishingProgress.Name = "PublishingProgress";
            this.PublishingProgress.Size = new System.Drawing.Size(40, 18);
            this.PublishingProgress.Style = System.Windows.Forms.ProgressBarStyle.Marquee;
            this.PublishingProgress.ToolTipText = "Publishing To Repository...";
            this.PublishingProgress.Visible = false;
            // 
            // publishingStatusLabel
            // 
            this.publishingStatusLabel.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Text;
            this.publishingStatusLabel.Font = new System.Drawing.Font("Segoe UI", 9F, System.Drawing.FontStyle.Bold);
            this.publishingStatusLabel.Name = "publishingStatusLabel";
            this.publishingStatusLabel.Overflow = System.Windows.Forms.ToolStripItemOverflow.Always;
            this.publishingStatusLabel.Size = new System.Drawing.Size(0, 19);
            this.publishingStatusLabel.ToolTipText = "In case of error check the TraceSink for details (filter for \'Import\').";
            // 
            // conflictStatusStrip
            // 
            this.conflictStatusStrip.Dock = System.Windows.Forms.DockStyle.None;
            this.conflictStatusStrip.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.statusLabelRepositoryIDs,
            this.ConflictToolStripStatusLabel});
            this.conflictStatusStrip.Location = new System.Drawing.Point(0, 24);
            this.conflictStatusStrip.Name = "conflictStatusStrip";
            this.conflictStatusStrip.Size = new System.Drawing.Size(605, 22);
            this.conflictStatusStrip.TabIndex = 1;
            // 
            // statusLabelRepositoryIDs
            // 
            this.statusLabelRepositoryIDs.Font = new System.Drawing.Font("Segoe UI", 9F, System.Drawing.FontStyle.Bold);
            this.statusLabelRepositoryIDs.IsLink = true;
            this.statusLabelRepositoryIDs.LinkColor = System.Drawing.Color.Red;
            this.statusLabelRepositoryIDs.Name = "statusLabelRepositoryIDs";
            this.statusLabelRepositoryIDs.Size = new System.Drawing.Size(85, 17);
            this.statusLabelRepositoryIDs.Text = "RepositoryIDs";
            this.statusLabelRepositoryIDs.Click += new System.EventHandler(this.statusLabelRepositoryIDs_Click);
            // 
            // ConflictToolStripStatusLabel
            // 
            this.ConflictToolStripStatusLabel.Font = new System.Drawing.Font("Segoe UI", 9F, System.Drawing.FontStyle.Bold);
            this.ConflictToolStripStatusLabel.IsLink = true;
            this.ConflictToolStripStatusLabel.LinkColor = System.Drawing.Color.Red;
            this.ConflictToolStripStatusLabel.Name = "ConflictToolStripStatusLabel";
            this.ConflictToolStripStatusLabel.Size = new System.Drawing.Size(76, 17);
            this.ConflictToolStripStatusLabel.Text = "ActorNames";
            this.ConflictToolStripStatusLabel.VisitedLinkColor = System.Drawing.Color.Red;
            this.ConflictToolStripStatusLabel.Click += new System.EventHandler(this.ConflictToolStripStatusLabel_Click);
            // 
            // ActorTargets
            // 
            this.ActorTargets.AllowUserToAddRows = false;
            this.ActorTargets.AllowUserToDeleteRows = false;
            this.ActorTargets.AllowUserToResizeRows = false;
            this.ActorTargets.AutoSizeColumnsMode = System.Windows.Forms.DataGridViewAutoSizeColumnsMode.AllCells;
            this.ActorTargets.ColumnHeadersHeightSizeMode = System.Windows.Forms.DataGridViewColumnHeadersHeightSizeMode.AutoSize;
            this.ActorTargets.Dock = System.Windows.Forms.DockStyle.Fill;
            this.ActorTargets.Location = new System.Drawing.Point(0, 0);
            this.ActorTargets.MultiSelect = false;
            this.ActorTargets.Name = "ActorTargets";
            this.ActorTargets.RowHeadersVisible = false;
            this.ActorTargets.Size = new System.Drawing.Size(605, 381);
            this.ActorTargets.TabIndex = 0;
            this.ActorTargets.CellClick += new System.Windows.Forms.DataGridViewCellEventHandler(this.ActorTargets_CellClick);
            this.ActorTargets.CellContentClick += new System.Windows.Forms.DataGridViewCellEventHandler(this.ActorTargets_CellContentClick);
            this.ActorTargets.CellValueChanged += new System.Windows.Forms.DataGridViewCellEventHandler(this.ActorTargets_CellValueChanged);
            this.ActorTargets.MouseUp += new System.Windows.Forms.MouseEventHandler(this.ActorTargets_MouseUp);
            // 
            // ContractTargetIDResolverView
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(this.toolStripContainer1);
            this.Name = "ContractTargetIDResolverView";
            this.Size = new System.Drawing.Size(605, 452);
            this.Text = "Contract Target ID Resolver";
            this.toolStripContainer1.BottomToolStripPanel.ResumeLayout(false);
            this.toolStripContainer1.BottomToolStripPanel.PerformLayout();
            this.toolStripContainer1.ContentPanel.ResumeLayout(false);
            this.toolStripContainer1.ResumeLayout(false);
            this.toolStripContainer1.PerformLayout();
            this.publishStatusStrip.ResumeLayout(false);
            this.publishStatusStrip.PerformLayout();
            this.conflictStatusStrip.ResumeLayout(false);
            this.conflictStatusStrip.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.ActorTargets)).EndInit();
            this.ResumeLayout(false);

		}

		#endregion
		private System.Windows.Forms.ToolStripContainer toolStripContainer1;
		private System.Windows.Forms.DataGridView ActorTargets;
		private System.Windows.Forms.StatusStrip publishStatusStrip;
		private System.Windows.Forms.ToolStripStatusLabel ConflictToolStripStatusLabel;
		private System.Windows.Forms.ToolStripStatusLabel statusLabelRepositoryIDs;
		private System.Windows.Forms.ToolStripStatusLabel PublishButton;
		private System.Windows.Forms.ToolStripProgressBar PublishingProgress;
        private System.Windows.Forms.StatusStrip conflictStatusStrip;
        private System.Windows.Forms.ToolStripStatusLabel publishingStatusLabel;
    }
}
