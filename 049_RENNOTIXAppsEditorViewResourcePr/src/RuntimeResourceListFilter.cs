using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Data;
using RENNOTIX.Tools.G2Utility;
using RENNOTIX.Base.Model.EngineResourceGraph;


namespace RENNOTIX.Apps.Editor.View.ResourceProfiler
{
    /// <summary>
    /// A <see cref="DisposableUtil.ManagedStrictDisposable"/> that applies a filter to the <see cref="RuntimeResourceGrid"/> displays.
    /// </summary>
    internal sealed class RuntimeResourceListFilter : DisposableUtil.ManagedStrictDisposable
    {
        private RuntimeResourceGrid grid;
        private DataView            filteredView;

        private DataViewTotals      viewTotals;
        private SelectionTotals     selectionTotals;

        /// <summary>
        /// Constructs the filter.
        /// </summary>
        /// <param name="service">The <see cref="RuntimeResourceService"/> containing the data.</param>
        /// <param name="grid">The <see cref="RuntimeResourceGrid"/> to display the data.</param>
        public RuntimeResourceListFilter(RuntimeResourceService service, RuntimeResourceGrid grid)
        {
            this.grid = grid;

            // The view is owned by this filter and disposed with it; both totals objects are built
            // over it, so it must exist first.
            filteredView = service.DiffManager.CreateView();
            viewTotals = new DataViewTotals(filteredView, service.DiffManager.List.NonDataColumnCount);
            // Selection totals read the root grid's selection against the same table the view
            // filters.
            selectionTotals = new SelectionTotals(grid.RootGrid, filteredView.Table, service.DiffManager.List);
        }

        /// <summary>
        /// Event raised when a column is added or removed to the collection.
        /// </summary>
        internal event CollectionChangeEventHandler ColumnCollectionChanged
        {
            add
            {
                // Subscribers attach directly to the table's column collection, so handlers
                // outlive nothing here but must be removed by the caller.
                filteredView.Table.Columns.CollectionChanged += value;
            }
            remove
            {
                filteredView.Table.Columns.CollectionChanged -= value;
            }
        }

        /// <summary>
        /// Gets the <see cref="DataViewTotals"/>.
        /// </summary>
        internal DataViewTotals ViewTotals
        {
            get
            {
                return this.viewTotals;
            }
        }

        /// <summary>
        /// Gets the <see cref="SelectionTotals"/>.
        /// </summary>
        internal SelectionTotals SelectionTotals
        {
            get
            {
                return this.selectionTotals;
            }
        }

        /// <summary>
        /// Returns the filtered view of the grid.
        /// </summary>
        internal IEnumerable FilteredView
        {
            get
            {
                return filteredView;
            }
        }

        /// <summary>
        /// Accesses the columns currently in the grid.
        /// </summary>
        internal IEnumerable<DataColumn> Columns
        {
            get
            {
                return filteredView.Table.Columns.Cast<DataColumn>();
            }
        }

        /// <summary>
        /// Unbinds and rebinds the grid, applying a row filter.
        /// </summary>
        /// <param name="filter">A DataColumn filter expression</param>
        internal void SetFilter(string filter)
        {
            grid.RootGrid.BeginInit();                  // Prevent updates while data is being rebound.
            // Unbinding first means the grid does not react row by row while the view is
            // refiltered below.
            grid.BindRootGrid(false);

            // Assigning RowFilter makes the DataView re-evaluate every row, so skip it when the
            // expression is unchanged; the grid is still rebound either way.
            if (filteredView.RowFilter != filter)
            {
                filteredView.RowFilter = filter;
            }

            // Rebinding before EndInit lets the grid pick up the filtered rows in one pass when
            // updates resume.
            grid.BindRootGrid(true);                    // Restore the updates.
            grid.RootGrid.EndInit();
        }

        protected override void DisposeManagedResources()
        {
            // Totals are disposed before the view they observe, and the grid reference is only
            // dropped, never disposed, since it is not owned here.
            DisposableUtil.DisposeAndNull(ref this.viewTotals);
            DisposableUtil.DisposeAndNull(ref this.selectionTotals);
            DisposableUtil.DisposeAndNull(ref this.filteredView);
            this.grid = null;
        }
    }
}
