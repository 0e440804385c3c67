/*
 * Texture detail view whose preview image reacts only to left clicks when the data context is a
 * TexResourceViewModel. A single click passes that view model to ResourceControl.SetViewModel, and
 * a double click passes it to SetViewModelActivateWhenInvisible.
 */
using System.Windows;
using System.Windows.Input;
using RENNOTIX.Apps.Editor.View.AssetBrowser.ViewModel;

namespace RENNOTIX.Apps.Editor.View.AssetBrowser.Controls.Detail
{
    public partial class TexResourceDetailControl : PreviewElementControl
    {
        public TexResourceDetailControl()
        {
            InitializeComponent();
        }

        private void PreviewImage_OnMouseDown(object sender, MouseButtonEventArgs e)
        {
            if (e.ChangedButton == MouseButton.Left)
            {
                var viewModel = DataContext as TexResourceViewModel;
                if (viewModel == null)
                    return;

                if (e.ClickCount == 1)
                {
                    ResourceControl.SetViewModel(viewModel);
                }
                else if (e.ClickCount == 2)
                {
                    ResourceControl.SetViewModelActivateWhenInvisible(viewModel);
                    // Only the double click is marked handled, so ordinary ancestor handlers don't
                    // see it, while single clicks keep bubbling.
                    e.Handled = true;
                }
            }
        }
    }
}
