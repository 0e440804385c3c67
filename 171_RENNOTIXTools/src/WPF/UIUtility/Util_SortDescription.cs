/*
 * Turns a sort string with an optional sign prefix into a SortDescription on a collection view.
 */
using System.ComponentModel;
using System.Windows;
using RENNOTIX.Tools.Base;

namespace RENNOTIX.Tools.WPF.UIUtility
{
    public static partial class Util
    {
        //______________________________________________________________________
        //
        private static void AddViewSortDescription(ICollectionView dataView, string sortProperty)
        {
            // Null entries are skipped, so a null in the properties array does not stop the sort
            // setup.
            if (sortProperty != null)
            {
                var direction = sortProperty.StartsWith("-")
                    ? ListSortDirection.Descending
                    : ListSortDirection.Ascending;

                // TrimStart removes every leading + and -, so "-Date" sorts Date descending, and
                // "+Name" and "Name" both sort Name ascending.
                var description = new SortDescription(sortProperty.TrimStart("-+".ToCharArray()), direction);

                dataView.SortDescriptions.Add(description);
            }
        }
    }
}
