// Stands in for Xceed.Grid.GridControl of the Xceed Grid for WinForms: an owner-drawn control
// showing its root grid's data rows, with the detail grids of expanded rows nested below them,
// row selection, hover events for cells and in-place editing through cell editors.
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using Xceed.Grid.Collections;
using Xceed.Grid.Editors;
using Xceed.Grid.Viewers;

namespace Xceed.Grid
{
	public class GridControl : Control, ISupportInitialize
	{
		internal const int CELL_PADDING = 3;
		private const int INDENT = 16;

		private readonly DetailGrid rootGrid;
		private readonly RowList fixedHeaderRows = new RowList();
		private readonly RowList footerRows = new RowList();
		private readonly RowList fixedFooterRows = new RowList();
		private readonly SelectedRowsList selectedRows;
		private readonly Dictionary<Type, CellViewerManager> cellViewerManagerMapping = new Dictionary<Type, CellViewerManager>();
		/// <summary>
		/// This stub has only this vertical scroll bar, so columns past the right edge of the
		/// control are cut off. The Xceed grid also scrolls horizontally, and keeps the columns
		/// before its fixed column splitter in place while it does.
		/// </summary>
		private readonly VScrollBar scrollBar = new VScrollBar { Dock = DockStyle.Right };
		private List<Line> lines = new List<Line>();
		private Row currentRow;
		private Cell currentCell;
		private Cell hovered;
		private int initCount;
		private Control editControl;
		private Cell editedCell;

		/// <summary>
		/// One drawn line: a column title row or a data row of some grid.
		/// </summary>
		private sealed class Line
		{
			public DetailGrid grid;
			public Row row;
			public int level;
		}

		public GridControl()
		{
			SetStyle(ControlStyles.AllPaintingInWmPaint | ControlStyles.OptimizedDoubleBuffer | ControlStyles.ResizeRedraw | ControlStyles.Selectable, true);
			selectedRows = new SelectedRowsList(this);
			rootGrid = new DetailGrid(this);
			AllowCellNavigation = true;
			InactiveSelectionBackColor = SystemColors.Control;
			InactiveSelectionForeColor = SystemColors.ControlText;
			Trimming = StringTrimming.EllipsisCharacter;
			BackColor = SystemColors.Window;
			scrollBar.ValueChanged += (sender, e) => Invalidate();
			Controls.Add(scrollBar);
		}

		public event EventHandler DataSourceChanged;

		public event ColumnAddedEventHandler ColumnAdded;

		public event InitializingDetailGridEventHandler InitializingDetailGrid;

		public event AddingDataRowEventHandler AddingDataRow;

		public event CollectionChangeEventHandler SelectedRowsChanged;

		public event EventHandler CurrentRowChanged;

		/// <summary>
		/// In this stub the value is only kept, so a double-click or F2 still opens a cell editor
		/// while it is set. The Xceed grid lets no cell of a read-only grid be edited.
		/// </summary>
		public bool ReadOnly { get; set; }

		/// <summary>
		/// Rows shown after the data rows.
		/// </summary>
		public RowList FooterRows
		{
			get { return footerRows; }
		}

		/// <summary>
		/// Rows shown after the footer rows, such as totals.
		/// </summary>
		public RowList FixedFooterRows
		{
			get { return fixedFooterRows; }
		}

		/// <summary>
		/// Gives the root grid's data rows the detail grids of its templates.
		/// </summary>
		public void UpdateDetailGrids()
		{
			rootGrid.UpdateDetailGrids();
		}

		public Xceed.UI.UIStyle UIStyle { get; set; }

		/// <summary>
		/// In this stub the pane is only kept, and no row selector is drawn. The space to the left
		/// of a row's cells holds just the plus-minus box, while the Xceed grid shows a row
		/// selector beside each row.
		/// </summary>
		public RowSelectorPane RowSelectorPane { get; } = new RowSelectorPane();

		public object DataSource
		{
			get { return rootGrid.DataSource; }
			set { rootGrid.DataSource = value; }
		}

		public DataRow DataRowTemplate
		{
			get { return rootGrid.DataRowTemplate; }
			set { rootGrid.DataRowTemplate = value; }
		}

		public ColumnList Columns
		{
			get { return rootGrid.Columns; }
		}

		public DataRowList DataRows
		{
			get { return rootGrid.DataRows; }
		}

		public RowList HeaderRows
		{
			get { return rootGrid.HeaderRows; }
		}

		public RowList FixedHeaderRows
		{
			get { return fixedHeaderRows; }
		}

		public DetailGridList DetailGridTemplates
		{
			get { return rootGrid.DetailGridTemplates; }
		}

		public FixedColumnSplitter FixedColumnSplitter
		{
			get { return rootGrid.FixedColumnSplitter; }
		}

		public Dictionary<Type, CellViewerManager> CellViewerManagerMapping
		{
			get { return cellViewerManagerMapping; }
		}

		public SelectedRowsList SelectedRows
		{
			get { return selectedRows; }
		}

		public bool AllowCellNavigation { get; set; }

		public Color InactiveSelectionBackColor { get; set; }

		public Color InactiveSelectionForeColor { get; set; }

		public StringTrimming Trimming { get; set; }

		public Row CurrentRow
		{
			get { return currentRow; }
			set
			{
				bool changed = currentRow != value;
				currentRow = value;
				if (currentCell != null && currentCell.ParentRow != value)
					currentCell = null;
				ScrollIntoView(value);
				Invalidate();
				if (changed && CurrentRowChanged != null)
					CurrentRowChanged(this, EventArgs.Empty);
			}
		}

		public Cell CurrentCell
		{
			get { return currentCell; }
			set
			{
				if (value != null)
					CurrentRow = value.ParentRow;
				currentCell = value;
				Invalidate();
			}
		}

		/// <summary>
		/// The grid holding the current row; the root grid when there is none.
		/// </summary>
		public DetailGrid CurrentGrid
		{
			get { return currentRow != null && currentRow.ParentGrid != null ? currentRow.ParentGrid : rootGrid; }
		}

		internal bool Initializing
		{
			get { return initCount > 0; }
		}

		public void BeginInit()
		{
			initCount++;
		}

		public void EndInit()
		{
			if (initCount > 0 && --initCount == 0)
				rootGrid.Rebind();
		}

		protected virtual void OnDataSourceChanged(EventArgs e)
		{
			if (DataSourceChanged != null)
				DataSourceChanged(this, e);
		}

		protected virtual void OnSelectedRowsChanged(CollectionChangeEventArgs e)
		{
			Invalidate();
			if (SelectedRowsChanged != null)
				SelectedRowsChanged(this, e);
		}

		internal void RaiseAddingDataRow(AddingDataRowEventArgs e)
		{
			if (AddingDataRow != null)
				AddingDataRow(this, e);
		}

		internal void RaiseDataSourceChanged()
		{
			OnDataSourceChanged(EventArgs.Empty);
		}

		internal void RaiseColumnAdded(Column column)
		{
			if (ColumnAdded != null)
				ColumnAdded(this, new ColumnAddedEventArgs(column));
		}

		internal void RaiseInitializingDetailGrid(InitializingDetailGridEventArgs e)
		{
			if (InitializingDetailGrid != null)
				InitializingDetailGrid(this, e);
		}

		internal void SelectionChanged(CollectionChangeEventArgs e)
		{
			OnSelectedRowsChanged(e);
		}

		internal void OnSelectionReset()
		{
			OnSelectedRowsChanged(new CollectionChangeEventArgs(CollectionChangeAction.Refresh, null));
		}

		internal void LayoutChanged()
		{
			lines = null;
			Invalidate();
		}

		internal Rectangle GetCellBounds(Cell cell)
		{
			int index = Lines.FindIndex(line => line.row == cell.ParentRow);
			if (index < 0)
				return Rectangle.Empty;
			Line found = Lines[index];
			int x = ColumnsLeft(found.level);
			foreach (Column column in VisibleColumns(found.grid))
			{
				if (column == cell.ParentColumn)
					return new Rectangle(x, LineTop(index), column.Width, RowHeight);
				x += column.Width;
			}
			return Rectangle.Empty;
		}

		private int RowHeight
		{
			get { return Font.Height + 2 * CELL_PADDING; }
		}

		private List<Line> Lines
		{
			get
			{
				if (lines == null)
				{
					lines = new List<Line>();
					// In this stub, fixed header rows and the fixed footer rows added below are
					// ordinary lines that scroll away with the data. The Xceed grid keeps them in
					// place above and below the scrolling rows.
					foreach (Row header in fixedHeaderRows.Concat(rootGrid.HeaderRows))
						lines.Add(new Line { grid = rootGrid, row = header, level = 0 });
					AddLines(rootGrid, 0);
					foreach (Row footer in footerRows.Concat(fixedFooterRows))
					{
						footer.parentGrid = rootGrid;
						var cellRow = footer as CellRow;
						if (cellRow != null && !(cellRow is DataRow))
							cellRow.EnsureCells(rootGrid.Columns);
						lines.Add(new Line { grid = rootGrid, row = footer, level = 0 });
					}
					UpdateScrollBar();
				}
				return lines;
			}
		}

		private void AddLines(DetailGrid grid, int level)
		{
			foreach (DataRow row in grid.DataRows)
			{
				lines.Add(new Line { grid = grid, row = row, level = level });
				foreach (DetailGrid detailGrid in row.DetailGrids.Where(detail => !detail.Collapsed))
				{
					foreach (Row header in detailGrid.HeaderRows)
						lines.Add(new Line { grid = detailGrid, row = header, level = level + 1 });
					AddLines(detailGrid, level + 1);
				}
			}
		}

		private void UpdateScrollBar()
		{
			int visibleLines = Math.Max(1, ClientSize.Height / RowHeight);
			scrollBar.Maximum = Math.Max(0, lines.Count - 1);
			scrollBar.LargeChange = visibleLines;
			scrollBar.Visible = lines.Count > visibleLines;
			if (scrollBar.Value > Math.Max(0, lines.Count - visibleLines))
				scrollBar.Value = Math.Max(0, lines.Count - visibleLines);
		}

		private int LineTop(int index)
		{
			return (index - scrollBar.Value) * RowHeight;
		}

		private static int ColumnsLeft(int level)
		{
			return (level + 1) * INDENT;
		}

		private static IEnumerable<Column> VisibleColumns(DetailGrid grid)
		{
			return grid.Columns.InVisibleOrder.Where(column => column.Visible);
		}

		private void ScrollIntoView(Row row)
		{
			int index = Lines.FindIndex(line => line.row == row);
			if (index < 0)
				return;
			int visibleLines = Math.Max(1, ClientSize.Height / RowHeight);
			if (index < scrollBar.Value)
				scrollBar.Value = index;
			else if (index >= scrollBar.Value + visibleLines)
				scrollBar.Value = Math.Min(scrollBar.Maximum, index - visibleLines + 1);
		}

		protected override void OnResize(EventArgs e)
		{
			base.OnResize(e);
			LayoutChanged();
		}

		protected override void OnFontChanged(EventArgs e)
		{
			base.OnFontChanged(e);
			LayoutChanged();
		}

		protected override void OnPaint(PaintEventArgs e)
		{
			base.OnPaint(e);
			Graphics g = e.Graphics;
			g.Clear(BackColor);
			List<Line> all = Lines;
			int height = RowHeight;
			var format = new StringFormat(StringFormatFlags.NoWrap) { Trimming = Trimming, LineAlignment = StringAlignment.Center };
			using (var gridPen = new Pen(SystemColors.ControlLight))
			{
				for (int index = scrollBar.Value; index < all.Count && LineTop(index) < ClientSize.Height; index++)
				{
					Line line = all[index];
					int top = LineTop(index);
					int x = ColumnsLeft(line.level);
					bool selected = selectedRows.Contains(line.row);
					Color back = selected ? (Focused ? SystemColors.Highlight : InactiveSelectionBackColor) : BackColor;
					Color fore = selected ? (Focused ? SystemColors.HighlightText : InactiveSelectionForeColor) : ForeColor;
					var dataRow = line.row as DataRow;
					if (dataRow != null && dataRow.DetailGrids.Count > 0 && dataRow.PlusMinusShown)
						DrawPlusMinus(g, new Rectangle(x - INDENT + 4, top + (height - 9) / 2, 9, 9), dataRow.DetailGrids.Any(detail => detail.Collapsed));
					foreach (Column column in VisibleColumns(line.grid))
					{
						var bounds = new Rectangle(x, top, column.Width, height);
						x += column.Width;
						if (line.row is ColumnManagerRow)
						{
							g.FillRectangle(SystemBrushes.Control, bounds);
							g.DrawRectangle(SystemPens.ControlDark, bounds);
							DrawText(g, column.Title, Font, SystemColors.ControlText, bounds, format);
							continue;
						}
						var cellRow = line.row as CellRow;
						Cell cell = cellRow == null ? null : dataRow != null ? (column.Index < dataRow.Cells.Count ? dataRow.Cells[column.Index] : null) : cellRow.GetCell(column);
						if (cell == null)
							continue;
						using (var brush = new SolidBrush(back))
							g.FillRectangle(brush, bounds);
						g.DrawRectangle(gridPen, bounds);
						Rectangle textBounds = bounds;
						Image image = cell.GetImage();
						if (image != null)
						{
							Size size = cell.EffectiveViewer.ImageSize;
							int imageX = cell.EffectiveViewer.ImageArea == ImageArea.Center || cell.EffectiveViewer.ImageArea == ImageArea.Image ? bounds.X + (bounds.Width - size.Width) / 2
								: cell.EffectiveViewer.ImageArea == ImageArea.Right ? bounds.Right - size.Width - CELL_PADDING : bounds.X + CELL_PADDING;
							g.DrawImage(image, new Rectangle(imageX, bounds.Y + (bounds.Height - size.Height) / 2, size.Width, size.Height));
							if (cell.EffectiveViewer.ImageArea == ImageArea.Left)
								textBounds = new Rectangle(bounds.X + size.Width + CELL_PADDING, bounds.Y, Math.Max(0, bounds.Width - size.Width - CELL_PADDING), bounds.Height);
						}
						Font cellFont = cell.EffectiveFont;
						string text = cell.EffectiveViewer != null && cell.EffectiveViewer.ImageArea == ImageArea.Image && image != null ? null : cell.GetText(cellFont);
						Color cellFore = !selected && !cell.ForeColor.IsEmpty ? cell.ForeColor : fore;
						if (column.HorizontalAlignment == HorizontalAlignment.Right)
							format.Alignment = StringAlignment.Far;
						else if (column.HorizontalAlignment == HorizontalAlignment.Center)
							format.Alignment = StringAlignment.Center;
						else
							format.Alignment = StringAlignment.Near;
						DrawText(g, text, cellFont, cellFore, textBounds, format);
						if (cell == currentCell && Focused)
							ControlPaint.DrawFocusRectangle(g, bounds);
					}
				}
			}
		}

		private static void DrawText(Graphics g, string text, Font font, Color color, Rectangle bounds, StringFormat format)
		{
			if (string.IsNullOrEmpty(text) || bounds.Width <= 2 * CELL_PADDING)
				return;
			using (var brush = new SolidBrush(color))
				g.DrawString(text, font, brush, new RectangleF(bounds.X + CELL_PADDING, bounds.Y, bounds.Width - 2 * CELL_PADDING, bounds.Height), format);
		}

		private static void DrawPlusMinus(Graphics g, Rectangle box, bool plus)
		{
			g.FillRectangle(SystemBrushes.Window, box);
			g.DrawRectangle(SystemPens.ControlDark, box);
			int midY = box.Y + box.Height / 2;
			int midX = box.X + box.Width / 2;
			g.DrawLine(SystemPens.ControlText, box.X + 2, midY, box.Right - 2, midY);
			if (plus)
				g.DrawLine(SystemPens.ControlText, midX, box.Y + 2, midX, box.Bottom - 2);
		}

		private bool HitTest(Point point, out Line line, out Cell cell, out bool onPlusMinus)
		{
			line = null;
			cell = null;
			onPlusMinus = false;
			if (point.Y < 0)
				return false;
			int index = scrollBar.Value + point.Y / RowHeight;
			if (index >= Lines.Count)
				return false;
			line = Lines[index];
			int x = ColumnsLeft(line.level);
			if (point.X < x)
			{
				onPlusMinus = point.X >= x - INDENT;
				return true;
			}
			var dataRow = line.row as DataRow;
			foreach (Column column in VisibleColumns(line.grid))
			{
				if (point.X < x + column.Width)
				{
					if (dataRow != null && column.Index < dataRow.Cells.Count)
						cell = dataRow.Cells[column.Index];
					else if (dataRow == null && line.row is CellRow)
						cell = ((CellRow)line.row).GetCell(column);
					break;
				}
				x += column.Width;
			}
			return true;
		}

		protected override void OnMouseMove(MouseEventArgs e)
		{
			base.OnMouseMove(e);
			Line line;
			Cell cell;
			bool onPlusMinus;
			HitTest(e.Location, out line, out cell, out onPlusMinus);
			SetHovered(cell);
		}

		protected override void OnMouseLeave(EventArgs e)
		{
			base.OnMouseLeave(e);
			SetHovered(null);
		}

		private void SetHovered(Cell cell)
		{
			if (cell == hovered)
				return;
			Cell left = hovered;
			hovered = cell;
			if (left != null && left.mouseLeave != null)
				left.mouseLeave(left, EventArgs.Empty);
			if (cell != null && cell.mouseEnter != null)
				cell.mouseEnter(cell, EventArgs.Empty);
		}

		protected override void OnMouseDown(MouseEventArgs e)
		{
			base.OnMouseDown(e);
			Focus();
			EndEdit(true);
			Line line;
			Cell cell;
			bool onPlusMinus;
			if (!HitTest(e.Location, out line, out cell, out onPlusMinus))
				return;
			var dataRow = line.row as DataRow;
			if (onPlusMinus && dataRow != null && dataRow.PlusMinusShown && dataRow.DetailGrids.Count > 0)
			{
				bool expand = dataRow.DetailGrids.Any(detail => detail.Collapsed);
				foreach (DetailGrid detailGrid in dataRow.DetailGrids.ToList())
					detailGrid.Collapsed = !expand;
				return;
			}
			// In this stub, a click on a header or footer row only focuses the control and ends an
			// edit. In the Xceed grid, clicking a column title in a column manager row sorts by
			// that column.
			if (dataRow == null)
				return;
			if ((ModifierKeys & Keys.Control) != 0)
			{
				if (selectedRows.Contains(dataRow))
					selectedRows.Remove(dataRow);
				else
					selectedRows.Add(dataRow);
			}
			else if (!selectedRows.Contains(dataRow) || e.Button == MouseButtons.Left)
			{
				selectedRows.Clear();
				selectedRows.Add(dataRow);
			}
			if (cell != null && AllowCellNavigation)
				CurrentCell = cell;
			else
				CurrentRow = dataRow;
		}

		protected override void OnMouseDoubleClick(MouseEventArgs e)
		{
			base.OnMouseDoubleClick(e);
			Line line;
			Cell cell;
			bool onPlusMinus;
			if (HitTest(e.Location, out line, out cell, out onPlusMinus) && cell != null && !onPlusMinus)
			{
				if (cell.doubleClick != null)
					cell.doubleClick(cell, EventArgs.Empty);
				BeginEdit(cell);
			}
		}

		protected override bool IsInputKey(Keys keyData)
		{
			return keyData == Keys.Up || keyData == Keys.Down || base.IsInputKey(keyData);
		}

		/// <summary>
		/// Only Up, Down and F2 are handled in this stub, and keys such as Left, Right, Page Up and
		/// Page Down do nothing. The Xceed grid uses such keys to move the current cell or row.
		/// </summary>
		protected override void OnKeyDown(KeyEventArgs e)
		{
			base.OnKeyDown(e);
			if (e.KeyCode != Keys.Up && e.KeyCode != Keys.Down && e.KeyCode != Keys.F2)
				return;
			if (e.KeyCode == Keys.F2)
			{
				if (currentCell != null)
					BeginEdit(currentCell);
				return;
			}
			var dataLines = Lines.Where(line => line.row is DataRow).ToList();
			int index = dataLines.FindIndex(line => line.row == currentRow);
			index = e.KeyCode == Keys.Up ? Math.Max(0, index - 1) : Math.Min(dataLines.Count - 1, index + 1);
			if (index < 0 || index >= dataLines.Count)
				return;
			var row = (DataRow)dataLines[index].row;
			selectedRows.Clear();
			selectedRows.Add(row);
			CurrentRow = row;
			e.Handled = true;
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

		/// <summary>
		/// Lays the cell editor's control over the cell, filled from the cell.
		/// </summary>
		private void BeginEdit(Cell cell)
		{
			CellEditorManager editor = cell.EffectiveEditor;
			if (editor == null || !(cell.ParentRow is DataRow))
				return;
			EndEdit(true);
			editControl = editor.CreateControl();
			editedCell = cell;
			editor.SetControlValue(editControl, cell);
			editControl.Bounds = cell.Bounds;
			editControl.KeyDown += EditControl_KeyDown;
			editControl.Leave += EditControl_Leave;
			Controls.Add(editControl);
			editControl.Focus();
		}

		private void EditControl_KeyDown(object sender, KeyEventArgs e)
		{
			if (e.KeyCode == Keys.Enter || e.KeyCode == Keys.Escape)
			{
				EndEdit(e.KeyCode == Keys.Enter);
				e.Handled = true;
				Focus();
			}
		}

		private void EditControl_Leave(object sender, EventArgs e)
		{
			EndEdit(true);
		}

		/// <summary>
		/// Stores the editor's value in the cell when committing, then removes the control.
		/// </summary>
		private void EndEdit(bool commit)
		{
			if (editControl == null)
				return;
			Control control = editControl;
			Cell cell = editedCell;
			editControl = null;
			editedCell = null;
			control.Leave -= EditControl_Leave;
			if (commit)
				cell.Value = cell.EffectiveEditor.GetControlValue(control, cell, cell.ParentColumn.DataType);
			Controls.Remove(control);
			control.Dispose();
			Invalidate();
		}
	}
}
