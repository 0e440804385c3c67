using System.Windows;

using RENNOTIX.Apps.AnimationTool2.Views;

namespace RENNOTIX.Apps.AnimationTool2
{
    /// <summary>
    /// The Animation Tool 2 application: opens the main window.
    /// </summary>
    public partial class App : Application
    {
        private void OnStartup(object sender, StartupEventArgs e)
        {
            MainWindow = new MainWindow();
            MainWindow.Show();
        }
    }
}
