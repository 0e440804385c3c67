/*
 * Shows source resources as a multi-select tree in a dock window and links its selection to a
 * shared resource-actions service. The constructor builds the controls, actions and default test
 * filter. The tree model is only created in the Load handler. The view stays disabled until that
 * model reports it is ready. A radio group of three actions holds the current test filter, and
 * each change installs a predicate on a filtering wrapper model. Selection flows both ways:
 * opening the context menu pushes the tree selection into the service, and the navigation action
 * copies the service selection back into the tree. Dragging leaf nodes hands their IDs to other
 * windows.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;

using Aga.Controls.Tree.NodeControls;
using Aga.Controls.Tree;

using RENNOTIX.Editor.Controls;
using RENNOTIX.Editor.Services;
using RENNOTIX.Editor.TreeViewExt;

using RENNOTIX.Tools.ActionSystem;
using RENNOTIX.Tools.Editor.Model;
using RENNOTIX.Tools.EntityModel;
using RENNOTIX.Tools.Exchange;
using RENNOTIX.Tools.G2Utility;
using RENNOTIX.Tools.G2Utility.WikiHelp;
using RENNOTIX.Tools.Misc;
using RENNOTIX.Tools.Services;
using RENNOTIX.Tools.UserDialog;

using RENNOTIX.ToolsBase.Controls;
using RENNOTIX.ToolsBase.Docking;
using RENNOTIX.ToolsBase.Model.PluginServices;
using FilteredTreeModel = RENNOTIX.ToolsBase.Controls.FilteredTreeModel;
using Action = RENNOTIX.Tools.ActionSystem.Action;

using ResourceTreeModel = RENNOTIX.Tools.Editor.Views.Resources.ResourceTreeModel;
using ResourceNode = RENNOTIX.Tools.Editor.Views.Resources.ResourceNode;

namespace RENNOTIX.Tools.Editor.Views.Resources
{
    #region ResourceView

    /// <summary>
    /// The resource browser dock window showing all available source resources in a tree view.
    /// </summary>
    public class ResourceView : DockWindow, IResourceChooser, IUserCustomizable, IHasHelpTopics
    {
        #region Data

        private IContainer components;
        /// <summary>
        /// Created with the view, so UpdateFilter can set a predicate on it during construction,
        /// before Load gives it a source model.
        /// </summary>
        private readonly FilteredTreeModel filteredResourceTreeModel = new FilteredTreeModel();
        private TreeViewAdv resourceTree;
        private NodeTextBox nodeName;
        private ContextMenuStrip resourceBrowserContextMenu;
        private NodeStateIcon nodeStateIcon;
        /// <summary>
        /// Shared service that carries the selection between views. It is set to null in Dispose,
        /// which is why OnSelectInResourcesBrowser checks it.
        /// </summary>
        private IResourceActionsService resourceActionsService;
        private ExpandingIcon expandingIcon1;
        /// <summary>
        /// Stays null until Load runs. Dispose uses it to tell whether Load ever ran.
        /// </summary>
        private ResourceTreeModel resourceTreeModel;

        #endregion

        #region COnstruction

        /// <summary>
        /// Initializes a new instance of the <see cref="ResourceView"/> class.
        /// </summary>
        public ResourceView()
        {
            // The service must be fetched before CreateActions, which adds an action to its
            // navigation group and adds its resource actions to the context menu.
            resourceActionsService = ServiceManager.Instance.GetServiceInstance<IResourceActionsService>();
            InitializeComponent();
            // The tree model loads in the background, so input stays blocked until
            // resourceTreeModel_ModelReady re-enables the view.
            Enabled = false;
            CreateActions();
            // Registered after CreateActions so the strip shows the tree submenu and the service's
            // resource actions.
            contextMenuActions.RegisterToolStrip(resourceBrowserContextMenu);

            resourceActionsService.SelectedResourcesChanged += resourceActionsService_SelectedResourcesChanged;

            // Must come after CreateActions because the TestFilter setter looks for a matching
            // action in testFilterGroup. LoadSettings may later replace this default.
            TestFilter = Views.Resources.TestFilter.ShowTestFolders;

            // Building the model and extender is deferred to Load, which needs the main
            // application form's service manager.
            Load += ResourceView_Load;
        }

        #endregion

        #region Component Designer generated code

        private void InitializeComponent()
        {
            components = new Container();
            resourceTree = new TreeViewAdv();
            resourceBrowserContextMenu = new ContextMenuStrip(components);
            nodeStateIcon = new NodeStateIcon();
            nodeName = new NodeTextBox();
            expandingIcon1 = new ExpandingIcon();
            SuspendLayout();
            // 
            // resourceTree
            // 
            resourceTree.BackColor = SystemColors.Window;
            resourceTree.ContextMenuStrip = resourceBrowserContextMenu;
            resourceTree.Cursor = Cursors.Default;
            resourceTree.DefaultToolTipProvider = null;
            resourceTree.Dock = DockStyle.Fill;
            resourceTree.DragDropMarkColor = Color.Black;
            resourceTree.LineColor = SystemColors.ControlDark;
            resourceTree.LoadOnDemand = true;
            resourceTree.Location = new Point(0, 0);
            resourceTree.Model = null;
            resourceTree.Name = "resourceTree";
            resourceTree.NodeControls.Add(nodeStateIcon);
            resourceTree.NodeControls.Add(nodeName);
            resourceTree.NodeControls.Add(expandingIcon1);
            resourceTree.SelectedNode = null;
            resourceTree.SelectionMode = TreeSelectionMode.Multi;
            resourceTree.Size = new Size(351, 598);
            resourceTree.TabIndex = 0;
            resourceTree.Text = "treeViewAdv1";
            resourceTree.SelectionChanged += OnSelectionChanged;
            resourceTree.ItemDrag += OnItemDrag;
            // 
            // resourceBrowserContextMenu
            // 
            resourceBrowserContextMenu.Name = "contextMenuStrip1";
            resourceBrowserContextMenu.Size = new Size(61, 4);
            resourceBrowserContextMenu.Opening += resourceBrowserContextMenu_Opening;
            // 
            // nodeStateIcon
            // 
            nodeStateIcon.LeftMargin = 1;
            nodeStateIcon.ParentColumn = null;
            // 
            // nodeName
            // 
            nodeName.DataPropertyName = "Text";
            nodeName.EditEnabled = false;
            nodeName.IncrementalSearchEnabled = true;
            nodeName.LeftMargin = 3;
            nodeName.ParentColumn = null;
            // 
            // expandingIcon1
            // 
            expandingIcon1.LeftMargin = 0;
            expandingIcon1.ParentColumn = null;
            // 
            // ResourceView
            // 
            AutoScaleDimensions = new SizeF(6F, 13F);
            AutoScaleMode = AutoScaleMode.Font;
            Controls.Add(resourceTree);
            Name = "ResourceView";
            Size = new Size(351, 598);
            Tag = "Help: Resources Browser ; Template";
            Text = "Resources";
            ResumeLayout(false);
        }

        #endregion

        #region User Settings

        /// <summary>
        /// Loads this user settings.
        /// </summary>
        /// <param name="prefix">The prefix for all settings (never <c>null</c> or empty).</param>
        /// <param name="settings">The user settings of an <see cref="IUserSettingsService"/> (never<c>null</c>).</param>
        public void LoadSettings(String prefix, IUserSettings settings)
        {
            TestFilter testFilter;
            // When no setting is stored, the filter keeps its current value, normally
            // ShowTestFolders from the constructor.
            if (settings.TryGetSetting(prefix + "TestFilter", out testFilter))
            {
                TestFilter = testFilter;
            }
        }

        /// <summary>
        /// Saves this user settings.
        /// </summary>
        /// <param name="prefix">The prefix for all settings (never <c>null</c> or empty).</param>
        /// <param name="settings">The user settings of an <see cref="IUserSettingsService"/> (never<c>null</c>).</param>
        public void SaveSettings(String prefix, IUserSettings settings)
        {
            settings.SetUserSetting(prefix + "TestFilter", TestFilter);
        }

        #endregion

        #region IHasHelpTopics Members

        /// <summary>
        /// Sets or gets the names of the help topics for this page.
        /// </summary>
        /// <value>The enumeration of help topics.</value>
        /// <remarks>
        /// Lazy evaluated collection, but the usage of the collection always causes the resolving of all topics. 
        /// </remarks>
        public IEnumerable<HelpTopic> HelpTopics
        {
            get
            {
                // Only the first ten selected resources add topics. The sequence is lazy, so the
                // selected nodes are walked again by each later enumeration.
                var selectedResources = SelectedResources.Take(10);
                var helpNames = selectedResources.Select(resourceID => new HelpTopic(EntityNaming.GetCachedEntityName(resourceID))).Distinct();
                foreach (var resourceID in selectedResources)
                {
                    // Extension lookup is case-sensitive with the default dictionary comparer. For
                    // example, a resource with extension "tex" adds the "Texture" topic next to
                    // its entity-name topic.
                    if (wikiTopics.ContainsKey(resourceID.Extension))
                    {
                        helpNames = helpNames.Concat(new[] { new HelpTopic(wikiTopics[resourceID.Extension]) });
                    }
                }
                // The second Distinct collapses topics added several times, such as "Texture" from
                // both "tex" and "texture", as far as HelpTopic equality allows.
                return helpNames.Distinct();
            }
        }
        /// <summary>
        /// Maps a resource extension to an extra help topic name. Extensions that are not listed
        /// add no extra topic.
        /// </summary>
        private static readonly Dictionary<String, String> wikiTopics = new Dictionary<String, String>
        {
            { "aibt", "AI Behavor Tree" },
            { "aspect", "Aspect" },
            { "bik", "Bink" },
            { "cwf", "Cloth" },
            { "entity", "Entity" },
            { "entitytemplate", "Template" },
            { "eventtracks", "EventTrack"},
            { "materialclass", "Material Class" },
            { "mi", "Material Instance"},
            { "prim", "Primitive" },
            { "template", "Template" },
            { "tex", "Texture" },
            { "textlist", "TextList" },
            { "texture", "Texture" },
            { "wavebank", "Wavebank" },
            { "wl2", "Primitive" },
            { "xmdtake", "XMD Take" },
        };
        #endregion

        #region Components and Actions

        /// <summary>
        /// Drives the "Select in Resources Browser" navigation action. It is true while the shared
        /// service has any selected resource, and it is forced to false in Dispose.
        /// </summary>
        private readonly SimpleCondition resourceSelected = new SimpleCondition(null);
        private readonly SimpleCondition treeNodesSelected = new SimpleCondition(null);

        private readonly ActionGroup contextMenuActions = new ActionGroup("ResourceView.ContextMenuGroup");

        /// <summary>
        /// The radio group is expected to hold exactly one checked action, because the TestFilter
        /// getter uses Single and throws when none or several are checked.
        /// </summary>
        private readonly ActionGroup testFilterGroup = new ActionGroup("") { IsSeparated = true, IsRadioGroup = true };
        private TreeViewExtend extender;

        /// <summary>
        /// Creates all actions used in this instance.
        /// </summary>
        private void CreateActions()
        {
            // The submenu gets its tree actions from TreeActions, and the test filter group is
            // nested inside it below.
            var treeActionsGroup = new TreeActions("ResourceViewActions.Tree", "Tree View", resourceTree) { IsSubMenu = true };
            contextMenuActions.AddAction(treeActionsGroup);

            // Add Test Filter actions
            testFilterGroup.AddAction(new DelegateAction(null, "Show _TEST folders", true, Condition.True, OnTestFiltersChanged)
            {
                Description = "Show all resources.",
                Image = global::RENNOTIX.Tools.Editor.Properties.Resources.Action_ShowTestFolders,
                Tag = Views.Resources.TestFilter.ShowTestFolders
            });
            // Each filter action stores its TestFilter value in Tag. The TestFilter getter and
            // setter use Tag to map between actions and enum values.
            testFilterGroup.AddAction(new DelegateAction(null, "Show own _TEST folders only", true, Condition.True, OnTestFiltersChanged)
            {
                Description = "Hide all resources in '_TEST' folders except those owned by the current user.",
                Image = global::RENNOTIX.Tools.Editor.Properties.Resources.Action_ShowOwnTestFolders,
                Tag = Views.Resources.TestFilter.ShowOwnTestFolders
            });
            testFilterGroup.AddAction(new DelegateAction(null, "Hide _TEST folders", true, Condition.True, OnTestFiltersChanged)
            {
                Description = "Hide all resources in '_TEST' folders.",
                Image = global::RENNOTIX.Tools.Editor.Properties.Resources.Action_HideTestFolders,
                Tag = Views.Resources.TestFilter.HideTestFolders
            });
            treeActionsGroup.AddAction(testFilterGroup);

            // Add to the navigation action to the source control action <c>resourceActionsService.NavigationResourceActions</c>.
            var navigationGroup = resourceActionsService.NavigationResourceActions;
            // The action is added to the service's shared group, so other views can offer it.
            // HideWhenDisabled hides it while resourceSelected is false.
            navigationGroup.AddAction(new DelegateAction("ResourceView.SelectInResourceBrowser", "Select in Resources Browser", resourceSelected, OnSelectInResourcesBrowser) { HideWhenDisabled = true });

            // Add source control actions.
            contextMenuActions.AddAction(resourceActionsService.ResourceActions);
        }

        #endregion

        #region Properties

        /// <summary>
        /// Gets or sets the selected resources.
        /// </summary>
        /// <value>The enumeration of the <see cref="ResourceID"/>s of the selected resources.</value>
        public IEnumerable<ResourceID> SelectedResources
        {
            get
            {
                foreach (TreeNodeAdv node in resourceTree.SelectedNodes)
                {
                    // Every node in this tree is expected to carry a ResourceNode as its Tag, so
                    // the cast is not checked.
                    ResourceNode resourceNode = (ResourceNode)node.Tag;
                    yield return resourceNode.ID;
                }
            }
            set
            {
                using (WaitCursor.Show())
                {
                    // IDs are reduced to their innermost source resource ID and collected in a
                    // Set, so several inputs that share one source select a single node.
                    var sourceIDs = new Set<ResourceID>(value.Select(id => id.InnermostSourceResourceID));
                    // IDs with no tree path are dropped, so the selection can end up smaller than
                    // the input or empty.
                    var treePaths = sourceIDs.Select(id => resourceTreeModel.GetTreePath(id)).Where(treePath => treePath != null);
                    resourceTree.SelectNodes(treePaths, true);
                }
            }
        }

        /// <summary>
        /// Sets or gets a test filter for the resource tree.
        /// </summary>
        /// <value>The value of the <see cref="TestFilter"/>.</value>
        public TestFilter TestFilter
        {
            get
            {
                // Reads the filter from whichever radio action is checked, not from a separate
                // field.
                Action action = testFilterGroup.Actions.Single(a => a.Checked);
                return (TestFilter)action.Tag;
            }
            set
            {
                // A value with no matching action changes nothing, and UpdateFilter is not called.
                foreach (Action action in testFilterGroup.Actions)
                {
                    if ((TestFilter)action.Tag == value)
                    {
                        action.Checked = true;
                        UpdateFilter();
                        break;
                    }
                }
            }
        }

        #endregion

        #region Event Handling

        private void ResourceView_Load(Object sender, EventArgs e)
        {
            // Search starts only when the search box gets focus, so typing in the tree does not
            // filter right away.
            extender = new TreeViewExtend(MainForm.MainApplicationForm.ServiceManager.GetServiceInstance<IUserSettingsService>())
            {
                InstantSearch = false // Perform the search only after the search box got the focus
            };
            // BeginUpdate and EndUpdate stop the tree from redrawing while its model is replaced.
            resourceTree.BeginUpdate();
            resourceTreeModel = new ResourceTreeModel();
            // Subscribed right after creation so the view can be enabled once the model is ready.
            resourceTreeModel.ModelReady += resourceTreeModel_ModelReady;
            // The filter may already have been set by the constructor or by LoadSettings. It
            // applies to this source from now on.
            filteredResourceTreeModel.SourceTreeModel = resourceTreeModel;
            resourceTree.Model = filteredResourceTreeModel;
            resourceTree.EndUpdate();

            // Attached after the tree has its model, because the extender also works on the
            // filtered model.
            extender.SetTreeview(resourceTree, filteredResourceTreeModel);
        }

        /// <summary>
        /// Called when disposed.
        /// </summary>
        /// <param name="disposing">if set to <c>true</c> the instance was disposed explicitly (by user) otherwise non-explicitly (by GC).</param>
        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                // The handler is unsubscribed first, so the shared service no longer calls into
                // this disposed view, and the navigation action is disabled.
                if (resourceActionsService != null) {
                    resourceActionsService.SelectedResourcesChanged -= resourceActionsService_SelectedResourcesChanged;
                    resourceActionsService = null;
                    resourceSelected.Value = false;
                }

                if (components != null)
                {
                    components.Dispose();
                }
                // A null model means Load never ran, so there is no extender or model to release.
                if (resourceTreeModel != null)
                {
                    extender.Dispose();

                    // The tree and the wrapper are detached from the source model before it is
                    // disposed.
                    resourceTree.Model = null;
                    if (filteredResourceTreeModel != null)
                    {
                        filteredResourceTreeModel.SourceTreeModel = null;
                    }
                    resourceTreeModel.Dispose();
                    resourceTreeModel = null;
                }
            }
            base.Dispose(disposing);
        }

        #endregion

        #region Select In Resource Browser

        private void OnSelectInResourcesBrowser(Action a)
        {
            if (resourceActionsService == null)
            {
                return;
            }
            // The dock window is activated before nodes are selected, so the selection becomes
            // visible.
            ServiceManager.Instance.GetServiceInstance<IPanelService>().ActivateDockWindow("DockKey_ResourceView");
            // Copies the shared selection into the tree. Reading SelectedResources again then
            // shows what was actually found; it is empty when no ID had a tree path.
            SelectedResources = resourceActionsService.SelectedResources;
            if (SelectedResources.IsEmpty())
            {
                Dialog.ShowInformation(this, "Cannot select resources: None of these resources are available in the resource view.");
            }
        }

        #endregion
        #region Drag'n'Drop

        private void OnItemDrag(Object sender, ItemDragEventArgs e)
        {
            TreeNodeAdv nodeAdv;
            // Only an array of tree nodes starts a drag. Non-leaf nodes and nodes without a
            // ResourceNode are skipped.
            TreeNodeAdv[] nodeAdvList = e.Item as TreeNodeAdv[];
            if (nodeAdvList != null)
            {
                List<ResourceID> resourceIDs = new List<ResourceID>(nodeAdvList.Length);
                ResourceNode resourceNode;
                for (Int32 i = 0; i < nodeAdvList.Length; i++)
                {
                    nodeAdv = nodeAdvList[i];
                    resourceNode = nodeAdv.Tag as ResourceNode;
                    if ((resourceNode != null) && resourceNode.IsLeaf)
                    {
                        resourceIDs.Add(resourceNode.ID);
                    }
                }
                if (resourceIDs.Count > 0)
                {
                    DataObject dataObject = new DataObject();
                    // The list is set as its own data format so in-process targets can take the
                    // IDs directly.
                    dataObject.SetData(resourceIDs);

                    // A second, string format carries the same IDs as XML behind the
                    // "EditorDropData: " prefix.
                    String eidropdata = "EditorDropData: " + G2XmlSerializer.DefaultInstance.SerializeToString<Object>(resourceIDs);
                    dataObject.SetData(eidropdata);

                    // Only Copy is offered, so drop targets cannot move resources out of the tree.
                    DoDragDrop(dataObject, DragDropEffects.Copy);
                }
            }
        }

        #endregion

        #region Help Search

        public void FocusSearchBox()
        {
            extender.FocusSearchBox();
        }
        #endregion

        #region Event Handling

        private void resourceBrowserContextMenu_Opening(Object sender, CancelEventArgs e)
        {
            // The conditions and the shared selection are refreshed just before the menu shows, so
            // the resource actions act on the nodes currently selected in the tree.
            treeNodesSelected.Value = resourceTree.SelectedNode != null;
            resourceActionsService.SelectedResources = SelectedResources;
        }

        private void OnSelectionChanged(Object sender, EventArgs e)
        {
            // Uses the last node in the selection, for example index 2 when three nodes are
            // selected. With no selection the index is -1 and the method returns.
            Int32 index = resourceTree.SelectedNodes.Count - 1;
            if (index < 0)
            {
                return;
            }
            ResourceNode resourceNode = resourceTree.SelectedNodes[index].Tag as ResourceNode;
            if (resourceNode == null)
            {
                return;
            }
            ResourceID resourceID = resourceNode.ID;
            if (resourceID != null)
            {
                ISoundService serviceInstance = ServiceManager.Instance.GetServiceInstance<ISoundService>();
                // Only a resource the sound service recognises as a bank is passed on, after which
                // focus goes back to this view.
                if (serviceInstance.IsRalbetroBankID(resourceID))
                {
                    serviceInstance.OnNewRalbetroBankSelected(resourceID, false);
                    Focus();
                }
            }
        }

        /// <summary>
        /// Handles the change of any test filter.
        /// </summary>
        /// <param name="action">The action.</param>
        private void OnTestFiltersChanged(Action action)
        {
            UpdateFilter();
        }

        #endregion

        #region Filter

        /// <summary>
        /// Updates the filter.
        /// </summary>
        private void UpdateFilter()
        {
            // A null filter shows every node. The other cases install a predicate on the wrapper
            // model.
            switch (TestFilter)
            {
                case Views.Resources.TestFilter.ShowTestFolders:
                    filteredResourceTreeModel.Filter = null;
                    break;

                case Views.Resources.TestFilter.ShowOwnTestFolders:
                    // For a current user named "user1", a node under "/_TEST/user1/" is kept and
                    // one under "/_TEST/user2/" is hidden. The "_TEST" folder itself contains no
                    // "/_TEST/" and is kept.
                    filteredResourceTreeModel.Filter = (node) => IsOwnTestSubFolder((ResourceNode)node) || !IsAnyTestSubfolder((ResourceNode)node);
                    break;

                case Views.Resources.TestFilter.HideTestFolders:
                    // Hides the "_TEST" folders themselves and everything below them.
                    filteredResourceTreeModel.Filter = (node) => !IsTestFolder((ResourceNode)node) && !IsAnyTestSubfolder((ResourceNode)node);
                    break;
            }
        }

        private static Boolean IsTestFolder(ResourceNode node)
        {
            // Matches only the folder node, whose ID ends in "/_TEST", ignoring case.
            return node.ID.ToString().EndsWith("/_TEST", StringComparison.OrdinalIgnoreCase);
        }

        private static Boolean IsAnyTestSubfolder(ResourceNode node)
        {
            // Matches any node inside a "_TEST" folder, ignoring case, but not the folder itself.
            return node.ID.ToString().IndexOf(@"/_TEST/", StringComparison.OrdinalIgnoreCase) != -1;
        }

        private static Boolean IsOwnTestSubFolder(ResourceNode node)
        {
            String currentUser = Environment.UserName;
            // Matches IDs that contain "/_TEST/" followed by the login name from
            // Environment.UserName, ignoring case.
            return node.ID.ToString().IndexOf(@"/_TEST/" + currentUser, StringComparison.OrdinalIgnoreCase) != -1;
        }

        #endregion

        #region resourceActionsService_SelectedResourcesChanged

        private void resourceActionsService_SelectedResourcesChanged()
        {
            // Called by the shared service. It keeps the navigation action enabled only while the
            // service has a non-empty selection.
            resourceSelected.Value = resourceActionsService.SelectedResources.Any();
        }

        void resourceTreeModel_ModelReady()
        {
            // Fires once the model has loaded, ending the disabled state set in the constructor.
            this.Enabled = true;
        }

        #endregion
    }

    #endregion

    #region ResourceTreeNodeComparer

    /// <summary>
    /// The <c>ResourceTreeNodeComparer</c> provides a sorting order for resources.
    /// </summary>
    internal sealed class ResourceTreeNodeComparer : IComparer<ResourceNode>, IComparer
    {
        /// <summary>
        /// Folders sort before leaves. Within each group, nodes are ordered by Text with a
        /// culture-sensitive comparison.
        /// </summary>
        public Int32 Compare(ResourceNode x, ResourceNode y)
        {
            if (x.IsLeaf != y.IsLeaf)
            {
                // For example, a folder compared with a leaf returns -1, so the folder comes
                // first.
                return x.IsLeaf ? 1 : -1;
            }
            return String.Compare(x.Text, y.Text);
        }
        public Int32 Compare(Object x, Object y)
        {
            // Lets the comparer be used where only the non-generic IComparer is accepted.
            return Compare(x as ResourceNode, y as ResourceNode);
        }
    }
    #endregion
}
