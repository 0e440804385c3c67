/*
 * Code-behind for a generic resource detail view that only loads its XAML layout.
 */
namespace RENNOTIX.Apps.Editor.View.AssetBrowser.Controls.Detail
{
    public partial class ResourceDetailControl : PreviewElementControl
    {
        public ResourceDetailControl()
        {
            InitializeComponent();
        }
    }
}
