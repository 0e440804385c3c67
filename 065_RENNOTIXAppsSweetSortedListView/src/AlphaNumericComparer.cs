/*
 * Sorts list view rows in natural order by one column. Compare takes both rows' text for that
 * column, CompareStrings walks the two strings in step (letters one at a time, ignoring case) and
 * Ascending flips the sign. Ascending starts false, so the order is descending until it is set.
 */
using System;
using System.Collections;
using System.Windows.Forms;

namespace RENNOTIX.Apps.Sweet.SortedListView
{
	// Compares two ListViewItems by the text of one column; runs of digits compare by their
	// numeric value, so "Line 2" sorts before "Line 10".
	public class AlphaNumericComparer : IComparer
	{
		int m_ColumnIndex;

		public AlphaNumericComparer(int columnIndex)
		{
			m_ColumnIndex = columnIndex;
		}

		public bool Ascending { get; set; }

		public int Compare(object x, object y)
		{
			int result = CompareStrings(GetText(x as ListViewItem), GetText(y as ListViewItem));
			return Ascending ? result : -result;
		}

		string GetText(ListViewItem item)
		{
			// A missing row, or a row with fewer sub items than the column index, counts as empty
			// text.
			if (item == null || m_ColumnIndex >= item.SubItems.Count)
			{
				return string.Empty;
			}
			return item.SubItems[m_ColumnIndex].Text ?? string.Empty;
		}

		static int CompareStrings(string a, string b)
		{
			int i = 0, j = 0;
			while (i < a.Length && j < b.Length)
			{
				if (char.IsDigit(a[i]) && char.IsDigit(b[j]))
				{
					int si = i, sj = j;
					while (i < a.Length && char.IsDigit(a[i])) i++;
					while (j < b.Length && char.IsDigit(b[j])) j++;
					// Leading zeros are dropped, so after trimming a longer digit run is the
					// larger number: "10" beats "2" on length alone. "007" and "7" compare equal
					// and scanning goes on.
					string na = a.Substring(si, i - si).TrimStart('0');
					string nb = b.Substring(sj, j - sj).TrimStart('0');
					if (na.Length != nb.Length)
					{
						return na.Length.CompareTo(nb.Length);
					}
					int c = string.CompareOrdinal(na, nb);
					if (c != 0)
					{
						return c;
					}
				}
				else
				{
					int c = string.Compare(a[i].ToString(), b[j].ToString(), StringComparison.CurrentCultureIgnoreCase);
					if (c != 0)
					{
						return c;
					}
					i++;
					j++;
				}
			}
			// When one string runs out, the one with characters left is larger, so "abc" sorts
			// before "abcd".
			return (a.Length - i).CompareTo(b.Length - j);
		}
	}
}
