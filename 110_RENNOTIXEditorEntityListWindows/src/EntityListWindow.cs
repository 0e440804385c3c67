/*
 * Shows one of the editor's numbered entity lists in a docked window: a list view whose rows
 * mirror the items EntityListManager holds for windowIndex, with grouping, sorting, a comments
 * pane, replace, load, save and drag-and-drop. Manager events drive the refreshes: ListChanged
 * rebuilds the row set by diffing it against the manager's list, while ListUpdated only rewrites
 * the existing rows. Row selection is mirrored both ways between the list view and this window's
 * selection context, and ScopeFlag fields stop each side from echoing the other. Sort and group
 * choices and column widths are kept per window in user settings, and ItemSorter compares the
 * sub-item texts that UpdateListViewItem writes.
 */
using RENNOTIX.Base.Model;
using RENNOTIX.Editor.EntityListModel;
using RENNOTIX.Editor.EntityReplaceEngine;
using RENNOTIX.Editor.Services;
using RENNOTIX.ToolsBase.Controls;
using RENNOTIX.ToolsBase.Docking;
using RENNOTIX.ToolsBase.Model.PluginServices;
using RENNOTIX.Tools.Base;
using RENNOTIX.Tools.Editor.Model;
using RENNOTIX.Tools.G2Utility;
using RENNOTIX.Tools.G2Utility.WikiHelp;
using RENNOTIX.Tools.Selection;
using RENNOTIX.Tools.EntityModel;
using RENNOTIX.Tools.TypeSystem;
using RENNOTIX.Tools.UserDialog;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;

namespace RENNOTIX.Editor.EntityListWindows
{
    /// <summary>
    /// Each window names its own selection context through SelectionContextName, which is derived
    /// from windowIndex.
    /// </summary>
    public sealed class EntityListWindow : DockWindow, IKeyboardShortcutScope, IHasNonDefaultSelectionContext
    {
        const int NAME_COLUMN_INDEX = 0;
        const int PATH_COLUMN_INDEX = 1;
        const int TYPE_COLUMN_INDEX = 2;
        const int DOCUMENT_COLUMN_INDEX = 3;
        const int FILE_COLUMN_INDEX = 4;

        /// <summary>
        /// Shown in the Document column and used as the Document group key for items the manager
        /// reports as in the current scene, so all of those items fall into one group.
        /// </summary>
        const string CURRENT_SCENE_TEXT = "(current scene)";

        const string GROUP_BY_COLUMN_KEY = "GroupByColumn";
        const string SORT_BY_COLUMN_KEY = "SortByColumn";
        const string SORT_ORDER_KEY = "SortOrder";
        const string COLUMN_WIDTHS_KEY = "ColumnWidths";

        /// <summary>
        /// Installed as the list view's comparer in the constructor; its SortByColumn and SortOrder
        /// are the live sort state that SaveSettings writes.
        /// </summary>
        readonly ItemSorter itemSorter = new ItemSorter();
        /// <summary>
        /// The direction last chosen by the user. ItemSorter.SortOrder is None while sorting by
        /// Nothing, so this field keeps the chosen direction for the menus and settings.
        /// </summary>
        SortOrder sortOrder = SortOrder.Ascending;
        /// <summary>
        /// Fonts cached by FontStyle value, so rows that share a style share one Font instance; the
        /// window owns them and disposes them in Dispose.
        /// </summary>
        readonly Dictionary<int, Font> fonts = new Dictionary<int, Font>();

        /// <summary>
        /// Maps each group key from GetItemGroup to its ListViewGroup. It is rebuilt with the list
        /// view groups in UpdateGroups and must hold every item's key before UpdateListViewItem
        /// assigns groups.
        /// </summary>
        private readonly Dictionary<string, ListViewGroup> groupMap = new Dictionary<string, ListViewGroup>();

        /// <summary>
        /// Raised while the replace dialog runs, so the manager's list events are ignored until the
        /// replace finishes and a single refresh follows.
        /// </summary>
        readonly ScopeFlag replacing = new ScopeFlag();
        /// <summary>
        /// Raised while this window pushes its view selection into the manager, so the selection
        /// context callback does not write that selection back into the view.
        /// </summary>
        readonly ScopeFlag settingModelSelection = new ScopeFlag();
        /// <summary>
        /// Raised while the view selection is set from the selection context, so
        /// ItemSelectionChanged does not push it back to the manager.
        /// </summary>
        readonly ScopeFlag settingViewSelection = new ScopeFlag();

        /// <summary>
        /// Plain header texts in column order. SortBy restores them before appending the arrow to
        /// the sorted column, so only one header shows an arrow at a time.
        /// </summary>
        static readonly string[] originalColumnNames = new[]
        {
            "Name",
            "Path",
            "Type",
            "Document",
            "Stored in File"
        };

        /// <summary>
        /// Properties ticked in the properties dialog; the whole list is replaced each time that
        /// dialog is confirmed.
        /// </summary>
        private readonly List<RENNOTIX.Tools.TypeSystem.PropertyInfo> additionalProperties = new List<RENNOTIX.Tools.TypeSystem.PropertyInfo>();

        /// <summary>
        /// Starts as Column.Nothing, the enum's default value, which matches the Nothing menu item
        /// being checked at design time.
        /// </summary>
        Column groupByColumn;
        /// <summary>
        /// Zero-based index of the manager list shown here; it also keys the selection context name
        /// and the settings prefix.
        /// </summary>
        readonly int windowIndex;
        readonly IDOMService domService;

        /// <summary>
        /// This constructor is needed for Docking. Because there is annother constructor 
        /// we need to also define the default one.
        /// </summary>
        public EntityListWindow()
        {
            // What it says it does
            InitializeComponent();
        }

        /// <summary>
        /// Sets up a window bound to manager list windowIndex; index 0 is titled Entity List 1.
        /// </summary>
        public EntityListWindow(int windowIndex)
        {
            this.windowIndex = windowIndex;

            // What it says it does
            InitializeComponent();

            // Use the custom sorter
            this.itemsListView.ListViewItemSorter = itemSorter;

            // Set the index in the Name
            this.Text = "Entity List " + (windowIndex + 1);

            // Use category icons as small images
            itemsListView.SmallImageList = DisposableSingleton<EntityCategoryManager>.Instance.CategoryIcons;


            // Get the DOM Service
            domService = ServiceManager.Instance.GetServiceInstance<IDOMService>();

            // Hook on the events
            Singleton<EntityListManager>.Instance.ListChanged += OnEntityListChanged;
            // Every window subscribes to the same manager events, so the handlers filter them by
            // comparing the list index each event carries with windowIndex.
            Singleton<EntityListManager>.Instance.ListUpdated += OnEntityListUpdated;

            // Hook to the context menu
            listContextMenu.Opening += delegate(object sender, CancelEventArgs args)
            {
                // Before the menu shows, the scene resource IDs behind the active EntityListItem
                // selection are handed to the resource actions service.
                var selection = Singleton<SelectionManager>.Instance.GetActiveSelection<EntityListItem>();
                var selectedResources = new List<ResourceID>();
                foreach (EntityListItem i in selection)
                    selectedResources.Add(i.SceneResourceID);

                ServiceManager.Instance.GetServiceInstance<IResourceActionsService>().SelectedResources = selectedResources;
            };

            // Hook to the selection context
            var context = Singleton<SelectionManager>.Instance.GetSelectionContext(SelectionContextName);
            // Changes to this window's selection context reach selectionContext_SelectionChanged,
            // which mirrors them into the list view.
            context.SelectionChanged += selectionContext_SelectionChanged;

            // Set help topic.
            this.Tag = new HelpTopic("Entity List Window");
        }

        #region IKeyboardShortcutScope Members

        /// <summary>
        /// Upon registering this a IKeyboardShortcutScope should call KeyboardShortcutManager.
        /// By calling the Instance's HandleShortcut method
        /// </summary>
        public bool HandleShortcutKey(Keys keys)
        {
            // Returns whether the shared entity list actions consumed the key.
            return EntityListWindowActions.Actions.HandleShortcut(keys);
        }

        public bool HandleShortcutKeyDown(Keys keys, int repeatCount, bool wasKeyDown)
        {
            // The repeat count and prior key state are ignored, so every key-down is handled the
            // same way.
            return HandleShortcutKey(keys);
        }

        public bool HandleShortcutKeyUp(Keys keys)
        {
            // Key-up is never handled, which matches SupportedEvents reporting only key-down.
            return false;
        }

        public KeyboardShortcutScopeEventType SupportedEvents
        {
            get { return KeyboardShortcutScopeEventType.eKEY_DOWN; }
        }

        #endregion

        #region IHasNonDefaultSelectionContext Members
        public string SelectionContextName
        {
            // The name depends on the index, so each window's selection is tracked separately.
            get { return EntityListManager.GetSelectionContextName(windowIndex); }
        }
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

            if (disposing)
            {
                // The cached fonts belong to this window, so they are disposed here and the cache
                // is emptied.
                foreach (var f in fonts.Values)
                    f.Dispose();
                fonts.Clear();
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
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(EntityListWindow));
            this.toolStrip1 = new RENNOTIX.ToolsBase.Controls.ToolStripEx();
            this.clearToolStripButton = new System.Windows.Forms.ToolStripButton();
            this.toolStripSeparator1 = new System.Windows.Forms.ToolStripSeparator();
            this.optionsToolStripDropDownButton = new System.Windows.Forms.ToolStripDropDownButton();
            this.groupByToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.groupByNothingMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.groupByTypeMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.groupByDocumentMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.groupByStoredInFileMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.sortByToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.sortByNothingMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.sortByEntityNameMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.sortByEntityPathMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.sortByTypeMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.sortByDocumentMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.sortByStoredInFileMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.toolStripSeparator3 = new System.Windows.Forms.ToolStripSeparator();
            this.sortAscendingMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.sortDescendingMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.toolStripSeparator2 = new System.Windows.Forms.ToolStripSeparator();
            this.replaceToolButton = new System.Windows.Forms.ToolStripButton();
            this.propertySelectionButton = new System.Windows.Forms.ToolStripButton();
            this.replaceSelectionToolButton = new System.Windows.Forms.ToolStripButton();
            this.loadToolButton = new System.Windows.Forms.ToolStripButton();
            this.saveToolButton = new System.Windows.Forms.ToolStripButton();
            this.removeErrorsToolButton = new System.Windows.Forms.ToolStripButton();
            this.splitContainer1 = new System.Windows.Forms.SplitContainer();
            this.itemsListView = new System.Windows.Forms.ListView();
            this.nameColumn = new System.Windows.Forms.ColumnHeader();
            this.pathColumn = new System.Windows.Forms.ColumnHeader();
            this.typeColumn = new System.Windows.Forms.ColumnHeader();
            this.documentColumn = new System.Windows.Forms.ColumnHeader();
            this.storedInFileColumn = new System.Windows.Forms.ColumnHeader();
            this.listContextMenu = new System.Windows.Forms.ContextMenuStrip(this.components);
            this.summaryLabel = new System.Windows.Forms.Label();
            this.commentsTextBox = new System.Windows.Forms.TextBox();
            this.label1 = new System.Windows.Forms.Label();
            this.toolStrip1.SuspendLayout();
            this.splitContainer1.Panel1.SuspendLayout();
            this.splitContainer1.Panel2.SuspendLayout();
            this.splitContainer1.SuspendLayout();
            this.SuspendLayout();
            // 
            // toolStrip1
            // 
            this.toolStrip1.ClickThrough = true;
            this.toolStrip1.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.clearToolStripButton,
            this.toolStripSeparator1,
            this.optionsToolStripDropDownButton,
            this.toolStripSeparator2,
            this.replaceToolButton,
            this.replaceSelectionToolButton,
            this.loadToolButton,
            this.saveToolButton,
            this.removeErrorsToolButton,
            this.propertySelectionButton});
            this.toolStrip1.Location = new System.Drawing.Point(0, 0);
            this.toolStrip1.Name = "toolStrip1";
            this.toolStrip1.Size = new System.Drawing.Size(998, 25);
            this.toolStrip1.TabIndex = 2;
            this.toolStrip1.Text = "toolStrip1";
            // 
            // clearToolStripButton
            // 
            this.clearToolStripButton.Alignment = System.Windows.Forms.ToolStripItemAlignment.Right;
            this.clearToolStripButton.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
            this.clearToolStripButton.Enabled = false;
            this.clearToolStripButton.Image = ((System.Drawing.Image)(resources.GetObject("clearToolStripButton.Image")));
            this.clearToolStripButton.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.clearToolStripButton.Name = "clearToolStripButton";
            this.clearToolStripButton.Size = new System.Drawing.Size(23, 22);
            this.clearToolStripButton.Text = "Clear";
            this.clearToolStripButton.ToolTipText = "Clear this list";
            this.clearToolStripButton.Click += new System.EventHandler(this.ClearToolStripButtonClick);
            // 
            // toolStripSeparator1
            // 
            this.toolStripSeparator1.Alignment = System.Windows.Forms.ToolStripItemAlignment.Right;
            this.toolStripSeparator1.Name = "toolStripSeparator1";
            this.toolStripSeparator1.Size = new System.Drawing.Size(6, 25);
            // 
            // optionsToolStripDropDownButton
            // 
            this.optionsToolStripDropDownButton.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
            this.optionsToolStripDropDownButton.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.groupByToolStripMenuItem,
            this.sortByToolStripMenuItem});
            this.optionsToolStripDropDownButton.Image = global::RENNOTIX.Editor.EntityListWindows.Properties.Resources._086;
            this.optionsToolStripDropDownButton.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.optionsToolStripDropDownButton.Name = "optionsToolStripDropDownButton";
            this.optionsToolStripDropDownButton.Size = new System.Drawing.Size(29, 22);
            this.optionsToolStripDropDownButton.Text = "Options";
            // 
            // groupByToolStripMenuItem
            // 
            this.groupByToolStripMenuItem.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.groupByNothingMenuItem,
            this.groupByTypeMenuItem,
            this.groupByDocumentMenuItem,
            this.groupByStoredInFileMenuItem});
            this.groupByToolStripMenuItem.Name = "groupByToolStripMenuItem";
            this.groupByToolStripMenuItem.Size = new System.Drawing.Size(152, 22);
            this.groupByToolStripMenuItem.Text = "Group by";
            // 
            // groupByNothingMenuItem
            // 
            this.groupByNothingMenuItem.Checked = true;
            this.groupByNothingMenuItem.CheckState = System.Windows.Forms.CheckState.Checked;
            this.groupByNothingMenuItem.Name = "groupByNothingMenuItem";
            this.groupByNothingMenuItem.Size = new System.Drawing.Size(142, 22);
            this.groupByNothingMenuItem.Text = "Nothing";
            this.groupByNothingMenuItem.Click += new System.EventHandler(this.GroupByNothingMenuItemClick);
            // 
            // groupByTypeMenuItem
            // 
            this.groupByTypeMenuItem.Name = "groupByTypeMenuItem";
            this.groupByTypeMenuItem.Size = new System.Drawing.Size(142, 22);
            this.groupByTypeMenuItem.Text = "Entity Type";
            this.groupByTypeMenuItem.Click += new System.EventHandler(this.GroupByTypeMenuItemClick);
            // 
            // groupByDocumentMenuItem
            // 
            this.groupByDocumentMenuItem.Name = "groupByDocumentMenuItem";
            this.groupByDocumentMenuItem.Size = new System.Drawing.Size(142, 22);
            this.groupByDocumentMenuItem.Text = "Document";
            this.groupByDocumentMenuItem.Click += new System.EventHandler(this.GroupByDocumentMenuItemClick);
            // 
            // groupByStoredInFileMenuItem
            // 
            this.groupByStoredInFileMenuItem.Name = "groupByStoredInFileMenuItem";
            this.groupByStoredInFileMenuItem.Size = new System.Drawing.Size(142, 22);
            this.groupByStoredInFileMenuItem.Text = "Stored in File";
            this.groupByStoredInFileMenuItem.Click += new System.EventHandler(this.GroupByStoredInFileMenuItemClick);
            // 
            // sortByToolStripMenuItem
            // 
            this.sortByToolStripMenuItem.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.sortByNothingMenuItem,
            this.sortByEntityNameMenuItem,
            this.sortByEntityPathMenuItem,
            this.sortByTypeMenuItem,
            this.sortByDocumentMenuItem,
            this.sortByStoredInFileMenuItem,
            this.toolStripSeparator3,
            this.sortAscendingMenuItem,
            this.sortDescendingMenuItem});
            this.sortByToolStripMenuItem.Name = "sortByToolStripMenuItem";
            this.sortByToolStripMenuItem.Size = new System.Drawing.Size(152, 22);
            this.sortByToolStripMenuItem.Text = "Sort by";
            // 
            // sortByNothingMenuItem
            // 
            this.sortByNothingMenuItem.Checked = true;
            this.sortByNothingMenuItem.CheckState = System.Windows.Forms.CheckState.Checked;
            this.sortByNothingMenuItem.Name = "sortByNothingMenuItem";
            this.sortByNothingMenuItem.Size = new System.Drawing.Size(142, 22);
            this.sortByNothingMenuItem.Text = "Nothing";
            this.sortByNothingMenuItem.Click += new System.EventHandler(this.SortByNothingMenuItemClick);
            // 
            // sortByEntityNameMenuItem
            // 
            this.sortByEntityNameMenuItem.Name = "sortByEntityNameMenuItem";
            this.sortByEntityNameMenuItem.Size = new System.Drawing.Size(142, 22);
            this.sortByEntityNameMenuItem.Text = "Entity Name";
            this.sortByEntityNameMenuItem.Click += new System.EventHandler(this.SortByEntityNameMenuItemClick);
            // 
            // sortByEntityPathMenuItem
            // 
            this.sortByEntityPathMenuItem.Name = "sortByEntityPathMenuItem";
            this.sortByEntityPathMenuItem.Size = new System.Drawing.Size(142, 22);
            this.sortByEntityPathMenuItem.Text = "Entity Path";
            this.sortByEntityPathMenuItem.Click += new System.EventHandler(this.SortByEntityPathMenuItem_Click);
            // 
            // sortByTypeMenuItem
            // 
            this.sortByTypeMenuItem.Name = "sortByTypeMenuItem";
            this.sortByTypeMenuItem.Size = new System.Drawing.Size(142, 22);
            this.sortByTypeMenuItem.Text = "Entity Type";
            this.sortByTypeMenuItem.Click += new System.EventHandler(this.SortByTypeMenuItemClick);
            // 
            // sortByDocumentMenuItem
            // 
            this.sortByDocumentMenuItem.Name = "sortByDocumentMenuItem";
            this.sortByDocumentMenuItem.Size = new System.Drawing.Size(142, 22);
            this.sortByDocumentMenuItem.Text = "Document";
            this.sortByDocumentMenuItem.Click += new System.EventHandler(this.SortByDocumentMenuItemClick);
            // 
            // sortByStoredInFileMenuItem
            // 
            this.sortByStoredInFileMenuItem.Name = "sortByStoredInFileMenuItem";
            this.sortByStoredInFileMenuItem.Size = new System.Drawing.Size(142, 22);
            this.sortByStoredInFileMenuItem.Text = "Stored in File";
            this.sortByStoredInFileMenuItem.Click += new System.EventHandler(this.SortByFileMenuItemClick);
            // 
            // toolStripSeparator3
            // 
            this.toolStripSeparator3.Name = "toolStripSeparator3";
            this.toolStripSeparator3.Size = new System.Drawing.Size(139, 6);
            // 
            // sortAscendingMenuItem
            // 
            this.sortAscendingMenuItem.Checked = true;
            this.sortAscendingMenuItem.CheckState = System.Windows.Forms.CheckState.Checked;
            this.sortAscendingMenuItem.Image = global::RENNOTIX.Editor.EntityListWindows.Properties.Resources.arrow_090_medium;
            this.sortAscendingMenuItem.Name = "sortAscendingMenuItem";
            this.sortAscendingMenuItem.Size = new System.Drawing.Size(142, 22);
            this.sortAscendingMenuItem.Text = "Ascending";
            this.sortAscendingMenuItem.Click += new System.EventHandler(this.SortAscendingMenuItemClick);
            // 
            // sortDescendingMenuItem
            // 
            this.sortDescendingMenuItem.Image = global::RENNOTIX.Editor.EntityListWindows.Properties.Resources.arrow_270_medium;
            this.sortDescendingMenuItem.Name = "sortDescendingMenuItem";
            this.sortDescendingMenuItem.Size = new System.Drawing.Size(142, 22);
            this.sortDescendingMenuItem.Text = "Descending";
            this.sortDescendingMenuItem.Click += new System.EventHandler(this.SortDescendingMenuItemClick);
            // 
            // toolStripSeparator2
            // 
            this.toolStripSeparator2.Name = "toolStripSeparator2";
            this.toolStripSeparator2.Size = new System.Drawing.Size(6, 25);
            // 
            // replaceToolButton
            // 
            this.replaceToolButton.Enabled = false;
            this.replaceToolButton.Image = global::RENNOTIX.Editor.EntityListWindows.Properties.Resources.GearPencil;
            this.replaceToolButton.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.replaceToolButton.Name = "replaceToolButton";
            this.replaceToolButton.Size = new System.Drawing.Size(77, 22);
            this.replaceToolButton.Text = "Replace...";
            this.replaceToolButton.Click += new System.EventHandler(this.replaceToolButton_Click);
            // 
            // propertySelectionButton
            // 
            this.propertySelectionButton.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Text;
            this.propertySelectionButton.Enabled = false;
            this.propertySelectionButton.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.propertySelectionButton.Name = "propertySelectionButton";
            this.propertySelectionButton.Size = new System.Drawing.Size(23, 100);
            this.propertySelectionButton.Text = "Properties...";
            this.propertySelectionButton.Click += new System.EventHandler(this.propertySelectionButton_Click);
            // 
            // replaceSelectionToolButton
            // 
            this.replaceSelectionToolButton.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Text;
            this.replaceSelectionToolButton.Enabled = false;
            this.replaceSelectionToolButton.Image = ((System.Drawing.Image)(resources.GetObject("replaceSelectionToolButton.Image")));
            this.replaceSelectionToolButton.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.replaceSelectionToolButton.Name = "replaceSelectionToolButton";
            this.replaceSelectionToolButton.Size = new System.Drawing.Size(111, 22);
            this.replaceSelectionToolButton.Text = "Replace selection...";
            this.replaceSelectionToolButton.Click += new System.EventHandler(this.replaceSelectionToolButton_Click);
            // 
            // loadToolButton
            // 
            this.loadToolButton.Alignment = System.Windows.Forms.ToolStripItemAlignment.Right;
            this.loadToolButton.Image = ((System.Drawing.Image)(resources.GetObject("loadToolButton.Image")));
            this.loadToolButton.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.loadToolButton.Name = "loadToolButton";
            this.loadToolButton.Size = new System.Drawing.Size(53, 22);
            this.loadToolButton.Text = "Load";
            this.loadToolButton.ToolTipText = "Load an entity list from disc";
            this.loadToolButton.Click += new System.EventHandler(this.loadToolButton_Click);
            // 
            // saveToolButton
            // 
            this.saveToolButton.Alignment = System.Windows.Forms.ToolStripItemAlignment.Right;
            this.saveToolButton.Image = ((System.Drawing.Image)(resources.GetObject("saveToolButton.Image")));
            this.saveToolButton.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.saveToolButton.Name = "saveToolButton";
            this.saveToolButton.Size = new System.Drawing.Size(51, 22);
            this.saveToolButton.Text = "Save";
            this.saveToolButton.ToolTipText = "Save current list to disc";
            this.saveToolButton.Click += new System.EventHandler(this.saveToolButton_Click);
            // 
            // removeErrorsToolButton
            // 
            this.removeErrorsToolButton.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
            this.removeErrorsToolButton.Enabled = false;
            this.removeErrorsToolButton.Image = global::RENNOTIX.Editor.EntityListWindows.Properties.Resources.bookmark__minus;
            this.removeErrorsToolButton.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.removeErrorsToolButton.Name = "removeErrorsToolButton";
            this.removeErrorsToolButton.Size = new System.Drawing.Size(23, 22);
            this.removeErrorsToolButton.Text = "Remove replace errors";
            this.removeErrorsToolButton.Click += new System.EventHandler(this.removeErrorsToolButton_Click);
            // 
            // splitContainer1
            // 
            this.splitContainer1.Dock = System.Windows.Forms.DockStyle.Fill;
            this.splitContainer1.FixedPanel = System.Windows.Forms.FixedPanel.Panel2;
            this.splitContainer1.Location = new System.Drawing.Point(0, 25);
            this.splitContainer1.Name = "splitContainer1";
            this.splitContainer1.Orientation = System.Windows.Forms.Orientation.Horizontal;
            // 
            // splitContainer1.Panel1
            // 
            this.splitContainer1.Panel1.Controls.Add(this.itemsListView);
            this.splitContainer1.Panel1.Controls.Add(this.summaryLabel);
            // 
            // splitContainer1.Panel2
            // 
            this.splitContainer1.Panel2.Controls.Add(this.commentsTextBox);
            this.splitContainer1.Panel2.Controls.Add(this.label1);
            this.splitContainer1.Size = new System.Drawing.Size(998, 412);
            this.splitContainer1.SplitterDistance = 311;
            this.splitContainer1.TabIndex = 3;
            // 
            // itemsListView
            // 
            this.itemsListView.AllowDrop = true;
            this.itemsListView.Columns.AddRange(new System.Windows.Forms.ColumnHeader[] {
            this.nameColumn,
            this.pathColumn,
            this.typeColumn,
            this.documentColumn,
            this.storedInFileColumn});
            this.itemsListView.ContextMenuStrip = this.listContextMenu;
            this.itemsListView.Dock = System.Windows.Forms.DockStyle.Fill;
            this.itemsListView.FullRowSelect = true;
            this.itemsListView.GridLines = true;
            this.itemsListView.HideSelection = false;
            this.itemsListView.Location = new System.Drawing.Point(0, 0);
            this.itemsListView.Name = "itemsListView";
            this.itemsListView.Size = new System.Drawing.Size(998, 294);
            this.itemsListView.TabIndex = 1;
            this.itemsListView.UseCompatibleStateImageBehavior = false;
            this.itemsListView.View = System.Windows.Forms.View.Details;
            this.itemsListView.MouseDoubleClick += new System.Windows.Forms.MouseEventHandler(this.itemsListView_MouseDoubleClick);
            this.itemsListView.DragDrop += new System.Windows.Forms.DragEventHandler(this.itemsListView_DragDrop);
            this.itemsListView.ColumnClick += new System.Windows.Forms.ColumnClickEventHandler(this.itemsListView_ColumnClick);
            this.itemsListView.ItemSelectionChanged += new System.Windows.Forms.ListViewItemSelectionChangedEventHandler(this.itemsListView_ItemSelectionChanged);
            this.itemsListView.DragEnter += new System.Windows.Forms.DragEventHandler(this.itemsListView_DragEnter);
            this.itemsListView.ItemDrag += new System.Windows.Forms.ItemDragEventHandler(this.itemsListView_ItemDrag);
            this.itemsListView.KeyDown += new System.Windows.Forms.KeyEventHandler(this.itemListView_KeyDown);
            // 
            // nameColumn
            // 
            this.nameColumn.Text = "Name";
            this.nameColumn.Width = 150;
            // 
            // pathColumn
            // 
            this.pathColumn.Text = "Path";
            this.pathColumn.Width = 150;
            // 
            // typeColumn
            // 
            this.typeColumn.Text = "Type";
            this.typeColumn.Width = 150;
            // 
            // documentColumn
            // 
            this.documentColumn.Text = "Document";
            this.documentColumn.Width = 251;
            // 
            // storedInFileColumn
            // 
            this.storedInFileColumn.Text = "Stored in File";
            this.storedInFileColumn.Width = 300;
            // 
            // listContextMenu
            // 
            this.listContextMenu.Name = "listContextMenu";
            this.listContextMenu.Size = new System.Drawing.Size(61, 4);
            // 
            // summaryLabel
            // 
            this.summaryLabel.Dock = System.Windows.Forms.DockStyle.Bottom;
            this.summaryLabel.Location = new System.Drawing.Point(0, 294);
            this.summaryLabel.Name = "summaryLabel";
            this.summaryLabel.Size = new System.Drawing.Size(998, 17);
            this.summaryLabel.TabIndex = 2;
            this.summaryLabel.TextAlign = System.Drawing.ContentAlignment.BottomLeft;
            // 
            // commentsTextBox
            // 
            this.commentsTextBox.Dock = System.Windows.Forms.DockStyle.Fill;
            this.commentsTextBox.Font = new System.Drawing.Font("Tahoma", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.commentsTextBox.Location = new System.Drawing.Point(0, 17);
            this.commentsTextBox.Multiline = true;
            this.commentsTextBox.Name = "commentsTextBox";
            this.commentsTextBox.ReadOnly = true;
            this.commentsTextBox.ScrollBars = System.Windows.Forms.ScrollBars.Vertical;
            this.commentsTextBox.Size = new System.Drawing.Size(998, 80);
            this.commentsTextBox.TabIndex = 3;
            // 
            // label1
            // 
            this.label1.BackColor = System.Drawing.SystemColors.ControlDark;
            this.label1.Dock = System.Windows.Forms.DockStyle.Top;
            this.label1.Location = new System.Drawing.Point(0, 0);
            this.label1.Name = "label1";
            this.label1.Size = new System.Drawing.Size(998, 17);
            this.label1.TabIndex = 2;
            this.label1.Text = "Comments";
            this.label1.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            // 
            // EntityListWindow
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(this.splitContainer1);
            this.Controls.Add(this.toolStrip1);
            this.Name = "EntityListWindow";
            this.Size = new System.Drawing.Size(998, 437);
            this.Text = "EntityListWindow";
            this.toolStrip1.ResumeLayout(false);
            this.toolStrip1.PerformLayout();
            this.splitContainer1.Panel1.ResumeLayout(false);
            this.splitContainer1.Panel2.ResumeLayout(false);
            this.splitContainer1.Panel2.PerformLayout();
            this.splitContainer1.ResumeLayout(false);
            this.ResumeLayout(false);
            this.PerformLayout();

        }

        private System.ComponentModel.IContainer components;
        private RENNOTIX.ToolsBase.Controls.ToolStripEx toolStrip1;
        private System.Windows.Forms.ToolStripButton propertySelectionButton;
        private System.Windows.Forms.ToolStripButton replaceToolButton;
        private System.Windows.Forms.ToolStripButton replaceSelectionToolButton;
        private System.Windows.Forms.ToolStripButton loadToolButton;
        private System.Windows.Forms.ToolStripButton saveToolButton;
        private System.Windows.Forms.SplitContainer splitContainer1;
        private System.Windows.Forms.ListView itemsListView;
        private System.Windows.Forms.ColumnHeader nameColumn;
        private System.Windows.Forms.ColumnHeader typeColumn;
        private System.Windows.Forms.ColumnHeader documentColumn;
        private System.Windows.Forms.TextBox commentsTextBox;
        private System.Windows.Forms.Label label1;
        private System.Windows.Forms.ToolStripButton clearToolStripButton;
        private System.Windows.Forms.ToolStripSeparator toolStripSeparator1;
        private System.Windows.Forms.ContextMenuStrip listContextMenu;
        private System.Windows.Forms.ToolStripSeparator toolStripSeparator2;
        private System.Windows.Forms.ToolStripDropDownButton optionsToolStripDropDownButton;
        private System.Windows.Forms.ToolStripMenuItem groupByToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem groupByNothingMenuItem;
        private System.Windows.Forms.ToolStripMenuItem groupByDocumentMenuItem;
        private System.Windows.Forms.ToolStripMenuItem groupByTypeMenuItem;
        private System.Windows.Forms.ToolStripMenuItem sortByToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem sortByNothingMenuItem;
        private System.Windows.Forms.ToolStripMenuItem sortByEntityNameMenuItem;
        private System.Windows.Forms.ToolStripMenuItem sortByTypeMenuItem;
        private System.Windows.Forms.ToolStripMenuItem sortByDocumentMenuItem;
        private System.Windows.Forms.ToolStripSeparator toolStripSeparator3;
        private System.Windows.Forms.ToolStripMenuItem sortAscendingMenuItem;
        private System.Windows.Forms.ToolStripMenuItem sortDescendingMenuItem;
        private System.Windows.Forms.ToolStripButton removeErrorsToolButton;
        private System.Windows.Forms.Label summaryLabel;
        private System.Windows.Forms.ColumnHeader storedInFileColumn;
        private System.Windows.Forms.ToolStripMenuItem groupByStoredInFileMenuItem;
        private System.Windows.Forms.ToolStripMenuItem sortByStoredInFileMenuItem;
        private System.Windows.Forms.ColumnHeader pathColumn;
        private System.Windows.Forms.ToolStripMenuItem sortByEntityPathMenuItem;

        #endregion

        #region Group and Sort

        /// <summary>
        /// Nothing must stay first (value 0) and the rest must follow the list view's column order,
        /// because itemsListView_ColumnClick turns a clicked column index into a Column by adding
        /// 1.
        /// </summary>
        public enum Column
        {
            Nothing,
            EntityName,
            EntityPath,
            EntityType,
            Document,
            File
        }

        #endregion

        internal void CreateActions()
        {
            // Adds the shared entity list actions to this window's context menu.
            EntityListWindowActions.Actions.RegisterToolStrip(listContextMenu);
        }

        #region Serialization

        /// <summary>
        /// Restores the sort, grouping and column widths written by SaveSettings; any setting that
        /// is missing leaves the current state in place.
        /// </summary>
        internal void LoadSettings()
        {
            var prefix = GetSettingsPrefix();
            var application = ServiceManager.Instance.GetServiceInstance<IUserSettingsService>();
            var settings = application.UserSettings;

            Column sortByColumn;
            // A missing sort setting falls back to the current sorter state, so SortBy then
            // returns early without changing anything.
            if (!settings.TryGetSetting(prefix + SORT_BY_COLUMN_KEY, out sortByColumn))
                sortByColumn = itemSorter.SortByColumn;
            SortOrder sortOrder;
            if (!settings.TryGetSetting(prefix + SORT_ORDER_KEY, out sortOrder))
                sortOrder = this.sortOrder;
            SortBy(sortByColumn, sortOrder);

            Column groupByColumn;
            // Grouping is applied only when a setting exists, and GroupBy skips the rebuild if the
            // stored value equals the current one.
            if (settings.TryGetSetting(prefix + GROUP_BY_COLUMN_KEY, out groupByColumn))
                GroupBy(groupByColumn);

            List<int> widths;
            if (settings.TryGetSetting(prefix + COLUMN_WIDTHS_KEY, out widths))
            {
                // Widths are applied up to the shorter of the saved list and the current columns;
                // for example, three saved widths with five columns set only the first three.
                for (int i = 0; i < widths.Count && i < itemsListView.Columns.Count; i++)
                    itemsListView.Columns[i].Width = widths[i];
            }
        }

        /// <summary>
        /// Writes state under keys such as EntityListWindow-0.SortOrder for window index 0, so
        /// every window keeps separate settings.
        /// </summary>
        internal void SaveSettings()
        {
            var prefix = GetSettingsPrefix();
            var application = ServiceManager.Instance.GetServiceInstance<IUserSettingsService>();
            var settings = application.UserSettings;

            settings.SetUserSetting(prefix + GROUP_BY_COLUMN_KEY, groupByColumn);
            settings.SetUserSetting(prefix + SORT_BY_COLUMN_KEY, itemSorter.SortByColumn);
            settings.SetUserSetting(prefix + SORT_ORDER_KEY, sortOrder);
            
            // Widths are stored in column order, which LoadSettings relies on when it applies them
            // by index.
            var widths = itemsListView.Columns.Cast<ColumnHeader>().Select(col => col.Width).ToList();
            settings.SetUserSetting(prefix + COLUMN_WIDTHS_KEY, widths);
        }

        #endregion

        #region Interface

        /// <summary>
        /// Read from the manager on each access; nothing in this window caches the list.
        /// </summary>
        private IEnumerable<EntityListItem> Items
        {
            get { return Singleton<EntityListManager>.Instance.GetList(windowIndex); }
        }

        /// <summary>
        /// Brings the rows in line with the manager list by diffing. Rows whose item has left the
        /// list are removed and rows for new items are created; then every row is rewritten and the
        /// list is re-sorted.
        /// </summary>
        private void UpdateListView()
        {
            // First Add all items in a temporary Array, as it is easier to store references first and then add
            // them at once (as AddRange() can only do that).
            // Let's use tryi/finally so that at least indexes and groups are kept same consistent.
            var progressFeedBackService =
                ServiceManager.Instance.GetServiceInstance<IEditorService>();
            // The progress bar counts removals, creations and the final per-row rewrite as steps.
            using (ILongOperationFeedback progress = progressFeedBackService.StartLongOperation("Populating EntityList", 100))
            {
                using (new ProtectedScope(() => itemsListView.BeginUpdate(), () => itemsListView.EndUpdate()))
                {
                    var newItems = new Set<EntityListItem>(Items);
                    // Keys the old rows by the EntityListItem in their Tag. ToDictionary throws on
                    // duplicate keys, so each row must tag a distinct item.
                    var oldItems = itemsListView.Items.Cast<ListViewItem>()
                        .ToDictionary(lvitem => ((EntityListItem)lvitem.Tag));

                    var itemsToAdd = newItems.Where(item => !oldItems.ContainsKey(item)).ToList();
                    var itemsToDelete = oldItems.Keys.Where(oldItem => !newItems.Contains(oldItem)).ToList();
                    // For example, 10 old rows and 12 new items with 8 shared give 2 deletions, 4
                    // additions and 12 rewrites, for 18 steps; Math.Max keeps the count at least 1
                    // for an empty list.
                    progress.StepCount = Math.Max(1, itemsToDelete.Count + itemsToAdd.Count + newItems.Count);

                    // Groups must be rebuilt before rows are created or updated, because
                    // UpdateListViewItem looks up each row's group in groupMap.
                    UpdateGroups();
                    // True when every current row is going, which includes an empty view where
                    // both counts are zero.
                    if (itemsToDelete.Count == itemsListView.Items.Count)
                    {
                        // Optimization for case where the whole list changes. This is a subcase
                        // of the general updating, but it is significantly faster to clear
                        // rather than remove one item at a time.
                        itemsListView.Items.Clear();
                        progress.Step += itemsToDelete.Count;
                    }
                    else
                    {
                        // Each removed item is mapped back to its existing ListViewItem through
                        // oldItems.
                        foreach (ListViewItem item in itemsToDelete.Select(item => oldItems[item]))
                        {
                            itemsListView.Items.Remove(item);
                            progress.Step++;
                        }
                    }

                    var itemsArray = new ListViewItem[itemsToAdd.Count];
                    for (var i = 0; i < itemsToAdd.Count; i++)
                    {
                        // CreateListViewItem already fills the row, so new rows are filled once
                        // here and again in the loop below.
                        itemsArray[i] = CreateListViewItem(itemsToAdd[i]);
                        progress.Step++;
                    }

                    // Add the Range
                    itemsListView.Items.AddRange(itemsArray);

                    // Now let the Items add references to the subitems and icons
                    foreach (ListViewItem i in itemsListView.Items)
                    {
                        // Rewrites every row, kept ones included, so the text, category styling,
                        // group and error color follow the current item state and the rebuilt
                        // groups.
                        UpdateListViewItem(i);
                        progress.Step++;
                    }
                    // Re-sorts with ItemSorter only after all sub-item texts are current, because
                    // the sorter compares those texts.
                    itemsListView.Sort();
                }
            }

            // Buttons, summary and comments depend on the new list and selection, so they refresh
            // after the update scope has ended.
            UpdateButtons();
            UpdateSummary();
            UpdateComments();
        }

        /// <summary>
        /// Drops all groups and the key map. When a grouping column is set, it recreates one group
        /// per distinct key among the current items.
        /// </summary>
        private void UpdateGroups()
        {
            itemsListView.Groups.Clear();
            groupMap.Clear();
            if (groupByColumn != Column.Nothing)
                CreateListViewGroups();
        }

        /// <summary>
        /// Lighter refresh for items that changed in place: it keeps the same rows, rebuilds the
        /// groups and rewrites each row, but does not add, remove or re-sort rows.
        /// </summary>
        private void UpdateItems()
        {
            // Avoid tearing
            using (new ProtectedScope(() => itemsListView.BeginUpdate(),
                                      () => itemsListView.EndUpdate()))
            {
                UpdateGroups();
                foreach (ListViewItem item in itemsListView.Items)
                    UpdateListViewItem(item);
            }

            UpdateButtons();
            UpdateSummary();
            UpdateComments();
        }

        private void OnEntityListChanged(int listIndex)
        {
            // Only this window's list triggers a rebuild, and not while a replace is running,
            // because the replace handlers refresh afterwards.
            if (listIndex == windowIndex && !replacing.IsSet)
                UpdateListView();
        }

        private void OnEntityListUpdated(int listIndex)
        {
            // In-place updates to this list's items rewrite the rows without changing which rows
            // exist.
            if (listIndex == windowIndex && !replacing.IsSet)
                UpdateItems();
        }

        private void UpdateButtons()
        {
            // Clear and Replace need at least one item.
            clearToolStripButton.Enabled = Items.Any();
            replaceToolButton.Enabled = Items.Any();
            replaceSelectionToolButton.Enabled = itemsListView.SelectedItems.Count > 0;
            // Enabled only when some item has errors to remove.
            removeErrorsToolButton.Enabled = Items.Any(item => item.HasErrors);
            // Enabled only when all items share exactly one type. An empty list gives a count of 0
            // and disables it, and the single type lets the properties dialog read the type from
            // the first item.
            propertySelectionButton.Enabled = Items.Select(i => i.TypeResourceID).Distinct().Count() == 1;
        }

        private void UpdateSummary()
        {
            int errors = Items.Where(item => item.HasErrors).Count();
            int documents = Items.GetMainDocumentResourceIDsFromItems().Count();

            // For instance, 5 items with one error from 2 documents read as 5 items, 1 errors, 2
            // documents.
            summaryLabel.Text = string.Format("{0} items, {1} errors, {2} documents", Items.Count(), errors, documents);
        }

        #endregion

        #region List View Stuff

        /// <summary>
        /// Walks every item and adds a group the first time its key is seen, so items with the same
        /// key share one group, and groups appear in the order of their first item in Items.
        /// </summary>
        private void CreateListViewGroups()
        {
            foreach (EntityListItem item in Items)
            {
                var groupName = GetItemGroup(item);
                if (!groupMap.ContainsKey(groupName))
                {
                    var group = new ListViewGroup(groupName);
                    itemsListView.Groups.Add(group);
                    groupMap.Add(groupName, group);
                }
            }
        }

        /// <summary>
        /// Returns the text key an item is grouped under for the current groupByColumn. It is only
        /// called while grouping is on; EntityName, EntityPath and Nothing reach the failing
        /// default.
        /// </summary>
        private string GetItemGroup(EntityListItem item)
        {
            switch (groupByColumn)
            {
                case Column.EntityType:
                    return item.TypeResourceID.ToString();
                case Column.Document:
                    // Items the manager places in the current scene all share CURRENT_SCENE_TEXT;
                    // other items are grouped by their scene resource ID.
                    if (!Singleton<EntityListManager>.Instance.IsInCurrentScene(item))
                        return item.SceneResourceID.ToString();
                    return CURRENT_SCENE_TEXT;
                case Column.File:
                    return item.StoredInResourceID.ToString();
                default:
                    G2Debug.Fail("Invalid group by column used");
                    return null;
            }
        }

        private ListViewItem CreateListViewItem(EntityListItem item)
        {
            // The Tag links the row back to its EntityListItem, and the diff, the selection
            // handlers and the sorter all read it.
            var lvItem = new ListViewItem { Tag = item };
            UpdateListViewItem(lvItem);

            return lvItem;
        }

        /// <summary>
        /// Rebuilds a row's five texts in column order (name, path, type, document, stored-in
        /// file), then applies the category color, font and icon, the group and the error
        /// background. The sub-item positions must match the indexes ItemSorter reads.
        /// </summary>
        private void UpdateListViewItem(ListViewItem lvitem)
        {
            var item = (EntityListItem)lvitem.Tag;

            // Clearing first keeps repeated updates from appending extra sub-items.
            lvitem.SubItems.Clear();

            lvitem.Text = item.EntityName; // the first subitem
            lvitem.SubItems.Add(item.EntityPath); // the second subitem
            lvitem.SubItems.Add(item.TypeResourceID.ToString());

            RENNOTIX.Tools.Editor.Model.EntityCategory category;
            var isInCurrentScene = Singleton<EntityListManager>.Instance.IsInCurrentScene(item);
            if (isInCurrentScene)
            {
                // An item in the current scene is looked up by entity ID, so its category can come
                // from the live entity.
                Entity entity = domService.CurrentScene.FindEntity(item.EntityID);
                if (entity != null)
                {
                    lvitem.SubItems.Add(CURRENT_SCENE_TEXT);
                    category = DisposableSingleton<EntityCategoryManager>.Instance.GetCategory(entity);
                }
                else
                {
                    // The entity is not in the current scene, so the row is flagged and the
                    // category comes from the item's type resource instead.
                    lvitem.SubItems.Add(CURRENT_SCENE_TEXT + " (not found!)");
                    category = DisposableSingleton<EntityCategoryManager>.Instance.GetCategory(item.TypeResourceID);
                }
            }
            else
            {
                lvitem.SubItems.Add(item.SceneResourceID.ToString());
                // Items from other documents show their scene resource ID and take their category
                // from their type.
                category = DisposableSingleton<EntityCategoryManager>.Instance.GetCategory(item.TypeResourceID);
            }

            lvitem.SubItems.Add(item.StoredInResourceID.ToString());



            // Set the color
            if (category != null)
            {
                lvitem.ForeColor = category.Color;

                if (category.FontStyle != null)
                {
                    // Fonts are cached per style value, so each style's Font is created once and
                    // reused for every row with that style.
                    var fontStyle = (int)category.FontStyle;
                    if (!fonts.ContainsKey(fontStyle))
                        fonts.Add(fontStyle, new Font(itemsListView.Font, category.FontStyle.Value));
                    lvitem.Font = fonts[fontStyle];
                }
                if (category.Icon != null)
                {
                    // The icon is chosen by name from the category icon list that the constructor
                    // set as SmallImageList.
                    lvitem.ImageKey = category.IconName;
                }
            }
            if (groupByColumn != Column.Nothing)
            {
                var itemGroup = GetItemGroup(item);
                // Group keys come from GetItemGroup, as in CreateListViewGroups, so the lookup
                // succeeds for items currently in Items.
                lvitem.Group = groupMap[itemGroup];
            }

            // Rows with errors get a light red background. Other rows are reset to the window
            // color, so clearing an error also clears the color.
            lvitem.BackColor = item.HasErrors ? Color.LightCoral : SystemColors.Window;
        }

        /// <summary>
        /// This function is called when ever a selection in the list is changed, i.e.: whenever the user select an item
        /// in the list. It is optimized to only work when the user selects an item rather than if the item is being selected
        /// as a result of a <c>ListViewItem.Selected = false</c> call. Please note that a call the 
        /// <c>ListView.Items.Clear();</c> will cause the function to work as well, this is really unfortunate an could 
        /// take some time in when working with an big list. So, 
        /// IT IS ESSENTIAL TO USE <c>List.SelectedItems.Clear();</c> BEFORE THE OPERATION.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void itemsListView_ItemSelectionChanged(object sender, ListViewItemSelectionChangedEventArgs e)
        {
            // Selection set by code from the selection context is not pushed back to the manager.
            if (settingViewSelection)
                return;

            UpdateComments();
            // Collects the EntityListItem of each selected row as the new model selection.
            var items = from ListViewItem item in itemsListView.SelectedItems select (EntityListItem)item.Tag;
            // settingModelSelection keeps the resulting selection context event from setting the
            // view again.
            using (settingModelSelection.Set())
                Singleton<EntityListManager>.Instance.SetSelection(windowIndex, items);
            UpdateButtons();
        }

        private void selectionContext_SelectionChanged(IEnumerable<Type> changedSelectionTypes)
        {
            // Ignores the change that this window has just pushed through ItemSelectionChanged.
            if (settingModelSelection)
                return;
            // Reacts only when the EntityListItem selection has changed.
            if (changedSelectionTypes.Contains(typeof(EntityListItem)))
            {
                // A hash set gives a quick membership test for each row in
                // SetItemsListViewSelection.
                var selection = new HashSet<EntityListItem>(Singleton<SelectionManager>.Instance.GetSelection<EntityListItem>(SelectionContextName));
                SetItemsListViewSelection(selection.Contains);
            }
        }

        /// <summary>
        /// Selects exactly the rows whose item passes the predicate and deselects the rest.
        /// settingViewSelection is raised meanwhile, so ItemSelectionChanged ignores each change.
        /// </summary>
        private void SetItemsListViewSelection(Func<EntityListItem, bool> predicate)
        {
            // avoid tearing
            itemsListView.BeginUpdate();
            try
            {
                using (settingViewSelection.Set())
                {
                    foreach (ListViewItem item in itemsListView.Items)
                        item.Selected = predicate((EntityListItem)item.Tag);
                }
            }
            finally
            {
                itemsListView.EndUpdate();
            }
        }

        private void UpdateComments()
        {
            // Comments appear only when exactly one row is selected; zero or several selected rows
            // empty the box.
            if (itemsListView.SelectedItems.Count == 1)
            {
                var item = (EntityListItem) itemsListView.SelectedItems[0].Tag;
                commentsTextBox.Text = GetItemComments(item);
            }
            else
            {
                commentsTextBox.Text = "";
            }
        }

        /// <summary>
        /// Returns the item's comments, followed for items with errors by a newline, Errors: and
        /// the error text, all passed through StringUtil.NormalizeLineEndings.
        /// </summary>
        private static string GetItemComments(EntityListItem item)
        {
            string comments = item.Comments;
            if (item.HasErrors)
                comments += string.Format("\nErrors:\n{0}", item.Errors);
            return StringUtil.NormalizeLineEndings(comments);
        }
        #endregion

        #region Events

        private void ClearToolStripButtonClick(object sender, EventArgs e)
        {
            var question = new DialogQuestion("Confirm clear", "Clear all the results from this list?",
                                              DialogQuestion.YesNo, DialogQuestion.Yes);

            // Only an answer of 0 clears the list; the list view then refreshes through the
            // manager's change event.
            if (Dialog.Ask(question) == 0)
            {
                Singleton<EntityListManager>.Instance.Clear(windowIndex);
            }
        }

        private void replaceToolButton_Click(object sender, EventArgs e)
        {
            bool changed;
            // replacing suppresses this window's manager event handlers while the replace dialog
            // runs; the list is refreshed once afterwards, and only if Replace reports a change.
            using (replacing.Set())
                changed = EntityReplaceWindow.Replace(this, Items);
            if (changed)
                UpdateItems();
        }

        private void replaceSelectionToolButton_Click(object sender, EventArgs e)
        {
            bool changed;
            using (replacing.Set())
            {
                // Uses the active EntityListItem selection rather than the view's selected rows.
                IEnumerable<EntityListItem> selection = Singleton<SelectionManager>.Instance.GetActiveSelection<EntityListItem>();
                changed = EntityReplaceWindow.Replace(this, selection);
            }
            if (changed)
                UpdateItems();
        }

        private void removeErrorsToolButton_Click(object sender, EventArgs e)
        {
            // The manager removes the items, and any refresh arrives through its events.
            Singleton<EntityListManager>.Instance.RemoveErrors(windowIndex);
        }

        private void propertySelectionButton_Click(object sender, EventArgs e)
        {
            // Guards against an empty list; UpdateButtons leaves the button disabled unless all
            // items share one type.
            if (Items.Count() == 0)
                return;
            
            // When the button is enabled all items share this type, so the first item's type
            // stands for the whole list.
            var firstItemResourceID = Items.First().TypeResourceID;

            var entityType = PackerUtility.LoadEntityType(firstItemResourceID);

            // Builds a modal form on the fly: a checked list of the type's property names, with OK
            // and Cancel buttons below it.
            using (var propertyDialog = new Form())
            {
                propertyDialog.Text = "Select Properties To Add When Saving";
                var checkList = new CheckedListBox();
                checkList.CheckOnClick = true;

                foreach (var info in entityType.PropertyInfos)
                {
                    checkList.Items.Add(info.Name);
                    // Pre-ticks the names chosen earlier, so reopening the dialog shows the
                    // current choice.
                    if (additionalProperties.Any(pi => pi.Name == info.Name))
                        checkList.SetItemChecked(checkList.Items.Count - 1, true);
                }

                propertyDialog.Controls.Add(checkList);
                checkList.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
                // The checked list fills the client area except for 40 pixels at the bottom, which
                // hold the buttons.
                checkList.Height = propertyDialog.ClientRectangle.Height - 40;
                checkList.Width = propertyDialog.ClientRectangle.Width;

                var okButton = new Button();
                okButton.Text = "OK";
                // OK sits at one third of the width and Cancel at two thirds, both 10 pixels below
                // the list.
                okButton.Location = new Point(propertyDialog.ClientRectangle.Width / 3, checkList.ClientRectangle.Height + 10);
                // Setting DialogResult on a form shown with ShowDialog closes the form with that
                // result.
                okButton.Click += (s, ea) => { propertyDialog.DialogResult = DialogResult.OK; };
                propertyDialog.Controls.Add(okButton);

                var cancelButton = new Button();
                cancelButton.Text = "Cancel";
                cancelButton.Location = new Point(propertyDialog.ClientRectangle.Width / 3 * 2, checkList.ClientRectangle.Height + 10);
                cancelButton.Click += (s, ea) => { propertyDialog.DialogResult = DialogResult.Cancel; };
                propertyDialog.Controls.Add(cancelButton);

                if (propertyDialog.ShowDialog() == DialogResult.OK)
                {
                    // On OK the previous choice is discarded and rebuilt from the ticked names;
                    // Cancel or closing the form leaves it unchanged.
                    additionalProperties.Clear();
                    foreach (var item in checkList.CheckedItems)
                    {
                        var propName = (string)item;

                        additionalProperties.Add(entityType.GetPropertyInfo(propName));
                    }
                }
            }
        }

        /// <summary>
        /// Passes the active Entity selection to the core entity commands so those entities get
        /// selected.
        /// </summary>
        private static void SelectEntitiesInCurrentScene()
        {
            var selection = Singleton<SelectionManager>.Instance.GetActiveSelection<Entity>();
            RENNOTIX.Editor.EntityCommands.CoreEntityCommands.SelectEntities(selection);
        }

        #region Group & Sort By

        private void GroupByNothingMenuItemClick(object sender, EventArgs e)
        {
            GroupBy(Column.Nothing);
        }
        private void GroupByTypeMenuItemClick(object sender, EventArgs e)
        {
            GroupBy(Column.EntityType);
        }
        private void GroupByDocumentMenuItemClick(object sender, EventArgs e)
        {
            GroupBy(Column.Document);
        }
        private void GroupByStoredInFileMenuItemClick(object sender, EventArgs e)
        {
            GroupBy(Column.File);
        }

        /// <summary>
        /// Rebuilds the list only when the column actually changes, because the groups are created
        /// from the full item set.
        /// </summary>
        private void GroupBy(Column column)
        {
            if (groupByColumn != column)
            {
                groupByColumn = column;
                UpdateListView();
                UpdateGroupByMenu();
            }
        }

        /// <summary>
        /// Keeps exactly one group-by menu item checked.
        /// </summary>
        private void UpdateGroupByMenu()
        {
            groupByNothingMenuItem.Checked = groupByColumn == Column.Nothing;
            groupByTypeMenuItem.Checked = groupByColumn == Column.EntityType;
            groupByDocumentMenuItem.Checked = groupByColumn == Column.Document;
            groupByStoredInFileMenuItem.Checked = groupByColumn == Column.File;
        }

        private void SortByNothingMenuItemClick(object sender, EventArgs e)
        {
            // The sort-by menu items change only the column and keep the current direction.
            SortBy(Column.Nothing, sortOrder);
        }

        private void SortByEntityNameMenuItemClick(object sender, EventArgs e)
        {
            SortBy(Column.EntityName, sortOrder);
        }

        private void SortByEntityPathMenuItem_Click(object sender, EventArgs e)
        {
            SortBy(Column.EntityPath, sortOrder);
        }

        private void SortByTypeMenuItemClick(object sender, EventArgs e)
        {
            SortBy(Column.EntityType, sortOrder);
        }

        private void SortByDocumentMenuItemClick(object sender, EventArgs e)
        {
            SortBy(Column.Document, sortOrder);
        }

        private void SortByFileMenuItemClick(object sender, EventArgs e)
        {
            SortBy(Column.File, sortOrder);
        }

        private void SortAscendingMenuItemClick(object sender, EventArgs e)
        {
            // The direction menu items change only the direction and keep the current column.
            SortBy(itemSorter.SortByColumn, SortOrder.Ascending);
        }

        private void SortDescendingMenuItemClick(object sender, EventArgs e)
        {
            SortBy(itemSorter.SortByColumn, SortOrder.Descending);
        }

        private void itemsListView_ColumnClick(object sender, ColumnClickEventArgs e)
        {
            // List view column 0 (Name) becomes Column.EntityName (1), and so on up to column 4
            // (Stored in File), which becomes Column.File (5).
            var column = (Column)(e.Column + 1);
            ShiftSortBy(column);
        }

        /// <summary>
        /// Clicking a header cycles its sort: a new column sorts ascending, a second click sorts
        /// descending and a third turns sorting off. For example, three clicks on Name give Name
        /// ascending, then Name descending, then no sort.
        /// </summary>
        private void ShiftSortBy(Column column)
        {
            if (itemSorter.SortByColumn != column)
            {
                SortBy(column, SortOrder.Ascending);
            }
            else if (sortOrder == SortOrder.Ascending)
            {
                SortBy(column, SortOrder.Descending);
            }
            else
            {
                SortBy(Column.Nothing, SortOrder.Ascending);
            }
        }

        private void SortBy(Column column, SortOrder order)
        {
            // Does nothing when neither the column nor the direction changes, which also makes the
            // fallback values in LoadSettings a no-op.
            if (column == itemSorter.SortByColumn && order == sortOrder)
                return;

            // Resets every header to its plain text, so the arrow on the previous sort column
            // disappears.
            for (var i = 0; i < originalColumnNames.Length; i++)
                itemsListView.Columns[i].Text = originalColumnNames[i];

            itemSorter.SortByColumn = column;
            sortOrder = order;
            if (column == Column.Nothing)
            {
                // so that we do refresh
                itemSorter.SortOrder = SortOrder.None;
            }
            else
            {
                var header = GetColumnHeader(column);
                // Appends an up triangle for ascending or a down triangle for descending to the
                // sorted column's header.
                header.Text += (sortOrder == SortOrder.Ascending) ? "  \u25B2" : "  \u25BC";
                itemSorter.SortOrder = sortOrder;
            }

            // Re-sorts at once with the new comparer state.
            itemsListView.Sort();
            UpdateSortMenu();
        }

        private void UpdateSortMenu()
        {
            sortByNothingMenuItem.Checked = itemSorter.SortByColumn == Column.Nothing;
            sortByEntityNameMenuItem.Checked = itemSorter.SortByColumn == Column.EntityName;
            sortByEntityPathMenuItem.Checked = itemSorter.SortByColumn == Column.EntityPath;
            sortByTypeMenuItem.Checked = itemSorter.SortByColumn == Column.EntityType;
            sortByDocumentMenuItem.Checked = itemSorter.SortByColumn == Column.Document;
            sortByStoredInFileMenuItem.Checked = itemSorter.SortByColumn == Column.File;
            sortAscendingMenuItem.Checked = sortOrder == SortOrder.Ascending;
            sortDescendingMenuItem.Checked = sortOrder == SortOrder.Descending;
        }

        /// <summary>
        /// Maps a sort column to its header. Nothing has no header and yields null, and SortBy
        /// never asks for it.
        /// </summary>
        private ColumnHeader GetColumnHeader(Column column)
        {
            switch (column)
            {
                case Column.EntityName:
                    return nameColumn;
                case Column.EntityPath:
                    return pathColumn;
                case Column.EntityType:
                    return typeColumn;
                case Column.Document:
                    return documentColumn;
                case Column.File:
                    return storedInFileColumn;
                default:
                    return null;
            }
        }

        private string GetSettingsPrefix()
        {
            // For window index 2 the prefix is EntityListWindow-2.
            return "EntityListWindow-" + windowIndex + ".";
        }
        #endregion

        private void saveToolButton_Click(object sender, EventArgs e)
        {
            SaveFileDialog dlg = new SaveFileDialog();
            using (dlg)
            {
                dlg.Title = "Save entity list";
                dlg.AddExtension = true;
                dlg.Filter = "EntityList files (*.entitylist)|*.entitylist";
                dlg.DefaultExt = "entitylist";
                dlg.CheckPathExists = true;
                dlg.OverwritePrompt = true;
                // With AddExtension a name typed without an extension gets .entitylist, and
                // OverwritePrompt asks before replacing an existing file.
                if (dlg.ShowDialog(this) == DialogResult.OK)
                    SaveList(dlg.FileName);
            }
        }

        /// <summary>
        /// Writes the list through the manager. IO and XML failures are shown to the user with the
        /// full exception text instead of being thrown.
        /// </summary>
        private void SaveList(string fileName)
        {
            try
            {
                Singleton<EntityListManager>.Instance.SaveList(windowIndex, fileName);
            }
            catch (System.IO.IOException ex)
            {
                Dialog.ShowError(this, "Saving list to " + fileName + " failed:\n" + ex);
            }
            catch (System.Xml.XmlException ex)
            {
                Dialog.ShowError(this, "Saving list to " + fileName + " failed:\n" + ex);
            }
        }

        private void loadToolButton_Click(object sender, EventArgs e)
        {
            OpenFileDialog dlg = new OpenFileDialog();
            using (dlg)
            {
                dlg.Title = "Load entity list";
                dlg.AddExtension = true;
                dlg.Filter = "EntityList files (*.entitylist)|*.entitylist";
                dlg.DefaultExt = "entitylist";
                dlg.CheckPathExists = true;
                dlg.CheckFileExists = true;
                dlg.Multiselect = false;
                dlg.AutoUpgradeEnabled = true;
                dlg.ShowReadOnly = true;
                // CheckFileExists means that only an existing file reaches LoadList.
                if (dlg.ShowDialog(this) == DialogResult.OK)
                    LoadList(dlg.FileName);
            }
        }

        /// <summary>
        /// Loads the file into this window's list through the manager, which then reports the
        /// change through its events. IO and XML failures show only the exception message.
        /// </summary>
        private void LoadList(string fileName)
        {
            try
            {
                Singleton<EntityListManager>.Instance.LoadList(windowIndex, fileName);
            }
            catch (System.IO.IOException ex)
            {
                Dialog.ShowError(this, "Failed to load list '" + fileName + "': " + ex.Message);
            }
            catch (System.Xml.XmlException ex)
            {
                Dialog.ShowError(this, "Failed to load list '" + fileName + "'. The XML is invalid: " + ex.Message);
            }
        }

        private void itemsListView_MouseDoubleClick(object sender, MouseEventArgs e)
        {
            // A double-click hands the active Entity selection to the scene selection command, not
            // the clicked row.
            SelectEntitiesInCurrentScene();
        }

        private void itemsListView_ItemDrag(object sender, ItemDragEventArgs e)
        {
            // Drags the active EntityListItem selection as a List<EntityListItem>, the format that
            // DragEnter and the drop handler accept.
            var items = new List<EntityListItem>(Singleton<SelectionManager>.Instance.GetActiveSelection<EntityListItem>());
            DoDragDrop(items, DragDropEffects.Copy | DragDropEffects.Link);
        }

        private void itemsListView_DragEnter(object sender, DragEventArgs e)
        {
            // Entity references allow any effect and list items allow only copy. Any other data
            // leaves the effect unset, so the drop is refused.
            if (e.Data.GetDataPresent(typeof(EntityReference)) ||
                e.Data.GetDataPresent(typeof(List<EntityReference>)))
                e.Effect = DragDropEffects.All;
            else if (e.Data.GetDataPresent(typeof(List<EntityListItem>)))
                e.Effect = DragDropEffects.Copy;
        }

        private void itemsListView_DragDrop(object sender, DragEventArgs e)
        {
            // Checks the formats in the same order as DragEnter: a single reference, then a list
            // of references, then list items.
            if (e.Data.GetDataPresent(typeof(EntityReference)))
            {
                var reference = e.Data.GetData<EntityReference>();

                // A reference that is null or has IsNull set is ignored.
                if (reference != null && !reference.IsNull)
                {
                    Singleton<EntityListManager>.Instance.AddEntity(windowIndex, reference);
                }
            }
            else if (e.Data.GetDataPresent(typeof(List<EntityReference>)))
            {
                var references = e.Data.GetData<List<EntityReference>>();
                if (references != null)
                {
                    Singleton<EntityListManager>.Instance.AddEntities(windowIndex, references);
                }
            }
            else if (e.Data.GetDataPresent(typeof(List<EntityListItem>)))
            {
                var items = e.Data.GetData<List<EntityListItem>>();
                // Dropped EntityListItem lists are handed to the manager to add to this window's
                // list.
                Singleton<EntityListManager>.Instance.AddItemsToList(windowIndex, items);
            }
        }
        #endregion

        private void itemListView_KeyDown(object sender, KeyEventArgs e)
        {
            // Keys handled by the shared actions are consumed here.
            if (EntityListWindowActions.Actions.HandleShortcut(e.KeyData))
            {
                e.SuppressKeyPress = true; // Disable sounds
            }
        }

        #region ItemSorter Class
        /// <summary>
        /// Compares ListViewItems by the sub-item text of SortByColumn, ignoring case under the
        /// invariant culture, and negates the result when the order is Descending.
        /// </summary>
        private sealed class ItemSorter : System.Collections.IComparer
        {
            public ItemSorter()
            {
                SortByColumn = Column.Nothing;
            }

            public Column SortByColumn { get; set; }
            /// <summary>
            /// Stays at SortOrder.None until SortBy sets it, and None makes every comparison equal.
            /// </summary>
            public SortOrder SortOrder { get; set; }

            public int Compare(object x, object y)
            {
                // With None every pair compares equal, so no row is ordered before another.
                if (SortOrder == SortOrder.None)
                    return 0;

                var item1 = (ListViewItem)x;
                var item2 = (ListViewItem)y;
                var result = CompareInternal(item1, item2);
                if (SortOrder == SortOrder.Descending)
                    result = -result;
                return result;
            }

            /// <summary>
            /// Indexes 1 to 4 must match the sub-item order written by UpdateListViewItem: path,
            /// type, document and stored-in file.
            /// </summary>
            private int CompareInternal(ListViewItem i1, ListViewItem i2)
            {
                switch (SortByColumn)
                {
                    case Column.EntityName:
                        return string.Compare(i1.Text, i2.Text, StringComparison.InvariantCultureIgnoreCase);
                    case Column.EntityPath:
                        return string.Compare(i1.SubItems[1].Text, i2.SubItems[1].Text, StringComparison.InvariantCultureIgnoreCase);
                    case Column.EntityType:
                        return string.Compare(i1.SubItems[2].Text, i2.SubItems[2].Text, StringComparison.InvariantCultureIgnoreCase);
                    case Column.Document:
                        return string.Compare(i1.SubItems[3].Text, i2.SubItems[3].Text, StringComparison.InvariantCultureIgnoreCase);
                    case Column.File:
                        return string.Compare(i1.SubItems[4].Text, i2.SubItems[4].Text, StringComparison.InvariantCultureIgnoreCase);
                    default:
                        return 0;
                }
            }
        }
        #endregion
    }
}
