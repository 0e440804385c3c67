/*
 * Extends the Xceed grid with deferred data binding, tooltips for truncated cells, hovered-cell
 * tracking and expand/collapse actions. A DataSource set before the control first becomes visible
 * is held in a field and handed to the base grid on first show. Hover and collapse handlers are
 * attached to each detail grid and cell template as they are created, and they keep hoveredCell
 * and two counters current. The counters drive the CollapsedRowsSelected and ExpandedRowsSelected
 * conditions, which enable the three tree actions. Recursive expansion first raises
 * ExpandingRowsRecursively so handlers can cancel it or supply node IDs.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics.CodeAnalysis;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using RENNOTIX.Tools.ActionSystem;
using RENNOTIX.Tools.Base;
using RENNOTIX.Tools.G2Utility;
using RENNOTIX.ToolsBase.Controls;
using Xceed.Grid;
using Xceed.Grid.Collections;
using Action = RENNOTIX.Tools.ActionSystem.Action;

namespace RENNOTIX.Apps.Editor.XceedGrid
{
	public class GridControlEx : Xceed.Grid.GridControl, IKeyboardShortcutScope
	{
        private ExpandingRowsRecursivelyHandler expandingRowsRecursively;

		/// <summary>
		/// Counts detail grids of selected data rows whose plus/minus is not hidden; the next field
		/// counts the expanded ones. Both are kept current by UpdateExpandCollapseConditions.
		/// </summary>
		private int selectedRowDetailGridCount;
		private int selectedRowExpandedDetailGridCount;
		private bool autoToolTips;
		private ToolTip toolTip;
		private Cell hoveredCell;
        /// <summary>
        /// Set only while the DataSource setter runs, so OnDataSourceChanged can detect assignments
        /// made through the base property.
        /// </summary>
        private readonly ScopeFlag newDataSourceChanging = new ScopeFlag();
        private readonly ActionGroup treeActions = new ActionGroup((string)null);
        private readonly SimpleCondition collapsedRowsSelected = new SimpleCondition(null);
        private readonly SimpleCondition expandedRowsSelected = new SimpleCondition(null);
        private readonly Action expandSelectedFully;
        private readonly Action expandSelected;
        private readonly Action collapseSelected;

		/// <summary>
		/// Becomes true on the first visible change; until then the data source waits in the field
		/// below.
		/// </summary>
		private bool shown;
		private object dataSource;

		/// <summary>
		/// Hides the base property, so assignments made through a plain GridControl reference
		/// bypass the deferral and trip the assertion in OnDataSourceChanged.
		/// </summary>
		public new object DataSource
		{
			get
			{
				if (shown)
				{
					return base.DataSource;
				}
				return dataSource;
			}
			set
			{
                // The flag covers both branches, because the base assignment raises
                // OnDataSourceChanged synchronously.
                using (newDataSourceChanging.Set())
                {
                    if (shown)
                    {
                        base.DataSource = value;
                    }
                    else
                    {
                        dataSource = value;
                    }
                }
			}
		}

		[Category("Behavior")]
		public bool AutoToolTips
		{
			get { return autoToolTips; }
			set
			{
				autoToolTips = value;
				if (!autoToolTips)
				{
					HideAutoToolTip();
				}
			}
		}

		[Browsable(false)]
		public Cell HoveredCell
		{
			get { return hoveredCell; }
		}

		public Row CurrentRow
		{
			get { return base.CurrentRow; }
			set
			{
				base.CurrentRow = value;
				// If the row is already selected, a multi-row selection is kept; otherwise the
				// selection becomes just this row.
				if (!SelectedRows.Contains(value))
				{
					SelectedRows.Clear();
					SelectedRows.Add(value);
				}
			}
		}

		public bool IsRootGridCurrent
		{
			get { return CurrentGrid.IsRootGrid(); }
		}

		/// <summary>
		/// Performs focus, so shouldn't be called until the control is fully initialized.
		/// </summary>
		public void SelectHoveredCell()
		{
			if (hoveredCell != null && CurrentCell != hoveredCell)
			{
				if (AllowCellNavigation)
				{
					// When cell navigation is off, the hovered cell's whole row is selected
					// instead.
					CurrentCell = hoveredCell;
				}
				else
				{
					CurrentRow = hoveredCell.ParentRow;
				}
			}
		}
		
        public GridControlEx()
		{
			this.InactiveSelectionBackColor = SystemColors.Control; // Change the background color for the selected cells/rows when the control is not focused.
			this.InactiveSelectionForeColor = SystemColors.ControlText; // Change the foreground color for the selected cells/rows when the control is not focused.
			this.Trimming = StringTrimming.EllipsisCharacter;

			this.toolTip = new ToolTip();
			// These hooks put hover listeners on the root grid's cells; detail grids get the same
			// hooks in OnInitializingDetailGrid.
			this.ColumnAdded += OnColumnAdded;
			this.InitializingDetailGrid += OnInitializingDetailGrid;

            // Both expand actions are enabled only while some selected detail grid is collapsed,
            // and collapse only while some is expanded.
            this.expandSelectedFully = new DelegateAction(null, "Expand Selected Fully", CollapsedRowsSelected, OnExpandSelectedRecursively);
            this.expandSelectedFully.Shortcut = Keys.Add | Keys.Shift;
            this.expandSelected = new DelegateAction(null, "Expand Selected", CollapsedRowsSelected, OnExpandSelected);
            this.expandSelected.Shortcut = Keys.Add;
            this.collapseSelected = new DelegateAction(null, "Collapse Selected", ExpandedRowsSelected, OnCollapseSelected);
            this.collapseSelected.Shortcut = Keys.Subtract;

            TreeActions.AddAction(expandSelectedFully, true);
            TreeActions.AddAction(expandSelected, true);
            TreeActions.AddAction(collapseSelected, true);
		}

        public ActionGroup TreeActions { get { return treeActions; } }

        public SimpleCondition CollapsedRowsSelected { get { return collapsedRowsSelected; } }

        public SimpleCondition ExpandedRowsSelected { get { return expandedRowsSelected; } }

        public event ExpandingRowsRecursivelyHandler ExpandingRowsRecursively
        {
            add { expandingRowsRecursively += value; }
            remove { expandingRowsRecursively -= value; }
        }

        public void ExpandSelectedRowsRecursively()
        {
            // Only data rows are passed on; other row kinds in the selection are ignored.
            var args = new ExpandingRowsRecursivelyEventArgs(SelectedRows.OfType<DataRow>());
            RaiseExpandingRowsRecursively(args);
            if (args.Cancel)
            {
                return;
            }
            // A new set per call means node IDs are de-duplicated within one expansion only.
            ExpandRowsRecursively(args.RowsToExpand, new Set<object>(), args.GetNodeID);
        }

        public void ExpandSelectedRows()
        {
            foreach (DataRow selectedRow in SelectedRows.OfType<DataRow>())
            {
                foreach (DetailGrid detailGrid in selectedRow.DetailGrids)
                {
                    detailGrid.Expand();
                }
            }
        }

        public void CollapseSelectedRows()
        {
            // The selection is copied first, so collapsing, which may change SelectedRows, doesn't
            // disturb the loop.
            foreach (DataRow selectedRow in SelectedRows.OfType<DataRow>().ToList())
            {
                foreach (DetailGrid detailGrid in selectedRow.DetailGrids)
                {
                    detailGrid.Collapse();
                }
            }
        }

        public bool HandleShortcutKey(Keys keys)
        {
            switch (keys)
            {
                // Without KP: Shift registers as Shift + OemPlus
                case Keys.Oemplus:
                    expandSelected.ExecuteOnly();
                    return true;
                
                case Keys.Oemplus | Keys.Shift:
                    expandSelectedFully.ExecuteOnly();
                    return true;
                
                case Keys.OemMinus:
                    collapseSelected.ExecuteOnly();
                    return true;
                
                // Other keys, including the keypad Add and Subtract shortcuts assigned in the
                // constructor, are matched by the action group.
                default:
                    return TreeActions.HandleShortcut(keys);
            }
        }

        public bool HandleShortcutKeyDown(Keys keys, int repeatCount, bool wasKeyDown)
        {
            return HandleShortcutKey(keys);
        }

        public bool HandleShortcutKeyUp(Keys keys)
        {
            // Key-up is never handled; SupportedEvents announces key-down only.
            return false;
        }

        public KeyboardShortcutScopeEventType SupportedEvents
        {
            get { return KeyboardShortcutScopeEventType.eKEY_DOWN; }
        }

		protected override void Dispose( bool disposing )
		{
			if (disposing)
			{
				DisposableUtil.DisposeAndNull(ref toolTip);	
			}
			base.Dispose(disposing);
		}

		protected override void OnDataSourceChanged( EventArgs e )
		{
            G2Debug.Assert( newDataSourceChanging.IsSet, "Use GridControlEx and not GridControl when setting the DataSource property." );
            base.OnDataSourceChanged( e );
		}

		protected override void OnVisibleChanged( EventArgs e )
		{
			base.OnVisibleChanged( e );
			// Runs once, on the first show that is not part of disposal.
			if (Visible && !shown && !Disposing)
			{
				// The order matters: shown must be true before reassigning, or the setter would
				// store the value in the field again instead of binding it.
				shown = true;
				DataSource = dataSource;
				// Dropped so the control holds no second reference once the base grid owns it.
				dataSource = null;
			}
		}

		protected override void OnSelectedRowsChanged( CollectionChangeEventArgs e )
		{
            // Conditions are recounted before the base handler runs.
            UpdateExpandCollapseConditions( e );
			base.OnSelectedRowsChanged( e );
		}

		private void grid_CollapsedChanged( object sender, EventArgs e )
		{
			DetailGrid detailGrid = (DetailGrid)sender;
			// Only a selected parent row changes the counts, and a Refresh recounts them from
			// scratch rather than adjusting by one.
			if (detailGrid.ParentDataRow.IsSelected)
			{
                UpdateExpandCollapseConditions(new CollectionChangeEventArgs(CollectionChangeAction.Refresh, null));
			}
		}

		private void OnColumnAdded( object sender, ColumnAddedEventArgs e )
		{
			// Listeners go on the data row template's cell at the new column's index.
			Cell cell = ((CellRow)e.Column.ParentGrid.DataRowTemplate).Cells[e.Column.Index];
			AddCellListeners( cell );
		}

		private void OnInitializingDetailGrid( object sender, InitializingDetailGridEventArgs e )
		{
			// Each nested grid gets the same handlers, including InitializingDetailGrid, so hooks
			// reach every depth.
			AddGridListeners( e.Grid );

			foreach (Cell cell in ((CellRow)e.Grid.DataRowTemplate).Cells )
			{
				AddCellListeners( cell );
			}
		}

        private void OnExpandSelectedRecursively( Action a ) { ExpandSelectedRowsRecursively(); }
        private void OnExpandSelected( Action a ) { ExpandSelectedRows(); }
        private void OnCollapseSelected( Action a ) { CollapseSelectedRows(); }

		private void AddGridListeners( DetailGrid detailGrid )
		{
			detailGrid.InitializingDetailGrid += OnInitializingDetailGrid;
			detailGrid.ColumnAdded += OnColumnAdded;
			detailGrid.CollapsedChanged += grid_CollapsedChanged;
		}

		private void AddCellListeners( Cell cell )
		{
			cell.MouseEnter += grid_Cell_MouseEnter;
			cell.MouseLeave += grid_Cell_MouseLeave;
		}

		private void grid_Cell_MouseLeave( object sender, EventArgs e )
		{
			hoveredCell = null;
			if (autoToolTips)
			{
				HideAutoToolTip();
			}
		}

		private void grid_Cell_MouseEnter( object sender, EventArgs e )
		{
			// Every cell kind is tracked for hovering, but only data cells show a tooltip.
			hoveredCell = (Cell)sender;
			if (autoToolTips)
			{
				DataCell dataCell = sender as DataCell;
				if (dataCell != null)
				{
					ShowAutoToolTip( dataCell );
				}
			}
		}

		private void ShowAutoToolTip( DataCell cell )
		{
			int fittedWidth = cell.GetFittedWidth();
			
			// The tooltip appears only when the text is wider than the cell, for example 140
			// pixels of text in a 100-pixel cell.
			if( fittedWidth > cell.Bounds.Width )
			{
				// The tooltip is attached to the whole grid control, so only one shows at a time.
				toolTip.SetToolTip( cell.GridControl, cell.Value.ToString() );
			}
		}
		
		private void HideAutoToolTip()
		{
			toolTip.RemoveAll();
		}
		
        private void UpdateExpandCollapseConditions( CollectionChangeEventArgs args )
		{
            switch( args.Action )
            {
                // Refresh recounts all selected rows; Add and Remove adjust the counts by one row.
                case CollectionChangeAction.Refresh:
                    selectedRowExpandedDetailGridCount = 0;
                    selectedRowDetailGridCount = 0;
                    foreach( DataRow selectedRow in SelectedRows.OfType<DataRow>() )
                    {
                        UpdateSelectedRowDetailGridCounts( selectedRow, 1 );
                    }
                    break;
                case CollectionChangeAction.Add:
                    if( args.Element is DataRow )
                    {
                        UpdateSelectedRowDetailGridCounts( (DataRow)args.Element, 1 );
                    }
                    break;
                case CollectionChangeAction.Remove:
                    if( args.Element is DataRow )
                    {
                        UpdateSelectedRowDetailGridCounts( (DataRow)args.Element, -1 );
                    }
                    break;
            }

            // Example: three detail grids among the selected rows, one expanded, gives 1 < 3 (can
            // expand) and 1 > 0 (can collapse). With all three expanded, only collapse stays
            // enabled.
            CollapsedRowsSelected.Value = selectedRowExpandedDetailGridCount < selectedRowDetailGridCount;
            ExpandedRowsSelected.Value = selectedRowExpandedDetailGridCount > 0;
		}

        private void UpdateSelectedRowDetailGridCounts( DataRow row, int delta )
		{
			// Rows with hidden plus/minus add nothing to either count.
			if (row.ShowPlusMinus == ShowPlusMinus.Hide)
			{
				return;
			}
			foreach (DetailGrid detailGrid in row.DetailGrids)
			{
				selectedRowDetailGridCount += delta;
				if (!detailGrid.Collapsed)
				{
					selectedRowExpandedDetailGridCount += delta;
				}
			}
		}

		private void RaiseExpandingRowsRecursively( ExpandingRowsRecursivelyEventArgs e )
		{
		    // A local copy keeps the null check and the call on the same delegate.
		    ExpandingRowsRecursivelyHandler handler = expandingRowsRecursively;
		    if (handler != null)
		    {
		        handler(e);
		    }
		}

		private static void ExpandRowsRecursively( IEnumerable<DataRow> rows, ICollection<object> expandedNodeIDs, Func<DataRow, object> getNodeID )
		{
			foreach (DataRow row in rows)
			{
				// Detail grids of rows with hidden plus/minus are not expanded, and neither are
				// their descendants.
				if (row.ShowPlusMinus == ShowPlusMinus.Hide)
				{
					continue;
				}

                if (getNodeID != null)
                {
                    object nodeID = getNodeID(row);
                    if (expandedNodeIDs.Contains(nodeID))
                    {
                        continue;
                    }
                    // The ID is recorded before descending, so a node met again lower in the tree
                    // is skipped and the recursion stops there.
                    expandedNodeIDs.Add(nodeID);
                }

				foreach (DetailGrid detailGrid in row.DetailGrids)
				{
					detailGrid.Expand();
					// Only data rows inside each detail grid are visited, one level at a time.
					ExpandRowsRecursively(detailGrid.DataRows.Cast<Row>().OfType<DataRow>(), expandedNodeIDs, getNodeID);
				}
			}
		}
	}
}
