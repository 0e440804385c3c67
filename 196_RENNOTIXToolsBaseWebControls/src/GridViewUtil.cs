using System;
using System.Collections.Generic;
using System.Data;
using System.Web.UI.WebControls;
using RENNOTIX.Tools.Base;

namespace RENNOTIX.ToolsBase.WebControls {
	public static class GridViewUtil {
		private const string HIDDEN = "Hidden";
		private const string HORIZONTAL_ALIGN = "HorizontalAlign";
		private const string COLUMN_GROUP = "ColumnGroup";

		/// <summary>
		/// The special value of a DataColumn which defines vertical extension.
		/// </summary>
		public static readonly string VERTICAL_EXTEND = "^^^ VERTICAL EXTEND ^^^";

		/// <summary>
		/// The special value of a DataColumn which defines horizontal extension.
		/// </summary>
		public static readonly string HORIZONTAL_EXTEND = "<<< HORIZONTAL EXTEND <<<";

		/// <summary>
		/// All kinds of extension.
		/// </summary>
		private enum Extend { HORIZONTAL, VERTICAL };

		/// <summary>
		///  CSS class of row of given index.
		/// </summary>
		public static string GetRowClassName(int rowIndex) {
			return (rowIndex & 1) != 0 ? "odd" : "even";
		}

		/// <summary>
		///  CSS class of the column of given index in the group with given index <c>groupIndex</c>.
		/// </summary>
		public static string GetColumnClassName(int columnIndex, int groupIndex) {
			return String.Format("{0}{1}", (columnIndex & 1) == 0 ? "even" : "odd", (groupIndex & 1) + 1);
		}

		public static void SetColumnGroup(DataColumn column, String columnGroup) {
			column.ExtendedProperties[COLUMN_GROUP] = columnGroup;
		}

		public static void SetHorizontalAlign(DataColumn column, HorizontalAlign horizontalAlign) {
			column.ExtendedProperties[HORIZONTAL_ALIGN] = horizontalAlign;
		}

		public static void SetHidden(DataColumn column, bool hidden) {
			column.ExtendedProperties[HIDDEN] = hidden;
		}

		/// <param name="grid">grid to bind data to</param>
		/// <param name="gridData">grid data to bind, one grid column per visible data column</param>
		public static void BindGridData(GridView grid, DataTable gridData) {
			grid.EnableViewState = false;
			grid.AutoGenerateColumns = false;

			grid.CssClass = "basicTable";
			grid.HeaderStyle.CssClass = GetRowClassName(0);
			grid.RowStyle.CssClass = GetRowClassName(1);
			grid.AlternatingRowStyle.CssClass = GetRowClassName(2);

			int rowIndex = 0, columnGroupIndex = 0;
			string lastColumnGroup = null;
			for(int columnIndex = 0; columnIndex < gridData.Columns.Count; columnIndex++) {
				DataColumn dataCol = gridData.Columns[columnIndex];
				bool hidden = (bool)(dataCol.ExtendedProperties[HIDDEN] ?? false);
				if(hidden)
					continue;

				string columnGroup = (string)dataCol.ExtendedProperties[COLUMN_GROUP];
				if(lastColumnGroup != columnGroup) {
					lastColumnGroup = columnGroup;
					rowIndex = 0;
					columnGroupIndex++;
				}

				// Cell text field
				BoundField gridCol = new BoundField();
				gridCol.DataField = dataCol.ColumnName;

				// Cell caption field
				gridCol.HeaderText = dataCol.Caption;
				gridCol.HtmlEncode = false; // Allow arbitrary HTML

				// Alignment left/right
				var horAlign = (HorizontalAlign?)dataCol.ExtendedProperties[HORIZONTAL_ALIGN] ?? HorizontalAlign.NotSet;
				gridCol.ItemStyle.HorizontalAlign = horAlign;

				// CSS style for header and cells
				gridCol.HeaderStyle.CssClass = gridCol.ItemStyle.CssClass = GridViewUtil.GetColumnClassName(rowIndex, columnGroupIndex);

				// Finally add the column
				grid.Columns.Add(gridCol);
				rowIndex++;
			}

			var verticalExtendCells = new Dictionary<int, TableCell>();
			grid.RowDataBound += (sender, e) => ExtendRowCells(grid, gridData, e.Row, verticalExtendCells);

			grid.DataSource = gridData;

			grid.DataBind();
		}

		/// <summary> Extends row cells in horizontal and vertical dimension. </summary>
		/// <param name="gridData">grid data the row belongs to</param>
		/// <param name="grid">the grid view to extend the row in</param>
		/// <param name="row">grid view row to extend th cells of</param>
		/// <param name="verticalExtendCells">mutable cell collection for extending row cells in vertical direction</param>
		private static void ExtendRowCells(GridView grid, DataTable gridData, GridViewRow row, Dictionary<int, TableCell> verticalExtendCells) {
			if(row.RowType == DataControlRowType.Header || row.RowType == DataControlRowType.DataRow) {
				int i = 0;
				for(int iGroup = 0; i < row.Cells.Count; iGroup++) {
					var columnField = (BoundField)grid.Columns[iGroup];
					var extend = GetExtend(gridData, row, columnField.DataField);
					if(extend != null) {
						switch(extend) {
							case Extend.HORIZONTAL:
								if(i > 0) {
									/* Extend to the left if this is not the first column */
									row.Cells.RemoveAt(i);

									int rowSpan = row.Cells[i - 1].ColumnSpan;
									if(rowSpan == 0)
										rowSpan = 1;
									row.Cells[i - 1].ColumnSpan = rowSpan + 1;
								} else {
									i++;
								}

								break;
							case Extend.VERTICAL:
								TableCell extendCell;
								if(verticalExtendCells.TryGetValue(iGroup, out extendCell)) {
									/* Extend from above */
									row.Cells.RemoveAt(i);

									int rowSpan = extendCell.RowSpan;
									if(rowSpan == 0)
										rowSpan = 1;
									extendCell.RowSpan = rowSpan + 1;
								}

								break;
							default:
								G2Debug.Fail(String.Format("Unknown extend value {0}", extend));
								break;
						}
					} else {
						verticalExtendCells[iGroup] = row.Cells[i];
						i++;
					}
				}
			}
		}

		private static Extend? GetExtend(DataTable gridData, GridViewRow row, string fieldName) {
			/* Extend is only used in header and is applied to all data rows */
			if(row.RowType == DataControlRowType.Header && gridData.Columns[fieldName].Caption == "") {
				return Extend.HORIZONTAL;
			} else if(row.RowType == DataControlRowType.DataRow) {
				String value = ((DataRowView)row.DataItem)[fieldName] as string;
				if(value == HORIZONTAL_EXTEND)
					return Extend.HORIZONTAL;
				else if(value == VERTICAL_EXTEND)
					return Extend.VERTICAL;
			}
			return null;
		}
	}
}
