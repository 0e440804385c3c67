/*
 * Helpers for collection views and list boxes: default-view sorting and clearing a non-public
 * ListBox property.
 */
using System.ComponentModel;
using System.Reflection;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using RENNOTIX.Tools.Base;

namespace RENNOTIX.Tools.WPF.UIUtility
{
    public static partial class Util
    {
        public static void SetupCollectionViewSorting(object itemsSource, params string [] properties)
        {
            // The default view is shared by every binding to the same collection that uses no view
            // of its own, so this sorting applies to all of them.
            ICollectionView collectionView = CollectionViewSource.GetDefaultView(itemsSource);
            // Defers the view's refresh until the using block ends, so clearing and adding sort
            // descriptions refreshes the view once rather than once per change.
            using (collectionView.DeferRefresh())
            {
                collectionView.SortDescriptions.Clear();
                foreach (string property in properties)
                {
                    // Order sets priority: ("Name", "-Date") sorts by Name ascending, then by Date
                    // descending within equal names.
                    AddViewSortDescription(collectionView, property);
                }
            }
        }

        public static void ClearAnchorItem_DotNetLeakFix(ListBox listbox)
        {
            // AnchorItem is not public, so it is found by reflection; when the lookup returns null
            // the method does nothing.
            PropertyInfo p = typeof(ListBox).GetProperty("AnchorItem", BindingFlags.Instance | BindingFlags.NonPublic);

            if (p != null)
            {
                p.SetValue(listbox, null, null);
            }
        }
    }
}
