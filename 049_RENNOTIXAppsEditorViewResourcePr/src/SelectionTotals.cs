/*
 * Computes the SimpleTotals sums over the rows selected in a grid instead of over all rows. Only
 * data rows of the top-level grid count, and each is mapped to its source DataRow through the
 * DataRowView it is bound to. gridSelectionRows records that mapping for every row already
 * counted. Each selection change becomes a diff of grid rows, the matching source rows are added
 * to or removed from the totals, and a change is raised when the diff is non-empty.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Linq;
using RENNOTIX.Base.Model.EngineResourceGraph;
using RENNOTIX.Apps.Editor.XceedGrid;
using RENNOTIX.Tools.G2Utility;

namespace RENNOTIX.Apps.Editor.View.ResourceProfiler {
    internal sealed class SelectionTotals : SimpleTotals {
        /// <summary>
        /// Fields and handlers are set before Reset, which reads the grid's current selection.
        /// </summary>
        public SelectionTotals(GridControlEx gridControl, DataTable srcTable, RuntimeResourceList list)
            : base(srcTable, list.NonDataColumnCount) {
            this.gridControl = gridControl;
            this.list = list;
            list.DataColumnCollectionChanging += list_DataColumnCollectionChanging;
            gridControl.SelectedRowsChanged += gridControl_SelectedRowsChanged;
            Reset();
        }

        /// <summary>
        /// Maps each counted grid row to its source row, so a removal uses the source row recorded
        /// when the grid row was added.
        /// </summary>
        readonly Dictionary<Xceed.Grid.DataRow, DataRow> gridSelectionRows = new Dictionary<Xceed.Grid.DataRow, DataRow>();

        protected override void Dispose(bool disposing) {
            if (disposing) {
                if (gridControl != null) {
                    gridControl.SelectedRowsChanged -= gridControl_SelectedRowsChanged;
                    gridControl = null;
                }
                if (list != null) {
                    list.DataColumnCollectionChanging -= list_DataColumnCollectionChanging;
                    list = null;
                }
            }
            base.Dispose(disposing);
        }
        protected override void Clear() {
            base.Clear();
            gridSelectionRows.Clear();
        }
        /// <summary>
        /// After the base reset, seeds the map with the current top-level selection.
        /// </summary>
        protected override void Reset() {
            base.Reset();
            foreach (var gridRow in GetRootGridDataRows(gridControl.SelectedRows)) {
                gridSelectionRows.Add(gridRow, GetDataRow(gridRow));
            }
        }
        protected override IEnumerable<DataRow> GetVisibleRowsFromModel() {
            return from gridRow in GetRootGridDataRows(gridControl.SelectedRows) select GetDataRow(gridRow);
        }

        void gridControl_SelectedRowsChanged(object sender, CollectionChangeEventArgs e) {
            // Selection events that arrive before the source table is initialized are ignored.
            if (!SrcTable.IsInitialized) {
                return;
            }

            DiffList<Xceed.Grid.DataRow> changeset = new DiffList<Xceed.Grid.DataRow>();

            switch (e.Action) {
                case CollectionChangeAction.Add:
                    // The added element counts only if it is a top-level data row.
                    changeset.AddRange(GetRootGridDataRows(new object[] { e.Element }));
                    break;
                case CollectionChangeAction.Remove:
                    // Only rows already recorded are removed, which keeps the dictionary lookup in
                    // the loop below from failing.
                    Xceed.Grid.DataRow removedRow = e.Element as Xceed.Grid.DataRow;
                    if (removedRow != null && gridSelectionRows.ContainsKey(removedRow)) {
                        changeset.Remove(removedRow);
                    }
                    break;
                case CollectionChangeAction.Refresh:
                    // The current selection goes in as added and every recorded row as removed.
                    changeset.AddRange(GetRootGridDataRows(gridControl.SelectedRows));
                    changeset.RemoveRange(gridSelectionRows.Keys);
                    break;
            }

            foreach (var gridRow in changeset.Added) {
                DataRow srcRow = GetDataRow(gridRow);
                gridSelectionRows.Add(gridRow, srcRow);
                AddVisibleRow(srcRow);
            }
            foreach (var gridRow in changeset.Removed) {
                DataRow srcRow = gridSelectionRows[gridRow];
                gridSelectionRows.Remove(gridRow);
                RemoveVisibleRow(srcRow);
            }

            if (!changeset.IsEmpty) {
                RaiseChanged();
            }
        }
        /// <summary>
        /// A row whose grid has no parent grid belongs to the top-level grid; rows of nested grids
        /// and non-data rows are dropped.
        /// </summary>
        static IEnumerable<Xceed.Grid.DataRow> GetRootGridDataRows(IEnumerable rows) {
            return rows.OfType<Xceed.Grid.DataRow>().Where(gridRow => gridRow.ParentGrid.ParentGrid == null);
        }
        void list_DataColumnCollectionChanging(object sender, CollectionChangeEventArgs e) {
            // Column changes of the resource list invalidate the columns the totals are kept for.
            InvalidateColumns();
        }

        /// <summary>
        /// The cast throws if the row is not bound to a DataRowView.
        /// </summary>
        static System.Data.DataRow GetDataRow(Xceed.Grid.DataRow gridRow) {
            DataRowView dataRowView = (DataRowView)gridRow.SourceObject;
            return dataRowView.Row;
        }

        GridControlEx gridControl;
        RuntimeResourceList list;
    }
}
