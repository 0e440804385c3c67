using System.Windows.Controls;
using System.Windows;

namespace RENNOTIX.Editor.Addons.EntitySmartView.CustomViews
{
  public static class DataGridKeyboardNavigation
  {
    /// <summary>
    /// A DataGrid Extension Method to select next cell
    /// </summary>
    /// <param name="datagrid"></param>
    public static void SelectNext(this DataGrid datagrid)
    {
      if (datagrid.Items == null)
        return;

      // With no selection SelectedIndex is -1, so this selects row 0; at the last row nothing
      // changes.
      if (datagrid.Items.Count - 1 > datagrid.SelectedIndex)
      {
        datagrid.SelectedIndex++;
        datagrid.ScrollIntoView(datagrid.SelectedItem);
      }
    }

    /// <summary>
    /// A DataGrid Extension Method to select previous cell
    /// </summary>
    /// <param name="datagrid"></param>
    public static void SelectPrevious(this DataGrid datagrid)
    {
      if (datagrid.Items == null)
        return;
      // At row 0 or with no selection (-1) nothing changes; the new row is then scrolled into
      // view.
      if (datagrid.SelectedIndex > 0)
      {
        datagrid.SelectedIndex--;
        datagrid.ScrollIntoView(datagrid.SelectedItem);
      }
    }
  }
}
