namespace RENNOTIX.Editor.TreeViewExt
{
    partial class TreeViewExtend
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
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(TreeViewExtend));
            this.resultListView = new RENNOTIX.ToolsBase.Controls.VirtualListViewEx();
            this.splitContainer = new System.Windows.Forms.SplitContainer();
            this.searchAnim = new System.Windows.Forms.PictureBox();
            this.stopButton = new System.Windows.Forms.Button();
            this.progressInfo = new System.Windows.Forms.Label();
            this.menuStrip = new System.Windows.Forms.MenuStrip();
            this.searchCombo = new System.Windows.Forms.ToolStripComboBox();
            this.clearToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.viewToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.splitViewToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.autohideTreeToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.flatlistViewToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            ((System.ComponentModel.ISupportInitialize)(this.splitContainer)).BeginInit();
            this.splitContainer.Panel1.SuspendLayout();
            this.splitContainer.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.searchAnim)).BeginInit();
            this.menuStrip.SuspendLayout();
            this.SuspendLayout();
            // 
            // resultListView
            // 
            this.resultListView.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
            | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.resultListView.ColumnOrder = ((System.Collections.Generic.IEnumerable<string>)(resources.GetObject("resultListView.ColumnOrder")));
            this.resultListView.ColumnsProvider = null;
            this.resultListView.ColumnWidths = ((System.Collections.Generic.IDictionary<string, int>)(resources.GetObject("resultListView.ColumnWidths")));
            this.resultListView.DataSource = null;
            this.resultListView.EnableScrollLockHotKey = true;
            this.resultListView.FullRowSelect = true;
            this.resultListView.GridLines = true;
            this.resultListView.Location = new System.Drawing.Point(0, 0);
            this.resultListView.Name = "resultListView";
            this.resultListView.Settings = ((RENNOTIX.ToolsBase.Controls.VirtualListViewExSettings)(resources.GetObject("resultListView.Settings")));
            this.resultListView.Size = new System.Drawing.Size(483, 121);
            this.resultListView.TabIndex = 2;
            this.resultListView.SelectedItemsChanged += OnSearchSelect;
            this.resultListView.ItemDrag += OnItemDrag;
            this.resultListView.MouseDown += OnMouseDown;
            // 
            // splitContainer
            // 
            this.splitContainer.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
            | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.splitContainer.Location = new System.Drawing.Point(3, 31);
            this.splitContainer.Name = "splitContainer";
            this.splitContainer.Orientation = System.Windows.Forms.Orientation.Horizontal;
            // 
            // splitContainer.Panel1
            // 
            this.splitContainer.Panel1.Controls.Add(this.searchAnim);
            this.splitContainer.Panel1.Controls.Add(this.stopButton);
            this.splitContainer.Panel1.Controls.Add(this.progressInfo);
            this.splitContainer.Panel1.Controls.Add(this.resultListView);
            this.splitContainer.Size = new System.Drawing.Size(483, 374);
            this.splitContainer.SplitterDistance = 151;
            this.splitContainer.TabIndex = 1;
            this.splitContainer.TabStop = false;
            // 
            // searchAnim
            // 
            this.searchAnim.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)));
            this.searchAnim.Image = global::RENNOTIX.Editor.TreeViewExt.Properties.Resources.information;
            this.searchAnim.Location = new System.Drawing.Point(4, 127);
            this.searchAnim.Name = "searchAnim";
            this.searchAnim.Size = new System.Drawing.Size(18, 21);
            this.searchAnim.SizeMode = System.Windows.Forms.PictureBoxSizeMode.CenterImage;
            this.searchAnim.TabIndex = 5;
            this.searchAnim.TabStop = false;
            // 
            // stopButton
            // 
            this.stopButton.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            this.stopButton.Location = new System.Drawing.Point(421, 127);
            this.stopButton.Name = "stopButton";
            this.stopButton.Size = new System.Drawing.Size(59, 21);
            this.stopButton.TabIndex = 4;
            this.stopButton.Text = "Stop";
            this.stopButton.UseVisualStyleBackColor = true;
            this.stopButton.Click += new System.EventHandler(this.OnStopSearch);
            // 
            // progressInfo
            // 
            this.progressInfo.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.progressInfo.AutoEllipsis = true;
            this.progressInfo.Location = new System.Drawing.Point(28, 127);
            this.progressInfo.Name = "progressInfo";
            this.progressInfo.Size = new System.Drawing.Size(387, 21);
            this.progressInfo.TabIndex = 3;
            this.progressInfo.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            // 
            // menuStrip
            // 
            this.menuStrip.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.searchCombo,
            this.clearToolStripMenuItem,
            this.viewToolStripMenuItem});
            this.menuStrip.Location = new System.Drawing.Point(0, 0);
            this.menuStrip.Name = "menuStrip";
            this.menuStrip.ShowItemToolTips = true;
            this.menuStrip.Size = new System.Drawing.Size(490, 27);
            this.menuStrip.TabIndex = 3;
            this.menuStrip.TabStop = true;
            this.menuStrip.Text = "menuStrip1";
            // 
            // searchCombo
            // 
            this.searchCombo.Name = "searchCombo";
            this.searchCombo.Size = new System.Drawing.Size(121, 23);
            this.searchCombo.ToolTipText = "Active filter";
            this.searchCombo.SelectedIndexChanged += OnSearchSelChange;
            this.searchCombo.TextUpdate += OnSearchTextChange;
            this.searchCombo.LostFocus += OnFocusLost;
            this.searchCombo.KeyPress += OnSearchKeyPressed;
            // 
            // clearToolStripMenuItem
            // 
            this.clearToolStripMenuItem.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
            this.clearToolStripMenuItem.Image = global::RENNOTIX.Editor.TreeViewExt.Properties.Resources.textfield;
            this.clearToolStripMenuItem.ImageScaling = System.Windows.Forms.ToolStripItemImageScaling.None;
            this.clearToolStripMenuItem.Name = "clearToolStripMenuItem";
            this.clearToolStripMenuItem.Size = new System.Drawing.Size(28, 23);
            this.clearToolStripMenuItem.Text = "Clear";
            this.clearToolStripMenuItem.ToolTipText = "Clear filter input";
            this.clearToolStripMenuItem.Click += new System.EventHandler(this.OnClearFilter);
            // 
            // viewToolStripMenuItem
            // 
            this.viewToolStripMenuItem.Alignment = System.Windows.Forms.ToolStripItemAlignment.Right;
            this.viewToolStripMenuItem.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
            this.viewToolStripMenuItem.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.splitViewToolStripMenuItem,
            this.autohideTreeToolStripMenuItem,
            this.flatlistViewToolStripMenuItem});
            this.viewToolStripMenuItem.Image = global::RENNOTIX.Editor.TreeViewExt.Properties.Resources.application_view_tile;
            this.viewToolStripMenuItem.ImageScaling = System.Windows.Forms.ToolStripItemImageScaling.None;
            this.viewToolStripMenuItem.Name = "viewToolStripMenuItem";
            this.viewToolStripMenuItem.Size = new System.Drawing.Size(28, 23);
            // 
            // splitViewToolStripMenuItem
            // 
            this.splitViewToolStripMenuItem.Image = global::RENNOTIX.Editor.TreeViewExt.Properties.Resources.application_split;
            this.splitViewToolStripMenuItem.Name = "splitViewToolStripMenuItem";
            this.splitViewToolStripMenuItem.Size = new System.Drawing.Size(160, 22);
            this.splitViewToolStripMenuItem.Text = "Split view";
            this.splitViewToolStripMenuItem.Click += new System.EventHandler(this.OnUpdateViewMode);
            // 
            // autohideTreeToolStripMenuItem
            // 
            this.autohideTreeToolStripMenuItem.Image = global::RENNOTIX.Editor.TreeViewExt.Properties.Resources.application_double;
            this.autohideTreeToolStripMenuItem.Name = "autohideTreeToolStripMenuItem";
            this.autohideTreeToolStripMenuItem.Size = new System.Drawing.Size(160, 22);
            this.autohideTreeToolStripMenuItem.Text = "Auto select view";
            this.autohideTreeToolStripMenuItem.Click += new System.EventHandler(this.OnUpdateViewMode);
            // 
            // flatlistViewToolStripMenuItem
            // 
            this.flatlistViewToolStripMenuItem.Image = global::RENNOTIX.Editor.TreeViewExt.Properties.Resources.application_view_list;
            this.flatlistViewToolStripMenuItem.Name = "flatlistViewToolStripMenuItem";
            this.flatlistViewToolStripMenuItem.Size = new System.Drawing.Size(160, 22);
            this.flatlistViewToolStripMenuItem.Text = "Flatlist view";
            this.flatlistViewToolStripMenuItem.Click += new System.EventHandler(this.OnUpdateViewMode);
            // 
            // TreeViewExtend
            // 
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.None;
            this.Controls.Add(this.splitContainer);
            this.Controls.Add(this.menuStrip);
            this.Name = "TreeViewExtend";
            this.Size = new System.Drawing.Size(490, 408);
            this.splitContainer.Panel1.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.splitContainer)).EndInit();
            this.splitContainer.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.searchAnim)).EndInit();
            this.menuStrip.ResumeLayout(false);
            this.menuStrip.PerformLayout();
            this.ResumeLayout(false);
            this.PerformLayout();

        }

        #endregion

        private ToolsBase.Controls.VirtualListViewEx resultListView;
        private System.Windows.Forms.SplitContainer splitContainer;
        private System.Windows.Forms.Label progressInfo;
        private System.Windows.Forms.Button stopButton;
        private System.Windows.Forms.MenuStrip menuStrip;
        private System.Windows.Forms.ToolStripComboBox searchCombo;
        private System.Windows.Forms.ToolStripMenuItem clearToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem viewToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem splitViewToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem autohideTreeToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem flatlistViewToolStripMenuItem;
        private System.Windows.Forms.PictureBox searchAnim;
    }
}
