/*
 * Presents a filtered view of another tree model. Children reach the caller only when a predicate
 * accepts them, and a node whose source children are all rejected is reported as a leaf. Source
 * events are passed on only when every node on their path passes the filter, and inserts and
 * removals become structure changes of the parent path. Search and node text queries go to the
 * source when it implements ISearchTreeModel, with search results filtered by their whole path.
 * Setting the source or the filter raises a structure change for the whole tree, and a null filter
 * lets every node through.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Aga.Controls.Tree;

namespace RENNOTIX.ToolsBase.Controls
{
    public sealed class FilteredTreeModel : TreeModelBase, ISearchTreeModel
    {
        private ITreeModel sourceTreeModel;
        private Predicate<object> filter;

        public ITreeModel SourceTreeModel
        {
            set
            {
                // The old model is unsubscribed before it is replaced, so its events stop reaching
                // this model. Reassigning the same instance still leaves exactly one subscription.
                if (sourceTreeModel != null)
                {
                    sourceTreeModel.NodesChanged -= SourceTreeModelNodesChanged;
                    sourceTreeModel.NodesInserted -= SourceTreeModelNodesInserted;
                    sourceTreeModel.NodesRemoved -= SourceTreeModelNodesRemoved;
                    sourceTreeModel.StructureChanged -= SourceTreeModelStructureChanged;
                }

                sourceTreeModel = value;

                if (sourceTreeModel != null)
                {
                    sourceTreeModel.NodesChanged += SourceTreeModelNodesChanged;
                    sourceTreeModel.NodesInserted += SourceTreeModelNodesInserted;
                    sourceTreeModel.NodesRemoved += SourceTreeModelNodesRemoved;
                    sourceTreeModel.StructureChanged += SourceTreeModelStructureChanged;
                }

                OnStructureChanged(new TreePathEventArgs());
            }
        }
        public Predicate<object> Filter
        {
            set
            {
                filter = value;

                // A new predicate can change any level, so the whole tree is reported as changed
                // rather than single nodes.
                OnStructureChanged(new TreePathEventArgs());
            }
        }
        public override IEnumerable GetChildren(TreePath treePath)
        {
            if (sourceTreeModel == null)
            {
                return new object[]
                {
                };
            }

            // Cast<object> makes Where bind to the object overload of IsIncluded, so each child is
            // tested on its own. The filter runs lazily, when the caller enumerates the result.
            return sourceTreeModel.GetChildren(treePath)
                .Cast<object>()
                .Where(IsIncluded);
        }
        public override bool IsLeaf(TreePath treePath)
        {
            if (sourceTreeModel.IsLeaf(treePath))
            {
                return true;
            }

            if (filter == null)
            {
                return false;
            }

            IEnumerable children;

            IIncrementalTreeModel incrementalSourcelTreeModel = sourceTreeModel as IIncrementalTreeModel;
            if (incrementalSourcelTreeModel != null)
            {
                children = incrementalSourcelTreeModel.GetChildren(treePath, false);
            }
            else
            {
                children = sourceTreeModel.GetChildren(treePath);
            }

            // All is true on an empty sequence, so a node the source calls non-leaf but which
            // returns no children is also a leaf here. Example: the source gives children A and B
            // and the filter rejects both, so All(IsExcluded) is true and the node is a leaf.
            return children
                .Cast<object>()
                .All(IsExcluded);
        }
        public Task Search(string searchPattern, SearchCallback callback)
        {
            ISearchTreeModel searchableTreeModel = sourceTreeModel as ISearchTreeModel;
            if (searchableTreeModel == null)
            {
                return null;
            }

            // Returns null instead of a Task when the source can't search. The caller's callback
            // is wrapped so each batch of results is filtered before the caller sees it. The
            // cancel flag the caller sets is passed straight back to the source search.
            return searchableTreeModel.Search(
                searchPattern,
                (
                    string callbackSearchPattern,
                    IEnumerable<TreePath> currentResults,
                    out bool cancelSearch
                )
                =>
                callback(
                    callbackSearchPattern,
                    currentResults
                        .Where(IsIncluded),
                    out cancelSearch
                    )
                );
        }
        /// <summary>
        /// Forwarded unfiltered to the source, or null when the source can't search. GetNodeString
        /// follows the same pattern, and GetCustomSortValue falls back to 0.
        /// </summary>
        public string GetNodeText(TreePath path)
        {
            ISearchTreeModel searchableTreeModel = sourceTreeModel as ISearchTreeModel;
            if (searchableTreeModel == null)
            {
                return null;
            }

            return searchableTreeModel.GetNodeText(path);
        }
        public string GetNodeString(TreePath path)
        {
            ISearchTreeModel searchableTreeModel = sourceTreeModel as ISearchTreeModel;
            if (searchableTreeModel == null)
            {
                return null;
            }

            return searchableTreeModel.GetNodeString(path);
        }
        public int GetCustomSortValue(TreePath path)
        {
            ISearchTreeModel searchableTreeModel = sourceTreeModel as ISearchTreeModel;
            if (searchableTreeModel == null)
            {
                return 0;
            }

            return searchableTreeModel.GetCustomSortValue(path);
        }

        private void SourceTreeModelStructureChanged(object sender, TreePathEventArgs e)
        {
            if (!IsIncluded(e.Path))
            {
                return;
            }

            OnStructureChanged(e);
        }
        private void SourceTreeModelNodesRemoved(object sender, TreeModelEventArgs e)
        {
            if (!IsIncluded(e.Path))
            {
                return;
            }

            // Reported as a structure change of the parent path, so the view reloads that level
            // through GetChildren and the filter decides again which children appear. Insertions
            // are handled the same way.
            OnStructureChanged(new TreePathEventArgs(e.Path));
        }
        private void SourceTreeModelNodesInserted(object sender, TreeModelEventArgs e)
        {
            if (!IsIncluded(e.Path))
            {
                return;
            }

            OnStructureChanged(new TreePathEventArgs(e.Path));
            return;
        }
        private void SourceTreeModelNodesChanged(object sender, TreeModelEventArgs e)
        {
            if (!IsIncluded(e.Path))
            {
                return;
            }

            OnNodesChanged(GetFilteredArgs(e));
        }

        private TreeModelEventArgs GetFilteredArgs(TreeModelEventArgs e)
        {
            object[] children = e.Children.Where(IsIncluded).ToArray();

            TreeChangeEventArgs changeArgs = e as TreeChangeEventArgs;
            if (changeArgs != null)
            {
                object[] oldChildren = changeArgs.OldChildren.Where(IsIncluded).ToArray();
                return new TreeChangeEventArgs(e.Path, children, oldChildren);
            }

            return new TreeModelEventArgs(e.Path, children);
        }
        private bool IsExcluded(object node)
        {
            return !IsIncluded(node);
        }
        private bool IsIncluded(TreePath path)
        {
            // All is true on an empty FullPath, so a path with no nodes always passes. Search uses
            // this overload because Where over TreePath items prefers it to the object overload.
            return path.FullPath.All(IsIncluded);
        }
        private bool IsIncluded(object node)
        {
            return filter == null || filter(node);
        }
    }
}
