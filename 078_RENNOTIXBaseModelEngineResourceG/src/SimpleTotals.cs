/*
 * Keeps a single sum row over a set of visible source rows and updates it step by step. Subclasses
 * supply the visible rows through GetVisibleRowsFromModel. Reset rebuilds both the set and the
 * sums from that list, and it also runs when the source table raises Initialized. Table edits
 * change the sums only for rows in the set.
 */
namespace RENNOTIX.Base.Model.EngineResourceGraph {
  using System;
  using System.Linq;
  using System.Collections.Generic;
  using System.Data;
  using G2Debug=RENNOTIX.Tools.Base.G2Debug;
  using RENNOTIX.Tools.Base;
  using RENNOTIX.Tools.BudgetModel;
  using RENNOTIX.Tools.G2Utility;


  /// <summary>
  /// Base class for totals and term totals.
  /// </summary>
  public abstract class SimpleTotals : Totals {

    /// <summary>
    /// Membership in this set decides which table changes reach the sums.
    /// </summary>
    private readonly Set<DataRow> visibleRows = new Set<DataRow>();

    protected SimpleTotals(DataTable srcTable, int nonDataColumnCount)
    : base(srcTable, nonDataColumnCount) {
      SrcTable.Initialized += srcTable_Initialized;
    }

    protected abstract IEnumerable<DataRow> GetVisibleRowsFromModel();

    protected override void Dispose(bool disposing) {
      if (disposing && SrcTable != null) {
        SrcTable.Initialized -= srcTable_Initialized;
      }
      base.Dispose(disposing);
    }

    protected override void Clear() {
      base.Clear();
      AddRow();
    }

    protected override void Reset() {
      base.Reset();
      // The set is emptied after base.Reset and before re-adding, so each visible row is counted
      // once in the rebuilt sums.
      visibleRows.Clear();
      foreach (var dataRow in GetVisibleRowsFromModel()) {
        AddVisibleRow(dataRow);
      }
    }

    public DataRow Value {
      get { return this.FindRow(); }
    }

    protected override void tableChangeEventAdapter_TableChanged(object source,
                                                                 TableChangeEventArgs e) {
      switch (e.ChangeType) {
        case TableChangeType.Change: {
          if (visibleRows.Contains(e.Row)) {
            // The old version is subtracted before the new one is added: a visible value changing
            // from 5 to 8 subtracts 5 and adds 8, a net change of +3.
            Update(e.Row, e.OldVersion.Value, false);
            Update(e.Row, e.NewVersion.Value, true);
            RaiseChanged();
          }
          break;
        }
        case TableChangeType.Remove: {
          if (visibleRows.Contains(e.Row)) {
            // A deleted row has no current version, so its old version is subtracted before the
            // row leaves the set.
            Update(e.Row, e.OldVersion.Value, false);
            visibleRows.Remove(e.Row);
            RaiseChanged();
          }
          break;
        }
      }
    }

    protected override void Update(DataRow srcRow, DataRowVersion version, bool add) {
      var sumRow = this.FindRow();
      // BeginEdit and EndEdit wrap all the column additions as one edit of the sum row.
      sumRow.BeginEdit();
      AddAllowDBNull(sumRow, srcRow, version, add);
      sumRow.EndEdit();
    }

    protected void AddVisibleRow(DataRow dataRow) {
      visibleRows.Add(dataRow);
      Update(dataRow, DataRowVersion.Current, true);
    }

    protected void RemoveVisibleRow(DataRow dataRow) {
      // Only rows still in the set are subtracted, so removing the same row twice subtracts it
      // once.
      if (visibleRows.Contains(dataRow)) {
        G2Debug.Assert(dataRow.HasVersion(DataRowVersion.Current));
        Update(dataRow, DataRowVersion.Current, false);
        visibleRows.Remove(dataRow);
      }
    }

    private void srcTable_Initialized(object sender, EventArgs e) {
      Reset();
      RaiseChanged();
    }

  }
}
