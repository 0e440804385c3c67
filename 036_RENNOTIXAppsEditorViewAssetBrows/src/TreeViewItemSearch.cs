using RENNOTIX.Apps.Editor.View.AssetBrowser.ViewModel;
using RENNOTIX.Tools.G2Utility;
using RENNOTIX.Tools.WPF.UIUtility;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Controls;
using System.Windows.Media;

namespace RENNOTIX.Apps.Editor.View.AssetBrowser
{
    /// <summary>
    /// Finds TreeViewItem containers in the tree, forcing creation of containers that have not been
    /// generated or laid out yet.
    /// </summary>
    internal class TreeViewItemSearch
    {
        private class PathNode
        {
            public PathNode(string path)
            {
                Path = path;
                Children = new List<PathNode>();
            }

            public string Path { get; private set; }
            public List<PathNode> Children { get; private set; }
        }

        /// <summary>
        /// Follows the hovered item down level by level and returns the deepest hovered
        /// TreeViewItem. Returns null if the top container is not a TreeViewItem and no child is
        /// hovered.
        /// </summary>
        public static TreeViewItem GetHoveredTreeViewItem(ItemsControl container)
        {
            // This is important: Without this line the ItemContainerGenerator will not be able to find containers which have not yet been layed out.
            ForceCreateTreeViewItemChildren(container);
            for (int i = 0, count = container.Items.Count; i < count; i++)
            {
                var containerItem = (TreeViewItem)container.ItemContainerGenerator.ContainerFromIndex(i);
                if (containerItem != null && containerItem.IsMouseOver) { return GetHoveredTreeViewItem(containerItem); }
            }

            return container as TreeViewItem;
        }

        /// <summary>
        /// Each path lists FullPath values from the root down to the target. Paths sharing a prefix
        /// are merged, so each shared level is expanded and searched once.
        /// </summary>
        public static IEnumerable<TreeViewItem> GetTreeViewItems(ItemsControl container, IEnumerable<IEnumerable<string>> pathsToItems)
        {
            var pathTree = GeneratePathTree(pathsToItems);
            return VisitPath(container, pathTree);
        }

        private static IEnumerable<TreeViewItem> VisitPath(ItemsControl container, IEnumerable<PathNode> curLevelChildren)
        {
            var ret = new List<TreeViewItem>();

            if (container == null) { return ret; }

            // Keys are unique here because GeneratePathTree never adds the same node twice to one
            // level.
            var remainingPaths = curLevelChildren.ToDictionary(x => x.Path, x => x);

            // If we are dealing with TreeViewItem containers: Expand them to enforce their item container generation (so that the generator is able to find them)
            if (container is TreeViewItem && !((TreeViewItem)container).IsExpanded)
            {
                // Only entries with children are expanded; other containers are left as they are.
                var containerViewModel = container.DataContext as AssetWithChildrenAbstractViewModel;
                if (containerViewModel != null)
                {
                    containerViewModel.IsExpanded = true;
                }
            }

            // This is important: Without this line the ItemContainerGenerator will not be able to find containers which have not yet been layed out.
            // Applying the template ensures that we actually create the children containers from the template (TreeView etc.)
            // This does not check what kind of panel it is and simply takes the most prominent one
            var itemHost = ForceCreateTreeViewItemChildren(container);
            var hvItemsHost = itemHost as AssetBrowserVirtualizingStackPanel;

            // Indices refer to the view models currently in Items, taken in the order the paths
            // were requested.
            var possibleChildIndices = remainingPaths.Keys.Select(childPath =>
            {
                return container.Items.OfType<AssetAbstractViewModel>().Select(x => x.FullPath).IndexOf(childPath);
            }).ToList();

            foreach (var curIndex in possibleChildIndices)
            {
                TreeViewItem curContainer;
                // In order to get the child we will bring it into view
                // This will force it to be created and layed out (otherwise ContainerFromIndex will return null)
                if (hvItemsHost != null)
                {
                    // With this panel, scrolling the index into view creates the container before
                    // it is fetched. Otherwise the container must already exist and is only
                    // scrolled into view.
                    hvItemsHost.BringIntoView(curIndex);
                    curContainer = (TreeViewItem)container.ItemContainerGenerator.ContainerFromIndex(curIndex);
                }
                else
                {
                    curContainer = (TreeViewItem)container.ItemContainerGenerator.ContainerFromIndex(curIndex);
                    curContainer?.BringIntoView();
                }

                if (curContainer != null)
                {
                    var containerViewModel = curContainer.DataContext as AssetAbstractViewModel;
                    if (containerViewModel != null)
                    {
                        var curPath = containerViewModel.FullPath;
                        PathNode childNode;
                        if (remainingPaths.TryGetValue(curPath, out childNode))
                        {
                            // A leaf path yields this container. An intermediate path recurses
                            // into it, which expands it and searches the next level.
                            if (childNode.Children.IsEmpty())
                            {
                                ret.Add(curContainer);
                            }
                            else
                            {
                                // This is not a leaf node. Recursively visit the paths
                                ret.AddRange(VisitPath(curContainer, childNode.Children));
                            }

                            // Removing matched paths lets the loop stop as soon as every requested
                            // child at this level has been found.
                            remainingPaths.Remove(curPath);
                        }

                        if (remainingPaths.IsEmpty())
                        {
                            break;
                        }
                    }
                }
            }

            return ret;
        }

        /// <summary>
        /// Nodes are keyed by element string across all paths. For example [a, a/b] and [a, a/c]
        /// give one root "a" with children "a/b" and "a/c".
        /// </summary>
        private static IEnumerable<PathNode> GeneratePathTree(IEnumerable<IEnumerable<string>> pathsToItems)
        {
            var rootNodes = new List<PathNode>();
            var allNodes = new Dictionary<string, PathNode>();

            foreach (var uri in pathsToItems)
            {
                PathNode curParent = null;
                PathNode node;
                foreach (var curElement in uri)
                {
                    if (!allNodes.TryGetValue(curElement, out node))
                    {
                        node = new PathNode(curElement);
                        allNodes.Add(curElement, node);
                    }

                    // These checks keep roots and each child list free of duplicates, which
                    // VisitPath relies on when building its dictionary.
                    if (curParent != null && !curParent.Children.Contains(node))
                    {
                        curParent.Children.Add(node);
                    }
                    else if (curParent == null && !rootNodes.Contains(node))
                    {
                        rootNodes.Add(node);
                    }

                    curParent = node;
                }
            }

            return rootNodes;
        }

        private static Panel ForceCreateTreeViewItemChildren(ItemsControl container)
        {
            container.ApplyTemplate();
            // Uses the template part named "ItemsHost" if there is one. Otherwise it searches the
            // visual tree and runs a layout pass if the presenter still does not exist.
            var itemsPresenter = (ItemsPresenter)container.Template.FindName("ItemsHost", container);
            if (itemsPresenter != null)
            {
                itemsPresenter.ApplyTemplate();
            }
            else
            {
                itemsPresenter = container.FindVisualChild<ItemsPresenter>();
                if (itemsPresenter == null)
                {
                    container.UpdateLayout();
                    itemsPresenter = container.FindVisualChild<ItemsPresenter>();
                }
            }

            // The items host panel is taken to be the presenter's first visual child.
            var itemsHostPanel = (Panel)VisualTreeHelper.GetChild(itemsPresenter, 0);
            var children = itemsHostPanel.Children;
            return itemsHostPanel;
        }
    }
}
