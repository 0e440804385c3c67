/*
 * Shows one resource node as a tree that grows one level at a time, listing either the resources
 * the node references (children) or the entries the root graph's References holds for it
 * (parents). Each built item gets at most one placeholder child so it shows an expander, and the
 * Expanded handler replaces that placeholder with the real next level, picked by the current
 * direction. Every new root view is recorded in a navigation history that the back and forward
 * buttons replay without adding entries. The context menu is rebuilt from the local action group
 * plus the shared resource actions, and a size column can switch display mode through its
 * converter.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using RENNOTIX.Apps.CreateResourcePackages;
using RENNOTIX.Apps.Editor.View.WpfToolWindow;
using RENNOTIX.Apps.ResourceAnalyzer.Converters;
using RENNOTIX.Apps.ResourceAnalyzer.TreeListView;
using RENNOTIX.Editor.Services;
using RENNOTIX.Tools.ActionSystem;
using RENNOTIX.Tools.G2Utility;
using RENNOTIX.Tools.G2Utility.Collections;
using RENNOTIX.Tools.WPF.UIUtility;
using RENNOTIX.ToolsBase.Model.PluginServices;
using Condition = RENNOTIX.Tools.ActionSystem.Condition;

namespace RENNOTIX.Apps.ResourceAnalyzer
{
    /// <summary>
    /// Interaction logic for TreeControl.xaml
    /// </summary>
    public partial class ResourceTreeControl:UserControl, IWpfToolWindow, IUserCustomizable
    {
        /// <summary>
        /// Supplies the graph used for parent lookups, so SetData must run before any parents view
        /// is built or expanded.
        /// </summary>
        private ResourceRoot rootNode;
        /// <summary>
        /// Decides whether an expanded item is filled with its children or its parents, so it must
        /// match the direction of the view currently shown.
        /// </summary>
        private TreeExpandDirection treeExpandDirection;
        /// <summary>
        /// Points at the history entry now on screen; it is -1 only while the history is empty, for
        /// example just after SetData clears it.
        /// </summary>
        private int currentHistoryIndex;
        /// <summary>
        /// Each entry is a root node and the direction it was explored in, replayed as a whole view
        /// by Back and Forward.
        /// </summary>
        private readonly List<Tuple<ResourceNode, TreeExpandDirection>> navigationHistory = new List<Tuple<ResourceNode, TreeExpandDirection>>();

        public enum TreeExpandDirection
        {
            Children,
            Parents
        }

        public string Title { get; private set; }

        private readonly ActionGroup actionGroup;
        private readonly IResourceActionsService resourceActionsService;
        private SizeDisplayConverter.DisplayAs displayAs;

        public ResourceTreeControl()
        {
            InitializeComponent();

            Title = "Resource Tree Control";

			// Without a service manager both the actions service and the menu group stay null, and
			// the context menu handler then does nothing.
			if( ServiceManager.Instance != null )
			{
				this.resourceActionsService = ServiceManager.Instance.GetServiceInstance<IResourceActionsService>();

                actionGroup = new ActionGroup("ResourceAnalyzer.TreeMenu", "List Menu");
                new DelegateAction("ResourceAnalyzer.TreeMenu.ExploreChildren", "Explore Children", actionGroup, Condition.True, ExploreChildren);
                new DelegateAction("ResourceAnalyzer.TreeMenu.ExploreParents", "Explore Parents", actionGroup, Condition.True, ExploreParents);
                new DelegateAction("ResourceAnalyzer.TreeMenu.ExploreAsTree", "Explore As List", actionGroup, Condition.True, OpenList);
                new DelegateAction("ResourceAnalyzer.TreeMenu.SizeDisplay", "Switch Size Display (MB/Bytes)", actionGroup, Condition.True, FlipSizeDisplay);
            }
        }

        /// <summary>
        /// Keeps whatever size mode the control is already using.
        /// </summary>
        public void SetData(string name, ResourceNode sourceObject, ResourceRoot root, TreeExpandDirection treeExpandDirection)
        {
            SetData(name, sourceObject, root, displayAs, treeExpandDirection);
        }

        public void SetData(string name, ResourceNode sourceObject, ResourceRoot root, SizeDisplayConverter.DisplayAs displayAs, TreeExpandDirection treeExpandDirection)
        {
            TreeView.Items.Clear();

            // Resetting the index to -1 along with the list lets the AddHistory call below store
            // the source view as entry 0.
            rootNode = root;
            currentHistoryIndex = -1;
            navigationHistory.Clear();

            if(treeExpandDirection == TreeExpandDirection.Children)
            {
                CreateViewForChildren(sourceObject);
                Title = $"Expand children from {sourceObject.ResourceID}";
            }
            else
            {
                CreateViewForParents(sourceObject);
                Title = $"Expand parents from {sourceObject.ResourceID}";
            }

            // Runs after the view is built, so the first history entry is the node just shown.
            AddHistory(sourceObject, treeExpandDirection);
            
            SetSizeColumnDisplay(displayAs);
        }

        /// <summary>
        /// Drops every entry ahead of the current one, then appends unless the new view equals the
        /// last entry. Example: history A, B, C with index 0 loses B and C; adding A again in the
        /// same direction adds nothing and leaves the index at 0.
        /// </summary>
        private void AddHistory(ResourceNode node, TreeExpandDirection direction)
        {
            while (navigationHistory.Count > currentHistoryIndex + 1)
            {
                navigationHistory.RemoveAt(navigationHistory.Count-1);
            }
            var lastEntry = navigationHistory.LastOrDefault();

            // Buttons are refreshed only when an entry is added; callers refresh them again in
            // case nothing was added.
            if (lastEntry == null || (node != lastEntry.Item1 || direction != lastEntry.Item2))
            {
                navigationHistory.Add(new Tuple<ResourceNode, TreeExpandDirection>(node, direction));
                currentHistoryIndex++;
                CheckNavigationButtons();
            }
        }


        private void CheckNavigationButtons()
        {
            // Forward needs an entry after the current one and Back needs one before it; with a
            // single entry both stay disabled.
            ForwardButton.IsEnabled = currentHistoryIndex < navigationHistory.Count -1 && navigationHistory.Count > 1;
            BackButton.IsEnabled = currentHistoryIndex > 0 && navigationHistory.Count > 1;
        }

        /// <summary>
        /// Builds the first level at once and expands the root so the references are visible
        /// without a click.
        /// </summary>
        private void CreateViewForChildren(ResourceNode sourceObject)
        {
            Title = $"Resource Tree - Children for {sourceObject.ResourceID}";
            // Set here because the children builder never sets the direction itself.
            treeExpandDirection = TreeExpandDirection.Children;

            //create root item
            var root = TreeListViewItem.Create(sourceObject);

            BuildTreeForImmidiateChildren(sourceObject, root);
            
            root.IsExpanded = true;
            TreeView.Items.Add(root);
        }
        
        private void CreateViewForParents(ResourceNode sourceObject)
        {
            Title = $"Resource Tree - Parents for {sourceObject.ResourceID}";

            //create root item
            var root = TreeListViewItem.Create(sourceObject);

            // The direction becomes Parents inside the builder, but only when the graph has an
            // entry for the node.
            BuildTreeForImmidiateParents(sourceObject, root, rootNode.Graph);

            root.IsExpanded = true;
            TreeView.Items.Add(root);
        }


        private void BuildTreeForImmidiateParents(ResourceNode node, TreeListViewItem parent,
            DirectedGraph<ResourceNode> graph)
        {
            // A node with no References entry keeps its current items and leaves the direction
            // unchanged.
            graph.References.TryGetValue(node, out var parents);

            if (parents == null)
            {
                return;
            }
            var parentList = parents.ToList();

            treeExpandDirection = TreeExpandDirection.Parents;
            // Parents are rebuilt on every expansion, which also clears any placeholder or earlier
            // levels.
            parent.Items.Clear();
            parentList.Sort((node1, node2) => node1.ResourceID.CompareTo(node2.ResourceID));

            foreach (var child in parentList)
            {
                var item = TreeListViewItem.Create(child);
                // Adds only the first parent as a placeholder so the item shows an expander; the
                // full list is built when it is expanded.
                graph.References.TryGetValue(child, out var child_parents);
                if (child_parents != null && child_parents.Any())
                {
                    item.Items.Add(TreeListViewItem.Create(child_parents.First()));
                }

                parent.Items.Add(item);
            }
        }


        private void BuildTreeForImmidiateChildren(ResourceNode node, TreeListViewItem parent)
        {
            // Zero or one item means the item holds at most the placeholder, so it is rebuilt; two
            // or more means it was already built and is left as it is. A node with exactly one
            // reference is therefore rebuilt on each expansion.
            if (parent.Items.Count < 2)
            {
                parent.Items.Clear();

                var references = node.AllReferences.ToList();

                // Sorting by ResourceID gives a stable order no matter how AllReferences is
                // ordered.
                references.Sort((node1, node2) => node1.ResourceID.CompareTo(node2.ResourceID));
                
                foreach (var child in references)
                {
                    var item = TreeListViewItem.Create(child);
                    var child_references = child.AllReferences;
                    if (child_references != null && child_references.Any())
                    {
                        item.Items.Add(TreeListViewItem.Create(child_references.First()));
                    }

                    parent.Items.Add(item);
                }
            }
        }

        /// <summary>
        /// The Expanded event bubbles, so Source is the item that actually opened, not the tree
        /// that handles it.
        /// </summary>
        private void TreeViewItem_Expanded(object sender, RoutedEventArgs e)
        {
            TreeListViewItem currentItem = e.Source as TreeListViewItem;

            if (treeExpandDirection == TreeExpandDirection.Children)
            {
                BuildTreeForImmidiateChildren(currentItem.Header as ResourceNode, currentItem);
            }
            else
            {
                BuildTreeForImmidiateParents(currentItem.Header as ResourceNode, currentItem, rootNode.Graph);
            }

        }

       
        /// <summary>
        /// Back and Forward only move the index and rebuild the view; the history itself is never
        /// changed here.
        /// </summary>
        private void MenuItem_Back_OnClick(object sender, RoutedEventArgs e)
        {

            if (currentHistoryIndex > 0)
            {
                TreeView.Items.Clear();
                currentHistoryIndex--;
                var lastEntry = navigationHistory[currentHistoryIndex] ;
                if (lastEntry.Item2 == TreeExpandDirection.Children)
                {
                    CreateViewForChildren(lastEntry.Item1);
                }
                else
                {
                    CreateViewForParents(lastEntry.Item1);
                }
                CheckNavigationButtons();
            }
        }

        private void MenuItem_Forward_OnClick(object sender, RoutedEventArgs e)
        {
            if (currentHistoryIndex < navigationHistory.Count - 1)
            {
                TreeView.Items.Clear();
                currentHistoryIndex++;
                var lastEntry = navigationHistory[currentHistoryIndex];
                if (lastEntry.Item2 == TreeExpandDirection.Children)
                {
                    CreateViewForChildren(lastEntry.Item1);
                }
                else
                {
                    CreateViewForParents(lastEntry.Item1);
                }
                CheckNavigationButtons();
            }
        }

        /// <summary>
        /// Does the same thing as OpenList, passing on the current size mode so the detail window
        /// starts in it.
        /// </summary>
        private void ExploreAsList_OnContextMenuOpening(object sender, RoutedEventArgs e)
        {
            if (TreeView.SelectedItem != null)
            {
                var node = TreeView.SelectedItem.Header as ResourceNode;
                if (node != null)
                {
                    DetailWindow.OpenWindow(node, rootNode, displayAs);
                }
            }
        }

        private void CopyIDContextItem(object sender, RoutedEventArgs e)
        {
            CopySelected();
        }

        /// <summary>
        /// Does nothing when there is no selection or the selected header is not a ResourceNode.
        /// </summary>
        private void CopySelected()
        {
            var node = TreeView.SelectedItem?.Header as ResourceNode;
            if (node != null)
            {
                Clipboard.SetText(node.ResourceID.ToString());
            }
        }

        private void OpenList()
        {
            if (TreeView.SelectedItem != null)
            {
                var node = TreeView.SelectedItem.Header as ResourceNode;
                if (node != null)
                {
                    DetailWindow.OpenWindow(node, rootNode, displayAs);
                }
            }
        }

        /// <summary>
        /// Builds the menu again on every opening, and only while a ResourceNode is selected, so
        /// the actions always see the current selection.
        /// </summary>
        private void TreeView_OnContextMenuOpening(object sender, ContextMenuEventArgs e)
        {
            var fe = e.Source as System.Windows.FrameworkElement;
            if ((null != fe) && (null != resourceActionsService))
            {
                var selectedTreeViewItem = TreeView.SelectedItem;

                if( null != selectedTreeViewItem )
				{

                    if (selectedTreeViewItem.Header is ResourceNode resourceNode)
					{
                        // Set before rebuilding so the shared resource actions act on just this
                        // one node.
                        resourceActionsService.SelectedResources = new List<ResourceID> { resourceNode.ResourceID };

                        // Build a new context menu with the supplied action groups.  This will remove old action menu items and add
                        // new ones.
                        ActionsToWpfContextMenu.RebuildContextMenu(fe, new ActionGroup[] { actionGroup, resourceActionsService.ResourceActions });
                    }
                }
            }
        }

        private void ExploreChildren_ContextMenu(object sender, RoutedEventArgs e)
        {
            ExploreChildren();
        }

        /// <summary>
        /// Sets the direction first so any expansion of the new view builds children.
        /// </summary>
        private void ExploreChildren()
        {
            var item = TreeView.SelectedItem;

            if (item != null)
            {
                treeExpandDirection = TreeExpandDirection.Children;
                var node = item.Header as ResourceNode;
                if (node != null)
                {
                    TreeView.Items.Clear();
                    // Recorded before building, which also drops forward entries so Forward is
                    // disabled after a new exploration.
                    AddHistory(node, TreeExpandDirection.Children);
                    CreateViewForChildren(node);
                    // Needed even though AddHistory can refresh the buttons, because it skips that
                    // when the view matches the last entry.
                    CheckNavigationButtons();
                }
            }
        }

        private void ExploreParents_ContextMenu(object sender, RoutedEventArgs e)
        {
            ExploreParents();
        }

        private void ExploreParents()
        {
            var item = TreeView.SelectedItem;

            if (item != null)
            {
                treeExpandDirection = TreeExpandDirection.Parents;
                var node = item.Header as ResourceNode;
                if (node != null)
                {
                    TreeView.Items.Clear();
                    AddHistory(node, TreeExpandDirection.Parents);
                    CreateViewForParents(node);
                    CheckNavigationButtons();
                }
            }
        }

        private void ExploreAsList_SwitchSizeDisplay(object sender, RoutedEventArgs e)
        {
            FlipSizeDisplay();
        }

        /// <summary>
        /// Changes the stored mode so a later SetData or OpenList uses it too.
        /// </summary>
        private void FlipSizeDisplay()
        {
            displayAs = SizeDisplayConverter.FlipDisplayAs(displayAs);
            SetSizeColumnDisplay(displayAs);
        }

        /// <summary>
        /// Only the column's converter and header change; the bound data stays the same.
        /// </summary>
        private void SetSizeColumnDisplay(SizeDisplayConverter.DisplayAs displayAs)
        {
            var sizeConverter = GetSizeColumn(out var column);

            if (sizeConverter != null)
            {
                sizeConverter.DisplaySizeAs = displayAs;

                //refreshing 
                column.Header = $"Size ({displayAs})";
                // A change to a converter property does not make the binding run again, so the
                // binding is removed and set back to force every cell to be formatted anew.
                var binding = column.DisplayMemberBinding as Binding;
                column.DisplayMemberBinding = null;
                column.DisplayMemberBinding = binding;
            }

        }


        /// <summary>
        /// Returns the first column whose binding uses a SizeDisplayConverter; if none does, null
        /// is returned and the column output, which may be another bound column, must be ignored.
        /// </summary>
        private SizeDisplayConverter GetSizeColumn(out GridViewColumn column)
        {
            SizeDisplayConverter sizeConverter = null;
            column = null;

            foreach (GridViewColumn col in TreeView.Columns)
            {
                if (col.DisplayMemberBinding is Binding binding)
                {
                    column = col;
                    if (binding.Converter is SizeDisplayConverter converter)
                    {
                        sizeConverter = converter;
                        break;
                    }
                }
            }

            return sizeConverter;
        }

        /// <summary>
        /// These window and settings members are left empty: nothing is released, loaded, saved,
        /// shown or hidden here.
        /// </summary>
        public void Dispose()
        {
        }

        public void LoadSettings(string prefix, IUserSettings settings)
        {
        }

        public void SaveSettings(string prefix, IUserSettings settings)
        {
        }

        public void Show()
        {
        }

        public void Hide()
        {
        }
    }
}
