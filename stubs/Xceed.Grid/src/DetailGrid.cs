// Stands in for Xceed.Grid.DetailGrid of the Xceed Grid for WinForms: a grid of data rows bound to
// a data source, nested under a data row of its parent grid (the root grid has no parent).
using System;
using System.Collections;
using System.ComponentModel;
using System.Linq;
using System.Windows.Forms;
using Xceed.Grid.Collections;

namespace Xceed.Grid
{
	public class DetailGrid : GridElement, ISupportInitialize
	{
		private readonly ColumnList columns;
		private readonly RowList headerRows = new RowList();
		private readonly DataRowList dataRows = new DataRowList();
		private readonly DetailGridList detailGridTemplates = new DetailGridList();
		private readonly FixedColumnSplitter fixedColumnSplitter;
		private DataRow dataRowTemplate;
		private GridControl gridControl;
		private DetailGrid parentGrid;
		private DataRow parentDataRow;
		private object dataSource;
		private bool collapsed = true;
		private bool bound;
		private int initCount;

		public DetailGrid()
		{
			columns = new ColumnList(this);
			fixedColumnSplitter = new FixedColumnSplitter(this);
			DataRowTemplate = new DataRow();
		}

		internal DetailGrid(GridControl gridControl)
			: this()
		{
			this.gridControl = gridControl;
			collapsed = false;
		}

		public event InitializingDetailGridEventHandler InitializingDetailGrid;

		public event ColumnAddedEventHandler ColumnAdded;

		public event EventHandler CollapsedChanged;

		public event AddingDataRowEventHandler AddingDataRow;

		/// <summary>
		/// Raised when the grid goes away with the row or control holding it.
		/// </summary>
		public event EventHandler Disposed;

		public bool AllowCellNavigation { get; set; }

		public Margin TopMargin { get; } = new Margin();

		public Margin BottomMargin { get; } = new Margin();

		public object Tag { get; set; }

		public override GridControl GridControl
		{
			get { return gridControl; }
		}

		public DetailGrid ParentGrid
		{
			get { return parentGrid; }
		}

		public DataRow ParentDataRow
		{
			get { return parentDataRow; }
		}

		public ColumnList Columns
		{
			get { return columns; }
		}

		public RowList HeaderRows
		{
			get { return headerRows; }
		}

		/// <summary>
		/// A detail grid reads its data source when its rows are first asked for, so nested data
		/// is only read as far as it is shown.
		/// </summary>
		public DataRowList DataRows
		{
			get
			{
				if (!bound)
					Rebind();
				return dataRows;
			}
		}

		public DetailGridList DetailGridTemplates
		{
			get { return detailGridTemplates; }
		}

		public FixedColumnSplitter FixedColumnSplitter
		{
			get { return fixedColumnSplitter; }
		}

		public DataRow DataRowTemplate
		{
			get { return dataRowTemplate; }
			set
			{
				dataRowTemplate = value ?? new DataRow();
				dataRowTemplate.parentGrid = this;
				foreach (Column column in columns)
				{
					if (dataRowTemplate.Cells.Count <= column.Index)
						dataRowTemplate.Cells.Add(new DataCell(column) { parentRow = dataRowTemplate });
				}
			}
		}

		public object DataSource
		{
			get { return dataSource; }
			set
			{
				UnhookDataSource();
				dataSource = value;
				var bindingList = dataSource as IBindingList;
				if (bindingList != null)
					bindingList.ListChanged += DataSource_ListChanged;
				bound = false;
				if (parentGrid == null || !collapsed)
					Rebind();
				if (gridControl != null && parentGrid == null)
					gridControl.RaiseDataSourceChanged();
			}
		}

		public bool Collapsed
		{
			get { return collapsed; }
			set
			{
				if (collapsed == value)
					return;
				collapsed = value;
				if (CollapsedChanged != null)
					CollapsedChanged(this, EventArgs.Empty);
				if (gridControl != null)
					gridControl.LayoutChanged();
			}
		}

		/// <summary>
		/// The data rows in the order shown; with recursive set, each row is followed by the rows
		/// of its expanded detail grids.
		/// </summary>
		public DataRow[] GetSortedDataRows(bool recursive)
		{
			var result = new System.Collections.Generic.List<DataRow>();
			foreach (DataRow row in DataRows)
			{
				result.Add(row);
				if (recursive)
				{
					foreach (DetailGrid detail in row.DetailGrids)
					{
						if (!detail.Collapsed)
							result.AddRange(detail.GetSortedDataRows(true));
					}
				}
			}
			return result.ToArray();
		}

		internal void RaiseDisposed()
		{
			foreach (DataRow row in dataRows)
			{
				foreach (DetailGrid detail in row.DetailGrids)
					detail.RaiseDisposed();
			}
			if (Disposed != null)
				Disposed(this, EventArgs.Empty);
		}

		public void Expand()
		{
			Collapsed = false;
		}

		public void Collapse()
		{
			Collapsed = true;
		}

		public void BeginInit()
		{
			initCount++;
		}

		public void EndInit()
		{
			if (initCount > 0 && --initCount == 0)
				Rebind();
		}

		/// <summary>
		/// Gives every data row a detail grid for each of the detail grid templates.
		/// </summary>
		public void UpdateDetailGrids()
		{
			foreach (DataRow row in dataRows)
				AddDetailGrids(row);
			if (gridControl != null)
				gridControl.LayoutChanged();
		}

		internal void Rebind()
		{
			if (initCount > 0 || (gridControl != null && gridControl.Initializing))
				return;
			bound = true;
			IList list = dataSource == null ? null : ListBindingHelper.GetList(dataSource) as IList;
			PropertyDescriptorCollection properties = dataSource == null ? null : ListBindingHelper.GetListItemProperties(dataSource);
			if (properties != null)
			{
				foreach (PropertyDescriptor property in properties)
				{
					if (!property.IsBrowsable)
						continue;
					Column column = columns[property.Name];
					if (column == null)
					{
						column = new Column(property.Name, property.PropertyType) { Title = property.DisplayName };
						column.Property = property;
						columns.Add(column);
					}
					else
					{
						column.Property = property;
					}
				}
			}

			var selected = gridControl == null ? null : gridControl.SelectedRows;
			bool hadSelection = false;
			foreach (DataRow old in dataRows)
			{
				if (selected != null && selected.Contains(old))
				{
					selected.RemoveSilently(old);
					hadSelection = true;
				}
			}
			foreach (DataRow old in dataRows)
			{
				foreach (DetailGrid detail in old.DetailGrids)
					detail.RaiseDisposed();
			}
			dataRows.Clear();
			if (list != null)
			{
				foreach (object item in list)
				{
					var row = new DataRow(this, item);
					foreach (Cell templateCell in dataRowTemplate.Cells)
					{
						var cell = new DataCell(templateCell.ParentColumn)
						{
							parentRow = row,
							mouseEnter = templateCell.mouseEnter,
							mouseLeave = templateCell.mouseLeave,
							doubleClick = templateCell.doubleClick,
							CellViewerManager = templateCell.CellViewerManager,
							CellEditorManager = templateCell.CellEditorManager
						};
						row.Cells.Add(cell);
					}
					row.ShowPlusMinus = dataRowTemplate.ShowPlusMinus;
					row.AutoHeightMode = dataRowTemplate.AutoHeightMode;
					var adding = new AddingDataRowEventArgs(row);
					if (parentGrid == null && gridControl != null)
						gridControl.RaiseAddingDataRow(adding);
					else if (AddingDataRow != null)
						AddingDataRow(this, adding);
					dataRows.Add(row);
					AddDetailGrids(row);
				}
				// In this stub, rows are sorted only by the first column in display order that has
				// a sort direction. The Xceed grid sorts by several columns in turn.
				Column sortColumn = columns.InVisibleOrder.FirstOrDefault(column => column.SortDirection != SortDirection.None);
				if (sortColumn != null)
					dataRows.Sort((a, b) => (sortColumn.SortDirection == SortDirection.Descending ? -1 : 1) * (sortColumn.DataComparer ?? Comparer.Default).Compare(a.Cells[sortColumn.Index].Value, b.Cells[sortColumn.Index].Value));
			}
			if (gridControl != null)
			{
				if (hadSelection)
					gridControl.OnSelectionReset();
				gridControl.LayoutChanged();
			}
		}

		internal void OnColumnAdded(Column column)
		{
			column.parentGrid = this;
			dataRowTemplate.Cells.Add(new DataCell(column) { parentRow = dataRowTemplate });
			if (parentGrid == null && gridControl != null)
				gridControl.RaiseColumnAdded(column);
			else if (ColumnAdded != null)
				ColumnAdded(this, new ColumnAddedEventArgs(column));
		}

		private void AddDetailGrids(DataRow row)
		{
			foreach (DetailGrid template in detailGridTemplates.Skip(row.DetailGrids.Count).ToList())
			{
				var detailGrid = new DetailGrid
				{
					gridControl = gridControl,
					parentGrid = this,
					parentDataRow = row
				};
				foreach (Row headerRow in template.HeaderRows)
					detailGrid.HeaderRows.Add(headerRow.CloneForGrid());
				foreach (DetailGrid nested in template.DetailGridTemplates)
					detailGrid.DetailGridTemplates.Add(nested);
				detailGrid.dataRowTemplate.ShowPlusMinus = template.DataRowTemplate.ShowPlusMinus;
				detailGrid.AllowCellNavigation = template.AllowCellNavigation;
				detailGrid.TopMargin.Height = template.TopMargin.Height;
				detailGrid.BottomMargin.Height = template.BottomMargin.Height;
				// A detail grid made from a template gets the handlers wired on the template.
				detailGrid.CollapsedChanged = template.CollapsedChanged;
				detailGrid.ColumnAdded = template.ColumnAdded;
				detailGrid.AddingDataRow = template.AddingDataRow;
				detailGrid.InitializingDetailGrid = template.InitializingDetailGrid;
				foreach (Row headerRow in detailGrid.HeaderRows)
					headerRow.parentGrid = detailGrid;
				// The detail grid has the columns of its template, announced through the
				// template's ColumnAdded handlers wired above.
				foreach (Column column in template.Columns)
				{
					detailGrid.Columns.Add(new Column(column.FieldName, column.DataType)
					{
						Title = column.Title,
						Visible = column.Visible,
						Width = column.Width,
						Property = column.Property,
						SortDirection = column.SortDirection,
						CellViewerManager = column.CellViewerManager,
						CellEditorManager = column.CellEditorManager
					});
				}
				row.DetailGrids.Add(detailGrid);
				detailGrid.dataSource = template.DataSource;

				var args = new InitializingDetailGridEventArgs(detailGrid);
				if (parentGrid == null && gridControl != null)
					gridControl.RaiseInitializingDetailGrid(args);
				else if (InitializingDetailGrid != null)
					InitializingDetailGrid(this, args);
			}
		}

		private void UnhookDataSource()
		{
			var bindingList = dataSource as IBindingList;
			if (bindingList != null)
				bindingList.ListChanged -= DataSource_ListChanged;
		}

		private void DataSource_ListChanged(object sender, ListChangedEventArgs e)
		{
			if (e.ListChangedType == ListChangedType.ItemChanged)
			{
				if (gridControl != null)
					gridControl.Invalidate();
				return;
			}
			Rebind();
		}
	}
}
