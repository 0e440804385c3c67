/*
 * A dockable window that lists entity types in a sorted, multi-select tree, lets the user drag
 * them out as resource IDs, and passes the current selection to context-menu actions and help
 * topics. The constructor builds the controls and action groups and leaves the window disabled.
 * The Load handler then creates the EntityTypeTreeModel, wraps it in a text-sorted
 * SortedTreeModel, and hands it to EntityViewActions and the search extender. The window is
 * re-enabled only when the model raises ModelReady. Key-down shortcuts go to EntityViewActions,
 * and TreeNodeComparer orders nodes by their Text.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using System.Windows.Forms;
using Aga.Controls.Tree;
using Aga.Controls.Tree.NodeControls;
using RENNOTIX.ToolsBase.Docking;
using RENNOTIX.ToolsBase.Controls;
using RENNOTIX.ToolsBase.Model.PluginServices;
using RENNOTIX.Editor.TreeViewExt;
using RENNOTIX.Tools.Editor.Model;
using RENNOTIX.Tools.ActionSystem;
using RENNOTIX.Editor.Services;
using RENNOTIX.Tools.Exchange;
using RENNOTIX.Tools.G2Utility;
using RENNOTIX.Tools.G2Utility.WikiHelp;

namespace RENNOTIX.Tools.Editor.Views.Entities
{
    public class EntityView : DockWindow, IHasHelpTopics, IKeyboardShortcutScope
    {
		private System.ComponentModel.IContainer components;
		private TreeViewAdv typeTree;
		private NodeColorableTextBox nodectlText;
		private ContextMenuStrip entityBrowserMenuStrip;
		private ToolStripMenuItem treeViewToolStripMenuItem;
		private ToolStripMenuItem expandSelectedToolStripMenuItem;
		private ToolStripMenuItem collapseSelectedToolStripMenuItem;
		private ToolStripSeparator toolStripSeparator1;
		private ToolStripMenuItem expandAllToolStripMenuItem;
		private ToolStripMenuItem collapseAllToolStripMenuItem;
		private NodeStateIcon nodectlMainCategoryIcon;
        private EntityTypeTreeModel model;
        /// <summary>
        /// Action group bound to the context menu, which receives the entity context actions first
        /// and the resource actions after them.
        /// </summary>
        private readonly Tools.ActionSystem.ActionGroup contextMenuActions = new Tools.ActionSystem.ActionGroup(null);
        private IResourceActionsService resourceActionsService;
        private TreeViewExtend extender;


        #region Code to dispose EntityView when window closes.
        /// <summary>
        /// Клиниг обьекти при закриване на формата.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            // The service reference is only dropped, not disposed, because it is obtained from the
            // ServiceManager. The model is disposed after the base call and then set to null, so a
            // repeated Dispose skips it.
            if (disposing)
            {
                if (components != null)
                    components.Dispose();

                if (resourceActionsService != null)
                    resourceActionsService = null;
            }
            base.Dispose(disposing);
            if (disposing && model != null)
            {
                model.Dispose();
                model = null;
            }
        }
        #endregion

        
        #region Заявка за компоненти EntityView.

        /// <summary>
        /// Only the icon node control is added here, and the text control is appended later by
        /// InitNodeControls, so each node draws its icon before its text.
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            this.typeTree = new Aga.Controls.Tree.TreeViewAdv();
            this.entityBrowserMenuStrip = new System.Windows.Forms.ContextMenuStrip(this.components);
            this.treeViewToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.expandSelectedToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.collapseSelectedToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.toolStripSeparator1 = new System.Windows.Forms.ToolStripSeparator();
            this.expandAllToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.collapseAllToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.nodectlMainCategoryIcon = new Aga.Controls.Tree.NodeControls.NodeStateIcon();
            this.entityBrowserMenuStrip.SuspendLayout();
            this.SuspendLayout();
            // 
            // typeTree
            // 
            this.typeTree.BackColor = System.Drawing.SystemColors.Window;
            this.typeTree.BorderStyle = System.Windows.Forms.BorderStyle.None;
            this.typeTree.ContextMenuStrip = this.entityBrowserMenuStrip;
            this.typeTree.Cursor = System.Windows.Forms.Cursors.Default;
            this.typeTree.DefaultToolTipProvider = null;
            this.typeTree.Dock = System.Windows.Forms.DockStyle.Fill;
            this.typeTree.DragDropMarkColor = System.Drawing.Color.Black;
            this.typeTree.LineColor = System.Drawing.SystemColors.ControlDark;
            this.typeTree.Location = new System.Drawing.Point(0, 0);
            this.typeTree.Model = null;
            this.typeTree.Name = "typeTree";
            this.typeTree.NodeControls.Add(this.nodectlMainCategoryIcon);
            this.typeTree.SelectedNode = null;
            this.typeTree.SelectionMode = Aga.Controls.Tree.TreeSelectionMode.Multi;
            this.typeTree.Size = new System.Drawing.Size(292, 531);
            this.typeTree.TabIndex = 0;
            this.typeTree.Text = "treeViewAdv1";
            this.typeTree.ItemDrag += new System.Windows.Forms.ItemDragEventHandler(this.OnItemDrag);
            // 
            // entityBrowserMenuStrip
            // 
            this.entityBrowserMenuStrip.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.treeViewToolStripMenuItem});
            this.entityBrowserMenuStrip.Name = "entityBrowserMenuStrip";
            this.entityBrowserMenuStrip.Size = new System.Drawing.Size(126, 26);
            this.entityBrowserMenuStrip.Opening += new System.ComponentModel.CancelEventHandler(this.entityBrowserMenuStrip_Opening_1);
            // 
            // treeViewToolStripMenuItem
            // 
            this.treeViewToolStripMenuItem.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.expandSelectedToolStripMenuItem,
            this.collapseSelectedToolStripMenuItem,
            this.toolStripSeparator1,
            this.expandAllToolStripMenuItem,
            this.collapseAllToolStripMenuItem});
            this.treeViewToolStripMenuItem.Name = "treeViewToolStripMenuItem";
            this.treeViewToolStripMenuItem.Size = new System.Drawing.Size(125, 22);
            this.treeViewToolStripMenuItem.Text = "Tree View";
            // 
            // expandSelectedToolStripMenuItem
            // 
            this.expandSelectedToolStripMenuItem.Name = "expandSelectedToolStripMenuItem";
            this.expandSelectedToolStripMenuItem.Size = new System.Drawing.Size(166, 22);
            this.expandSelectedToolStripMenuItem.Text = "Expand Selected";
            this.expandSelectedToolStripMenuItem.Click += new System.EventHandler(this.expandSelectedToolStripMenuItem_Click_1);
            // 
            // collapseSelectedToolStripMenuItem
            // 
            this.collapseSelectedToolStripMenuItem.Name = "collapseSelectedToolStripMenuItem";
            this.collapseSelectedToolStripMenuItem.Size = new System.Drawing.Size(166, 22);
            this.collapseSelectedToolStripMenuItem.Text = "Collapse Selected";
            this.collapseSelectedToolStripMenuItem.Click += new System.EventHandler(this.collapseSelectedToolStripMenuItem_Click_1);
            // 
            // toolStripSeparator1
            // 
            this.toolStripSeparator1.Name = "toolStripSeparator1";
            this.toolStripSeparator1.Size = new System.Drawing.Size(163, 6);
            // 
            // expandAllToolStripMenuItem
            // 
            this.expandAllToolStripMenuItem.Name = "expandAllToolStripMenuItem";
            this.expandAllToolStripMenuItem.Size = new System.Drawing.Size(166, 22);
            this.expandAllToolStripMenuItem.Text = "Expand All";
            this.expandAllToolStripMenuItem.Click += new System.EventHandler(this.expandAllToolStripMenuItem_Click_1);
            // 
            // collapseAllToolStripMenuItem
            // 
            this.collapseAllToolStripMenuItem.Name = "collapseAllToolStripMenuItem";
            this.collapseAllToolStripMenuItem.Size = new System.Drawing.Size(166, 22);
            this.collapseAllToolStripMenuItem.Text = "Collapse All";
            this.collapseAllToolStripMenuItem.Click += new System.EventHandler(this.collapseAllToolStripMenuItem_Click_1);
            // 
            // nodectlMainCategoryIcon
            // 
            this.nodectlMainCategoryIcon.DataPropertyName = "MainCategoryIcon";
            this.nodectlMainCategoryIcon.LeftMargin = 1;
            this.nodectlMainCategoryIcon.ParentColumn = null;
            // 
            // EntityView
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(this.typeTree);
            this.Name = "EntityView";
            this.Size = new System.Drawing.Size(292, 531);
            this.Tag = "Help: Entities Browser ; Entities ; Favorites";
            this.Text = "Entities";
            this.entityBrowserMenuStrip.ResumeLayout(false);
            this.ResumeLayout(false);

		}
		
		#endregion
		
		
		#region Register EntityView

        /// <summary>
        /// Конструктор за EntityView
        /// Инициализиране на компоненти свързани с EntityView.
        /// </summary>
        public EntityView()
        {
            InitializeComponent();

            InitNodeControls();

            // Stays disabled until model_ModelReady runs, which happens after Load has created the
            // model.
            Enabled = false;

            // EntityViewActions is given the tree before its ContextActions are added to the menu
            // group.
            EntityViewActions.Initialize(typeTree);

            contextMenuActions.RegisterToolStrip(entityBrowserMenuStrip);
            contextMenuActions.AddAction(EntityViewActions.ContextActions, true);

            resourceActionsService = ServiceManager.Instance.GetServiceInstance<IResourceActionsService>();
            // Resource actions go in their own separated group, so they appear below the entity
            // actions.
            contextMenuActions.AddAction(new Tools.ActionSystem.ActionGroup(null, new[] { resourceActionsService.ResourceActions }) { IsSeparated = true }, true);

            // Model creation is deferred to Load rather than done in the constructor.
            Load += EntityView_Load;
        }

        /// <summary>
        /// Регистриране на клавишни команди.
        /// </summary>
        /// <param name="keys"> keys това ще бъде комбинацията от клавиши която трябва да бъде изпълнена в случая ще връши false или true</param>
        public bool HandleShortcutKeyDown(Keys keys, int repeatCount, bool wasKeyDown)
        {
            // repeatCount and wasKeyDown are ignored, so every auto-repeat of a key is handled
            // again.
            return HandleShortcutKey(keys);
        }

        public bool HandleShortcutKeyUp(Keys keys)
        {
            // Consistent with SupportedEvents, which reports key-down events only.
            return false;
        }

        public KeyboardShortcutScopeEventType SupportedEvents
        {
            get { return KeyboardShortcutScopeEventType.eKEY_DOWN; }
        }

        public bool HandleShortcutKey(Keys keys)
        {
            return EntityViewActions.Actions.HandleShortcut(keys);
        }

        
        #endregion        
        
        

        #region Event Handlers

        private void model_ModelReady()
        {
            Enabled = true;
        }

        /// <summary>
        /// Създава модела на дървото с Entity типове и настройва търсенето в него.
        /// </summary>
        /// <param name="sender">Изпращачът на събитието.</param>
        /// <param name="e">Данни за събитието.</param>
        private void EntityView_Load(object sender, EventArgs e)
        {
            // The extender reads user settings and searches as the user types.
            extender = new TreeViewExtend(MainForm.MainApplicationForm.ServiceManager.GetServiceInstance<IUserSettingsService>())
                {
                    InstantSearch = true
                };

            // BeginUpdate and EndUpdate bracket the model swap. ModelReady is subscribed before
            // the model is shown, so a later ready signal is not missed.
            typeTree.BeginUpdate();
            model = new EntityTypeTreeModel();
            model.ModelReady += model_ModelReady;
            typeTree.Model = new SortedTreeModel(model)
                {
                    Comparer = new TreeNodeComparer()
                };
            typeTree.EndUpdate();

            EntityViewActions.Model = model;

            // The extender is given the unsorted model, while the tree displays the sorted wrapper
            // around it.
            extender.SetTreeview(typeTree, model);
            extender.AutoSelectFirstSearchResult = true;
        }

        /// <summary>
        /// Връща помощните теми за избраните Entity типове.
        /// </summary>
        public IEnumerable<HelpTopic> HelpTopics
        {
            // Each selected ID is turned into a cached entity name and then into a wiki name.
            // Distinct removes repeated topics and Take caps the result. For example, 15 selected
            // nodes that map to 12 distinct topics yield the first 10.
            get { return SelectedResources.Select(resourceID => new HelpTopic(HelpTopicUtils.GetEntityWikiName(EntityNaming.GetCachedEntityName(resourceID)))).Distinct().Take(10); }
        }

        /// <summary>
        /// Selected Resource.
        /// </summary>
        private IEnumerable<ResourceID> SelectedResources
        {
            get
            {
                // The getter is a lazy iterator, so it reads the tree's selection again each time
                // it is enumerated.
                foreach (TreeNodeAdv treeNodeAdv in typeTree.SelectedNodes)
                {
                    var node = (EntityTypeNode) treeNodeAdv.Tag;
                    // Nodes with no tag, or with a null or empty ID, are skipped.
                    if (node == null || ResourceIDExtension.IsNullOrEmpty(node.ID))
                        continue;
                    yield return node.ID;
                }
            }
        }

        #endregion

        /// <summary>
        /// Инициализира множество от Node controls.
        /// </summary>
        private void InitNodeControls()
        {
            // The text column is read-only and supports typing to jump to matching nodes.
            nodectlText = new NodeColorableTextBox
                          {
                              DataPropertyName = "Text",
                              EditEnabled = false,
                              IncrementalSearchEnabled = true,
                              LeftMargin = 3
                          };

            typeTree.NodeControls.Add(nodectlText);
        }

        private void OnItemDrag(object sender, ItemDragEventArgs e)
        {
            // The drag item is used only when it is an array of tree nodes; any other item starts
            // no drag.
            var nodes = e.Item as TreeNodeAdv[];
            if (nodes != null)
            {
                var resources = new List<ResourceID>(nodes.Length);
                foreach (TreeNodeAdv treeNodeAdv in nodes)
                {
                    var node = (EntityTypeNode) treeNodeAdv.Tag;
                    // Nodes without a tag or with a null ID are left out of the dragged list.
                    if (node != null && node.ID != null)
                        resources.Add(node.ID);
                }
                if (resources.Count > 0)
                {
                    // The data object carries the ID list under its own type, plus a string made
                    // of the "EditorDropData: " prefix and the XML-serialized list. A drop target
                    // can read either form, and only the copy effect is offered.
                    var data = new DataObject();
                    data.SetData(resources);
                    string textData = "EditorDropData: " + G2XmlSerializer.DefaultInstance.SerializeToString<object>(resources);
                    data.SetData(textData);
                    DoDragDrop(data, DragDropEffects.Copy);
                }
            }
        }

        internal void FocusSearchBox()
        {
            extender.FocusSearchBox();
        }

        private void expandSelectedToolStripMenuItem_Click_1(object sender, EventArgs e)
        {
            foreach (TreeNodeAdv treeNodes in typeTree.SelectedNodes)
            {
                // ExpandAll on a node expands that node's whole subtree, not just one level.
                treeNodes.ExpandAll();
            }
        }

        private void collapseSelectedToolStripMenuItem_Click_1(object sender, EventArgs e)
        {
            foreach (TreeNodeAdv treeNodes in typeTree.SelectedNodes)
            {
                treeNodes.CollapseAll();
            }
        }

        private void expandAllToolStripMenuItem_Click_1(object sender, EventArgs e)
        {
            typeTree.ExpandAll();
        }

        private void collapseAllToolStripMenuItem_Click_1(object sender, EventArgs e)
        {
            typeTree.CollapseAll();
        }

        private void entityBrowserMenuStrip_Opening_1(object sender, System.ComponentModel.CancelEventArgs e)
        {
            // Both "Selected" items are enabled whenever at least one node is selected.
            collapseSelectedToolStripMenuItem.Enabled = typeTree.SelectedNode != null;
            expandSelectedToolStripMenuItem.Enabled = typeTree.SelectedNode != null;

            // The lazy sequence itself is handed over, so the service sees whatever is selected at
            // the moment it enumerates it.
            resourceActionsService.SelectedResources = SelectedResources;
        }
    }

    /// <summary>
    /// Певдвид Node Tree Comparer.
    /// </summary>
    public class TreeNodeComparer : IComparer<Node>, System.Collections.IComparer
    {
        public int Compare( Node x, Node y)
        {
            // String.Compare is culture-sensitive, so "apple" sorts before "Banana", whereas an
            // ordinal comparison would put "Banana" first.
            return String.Compare(x.Text, y.Text);
        }

        public int Compare(object x, object y)
        {
            // The non-generic overload is the form SortedTreeModel's Comparer uses, and it
            // converts both arguments with "as".
            return Compare(x as Node, y as Node);
        }
    }
}
