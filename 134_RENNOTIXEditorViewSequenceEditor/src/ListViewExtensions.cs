using System;
using System.Windows.Forms;
using RENNOTIX.Tools.Base;

namespace RENNOTIX.Editor.View.SequenceEditor
{
    /// <summary>
    /// Helper methods around the Windows Forms ListView.
    /// </summary>
    internal static class ListViewExtensions
    {
        /// <summary>
        /// Selects and focusses the item that has the specified tag.
        /// </summary>
        public static void SetSelectedItem<T>(this ListView listView, T tagOfItemToSelect) where T : class
        {
            G2Debug.AssertNotNull(listView);

            foreach (ListViewItem listViewItem in listView.Items)
            {
                // A null tag matches nothing, so every item is deselected; the match is by
                // reference, and items whose tag is not a T never match.
                Boolean isItemToSelect = (tagOfItemToSelect != null) && (listViewItem.Tag as T == tagOfItemToSelect);

                // Every item is assigned, so any previous selection and focus are cleared in the
                // same pass.
                listViewItem.Selected = listViewItem.Focused = isItemToSelect;

                if (isItemToSelect)
                {
                    listViewItem.EnsureVisible();
                }
            }
        }
    }
}
