/*
 * Checks GridControlEx on a grid bound to a Node tree that nests without end. It covers recursive
 * expansion that stops at nodes already expanded, collapsing, cancelling through
 * ExpandingRowsRecursively, the selection state flags with a header row selected, and column
 * settings round-tripped through XML. Each test gets a new form and grid from ShowGrid, binds a
 * tree with BindTree and disposes the form in CloseGrid. The fixture runs in an STA apartment.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using System.Windows.Forms;
using System.Xml.Serialization;
using NUnit.Framework;
using RENNOTIX.Apps.Editor.XceedGrid;
using Xceed.Grid;

namespace Tests.XceedGridControls
{
    [TestFixture, Apartment(ApartmentState.STA)]
    public class GridControlExTests
    {
        /// <summary>
        /// Self returns the node itself, so the grid has a column holding the Node object; NodeOf
        /// reads that column to map a row back to its node.
        /// </summary>
        public sealed class Node
        {
            /// <summary>
            /// children is a field, not a property, so it is not bound as a column; the settings
            /// test sees only Size, Name and Self.
            /// </summary>
            public readonly List<Node> children = new List<Node>();

            public string Name { get; set; }

            public int Size { get; set; }

            public Node Self
            {
                get { return this; }
            }
        }

        private Form form;
        private GridControlEx grid;

        [SetUp]
        public void ShowGrid()
        {
            // The application does this at start; actions run only inside it.
            RENNOTIX.Tools.G2Utility.CurrentOperations.Initialize();
            form = new Form();
            grid = new GridControlEx { Dock = DockStyle.Fill };
            form.Controls.Add(grid);
        }

        [TearDown]
        public void CloseGrid()
        {
            form.Dispose();
        }

        private static Node NodeOf(DataRow row)
        {
            // The Self column is looked up in the row's own grid, since each detail grid has its
            // own columns.
            return (Node)row.Cells[row.ParentGrid.Columns["Self"].Index].Value;
        }

        /// <summary>
        /// Every row gets a detail grid of its node's children, nested without end; the data is
        /// read as far as it is expanded.
        /// </summary>
        private void BindTree(List<Node> roots)
        {
            var template = new DetailGrid();
            // The template lists itself as its own detail template, so every detail grid again
            // offers a detail level.
            template.DetailGridTemplates.Add(template);
            grid.DetailGridTemplates.Add(template);
            // Declared null first so the lambda can attach itself to each new detail grid, setting
            // up children of children the same way.
            InitializingDetailGridEventHandler initialize = null;
            initialize = (sender, e) =>
            {
                e.Grid.InitializingDetailGrid += initialize;
                // The children are assigned only when a detail grid initializes, so the cycle a,
                // c, a is read only as far as it is expanded.
                e.Grid.DataSource = NodeOf(e.Grid.ParentDataRow).children;
            };
            grid.InitializingDetailGrid += initialize;
            grid.DataSource = roots;
            form.Show();
            // Lets the shown form process pending messages before the test reads rows.
            Application.DoEvents();
        }

        [Test]
        public void TreeActions_ExpandSelectedFullyOnceANodeAndCollapseIt()
        {
            var a = new Node { Name = "a" };
            var b = new Node { Name = "b" };
            var c = new Node { Name = "c" };
            a.children.Add(c);
            // a and c contain each other, forming a cycle.
            c.children.Add(a);
            BindTree(new List<Node> { a, b });
            // GetNodeID maps each row to its Node, so expansion can tell that a row's node was
            // already expanded.
            grid.ExpandingRowsRecursively += e => e.GetNodeID = row => NodeOf(row);

            DataRow rowA = grid.DataRows.First();
            grid.CurrentRow = rowA;
            Assert.IsTrue(grid.CollapsedRowsSelected.Value);
            Assert.IsFalse(grid.ExpandedRowsSelected.Value);

            // Shift with the numpad Add key expands the selected rows fully; true means the key
            // was handled.
            Assert.IsTrue(grid.HandleShortcutKey(Keys.Add | Keys.Shift));

            DetailGrid underA = rowA.DetailGrids.Single();
            Assert.IsFalse(underA.Collapsed);
            DataRow rowC = underA.DataRows.Single();
            Assert.AreSame(c, NodeOf(rowC));
            DetailGrid underC = rowC.DetailGrids.Single();
            Assert.IsFalse(underC.Collapsed);
            // a appears again under c; it was expanded already, so it is left collapsed.
            Assert.IsTrue(underC.DataRows.Single().DetailGrids.Single().Collapsed);
            // b was not selected, so it stays collapsed.
            Assert.IsTrue(grid.DataRows.Last().DetailGrids.Single().Collapsed);
            Assert.IsFalse(grid.CollapsedRowsSelected.Value);
            Assert.IsTrue(grid.ExpandedRowsSelected.Value);

            // The minus key collapses the selected row again, and both flags flip back.
            Assert.IsTrue(grid.HandleShortcutKey(Keys.OemMinus));
            Assert.IsTrue(underA.Collapsed);
            Assert.IsTrue(grid.CollapsedRowsSelected.Value);
            Assert.IsFalse(grid.ExpandedRowsSelected.Value);
        }

        [Test]
        public void ExpandingRowsRecursively_CanBeCancelled()
        {
            var a = new Node { Name = "a" };
            a.children.Add(new Node { Name = "b" });
            BindTree(new List<Node> { a });
            // A handler setting Cancel stops the expansion before any row opens.
            grid.ExpandingRowsRecursively += e => e.Cancel = true;
            grid.CurrentRow = grid.DataRows.First();

            grid.ExpandSelectedRowsRecursively();

            Assert.IsTrue(grid.DataRows.First().DetailGrids.Single().Collapsed);
        }

        [Test]
        public void SelectingAHeaderRow_KeepsTheExpandCollapseState()
        {
            var a = new Node { Name = "a" };
            a.children.Add(new Node { Name = "b" });
            BindTree(new List<Node> { a });
            var header = new GroupByRow();
            grid.FixedHeaderRows.Add(header);
            grid.CurrentRow = grid.DataRows.First();

            // Selecting and then deselecting a header row must leave both flags describing the
            // current data row.
            grid.SelectedRows.Add(header);
            grid.SelectedRows.Remove(header);

            Assert.IsTrue(grid.CollapsedRowsSelected.Value);
            Assert.IsFalse(grid.ExpandedRowsSelected.Value);
        }

        [Test]
        public void GridUserSettings_RestoreWidthsOrderAndFixedColumnsThroughXml()
        {
            BindTree(new List<Node> { new Node { Name = "a", Size = 3 } });
            grid.Columns["Size"].Width = 123;
            grid.Columns["Size"].VisibleIndex = 0;
            grid.FixedColumnSplitter.Position = 1;

            var serializer = new XmlSerializer(typeof(GridUserSettings));
            var text = new StringWriter();
            // The round trip through XmlSerializer checks that the settings survive as XML, not
            // only in memory.
            serializer.Serialize(text, new GridUserSettings(grid));
            var settings = (GridUserSettings)serializer.Deserialize(new StringReader(text.ToString()));

            // A fresh form and grid receive the settings. BindTree with an empty list still
            // creates the Node columns for Apply to find.
            CloseGrid();
            ShowGrid();
            BindTree(new List<Node>());
            settings.Apply(grid);

            Assert.AreEqual(123, grid.Columns["Size"].Width);
            // Size, moved to visible index 0, stays first; the other columns follow in their bound
            // order.
            Assert.AreEqual(new[] { "Size", "Name", "Self" }, Enumerable.Range(0, 3).Select(i => grid.Columns.GetColumnAtVisibleIndex(i).FieldName).ToArray());
            Assert.AreEqual(1, grid.FixedColumnSplitter.Position);
        }
    }
}
