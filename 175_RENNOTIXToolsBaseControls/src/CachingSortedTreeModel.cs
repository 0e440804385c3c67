/*
 * Wraps a source ITreeModel and serves each parent's children sorted by a comparer, caching one
 * sorted list per TreePath the first time GetChildren asks for it. Source events become in-place
 * edits of those cached lists and are re-raised with indices into the sorted order, so listeners
 * see the positions GetChildren returns. Setting a new source or comparer drops the whole cache
 * and raises StructureChanged at the root. The cached lists must stay sorted, because positions in
 * them are found by binary search with the current comparer.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using Aga.Controls.Tree;
using RENNOTIX.Tools.Base;

using RENNOTIX.Tools.G2Utility;

namespace RENNOTIX.ToolsBase.Controls
{
	public sealed class CachingSortedTreeModel : ITreeModel
	{
		/// <summary>
		/// The cache key decides when two paths count as the same entry; an unsupported value only
		/// trips G2Debug.Fail and yields a null comparer, so the dictionary uses TreePath's default
		/// equality.
		/// </summary>
		public CachingSortedTreeModel(CacheKey cacheKey)
		{
			cachedNodes = new Dictionary<TreePath, List<object>>(GetTreePathEqualityComparer(cacheKey));
		}
		
		public ITreeModel SourceTreeModel
		{
			get { return sourceTreeModel; }
			// Handlers are detached from the old source before the new one is attached, so a
			// replaced model can no longer edit this cache; the cache is then cleared because its
			// lists came from the old source.
			set
			{
				if (sourceTreeModel != null)
				{
					sourceTreeModel.NodesInserted -= sourceTreeModel_NodesInserted;
					sourceTreeModel.NodesRemoved  -= sourceTreeModel_NodesRemoved;
					sourceTreeModel.NodesChanged  -= sourceTreeModel_NodesChanged;
					sourceTreeModel.StructureChanged -= sourceTreeModel_StructureChanged;
				}
				sourceTreeModel = value;
				if (sourceTreeModel != null)
				{
					sourceTreeModel.NodesInserted += sourceTreeModel_NodesInserted;
					sourceTreeModel.NodesRemoved  += sourceTreeModel_NodesRemoved;
					sourceTreeModel.NodesChanged  += sourceTreeModel_NodesChanged;
					sourceTreeModel.StructureChanged += sourceTreeModel_StructureChanged;
				}
				cachedNodes.Clear();
				RaiseStructureChanged(TreePath.Empty);
			}
		}
		
		public IComparer<object> Comparer
		{
			get { return nodeComparer; }
			set
			{
				// A null comparer restores identity-hash ordering; clearing is required because
				// the lists were sorted by the old comparer, and binary searches with the new one
				// would return wrong positions.
				nodeComparer = value ?? new ReferenceHashCodeComparer();
				cachedNodes.Clear();
				RaiseStructureChanged(TreePath.Empty);
			}
		}
		
		/// <summary>
		/// With no source this returns null, and IsLeaf reports true. Otherwise the first call for
		/// a path copies and sorts the source's children and stores the list; later calls return
		/// that same list object, which later events edit in place.
		/// </summary>
		public IEnumerable GetChildren(TreePath treePath)
		{
			if (sourceTreeModel == null)
			{
				return null;
			}
			
			List<object> result;
			if (cachedNodes.TryGetValue(treePath, out result))
			{
				return result;
			}
			
			result = sourceTreeModel.GetChildren(treePath).Cast<object>().ToList();
			result.Sort(nodeComparer);
			cachedNodes.Add(treePath, result);
			return result;
		}
		
		public bool IsLeaf(TreePath treePath)
		{
			if (sourceTreeModel == null)
			{
				return true;
			}
			
			return sourceTreeModel.IsLeaf(treePath);
		}
		
		public event EventHandler<TreeModelEventArgs> NodesChanged;
		public event EventHandler<TreeModelEventArgs> NodesInserted;
		public event EventHandler<TreeModelEventArgs> NodesRemoved;
		public event EventHandler<TreePathEventArgs> StructureChanged;
		
		/// <summary>
		/// Drops the cached list for the path and every cached descendant, so the next GetChildren
		/// call rebuilds them from the source.
		/// </summary>
		private void sourceTreeModel_StructureChanged(object sender, TreePathEventArgs e)
		{
			RemoveSubtreeFromCache(e.Path);
			RaiseStructureChanged(e.Path);
		}
		
		/// <summary>
		/// For a cached parent, the new children are merged into their sorted positions. An
		/// uncached parent is reported only when the source now holds exactly the inserted
		/// children, meaning they are its first; TakeAtMost(n + 1) stops counting once the source
		/// clearly has more. Example: inserting 3 while the source holds 5 counts 4, not 3, so
		/// nothing is raised; if the source holds 3, the count is 3, so they are cached sorted and
		/// reported from index 0.
		/// </summary>
		private void sourceTreeModel_NodesInserted(object sender, TreeModelEventArgs e)
		{
			List<object> cachedChildren;
			if (cachedNodes.TryGetValue(e.Path, out cachedChildren))
			{
				InsertChildren(cachedChildren, e.Path, e.Children);
			}
			else // swallow inserts when the children have not yet been cached
			     if (e.Children.Length == GetInnerChildren(e.Path, NOT_EXPANDING).Cast<object>().TakeAtMost(e.Children.Length + 1).Count())
			{
				cachedChildren = GetSortedChildrenAsList(e.Children);
				cachedNodes.Add(e.Path, cachedChildren);
				RaiseNodesInserted(e.Path, new Interval(0, e.Children.Length).ToArray(), cachedChildren.ToArray());
			}
		}
		
		/// <summary>
		/// For an uncached parent, a removal is reported only when the source has no children left;
		/// the removed nodes are reported sorted, from index 0.
		/// </summary>
		private void sourceTreeModel_NodesRemoved(object sender, TreeModelEventArgs e)
		{
			List<object> cachedChildren;
			if (cachedNodes.TryGetValue(e.Path, out cachedChildren))
			{
				RemoveChildren(cachedChildren, e.Path, e.Children);
			}
			else if (GetInnerChildren(e.Path, NOT_EXPANDING).IsEmpty())
			{
				RaiseNodesRemoved(e.Path, new Interval(0, e.Children.Length).ToArray(), GetSortedChildren(e.Children));
			}
		}
		
		/// <summary>
		/// Changes under an uncached parent are ignored. Changed nodes are removed and reinserted
		/// so they move to their new sorted places. A TreeChangeEventArgs names the old and new
		/// objects. Otherwise, every cached child that is missing from the source's current
		/// children or listed in e.Children is removed, and e.Children is inserted. Example: cached
		/// [a, b, c], source now [a, c], changed [c] removes b and c, then inserts c.
		/// </summary>
		private void sourceTreeModel_NodesChanged(object sender, TreeModelEventArgs e)
		{
			List<object> cachedChildren;
			if (!cachedNodes.TryGetValue(e.Path, out cachedChildren))
			{
				return;
			}
			
			TreeChangeEventArgs change = e as TreeChangeEventArgs;
			object[] nodesToRemove;
			int[] removeIndices;
			ICollection<object> nodesToInsert;
			if (change != null)
			{
				nodesToInsert = change.Children;
				GetItemOrder(cachedChildren, change.OldChildren, out removeIndices, out nodesToRemove, EXPECT_EXISTING);
			}
			else
			{
				nodesToInsert = new HashSet<object>(e.Children, ReferenceEqualityComparer<object>.Instance);
				HashSet<object> changedNodes = new HashSet<object>(GetInnerChildren(e.Path, NOT_EXPANDING).Cast<object>(), ReferenceEqualityComparer<object>.Instance);
				
				List<object> itemsToRemove = new List<object>();
				List<int> indicesToRemove = new List<int>();
				for (int i = 0; i < cachedChildren.Count; ++i)
				{
					object item = cachedChildren[i];
					if (!changedNodes.Contains(item) || nodesToInsert.Contains(item))
					{
						itemsToRemove.Add(item);
						indicesToRemove.Add(i);
					}
				}
				nodesToRemove = itemsToRemove.ToArray();
				removeIndices = indicesToRemove.ToArray();
			}
			
			RemoveChildren(cachedChildren, e.Path, removeIndices, nodesToRemove);
			InsertChildren(cachedChildren, e.Path, nodesToInsert);
		}
		
		/// <summary>
		/// Insert positions are found by binary search in the list as it was before insertion.
		/// Because the new items are sorted, adding i to the i-th position gives its index in the
		/// final list. Example: [a, c, e] plus b and d gives positions 1 and 2, reported as 1 and 3
		/// for [a, b, c, d, e].
		/// </summary>
		private void InsertChildren(List<object> cachedChildren, TreePath parent, ICollection<object> newChildren)
		{
			int[] insertIndices;
			object[] insertChildren;
			GetItemOrder(cachedChildren, newChildren, out insertIndices, out insertChildren, DONT_EXPECT_EXISTING);
			cachedChildren.InsertRange(insertIndices, insertChildren);
			
			for (int i = 1; i < insertIndices.Length; ++i)
			{
				insertIndices[i] += i;
			}
			
			RaiseNodesInserted(parent, insertIndices, insertChildren);
		}
		
		private void RemoveChildren(List<object> cachedChildren, TreePath parent, ICollection<object> oldChildren)
		{
			int[] removedIndices;
			object[] removedChildren;
			GetItemOrder(cachedChildren, oldChildren, out removedIndices, out removedChildren, EXPECT_EXISTING);
			RemoveChildren(cachedChildren, parent, removedIndices, removedChildren);
		}
		
		/// <summary>
		/// Purging the removed children's cached subtrees means a node that is removed and
		/// reinserted, as NodesChanged does, has its children reread from the source.
		/// </summary>
		private void RemoveChildren(List<object> cachedChildren, TreePath parent, int[] oldIndices, object[] oldChildren)
		{
			cachedChildren.RemoveAtFast(oldIndices);
			RemoveSubtreesFromCache(parent, oldChildren);
			RaiseNodesRemoved(parent, oldIndices, oldChildren);
		}
		
		/// <summary>
		/// Returns itemsToFind sorted by the comparer, together with each item's position in
		/// allItems. With expectExisting, the search uses reference equality to pick the exact
		/// object among nodes that compare equal, and asserts it is present; without it, the index
		/// is where the item would be inserted.
		/// </summary>
		private void GetItemOrder(List<object> allItems, ICollection<object> itemsToFind, out int[] orderedIndices, out object[] orderedItems, bool expectExisting)
		{
			orderedItems = GetSortedChildren(itemsToFind);
			orderedIndices = new int[orderedItems.Length];
			
			for (int i = 0; i < orderedItems.Length; ++i)
			{
				object item = orderedItems[i];
				
				int itemIndex;
				if (expectExisting)
				{
					RelativePosition relativePosition;
					allItems.IndexOfByBinarySearch(item, nodeComparer, ReferenceEqualityComparer<object>.Instance, out itemIndex, out relativePosition);
					G2Debug.Assert(relativePosition == RelativePosition.At && ReferenceEquals(allItems[itemIndex], item));
				}
				else
				{
					allItems.IndexOfByBinarySearch(item, nodeComparer, out itemIndex);
				}
				orderedIndices[i] = itemIndex;
			}
			
			// If the items must already exist, sort the items and indices in ascending order based on the index.
			if (expectExisting)
			{
				// Reordering by index matters when nodes compare equal: Array.Sort is unstable, so
				// the sorted copy can list tied nodes in a different order than allItems holds
				// them.
				var sortedKeys = new IndexedNode[orderedItems.Length];
				for (int i = 0; i < orderedItems.Length; ++i)
				{
					sortedKeys[i] = new IndexedNode(orderedIndices[i], orderedItems[i]);
				}
				Array.Sort(sortedKeys);
				
				for (int i = 0; i < orderedItems.Length; ++i)
				{
					orderedIndices[i] = sortedKeys[i].index;
					orderedItems[i]   = sortedKeys[i].item;
				}
			}
		}
		
		private struct IndexedNode : IComparable<IndexedNode>
		{
			public IndexedNode(int index, object item)
			{
				this.index = index;
				this.item  = item;
			}
			
			public int CompareTo(IndexedNode other)
			{
				return index.CompareTo(other.index);
			}
			
			public readonly int index;
			public readonly object item;
		}
		
		private object[] GetSortedChildren(ICollection<object> children)
		{
			object[] childrenAsArray = new object[children.Count];
			children.CopyTo(childrenAsArray, 0);
			Array.Sort(childrenAsArray, nodeComparer);
			return childrenAsArray;
		}
		
		private List<object> GetSortedChildrenAsList(ICollection<object> children)
		{
			var childrenAsList = new List<object>(children.Count);
			childrenAsList.AddRange(children);
			childrenAsList.Sort(nodeComparer);
			return childrenAsList;
		}
		
		private IEnumerable GetInnerChildren(TreePath path, bool expanding)
		{
			IIncrementalTreeModel incrementalTreeModel = sourceTreeModel as IIncrementalTreeModel;
			return incrementalTreeModel == null ? sourceTreeModel.GetChildren(path) : incrementalTreeModel.GetChildren(path, expanding);
		}
		
		/// <summary>
		/// Each child's path is its parent's FullPath with the child appended;
		/// RemoveSubtreeFromCache then clears every cached descendant below that child before the
		/// child's own entry.
		/// </summary>
		private void RemoveSubtreesFromCache(TreePath parent, IEnumerable<object> children)
		{
			var fullpath = new object[parent.FullPath.Length + 1];
			parent.FullPath.CopyTo(fullpath, 0);
			
			foreach (object child in children)
			{
				fullpath[fullpath.Length - 1] = child;
				RemoveSubtreeFromCache(new TreePath(fullpath));
			}
		}
		
		private void RemoveSubtreeFromCache(TreePath path)
		{
			List<object> children;
			if (cachedNodes.TryGetValue(path, out children))
			{
				RemoveSubtreesFromCache(path, children);
			}
			cachedNodes.Remove(path);
		}
		
		private void RaiseNodesChanged(TreePath parent, int[] indices, object[] children)
		{
			if (NodesChanged != null)
			{
				NodesChanged(this, new TreeModelEventArgs(parent, indices, children));
			}
		}
		
		private void RaiseNodesInserted(TreePath parent, int[] indices, object[] children)
		{
			if (NodesInserted != null)
			{
				NodesInserted(this, new TreeModelEventArgs(parent, indices, children));
			}
		}
		
		private void RaiseNodesRemoved(TreePath parent, int[] indices, object[] children)
		{
			if (NodesRemoved != null)
			{
				NodesRemoved(this, new TreeModelEventArgs(parent, indices, children));
			}
		}
		
		private void RaiseStructureChanged(TreePath parent)
		{
			if (StructureChanged != null)
			{
				StructureChanged(this, new TreePathEventArgs(parent));
			}
		}
		
		private static IEqualityComparer<TreePath> GetTreePathEqualityComparer(CacheKey cacheKey)
		{
			IEqualityComparer<TreePath> comparer = null;
			switch (cacheKey)
			{
				case CacheKey.TreePath:
					comparer = new TreePathEqualityComparer();
					break;
					
				case CacheKey.Node:
					comparer = new NodeOnlyTreePathEqualityComparer();
					break;
					
				default:
					G2Debug.Fail("Unsupported cache key {0}", cacheKey);
					break;
			}
			return comparer;
		}
		
		/// <summary>
		/// Orders objects by identity hash code, which is arbitrary but fixed per object. Distinct
		/// objects can share a hash code and then compare equal, which is why GetItemOrder matches
		/// existing items by reference.
		/// </summary>
		private sealed class ReferenceHashCodeComparer : IComparer<object>
		{
			public int Compare(object x, object y)
			{
				return RuntimeHelpers.GetHashCode(x).CompareTo(RuntimeHelpers.GetHashCode(y));
			}
		}
		
		private ITreeModel sourceTreeModel;
		private readonly Dictionary<TreePath, List<object>> cachedNodes;
		private IComparer<object> nodeComparer = new ReferenceHashCodeComparer();
		
		private const bool NOT_EXPANDING = false;
		private const bool DONT_EXPECT_EXISTING = false;
		private const bool EXPECT_EXISTING = true;
	}
}
