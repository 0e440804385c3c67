/*
 * Shows resource-server jobs in a filterable, sortable list window and lets the user inspect,
 * rerun, copy and queue resources. Jobs arrive through AddItems, directly or via JobFinished and
 * RefreshList. Under lockObj it counts each job by status, skips jobs whose filter button is off,
 * builds rows into buffered lists and raises updateGui. AddItemsGui, on the UI thread, moves such
 * lists into the list view and activeItems and refreshes the counts on the filter buttons.
 * Selecting a row fills the detail pane with the job's ID, command line, cache state and colored
 * tool output. When the save-bounds option is on, window bounds are stored in the current user's
 * registry.
 */
#region

using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.Diagnostics.CodeAnalysis;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Forms;
using RENNOTIX.Tools.Base;
using RENNOTIX.Tools.G2Utility;
using Microsoft.Win32;

#endregion

// ReSharper disable LocalizableElement

namespace resourceserver
{
    internal partial class ErrorListView : G2Form
    {
        /// <summary>
        /// Written by OnResourceCountChanged, possibly from another thread, hence volatile; they
        /// hold the figures behind the "Pending n Processed n" label.
        /// </summary>
        private volatile int resourceRequestsPending;
        private volatile int resourceRequestsProcessed;

        /// <summary>
        /// Comparer that the list view uses for every Sort call; ColumnClick changes its column and
        /// order before sorting.
        /// </summary>
        private readonly ErrorListSorter sorter = new ErrorListSorter();
        /// <summary>
        /// Standard designer dispose: the components container owns the image list and timer, so it
        /// is disposed only on an explicit Dispose, not from a finalizer.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing && components != null)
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
            this.components = new System.ComponentModel.Container();
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(ErrorListView));
            this.listView1 = new System.Windows.Forms.ListView();
            this.colStarted = new System.Windows.Forms.ColumnHeader();
            this.colTime = new System.Windows.Forms.ColumnHeader();
            this.colSelfTime = new System.Windows.Forms.ColumnHeader();
            this.colResourceID = new System.Windows.Forms.ColumnHeader();
            this.colPlatform = new System.Windows.Forms.ColumnHeader();
            this.colType = new System.Windows.Forms.ColumnHeader();
            this.colPriority = new System.Windows.Forms.ColumnHeader();
            this.colOutput = new System.Windows.Forms.ColumnHeader();
            this.imageList1 = new System.Windows.Forms.ImageList(this.components);
            this.splitContainer1 = new System.Windows.Forms.SplitContainer();
            this.panel1 = new System.Windows.Forms.Panel();
            this.panel2 = new System.Windows.Forms.Panel();
            this.label5 = new System.Windows.Forms.Label();
            this.buttonCache = new System.Windows.Forms.Button();
            this.textBoxBuildResource = new System.Windows.Forms.TextBox();
            this.checkBox_FollowTail = new System.Windows.Forms.CheckBox();
            this.labelQueueSize = new System.Windows.Forms.Label();
            this.checkBoxDownloaded = new System.Windows.Forms.CheckBox();
            this.checkBoxDownloading = new System.Windows.Forms.CheckBox();
            this.checkBoxPacked = new System.Windows.Forms.CheckBox();
            this.checkBoxWarning = new System.Windows.Forms.CheckBox();
            this.checkBoxPending = new System.Windows.Forms.CheckBox();
            this.checkBoxFailed = new System.Windows.Forms.CheckBox();
            this.label1 = new System.Windows.Forms.Label();
            this.button1 = new System.Windows.Forms.Button();
            this.cmdLine = new System.Windows.Forms.TextBox();
            this.label4 = new System.Windows.Forms.Label();
            this.cacheStatus = new System.Windows.Forms.TextBox();
            this.label3 = new System.Windows.Forms.Label();
            this.resourceID = new System.Windows.Forms.TextBox();
            this.label2 = new System.Windows.Forms.Label();
            this.toolOutput = new System.Windows.Forms.RichTextBox();
            this.timer1 = new System.Windows.Forms.Timer(this.components);
            this.statusBar = new System.Windows.Forms.StatusStrip();
            this.toolStripStatusLabelLastMessage = new System.Windows.Forms.ToolStripStatusLabel();
            this.toolStripStatusLabelDataFolder = new System.Windows.Forms.ToolStripStatusLabel();
            ((System.ComponentModel.ISupportInitialize)(this.splitContainer1)).BeginInit();
            this.splitContainer1.Panel1.SuspendLayout();
            this.splitContainer1.Panel2.SuspendLayout();
            this.splitContainer1.SuspendLayout();
            this.panel1.SuspendLayout();
            this.panel2.SuspendLayout();
            this.statusBar.SuspendLayout();
            this.SuspendLayout();
            // 
            // listView1
            // 
            this.listView1.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
            | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.listView1.Columns.AddRange(new System.Windows.Forms.ColumnHeader[] {
            this.colStarted,
            this.colTime,
            this.colSelfTime,
            this.colResourceID,
            this.colPlatform,
            this.colType,
            this.colPriority,
            this.colOutput});
            this.listView1.FullRowSelect = true;
            this.listView1.GridLines = true;
            this.listView1.Location = new System.Drawing.Point(0, 37);
            this.listView1.Name = "listView1";
            this.listView1.Size = new System.Drawing.Size(1748, 415);
            this.listView1.SmallImageList = this.imageList1;
            this.listView1.TabIndex = 0;
            this.listView1.UseCompatibleStateImageBehavior = false;
            this.listView1.View = System.Windows.Forms.View.Details;
            this.listView1.ColumnClick += new System.Windows.Forms.ColumnClickEventHandler(this.listView1_ColumnClick);
            this.listView1.SelectedIndexChanged += new System.EventHandler(this.listView1_SelectedIndexChanged);
            this.listView1.DoubleClick += new System.EventHandler(this.listView1_DoubleClick);
            this.listView1.KeyDown += new System.Windows.Forms.KeyEventHandler(this.listView1_KeyDown);
            // 
            // colStarted
            // 
            this.colStarted.Text = "Started";
            this.colStarted.Width = 90;
            // 
            // colTime
            // 
            this.colTime.Text = "Time";
            this.colTime.TextAlign = System.Windows.Forms.HorizontalAlignment.Right;
            this.colTime.Width = 75;
            //
            // colSelfTime
            //
            this.colSelfTime.Text = "Self time";
            this.colSelfTime.TextAlign = System.Windows.Forms.HorizontalAlignment.Right;
            this.colSelfTime.Width = 75;
            // 
            // colResourceID
            // 
            this.colResourceID.Text = "Resource";
            this.colResourceID.Width = 269;
            // 
            // colPlatform
            // 
            this.colPlatform.Text = "Platform";
            // 
            // colType
            // 
            this.colType.Text = "Type";
            this.colType.Width = 96;
            //
            // colPriority
            //
            this.colPriority.Text = "Priority";
            // 
            // colOutput
            // 
            this.colOutput.Text = "Output";
            this.colOutput.Width = 433;
            // 
            // imageList1
            // 
            this.imageList1.ImageStream = ((System.Windows.Forms.ImageListStreamer)(resources.GetObject("imageList1.ImageStream")));
            this.imageList1.TransparentColor = System.Drawing.Color.White;
            this.imageList1.Images.SetKeyName(0, "status_failed.png");
            this.imageList1.Images.SetKeyName(1, "status_pending.png");
            this.imageList1.Images.SetKeyName(2, "status_succeded.png");
            this.imageList1.Images.SetKeyName(3, "status_succeded_msg.png");
            this.imageList1.Images.SetKeyName(4, "status_downloading.png");
            this.imageList1.Images.SetKeyName(5, "status_downloaded.png");
            // 
            // splitContainer1
            // 
            this.splitContainer1.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
            | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.splitContainer1.Location = new System.Drawing.Point(0, 0);
            this.splitContainer1.Name = "splitContainer1";
            this.splitContainer1.Orientation = System.Windows.Forms.Orientation.Horizontal;
            // 
            // splitContainer1.Panel1
            // 
            this.splitContainer1.Panel1.Controls.Add(this.panel1);
            // 
            // splitContainer1.Panel2
            // 
            this.splitContainer1.Panel2.BackColor = System.Drawing.Color.White;
            this.splitContainer1.Panel2.Controls.Add(this.button1);
            this.splitContainer1.Panel2.Controls.Add(this.cmdLine);
            this.splitContainer1.Panel2.Controls.Add(this.label4);
            this.splitContainer1.Panel2.Controls.Add(this.cacheStatus);
            this.splitContainer1.Panel2.Controls.Add(this.label3);
            this.splitContainer1.Panel2.Controls.Add(this.resourceID);
            this.splitContainer1.Panel2.Controls.Add(this.label2);
            this.splitContainer1.Panel2.Controls.Add(this.toolOutput);
            this.splitContainer1.Size = new System.Drawing.Size(1749, 699);
            this.splitContainer1.SplitterDistance = 452;
            this.splitContainer1.SplitterWidth = 5;
            this.splitContainer1.TabIndex = 1;
            // 
            // panel1
            // 
            this.panel1.Controls.Add(this.listView1);
            this.panel1.Controls.Add(this.panel2);
            this.panel1.Dock = System.Windows.Forms.DockStyle.Fill;
            this.panel1.Location = new System.Drawing.Point(0, 0);
            this.panel1.Name = "panel1";
            this.panel1.Size = new System.Drawing.Size(1749, 452);
            this.panel1.TabIndex = 1;
            // 
            // panel2
            // 
            this.panel2.AutoSizeMode = System.Windows.Forms.AutoSizeMode.GrowAndShrink;
            this.panel2.Controls.Add(this.label5);
            this.panel2.Controls.Add(this.buttonCache);
            this.panel2.Controls.Add(this.textBoxBuildResource);
            this.panel2.Controls.Add(this.checkBox_FollowTail);
            this.panel2.Controls.Add(this.labelQueueSize);
            this.panel2.Controls.Add(this.checkBoxDownloaded);
            this.panel2.Controls.Add(this.checkBoxDownloading);
            this.panel2.Controls.Add(this.checkBoxPacked);
            this.panel2.Controls.Add(this.checkBoxWarning);
            this.panel2.Controls.Add(this.checkBoxPending);
            this.panel2.Controls.Add(this.checkBoxFailed);
            this.panel2.Controls.Add(this.label1);
            this.panel2.Dock = System.Windows.Forms.DockStyle.Top;
            this.panel2.Location = new System.Drawing.Point(0, 0);
            this.panel2.Name = "panel2";
            this.panel2.Size = new System.Drawing.Size(1749, 37);
            this.panel2.TabIndex = 1;
            // 
            // label5
            // 
            this.label5.AutoSize = true;
            this.label5.Location = new System.Drawing.Point(1290, 10);
            this.label5.Name = "label5";
            this.label5.Size = new System.Drawing.Size(45, 15);
            this.label5.TabIndex = 16;
            this.label5.Text = "Cache:";
            // 
            // buttonCache
            // 
            this.buttonCache.ImageList = this.imageList1;
            this.buttonCache.Location = new System.Drawing.Point(1341, 4);
            this.buttonCache.Name = "buttonCache";
            this.buttonCache.Size = new System.Drawing.Size(37, 27);
            this.buttonCache.TabIndex = 15;
            this.buttonCache.UseVisualStyleBackColor = true;
            this.buttonCache.Click += new System.EventHandler(this.buttonCache_Click);
            // 
            // textBoxBuildResource
            // 
            this.textBoxBuildResource.AllowDrop = true;
            this.textBoxBuildResource.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.textBoxBuildResource.Location = new System.Drawing.Point(1384, 8);
            this.textBoxBuildResource.Name = "textBoxBuildResource";
            this.textBoxBuildResource.Size = new System.Drawing.Size(361, 21);
            this.textBoxBuildResource.TabIndex = 13;
            this.textBoxBuildResource.DragDrop += new System.Windows.Forms.DragEventHandler(this.textBoxBuildResource_DragDrop);
            this.textBoxBuildResource.DragEnter += new System.Windows.Forms.DragEventHandler(this.textBoxBuildResource_DragEnter);
            this.textBoxBuildResource.PreviewKeyDown += new System.Windows.Forms.PreviewKeyDownEventHandler(this.textBoxBuildResource_PreviewKeyDown);
            // 
            // checkBox_FollowTail
            // 
            this.checkBox_FollowTail.AutoSize = true;
            this.checkBox_FollowTail.Location = new System.Drawing.Point(886, 9);
            this.checkBox_FollowTail.Name = "checkBox_FollowTail";
            this.checkBox_FollowTail.Size = new System.Drawing.Size(81, 19);
            this.checkBox_FollowTail.TabIndex = 12;
            this.checkBox_FollowTail.Text = "Follow tail";
            this.checkBox_FollowTail.UseVisualStyleBackColor = true;
            this.checkBox_FollowTail.CheckedChanged += new System.EventHandler(this.checkBox_FollowTail_CheckedChanged);
            // 
            // labelQueueSize
            // 
            this.labelQueueSize.Font = new System.Drawing.Font("Lucida Console", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.labelQueueSize.Location = new System.Drawing.Point(973, 13);
            this.labelQueueSize.Name = "labelQueueSize";
            this.labelQueueSize.Size = new System.Drawing.Size(311, 13);
            this.labelQueueSize.TabIndex = 11;
            this.labelQueueSize.Text = "Pending 0 Processed 0";
            this.labelQueueSize.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            // 
            // checkBoxDownloaded
            // 
            this.checkBoxDownloaded.Appearance = System.Windows.Forms.Appearance.Button;
            this.checkBoxDownloaded.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.checkBoxDownloaded.ImageAlign = System.Drawing.ContentAlignment.MiddleLeft;
            this.checkBoxDownloaded.ImageIndex = 5;
            this.checkBoxDownloaded.ImageList = this.imageList1;
            this.checkBoxDownloaded.Location = new System.Drawing.Point(740, 5);
            this.checkBoxDownloaded.Name = "checkBoxDownloaded";
            this.checkBoxDownloaded.Size = new System.Drawing.Size(140, 27);
            this.checkBoxDownloaded.TabIndex = 10;
            this.checkBoxDownloaded.Text = "Downloaded (0)";
            this.checkBoxDownloaded.TextImageRelation = System.Windows.Forms.TextImageRelation.ImageBeforeText;
            this.checkBoxDownloaded.UseVisualStyleBackColor = true;
            this.checkBoxDownloaded.CheckedChanged += new System.EventHandler(this.checkDownloaded_CheckedChanged);
            // 
            // checkBoxDownloading
            // 
            this.checkBoxDownloading.Appearance = System.Windows.Forms.Appearance.Button;
            this.checkBoxDownloading.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.checkBoxDownloading.ImageAlign = System.Drawing.ContentAlignment.MiddleLeft;
            this.checkBoxDownloading.ImageIndex = 4;
            this.checkBoxDownloading.ImageList = this.imageList1;
            this.checkBoxDownloading.Location = new System.Drawing.Point(600, 5);
            this.checkBoxDownloading.Name = "checkBoxDownloading";
            this.checkBoxDownloading.Size = new System.Drawing.Size(140, 27);
            this.checkBoxDownloading.TabIndex = 9;
            this.checkBoxDownloading.Text = "Downloading (0)";
            this.checkBoxDownloading.TextImageRelation = System.Windows.Forms.TextImageRelation.ImageBeforeText;
            this.checkBoxDownloading.UseVisualStyleBackColor = true;
            this.checkBoxDownloading.CheckedChanged += new System.EventHandler(this.checkBoxDownloading_CheckedChanged);
            // 
            // checkBoxPacked
            // 
            this.checkBoxPacked.Appearance = System.Windows.Forms.Appearance.Button;
            this.checkBoxPacked.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.checkBoxPacked.ImageAlign = System.Drawing.ContentAlignment.MiddleLeft;
            this.checkBoxPacked.ImageIndex = 2;
            this.checkBoxPacked.ImageList = this.imageList1;
            this.checkBoxPacked.Location = new System.Drawing.Point(460, 5);
            this.checkBoxPacked.Name = "checkBoxPacked";
            this.checkBoxPacked.Size = new System.Drawing.Size(140, 27);
            this.checkBoxPacked.TabIndex = 8;
            this.checkBoxPacked.Text = "Packed (0)";
            this.checkBoxPacked.TextImageRelation = System.Windows.Forms.TextImageRelation.ImageBeforeText;
            this.checkBoxPacked.UseVisualStyleBackColor = true;
            this.checkBoxPacked.CheckedChanged += new System.EventHandler(this.checkBoxPacked_CheckedChanged);
            // 
            // checkBoxWarning
            // 
            this.checkBoxWarning.Appearance = System.Windows.Forms.Appearance.Button;
            this.checkBoxWarning.Checked = true;
            this.checkBoxWarning.CheckState = System.Windows.Forms.CheckState.Checked;
            this.checkBoxWarning.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.checkBoxWarning.ImageAlign = System.Drawing.ContentAlignment.MiddleLeft;
            this.checkBoxWarning.ImageIndex = 3;
            this.checkBoxWarning.ImageList = this.imageList1;
            this.checkBoxWarning.Location = new System.Drawing.Point(320, 5);
            this.checkBoxWarning.Name = "checkBoxWarning";
            this.checkBoxWarning.Size = new System.Drawing.Size(140, 27);
            this.checkBoxWarning.TabIndex = 7;
            this.checkBoxWarning.Text = "Warning (0)";
            this.checkBoxWarning.TextImageRelation = System.Windows.Forms.TextImageRelation.ImageBeforeText;
            this.checkBoxWarning.UseVisualStyleBackColor = true;
            this.checkBoxWarning.CheckedChanged += new System.EventHandler(this.checkBoxWarning_CheckedChanged);
            // 
            // checkBoxPending
            // 
            this.checkBoxPending.Appearance = System.Windows.Forms.Appearance.Button;
            this.checkBoxPending.Checked = true;
            this.checkBoxPending.CheckState = System.Windows.Forms.CheckState.Checked;
            this.checkBoxPending.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.checkBoxPending.ImageAlign = System.Drawing.ContentAlignment.MiddleLeft;
            this.checkBoxPending.ImageIndex = 1;
            this.checkBoxPending.ImageList = this.imageList1;
            this.checkBoxPending.Location = new System.Drawing.Point(180, 5);
            this.checkBoxPending.Name = "checkBoxPending";
            this.checkBoxPending.Size = new System.Drawing.Size(140, 27);
            this.checkBoxPending.TabIndex = 6;
            this.checkBoxPending.Text = "Pending (0)";
            this.checkBoxPending.TextImageRelation = System.Windows.Forms.TextImageRelation.ImageBeforeText;
            this.checkBoxPending.UseVisualStyleBackColor = true;
            this.checkBoxPending.CheckedChanged += new System.EventHandler(this.checkBoxPending_CheckedChanged);
            // 
            // checkBoxFailed
            // 
            this.checkBoxFailed.Appearance = System.Windows.Forms.Appearance.Button;
            this.checkBoxFailed.Checked = true;
            this.checkBoxFailed.CheckState = System.Windows.Forms.CheckState.Checked;
            this.checkBoxFailed.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.checkBoxFailed.ImageAlign = System.Drawing.ContentAlignment.MiddleLeft;
            this.checkBoxFailed.ImageIndex = 0;
            this.checkBoxFailed.ImageList = this.imageList1;
            this.checkBoxFailed.Location = new System.Drawing.Point(40, 5);
            this.checkBoxFailed.Name = "checkBoxFailed";
            this.checkBoxFailed.Size = new System.Drawing.Size(140, 27);
            this.checkBoxFailed.TabIndex = 5;
            this.checkBoxFailed.Text = "Failed (0)";
            this.checkBoxFailed.TextImageRelation = System.Windows.Forms.TextImageRelation.ImageBeforeText;
            this.checkBoxFailed.UseVisualStyleBackColor = true;
            this.checkBoxFailed.CheckedChanged += new System.EventHandler(this.checkBoxFailed_CheckedChanged);
            // 
            // label1
            // 
            this.label1.AutoSize = true;
            this.label1.Location = new System.Drawing.Point(3, 8);
            this.label1.Name = "label1";
            this.label1.Size = new System.Drawing.Size(37, 15);
            this.label1.TabIndex = 4;
            this.label1.Text = "Filter:";
            // 
            // button1
            // 
            this.button1.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            this.button1.Location = new System.Drawing.Point(1645, 40);
            this.button1.Name = "button1";
            this.button1.Size = new System.Drawing.Size(90, 27);
            this.button1.TabIndex = 8;
            this.button1.Text = "Run & Break";
            this.button1.UseMnemonic = false;
            this.button1.UseVisualStyleBackColor = true;
            this.button1.Click += new System.EventHandler(this.button1_Click);
            // 
            // cmdLine
            // 
            this.cmdLine.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.cmdLine.BackColor = System.Drawing.Color.WhiteSmoke;
            this.cmdLine.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            this.cmdLine.Location = new System.Drawing.Point(104, 43);
            this.cmdLine.Name = "cmdLine";
            this.cmdLine.ReadOnly = true;
            this.cmdLine.ScrollBars = System.Windows.Forms.ScrollBars.Vertical;
            this.cmdLine.Size = new System.Drawing.Size(1534, 21);
            this.cmdLine.TabIndex = 7;
            // 
            // label4
            // 
            this.label4.AutoSize = true;
            this.label4.Location = new System.Drawing.Point(10, 45);
            this.label4.Name = "label4";
            this.label4.Size = new System.Drawing.Size(65, 15);
            this.label4.TabIndex = 6;
            this.label4.Text = "Command";
            // 
            // cacheStatus
            // 
            this.cacheStatus.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            this.cacheStatus.BackColor = System.Drawing.Color.WhiteSmoke;
            this.cacheStatus.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            this.cacheStatus.Location = new System.Drawing.Point(1504, 9);
            this.cacheStatus.Name = "cacheStatus";
            this.cacheStatus.ReadOnly = true;
            this.cacheStatus.ScrollBars = System.Windows.Forms.ScrollBars.Vertical;
            this.cacheStatus.Size = new System.Drawing.Size(231, 21);
            this.cacheStatus.TabIndex = 5;
            // 
            // label3
            // 
            this.label3.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            this.label3.AutoSize = true;
            this.label3.Location = new System.Drawing.Point(1416, 13);
            this.label3.Name = "label3";
            this.label3.Size = new System.Drawing.Size(77, 15);
            this.label3.TabIndex = 4;
            this.label3.Text = "Cache status";
            // 
            // resourceID
            // 
            this.resourceID.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.resourceID.BackColor = System.Drawing.Color.WhiteSmoke;
            this.resourceID.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            this.resourceID.Location = new System.Drawing.Point(104, 9);
            this.resourceID.Name = "resourceID";
            this.resourceID.ReadOnly = true;
            this.resourceID.ScrollBars = System.Windows.Forms.ScrollBars.Vertical;
            this.resourceID.Size = new System.Drawing.Size(1305, 21);
            this.resourceID.TabIndex = 3;
            // 
            // label2
            // 
            this.label2.AutoSize = true;
            this.label2.Location = new System.Drawing.Point(10, 13);
            this.label2.Name = "label2";
            this.label2.Size = new System.Drawing.Size(75, 15);
            this.label2.TabIndex = 2;
            this.label2.Text = "Resource ID";
            // 
            // toolOutput
            // 
            this.toolOutput.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
            | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.toolOutput.BackColor = System.Drawing.Color.WhiteSmoke;
            this.toolOutput.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            this.toolOutput.Location = new System.Drawing.Point(14, 76);
            this.toolOutput.Name = "toolOutput";
            this.toolOutput.ReadOnly = true;
            this.toolOutput.ScrollBars = System.Windows.Forms.RichTextBoxScrollBars.Vertical;
            this.toolOutput.Size = new System.Drawing.Size(1720, 149);
            this.toolOutput.TabIndex = 0;
            this.toolOutput.Text = "";
            // 
            // timer1
            // 
            this.timer1.Enabled = true;
            this.timer1.Tick += new System.EventHandler(this.OnTimer1Tick);
            //
            // statusBar
            //
            this.statusBar.Items.AddRange(new ToolStripStatusLabel[] { this.toolStripStatusLabelLastMessage, this.toolStripStatusLabelDataFolder });
            this.statusBar.Location = new System.Drawing.Point(0, 706);
            this.statusBar.Name = "statusBar";
            this.statusBar.Padding = new System.Windows.Forms.Padding(1, 0, 16, 0);
            this.statusBar.Size = new System.Drawing.Size(1749, 22);
            this.statusBar.TabIndex = 9;
            this.statusBar.Text = "statusStrip1";
            //
            // toolStripStatusLabelLastMessage
            //
            this.toolStripStatusLabelLastMessage.Name = "toolStripStatusLabelLastMessage";
            this.toolStripStatusLabelLastMessage.Size = new System.Drawing.Size(1668, 17);
            this.toolStripStatusLabelLastMessage.Spring = true;
            this.toolStripStatusLabelLastMessage.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            //
            // toolStripStatusLabelDataFolder
            //
            this.toolStripStatusLabelDataFolder.DoubleClickEnabled = true;
            this.toolStripStatusLabelDataFolder.Name = "toolStripStatusLabelDataFolder";
            this.toolStripStatusLabelDataFolder.Size = new System.Drawing.Size(64, 17);
            this.toolStripStatusLabelDataFolder.Text = "DataFolder";
            this.toolStripStatusLabelDataFolder.Click += new System.EventHandler(this.toolStripStatusLabelDataFolder_Click);
            // 
            // ErrorListView
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(7F, 15F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(1749, 728);
            this.Controls.Add(this.statusBar);
            this.Controls.Add(this.splitContainer1);
            this.Font = new System.Drawing.Font("Microsoft Sans Serif", 9F);
            this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
            this.Name = "ErrorListView";
            this.Text = "Resource Server";
            this.splitContainer1.Panel1.ResumeLayout(false);
            this.splitContainer1.Panel2.ResumeLayout(false);
            this.splitContainer1.Panel2.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.splitContainer1)).EndInit();
            this.splitContainer1.ResumeLayout(false);
            this.panel1.ResumeLayout(false);
            this.panel2.ResumeLayout(false);
            this.panel2.PerformLayout();
            this.statusBar.ResumeLayout(false);
            this.statusBar.PerformLayout();
            this.ResumeLayout(false);
            this.PerformLayout();

        }

        private System.ComponentModel.IContainer components;
        private System.Windows.Forms.ListView listView1;
        private System.Windows.Forms.ColumnHeader colResourceID;
        private System.Windows.Forms.ColumnHeader colStarted;
        private System.Windows.Forms.ColumnHeader colOutput;
        private System.Windows.Forms.ColumnHeader colPlatform;
        private System.Windows.Forms.ColumnHeader colType;
        private System.Windows.Forms.SplitContainer splitContainer1;
        private System.Windows.Forms.Label label2;
        private System.Windows.Forms.RichTextBox toolOutput;
        private System.Windows.Forms.TextBox cmdLine;
        private System.Windows.Forms.Label label4;
        private System.Windows.Forms.TextBox cacheStatus;
        private System.Windows.Forms.Label label3;
        private System.Windows.Forms.TextBox resourceID;
        private System.Windows.Forms.Button button1;
        /// <summary>
        /// Image indices 0 to 5 are relied on by GetImageIndex, UpdateCacheInfo and the filter
        /// buttons' ImageIndex, so the order of the keys set below must not change.
        /// </summary>
        private System.Windows.Forms.ImageList imageList1;
        private System.Windows.Forms.ColumnHeader colTime;
        private System.Windows.Forms.Timer timer1;
        private System.Windows.Forms.Panel panel1;
        private System.Windows.Forms.Panel panel2;
        private System.Windows.Forms.Label label1;
        private System.Windows.Forms.CheckBox checkBoxPacked;
        private System.Windows.Forms.CheckBox checkBoxWarning;
        private System.Windows.Forms.CheckBox checkBoxPending;
        private System.Windows.Forms.CheckBox checkBoxFailed;
        private System.Windows.Forms.ColumnHeader colSelfTime;
        private System.Windows.Forms.CheckBox checkBoxDownloading;
        private System.Windows.Forms.CheckBox checkBoxDownloaded;
        private System.Windows.Forms.CheckBox checkBox_FollowTail;
        private System.Windows.Forms.TextBox textBoxBuildResource;
        private System.Windows.Forms.ColumnHeader colPriority;
        private System.Windows.Forms.Label labelQueueSize;
        private System.Windows.Forms.StatusStrip statusBar;
        public System.Windows.Forms.ToolStripStatusLabel toolStripStatusLabelDataFolder;
        public System.Windows.Forms.ToolStripStatusLabel toolStripStatusLabelLastMessage;
        private System.Windows.Forms.Label label5;
        private System.Windows.Forms.Button buttonCache;

        #endregion

        /// <summary>
        /// Rows now in the list view whose job was Pending or Downloading when the row was built;
        /// emptied together with the list view when AddItemsGui clears.
        /// </summary>
        private readonly List<ListViewItem> activeItems = new List<ListViewItem>();
        /// <summary>
        /// Guards the six counters, the two buffered row lists and the flags set in AddItems, which
        /// may be called from threads other than the UI thread.
        /// </summary>
        private readonly object lockObj = new object();

        /// <summary>
        /// Shared job list; RefreshList locks the list object itself while copying it, so writers
        /// elsewhere need to lock the same object.
        /// </summary>
        public List<UpdateJobInfo> jobs;
        /// <summary>
        /// Per-status totals counted whether or not the job's filter button is checked, so the
        /// button captions show all jobs and not only the visible ones.
        /// </summary>
        private int numFailed;
        private int numPending;
        private int numWarning;
        private int numPacked;
        private int numDownloading;
        private int numDownloaded;

        /// <summary>
        /// Rows built by AddItems and waiting to be handed to AddItemsGui; newItemsActive holds the
        /// subset whose job is Pending or Downloading.
        /// </summary>
        private List<ListViewItem> newItems = new List<ListViewItem>();
        private List<ListViewItem> newItemsActive = new List<ListViewItem>();
        /// <summary>
        /// While true, a change of selection is treated as the user's and turns follow-tail off.
        /// </summary>
        private bool userEvent = true;

        private ResourceServer server;
        /// <summary>
        /// Set by SetOptions; when true every move or resize writes the bounds to the registry.
        /// </summary>
        private bool saveBounds;
        /// <summary>
        /// Raised by AddItems after buffering rows, to show that the buffered lists have something
        /// for the GUI.
        /// </summary>
        private bool updateGui;
        /// <summary>
        /// Records that the last buffered batch replaced everything, so the list view should be
        /// cleared before the rows are added.
        /// </summary>
        private bool newClearPrevious;

        private readonly Gui gui;


        public ErrorListView(ResourceServer server, Gui gui, List<UpdateJobInfo> jobs)
        {
            this.server = server;
            this.gui = gui;
            this.jobs = jobs;
            // These styles, together with the list view's DoubleBuffered set below, reduce flicker
            // while many rows are added.
            SetStyle(ControlStyles.DoubleBuffer, true);
            SetStyle(ControlStyles.AllPaintingInWmPaint, true);
            SetStyle(ControlStyles.UserPaint, true);
            SetStyle(ControlStyles.ResizeRedraw, true);
            InitializeComponent();
            // Assigned after InitializeComponent because listView1 does not exist until then.
            listView1.ListViewItemSorter = sorter;

            // Enable the non-public DoubleBuffered property of the list view.
            System.Reflection.PropertyInfo propertyInfo = typeof(ListView).GetProperty("DoubleBuffered", System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic);
            // DoubleBuffered is protected on ListView, so it can only be reached by reflection.
            propertyInfo.SetValue(listView1, true, null);
        }

        protected override void OnFormClosed(FormClosedEventArgs e)
        {
            // Tells the owning Gui first, before the base raises FormClosed.
            gui.ErrorListClosed();
            base.OnFormClosed(e);
        }

        /// <summary>
        /// Builds list rows for jobInfos without touching the list view. When clearPrevious is true
        /// the buffers and counters restart, so the batch replaces all earlier rows. Each job is
        /// counted under its status and then dropped if that status's filter button is off.
        /// Succeeded jobs count as Warning when they carry a status message, otherwise as Packed. A
        /// status that none of the branches match is counted nowhere and always listed.
        /// </summary>
        public void AddItems(IEnumerable<UpdateJobInfo> jobInfos, bool clearPrevious)
        {
            lock (lockObj)
            {
                if (clearPrevious)
                {
                    // New lists are made rather than cleared, so a reference already taken to the
                    // old lists keeps its rows.
                    newItems = new List<ListViewItem>();
                    newItemsActive = new List<ListViewItem>();
                    newClearPrevious = true;
                }
                if (clearPrevious)
                {
                    numFailed = 0;
                    numPending = 0;
                    numWarning = 0;
                    numPacked = 0;
                    numDownloading = 0;
                    numDownloaded = 0;
                }
                foreach (var jobInfo in jobInfos)
                {
                    if (jobInfo.Status == JobStatus.Failed)
                    {
                        numFailed++;
                        if (!checkBoxFailed.Checked)
                        {
                            continue;
                        }
                    }
                    else if (jobInfo.Status == JobStatus.Pending)
                    {
                        numPending++;
                        if (!checkBoxPending.Checked)
                        {
                            continue;
                        }
                    }
                    else if (jobInfo.Status == JobStatus.Succeeded)
                    {
                        if (!string.IsNullOrEmpty(jobInfo.StatusMessage))
                        {
                            numWarning++;
                            if (!checkBoxWarning.Checked)
                            {
                                continue;
                            }
                        }
                        else
                        {
                            numPacked++;
                            if (!checkBoxPacked.Checked)
                            {
                                continue;
                            }
                        }
                    }
                    else if (jobInfo.Status == JobStatus.Downloading)
                    {
                        numDownloading++;
                        if (!checkBoxDownloading.Checked)
                        {
                            continue;
                        }
                    }
                    else if (jobInfo.Status == JobStatus.Downloaded)
                    {
                        numDownloaded++;
                        if (!checkBoxDownloaded.Checked)
                        {
                            continue;
                        }
                    }

                    int imageIndex;
                    string time;
                    string selfTime;
                    GetImageIndexAndTime(jobInfo, out imageIndex, out time, out selfTime);
                    // The first column is the start time of day, e.g. 14:03:07.25; Tag keeps the
                    // job so selection, double-click and copy can get back to it.
                    var item = new ListViewItem(jobInfo.Started.ToString("HH:mm:ss.ff"), imageIndex)
                               {
                                   Tag = jobInfo
                               };

                    // Sub-items must follow the column order Time, Self time, Resource, Platform,
                    // Type, Priority, Output, because the sorter and OnResize index columns by
                    // position.
                    item.SubItems.Add(time);
                    item.SubItems.Add(selfTime);
                    item.SubItems.Add(jobInfo.GetResourceName());
                    item.SubItems.Add(jobInfo.ID.PlatformFromExtension);
                    item.SubItems.Add(jobInfo.ID.PlatformNeutralExtension);
                    item.SubItems.Add(jobInfo.Priority.ToString());
                    item.SubItems.Add(jobInfo.StatusMessage);
                    newItems.Add(item);

                    // Only jobs that are still in progress go to the active list; finished jobs
                    // are added as ordinary rows.
                    if (jobInfo.Status == JobStatus.Pending || jobInfo.Status == JobStatus.Downloading)
                    {
                        newItemsActive.Add(item);
                    }
                }
                updateGui = true;
            }
        }

        /// <summary>
        /// Must run on the UI thread, as the assert checks. BeginUpdate/EndUpdate wrap the bulk add
        /// so the control redraws once. After adding, follow-tail scrolls to the last row and the
        /// button captions are refreshed from the counters.
        /// </summary>
        private void AddItemsGui(List<ListViewItem> items, IEnumerable<ListViewItem> itemsActive, bool clearPrevious)
        {
            G2Debug.Assert(!InvokeRequired);
            listView1.BeginUpdate();
            if (clearPrevious)
            {
                listView1.Items.Clear();
                activeItems.Clear();
            }
            listView1.Items.AddRange(items.ToArray());
            listView1.EndUpdate();
            activeItems.AddRange(itemsActive);

            int count = listView1.Items.Count;
            if (count > 0 && checkBox_FollowTail.Checked )
            {
                var item = listView1.Items[count - 1];
                item.EnsureVisible();
            }
            SetFilterText();
        }

        /// <summary>
        /// Moves a finished job out of the counter for the status it started in, then re-adds it
        /// through AddItems, which counts it under its current status and appends a new row. A job
        /// that started Downloading decrements numDownloading; any other start status is expected
        /// to be Pending.
        /// </summary>
        public void JobFinished(UpdateJobInfo jobInfo)
        {
            lock (this.lockObj)
            {
                if (jobInfo.InitialStatus == JobStatus.Downloading)
                {
                    this.numDownloading--;
                }
                else
                {
                    G2Debug.Assert(jobInfo.InitialStatus == JobStatus.Pending);
                    this.numPending--;
                }
            }

            // Called outside the lock above because AddItems takes lockObj itself.
            AddItems(new List<UpdateJobInfo> { jobInfo }, false);
        }

        /// <summary>
        /// Shows the cache connection on buttonCache using the status images: Connected uses index
        /// 2 (succeeded), InTransition 1 (pending), Disconnected and any other state 0 (failed).
        /// </summary>
        private void UpdateCacheInfo()
        {
            int imageIndex = 0;
            switch (server.CacheConnectionState)
            {
                case ResourceServer.ECacheConnectionState.Connected:
                    imageIndex = 2;
                    break;
                case ResourceServer.ECacheConnectionState.Disconnected:
                    imageIndex = 0;
                    break;
                case ResourceServer.ECacheConnectionState.InTransition:
                    imageIndex = 1;
                    break;
            }
            buttonCache.ImageIndex = imageIndex;
        }

        protected override void OnShown(EventArgs e)
        {
            listView1.Focus();
            BringToFront();
            // Options are applied once the window is shown, so restored registry bounds override
            // the designer size.
            SetOptions(ResourceServer.Instance.OptionSaveBounds, ResourceServer.Instance.OptionFollowTail);
            base.OnShown(e);
        }

        /// <summary>
        /// A user selection switches follow-tail off so new rows don't scroll away from the row
        /// being read. With no selection the detail pane is emptied and Run &amp; Break disabled;
        /// otherwise the pane shows the first selected job, and the button is enabled only when the
        /// job has a command line.
        /// </summary>
        private void listView1_SelectedIndexChanged(object sender, EventArgs e)
        {
            if (userEvent)
            {
                checkBox_FollowTail.Checked = false;
            }
            if (listView1.SelectedItems.Count < 1)
            {
                button1.Enabled = false;
                resourceID.Text = "";
                cmdLine.Text = "";
                cacheStatus.Text = "";
                toolOutput.Text = "";
                return;
            }
            UpdateJobInfo jobInfo = (UpdateJobInfo) listView1.SelectedItems[0].Tag;
            resourceID.Text = jobInfo.ID.ToString();
            cmdLine.Text = jobInfo.CommandLine;
            button1.Enabled = !string.IsNullOrEmpty(cmdLine.Text);
            cacheStatus.Text = jobInfo.CacheState.ToString();
            toolOutput.Lines = new List<string>(jobInfo.GetOutputLines()).ToArray();
            SetLinesColorBasedOnContent(toolOutput);

        }

        /// <summary>
        /// Colors each line of the box by content: a line containing "error" in any case is red,
        /// else one containing "warning" goldenrod, else black; error wins when both appear. start
        /// follows each line's character offset, adding 1 per line for the newline between lines,
        /// e.g. lines "ab" and "error" start at 0 and 3.
        /// </summary>
        private void SetLinesColorBasedOnContent(RichTextBox richTextBox)
        {
            int start = 0;
            int length = 0;
            foreach (string line in richTextBox.Lines)
            {
                start = length;
                length += line.Length + 1;

                bool containsError = line.IndexOf("error", StringComparison.OrdinalIgnoreCase) >= 0;
                bool containsWarning = line.IndexOf("warning", StringComparison.OrdinalIgnoreCase) >= 0;
                Color color;
                if (containsError)
                {
                    color = Color.Red;
                }
                else if (containsWarning)
                {
                    color = Color.Goldenrod;
                }
                else
                {
                    color = Color.Black;
                }

                richTextBox.Select(start, length);
                richTextBox.SelectionColor = color;
            }
        }

        /// <summary>
        /// Writes the bounds only when they look like a real on-screen window; positions outside
        /// ±10000, such as the far-off coordinates Windows gives a minimized window, and sizes of 0
        /// or 5000 and above are skipped.
        /// </summary>
        protected void SaveBounds()
        {
            if (Bounds.X > -10000 && Bounds.X < 10000 &&
                Bounds.Y > -10000 && Bounds.Y < 10000 &&
                Bounds.Width > 0 && Bounds.Width < 5000 &&
                Bounds.Height > 0 && Bounds.Height < 5000)
            {
                var key = Registry.CurrentUser.CreateSubKey("Software\\Example Studio\\G2\\ResourceServer\\ErrorLogBounds");
                if (key == null)
                {
                    return;
                }
                key.SetValue("X", Bounds.X);
                key.SetValue("Y", Bounds.Y);
                key.SetValue("W", Bounds.Width);
                key.SetValue("H", Bounds.Height);
                key.Flush();
            }
        }


        protected override void OnLocationChanged(EventArgs e)
        {
            base.OnLocationChanged(e);
            if (saveBounds)
            {
                SaveBounds();
            }
        }

        /// <summary>
        /// Stretches the Output column to fill what the other seven columns leave. Example: if
        /// those columns total 700 and the list is 1000 wide, Output gets 1000 - 706 = 294; the
        /// extra 6 is a fixed margin.
        /// </summary>
        protected override void OnResize(EventArgs e)
        {
            base.OnResize(e);

            listView1.BeginUpdate();
            int width = 6;
            for (int i = 0; i < 7; i++)
            {
                width += listView1.Columns[i].Width;
            }
            listView1.Columns[7].Width = listView1.Width - width;
            listView1.EndUpdate();

            if (saveBounds)
            {
                SaveBounds();
            }
        }

        /// <summary>
        /// Restarts the selected job's command with a break flag. The text is split at the first
        /// space: "tool.exe -in a.dat" runs tool.exe with "-ao BreakOnStartup true -in a.dat". With
        /// no space the whole text is the executable and no arguments, not even the flag, are
        /// passed.
        /// </summary>
        private void button1_Click(object sender, EventArgs e)
        {
            if (string.IsNullOrEmpty(cmdLine.Text))
            {
                return;
            }
            string exe = cmdLine.Text;
            int firstSpace = cmdLine.Text.IndexOf(' ');
            string args = string.Empty;
            if (firstSpace != -1)
            {
                exe = cmdLine.Text.Substring(0, firstSpace);
                args = "-ao BreakOnStartup true " + cmdLine.Text.Substring(firstSpace + 1);
            }
            try
            {
                Process.Start(exe, args);
            }
            catch (Win32Exception exception)
            {
                // You can get here if a shortcut is selected
                MessageBox.Show(this, exception.Message, "Error on run and break", MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
            catch (FileNotFoundException exception)
            {
                MessageBox.Show(this, exception.Message, "Error on run and break", MessageBoxButtons.OK, MessageBoxIcon.Error);
            }

        }

        /// <summary>
        /// Empties only the list view; counters, buffers and activeItems are left as they are.
        /// </summary>
        internal void ClearAll()
        {
            listView1.Items.Clear();
        }

        /// <summary>
        /// Every click flips the order, even when switching to a different column, then re-sorts
        /// with the shared sorter.
        /// </summary>
        private void listView1_ColumnClick(object sender, ColumnClickEventArgs e)
        {
            sorter.SortOnColumn = e.Column;
            sorter.Order = sorter.Order == SortOrder.Ascending ? SortOrder.Descending : SortOrder.Ascending;
            listView1.Sort();
        }
        private static void GetImageIndexAndTime(UpdateJobInfo jobInfo, out int imageIndex, out string time, out string selfTime)
        {
            imageIndex = GetImageIndex(jobInfo);
            time = TimeSpanToString(jobInfo.Time);
            selfTime = jobInfo.SelfTime.HasValue ? TimeSpanToString(jobInfo.SelfTime.Value) : "";
        }

        /// <summary>
        /// Maps a job to its status image: Failed 0, Pending 1, Downloading 4, Downloaded 5, and
        /// Succeeded or any other status 2. Downloaded and those others use 3 instead when the job
        /// has a status message.
        /// </summary>
        private static int GetImageIndex(UpdateJobInfo jobInfo)
        {
            switch (jobInfo.Status)
            {
                case JobStatus.Pending:
                    return 1;
                case JobStatus.Downloading:
                    return 4;
                case JobStatus.Downloaded:
                    return !string.IsNullOrEmpty(jobInfo.StatusMessage) ? 3 : 5;
                case JobStatus.Failed:
                    return 0;
                default:
                    return !string.IsNullOrEmpty(jobInfo.StatusMessage) ? 3 : 2;
            }
        }

        /// <summary>
        /// Under a minute shows seconds, e.g. 12.3 s gives "12.30s"; otherwise whole minutes plus
        /// the rest, e.g. 75.5 s gives minutes 1 and "1m 15.50s".
        /// </summary>
        private static string TimeSpanToString(TimeSpan timeSpan)
        {
            // Until 1 minute, show the time with seconds and ms, else show the time in minutes, seconds and ms
            if (timeSpan.TotalSeconds < 60)
            {
                return string.Format("{0:0.00}s", timeSpan.TotalSeconds);
            }
            int minutes = (int) (timeSpan.TotalSeconds)/60;
            return string.Format("{0:0}m {1:00.00}s", minutes, (timeSpan.TotalSeconds - minutes*60) % 60);
        }

        private void checkBoxFailed_CheckedChanged(object sender, EventArgs e)
        {
            RefreshList();
        }

        private void checkBoxPending_CheckedChanged(object sender, EventArgs e)
        {
            RefreshList();
        }


        private void checkBoxWarning_CheckedChanged(object sender, EventArgs e)
        {
            RefreshList();
        }

        private void checkBoxPacked_CheckedChanged(object sender, EventArgs e)
        {
            RefreshList();
        }

        private void checkBoxDownloading_CheckedChanged(object sender, EventArgs e)
        {
            RefreshList();
        }

        private void checkDownloaded_CheckedChanged(object sender, EventArgs e)
        {
            RefreshList();
        }

        /// <summary>
        /// Rebuilds the list from a snapshot of jobs taken under its lock, so AddItems runs without
        /// holding that lock; clearPrevious true makes the counters start again from zero.
        /// </summary>
        public void RefreshList()
        {
            var r = new List<UpdateJobInfo>();
            lock (jobs)
            {
                r.AddRange(jobs);
            }
            this.AddItems(r, true);
        }

        /// <summary>
        /// Can be called from any thread; off the UI thread it reposts itself with BeginInvoke and
        /// returns at once. The counters are read under lockObj so the six captions reflect one
        /// consistent state.
        /// </summary>
        public void SetFilterText()
        {
            if (InvokeRequired)
            {
                BeginInvoke(new MethodInvoker(SetFilterText));
                return;
            }
            lock (lockObj)
            {
                checkBoxFailed.Text = "Failed (" + numFailed + ")";
                checkBoxPending.Text = "Pending (" + numPending + ")";
                checkBoxWarning.Text = "Warning (" + numWarning + ")";
                checkBoxPacked.Text = "Packed (" + numPacked + ")";
                checkBoxDownloading.Text = "Downloading (" + numDownloading + ")";
                checkBoxDownloaded.Text = "Downloaded (" + numDownloaded + ")";
            }
        }

        /// <summary>
        /// Stores pending as received minus processed, e.g. 10 received and 7 processed gives 3
        /// pending.
        /// </summary>
        public void OnResourceCountChanged(int resourceRequestsReceived, int resourceRequestsProcessed)
        {
            resourceRequestsPending = resourceRequestsReceived - resourceRequestsProcessed;
            this.resourceRequestsProcessed = resourceRequestsProcessed;
        }

        /// <summary>
        /// Restores saved bounds before setting saveBounds-driven saving in motion, and sets
        /// follow-tail, which scrolls to the last row through its CheckedChanged handler.
        /// </summary>
        public void SetOptions(bool bSaveBounds, bool bFollowTrail)
        {
            saveBounds = bSaveBounds;
            if (saveBounds)
            {
                RestoreWindowBoundsFromRegistry();
            }
            checkBox_FollowTail.Checked = bFollowTrail;
        }

        /// <summary>
        /// Returns without change unless all four values exist; they are read back as int because
        /// SaveBounds stores int values. If the top-left corner is off the virtual screen it is
        /// moved to the screen's origin; if the window still doesn't fit, it takes the whole
        /// virtual screen.
        /// </summary>
        private void RestoreWindowBoundsFromRegistry()
        {
            var key = Registry.CurrentUser.OpenSubKey("Software\\Example Studio\\G2\\ResourceServer\\ErrorLogBounds");
            if (key == null || key.GetValue("X") == null || key.GetValue("Y") == null || key.GetValue("W") == null || key.GetValue("H") == null)
            {
                return;
            }
            var bounds = new Rectangle((int) key.GetValue("X"), (int) key.GetValue("Y"), (int) key.GetValue("W"), (int) key.GetValue("H"));

            // Restrict to be on a visible screen
            if (!SystemInformation.VirtualScreen.Contains(bounds.X, bounds.Y))
            {
                bounds.X = SystemInformation.VirtualScreen.X;
                bounds.Y = SystemInformation.VirtualScreen.Y;
            }
            if (!SystemInformation.VirtualScreen.Contains(bounds))
            {
                bounds = SystemInformation.VirtualScreen;
            }

            SetBounds(bounds.X, bounds.Y, bounds.Width, bounds.Height);
        }

        private void checkBox_FollowTail_CheckedChanged(object sender, EventArgs e)
        {
            int count = listView1.Items.Count;
            if (count > 0 && checkBox_FollowTail.Checked )
            {
                var item = listView1.Items[count - 1];
                item.EnsureVisible();
            }
        }

        /// <summary>
        /// If the trimmed text names an existing file, each line containing "LoadResource("
        /// contributes what follows it with trailing ')' removed, e.g. "x LoadResource(a/b.tex)"
        /// gives "a/b.tex". If no line matches, the file's lines are passed as they are. Text that
        /// is not a file is sent as one command. IO and access errors are ignored.
        /// </summary>
        private void ProcessBuildBox()
        {
            try
            {
                var text = textBoxBuildResource.Text.Trim();
                string[] lines;
                if (File.Exists(text))
                {
                    lines = File.ReadAllLines(text);
                    bool result = false;
                    var arr = new List<string>();
                    foreach (var line in lines)
                    {
                        if (string.IsNullOrEmpty(line))
                        {
                            continue;
                        }
                        int index = line.IndexOf("LoadResource(");
                        if (index != -1)
                        {
                            arr.Add(line.Substring(index + "LoadResource(".Length).TrimEnd(')'));
                            result = true;
                        }
                    }
                    if (result)
                    {
                        lines = arr.ToArray();
                    }
                }
                else
                {
                    lines = new[] {text};
                }

                foreach (var line in lines)
                {
                    ResourceServer.Instance.ExecuteUserCommand(line);
                }
            }
            catch (IOException)
            {
            }
            catch (UnauthorizedAccessException)
            {
            }
        }

        private void textBoxBuildResource_PreviewKeyDown(object sender, PreviewKeyDownEventArgs e)
        {
            // Only a plain Enter submits; Enter with any modifier does nothing.
            if (e.KeyCode == Keys.Enter && e.Modifiers == Keys.None)
            {
                ProcessBuildBox();
            }
        }

        /// <summary>
        /// Of several dropped files only the first is placed in the box and processed.
        /// </summary>
        private void textBoxBuildResource_DragDrop(object sender, DragEventArgs e)
        {
            var tb = (TextBox) sender;
            var filenames = (string[]) e.Data.GetData(DataFormats.FileDrop);
            tb.Text = filenames[0];
            ProcessBuildBox();
        }

        private void textBoxBuildResource_DragEnter(object sender, DragEventArgs e)
        {
            // Files are accepted; other drag data leaves the effect at none, so it can't be
            // dropped.
            if (e.Data.GetDataPresent(DataFormats.FileDrop, false))
            {
                e.Effect = DragDropEffects.All;
            }
        }
        private void toolStripStatusLabelDataFolder_Click(object sender, EventArgs e)
        {
            try
            {
                // Hands the label text to the shell, which opens it as a folder or file; failures
                // are ignored.
                Process.Start(toolStripStatusLabelDataFolder.Text);
            }
            catch (Win32Exception)
            {
                // You can get here if a shortcut is selected
            }
            catch (FileNotFoundException)
            {
            }
        }

        private void listView1_DoubleClick(object sender, EventArgs e)
        {
            if (listView1.SelectedItems.IsEmpty())
            {
                return;
            }

            // Only the first selected row is shown in the explorer.
            var jobInfo = (UpdateJobInfo) listView1.SelectedItems[0].Tag;
            var rid = jobInfo.ID;
            gui.ShowResourceInExplorer(rid);
        }

        /// <summary>
        /// Builds one text block per selected job with ID, start, times, command and full output,
        /// separated by blank lines, and puts it all on the clipboard.
        /// </summary>
        private void CopySelectedMessagesToClipboard()
        {
            var s = new StringBuilder();

            foreach (UpdateJobInfo jobInfo in listView1.SelectedItems.Cast<ListViewItem>().Select(item => (UpdateJobInfo) item.Tag))
            {
                s.AppendLine("ResourceID: " + jobInfo.ID);
                s.AppendLine("Start: " + jobInfo.Started.ToString("HH:mm:ss.ff"));
                s.AppendLine("Time: " + jobInfo.Time);
                s.AppendLine("Self Time: " + jobInfo.SelfTime);
                s.AppendLine("Command: " + jobInfo.CommandLine);
                s.AppendLine("Output:");

                foreach (string line in jobInfo.GetOutputLines())
                {
                    s.AppendLine(line);
                }
                s.AppendLine();
            }
            Clipboard.SetText(s.ToString());
        }

        private void listView1_KeyDown(object sender, KeyEventArgs e)
        {
            // Checks the live modifier state, so Ctrl+C copies all selected rows.
            if (Control.ModifierKeys.HasFlag(Keys.Control) && e.KeyCode == Keys.C)
            {
                CopySelectedMessagesToClipboard();
            }
        }

        private void buttonCache_Click(object sender, EventArgs e)
        {
            // The toggle runs on a pool thread so the window stays responsive while the connection
            // changes.
            Task.Run(() =>
                     {
                         server.ToggleCacheConnection();
                     });
        }
    }
}
