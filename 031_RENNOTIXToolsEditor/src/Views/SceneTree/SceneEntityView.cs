/*
 * Hosts a dockable window that shows the current EntityDocument's entity hierarchy as a sorted,
 * searchable tree, with a combo box above it for choosing the scene's active brick. Selection is
 * kept in step both ways: tree selection is pushed into the main selection context through
 * CoreEntityCommands, main selection changes are mirrored back into the tree, and the
 * isUpdatingSelection flag stops each direction from re-triggering the other. SetDocument moves
 * the scene and document event subscriptions from the old document to the new one, and those
 * events repaint the tree, re-run its search or refill the brick combo. Drag and drop either moves
 * entities inside the tree or hands resources and files to the entity creator, which must be set
 * through SetEntityCreator before any drop is acted on. The active brick is written to and read
 * back from per-scene user settings.
 */
using System;
using Util = RENNOTIX.Tools.Editor.Model.Util;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using Aga.Controls.Tree;
using Xceed.DockingWindows;
using RENNOTIX.Editor.EntityCommands;
using RENNOTIX.Editor.TreeViewExt;
using RENNOTIX.Tools.ActionSystem;
using RENNOTIX.Tools.Base;
using RENNOTIX.Tools.Editor.Model;
using RENNOTIX.Tools.Editor.Model.Constraints;
using RENNOTIX.Tools.Editor.Model.Files;
using RENNOTIX.Tools.Editor.Workspace;
using RENNOTIX.Tools.EntityModel;
using RENNOTIX.Tools.G2Utility;
using RENNOTIX.Editor.Services;

namespace RENNOTIX.Tools.Editor.Views.SceneTree
{
    using RENNOTIX.Base.Model.Progress;
    using RENNOTIX.Tools.Editor.ActionBindings;
    using RENNOTIX.Editor.Controls;
    using RENNOTIX.Tools.G2Utility.WikiHelp;
    using RENNOTIX.Tools.Selection;
    using RENNOTIX.Tools.UserDialog;
    using RENNOTIX.ToolsBase.Controls;

    /// <summary>
    /// It represents the scene tree. 
    /// </summary>
    internal class SceneEntityView : Xceed.DockingWindows.ToolWindow, IKeyboardShortcutScope, IHasHelpTopics, IUserCustomizable
    {
        #region Fields
        /// <summary>
        /// Owns the designer components such as nodeImages; InitializeComponent creates it, and
        /// Dispose only tears the view down when it is non-null.
        /// </summary>
        private System.ComponentModel.IContainer components;
        private TreeViewAdv treeView;
        private System.Windows.Forms.ImageList nodeImages;
        private System.Windows.Forms.ComboBox activeBrickComboBox;
        private System.Windows.Forms.Label activeBrickLabel;
        private System.Windows.Forms.SplitContainer splitContainer;
        /// <summary>
        /// Current document, or null when none is shown; change it only through SetDocument so that
        /// event subscriptions follow it.
        /// </summary>
        private EntityDocument document;
        /// <summary>
        /// Unsorted model holding the hierarchy. The tree shows it through a SortedTreeModel
        /// wrapper, while path lookups, node lookups and the search extender use this instance
        /// directly.
        /// </summary>
        private SceneTreeModel model;
        /// <summary>
        /// Fonts, text colour and images shared by the node control and the row background control;
        /// disposed in Dispose.
        /// </summary>
        private SceneNodeControlParameters nodeParameters;
        private SceneNodeControl mainNodeControl;
        /// <summary>
        /// Null until SetEntityCreator is called, and while it is null treeView_DragDrop ignores
        /// every drop, entity moves included.
        /// </summary>
        private IEntityCreator entityCreator;
        /// <summary>
        /// Set while UpdateColumnSizes writes the column width, so the width and display-rectangle
        /// events that write raises do not call it again.
        /// </summary>
        private readonly ScopeFlag updatingColumnWidths = new ScopeFlag();
        /// <summary>
        /// Set while a selection is being pushed in either direction; both selection handlers check
        /// it to break the feedback loop.
        /// </summary>
        private readonly ScopeFlag isUpdatingSelection = new ScopeFlag();
        private readonly TreeViewExtend treeExtender;
        private readonly ContextMenuStrip contextMenu;
        /// <summary>
        /// Action condition that is true only when exactly one tree node is selected and its entity
        /// is the Scene.
        /// </summary>
        private readonly SimpleCondition onlySceneNodeSelected;
        private readonly IUserSettingsService userSettingsService;
        #endregion Fields

        #region Methods
        /// <summary>
        /// Order matters here: InitializeComponent must run before anything touches treeView,
        /// nodeImages or splitContainer, and SceneTreeActions must be initialized before the
        /// context menu is registered.
        /// </summary>
        public SceneEntityView()
        {
            // In order to work as expected, var key needs to be the same as serialized in the layout.
            this.Key = "DockKey_SceneEntityView";

            InitializeComponent();

            // These subscriptions on the singleton selection context are removed in Dispose;
            // otherwise the singleton would keep this window reachable.
            Singleton<SelectionManager>.Instance.GetMainSelectionContext().SelectionChanged += new SelectionChangedHandler(OnSelectionChanged);
            Singleton<SelectionManager>.Instance.GetMainSelectionContext().GoToSelectionRequested += new GoToSelectionRequestedHandler(OnGoToSelectionRequested);

            // Set the node parameters
            Font font = (Font)treeView.Font.Clone();
            // The regular and bold fonts both go into the shared parameters so that the node
            // control can switch style per node.
            Font boldFont = new Font(font, FontStyle.Bold);
            this.nodeParameters = new SceneNodeControlParameters(font, boldFont, Color.Black, this.nodeImages);

            // Register the node controls
            this.mainNodeControl = new SceneNodeControl(this.nodeParameters);
            // The column starts at 250 pixels, but UpdateColumnSizes at the end of the constructor
            // stretches it to the tree's display width.
            this.mainNodeControl.ParentColumn = new TreeColumn("Entity", 250);

            // With load on demand, child nodes are requested from the model when a node is
            // expanded rather than all at construction.
            this.treeView.LoadOnDemand = true;
            this.treeView.NodeControls.Add(mainNodeControl);
            this.treeView.Columns.Add(mainNodeControl.ParentColumn);

            this.treeView.RowBackgroundControl = new SceneNodeBackgroundControl(this.nodeParameters);

            // Created without a document; SetDocument supplies one later.
            this.model = new SceneTreeModel(null);
            // Siblings are shown in EntityComparer order; the underlying model keeps its own
            // order.
            SortedTreeModel sortedModel = new SortedTreeModel(this.model) { Comparer = new EntityComparer() };
            // Resolved through the main application form's service manager, so that form must
            // already exist when this view is constructed.
            userSettingsService = MainForm.MainApplicationForm.ServiceManager.GetServiceInstance<IUserSettingsService>();
            userSettingsService.SceneSettingsLoaded += new System.Action(userSettingsService_SceneSettingsLoaded);
            userSettingsService.SceneSettingsSaving += new System.Action(userSettingsService_SceneSettingsSaving);

            this.treeView.Model = sortedModel;
            // The tree's built-in incremental search is turned off because the extender's instant
            // search box takes over typing.
            this.treeView.EnableIncrementalSearching = false;

            this.treeExtender = new TreeViewExtend(this.userSettingsService);
            this.treeExtender.InstantSearch = true;
            this.treeExtender.IncludeRootInPath = true;
            // The extender is given the unsorted model, so its search and filter work on the
            // source hierarchy.
            this.treeExtender.AttachToTreeview(this.splitContainer, this.treeView, this.model);
            this.treeExtender.Top = 0;
            this.treeExtender.Height = this.ClientSize.Height;

            // The direct cast needs the condition registered under this name to be a
            // SimpleCondition; any other type throws InvalidCastException here.
            this.onlySceneNodeSelected = (SimpleCondition)Singleton<ActionManager>.Instance.GetCondition("OnlySceneNodeSelected");

            // Load actions and conditions for the scene view
            SceneTreeActions.Initialize(this);

            this.contextMenu = new ContextMenuStrip();
            // The context menu is built from the context actions that SceneTreeActions.Initialize
            // has just set up.
            SceneTreeActions.ContextActions.RegisterToolStrip(this.contextMenu);
            this.treeView.ContextMenuStrip = contextMenu;
            this.UpdateColumnSizes();

            // Shortcuts are handed to the extender in OnLoad rather than here.
            this.Load += OnLoad;
        }

        /// <summary>
        /// Teardown runs roughly in reverse of the constructor: SetDocument(null) detaches document
        /// events, and the model is taken off the tree before it is disposed. Unsubscribing with
        /// newly created delegates works because delegate equality compares the target and the
        /// method.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing && this.components != null)
            {
                // Detaching the document first means no scene event can reach the tree while the
                // model and controls are being disposed.
                this.SetDocument(null);
                this.treeView.Model = null;
                this.treeView.NodeControls.Clear();
                DisposableUtil.DisposeAndNull(ref this.mainNodeControl);
                DisposableUtil.DisposeAndNull(ref this.nodeParameters);
                DisposableUtil.DisposeAndNull(ref this.model);
                Singleton<SelectionManager>.Instance.GetMainSelectionContext().SelectionChanged -= new SelectionChangedHandler(OnSelectionChanged);
                Singleton<SelectionManager>.Instance.GetMainSelectionContext().GoToSelectionRequested -= new GoToSelectionRequestedHandler(OnGoToSelectionRequested);
                this.userSettingsService.SceneSettingsSaving -= new System.Action(userSettingsService_SceneSettingsSaving);
                this.userSettingsService.SceneSettingsLoaded -= new System.Action(userSettingsService_SceneSettingsLoaded);
                if (this.components != null)
                {
                    this.components.Dispose();
                }
            }

            base.Dispose(disposing);
        }

        /// <summary>
        /// Designer layout: a horizontal split container with a fixed 25-pixel top panel for the
        /// brick label and combo, and the multi-select tree filling the bottom panel. Node images
        /// are loaded from resources and their keys are assigned by index. The Tag holds the help
        /// string.
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(SceneEntityView));
            this.nodeImages = new System.Windows.Forms.ImageList(this.components);
            this.activeBrickComboBox = new System.Windows.Forms.ComboBox();
            this.activeBrickLabel = new System.Windows.Forms.Label();
            this.splitContainer = new System.Windows.Forms.SplitContainer();
            this.treeView = new Aga.Controls.Tree.TreeViewAdv();
            ((System.ComponentModel.ISupportInitialize)(this.splitContainer)).BeginInit();
            this.splitContainer.Panel1.SuspendLayout();
            this.splitContainer.Panel2.SuspendLayout();
            this.splitContainer.SuspendLayout();
            this.SuspendLayout();
            // 
            // nodeImages
            // 
            this.nodeImages.ImageStream = ((System.Windows.Forms.ImageListStreamer)(resources.GetObject("nodeImages.ImageStream")));
            this.nodeImages.TransparentColor = System.Drawing.Color.Transparent;
            this.nodeImages.Images.SetKeyName(0, "disk_nice.png");
            this.nodeImages.Images.SetKeyName(1, "lock_nice.png");
            this.nodeImages.Images.SetKeyName(2, "bullet_blue.png");
            this.nodeImages.Images.SetKeyName(3, "bullet_yellow.png");
            this.nodeImages.Images.SetKeyName(4, "bullet_red.png");
            this.nodeImages.Images.SetKeyName(5, "graph_enabled.png");
            this.nodeImages.Images.SetKeyName(6, "disc_nice_sticky.png");
            this.nodeImages.Images.SetKeyName(7, "disc_nice_sticky_link.png");
            this.nodeImages.Images.SetKeyName(8, "asterisk_blue.png");
            this.nodeImages.Images.SetKeyName(9, "eye.png");
            this.nodeImages.Images.SetKeyName(10, "delete.png");
            this.nodeImages.Images.SetKeyName(11, "delete_red.png");
            // 
            // activeBrickComboBox
            // 
            this.activeBrickComboBox.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.activeBrickComboBox.DisplayMember = "Name";
            this.activeBrickComboBox.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.activeBrickComboBox.FormattingEnabled = true;
            this.activeBrickComboBox.Location = new System.Drawing.Point(76, 3);
            this.activeBrickComboBox.Name = "activeBrickComboBox";
            this.activeBrickComboBox.Size = new System.Drawing.Size(213, 21);
            this.activeBrickComboBox.TabIndex = 2;
            this.activeBrickComboBox.SelectedIndexChanged += new System.EventHandler(this.activeBrickComboBox_selectedIndexChanged);
            this.activeBrickComboBox.DropDownClosed += new System.EventHandler(this.activeBrickComboBox_dropDownClosed);
            // 
            // activeBrickLabel
            // 
            this.activeBrickLabel.AutoSize = true;
            this.activeBrickLabel.Location = new System.Drawing.Point(3, 6);
            this.activeBrickLabel.Name = "activeBrickLabel";
            this.activeBrickLabel.Size = new System.Drawing.Size(67, 13);
            this.activeBrickLabel.TabIndex = 3;
            this.activeBrickLabel.Text = "Active Brick:";
            // 
            // splitContainer
            // 
            this.splitContainer.Dock = System.Windows.Forms.DockStyle.Fill;
            this.splitContainer.FixedPanel = System.Windows.Forms.FixedPanel.Panel1;
            this.splitContainer.IsSplitterFixed = true;
            this.splitContainer.Location = new System.Drawing.Point(0, 0);
            this.splitContainer.Name = "splitContainer";
            this.splitContainer.Orientation = System.Windows.Forms.Orientation.Horizontal;
            // 
            // splitContainer.Panel1
            // 
            this.splitContainer.Panel1.Controls.Add(this.activeBrickComboBox);
            this.splitContainer.Panel1.Controls.Add(this.activeBrickLabel);
            // 
            // splitContainer.Panel2
            // 
            this.splitContainer.Panel2.Controls.Add(this.treeView);
            this.splitContainer.Size = new System.Drawing.Size(292, 593);
            this.splitContainer.SplitterDistance = 25;
            this.splitContainer.TabIndex = 4;
            // 
            // treeView
            // 
            this.treeView.AllowDrop = true;
            this.treeView.BackColor = System.Drawing.SystemColors.Window;
            this.treeView.BorderStyle = System.Windows.Forms.BorderStyle.None;
            this.treeView.Cursor = System.Windows.Forms.Cursors.Default;
            this.treeView.DefaultToolTipProvider = null;
            this.treeView.Dock = System.Windows.Forms.DockStyle.Fill;
            this.treeView.DragDropMarkColor = System.Drawing.Color.Black;
            this.treeView.HandleAltMouseDown = true;
            this.treeView.LineColor = System.Drawing.SystemColors.ControlDark;
            this.treeView.Location = new System.Drawing.Point(0, 0);
            this.treeView.Model = null;
            this.treeView.Name = "treeView";
            this.treeView.RowBackgroundControl = null;
            this.treeView.RowHeight = 18;
            this.treeView.ScrollFirstColumnOnly = true;
            this.treeView.SelectedNode = null;
            this.treeView.SelectionMode = Aga.Controls.Tree.TreeSelectionMode.Multi;
            this.treeView.ShowNodeToolTips = true;
            this.treeView.Size = new System.Drawing.Size(292, 564);
            this.treeView.TabIndex = 1;
            this.treeView.Text = "treeViewAdv1";
            this.treeView.UseColumns = true;
            this.treeView.DisplayRectangleChanged += new System.EventHandler(this.treeView_DisplayRectangleChanged);
            this.treeView.ItemDrag += new System.Windows.Forms.ItemDragEventHandler(this.treeView_ItemDrag);
            this.treeView.NodeAltMouseDown += new System.EventHandler<Aga.Controls.Tree.TreeNodeAdvMouseEventArgs>(this.treeView_NodeAltMouseDown);
            this.treeView.NodeMouseDoubleClick += new System.EventHandler<Aga.Controls.Tree.TreeNodeAdvMouseEventArgs>(this.treeView_NodeMouseDoubleClick);
            this.treeView.ColumnWidthChanged += new System.EventHandler<Aga.Controls.Tree.TreeColumnEventArgs>(this.treeView_ColumnWidthChanged);
            this.treeView.SelectionChanged += new System.EventHandler(this.treeView_SelectionChanged);
            this.treeView.DragDrop += new System.Windows.Forms.DragEventHandler(this.treeView_DragDrop);
            this.treeView.DragOver += new System.Windows.Forms.DragEventHandler(this.treeView_DragOver);
            // 
            // SceneEntityView
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(this.splitContainer);
            this.Name = "SceneEntityView";
            this.Size = new System.Drawing.Size(292, 593);
            this.Tag = "Help: Scene View ; Include Files ; Sticky Include Files";
            this.Text = "Scene";
            this.splitContainer.Panel1.ResumeLayout(false);
            this.splitContainer.Panel1.PerformLayout();
            this.splitContainer.Panel2.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.splitContainer)).EndInit();
            this.splitContainer.ResumeLayout(false);
            this.ResumeLayout(false);
        }

        /// <summary>
        /// Custom shortcuts are assigned once the window loads, using the action set
        /// SceneTreeActions built during construction.
        /// </summary>
        private void OnLoad(object sender, EventArgs eventArgs)
        {
            this.treeExtender.CustomShortcuts = SceneTreeActions.Actions;
        }

        /// <summary>
        /// repeatCount and wasKeyDown are ignored, so every key-down, auto-repeats included, is
        /// passed to the scene tree actions.
        /// </summary>
        public bool HandleShortcutKeyDown(Keys keys, int repeatCount, bool wasKeyDown)
        {
            return HandleShortcutKey(keys);
        }

        /// <summary>
        /// Key-up is never handled, which matches SupportedEvents reporting key-down only.
        /// </summary>
        public bool HandleShortcutKeyUp(Keys keys)
        {
            return false;
        }

        public KeyboardShortcutScopeEventType SupportedEvents
        {
            get { return KeyboardShortcutScopeEventType.eKEY_DOWN; }
        }

        /// <summary>
        /// Returns whether one of the scene tree actions claimed the key.
        /// </summary>
        public bool HandleShortcutKey(Keys keys)
        {
            return SceneTreeActions.Actions.HandleShortcut(keys);
        }

        /// <summary>
        /// Topics are taken from the main selection context, not from the tree's own node
        /// selection.
        /// </summary>
        public IEnumerable<HelpTopic> HelpTopics
        {
            get
            {
                return HelpTopicUtils.GetHelpTopicsForEntities(Singleton<SelectionManager>.Instance.GetMainSelection<Entity>());
            }
        }

        public void LoadSettings(string prefix, IUserSettings settings)
        {
        }

        public void SaveSettings(string prefix, IUserSettings settings)
        {
        }

        /// <summary>
        /// Assigning even the same document runs the full SetDocument cycle: unsubscribe, clear the
        /// filter, subscribe again and resync the selection.
        /// </summary>
        public EntityDocument Document
        {
            get { return this.document; }
            set { this.SetDocument(value); }
        }

        internal void SetEntityCreator(IEntityCreator value)
        {
            this.entityCreator = value;
        }

        internal TreeViewAdv TreeView
        {
            get { return this.treeView; }
        }

        /// <summary>
        /// Replaces the main selection with every descendant of the selected entities, but not the
        /// selected entities themselves. For example, selecting A, where A has child B and
        /// grandchild C, results in a selection of {B, C}. The flag is held during the push so that
        /// OnSelectionChanged skips mirroring, and the tree is then synced explicitly afterwards.
        /// </summary>
        internal void SelectChildrenOfSelection()
        {
            // Calling this while a selection update is already running would clash with the flag,
            // so it is asserted against.
            G2Debug.Assert(!this.isUpdatingSelection.IsSet);

            using (this.isUpdatingSelection.Set())
            {
                CoreEntityCommands.SelectEntities(this.GetChildrenFromSelection());
            }

            this.SelectEntitiesInTreeView(Singleton<SelectionManager>.Instance.GetMainSelection<Entity>(), true);
        }

        /// <summary>
        /// Collapses the whole tree, then expands every ancestor of each root entity in the active
        /// brick so that those entities become visible. It returns early when the tree has no
        /// visible node, there is no scene, or no brick is active.
        /// </summary>
        internal void ExpandToActiveBrick(bool displayHiddenEntities)
        {
            if(this.treeView.Root.NextVisibleNode == null)
            {
                return;
            }

            Scene scene = this.model.Scene;
            if (scene == null)
            {
                return;
            }

            BrickFile activeBrick = scene.ActiveBrick;
            if (activeBrick == null)
            {
                return;
            }

            this.treeView.CollapseAll();

            bool hasHiddenEntities = false;
            
            foreach (Entity rootEntity in activeBrick.RootEntities)
            {
                // && binds tighter than ||, so this reads hasHiddenEntities ||
                // (!displayHiddenEntities && rootEntity.IsHidden); once true it stays true, and
                // the notice is shown at most once.
                hasHiddenEntities = hasHiddenEntities || !displayHiddenEntities && rootEntity.IsHidden;
                
                TreePath path = this.model.GetPath(rootEntity);
                // A path of length 1 means the entity is itself the top node, so there is nothing
                // above it to expand.
                if (path.FullPath.Length > 1)
                {
                    List<object> entityPath = new List<object>();
                    // Only the prefixes are expanded, not the entity's own node. For a path
                    // [Scene, X, E], i = 0 expands [Scene] and i = 1 expands [Scene, X], which
                    // leaves E visible but collapsed.
                    for (int i = 0; i < path.FullPath.Length - 1; i++)
                    {
                        entityPath.Add(path.FullPath[i]);
                        TreeNodeAdv node = this.treeView.FindNode(new TreePath(entityPath.ToArray()));
                        // Prefixes that the tree cannot resolve to a node are skipped rather than
                        // treated as errors.
                        if (node != null)
                        {
                            node.Expand(true);
                        }
                    }
                }
            }

            if (hasHiddenEntities)
            {
                Dialog.ShowInformation("Some of the entities in the active brick are not shown because they have been marked as hidden and the option 'Display Hidden' is not enabled.");
            }
        }

        /// <summary>
        /// Besides activating the window, puts keyboard focus in the extender's search box.
        /// </summary>
        internal void ActivateAndFocus()
        {
            this.Activate();
            this.treeExtender.FocusSearchBox();
        }

        /// <summary>
        /// Brings the window up and focuses it whenever a go-to-selection request is made on the
        /// main selection context.
        /// </summary>
        private void OnGoToSelectionRequested()
        {
            this.Show();
            this.Focus();
        }

        /// <summary>
        /// The tree's Root is a hidden container, so its first visible node is the top of the
        /// hierarchy; that node is expanded one level.
        /// </summary>
        private void ExpandRoot()
        {
            if (this.treeView.Root.NextVisibleNode != null)
            {
                this.treeView.Root.NextVisibleNode.IsExpanded = true;
            }
        }

        /// <summary>
        /// Swaps documents inside a progress scope: detach the old document's handlers, clear the
        /// search filter so an old query does not hide nodes of the new tree, point the model at
        /// the new document, then expand and subscribe. Afterwards the brick combo is rebuilt and
        /// the tree is synced to the current main selection.
        /// </summary>
        private void SetDocument(EntityDocument value)
        {
            using(Progress.Start("Populating SceneTree", 0, 1))
            {
                if(this.document != null)
                {
                    this.document.SceneEntity.HierarchyChanged -= this.SceneEntity_HierarchyChanged;
                    this.document.SceneEntity.EntityRenamed -= SceneEntity_EntityRenamed;
                    this.document.SceneEntity.EntityInterfaceChanged -= this.SceneEntity_EntityInterfaceChanged;
                    this.document.SceneEntity.PropertyChanged -= this.SceneEntity_PropertyChanged;
                    this.document.SceneEntity.ActiveBrickChanged -= this.OnActiveBrickChanged;
                    this.document.SceneEntity.EntityOverrideDeleteChanged -= this.OnEntityOverrideDeleteChanged;
                    this.document.BeginningBulkChange -= this.document_BeginningBulkChange;
                    this.document.EndedBulkChange -= this.document_EndedBulkChange;
                    this.document.EntityFileChanged -= this.document_EntityFileChanged;
                }

                // Clearing the filter before the model changes keeps the extender from filtering
                // the new hierarchy with the previous search text.
                this.treeExtender.ClearFilter();

                this.document = value;
                this.model.Document = this.document;

                if(this.document != null)
                {
                    // Expansion happens right after the model has received the new document and
                    // before any scene event can arrive.
                    this.ExpandRoot();
                    this.document.SceneEntity.HierarchyChanged += this.SceneEntity_HierarchyChanged;
                    this.document.SceneEntity.EntityRenamed += SceneEntity_EntityRenamed;
                    this.document.SceneEntity.EntityInterfaceChanged += this.SceneEntity_EntityInterfaceChanged;
                    this.document.SceneEntity.PropertyChanged += this.SceneEntity_PropertyChanged;
                    this.document.SceneEntity.ActiveBrickChanged += this.OnActiveBrickChanged;
                    this.document.SceneEntity.EntityOverrideDeleteChanged += this.OnEntityOverrideDeleteChanged;
                    this.document.BeginningBulkChange += this.document_BeginningBulkChange;
                    this.document.EndedBulkChange += document_EndedBulkChange;
                    this.document.EntityFileChanged += document_EntityFileChanged;
                }

                // Rebuilds the combo from whatever scene the model now exposes, which covers both
                // the new document and the case of no document.
                this.UpdateActiveBrickSelector();
            }

            IEnumerable<Entity> entities = Singleton<SelectionManager>.Instance.GetMainSelection<Entity>();
            // If nothing is selected, the tree selection is left untouched and the condition is
            // not reset.
            if ( entities.Count() > 0)
            {
                this.SelectEntitiesInTreeView(entities, false);
                this.onlySceneNodeSelected.Value = false;
            }
        }

        /// <summary>
        /// Only a change to BrickReferences causes a repaint; the tree structure is not rebuilt.
        /// </summary>
        void document_EntityFileChanged(EntityDocument sender, EntityFile file, string propertyName)
        {
            if (propertyName == "BrickReferences")
            {
                this.treeView.Refresh();
            }
        }

        /// <summary>
        /// Empties the combo and clears its selection and text, then refills it with the scene's
        /// bricks and reselects the active brick when a scene is present.
        /// </summary>
        private void UpdateActiveBrickSelector()
        {
            this.activeBrickComboBox.Items.Clear();
            this.activeBrickComboBox.SelectedIndex = -1;
            this.activeBrickComboBox.Text = "";

            if(this.model.Scene != null)
            {
                this.activeBrickComboBox.Items.AddRange(this.model.Scene.Bricks.ToArray());
                this.UpdateActiveBrick(this.model.Scene.ActiveBrick);
            }
        }

        /// <summary>
        /// A null brick leaves the combo's current selection unchanged. Setting SelectedItem to the
        /// brick that is already active makes the index-changed handler see equal values, so no new
        /// command is issued.
        /// </summary>
        private void UpdateActiveBrick(BrickFile activeBrick)
        {
            if(activeBrick != null)
            {
                this.activeBrickComboBox.SelectedItem = activeBrick;
            }
        }

        /// <summary>
        /// BeginUpdate and EndUpdate suppress tree repaints for the length of a bulk change, which
        /// depends on the document raising these two events in pairs.
        /// </summary>
        private void document_BeginningBulkChange()
        {
            this.treeView.BeginUpdate();
        }

        private void document_EndedBulkChange()
        {
            this.treeView.EndUpdate();
        }

        /// <summary>
        /// Only a node the model already holds is notified; when FindNode returns null, nothing
        /// happens.
        /// </summary>
        private void SceneEntity_EntityInterfaceChanged(Entity entity)
        {
            SceneNode node = this.model.FindNode(entity);
            if(node != null)
            {
                node.NotifyInterfaceChanged();
            }
        }

        /// <summary>
        /// Re-runs the active search so that renamed or moved entities start or stop matching the
        /// filter.
        /// </summary>
        private void UpdateSearch()
        {
            this.treeExtender.UpdateSearch();
        }

        /// <summary>
        /// Only a change to the Bricks list refills the combo; other scene property changes are
        /// ignored.
        /// </summary>
        private void SceneEntity_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == "Bricks")
            {
                this.UpdateActiveBrickSelector();
            }
        }

        private void SceneEntity_EntityRenamed(Entity entity, string name, string oldName)
        {
            this.UpdateSearch();
        }

        private void SceneEntity_HierarchyChanged(RENNOTIX.Tools.EntityModel.EntitySceneData.HierarchyChangeType changeType, Entity oldParent, Entity newParent, IEnumerable<Entity> entities)
        {
            this.UpdateSearch();
        }

        /// <summary>
        /// Ignores selection changes that do not involve entities, and also changes this view
        /// caused itself, which are recognised by the flag.
        /// </summary>
        private void OnSelectionChanged(IEnumerable<Type> changedSelectionTypes)
        {
            if(!changedSelectionTypes.Contains(typeof(Entity)))
            {
                return;
            }

            if (!this.isUpdatingSelection.IsSet)
            {
                this.SelectEntitiesInTreeView(Singleton<SelectionManager>.Instance.GetMainSelection<Entity>(), true);
                this.onlySceneNodeSelected.Value = false;
            }
        }

        /// <summary>
        /// Moves the combo to the new brick, then repaints so that nodes redraw against it.
        /// </summary>
        private void OnActiveBrickChanged(BrickFile oldActiveBrick, BrickFile newActiveBrick)
        {
            this.UpdateActiveBrick(newActiveBrick);
            this.treeView.Refresh();
        }

        private void OnEntityOverrideDeleteChanged(Entity entity, BrickFile brick, Entity.OverrideDeleteChange change)
        {
            this.treeView.Refresh();
        }
 
        /// <summary>
        /// Resolves each entity to a model path and selects all the paths in a single call. While
        /// the flag is held, treeView_SelectionChanged returns immediately and pushes nothing back.
        /// It does nothing when the model has no scene.
        /// </summary>
        private void SelectEntitiesInTreeView(IEnumerable<Entity> entities, bool ensureVisible)
        {
            if(this.model.Scene == null)
            {
                return;
            }

            using (this.isUpdatingSelection.Set())
            using (var waitCursor = WaitCursor.Show())
            {
                List<TreePath> pathsOfSelectedEntities = new List<TreePath>();
                foreach (Entity entity in entities)
                {
                    TreePath nodeTreePath = this.model.GetPath(entity);
                    pathsOfSelectedEntities.Add(nodeTreePath);
                }

                this.treeView.SelectNodes(pathsOfSelectedEntities, true);
            }
        }

        private IEnumerable<Entity> GetChildrenFromSelection()
        {
            // The main selection is first reduced through Util.CreateDisjointEntitySet, and the
            // HashSet merges any descendant reached from more than one selected entity.
            HashSet<Entity> selection = Util.CreateDisjointEntitySet(Singleton<SelectionManager>.Instance.GetMainSelection<Entity>());
            HashSet<Entity> children = new HashSet<Entity>();
            foreach (Entity entity in selection)
            {
                children.AddRange(entity.ChildrenRecursive);
            }

            return children;
        }

        /// <summary>
        /// Pushes the tree's selection into the main selection context. The Scene node and nodes
        /// without an entity are left out of that push, but a lone Scene node still sets
        /// onlySceneNodeSelected. For example, selecting the Scene plus entity E clears the
        /// condition and makes the selection {E}. Exceptions are routed to the crash handler.
        /// </summary>
        private void treeView_SelectionChanged(object sender, EventArgs e)
        {
            if(this.isUpdatingSelection.IsSet)
            {
                return;
            }

            using (this.isUpdatingSelection.Set())
            {
                try
                {
                    // Update the onlySceneNodeSelectedCondition
                    if (this.treeView.SelectedNodes.Count == 1)
                    {
                        SceneNode node = this.treeView.SelectedNodes[0].Tag as SceneNode;
                        Entity entity = node.Entity;

                        this.onlySceneNodeSelected.Value = (entity is Scene);
                    }
                    else if (this.onlySceneNodeSelected != null)
                    {
                        this.onlySceneNodeSelected.Value = false;
                    }

                    // Update the selection manager with the entities that are selected in the tree view.
                    if (this.document != null)
                    {
                        List<Entity> selectedEntities = this.GetSelectedEntitiesFromTree();
                        // Forced reselection is used so that the selection context processes the
                        // list even when it holds the same entities.
                        CoreEntityCommands.SelectEntitiesWithForcedReselection(selectedEntities);
                    }
                }
                catch (Exception ex)
                {
                    CrashHandler.CrashOnException(ex);
                }
            }
        }

        /// <summary>
        /// Alt-clicking a node makes the brick that contains its entity the active brick, when that
        /// brick differs from the current one. Nodes without a SceneNode tag or without an entity
        /// are ignored.
        /// </summary>
        private void treeView_NodeAltMouseDown(object sender, TreeNodeAdvMouseEventArgs args)
        {
            if (args.Node == null)
            {
                return;
            }

            SceneNode node = args.Node.Tag as SceneNode;
            if (node == null)
            {
                return;
            }

            Entity entity = node.Entity;
            if (entity != null)
            {
                BrickFile brick = entity.ContainingBrickFile;
                if (brick != null && brick != this.model.Scene.ActiveBrick)
                {
                    DocumentCommands.ChangeActiveBrick(this.model.Scene, brick);
                }
            }
        }

        /// <summary>
        /// A command is issued only when the picked brick differs from the active one, so the
        /// programmatic sync in UpdateActiveBrick does not start a second change.
        /// </summary>
        private void activeBrickComboBox_selectedIndexChanged(object sender, EventArgs e)
        {
            var item = (BrickFile)this.activeBrickComboBox.SelectedItem;

            if(this.model.Scene.ActiveBrick != item)
            {
                DocumentCommands.ChangeActiveBrick(this.model.Scene, item);
            }
        }

        /// <summary>
        /// Returns focus to the tree after the drop-down closes, so that shortcut keys go to the
        /// tree again.
        /// </summary>
        private void activeBrickComboBox_dropDownClosed(object sender, EventArgs e)
        {
            this.treeView.Focus();
        }

        /// <summary>
        /// Returns the entity of the first selected node whose entity is non-null, in SelectedNodes
        /// order, or null when there is none.
        /// </summary>
        private Entity GetFirstSelectedEntityFromTree()
        {
            IEnumerable<Entity> enumerable = this.treeView.SelectedNodes
                .Select(node => (node.Tag as SceneNode).Entity);
            return enumerable.FirstOrDefault(entity => entity != null);
        }

        /// <summary>
        /// Collects the entities of the selected nodes, skipping the Scene and nodes without an
        /// entity, in SelectedNodes order.
        /// </summary>
        private List<Entity> GetSelectedEntitiesFromTree()
        {
            List<Entity> selectedEntities = new List<Entity>();
            foreach (TreeNodeAdv node in this.treeView.SelectedNodes)
            {
                SceneNode sceneNode = node.Tag as SceneNode;
                Entity entity = sceneNode.Entity;
                if (entity == null || entity is Scene)
                {
                    continue;
                }
                selectedEntities.Add(entity);
            }
            return selectedEntities;
        }

        /// <summary>
        /// The entity is read from the tree's CurrentNode. When it can become the context entity,
        /// it is set as the context entity and the double-clicked node is expanded.
        /// </summary>
        private void treeView_NodeMouseDoubleClick(object sender, TreeNodeAdvMouseEventArgs e)
        {
            if(this.treeView.CurrentNode == null)
            {
                return;
            }

            Entity entity = ((SceneNode)this.treeView.CurrentNode.Tag).Entity;
            if(EntityActions.CanSetContextEntity(entity))
            {
                EntityActions.SetContextEntity(entity);
                e.Node.IsExpanded = true;
            }
        }

        /// <summary>
        /// Chooses the drag effect from the data format: resources give Copy, files from outside
        /// give Link, entity references from this tree give Move, and anything else gives None. Any
        /// effect other than None is then checked against the drop position and, for moves, against
        /// the move constraints.
        /// </summary>
        private void treeView_DragOver(object sender, DragEventArgs args)
        {
            try
            {
                if (args.Data.GetDataPresent(typeof(ResourceID)) || args.Data.GetDataPresent(typeof(List<ResourceID>)))
                {
                    args.Effect = DragDropEffects.Copy;
                }
                else if(args.Data.GetDataPresent(DataFormats.FileDrop))
                {
                    args.Effect = DragDropEffects.Link;
                }
                else if(args.Data.GetDataPresent(typeof(List<EntityReference>)))
                {
                    args.Effect = DragDropEffects.Move;
                }
                else
                {
                    args.Effect = DragDropEffects.None;
                }

                // The target checks below only run once a format has been recognised.
                if (args.Effect != DragDropEffects.None)
                {
                    TreeNodeAdv targetNode = this.treeView.DropPosition.Node;
                    
                    if(targetNode == null)
                    {
                        args.Effect = DragDropEffects.None;
                        return;
                    }
                    
                    SceneNode sceneTreeNode = targetNode.Tag as SceneNode;
                    Entity targetEntity = sceneTreeNode.Entity;
                    if(targetEntity == null)
                    {
                        args.Effect = DragDropEffects.None;
                        return;
                    }
                    
                    // A before or after drop places items next to the target, which requires a
                    // parent; an entity with no parent, such as the scene, cannot take that kind
                    // of drop.
                    if(this.treeView.DropPosition.Position != NodePosition.Inside && targetEntity.Parent == null)
                    {
                        args.Effect = DragDropEffects.None;     // can't insert above a scene
                        return;
                    }

                    if (args.Effect == DragDropEffects.Move)
                    {
                        // dragging an entity from scene tree to scene tree
                        List<EntityReference> oldRefs = (List<EntityReference>)args.Data.GetData(typeof(List<EntityReference>));
                        // The dragged references are resolved against the current scene before the
                        // move constraint is evaluated for the target.
                        IEnumerable<Entity> entities = this.model.Scene.FindEntities(oldRefs);
                        ConstraintResult result = EntityConstraints.CheckMoveEntitiesConstraint(targetEntity, entities, null);

                        if(!result.IsAllowed)
                        {
                            args.Effect = DragDropEffects.None;
                        }
                    }
                }
            }
            catch (InvalidCastException)
            {
                args.Effect = DragDropEffects.None;
            }
            catch (Exception ex)
            {
                args.Effect = DragDropEffects.None;
                G2Debug.Fail("Unhandled exception in the scene tree's drag-over handler \n{0}", ex);
            }
        }

        private void treeView_ColumnWidthChanged(object sender, TreeColumnEventArgs e)
        {
            // The ScopeFlag is tested directly as a condition here. This breaks the loop in which
            // UpdateColumnSizes sets a width and the tree raises this event again.
            if(this.updatingColumnWidths)
            {
                return;
            }

            this.UpdateColumnSizes();
        }

        private void treeView_DisplayRectangleChanged(object sender, EventArgs e)
        {
            if(this.updatingColumnWidths)
            {
                return;
            }

            this.UpdateColumnSizes();
        }

        /// <summary>
        /// Acts only when there is a target node and an entity creator. A before or after drop
        /// retargets the parent of the hovered entity, so the dropped items become its siblings.
        /// Entity references go to HandleEntityDrop, and every other payload goes to
        /// HandleResourceDrop.
        /// </summary>
        private void treeView_DragDrop(object sender, DragEventArgs args)
        {
            try
            {
                if (this.treeView.DropPosition.Node != null && this.entityCreator != null)
                {
                    TreeNodeAdv targetNode = this.treeView.DropPosition.Node;
                    SceneNode sceneTreeNode = targetNode.Tag as SceneNode;
                    Entity targetEntity = sceneTreeNode.Entity;
                    
                    if (this.treeView.DropPosition.Position != NodePosition.Inside)
                    {
                        targetEntity = targetEntity.Parent;
                    }

                    if (args.Data.GetDataPresent(typeof(List<EntityReference>)))
                    {
                        this.HandleEntityDrop(args, targetEntity);
                    }
                    else
                    {
                        this.HandleResourceDrop(args, targetEntity);
                    }
                }
            }
            catch(Exception e)
            {
                CrashHandler.CrashOnException(e);
            }
        }

        /// <summary>
        /// Moves the dragged entities under the target, skipping references that cannot be found,
        /// entities whose parent already is the target, and the target or any of its ancestors. For
        /// example, with the target C in Scene &gt; A &gt; B &gt; C, dragging A is skipped because
        /// A is in the ancestor ID set, and a child D of C is skipped as already in place. If
        /// nothing remains, no move is issued.
        /// </summary>
        private void HandleEntityDrop(DragEventArgs args, Entity dropTargetEntity)
        {
            // IDs of the target and all its ancestors; dropping one of these under the target
            // would put an entity inside itself or its own descendant.
            HashSet<EntityID> ids = new HashSet<EntityID>(dropTargetEntity.AncestorsAndSelf.Select(ancestor => ancestor.ID));
            
            List<EntityReference> oldRefs = (List<EntityReference>)args.Data.GetData(typeof(List<EntityReference>));
            List<Entity> entities = new List<Entity>();
            foreach (EntityReference entityRef in oldRefs)
            {
                Entity entity = this.document.SceneEntity.FindEntity(entityRef);
                if(entity != null && entity.Parent.ID != dropTargetEntity.ID && !ids.Contains(entity.ID))
                {
                    entities.Add(entity);
                }
            }

            if(entities.Count == 0)
            {
                return;
            }
            
            EditActions.MoveEntities(entities, dropTargetEntity);
        }

        /// <summary>
        /// The raw drag data object is passed straight to the entity creator, which builds the
        /// entities under the target; a wait cursor is shown while it runs.
        /// </summary>
        private void HandleResourceDrop(DragEventArgs args, Entity dropTargetEntity)
        {
            using (WaitCursor.Show())
            {
                this.entityCreator.AddEntities(args.Data, dropTargetEntity, true);
            }
        }

        /// <summary>
        /// Starts a drag from the tree with a list of entity references, skipping nodes without an
        /// entity and the scene itself, whether it matches the document's scene entity or the
        /// entity's own scene. The drag starts only if at least one reference remains, and DragOver
        /// in this tree then recognises the payload as a Move.
        /// </summary>
        private void treeView_ItemDrag(object sender, ItemDragEventArgs e)
        {
            TreeNodeAdv[] dragged = e.Item as TreeNodeAdv[];
            if (dragged != null)
            {
                List<EntityReference> oldRefs = new List<EntityReference>(dragged.Length);
                foreach (TreeNodeAdv n in dragged)
                {
                    SceneNode node = n.Tag as SceneNode;
                    if(node == null || node.Entity == null || node.Entity == this.document.SceneEntity || node.Entity == node.Entity.Scene)
                    {
                        // skip scene... and null/invalid entities
                        continue;
                    }

                    oldRefs.Add(node.Entity.Ref);
                }

                if(oldRefs.Count > 0)
                {
                    this.DoDragDrop(oldRefs, DragDropEffects.Move | DragDropEffects.Link);
                }
            }
        }

        /// <summary>
        /// Keeps the single column as wide as the tree's display area, so there is no horizontal
        /// column slack. The flag is held while writing so that the resulting width events return
        /// early.
        /// </summary>
        private void UpdateColumnSizes()
        {
            int displayWidth = this.treeView.DisplayRectangle.Width;

            using (this.updatingColumnWidths.Set())
            {
                // This can run before mainNodeControl exists, or after Dispose has cleared it, so
                // the null check guards the write.
                if (this.mainNodeControl != null)
                {
                    this.mainNodeControl.ParentColumn.Width = displayWidth;
                }
            }
        }

        /// <summary>
        /// Stores the active brick's ResourceID string under the scene setting "ActiveBrick", or an
        /// empty string when no brick is active; nothing is written without a document and scene.
        /// </summary>
        private void userSettingsService_SceneSettingsSaving()
        {
            if(this.document == null || this.document.SceneEntity == null)
            {
                return;
            }

            Scene scene = this.document.SceneEntity as Scene;
            this.userSettingsService.UserSettings.SetSceneSetting("ActiveBrick", scene.ActiveBrick != null ? scene.ActiveBrick.ResourceID.ToString() : "");
        }

        /// <summary>
        /// Restores the active brick by looking up the saved ResourceID among the scene's bricks. A
        /// missing or empty setting, or a brick that no longer exists, leaves the active brick
        /// unchanged. SingleOrDefault throws if more than one brick has the same ResourceID.
        /// </summary>
        private void userSettingsService_SceneSettingsLoaded()
        {
            if(this.document == null || this.document.SceneEntity == null)
            {
                return;
            }

            var activeBrickResourcePath = this.userSettingsService.UserSettings.GetSceneSetting<string>("ActiveBrick");
            if (!string.IsNullOrEmpty(activeBrickResourcePath))
            {
                var activeBrickResourceId = new ResourceID(activeBrickResourcePath);
                var selectedBrickFile = this.document.SceneEntity.Bricks.SingleOrDefault(bf => bf.ResourceID == activeBrickResourceId);

                if (selectedBrickFile != null)
                {
                    this.document.SceneEntity.ActiveBrick = selectedBrickFile;
                }
            }
        }
        #endregion Methods
    }
}
