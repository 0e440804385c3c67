// Stands in for TreeNodeAdv, TreeColumn, DrawContext and the event arguments of the
// Aga.Controls tree view library (Aga.Controls.Tree).
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using Aga.Controls.Tree.NodeControls;

namespace Aga.Controls.Tree
{
	public enum TreeSelectionMode { Single, Multi, MultiSameParent }
	public enum DrawSelectionMode { None, Active, Inactive, FullRowSelect }
	public enum GridLineStyle { None = 0, Horizontal = 1, Vertical = 2, HorizontalAndVertical = 3 }
	public enum NodePosition { Inside, Before, After }

	/// <summary>
	/// One row of a TreeViewAdv: the model node in Tag, its shown children, expansion and selection.
	/// </summary>
	public class TreeNodeAdv
	{
		internal readonly List<TreeNodeAdv> children = new List<TreeNodeAdv>();
		private readonly ReadOnlyCollection<TreeNodeAdv> readOnlyChildren;
		private bool isExpanded;
		private bool isSelected;

		internal TreeNodeAdv(TreeViewAdv tree, object tag)
		{
			Tree = tree;
			Tag = tag;
			readOnlyChildren = new ReadOnlyCollection<TreeNodeAdv>(children);
		}

		public TreeViewAdv Tree { get; private set; }
		public object Tag { get; private set; }
		public TreeNodeAdv Parent { get; internal set; }
		internal bool IsLoaded { get; set; }
		internal bool isLeaf;

		public ReadOnlyCollection<TreeNodeAdv> Children
		{
			// Reading Children makes the tree load this node's children first. In Aga's
			// TreeNodeAdv, Children only returns the nodes already read, and the tree loads them
			// when the node is expanded.
			get { Tree.LoadChildren(this); return readOnlyChildren; }
		}

		public ReadOnlyCollection<TreeNodeAdv> Nodes
		{
			get { return Children; }
		}

		public int Level
		{
			get { return Parent == null ? 0 : Parent.Level + 1; }
		}

		public int Index
		{
			get { return Parent == null ? -1 : Parent.children.IndexOf(this); }
		}

		public bool IsLeaf
		{
			get { return isLeaf; }
		}

		public bool CanExpand
		{
			get { return !isLeaf; }
		}

		public bool IsExpanded
		{
			get { return isExpanded; }
			set
			{
				if (value)
					Expand();
				else
					Collapse();
			}
		}

		public bool IsSelected
		{
			get { return isSelected; }
			set
			{
				if (isSelected != value)
				{
					isSelected = value;
					Tree.OnNodeSelectionChanged(this);
				}
			}
		}

		internal void SetExpandedSilently()
		{
			isExpanded = !isLeaf;
		}

		internal void SetSelectedSilently(bool value)
		{
			isSelected = value;
		}

		public bool IsVisible
		{
			get
			{
				for (TreeNodeAdv node = Parent; node != null; node = node.Parent)
					if (!node.isExpanded && node.Parent != null)
						return false;
				return Parent != null;
			}
		}

		public TreeNodeAdv NextNode
		{
			get
			{
				if (Parent == null)
					return null;
				int i = Index;
				return i + 1 < Parent.children.Count ? Parent.children[i + 1] : null;
			}
		}

		public TreeNodeAdv PreviousNode
		{
			get
			{
				if (Parent == null)
					return null;
				int i = Index;
				return i > 0 ? Parent.children[i - 1] : null;
			}
		}

		/// <summary>The row below this one as shown, or null at the end.</summary>
		public TreeNodeAdv NextVisibleNode
		{
			get
			{
				if ((isExpanded || Parent == null) && Children.Count > 0)
					return children[0];
				for (TreeNodeAdv node = this; node != null; node = node.Parent)
				{
					TreeNodeAdv next = node.NextNode;
					if (next != null)
						return next;
				}
				return null;
			}
		}

		public void Expand()
		{
			if (isExpanded || isLeaf)
				return;
			Tree.LoadChildren(this);
			isExpanded = true;
			Tree.OnExpandedChanged(this, true);
		}

		/// <summary>Expands this node, and with ignoreChildren false its whole subtree.</summary>
		public void Expand(bool ignoreChildren)
		{
			if (ignoreChildren)
				Expand();
			else
				ExpandAll();
		}

		public void Collapse()
		{
			if (!isExpanded)
				return;
			isExpanded = false;
			Tree.OnExpandedChanged(this, false);
		}

		public void ExpandAll()
		{
			Tree.BeginUpdate();
			try
			{
				Expand();
				foreach (TreeNodeAdv child in Children)
					child.ExpandAll();
			}
			finally
			{
				Tree.EndUpdate();
			}
		}

		public void CollapseAll()
		{
			Tree.BeginUpdate();
			try
			{
				foreach (TreeNodeAdv child in children)
					child.CollapseAll();
				Collapse();
			}
			finally
			{
				Tree.EndUpdate();
			}
		}

		public override string ToString()
		{
			return Tag == null ? string.Empty : Tag.ToString();
		}
	}

	/// <summary>
	/// A column of a TreeViewAdv with UseColumns set.
	/// </summary>
	public class TreeColumn : Component
	{
		private int width = 50;

		public TreeColumn()
		{
			MaxColumnWidth = int.MaxValue;
		}

		public TreeColumn(string header, int width)
			: this()
		{
			Header = header;
			this.width = width;
		}

		internal TreeViewAdv Owner { get; set; }

		public string Header { get; set; }
		public string TooltipText { get; set; }
		public HorizontalAlignment TextAlign { get; set; }
		public SortOrder SortOrder { get; set; }
		/// <summary>Whether clicking the header sorts by this column (the owner sorts).</summary>
		public bool Sortable { get; set; }
		public int MinColumnWidth { get; set; }
		public int MaxColumnWidth { get; set; }

		public int Width
		{
			get { return width; }
			set
			{
				value = Math.Max(MinColumnWidth, Math.Min(MaxColumnWidth, value));
				if (width != value)
				{
					width = value;
					if (Owner != null)
						Owner.OnColumnWidthChanged(this);
				}
			}
		}

		public int Index
		{
			get { return Owner == null ? -1 : Owner.Columns.IndexOf(this); }
		}
	}

	/// <summary>What a node control needs to draw one cell.</summary>
	public struct DrawContext
	{
		public Graphics Graphics { get; set; }
		public Rectangle Bounds { get; set; }
		public Font Font { get; set; }
		public DrawSelectionMode DrawSelection { get; set; }
		public bool DrawFocus { get; set; }
		public bool Enabled { get; set; }
	}

	/// <summary>What an editable node control needs to place its editor.</summary>
	public class EditorContext
	{
		public TreeNodeAdv CurrentNode { get; set; }
		public Control Editor { get; set; }
		public NodeControl Owner { get; set; }
		public Rectangle Bounds { get; set; }
		public DrawContext DrawContext { get; set; }
	}

	public interface IToolTipProvider
	{
		string GetToolTip(TreeNodeAdv node, NodeControl nodeControl);
	}

	public class TreeViewAdvEventArgs : EventArgs
	{
		public TreeViewAdvEventArgs(TreeNodeAdv node)
		{
			Node = node;
		}

		public TreeNodeAdv Node { get; private set; }
	}

	public class TreeColumnEventArgs : EventArgs
	{
		public TreeColumnEventArgs(TreeColumn column)
		{
			Column = column;
		}

		public TreeColumn Column { get; private set; }
	}

	public class TreeNodeAdvMouseEventArgs : MouseEventArgs
	{
		public TreeNodeAdvMouseEventArgs(MouseEventArgs args)
			: base(args.Button, args.Clicks, args.X, args.Y, args.Delta)
		{
		}

		public TreeNodeAdv Node { get; internal set; }
		public NodeControl Control { get; internal set; }
		public Point ViewLocation { get; internal set; }
		public Point AbsoluteLocation { get; internal set; }
		public Keys ModifierKeys { get; internal set; }
		public bool Handled { get; set; }
		public Rectangle ControlBounds { get; internal set; }
	}

	/// <summary>Where a drag over the tree would drop: on, before or after Node.</summary>
	public struct DropPosition
	{
		public TreeNodeAdv Node { get; set; }
		public NodePosition Position { get; set; }
	}
}
