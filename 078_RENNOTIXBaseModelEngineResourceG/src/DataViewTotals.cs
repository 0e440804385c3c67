namespace RENNOTIX.Base.Model.EngineResourceGraph {
  using System;
  using System.Collections.Generic;
  using System.Collections.Specialized;
  using System.Data;
  using System.Linq;
  using RENNOTIX.Tools.BudgetModel;
  using RENNOTIX.Tools.G2Utility;
  using RENNOTIX.Tools.G2Utility.Collections;
  using G2Debug=RENNOTIX.Tools.Base.G2Debug;

  /// <summary>
  /// These are totals from a data view. It tracks the data view and makes sure the
  /// sums are updated when the data view changes. Please note that changes to the
  /// underlying datatable will update the totals, but changes to the data view itself
  /// (e.g. change in sort order will update the totals).
  /// </summary>
  public sealed class DataViewTotals : SimpleTotals {

    /// <summary>
    /// This wraps the view's list-change events as collection-change events, so row adds and
    /// removals can be applied one at a time.
    /// </summary>
    private NotifyCollectionChangedBindingListAdapter adapter;
    // We need this to be able to access other status properties from the
    // data view (the backing for adapter)
    private DataView srcView;

    public DataViewTotals(DataView srcView, int nonDataColumnCount)
        : base(srcView.Table, nonDataColumnCount) {
      this.srcView = srcView;
      this.adapter = new NotifyCollectionChangedBindingListAdapter(srcView);
      adapter.CollectionChanged += adapter_CollectionChanged;
      // The totals are seeded from the rows the view already shows; later changes arrive as
      // deltas.
      Reset();
    }

    public DataView View {
      get { return srcView; }
    }

    protected override void Dispose(bool disposing) {
      if (disposing) {
        if (adapter != null) {
          // Unhooking before disposing stops late events from reaching a detached totals object.
          adapter.CollectionChanged -= adapter_CollectionChanged;
        }
        DisposableUtil.DisposeAndNull(ref adapter);
        if (srcView != null) {
          srcView = null;
        }
      }
      base.Dispose(disposing);
    }

    /// <summary>
    /// Only rows that pass the view's filter count toward the totals.
    /// </summary>
    protected override IEnumerable<DataRow> GetVisibleRowsFromModel() {
      return srcView.Cast<DataRowView>().Select(rowView => rowView.Row);
    }

    private void adapter_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e) {
      // Events fired while the table is still initializing are ignored. srcTable_Initialized
      // rebuilds everything once it finishes.
      if (!srcView.Table.IsInitialized) {
        return;
      }
      switch(e.Action) {
        case NotifyCollectionChangedAction.Add:
        case NotifyCollectionChangedAction.Remove:
        case NotifyCollectionChangedAction.Replace: {
          // Old rows are subtracted before new ones are added, so a Replace of the same row nets
          // out.
          if (e.Action == NotifyCollectionChangedAction.Replace ||
              e.Action == NotifyCollectionChangedAction.Remove) {
            foreach (DataRowView item in e.OldItems) {
              RemoveVisibleRow(item.Row);
            }
          }
          if (e.Action == NotifyCollectionChangedAction.Add ||
              e.Action == NotifyCollectionChangedAction.Replace) {
            foreach (DataRowView item in e.NewItems) {
              AddVisibleRow(item.Row);
            }
          }
          RaiseChanged();
          break;
        }
        case NotifyCollectionChangedAction.Reset: {
          // A full rebuild is used when the view cannot say which rows changed, such as after a
          // filter change.
          Reset();
          RaiseChanged();
          break;
        }
        case NotifyCollectionChangedAction.Move: {
          // Nothing needs to be done as we dont care about order here
          break;
        }
        default: {
          break;
        }
      }
    }
  }
}
