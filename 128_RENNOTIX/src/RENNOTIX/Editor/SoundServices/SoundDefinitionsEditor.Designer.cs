using System;
using System.ComponentModel;
using System.Windows.Forms;
using System.Collections.Generic;
using System.Drawing;

using RENNOTIX.Tools.G2Utility;
using RENNOTIX.Tools.SoundModel;

namespace RENNOTIX.Editor.SoundServices
{
	partial class SoundDefinitionsEditor
	{
		// Fields

		private static readonly List<SoundDefinitionsMaster> masters = new List<SoundDefinitionsMaster>();

		private static readonly ResourceID masterModuleID = new ResourceID(@"modules:/hitman5.moduleinfo");

		private List<ResourceID> draggingResources = new List<ResourceID>();

		private SoundDefinitionsList parents = new SoundDefinitionsList();

		private ResourceID currentID = new ResourceID();

		private SoundDefinitions currentDefs = new SoundDefinitions();

		private SoundDefinitionsMaster currentMaster = null;

		private bool isChanged = false;

		private Font inheritedFont;



		// Members

		int changeMonitorID = -1;



		// Statics

		static SoundDefinitionsEditor()
		{
			// List of master modules
			masters.AddRange(SoundDefinitionsMaster.LoadMasters(masterModuleID));
		}

		private void InitializeComponent()
		{
			this.wwisebankList = new System.Windows.Forms.ListView();
			this.colKey = new System.Windows.Forms.ColumnHeader();
			this.colRalbetroBank = new System.Windows.Forms.ColumnHeader();
			this.toolStrip1 = new System.Windows.Forms.ToolStrip();
			this.newButton = new System.Windows.Forms.ToolStripButton();
			this.saveButton = new System.Windows.Forms.ToolStripButton();
			this.saveAsButton = new System.Windows.Forms.ToolStripButton();
			this.toolStripSeparator1 = new System.Windows.Forms.ToolStripSeparator();
			this.checkOutButton = new System.Windows.Forms.ToolStripButton();
			this.toolStripSeparator2 = new System.Windows.Forms.ToolStripSeparator();
			this.nameLabel = new System.Windows.Forms.ToolStripLabel();
			this.parentList = new System.Windows.Forms.ComboBox();
			this.label1 = new System.Windows.Forms.Label();
			this.saveAsDialog = new System.Windows.Forms.SaveFileDialog();
			this.label2 = new System.Windows.Forms.Label();
			this.masterList = new System.Windows.Forms.ComboBox();
			this.pleaseWaitLabel = new System.Windows.Forms.Label();
			this.toolStrip1.SuspendLayout();
			this.SuspendLayout();
			// 
			// wwisebankList
			// 
			this.wwisebankList.AllowDrop = true;
			this.wwisebankList.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom)
						| System.Windows.Forms.AnchorStyles.Left)
						| System.Windows.Forms.AnchorStyles.Right)));
			this.wwisebankList.Columns.AddRange(new System.Windows.Forms.ColumnHeader[] {
            this.colKey,
            this.colRalbetroBank});
			this.wwisebankList.FullRowSelect = true;
			this.wwisebankList.GridLines = true;
			this.wwisebankList.Location = new System.Drawing.Point(5, 103);
			this.wwisebankList.Margin = new System.Windows.Forms.Padding(4);
			this.wwisebankList.Name = "wwisebankList";
			this.wwisebankList.Size = new System.Drawing.Size(833, 308);
			this.wwisebankList.TabIndex = 0;
			this.wwisebankList.UseCompatibleStateImageBehavior = false;
			this.wwisebankList.View = System.Windows.Forms.View.Details;
			this.wwisebankList.DragDrop += new System.Windows.Forms.DragEventHandler(this.ralbetroBankList_DragDrop);
			this.wwisebankList.DragEnter += new System.Windows.Forms.DragEventHandler(this.ralbetroBankList_DragEnter);
			this.wwisebankList.KeyUp += new System.Windows.Forms.KeyEventHandler(this.ralbetroBankList_KeyUp);
			this.wwisebankList.MouseDoubleClick += new System.Windows.Forms.MouseEventHandler(this.ralbetroBankList_MouseDoubleClick);
			this.wwisebankList.MouseDown += new System.Windows.Forms.MouseEventHandler(this.ralbetroBankList_MouseDown);
			// 
			// colKey
			// 
			this.colKey.Text = "Key";
			this.colKey.Width = 81;
			// 
			// colRalbetroBank
			// 
			this.colRalbetroBank.Text = "RalbetroBank";
			this.colRalbetroBank.Width = 143;
			// 
			// toolStrip1
			// 
			this.toolStrip1.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.newButton,
            this.saveButton,
            this.saveAsButton,
            this.toolStripSeparator1,
            this.checkOutButton,
            this.toolStripSeparator2,
            this.nameLabel});
			this.toolStrip1.Location = new System.Drawing.Point(0, 0);
			this.toolStrip1.Name = "toolStrip1";
			this.toolStrip1.Size = new System.Drawing.Size(840, 25);
			this.toolStrip1.TabIndex = 1;
			this.toolStrip1.Text = "toolStrip1";
			// 
			// newButton
			// 
			this.newButton.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
			this.newButton.Image = global::RENNOTIX.Editor.SoundServices.Properties.Resources.page_white;
			this.newButton.ImageTransparentColor = System.Drawing.Color.Magenta;
			this.newButton.Name = "newButton";
			this.newButton.Size = new System.Drawing.Size(23, 22);
			this.newButton.Text = "New";
			this.newButton.ToolTipText = "Create new definitions";
			this.newButton.Click += new System.EventHandler(this.newButton_Click);
			// 
			// saveButton
			// 
			this.saveButton.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
			this.saveButton.Image = global::RENNOTIX.Editor.SoundServices.Properties.Resources.disk;
			this.saveButton.ImageTransparentColor = System.Drawing.Color.Magenta;
			this.saveButton.Name = "saveButton";
			this.saveButton.Size = new System.Drawing.Size(23, 22);
			this.saveButton.Text = "Save";
			this.saveButton.ToolTipText = "Save the definitions";
			this.saveButton.Click += new System.EventHandler(this.saveButton_Click);
			// 
			// saveAsButton
			// 
			this.saveAsButton.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
			this.saveAsButton.Image = global::RENNOTIX.Editor.SoundServices.Properties.Resources.disk_multiple;
			this.saveAsButton.ImageTransparentColor = System.Drawing.Color.Magenta;
			this.saveAsButton.Name = "saveAsButton";
			this.saveAsButton.Size = new System.Drawing.Size(23, 22);
			this.saveAsButton.Tag = "Save definitions under a new name";
			this.saveAsButton.Text = "Save As...";
			this.saveAsButton.Click += new System.EventHandler(this.saveAsButton_Click);
			// 
			// toolStripSeparator1
			// 
			this.toolStripSeparator1.Name = "toolStripSeparator1";
			this.toolStripSeparator1.Size = new System.Drawing.Size(6, 25);
			// 
			// checkOutButton
			// 
			this.checkOutButton.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
			this.checkOutButton.Image = global::RENNOTIX.Editor.SoundServices.Properties.Resources.lock_go;
			this.checkOutButton.ImageTransparentColor = System.Drawing.Color.Magenta;
			this.checkOutButton.Name = "checkOutButton";
			this.checkOutButton.Size = new System.Drawing.Size(23, 22);
			this.checkOutButton.Text = "Check out";
			this.checkOutButton.ToolTipText = "Check out from Perforce";
			this.checkOutButton.Click += new System.EventHandler(this.checkOutButton_Click);
			// 
			// toolStripSeparator2
			// 
			this.toolStripSeparator2.Name = "toolStripSeparator2";
			this.toolStripSeparator2.Size = new System.Drawing.Size(6, 25);
			// 
			// nameLabel
			// 
			this.nameLabel.Name = "nameLabel";
			this.nameLabel.Size = new System.Drawing.Size(59, 22);
			this.nameLabel.Text = "<New>";
			// 
			// parentList
			// 
			this.parentList.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left)
						| System.Windows.Forms.AnchorStyles.Right)));
			this.parentList.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
			this.parentList.FormattingEnabled = true;
			this.parentList.Location = new System.Drawing.Point(68, 69);
			this.parentList.Margin = new System.Windows.Forms.Padding(4);
			this.parentList.Name = "parentList";
			this.parentList.Size = new System.Drawing.Size(767, 24);
			this.parentList.TabIndex = 2;
			this.parentList.SelectedIndexChanged += new System.EventHandler(this.parentList_SelectedIndexChanged);
			// 
			// label1
			// 
			this.label1.AutoSize = true;
			this.label1.Location = new System.Drawing.Point(9, 73);
			this.label1.Margin = new System.Windows.Forms.Padding(4, 0, 4, 0);
			this.label1.Name = "label1";
			this.label1.Size = new System.Drawing.Size(50, 17);
			this.label1.TabIndex = 3;
			this.label1.Text = "Parent";
			// 
			// saveAsDialog
			// 
			this.saveAsDialog.DefaultExt = "sdefs";
			this.saveAsDialog.Filter = "Sound definitions|*.sdefs";
			this.saveAsDialog.Title = "Save sound definitions as";
			// 
			// label2
			// 
			this.label2.AutoSize = true;
			this.label2.Location = new System.Drawing.Point(9, 41);
			this.label2.Margin = new System.Windows.Forms.Padding(4, 0, 4, 0);
			this.label2.Name = "label2";
			this.label2.Size = new System.Drawing.Size(51, 17);
			this.label2.TabIndex = 4;
			this.label2.Text = "Master";
			// 
			// masterList
			// 
			this.masterList.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left)
						| System.Windows.Forms.AnchorStyles.Right)));
			this.masterList.DisplayMember = "Name";
			this.masterList.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
			this.masterList.FormattingEnabled = true;
			this.masterList.Location = new System.Drawing.Point(68, 36);
			this.masterList.Margin = new System.Windows.Forms.Padding(4);
			this.masterList.Name = "masterList";
			this.masterList.Size = new System.Drawing.Size(767, 24);
			this.masterList.TabIndex = 5;
			this.masterList.SelectedIndexChanged += new System.EventHandler(this.masterList_SelectedIndexChanged);
			// 
			// pleaseWaitLabel
			// 
			this.pleaseWaitLabel.AutoSize = true;
			this.pleaseWaitLabel.Font = new System.Drawing.Font("Arial", 14.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
			this.pleaseWaitLabel.Location = new System.Drawing.Point(8, 169);
			this.pleaseWaitLabel.Margin = new System.Windows.Forms.Padding(4, 0, 4, 0);
			this.pleaseWaitLabel.Name = "pleaseWaitLabel";
			this.pleaseWaitLabel.Size = new System.Drawing.Size(292, 29);
			this.pleaseWaitLabel.TabIndex = 6;
			this.pleaseWaitLabel.Text = "Searching, please wait...";
			this.pleaseWaitLabel.Visible = false;
			// 
			// SoundDefinitionsEditor
			// 
			this.AutoScaleDimensions = new System.Drawing.SizeF(8F, 16F);
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			this.Controls.Add(this.pleaseWaitLabel);
			this.Controls.Add(this.masterList);
			this.Controls.Add(this.label2);
			this.Controls.Add(this.label1);
			this.Controls.Add(this.parentList);
			this.Controls.Add(this.toolStrip1);
			this.Controls.Add(this.wwisebankList);
			this.Margin = new System.Windows.Forms.Padding(4);
			this.Name = "SoundDefinitionsEditor";
			this.Size = new System.Drawing.Size(840, 416);
			this.Text = "SoundDefinitionsEditor";
			this.toolStrip1.ResumeLayout(false);
			this.toolStrip1.PerformLayout();
			this.ResumeLayout(false);
			this.PerformLayout();
		}

		private System.ComponentModel.IContainer components;
		private ListView wwisebankList;
		private ColumnHeader colKey;
		private ToolStrip toolStrip1;
		private ToolStripButton newButton;
		private ToolStripButton saveButton;
		private ToolStripButton saveAsButton;
		private ToolStripSeparator toolStripSeparator1;
		private ToolStripButton checkOutButton;
		private ToolStripSeparator toolStripSeparator2;
		private ToolStripLabel nameLabel;
		private ComboBox parentList;
		private Label label1;
		private SaveFileDialog saveAsDialog;
		private Label label2;
		private ComboBox masterList;
		private Label pleaseWaitLabel;
		private ColumnHeader colRalbetroBank;
	}
}
