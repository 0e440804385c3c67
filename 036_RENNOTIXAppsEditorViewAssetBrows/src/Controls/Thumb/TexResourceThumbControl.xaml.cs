/*
 * Thumbnail control for texture resources whose preview image reacts to left clicks: one click
 * passes the view model to ResourceControl.SetViewModel, and a double click passes it to
 * SetViewModelActivateWhenInvisible.
 */
using System.Windows.Input;
using RENNOTIX.Apps.Editor.View.AssetBrowser.ViewModel;

namespace RENNOTIX.Apps.Editor.View.AssetBrowser.Controls.Thumb
{
  /// <summary>
  /// Interaction logic for TexResourceThumbControl.xaml
  /// </summary>
  public partial class TexResourceThumbControl : PreviewElementThumbControl
  {
    public TexResourceThumbControl()
    {
      InitializeComponent();
    }

    /// <summary>
    /// ClickCount tells single clicks from double clicks; only the double click is marked handled,
    /// and a DataContext that is not a TexResourceViewModel is ignored.
    /// </summary>
    private void PreviewImage_OnMouseDown(object sender, MouseButtonEventArgs e)
    {
      if (e.ChangedButton == MouseButton.Left)
      {
        var viewModel = DataContext as TexResourceViewModel;
        if (viewModel == null)
        {
          return;
        }

        if (e.ClickCount == 1)
        {
          ResourceControl.SetViewModel(viewModel);
        }
        else if (e.ClickCount == 2)
        {
          ResourceControl.SetViewModelActivateWhenInvisible(viewModel);
          e.Handled = true;
        }
      }
    }
  }
}
