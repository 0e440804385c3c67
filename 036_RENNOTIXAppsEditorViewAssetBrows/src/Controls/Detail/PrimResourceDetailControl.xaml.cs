/*
 * Code-behind for the primitive-resource detail view, where InitializeComponent loads its XAML
 * layout.
 */
using System.Windows;

namespace RENNOTIX.Apps.Editor.View.AssetBrowser.Controls.Detail
{
    public partial class PrimResourceDetailControl : PreviewElementControl
    {
        public PrimResourceDetailControl()
        {
            InitializeComponent();
        }
    }
}
