// Stands in for the collections of the Xceed Grid for WinForms (Xceed.Grid.Collections).
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;

namespace Xceed.Grid.Collections
{
	/// <summary>
	/// A plain list of grid elements.
	/// </summary>
	public class GridElementList<T> : IEnumerable<T>
	{
		protected readonly List<T> items = new List<T>();

		public int Count
		{
			get { return items.Count; }
		}

		public T this[int index]
		{
			get { return items[index]; }
		}

		public virtual void Add(T item)
		{
			items.Add(item);
		}

		public bool Contains(T item)
		{
			return items.Contains(item);
		}

		public int IndexOf(T item)
		{
			return items.IndexOf(item);
		}

		internal void Clear()
		{
			items.Clear();
		}

		internal void Sort(Comparison<T> comparison)
		{
			items.Sort(comparison);
		}

		public IEnumerator<T> GetEnumerator()
		{
			return items.GetEnumerator();
		}

		IEnumerator IEnumerable.GetEnumerator()
		{
			return GetEnumerator();
		}
	}

	public class RowList : GridElementList<Row>
	{
		public new void Clear()
		{
			base.Clear();
		}
	}

	public class DataRowList : GridElementList<DataRow>
	{
	}

	public class CellList : GridElementList<Cell>
	{
		/// <summary>
		/// The cell of the column of the field; null when there is none.
		/// </summary>
		public Cell this[string fieldName]
		{
			get { return items.FirstOrDefault(cell => cell.FieldName == fieldName); }
		}

		public int IndexOf(string fieldName)
		{
			return items.FindIndex(cell => cell.FieldName == fieldName);
		}
	}

	public class DetailGridList : GridElementList<DetailGrid>
	{
	}

	/// <summary>
	/// The columns of one grid, by position and by field name, with their display order.
	/// </summary>
	public class ColumnList : GridElementList<Column>
	{
		private readonly DetailGrid grid;
		private readonly List<Column> visibleOrder = new List<Column>();

		internal ColumnList(DetailGrid grid)
		{
			this.grid = grid;
		}

		public Column this[string fieldName]
		{
			get { return items.FirstOrDefault(column => column.FieldName == fieldName); }
		}

		public int IndexOf(string fieldName)
		{
			return items.FindIndex(column => column.FieldName == fieldName);
		}

		public override void Add(Column column)
		{
			items.Add(column);
			visibleOrder.Add(column);
			grid.OnColumnAdded(column);
		}

		public Column GetColumnAtVisibleIndex(int visibleIndex)
		{
			return visibleOrder[visibleIndex];
		}

		internal int GetVisibleIndex(Column column)
		{
			return visibleOrder.IndexOf(column);
		}

		internal void SetVisibleIndex(Column column, int visibleIndex)
		{
			visibleOrder.Remove(column);
			visibleOrder.Insert(Math.Max(0, Math.Min(visibleIndex, visibleOrder.Count)), column);
		}

		internal IEnumerable<Column> InVisibleOrder
		{
			get { return visibleOrder; }
		}
	}

	/// <summary>
	/// The selected rows of a grid control; every change is reported to the control.
	/// </summary>
	public class SelectedRowsList : GridElementList<Row>
	{
		private readonly GridControl gridControl;

		internal SelectedRowsList(GridControl gridControl)
		{
			this.gridControl = gridControl;
		}

		public override void Add(Row row)
		{
			if (row == null || items.Contains(row))
				return;
			items.Add(row);
			gridControl.SelectionChanged(new CollectionChangeEventArgs(CollectionChangeAction.Add, row));
		}

		public void AddRange(IEnumerable<Row> rows)
		{
			foreach (Row row in rows)
				Add(row);
		}

		public void Remove(Row row)
		{
			if (items.Remove(row))
				gridControl.SelectionChanged(new CollectionChangeEventArgs(CollectionChangeAction.Remove, row));
		}

		public new void Clear()
		{
			if (items.Count == 0)
				return;
			items.Clear();
			gridControl.SelectionChanged(new CollectionChangeEventArgs(CollectionChangeAction.Refresh, null));
		}

		internal void RemoveSilently(Row row)
		{
			items.Remove(row);
		}
	}
}
