// Stands in for the tree model interfaces and event arguments of the Aga.Controls tree view
// library (Aga.Controls.Tree), with the search and incremental-load extensions the parts use.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Aga.Controls.Tree
{
	public class TreePathEventArgs : EventArgs
	{
		private readonly TreePath path;

		public TreePathEventArgs()
			: this(TreePath.Empty)
		{
		}

		public TreePathEventArgs(TreePath path)
		{
			this.path = path ?? TreePath.Empty;
		}

		public TreePath Path
		{
			get { return path; }
		}
	}

	/// <summary>
	/// Children of the node at Path that were changed, inserted or removed; Indices gives their
	/// positions where known.
	/// </summary>
	public class TreeModelEventArgs : TreePathEventArgs
	{
		private readonly object[] children;
		private readonly int[] indices;

		public TreeModelEventArgs(TreePath parent, object[] children)
			: this(parent, null, children)
		{
		}

		public TreeModelEventArgs(TreePath parent, int[] indices, object[] children)
			: base(parent)
		{
			this.children = children ?? new object[0];
			this.indices = indices;
		}

		public object[] Children
		{
			get { return children; }
		}

		public int[] Indices
		{
			get { return indices; }
		}
	}

	/// <summary>
	/// A change of the children of a node: Children are the new ones, OldChildren the ones they
	/// replace.
	/// </summary>
	public class TreeChangeEventArgs : TreeModelEventArgs
	{
		private readonly object[] oldChildren;

		public TreeChangeEventArgs(TreePath parent, object[] children, object[] oldChildren)
			: base(parent, children)
		{
			this.oldChildren = oldChildren ?? new object[0];
		}

		public object[] OldChildren
		{
			get { return oldChildren; }
		}
	}

	public interface ITreeModel
	{
		IEnumerable GetChildren(TreePath treePath);
		bool IsLeaf(TreePath treePath);

		event EventHandler<TreeModelEventArgs> NodesChanged;
		event EventHandler<TreeModelEventArgs> NodesInserted;
		event EventHandler<TreeModelEventArgs> NodesRemoved;
		event EventHandler<TreePathEventArgs> StructureChanged;
	}

	/// <summary>
	/// A model that can hand out children without loading all of them unless the node is being
	/// expanded.
	/// </summary>
	public interface IIncrementalTreeModel : ITreeModel
	{
		IEnumerable GetChildren(TreePath treePath, bool expanding);
	}

	/// <summary>
	/// Receives each batch of search results; setting cancelSearch stops the search.
	/// </summary>
	public delegate void SearchCallback(string searchPattern, IEnumerable<TreePath> currentResults, out bool cancelSearch);

	/// <summary>
	/// The same callback under the name the synchronous search models use.
	/// </summary>
	public delegate void SeachCallback(string searchPattern, IEnumerable<TreePath> currentResults, out bool cancelSearch);

	/// <summary>
	/// A model whose nodes can be searched by text.
	/// </summary>
	public interface ISearchTreeModel : ITreeModel
	{
		Task Search(string searchPattern, SearchCallback callback);
		string GetNodeText(TreePath path);
		string GetNodeString(TreePath path);
		int GetCustomSortValue(TreePath path);
	}

	/// <summary>
	/// Base of tree models: the events and the methods that raise them.
	/// </summary>
	public abstract class TreeModelBase : ITreeModel
	{
		public abstract IEnumerable GetChildren(TreePath treePath);
		public abstract bool IsLeaf(TreePath treePath);

		public event EventHandler<TreeModelEventArgs> NodesChanged;
		public event EventHandler<TreeModelEventArgs> NodesInserted;
		public event EventHandler<TreeModelEventArgs> NodesRemoved;
		public event EventHandler<TreePathEventArgs> StructureChanged;

		protected void OnNodesChanged(TreeModelEventArgs args)
		{
			if (NodesChanged != null)
				NodesChanged(this, args);
		}

		protected void OnNodesInserted(TreeModelEventArgs args)
		{
			if (NodesInserted != null)
				NodesInserted(this, args);
		}

		protected void OnNodesRemoved(TreeModelEventArgs args)
		{
			if (NodesRemoved != null)
				NodesRemoved(this, args);
		}

		protected void OnStructureChanged(TreePathEventArgs args)
		{
			if (StructureChanged != null)
				StructureChanged(this, args);
		}
	}
}
