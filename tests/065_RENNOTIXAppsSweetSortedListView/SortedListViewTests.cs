using System.Linq;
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
	}
}
