namespace RENNOTIX.Editor.MetricsViewerServices
{
    partial class MetricsViewer
    {
        private System.ComponentModel.IContainer components = null;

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
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(MetricsViewer));
            this.StatList = new System.Windows.Forms.DataGridView();
            this.MetricsList = new System.Windows.Forms.DataGridView();
            this.MetricName = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.splitContainer1 = new System.Windows.Forms.SplitContainer();
            this.LoadMetricsToolStripButton = new System.Windows.Forms.ToolStripButton();
            this.toolStrip1 = new System.Windows.Forms.ToolStrip();
            this.toolStripSeparator1 = new System.Windows.Forms.ToolStripSeparator();
            this.FilterCurrentLevelToolStripButton = new System.Windows.Forms.ToolStripButton();
            this.toolStripSeparator2 = new System.Windows.Forms.ToolStripSeparator();
            this.SpatialDataSelectorButton = new System.Windows.Forms.ToolStripDropDownButton();
            this.SpatialDataSelectedToolStripLabel = new System.Windows.Forms.ToolStripLabel();
            this.toolStripSeparator4 = new System.Windows.Forms.ToolStripSeparator();
            this.toolStripContainer1 = new System.Windows.Forms.ToolStripContainer();
            this.toolStrip2 = new System.Windows.Forms.ToolStrip();
            this.GroupSpatialToolStripButton = new System.Windows.Forms.ToolStripButton();
            this.toolStripLabel3 = new System.Windows.Forms.ToolStripLabel();
            this.NrOfClustersToolStripTextBox = new System.Windows.Forms.ToolStripTextBox();
            this.toolStripLabel4 = new System.Windows.Forms.ToolStripLabel();
            this.MinDataToolStripTextBox = new System.Windows.Forms.ToolStripTextBox();
            this.toolStripSeparator5 = new System.Windows.Forms.ToolStripSeparator();
            this.toolStrip3 = new System.Windows.Forms.ToolStrip();
            this.DrawModeToolStripDropDownButton = new System.Windows.Forms.ToolStripDropDownButton();
            this.pointToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.lineToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.DrawModeToolStripLabel = new System.Windows.Forms.ToolStripLabel();
            this.toolStripSeparator3 = new System.Windows.Forms.ToolStripSeparator();
            this.DrawSelectedToolStripButton = new System.Windows.Forms.ToolStripButton();
            this.DrawAllToolStripButton = new System.Windows.Forms.ToolStripButton();
            this.toolStripSeparator6 = new System.Windows.Forms.ToolStripSeparator();
            this.ClearDrawSelectedToolStripButton = new System.Windows.Forms.ToolStripButton();
            ((System.ComponentModel.ISupportInitialize)(this.StatList)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.MetricsList)).BeginInit();
            this.splitContainer1.Panel1.SuspendLayout();
            this.splitContainer1.Panel2.SuspendLayout();
            this.splitContainer1.SuspendLayout();
            this.toolStrip1.SuspendLayout();
            this.toolStripContainer1.ContentPanel.SuspendLayout();
            this.toolStripContainer1.TopToolStripPanel.SuspendLayout();
            this.toolStripContainer1.SuspendLayout();
            this.toolStrip2.SuspendLayout();
            this.toolStrip3.SuspendLayout();
            this.SuspendLayout();
            // 
            // StatList
            // 
            this.StatList.AllowUserToAddRows = false;
            this.StatList.AllowUserToDeleteRows = false;
            this.StatList.AllowUserToResizeRows = false;
            this.StatList.BackgroundColor = System.Drawing.SystemColors.Window;
            this.StatList.ColumnHeadersHeightSizeMode = System.Windows.Forms.DataGridViewColumnHeadersHeightSizeMode.AutoSize;
            this.StatList.Dock = System.Windows.Forms.DockStyle.Fill;
            this.StatList.Location = new System.Drawing.Point(0, 0);
            this.StatList.Name = "StatList";
            this.StatList.RowHeadersVisible = false;
            this.StatList.SelectionMode = System.Windows.Forms.DataGridViewSelectionMode.FullRowSelect;
            this.StatList.Size = new System.Drawing.Size(473, 474);
            this.StatList.TabIndex = 0;
            this.StatList.CellValueChanged += new System.Windows.Forms.DataGridViewCellEventHandler(this.StatList_CellValueChanged);
            this.StatList.ColumnHeaderMouseClick += new System.Windows.Forms.DataGridViewCellMouseEventHandler(this.StatList_ColumnHeaderMouseClick);
            this.StatList.CellMouseDoubleClick += new System.Windows.Forms.DataGridViewCellMouseEventHandler(this.StatList_CellMouseDoubleClick);
            this.StatList.SelectionChanged += new System.EventHandler(this.StatList_SelectionChanged);
            // 
            // MetricsList
            // 
            this.MetricsList.AllowUserToAddRows = false;
            this.MetricsList.AllowUserToDeleteRows = false;
            this.MetricsList.AllowUserToResizeColumns = false;
            this.MetricsList.AllowUserToResizeRows = false;
            this.MetricsList.BackgroundColor = System.Drawing.SystemColors.Window;
            this.MetricsList.ColumnHeadersHeightSizeMode = System.Windows.Forms.DataGridViewColumnHeadersHeightSizeMode.AutoSize;
            this.MetricsList.Columns.AddRange(new System.Windows.Forms.DataGridViewColumn[] {
            this.MetricName});
            this.MetricsList.Dock = System.Windows.Forms.DockStyle.Fill;
            this.MetricsList.Location = new System.Drawing.Point(0, 0);
            this.MetricsList.MultiSelect = false;
            this.MetricsList.Name = "MetricsList";
            this.MetricsList.RowHeadersVisible = false;
            this.MetricsList.SelectionMode = System.Windows.Forms.DataGridViewSelectionMode.FullRowSelect;
            this.MetricsList.Size = new System.Drawing.Size(223, 474);
            this.MetricsList.TabIndex = 14;
            this.MetricsList.SelectionChanged += new System.EventHandler(this.MetricsList_SelectionChanged);
            // 
            // MetricName
            // 
            this.MetricName.AutoSizeMode = System.Windows.Forms.DataGridViewAutoSizeColumnMode.Fill;
            this.MetricName.HeaderText = "Metric";
            this.MetricName.Name = "MetricName";
            // 
            // splitContainer1
            // 
            this.splitContainer1.Dock = System.Windows.Forms.DockStyle.Fill;
            this.splitContainer1.Location = new System.Drawing.Point(0, 0);
            this.splitContainer1.Name = "splitContainer1";
            this.splitContainer1.Panel1.Controls.Add(this.MetricsList);
            this.splitContainer1.Panel2.Controls.Add(this.StatList);
            this.splitContainer1.Size = new System.Drawing.Size(700, 474);
            this.splitContainer1.SplitterDistance = 223;
            this.splitContainer1.TabIndex = 0;
            // 
            // LoadMetricsToolStripButton
            // 
            this.LoadMetricsToolStripButton.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Text;
            this.LoadMetricsToolStripButton.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.LoadMetricsToolStripButton.Name = "LoadMetricsToolStripButton";
            this.LoadMetricsToolStripButton.Size = new System.Drawing.Size(79, 22);
            this.LoadMetricsToolStripButton.Text = "Load Metrics";
            this.LoadMetricsToolStripButton.TextDirection = System.Windows.Forms.ToolStripTextDirection.Horizontal;
            this.LoadMetricsToolStripButton.TextImageRelation = System.Windows.Forms.TextImageRelation.TextAboveImage;
            this.LoadMetricsToolStripButton.Click += new System.EventHandler(this.LoadMetricsToolStripButton_Click);
            // 
            // toolStrip1
            // 
            this.toolStrip1.Dock = System.Windows.Forms.DockStyle.None;
            this.toolStrip1.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.LoadMetricsToolStripButton,
            this.toolStripSeparator1,
            this.FilterCurrentLevelToolStripButton,
            this.toolStripSeparator2,
            this.SpatialDataSelectorButton,
            this.SpatialDataSelectedToolStripLabel,
            this.toolStripSeparator4});
            this.toolStrip1.Location = new System.Drawing.Point(0, 0);
            this.toolStrip1.Name = "toolStrip1";
            this.toolStrip1.Size = new System.Drawing.Size(700, 25);
            this.toolStrip1.Stretch = true;
            this.toolStrip1.TabIndex = 1;
            this.toolStrip1.Text = "toolStrip1";
            // 
            // toolStripSeparator1
            // 
            this.toolStripSeparator1.Name = "toolStripSeparator1";
            this.toolStripSeparator1.Size = new System.Drawing.Size(6, 25);
            // 
            // FilterCurrentLevelToolStripButton
            // 
            this.FilterCurrentLevelToolStripButton.CheckOnClick = true;
            this.FilterCurrentLevelToolStripButton.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Text;
            this.FilterCurrentLevelToolStripButton.Image = ((System.Drawing.Image)(resources.GetObject("FilterCurrentLevelToolStripButton.Image")));
            this.FilterCurrentLevelToolStripButton.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.FilterCurrentLevelToolStripButton.Name = "FilterCurrentLevelToolStripButton";
            this.FilterCurrentLevelToolStripButton.Size = new System.Drawing.Size(110, 22);
            this.FilterCurrentLevelToolStripButton.Text = "Filter Current Level";
            this.FilterCurrentLevelToolStripButton.Click += new System.EventHandler(this.FilterCurrentLevelToolStripButton_Click);
            // 
            // toolStripSeparator2
            // 
            this.toolStripSeparator2.Name = "toolStripSeparator2";
            this.toolStripSeparator2.Size = new System.Drawing.Size(6, 25);
            // 
            // SpatialDataSelectorButton
            // 
            this.SpatialDataSelectorButton.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Text;
            this.SpatialDataSelectorButton.Image = ((System.Drawing.Image)(resources.GetObject("SpatialDataSelectorButton.Image")));
            this.SpatialDataSelectorButton.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.SpatialDataSelectorButton.Name = "SpatialDataSelectorButton";
            this.SpatialDataSelectorButton.Size = new System.Drawing.Size(85, 22);
            this.SpatialDataSelectorButton.Text = "Spatial Data:";
            // 
            // SpatialDataSelectedToolStripLabel
            // 
            this.SpatialDataSelectedToolStripLabel.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Text;
            this.SpatialDataSelectedToolStripLabel.Font = new System.Drawing.Font("Segoe UI", 9F, System.Drawing.FontStyle.Bold);
            this.SpatialDataSelectedToolStripLabel.Image = ((System.Drawing.Image)(resources.GetObject("SpatialDataSelectedToolStripLabel.Image")));
            this.SpatialDataSelectedToolStripLabel.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.SpatialDataSelectedToolStripLabel.Name = "SpatialDataSelectedToolStripLabel";
            this.SpatialDataSelectedToolStripLabel.Size = new System.Drawing.Size(37, 22);
            this.SpatialDataSelectedToolStripLabel.Text = "None";
            // 
            // toolStripSeparator4
            // 
            this.toolStripSeparator4.Name = "toolStripSeparator4";
            this.toolStripSeparator4.Size = new System.Drawing.Size(6, 25);
            // 
            // toolStripContainer1
            // 
            this.toolStripContainer1.ContentPanel.AutoScroll = true;
            this.toolStripContainer1.ContentPanel.Controls.Add(this.splitContainer1);
            this.toolStripContainer1.ContentPanel.Size = new System.Drawing.Size(700, 474);
            this.toolStripContainer1.Dock = System.Windows.Forms.DockStyle.Fill;
            this.toolStripContainer1.Location = new System.Drawing.Point(0, 0);
            this.toolStripContainer1.Name = "toolStripContainer1";
            this.toolStripContainer1.Size = new System.Drawing.Size(700, 524);
            this.toolStripContainer1.TabIndex = 2;
            this.toolStripContainer1.Text = "toolStripContainer1";
            this.toolStripContainer1.TopToolStripPanel.Controls.Add(this.toolStrip1);
            this.toolStripContainer1.TopToolStripPanel.Controls.Add(this.toolStrip2);
            this.toolStripContainer1.TopToolStripPanel.Controls.Add(this.toolStrip3);
            // 
            // toolStrip2
            // 
            this.toolStrip2.Dock = System.Windows.Forms.DockStyle.None;
            this.toolStrip2.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.GroupSpatialToolStripButton,
            this.toolStripLabel3,
            this.NrOfClustersToolStripTextBox,
            this.toolStripLabel4,
            this.MinDataToolStripTextBox,
            this.toolStripSeparator5});
            this.toolStrip2.Location = new System.Drawing.Point(3, 25);
            this.toolStrip2.Name = "toolStrip2";
            this.toolStrip2.Size = new System.Drawing.Size(229, 25);
            this.toolStrip2.TabIndex = 2;
            // 
            // GroupSpatialToolStripButton
            // 
            this.GroupSpatialToolStripButton.CheckOnClick = true;
            this.GroupSpatialToolStripButton.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Text;
            this.GroupSpatialToolStripButton.Image = ((System.Drawing.Image)(resources.GetObject("GroupSpatialToolStripButton.Image")));
            this.GroupSpatialToolStripButton.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.GroupSpatialToolStripButton.Name = "GroupSpatialToolStripButton";
            this.GroupSpatialToolStripButton.Size = new System.Drawing.Size(91, 22);
            this.GroupSpatialToolStripButton.Text = "Group Spatially";
            this.GroupSpatialToolStripButton.Click += new System.EventHandler(this.GroupSpatialToolStripButton_Click);
            // 
            // toolStripLabel3
            // 
            this.toolStripLabel3.Font = new System.Drawing.Font("Segoe UI", 9F, System.Drawing.FontStyle.Bold);
            this.toolStripLabel3.Name = "toolStripLabel3";
            this.toolStripLabel3.Size = new System.Drawing.Size(35, 22);
            this.toolStripLabel3.Text = "NOC:";
            this.toolStripLabel3.ToolTipText = "Number of clusters";
            // 
            // NrOfClustersToolStripTextBox
            // 
            this.NrOfClustersToolStripTextBox.Name = "NrOfClustersToolStripTextBox";
            this.NrOfClustersToolStripTextBox.Size = new System.Drawing.Size(25, 25);
            this.NrOfClustersToolStripTextBox.Text = "5";
            this.NrOfClustersToolStripTextBox.TextBoxTextAlign = System.Windows.Forms.HorizontalAlignment.Right;
            // 
            // toolStripLabel4
            // 
            this.toolStripLabel4.Font = new System.Drawing.Font("Segoe UI", 9F, System.Drawing.FontStyle.Bold);
            this.toolStripLabel4.Name = "toolStripLabel4";
            this.toolStripLabel4.Size = new System.Drawing.Size(31, 22);
            this.toolStripLabel4.Text = "Min:";
            this.toolStripLabel4.ToolTipText = "Minimum data count";
            // 
            // MinDataToolStripTextBox
            // 
            this.MinDataToolStripTextBox.Name = "MinDataToolStripTextBox";
            this.MinDataToolStripTextBox.Size = new System.Drawing.Size(25, 25);
            this.MinDataToolStripTextBox.Text = "1";
            this.MinDataToolStripTextBox.TextBoxTextAlign = System.Windows.Forms.HorizontalAlignment.Right;
            // 
            // toolStripSeparator5
            // 
            this.toolStripSeparator5.Name = "toolStripSeparator5";
            this.toolStripSeparator5.Size = new System.Drawing.Size(6, 25);
            // 
            // toolStrip3
            // 
            this.toolStrip3.Dock = System.Windows.Forms.DockStyle.None;
            this.toolStrip3.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.DrawModeToolStripDropDownButton,
            this.DrawModeToolStripLabel,
            this.toolStripSeparator3,
            this.DrawSelectedToolStripButton,
            this.ClearDrawSelectedToolStripButton,
            this.DrawAllToolStripButton,
            this.toolStripSeparator6});
            this.toolStrip3.Location = new System.Drawing.Point(232, 25);
            this.toolStrip3.Name = "toolStrip3";
            this.toolStrip3.Size = new System.Drawing.Size(370, 25);
            this.toolStrip3.TabIndex = 3;
            // 
            // DrawModeToolStripDropDownButton
            // 
            this.DrawModeToolStripDropDownButton.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Text;
            this.DrawModeToolStripDropDownButton.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.pointToolStripMenuItem,
            this.lineToolStripMenuItem});
            this.DrawModeToolStripDropDownButton.Image = ((System.Drawing.Image)(resources.GetObject("DrawModeToolStripDropDownButton.Image")));
            this.DrawModeToolStripDropDownButton.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.DrawModeToolStripDropDownButton.Name = "DrawModeToolStripDropDownButton";
            this.DrawModeToolStripDropDownButton.Size = new System.Drawing.Size(84, 22);
            this.DrawModeToolStripDropDownButton.Text = "Draw Mode:";
            // 
            // pointToolStripMenuItem
            // 
            this.pointToolStripMenuItem.Name = "pointToolStripMenuItem";
            this.pointToolStripMenuItem.Size = new System.Drawing.Size(102, 22);
            this.pointToolStripMenuItem.Text = "Point";
            this.pointToolStripMenuItem.Click += new System.EventHandler(this.DrawModeToolStripButton_MenuItemClick);
            // 
            // lineToolStripMenuItem
            // 
            this.lineToolStripMenuItem.Name = "lineToolStripMenuItem";
            this.lineToolStripMenuItem.Size = new System.Drawing.Size(102, 22);
            this.lineToolStripMenuItem.Text = "Line";
            this.lineToolStripMenuItem.Click += new System.EventHandler(this.DrawModeToolStripButton_MenuItemClick);
            // 
            // DrawModeToolStripLabel
            // 
            this.DrawModeToolStripLabel.Font = new System.Drawing.Font("Segoe UI", 9F, System.Drawing.FontStyle.Bold);
            this.DrawModeToolStripLabel.Name = "DrawModeToolStripLabel";
            this.DrawModeToolStripLabel.Size = new System.Drawing.Size(37, 22);
            this.DrawModeToolStripLabel.Text = "None";
            // 
            // toolStripSeparator3
            // 
            this.toolStripSeparator3.Name = "toolStripSeparator3";
            this.toolStripSeparator3.Size = new System.Drawing.Size(6, 25);
            // 
            // DrawSelectedToolStripButton
            // 
            this.DrawSelectedToolStripButton.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Text;
            this.DrawSelectedToolStripButton.Image = ((System.Drawing.Image)(resources.GetObject("DrawSelectedToolStripButton.Image")));
            this.DrawSelectedToolStripButton.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.DrawSelectedToolStripButton.Name = "DrawSelectedToolStripButton";
            this.DrawSelectedToolStripButton.Size = new System.Drawing.Size(85, 22);
            this.DrawSelectedToolStripButton.Text = "Draw Selected";
            this.DrawSelectedToolStripButton.Click += new System.EventHandler(this.DrawSelectedToolStripButton_Click);
            // 
            // DrawAllToolStripButton
            // 
            this.DrawAllToolStripButton.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Text;
            this.DrawAllToolStripButton.Image = ((System.Drawing.Image)(resources.GetObject("DrawAllToolStripButton.Image")));
            this.DrawAllToolStripButton.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.DrawAllToolStripButton.Name = "DrawAllToolStripButton";
            this.DrawAllToolStripButton.Size = new System.Drawing.Size(55, 22);
            this.DrawAllToolStripButton.Text = "Draw All";
            this.DrawAllToolStripButton.Click += new System.EventHandler(this.DrawAllToolStripButton_Click);
            // 
            // toolStripSeparator6
            // 
            this.toolStripSeparator6.Name = "toolStripSeparator6";
            this.toolStripSeparator6.Size = new System.Drawing.Size(6, 25);
            // 
            // ClearDrawSelectedToolStripButton
            // 
            this.ClearDrawSelectedToolStripButton.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Text;
            this.ClearDrawSelectedToolStripButton.Image = ((System.Drawing.Image)(resources.GetObject("ClearDrawSelectedToolStripButton.Image")));
            this.ClearDrawSelectedToolStripButton.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.ClearDrawSelectedToolStripButton.Name = "ClearDrawSelectedToolStripButton";
            this.ClearDrawSelectedToolStripButton.Size = new System.Drawing.Size(85, 22);
            this.ClearDrawSelectedToolStripButton.Text = "Clear Selected";
            this.ClearDrawSelectedToolStripButton.Click += new System.EventHandler(this.ClearDrawSelectedToolStripButton_Click);
            // 
            // MetricsViewer
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(this.toolStripContainer1);
            this.Name = "MetricsViewer";
            this.Size = new System.Drawing.Size(700, 524);
            this.Text = "Metrics Viewer";
            ((System.ComponentModel.ISupportInitialize)(this.StatList)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.MetricsList)).EndInit();
            this.splitContainer1.Panel1.ResumeLayout(false);
            this.splitContainer1.Panel2.ResumeLayout(false);
            this.splitContainer1.ResumeLayout(false);
            this.toolStrip1.ResumeLayout(false);
            this.toolStrip1.PerformLayout();
            this.toolStripContainer1.ContentPanel.ResumeLayout(false);
            this.toolStripContainer1.TopToolStripPanel.ResumeLayout(false);
            this.toolStripContainer1.TopToolStripPanel.PerformLayout();
            this.toolStripContainer1.ResumeLayout(false);
            this.toolStripContainer1.PerformLayout();
            this.toolStrip2.ResumeLayout(false);
            this.toolStrip2.PerformLayout();
            this.toolStrip3.ResumeLayout(false);
            this.toolStrip3.PerformLayout();
            this.ResumeLayout(false);
        }

        private System.Windows.Forms.DataGridView StatList;
        private System.Windows.Forms.DataGridView MetricsList;
        private System.Windows.Forms.SplitContainer splitContainer1;
        private System.Windows.Forms.ToolStripButton LoadMetricsToolStripButton;
        private System.Windows.Forms.ToolStrip toolStrip1;
        private System.Windows.Forms.ToolStripContainer toolStripContainer1;
        private System.Windows.Forms.ToolStripButton FilterCurrentLevelToolStripButton;
        private System.Windows.Forms.ToolStripSeparator toolStripSeparator1;
        private System.Windows.Forms.DataGridViewTextBoxColumn MetricName;
        private System.Windows.Forms.ToolStripSeparator toolStripSeparator2;
        private System.Windows.Forms.ToolStripDropDownButton SpatialDataSelectorButton;
        private System.Windows.Forms.ToolStripSeparator toolStripSeparator4;
        private System.Windows.Forms.ToolStripLabel SpatialDataSelectedToolStripLabel;
        private System.Windows.Forms.ToolStrip toolStrip2;
        private System.Windows.Forms.ToolStripButton GroupSpatialToolStripButton;
        private System.Windows.Forms.ToolStripLabel toolStripLabel3;
        private System.Windows.Forms.ToolStripTextBox NrOfClustersToolStripTextBox;
        private System.Windows.Forms.ToolStripLabel toolStripLabel4;
        private System.Windows.Forms.ToolStripTextBox MinDataToolStripTextBox;
        private System.Windows.Forms.ToolStripSeparator toolStripSeparator5;
        private System.Windows.Forms.ToolStrip toolStrip3;
        private System.Windows.Forms.ToolStripDropDownButton DrawModeToolStripDropDownButton;
        private System.Windows.Forms.ToolStripMenuItem pointToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem lineToolStripMenuItem;
        private System.Windows.Forms.ToolStripLabel DrawModeToolStripLabel;
        private System.Windows.Forms.ToolStripSeparator toolStripSeparator3;
        private System.Windows.Forms.ToolStripButton DrawAllToolStripButton;
        private System.Windows.Forms.ToolStripButton DrawSelectedToolStripButton;
        private System.Windows.Forms.ToolStripSeparator toolStripSeparator6;
        private System.Windows.Forms.ToolStripButton ClearDrawSelectedToolStripButton;
    }
}
