using System.Collections.Generic;
using System.Linq;
using System.Windows.Controls;
using RENNOTIX.Tools.Base;

namespace RENNOTIX.Tools.WPF.UIUtility
{
	public static partial class Util
	{
        /// <summary>
        /// Makes the grid's selection exactly the given items; items the grid does not show are
        /// left out.
        /// </summary>
        public static void SetSelectedItems<T>(this DataGrid dataGrid, IEnumerable<T> items)
        {
            G2Debug.AssertNotNull(dataGrid);

            var shown = items.Where(item => dataGrid.Items.Contains(item)).ToList();
            if (dataGrid.SelectionMode == DataGridSelectionMode.Single)
            {
                dataGrid.SelectedItem = shown.FirstOrDefault();
                return;
            }

            dataGrid.SelectedItems.Clear();
            foreach (var item in shown)
            {
                dataGrid.SelectedItems.Add(item);
            }
        }
    }
}
