namespace RENNOTIX.Base.Model.EngineResourceGraph {
  using System;
  using System.Collections.Generic;
  using System.ComponentModel;
  using System.Data;
  using System.Linq;
  using RENNOTIX.Base.Model.Budgets;
  using RENNOTIX.Tools.BudgetModel;

  /// <summary>
  /// Sums of the data columns of a source table, one row a key. The source table's first
  /// nonDataColumnCount columns are not summed; of the others, the StorageSize and int columns
  /// get a column of the same name here. The key columns are made by the first AddRow, one a key
  /// value, put in front and made the primary key. Changes of the source table reach derived
  /// classes as tableChangeEventAdapter_TableChanged calls.
  /// </summary>
  public abstract class Totals : IDisposable {

    private readonly DataTable table = new DataTable("Totals");
    private readonly Dictionary<string, DataRow> rowsByKey = new Dictionary<string, DataRow>();
    private readonly int nonDataColumnCount;
    private int keyColumnCount = -1;

    protected Totals(DataTable srcTable, int nonDataColumnCount) {
      this.SrcTable = srcTable;
      this.nonDataColumnCount = nonDataColumnCount;
      for (int i = nonDataColumnCount; i < srcTable.Columns.Count; i++) {
        AddDataColumn(srcTable.Columns[i]);
      }
      srcTable.Columns.CollectionChanged += srcColumns_CollectionChanged;
      srcTable.RowChanged += srcTable_RowChanged;
      srcTable.RowDeleting += srcTable_RowDeleting;
      srcTable.TableCleared += srcTable_TableCleared;
      srcTable.Initialized += srcTable_Initialized;
    }

    /// <summary>
    /// Signaled when the totals have changed.
    /// </summary>
    public event Action Changed;

    protected DataTable SrcTable { get; private set; }

    public void Dispose() {
      Dispose(true);
      GC.SuppressFinalize(this);
    }

    protected virtual void Dispose(bool disposing) {
      if (disposing && SrcTable != null) {
        SrcTable.Columns.CollectionChanged -= srcColumns_CollectionChanged;
        SrcTable.RowChanged -= srcTable_RowChanged;
        SrcTable.RowDeleting -= srcTable_RowDeleting;
        SrcTable.TableCleared -= srcTable_TableCleared;
        SrcTable.Initialized -= srcTable_Initialized;
      }
    }

    /// <summary>
    /// Drops every totals row.
    /// </summary>
    protected virtual void Clear() {
      rowsByKey.Clear();
      table.Rows.Clear();
    }

    /// <summary>
    /// Rebuilds the totals from the source table. Derived classes add the source rows after
    /// calling this.
    /// </summary>
    protected virtual void Reset() {
      Clear();
    }

    protected abstract void tableChangeEventAdapter_TableChanged(object source, TableChangeEventArgs e);

    /// <summary>
    /// Adds (add true) or subtracts the given version of a source row.
    /// </summary>
    protected abstract void Update(DataRow srcRow, DataRowVersion version, bool add);

    /// <summary>
    /// The source columns are changing: the totals are summed again from the source rows.
    /// </summary>
    protected void InvalidateColumns() {
      Reset();
      RaiseChanged();
    }

    protected void RaiseChanged() {
      if (Changed != null) {
        Changed();
      }
    }

    protected DataRow AddRow(params object[] key) {
      if (keyColumnCount < 0) {
        keyColumnCount = key.Length;
        var keyColumns = new DataColumn[key.Length];
        for (int i = 0; i < key.Length; i++) {
          string name = key[i].GetType().Name;
          keyColumns[i] = table.Columns.Add(table.Columns.Contains(name) ? name + i : name, key[i].GetType());
          keyColumns[i].SetOrdinal(i);
        }
        table.PrimaryKey = keyColumns;
      }
      var row = table.NewRow();
      for (int i = 0; i < key.Length; i++) {
        row[i] = key[i];
      }
      table.Rows.Add(row);
      rowsByKey.Add(GetKeyString(key), row);
      return row;
    }

    /// <summary>
    /// The row of the key; or null when there is none.
    /// </summary>
    protected DataRow FindRow(params object[] key) {
      DataRow row;
      rowsByKey.TryGetValue(GetKeyString(key), out row);
      return row;
    }

    protected void DeleteRow(params object[] key) {
      string keyString = GetKeyString(key);
      DataRow row;
      if (rowsByKey.TryGetValue(keyString, out row)) {
        rowsByKey.Remove(keyString);
        table.Rows.Remove(row);
      }
    }

    /// <summary>
    /// A row of the totals table that is not in it, all DBNull, to sum other rows into.
    /// </summary>
    protected DataRow CreateDetachedRow() {
      return table.NewRow();
    }

    /// <summary>
    /// Adds the data columns of a totals row to dstRow; a null srcRow adds nothing.
    /// </summary>
    protected void AddAllowDBNull(DataRow dstRow, DataRow srcRow) {
      if (srcRow != null) {
        AddAllowDBNull(dstRow, srcRow, DataRowVersion.Current, true);
      }
    }

    /// <summary>
    /// Adds (add true) or subtracts the given version of srcRow's values to dstRow, column by
    /// column name. DBNull in srcRow leaves the total alone; DBNull in dstRow counts as zero.
    /// </summary>
    protected void AddAllowDBNull(DataRow dstRow, DataRow srcRow, DataRowVersion version, bool add) {
      for (int i = Math.Max(keyColumnCount, 0); i < table.Columns.Count; i++) {
        var column = table.Columns[i];
        if (!srcRow.Table.Columns.Contains(column.ColumnName)) {
          continue;
        }
        object value = srcRow[column.ColumnName, version];
        if (value is DBNull) {
          continue;
        }
        object total = dstRow[i];
        if (value is StorageSize) {
          var size = add ? (StorageSize)value : -(StorageSize)value;
          dstRow[i] = total is DBNull ? size : (StorageSize)total + size;
        } else {
          int number = add ? (int)value : -(int)value;
          dstRow[i] = total is DBNull ? number : (int)total + number;
        }
      }
    }

    private void AddDataColumn(DataColumn srcColumn) {
      if ((srcColumn.DataType == typeof(StorageSize) || srcColumn.DataType == typeof(int))
          && !table.Columns.Contains(srcColumn.ColumnName)) {
        var column = table.Columns.Add(srcColumn.ColumnName, srcColumn.DataType);
        column.Caption = srcColumn.Caption;
      }
    }

    private static string GetKeyString(object[] key) {
      return string.Join("\u0001", key.Select(value => Convert.ToString(value)));
    }

    private void srcColumns_CollectionChanged(object sender, CollectionChangeEventArgs e) {
      if (e.Action == CollectionChangeAction.Add) {
        AddDataColumn((DataColumn)e.Element);
      }
    }

    private void srcTable_RowChanged(object sender, DataRowChangeEventArgs e) {
      // While the table initializes, rows are summed by the Reset that Initialized brings.
      if (!SrcTable.IsInitialized) {
        return;
      }
      switch (e.Action) {
        case DataRowAction.Add:
          tableChangeEventAdapter_TableChanged(this, new TableChangeEventArgs(TableChangeType.Add, e.Row, null, DataRowVersion.Current));
          break;
        case DataRowAction.Change:
          // The source table accepts its changes after each edit, so Original holds the values
          // before this one.
          tableChangeEventAdapter_TableChanged(this, new TableChangeEventArgs(TableChangeType.Change, e.Row,
              e.Row.HasVersion(DataRowVersion.Original) ? DataRowVersion.Original : (DataRowVersion?)null, DataRowVersion.Current));
          break;
      }
    }

    private void srcTable_RowDeleting(object sender, DataRowChangeEventArgs e) {
      if (SrcTable.IsInitialized && e.Action == DataRowAction.Delete) {
        tableChangeEventAdapter_TableChanged(this, new TableChangeEventArgs(TableChangeType.Remove, e.Row, DataRowVersion.Current, null));
      }
    }

    private void srcTable_TableCleared(object sender, DataTableClearEventArgs e) {
      tableChangeEventAdapter_TableChanged(this, new TableChangeEventArgs(TableChangeType.Reset, null, null, null));
    }

    private void srcTable_Initialized(object sender, EventArgs e) {
      tableChangeEventAdapter_TableChanged(this, new TableChangeEventArgs(TableChangeType.Reset, null, null, null));
    }
  }
}
