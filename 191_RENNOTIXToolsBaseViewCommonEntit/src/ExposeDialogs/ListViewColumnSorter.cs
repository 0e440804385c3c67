using System.Collections;
using System.Windows.Forms;

namespace RENNOTIX.ToolsBase.View.CommonEntityPropertyEditors.ExposeDialogs {
	
  /// <summary>
  /// This class is an Implementation of the 'IComparer' interface.
  /// </summary>
	public class ListViewColumnSorter : IComparer {
		/// <summary>
		/// Specifies the column to be sorted
		/// </summary>
		public int SortColumn { get; set; }
		/// <summary>
		/// Specifies the order in which to sort (i.e. 'Ascending').
		/// </summary>
		public SortOrder Order { get; set; }
		/// <summary>
		/// Case insensitive comparer object
		/// </summary>
		private readonly CaseInsensitiveComparer objectCompare;

		/// <summary>
		/// Class constructor.  Initializes various elements
		/// </summary>
		public ListViewColumnSorter() {
			// Initialize the column to '0'
			SortColumn = 0;

			// Initialize the sort order to 'none'
			Order = SortOrder.None;

		  // Initialize the CaseInsensitiveComparer object
		  objectCompare = new CaseInsensitiveComparer();
		}

		/// <summary>
		/// This method is inherited from the IComparer interface.  It compares the two objects passed using a case insensitive comparison.
		/// </summary>
		/// <param name="x">First object to be compared</param>
		/// <param name="y">Second object to be compared</param>
		/// <returns>The result of the comparison. "0" if equal, negative if 'x' is less than 'y' and positive if 'x' is greater than 'y'</returns>
		public int Compare(object x, object y) {
			// Both items must be ListViewItems, since the cast throws on any other type; the
			// sorter is meant only for a ListView's ListViewItemSorter.
			var listviewX = (ListViewItem)x;
			var listviewY = (ListViewItem)y;

		  // Other columns compare sub-item text case-insensitively, so SortColumn must be a valid
		  // sub-item index for every row.
		  int compareResult;
		  // Column 0 holds the check box, so it sorts by Checked state: false orders before true,
		  // so ascending puts unchecked rows first.
		  if (SortColumn == 0) {
		    compareResult = listviewX.Checked.CompareTo(listviewY.Checked);
		  }
		  else {
		    // Compare the two items
		    compareResult = objectCompare.Compare(listviewX.SubItems[SortColumn].Text, listviewY.SubItems[SortColumn].Text);
		  }

		  // Calculate correct return value based on object comparison
			if (Order == SortOrder.Ascending) {
				// Ascending sort is selected, return normal result of compare operation
				return compareResult;
			}

		  // With SortOrder.None every pair compares equal, which leaves the order to the sort
		  // itself rather than to any column.
		  if (Order == SortOrder.Descending) {
		    // Descending sort is selected, return negative result of compare operation
		    return -compareResult;
		  }

		  // Return '0' to indicate they are equal
		  return 0;
		}
	}
}
