// Stands in for Node, TreeModel, SortedTreeModel and MinimalParentSet of the Aga.Controls tree
// view library (Aga.Controls.Tree): a plain node tree model and a sorting wrapper.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;

namespace Aga.Controls.Tree
{
	/// <summary>
	/// A node of a TreeModel; changes of its Nodes are reported through the model it belongs to.
	/// </summary>
	public class Node
	{
		private readonly NodeCollection nodes;
		private Node parent;
		private string text;

		public Node()
			: this(string.Empty)
		{
		}

		public Node(string text)
		{
			this.text = text;
			nodes = new NodeCollection(this);
		}

		public virtual string Text
		{
			get { return text; }
			set
			{
				if (text != value)
				{
					text = value;
					NotifyModel();
				}
			}
		}

		public object Tag { get; set; }

		public Node Parent
		{
			get { return parent; }
			set
			{
				if (value == parent)
					return;
				if (parent != null)
					parent.Nodes.Remove(this);
				if (value != null)
					value.Nodes.Add(this);
			}
		}

		public Collection<Node> Nodes
		{
			get { return nodes; }
		}

		public virtual bool IsLeaf
		{
			get { return false; }
		}

		public int Index
		{
			get { return parent == null ? -1 : parent.Nodes.IndexOf(this); }
		}

		internal TreeModel Owner { get; set; }

		private TreeModel FindModel()
		{
			Node node = this;
			while (node != null)
			{
				if (node.Owner != null)
					return node.Owner;
				node = node.parent;
			}
			return null;
		}

		protected void NotifyModel()
		{
			TreeModel model = FindModel();
			if (model != null && parent != null)
				model.OnNodesChanged(parent, Index, this);
		}

		private sealed class NodeCollection : Collection<Node>
		{
			private readonly Node owner;

			public NodeCollection(Node owner)
			{
				this.owner = owner;
			}

			protected override void ClearItems()
			{
				while (Count > 0)
					RemoveAt(Count - 1);
			}

			protected override void InsertItem(int index, Node item)
			{
				if (item == null)
					throw new ArgumentNullException("item");
				if (item.parent != owner)
				{
					if (item.parent != null)
						item.parent.Nodes.Remove(item);
					item.parent = owner;
					base.InsertItem(index, item);
					TreeModel model = owner.FindModel();
					if (model != null)
						model.OnNodeInserted(owner, index, item);
				}
			}

			protected override void RemoveItem(int index)
			{
				Node item = this[index];
				item.parent = null;
				base.RemoveItem(index);
				TreeModel model = owner.FindModel();
				if (model != null)
					model.OnNodeRemoved(owner, index, item);
			}

			protected override void SetItem(int index, Node item)
			{
				RemoveAt(index);
				InsertItem(index, item);
			}
		}
	}

	/// <summary>
	/// A tree model made of Node objects below an invisible root.
	/// </summary>
	public class TreeModel : ITreeModel
	{
		private readonly Node root;

		public TreeModel()
		{
			root = new Node();
			root.Owner = this;
		}

		public Node Root
		{
			get { return root; }
		}

		public Collection<Node> Nodes
		{
			get { return root.Nodes; }
		}

		public TreePath GetPath(Node node)
		{
			if (node == root || node == null)
				return TreePath.Empty;
			Stack<object> stack = new Stack<object>();
			while (node != root && node != null)
			{
				stack.Push(node);
				node = node.Parent;
			}
			return new TreePath(stack.ToArray());
		}

		public Node FindNode(TreePath path)
		{
			if (path.IsEmpty())
				return root;
			// This stub returns the path's last node without checking that it belongs to this
			// model. Aga.Controls instead walks the path down from the root and gives null when a
			// step is not found.
			return path.LastNode as Node;
		}

		public virtual IEnumerable GetChildren(TreePath treePath)
		{
			Node node = FindNode(treePath);
			if (node != null)
				foreach (Node n in node.Nodes)
					yield return n;
		}

		public virtual bool IsLeaf(TreePath treePath)
		{
			Node node = FindNode(treePath);
			return node == null || node.IsLeaf;
		}

		public event EventHandler<TreeModelEventArgs> NodesChanged;
		public event EventHandler<TreeModelEventArgs> NodesInserted;
		public event EventHandler<TreeModelEventArgs> NodesRemoved;
		public event EventHandler<TreePathEventArgs> StructureChanged;

		public void OnStructureChanged(TreePathEventArgs args)
		{
			if (StructureChanged != null)
				StructureChanged(this, args);
		}

		internal void OnNodesChanged(Node parent, int index, Node node)
		{
			if (NodesChanged != null)
				NodesChanged(this, new TreeModelEventArgs(GetPath(parent), new int[] { index }, new object[] { node }));
		}

		internal void OnNodeInserted(Node parent, int index, Node node)
		{
			if (NodesInserted != null)
				NodesInserted(this, new TreeModelEventArgs(GetPath(parent), new int[] { index }, new object[] { node }));
		}

		internal void OnNodeRemoved(Node parent, int index, Node node)
		{
			if (NodesRemoved != null)
				NodesRemoved(this, new TreeModelEventArgs(GetPath(parent), new int[] { index }, new object[] { node }));
		}
	}

	/// <summary>
	/// Hands out the children of an inner model sorted by Comparer. Inserts and removals become a
	/// structure change of the parent, since the inner indices do not match the sorted ones.
	/// </summary>
	public class SortedTreeModel : TreeModelBase
	{
		private readonly ITreeModel innerModel;
		private IComparer comparer;

		public SortedTreeModel(ITreeModel innerModel)
		{
			this.innerModel = innerModel;
			innerModel.NodesChanged += (s, e) => OnNodesChanged(new TreeModelEventArgs(e.Path, e.Children));
			innerModel.NodesInserted += (s, e) => OnStructureChanged(new TreePathEventArgs(e.Path));
			innerModel.NodesRemoved += (s, e) => OnStructureChanged(new TreePathEventArgs(e.Path));
			innerModel.StructureChanged += (s, e) => OnStructureChanged(e);
		}

		public ITreeModel InnerModel
		{
			get { return innerModel; }
		}

		public IComparer Comparer
		{
			get { return comparer; }
			set
			{
				comparer = value;
				OnStructureChanged(new TreePathEventArgs());
			}
		}

		public override IEnumerable GetChildren(TreePath treePath)
		{
			IEnumerable children = innerModel.GetChildren(treePath);
			if (children == null || comparer == null)
				return children;
			ArrayList list = new ArrayList();
			foreach (object child in children)
				list.Add(child);
			list.Sort(comparer);
			return list;
		}

		public override bool IsLeaf(TreePath treePath)
		{
			return innerModel.IsLeaf(treePath);
		}
	}

	/// <summary>
	/// Nodes with the path of their parent, keeping only the topmost ones: a node below one
	/// already in the set is not added, and adding a node drops the ones below it.
	/// </summary>
	public class MinimalParentSet<T>
	{
		private readonly Dictionary<T, TreePath> parents = new Dictionary<T, TreePath>();

		public MinimalParentSet()
		{
		}

		public MinimalParentSet(T node, TreePath parentPath)
		{
			Add(node, parentPath);
		}

		public IEnumerable<KeyValuePair<T, TreePath>> Parents
		{
			get { return parents; }
		}

		public void Add(T node, TreePath parentPath)
		{
			if (parentPath.FullPath.Any(n => n is T && parents.ContainsKey((T)n)))
				return;
			foreach (T below in parents.Where(kvp => kvp.Value.FullPath.Contains(node)).Select(kvp => kvp.Key).ToList())
				parents.Remove(below);
			parents[node] = parentPath;
		}
	}
}
