/*
 * Code-behind for the animation document view, with only XAML initialization; its layout and
 * bindings live in the markup.
 */
namespace RENNOTIX.Apps.AnimationTool2.Views
{
    using System.Windows;
    using System.Windows.Controls;

    /// <summary>
    /// AnimationDocumentView.xaml 的交互逻辑
    /// </summary>
    public partial class AnimationDocumentView : UserControl
    {
        public AnimationDocumentView()
        {
            this.InitializeComponent();
        }
    }
}
