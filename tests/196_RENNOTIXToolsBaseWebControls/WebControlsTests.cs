/*
 * Tests GridViewUtil's binding of a DataTable to a GridView. Cells holding HORIZONTAL_EXTEND merge
 * into the cell on their left, and cells holding VERTICAL_EXTEND merge into the cell above. Column
 * metadata (hidden, group, alignment) is set on the DataColumns before binding. Further tests
 * cover the alternating row and column class names, and BrowseCommand's parsing of "Name(args)"
 * text and its postback links.
 */
using System;
using System.Data;
using System.Linq;
using System.Web.UI;
using System.Web.UI.WebControls;
using NUnit.Framework;
using RENNOTIX.ToolsBase.WebControls;

namespace Tests.WebControls
{
	[TestFixture]
	public class WebControlsTests
	{
		/// <summary>
		/// Each test binds through this helper and then inspects the columns, header and rows.
		/// </summary>
		static GridView Bind(DataTable table)
		{
			var grid = new GridView();
			GridViewUtil.BindGridData(grid, table);
			return grid;
		}

		[Test]
		public void BindGridData_MergesCellsMarkedForExtension()
		{
			var table = new DataTable();
			table.Columns.Add("Name");
			table.Columns.Add("Q1");
			table.Columns.Add("Q2").Caption = "";
			table.Columns.Add("Secret");
			GridViewUtil.SetHidden(table.Columns["Secret"], true);
			GridViewUtil.SetColumnGroup(table.Columns["Q1"], "Quarters");
			GridViewUtil.SetColumnGroup(table.Columns["Q2"], "Quarters");
			GridViewUtil.SetHorizontalAlign(table.Columns["Q1"], HorizontalAlign.Right);
			// Row 0 widens Q1 into Q2. In row 2, Name and Q1 lengthen row 1's "beta" and "tall".
			table.Rows.Add("alpha", "wide", GridViewUtil.HORIZONTAL_EXTEND, "x");
			table.Rows.Add("beta", "tall", "2", "x");
			table.Rows.Add(GridViewUtil.VERTICAL_EXTEND, GridViewUtil.VERTICAL_EXTEND, "3", "x");

			GridView grid = Bind(table);

			// With Secret left out, three bound columns remain.
			Assert.AreEqual(3, grid.Columns.Count, "the hidden column is left out");
			var columns = grid.Columns.Cast<BoundField>().ToArray();
			// Name gets even1, and the two Quarters columns share the 2 suffix, alternating even
			// then odd.
			Assert.AreEqual(new[] { "even1", "even2", "odd2" }, columns.Select(c => c.ItemStyle.CssClass).ToArray());
			Assert.AreEqual(HorizontalAlign.Right, columns[1].ItemStyle.HorizontalAlign);

			// Header: Q2 has no caption and widens Q1.
			Assert.AreEqual(2, grid.HeaderRow.Cells.Count);
			// The header has Name plus one Quarters cell spanning two columns.
			Assert.AreEqual(2, grid.HeaderRow.Cells[1].ColumnSpan);

			// Row 0: Q2 widens Q1.
			Assert.AreEqual(2, grid.Rows[0].Cells.Count);
			Assert.AreEqual(2, grid.Rows[0].Cells[1].ColumnSpan);

			// Row 2: Name and Q1 lengthen the cells above them.
			Assert.AreEqual(1, grid.Rows[2].Cells.Count);
			// Only Q2's "3" remains in row 2, since Secret is hidden.
			Assert.AreEqual("3", grid.Rows[2].Cells[0].Text);
			Assert.AreEqual(2, grid.Rows[1].Cells[0].RowSpan);
			Assert.AreEqual(2, grid.Rows[1].Cells[1].RowSpan);
		}

		[Test]
		public void BindGridData_KeepsAFirstCellMarkedForHorizontalExtension()
		{
			var table = new DataTable();
			table.Columns.Add("Name");
			table.Columns.Add("Q1");
			table.Columns.Add("Q2");
			// A marker in the first column has no cell to its left, so the row keeps all three
			// cells.
			table.Rows.Add(GridViewUtil.HORIZONTAL_EXTEND, "1", "2");

			GridView grid = Bind(table);

			Assert.AreEqual(3, grid.Rows[0].Cells.Count);
			Assert.AreEqual("2", grid.Rows[0].Cells[2].Text);
		}

		[Test]
		public void RowAndColumnClassesAlternate()
		{
			// Rows alternate from index 0: row 0 is even and row 3 is odd.
			Assert.AreEqual("even", GridViewUtil.GetRowClassName(0));
			Assert.AreEqual("odd", GridViewUtil.GetRowClassName(3));
			Assert.AreEqual("odd1", GridViewUtil.GetColumnClassName(1, 2));
			Assert.AreEqual("even2", GridViewUtil.GetColumnClassName(2, 3));
		}

		[Test]
		public void BrowseCommand_ParsesNameAndArguments()
		{
			// The text splits into the name before the parenthesis and the comma-separated
			// arguments inside it.
			BrowseCommand command = BrowseCommand.Parse("Show(build,42)");
			Assert.AreEqual("Show", command.Name);
			CollectionAssert.AreEqual(new[] { "build", "42" }, command.Args);

			// Empty parentheses give one empty argument, not zero; a name containing a digit or an
			// unclosed parenthesis throws FormatException.
			CollectionAssert.AreEqual(new[] { "" }, BrowseCommand.Parse("refresh()").Args);
			Assert.Throws<FormatException>(() => BrowseCommand.Parse("Show2(x)"));
			Assert.Throws<FormatException>(() => BrowseCommand.Parse("Show(x"));
		}

		[Test]
		public void BrowseCommand_PostBackLinkCarriesTheCommand()
		{
			var page = new Page();
			var link = new LinkButton { ID = "browse" };
			page.Controls.Add(link);

			// The command is written in the same Name(args) form that Parse reads.
			string href = BrowseCommand.GetPostBackClientHyperlink(link, "Show", "build", "42");

			StringAssert.Contains("Show(build,42)", href);
		}
	}
}
