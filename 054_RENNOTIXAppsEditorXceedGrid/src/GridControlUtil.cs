/*
 * Extension helpers for Xceed grids. They treat a GridControl as its root DetailGrid, the parent
 * of its data row template, and identify the root as the grid with no parent grid. They also
 * gather header rows to find out whether column headings exist.
 */
using System.Collections.Generic;
using System.Linq;
using Xceed.Grid;

namespace RENNOTIX.Apps.Editor.XceedGrid
{
	public static class GridControlUtil
	{
		public static DetailGrid AsDetailGrid( this GridControl gridControl )
		{
			return gridControl.DataRowTemplate.ParentGrid;
		}

		public static bool IsRootGrid( this DetailGrid detailGrid )
		{
			return detailGrid.ParentGrid == null;
		}

		public static IEnumerable<Row> GetAllHeaderRows( this DetailGrid detailGrid )
		{
			IEnumerable<Row> headerRows = detailGrid.HeaderRows.Cast<Row>();
			if (detailGrid.IsRootGrid())
			{
				// The control's fixed header rows belong to the root grid only, so nested grids
				// check their own header rows alone.
				headerRows = headerRows.Concat( detailGrid.GridControl.FixedHeaderRows.Cast<Row>() );
			}
			return headerRows;
		}

		public static bool HasColumnHeadings( this DetailGrid detailGrid )
		{
			return detailGrid.GetAllHeaderRows().OfType<ColumnManagerRow>().Any();
		}
	}
}
