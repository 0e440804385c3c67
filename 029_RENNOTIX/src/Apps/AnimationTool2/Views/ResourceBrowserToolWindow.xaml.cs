/*
 * Scrolls the resource browser's detail tree to a newly selected node. The tree's
 * SelectedItemChanged handler sets a flag only when the selection really changes. The item-level
 * handler then brings that item into view once and clears the flag.
 */
using RENNOTIX.Tools.G2Utility;
using System.Windows;
using System.Windows.Controls;

namespace RENNOTIX.Apps.AnimationTool2.Views
{
    /// <summary>
    /// ResourceBrowserWindow.xaml 的交互逻辑
    /// </summary>
    public partial class ResourceBrowserWindow : UserControl
    {
        public ResourceBrowserWindow()
        {
            this.InitializeComponent();
        }

        private bool selectedItemChanged = false;

        private void TreeViewSelectedItemChanged(object sender, RoutedEventArgs e)
        {
            e.Handled = true;
            // Because the flag is consumed here, only the first item-level event after a real
            // selection change scrolls anything.
            if (selectedItemChanged)
            {
                selectedItemChanged = false;

                TreeViewItem tvi = sender as TreeViewItem;
                if (tvi != null)
                {
                    tvi.BringIntoView();
                }
            }
        }

        private void DetailTreeView_SelectedItemChanged(object sender, RoutedPropertyChangedEventArgs<object> e)
        {
            e.Handled = true;
            // Repeated notifications for the same item leave the flag unset, so no scroll follows
            // them.
            if (e.OldValue == e.NewValue)
            {
                return;
            }

            selectedItemChanged = true;
        }
    }
}
