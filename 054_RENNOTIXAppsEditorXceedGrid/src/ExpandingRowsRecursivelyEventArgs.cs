/*
 * Cancelable event data raised before selected rows are expanded recursively. Handlers may narrow
 * nothing but can cancel, or set GetNodeID so already-expanded nodes are skipped.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using Xceed.Grid;

namespace RENNOTIX.Apps.Editor.XceedGrid
{
	public delegate void ExpandingRowsRecursivelyHandler( ExpandingRowsRecursivelyEventArgs e );

	public sealed class ExpandingRowsRecursivelyEventArgs : CancelEventArgs
	{
        private readonly IEnumerable<DataRow> rowsToExpand;

        public ExpandingRowsRecursivelyEventArgs( IEnumerable<DataRow> rowsToExpand )
		{
            this.rowsToExpand = rowsToExpand;
		}

        /// <summary>
        /// Null means no de-duplication: recursion follows every detail grid.
        /// </summary>
        public Func<DataRow, object> GetNodeID { get; set; }

        public IEnumerable<DataRow> RowsToExpand { get { return rowsToExpand; } }
	}
}
