// Stands in for the element classes of the Xceed Grid for WinForms (Xceed.Grid): rows, cells,
// columns and the format infos handed to cell viewers.
using System;
using System.ComponentModel;
using System.Drawing;
using System.Linq;
using Xceed.Grid.Collections;
using Xceed.Grid.Editors;
using Xceed.Grid.Viewers;

namespace Xceed.Grid
{
	/// <summary>
	/// Anything shown by a grid control.
	/// </summary>
	public abstract class GridElement
	{
		public abstract GridControl GridControl { get; }

		/// <summary>
		/// The text colour of the element; empty for the grid's own.
		/// </summary>
		public Color ForeColor { get; set; }
	}

	/// <summary>
	/// A grid element drawn on its own: a row or a cell, with its font and mouse events.
	/// </summary>
	public abstract class VisualGridElement : GridElement
	{
		internal EventHandler mouseEnter;
		internal EventHandler mouseLeave;
		internal EventHandler doubleClick;

		/// <summary>
		/// The font of the element; null for the one of its container.
		/// </summary>
		public Font Font { get; set; }

		public event EventHandler MouseEnter
		{
			add { mouseEnter += value; }
			remove { mouseEnter -= value; }
		}

		public event EventHandler MouseLeave
		{
			add { mouseLeave += value; }
			remove { mouseLeave -= value; }
		}

		public event EventHandler DoubleClick
		{
			add { doubleClick += value; }
			remove { doubleClick -= value; }
		}
	}

	public enum HorizontalAlignment
	{
		Left,
		Center,
		Right
	}

	public enum ShowPlusMinus
	{
		Show,
		Hide,
		NotVisible,
		NotCollapsedForNewRow,
		True = Show,
		False = Hide
	}

	public enum ImageArea
	{
		Left,
		Right,
		Center,
		/// <summary>
		/// The image alone, centred, without the text.
		/// </summary>
		Image
	}

	public enum AutoHeightMode
	{
		None,
		AllContent,
		Fixed,
		Automatic
	}

	public enum SortDirection
	{
		None,
		Ascending,
		Descending
	}

	public class CellTextFormatInfo
	{
		public CellTextFormatInfo(Font font)
		{
			Font = font;
		}

		public Font Font { get; private set; }
	}

	public class CellImageFormatInfo
	{
		public CellImageFormatInfo(Size size)
		{
			Size = size;
		}

		public Size Size { get; private set; }
	}

	/// <summary>
	/// A row of a grid. Rows made by a grid belong to its DetailGrid; header rows added by the user
	/// get theirs when added.
	/// </summary>
	public class Row : VisualGridElement, ISupportInitialize
	{
		internal DetailGrid parentGrid;

		public DetailGrid ParentGrid
		{
			get { return parentGrid; }
		}

		public override GridControl GridControl
		{
			get { return parentGrid == null ? null : parentGrid.GridControl; }
		}

		public bool Visible { get; set; } = true;

		/// <summary>
		/// The height of the row in pixels; 0 for the grid's own.
		/// </summary>
		public int Height { get; set; }

		public bool IsSelected
		{
			get { return GridControl != null && GridControl.SelectedRows.Contains(this); }
		}

		public void BeginInit()
		{
		}

		public void EndInit()
		{
		}

		internal virtual Row CloneForGrid()
		{
			return (Row)Activator.CreateInstance(GetType());
		}

		/// <summary>
		/// A copy of this row for another grid.
		/// </summary>
		protected virtual Row CreateInstance()
		{
			return CloneForGrid();
		}

		/// <summary>
		/// Has the grid showing the row draw it again.
		/// </summary>
		public void Invalidate()
		{
			if (GridControl != null)
				GridControl.Invalidate();
		}
	}

	/// <summary>
	/// The row showing the column titles.
	/// </summary>
	public class ColumnManagerRow : CellRow
	{
	}

	/// <summary>
	/// The settings new groups of rows are made with.
	/// </summary>
	public class Group
	{
		public bool Collapsed { get; set; }
	}

	public class GroupByRow : Row
	{
		private readonly Group groupTemplate = new Group();

		public Group GroupTemplate
		{
			get { return groupTemplate; }
		}
	}

	public class CellRow : Row
	{
		private readonly CellList cells = new CellList();

		public CellRow()
		{
		}

		/// <summary>
		/// A copy of the template row: the copy makes its own cells.
		/// </summary>
		protected CellRow(CellRow template)
		{
		}

		public CellList Cells
		{
			get { return cells; }
		}

		/// <summary>
		/// The type of the cells this row makes for its columns.
		/// </summary>
		protected virtual Type CellType
		{
			get { return typeof(Cell); }
		}

		protected virtual Cell CreateCell(Column parentColumn)
		{
			return new Cell(parentColumn);
		}

		/// <summary>
		/// Gives the row a cell for each column of its grid that has none yet.
		/// </summary>
		internal void EnsureCells(ColumnList columns)
		{
			foreach (Column column in columns)
			{
				if (!cells.Any(cell => cell.ParentColumn == column))
				{
					Cell cell = CreateCell(column);
					cell.parentRow = this;
					cells.Add(cell);
				}
			}
		}

		internal Cell GetCell(Column column)
		{
			return cells.FirstOrDefault(cell => cell.ParentColumn == column);
		}
	}

	/// <summary>
	/// A row showing one item of its grid's data source; the grid's DataRowTemplate is a data row
	/// without an item.
	/// </summary>
	public class DataRow : CellRow
	{
		private readonly DetailGridList detailGrids = new DetailGridList();

		public DataRow()
		{
			ShowPlusMinus = ShowPlusMinus.Show;
		}

		internal DataRow(DetailGrid grid, object item)
			: this()
		{
			parentGrid = grid;
			Item = item;
		}

		internal object Item { get; private set; }

		public object SourceObject
		{
			get { return Item; }
		}

		public DetailGridList DetailGrids
		{
			get { return detailGrids; }
		}

		public ShowPlusMinus ShowPlusMinus { get; set; }

		internal bool PlusMinusShown
		{
			get { return ShowPlusMinus != ShowPlusMinus.Hide && ShowPlusMinus != ShowPlusMinus.NotVisible; }
		}

		public AutoHeightMode AutoHeightMode { get; set; }
	}

	public class Cell : VisualGridElement
	{
		private readonly Column parentColumn;
		internal CellRow parentRow;
		private object value;

		public Cell(Column parentColumn)
		{
			this.parentColumn = parentColumn;
		}

		public CellRow ParentRow
		{
			get { return parentRow; }
		}

		public Column ParentColumn
		{
			get { return parentColumn; }
		}

		public string FieldName
		{
			get { return parentColumn.FieldName; }
		}

		/// <summary>
		/// The text the cell shows.
		/// </summary>
		public string GetDisplayText()
		{
			return GetText(EffectiveFont);
		}

		/// <summary>
		/// The width the cell needs to show its text and image without cutting them off.
		/// </summary>
		public int GetFittedWidth()
		{
			Font font = EffectiveFont;
			int width = System.Windows.Forms.TextRenderer.MeasureText(GetText(font), font).Width + 2 * GridControl.CELL_PADDING;
			CellViewerManager viewer = EffectiveViewer;
			if (viewer != null && GetImage() != null)
				width += viewer.ImageSize.Width + GridControl.CELL_PADDING;
			return width;
		}

		/// <summary>
		/// The font of the cell, else of its row, else of its column, else of the grid.
		/// </summary>
		internal Font EffectiveFont
		{
			get
			{
				if (Font != null)
					return Font;
				if (parentRow != null && parentRow.Font != null)
					return parentRow.Font;
				if (parentColumn.Font != null)
					return parentColumn.Font;
				return GridControl != null ? GridControl.Font : SystemFonts.DefaultFont;
			}
		}

		public override GridControl GridControl
		{
			get { return parentRow == null ? null : parentRow.GridControl; }
		}

		public CellViewerManager CellViewerManager { get; set; }

		public CellEditorManager CellEditorManager { get; set; }

		/// <summary>
		/// A data row's cell reads and writes the field of its row's item; other cells keep the value.
		/// </summary>
		public virtual object Value
		{
			get
			{
				PropertyDescriptor property = Property;
				return property != null ? property.GetValue(((DataRow)parentRow).Item) : value;
			}
			set
			{
				PropertyDescriptor property = Property;
				if (property != null)
				{
					property.SetValue(((DataRow)parentRow).Item, value);
				}
				else
				{
					this.value = value;
				}
				if (GridControl != null)
				{
					GridControl.Invalidate();
				}
			}
		}

		/// <summary>
		/// Where the cell is shown in its grid control; empty while it is not shown.
		/// </summary>
		public Rectangle Bounds
		{
			get { return GridControl == null ? Rectangle.Empty : GridControl.GetCellBounds(this); }
		}

		internal CellViewerManager EffectiveViewer
		{
			get
			{
				if (CellViewerManager != null)
					return CellViewerManager;
				if (parentColumn.CellViewerManager != null)
					return parentColumn.CellViewerManager;
				CellViewerManager mapped;
				if (GridControl != null && parentColumn.DataType != null && GridControl.CellViewerManagerMapping.TryGetValue(parentColumn.DataType, out mapped))
					return mapped;
				return null;
			}
		}

		internal CellEditorManager EffectiveEditor
		{
			get { return CellEditorManager ?? parentColumn.CellEditorManager; }
		}

		internal string GetText(Font font)
		{
			object cellValue = Value;
			CellViewerManager viewer = EffectiveViewer;
			if (viewer != null)
				return viewer.GetText(cellValue, new CellTextFormatInfo(font), this) ?? string.Empty;
			return cellValue == null || cellValue is DBNull ? string.Empty : cellValue.ToString();
		}

		internal Image GetImage()
		{
			CellViewerManager viewer = EffectiveViewer;
			return viewer == null ? null : viewer.GetImage(Value, new CellImageFormatInfo(viewer.ImageSize), this);
		}

		private PropertyDescriptor Property
		{
			get
			{
				var dataRow = parentRow as DataRow;
				if (dataRow == null || dataRow.Item == null || parentColumn.Property == null)
					return null;
				return parentColumn.Property;
			}
		}
	}

	public class DataCell : Cell
	{
		public DataCell(Column parentColumn)
			: base(parentColumn)
		{
		}

	}

	public class Column : GridElement
	{
		internal DetailGrid parentGrid;
		private int width = 80;

		public Column(string fieldName)
			: this(fieldName, typeof(object))
		{
		}

		public Column(string fieldName, Type dataType)
		{
			FieldName = fieldName;
			Title = fieldName;
			DataType = dataType;
			Visible = true;
		}

		internal PropertyDescriptor Property { get; set; }

		public string FieldName { get; private set; }

		public string Title { get; set; }

		public Type DataType { get; private set; }

		public bool Visible { get; set; }

		public DetailGrid ParentGrid
		{
			get { return parentGrid; }
		}

		public override GridControl GridControl
		{
			get { return parentGrid == null ? null : parentGrid.GridControl; }
		}

		public int Index
		{
			get { return parentGrid == null ? -1 : parentGrid.Columns.IndexOf(this); }
		}

		public int VisibleIndex
		{
			get { return parentGrid == null ? -1 : parentGrid.Columns.GetVisibleIndex(this); }
			set
			{
				if (parentGrid != null)
				{
					parentGrid.Columns.SetVisibleIndex(this, value);
					if (GridControl != null)
						GridControl.Invalidate();
					if (VisibleIndexChanged != null)
						VisibleIndexChanged(this, EventArgs.Empty);
				}
			}
		}

		public event EventHandler WidthChanged;

		public event EventHandler VisibleIndexChanged;

		/// <summary>
		/// The font of the column's cells; null for the grid's own.
		/// </summary>
		public Font Font { get; set; }

		/// <summary>
		/// Orders the values of the column when sorting; null for their default order.
		/// </summary>
		public System.Collections.IComparer DataComparer { get; set; }

		public HorizontalAlignment HorizontalAlignment { get; set; }

		public bool CanBeGrouped { get; set; } = true;

		/// <summary>
		/// The width the column needs to show its title and the cells of its grid's data rows.
		/// </summary>
		public int GetFittedWidth()
		{
			Font font = Font ?? (GridControl != null ? GridControl.Font : SystemFonts.DefaultFont);
			int width = System.Windows.Forms.TextRenderer.MeasureText(Title ?? string.Empty, font).Width + 2 * GridControl.CELL_PADDING;
			if (parentGrid != null)
			{
				foreach (DataRow row in parentGrid.DataRows)
				{
					if (Index < row.Cells.Count)
						width = Math.Max(width, row.Cells[Index].GetFittedWidth());
				}
			}
			return width;
		}

		public int Width
		{
			get { return width; }
			set
			{
				int old = width;
				width = Math.Max(0, value);
				if (GridControl != null)
					GridControl.Invalidate();
				if (old != width && WidthChanged != null)
					WidthChanged(this, EventArgs.Empty);
			}
		}

		/// <summary>
		/// The order this column gives its grid's data rows; the rows are sorted when next bound.
		/// </summary>
		public SortDirection SortDirection { get; set; }

		public CellViewerManager CellViewerManager { get; set; }

		public CellEditorManager CellEditorManager { get; set; }
	}

	/// <summary>
	/// The count of leading visible columns that stay in place.
	/// </summary>
	public class FixedColumnSplitter
	{
		private readonly DetailGrid grid;
		private int position;

		internal FixedColumnSplitter(DetailGrid grid)
		{
			this.grid = grid;
		}

		/// <summary>
		/// The user let go of the splitter after moving it.
		/// </summary>
		public event System.Windows.Forms.MouseEventHandler MouseUp;

		public int Position
		{
			get { return position; }
			set
			{
				position = Math.Max(0, Math.Min(value, grid.Columns.Count));
				if (grid.GridControl != null)
					grid.GridControl.Invalidate();
			}
		}
	}

	public class ColumnAddedEventArgs : EventArgs
	{
		public ColumnAddedEventArgs(Column column)
		{
			Column = column;
		}

		public Column Column { get; private set; }
	}

	public delegate void ColumnAddedEventHandler(object sender, ColumnAddedEventArgs e);

	public class InitializingDetailGridEventArgs : EventArgs
	{
		public InitializingDetailGridEventArgs(DetailGrid grid)
		{
			Grid = grid;
		}

		public DetailGrid Grid { get; private set; }
	}

	public delegate void InitializingDetailGridEventHandler(object sender, InitializingDetailGridEventArgs e);

	public class AddingDataRowEventArgs : EventArgs
	{
		public AddingDataRowEventArgs(DataRow dataRow)
		{
			DataRow = dataRow;
		}

		public DataRow DataRow { get; private set; }
	}

	public delegate void AddingDataRowEventHandler(object sender, AddingDataRowEventArgs e);

	/// <summary>
	/// The blank space above or below a detail grid.
	/// </summary>
	public class Margin
	{
		public int Height { get; set; }
	}

	/// <summary>
	/// The pane of row selectors at the left of a grid control.
	/// </summary>
	public class RowSelectorPane
	{
		public bool Visible { get; set; } = true;
	}
}
