/*
 * Loads the XAML layout of this PreviewElementThumbControl subclass; the code-behind has no
 * further behaviour.
 */
using RENNOTIX.Apps.Editor.View.AssetBrowser.ViewModel;

namespace RENNOTIX.Apps.Editor.View.AssetBrowser.Controls.Thumb
{

  /// <summary>
  /// Interaction logic for ResourceThumbControl.xaml
  /// </summary>
  public partial class ResourceThumbControl : PreviewElementThumbControl
  {
    public ResourceThumbControl()
    {
      InitializeComponent();
    }
  }
}
