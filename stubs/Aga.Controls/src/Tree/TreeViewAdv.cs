// Stands in for the TreeViewAdv control of the Aga.Controls tree view library: a tree (or tree
// with columns) over an ITreeModel, drawn by node controls, on plain WinForms.
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using Aga.Controls.Tree.NodeControls;

namespace Aga.Controls.Tree
{
	public class TreeViewAdv : Control
	{
		private const int Indent = 16;
		private const int ColumnHeaderHeight = 20;

		private readonly TreeNodeAdv root;
		private readonly List<TreeNodeAdv> selection = new List<TreeNodeAdv>();
		private readonly ReadOnlyCollection<TreeNodeAdv> readOnlySelection;
		private readonly NodeControlsCollection nodeControls;
		private readonly TreeColumnCollection columns;
		/// <summary>
		/// This stub has only a vertical scroll bar, counted in whole rows, and rows wider than the
		/// control are clipped at the right edge. The library's TreeViewAdv also has a horizontal
		/// scroll bar.
		/// </summary>
		private readonly VScrollBar scrollBar = new VScrollBar();
		private readonly ToolTip toolTip = new ToolTip();
		private ITreeModel model;
		private List<TreeNodeAdv> rows;
		private int updateCount;
		private bool selectionChangedDuringUpdate;
		private TreeNodeAdv currentNode;
		private TreeNodeAdv shiftAnchor;
		private Point mouseDownLocation;
		private bool mouseDownOnNode;
		private string incrementalText = string.Empty;
		private DateTime lastIncrementalKey;
		private string lastToolTip;

		public TreeViewAdv()
		{
			SetStyle(ControlStyles.AllPaintingInWmPaint | ControlStyles.OptimizedDoubleBuffer | ControlStyles.ResizeRedraw
				| ControlStyles.UserPaint | ControlStyles.Selectable, true);
			root = new TreeNodeAdv(this, null);
			root.IsLoaded = true;
			readOnlySelection = new ReadOnlyCollection<TreeNodeAdv>(selection);
			nodeControls = new NodeControlsCollection(this);
			columns = new TreeColumnCollection(this);
			RowHeight = 16;
			LineColor = SystemColors.ControlDark;
			DragDropMarkColor = Color.Black;
			BackColor = SystemColors.Window;
			ShowNodeToolTips = true;
			SelectionMode = TreeSelectionMode.Single;
			scrollBar.Dock = DockStyle.Right;
			scrollBar.Visible = false;
			scrollBar.ValueChanged += (s, e) => { Invalidate(); OnDisplayRectangleChanged(); };
			Controls.Add(scrollBar);
		}

		#region Properties

		public ITreeModel Model
		{
			get { return model; }
			set
			{
				if (model == value)
					return;
				if (model != null)
				{
					model.NodesChanged -= ModelNodesChanged;
					model.NodesInserted -= ModelNodesInserted;
					model.NodesRemoved -= ModelNodesRemoved;
					model.StructureChanged -= ModelStructureChanged;
				}
				model = value;
				if (model != null)
				{
					model.NodesChanged += ModelNodesChanged;
					model.NodesInserted += ModelNodesInserted;
					model.NodesRemoved += ModelNodesRemoved;
					model.StructureChanged += ModelStructureChanged;
				}
				ClearSelectionInternal();
				currentNode = null;
				root.children.Clear();
				root.IsLoaded = false;
				LoadChildren(root);
				FullUpdate();
				OnSelectionChanged();
			}
		}

		public TreeNodeAdv Root
		{
			get { return root; }
		}

		public ReadOnlyCollection<TreeNodeAdv> SelectedNodes
		{
			get { return readOnlySelection; }
		}

		public TreeNodeAdv SelectedNode
		{
			get { return selection.Count > 0 ? selection[0] : null; }
			set
			{
				BeginUpdate();
				try
				{
					ClearSelection();
					if (value != null)
					{
						value.IsSelected = true;
						currentNode = value;
						EnsureVisible(value);
					}
				}
				finally
				{
					EndUpdate();
				}
			}
		}

		public TreeNodeAdv CurrentNode
		{
			get { return currentNode; }
		}

		public IEnumerable<TreeNodeAdv> AllNodes
		{
			get
			{
				Stack<TreeNodeAdv> stack = new Stack<TreeNodeAdv>();
				for (int i = root.children.Count - 1; i >= 0; i--)
					stack.Push(root.children[i]);
				while (stack.Count > 0)
				{
					TreeNodeAdv node = stack.Pop();
					yield return node;
					for (int i = node.children.Count - 1; i >= 0; i--)
						stack.Push(node.children[i]);
				}
			}
		}

		public Collection<NodeControl> NodeControls
		{
			get { return nodeControls; }
		}

		public Collection<TreeColumn> Columns
		{
			get { return columns; }
		}

		public TreeSelectionMode SelectionMode { get; set; }
		public int RowHeight { get; set; }
		public Color LineColor { get; set; }
		public Color DragDropMarkColor { get; set; }
		public bool UseColumns { get; set; }
		/// <summary>
		/// LoadOnDemand is only stored. LoadChildren always reads a node's children from the model
		/// the first time they are asked for, whereas the library reads the whole model up front
		/// when LoadOnDemand is false.
		/// </summary>
		public bool LoadOnDemand { get; set; }
		public bool ShowNodeToolTips { get; set; }
		public IToolTipProvider DefaultToolTipProvider { get; set; }
		public NodeControl RowBackgroundControl { get; set; }
		public bool ScrollFirstColumnOnly { get; set; }
		public bool EnableIncrementalSearching { get; set; }
		public GridLineStyle GridLineStyle { get; set; }
		public bool FullRowSelect { get; set; }
		public bool HideSelection { get; set; }
		/// <summary>
		/// AutoRowHeight, DisplayDraggingNodes, BorderStyle, DragDropMarkColor and
		/// ScrollFirstColumnOnly are only stored and are read nowhere in this stub. Every row keeps
		/// RowHeight, and no border, dragged-node image or drop mark is drawn, unlike the library.
		/// </summary>
		public bool AutoRowHeight { get; set; }
		public bool DisplayDraggingNodes { get; set; }
		public bool HandleAltMouseDown { get; set; }
		public BorderStyle BorderStyle { get; set; }
		public DropPosition DropPosition { get; private set; }

		#endregion

		#region Events

		public event EventHandler SelectionChanged;
		public event EventHandler<TreeViewAdvEventArgs> Expanded;
		public event EventHandler<TreeViewAdvEventArgs> Collapsed;
		public event EventHandler<TreeNodeAdvMouseEventArgs> NodeMouseClick;
		public event EventHandler<TreeNodeAdvMouseEventArgs> NodeMouseDoubleClick;
		public event EventHandler<TreeNodeAdvMouseEventArgs> NodeAltMouseDown;
		public event ItemDragEventHandler ItemDrag;
		public event EventHandler<TreeColumnEventArgs> ColumnClicked;
		public event EventHandler<TreeColumnEventArgs> ColumnWidthChanged;

		/// <summary>Raised when the part of the tree shown changes: scrolled or resized.</summary>
		public event EventHandler DisplayRectangleChanged;

		#endregion

		#region Public methods

		public void BeginUpdate()
		{
			updateCount++;
		}

		public void EndUpdate()
		{
			if (updateCount > 0 && --updateCount == 0)
			{
				FullUpdate();
				if (selectionChangedDuringUpdate)
				{
					selectionChangedDuringUpdate = false;
					OnSelectionChanged();
				}
			}
		}

		public void FullUpdate()
		{
			rows = null;
			if (updateCount == 0)
			{
				UpdateScrollBar();
				Invalidate();
			}
		}

		public void ExpandAll()
		{
			root.ExpandAll();
		}

		public void CollapseAll()
		{
			root.CollapseAll();
		}

		public void ClearSelection()
		{
			if (selection.Count == 0)
				return;
			ClearSelectionInternal();
			OnSelectionChanged();
		}

		public void EnsureVisible(TreeNodeAdv node)
		{
			if (node == null)
				return;
			BeginUpdate();
			for (TreeNodeAdv parent = node.Parent; parent != null && parent != root; parent = parent.Parent)
				parent.IsExpanded = true;
			EndUpdate();
			int row = Rows.IndexOf(node);
			if (row < 0)
				return;
			int visibleRows = Math.Max(1, VisibleRowCount);
			if (row < scrollBar.Value)
				scrollBar.Value = row;
			else if (row >= scrollBar.Value + visibleRows)
				scrollBar.Value = Math.Min(Math.Max(scrollBar.Minimum, row - visibleRows + 1), scrollBar.Maximum);
		}

		public TreeNodeAdv FindNode(TreePath path)
		{
			return FindNode(path, false);
		}

		/// <summary>
		/// The node at path; with readChilds children not loaded yet are read from the model on the way.
		/// </summary>
		public TreeNodeAdv FindNode(TreePath path, bool readChilds)
		{
			TreeNodeAdv node = root;
			foreach (object tag in path.FullPath)
			{
				if (!node.IsLoaded)
				{
					if (!readChilds)
						return null;
					LoadChildren(node);
				}
				node = node.children.FirstOrDefault(child => Equals(child.Tag, tag));
				if (node == null)
					return null;
			}
			return node;
		}

		public TreeNodeAdv FindNodeByTag(object tag)
		{
			return AllNodes.FirstOrDefault(node => Equals(node.Tag, tag));
		}

		public TreePath GetPath(TreeNodeAdv node)
		{
			if (node == null || node == root)
				return TreePath.Empty;
			Stack<object> stack = new Stack<object>();
			for (; node != null && node != root; node = node.Parent)
				stack.Push(node.Tag);
			return new TreePath(stack.ToArray());
		}

		/// <summary>
		/// Selects the nodes at the given paths, reading children from the model as needed; with
		/// ensureVisible the first one is scrolled into view.
		/// </summary>
		public void SelectNodes(IEnumerable<TreePath> paths, bool ensureVisible)
		{
			BeginUpdate();
			try
			{
				ClearSelection();
				TreeNodeAdv first = null;
				foreach (TreePath path in paths)
				{
					TreeNodeAdv node = FindNode(path, true);
					if (node == null)
						continue;
					node.IsSelected = true;
					if (first == null)
						first = node;
				}
				currentNode = first;
			}
			finally
			{
				EndUpdate();
			}
			if (ensureVisible && currentNode != null)
				EnsureVisible(currentNode);
		}

		public void OnItemDrag(MouseButtons buttons, object item)
		{
			if (ItemDrag != null)
				ItemDrag(this, new ItemDragEventArgs(buttons, item));
		}

		public TreeNodeAdv GetNodeAt(Point point)
		{
			int row = RowAt(point.Y);
			return row >= 0 && row < Rows.Count ? Rows[row] : null;
		}

		#endregion

		#region Internals

		internal List<TreeNodeAdv> Rows
		{
			get
			{
				if (rows == null)
				{
					rows = new List<TreeNodeAdv>();
					AddRows(root, rows);
				}
				return rows;
			}
		}

		private void AddRows(TreeNodeAdv parent, List<TreeNodeAdv> list)
		{
			foreach (TreeNodeAdv child in parent.children)
			{
				list.Add(child);
				if (child.IsExpanded)
					AddRows(child, list);
			}
		}

		private int HeaderHeight
		{
			get { return UseColumns ? ColumnHeaderHeight : 0; }
		}

		private int VisibleRowCount
		{
			get { return Math.Max(0, (ClientSize.Height - HeaderHeight) / Math.Max(1, RowHeight)); }
		}

		private int RowAt(int y)
		{
			if (y < HeaderHeight)
				return -1;
			return (y - HeaderHeight) / Math.Max(1, RowHeight) + scrollBar.Value;
		}

		internal void LoadChildren(TreeNodeAdv node)
		{
			if (node.IsLoaded)
				return;
			node.IsLoaded = true;
			node.children.Clear();
			if (model == null)
				return;
			TreePath path = GetPath(node);
			System.Collections.IEnumerable items = model.GetChildren(path);
			if (items == null)
				return;
			foreach (object item in items)
				node.children.Add(CreateNode(node, path, item));
		}

		private TreeNodeAdv CreateNode(TreeNodeAdv parent, TreePath parentPath, object tag)
		{
			TreeNodeAdv child = new TreeNodeAdv(this, tag);
			child.Parent = parent;
			child.isLeaf = model.IsLeaf(new TreePath(parentPath, tag));
			return child;
		}

		internal void OnExpandedChanged(TreeNodeAdv node, bool expanded)
		{
			FullUpdate();
			if (expanded && Expanded != null)
				Expanded(this, new TreeViewAdvEventArgs(node));
			if (!expanded && Collapsed != null)
				Collapsed(this, new TreeViewAdvEventArgs(node));
		}

		internal void OnNodeSelectionChanged(TreeNodeAdv node)
		{
			if (node.IsSelected)
			{
				if (!selection.Contains(node))
					selection.Add(node);
			}
			else
			{
				selection.Remove(node);
			}
			OnSelectionChanged();
		}

		internal void OnColumnWidthChanged(TreeColumn column)
		{
			Invalidate();
			if (ColumnWidthChanged != null)
				ColumnWidthChanged(this, new TreeColumnEventArgs(column));
		}

		private void ClearSelectionInternal()
		{
			foreach (TreeNodeAdv node in selection)
				node.SetSelectedSilently(false);
			selection.Clear();
		}

		protected virtual void OnSelectionChanged()
		{
			if (updateCount > 0)
			{
				selectionChangedDuringUpdate = true;
				return;
			}
			Invalidate();
			if (SelectionChanged != null)
				SelectionChanged(this, EventArgs.Empty);
		}

		private void RemoveFromSelection(TreeNodeAdv node)
		{
			bool changed = false;
			foreach (TreeNodeAdv n in new[] { node }.Concat(Descendants(node)))
			{
				if (selection.Remove(n))
				{
					n.SetSelectedSilently(false);
					changed = true;
				}
				if (currentNode == n)
					currentNode = null;
			}
			if (changed)
				OnSelectionChanged();
		}

		private static IEnumerable<TreeNodeAdv> Descendants(TreeNodeAdv node)
		{
			foreach (TreeNodeAdv child in node.children)
			{
				yield return child;
				foreach (TreeNodeAdv below in Descendants(child))
					yield return below;
			}
		}

		private void ModelNodesChanged(object sender, TreeModelEventArgs e)
		{
			Invalidate();
		}

		private void ModelNodesInserted(object sender, TreeModelEventArgs e)
		{
			TreeNodeAdv parent = FindNode(e.Path);
			if (parent == null || !parent.IsLoaded)
				return;
			TreePath path = GetPath(parent);
			for (int i = 0; i < e.Children.Length; i++)
			{
				int index = e.Indices != null && i < e.Indices.Length ? e.Indices[i] : parent.children.Count;
				index = Math.Max(0, Math.Min(index, parent.children.Count));
				parent.children.Insert(index, CreateNode(parent, path, e.Children[i]));
			}
			parent.isLeaf = model.IsLeaf(path) && parent != root;
			FullUpdate();
		}

		private void ModelNodesRemoved(object sender, TreeModelEventArgs e)
		{
			TreeNodeAdv parent = FindNode(e.Path);
			if (parent == null || !parent.IsLoaded)
				return;
			foreach (object child in e.Children)
			{
				TreeNodeAdv node = parent.children.FirstOrDefault(n => Equals(n.Tag, child));
				if (node != null)
				{
					parent.children.Remove(node);
					RemoveFromSelection(node);
				}
			}
			FullUpdate();
		}

		/// <summary>
		/// Reads the children below the path again, keeping the expansion and selection of nodes
		/// that are still there; the selection changed only where a selected node is gone.
		/// </summary>
		private void ModelStructureChanged(object sender, TreePathEventArgs e)
		{
			TreeNodeAdv node = FindNode(e.Path);
			if (node == null)
				return;
			if (node != root && model != null)
				node.isLeaf = model.IsLeaf(e.Path);
			if (!node.IsLoaded)
			{
				FullUpdate();
				return;
			}
			HashSet<TreePathKey> expanded = new HashSet<TreePathKey>(Descendants(node).Where(n => n.IsExpanded).Select(n => new TreePathKey(GetPath(n))));
			HashSet<TreePathKey> selected = new HashSet<TreePathKey>(Descendants(node).Where(n => n.IsSelected).Select(n => new TreePathKey(GetPath(n))));
			TreePathKey current = currentNode != null ? new TreePathKey(GetPath(currentNode)) : null;
			foreach (TreeNodeAdv old in Descendants(node).ToList())
			{
				if (selection.Remove(old))
					old.SetSelectedSilently(false);
				if (old == currentNode)
					currentNode = null;
			}
			node.IsLoaded = false;
			LoadChildren(node);
			Restore(node, expanded, selected, current);
			FullUpdate();
			if (selected.Count > 0)
				OnSelectionChanged();
		}

		private void Restore(TreeNodeAdv parent, HashSet<TreePathKey> expanded, HashSet<TreePathKey> selected, TreePathKey current)
		{
			foreach (TreeNodeAdv child in parent.children)
			{
				TreePathKey key = new TreePathKey(GetPath(child));
				if (selected.Remove(key))
				{
					child.SetSelectedSilently(true);
					selection.Add(child);
				}
				if (current != null && current.Equals(key))
					currentNode = child;
				bool isExpanded = expanded.Contains(key);
				if (isExpanded || selected.Any(path => path.IsBelow(key)))
				{
					LoadChildren(child);
					if (isExpanded)
						child.SetExpandedSilently();
					Restore(child, expanded, selected, current);
				}
			}
		}

		private sealed class TreePathKey
		{
			private readonly object[] path;

			public TreePathKey(TreePath path)
			{
				this.path = path.FullPath;
			}

			public bool IsBelow(TreePathKey ancestor)
			{
				return path.Length > ancestor.path.Length && path.Take(ancestor.path.Length).SequenceEqual(ancestor.path);
			}

			public override bool Equals(object obj)
			{
				TreePathKey other = obj as TreePathKey;
				return other != null && path.SequenceEqual(other.path);
			}

			public override int GetHashCode()
			{
				int hash = path.Length;
				foreach (object o in path)
					hash = hash * 31 + (o == null ? 0 : o.GetHashCode());
				return hash;
			}
		}

		private void UpdateScrollBar()
		{
			int total = Rows.Count;
			int visible = Math.Max(1, VisibleRowCount);
			scrollBar.Visible = total > visible;
			scrollBar.Minimum = 0;
			scrollBar.LargeChange = visible;
			scrollBar.SmallChange = 1;
			scrollBar.Maximum = Math.Max(0, total - 1);
			if (scrollBar.Value > Math.Max(0, total - visible))
				scrollBar.Value = Math.Max(0, total - visible);
		}

		protected override void OnResize(EventArgs e)
		{
			base.OnResize(e);
			UpdateScrollBar();
			OnDisplayRectangleChanged();
		}

		private void OnDisplayRectangleChanged()
		{
			var handler = DisplayRectangleChanged;
			if (handler != null)
				handler(this, EventArgs.Empty);
		}

		#endregion

		#region Layout and drawing

		/// <summary>The cells of one row: each node control with its bounds.</summary>
		private IEnumerable<KeyValuePair<NodeControl, Rectangle>> GetCells(TreeNodeAdv node, Graphics g, int y)
		{
			int x = (node.Level - 1) * Indent + Indent;
			if (UseColumns)
			{
				int colX = 0;
				foreach (TreeColumn column in columns)
				{
					int left = colX;
					if (column.Index == 0)
						left = x;
					foreach (NodeControl control in nodeControls.Where(c => c.ParentColumn == column))
					{
						left += control.LeftMargin;
						int width = Math.Max(0, colX + column.Width - left);
						if (nodeControls.Count(c => c.ParentColumn == column) > 1)
							width = Math.Min(width, control.MeasureSize(node, MakeContext(g, Rectangle.Empty, node, control)).Width);
						yield return new KeyValuePair<NodeControl, Rectangle>(control, new Rectangle(left, y, width, RowHeight));
						left += width;
					}
					colX += column.Width;
				}
			}
			else
			{
				foreach (NodeControl control in nodeControls)
				{
					x += control.LeftMargin;
					int width = control.MeasureSize(node, MakeContext(g, Rectangle.Empty, node, control)).Width;
					yield return new KeyValuePair<NodeControl, Rectangle>(control, new Rectangle(x, y, width, RowHeight));
					x += width;
				}
			}
		}

		private DrawContext MakeContext(Graphics g, Rectangle bounds, TreeNodeAdv node, NodeControl control)
		{
			DrawContext context = new DrawContext();
			context.Graphics = g;
			context.Bounds = bounds;
			context.Font = Font;
			context.Enabled = Enabled;
			if (node.IsSelected && !(HideSelection && !Focused))
				context.DrawSelection = Focused ? DrawSelectionMode.Active : DrawSelectionMode.Inactive;
			context.DrawFocus = Focused && node == currentNode;
			return context;
		}

		protected override void OnPaint(PaintEventArgs e)
		{
			Graphics g = e.Graphics;
			g.Clear(BackColor);
			int width = ClientSize.Width - (scrollBar.Visible ? scrollBar.Width : 0);
			List<TreeNodeAdv> list = Rows;
			int last = Math.Min(list.Count, scrollBar.Value + VisibleRowCount + 1);
			using (Pen linePen = new Pen(LineColor))
			{
				for (int row = scrollBar.Value; row < last; row++)
				{
					TreeNodeAdv node = list[row];
					int y = HeaderHeight + (row - scrollBar.Value) * RowHeight;
					if (RowBackgroundControl != null)
						RowBackgroundControl.Draw(node, MakeContext(g, new Rectangle(0, y, width, RowHeight), node, RowBackgroundControl));
					if (FullRowSelect && node.IsSelected)
						g.FillRectangle(SystemBrushes.Highlight, 0, y, width, RowHeight);
					if (!node.IsLeaf)
						DrawPlusMinus(g, linePen, (node.Level - 1) * Indent, y, node.IsExpanded);
					foreach (KeyValuePair<NodeControl, Rectangle> cell in GetCells(node, g, y))
						cell.Key.Draw(node, MakeContext(g, cell.Value, node, cell.Key));
					if ((GridLineStyle & GridLineStyle.Horizontal) != 0)
						g.DrawLine(linePen, 0, y + RowHeight - 1, width, y + RowHeight - 1);
				}
				if (UseColumns)
					DrawColumns(g, linePen);
			}
			base.OnPaint(e);
		}

		private void DrawPlusMinus(Graphics g, Pen pen, int x, int y, bool expanded)
		{
			Rectangle box = new Rectangle(x + Indent / 2 - 4, y + RowHeight / 2 - 4, 8, 8);
			g.DrawRectangle(pen, box);
			g.DrawLine(Pens.Black, box.Left + 2, box.Top + 4, box.Right - 2, box.Top + 4);
			if (!expanded)
				g.DrawLine(Pens.Black, box.Left + 4, box.Top + 2, box.Left + 4, box.Bottom - 2);
		}

		private void DrawColumns(Graphics g, Pen linePen)
		{
			int x = 0;
			foreach (TreeColumn column in columns)
			{
				Rectangle header = new Rectangle(x, 0, column.Width, ColumnHeaderHeight);
				g.FillRectangle(SystemBrushes.Control, header);
				g.DrawRectangle(SystemPens.ControlDark, header.X, header.Y, header.Width - 1, header.Height - 1);
				TextRenderer.DrawText(g, column.Header ?? string.Empty, Font, header, ForeColor, TextFormatFlags.VerticalCenter | TextFormatFlags.EndEllipsis);
				x += column.Width;
				if ((GridLineStyle & GridLineStyle.Vertical) != 0)
					g.DrawLine(linePen, x - 1, ColumnHeaderHeight, x - 1, ClientSize.Height);
			}
		}

		#endregion

		#region Input

		private TreeNodeAdvMouseEventArgs MakeMouseArgs(MouseEventArgs e, out Rectangle rowCell)
		{
			TreeNodeAdvMouseEventArgs args = new TreeNodeAdvMouseEventArgs(e);
			args.ViewLocation = e.Location;
			args.ModifierKeys = Control.ModifierKeys;
			rowCell = Rectangle.Empty;
			TreeNodeAdv node = GetNodeAt(e.Location);
			args.Node = node;
			if (node != null)
			{
				using (Graphics g = CreateGraphics())
				{
					int y = HeaderHeight + (Rows.IndexOf(node) - scrollBar.Value) * RowHeight;
					foreach (KeyValuePair<NodeControl, Rectangle> cell in GetCells(node, g, y))
					{
						if (cell.Value.Contains(e.Location))
						{
							args.Control = cell.Key;
							args.ControlBounds = cell.Value;
						}
					}
				}
			}
			return args;
		}

		private TreeColumn ColumnAt(int x)
		{
			int left = 0;
			foreach (TreeColumn column in columns)
			{
				if (x >= left && x < left + column.Width)
					return column;
				left += column.Width;
			}
			return null;
		}

		protected override void OnMouseDown(MouseEventArgs e)
		{
			Focus();
			base.OnMouseDown(e);
			mouseDownLocation = e.Location;
			mouseDownOnNode = false;
			if (UseColumns && e.Y < HeaderHeight)
			{
				TreeColumn column = ColumnAt(e.X);
				if (column != null && ColumnClicked != null)
					ColumnClicked(this, new TreeColumnEventArgs(column));
				return;
			}
			Rectangle cell;
			TreeNodeAdvMouseEventArgs args = MakeMouseArgs(e, out cell);
			TreeNodeAdv node = args.Node;
			if (node == null)
			{
				if (e.Button == MouseButtons.Left)
					ClearSelection();
				return;
			}
			mouseDownOnNode = true;
			if (HandleAltMouseDown && (Control.ModifierKeys & Keys.Alt) != 0)
			{
				if (NodeAltMouseDown != null)
					NodeAltMouseDown(this, args);
				return;
			}
			int glyphX = (node.Level - 1) * Indent;
			if (!node.IsLeaf && e.X >= glyphX && e.X < glyphX + Indent)
			{
				node.IsExpanded = !node.IsExpanded;
				return;
			}
			if (args.Control != null)
			{
				args.Control.MouseDown(args);
				if (args.Handled)
					return;
			}
			if (e.Button == MouseButtons.Right && node.IsSelected)
			{
				currentNode = node;
				return;
			}
			SelectByClick(node, Control.ModifierKeys);
			if (NodeMouseClick != null)
				NodeMouseClick(this, args);
		}

		private void SelectByClick(TreeNodeAdv node, Keys modifiers)
		{
			BeginUpdate();
			try
			{
				if (SelectionMode != TreeSelectionMode.Single && (modifiers & Keys.Control) != 0)
				{
					node.IsSelected = !node.IsSelected;
					shiftAnchor = node;
				}
				else if (SelectionMode != TreeSelectionMode.Single && (modifiers & Keys.Shift) != 0 && shiftAnchor != null)
				{
					ClearSelection();
					int a = Rows.IndexOf(shiftAnchor), b = Rows.IndexOf(node);
					if (a < 0)
						a = b;
					for (int i = Math.Min(a, b); i <= Math.Max(a, b); i++)
						Rows[i].IsSelected = true;
				}
				else
				{
					ClearSelection();
					node.IsSelected = true;
					shiftAnchor = node;
				}
				currentNode = node;
			}
			finally
			{
				EndUpdate();
			}
		}

		protected override void OnMouseUp(MouseEventArgs e)
		{
			base.OnMouseUp(e);
			mouseDownOnNode = false;
			Rectangle cell;
			TreeNodeAdvMouseEventArgs args = MakeMouseArgs(e, out cell);
			if (args.Node != null && args.Control != null)
				args.Control.MouseUp(args);
		}

		protected override void OnMouseDoubleClick(MouseEventArgs e)
		{
			base.OnMouseDoubleClick(e);
			Rectangle cell;
			TreeNodeAdvMouseEventArgs args = MakeMouseArgs(e, out cell);
			if (args.Node == null)
				return;
			if (args.Control != null)
			{
				args.Control.MouseDoubleClick(args);
				if (args.Handled)
					return;
			}
			if (NodeMouseDoubleClick != null)
				NodeMouseDoubleClick(this, args);
			if (!args.Handled && !args.Node.IsLeaf)
				args.Node.IsExpanded = !args.Node.IsExpanded;
		}

		protected override void OnMouseMove(MouseEventArgs e)
		{
			base.OnMouseMove(e);
			if (mouseDownOnNode && e.Button != MouseButtons.None && selection.Count > 0)
			{
				Size drag = SystemInformation.DragSize;
				if (Math.Abs(e.X - mouseDownLocation.X) > drag.Width || Math.Abs(e.Y - mouseDownLocation.Y) > drag.Height)
				{
					mouseDownOnNode = false;
					OnItemDrag(e.Button, selection.ToArray());
					return;
				}
			}
			if (ShowNodeToolTips)
				UpdateToolTip(e);
		}

		private void UpdateToolTip(MouseEventArgs e)
		{
			Rectangle cell;
			TreeNodeAdvMouseEventArgs args = MakeMouseArgs(e, out cell);
			string text = null;
			if (args.Node != null && args.Control != null)
			{
				IToolTipProvider provider = args.Control.ToolTipProvider ?? DefaultToolTipProvider;
				if (provider != null)
					text = provider.GetToolTip(args.Node, args.Control);
			}
			if (text != lastToolTip)
			{
				lastToolTip = text;
				toolTip.SetToolTip(this, text);
			}
		}

		protected override void OnMouseWheel(MouseEventArgs e)
		{
			base.OnMouseWheel(e);
			if (!scrollBar.Visible)
				return;
			int value = scrollBar.Value - Math.Sign(e.Delta) * 3;
			scrollBar.Value = Math.Max(0, Math.Min(value, scrollBar.Maximum - scrollBar.LargeChange + 1));
		}

		protected override void OnDragOver(DragEventArgs drgevent)
		{
			Point p = PointToClient(new Point(drgevent.X, drgevent.Y));
			TreeNodeAdv node = GetNodeAt(p);
			DropPosition position = new DropPosition();
			position.Node = node;
			if (node != null)
			{
				int y = (p.Y - HeaderHeight) % Math.Max(1, RowHeight);
				position.Position = y < RowHeight / 4 ? NodePosition.Before : y > RowHeight * 3 / 4 ? NodePosition.After : NodePosition.Inside;
			}
			DropPosition = position;
			base.OnDragOver(drgevent);
		}

		protected override bool IsInputKey(Keys keyData)
		{
			switch (keyData & Keys.KeyCode)
			{
			case Keys.Up:
			case Keys.Down:
			case Keys.Left:
			case Keys.Right:
			case Keys.Home:
			case Keys.End:
			case Keys.PageUp:
			case Keys.PageDown:
				return true;
			}
			return base.IsInputKey(keyData);
		}

		protected override void OnKeyDown(KeyEventArgs e)
		{
			base.OnKeyDown(e);
			if (e.Handled)
				return;
			List<TreeNodeAdv> list = Rows;
			if (list.Count == 0)
				return;
			int row = currentNode != null ? list.IndexOf(currentNode) : -1;
			int target = row;
			switch (e.KeyCode)
			{
			case Keys.Up: target = Math.Max(0, row - 1); break;
			case Keys.Down: target = Math.Min(list.Count - 1, row + 1); break;
			case Keys.Home: target = 0; break;
			case Keys.End: target = list.Count - 1; break;
			case Keys.PageUp: target = Math.Max(0, row - VisibleRowCount); break;
			case Keys.PageDown: target = Math.Min(list.Count - 1, row + VisibleRowCount); break;
			case Keys.Right:
			case Keys.Add:
				if (currentNode != null) currentNode.IsExpanded = true;
				return;
			case Keys.Left:
			case Keys.Subtract:
				if (currentNode != null)
				{
					if (currentNode.IsExpanded)
						currentNode.IsExpanded = false;
					else if (currentNode.Parent != root)
						SelectedNode = currentNode.Parent;
				}
				return;
			case Keys.Multiply:
				if (currentNode != null) currentNode.ExpandAll();
				return;
			default:
				return;
			}
			if (target >= 0 && target != row)
			{
				SelectByClick(list[target], e.Modifiers);
				EnsureVisible(list[target]);
				e.Handled = true;
			}
		}

		/// <summary>
		/// Typed letters select the next row whose searchable label starts with them.
		/// </summary>
		protected override void OnKeyPress(KeyPressEventArgs e)
		{
			base.OnKeyPress(e);
			if (!EnableIncrementalSearching || char.IsControl(e.KeyChar))
				return;
			if ((DateTime.Now - lastIncrementalKey).TotalMilliseconds > 1000)
				incrementalText = string.Empty;
			lastIncrementalKey = DateTime.Now;
			incrementalText += e.KeyChar;
			List<TreeNodeAdv> list = Rows;
			int start = currentNode != null ? Math.Max(0, list.IndexOf(currentNode)) : 0;
			for (int i = 0; i < list.Count; i++)
			{
				TreeNodeAdv node = list[(start + i) % list.Count];
				foreach (BaseTextControl control in nodeControls.OfType<BaseTextControl>().Where(c => c.IncrementalSearchEnabled))
				{
					string label = control.GetLabel(node);
					if (label != null && label.StartsWith(incrementalText, StringComparison.CurrentCultureIgnoreCase))
					{
						SelectedNode = node;
						e.Handled = true;
						return;
					}
				}
			}
		}

		protected override void OnGotFocus(EventArgs e)
		{
			base.OnGotFocus(e);
			Invalidate();
		}

		protected override void OnLostFocus(EventArgs e)
		{
			base.OnLostFocus(e);
			Invalidate();
		}

		#endregion

		private sealed class NodeControlsCollection : Collection<NodeControl>
		{
			private readonly TreeViewAdv tree;

			public NodeControlsCollection(TreeViewAdv tree)
			{
				this.tree = tree;
			}

			protected override void InsertItem(int index, NodeControl item)
			{
				base.InsertItem(index, item);
				item.Parent = tree;
				tree.Invalidate();
			}

			protected override void RemoveItem(int index)
			{
				this[index].Parent = null;
				base.RemoveItem(index);
				tree.Invalidate();
			}
		}

		private sealed class TreeColumnCollection : Collection<TreeColumn>
		{
			private readonly TreeViewAdv tree;

			public TreeColumnCollection(TreeViewAdv tree)
			{
				this.tree = tree;
			}

			protected override void InsertItem(int index, TreeColumn item)
			{
				base.InsertItem(index, item);
				item.Owner = tree;
				tree.Invalidate();
			}

			protected override void RemoveItem(int index)
			{
				this[index].Owner = null;
				base.RemoveItem(index);
				tree.Invalidate();
			}
		}
	}
}
