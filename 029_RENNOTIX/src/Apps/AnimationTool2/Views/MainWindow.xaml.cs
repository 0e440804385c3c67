namespace RENNOTIX.Apps.AnimationTool2.Views
{
    using System.Windows;
    using System.Windows.Controls;

    /// <summary>
    /// MainWindow.xaml 的交互逻辑
    /// </summary>
    public partial class MainWindow : Window
    {
        /// <summary>
        /// Only initialization lives here; layout and bindings come from the XAML.
        /// </summary>
        public MainWindow()
        {
            this.InitializeComponent();
        }
    }
}
