/*
 * Code-behind for the engine tool window; it runs only InitializeComponent, so all content comes
 * from the XAML.
 */
namespace RENNOTIX.Apps.AnimationTool2.Views
{
    using System.Windows;
    using System.Windows.Controls;

    /// <summary>
    /// EngineToolWindow.xaml 的交互逻辑
    /// </summary>
    public partial class EngineToolWindow : UserControl
    {
        public EngineToolWindow()
        {
            this.InitializeComponent();
        }
    }
}
