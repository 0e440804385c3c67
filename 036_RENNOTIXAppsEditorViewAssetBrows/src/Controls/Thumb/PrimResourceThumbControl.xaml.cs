/*
 * Code-behind that only loads its XAML layout for this PreviewElementThumbControl subclass and
 * adds no logic of its own.
 */
using RENNOTIX.Apps.Editor.View.AssetBrowser.ViewModel;

namespace RENNOTIX.Apps.Editor.View.AssetBrowser.Controls.Thumb
{
  /// <summary>
  /// Interaction logic for PrimResourceThumbControl.xaml
  /// </summary>
  public partial class PrimResourceThumbControl : PreviewElementThumbControl
  {
    public PrimResourceThumbControl()
    {
      InitializeComponent();
    }
  }
}
