using System.Drawing;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using NUnit.Framework;
using RENNOTIX.Apps.Sweet.SortedListView;

namespace Tests.SortedListView
{
	[TestFixture]
	public class SortedListViewTests
	{
		static string[] Column(RENNOTIX.Apps.Sweet.SortedListView.SortedListView list, int index)
		{
			return list.Items.Cast<ListViewItem>().Select(i => i.SubItems[index].Text).ToArray();
		}

		[Test]
		public void SortColumn_OrdersNumbersByValueAndFlipsOnSecondClick()
		{
			using (var list = new RENNOTIX.Apps.Sweet.SortedListView.SortedListView())
			{
				list.Columns.Add("Id");
				list.Columns.Add("Line");
				foreach (var line in new[] { "Line 10", "line 2", "Line 1", "Alpha" })
				{
					list.Items.Add(new ListViewItem(new[] { "x", line }));
				}
				list.CreateControl();
				list.SetListComparers();

				list.SortColumn(1);
				CollectionAssert.AreEqual(new[] { "Alpha", "Line 1", "line 2", "Line 10" }, Column(list, 1));

				list.SortColumn(1);
				CollectionAssert.AreEqual(new[] { "Line 10", "line 2", "Line 1", "Alpha" }, Column(list, 1));
			}
		}

		[Test]
		public void Comparer_LeadingZerosAndShorterPrefix()
		{
			var comparer = new AlphaNumericComparer(0) { Ascending = true };
			Assert.AreEqual(0, comparer.Compare(new ListViewItem("a007"), new ListViewItem("a7")));
			Assert.Less(comparer.Compare(new ListViewItem("a"), new ListViewItem("a1")), 0);
			// A missing column sorts as empty text.
			Assert.Less(new AlphaNumericComparer(3) { Ascending = true }.Compare(new ListViewItem("z"), new ListViewItem(new[] { "a", "b", "c", "d" })), 0);
		}

		/// <summary>
		/// The magnifier button shown over an editable cell stays there while the mouse crosses a
		/// checkbox cell, a cell without an editor and a cell without a tag; a click on it edits
		/// the cell it was shown for (it edited the checkbox or other cell, and threw
		/// NullReferenceException after the one without a tag).
		/// </summary>
		[Test]
		public void TheMagnifierButtonEditsTheCellItWasShownForAfterTheMouseCrossesOtherCells()
		{
			using (var form = new Form { Width = 600, Height = 200 })
			using (var timer = new Timer { Interval = 100 })
			{
				var list = new RENNOTIX.Apps.Sweet.SortedListView.SortedListView { Dock = DockStyle.Fill };
				form.Controls.Add(list);
				foreach (string name in new[] { "Id", "Line", "Done", "Note" })
					list.Columns.Add(name, name, 120);
				list.SetEditorForColumn("Line", RENNOTIX.Apps.Sweet.SortedListView.SortedListView.EditorType.Text);
				list.SetEditorForColumn("Done", RENNOTIX.Apps.Sweet.SortedListView.SortedListView.EditorType.Checkbox);
				// The row's own text, its Id cell, has no tag.
				var item = new ListViewItem("1");
				list.AddSubItem(item, "Line", "Hello");
				list.AddSubItem(item, "Done", "False");
				list.AddSubItem(item, "Note", "n");
				list.Items.Add(item);
				item.Selected = true;
				form.Show();
				Application.DoEvents();

				// Adds "!" in the multi-line editor and closes it with OK.
				string edited = null;
				timer.Tick += (s, e) =>
				{
					foreach (var editor in Application.OpenForms.OfType<MultiLineEditor>().Where(f => f.Visible).ToList())
					{
						RichTextBox box = editor.Controls.OfType<RichTextBox>().Single();
						edited = box.Text;
						box.Text += "!";
						editor.DialogResult = DialogResult.OK;
					}
				};
				timer.Start();
				foreach (var crossed in new[] { item.SubItems["Done"], item.SubItems["Note"], item.SubItems[0] })
				{
					string line = item.SubItems["Line"].Text;
					Hover(list, item.SubItems["Line"]);
					Button magnifier = form.Controls.OfType<Button>().Single();
					Assert.IsTrue(magnifier.Visible);
					Hover(list, crossed);
					magnifier.PerformClick();
					Assert.AreEqual(line, edited);
					Assert.AreEqual(line + "!", item.SubItems["Line"].Text);
				}
				Assert.AreEqual("False", item.SubItems["Done"].Text);
				Assert.AreEqual("n", item.SubItems["Note"].Text);
				Assert.AreEqual("1", item.SubItems[0].Text);
			}
		}

		/// <summary>
		/// With the columns shown in another order than they were added, a double-click on a cell
		/// opens its editor over that cell (the editor's left edge was summed from the wrong
		/// columns, so it appeared over another column).
		/// </summary>
		[Test]
		public void TheEditorOfAReorderedColumnOpensOverItsCell()
		{
			using (var form = new Form { Width = 600, Height = 200 })
			{
				var list = new RENNOTIX.Apps.Sweet.SortedListView.SortedListView { Dock = DockStyle.Fill };
				form.Controls.Add(list);
				list.Columns.Add("Id", "Id", 100);
				list.Columns.Add("Line", "Line", 150);
				list.Columns.Add("Note", "Note", 200);
				list.SetEditorForColumn("Note", RENNOTIX.Apps.Sweet.SortedListView.SortedListView.EditorType.Text);
				var item = new ListViewItem("1");
				list.AddSubItem(item, "Line", "Hello");
				list.AddSubItem(item, "Note", "n");
				list.Items.Add(item);
				item.Selected = true;
				// Note, Id, Line from left to right.
				list.SetColumnOrder(new[] { 2, 0, 1 });
				form.Show();
				Application.DoEvents();

				Rectangle bounds = item.SubItems["Note"].Bounds;
				typeof(Control).GetMethod("OnMouseDoubleClick", BindingFlags.Instance | BindingFlags.NonPublic).Invoke(list,
					new object[] { new MouseEventArgs(MouseButtons.Left, 2, bounds.Left + 5, bounds.Top + bounds.Height / 2, 0) });
				TextBox editor = list.Controls.OfType<TextBox>().Single();
				Assert.IsTrue(editor.Visible);
				Assert.AreEqual("n", editor.Text);
				Assert.AreEqual(bounds.Left, editor.Left);
			}
		}

		static void Hover(ListView list, ListViewItem.ListViewSubItem subItem)
		{
			Rectangle bounds = subItem.Bounds;
			typeof(Control).GetMethod("OnMouseMove", BindingFlags.Instance | BindingFlags.NonPublic).Invoke(list,
				new object[] { new MouseEventArgs(MouseButtons.None, 0, bounds.Left + 5, bounds.Top + bounds.Height / 2, 0) });
		}
	}
}
