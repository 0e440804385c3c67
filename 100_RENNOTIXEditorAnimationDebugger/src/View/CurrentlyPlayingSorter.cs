using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using System.Collections;

namespace RENNOTIX.Editor.AnimationDebugger.View
{
  /// <summary>
  /// Compares ListViewItems by the chosen column. Column 1 is ordered by a float stored in the
  /// sub-item's Tag, and other columns by case-insensitive text.
  /// </summary>
  class CurrentlyPlayingSorter : IComparer
  {
    private CaseInsensitiveComparer ObjectCompare;

    public int SortColumn { get; set; }
    public SortOrder Order { get; set; }

    public CurrentlyPlayingSorter()
    {
      // Initialize the Column to be sorted.
      SortColumn = 0;

      // Initialize the sort order.
      Order = SortOrder.None;

      // Initialize the control object to be the non-case sensitive version.
      ObjectCompare = new CaseInsensitiveComparer();

    }

    /// <summary>
    /// This method is inherited from the IComparer interface.  It compares the
    /// two objects passed using a case insensitive comparison.
    /// </summary>
    /// <param name="x">First object to be compared</param>
    /// <param name="y">Second object to be compared</param>
    /// <returns>The result of the comparison. "0" if equal, negative if "x" is
    /// less than "y" and positive if "x" is greater than "y"</returns>
    public int Compare(Object x, Object y) {
      int compareResult;

      // Cast the objects to be compared to ListViewItem objects
      ListViewItem itemX = (ListViewItem)x;
      ListViewItem itemY = (ListViewItem)y;

      if (SortColumn == 1)
      {
        // The unboxing cast throws unless the Tag holds a boxed float.
        float f1 = (float)itemX.SubItems[1].Tag;
        float f2 = (float)itemY.SubItems[1].Tag;
        compareResult = f1.CompareTo(f2);
      }
      else
      {
        // Compare the two items
        compareResult = ObjectCompare.Compare(itemX.SubItems[SortColumn].Text, itemY.SubItems[SortColumn].Text);
      }
      
      // Calculate correct return value based on object comparison
      switch (Order) {
        case SortOrder.Ascending:
          return compareResult;
        case SortOrder.Descending:
          return (-compareResult);
        // With SortOrder.None every pair compares equal, so the comparer does not impose any
        // order.
        default:
          return 0;
      }
    }

  }
}
