/*
 * Main window of a memory tracking tool. It creates a Server whose Processor holds the memory tree
 * model, allocation histories, pools and threads, and it implements IMemoryTrackerContext so the
 * server can push status text, counters and data-change notices back to the window. Calls that
 * arrive off the UI thread re-post themselves with BeginInvoke before touching any control. Four
 * tabs read from the processor: a sortable memory tree whose columns come from reflection over
 * IMemNode, a query grid filled by an asynchronous callback, a resources view rebuilt from a local
 * copy of loaded-resource records, and an allocation-history view. In that last view the time
 * line, memory map, stats view and call tree are linked through events. Filter text boxes are
 * parsed, clamped and rewritten before their values reach the time line or the memory map.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Drawing;
using System.Linq;
using System.Reflection;

using System.Text;
using System.Diagnostics;


using System.Threading;

using System.Windows.Forms;

using System.IO;

using Aga.Controls.Tree;
using Aga.Controls.Tree.NodeControls;

using RENNOTIX.Tools.G2Utility;
using RENNOTIX.Tools.Base;

using JetBrains.Annotations;

using memorytracker;

namespace memorytrackerguipart
{
    /// <summary>
    /// IMemoryTrackerContext is the surface the Server, created in the constructor, reports
    /// through, so most of its members here can be called from worker threads and marshal
    /// themselves onto the UI thread.
    /// </summary>
    public class MemoryTracker : Form, IMemoryTrackerContext
    {
        #region Designer
        /// <summary>
        /// Holds the context menu, timer and tool tip that were created with it, so Dispose can
        /// release them together.
        /// </summary>
        private System.ComponentModel.IContainer components;

        /// <summary>
        /// Releases the container's components only on an explicit dispose, not from a finalizer,
        /// and then lets Form release its handle and child controls.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }
        /// <summary>
        /// Builds the whole control tree. Layout is suspended on every container first, then
        /// properties and handlers are set, and layout is resumed at the end so the form lays out
        /// once. _tree gets no columns or node controls here; CreateMemoryTreeModelColumns adds
        /// them afterwards. This must run before any field below is read, because it creates them.
        /// </summary>
        private void InitializeComponent()
        {
            components = new System.ComponentModel.Container();
            System.Windows.Forms.DataGridViewCellStyle dataGridViewCellStyle1 = new System.Windows.Forms.DataGridViewCellStyle();
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(MemoryTracker));
            this.statusStrip1 = new System.Windows.Forms.StatusStrip();
            this.toolStripStatusLoading = new System.Windows.Forms.ToolStripStatusLabel();
            this.toolStripStatusLabel1 = new System.Windows.Forms.ToolStripStatusLabel();
            this.toolStripStatusReceived = new System.Windows.Forms.ToolStripStatusLabel();
            this.toolStripStatusProcessed = new System.Windows.Forms.ToolStripStatusLabel();
            this.toolStripStatusProcessing = new System.Windows.Forms.ToolStripStatusLabel();
            this.splitContainer1 = new System.Windows.Forms.SplitContainer();
            this.checkProcessData = new System.Windows.Forms.CheckBox();
            this.checkBoxAllowReset = new System.Windows.Forms.CheckBox();
            this.tabControl1 = new System.Windows.Forms.TabControl();
            this.tabPage1 = new System.Windows.Forms.TabPage();
            this._tree = new Aga.Controls.Tree.TreeViewAdv();
            this.columnHeaderRaycastCaller = new Aga.Controls.Tree.TreeColumn();
            this.columnHeaderRaycastTotal = new Aga.Controls.Tree.TreeColumn();
            this.columnHeaderRaycastPrestart = new Aga.Controls.Tree.TreeColumn();
            this.columnHeaderRaycastMinPerFrame = new Aga.Controls.Tree.TreeColumn();
            this.columnHeaderRaycastMaxPerFrame = new Aga.Controls.Tree.TreeColumn();
            this.columnHeaderRaycastAvgPerFrameCurrent = new Aga.Controls.Tree.TreeColumn();
            this.columnHeaderRaycastAvgTimePerFrame = new Aga.Controls.Tree.TreeColumn();
            this.columnHeaderRaycastType = new Aga.Controls.Tree.TreeColumn();
            this.treeNodeControlCaller = new Aga.Controls.Tree.NodeControls.NodeTextBox();
            this.treeNodeControlTotal = new Aga.Controls.Tree.NodeControls.NodeTextBox();
            this.treeNodeControlPrestart = new Aga.Controls.Tree.NodeControls.NodeTextBox();
            this.treeNodeControlMin = new Aga.Controls.Tree.NodeControls.NodeTextBox();
            this.treeNodeControlMax = new Aga.Controls.Tree.NodeControls.NodeTextBox();
            this.treeNodeControlAvgPerFrame = new Aga.Controls.Tree.NodeControls.NodeTextBox();
            this.treeNodeControlAvgMsPerFrame = new Aga.Controls.Tree.NodeControls.NodeTextBox();
            this.treeNodeControlType = new Aga.Controls.Tree.NodeControls.NodeTextBox();
            this.contextMenuStrip1 = new System.Windows.Forms.ContextMenuStrip(this.components);
            this.copyToClipboardToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.copyAllToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.tabPage2 = new System.Windows.Forms.TabPage();
            this.splitContainer2 = new System.Windows.Forms.SplitContainer();
            this.label2 = new System.Windows.Forms.Label();
            this.textBoxStackTraceDepth = new System.Windows.Forms.TextBox();
            this.progressBar = new System.Windows.Forms.ProgressBar();
            this.button1 = new System.Windows.Forms.Button();
            this.label1 = new System.Windows.Forms.Label();
            this.textBoxMaxResult = new System.Windows.Forms.TextBox();
            this.textBoxSizeMax = new System.Windows.Forms.TextBox();
            this.textBoxAddressMin = new System.Windows.Forms.TextBox();
            this.textBoxSizeMin = new System.Windows.Forms.TextBox();
            this.textBoxAddressMax = new System.Windows.Forms.TextBox();
            this.checkBoxSizeRange = new System.Windows.Forms.CheckBox();
            this.checkBoxUseRange = new System.Windows.Forms.CheckBox();
            this.queryDataGrid = new System.Windows.Forms.DataGridView();
            this.QueryDataGridColumn1 = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.QueryDataGridColumn2 = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.QueryDataGridColumn3 = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.QueryDataGridColumn4 = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.QueryDataGridColumn7 = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.QueryDataGridColumn5 = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.QueryDataGridColumn6 = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.tabPage4 = new System.Windows.Forms.TabPage();
            this.button4 = new System.Windows.Forms.Button();
            this.button2 = new System.Windows.Forms.Button();
            this.resourcesSplitContainer = new System.Windows.Forms.SplitContainer();
            this.resourcesTree = new Aga.Controls.Tree.TreeViewAdv();
            this.resourceIDColumn = new Aga.Controls.Tree.TreeColumn();
            this.resourceSizeColumn = new Aga.Controls.Tree.TreeColumn();
            this.nodeTextBox4 = new Aga.Controls.Tree.NodeControls.NodeTextBox();
            this.nodeTextBox5 = new Aga.Controls.Tree.NodeControls.NodeTextBox();
            this.listResourcesView = new NonFlickeringListView();
            this.resourceInfoRidHeader = new System.Windows.Forms.ColumnHeader();
            this.resourceInfoIdHeader = new System.Windows.Forms.ColumnHeader();
            this.resourceInfoRefCountHeader = new System.Windows.Forms.ColumnHeader();
            this.resourceInfoHeaderRefCountHeader = new System.Windows.Forms.ColumnHeader();
            this.resourceDiffStatusHeader = new System.Windows.Forms.ColumnHeader();
            this.resourceActualSystemMemoryHeader = new System.Windows.Forms.ColumnHeader();
            this.tabAllocHistory = new System.Windows.Forms.TabPage();
            this.splitContainer7 = new System.Windows.Forms.SplitContainer();
            this.checkBoxHidePageMarkers = new System.Windows.Forms.CheckBox();
            this.hideFrameMarkersCheckBox = new System.Windows.Forms.CheckBox();
            this.label3 = new System.Windows.Forms.Label();
            this.textBoxMaxAddress = new System.Windows.Forms.TextBox();
            this.label4 = new System.Windows.Forms.Label();
            this.textBoxMinAddress = new System.Windows.Forms.TextBox();
            this.checkBoxInvertCalltree = new System.Windows.Forms.CheckBox();
            this.label19 = new System.Windows.Forms.Label();
            this.comboBoxFreeThread = new System.Windows.Forms.ComboBox();
            this.checkBoxAutoZoom = new System.Windows.Forms.CheckBox();
            this.label15 = new System.Windows.Forms.Label();
            this.textBoxMaxSize = new System.Windows.Forms.TextBox();
            this.label14 = new System.Windows.Forms.Label();
            this.textBoxMinSize = new System.Windows.Forms.TextBox();
            this.label13 = new System.Windows.Forms.Label();
            this.comboBoxAllocThread = new System.Windows.Forms.ComboBox();
            this.label12 = new System.Windows.Forms.Label();
            this.comboBoxPool = new System.Windows.Forms.ComboBox();
            this.splitContainer5 = new System.Windows.Forms.SplitContainer();
            this.splitContainer6 = new System.Windows.Forms.SplitContainer();
            this.timeLine = new memorytrackerguipart.TimeLine();
            this.tabControl2 = new System.Windows.Forms.TabControl();
            this.tabPageMemoryMap = new System.Windows.Forms.TabPage();
            this.splitContainer8 = new System.Windows.Forms.SplitContainer();
            this.label18 = new System.Windows.Forms.Label();
            this.textBoxBinHeight = new System.Windows.Forms.TextBox();
            this.label17 = new System.Windows.Forms.Label();
            this.textBoxBinWidth = new System.Windows.Forms.TextBox();
            this.label16 = new System.Windows.Forms.Label();
            this.textBoxBytesPerBin = new System.Windows.Forms.TextBox();
            this.memoryStateView = new memorytrackerguipart.MemoryStateView();
            this.tabPageMemoryStats = new System.Windows.Forms.TabPage();
            this.panel1 = new System.Windows.Forms.Panel();
            this.memoryStateStatsView = new memorytrackerguipart.MemoryStateStatsView();
            this.callTree = new Aga.Controls.Tree.TreeViewAdv();
            this.callTreeColumn_Function = new Aga.Controls.Tree.TreeColumn();
            this.callTreeColumn_AllocSize = new Aga.Controls.Tree.TreeColumn();
            this.callTreeColumn_AllocCount = new Aga.Controls.Tree.TreeColumn();
            this.nodeTextBox1 = new Aga.Controls.Tree.NodeControls.NodeTextBox();
            this.nodeTextBox2 = new Aga.Controls.Tree.NodeControls.NodeTextBox();
            this.nodeTextBox3 = new Aga.Controls.Tree.NodeControls.NodeTextBox();
            this.menuMain = new System.Windows.Forms.MenuStrip();
            this.toolStripMenuItem1 = new System.Windows.Forms.ToolStripMenuItem();
            this.saveSnapshotToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.saveSnapshotWithAllocationHistoryToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.loadSnapshotToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.diffSnapshotToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.analyzeMemoryToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.viewToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.sizesInMbToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.scopesToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.scopeNoneToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.scopeResourceSimplifiedToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.scopeResourceOwnersToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.scopeAllToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.settingsToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.setSymbolPathToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.label7 = new System.Windows.Forms.Label();
            this.label8 = new System.Windows.Forms.Label();
            this.textBox1 = new System.Windows.Forms.TextBox();
            this.comboBox1 = new System.Windows.Forms.ComboBox();
            this.label9 = new System.Windows.Forms.Label();
            this.textBox2 = new System.Windows.Forms.TextBox();
            this.textBox3 = new System.Windows.Forms.TextBox();
            this.label10 = new System.Windows.Forms.Label();
            this.label11 = new System.Windows.Forms.Label();
            this.textBox4 = new System.Windows.Forms.TextBox();
            this.button3 = new System.Windows.Forms.Button();
            this.timerRefreshTimeLine = new System.Windows.Forms.Timer(this.components);
            this.toolTip1 = new System.Windows.Forms.ToolTip(this.components);
            this.statusStrip1.SuspendLayout();
            this.menuMain.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.splitContainer1)).BeginInit();
            this.splitContainer1.Panel1.SuspendLayout();
            this.splitContainer1.Panel2.SuspendLayout();
            this.splitContainer1.SuspendLayout();
            this.tabControl1.SuspendLayout();
            this.tabPage1.SuspendLayout();
            this.contextMenuStrip1.SuspendLayout();
            this.tabPage2.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.splitContainer2)).BeginInit();
            this.splitContainer2.Panel1.SuspendLayout();
            this.splitContainer2.Panel2.SuspendLayout();
            this.splitContainer2.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.queryDataGrid)).BeginInit();
            this.tabPage4.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.resourcesSplitContainer)).BeginInit();
            this.resourcesSplitContainer.Panel1.SuspendLayout();
            this.resourcesSplitContainer.Panel2.SuspendLayout();
            this.resourcesSplitContainer.SuspendLayout();
            this.tabAllocHistory.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.splitContainer7)).BeginInit();
            this.splitContainer7.Panel1.SuspendLayout();
            this.splitContainer7.Panel2.SuspendLayout();
            this.splitContainer7.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.splitContainer5)).BeginInit();
            this.splitContainer5.Panel1.SuspendLayout();
            this.splitContainer5.Panel2.SuspendLayout();
            this.splitContainer5.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.splitContainer6)).BeginInit();
            this.splitContainer6.Panel1.SuspendLayout();
            this.splitContainer6.Panel2.SuspendLayout();
            this.splitContainer6.SuspendLayout();
            this.tabControl2.SuspendLayout();
            this.tabPageMemoryMap.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.splitContainer8)).BeginInit();
            this.splitContainer8.Panel1.SuspendLayout();
            this.splitContainer8.Panel2.SuspendLayout();
            this.splitContainer8.SuspendLayout();
            this.tabPageMemoryStats.SuspendLayout();
            this.panel1.SuspendLayout();
            this.SuspendLayout();
            // 
            // statusStrip1
            // 
            this.statusStrip1.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.toolStripStatusLoading,
            this.toolStripStatusLabel1,
            this.toolStripStatusReceived,
            this.toolStripStatusProcessed,
            this.toolStripStatusProcessing});
            this.statusStrip1.Location = new System.Drawing.Point(0, 809);
            this.statusStrip1.Name = "statusStrip1";
            this.statusStrip1.Size = new System.Drawing.Size(1440, 22);
            this.statusStrip1.TabIndex = 3;
            this.statusStrip1.Text = "statusStrip1";
            // 
            // toolStripStatusLoading
            // 
            this.toolStripStatusLoading.AutoSize = false;
            this.toolStripStatusLoading.Name = "toolStripStatusLoading";
            this.toolStripStatusLoading.Size = new System.Drawing.Size(300, 17);
            this.toolStripStatusLoading.Text = "Ready";
            this.toolStripStatusLoading.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            // 
            // toolStripStatusLabel1
            // 
            this.toolStripStatusLabel1.AutoSize = false;
            this.toolStripStatusLabel1.Name = "toolStripStatusLabel1";
            this.toolStripStatusLabel1.Size = new System.Drawing.Size(765, 17);
            this.toolStripStatusLabel1.Spring = true;
            // 
            // toolStripStatusReceived
            // 
            this.toolStripStatusReceived.AutoSize = false;
            this.toolStripStatusReceived.BorderStyle = System.Windows.Forms.Border3DStyle.Bump;
            this.toolStripStatusReceived.Name = "toolStripStatusReceived";
            this.toolStripStatusReceived.Size = new System.Drawing.Size(160, 17);
            this.toolStripStatusReceived.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            // 
            // toolStripStatusProcessed
            // 
            this.toolStripStatusProcessed.AutoSize = false;
            this.toolStripStatusProcessed.Name = "toolStripStatusProcessed";
            this.toolStripStatusProcessed.Size = new System.Drawing.Size(120, 17);
            this.toolStripStatusProcessed.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            // 
            // toolStripStatusProcessing
            // 
            this.toolStripStatusProcessing.AutoSize = false;
            this.toolStripStatusProcessing.ForeColor = System.Drawing.Color.BlueViolet;
            this.toolStripStatusProcessing.Name = "toolStripStatusProcessing";
            this.toolStripStatusProcessing.Size = new System.Drawing.Size(80, 17);
            this.toolStripStatusProcessing.Text = "Processing...";
            this.toolStripStatusProcessing.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
            // 
            // splitContainer1
            // 
            this.splitContainer1.Dock = System.Windows.Forms.DockStyle.Fill;
            this.splitContainer1.FixedPanel = System.Windows.Forms.FixedPanel.Panel1;
            this.splitContainer1.IsSplitterFixed = true;
            this.splitContainer1.Location = new System.Drawing.Point(0, 24);
            this.splitContainer1.Name = "splitContainer1";
            this.splitContainer1.Orientation = System.Windows.Forms.Orientation.Horizontal;
            // 
            // splitContainer1.Panel1
            // 
            this.splitContainer1.Panel1.Controls.Add(this.checkProcessData);
            this.splitContainer1.Panel1.Controls.Add(this.checkBoxAllowReset);
            this.splitContainer1.Panel1.MouseClick += new System.Windows.Forms.MouseEventHandler(this.splitContainer1_Panel1_MouseClick);
            // 
            // splitContainer1.Panel2
            // 
            this.splitContainer1.Panel2.Controls.Add(this.tabControl1);
            this.splitContainer1.Size = new System.Drawing.Size(1440, 785);
            this.splitContainer1.SplitterDistance = 25;
            this.splitContainer1.TabIndex = 5;
            // 
            // checkProcessData
            // 
            this.checkProcessData.AutoSize = true;
            this.checkProcessData.Checked = true;
            this.checkProcessData.CheckState = System.Windows.Forms.CheckState.Checked;
            this.checkProcessData.Location = new System.Drawing.Point(158, 5);
            this.checkProcessData.Name = "checkProcessData";
            this.checkProcessData.Size = new System.Drawing.Size(90, 17);
            this.checkProcessData.TabIndex = 1;
            this.checkProcessData.Text = "Process Data";
            this.checkProcessData.UseVisualStyleBackColor = true;
            this.checkProcessData.CheckedChanged += new System.EventHandler(this.checkProcessData_CheckedChanged);
            // 
            // checkBoxAllowReset
            // 
            this.checkBoxAllowReset.AutoSize = true;
            this.checkBoxAllowReset.Checked = true;
            this.checkBoxAllowReset.CheckState = System.Windows.Forms.CheckState.Checked;
            this.checkBoxAllowReset.Location = new System.Drawing.Point(3, 5);
            this.checkBoxAllowReset.Name = "checkBoxAllowReset";
            this.checkBoxAllowReset.Size = new System.Drawing.Size(149, 17);
            this.checkBoxAllowReset.TabIndex = 0;
            this.checkBoxAllowReset.Text = "Reset on new Connection";
            this.checkBoxAllowReset.UseVisualStyleBackColor = true;
            this.checkBoxAllowReset.CheckedChanged += new System.EventHandler(this.checkBoxAllowReset_CheckedChanged);
            // 
            // tabControl1
            // 
            this.tabControl1.Controls.Add(this.tabPage1);
            this.tabControl1.Controls.Add(this.tabPage2);
            this.tabControl1.Controls.Add(this.tabPage4);
            this.tabControl1.Controls.Add(this.tabAllocHistory);
            this.tabControl1.Dock = System.Windows.Forms.DockStyle.Fill;
            this.tabControl1.Location = new System.Drawing.Point(0, 0);
            this.tabControl1.Name = "tabControl1";
            this.tabControl1.SelectedIndex = 0;
            this.tabControl1.Size = new System.Drawing.Size(1440, 756);
            this.tabControl1.TabIndex = 1;
            this.tabControl1.KeyDown += new System.Windows.Forms.KeyEventHandler(this.tabControl1_KeyDown);
            // 
            // tabPage1
            // 
            this.tabPage1.Controls.Add(this._tree);
            this.tabPage1.Location = new System.Drawing.Point(4, 22);
            this.tabPage1.Name = "tabPage1";
            this.tabPage1.Padding = new System.Windows.Forms.Padding(3);
            this.tabPage1.Size = new System.Drawing.Size(1432, 730);
            this.tabPage1.TabIndex = 0;
            this.tabPage1.Text = "Memory";
            this.tabPage1.UseVisualStyleBackColor = true;
            // 
            // _tree
            // 
            this._tree.AutoRowHeight = true;
            this._tree.BackColor = System.Drawing.SystemColors.Window;
            this._tree.BackgroundImageLayout = System.Windows.Forms.ImageLayout.Center;
            this._tree.ContextMenuStrip = this.contextMenuStrip1;
            this._tree.Cursor = System.Windows.Forms.Cursors.Default;
            this._tree.DefaultToolTipProvider = null;
            this._tree.DisplayDraggingNodes = true;
            this._tree.Dock = System.Windows.Forms.DockStyle.Fill;
            this._tree.DragDropMarkColor = System.Drawing.Color.Black;
            this._tree.FullRowSelect = true;
            this._tree.GridLineStyle = Aga.Controls.Tree.GridLineStyle.Horizontal;
            this._tree.HideSelection = true;
            this._tree.LineColor = System.Drawing.SystemColors.ControlDark;
            this._tree.LoadOnDemand = true;
            this._tree.Location = new System.Drawing.Point(3, 3);
            this._tree.Model = null;
            this._tree.Name = "_tree";
            this._tree.RowBackgroundControl = null;
            this._tree.ScrollFirstColumnOnly = false;
            this._tree.SelectedNode = null;
            this._tree.SelectionMode = Aga.Controls.Tree.TreeSelectionMode.Multi;
            this._tree.ShowNodeToolTips = true;
            this._tree.Size = new System.Drawing.Size(1426, 724);
            this._tree.TabIndex = 0;
            this._tree.UseColumns = true;
            this._tree.ColumnClicked += new System.EventHandler<Aga.Controls.Tree.TreeColumnEventArgs>(this._tree_ColumnClicked);
            this._tree.KeyDown += new System.Windows.Forms.KeyEventHandler(this._tree_KeyDown);
            // 
            // columnHeaderRaycastCaller
            // 
            this.columnHeaderRaycastCaller.Header = "Call Stack";
            this.columnHeaderRaycastCaller.SortOrder = System.Windows.Forms.SortOrder.None;
            this.columnHeaderRaycastCaller.TooltipText = null;
            this.columnHeaderRaycastCaller.Width = 500;
            // 
            // columnHeaderRaycastTotal
            // 
            this.columnHeaderRaycastTotal.Header = "Total";
            this.columnHeaderRaycastTotal.SortOrder = System.Windows.Forms.SortOrder.None;
            this.columnHeaderRaycastTotal.TooltipText = null;
            this.columnHeaderRaycastTotal.Width = 40;
            // 
            // columnHeaderRaycastPrestart
            // 
            this.columnHeaderRaycastPrestart.Header = "BeforeFirstFrame";
            this.columnHeaderRaycastPrestart.SortOrder = System.Windows.Forms.SortOrder.None;
            this.columnHeaderRaycastPrestart.TooltipText = null;
            this.columnHeaderRaycastPrestart.Width = 100;
            // 
            // columnHeaderRaycastMinPerFrame
            // 
            this.columnHeaderRaycastMinPerFrame.Header = "MinPerFrame";
            this.columnHeaderRaycastMinPerFrame.SortOrder = System.Windows.Forms.SortOrder.None;
            this.columnHeaderRaycastMinPerFrame.TooltipText = null;
            this.columnHeaderRaycastMinPerFrame.Width = 80;
            // 
            // columnHeaderRaycastMaxPerFrame
            // 
            this.columnHeaderRaycastMaxPerFrame.Header = "MaxPerFrame (Frame Number)";
            this.columnHeaderRaycastMaxPerFrame.SortOrder = System.Windows.Forms.SortOrder.None;
            this.columnHeaderRaycastMaxPerFrame.TooltipText = null;
            this.columnHeaderRaycastMaxPerFrame.Width = 170;
            // 
            // columnHeaderRaycastAvgPerFrameCurrent
            // 
            this.columnHeaderRaycastAvgPerFrameCurrent.Header = "AveragePerFrame";
            this.columnHeaderRaycastAvgPerFrameCurrent.SortOrder = System.Windows.Forms.SortOrder.None;
            this.columnHeaderRaycastAvgPerFrameCurrent.TooltipText = null;
            this.columnHeaderRaycastAvgPerFrameCurrent.Width = 100;
            // 
            // columnHeaderRaycastAvgTimePerFrame
            // 
            this.columnHeaderRaycastAvgTimePerFrame.Header = "AverageMsPerFrame";
            this.columnHeaderRaycastAvgTimePerFrame.SortOrder = System.Windows.Forms.SortOrder.None;
            this.columnHeaderRaycastAvgTimePerFrame.TooltipText = null;
            this.columnHeaderRaycastAvgTimePerFrame.Width = 110;
            // 
            // columnHeaderRaycastType
            // 
            this.columnHeaderRaycastType.Header = "Sync/Async";
            this.columnHeaderRaycastType.SortOrder = System.Windows.Forms.SortOrder.None;
            this.columnHeaderRaycastType.TooltipText = null;
            this.columnHeaderRaycastType.Width = 70;
            // 
            // treeNodeControlCaller
            // 
            this.treeNodeControlCaller.DataPropertyName = "Caller";
            this.treeNodeControlCaller.IncrementalSearchEnabled = true;
            this.treeNodeControlCaller.LeftMargin = 3;
            this.treeNodeControlCaller.ParentColumn = this.columnHeaderRaycastCaller;
            // 
            // treeNodeControlTotal
            // 
            this.treeNodeControlTotal.DataPropertyName = "Total";
            this.treeNodeControlTotal.IncrementalSearchEnabled = true;
            this.treeNodeControlTotal.LeftMargin = 3;
            this.treeNodeControlTotal.ParentColumn = this.columnHeaderRaycastTotal;
            this.treeNodeControlTotal.TextAlign = System.Windows.Forms.HorizontalAlignment.Right;
            // 
            // treeNodeControlPrestart
            // 
            this.treeNodeControlPrestart.DataPropertyName = "Prestart";
            this.treeNodeControlPrestart.IncrementalSearchEnabled = true;
            this.treeNodeControlPrestart.LeftMargin = 3;
            this.treeNodeControlPrestart.ParentColumn = this.columnHeaderRaycastPrestart;
            this.treeNodeControlPrestart.TextAlign = System.Windows.Forms.HorizontalAlignment.Right;
            // 
            // treeNodeControlMin
            // 
            this.treeNodeControlMin.DataPropertyName = "Min";
            this.treeNodeControlMin.IncrementalSearchEnabled = true;
            this.treeNodeControlMin.LeftMargin = 3;
            this.treeNodeControlMin.ParentColumn = this.columnHeaderRaycastMinPerFrame;
            this.treeNodeControlMin.TextAlign = System.Windows.Forms.HorizontalAlignment.Right;
            // 
            // treeNodeControlMax
            // 
            this.treeNodeControlMax.DataPropertyName = "Max";
            this.treeNodeControlMax.IncrementalSearchEnabled = true;
            this.treeNodeControlMax.LeftMargin = 3;
            this.treeNodeControlMax.ParentColumn = this.columnHeaderRaycastMaxPerFrame;
            this.treeNodeControlMax.TextAlign = System.Windows.Forms.HorizontalAlignment.Right;
            // 
            // treeNodeControlAvgPerFrame
            // 
            this.treeNodeControlAvgPerFrame.DataPropertyName = "AveragePerFrame";
            this.treeNodeControlAvgPerFrame.IncrementalSearchEnabled = true;
            this.treeNodeControlAvgPerFrame.LeftMargin = 3;
            this.treeNodeControlAvgPerFrame.ParentColumn = this.columnHeaderRaycastAvgPerFrameCurrent;
            this.treeNodeControlAvgPerFrame.TextAlign = System.Windows.Forms.HorizontalAlignment.Right;
            // 
            // treeNodeControlAvgMsPerFrame
            // 
            this.treeNodeControlAvgMsPerFrame.DataPropertyName = "AverageMillisecondsPerFrame";
            this.treeNodeControlAvgMsPerFrame.IncrementalSearchEnabled = true;
            this.treeNodeControlAvgMsPerFrame.LeftMargin = 3;
            this.treeNodeControlAvgMsPerFrame.ParentColumn = this.columnHeaderRaycastAvgTimePerFrame;
            this.treeNodeControlAvgMsPerFrame.TextAlign = System.Windows.Forms.HorizontalAlignment.Right;
            // 
            // treeNodeControlType
            // 
            this.treeNodeControlType.DataPropertyName = "Async";
            this.treeNodeControlType.IncrementalSearchEnabled = true;
            this.treeNodeControlType.LeftMargin = 3;
            this.treeNodeControlType.ParentColumn = this.columnHeaderRaycastType;
            this.treeNodeControlType.TextAlign = System.Windows.Forms.HorizontalAlignment.Right;
            // 
            // contextMenuStrip1
            // 
            this.contextMenuStrip1.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.copyToClipboardToolStripMenuItem,
            this.copyAllToolStripMenuItem});
            this.contextMenuStrip1.Name = "contextMenuStrip1";
            this.contextMenuStrip1.Size = new System.Drawing.Size(150, 48);
            // 
            // copyToClipboardToolStripMenuItem
            // 
            this.copyToClipboardToolStripMenuItem.Name = "copyToClipboardToolStripMenuItem";
            this.copyToClipboardToolStripMenuItem.Size = new System.Drawing.Size(149, 22);
            this.copyToClipboardToolStripMenuItem.Text = "Copy this &Line";
            this.copyToClipboardToolStripMenuItem.Click += new System.EventHandler(this.copyToClipboardToolStripMenuItem_Click);
            // 
            // copyAllToolStripMenuItem
            // 
            this.copyAllToolStripMenuItem.Name = "copyAllToolStripMenuItem";
            this.copyAllToolStripMenuItem.Size = new System.Drawing.Size(149, 22);
            this.copyAllToolStripMenuItem.Text = "&Copy all";
            this.copyAllToolStripMenuItem.Click += new System.EventHandler(this.copyAllToolStripMenuItem_Click);
            // 
            // tabPage2
            // 
            this.tabPage2.Controls.Add(this.splitContainer2);
            this.tabPage2.Location = new System.Drawing.Point(4, 22);
            this.tabPage2.Name = "tabPage2";
            this.tabPage2.Padding = new System.Windows.Forms.Padding(3);
            this.tabPage2.Size = new System.Drawing.Size(1432, 730);
            this.tabPage2.TabIndex = 1;
            this.tabPage2.Text = "Query";
            this.tabPage2.UseVisualStyleBackColor = true;
            // 
            // splitContainer2
            // 
            this.splitContainer2.Dock = System.Windows.Forms.DockStyle.Fill;
            this.splitContainer2.FixedPanel = System.Windows.Forms.FixedPanel.Panel1;
            this.splitContainer2.IsSplitterFixed = true;
            this.splitContainer2.Location = new System.Drawing.Point(3, 3);
            this.splitContainer2.Name = "splitContainer2";
            this.splitContainer2.Orientation = System.Windows.Forms.Orientation.Horizontal;
            // 
            // splitContainer2.Panel1
            // 
            this.splitContainer2.Panel1.Controls.Add(this.label2);
            this.splitContainer2.Panel1.Controls.Add(this.textBoxStackTraceDepth);
            this.splitContainer2.Panel1.Controls.Add(this.progressBar);
            this.splitContainer2.Panel1.Controls.Add(this.button1);
            this.splitContainer2.Panel1.Controls.Add(this.label1);
            this.splitContainer2.Panel1.Controls.Add(this.textBoxMaxResult);
            this.splitContainer2.Panel1.Controls.Add(this.textBoxSizeMax);
            this.splitContainer2.Panel1.Controls.Add(this.textBoxAddressMin);
            this.splitContainer2.Panel1.Controls.Add(this.textBoxSizeMin);
            this.splitContainer2.Panel1.Controls.Add(this.textBoxAddressMax);
            this.splitContainer2.Panel1.Controls.Add(this.checkBoxSizeRange);
            this.splitContainer2.Panel1.Controls.Add(this.checkBoxUseRange);
            // 
            // splitContainer2.Panel2
            // 
            this.splitContainer2.Panel2.Controls.Add(this.queryDataGrid);
            this.splitContainer2.Size = new System.Drawing.Size(1426, 724);
            this.splitContainer2.SplitterDistance = 34;
            this.splitContainer2.TabIndex = 0;
            // 
            // label2
            // 
            this.label2.AutoSize = true;
            this.label2.Location = new System.Drawing.Point(851, 11);
            this.label2.Name = "label2";
            this.label2.Size = new System.Drawing.Size(98, 13);
            this.label2.TabIndex = 11;
            this.label2.Text = "Stack Trace Depth";
            // 
            // textBoxStackTraceDepth
            // 
            this.textBoxStackTraceDepth.Location = new System.Drawing.Point(955, 7);
            this.textBoxStackTraceDepth.Name = "textBoxStackTraceDepth";
            this.textBoxStackTraceDepth.Size = new System.Drawing.Size(100, 20);
            this.textBoxStackTraceDepth.TabIndex = 10;
            this.textBoxStackTraceDepth.Text = "6";
            this.textBoxStackTraceDepth.TextAlign = System.Windows.Forms.HorizontalAlignment.Right;
            // 
            // progressBar
            // 
            this.progressBar.Location = new System.Drawing.Point(1202, 8);
            this.progressBar.Name = "progressBar";
            this.progressBar.Size = new System.Drawing.Size(141, 18);
            this.progressBar.Style = System.Windows.Forms.ProgressBarStyle.Marquee;
            this.progressBar.TabIndex = 9;
            this.progressBar.Visible = false;
            // 
            // button1
            // 
            this.button1.Location = new System.Drawing.Point(1121, 6);
            this.button1.Name = "button1";
            this.button1.Size = new System.Drawing.Size(75, 23);
            this.button1.TabIndex = 8;
            this.button1.Text = "Submit";
            this.button1.UseVisualStyleBackColor = true;
            this.button1.Click += new System.EventHandler(this.button1_Click_1);
            // 
            // label1
            // 
            this.label1.AutoSize = true;
            this.label1.Location = new System.Drawing.Point(662, 10);
            this.label1.Name = "label1";
            this.label1.Size = new System.Drawing.Size(65, 13);
            this.label1.TabIndex = 7;
            this.label1.Text = "Max Results";
            // 
            // textBoxMaxResult
            // 
            this.textBoxMaxResult.Location = new System.Drawing.Point(733, 8);
            this.textBoxMaxResult.Name = "textBoxMaxResult";
            this.textBoxMaxResult.Size = new System.Drawing.Size(100, 20);
            this.textBoxMaxResult.TabIndex = 6;
            this.textBoxMaxResult.Text = "1000";
            this.textBoxMaxResult.TextAlign = System.Windows.Forms.HorizontalAlignment.Right;
            // 
            // textBoxSizeMax
            // 
            this.textBoxSizeMax.Location = new System.Drawing.Point(527, 8);
            this.textBoxSizeMax.Name = "textBoxSizeMax";
            this.textBoxSizeMax.Size = new System.Drawing.Size(100, 20);
            this.textBoxSizeMax.TabIndex = 5;
            this.textBoxSizeMax.Text = "4096";
            this.textBoxSizeMax.TextAlign = System.Windows.Forms.HorizontalAlignment.Right;
            // 
            // textBoxAddressMin
            // 
            this.textBoxAddressMin.Location = new System.Drawing.Point(121, 8);
            this.textBoxAddressMin.Name = "textBoxAddressMin";
            this.textBoxAddressMin.Size = new System.Drawing.Size(110, 20);
            this.textBoxAddressMin.TabIndex = 1;
            this.textBoxAddressMin.TabStop = false;
            this.textBoxAddressMin.Text = "0000000000000000";
            this.textBoxAddressMin.TextAlign = System.Windows.Forms.HorizontalAlignment.Right;
            // 
            // textBoxSizeMin
            // 
            this.textBoxSizeMin.Location = new System.Drawing.Point(421, 8);
            this.textBoxSizeMin.Name = "textBoxSizeMin";
            this.textBoxSizeMin.Size = new System.Drawing.Size(100, 20);
            this.textBoxSizeMin.TabIndex = 4;
            this.textBoxSizeMin.Text = "0";
            this.textBoxSizeMin.TextAlign = System.Windows.Forms.HorizontalAlignment.Right;
            // 
            // textBoxAddressMax
            // 
            this.textBoxAddressMax.Location = new System.Drawing.Point(237, 7);
            this.textBoxAddressMax.Name = "textBoxAddressMax";
            this.textBoxAddressMax.Size = new System.Drawing.Size(111, 20);
            this.textBoxAddressMax.TabIndex = 2;
            this.textBoxAddressMax.Text = "FFFFFFFFFFFFFFFF";
            this.textBoxAddressMax.TextAlign = System.Windows.Forms.HorizontalAlignment.Right;
            // 
            // checkBoxSizeRange
            // 
            this.checkBoxSizeRange.AutoSize = true;
            this.checkBoxSizeRange.Checked = true;
            this.checkBoxSizeRange.CheckState = System.Windows.Forms.CheckState.Checked;
            this.checkBoxSizeRange.Location = new System.Drawing.Point(369, 10);
            this.checkBoxSizeRange.Name = "checkBoxSizeRange";
            this.checkBoxSizeRange.Size = new System.Drawing.Size(46, 17);
            this.checkBoxSizeRange.TabIndex = 3;
            this.checkBoxSizeRange.Text = "Size";
            this.checkBoxSizeRange.UseVisualStyleBackColor = true;
            // 
            // checkBoxUseRange
            // 
            this.checkBoxUseRange.AutoSize = true;
            this.checkBoxUseRange.Checked = true;
            this.checkBoxUseRange.CheckState = System.Windows.Forms.CheckState.Checked;
            this.checkBoxUseRange.Location = new System.Drawing.Point(17, 10);
            this.checkBoxUseRange.Name = "checkBoxUseRange";
            this.checkBoxUseRange.Size = new System.Drawing.Size(98, 17);
            this.checkBoxUseRange.TabIndex = 0;
            this.checkBoxUseRange.Text = "Memory Range";
            this.checkBoxUseRange.UseVisualStyleBackColor = true;
            // 
            // queryDataGrid
            // 
            this.queryDataGrid.AllowUserToAddRows = false;
            this.queryDataGrid.AllowUserToDeleteRows = false;
            this.queryDataGrid.ColumnHeadersHeightSizeMode = System.Windows.Forms.DataGridViewColumnHeadersHeightSizeMode.AutoSize;
            this.queryDataGrid.Columns.AddRange(new System.Windows.Forms.DataGridViewColumn[] {
            this.QueryDataGridColumn1,
            this.QueryDataGridColumn2,
            this.QueryDataGridColumn3,
            this.QueryDataGridColumn4,
            this.QueryDataGridColumn7,
            this.QueryDataGridColumn5,
            this.QueryDataGridColumn6});
            this.queryDataGrid.Dock = System.Windows.Forms.DockStyle.Fill;
            this.queryDataGrid.Location = new System.Drawing.Point(0, 0);
            this.queryDataGrid.Name = "queryDataGrid";
            this.queryDataGrid.ReadOnly = true;
            this.queryDataGrid.RowTemplate.Height = 150;
            this.queryDataGrid.RowTemplate.Resizable = System.Windows.Forms.DataGridViewTriState.True;
            this.queryDataGrid.Size = new System.Drawing.Size(1426, 686);
            this.queryDataGrid.TabIndex = 1;
            // 
            // QueryDataGridColumn1
            // 
            this.QueryDataGridColumn1.DataPropertyName = "Index";
            this.QueryDataGridColumn1.FillWeight = 20F;
            this.QueryDataGridColumn1.HeaderText = "#";
            this.QueryDataGridColumn1.Name = "QueryDataGridColumn1";
            this.QueryDataGridColumn1.ReadOnly = true;
            this.QueryDataGridColumn1.Width = 50;
            // 
            // QueryDataGridColumn2
            // 
            this.QueryDataGridColumn2.DataPropertyName = "StartAddress";
            this.QueryDataGridColumn2.HeaderText = "Address";
            this.QueryDataGridColumn2.Name = "QueryDataGridColumn2";
            this.QueryDataGridColumn2.ReadOnly = true;
            // 
            // QueryDataGridColumn3
            // 
            this.QueryDataGridColumn3.DataPropertyName = "EndAddress";
            this.QueryDataGridColumn3.HeaderText = "Address End";
            this.QueryDataGridColumn3.Name = "QueryDataGridColumn3";
            this.QueryDataGridColumn3.ReadOnly = true;
            // 
            // QueryDataGridColumn4
            // 
            this.QueryDataGridColumn4.DataPropertyName = "Size";
            this.QueryDataGridColumn4.HeaderText = "Size";
            this.QueryDataGridColumn4.Name = "QueryDataGridColumn4";
            this.QueryDataGridColumn4.ReadOnly = true;
            // 
            // QueryDataGridColumn7
            // 
            this.QueryDataGridColumn7.DataPropertyName = "Freed";
            this.QueryDataGridColumn7.HeaderText = "Freed";
            this.QueryDataGridColumn7.Name = "QueryDataGridColumn7";
            this.QueryDataGridColumn7.ReadOnly = true;
            this.QueryDataGridColumn7.Width = 50;
            // 
            // QueryDataGridColumn5
            // 
            this.QueryDataGridColumn5.AutoSizeMode = System.Windows.Forms.DataGridViewAutoSizeColumnMode.Fill;
            this.QueryDataGridColumn5.DataPropertyName = "FunctionName";
            dataGridViewCellStyle1.ForeColor = System.Drawing.Color.DarkGreen;
            dataGridViewCellStyle1.WrapMode = System.Windows.Forms.DataGridViewTriState.True;
            this.QueryDataGridColumn5.DefaultCellStyle = dataGridViewCellStyle1;
            this.QueryDataGridColumn5.FillWeight = 300F;
            this.QueryDataGridColumn5.HeaderText = "Function";
            this.QueryDataGridColumn5.Name = "QueryDataGridColumn5";
            this.QueryDataGridColumn5.ReadOnly = true;
            // 
            // QueryDataGridColumn6
            // 
            this.QueryDataGridColumn6.DataPropertyName = "LibraryName";
            this.QueryDataGridColumn6.HeaderText = "Library";
            this.QueryDataGridColumn6.Name = "QueryDataGridColumn6";
            this.QueryDataGridColumn6.ReadOnly = true;
            this.QueryDataGridColumn6.Width = 200;
            // 
            // tabPage4
            // 
            this.tabPage4.Controls.Add(this.button4);
            this.tabPage4.Controls.Add(this.button2);
            this.tabPage4.Controls.Add(this.resourcesSplitContainer);
            this.tabPage4.Location = new System.Drawing.Point(4, 22);
            this.tabPage4.Name = "tabPage4";
            this.tabPage4.Size = new System.Drawing.Size(1432, 730);
            this.tabPage4.TabIndex = 3;
            this.tabPage4.Text = "Resources";
            this.tabPage4.UseVisualStyleBackColor = true;
            // 
            // button4
            // 
            this.button4.Location = new System.Drawing.Point(118, 3);
            this.button4.Name = "button4";
            this.button4.Size = new System.Drawing.Size(93, 23);
            this.button4.TabIndex = 3;
            this.button4.Text = "Refresh list";
            this.button4.UseVisualStyleBackColor = true;
            this.button4.Click += new System.EventHandler(this.button4_Click);
            // 
            // button2
            // 
            this.button2.Location = new System.Drawing.Point(3, 3);
            this.button2.Name = "button2";
            this.button2.Size = new System.Drawing.Size(109, 23);
            this.button2.TabIndex = 3;
            this.button2.Text = "Refresh tree (F5)";
            this.button2.UseVisualStyleBackColor = true;
            this.button2.Click += new System.EventHandler(this.button2_Click);
            // 
            // resourcesSplitContainer
            // 
            this.resourcesSplitContainer.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
            | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.resourcesSplitContainer.Location = new System.Drawing.Point(0, 28);
            this.resourcesSplitContainer.Name = "resourcesSplitContainer";
            // 
            // resourcesSplitContainer.Panel1
            // 
            this.resourcesSplitContainer.Panel1.Controls.Add(this.resourcesTree);
            // 
            // resourcesSplitContainer.Panel2
            // 
            this.resourcesSplitContainer.Panel2.Controls.Add(this.listResourcesView);
            this.resourcesSplitContainer.Size = new System.Drawing.Size(1432, 702);
            this.resourcesSplitContainer.SplitterDistance = 723;
            this.resourcesSplitContainer.TabIndex = 2;
            // 
            // resourcesTree
            // 
            this.resourcesTree.BackColor = System.Drawing.SystemColors.Window;
            this.resourcesTree.Columns.Add(this.resourceIDColumn);
            this.resourcesTree.Columns.Add(this.resourceSizeColumn);
            this.resourcesTree.DefaultToolTipProvider = null;
            this.resourcesTree.Dock = System.Windows.Forms.DockStyle.Fill;
            this.resourcesTree.DragDropMarkColor = System.Drawing.Color.Black;
            this.resourcesTree.FullRowSelect = true;
            this.resourcesTree.LineColor = System.Drawing.SystemColors.ControlDark;
            this.resourcesTree.Location = new System.Drawing.Point(0, 0);
            this.resourcesTree.Model = null;
            this.resourcesTree.Name = "resourcesTree";
            this.resourcesTree.NodeControls.Add(this.nodeTextBox4);
            this.resourcesTree.NodeControls.Add(this.nodeTextBox5);
            this.resourcesTree.RowBackgroundControl = null;
            this.resourcesTree.ScrollFirstColumnOnly = false;
            this.resourcesTree.SelectedNode = null;
            this.resourcesTree.SelectionMode = Aga.Controls.Tree.TreeSelectionMode.Multi;
            this.resourcesTree.Size = new System.Drawing.Size(723, 702);
            this.resourcesTree.TabIndex = 1;
            this.resourcesTree.Text = "treeViewAdv1";
            this.resourcesTree.UseColumns = true;
            this.resourcesTree.KeyDown += new System.Windows.Forms.KeyEventHandler(this.resourcesTree_KeyDown);
            // 
            // resourceIDColumn
            // 
            this.resourceIDColumn.Header = "ResourceID";
            this.resourceIDColumn.SortOrder = System.Windows.Forms.SortOrder.None;
            this.resourceIDColumn.TooltipText = null;
            this.resourceIDColumn.Width = 600;
            // 
            // resourceSizeColumn
            // 
            this.resourceSizeColumn.Header = "Size (kb)";
            this.resourceSizeColumn.SortOrder = System.Windows.Forms.SortOrder.None;
            this.resourceSizeColumn.TooltipText = null;
            this.resourceSizeColumn.Width = 100;
            // 
            // nodeTextBox4
            // 
            this.nodeTextBox4.DataPropertyName = "Text";
            this.nodeTextBox4.EditEnabled = false;
            this.nodeTextBox4.IncrementalSearchEnabled = true;
            this.nodeTextBox4.LeftMargin = 3;
            this.nodeTextBox4.ParentColumn = this.resourceIDColumn;
            this.nodeTextBox4.Trimming = System.Drawing.StringTrimming.EllipsisCharacter;
            // 
            // nodeTextBox5
            // 
            this.nodeTextBox5.DataPropertyName = "SizeStr";
            this.nodeTextBox5.EditEnabled = false;
            this.nodeTextBox5.IncrementalSearchEnabled = true;
            this.nodeTextBox5.LeftMargin = 3;
            this.nodeTextBox5.ParentColumn = this.resourceSizeColumn;
            this.nodeTextBox5.Trimming = System.Drawing.StringTrimming.EllipsisCharacter;
            // 
            // listResourcesView
            // 
            this.listResourcesView.AllowColumnReorder = true;
            this.listResourcesView.Columns.AddRange(new System.Windows.Forms.ColumnHeader[] {
            this.resourceInfoRidHeader,
            this.resourceInfoIdHeader,
            this.resourceInfoRefCountHeader,
            this.resourceInfoHeaderRefCountHeader,
            this.resourceDiffStatusHeader,
            this.resourceActualSystemMemoryHeader});
            this.listResourcesView.Dock = System.Windows.Forms.DockStyle.Fill;
            this.listResourcesView.Font = new System.Drawing.Font("Consolas", 8F);
            this.listResourcesView.FullRowSelect = true;
            this.listResourcesView.GridLines = true;
            this.listResourcesView.HeaderStyle = System.Windows.Forms.ColumnHeaderStyle.Nonclickable;
            this.listResourcesView.HideSelection = false;
            this.listResourcesView.Location = new System.Drawing.Point(0, 0);
            this.listResourcesView.Name = "listResourcesView";
            this.listResourcesView.Size = new System.Drawing.Size(705, 702);
            this.listResourcesView.TabIndex = 0;
            this.listResourcesView.UseCompatibleStateImageBehavior = false;
            this.listResourcesView.View = System.Windows.Forms.View.Details;
            // 
            // resourceInfoRidHeader
            // 
            this.resourceInfoRidHeader.Text = "RID64";
            this.resourceInfoRidHeader.Width = 136;
            // 
            // resourceInfoIdHeader
            // 
            this.resourceInfoIdHeader.Text = "ResourceID";
            this.resourceInfoIdHeader.Width = 951;
            // 
            // resourceInfoRefCountHeader
            // 
            this.resourceInfoRefCountHeader.Text = "Ref Count";
            this.resourceInfoRefCountHeader.Width = 87;
            // 
            // resourceInfoHeaderRefCountHeader
            // 
            this.resourceInfoHeaderRefCountHeader.Text = "Header Ref Count";
            this.resourceInfoHeaderRefCountHeader.Width = 126;
            // 
            // resourceDiffStatusHeader
            // 
            this.resourceDiffStatusHeader.Text = "Diff";
            // 
            // resourceActualSystemMemoryHeader
            // 
            this.resourceActualSystemMemoryHeader.Text = "Sys Mem";
            this.resourceActualSystemMemoryHeader.Width = 68;
            // 
            // tabAllocHistory
            // 
            this.tabAllocHistory.Controls.Add(this.splitContainer7);
            this.tabAllocHistory.Location = new System.Drawing.Point(4, 22);
            this.tabAllocHistory.Name = "tabAllocHistory";
            this.tabAllocHistory.Padding = new System.Windows.Forms.Padding(3);
            this.tabAllocHistory.Size = new System.Drawing.Size(1432, 730);
            this.tabAllocHistory.TabIndex = 5;
            this.tabAllocHistory.Text = "Allocation History";
            this.tabAllocHistory.UseVisualStyleBackColor = true;
            // 
            // splitContainer7
            // 
            this.splitContainer7.Dock = System.Windows.Forms.DockStyle.Fill;
            this.splitContainer7.FixedPanel = System.Windows.Forms.FixedPanel.Panel1;
            this.splitContainer7.IsSplitterFixed = true;
            this.splitContainer7.Location = new System.Drawing.Point(3, 3);
            this.splitContainer7.Name = "splitContainer7";
            this.splitContainer7.Orientation = System.Windows.Forms.Orientation.Horizontal;
            // 
            // splitContainer7.Panel1
            // 
            this.splitContainer7.Panel1.Controls.Add(this.checkBoxHidePageMarkers);
            this.splitContainer7.Panel1.Controls.Add(this.hideFrameMarkersCheckBox);
            this.splitContainer7.Panel1.Controls.Add(this.label3);
            this.splitContainer7.Panel1.Controls.Add(this.textBoxMaxAddress);
            this.splitContainer7.Panel1.Controls.Add(this.label4);
            this.splitContainer7.Panel1.Controls.Add(this.textBoxMinAddress);
            this.splitContainer7.Panel1.Controls.Add(this.checkBoxInvertCalltree);
            this.splitContainer7.Panel1.Controls.Add(this.label19);
            this.splitContainer7.Panel1.Controls.Add(this.comboBoxFreeThread);
            this.splitContainer7.Panel1.Controls.Add(this.checkBoxAutoZoom);
            this.splitContainer7.Panel1.Controls.Add(this.label15);
            this.splitContainer7.Panel1.Controls.Add(this.textBoxMaxSize);
            this.splitContainer7.Panel1.Controls.Add(this.label14);
            this.splitContainer7.Panel1.Controls.Add(this.textBoxMinSize);
            this.splitContainer7.Panel1.Controls.Add(this.label13);
            this.splitContainer7.Panel1.Controls.Add(this.comboBoxAllocThread);
            this.splitContainer7.Panel1.Controls.Add(this.label12);
            this.splitContainer7.Panel1.Controls.Add(this.comboBoxPool);
            // 
            // splitContainer7.Panel2
            // 
            this.splitContainer7.Panel2.Controls.Add(this.splitContainer5);
            this.splitContainer7.Size = new System.Drawing.Size(1426, 724);
            this.splitContainer7.SplitterDistance = 68;
            this.splitContainer7.TabIndex = 1;
            // 
            // checkBoxHidePageMarkers
            // 
            this.checkBoxHidePageMarkers.AutoSize = true;
            this.checkBoxHidePageMarkers.Location = new System.Drawing.Point(360, 10);
            this.checkBoxHidePageMarkers.Name = "checkBoxHidePageMarkers";
            this.checkBoxHidePageMarkers.Size = new System.Drawing.Size(117, 17);
            this.checkBoxHidePageMarkers.TabIndex = 25;
            this.checkBoxHidePageMarkers.Text = "Hide Page Markers";
            this.checkBoxHidePageMarkers.UseVisualStyleBackColor = true;
            this.checkBoxHidePageMarkers.CheckedChanged += new System.EventHandler(this.checkBoxHidePageMarkers_CheckedChanged);
            // 
            // hideFrameMarkersCheckBox
            // 
            this.hideFrameMarkersCheckBox.AutoSize = true;
            this.hideFrameMarkersCheckBox.Location = new System.Drawing.Point(233, 10);
            this.hideFrameMarkersCheckBox.Name = "hideFrameMarkersCheckBox";
            this.hideFrameMarkersCheckBox.Size = new System.Drawing.Size(121, 17);
            this.hideFrameMarkersCheckBox.TabIndex = 24;
            this.hideFrameMarkersCheckBox.Text = "Hide Frame Markers";
            this.hideFrameMarkersCheckBox.UseVisualStyleBackColor = true;
            this.hideFrameMarkersCheckBox.CheckedChanged += new System.EventHandler(this.hideFrameMarkersCheckBox_CheckedChanged);
            // 
            // label3
            // 
            this.label3.AutoSize = true;
            this.label3.Location = new System.Drawing.Point(1075, 41);
            this.label3.Name = "label3";
            this.label3.Size = new System.Drawing.Size(67, 13);
            this.label3.TabIndex = 23;
            this.label3.Text = "Max address";
            // 
            // textBoxMaxAddress
            // 
            this.textBoxMaxAddress.Location = new System.Drawing.Point(1148, 38);
            this.textBoxMaxAddress.Name = "textBoxMaxAddress";
            this.textBoxMaxAddress.Size = new System.Drawing.Size(125, 20);
            this.textBoxMaxAddress.TabIndex = 22;
            this.textBoxMaxAddress.TabStop = false;
            this.textBoxMaxAddress.Text = "0x0000000000000000";
            this.textBoxMaxAddress.TextAlign = System.Windows.Forms.HorizontalAlignment.Right;
            this.textBoxMaxAddress.KeyDown += new System.Windows.Forms.KeyEventHandler(this.textBoxMaxAddress_KeyDown);
            this.textBoxMaxAddress.Validated += new System.EventHandler(this.textBoxMaxAddress_TextChanged);
            // 
            // label4
            // 
            this.label4.AutoSize = true;
            this.label4.Location = new System.Drawing.Point(870, 41);
            this.label4.Name = "label4";
            this.label4.Size = new System.Drawing.Size(64, 13);
            this.label4.TabIndex = 21;
            this.label4.Text = "Min address";
            // 
            // textBoxMinAddress
            // 
            this.textBoxMinAddress.Location = new System.Drawing.Point(940, 38);
            this.textBoxMinAddress.Name = "textBoxMinAddress";
            this.textBoxMinAddress.Size = new System.Drawing.Size(129, 20);
            this.textBoxMinAddress.TabIndex = 20;
            this.textBoxMinAddress.TabStop = false;
            this.textBoxMinAddress.Text = "0x0000000000000000";
            this.textBoxMinAddress.TextAlign = System.Windows.Forms.HorizontalAlignment.Right;
            this.textBoxMinAddress.KeyDown += new System.Windows.Forms.KeyEventHandler(this.textBoxMinAddress_KeyDown);
            this.textBoxMinAddress.Validated += new System.EventHandler(this.textBoxMinAddress_TextChanged);
            // 
            // checkBoxInvertCalltree
            // 
            this.checkBoxInvertCalltree.AutoSize = true;
            this.checkBoxInvertCalltree.Location = new System.Drawing.Point(543, 10);
            this.checkBoxInvertCalltree.Name = "checkBoxInvertCalltree";
            this.checkBoxInvertCalltree.Size = new System.Drawing.Size(91, 17);
            this.checkBoxInvertCalltree.TabIndex = 19;
            this.checkBoxInvertCalltree.Text = "Invert Calltree";
            this.checkBoxInvertCalltree.UseVisualStyleBackColor = true;
            this.checkBoxInvertCalltree.CheckedChanged += new System.EventHandler(this.checkBoxInvertCalltree_CheckedChanged);
            // 
            // label19
            // 
            this.label19.AutoSize = true;
            this.label19.Location = new System.Drawing.Point(321, 41);
            this.label19.Name = "label19";
            this.label19.Size = new System.Drawing.Size(75, 13);
            this.label19.TabIndex = 18;
            this.label19.Text = "Freeing thread";
            // 
            // comboBoxFreeThread
            // 
            this.comboBoxFreeThread.FormattingEnabled = true;
            this.comboBoxFreeThread.Items.AddRange(new object[] {
            "ALL"});
            this.comboBoxFreeThread.Location = new System.Drawing.Point(402, 38);
            this.comboBoxFreeThread.Name = "comboBoxFreeThread";
            this.comboBoxFreeThread.Size = new System.Drawing.Size(187, 21);
            this.comboBoxFreeThread.TabIndex = 17;
            this.comboBoxFreeThread.Text = "ALL";
            this.comboBoxFreeThread.SelectedIndexChanged += new System.EventHandler(this.comboBoxFreeThread_SelectedIndexChanged);
            // 
            // checkBoxAutoZoom
            // 
            this.checkBoxAutoZoom.AutoSize = true;
            this.checkBoxAutoZoom.Checked = true;
            this.checkBoxAutoZoom.CheckState = System.Windows.Forms.CheckState.Checked;
            this.checkBoxAutoZoom.Location = new System.Drawing.Point(151, 10);
            this.checkBoxAutoZoom.Name = "checkBoxAutoZoom";
            this.checkBoxAutoZoom.Size = new System.Drawing.Size(76, 17);
            this.checkBoxAutoZoom.TabIndex = 16;
            this.checkBoxAutoZoom.Text = "Auto zoom";
            this.checkBoxAutoZoom.UseVisualStyleBackColor = true;
            this.checkBoxAutoZoom.CheckedChanged += new System.EventHandler(this.checkBoxAutoZoom_CheckedChanged);
            // 
            // label15
            // 
            this.label15.AutoSize = true;
            this.label15.Location = new System.Drawing.Point(730, 41);
            this.label15.Name = "label15";
            this.label15.Size = new System.Drawing.Size(48, 13);
            this.label15.TabIndex = 15;
            this.label15.Text = "Max size";
            // 
            // textBoxMaxSize
            // 
            this.textBoxMaxSize.Location = new System.Drawing.Point(784, 38);
            this.textBoxMaxSize.Name = "textBoxMaxSize";
            this.textBoxMaxSize.Size = new System.Drawing.Size(56, 20);
            this.textBoxMaxSize.TabIndex = 14;
            this.textBoxMaxSize.TabStop = false;
            this.textBoxMaxSize.Text = "0";
            this.textBoxMaxSize.TextAlign = System.Windows.Forms.HorizontalAlignment.Right;
            this.textBoxMaxSize.KeyDown += new System.Windows.Forms.KeyEventHandler(this.textBoxMaxSize_KeyDown);
            this.textBoxMaxSize.Validated += new System.EventHandler(this.textBoxMaxSize_TextChanged);
            // 
            // label14
            // 
            this.label14.AutoSize = true;
            this.label14.Location = new System.Drawing.Point(617, 41);
            this.label14.Name = "label14";
            this.label14.Size = new System.Drawing.Size(45, 13);
            this.label14.TabIndex = 13;
            this.label14.Text = "Min size";
            // 
            // textBoxMinSize
            // 
            this.textBoxMinSize.Location = new System.Drawing.Point(668, 38);
            this.textBoxMinSize.Name = "textBoxMinSize";
            this.textBoxMinSize.Size = new System.Drawing.Size(56, 20);
            this.textBoxMinSize.TabIndex = 12;
            this.textBoxMinSize.TabStop = false;
            this.textBoxMinSize.Text = "0";
            this.textBoxMinSize.TextAlign = System.Windows.Forms.HorizontalAlignment.Right;
            this.textBoxMinSize.KeyDown += new System.Windows.Forms.KeyEventHandler(this.textBoxMinSize_KeyDown);
            this.textBoxMinSize.Validated += new System.EventHandler(this.textBoxMinSize_TextChanged);
            // 
            // label13
            // 
            this.label13.AutoSize = true;
            this.label13.Location = new System.Drawing.Point(36, 41);
            this.label13.Name = "label13";
            this.label13.Size = new System.Drawing.Size(86, 13);
            this.label13.TabIndex = 3;
            this.label13.Text = "Allocating thread";
            // 
            // comboBoxAllocThread
            // 
            this.comboBoxAllocThread.FormattingEnabled = true;
            this.comboBoxAllocThread.Items.AddRange(new object[] {
            "ALL"});
            this.comboBoxAllocThread.Location = new System.Drawing.Point(128, 38);
            this.comboBoxAllocThread.Name = "comboBoxAllocThread";
            this.comboBoxAllocThread.Size = new System.Drawing.Size(187, 21);
            this.comboBoxAllocThread.TabIndex = 2;
            this.comboBoxAllocThread.Text = "ALL";
            this.comboBoxAllocThread.SelectedIndexChanged += new System.EventHandler(this.comboBoxAllocThread_SelectedIndexChanged);
            // 
            // label12
            // 
            this.label12.AutoSize = true;
            this.label12.Location = new System.Drawing.Point(5, 11);
            this.label12.Name = "label12";
            this.label12.Size = new System.Drawing.Size(28, 13);
            this.label12.TabIndex = 1;
            this.label12.Text = "Pool";
            // 
            // comboBoxPool
            // 
            this.comboBoxPool.FormattingEnabled = true;
            this.comboBoxPool.Location = new System.Drawing.Point(39, 8);
            this.comboBoxPool.Name = "comboBoxPool";
            this.comboBoxPool.Size = new System.Drawing.Size(88, 21);
            this.comboBoxPool.TabIndex = 0;
            this.comboBoxPool.SelectedIndexChanged += new System.EventHandler(this.comboBoxPool_SelectedIndexChanged);
            // 
            // splitContainer5
            // 
            this.splitContainer5.Dock = System.Windows.Forms.DockStyle.Fill;
            this.splitContainer5.Location = new System.Drawing.Point(0, 0);
            this.splitContainer5.Name = "splitContainer5";
            // 
            // splitContainer5.Panel1
            // 
            this.splitContainer5.Panel1.Controls.Add(this.splitContainer6);
            // 
            // splitContainer5.Panel2
            // 
            this.splitContainer5.Panel2.Controls.Add(this.callTree);
            this.splitContainer5.Size = new System.Drawing.Size(1426, 652);
            this.splitContainer5.SplitterDistance = 634;
            this.splitContainer5.TabIndex = 0;
            // 
            // splitContainer6
            // 
            this.splitContainer6.BorderStyle = System.Windows.Forms.BorderStyle.Fixed3D;
            this.splitContainer6.Dock = System.Windows.Forms.DockStyle.Fill;
            this.splitContainer6.Location = new System.Drawing.Point(0, 0);
            this.splitContainer6.Name = "splitContainer6";
            this.splitContainer6.Orientation = System.Windows.Forms.Orientation.Horizontal;
            // 
            // splitContainer6.Panel1
            // 
            this.splitContainer6.Panel1.Controls.Add(this.timeLine);
            // 
            // splitContainer6.Panel2
            // 
            this.splitContainer6.Panel2.Controls.Add(this.tabControl2);
            this.splitContainer6.Size = new System.Drawing.Size(634, 652);
            this.splitContainer6.SplitterDistance = 235;
            this.splitContainer6.TabIndex = 0;
            // 
            // timeLine
            // 
            this.timeLine.BackColor = System.Drawing.Color.White;
            this.timeLine.Dock = System.Windows.Forms.DockStyle.Fill;
            this.timeLine.HideFrameMarkers = false;
            this.timeLine.HidePageMarkers = false;
            this.timeLine.Location = new System.Drawing.Point(0, 0);
            this.timeLine.Name = "timeLine";
            this.timeLine.Size = new System.Drawing.Size(630, 231);
            this.timeLine.TabIndex = 0;
            this.toolTip1.SetToolTip(this.timeLine, "time line");
            this.timeLine.MarkerAltClickedEvent += new memorytrackerguipart.TimeLine.MarkerAltClickedEventHandler(this.timeLine_MarkerAltClickedEvent);
            // 
            // tabControl2
            // 
            this.tabControl2.Controls.Add(this.tabPageMemoryMap);
            this.tabControl2.Controls.Add(this.tabPageMemoryStats);
            this.tabControl2.Dock = System.Windows.Forms.DockStyle.Fill;
            this.tabControl2.Location = new System.Drawing.Point(0, 0);
            this.tabControl2.Name = "tabControl2";
            this.tabControl2.SelectedIndex = 0;
            this.tabControl2.Size = new System.Drawing.Size(630, 409);
            this.tabControl2.TabIndex = 1;
            // 
            // tabPageMemoryMap
            // 
            this.tabPageMemoryMap.Controls.Add(this.splitContainer8);
            this.tabPageMemoryMap.Location = new System.Drawing.Point(4, 22);
            this.tabPageMemoryMap.Name = "tabPageMemoryMap";
            this.tabPageMemoryMap.Padding = new System.Windows.Forms.Padding(3);
            this.tabPageMemoryMap.Size = new System.Drawing.Size(622, 383);
            this.tabPageMemoryMap.TabIndex = 0;
            this.tabPageMemoryMap.Text = "Map";
            this.tabPageMemoryMap.UseVisualStyleBackColor = true;
            // 
            // splitContainer8
            // 
            this.splitContainer8.Dock = System.Windows.Forms.DockStyle.Fill;
            this.splitContainer8.IsSplitterFixed = true;
            this.splitContainer8.Location = new System.Drawing.Point(3, 3);
            this.splitContainer8.Name = "splitContainer8";
            this.splitContainer8.Orientation = System.Windows.Forms.Orientation.Horizontal;
            // 
            // splitContainer8.Panel1
            // 
            this.splitContainer8.Panel1.Controls.Add(this.label18);
            this.splitContainer8.Panel1.Controls.Add(this.textBoxBinHeight);
            this.splitContainer8.Panel1.Controls.Add(this.label17);
            this.splitContainer8.Panel1.Controls.Add(this.textBoxBinWidth);
            this.splitContainer8.Panel1.Controls.Add(this.label16);
            this.splitContainer8.Panel1.Controls.Add(this.textBoxBytesPerBin);
            // 
            // splitContainer8.Panel2
            // 
            this.splitContainer8.Panel2.Controls.Add(this.memoryStateView);
            this.splitContainer8.Size = new System.Drawing.Size(616, 377);
            this.splitContainer8.SplitterDistance = 25;
            this.splitContainer8.SplitterWidth = 1;
            this.splitContainer8.TabIndex = 1;
            // 
            // label18
            // 
            this.label18.AutoSize = true;
            this.label18.Location = new System.Drawing.Point(297, 10);
            this.label18.Name = "label18";
            this.label18.Size = new System.Drawing.Size(54, 13);
            this.label18.TabIndex = 19;
            this.label18.Text = "Bin height";
            // 
            // textBoxBinHeight
            // 
            this.textBoxBinHeight.Location = new System.Drawing.Point(357, 7);
            this.textBoxBinHeight.Name = "textBoxBinHeight";
            this.textBoxBinHeight.Size = new System.Drawing.Size(56, 20);
            this.textBoxBinHeight.TabIndex = 18;
            this.textBoxBinHeight.TabStop = false;
            this.textBoxBinHeight.Text = "4";
            this.textBoxBinHeight.TextAlign = System.Windows.Forms.HorizontalAlignment.Right;
            this.textBoxBinHeight.KeyDown += new System.Windows.Forms.KeyEventHandler(this.textBoxBinHeight_KeyDown);
            this.textBoxBinHeight.Validated += new System.EventHandler(this.textBoxBinHeight_TextChanged);
            // 
            // label17
            // 
            this.label17.AutoSize = true;
            this.label17.Location = new System.Drawing.Point(179, 10);
            this.label17.Name = "label17";
            this.label17.Size = new System.Drawing.Size(50, 13);
            this.label17.TabIndex = 17;
            this.label17.Text = "Bin width";
            // 
            // textBoxBinWidth
            // 
            this.textBoxBinWidth.Location = new System.Drawing.Point(235, 7);
            this.textBoxBinWidth.Name = "textBoxBinWidth";
            this.textBoxBinWidth.Size = new System.Drawing.Size(56, 20);
            this.textBoxBinWidth.TabIndex = 16;
            this.textBoxBinWidth.TabStop = false;
            this.textBoxBinWidth.Text = "4";
            this.textBoxBinWidth.TextAlign = System.Windows.Forms.HorizontalAlignment.Right;
            this.textBoxBinWidth.KeyDown += new System.Windows.Forms.KeyEventHandler(this.textBoxBinWidth_KeyDown);
            this.textBoxBinWidth.Validated += new System.EventHandler(this.textBoxBinWidth_TextChanged);
            // 
            // label16
            // 
            this.label16.AutoSize = true;
            this.label16.Location = new System.Drawing.Point(5, 10);
            this.label16.Name = "label16";
            this.label16.Size = new System.Drawing.Size(68, 13);
            this.label16.TabIndex = 15;
            this.label16.Text = "Bytes per bin";
            // 
            // textBoxBytesPerBin
            // 
            this.textBoxBytesPerBin.Location = new System.Drawing.Point(79, 7);
            this.textBoxBytesPerBin.Name = "textBoxBytesPerBin";
            this.textBoxBytesPerBin.Size = new System.Drawing.Size(56, 20);
            this.textBoxBytesPerBin.TabIndex = 14;
            this.textBoxBytesPerBin.TabStop = false;
            this.textBoxBytesPerBin.Text = "1024";
            this.textBoxBytesPerBin.TextAlign = System.Windows.Forms.HorizontalAlignment.Right;
            this.textBoxBytesPerBin.KeyDown += new System.Windows.Forms.KeyEventHandler(this.textBoxBytesPerBin_KeyDown);
            this.textBoxBytesPerBin.Validated += new System.EventHandler(this.textBoxBytesPerBin_TextChanged);
            // 
            // memoryStateView
            // 
            this.memoryStateView.Dock = System.Windows.Forms.DockStyle.Fill;
            this.memoryStateView.Location = new System.Drawing.Point(0, 0);
            this.memoryStateView.Name = "memoryStateView";
            this.memoryStateView.Size = new System.Drawing.Size(616, 351);
            this.memoryStateView.TabIndex = 0;
            this.toolTip1.SetToolTip(this.memoryStateView, "memory state view");
            // 
            // tabPageMemoryStats
            // 
            this.tabPageMemoryStats.Controls.Add(this.panel1);
            this.tabPageMemoryStats.Location = new System.Drawing.Point(4, 22);
            this.tabPageMemoryStats.Name = "tabPageMemoryStats";
            this.tabPageMemoryStats.Padding = new System.Windows.Forms.Padding(3);
            this.tabPageMemoryStats.Size = new System.Drawing.Size(622, 383);
            this.tabPageMemoryStats.TabIndex = 1;
            this.tabPageMemoryStats.Text = "Stats";
            this.tabPageMemoryStats.UseVisualStyleBackColor = true;
            // 
            // panel1
            // 
            this.panel1.AutoScroll = true;
            this.panel1.Controls.Add(this.memoryStateStatsView);
            this.panel1.Dock = System.Windows.Forms.DockStyle.Fill;
            this.panel1.Location = new System.Drawing.Point(3, 3);
            this.panel1.Name = "panel1";
            this.panel1.Size = new System.Drawing.Size(616, 377);
            this.panel1.TabIndex = 1;
            // 
            // memoryStateStatsView
            // 
            this.memoryStateStatsView.Location = new System.Drawing.Point(0, 0);
            this.memoryStateStatsView.Name = "memoryStateStatsView";
            this.memoryStateStatsView.Size = new System.Drawing.Size(1040, 360);
            this.memoryStateStatsView.TabIndex = 0;
            this.memoryStateStatsView.Text = "memoryStateStatsView";
            // 
            // callTree
            // 
            this.callTree.BackColor = System.Drawing.SystemColors.Window;
            this.callTree.Columns.Add(this.callTreeColumn_Function);
            this.callTree.Columns.Add(this.callTreeColumn_AllocSize);
            this.callTree.Columns.Add(this.callTreeColumn_AllocCount);
            this.callTree.DefaultToolTipProvider = null;
            this.callTree.Dock = System.Windows.Forms.DockStyle.Fill;
            this.callTree.DragDropMarkColor = System.Drawing.Color.Black;
            this.callTree.LineColor = System.Drawing.SystemColors.ControlDark;
            this.callTree.LoadOnDemand = true;
            this.callTree.Location = new System.Drawing.Point(0, 0);
            this.callTree.Model = null;
            this.callTree.Name = "callTree";
            this.callTree.NodeControls.Add(this.nodeTextBox1);
            this.callTree.NodeControls.Add(this.nodeTextBox2);
            this.callTree.NodeControls.Add(this.nodeTextBox3);
            this.callTree.RowBackgroundControl = null;
            this.callTree.ScrollFirstColumnOnly = false;
            this.callTree.SelectedNode = null;
            this.callTree.Size = new System.Drawing.Size(788, 652);
            this.callTree.TabIndex = 0;
            this.callTree.Text = "Call tree";
            this.callTree.UseColumns = true;
            // 
            // callTreeColumn_Function
            // 
            this.callTreeColumn_Function.Header = "Function";
            this.callTreeColumn_Function.SortOrder = System.Windows.Forms.SortOrder.None;
            this.callTreeColumn_Function.TooltipText = null;
            this.callTreeColumn_Function.Width = 575;
            // 
            // callTreeColumn_AllocSize
            // 
            this.callTreeColumn_AllocSize.Header = "Size";
            this.callTreeColumn_AllocSize.SortOrder = System.Windows.Forms.SortOrder.Descending;
            this.callTreeColumn_AllocSize.TextAlign = System.Windows.Forms.HorizontalAlignment.Right;
            this.callTreeColumn_AllocSize.TooltipText = null;
            this.callTreeColumn_AllocSize.Width = 100;
            // 
            // callTreeColumn_AllocCount
            // 
            this.callTreeColumn_AllocCount.Header = "Count";
            this.callTreeColumn_AllocCount.SortOrder = System.Windows.Forms.SortOrder.None;
            this.callTreeColumn_AllocCount.TextAlign = System.Windows.Forms.HorizontalAlignment.Right;
            this.callTreeColumn_AllocCount.TooltipText = null;
            this.callTreeColumn_AllocCount.Width = 100;
            // 
            // nodeTextBox1
            // 
            this.nodeTextBox1.DataPropertyName = "Text";
            this.nodeTextBox1.EditEnabled = false;
            this.nodeTextBox1.IncrementalSearchEnabled = true;
            this.nodeTextBox1.LeftMargin = 3;
            this.nodeTextBox1.ParentColumn = this.callTreeColumn_Function;
            // 
            // nodeTextBox2
            // 
            this.nodeTextBox2.DataPropertyName = "AllocSize";
            this.nodeTextBox2.EditEnabled = false;
            this.nodeTextBox2.IncrementalSearchEnabled = true;
            this.nodeTextBox2.LeftMargin = 3;
            this.nodeTextBox2.ParentColumn = this.callTreeColumn_AllocSize;
            this.nodeTextBox2.TextAlign = System.Windows.Forms.HorizontalAlignment.Right;
            // 
            // nodeTextBox3
            // 
            this.nodeTextBox3.DataPropertyName = "AllocCount";
            this.nodeTextBox3.EditEnabled = false;
            this.nodeTextBox3.IncrementalSearchEnabled = true;
            this.nodeTextBox3.LeftMargin = 3;
            this.nodeTextBox3.ParentColumn = this.callTreeColumn_AllocCount;
            this.nodeTextBox3.TextAlign = System.Windows.Forms.HorizontalAlignment.Right;
            // 
            // menuMain
            // 
            this.menuMain.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.toolStripMenuItem1,
            this.viewToolStripMenuItem,
            this.settingsToolStripMenuItem});
            this.menuMain.Location = new System.Drawing.Point(0, 0);
            this.menuMain.Name = "menuMain";
            this.menuMain.Size = new System.Drawing.Size(1440, 24);
            this.menuMain.TabIndex = 6;
            this.menuMain.Text = "menuStrip1";
            // 
            // toolStripMenuItem1
            // 
            this.toolStripMenuItem1.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.saveSnapshotToolStripMenuItem,
            this.saveSnapshotWithAllocationHistoryToolStripMenuItem,
            this.loadSnapshotToolStripMenuItem,
            this.diffSnapshotToolStripMenuItem,
            this.analyzeMemoryToolStripMenuItem});
            this.toolStripMenuItem1.Name = "toolStripMenuItem1";
            this.toolStripMenuItem1.Size = new System.Drawing.Size(81, 20);
            this.toolStripMenuItem1.Text = "Commands";
            // 
            // saveSnapshotToolStripMenuItem
            // 
            this.saveSnapshotToolStripMenuItem.Name = "saveSnapshotToolStripMenuItem";
            this.saveSnapshotToolStripMenuItem.Size = new System.Drawing.Size(283, 22);
            this.saveSnapshotToolStripMenuItem.Text = "Save Snapshot...";
            this.saveSnapshotToolStripMenuItem.Click += new System.EventHandler(this.saveSnapshotToolStripMenuItem_Click);
            // 
            // saveSnapshotWithAllocationHistoryToolStripMenuItem
            // 
            this.saveSnapshotWithAllocationHistoryToolStripMenuItem.Name = "saveSnapshotWithAllocationHistoryToolStripMenuItem";
            this.saveSnapshotWithAllocationHistoryToolStripMenuItem.Size = new System.Drawing.Size(283, 22);
            this.saveSnapshotWithAllocationHistoryToolStripMenuItem.Text = "Save Snapshot with Allocation History...";
            this.saveSnapshotWithAllocationHistoryToolStripMenuItem.Click += new System.EventHandler(this.saveSnapshotWithHistoryToolStripMenuItem_Click);
            // 
            // loadSnapshotToolStripMenuItem
            // 
            this.loadSnapshotToolStripMenuItem.Name = "loadSnapshotToolStripMenuItem";
            this.loadSnapshotToolStripMenuItem.Size = new System.Drawing.Size(283, 22);
            this.loadSnapshotToolStripMenuItem.Text = "Load Snapshot...";
            this.loadSnapshotToolStripMenuItem.Click += new System.EventHandler(this.loadSnapshotToolStripMenuItem_Click);
            // 
            // diffSnapshotToolStripMenuItem
            // 
            this.diffSnapshotToolStripMenuItem.Name = "diffSnapshotToolStripMenuItem";
            this.diffSnapshotToolStripMenuItem.Size = new System.Drawing.Size(283, 22);
            this.diffSnapshotToolStripMenuItem.Text = "Diff Snapshots...";
            this.diffSnapshotToolStripMenuItem.Click += new System.EventHandler(this.diffSnapshotToolStripMenuItem_Click);
            // 
            // analyzeMemoryToolStripMenuItem
            // 
            this.analyzeMemoryToolStripMenuItem.Name = "analyzeMemoryToolStripMenuItem";
            this.analyzeMemoryToolStripMenuItem.Size = new System.Drawing.Size(283, 22);
            this.analyzeMemoryToolStripMenuItem.Text = "Analyze Memory";
            this.analyzeMemoryToolStripMenuItem.Click += new System.EventHandler(this.analyzeMemoryToolStripMenuItem_Click);
            // 
            // viewToolStripMenuItem
            // 
            this.viewToolStripMenuItem.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.sizesInMbToolStripMenuItem,
            this.scopesToolStripMenuItem});
            this.viewToolStripMenuItem.Name = "viewToolStripMenuItem";
            this.viewToolStripMenuItem.Size = new System.Drawing.Size(44, 20);
            this.viewToolStripMenuItem.Text = "View";
            // 
            // sizesInMbToolStripMenuItem
            // 
            this.sizesInMbToolStripMenuItem.CheckOnClick = true;
            this.sizesInMbToolStripMenuItem.Name = "sizesInMbToolStripMenuItem";
            this.sizesInMbToolStripMenuItem.ShortcutKeys = ((System.Windows.Forms.Keys)((System.Windows.Forms.Keys.M | System.Windows.Forms.Keys.Control)));
            this.sizesInMbToolStripMenuItem.Size = new System.Drawing.Size(189, 22);
            this.sizesInMbToolStripMenuItem.Text = "Size in Mbyte";
            this.sizesInMbToolStripMenuItem.Click += new System.EventHandler(this.sizesInMbToolStripMenuItem_Click);
            // 
            // scopesToolStripMenuItem
            // 
            this.scopesToolStripMenuItem.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.scopeNoneToolStripMenuItem,
            this.scopeResourceSimplifiedToolStripMenuItem,
            this.scopeResourceOwnersToolStripMenuItem,
            this.scopeAllToolStripMenuItem});
            this.scopesToolStripMenuItem.Name = "scopesToolStripMenuItem";
            this.scopesToolStripMenuItem.Size = new System.Drawing.Size(189, 22);
            this.scopesToolStripMenuItem.Text = "Scopes";
            // 
            // scopeNoneToolStripMenuItem
            // 
            this.scopeNoneToolStripMenuItem.Name = "scopeNoneToolStripMenuItem";
            this.scopeNoneToolStripMenuItem.Size = new System.Drawing.Size(276, 22);
            this.scopeNoneToolStripMenuItem.Text = "Show no scopes";
            this.scopeNoneToolStripMenuItem.Click += new System.EventHandler(this.scopeNoneToolStripMenuItem_Click);
            // 
            // scopeResourceSimplifiedToolStripMenuItem
            // 
            this.scopeResourceSimplifiedToolStripMenuItem.Name = "scopeResourceSimplifiedToolStripMenuItem";
            this.scopeResourceSimplifiedToolStripMenuItem.Size = new System.Drawing.Size(276, 22);
            this.scopeResourceSimplifiedToolStripMenuItem.Text = "Show scopes with simplified resources";
            this.scopeResourceSimplifiedToolStripMenuItem.Click += new System.EventHandler(this.scopeResourceSimplifiedToolStripMenuItem_Click);
            // 
            // scopeResourceOwnersToolStripMenuItem
            // 
            this.scopeResourceOwnersToolStripMenuItem.Name = "scopeResourceOwnersToolStripMenuItem";
            this.scopeResourceOwnersToolStripMenuItem.Size = new System.Drawing.Size(276, 22);
            this.scopeResourceOwnersToolStripMenuItem.Text = "Show scopes with resource owners";
            this.scopeResourceOwnersToolStripMenuItem.Click += new System.EventHandler(this.scopeResourceOwnersToolStripMenuItem_Click);
            // 
            // scopeAllToolStripMenuItem
            // 
            this.scopeAllToolStripMenuItem.Name = "scopeAllToolStripMenuItem";
            this.scopeAllToolStripMenuItem.Size = new System.Drawing.Size(276, 22);
            this.scopeAllToolStripMenuItem.Text = "Show all scopes";
            this.scopeAllToolStripMenuItem.Click += new System.EventHandler(this.scopeAllToolStripMenuItem_Click);
            // 
            // settingsToolStripMenuItem
            // 
            this.settingsToolStripMenuItem.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.setSymbolPathToolStripMenuItem});
            this.settingsToolStripMenuItem.Name = "settingsToolStripMenuItem";
            this.settingsToolStripMenuItem.Size = new System.Drawing.Size(61, 20);
            this.settingsToolStripMenuItem.Text = "Settings";
            // 
            // setSymbolPathToolStripMenuItem
            // 
            this.setSymbolPathToolStripMenuItem.Name = "setSymbolPathToolStripMenuItem";
            this.setSymbolPathToolStripMenuItem.Size = new System.Drawing.Size(168, 22);
            this.setSymbolPathToolStripMenuItem.Text = "Set symbol path...";
            this.setSymbolPathToolStripMenuItem.Click += new System.EventHandler(this.setSymbolPathToolStripMenuItem_Click);
            // 
            // label7
            // 
            this.label7.AutoSize = true;
            this.label7.Location = new System.Drawing.Point(197, 11);
            this.label7.Name = "label7";
            this.label7.Size = new System.Drawing.Size(27, 13);
            this.label7.TabIndex = 16;
            this.label7.Text = "Size";
            // 
            // label8
            // 
            this.label8.AutoSize = true;
            this.label8.Location = new System.Drawing.Point(772, 11);
            this.label8.Name = "label8";
            this.label8.Size = new System.Drawing.Size(212, 13);
            this.label8.TabIndex = 15;
            this.label8.Text = "Used: 0   Free: 0   Allocs: 0   Free Blocks: 0";
            // 
            // textBox1
            // 
            this.textBox1.Location = new System.Drawing.Point(658, 8);
            this.textBox1.Name = "textBox1";
            this.textBox1.Size = new System.Drawing.Size(56, 20);
            this.textBox1.TabIndex = 14;
            this.textBox1.TabStop = false;
            this.textBox1.Text = "1024";
            this.textBox1.TextAlign = System.Windows.Forms.HorizontalAlignment.Right;
            // 
            // comboBox1
            // 
            this.comboBox1.FormattingEnabled = true;
            this.comboBox1.Items.AddRange(new object[] {
            "Normal",
            "Alternate",
            "Age",
            "Size"});
            this.comboBox1.Location = new System.Drawing.Point(564, 8);
            this.comboBox1.Name = "comboBox1";
            this.comboBox1.Size = new System.Drawing.Size(88, 21);
            this.comboBox1.TabIndex = 13;
            this.comboBox1.Text = "Normal";
            // 
            // label9
            // 
            this.label9.AutoSize = true;
            this.label9.Location = new System.Drawing.Point(513, 11);
            this.label9.Name = "label9";
            this.label9.Size = new System.Drawing.Size(45, 13);
            this.label9.TabIndex = 12;
            this.label9.Text = "Coloring";
            // 
            // textBox2
            // 
            this.textBox2.Location = new System.Drawing.Point(404, 8);
            this.textBox2.Name = "textBox2";
            this.textBox2.Size = new System.Drawing.Size(56, 20);
            this.textBox2.TabIndex = 11;
            this.textBox2.TabStop = false;
            this.textBox2.Text = "128";
            this.textBox2.TextAlign = System.Windows.Forms.HorizontalAlignment.Right;
            // 
            // textBox3
            // 
            this.textBox3.Location = new System.Drawing.Point(230, 8);
            this.textBox3.Name = "textBox3";
            this.textBox3.Size = new System.Drawing.Size(56, 20);
            this.textBox3.TabIndex = 10;
            this.textBox3.TabStop = false;
            this.textBox3.Text = "B400000";
            this.textBox3.TextAlign = System.Windows.Forms.HorizontalAlignment.Right;
            // 
            // label10
            // 
            this.label10.AutoSize = true;
            this.label10.Location = new System.Drawing.Point(100, 11);
            this.label10.Name = "label10";
            this.label10.Size = new System.Drawing.Size(29, 13);
            this.label10.TabIndex = 8;
            this.label10.Text = "Start";
            // 
            // label11
            // 
            this.label11.AutoSize = true;
            this.label11.Location = new System.Drawing.Point(323, 11);
            this.label11.Name = "label11";
            this.label11.Size = new System.Drawing.Size(75, 13);
            this.label11.TabIndex = 9;
            this.label11.Text = "Bytes per pixel";
            // 
            // textBox4
            // 
            this.textBox4.Location = new System.Drawing.Point(135, 8);
            this.textBox4.Name = "textBox4";
            this.textBox4.Size = new System.Drawing.Size(56, 20);
            this.textBox4.TabIndex = 2;
            this.textBox4.TabStop = false;
            this.textBox4.Text = "30000000";
            this.textBox4.TextAlign = System.Windows.Forms.HorizontalAlignment.Right;
            // 
            // button3
            // 
            this.button3.Location = new System.Drawing.Point(6, 6);
            this.button3.Name = "button3";
            this.button3.Size = new System.Drawing.Size(75, 23);
            this.button3.TabIndex = 0;
            this.button3.Text = "Refresh";
            this.button3.UseVisualStyleBackColor = true;
            // 
            // timerRefreshTimeLine
            // 
            this.timerRefreshTimeLine.Enabled = true;
            this.timerRefreshTimeLine.Interval = 1000;
            this.timerRefreshTimeLine.Tick += new System.EventHandler(this.timerRefreshTimeLine_Tick);
            // 
            // toolTip1
            // 
            this.toolTip1.AutomaticDelay = 0;
            this.toolTip1.AutoPopDelay = 1000000;
            this.toolTip1.InitialDelay = 0;
            this.toolTip1.ReshowDelay = 0;
            this.toolTip1.UseAnimation = false;
            this.toolTip1.UseFading = false;
            // 
            // MemoryTracker
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(1440, 831);
            this.Controls.Add(this.splitContainer1);
            this.Controls.Add(this.statusStrip1);
            this.Controls.Add(this.menuMain);
            this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
            this.MainMenuStrip = this.menuMain;
            this.Name = "MemoryTracker";
            this.Text = "Memory Tracker";
            this.WindowState = System.Windows.Forms.FormWindowState.Maximized;
            this.FormClosing += new System.Windows.Forms.FormClosingEventHandler(this.MemoryTracker_FormClosing);
            this.statusStrip1.ResumeLayout(false);
            this.statusStrip1.PerformLayout();
            this.menuMain.ResumeLayout(false);
            this.menuMain.PerformLayout();
            this.splitContainer1.Panel1.ResumeLayout(false);
            this.splitContainer1.Panel1.PerformLayout();
            this.splitContainer1.Panel2.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.splitContainer1)).EndInit();
            this.splitContainer1.ResumeLayout(false);
            this.tabControl1.ResumeLayout(false);
            this.tabPage1.ResumeLayout(false);
            this.contextMenuStrip1.ResumeLayout(false);
            this.tabPage2.ResumeLayout(false);
            this.splitContainer2.Panel1.ResumeLayout(false);
            this.splitContainer2.Panel1.PerformLayout();
            this.splitContainer2.Panel2.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.splitContainer2)).EndInit();
            this.splitContainer2.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.queryDataGrid)).EndInit();
            this.tabPage4.ResumeLayout(false);
            this.resourcesSplitContainer.Panel1.ResumeLayout(false);
            this.resourcesSplitContainer.Panel2.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.resourcesSplitContainer)).EndInit();
            this.resourcesSplitContainer.ResumeLayout(false);
            this.tabAllocHistory.ResumeLayout(false);
            this.splitContainer7.Panel1.ResumeLayout(false);
            this.splitContainer7.Panel1.PerformLayout();
            this.splitContainer7.Panel2.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.splitContainer7)).EndInit();
            this.splitContainer7.ResumeLayout(false);
            this.splitContainer5.Panel1.ResumeLayout(false);
            this.splitContainer5.Panel2.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.splitContainer5)).EndInit();
            this.splitContainer5.ResumeLayout(false);
            this.splitContainer6.Panel1.ResumeLayout(false);
            this.splitContainer6.Panel2.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.splitContainer6)).EndInit();
            this.splitContainer6.ResumeLayout(false);
            this.tabControl2.ResumeLayout(false);
            this.tabPageMemoryMap.ResumeLayout(false);
            this.splitContainer8.Panel1.ResumeLayout(false);
            this.splitContainer8.Panel1.PerformLayout();
            this.splitContainer8.Panel2.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.splitContainer8)).EndInit();
            this.splitContainer8.ResumeLayout(false);
            this.tabPageMemoryStats.ResumeLayout(false);
            this.panel1.ResumeLayout(false);
            this.ResumeLayout(false);
            this.PerformLayout();

        }

        private System.Windows.Forms.StatusStrip statusStrip1;
        /// <summary>
        /// Left status label, starting at "Ready". SetStatusMessage writes here, including the
        /// OFFLINE notice and the missing-snapshot message.
        /// </summary>
        private System.Windows.Forms.ToolStripStatusLabel toolStripStatusLoading;
        /// <summary>
        /// Written by SetReceived with the message count and the received size in whole megabytes.
        /// </summary>
        private System.Windows.Forms.ToolStripStatusLabel toolStripStatusReceived;
        /// <summary>
        /// Written by SetProcessed with the processed message count.
        /// </summary>
        private System.Windows.Forms.ToolStripStatusLabel toolStripStatusProcessed;
        private System.Windows.Forms.SplitContainer splitContainer1;
        /// <summary>
        /// Its CheckedChanged handler mirrors it into the volatile processData field, which the
        /// ProcessData property returns.
        /// </summary>
        private System.Windows.Forms.CheckBox checkProcessData;
        /// <summary>
        /// Its CheckedChanged handler mirrors it into the volatile allowReset field behind the
        /// AllowReset property.
        /// </summary>
        private System.Windows.Forms.CheckBox checkBoxAllowReset;
        /// <summary>
        /// Springs to fill the status strip between the fixed labels; SetAvailableMemory writes the
        /// available-memory summary here.
        /// </summary>
        private System.Windows.Forms.ToolStripStatusLabel toolStripStatusLabel1;
        private System.Windows.Forms.MenuStrip menuMain;
        private System.Windows.Forms.ToolStripMenuItem toolStripMenuItem1;
        private System.Windows.Forms.ToolStripMenuItem saveSnapshotToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem loadSnapshotToolStripMenuItem;
        private Aga.Controls.Tree.TreeColumn columnHeaderRaycastCaller;
        private Aga.Controls.Tree.TreeColumn columnHeaderRaycastMinPerFrame;
        private Aga.Controls.Tree.NodeControls.NodeTextBox treeNodeControlCaller;
        private Aga.Controls.Tree.NodeControls.NodeTextBox treeNodeControlTotal;
        private Aga.Controls.Tree.TreeColumn columnHeaderRaycastTotal;
        private Aga.Controls.Tree.NodeControls.NodeTextBox treeNodeControlMin;
        private Aga.Controls.Tree.TreeColumn columnHeaderRaycastMaxPerFrame;
        private Aga.Controls.Tree.TreeColumn columnHeaderRaycastAvgPerFrameCurrent;
        private Aga.Controls.Tree.NodeControls.NodeTextBox treeNodeControlMax;
        private Aga.Controls.Tree.NodeControls.NodeTextBox treeNodeControlAvgPerFrame;
        private Aga.Controls.Tree.TreeColumn columnHeaderRaycastPrestart;
        private Aga.Controls.Tree.NodeControls.NodeTextBox treeNodeControlPrestart;
        private Aga.Controls.Tree.TreeColumn columnHeaderRaycastAvgTimePerFrame;
        private Aga.Controls.Tree.NodeControls.NodeTextBox treeNodeControlAvgMsPerFrame;
        private Aga.Controls.Tree.TreeColumn columnHeaderRaycastType;
        private Aga.Controls.Tree.NodeControls.NodeTextBox treeNodeControlType;
        private System.Windows.Forms.ToolStripMenuItem diffSnapshotToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem viewToolStripMenuItem;
        /// <summary>
        /// Check-on-click with Ctrl+M. The click only toggles the server's size unit; the menu item
        /// keeps its own checkmark.
        /// </summary>
        private System.Windows.Forms.ToolStripMenuItem sizesInMbToolStripMenuItem;
        /// <summary>
        /// Parent of the four scope items, whose checkmarks UpdateScopeCheckboxes keeps in step
        /// with scopeMode.
        /// </summary>
        private System.Windows.Forms.ToolStripMenuItem scopesToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem scopeResourceSimplifiedToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem scopeResourceOwnersToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem scopeNoneToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem scopeAllToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem analyzeMemoryToolStripMenuItem;
        private System.Windows.Forms.Label label7;
        private System.Windows.Forms.Label label8;
        private System.Windows.Forms.TextBox textBox1;
        private System.Windows.Forms.ComboBox comboBox1;
        private System.Windows.Forms.Label label9;
        private System.Windows.Forms.TextBox textBox2;
        private System.Windows.Forms.TextBox textBox3;
        private System.Windows.Forms.Label label10;
        private System.Windows.Forms.Label label11;
        private System.Windows.Forms.TextBox textBox4;
        private System.Windows.Forms.Button button3;
        /// <summary>
        /// Ticks once a second on the UI thread and redraws the time line only when
        /// historyChangedFlag was raised.
        /// </summary>
        private System.Windows.Forms.Timer timerRefreshTimeLine;
        /// <summary>
        /// Configured with zero delays, no animation and a very long pop delay, so text set through
        /// ShowToolTip appears at once and stays up.
        /// </summary>
        private System.Windows.Forms.ToolTip toolTip1;
        private Aga.Controls.Tree.NodeControls.NodeTextBox nodeTextBox1;
        private Aga.Controls.Tree.NodeControls.NodeTextBox nodeTextBox2;
        private Aga.Controls.Tree.NodeControls.NodeTextBox nodeTextBox3;
        private Aga.Controls.Tree.TreeColumn callTreeColumn_Function;
        private Aga.Controls.Tree.TreeColumn callTreeColumn_AllocSize;
        private Aga.Controls.Tree.TreeColumn callTreeColumn_AllocCount;
        /// <summary>
        /// SetProcessing switches it between a violet "Processing..." and a green "Done.".
        /// </summary>
        private System.Windows.Forms.ToolStripStatusLabel toolStripStatusProcessing;
        private System.Windows.Forms.ToolStripMenuItem settingsToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem setSymbolPathToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem saveSnapshotWithAllocationHistoryToolStripMenuItem;
        private Aga.Controls.Tree.TreeColumn resourceIDColumn;
        private Aga.Controls.Tree.TreeColumn resourceSizeColumn;
        private Aga.Controls.Tree.NodeControls.NodeTextBox nodeTextBox4;
        private Aga.Controls.Tree.NodeControls.NodeTextBox nodeTextBox5;
        private System.Windows.Forms.TabControl tabControl1;
        private System.Windows.Forms.TabPage tabPage1;
        /// <summary>
        /// Shows sortedTreeModel. Its columns and node controls come from
        /// CreateMemoryTreeModelColumns, and column indexes line up with columnProperties.
        /// </summary>
        public Aga.Controls.Tree.TreeViewAdv _tree;
        private System.Windows.Forms.TabPage tabPage2;
        private System.Windows.Forms.SplitContainer splitContainer2;
        private System.Windows.Forms.Label label2;
        private System.Windows.Forms.TextBox textBoxStackTraceDepth;
        private System.Windows.Forms.ProgressBar progressBar;
        private System.Windows.Forms.Button button1;
        private System.Windows.Forms.Label label1;
        private System.Windows.Forms.TextBox textBoxMaxResult;
        private System.Windows.Forms.TextBox textBoxSizeMax;
        private System.Windows.Forms.TextBox textBoxAddressMin;
        private System.Windows.Forms.TextBox textBoxSizeMin;
        private System.Windows.Forms.TextBox textBoxAddressMax;
        private System.Windows.Forms.CheckBox checkBoxSizeRange;
        private System.Windows.Forms.CheckBox checkBoxUseRange;
        /// <summary>
        /// Bound to a list of AllocInfoDataProvider; each column's DataPropertyName matches a
        /// property name on that class.
        /// </summary>
        private System.Windows.Forms.DataGridView queryDataGrid;
        private System.Windows.Forms.DataGridViewTextBoxColumn QueryDataGridColumn1;
        private System.Windows.Forms.DataGridViewTextBoxColumn QueryDataGridColumn2;
        private System.Windows.Forms.DataGridViewTextBoxColumn QueryDataGridColumn3;
        private System.Windows.Forms.DataGridViewTextBoxColumn QueryDataGridColumn4;
        private System.Windows.Forms.DataGridViewTextBoxColumn QueryDataGridColumn7;
        private System.Windows.Forms.DataGridViewTextBoxColumn QueryDataGridColumn5;
        private System.Windows.Forms.DataGridViewTextBoxColumn QueryDataGridColumn6;
        private System.Windows.Forms.TabPage tabPage4;
        private System.Windows.Forms.Button button4;
        private System.Windows.Forms.Button button2;
        private System.Windows.Forms.SplitContainer resourcesSplitContainer;
        /// <summary>
        /// Receives a fresh TreeModel on each RefreshResourcesTree.
        /// </summary>
        private Aga.Controls.Tree.TreeViewAdv resourcesTree;
        /// <summary>
        /// Refilled by the "Refresh list" button. Column order matches the string array built in
        /// button4_Click and the Ctrl+C export.
        /// </summary>
        private NonFlickeringListView listResourcesView;
        private System.Windows.Forms.ColumnHeader resourceInfoRidHeader;
        private System.Windows.Forms.ColumnHeader resourceInfoIdHeader;
        private System.Windows.Forms.ColumnHeader resourceInfoRefCountHeader;
        private System.Windows.Forms.ColumnHeader resourceInfoHeaderRefCountHeader;
        private System.Windows.Forms.ColumnHeader resourceDiffStatusHeader;
        private System.Windows.Forms.ColumnHeader resourceActualSystemMemoryHeader;
        private System.Windows.Forms.TabPage tabAllocHistory;
        private System.Windows.Forms.SplitContainer splitContainer7;
        private System.Windows.Forms.CheckBox checkBoxHidePageMarkers;
        private System.Windows.Forms.CheckBox hideFrameMarkersCheckBox;
        private System.Windows.Forms.Label label3;
        private System.Windows.Forms.TextBox textBoxMaxAddress;
        private System.Windows.Forms.Label label4;
        private System.Windows.Forms.TextBox textBoxMinAddress;
        private System.Windows.Forms.CheckBox checkBoxInvertCalltree;
        private System.Windows.Forms.Label label19;
        private System.Windows.Forms.ComboBox comboBoxFreeThread;
        private System.Windows.Forms.CheckBox checkBoxAutoZoom;
        private System.Windows.Forms.Label label15;
        private System.Windows.Forms.TextBox textBoxMaxSize;
        private System.Windows.Forms.Label label14;
        private System.Windows.Forms.TextBox textBoxMinSize;
        private System.Windows.Forms.Label label13;
        /// <summary>
        /// Item 0 is always "ALL"; item k stands for threads[k-1]. comboBoxFreeThread uses the same
        /// mapping.
        /// </summary>
        private System.Windows.Forms.ComboBox comboBoxAllocThread;
        private System.Windows.Forms.Label label12;
        /// <summary>
        /// Its selected index is passed straight to Processor.GetHistory as the pool index by every
        /// handler that reads a history.
        /// </summary>
        private System.Windows.Forms.ComboBox comboBoxPool;
        private System.Windows.Forms.SplitContainer splitContainer5;
        private System.Windows.Forms.SplitContainer splitContainer6;
        /// <summary>
        /// Given server.Processor as Resolver in the constructor. Its selection events feed
        /// memoryStateView, memoryStateStatsView and callTree.
        /// </summary>
        private TimeLine timeLine;
        private System.Windows.Forms.TabControl tabControl2;
        private System.Windows.Forms.TabPage tabPageMemoryMap;
        private System.Windows.Forms.SplitContainer splitContainer8;
        private System.Windows.Forms.Label label18;
        private System.Windows.Forms.TextBox textBoxBinHeight;
        private System.Windows.Forms.Label label17;
        private System.Windows.Forms.TextBox textBoxBinWidth;
        private System.Windows.Forms.Label label16;
        private System.Windows.Forms.TextBox textBoxBytesPerBin;
        /// <summary>
        /// Draws the selected allocations as bins. Its size settings come from the three bin text
        /// boxes, and its own selection repopulates callTree.
        /// </summary>
        private MemoryStateView memoryStateView;
        private System.Windows.Forms.TabPage tabPageMemoryStats;
        private System.Windows.Forms.Panel panel1;
        private MemoryStateStatsView memoryStateStatsView;
        /// <summary>
        /// Model is a CallTreeModel assigned in the constructor; the handlers below cast
        /// callTree.Model back to that type.
        /// </summary>
        private Aga.Controls.Tree.TreeViewAdv callTree;
        /// <summary>
        /// Attached to _tree; its two items copy the selected rows, either alone or with all their
        /// descendants.
        /// </summary>
        private System.Windows.Forms.ContextMenuStrip contextMenuStrip1;
        private System.Windows.Forms.ToolStripMenuItem copyToClipboardToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem copyAllToolStripMenuItem;
        #endregion

        private const bool INCLUDE_HISTORY = true;

        /// <summary>
        /// Replaced, not appended to, on every query callback that carries results, and then set as
        /// queryDataGrid's DataSource.
        /// </summary>
        private List<AllocInfoDataProvider> currentQueryResults;
        private readonly Server server;
        /// <summary>
        /// Wraps treeModel and shares its Comparer object, so changing the comparer's sort property
        /// and order in _tree_ColumnClicked reorders what _tree shows.
        /// </summary>
        private readonly SortedTreeModel sortedTreeModel;
        /// <summary>
        /// Owned by server.Processor. OnDataChange calls its UpdateData on the UI thread.
        /// </summary>
        private readonly MemoryTreeModel treeModel;
        /// <summary>
        /// Indexed by tree column index. CreateMemoryTreeModelColumns fills it in the same order it
        /// adds columns, and sorting relies on that.
        /// </summary>
        private PropertyInfo[] columnProperties;
        /// <summary>
        /// Starts at the enum's default value. HandleSetScopeMode forwards only actual changes to
        /// the processor.
        /// </summary>
        private ScopeMode scopeMode;
        /// <summary>
        /// Set on submit and cleared by the final query callback. While set, Submit returns at
        /// once. Both sides run on the UI thread.
        /// </summary>
        private bool queryRunning;
        /// <summary>
        /// Stack depth captured when the query is submitted, handed to every AllocInfoDataProvider
        /// built from that query's results.
        /// </summary>
        private int queryStackTraceSize;
        private readonly int listenerPortNumber;

        /// <summary>
        /// One queued resource event: the record as reported and what happened to that resource.
        /// </summary>
        class ResourceListUpdate
        {
            public LoadedResourceInfo resourceInfo;
            public ResourceRelatedUpdate updateType;
        }
        /// <summary>
        /// Guards resourceListUpdates, which OnResourceRelatedUpdate appends to and the thread-pool
        /// worker swaps out.
        /// </summary>
        readonly Object resourceListUpdatesLock = new Object();
        /// <summary>
        /// Not readonly, because UpdateResourceListBackground replaces it with an empty list under
        /// the lock.
        /// </summary>
        LinkedList<ResourceListUpdate> resourceListUpdates = new LinkedList<ResourceListUpdate>();
        readonly Dictionary<ulong, ListViewItem> loadedResourcesListViewItems = new Dictionary<ulong, ListViewItem>();
        /// <summary>
        /// UI-thread map from resource rid to its latest record. Both resource views are built from
        /// this copy rather than from live processor data.
        /// </summary>
        readonly Dictionary<ulong, LoadedResourceInfo> loadedResourceInfoCopy = new Dictionary<ulong, LoadedResourceInfo>();

        /// <summary>
        /// Volatile so that reads through AllowReset from another thread see the checkbox's latest
        /// value; processData works the same way.
        /// </summary>
        private volatile bool allowReset = true;
        private volatile bool processData = true;

        /// <summary>
        /// Thread ids in the order ThreadAddedEvent reported them; index k here is combo item k+1
        /// in both thread filters.
        /// </summary>
        readonly List<ulong> threads = new List<ulong>();

        /// <summary>
        /// Order matters here. The server and its model exist before InitializeComponent, and
        /// columns are built before _tree gets its model. The resource handler is attached before
        /// server.Start so events raised once the server runs reach it, and the optional snapshot
        /// loads only after the server has started.
        /// </summary>
        public MemoryTracker(DomainStatistics domainStatistics, int listenerPortNumber, string initialFile)
        {
            this.listenerPortNumber = listenerPortNumber;
            // LoadResourceMappingFile comes from an application option and defaults to false when
            // the option is unset.
            var options = new ProcessorStartupOptions();
            options.LoadResourceMappingFile = G2Application.Instance.GetApplicationOptionBool("LoadResourceMappingFile", false);
            server = new Server(this, domainStatistics, listenerPortNumber, options);
            treeModel = server.Processor.Model;
            // The object initializer makes the sorted model use treeModel's own comparer instance
            // rather than a separate one.
            sortedTreeModel = new SortedTreeModel(treeModel) { Comparer = treeModel.Comparer };

            // Must come before CreateMemoryTreeModelColumns, which adds to _tree and measures
            // header text against this form's handle.
            this.InitializeComponent();
            this.CreateMemoryTreeModelColumns();

            this._tree.Model = sortedTreeModel;

            // Seeds the volatile flags from the checkboxes' initial checked state; the
            // CheckedChanged handlers keep them in step afterwards.
            this.allowReset = checkBoxAllowReset.Checked;
            this.processData = checkProcessData.Checked;

            // SetTitle just below rewrites Text, so the OFFLINE status message is what remains
            // visible in the offline case.
            if (server.IsOffline)
            {
                Text = "Memory Tracker - OFFLINE";
                SetStatusMessage("OFFLINE");
            }

            SetTitle("");
            UpdateScopeCheckboxes();
            // Ctrl+C and Ctrl+Shift+C on the resource list are handled in OnResourceListKeyUp.
            listResourcesView.KeyUp += OnResourceListKeyUp;


            // Resource events arrive on the processor's side and are batched by
            // OnResourceRelatedUpdate before reaching the UI.
            server.Processor.ResourceRelatedUpdateEvent += OnResourceRelatedUpdate;

            server.Start();

            // A null file means no snapshot. A path that doesn't exist only produces a status
            // message and the tracker continues empty.
            if (initialFile != null)
            {
                if (File.Exists(initialFile))
                {
                    server.Processor.LoadSnapshot(initialFile);
                }
                else
                {
                    SetStatusMessage(string.Format("Specified snapshot does not exist: {0}", initialFile));
                }
            }

            // Created after the server starts and after any snapshot load. Later handlers cast
            // callTree.Model back to this type.
            callTree.Model = new CallTreeModel(server.Processor);

            // Pool and thread events are raised off the UI thread, so the combo updates are posted
            // with BeginInvoke. Selecting index 0 when the first pool arrives fires
            // comboBoxPool_SelectedIndexChanged, which loads that pool's history into the time
            // line.
            server.Processor.PoolAddedEvent += (i) =>
                {
                    BeginInvoke(new MethodInvoker(() =>
                        {
                            comboBoxPool.Items.Add(server.Processor.Pools[i].Name);
                            if (comboBoxPool.Items.Count == 1)
                            {
                                comboBoxPool.SelectedIndex = 0;
                            }
                        }));
                };
            // threads and both thread combos are appended in the same posted action, which keeps
            // combo item k+1 aligned with threads[k].
            server.Processor.ThreadAddedEvent += (id, name) =>
                {
                    BeginInvoke(new MethodInvoker(() =>
                        {
                            threads.Add(id);
                            comboBoxAllocThread.Items.Add(name);
                            comboBoxFreeThread.Items.Add(name);
                        }));
                };
            // Only raises a flag. The one-second timer does the redraw, so a burst of history
            // changes costs a single refresh.
            server.Processor.HistoryChanged += (i) =>
                {
                    historyChangedFlag = true;
                };
            // On a processor reset, each thread combo returns to its lone "ALL" entry and threads
            // is emptied with them, so the index mapping stays consistent. The pool combo stays
            // empty until the next PoolAddedEvent selects index 0.
            server.Processor.ResetEvent += () =>
                {
                    BeginInvoke(new MethodInvoker(() =>
                        {
                            comboBoxPool.Items.Clear();
                            comboBoxAllocThread.Items.Clear();
                            comboBoxAllocThread.Items.Add("ALL");
                            comboBoxFreeThread.Items.Clear();
                            comboBoxFreeThread.Items.Add("ALL");
                            timeLine.ClearData();
                            memoryStateView.ClearData();
                            memoryStateStatsView.ClearData();
                            ((CallTreeModel)callTree.Model).ClearData();
                            threads.Clear();
                        }));
                };

            // The time line uses the processor to resolve what it displays, for example tool-tip
            // text for events.
            timeLine.Resolver = server.Processor;
            timeLine.ShowToolTipEvent += (text) =>
                {
                    ShowToolTip(timeLine, text);
                };
            // Indices arrive as key/value pairs with ulong keys. A copy is sorted ascending by key
            // before both views get it. The three-way comparison avoids subtracting ulongs, which
            // cannot go negative.
            timeLine.SelectAllocationsEvent += (indices, pos, pages) =>
                {
                    var h = server.Processor.GetHistory(comboBoxPool.SelectedIndex);
                    var sortedIndices = new List<KeyValuePair<ulong, int>>(indices);
                    sortedIndices.Sort((a, b) => (a.Key == b.Key) ? 0 : ((a.Key < b.Key) ? -1 : 1));
                    memoryStateView.SetData(h, sortedIndices, pos, pages);
                    memoryStateStatsView.SetData(h, sortedIndices, pages);
                };
            // Selecting a span of events clears the map and stats views and rebuilds the call tree
            // from the chosen alloc and free lists, using the current invert setting.
            timeLine.SelectEventsEvent += (allocList, freeList) =>
                {
                    var h = server.Processor.GetHistory(comboBoxPool.SelectedIndex);
                    memoryStateView.ClearData();
                    memoryStateStatsView.ClearData();
                    ((CallTreeModel)callTree.Model).PopulateWithEvents(h, allocList, freeList, checkBoxInvertCalltree.Checked);
                    AutoExpandCallTree();
                };

            memoryStateView.Resolver = server.Processor;
            memoryStateView.ShowToolTipEvent += (text) =>
            {
                ShowToolTip(memoryStateView, text);
            };
            // Selecting allocations in the memory map rebuilds the call tree from them in the
            // chosen direction, then auto-expands it to fit the visible rows.
            memoryStateView.SelectEvent += (s) =>
            {
                ((CallTreeModel)callTree.Model).PopulateWithAllocations(server.Processor.GetHistory(comboBoxPool.SelectedIndex), s, checkBoxInvertCalltree.Checked);
                AutoExpandCallTree();
            };
        }

        /// <summary>
        /// Expands the call tree level by level under a row budget. Every expandable child is
        /// opened while the rows revealed so far plus that child's children fit within maxCount.
        /// The first child that doesn't fit ends this call, and the recursion from it is skipped as
        /// well. Example: maxCount 10 with 7 rows already expanded and a child with 4 children
        /// gives 3 &lt; 4, so the method returns.
        /// </summary>
        static void ExpandTree(TreeNodeAdv node, List<TreeNodeAdv> expanded, int maxCount)
        {
            foreach (TreeNodeAdv child in node.Children)
            {
                if (child.CanExpand)
                {
                    int availableCount = maxCount - expanded.Count;
                    // Children are counted on the CallTreeNode in Tag rather than on the view
                    // node, because with LoadOnDemand an unexpanded view node may not have built
                    // its children yet.
                    int childCount = ((CallTreeNode)child.Tag).Children.Count();
                    if (availableCount < childCount)
                    {
                        return;
                    }
                    child.Expand();
                    expanded.AddRange(child.Children);
                }
            }

            // Recursion starts only after the whole current level has been expanded. The shared
            // expanded list makes every deeper level draw from the same budget.
            foreach (TreeNodeAdv child in node.Children)
            {
                ExpandTree(child, expanded, maxCount);
            }
        }
        /// <summary>
        /// The budget is the number of rows that fit the current height, minus two. Integer
        /// division binds first: a 652-pixel tree with 16-pixel rows gives 40 - 2 = 38.
        /// </summary>
        private void AutoExpandCallTree()
        {
            int maxCount = callTree.Height / callTree.RowHeight-2;
            ExpandTree(callTree.Root, new List<TreeNodeAdv>(), maxCount);
        }

        /// <summary>
        /// Last text passed to ShowToolTip by either view. Ctrl+C on the tab control copies it.
        /// </summary>
        string toolTipText;

        /// <summary>
        /// Skips SetToolTip when the text is unchanged, which avoids resetting the tool tip on
        /// every mouse move. A null text puts a single space on the control while toolTipText
        /// records null.
        /// </summary>
        private void ShowToolTip(Control control, string text)
        {
            if (text != toolTipText)
            {
                toolTipText = text;
                if (text != null)
                {
                    toolTip1.SetToolTip(control, text);
                }
                else
                {
                    toolTip1.SetToolTip(control, " ");
                }
            }
        }

        /// <summary>
        /// Ctrl+C copies the current tool-tip text. The null check matters because
        /// Clipboard.SetText throws on null.
        /// </summary>
        private void tabControl1_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.Control && e.KeyCode == Keys.C)
            {
                if (toolTipText != null && toolTipText != " ")
                    Clipboard.SetText(toolTipText);
            }
        }

        #region IMemoryTrackerContext Members

        /// <summary>
        /// May be called from server threads. In that case it re-posts itself with BeginInvoke and
        /// returns without waiting. The title always names the listening port and appends a
        /// non-empty text after " - ". For example, port 4000 and text "abc" give "Memory Tracker
        /// (listening on port 4000) - abc".
        /// </summary>
        public void SetTitle(string text)
        {
            if (InvokeRequired)
            {
                MethodInvoker action = null;
                if (action == null)
                {
                    action = () => SetTitle(text);
                }
                BeginInvoke(action);
            }
            else
            {
                Text = "Memory Tracker (listening on port " + listenerPortNumber + ")" + (text.Length > 0
                         ? " - " + text
                         : "");
            }
        }

        /// <summary>
        /// Same marshalling as SetTitle; the text replaces whatever the left status label showed.
        /// </summary>
        public void SetStatusMessage(string text)
        {
            if (InvokeRequired)
            {
                MethodInvoker action = null;
                if (action == null)
                {
                    action = () => SetStatusMessage(text);
                }
                BeginInvoke(action);
            }
            else
            {
                toolStripStatusLoading.Text = text;
            }
        }

        /// <summary>
        /// Bytes are converted to whole megabytes through float division and truncation: 5,767,168
        /// bytes is 5.5, shown as 5 Mb.
        /// </summary>
        public void SetReceived(int count, ulong bytes)
        {
            if (InvokeRequired)
            {
                MethodInvoker action = null;
                if (action == null)
                {
                    action = () => SetReceived(count, bytes);
                }
                BeginInvoke(action);
            }
            else
            {
                int megaBytes = (int)(bytes / 1024.0f / 1024.0f);
                toolStripStatusReceived.Text = string.Format("Received: {0} ({1} Mb)", count, megaBytes);
            }
        }

        /// <summary>
        /// Names the first two entries of SetAvailableMemory's array for the two platform strings
        /// it recognizes. Any other platform or index yields an empty label.
        /// </summary>
        public string GetAvailableMemoryText(int forIndex)
        {
            string retVal = "";
            if (server.Processor.CurrentPlatform == "orbis")
            {
                if (forIndex == 0)
                {
                    retVal = "Direct Memory";
                }
                else if (forIndex == 1)
                {
                    retVal = "flexible Memory";
                }
            }
            else if (server.Processor.CurrentPlatform == "durango")
            {
                if (forIndex == 0)
                {
                    retVal = "AvailMem";
                }
                else if (forIndex == 1)
                {
                    retVal = "TitleAvail";
                }
            }
            return retVal;
        }


        /// <summary>
        /// A null or empty array leaves the label as it was. Each entry adds four spaces, its label
        /// from GetAvailableMemoryText and whole megabytes. For example, [2147483648, 1048576]
        /// yields "Available: " followed by the first label with 2048Mb and the second with 1Mb.
        /// </summary>
        public void SetAvailableMemory(ulong[] available)
        {
            if (InvokeRequired)
            {
                MethodInvoker action = null;
                if (action == null)
                {
                    action = () => SetAvailableMemory(available);
                }
                BeginInvoke(action);
            }
            else
            {
                string postfix = "";
                if (available != null && available.Length > 0)
                {
                    postfix = "Available: ";

                    for (int i = 0; i < available.Length; i++)
                    {
                        int megaBytes = (int)(available[i] / 1024.0f / 1024.0f);
                        postfix = postfix + "    " + GetAvailableMemoryText(i) + String.Format(" {0}Mb", megaBytes);
                    }
                    toolStripStatusLabel1.Text = postfix;
                }
            }
        }

        /// <summary>
        /// Marshalled like SetTitle. It shows only the count, with no size.
        /// </summary>
        public void SetProcessed(int count)
        {
            if (InvokeRequired)
            {
                MethodInvoker action = null;
                if (action == null)
                {
                    action = () => SetProcessed(count);
                }
                BeginInvoke(action);
            }
            else
            {
                toolStripStatusProcessed.Text = "Processed: " + count;
            }
        }

        /// <summary>
        /// Marshalled like SetTitle. The text and colour change together, so the label is violet
        /// while processing runs and green once it is done.
        /// </summary>
        public void SetProcessing(bool processing)
        {
            if (InvokeRequired)
            {
                MethodInvoker action = null;
                if (action == null)
                {
                    action = () => SetProcessing(processing);
                }
                BeginInvoke(action);
            }
            else
            {
                toolStripStatusProcessing.Text = processing ? "Processing..." : "Done.";
                toolStripStatusProcessing.ForeColor = processing ? Color.DarkViolet : Color.DarkGreen;
            }
        }

        /// <summary>
        /// Refreshes the memory tree on the UI thread. treeModel rebuilds its data, then the root
        /// and its first child are expanded when they can be, so the top levels stay open after
        /// every update.
        /// </summary>
        public void OnDataChange()
        {
            if (InvokeRequired)
            {
                BeginInvoke(new MethodInvoker(OnDataChange));
                return;
            }

            treeModel?.UpdateData();
            if (_tree.Root.CanExpand)
            {
                _tree.Root.Expand();
            }
            if (_tree.Root.Children.Count != 0 && _tree.Root.Children[0].CanExpand)
            {
                _tree.Root.Children[0].Expand();
            }
        }

        /// <summary>
        /// Passes through the server's remote address.
        /// </summary>
        public string RemoteAddress
        {
            get { return server.RemoteAddress; }
        }




        /// <summary>
        /// Runs on the processor's side. Only the event that finds the queue empty schedules a
        /// worker; events arriving before that worker swaps the queue join the same batch. An event
        /// arriving after the swap finds an empty list again and starts the next batch.
        /// </summary>
        private void OnResourceRelatedUpdate(LoadedResourceInfo resourceInfo, ResourceRelatedUpdate updateType)
        {
            bool startbackgroundTask;
            lock (resourceListUpdatesLock)
            {
                startbackgroundTask = resourceListUpdates.Count == 0;
                resourceListUpdates.AddLast(new ResourceListUpdate()
                {
                    resourceInfo = resourceInfo,
                    updateType = updateType
                });
            }

            if (startbackgroundTask)
            {
                ThreadPoolHelper.QueueUserWorkItem(UpdateResourceListBackground);
            }
        }

        /// <summary>
        /// Sleeps one second so updates accumulate, then swaps the queue for a fresh list under the
        /// lock so producers never touch the batch being applied. On a thread-pool thread
        /// InvokeRequired is true, so the batch is posted to the UI thread.
        /// </summary>
        private void UpdateResourceListBackground()
        {
            Thread.Sleep(1000);
            LinkedList<ResourceListUpdate> localList;
            lock (resourceListUpdatesLock)
            {
                localList = resourceListUpdates;
                resourceListUpdates = new LinkedList<ResourceListUpdate>();
            }

            if (InvokeRequired)
            {
                MethodInvoker action = null;
                if (action == null)
                {
                    action = () => UpdateResourceList(localList);
                }
                this.BeginInvoke(action);
            }
        }

        /// <summary>
        /// Applies a batch in arrival order to loadedResourceInfoCopy. Loads, reloads and every
        /// ref-count change store the latest record under its rid; an unload removes it. Any other
        /// update type is ignored. A load followed by an unload in one batch therefore leaves no
        /// entry.
        /// </summary>
        private void UpdateResourceList(IEnumerable<ResourceListUpdate> updates)
        {
            foreach (var update in updates)
            {
                var ridResource = update.resourceInfo.ridResource;
                var idResource = update.resourceInfo.idResource;
                var refCount = update.resourceInfo.refCount;
                var headerRefCount = update.resourceInfo.headerRefCount;
                var sysMem = update.resourceInfo.actualSysMemory;

                switch (update.updateType)
                {
                    case ResourceRelatedUpdate.ResourceLoaded:
                    case ResourceRelatedUpdate.ResourceReloaded:
                    case ResourceRelatedUpdate.ResourceAddRef:
                    case ResourceRelatedUpdate.ResourceHeaderAddRef:
                    case ResourceRelatedUpdate.ResourceRelease:
                    case ResourceRelatedUpdate.ResourceHeaderRelease:
                        loadedResourceInfoCopy[ridResource] = update.resourceInfo;
                        break;

                    case ResourceRelatedUpdate.ResourceUnloaded:
                        loadedResourceInfoCopy.Remove(ridResource);
                        break;
                }
            }
        }

        /// <summary>
        /// F5 in the resource tree does the same as the "Refresh tree" button.
        /// </summary>
        private void resourcesTree_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.KeyCode == Keys.F5)
            {
                RefreshResourcesTree();
            }
        }

        /// <summary>
        /// Rebuilds the list from the local copy, so it shows the state as of the last applied
        /// batch. The Diff column is left blank. BeginUpdate and EndUpdate keep the list from
        /// repainting once per item.
        /// </summary>
        private void button4_Click(object sender, EventArgs e)
        {
            listResourcesView.BeginUpdate();
            listResourcesView.Items.Clear();

            foreach (var LoadedResourceInfo in loadedResourceInfoCopy.Values)
            {
                // The rid is formatted through RuntimeResourceID rather than printed as a raw
                // number. The cell order must match the column headers.
                ListViewItem item = new ListViewItem(new string[]
                { 
                        RuntimeResourceID.FromULong(LoadedResourceInfo.ridResource).ToString(),
                        LoadedResourceInfo.idResource, 
                        LoadedResourceInfo.refCount.ToString(),
                        LoadedResourceInfo.headerRefCount.ToString(),
                        "",
                        LoadedResourceInfo.actualSysMemory.ToString()
                });
                listResourcesView.Items.Add(item);
            }
            listResourcesView.EndUpdate();
        }

        /// <summary>
        /// Tree node for one path segment of a resource id. Size is in bytes, and SizeStr shows
        /// kilobytes with one decimal, so 1536 shows as "1.5". Children indexes the same nodes by
        /// lowercase segment for lookup, while Nodes is what the tree displays.
        /// </summary>
        class ResourceIDNode : Node
        {
            public string SizeStr
            {
                get { return string.Format("{0:0.0}", Size / 1024.0); }
            }
            public int Size { get; set; }
            public Dictionary<string, ResourceIDNode> Children = new Dictionary<string, ResourceIDNode>();
        }

        private void button2_Click(object sender, EventArgs e)
        {
            RefreshResourcesTree();
        }

        /// <summary>
        /// Splits each resource id into runs of word characters and dots, so "a/b.c:d" gives "a",
        /// "b.c" and "d". Each lowercased run is one level under a "Resources" root. Every node on
        /// a resource's path gets that resource's actualSysMemory added, so a node's Size is the
        /// sum over all resources beneath it.
        /// </summary>
        private void RefreshResourcesTree()
        {
            var all_nodes = new List<ResourceIDNode>();

            var re = new System.Text.RegularExpressions.Regex(@"([\w\.]+)", System.Text.RegularExpressions.RegexOptions.Compiled);

            // Only nodes collected in all_nodes are re-sorted below, and the root is not among
            // them.
            var root_node = new ResourceIDNode() { Text = "Resources" };
            foreach (var LoadedResourceInfo in loadedResourceInfoCopy.Values)
            {
                var currentNode = root_node;
                var matches = re.Matches(LoadedResourceInfo.idResource);
                foreach (System.Text.RegularExpressions.Match m in matches)
                {
                    var s = m.Value.ToLowerInvariant();
                    // Keys are lowercased, so segments that differ only in case share one node.
                    if (!currentNode.Children.ContainsKey(s))
                    {
                        var newNode = new ResourceIDNode() { Text = s };
                        currentNode.Children[s] = newNode;
                        currentNode.Nodes.Add(newNode);
                        all_nodes.Add(newNode);
                        currentNode = newNode;
                    }
                    else
                    {
                        currentNode = currentNode.Children[s];
                    }

                    currentNode.Size += (int)LoadedResourceInfo.actualSysMemory;
                }
                // The last node reached is relabelled with the full original id, so leaves show
                // the whole id while inner nodes show a segment. An id with no matching run leaves
                // currentNode at the root, which then takes that id as its text.
                currentNode.Text = LoadedResourceInfo.idResource;
            }

            // Rebuilds each node's displayed children from its Children dictionary, ordered by
            // descending Size.
            foreach (var n in all_nodes)
            {
                var tempList = new List<ResourceIDNode>();
                tempList.AddRange(n.Children.Values);
                tempList.Sort((ta, tb) => tb.Size.CompareTo(ta.Size));
                n.Nodes.Clear();
                n.Nodes.AddRange(tempList.ToArray());
            }

            // A new TreeModel replaces the previous one on every refresh.
            var model = new TreeModel();
            model.Nodes.Add(root_node);
            resourcesTree.Model = model;
        }

        /// <summary>
        /// Ctrl+C copies every row, not just the selection, as tab-separated cells with a trailing
        /// tab and a "\n" after each row. Ctrl+Shift+C copies only column 1, the resource id
        /// string. Nothing is copied when the list is empty.
        /// </summary>
        private void OnResourceListKeyUp(object sender, KeyEventArgs e)
        {
            if (e.Control && e.KeyCode == Keys.C)
            {
                StringBuilder sb = new StringBuilder();

                for (int i = 0; i < listResourcesView.Items.Count; i++)
                {
                    for (int j = 0; j < listResourcesView.Columns.Count; j++)
                    {
                        if (!e.Shift || j == 1)
                        {
                            sb.Append(listResourcesView.Items[i].SubItems[j].Text);
                            sb.Append("\t");
                        }
                    }

                    sb.Append("\n");
                }

                if (sb.Length > 0)
                {
                    Clipboard.SetText(sb.ToString());
                }
            }
        }
        /// <summary>
        /// Marshalled to the UI thread, then performs the same refresh as a data change. Clearing
        /// the combos and views is done separately by the ResetEvent handler in the constructor.
        /// </summary>
        public void Reset()
        {
            if (InvokeRequired)
            {
                BeginInvoke(new MethodInvoker(Reset));
                return;
            }
            OnDataChange();
        }
        #endregion

        #region Suspend / Resume tree update

        /// <summary>
        /// Lets another thread pause tree layout and then wait on evt. evt is set only after
        /// SuspendLayout has run on the UI thread, so a caller blocked on it knows the suspension
        /// is in effect.
        /// </summary>
        public void SuspendTree(AutoResetEvent evt)
        {
            if (InvokeRequired)
            {
                MethodInvoker action = null;
                if (action == null)
                {
                    action = () => SuspendTree(evt);
                }
                BeginInvoke(action);
            }
            else
            {
                _tree.SuspendLayout();
                evt.Set();
            }
        }

        /// <summary>
        /// Counterpart of SuspendTree: evt is set only after ResumeLayout has run on the UI thread.
        /// </summary>
        public void ResumeTree(AutoResetEvent evt)
        {
            if (InvokeRequired)
            {
                MethodInvoker action = null;
                if (action == null)
                {
                    action = () => ResumeTree(evt);
                }
                BeginInvoke(action);
            }
            else
            {
                _tree.ResumeLayout();
                evt.Set();
            }
        }
        #endregion

        /// <summary>
        /// Toggles between Ascending and Descending, and a column still at None goes to Ascending
        /// first. The column index picks the reflected property whose name the shared comparer
        /// sorts by.
        /// </summary>
        private void _tree_ColumnClicked(object sender, TreeColumnEventArgs e)
        {
            TreeColumn col = e.Column;
            if (col.SortOrder == SortOrder.Ascending)
                col.SortOrder = SortOrder.Descending;
            else
                col.SortOrder = SortOrder.Ascending;

            treeModel.Comparer.SortPropertyName = columnProperties[e.Column.Index].Name;
            treeModel.Comparer.SortOrder = col.SortOrder;
        }

        #region ContextMenu Commands
        /// <summary>
        /// Read by the server side; the value comes from the volatile field the checkbox keeps
        /// updated.
        /// </summary>
        public bool AllowReset
        {
            get { return allowReset; }
        }

        /// <summary>
        /// Read by the server side in the same way as AllowReset.
        /// </summary>
        public bool ProcessData
        {
            get { return processData; }
        }

        /// <summary>
        /// Stops the server before the form closes, so no later callback posts into a closing
        /// window.
        /// </summary>
        private void MemoryTracker_FormClosing(object sender, FormClosingEventArgs e)
        {
            server.Stop();
        }

        private void checkBoxAllowReset_CheckedChanged(object sender, EventArgs e)
        {
            allowReset = checkBoxAllowReset.Checked;
        }

        private void checkProcessData_CheckedChanged(object sender, EventArgs e)
        {
            processData = checkProcessData.Checked;
        }

        /// <summary>
        /// Reads the query filters, submits an asynchronous query and disables Submit until the
        /// final callback arrives. A range whose checkbox is off spans the whole ulong range. Text
        /// that fails to parse is replaced in its box with the fallback value that is then used.
        /// </summary>
        private void button1_Click_1(object sender, EventArgs e)
        {
            if (queryRunning)
            {
                return;
            }

            bool useMemoryRange = checkBoxUseRange.Checked;
            bool useSizeRange = checkBoxSizeRange.Checked;
            ulong sizeMin = 0;
            ulong sizeMax = UInt64.MaxValue;
            ulong addressMin = 0;
            ulong addressMax = UInt64.MaxValue;

            int stackTraceDepth;

            if (useMemoryRange)
            {
                try
                {
                    string atextBoxAddressMin = textBoxAddressMin.Text.Trim();
                    // Addresses are hex without a prefix, so "1000" is 4096. A leading "0x" does
                    // not parse and falls back to the default.
                    addressMin = ulong.Parse(atextBoxAddressMin, System.Globalization.NumberStyles.HexNumber);
                }
                catch (FormatException)
                {
                    // The fallback is written back as lowercase hex, so an unreadable minimum
                    // becomes "0" and an unreadable maximum becomes sixteen f's.
                    textBoxAddressMin.Text = addressMin.ToString("x");
                }

                try
                {
                    string atextBoxAddressMax = textBoxAddressMax.Text.Trim();
                    addressMax = ulong.Parse(atextBoxAddressMax, System.Globalization.NumberStyles.HexNumber);
                }
                catch (FormatException)
                {
                    textBoxAddressMax.Text = addressMax.ToString("x");
                }
            }

            if (useSizeRange)
            {

                try
                {
                    string atextBoxSizeMin = textBoxSizeMin.Text.Trim();
                    sizeMin = ulong.Parse(atextBoxSizeMin);
                }
                catch (FormatException)
                {
                    textBoxSizeMin.Text = sizeMin.ToString();
                }

                try
                {
                    string atextBoxSizeMax = textBoxSizeMax.Text.Trim();
                    sizeMax = ulong.Parse(atextBoxSizeMax);
                }
                catch (FormatException)
                {
                    textBoxSizeMax.Text = sizeMax.ToString();
                }
            }
            // A maxResult that doesn't parse falls back to 100, not to the box's initial 1000.
            int maxResult = 100;
            try
            {
                string atextBoxMaxResult = textBoxMaxResult.Text.Trim();
                maxResult = Int32.Parse(atextBoxMaxResult);
            }
            catch (FormatException)
            {
                textBoxMaxResult.Text = maxResult.ToString();
            }

            try
            {
                string atextBoxStackTraceSize = textBoxStackTraceDepth.Text.Trim();
                stackTraceDepth = int.Parse(atextBoxStackTraceSize);
            }
            catch (FormatException)
            {
                // A depth that doesn't parse becomes 0, and negative values are clamped to 0
                // below, so no stack frames are shown.
                stackTraceDepth = 0;
            }

            if (stackTraceDepth < 0)
            {
                stackTraceDepth = 0;
            }
            queryStackTraceSize = stackTraceDepth;

            // Address ranges must be non-empty (min strictly below max) while equal sizes are
            // allowed. Sizes 16..16 pass, but addresses 1000..1000 do not. The button text
            // "Invalid" marks a rejection and is reset by the next valid submit.
            if (sizeMin > sizeMax || addressMin >= addressMax)
            {
                button1.Text = "Invalid";
                return;
            }

            button1.Text = "Submit";
            queryRunning = true;
            button1.Enabled = false;
            progressBar.Value = 0;
            progressBar.Visible = true;

            // The grid is emptied before results arrive, so rows from the previous query don't
            // linger during the new one.
            queryDataGrid.DataSource = new List<AllocInfoDataProvider>();
            server.Processor.Query(addressMin, addressMax, sizeMin, sizeMax, maxResult, OnQueryCallback);
        }

        /// <summary>
        /// Row adapter for queryDataGrid. Each public property name matches a column's
        /// DataPropertyName and is read by the grid through reflection, which is why the properties
        /// are marked as used implicitly.
        /// </summary>
        class AllocInfoDataProvider
        {
            private readonly AllocInfoEx allocInfo;
            private readonly int stackTraceSize;

            /// <summary>
            /// stackTraceSize caps how many frames FunctionName shows.
            /// </summary>
            public AllocInfoDataProvider(AllocInfoEx info, int stackTraceSize)
            {
                allocInfo = info;
                this.stackTraceSize = stackTraceSize;
            }

            // ReSharper disable once UnusedMember.Local
            [UsedImplicitly]
            public string Index { get { return allocInfo.AllocIndex.ToString(); } }

            // ReSharper disable once UnusedMember.Local
            [UsedImplicitly]
            public string StartAddress { get { return "0x" + (allocInfo.AllocInfo.address & 0xFFFFFFFEL).ToString("x"); } }

            // ReSharper disable once UnusedMember.Local
            [UsedImplicitly]
            public string EndAddress
            {
                get
                {
                    // The end is the masked start plus size. Address 0x1001 with size 0x20 gives
                    // 0x1000 + 0x20, shown as "0x1020". The mask keeps bits 1 to 31, as in
                    // StartAddress.
                    return "0x" +
                           (((allocInfo.AllocInfo.address & 0xFFFFFFFEL) + allocInfo.AllocInfo.size)).ToString("x");
                }
            }

            // ReSharper disable once UnusedMember.Local
            [UsedImplicitly]
            public string Size { get { return allocInfo.AllocInfo.size.ToString("#,#"); } }

            // ReSharper disable once UnusedMember.Local
            [UsedImplicitly]
            public string FunctionName
            {
                get
                {
                    // Joins the first stackTraceSize frames with CRLF so the wrapping Function
                    // column shows one frame per line. A depth of 0 gives an empty string.
                    return StringUtil.Join("\r\n", allocInfo.StackTrace.Take(stackTraceSize));
                }
            }

            // ReSharper disable once UnusedMember.Local
            [UsedImplicitly]
            public string LibraryName
            {
                get
                {
                    // Library name as reported with the allocation.
                    return allocInfo.Lib;
                }
            }

            // ReSharper disable once UnusedMember.Local
            [UsedImplicitly]
            public bool Freed
            {
                get
                {
                    // True when masking with 0xFFFFFFFE changes the address. For example, 0x1001
                    // is freed and 0x1000 is not.
                    var info = allocInfo.AllocInfo;
                    var tmp = info.address & 0xFFFFFFFEul;
                    return tmp != info.address;
                }
            }
        }

        /// <summary>
        /// May arrive from the processor's side several times per query. prc is a percentage for
        /// the bar, bDone ends the query and re-enables Submit, and a non-null result replaces the
        /// grid's whole contents. A call with a null result only moves the progress bar.
        /// </summary>
        private void OnQueryCallback(int prc, IEnumerable<AllocInfoEx> result, bool bDone)
        {
            if (InvokeRequired)
            {
                MethodInvoker action = null;
                if (action == null)
                {
                    action = () => OnQueryCallback(prc, result, bDone);
                }
                BeginInvoke(action);
                return;
            }

            // The cap keeps ProgressBar.Value within the bar's default Maximum of 100, above which
            // the setter throws.
            prc = (prc > 100) ? 100 : prc;
            progressBar.Value = prc;

            if (bDone)
            {
                queryRunning = false;
                button1.Enabled = true;
                progressBar.Visible = false;
            }
            if (result == null)
            {
                return;
            }
            // Providers are built with the depth captured when the query was submitted, not with
            // the box's current text.
            currentQueryResults = new List<AllocInfoDataProvider>();
            foreach (var allocInfo in result)
            {
                currentQueryResults.Add(new AllocInfoDataProvider(allocInfo, queryStackTraceSize));
            }
            queryDataGrid.DataSource = currentQueryResults;

        }

        /// <summary>
        /// Ctrl+C copies the selected rows and Ctrl+A copies every node in the tree, both as "name;
        /// size" lines. Modifier state is read from ModifierKeys at the time of the event.
        /// </summary>
        private void _tree_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.KeyCode == Keys.C && (ModifierKeys & Keys.Control) != 0)
            {
                CopyToClipboard(_tree.SelectedNodes);
            }
            if (e.KeyCode == Keys.A && (ModifierKeys & Keys.Control) != 0)
            {
                CopyToClipboard(_tree.AllNodes);
            }
        }

        /// <summary>
        /// Writes one "name; size" line per node whose Tag is an IMemNode. When the tag is also an
        /// EntryBase its Path is used instead of the name; other nodes are skipped. The clipboard
        /// is cleared first, so an all-whitespace result leaves it empty.
        /// </summary>
        private void CopyToClipboard(IEnumerable<TreeNodeAdv> nodes)
        {
            var builder = new StringBuilder();
            foreach (var node in nodes)
            {
                if (node == null)
                {
                    continue;
                }

                var memNode = node.Tag as IMemNode;
                var entryNode = node.Tag as EntryBase;
                if (memNode != null)
                {
                    builder.Append(entryNode == null ? memNode.Name : entryNode.Path);
                    builder.Append("; ");
                    builder.AppendLine(memNode.Size.ToString());
                }
            }

            Clipboard.Clear();
            string clipboardText = builder.ToString();
            if (!StringUtil.IsNullOrWhiteSpace(clipboardText))
            {
                Clipboard.SetText(builder.ToString());
            }
        }

        /// <summary>
        /// Accepts plain and gzipped snapshots; loading happens in the processor.
        /// </summary>
        private void HandleLoadSnapshot()
        {
            var dlg = new OpenFileDialog
                          {
                              CheckFileExists = true,
                              Title = "Open Snapshot",
                              Filter = "MemoryTracker Snapshots|*.mtsnapshot;*.mtsnapshot.gz",
                              SupportMultiDottedExtensions = true
                          };
            var result = dlg.ShowDialog();
            if (result == DialogResult.OK)
            {
                server.Processor.LoadSnapshot(dlg.FileName);
            }
        }

        /// <summary>
        /// Suggests the current local time as the file name, in year.month.day-hour.minute.second
        /// form. AddExtension appends ".mtsnapshot.gz" when the user types no extension.
        /// includeHistory selects both the dialog title and what the processor writes.
        /// </summary>
        private void HandleSaveSnapshot(bool includeHistory)
        {
            var dlg = new SaveFileDialog
                          {
                              Title = includeHistory ? "Save Snapshot with Allocation History" : "Save Snapshot",
                              Filter = "Compressed MemoryTracker Snapshots|*.mtsnapshot.gz",
                              FileName = DateTime.Now.ToString("yyyy.MM.dd-HH.mm.ss"),
                              SupportMultiDottedExtensions = true,
                              AddExtension = true
                          };
            var result = dlg.ShowDialog();
            if (result == DialogResult.OK)
            {
                server.Processor.SaveSnapshot(dlg.FileName, includeHistory);
            }
        }

        /// <summary>
        /// Reuses one dialog for two picks, so cancelling either pick aborts with no diff. The
        /// first pick is passed as DiffSnapshots' first argument.
        /// </summary>
        private void HandleDiffSnapshots()
        {
            string firstFilename;
            string secondFilename;
            var dlg = new OpenFileDialog
                          {
                              CheckFileExists = true,
                              Title = "Open First Snapshot",
                              Filter = "MemoryTracker Snapshots|*.mtsnapshot;*.mtsnapshot.gz",
                              AddExtension = true
                          };
            var result = dlg.ShowDialog();
            if (result == DialogResult.OK)
            {
                firstFilename = dlg.FileName;
            }
            else
            {
                return;
            }
            dlg.Title = "Open Last Snapshot";
            result = dlg.ShowDialog();
            if (result == DialogResult.OK)
            {
                secondFilename = dlg.FileName;
            }
            else
            {
                return;
            }

            server.Processor.DiffSnapshots(firstFilename, secondFilename);
        }

        /// <summary>
        /// Toggles the size unit on the server; the menu item tracks its own checkmark.
        /// </summary>
        private void HandleSizeInMB()
        {
            server.ToggleSizeInMB();
        }

        /// <summary>
        /// Only a real change updates the checkmarks and asks the processor to recategorize, so
        /// choosing the current mode again does nothing.
        /// </summary>
        private void HandleSetScopeMode(ScopeMode newScopeMode)
        {
            if (scopeMode != newScopeMode)
            {
                scopeMode = newScopeMode;
                UpdateScopeCheckboxes();
                server.Processor.SetCategorization(scopeMode);
            }
        }

        /// <summary>
        /// Exactly one of the four items is checked whenever scopeMode is one of the four modes
        /// handled here.
        /// </summary>
        private void UpdateScopeCheckboxes()
        {
            scopeNoneToolStripMenuItem.Checked = scopeMode == ScopeMode.None;
            // ScopeMode.Raw is the "Show all scopes" menu item.
            scopeAllToolStripMenuItem.Checked = scopeMode == ScopeMode.Raw;
            scopeResourceSimplifiedToolStripMenuItem.Checked = scopeMode == ScopeMode.SimplifiedResources;
            scopeResourceOwnersToolStripMenuItem.Checked = scopeMode == ScopeMode.ResourceOwners;
        }

        /// <summary>
        /// Passes the full path of the chosen .pdb or .map file, not a directory, to the server.
        /// </summary>
        private void HandleSetUserSymbolPath()
        {
            var dlg = new OpenFileDialog
                          {
                              CheckFileExists = true,
                              Title = "Set custom symbol path",
                              Filter = "Symbol Files (*.pdb, *.map)|*.pdb;*.map"
                          };
            var result = dlg.ShowDialog();
            if (result == DialogResult.OK)
            {
                string symbolFile = dlg.FileName;
                server.SetCustomSymbolPath(symbolFile);
            }
        }

        private void sizesInMbToolStripMenuItem_Click(object sender, EventArgs e)
        {
            HandleSizeInMB();
        }

        private void saveSnapshotToolStripMenuItem_Click(object sender, EventArgs e)
        {
            HandleSaveSnapshot(false);
        }

        private void saveSnapshotWithHistoryToolStripMenuItem_Click(object sender, EventArgs e)
        {
            HandleSaveSnapshot(true);
        }

        private void loadSnapshotToolStripMenuItem_Click(object sender, EventArgs e)
        {
            HandleLoadSnapshot();
        }

        private void diffSnapshotToolStripMenuItem_Click(object sender, EventArgs e)
        {
            HandleDiffSnapshots();
        }

        private void scopeNoneToolStripMenuItem_Click(object sender, EventArgs e)
        {
            HandleSetScopeMode(ScopeMode.None);
        }

        private void scopeResourceSimplifiedToolStripMenuItem_Click(object sender, EventArgs e)
        {
            HandleSetScopeMode(ScopeMode.SimplifiedResources);
        }

        private void scopeResourceOwnersToolStripMenuItem_Click(object sender, EventArgs e)
        {
            HandleSetScopeMode(ScopeMode.ResourceOwners);
        }

        private void scopeAllToolStripMenuItem_Click(object sender, EventArgs e)
        {
            HandleSetScopeMode(ScopeMode.Raw);
        }

        /// <summary>
        /// A right-click on the top strip opens a context menu of the snapshot commands. The menu
        /// is built on each click and shown at the click point converted to screen coordinates.
        /// </summary>
        private void splitContainer1_Panel1_MouseClick(object sender, MouseEventArgs e)
        {
            if (e.Button != MouseButtons.Right)
                return;

            var contextMenu = new ContextMenuStrip();
            contextMenu.Items.Add("Load Snapshot", null,
                                  (source, args) => HandleLoadSnapshot());

            contextMenu.Items.Add("Save Snapshot...", null,
                                  (source, args) => HandleSaveSnapshot(false));

            contextMenu.Items.Add("Save Snapshot with Allocation History...", null,
                                  (source, args) => HandleSaveSnapshot(true));

            contextMenu.Show(((Control)sender).PointToScreen(new System.Drawing.Point(e.X, e.Y)));

        }

        private void analyzeMemoryToolStripMenuItem_Click(object sender, EventArgs e)
        {
            server.Processor.AnalyzeMemory();
        }

        private void setSymbolPathToolStripMenuItem_Click(object sender, EventArgs e)
        {
            HandleSetUserSymbolPath();
        }


        #endregion

        /// <summary>
        /// Adds one tree column and one text control for each browsable IMemNode property, in
        /// reflection order, which also becomes the order of columnProperties used for sorting.
        /// "Name" is left-aligned with width 700 and minimum 200. Every other column is
        /// right-aligned with minimum 35 and a width of its measured header text plus 10 pixels.
        /// </summary>
        private void CreateMemoryTreeModelColumns()
        {
            // Create all columns based on reflection data on IMemNode implementors
            columnProperties = typeof(IMemNode).GetProperties().Where(pi => pi.IsBrowsable()).ToArray();

            var columnWidths =
                new Dictionary<string, Interval>()
                    {
                        {"Name", new Interval(200, 700)},
                    };

            foreach (PropertyInfo pi in columnProperties)
            {
                var textAlign = (pi.Name == "Name") ? HorizontalAlignment.Left : HorizontalAlignment.Right;
                var column = new TreeColumn()
                {
                    Header = pi.GetDisplayName(),
                    Sortable = true,
                    SortOrder = SortOrder.None,
                    TooltipText = pi.GetDescription(),
                    TextAlign = textAlign
                };
                Interval interval;
                if (columnWidths.TryGetValue(pi.Name, out interval))
                {
                    column.MinColumnWidth = interval.Start;
                    column.Width = interval.End;
                }
                else
                {
                    column.MinColumnWidth = 35;
                    // Reading this.Handle creates the window handle if needed, and the Graphics is
                    // disposed after each measurement.
                    using (Graphics gfx = Graphics.FromHwnd(this.Handle))
                    {
                        column.Width = (int)gfx.MeasureString(column.Header, _tree.Font).Width + 10;
                    }
                }
                _tree.Columns.Add(column);

                NodeTextBox nodeTextBox;
                // uint properties use SizeNodeTextBox bound to the processor. IsByteSize is true
                // when any IsByteSizeAttribute on the property says so.
                if (pi.PropertyType == typeof(uint))
                {
                    nodeTextBox = new SizeNodeTextBox(server.Processor) { IsByteSize = pi.GetCustomAttributes<IsByteSizeAttribute>(false).Any(attribute => attribute.IsByteSize) };
                }
                else
                {
                    nodeTextBox = new NodeTextBox();
                }

                // DataPropertyName ties the control to the property on each node's IMemNode by
                // name.
                nodeTextBox.DataPropertyName = pi.Name;
                nodeTextBox.IncrementalSearchEnabled = true;
                nodeTextBox.LeftMargin = 3;
                nodeTextBox.ParentColumn = column;
                nodeTextBox.TextAlign = textAlign;
                _tree.NodeControls.Add(nodeTextBox);
            }
        }

        /// <summary>
        /// Loads the selected pool's history into the time line. This also fires for the automatic
        /// selection of the first pool.
        /// </summary>
        void comboBoxPool_SelectedIndexChanged(object sender, EventArgs e)
        {
            timeLine.SetData(server.Processor.GetHistory(comboBoxPool.SelectedIndex));
        }

        /// <summary>
        /// Volatile because HistoryChanged raises it from the processor's side while the timer
        /// clears it on the UI thread.
        /// </summary>
        volatile bool historyChangedFlag = false;

        /// <summary>
        /// Clears the flag before redrawing, so a change raised during the redraw causes one more
        /// refresh on the next tick.
        /// </summary>
        void timerRefreshTimeLine_Tick(object sender, EventArgs e)
        {
            if (historyChangedFlag)
            {
                historyChangedFlag = false;
                timeLine.OnDataChanged();
            }
        }

        /// <summary>
        /// Trims, parses as int and clamps into [min, max]. It returns false only when parsing
        /// fails, leaving value 0. With the range 16..1048576, " 20 " gives 20, "5" gives 16 and
        /// "2000000" gives 1048576.
        /// </summary>
        static bool TextToInt(string text, int min, int max, out int value)
        {
            text = text.Trim();
            if (!int.TryParse(text, out value))
            {
                return false;
            }
            value = Math.Max(min, value);
            value = Math.Min(max, value);
            return true;
        }

        /// <summary>
        /// Accepts "0x"/"0X" hex or plain decimal: "0x1F" and "31" both give 31, while "1F" fails.
        /// </summary>
        static bool TextToAddress(string text, out ulong value)
        {
            text = text.Trim();
            if (text.StartsWith("0x") || text.StartsWith("0X"))
            {
                if (!ulong.TryParse(text.Substring(2), System.Globalization.NumberStyles.HexNumber, System.Globalization.CultureInfo.InvariantCulture, out value))
                {
                    return false;
                }
            }
            else
            {
                if (!ulong.TryParse(text, out value))
                {
                    return false;
                }
            }
            return true;
        }

        /// <summary>
        /// Wired to Validated and also called with null arguments when Enter is pressed. On success
        /// the box is rewritten with the clamped value and the map is updated; on failure the box
        /// keeps the bad text and the view keeps its old setting.
        /// </summary>
        private void textBoxBytesPerBin_TextChanged(object sender, EventArgs e)
        {
            int value;
            if (TextToInt(textBoxBytesPerBin.Text, 16, 1024 * 1024, out value))
            {
                textBoxBytesPerBin.Text = value.ToString();
                memoryStateView.BytesPerBin = (uint)value;
            }
        }

        private void textBoxBytesPerBin_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.KeyCode == Keys.Return)
            {
                textBoxBytesPerBin_TextChanged(sender, null);
            }
        }

        /// <summary>
        /// Same pattern as bytes per bin, clamped to 1..64 pixels.
        /// </summary>
        private void textBoxBinWidth_TextChanged(object sender, EventArgs e)
        {
            int value;
            if (TextToInt(textBoxBinWidth.Text, 1, 64, out value))
            {
                textBoxBinWidth.Text = value.ToString();
                memoryStateView.BinWidth = value;
            }
        }

        private void textBoxBinWidth_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.KeyCode == Keys.Return)
            {
                textBoxBinWidth_TextChanged(sender, null);
            }
        }

        /// <summary>
        /// Same pattern, clamped to 1..64 pixels.
        /// </summary>
        private void textBoxBinHeight_TextChanged(object sender, EventArgs e)
        {
            int value;
            if (TextToInt(textBoxBinHeight.Text, 1, 64, out value))
            {
                textBoxBinHeight.Text = value.ToString();
                memoryStateView.BinHeight = value;
            }
        }

        private void textBoxBinHeight_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.KeyCode == Keys.Return)
            {
                textBoxBinHeight_TextChanged(sender, null);
            }
        }

        /// <summary>
        /// Accumulates every time-line filter. Each handler changes one field and then assigns the
        /// whole filter to timeLine.Filter, so earlier settings are kept.
        /// </summary>
        AllocFilter eventFilter;

        private void comboBoxAllocThread_SelectedIndexChanged(object sender, EventArgs e)
        {
            // Index 0, "ALL", maps to thread id 0; any other index maps to threads[index - 1].
            eventFilter.allocThreadID = comboBoxAllocThread.SelectedIndex == 0 ? 0 : threads[comboBoxAllocThread.SelectedIndex - 1];
            timeLine.Filter = eventFilter;
        }

        private void comboBoxFreeThread_SelectedIndexChanged(object sender, EventArgs e)
        {
            // Same mapping as the allocating-thread filter, applied to the freeing thread.
            eventFilter.freeThreadID = comboBoxFreeThread.SelectedIndex == 0 ? 0 : threads[comboBoxFreeThread.SelectedIndex - 1];
            timeLine.Filter = eventFilter;
        }

        private void textBoxMinSize_TextChanged(object sender, EventArgs e)
        {
            int value;
            // Sizes are clamped to 0..1073741824 bytes before being stored as uint.
            if (TextToInt(textBoxMinSize.Text, 0, 1024 * 1024 * 1024, out value))
            {
                textBoxMinSize.Text = value.ToString();
                eventFilter.minSize = (uint)value;
                timeLine.Filter = eventFilter;
            }
        }

        private void textBoxMinSize_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.KeyCode == Keys.Return)
            {
                textBoxMinSize_TextChanged(sender, null);
            }
        }

        private void textBoxMaxSize_TextChanged(object sender, EventArgs e)
        {
            int value;
            // Same range as the minimum size. No check here keeps the maximum above the minimum.
            if (TextToInt(textBoxMaxSize.Text, 0, 1024 * 1024 * 1024, out value))
            {
                textBoxMaxSize.Text = value.ToString();
                eventFilter.maxSize = (uint)value;
                timeLine.Filter = eventFilter;
            }
        }

        private void textBoxMaxSize_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.KeyCode == Keys.Return)
            {
                textBoxMaxSize_TextChanged(sender, null);
            }
        }

        private void textBoxMinAddress_TextChanged(object sender, EventArgs e)
        {
            ulong value;
            if (TextToAddress(textBoxMinAddress.Text, out value))
            {
                // Rewrites the box as "0x" plus at least eight uppercase hex digits, so "4096"
                // becomes "0x00001000".
                textBoxMinAddress.Text = "0x" + value.ToString("X8");
                eventFilter.minAddress = value;
                timeLine.Filter = eventFilter;
            }
        }

        private void textBoxMinAddress_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.KeyCode == Keys.Return)
            {
                textBoxMinAddress_TextChanged(sender, null);
            }
        }

        private void textBoxMaxAddress_TextChanged(object sender, EventArgs e)
        {
            ulong value;
            if (TextToAddress(textBoxMaxAddress.Text, out value))
            {
                // Same normalization as the minimum address, applied to the upper bound.
                textBoxMaxAddress.Text = "0x" + value.ToString("X8");
                eventFilter.maxAddress = value;
                timeLine.Filter = eventFilter;
            }
        }

        private void textBoxMaxAddress_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.KeyCode == Keys.Return)
            {
                textBoxMaxAddress_TextChanged(sender, null);
            }
        }
        private void checkBoxAutoZoom_CheckedChanged(object sender, EventArgs e)
        {
            // Passes the checkbox state straight to the time line.
            timeLine.AutoZoom = checkBoxAutoZoom.Checked;
        }

        /// <summary>
        /// Rebuilds the call tree in the new direction from what it already holds, then re-expands
        /// it within the row budget.
        /// </summary>
        private void checkBoxInvertCalltree_CheckedChanged(object sender, EventArgs e)
        {
            ((CallTreeModel)callTree.Model).Repopulate(checkBoxInvertCalltree.Checked);
            AutoExpandCallTree();
        }

        private void timeLine_MarkerAltClickedEvent(int markerIndex)
        {
            // An Alt-click on a time-line marker asks the processor to sync the memory tree to
            // that marker.
            server.Processor.SyncTreeView(markerIndex);
        }

        private void hideFrameMarkersCheckBox_CheckedChanged(object sender, EventArgs e)
        {
            // Passes the checkbox state straight to the time line.
            timeLine.HideFrameMarkers = hideFrameMarkersCheckBox.Checked;
        }

        private void checkBoxHidePageMarkers_CheckedChanged(object sender, EventArgs e)
        {
            // Passes the checkbox state straight to the time line.
            timeLine.HidePageMarkers = checkBoxHidePageMarkers.Checked;
        }

        private void copyToClipboardToolStripMenuItem_Click(object sender, EventArgs e)
        {
                // Copies only the selected rows, tab-separated and without a heading line.
                copyToClipboard(false, false, _tree.SelectedNodes, "\t");
        }

        private void copyAllToolStripMenuItem_Click(object sender, EventArgs e)
        {
            // Copies the selected rows and all their descendants, each level indented two more
            // spaces.
            copyToClipboard(false, true, _tree.SelectedNodes, "\t");
        }

        /// <summary>
        /// Optionally writes a line of column headers, then one line per node. The copyText.Length
        /// checks put a newline only between the header and the items. When nodes is null or empty,
        /// the clipboard is left untouched.
        /// </summary>
        private void copyToClipboard(bool withHeadings, bool allChilds, ReadOnlyCollection<TreeNodeAdv> nodes, string delim)
        {
            const string cNewLine = "\n";
            string copyText = "";
            if (nodes != null)
            {
                if (nodes.Count > 0)
                {
                    var firstNode = nodes[0];
                    if (withHeadings)
                    {
                        if (firstNode != null)
                        {
                            // Create headline
                            if (copyText.Length > 0)
                            {
                                copyText += cNewLine;
                            }
                            copyText += getColumnLine(firstNode.Tree.Columns, delim);
                        }
                    }
                    // Create items
                    if (copyText.Length > 0)
                    {
                        copyText += cNewLine;
                    }
                    copyText += getTextControlLines(nodes, allChilds, delim, cNewLine, "", "  ");
                }
            }
            if (copyText.Length > 0)
            {   // Copy to Clipboard
                Clipboard.SetText(copyText);
            }
        }
        /// <summary>
        /// Joins column headers with delim, with no delimiter before the first or after the last.
        /// </summary>
        private string getColumnLine(Collection<TreeColumn> columns, string delim)
        {
            string line = "";
            foreach (var aTreeColumn in columns)
            {
                if (line.Length > 0)
                {
                    line += delim;
                }
                line += aTreeColumn.Header;
            }
            return line;
        }
        /// <summary>
        /// Recursive. Each node gives one line, and when allChilds is set its children follow with
        /// prefix grown by prefixToAdd. A node A with one child B gives "A\t10\n  B\t4".
        /// </summary>
        private string getTextControlLines(ReadOnlyCollection<TreeNodeAdv> nodes, bool allChilds, string delim, string newLine, string prefix, string prefixToAdd)
        {
            string allLines = "";
            if (nodes != null)
            {
                foreach (TreeNodeAdv aTreeNode in nodes)
                {
                    if (allLines.Length > 0)
                    {
                        allLines += newLine;
                    }
                    allLines += getTextControlLine(aTreeNode, aTreeNode.Tree.NodeControls, delim, prefix);  // Create item line
                    if (allChilds)
                    {
                        if (aTreeNode.Children != null)
                        {
                            if (aTreeNode.Children.Count > 0)
                            {
                                if (allLines.Length > 0)
                                {
                                    allLines += newLine;
                                }
                                allLines += getTextControlLines(aTreeNode.Children, true, delim, newLine, prefix + prefixToAdd, prefixToAdd);    // Child lines
                            }
                        }
                    }
                }
            }
            return allLines;
        }
        /// <summary>
        /// prefix goes before the first cell only. Each node control that is a BaseTextControl adds
        /// its label for this node, in NodeControls order, with delim between cells; other controls
        /// add no text.
        /// </summary>
        private string getTextControlLine(TreeNodeAdv node, Collection<NodeControl> controls, string delim, string prefix)
        {
            string line = "";
            BaseTextControl baseTextControl;
            foreach (NodeControl aNodeControl in controls)
            {
                if (line.Length > 0)
                {
                    line += delim;
                }
                else
                {
                    line += prefix;
                }
                baseTextControl = aNodeControl as BaseTextControl;
                if (baseTextControl != null)
                {
                    line += baseTextControl.GetLabel(node);
                }
            }
            return line;
        }
    }
}
