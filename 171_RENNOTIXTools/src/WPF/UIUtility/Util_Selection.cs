using System.Collections.Generic;
using System.Linq;
using System.Windows.Controls;
using RENNOTIX.Tools.Base;
using RENNOTIX.Tools.G2Utility;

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

        /// <summary>
        /// Makes the grid's selection exactly the rows whose view model stands for one of the given
        /// models; models the grid does not show are left out.
        /// </summary>
        public static void SetSelectedItems<TModel, TViewModel>(this DataGrid dataGrid, IEnumerable<TModel> models)
            where TViewModel : class, IViewModel
        {
            G2Debug.AssertNotNull(dataGrid);

            var modelList = models.ToList();
            dataGrid.SetSelectedItems(dataGrid.Items.OfType<TViewModel>()
                .Where(viewModel => modelList.Any(model => viewModel.IsViewModelFor(model))).ToList());
        }
    }
}
