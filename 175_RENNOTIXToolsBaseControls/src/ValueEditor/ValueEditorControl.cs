/*
 * Implements a Windows Forms control that shows a tree of IValueNode objects as rows under a strip
 * of value-column headers, with optional grouping of root nodes, sorting, per-row edit controls,
 * tooltips and node drag and drop. Edit attaches a data source; each item becomes a root TreeNode
 * that builds its child nodes recursively and caches one display string per column, while nodeMap
 * links every data object back to its TreeNode. BuildVisibleRows flattens groups and expanded
 * nodes into visibleRows, CalcContentHeight gives each row its Y offset, and the Scrolled handler
 * turns a scroll position into firstVisibleRow plus firstVisibleDelta, which painting, hit testing
 * and edit-control placement all start from. The nested HeadersControl paints the headers and
 * turns drags and clicks on them into column widths and sort changes. Brushes and pens live only
 * between PreparePaint and FinalizePaint in each OnPaint.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Windows.Forms;
using TelmeVex;
using RENNOTIX.Tools.Base;
using RENNOTIX.Tools.G2Utility;

namespace RENNOTIX.ToolsBase.Controls.ValueEditor
{
	public class ValueEditorControl : Control
	{
		/// <summary>
		/// Shared defaults that the ShouldSerialize and Reset methods compare against; the designer
		/// writes a font or group colour only when the instance value differs from these.
		/// </summary>
		private static readonly Font defaultHeaderFont =
			new Font("Arial", 9.0f, FontStyle.Regular);

		private static readonly Font defaultGroupFont =
			new Font("Arial", 9.0f, FontStyle.Regular);

		/// <summary>
		/// Group header rows are painted as a vertical gradient from the first to the second
		/// colour, or solid in the first colour when the second is Transparent.
		/// </summary>
		private static readonly Color defaultGroupBackColor1 = Color.FromArgb(100, 100, 100);
		private static readonly Color defaultGroupBackColor2 = Color.FromArgb(50, 50, 50);
		private static readonly Color defaultGroupForeColor = Color.Gainsboro;

		/// <summary>
		/// Starts as a clone so the HeaderFont setter can dispose it without disposing the shared
		/// static default.
		/// </summary>
		private Font headerFont = (Font)defaultHeaderFont.Clone();
		private int headerHeight = 25;
		private Color headerBackColor1 = SystemColors.ControlLightLight;
		private Color headerBackColor2 = SystemColors.ControlDark;
		private Color headerForeColor = SystemColors.ControlText;
		private Color headerFrameColor = SystemColors.ControlDarkDark;
		private int sortIndicatorSize = 9;
		private Color sortIndicatorColor = Color.Black;
		private Color selectionBackColor = SystemColors.Highlight;
		private Color selectionForeColor = SystemColors.HighlightText;
		private Color gridColor = SystemColors.ControlDarkDark;
		private bool showGrid = true;
		/// <summary>
		/// Used as the alpha of the white and black bevel pens built in PreparePaint; the setter
		/// keeps it in 1..255.
		/// </summary>
		private int bevelStrength = 128;
		/// <summary>
		/// indentWidth is the pixel width of one tree level in the first column; minCellWidth is
		/// the width the first cell keeps for content after indentation and is also added to that
		/// column's minimum width.
		/// </summary>
		private int indentWidth = 16;
		private int minCellWidth = 40;
		private Color indentColor = SystemColors.ControlDark;

		/// <summary>
		/// Initial height of every TreeNode created afterwards, and the vertical small scroll step.
		/// </summary>
		private int defaultNodeHeight = 21;

		private int expandBoxSize = 9;
		private Color expandBoxBackColor = Color.White;
		private Color expandBoxFrameColor = SystemColors.ControlDarkDark;
		private Color expandBoxForeColor = Color.Black;

		private int groupHeaderHeight = 21;
		private Font groupFont = new Font("Arial", 9.0f, FontStyle.Regular);
		private Color groupBackColor1 = defaultGroupBackColor1;
		private Color groupBackColor2 = defaultGroupBackColor2;
		private Color groupForeColor = defaultGroupForeColor;
		private bool indentGroups = true;

		/// <summary>
		/// Alpha applied to the text colour of disabled cells.
		/// </summary>
		private int disableAlpha = 128;

		/// <summary>
		/// Keys that IsInputKey claims for the control so they arrive in OnKeyDown instead of being
		/// consumed by focus navigation; OnKeyDown acts on the arrows, Home, End and the plus and
		/// minus keys.
		/// </summary>
		private static readonly Keys[] USED_KEYS = new Keys[]
		{ 
			Keys.Down, Keys.Up, Keys.Home, Keys.End, Keys.Next, Keys.Prior, 
			Keys.Add, Keys.Oemplus, Keys.Subtract, Keys.OemMinus 
		};

		[DefaultValue(typeof(SystemColors), "Window")]
		[Category("Appearance")]
		public override Color BackColor
		{
			get { return base.BackColor; }
			set { base.BackColor = value; }
		}

		[DefaultValue(typeof(SystemColors), "WindowText")]
		[Category("Appearance")]
		public override Color ForeColor
		{
			get { return base.ForeColor; }
			set { base.ForeColor = value; }
		}

		[DefaultValue(true)]
		[Category("Appearance")]
		public bool ShowGrid
		{
			get { return showGrid; }
			set
			{
				if (showGrid != value)
				{
					showGrid = value;
					// RowDisplayChanged recomputes row offsets and minimum column widths, which
					// depend on the one grid pixel.
					RowDisplayChanged();
				}
			}
		}

		[DefaultValue(25)]
		[Category("Appearance")]
		public int HeaderHeight
		{
			get { return headerHeight; }
			set
			{
				// Clamped to 4..256 before comparing, so 300 becomes 256 and 2 becomes 4.
				value = Math.Max(4, Math.Min(256, value));
				if (value != headerHeight)
				{
					headerHeight = value;
					// The header child is resized directly, then OnSizeChanged re-runs the whole
					// layout so the content rectangle starts below the new header height.
					headers.Height = headerHeight;
					OnSizeChanged(EventArgs.Empty);
				}
			}
		}

		[Category("Appearance")]
		public Font HeaderFont
		{
			get { return headerFont; }
			set
			{
				if (value != headerFont)
				{
					// The old font is disposed, so the control takes ownership of the font it is
					// given; assigning the same instance is skipped by the comparison and never
					// disposes it.
					headerFont.Dispose();
					headerFont = value;
					headers.Invalidate();
				}
			}
		}

		public bool ShouldSerializeHeaderFont()
		{
			return !headerFont.Equals(defaultHeaderFont);
		}

		public void ResetHeaderFont()
		{
			// A fresh clone is assigned because the setter will dispose whatever font it replaces
			// later.
			HeaderFont = (Font)defaultHeaderFont.Clone();
		}

		[DefaultValue(typeof(SystemColors), "ControlLightLight")]
		[Category("Appearance")]
		public Color HeaderBackColor1
		{
			get { return headerBackColor1; }
			set
			{
				if (value != headerBackColor1)
				{
					headerBackColor1 = value;
					headers.Invalidate();
				}
			}
		}

		[DefaultValue(typeof(SystemColors), "ControlDark")]
		[Category("Appearance")]
		public Color HeaderBackColor2
		{
			get { return headerBackColor2; }
			set
			{
				if (value != headerBackColor2)
				{
					headerBackColor2 = value;
					headers.Invalidate();
				}
			}
		}

		[DefaultValue(typeof(SystemColors), "ControlText")]
		[Category("Appearance")]
		public Color HeaderForeColor
		{
			get { return headerForeColor; }
			set
			{
				if (value != headerForeColor)
				{
					headerForeColor = value;
					headers.Invalidate();
				}
			}
		}

		[DefaultValue(typeof(SystemColors), "ControlDarkDark")]
		[Category("Appearance")]
		public Color HeaderFrameColor
		{
			get { return headerFrameColor; }
			set
			{
				if (value != headerFrameColor)
				{
					headerFrameColor = value;
					headers.Invalidate();
				}
			}
		}

		[DefaultValue(7)]
		[Category("Appearance")]
		public int SortIndicatorSize
		{
			get { return sortIndicatorSize; }
			set
			{
				// Clamped to 2..25 pixels; the indicator's height is derived from this width in
				// DrawSortIndicator.
				value = Math.Max(2, Math.Min(25, value));
				if (value != sortIndicatorSize)
				{
					sortIndicatorSize = value;
					headers.Invalidate();
				}
			}
		}

		[DefaultValue(typeof(Color), "Black")]
		[Category("Appearance")]
		public Color SortIndicatorColor
		{
			get { return sortIndicatorColor; }
			set
			{
				if (value != sortIndicatorColor)
				{
					sortIndicatorColor = value;
					headers.Invalidate();
				}
			}
		}

		[DefaultValue(typeof(SystemColors), "Highlight")]
		[Category("Appearance")]
		public Color SelectionBackColor
		{
			get { return selectionBackColor; }
			set
			{
				if (value != selectionBackColor)
				{
					selectionBackColor = value;
					// Selection colours are only drawn on the selected node's cells, so a repaint
					// is needed only when a node is selected.
					if (selectedNode != null)
					{
						Invalidate();
					}
				}
			}
		}

		[DefaultValue(typeof(SystemColors), "HighlightText")]
		[Category("Appearance")]
		public Color SelectionForeColor
		{
			get { return selectionForeColor; }
			set
			{
				if (value != selectionForeColor)
				{
					selectionForeColor = value;
					if (selectedNode != null)
					{
						Invalidate();
					}
				}
			}
		}

		[DefaultValue(typeof(SystemColors), "ControlDarkDark")]
		[Category("Appearance")]
		public Color GridColor
		{
			get { return gridColor; }
			set
			{
				if (value != gridColor)
				{
					gridColor = value;
					// Grid lines are only drawn while ShowGrid is on, so the colour change needs
					// no repaint otherwise.
					if (showGrid)
					{
						Invalidate();
					}
				}
			}
		}

		[DefaultValue(128)]
		[Category("Appearance")]
		public int BevelStrength
		{
			get { return bevelStrength; }
			set
			{
				// Clamped to 1..255 so it stays a valid alpha for Color.FromArgb in PreparePaint.
				value = Math.Max(1, Math.Min(255, value));
				if (value != bevelStrength)
				{
					bevelStrength = value;
					Invalidate();
				}
			}
		}


		[DefaultValue(16)]
		[Category("Appearance")]
		public int IndentWidth
		{
			get { return indentWidth; }
			set
			{
				// Clamped to 4..200; RowDisplayChanged then recomputes the first column's minimum
				// width, which includes the indent of the deepest visible row.
				value = Math.Max(4, Math.Min(200, value));
				if (value != indentWidth)
				{
					indentWidth = value;
					RowDisplayChanged();
					Invalidate();
				}
			}
		}

		[DefaultValue(typeof(SystemColors), "ControlDark")]
		[Category("Appearance")]
		public Color IndentColor
		{
			get { return indentColor; }
			set
			{
				if (value != indentColor)
				{
					indentColor = value;
					Invalidate();
				}
			}
		}

		[DefaultValue(21)]
		[Category("Appearance")]
		public int DefaultNodeHeight
		{
			get { return defaultNodeHeight; }
			set
			{
				// Clamped to 4..200; existing nodes keep their own Height, only nodes created
				// later start from the new value, and SortInternal rebuilds rows and the scroller,
				// whose small change uses it.
				value = Math.Max(4, Math.Min(200, value));
				if (value != defaultNodeHeight)
				{
					defaultNodeHeight = value;
					SortInternal();
				}
			}
		}

		[DefaultValue(9)]
		[Category("Appearance")]
		public int ExpandBoxSize
		{
			get { return expandBoxSize; }
			set
			{
				// Clamped to 5..21 pixels.
				value = Math.Max(5, Math.Min(21, value));
				if (value != expandBoxSize)
				{
					expandBoxSize = value;
					RowDisplayChanged();
					Invalidate();
				}
			}
		}

		[DefaultValue(typeof(Color), "White")]
		[Category("Appearance")]
		public Color ExpandBoxBackColor
		{
			get { return expandBoxBackColor; }
			set
			{
				if (value != expandBoxBackColor)
				{
					expandBoxBackColor = value;
					Invalidate();
				}
			}
		}

		[DefaultValue(typeof(SystemColors), "ControlDarkDark")]
		[Category("Appearance")]
		public Color ExpandBoxFrameColor
		{
			get { return expandBoxFrameColor; }
			set
			{
				if (value != expandBoxFrameColor)
				{
					expandBoxFrameColor = value;
					Invalidate();
				}
			}
		}

		[DefaultValue(typeof(Color), "Black")]
		[Category("Appearance")]
		public Color ExpandBoxForeColor
		{
			get { return expandBoxForeColor; }
			set
			{
				if (value != expandBoxForeColor)
				{
					expandBoxForeColor = value;
					Invalidate();
				}
			}
		}

		[DefaultValue(21)]
		[Category("Appearance")]
		public int GroupHeaderHeight
		{
			get { return groupHeaderHeight; }
			set
			{
				// Clamped to 5..200; group rows use this height in row offsets, hit testing and
				// painting.
				value = Math.Max(5, Math.Min(200, value));
				if (value != groupHeaderHeight)
				{
					groupHeaderHeight = value;
					RowDisplayChanged();
					Invalidate();
				}
			}
		}

		[Category("Appearance")]
		public Font GroupFont
		{
			get { return groupFont; }
			set
			{
				if (value != groupFont)
				{
					// Same ownership rule as HeaderFont: the replaced font is disposed.
					groupFont.Dispose();
					groupFont = value;
					Invalidate();
				}
			}
		}

		public bool ShouldSerializeGroupFont()
		{
			// Compared by value, so a different Font instance with the same family, size and style
			// is not serialized.
			return !groupFont.Equals(defaultGroupFont);
		}

		public void ResetGroupFont()
		{
			GroupFont = (Font)defaultGroupFont.Clone();
		}

		[Category("Appearance")]
		public Color GroupBackColor1
		{
			get { return groupBackColor1; }
			set
			{
				if (value != groupBackColor1)
				{
					groupBackColor1 = value;
					Invalidate();
				}
			}
		}

		public bool ShouldSerializeGroupBackColor1()
		{
			return (groupBackColor1 != defaultGroupBackColor1);
		}

		public void ResetGroupBackColor1()
		{
			GroupBackColor1 = defaultGroupBackColor1;
		}

		[Category("Appearance")]
		public Color GroupBackColor2
		{
			get { return groupBackColor2; }
			set
			{
				if (value != groupBackColor2)
				{
					groupBackColor2 = value;
					Invalidate();
				}
			}
		}

		public bool ShouldSerializeGroupBackColor2()
		{
			return (groupBackColor2 != defaultGroupBackColor2);
		}

		public void ResetGroupBackColor2()
		{
			GroupBackColor2 = defaultGroupBackColor2;
		}

		[Category("Appearance")]
		public Color GroupForeColor
		{
			get { return groupForeColor; }
			set
			{
				if (value != groupForeColor)
				{
					groupForeColor = value;
					Invalidate();
				}
			}
		}

		public bool ShouldSerializeGroupForeColor()
		{
			return (groupForeColor != defaultGroupForeColor);
		}

		public void ResetGroupForeColor()
		{
			GroupForeColor = defaultGroupForeColor;
		}

		[DefaultValue(true)]
		[Category("Appearance")]
		public bool IndentGroups
		{
			get { return indentGroups; }
			set
			{
				if (value != indentGroups)
				{
					// When grouping is on, this adds one extra indent level to every node so nodes
					// sit inside their group header.
					indentGroups = value;
					RowDisplayChanged();
					Invalidate();
				}
			}
		}

		[DefaultValue(128)]
		[Category("Appearance")]
		public int DisableAlpha
		{
			get { return disableAlpha; }
			set
			{
				// Clamped to 16..240.
				value = Math.Max(16, Math.Min(240, value));
				if (value != disableAlpha)
				{
					disableAlpha = value;
					Invalidate();
				}
			}
		}


		/// <summary>
		/// InitializeTreeNode is raised once for each node as it is entered into nodeMap;
		/// DisposingTreeNode is raised for each node just before its resources are released.
		/// </summary>
		public event TreeNodeEventHandler InitializeTreeNode;
		public event TreeNodeEventHandler DisposingTreeNode;

		/// <summary>
		/// When set, this replaces the default ordering of groups by SortIndex and then Name;
		/// GroupSortOrder still negates its result.
		/// </summary>
		public event GroupCompareFunction CompareGroups;

		/// <summary>
		/// When set, this replaces the default comparison of cached display strings; the handler
		/// receives the data objects and the sort property name.
		/// </summary>
		public event NodeCompareHandler CompareNodes;

		public event TreeNodeEventHandler SelectedNodeChanged;

		/// <summary>
		/// Raised from UpdateTooltip when the hovered cell changes and its column has ShowInfoTips
		/// set; the handler gets the infotip window to show.
		/// </summary>
		public event TreeNodeInfoTipHandler InfoTipNeeded;

		public event TreeNodeDragEventHandler TreeNodeDragEnter;
		public event TreeNodeDragEventHandler TreeNodeDragLeave;
		public event TreeNodeDragEventHandler TreeNodeDragOver;
		public event TreeNodeDragEventHandler TreeNodeDragDrop;

		/// <summary>
		/// Raised once the pointer has moved at least five pixels from a mouse-down on a node row
		/// while EnableNodeDrag is on.
		/// </summary>
		public event TreeNodeStartDragHandler TreeNodeStartDrag;

		/// <summary>
		/// Returns true only when a handler set Effects to something other than None; OnMouseMove
		/// then starts DoDragDrop with the handler's Data.
		/// </summary>
		private bool RaiseTreeNodeStartDrag(TreeNodeStartDragEventArgs args)
		{
			if (TreeNodeStartDrag != null)
			{
				TreeNodeStartDrag(this, args);
			}

			return args.Effects != DragDropEffects.None;
		}

		/// <summary>
		/// Passes the current selectedNode, which is null after clearing or after removal of the
		/// selected node.
		/// </summary>
		private void RaiseSelectedNodeChanged()
		{
			if (SelectedNodeChanged != null)
			{
				SelectedNodeChanged(this, selectedNode);
			}
		}

		/// <summary>
		/// Enter and Leave are raised from SetDragOverNode with null DragEventArgs; only Over and
		/// Drop carry the real event arguments.
		/// </summary>
		private void RaiseTreeNodeDragEnter(TreeNode node, ValueColumn column,
											DragEventArgs e)
		{
			if (TreeNodeDragEnter != null)
			{
				TreeNodeDragEnter(this, node, column, e);
			}
		}

		private void RaiseTreeNodeDragLeave(TreeNode node, ValueColumn column,
											DragEventArgs e)
		{
			if (TreeNodeDragLeave != null)
			{
				TreeNodeDragLeave(this, node, column, e);
			}
		}

		private void RaiseTreeNodeDragOver(TreeNode node, ValueColumn column,
										   DragEventArgs e)
		{
			if (TreeNodeDragOver != null)
			{
				TreeNodeDragOver(this, node, column, e);
			}
		}

		private void RaiseTreeNodeDragDrop(TreeNode node, ValueColumn column,
										   DragEventArgs e)
		{
			if (TreeNodeDragDrop != null)
			{
				TreeNodeDragDrop(this, node, column, e);
			}
		}

		public ValueEditorControl()
		{
			// All painting happens in OnPaint into an off-screen buffer; Selectable lets the
			// control take focus for keyboard navigation.
			SetStyle(ControlStyles.AllPaintingInWmPaint, true);
			SetStyle(ControlStyles.OptimizedDoubleBuffer, true);
			SetStyle(ControlStyles.Selectable, true);

			BackColor = SystemColors.Window;
			ForeColor = SystemColors.WindowText;

			columns = new ValueColumnCollection(this);

			headers = new HeadersControl(this);
			Controls.Add(headers);
			// The header strip covers the top headerHeight pixels; the content area below it is
			// computed by UpdateContentScroller.
			headers.Bounds = new Rectangle(0, 0, ClientSize.Width, headerHeight);

			contentScroller = new ContentScroller(this);
			// The Scrolled handler maps each new scroll position to the first visible row and
			// repositions edit controls.
			contentScroller.Scrolled += contentScroller_Scrolled;
			// Fills the square between the two scroll bars; UpdateCornerBox shows and sizes it
			// only when both bars are visible.
			cornerBox = new Panel { Visible = false, Parent = this };

			tooltipWindow = new NxTooltipWindow {MaxShowTime = 10000, FadeTime = 25};

			// The infotip starts with the current delay; the InfoTipDelayTime setter updates it
			// later.
			infotipWindow = new NxTooltipWindow
			{
				ShowDelayTime = infoTipDelayTime,
				MaxShowTime = 20000,
				FadeTime = 25
			};
		}

		public ScrollBars AlwaysShowScrollbars
		{
			get { return contentScroller.AlwaysShowScrollbars; }
			set { contentScroller.AlwaysShowScrollbars = value; }
		}

		[Browsable(false)]
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		public Point ScrollPos
		{
			get { return contentScroller.Position; }
			set { contentScroller.Position = value; }
		}

		/// <summary>
		/// Replaces the edited collection: the old source is unhooked before InternalClear so no
		/// change notification from it reaches the control, then the new source is hooked and its
		/// items become root nodes; passing null leaves the editor empty.
		/// </summary>
		public void Edit<T>(IEnumerable<T> nodes)
			where T : IValueNode
		{
			if (dataSource != null)
			{
				var collectionChanged = dataSource as INotifyCollectionChanged;
				if (collectionChanged != null)
				{
					collectionChanged.CollectionChanged -= dataSource_CollectionChanged;
				}

				InternalClear();
			}

			dataSource = nodes;

			if (dataSource != null)
			{
				var collectionChanged = dataSource as INotifyCollectionChanged;
				if (collectionChanged != null)
				{
					collectionChanged.CollectionChanged += dataSource_CollectionChanged;
				}

				// The items are cast because the generic constraint only guarantees each T
				// implements IValueNode.
				UpdateRootNodes(dataSource.Cast<IValueNode>(), null);
			}

			if (autoResizeColumns)
			{
				AdjustColumnWidths(null);
			}

			UpdateContentScroller();
		}

		[Browsable(false)]
		[EditorBrowsable(EditorBrowsableState.Never)]
		public TreeNode SelectedNode
		{
			// The setter goes through InternalSelectNode, which expands ancestors but does not
			// scroll; FocusNode also scrolls and focuses the edit control.
			get { return selectedNode; }

			set
			{
				if (value != selectedNode)
				{
					InternalSelectNode(value);
					Invalidate();
				}
			}
		}

		/// <summary>
		/// Selects the node, scrolls it into view, then gives keyboard focus to its edit control
		/// when it has one.
		/// </summary>
		public void FocusNode(TreeNode treeNode)
		{
			G2Debug.Assert(treeNode != null && treeNode.Owner == this);

			SelectedNode = treeNode;
			EnsureVisible(treeNode);
			if (treeNode.EditControl != null)
			{
				treeNode.EditControl.Focus();
			}
		}

		[Browsable(false)]
		[EditorBrowsable(EditorBrowsableState.Never)]
		public IEnumerable<TreeNode> TreeNodes
		{
			get { return rootNodes; }
		}

		/// <summary>
		/// Used when an edit control gains focus or is clicked; unlike InternalSelectNode it does
		/// not pull focus back to the control, so the edit control keeps it.
		/// </summary>
		private void FollowNodeFocused(TreeNode node)
		{
			G2Debug.Assert(node != null);

			if (selectedNode != node)
			{
				selectedNode = node;
				RaiseSelectedNodeChanged();
				Invalidate();
			}
		}

		/// <summary>
		/// When focus is inside a child edit control it is moved to the control itself; ancestors
		/// are expanded and SelectedNodeChanged is raised even if the node was already selected, as
		/// happens from SelectRow.
		/// </summary>
		private void InternalSelectNode(TreeNode node)
		{
			if (ContainsFocus && !Focused)
			{
				Focus();
			}

			if (node != null)
			{
				node.MakeVisible();
			}

			selectedNode = node;
			RaiseSelectedNodeChanged();
		}

		/// <summary>
		/// Returns null for a data object that has no node in this editor.
		/// </summary>
		public TreeNode FindNode(IValueNode node)
		{
			if (!nodeMap.TryGetValue(node, out var treeNode))
			{
				return null;
			}

			return treeNode;
		}

		/// <summary>
		/// Ancestors and the node's group are expanded inside the updatingTree scope, so
		/// NodeExpanded skips its incremental row edits; visibleRows is then rebuilt once if
		/// anything changed, and finally the vertical scroll moves by the smallest amount that
		/// shows the row.
		/// </summary>
		public void EnsureVisible(TreeNode treeNode)
		{
			var changed = false;
			using (updatingTree.Set())
			{
				if (!treeNode.Visible)
				{
					treeNode.MakeVisible();
					changed = true;
				}

				if (Grouping)
				{
					GroupData group = GetGroup(treeNode);
					if (!group.Expanded)
					{
						group.Expanded = true;
						changed = true;
					}
				}
			}

			if (changed)
			{
				BuildVisibleRows();
			}

			Row row = FindVisibleRowOf(treeNode);
			G2Debug.Assert(row != null);

			// Example: scroll 100, content area height 200, row at Y 280 with height 21: 100 + 200
			// < 301, so the new scroll is 301 - 200 = 101; a row at Y 50 instead scrolls to 50.
			int height = row.IsGroup ? groupHeaderHeight : row.Node.Height;
			Point p = contentScroller.Position;
			if (p.Y > row.Y)
			{
				p.Y = row.Y;
			}
			else if ((p.Y + contentRect.Height) < (row.Y + height))
			{
				p.Y = Math.Max(0, row.Y + height - contentRect.Height);
			}
			if (contentScroller.Position != p)
			{
				contentScroller.Position = p;
			}
		}

		public void EnsureVisible(IValueNode node)
		{
			G2Debug.Assert(node != null);
			// The dictionary indexer throws for a data object that has no node in this editor.
			EnsureVisible(nodeMap[node]);
		}

		internal void OnColumnChanged(ValueColumn column, ValueColumn.ChangeType changeType)
		{
			// Ignored while updatingColumns is set, that is while AdjustColumnWidths is changing
			// widths itself, so its own assignments do not start another adjustment.
			if (!updatingColumns.IsSet)
			{
				switch (changeType)
				{
					default:
						G2Debug.Fail("Unhandled ValueColumn.ChangeType: " + changeType);
						break;

					case ValueColumn.ChangeType.Display:
						headers.Invalidate();
						break;

					// Column content may only change while the editor is empty; the sort is
					// dropped because the sort column may no longer exist.
					case ValueColumn.ChangeType.Content:
						G2Debug.Assert(rootNodes.Count == 0);
						sortByProperty = "";
						sortByColumn = null;
						break;

					// With auto-resize on, the changed column is treated as fixed and the other
					// columns absorb the difference.
					case ValueColumn.ChangeType.Size:
						if (autoResizeColumns)
						{
							AdjustColumnWidths(column);
						}
						ColumnsWidthChanged();
						break;
				}
			}
		}

		/// <summary>
		/// Columns may only be added or removed while the editor is empty; the sort is reset and
		/// the layout refreshed for the new column set.
		/// </summary>
		internal void OnColumnsCollectionChanged()
		{
			G2Debug.Assert(rootNodes.Count == 0);

			sortByProperty = "";
			sortByColumn = null;

			if (autoResizeColumns)
			{
				AdjustColumnWidths(null);
			}
			headers.Invalidate();
			UpdateContentScroller();
		}

		/// <summary>
		/// Mirrors source collection changes onto root nodes; Reset removes every current root and
		/// re-adds every source item, with the old list copied by ToList before rootNodes changes;
		/// Move makes no change to the roots.
		/// </summary>
		private void dataSource_CollectionChanged(object sender,
												  NotifyCollectionChangedEventArgs e)
		{
			switch (e.Action)
			{
				case NotifyCollectionChangedAction.Add:
					UpdateRootNodes(e.NewItems.Cast<IValueNode>(), null);
					break;
				case NotifyCollectionChangedAction.Remove:
					UpdateRootNodes(null, e.OldItems.Cast<IValueNode>());
					break;
				case NotifyCollectionChangedAction.Replace:
					UpdateRootNodes(e.NewItems.Cast<IValueNode>(),
									e.OldItems.Cast<IValueNode>());
					break;
				case NotifyCollectionChangedAction.Reset:
					UpdateRootNodes(dataSource.Cast<IValueNode>(),
									rootNodes.Select(treeNode => treeNode.Data).ToList());
					break;
				case NotifyCollectionChangedAction.Move:
					break;
			}
		}

		/// <summary>
		/// Add initializes only the new children, Remove has nothing new to initialize since
		/// OnRemovingNode already unmapped the removed subtrees, and Replace initializes all
		/// children because each was recreated.
		/// </summary>
		private void OnNodesChanged(TreeNode treeNode,
									ValueNodeChangeType changeType,
									int index, int count)
		{
			switch (changeType)
			{
				default:
					G2Debug.Fail("Unhandled ValueNodeChangeType: " + changeType);
					break;

				case ValueNodeChangeType.Add:
					OnNodesChanged(treeNode.NodesRange(index, count));
					break;

				case ValueNodeChangeType.Remove:
					OnNodesChanged(new TreeNode[0]);
					break;

				case ValueNodeChangeType.Replace:
					OnNodesChanged(treeNode.NodesRange(0, treeNode.Nodes.Count));
					break;
			}
		}

		/// <summary>
		/// Walks the whole subtree: clears the selection if it lies inside, removes each node from
		/// nodeMap and its edit control from visibleControls, raises DisposingTreeNode, then
		/// releases resources; removing the root from its parent or rootNodes is left to the
		/// caller.
		/// </summary>
		private void OnRemovingNode(TreeNode rootNode, ref bool selectedNodeRemoved)
		{
			foreach (TreeNode treeNode in rootNode.SubTree)
			{
				if (selectedNode == treeNode)
				{
					selectedNode = null;
					selectedNodeRemoved = true;
				}
				nodeMap.Remove(treeNode.Data);

				if (treeNode.EditControl != null)
				{
					visibleControls.Remove(treeNode.EditControl);
				}
				RaiseDisposingTreeNode(treeNode);
				treeNode.DisposeResources();
			}
		}

		private void OnNodesChanged(IEnumerable<TreeNode> addedNodes)
		{
			// Runs under updatingTree so the row rebuild in SortInternal keeps the current scroll
			// position instead of resetting it.
			using (updatingTree.Set())
			{
				if (!addedNodes.IsNullOrEmpty())
				{
					InitializeTreeNodes(addedNodes);
				}

				SortInternal();
			}
		}

		/// <summary>
		/// Refresh paints synchronously so headers, content and edit controls show the new widths
		/// together.
		/// </summary>
		private void ColumnsWidthChanged()
		{
			headers.Invalidate();
			UpdateContentScroller();
			MoveEditControlsHorizontally(false);
			Refresh();
		}

		/// <summary>
		/// Makes the visible columns exactly fill the content width; runs under updatingColumns so
		/// the Width assignments below do not re-enter through OnColumnChanged, and when the
		/// minimum widths already fill the area every column is set to its minimum.
		/// </summary>
		private void AdjustColumnWidths(ValueColumn fixColumn)
		{
			using (updatingColumns.Set())
			{
				var width = columns.CalcWidth();
				if (width == contentRect.Width)
				{
					return;
				}

				if (columns.CalcMinWidth() >= contentRect.Width)
				{
					foreach (ValueColumn vc in columns)
					{
						vc.Width = vc.MinWidth;
					}
				}
				else
				{
					// Growing example with no fixed column: content 600, visible widths 100, 200,
					// 100 (total 400), so 200 is spread; column 0 gets 100/400*200 = 50, column 1
					// gets 100, and the last column takes whatever is left, 50, absorbing
					// rounding.
					int initialRemaining = contentRect.Width - width;
					int remaining = initialRemaining;
					var visibleColumns = new List<ValueColumn>(columns.VisibleColumns);
					// IndexOf(null) is -1, so without a fixed column adjustment starts at 0; with
					// one, fixColumn is removed and index then points at the column that followed
					// it, so columns to its right are adjusted first.
					int index = Math.Max(0, visibleColumns.IndexOf(fixColumn));
					visibleColumns.Remove(fixColumn);

					if (initialRemaining > 0)
					{
						while (remaining != 0 && visibleColumns.Count > 0)
						{
							for (int i = index;
								 i < visibleColumns.Count && remaining != 0;
								 i++)
							{
								int increase = remaining;
								if (i < visibleColumns.Count - 1)
								{
									increase = (int)((float)visibleColumns[i].Width /
													 width * initialRemaining);
								}

								visibleColumns[i].Width += increase;
								remaining -= increase;
							}

							// Later passes start at the first column, so columns left of the fixed
							// one get the rest.
							index = 0;
						}
					}
					else
					{
						// Shrinking makes a pass from index, and when index was above 0 one more
						// from the start; each column shrinks proportionally but never below
						// MinWidth, e.g. content 300 with widths 200 and 200 (min 40) gives -50 to
						// each, ending at 150 and 150.
						while (index >= 0 && remaining != 0)
						{
							for (int i = index;
								 i < visibleColumns.Count && remaining != 0;
								 i++)
							{
								int increase = remaining;
								if (i < visibleColumns.Count - 1)
								{
									increase = (int)((float)visibleColumns[i].Width /
													 width * initialRemaining);
								}
								increase = Math.Max(visibleColumns[i].MinWidth -
													visibleColumns[i].Width, increase);

								if (increase != 0)
								{
									visibleColumns[i].Width += increase;
									remaining -= increase;
								}
							}

							index = (index > 0) ? 0 : -1;
						}

						// Any shortfall left is taken from the last visible column backwards, each
						// down to its minimum.
						if (remaining != 0)
						{
							for (int i = visibleColumns.Count - 1;
								 i >= 0 && remaining != 0;
								 i--)
							{
								int increase = Math.Max(visibleColumns[i].MinWidth -
														visibleColumns[i].Width, remaining);
								if (increase != 0)
								{
									visibleColumns[i].Width += increase;
									remaining -= increase;
								}
							}
						}

						// Whatever still remains goes to the fixed column itself.
						if (remaining != 0)
						{
							G2Debug.Assert(fixColumn != null &&
										   ((fixColumn.Width + remaining) >= fixColumn.MinWidth));
							fixColumn.Width += remaining;
						}
					}
				}

				// The width-changed refresh runs only when the total width actually changed.
				if (width != columns.CalcWidth())
				{
					ColumnsWidthChanged();
				}
			}
		}

		private void InvalidateNode(TreeNode node)
		{
			// Skipped while updatingTree is set.
			if (updatingTree)
			{
				return;
			}

			Row row = FindVisibleRowOf(node);

			if (row != null)
			{
				var rect = ClientRectangle;
				rect.X -= contentScroller.Position.X;
				// Converts the row's content offset to client coordinates: below the header, minus
				// the vertical scroll; the rectangle spans all columns.
				rect.Y = headerHeight - contentScroller.Position.Y + row.Y;
				rect.Height = row.IsGroup ? groupHeaderHeight : row.Node.Height;
				rect.Width = columns.CalcWidth();

				if (rect.IntersectsWith(contentRect))
				{
					Invalidate(rect);
				}
			}
		}

		/// <summary>
		/// Updates visibleRows in place; expanding inserts the node's children after its row,
		/// collapsing removes the following rows whose node is under it, which form one run because
		/// descendants are always inserted right after their parent.
		/// </summary>
		private void NodeExpanded(TreeNode root, bool expanded)
		{
			if (updatingTree)
			{
				return;
			}

			var idx = GetVisibleRowIndexOf(root);
			G2Debug.Assert(idx >= 0);

			if (expanded)
			{
				AddVisibleNodeRows(idx + 1, root.Nodes);
			}
			else
			{
				idx++;
				while ((idx < visibleRows.Count) &&
					   visibleRows[idx].IsNode && visibleRows[idx].Node.IsUnder(root))
				{
					visibleRows.RemoveAt(idx);
				}
			}

			FinishExpandChanged();
		}

		/// <summary>
		/// Collapsing removes the run of rows after the group header whose root node belongs to the
		/// group.
		/// </summary>
		private void GroupExpandedInternal(GroupData group, int idx)
		{
			G2Debug.Assert(idx >= 0);

			if (group.Expanded)
			{
				AddVisibleNodeRows(idx + 1, group.Nodes);
			}
			else
			{
				int last = idx + 1;
				while ((last < visibleRows.Count) &&
					   visibleRows[last].IsNode &&
					   group.Nodes.Contains(visibleRows[last].Node.Root))
				{
					last++;
				}
				if (last > (idx + 1))
				{
					visibleRows.RemoveRange(idx + 1, last - (idx + 1));
				}
			}

			FinishExpandChanged();
		}

		private void GroupExpanded(Row row)
		{
			int idx = visibleRows.IndexOf(row);

			var group = row.Group;
			GroupExpandedInternal(group, idx);
		}

		/// <summary>
		/// Callers set group.Expanded first and then call this to bring visibleRows in line with
		/// the flag.
		/// </summary>
		public void GroupExpanded(GroupData group)
		{
			var idx = visibleRows.IndexOf(x => x.Group == group);

			GroupExpandedInternal(group, idx);
		}

		/// <summary>
		/// Recomputes row offsets, minimum column widths and the scroller after rows were added or
		/// removed, then repositions and refreshes the edit controls.
		/// </summary>
		private void FinishExpandChanged()
		{
			CalcContentHeight();
			UpdateColumnWidths();
			UpdateContentScroller();
			if (autoResizeColumns)
			{
				AdjustColumnWidths(null);
				UpdateContentScroller();
			}
			UpdateEditControls(REFRESH);
		}

		protected override void Dispose(bool disposing)
		{
			if (disposing)
			{
				// Unhooks the source so it no longer calls into the disposed control; the subtree
				// list is materialized before disposing node resources.
				var collectionChanged = dataSource as INotifyCollectionChanged;
				if (collectionChanged != null)
				{
					collectionChanged.CollectionChanged -= dataSource_CollectionChanged;
				}
				foreach (TreeNode treeNode in rootNodes.SelectMany(node => node.SubTree).ToList())
				{
					treeNode.DisposeResources();
				}
				DisposableUtil.DisposeAndNull(ref tooltipWindow);
				DisposableUtil.DisposeAndNull(ref infotipWindow);
			}
			base.Dispose(disposing);
		}

		protected override void OnSizeChanged(EventArgs e)
		{
			base.OnSizeChanged(e);

			// UpdateContentScroller runs again after AdjustColumnWidths so the scroller receives
			// the adjusted total column width.
			headers.Size = new Size(ClientSize.Width, headerHeight);
			UpdateContentScroller();

			if (autoResizeColumns)
			{
				AdjustColumnWidths(null);
				UpdateContentScroller();
			}

			UpdateCornerBox();

			UpdateEditControls(REFRESH);
		}


		/// <summary>
		/// Names for the bool argument of UpdateEditControls and MoveEditControlsHorizontally.
		/// </summary>
		private const bool REFRESH = true;
		private const bool DONT_REFRESH = false;


		/// <summary>
		/// Kept untyped so Edit&lt;T&gt; can accept any IEnumerable&lt;T&gt;; a Reset notification
		/// re-reads it.
		/// </summary>
		private IEnumerable dataSource;

		private readonly HeadersControl headers;

		/// <summary>
		/// rootNodes keeps source order; nodeMap holds every node of every subtree keyed by its
		/// data object, so one data object can appear only once in the tree.
		/// </summary>
		readonly List<TreeNode> rootNodes = new List<TreeNode>();
		private readonly Dictionary<IValueNode, TreeNode> nodeMap = new Dictionary<IValueNode, TreeNode>();

		/// <summary>
		/// visibleRows is the flattened display list; firstVisibleRow is the index of the top row
		/// on screen and firstVisibleDelta is zero or the negative pixel offset of that row's top.
		/// </summary>
		readonly List<Row> visibleRows = new List<Row>();
		int firstVisibleRow;
		int firstVisibleDelta;

		private readonly ContentScroller contentScroller;
		/// <summary>
		/// Last position seen by the Scrolled handler; starting at (-1, -1) makes the first event
		/// count as a vertical scroll.
		/// </summary>
		Point startPos = new Point(-1, -1);
		/// <summary>
		/// Content area below the header and inside any scroll bars, as returned by
		/// contentScroller.Update.
		/// </summary>
		Rectangle contentRect = Rectangle.Empty;
		private int contentHeight;

		/// <summary>
		/// Edit controls placed by the last UpdateEditControls pass; the next pass hides those no
		/// longer in view.
		/// </summary>
		readonly ConcurrentSet<Control> visibleControls = new ConcurrentSet<Control>();

		/// <summary>
		/// Groups in order of first appearance; sorting happens in BuildVisibleRows.
		/// </summary>
		readonly List<GroupData> groupData = new List<GroupData>();

		private TreeNode selectedNode;

		readonly Panel cornerBox;

		/// <summary>
		/// updatingTree suppresses incremental row edits, node invalidation and the scroll reset in
		/// RowDisplayChanged while set; updatingColumns suppresses OnColumnChanged; locker
		/// serializes UpdateEditControls.
		/// </summary>
		readonly ScopeFlag updatingTree = new ScopeFlag();
		readonly ScopeFlag updatingColumns = new ScopeFlag();
		readonly object locker = new object();

		NxTooltipWindow tooltipWindow;
		NxTooltipWindow infotipWindow;

		TreeNode dragOverNode;
		ValueColumn dragOverColumn;

		/// <summary>
		/// Result of the last mouse hit test; MouseOverNode and MouseOverColumn read it.
		/// </summary>
		HitTestInfo hitInfo = new HitTestInfo(Point.Empty);

		/// <summary>
		/// Cell currently covered by the tooltip; UpdateTooltip changes the tooltip only when the
		/// hovered cell differs, and PaintTooltip receives a copy.
		/// </summary>
		TooltipInfo tooltipInfo;

		Point dragPos = Point.Empty;
		TreeNode draggedNode;

		string editedProperty = "Value";
		string sortByProperty = "";
		SortOrder sortOrder = SortOrder.Ascending;
		string groupByProperty = "";
		SortOrder groupSortOrder = SortOrder.Ascending;

		int infoTipDelayTime = 2000;

		/// <summary>
		/// Paint-time state set in OnPaint and PreparePaint and read by the Paint helpers; cellRect
		/// is the rectangle of the cell or group row being painted and paintedRow the row being
		/// painted.
		/// </summary>
		Rectangle clipRect;
		Rectangle cellRect;
		Row paintedRow;
		SolidBrush backBrush;
		SolidBrush selectionBackBrush;
		SolidBrush selectionForeBrush;
		SolidBrush selectionDisabledForeBrush;
		SolidBrush groupTextBrush;
		SolidBrush expandBoxBrush;
		Pen expandBoxPen;
		Pen expandBoxFramePen;
		Pen gridPen;
		Pen bevelPenLight;
		Pen bevelPenDark;
		SolidBrush nodeBackBrush;
		SolidBrush nodeTextBrush;
		SolidBrush indentBrush;
		StringFormat textFormat;

		/// <summary>
		/// One line of visibleRows, either a node or a group header; Y comes from
		/// CalcContentHeight, while ExpandRect and ContentRectangles are filled during painting
		/// relative to the cell, so hit testing and tooltips only know rows that have been painted.
		/// </summary>
		private class Row : IEquatable<Row>
		{
			public TreeNode Node;
			public GroupData Group;
			public int Y;
			public Rectangle ExpandRect = Rectangle.Empty;
			public readonly Dictionary<ValueColumn, Rectangle> ContentRectangles =
				new Dictionary<ValueColumn, Rectangle>();
			public readonly Dictionary<ValueColumn, bool> TooltipNeeded =
				new Dictionary<ValueColumn, bool>();

			public Row(TreeNode node)
			{
				Node = node;
				Group = null;
			}

			public Row(GroupData group)
			{
				Group = group;
				Node = null;
			}

			public bool IsNode
			{
				get { return Node != null; }
			}

			public bool IsGroup
			{
				get { return Group != null; }
			}

			/// <summary>
			/// Value equality on node and group lets visibleRows.Contains(new Row(node)) in
			/// AddVisibleNodeRows find an existing row.
			/// </summary>
			public bool Equals(Row other)
			{
				return other != null &&
					   Node == other.Node &&
					   Group == other.Group;
			}
		}

		enum HitTestArea
		{
			Nothing,
			Row,
			ExpandBox
		}

		/// <summary>
		/// The parameterless form used in OnDragOver yields area Nothing with no row or column.
		/// </summary>
		struct HitTestInfo
		{
			public readonly Point Location;
			public readonly HitTestArea Area;
			public readonly Row Row;
			public readonly ValueColumn Column;

			public HitTestInfo(Point location)
				: this(location, HitTestArea.Nothing)
			{
			}

			public HitTestInfo(Point location, HitTestArea area)
			{
				Location = location;
				Area = area;
				Row = null;
				Column = null;
			}

			public HitTestInfo(Point location, HitTestArea area, Row row, ValueColumn column)
			{
				Location = location;
				Area = area;
				Row = row;
				Column = column;
			}
		}

		/// <summary>
		/// Header strip child; Idle tracks hover and sizer, ResizingColumn follows the mouse with
		/// capture held, ClickingColumn shows a pressed header until capture is released.
		/// </summary>
		private sealed class HeadersControl : Control
		{
			enum State
			{
				Idle,
				ResizingColumn,
				ClickingColumn
			}

			readonly ValueEditorControl owner;

			private State state;

			ValueColumn hoverColumn;
			ValueColumn focusColumn;

			/// <summary>
			/// Pixels on either side of a column's right edge that count as its sizer; for an edge
			/// at x = 100, x from 97 to 103 resizes that column.
			/// </summary>
			const int SIZER_WIDTH = 3;
			bool overSizer;
			int oldColumnWidth;

			private Point dragPos = Point.Empty;
			private Rectangle columnRect;

			public HeadersControl(ValueEditorControl owner)
			{
				SetStyle(ControlStyles.AllPaintingInWmPaint, true);
				SetStyle(ControlStyles.OptimizedDoubleBuffer, true);
				SetStyle(ControlStyles.Selectable, false);
				SetStyle(ControlStyles.ResizeRedraw, true);
				TabStop = false;

				this.owner = owner;
			}

			/// <summary>
			/// Walks visible columns from the left edge shifted by the horizontal scroll; returns
			/// null past the last column.
			/// </summary>
			public ValueColumn GetColumnFromX(int px)
			{
				var x = -owner.ScrollPos.X;
				foreach (ValueColumn vc in owner.Columns.VisibleColumns)
				{
					if (px >= x && px < x + vc.Width)
					{
						return vc;
					}
					x += vc.Width;
				}
				return null;
			}

			/// <summary>
			/// Returns a full-height header rectangle, empty for a null or hidden column.
			/// </summary>
			public Rectangle GetColumnRect(ValueColumn column)
			{
				if (column == null || !column.Visible)
				{
					return Rectangle.Empty;
				}

				Rectangle r = ClientRectangle;
				r.X -= owner.ScrollPos.X;

				foreach (ValueColumn vc in owner.Columns.VisibleColumns)
				{
					r.Width = vc.Width;
					if (vc == column)
					{
						return r;
					}
					r.X = r.Right;
				}

				G2Debug.Fail("Unknown Column");
				return r;
			}

			protected override void OnMouseDown(MouseEventArgs e)
			{
				// The header strip is not selectable, so a click moves focus to the owner.
				if (!owner.Focused)
				{
					owner.Focus();
				}

				if (state == State.Idle && e.Button == MouseButtons.Left)
				{
					if (overSizer)
					{
						StartResizingColumn(e);
					}
					else if (hoverColumn != null)
					{
						StartClickingColumn(e);
					}
				}
				base.OnMouseDown(e);
			}

			protected override void OnMouseUp(MouseEventArgs e)
			{
				// Only a resize ends on button release here; a column click is completed in
				// OnMouseCaptureChanged when capture is released.
				var state = this.state;
				if (state == State.ResizingColumn)
				{
					if (e.Button == MouseButtons.Left)
					{
						EndState();
					}
				}

				base.OnMouseUp(e);
			}

			protected override void OnMouseCaptureChanged(EventArgs e)
			{
				// Any loss of capture ends the current state, and for a click that applies the
				// sort change.
				if (state != State.Idle && !Capture)
				{
					EndState();
				}

				base.OnMouseCaptureChanged(e);
			}

			protected override void OnMouseMove(MouseEventArgs e)
			{
				switch (state)
				{
					case State.Idle:
						HitTest(e.Location);
						break;
					case State.ResizingColumn:
						DoResizeColumn(e);
						break;
					case State.ClickingColumn:
						DoClickingColumn(e);
						break;
				}

				base.OnMouseMove(e);
			}

			protected override void OnMouseLeave(EventArgs e)
			{
				if (hoverColumn != null)
				{
					Invalidate();
				}

				overSizer = false;
				hoverColumn = null;
				Cursor = Cursors.Arrow;
				base.OnMouseLeave(e);
			}

			protected override void OnPaint(PaintEventArgs e)
			{
				Graphics g = e.Graphics;
				var columnRect = ClientRectangle;
				columnRect.X -= owner.ScrollPos.X;

				using (var po = new PaintObjects(this))
				{
					foreach (ValueColumn vc in owner.Columns.VisibleColumns)
					{
						if (columnRect.Left >= ClientRectangle.Right)
						{
							break;
						}

						columnRect.Width = vc.Width;

						if (columnRect.Right >= ClientRectangle.Left &&
							columnRect.IntersectsWith(e.ClipRectangle))
						{
							PaintHeader(vc, g, columnRect, po);
						}

						columnRect.X += columnRect.Width;
					}

					// The filler beyond the last column is 4 pixels wider than the remaining
					// space, so its right frame line falls outside the control.
					if (columnRect.X < ClientRectangle.Right)
					{
						columnRect.Width = (ClientRectangle.Right - columnRect.X) + 4;
						PaintHeaderBackground(null, g, columnRect, po);
					}
				}
			}

			/// <summary>
			/// Pressed beats hover beats normal; frame lines go on top, bottom and right, and only
			/// the first column draws a left line because each right line serves as the next
			/// column's left edge.
			/// </summary>
			private void PaintHeaderBackground(ValueColumn column, Graphics g,
											   Rectangle r, PaintObjects po)
			{
				if (state == State.ClickingColumn && column == focusColumn && column != null)
				{
					g.FillRectangle(po.ClickBackBrush, r);
				}
				else if (column != null && column == hoverColumn)
				{
					g.FillRectangle(po.HoverBackBrush, r);
				}
				else
				{
					g.FillRectangle(po.BackBrush, r);
				}

				Rectangle rect = r;
				rect.Width--;
				rect.Height--;

				g.DrawLine(po.FramePen, rect.Left, rect.Top, rect.Right - 1, rect.Top);
				g.DrawLine(po.FramePen, rect.Left, rect.Bottom, rect.Right - 1, rect.Bottom);
				g.DrawLine(po.FramePen, rect.Right, rect.Top, rect.Right, rect.Bottom);

				if (column != null && column == owner.Columns.VisibleColumns.FirstOrDefault())
				{
					g.DrawLine(po.FramePen, rect.Left, rect.Top + 1, rect.Left, rect.Bottom - 1);
				}
			}

			private void PaintHeader(ValueColumn column, Graphics g,
									 Rectangle r, PaintObjects po)
			{
				PaintHeaderBackground(column, g, r, po);

				// Text keeps 4 pixels of horizontal and 1 of vertical padding; the sort indicator
				// space is taken from the right even when the indicator itself does not fit.
				r.Inflate(-4, -1);
				if (r.Width <= 0 || r.Height <= 0)
				{
					return;
				}

				if (owner.SortByColumn == column && owner.SortOrder != SortOrder.None)
				{
					int x = owner.SortIndicatorSize;
					if (r.Width >= x)
					{
						Rectangle sir = r;
						sir.X = sir.Right - x;
						sir.Width = x;
						DrawSortIndicator(g, sir, po);
					}
					r.Width -= x;
				}

				if ((r.Width > 0) && (column.Text.Length > 0))
				{
					switch (column.Alignment)
					{
						case ColumnAlignment.Left:
							po.TextFormat.Alignment = StringAlignment.Near;
							break;
						case ColumnAlignment.Center:
							po.TextFormat.Alignment = StringAlignment.Center;
							break;
						case ColumnAlignment.Right:
							po.TextFormat.Alignment = StringAlignment.Far;
							break;
					}

					// The pressed header's text moves one pixel down and right.
					if (state == State.ClickingColumn &&
						column != null && column == focusColumn)
					{
						r.X += 1;
						r.Y += 1;
						r.Width -= 1;
						r.Height -= 1;
					}

					g.DrawString(column.Text, owner.HeaderFont,
								 po.TextBrush, r, po.TextFormat);
				}
			}

			/// <summary>
			/// The triangle's height is half its width, centred vertically; with size 9, h = (9 +
			/// 1) / 2 = 5, and in a 23-pixel area it moves down (23 - 5) / 2 = 9; ascending points
			/// up and descending down, filled with antialiasing off and then restored.
			/// </summary>
			private void DrawSortIndicator(Graphics g, Rectangle r, PaintObjects po)
			{
				int h = (r.Width + 1) / 2;
				if (r.Height != h)
				{
					r.Y += (r.Height - h) / 2;
					r.Height = h;
				}

				float mx = (r.Left + r.Right) * 0.5f;

				var points = new PointF[3];
				if (owner.SortOrder == SortOrder.Ascending)
				{
					points[0] = new PointF(r.Right + 1, r.Bottom);
					points[1] = new PointF(r.Left, r.Bottom);
					points[2] = new PointF(mx + 1, r.Top - 1);
				}
				else
				{
					points[0] = new PointF(r.Left, r.Top);
					points[1] = new PointF(mx, r.Bottom);
					points[2] = new PointF(r.Right, r.Top);
				}

				using (var path = new GraphicsPath())
				{
					SmoothingMode oldSmoothing = g.SmoothingMode;
					g.SmoothingMode = SmoothingMode.None;

					path.AddPolygon(points);
					g.FillPath(po.SortIndicatorBrush, path);

					g.SmoothingMode = oldSmoothing;
				}
			}

			/// <summary>
			/// The sizer test comes before the body test, so the first three pixels of a column
			/// count as the previous column's sizer; the header repaints only when the hover column
			/// changes and the cursor changes only when the sizer state does.
			/// </summary>
			private void HitTest(Point p)
			{
				var prevHoverColumn = hoverColumn;
				var prevOverSizer = overSizer;

				hoverColumn = null;
				overSizer = false;

				if (p.Y >= 0 && p.Y < Height)
				{
					var x = -owner.ScrollPos.X;
					foreach (ValueColumn vc in owner.Columns.VisibleColumns)
					{
						var rx = x + vc.Width;
						if (p.X >= rx - SIZER_WIDTH && p.X <= rx + SIZER_WIDTH)
						{
							hoverColumn = vc;
							overSizer = true;
							break;
						}
						if (p.X >= x && p.X < x + vc.Width)
						{
							hoverColumn = vc;
							break;
						}
						x = rx;
					}
				}

				if (hoverColumn != prevHoverColumn)
				{
					Invalidate();
				}

				if (overSizer != prevOverSizer)
				{
					Cursor = overSizer ? Cursors.VSplit : Cursors.Arrow;
				}
			}

			private void StartDragState(Point p, State newState)
			{
				this.state = newState;
				dragPos = p;
				Capture = true;
			}

			private void EndState()
			{
				// EndClickingColumn runs before focusColumn is cleared because it reads it.
				var state = this.state;

				if (state == State.ClickingColumn)
				{
					EndClickingColumn();
				}

				focusColumn = null;
				this.state = State.Idle;
				Capture = false;

				Invalidate();
			}

			private void StartResizingColumn(MouseEventArgs e)
			{
				focusColumn = hoverColumn;
				oldColumnWidth = focusColumn.Width;
				StartDragState(e.Location, State.ResizingColumn);
			}

			/// <summary>
			/// New width is the starting width plus horizontal mouse travel, clamped to
			/// MinWidth..2000; from 120 dragged from x 300 to 260 gives 80.
			/// </summary>
			private void DoResizeColumn(MouseEventArgs e)
			{
				var newColumnWidth = Math.Min(2000,
											  Math.Max(focusColumn.MinWidth,
													   oldColumnWidth + e.X - dragPos.X));
				if (newColumnWidth != focusColumn.Width)
				{
					focusColumn.Width = newColumnWidth;
				}
			}

			private void StartClickingColumn(MouseEventArgs e)
			{
				// The edited property's column cannot be clicked for sorting.
				if (owner.EditedProperty != hoverColumn.PropertyName)
				{
					StartDragState(e.Location, State.ClickingColumn);

					focusColumn = hoverColumn;
					columnRect = GetColumnRect(focusColumn);
					Invalidate();
				}
			}

			private void DoClickingColumn(MouseEventArgs e)
			{
				var prev = focusColumn;
				// Moving outside the pressed header clears focusColumn, so releasing there changes
				// nothing; hoverColumn still holds the pressed column because HitTest only runs
				// while Idle.
				focusColumn = columnRect.Contains(e.Location) ? hoverColumn : null;

				if (prev != focusColumn)
				{
					Invalidate();
				}
			}

			/// <summary>
			/// Repeated clicks on the sort column cycle Ascending, Descending, None, Ascending;
			/// clicking another column sorts by it, and the SortByProperty setter resets the order
			/// to Ascending.
			/// </summary>
			private void EndClickingColumn()
			{
				if (focusColumn != null)
				{
					if (owner.SortByColumn == focusColumn)
					{
						switch (owner.SortOrder)
						{
							case SortOrder.Ascending:
								owner.SortOrder = SortOrder.Descending;
								break;
							case SortOrder.Descending:
								owner.SortOrder = SortOrder.None;
								break;
							default:
								owner.SortOrder = SortOrder.Ascending;
								break;
						}
					}
					else
					{
						owner.SortByProperty = focusColumn.PropertyName;
					}
				}
			}

			/// <summary>
			/// Per-paint drawing objects: solid brushes when HeaderBackColor2 is Transparent,
			/// otherwise vertical gradients where pressed reverses the gradient and hover blends
			/// 20% towards Highlight; Dispose suppresses finalization, so the finalizer's
			/// G2Debug.Fail call only runs for an undisposed instance.
			/// </summary>
			private sealed class PaintObjects : IDisposable
			{
				public readonly Brush BackBrush;
				public readonly Brush ClickBackBrush;
				public readonly Brush HoverBackBrush;
				public readonly Brush SortIndicatorBrush;
				public readonly Brush TextBrush;
				public readonly StringFormat TextFormat;
				public readonly Pen FramePen;

				public PaintObjects(HeadersControl control)
				{
					ValueEditorControl owner = control.owner;
					Rectangle r = control.ClientRectangle;

					if (owner.HeaderBackColor2 == Color.Transparent)
					{
						var color = owner.HeaderBackColor1;
						BackBrush = new SolidBrush(color);
						ClickBackBrush = new SolidBrush(NxColors.ColorLerp(color, Color.Black,
																		   0.15f));
						HoverBackBrush = new SolidBrush(NxColors.ColorLerp(color,
																		   SystemColors.Highlight,
																		   0.2f));
					}
					else
					{
						BackBrush = new LinearGradientBrush(r, owner.HeaderBackColor1,
															owner.HeaderBackColor2,
															LinearGradientMode.Vertical);
						ClickBackBrush = new LinearGradientBrush(r, owner.HeaderBackColor2,
																 owner.HeaderBackColor1,
																 LinearGradientMode.Vertical);
						HoverBackBrush = new LinearGradientBrush(r, NxColors.ColorLerp(owner.
																					   HeaderBackColor1,
																					   SystemColors.
																					   Highlight,
																					   0.2f),
																 NxColors.ColorLerp(owner.HeaderBackColor2,
																					SystemColors.
																					Highlight,
																					0.2f),
																 LinearGradientMode.Vertical);
					}
					TextBrush = new SolidBrush(owner.HeaderForeColor);
					SortIndicatorBrush = new SolidBrush(owner.SortIndicatorColor);
					FramePen = new Pen(owner.HeaderFrameColor);
					TextFormat = new StringFormat(StringFormatFlags.NoWrap)
					{
						LineAlignment = StringAlignment.Center,
						Alignment = StringAlignment.Near,
						Trimming = StringTrimming.EllipsisCharacter
					};
				}

				public void Dispose()
				{
					Dispose(true);
					GC.SuppressFinalize(this);
				}

				~PaintObjects()
				{
					G2Debug.Fail(
						"ValueEditorControl.HeadersControl.PaintObjects object wasn't disposed");
				}

				private void Dispose(bool disposing)
				{
					if (disposing)
					{
						BackBrush.Dispose();
						ClickBackBrush.Dispose();
						HoverBackBrush.Dispose();
						SortIndicatorBrush.Dispose();
						TextBrush.Dispose();
						TextFormat.Dispose();
						FramePen.Dispose();
					}
				}
			}
		}

		/// <summary>
		/// One group of root nodes sharing a GroupByProperty string value; SortIndex is the
		/// smallest CategorySortOrder among its roots and Expanded starts true.
		/// </summary>
		public class GroupData
		{
			public string Name;
			public int SortIndex;
			public List<TreeNode> Nodes;
			public bool Expanded;

			/// <summary>
			/// Name of an int property read by reflection from root data objects to order groups.
			/// </summary>
			public static readonly string CATEGORY_SORT_ORDER_FIELD_NAME =
				"CategorySortOrder";

			public GroupData(string name, int sortIndex)
			{
				Name = name;
				Nodes = new List<TreeNode>();
				Expanded = true;
				SortIndex = sortIndex;
			}
		}

		/// <summary>
		/// Wraps one IValueNode: the constructors build child TreeNodes recursively and subscribe
		/// to NodesChanged so the tree follows structure changes, and values caches one display
		/// string per column.
		/// </summary>
		public sealed class TreeNode
		{
			readonly List<TreeNode> nodes = new List<TreeNode>();
			private Dictionary<ValueColumn, string> values;
			private bool expanded = true;
			private bool enabled = true;
			private readonly ReadOnlyCollection<TreeNode> nodesCollection;
			private System.Windows.Forms.Control editControl;
			private int height;
			private Color backColor = Color.Empty;
			private Color foreColor = Color.Empty;
			private Font font;

			public ValueEditorControl Owner { get; private set; }
			public IValueNode Data { get; private set; }

			public TreeNode Parent { get; private set; }
			public TreeNode Root
			{
				get
				{
					TreeNode node = this;
					while (node.Parent != null)
					{
						node = node.Parent;
					}
					return node;
				}
			}

			/// <summary>
			/// The old control has focus moved to the owner if needed, is unhooked and unparented
			/// but not disposed; the new one starts hidden and undocked, parented to the owner, and
			/// the row grows to its MinimumSize height plus a grid pixel, e.g. 24 becomes 25.
			/// </summary>
			public System.Windows.Forms.Control EditControl
			{
				get { return editControl; }
				set
				{
					if (editControl != null)
					{
						if (editControl.ContainsFocus)
						{
							Owner.Focus();
						}
						editControl.MouseDown -= editControl_MouseDown;
						editControl.Enter -= editControl_Enter;
						editControl.Parent = null;
					}

					editControl = value;

					if (editControl != null)
					{
						editControl.Visible = false;
						editControl.Dock = DockStyle.None;
						editControl.Parent = Owner;
						if (editControl.MinimumSize.Height > height)
						{
							height = editControl.MinimumSize.Height +
									 (Owner.ShowGrid ? 1 : 0);
						}
						editControl.MouseDown += editControl_MouseDown;
						editControl.Enter += editControl_Enter;
					}
				}
			}

			/// <summary>
			/// Root constructor at Level 0; children are built before values are read, and the
			/// subscription comes last.
			/// </summary>
			internal TreeNode(ValueEditorControl owner, IValueNode data)
			{
				Owner = owner;
				Data = data;
				Parent = null;
				Level = 0;
				nodesCollection = new ReadOnlyCollection<TreeNode>(nodes);
				height = owner.defaultNodeHeight;
				AddChildNodes();
				ReadValues();
				data.NodesChanged += data_NodesChanged;
			}

			private TreeNode(TreeNode parent, IValueNode data)
				: this(parent, data, parent.nodes.Count)
			{
			}

			/// <summary>
			/// Inserting into the parent's list is what attaches the node, so callers can discard
			/// the result of new.
			/// </summary>
			private TreeNode(TreeNode parent, IValueNode data, int index)
			{
				Owner = parent.Owner;
				Data = data;
				Parent = parent;
				Level = parent.Level + 1;
				parent.nodes.Insert(index, this);
				nodesCollection = new ReadOnlyCollection<TreeNode>(nodes);
				height = Owner.defaultNodeHeight;
				AddChildNodes();
				ReadValues();
				data.NodesChanged += data_NodesChanged;
			}

			/// <summary>
			/// The edit control is detached through the setter before disposal, and a custom font
			/// is disposed, so fonts given to a node belong to it.
			/// </summary>
			internal void DisposeResources()
			{
				Data.NodesChanged -= data_NodesChanged;

				if (editControl != null)
				{
					var control = editControl;
					EditControl = null;
					DisposableUtil.DisposeAndNull(ref control);
				}

				DisposableUtil.DisposeAndNull(ref font);
			}

			/// <summary>
			/// Order matters: the child list is updated first, then values are re-read, then the
			/// owner re-initializes new nodes and rebuilds rows, and only then is a removed
			/// selection reported; Replace rebuilds every child.
			/// </summary>
			private void data_NodesChanged(IValueNode sender,
										   ValueNodeChangeType changeType,
										   int index, int count)
			{
				if (Owner != null)
				{
					var selectedNodeRemoved = false;

					switch (changeType)
					{
						default:
							G2Debug.Fail("Unhandled ValueNodeChangeType: " + changeType);
							break;

						case ValueNodeChangeType.Add:
							CreateNewNodes(index, count);
							break;

						case ValueNodeChangeType.Remove:
							RemoveNodes(index, count, out selectedNodeRemoved);
							break;

						case ValueNodeChangeType.Replace:
							RemoveNodes(0, nodes.Count, out selectedNodeRemoved);
							CreateNewNodes(0, sender.Nodes.Count());
							break;
					}

					ReadValuesRecursive();
					Owner.OnNodesChanged(this, changeType, index, count);
					if (selectedNodeRemoved)
					{
						Owner.RaiseSelectedNodeChanged();
					}
				}
			}

			/// <summary>
			/// Re-reads this node and its direct children only, not deeper descendants.
			/// </summary>
			private void ReadValuesRecursive()
			{
				ReadValues();
				foreach (TreeNode treeNode in nodes)
				{
					treeNode.ReadValues();
				}
			}

			/// <summary>
			/// index refers to positions in Data.Nodes, and each new node is inserted at the same
			/// position in nodes.
			/// </summary>
			private void CreateNewNodes(int index, int count)
			{
				var n = new List<IValueNode>(Data.Nodes);
				for (int i = 0; i < count; i++)
				{
					new TreeNode(this, n[index + i], index + i);
				}
			}

			/// <summary>
			/// The owner cleans up each removed subtree before the range is removed from the list.
			/// </summary>
			private void RemoveNodes(int index, int count, out bool selectedNodeRemoved)
			{
				selectedNodeRemoved = false;
				for (int i = 0; i < count; i++)
				{
					Owner.OnRemovingNode(nodes[index + i], ref selectedNodeRemoved);
				}
				nodes.RemoveRange(index, count);
			}

			/// <summary>
			/// Focusing or clicking a node's edit control scrolls its row into view and selects it
			/// without taking the focus away.
			/// </summary>
			private void editControl_Enter(object sender, EventArgs e)
			{
				SelectNode();
			}

			private void editControl_MouseDown(object sender, MouseEventArgs e)
			{
				SelectNode();
			}

			private void SelectNode()
			{
				Owner.EnsureVisible(this);
				Owner.FollowNodeFocused(this);
			}

			public bool Expanded
			{
				get { return expanded; }
				set
				{
					// NotifyNodeExpanded updates rows only when this node is itself visible.
					if (expanded != value)
					{
						expanded = value;
						NotifyNodeExpanded(expanded);
					}
				}
			}

			/// <summary>
			/// Sets the flag on the whole subtree without notifications, then sends one
			/// notification; AddVisibleNodeRows skips rows already present.
			/// </summary>
			public void FullExpand()
			{
				InternalFullSetExpanded(true);
				NotifyNodeExpanded(true);
			}

			public void UpdateValues()
			{
				ReadValues();
			}

			private void InternalFullSetExpanded(bool value)
			{
				expanded = value;
				foreach (TreeNode children in nodes)
				{
					children.InternalFullSetExpanded(value);
				}
			}

			public void FullCollapse()
			{
				InternalFullSetExpanded(false);
				NotifyNodeExpanded(false);
			}

			public int Level { get; private set; }

			/// <summary>
			/// Pre-order and lazy: this node, then each child's subtree; callers that change the
			/// tree while enumerating copy it first.
			/// </summary>
			public IEnumerable<TreeNode> SubTree
			{
				get
				{
					yield return this;
					foreach (TreeNode treeNode in nodes.SelectMany(node => node.SubTree))
					{
						yield return treeNode;
					}
				}
			}

			public ReadOnlyCollection<TreeNode> Nodes
			{
				get { return nodesCollection; }
			}

			public bool Enabled
			{
				get { return enabled; }
				set
				{
					if (enabled != value)
					{
						enabled = value;
						Invalidate();
					}
				}
			}

			/// <summary>
			/// True when every ancestor is expanded; a collapsed group is not considered.
			/// </summary>
			public bool Visible
			{
				get
				{
					for (TreeNode node = Parent; node != null; node = node.Parent)
					{
						if (!node.expanded)
						{
							return false;
						}
					}

					return true;
				}
			}

			/// <summary>
			/// Expands ancestors from the nearest upwards; each setter may update visible rows.
			/// </summary>
			public void MakeVisible()
			{
				for (TreeNode node = Parent; node != null; node = node.Parent)
				{
					node.Expanded = true;
				}
			}

			private void AddChildNodes()
			{
				foreach (IValueNode data in Data.Nodes)
				{
					new TreeNode(this, data);
				}
			}

			/// <summary>
			/// For every column, hidden ones included, reads the property named by the column by
			/// reflection: a missing or unreadable property gives an empty string, null gives
			/// "(null)", otherwise the TypeConverter's string form, with ToString as the fallback.
			/// </summary>
			private void ReadValues()
			{
				values = new Dictionary<ValueColumn, string>();
				Type nodeType = Data.GetType();
				foreach (ValueColumn vc in Owner.Columns)
				{
					values.Add(vc, "");
					var pi = nodeType.GetProperty(vc.PropertyName);
					if (pi != null && pi.CanRead)
					{
						var val = pi.GetValue(Data, null);
						if (val == null)
						{
							values[vc] = "(null)";
						}
						else
						{
							var converter = TypeDescriptor.GetConverter(val);
							if (converter != null && converter.CanConvertTo(typeof(string)))
							{
								values[vc] = (string)converter.ConvertTo(val,
																		 typeof(string));
							}
							else
							{
								values[vc] = val.ToString();
							}
						}
					}
				}
			}

			internal string GetValue(ValueColumn col)
			{
				return values[col];
			}

			public Color BackColor
			{
				get
				{
					if (!backColor.IsEmpty)
					{
						return backColor;
					}
					return Owner.BackColor;
				}
				set
				{
					// Setting the owner's colour or Transparent stores Empty, so the node follows
					// the owner again and CustomBackColor stays false.
					if ((value == Owner.BackColor) || value == Color.Transparent)
					{
						value = Color.Empty;
					}
					if (backColor != value)
					{
						backColor = value;
						Invalidate();
					}
				}
			}

			public bool CustomBackColor
			{
				get
				{
					return !backColor.IsEmpty;
				}
			}

			public Color ForeColor
			{
				get
				{
					if (!foreColor.IsEmpty)
					{
						return foreColor;
					}
					return Owner.ForeColor;
				}
				set
				{
					// Same rule as BackColor: the owner's colour or Transparent means no custom
					// foreground.
					if ((value == Owner.ForeColor) || value == Color.Transparent)
					{
						value = Color.Empty;
					}
					if (foreColor != value)
					{
						foreColor = value;
						Invalidate();
					}
				}
			}

			public bool CustomForeColor
			{
				get
				{
					return !foreColor.IsEmpty;
				}
			}

			public Font Font
			{
				// A null field inherits the owner's font; assigning the owner's font clears the
				// custom one, and a replaced custom font is disposed.
				get { return font ?? Owner.Font; }
				set
				{
					if (value == Owner.Font)
					{
						value = null;
					}
					if (font != value)
					{
						DisposableUtil.DisposeAndNull(ref font);
						font = value;
						Invalidate();
					}
				}
			}

			public int Height
			{
				get { return height; }
				set
				{
					// Clamped to 4..500 and then raised to fit the edit control plus a grid pixel:
					// 10 with a 20-pixel control and grid gives 21; rows pick this up at the next
					// CalcContentHeight.
					height = Math.Max(4, Math.Min(500, value));
					if (editControl != null)
					{
						var ceh = editControl.MinimumSize.Height + (Owner.ShowGrid ? 1 : 0);
						height = Math.Max(height, ceh);
					}
				}
			}

			/// <summary>
			/// Strict ancestor test; a node is not under itself.
			/// </summary>
			public bool IsUnder(TreeNode parentNode)
			{
				for (TreeNode node = Parent; node != null; node = node.Parent)
				{
					if (node == parentNode)
					{
						return true;
					}
				}

				return false;
			}

			/// <summary>
			/// Lazy, so it reads nodes when the owner enumerates it, after the structure update.
			/// </summary>
			internal IEnumerable<TreeNode> NodesRange(int index, int count)
			{
				for (int i = 0; i < count; i++)
				{
					yield return nodes[index + i];
				}
			}

			private void Invalidate()
			{
				// Hidden nodes have no row to repaint.
				if (Visible)
				{
					Owner.InvalidateNode(this);
				}
			}

			private void NotifyNodeExpanded(bool newExpanded)
			{
				if (Visible)
				{
					Owner.NodeExpanded(this, newExpanded);
				}
			}
		}

		struct TooltipInfo
		{
			public Row Row;
			public ValueColumn Column;
		}

		#region Columns

		[DesignerSerializationVisibility(DesignerSerializationVisibility.Content)]
		public ValueColumnCollection Columns
		{
			get { return columns; }
		}

		/// <summary>
		/// Produces the header followed by one "|name,width" entry per column with a property name,
		/// for example header|Name,120|Value,200.
		/// </summary>
		public string SaveColumnSettings()
		{
			var sb = new StringBuilder(COLUM_SETTINGS_HEADER);
			foreach (ValueColumn column in columns)
			{
				if (!string.IsNullOrEmpty(column.PropertyName))
				{
					sb.AppendFormat("|{0},{1}", column.PropertyName, column.Width);
				}
			}
			return sb.ToString();
		}

		/// <summary>
		/// Strings with another header or no entries are ignored, as are malformed entries, unknown
		/// columns and non-numeric widths; widths are set silently and one Size notification
		/// follows.
		/// </summary>
		public void LoadColumnSettings(string settings)
		{
			bool changed = false;
			var parts = settings.Split('|');
			if (parts.Length <= 1 || parts[0] != COLUM_SETTINGS_HEADER)
			{
				return;
			}

			for (int i = 1; i < parts.Length; i++)
			{
				string[] data = parts[i].Split(',');
				if (data.Length == 2)
				{
					ValueColumn column = columns.Find(data[0]);
					int width;
					if (column != null && Int32.TryParse(data[1], out width) &&
						column.Width != width)
					{
						column.SetWidthSilent(width);
						changed = true;
					}
				}
			}

			if (changed)
			{
				// A null column means auto-resize runs with no fixed column.
				OnColumnChanged(null, ValueColumn.ChangeType.Size);
			}
		}

		private const string COLUM_SETTINGS_HEADER = "ValueColumnSettings.V1";

		ValueColumn sortByColumn;
		private readonly ValueColumnCollection columns;
		/// <summary>
		/// When on, AdjustColumnWidths runs after layout changes so columns exactly fill the
		/// content width.
		/// </summary>
		private bool autoResizeColumns;
		private bool enableNodeDrag;

		[DefaultValue(false)]
		public bool AutoResizeColumns
		{
			get { return autoResizeColumns; }
			set
			{
				if (value != autoResizeColumns)
				{
					autoResizeColumns = value;
					if (autoResizeColumns)
					{
						AdjustColumnWidths(null);
					}
				}
			}
		}

		/// <summary>
		/// Names the column that hosts edit controls; it is expected to change only while the
		/// editor is empty.
		/// </summary>
		[DefaultValue("Value")]
		public string EditedProperty
		{
			get { return editedProperty; }
			set
			{
				if (editedProperty != value)
				{
					G2Debug.Assert(rootNodes.Count == 0);
					editedProperty = value;
				}
			}
		}

		[DefaultValue("")]
		public string SortByProperty
		{
			get { return sortByProperty; }
			set
			{
				if (sortByProperty != value)
				{
					sortByProperty = value;
					sortOrder = SortOrder.Ascending;
					// Any new sort property restarts at Ascending; an empty name clears the sort
					// column.
					sortByColumn = sortByProperty.Length > 0 ?
										columns[sortByProperty] : null;
					SortInternal();
				}
			}
		}

		[DefaultValue(typeof(SortOrder), "Ascending")]
		public SortOrder SortOrder
		{
			get { return sortOrder; }
			set
			{
				if (sortOrder != value)
				{
					// None leaves siblings in data order because AddVisibleNodeRows sorts only for
					// other values.
					sortOrder = value;
					SortInternal();
				}
			}
		}

		[DefaultValue("")]
		public string GroupByProperty
		{
			get { return groupByProperty; }
			set
			{
				if (groupByProperty != value)
				{
					groupByProperty = value;
					// An empty name turns grouping off; BuildVisibleRows then ignores groupData.
					Regroup();
				}
			}
		}

		[DefaultValue(typeof(SortOrder), "Ascending")]
		public SortOrder GroupSortOrder
		{
			get { return groupSortOrder; }
			set
			{
				if (groupSortOrder != value)
				{
					groupSortOrder = value;
					if (groupByProperty != "")
					{
						Regroup();
					}
				}
			}
		}

		[DefaultValue(2000)]
		public int InfoTipDelayTime
		{
			get { return infoTipDelayTime; }
			set
			{
				// Negative delays become 0.
				infoTipDelayTime = Math.Max(0, value);
				infotipWindow.ShowDelayTime = infoTipDelayTime;
			}
		}

		[DefaultValue(false)]
		public bool EnableNodeDrag
		{
			get { return enableNodeDrag; }
			set { enableNodeDrag = value; }
		}

		[Browsable(false)]
		[EditorBrowsable(EditorBrowsableState.Never)]
		public ValueColumn SortByColumn
		{
			get { return sortByColumn; }
		}

		[Browsable(false)]
		[EditorBrowsable(EditorBrowsableState.Never)]
		public TreeNode MouseOverNode
		{
			// Null over a group header, over empty space, over the indent, and after the mouse
			// leaves.
			get
			{
				if (hitInfo.Row == null || !hitInfo.Row.IsNode)
				{
					return null;
				}
				return hitInfo.Row.Node;
			}
		}

		[Browsable(false)]
		[EditorBrowsable(EditorBrowsableState.Never)]
		public ValueColumn MouseOverColumn
		{
			get
			{
				if (hitInfo.Row == null || !hitInfo.Row.IsNode)
				{
					return null;
				}
				return hitInfo.Column;
			}
		}

		private bool Grouping
		{
			get { return !string.IsNullOrEmpty(groupByProperty); }
		}

		/// <summary>
		/// Walks rows from firstVisibleRow exactly as painting does; the expand box is tested first
		/// using its stored offset, a group row counts anywhere, and a node row yields a column
		/// only right of its indentation.
		/// </summary>
		private HitTestArea HitTest(Point p, ref HitTestInfo info)
		{
			info = new HitTestInfo(p);
			if (visibleRows.Count == 0)
			{
				return info.Area;
			}

			int groupIndent = (Grouping && indentGroups) ? 1 : 0;
			Rectangle r = contentRect;
			r.X -= contentScroller.Position.X;
			r.Y += firstVisibleDelta;

			int idx = firstVisibleRow;
			while (idx < visibleRows.Count && r.Top < contentRect.Bottom)
			{
				Row row = visibleRows[idx++];
				r.Height = row.IsGroup ? groupHeaderHeight : row.Node.Height;
				if (r.Contains(p))
				{
					Rectangle expandRect = row.ExpandRect;
					if (!expandRect.IsEmpty)
					{
						expandRect.Offset(r.Left, r.Top);
						if (expandRect.Contains(p))
						{
							info = new HitTestInfo(p, HitTestArea.ExpandBox, row, null);
							break;
						}
					}

					if (row.IsGroup)
					{
						info = new HitTestInfo(p, HitTestArea.Row, row, null);
						break;
					}

					// Example: level 2 with grouping and indentGroups at 16 pixels gives 48, so
					// points up to 48 pixels from the row start hit nothing.
					int indent = indentWidth * (row.Node.Level + groupIndent);
					if (p.X <= r.Left + indent)
					{
						break;
					}

					ValueColumn column = headers.GetColumnFromX(p.X);
					if (column == null)
					{
						break;
					}

					info = new HitTestInfo(p, HitTestArea.Row, row, column);
					break;
				}

				r.Y += r.Height;
			}

			return info.Area;
		}

		private void UpdateMouseCursor()
		{
			if (hitInfo.Area == HitTestArea.ExpandBox)
			{
				Cursor = Cursors.Hand;
			}
			else
			{
				Cursor = Cursors.Arrow;
			}
		}

		/// <summary>
		/// A left click on a node row selects it and, with node drag on, records a drag candidate;
		/// a click on an expand box toggles it.
		/// </summary>
		protected override void OnMouseDown(MouseEventArgs e)
		{
			if (!Focused)
			{
				Focus();
			}

			if (e.Button == MouseButtons.Left)
			{
				HitTest(e.Location, ref hitInfo);
				switch (hitInfo.Area)
				{
					case HitTestArea.Row:
						SelectRow(hitInfo.Row);
						if (enableNodeDrag)
						{
							DragNode(hitInfo.Row, e.Location);
						}
						break;
					case HitTestArea.ExpandBox:
						SwitchRowExpandState(hitInfo.Row);
						break;
				}
			}

			base.OnMouseDown(e);
		}

		private void DragNode(Row row, Point p)
		{
			if (row != null && row.IsNode)
			{
				draggedNode = row.Node;
				dragPos = p;
			}
		}

		protected override void OnMouseUp(MouseEventArgs e)
		{
			if (e.Button == MouseButtons.Left)
			{
				draggedNode = null;
			}

			base.OnMouseUp(e);
		}

		protected override void OnMouseCaptureChanged(EventArgs e)
		{
			base.OnMouseCaptureChanged(e);
		}

		protected override void OnMouseMove(MouseEventArgs e)
		{
			if (draggedNode != null)
			{
				int dx = e.X - dragPos.X;
				int dy = e.Y - dragPos.Y;
				// Dragging starts after five pixels of movement, compared as squared distance: dx
				// 3, dy 4 gives 25.
				if (dx * dx + dy * dy >= 25)
				{
					var args = new TreeNodeStartDragEventArgs(draggedNode);
					if (RaiseTreeNodeStartDrag(args))
					{
						DoDragDrop(args.Data, args.Effects);
					}

					// After DoDragDrop returns the candidate is dropped and a synthetic move at
					// the cursor refreshes hover, cursor and tooltip, taking the else branch.
					draggedNode = null;
					Point p = PointToClient(System.Windows.Forms.Cursor.Position);
					OnMouseMove(new MouseEventArgs(MouseButtons.None, 0, p.X, p.Y, 0));
				}
			}
			else
			{
				HitTest(e.Location, ref hitInfo);
				UpdateMouseCursor();
				UpdateTooltip();
			}

			base.OnMouseMove(e);
		}

		protected override void OnMouseLeave(EventArgs e)
		{
			hitInfo = new HitTestInfo(Point.Empty);
			UpdateTooltip();
			Cursor = Cursors.Arrow;
			base.OnMouseLeave(e);
		}

		protected override void OnMouseWheel(MouseEventArgs e)
		{
			if (contentScroller.VScrollBarVisible)
			{
				Point p = contentScroller.Position;
				// Scrolls by half the wheel delta, so a 120 notch moves 60 pixels, never above the
				// top.
				p.Y = Math.Max(0, p.Y - e.Delta / 2);
				contentScroller.Position = p;
			}

			base.OnMouseWheel(e);
		}

		/// <summary>
		/// When node or column changes, Leave is raised for the old target before Enter for the new
		/// one.
		/// </summary>
		private void SetDragOverNode(TreeNode node, ValueColumn column)
		{
			if (dragOverNode != node || dragOverColumn != column)
			{
				if (dragOverNode != null)
				{
					RaiseTreeNodeDragLeave(dragOverNode, dragOverColumn, null);
				}

				dragOverNode = node;
				dragOverColumn = column;

				if (dragOverNode != null)
				{
					G2Debug.Assert(column != null);
					RaiseTreeNodeDragEnter(dragOverNode, dragOverColumn, null);
				}
			}
		}

		protected override void OnDragLeave(EventArgs e)
		{
			SetDragOverNode(null, null);
			base.OnDragLeave(e);
		}

		protected override void OnDragOver(DragEventArgs drgevent)
		{
			// The effect starts as None, and a TreeNodeDragOver handler may set another; only node
			// rows with a column are targets, other areas clear the target and raise the base
			// DragOver.
			drgevent.Effect = DragDropEffects.None;

			var info = new HitTestInfo();
			Point p = PointToClient(new Point(drgevent.X, drgevent.Y));
			if (HitTest(p, ref info) == HitTestArea.Row && info.Row.IsNode)
			{
				SetDragOverNode(info.Row.Node, info.Column);
				RaiseTreeNodeDragOver(info.Row.Node, info.Column, drgevent);
				return;
			}

			SetDragOverNode(null, null);
			base.OnDragOver(drgevent);
		}

		protected override void OnDragDrop(DragEventArgs drgevent)
		{
			// With a current target the drop goes to TreeNodeDragDrop and the target is cleared;
			// otherwise the base DragDrop runs.
			if (dragOverNode != null)
			{
				RaiseTreeNodeDragDrop(dragOverNode, dragOverColumn, drgevent);
				dragOverNode = null;
				dragOverColumn = null;
				return;
			}

			base.OnDragDrop(drgevent);
		}

		protected override bool IsInputKey(Keys keyData)
		{
			if (base.IsInputKey(keyData))
			{
				return true;
			}
			// Modifiers are masked off, so Shift plus a listed key is also an input key.
			Keys key = keyData & Keys.KeyCode;
			return (Array.IndexOf(USED_KEYS, key) >= 0);
		}

		/// <summary>
		/// KeyData includes modifiers, so only unmodified keys are handled; with nothing selected
		/// FindVisibleRowOf(null) matches the first group header when grouping, or is null
		/// otherwise, and either way Down selects the first node row.
		/// </summary>
		protected override void OnKeyDown(KeyEventArgs e)
		{
			if (rootNodes.Count > 0)
			{
				switch (e.KeyData)
				{
					case Keys.Down:
						SelectRow(NextNodeRow(FindVisibleRowOf(selectedNode)));
						e.Handled = true;
						break;
					case Keys.Up:
						SelectRow(PreviousNodeRow(FindVisibleRowOf(selectedNode)));
						e.Handled = true;
						break;
					case Keys.Home:
						SelectRow(NextNodeRow(null));
						e.Handled = true;
						break;
					case Keys.End:
						SelectRow(LastNodeRow());
						e.Handled = true;
						break;
					case Keys.Add:
					case Keys.Oemplus:
						if (selectedNode != null)
						{
							selectedNode.Expanded = true;
						}
						e.Handled = true;
						break;
					case Keys.Subtract:
					case Keys.OemMinus:
						if (selectedNode != null)
						{
							selectedNode.Expanded = false;
						}
						e.Handled = true;
						break;
				}
			}
			if (!e.Handled)
			{
				base.OnKeyDown(e);
			}
		}

		/// <summary>
		/// Skips group headers; returns null past the last row, and a null row starts from the
		/// first row.
		/// </summary>
		private Row NextNodeRow(Row row)
		{
			int idx = (row != null) ? visibleRows.IndexOf(row) + 1 : 0;

			while (idx < visibleRows.Count && visibleRows[idx].IsGroup)
			{
				idx++;
			}

			if (idx >= visibleRows.Count)
			{
				return null;
			}

			return visibleRows[idx];
		}

		/// <summary>
		/// Skips group headers backwards; a null row starts at index 0, so it yields the first row
		/// when that is a node.
		/// </summary>
		private Row PreviousNodeRow(Row row)
		{
			int idx = (row != null) ? visibleRows.IndexOf(row) - 1 : 0;

			while (idx >= 0 && visibleRows[idx].IsGroup)
			{
				idx--;
			}

			if (idx < 0)
			{
				return null;
			}

			return visibleRows[idx];
		}

		private Row LastNodeRow()
		{
			int idx = visibleRows.Count - 1;

			while (idx >= 0 && visibleRows[idx].IsGroup)
			{
				idx--;
			}

			if (idx < 0)
			{
				return null;
			}

			return visibleRows[idx];
		}

		/// <summary>
		/// Null and group rows are ignored.
		/// </summary>
		private void SelectRow(Row row)
		{
			if (row != null && row.IsNode)
			{
				InternalSelectNode(row.Node);
				EnsureVisible(row.Node);
				Invalidate();
			}
		}

		/// <summary>
		/// Nodes update their rows through the Expanded setter, groups need GroupExpanded; a
		/// selection hidden by the collapse is cleared.
		/// </summary>
		private void SwitchRowExpandState(Row row)
		{
			if (row.IsNode)
			{
				row.Node.Expanded = !row.Node.Expanded;
			}
			else
			{
				row.Group.Expanded = !row.Group.Expanded;
				GroupExpanded(row);
			}

			if (selectedNode != null && FindVisibleRowOf(selectedNode) == null)
			{
				SelectedNode = null;
			}
		}

		/// <summary>
		/// Built from the column's header x plus the text offset stored at paint time, and the
		/// row's Y below the header; the width is the measured text width, not the cell width.
		/// </summary>
		private Rectangle GetCellRect(Row row, ValueColumn col)
		{
			Rectangle cr = Rectangle.Empty;
			if (row != null && col != null && row.ContentRectangles.ContainsKey(col))
			{
				cr = headers.GetColumnRect(col);
				Rectangle r = row.ContentRectangles[col];

				cr.X += r.X;
				cr.Y = contentRect.Y - contentScroller.Position.Y + row.Y;
				cr.Height = row.Node.Height;
				cr.Width = r.Width;
			}
			return cr;
		}

		/// <summary>
		/// Acts only when the hovered cell changes; a tooltip shows when the text was truncated or
		/// its rectangle reaches outside the content area, widened 2 pixels on each side, and the
		/// infotip is hidden and requested again.
		/// </summary>
		private void UpdateTooltip()
		{
			Row row = null;
			ValueColumn col = null;
			if (hitInfo.Area == HitTestArea.Row && hitInfo.Row.IsNode && hitInfo.Column != null)
			{
				row = hitInfo.Row;
				col = hitInfo.Column;
			}

			if (row != tooltipInfo.Row || col != tooltipInfo.Column)
			{
				tooltipInfo.Row = row;
				tooltipInfo.Column = col;

				Rectangle cr = GetCellRect(row, col);

				if (row == null || !row.ContentRectangles.ContainsKey(col))
				{
					tooltipWindow.Hide(true);
				}
				else if (row.TooltipNeeded.ContainsKey(col) || !contentRect.Contains(cr))
				{
					Rectangle r = cr;
					r.Inflate(2, 0);
					tooltipWindow.Show(RectangleToScreen(r), PaintTooltip, tooltipInfo);
				}
				else
				{
					tooltipWindow.Hide(true);
				}

				infotipWindow.Hide(true);
				if (row != null && row.ContentRectangles.ContainsKey(col) &&
					col.ShowInfoTips && InfoTipNeeded != null)
				{
					var args = new TreeNodeInfoTipArgs
					{
						Node = row.Node,
						Column = col,
						CellScreenRectangle = RectangleToScreen(cr),
						TooltipWindow = infotipWindow
					};

					InfoTipNeeded(this, args);
				}
			}
		}

		protected override void OnPaint(PaintEventArgs e)
		{
			// Order: create drawing objects, fill the background, draw rows, let Paint handlers
			// draw on top, then dispose the objects.
			Graphics g = e.Graphics;

			clipRect = e.ClipRectangle;
			PreparePaint(g);

			g.FillRectangle(backBrush, ClientRectangle);
			OnPaintContent(g);
			base.OnPaint(e);

			FinalizePaint(g);
		}

		/// <summary>
		/// Rows start at firstVisibleRow shifted by firstVisibleDelta; with 21-pixel rows scrolled
		/// by 30, row 1 starts 9 pixels above the content top.
		/// </summary>
		private void OnPaintContent(Graphics g)
		{
			if (visibleRows.Count == 0 || !contentRect.IntersectsWith(clipRect))
			{
				return;
			}

			Rectangle r = contentRect;
			r.X -= contentScroller.Position.X;
			r.Width = columns.CalcWidth();
			r.Y += firstVisibleDelta;

			int row;
			for (row = firstVisibleRow;
				 r.Y < contentRect.Bottom && row < visibleRows.Count;
				 row++)
			{
				paintedRow = visibleRows[row];

				r.Height = paintedRow.IsNode ? paintedRow.Node.Height : groupHeaderHeight;
				if (r.IntersectsWith(clipRect))
				{
					// Cleared before painting because PaintCellContent uses Add, which throws on a
					// duplicate key; rows outside the clip keep their previous rectangles.
					paintedRow.ContentRectangles.Clear();
					paintedRow.TooltipNeeded.Clear();

					if (paintedRow.IsNode)
					{
						PaintNode(g, r, paintedRow.Node);
					}
					else
					{
						PaintGroup(g, r, paintedRow.Group);
					}
				}

				r.Y += r.Height;
			}
		}

		/// <summary>
		/// Colour precedence per cell: node custom colour, then column custom colour, then the
		/// control's colour; the shared brushes get a new Color for each cell.
		/// </summary>
		private void PaintNode(Graphics g, Rectangle r, TreeNode treeNode)
		{
			bool firstCell = true;

			Color bkColor = treeNode.CustomBackColor ? treeNode.BackColor : BackColor;
			Color textColor = treeNode.CustomForeColor ? treeNode.ForeColor : ForeColor;

			foreach (ValueColumn vc in columns.VisibleColumns)
			{
				nodeBackBrush.Color = (!treeNode.CustomBackColor && vc.CustomBackColor) ?
										vc.BackColor : bkColor;
				nodeTextBrush.Color = (!treeNode.CustomForeColor && vc.CustomForeColor) ?
										vc.ForeColor : textColor;

				r.Width = vc.Width;
				cellRect = r;
				if (firstCell)
				{
					PaintFirstCell(g, r, treeNode, vc);
					firstCell = false;
				}
				else
				{
					PaintCell(g, r, treeNode, vc);
				}
				r.X += r.Width;
			}
		}

		private void PaintFirstCell(Graphics g, Rectangle r, TreeNode treeNode, ValueColumn column)
		{
			int indentLevel = treeNode.Level + ((Grouping && indentGroups) ? 1 : 0);

			// check if there is place for the first cell content (apart from indent)
			if ((indentLevel > 0) && (r.Width > minCellWidth))
			{
				// Example: level 3 at 16 pixels in an 80-pixel column with minCellWidth 40 gives
				// min(48, 40) = 40, leaving 40 for content; columns of 40 or less get no indent at
				// all.
				int indentWidth = Math.Min(indentLevel * this.indentWidth, r.Width - minCellWidth);

				Rectangle indent = r;
				indent.Width = indentWidth;
				PaintIndent(g, indent, column);

				r.X += indentWidth;
				r.Width -= indentWidth;
			}

			PaintCellBackground(g, r, treeNode, column);

			if (treeNode.Nodes.Count > 0)
			{
				r = PaintExpandBox(g, r, treeNode.Expanded);
			}

			PaintCellContent(g, r, treeNode, column);
		}

		private void PaintIndent(Graphics g, Rectangle r, ValueColumn column)
		{
			g.FillRectangle(indentBrush, r);
			if (showGrid && !column.DrawBevel)
			{
				g.DrawLine(gridPen, r.Right - 1, r.Top, r.Right - 1, r.Bottom - 1);
			}
		}

		/// <summary>
		/// Cells in the control's back colour are not filled since OnPaint already filled the
		/// background; bevel lines are derived from the cell's background, light on left and top
		/// and dark on bottom and right, while grid lines go only on the bottom and right so
		/// neighbours share them.
		/// </summary>
		private void PaintCellBackground(Graphics g, Rectangle r,
										 TreeNode treeNode, ValueColumn column)
		{
			SolidBrush background = nodeBackBrush;
			if (selectedNode == treeNode)
			{
				g.FillRectangle(selectionBackBrush, r);
				background = selectionBackBrush;
			}
			else if (nodeBackBrush.Color != BackColor)
			{
				g.FillRectangle(nodeBackBrush, r);
			}

			if (column.DrawBevel)
			{
				// Shrinking by one puts the Right and Bottom lines on the cell's last pixels.
				r.Width--;
				r.Height--;

				bevelPenLight.Color = ControlPaint.Light(background.Color, 1.0f);
				bevelPenDark.Color = ControlPaint.Dark(background.Color, 0.25f);
				g.DrawLine(bevelPenLight, r.Left, r.Bottom - 1, r.Left, r.Top);
				g.DrawLine(bevelPenLight, r.Left + 1, r.Top, r.Right - 1, r.Top);
				g.DrawLine(bevelPenDark, r.Left, r.Bottom, r.Right, r.Bottom);
				g.DrawLine(bevelPenDark, r.Right, r.Bottom - 1, r.Right, r.Top);
			}
			else if (showGrid)
			{
				r.Width--;
				r.Height--;
				g.DrawLine(gridPen, r.Left, r.Bottom, r.Right, r.Bottom);
				g.DrawLine(gridPen, r.Right, r.Top, r.Right, r.Bottom);
			}
		}

		/// <summary>
		/// The local contentRect is the text area relative to cellRect; disabled text gets
		/// disableAlpha on the shared brush, which PaintNode resets for the next cell.
		/// </summary>
		private void PaintCellContent(Graphics g, Rectangle r, TreeNode treeNode,
									  ValueColumn column)
		{
			Rectangle contentRect = r;
			contentRect.Offset(-cellRect.X, -cellRect.Y);

			if (column.DrawBevel)
			{
				r.Inflate(-1, -1);
				contentRect.Inflate(-1, 0);
			}
			else if (showGrid)
			{
				r.Width--;
				r.Height--;
			}

			Brush textBrush;
			bool enabled = treeNode.Enabled || column.AlwaysEnabled;
			if (selectedNode == treeNode)
			{
				textBrush = enabled ? selectionForeBrush : selectionDisabledForeBrush;
			}
			else
			{
				if (!enabled)
				{
					nodeTextBrush.Color = Color.FromArgb(disableAlpha,
														 nodeTextBrush.Color);
				}
				textBrush = nodeTextBrush;
			}

			switch (column.Alignment)
			{
				case ColumnAlignment.Left:
					textFormat.Alignment = StringAlignment.Near;
					break;
				case ColumnAlignment.Center:
					textFormat.Alignment = StringAlignment.Center;
					break;
				case ColumnAlignment.Right:
					textFormat.Alignment = StringAlignment.Far;
					break;
			}

			string value = treeNode.GetValue(column);
			int tw =
				Size.Ceiling(
					GraphicsUtil.SafeMeasureString(g, value, treeNode.Font)).Width;
			// Text wider than its area marks a tooltip and switches to left alignment so its start
			// stays visible before the ellipsis.
			if (tw > r.Width)
			{
				paintedRow.TooltipNeeded.Add(column, true);
				textFormat.Alignment = StringAlignment.Near;
			}
			// The stored width is the measured text width, which may exceed the cell;
			// UpdateTooltip compares it with the content area.
			contentRect.Width = tw;
			paintedRow.ContentRectangles.Add(column, contentRect);
			g.DrawString(value, treeNode.Font, textBrush, r, textFormat);
		}

		private void PaintCell(Graphics g, Rectangle r, TreeNode treeNode,
							   ValueColumn column)
		{
			PaintCellBackground(g, r, treeNode, column);
			PaintCellContent(g, r, treeNode, column);
		}

		/// <summary>
		/// A group header spans the whole client width regardless of columns and horizontal scroll;
		/// its gradient brush is created and disposed per row.
		/// </summary>
		private void PaintGroup(Graphics g, Rectangle r, GroupData groupData)
		{
			r.X = ClientRectangle.Left;
			r.Width = ClientRectangle.Width;

			Brush backBrush;
			if (groupBackColor2 == Color.Transparent)
			{
				backBrush = new SolidBrush(groupBackColor1);
			}
			else
			{
				backBrush = new LinearGradientBrush(r, groupBackColor1, groupBackColor2,
													LinearGradientMode.Vertical);
			}

			using (backBrush)
			{
				g.FillRectangle(backBrush, r);

				cellRect = r;
				r = PaintExpandBox(g, r, groupData.Expanded);
				textFormat.Alignment = StringAlignment.Near;
				g.DrawString(groupData.Name, groupFont, groupTextBrush, r, textFormat);
			}
		}

		/// <summary>
		/// The box sits 3 pixels from the left, vertically centred: a 21-pixel row with size 9
		/// moves it down 6; its offset from cellRect is stored for hit testing, and the content
		/// moves right by 6 + size, 15 pixels for size 9.
		/// </summary>
		private Rectangle PaintExpandBox(Graphics g, Rectangle r, bool expanded)
		{
			Rectangle box = r;
			box.X += 3;
			box.Width = expandBoxSize;
			box.Y += (box.Height - expandBoxSize) / 2;
			box.Height = expandBoxSize;

			Rectangle loc = box;
			loc.Offset(-cellRect.Left, -cellRect.Top);
			paintedRow.ExpandRect = loc;

			// Half the box size, 4 for size 9, places the minus bar and the plus bar through the
			// middle.
			int pad = expandBoxSize / 2;

			Rectangle rect = box;
			rect.Width--;
			rect.Height--;
			g.FillRectangle(expandBoxBrush, box);
			g.DrawRectangle(expandBoxFramePen, rect);
			g.DrawLine(expandBoxPen, rect.Left + 2, rect.Top + pad, rect.Right - 2, rect.Top + pad);
			if (!expanded)
			{
				g.DrawLine(expandBoxPen, rect.Left + pad, rect.Top + 2, rect.Left + pad, rect.Bottom - 2);
			}

			r.X += 6 + expandBoxSize;
			r.Width -= 6 + expandBoxSize;
			return r;
		}

		/// <summary>
		/// Every object created here must be disposed in FinalizePaint.
		/// </summary>
		protected virtual void PreparePaint(Graphics graphics)
		{
			backBrush = new SolidBrush(BackColor);
			selectionBackBrush = new SolidBrush(selectionBackColor);
			selectionForeBrush = new SolidBrush(selectionForeColor);
			selectionDisabledForeBrush = new SolidBrush(Color.FromArgb(disableAlpha, selectionForeColor));
			groupTextBrush = new SolidBrush(groupForeColor);
			expandBoxBrush = new SolidBrush(expandBoxBackColor);
			expandBoxPen = new Pen(expandBoxForeColor);
			expandBoxFramePen = new Pen(expandBoxFrameColor);
			gridPen = new Pen(gridColor);
			bevelPenLight = new Pen(Color.FromArgb(bevelStrength, Color.White));
			bevelPenDark = new Pen(Color.FromArgb(bevelStrength, Color.Black));
			indentBrush = new SolidBrush(indentColor);
			textFormat = new StringFormat(StringFormatFlags.NoWrap);
			textFormat.LineAlignment = StringAlignment.Center;
			textFormat.Alignment = StringAlignment.Near;
			textFormat.Trimming = StringTrimming.EllipsisCharacter;

			nodeBackBrush = new SolidBrush(BackColor);
			nodeTextBrush = new SolidBrush(ForeColor);
		}

		protected virtual void FinalizePaint(Graphics graphics)
		{
			backBrush.Dispose();
			selectionBackBrush.Dispose();
			selectionForeBrush.Dispose();
			selectionDisabledForeBrush.Dispose();
			groupTextBrush.Dispose();
			expandBoxBrush.Dispose();
			expandBoxPen.Dispose();
			expandBoxFramePen.Dispose();
			gridPen.Dispose();
			bevelPenLight.Dispose();
			bevelPenDark.Dispose();
			indentBrush.Dispose();
			textFormat.Dispose();
			nodeBackBrush.Dispose();
			nodeTextBrush.Dispose();
		}

		/// <summary>
		/// Draws the full cell text on white with a grey frame; the insets mirror PaintCellContent
		/// so the text lines up with the cell text.
		/// </summary>
		private void PaintTooltip(Graphics g, Rectangle bounds, object data)
		{
			var oi = (TooltipInfo)data;

			g.FillRectangle(Brushes.White, bounds);
			Rectangle rect = bounds;
			rect.Width--;
			rect.Height--;
			g.DrawRectangle(Pens.DimGray, rect);

			bounds.Inflate(-2, 0);
			if (oi.Column.DrawBevel)
			{
				bounds.Inflate(0, -1);
				bounds.Offset(0, -1);
			}
			else if (showGrid)
			{
				bounds.Height--;
			}

			using (var sf = new StringFormat(StringFormatFlags.NoWrap))
			{
				sf.LineAlignment = StringAlignment.Center;
				sf.Alignment = StringAlignment.Near;
				g.DrawString(oi.Row.Node.GetValue(oi.Column), oi.Row.Node.Font,
							 Brushes.Black, bounds, sf);
			}
		}

		/// <summary>
		/// Walks rows from the first visible one like painting, placing each on-screen node's edit
		/// control in the edited column and numbering TabIndex in display order; previously placed
		/// controls now off screen are hidden, with focus pulled back first when inside them.
		/// </summary>
		private void UpdateEditControls(bool refresh)
		{
			lock (locker)
			{
				if (rootNodes.Count == 0 || EditedColumn == null)
				{
					return;
				}

				var newEditControls = new Set<Control>();

				Rectangle r = EditColumnRect;
				r.Y += firstVisibleDelta;

				int idx = firstVisibleRow;
				int tab = 0;
				while (r.Top < contentRect.Bottom && idx < visibleRows.Count)
				{
					var row = visibleRows[idx++];

					if (row.IsGroup)
					{
						r.Height = groupHeaderHeight;
					}
					else
					{
						r.Height = row.Node.Height;

						Control c = row.Node.EditControl;
						if (c != null)
						{
							Rectangle ctrlRect = r;
							if (showGrid)
							{
								ctrlRect.Width--;
								ctrlRect.Height--;
							}

							ControlUtil.SetWindowPos(c, ctrlRect.Location, ctrlRect.Size);
							// Without refresh a hidden control stays hidden here; the Scrolled
							// handler shows it after the repaint.
							if (refresh)
							{
								if (!c.Visible)
								{
									c.Visible = true;
								}
								else
								{
									c.Refresh();
								}
							}
							c.TabIndex = tab;
							tab++;

							newEditControls.Add(c);
							// Removing it leaves only out-of-view controls in visibleControls for
							// the hide loop.
							visibleControls.Remove(c);
						}
					}

					r.Y += r.Height;
				}

				foreach (Control c in visibleControls)
				{
					if (c.ContainsFocus)
					{
						Focus();
					}
					c.Visible = false;
				}
				visibleControls.Clear();
				visibleControls.AddRange(newEditControls);
			}
		}

		/// <summary>
		/// Adjusts only X and width of placed controls after a horizontal scroll or a column width
		/// change, keeping Y and height.
		/// </summary>
		private void MoveEditControlsHorizontally(bool refresh)
		{
			if (EditedColumn == null || rootNodes.Count == 0)
			{
				return;
			}

			Rectangle r = EditColumnRect;
			if (showGrid)
			{
				r.Width--;
			}

			foreach (Control c in visibleControls)
			{
				Rectangle bounds = c.Bounds;
				if (bounds.Left != r.Left || bounds.Width != r.Width)
				{
					bounds.X = r.X;
					bounds.Width = r.Width;
					ControlUtil.SetWindowPos(c, bounds.Location, bounds.Size);
					if (refresh)
					{
						c.Refresh();
					}
				}
			}
		}

		/// <summary>
		/// Null when no column matches editedProperty.
		/// </summary>
		private ValueColumn EditedColumn
		{
			get
			{
				if (!string.IsNullOrEmpty(editedProperty))
				{
					return columns.Find(editedProperty);
				}

				return null;
			}
		}

		/// <summary>
		/// Example: visible columns of 100 and 150 before the edited column with horizontal scroll
		/// 30 give X = -30 + 250 = 220.
		/// </summary>
		private Rectangle EditColumnRect
		{
			get
			{
				ValueColumn column = this.EditedColumn;
				Rectangle r = new Rectangle(-contentScroller.Position.X, headerHeight,
											0, contentRect.Height);
				foreach (ValueColumn vc in columns)
				{
					if (vc == column)
					{
						r.Width = vc.Width;
						break;
					}
					if (vc.Visible)
					{
						r.X += vc.Width;
					}
				}

				return r;
			}
		}

		/// <summary>
		/// The content area is the client area below the header; the small steps are one default
		/// row vertically and a tenth of the content width horizontally, 50 for 500.
		/// </summary>
		private void UpdateContentScroller()
		{
			Rectangle r = ClientRectangle;
			r.Y += headerHeight;
			r.Height -= headerHeight;
			contentRect = contentScroller.Update(r, new Size(columns.CalcWidth(), contentHeight));

			contentScroller.VerticalSmallChange = defaultNodeHeight;
			contentScroller.HorizontalSmallChange = contentRect.Width / 10;

			UpdateCornerBox();
			Invalidate();
		}

		/// <summary>
		/// Sizes the corner box from the client size minus the content size.
		/// </summary>
		private void UpdateCornerBox()
		{
			if (contentScroller.HScrollBarVisible && contentScroller.VScrollBarVisible)
			{
				var r = new Rectangle(contentRect.Right, contentRect.Bottom,
										 ClientSize.Width - contentRect.Width,
										 ClientSize.Height - contentRect.Height);
				cornerBox.Bounds = r;
				cornerBox.Visible = true;
			}
			else
			{
				cornerBox.Visible = false;
			}
		}

		/// <summary>
		/// Linear search; a null node matches the first group header row, whose Node is null.
		/// </summary>
		private int GetVisibleRowIndexOf(TreeNode node)
		{
			for (int i = 0; i < visibleRows.Count; i++)
			{
				if (visibleRows[i].Node == node)
				{
					return i;
				}
			}
			return -1;
		}

		private Row FindVisibleRowOf(TreeNode node)
		{
			int idx = GetVisibleRowIndexOf(node);

			if (idx < 0)
			{
				return null;
			}

			return visibleRows[idx];
		}

		/// <summary>
		/// Focus leaves any child edit control before controls are hidden; every subtree is
		/// disposed, all state is cleared, the scroll returns to the origin and a null selection is
		/// reported.
		/// </summary>
		private void InternalClear()
		{
			if (ContainsFocus && !Focused)
			{
				Focus();
			}

			selectedNode = null;
			foreach (Control c in visibleControls)
			{
				c.Visible = false;
			}
			// Iterates a copy of the roots while their subtrees are disposed.
			foreach (TreeNode node in new List<TreeNode>(rootNodes))
			{
				foreach (TreeNode treeNode in node.SubTree)
				{
					RaiseDisposingTreeNode(treeNode);
					treeNode.DisposeResources();
				}
			}
			groupData.Clear();
			visibleControls.Clear();
			rootNodes.Clear();
			nodeMap.Clear();
			visibleRows.Clear();
			contentHeight = 0;
			contentScroller.Position = new Point(0, 0);
			UpdateContentScroller();
			RaiseSelectedNodeChanged();
		}

		/// <summary>
		/// Rebuilds rows, updates the scroller, repositions and refreshes edit controls, then fits
		/// columns when auto-resize is on.
		/// </summary>
		private void SortInternal()
		{
			BuildVisibleRows();
			UpdateContentScroller();
			UpdateEditControls(true);
			if (autoResizeColumns)
			{
				AdjustColumnWidths(null);
			}
		}

		/// <summary>
		/// Groups are recreated from scratch, so every group starts expanded again after a regroup.
		/// </summary>
		private void Regroup()
		{
			if (Grouping)
			{
				BuildGroups();
			}

			SortInternal();

			if (selectedNode != null)
			{
				EnsureVisible(selectedNode);
			}
		}

		/// <summary>
		/// Removals run before additions under updatingTree, with nodeMap lookups that throw for
		/// unknown data; Regroup then runs outside the scope, and a removed selection moves to the
		/// nearest node row at its old visible index.
		/// </summary>
		private void UpdateRootNodes(IEnumerable<IValueNode> addedValueNodes,
									 IEnumerable<IValueNode> removedValueNodes)
		{
			using (ControlUtil.CreateNoRedrawScope(this, true))
			{
				var prevSelectedNodeRemoved = false;
				var prevSelectedNodeVisibleRowIndex = selectedNode != null
														  ? GetVisibleRowIndexOf(selectedNode)
														  : -1;

				using (updatingTree.Set())
				{
					if (!removedValueNodes.IsNullOrEmpty())
					{
						foreach (var removedValueNode in removedValueNodes)
						{
							var removedRootNode = nodeMap[removedValueNode];

							OnRemovingNode(removedRootNode, ref prevSelectedNodeRemoved);

							rootNodes.Remove(removedRootNode);
						}
					}

					if (!addedValueNodes.IsNullOrEmpty())
					{
						var newNodes = new List<TreeNode>();
						foreach (IValueNode valueNode in addedValueNodes)
						{
							TreeNode newNode = new TreeNode(this, valueNode);
							newNodes.Add(newNode);
							rootNodes.Add(newNode);
						}
						InitializeTreeNodes(newNodes);
					}
				}

				Regroup();

				if (prevSelectedNodeRemoved)
				{
					G2Debug.Assert(prevSelectedNodeVisibleRowIndex != -1);

					// find the closest node to the previously selected one

					var visibleRow = GetClosestVisibleRowWithNode(prevSelectedNodeVisibleRowIndex);
					// Example: a selection at index 5 removed leaving 4 rows is clamped to 3,
					// searched forward, then backward.
					SelectedNode = visibleRow != null ? visibleRow.Node : null;
				}
			}
		}

		private Row GetClosestVisibleRowWithNode(int visibleRowIndex)
		{
			if (visibleRows.Count == 0)
			{
				return null;
			}

			// clamp to list range 

			visibleRowIndex = Math.Min(visibleRowIndex, visibleRows.Count - 1);

			// search forward 
			for (int i = visibleRowIndex; i < visibleRows.Count; i++)
			{
				if (visibleRows[i].IsNode)
				{
					return visibleRows[i];
				}
			}

			// search backward

			for (int i = visibleRowIndex - 1; i >= 0; i--)
			{
				if (visibleRows[i].IsNode)
				{
					return visibleRows[i];
				}
			}

			return null;
		}

		/// <summary>
		/// nodeMap.Add throws for a data object already present, so each data object may appear
		/// once in the tree.
		/// </summary>
		private void InitializeTreeNodes(IEnumerable<TreeNode> treeNodes)
		{
			foreach (TreeNode root in treeNodes)
			{
				foreach (TreeNode node in root.SubTree)
				{
					nodeMap.Add(node.Data, node);
					if (InitializeTreeNode != null)
					{
						InitializeTreeNode(this, node);
					}
				}
			}
		}

		private void RaiseDisposingTreeNode(TreeNode treeNode)
		{
			if (DisposingTreeNode != null)
			{
				DisposingTreeNode(this, treeNode);
			}
		}

		public GroupData GetGroup(string group)
		{
			return groupData.FirstOrDefault(gd => gd.Name == group);
		}

		/// <summary>
		/// Looks up the group by the root's group value.
		/// </summary>
		public GroupData GetGroup(TreeNode treeNode)
		{
			return GetGroup(GetGroupNameFromNode(treeNode.Root.Data));
		}

		/// <summary>
		/// A missing property or a null value puts the node in the group named by an empty string.
		/// </summary>
		private string GetGroupNameFromNode(IValueNode node)
		{
			PropertyInfo pi = node.GetType().GetProperty(groupByProperty);
			if (pi != null)
			{
				object o = pi.GetValue(node, null);
				if (o != null)
				{
					return o.ToString();
				}

				return "";
			}

			return "";
		}

		/// <summary>
		/// Only an int-typed property counts; otherwise int.MaxValue sorts such groups after
		/// numbered ones.
		/// </summary>
		private int GetGroupSortOrderFromNode(IValueNode node)
		{
			PropertyInfo pi =
				node.GetType().GetProperty(GroupData.CATEGORY_SORT_ORDER_FIELD_NAME);
			if (pi != null && pi.PropertyType == typeof(int))
			{
				object o = pi.GetValue(node, null);
				if (o != null)
				{
					return (int)o;
				}

				return int.MaxValue;
			}

			return int.MaxValue;
		}

		/// <summary>
		/// Groups appear in order of first appearance, each keeping the smallest sort index of its
		/// roots.
		/// </summary>
		private void BuildGroups()
		{
			G2Debug.Assert(Grouping);
			groupData.Clear();
			foreach (TreeNode root in rootNodes)
			{
				var gname = GetGroupNameFromNode(root.Data);
				GroupData gdata = GetGroup(gname);
				int sortIndex = GetGroupSortOrderFromNode(root.Data);

				if (gdata == null)
				{
					gdata = new GroupData(gname, sortIndex);
					groupData.Add(gdata);
				}
				if (gdata.SortIndex > sortIndex)
				{
					gdata.SortIndex = sortIndex;
				}
				gdata.Nodes.Add(root);
			}
		}

		private int CompareGroupsInternal(GroupData g1, GroupData g2)
		{
			int comparision = 0;
			if (CompareGroups != null)
			{
				comparision = CompareGroups(this, g1, g2);
			}
			else
			{
				// Default order is SortIndex, then Name by culture-sensitive string comparison;
				// descending negates either result.
				comparision = g1.SortIndex == g2.SortIndex
								  ? g1.Name.CompareTo(g2.Name)
								  : g1.SortIndex.CompareTo(g2.SortIndex);
			}

			if (groupSortOrder != SortOrder.Ascending)
			{
				return -comparision;
			}

			return comparision;
		}

		/// <summary>
		/// Each group header is followed by its nodes when expanded; groups are sorted unless
		/// GroupSortOrder is None.
		/// </summary>
		private void BuildVisibleRows()
		{
			visibleRows.Clear();

			if (Grouping)
			{
				List<GroupData> sortedGroupData = new List<GroupData>(groupData);
				if (groupSortOrder != SortOrder.None)
				{
					sortedGroupData.Sort(CompareGroupsInternal);
				}

				foreach (var group in sortedGroupData)
				{
					visibleRows.Add(new Row(group));
					if (group.Expanded)
					{
						AddVisibleNodeRows(visibleRows.Count, group.Nodes);
					}
				}
			}
			else
			{
				AddVisibleNodeRows(0, rootNodes);
			}

			RowDisplayChanged();
		}

		/// <summary>
		/// Outside tree updates the scroll position resets to the top.
		/// </summary>
		private void RowDisplayChanged()
		{
			CalcContentHeight();
			UpdateColumnWidths();
			if (!updatingTree.IsSet)
			{
				firstVisibleRow = 0;
				firstVisibleDelta = 0;
				contentScroller.Position = Point.Empty;
			}
		}

		/// <summary>
		/// MinWidth restarts at 4 and rises per visible node: the first column needs indent plus
		/// minCellWidth, e.g. level 2 with a group indent at 16 pixels gives 3 * 16 + 40 = 88, and
		/// the edited column needs its edit control's minimum width plus a grid pixel.
		/// </summary>
		private void UpdateColumnWidths()
		{
			bool first = true;
			foreach (ValueColumn column in columns.VisibleColumns)
			{
				column.MinWidth = 4;
				foreach (Row row in visibleRows)
				{
					if (row.IsNode)
					{
						var tn = row.Node;
						int mw = showGrid ? 1 : 0;
						if (first)
						{
							mw = ((tn.Level + ((Grouping && indentGroups) ? 1 : 0)) *
								   indentWidth) + minCellWidth;
						}

						if ((column == EditedColumn) && (tn.EditControl != null))
						{
							column.MinWidth = Math.Max(column.MinWidth,
													   mw + tn.EditControl.MinimumSize.Width);
						}
						else if (first)
						{
							column.MinWidth = Math.Max(column.MinWidth, mw);
						}
					}
				}

				first = false;
			}
		}

		/// <summary>
		/// Offsets accumulate: a 21-pixel group header then a 25-pixel node give Y 0 and 21, total
		/// 46.
		/// </summary>
		private void CalcContentHeight()
		{
			contentHeight = 0;
			foreach (Row row in visibleRows)
			{
				row.Y = contentHeight;
				contentHeight += row.IsNode ? row.Node.Height : groupHeaderHeight;
			}
		}

		/// <summary>
		/// The default compares cached display strings culture-sensitively, so "10" sorts before
		/// "9"; a custom handler gets the data objects and the property name, and descending
		/// negates its result.
		/// </summary>
		private int CompareNodesInternal(TreeNode n1, TreeNode n2)
		{
			if (CompareNodes == null)
			{
				return sortOrder == SortOrder.Ascending
						   ? n1.GetValue(sortByColumn).CompareTo(n2.GetValue(sortByColumn))
						   : n2.GetValue(sortByColumn).CompareTo(n1.GetValue(sortByColumn));
			}

			int result = CompareNodes(this, n1.Data, n2.Data, sortByProperty);
			if (sortOrder != SortOrder.Ascending)
			{
				return -result;
			}

			return result;
		}

		/// <summary>
		/// Returns the index after the last inserted row, so recursion places expanded children
		/// right after their parent; sorting applies within each sibling list, and existing rows
		/// are skipped.
		/// </summary>
		private int AddVisibleNodeRows(int index, IEnumerable<TreeNode> nodes)
		{
			var sorted = new List<TreeNode>(nodes);
			if (!string.IsNullOrEmpty(sortByProperty) && sortOrder != SortOrder.None)
			{
				sorted.Sort(CompareNodesInternal);
			}

			foreach (TreeNode node in sorted)
			{
				Row row = new Row(node);
				if (!visibleRows.Contains(row))
				{
					visibleRows.Insert(index++, row);
					if (node.Expanded && node.Nodes.Count > 0)
					{
						index = AddVisibleNodeRows(index, node.Nodes);
					}
				}
			}

			return index;
		}

		/// <summary>
		/// Converts the scroll Y into a first row and negative offset: rows of 21, 21, 25 at
		/// position 30 give row 1 and delta -9; a vertical scroll re-places edit controls, a
		/// horizontal one only shifts them, and hidden placed controls are shown after the repaint.
		/// </summary>
		private void contentScroller_Scrolled(ContentScroller sender, Point position)
		{
			int row = 0;
			int delta = position.Y;
			while (delta > 0)
			{
				Row r = visibleRows[row];
				int h = r.IsNode ? r.Node.Height : groupHeaderHeight;

				if (h > delta)
				{
					break;
				}

				delta -= h;
				row++;
			}

			bool vertScrolled = startPos.Y != position.Y;

			firstVisibleRow = row;
			firstVisibleDelta = -delta;
			startPos = position;

			if (vertScrolled)
			{
				UpdateEditControls(DONT_REFRESH);
			}
			else
			{
				MoveEditControlsHorizontally(DONT_REFRESH);
			}

			Refresh();

			foreach (var c in visibleControls)
			{
				if (!c.Visible)
				{
					c.Show();
				}
			}
		}
		#endregion
	}
}
