namespace RENNOTIX.ToolsBase.Controls
{
	partial class VirtualListViewEx
	{
		private System.ComponentModel.IContainer components;
		private ListViewEx listView;
		private System.Windows.Forms.ImageList smallImageList;
		private System.Windows.Forms.ContextMenuStrip contextMenuStrip;
		private System.Windows.Forms.ImageList stateImageList;

		#region Component Designer generated code

		private void InitializeComponent()
		{
			this.components = new System.ComponentModel.Container();
			this.listView = new ListViewEx();
			this.contextMenuStrip = new System.Windows.Forms.ContextMenuStrip(this.components);
			this.smallImageList = new System.Windows.Forms.ImageList(this.components);
			this.stateImageList = new System.Windows.Forms.ImageList(this.components);
			this.SuspendLayout();
			// 
			// listView
			// 
			this.listView.AllowColumnReorder = true;
			this.listView.ContextMenuStrip = this.contextMenuStrip;
			this.listView.Dock = System.Windows.Forms.DockStyle.Fill;
			this.listView.FullRowSelect = true;
			this.listView.GridLines = true;
			this.listView.HideSelection = false;
			this.listView.Location = new System.Drawing.Point(0, 0);
			this.listView.Name = "listView";
			this.listView.ShowItemToolTips = true;
			this.listView.Size = new System.Drawing.Size(327, 291);
			this.listView.TabIndex = 2;
			this.listView.Tag = "Help:IO List View";
			this.listView.UseCompatibleStateImageBehavior = false;
			this.listView.View = System.Windows.Forms.View.Details;
			this.listView.VirtualMode = true;
			this.listView.DoubleClick += new System.EventHandler(this.listView_DoubleClick);
			this.listView.ColumnClick += new System.Windows.Forms.ColumnClickEventHandler(this.listView_ColumnClick);
			// 
			// contextMenuStrip
			// 
			this.contextMenuStrip.Name = "columnOptionsContextMenuStrip";
			this.contextMenuStrip.Size = new System.Drawing.Size(61, 4);
			this.contextMenuStrip.Opening += new System.ComponentModel.CancelEventHandler(this.contextMenuStrip_Opening);
			// 
			// smallImageList
			// 
			this.smallImageList.ColorDepth = System.Windows.Forms.ColorDepth.Depth24Bit;
			this.smallImageList.ImageSize = new System.Drawing.Size(16, 16);
			this.smallImageList.TransparentColor = System.Drawing.Color.Transparent;
			// 
			// stateImageList
			// 
			this.stateImageList.ColorDepth = System.Windows.Forms.ColorDepth.Depth24Bit;
			this.stateImageList.ImageSize = new System.Drawing.Size(16, 16);
			this.stateImageList.TransparentColor = System.Drawing.Color.Transparent;
			// 
			// VirtualListViewEx
			// 
			this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.None;
			this.Controls.Add(this.listView);
			this.Name = "VirtualListViewEx";
			this.Size = new System.Drawing.Size(327, 291);
			this.ResumeLayout(false);
		}

		#endregion
	}
}
