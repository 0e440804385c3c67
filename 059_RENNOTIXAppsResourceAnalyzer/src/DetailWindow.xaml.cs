using System.Linq;
using System.Windows.Input;
using RENNOTIX.Apps.CreateResourcePackages;
using RENNOTIX.Apps.ResourceAnalyzer.Windows;
using RENNOTIX.Tools.Services;
using RENNOTIX.ToolsBase.Model.PluginServices;
using System.Windows;
using RENNOTIX.Apps.ResourceAnalyzer.Converters;
using RENNOTIX.Apps.Editor.View.WpfToolWindow;

namespace RENNOTIX.Apps.ResourceAnalyzer
{
    /// <summary>
    /// Interaction logic for DetailWindow.xaml
    /// </summary>
    public partial class DetailWindow : Window
    {
        /// <summary>
        /// Gets the <see cref="ICommand"/> used for handling selection of a column to sort by.
        /// </summary>
        public ICommand SortCommand { get; private set; }

        /// <summary>
        /// Gets the <see cref="ICommand"/> used for applying a profile.
        /// </summary>
        public ICommand ApplyProfileCommand { get; private set; }

        /// <summary>
        /// Gets or sets the source object from which this object is derived.
        /// </summary>
        public object SourceObject { get; set; }

        /// <summary>
        /// Gets the <see cref="ICommand"/> used for opening a file.
        /// </summary>
        public ICommand OpenFileCommand { get; private set; }

        /// <summary>
        /// Gets and sets the <see cref="ICommand"/> that handles filtering.
        /// </summary>
        public ICommand FilterCommand { get; private set; }
        
        /// <summary>
        /// Initializes a new instance of the <see cref="DetailWindow"/> class.
        /// </summary>
        public DetailWindow()
        {
            this.InitializeComponent();

        }

        /// <summary>
        /// Opens the <see cref="DetailWindow"/> window with the given <see cref="ResourceNode"/> node.
        /// </summary>
        public static void OpenWindow(ResourceNode selected, ResourceRoot resourceRoot, SizeDisplayConverter.DisplayAs displayAs = SizeDisplayConverter.DisplayAs.MB)
        {
            // Does nothing when there is no selection.
            if (selected != null)
            {
                // IsInEditor becomes true only once a ResourceAnalyzerWpfToolWindow has been
                // constructed.
                if (!ResourceAnalyzerWpfToolWindow.IsInEditor)
                {
                    // Standalone mode opens a new window on its own thread. The callback runs on
                    // that thread, so title and data are set there.
                    WPFWindowOpener.OpenWindow<DetailWindow>(
                        (DetailWindow w) => 
                        {
                            w.ResourceDetailControl.SetWindowTitle = (s) => { w.Title = s; };
                            w.ResourceDetailControl.SetData(selected.ResourceID.ToString(), selected, resourceRoot, displayAs);
                        });
                }
                else
                {
                    // Editor mode reuses the docked tool window, so repeated calls replace its
                    // content rather than opening new windows.
                    IPanelService pService = ServiceManager.Instance.GetServiceInstance<IPanelService>();
                    // This id must match the one ResourceDetailListWpfToolWindow registers with.
                    var window = pService.GetToolWindow("RESOURCEANALYZER_DETAIL") as
                        WpfToolWindow<ResourceDetailControl>;

                    // The title goes to the docked control, not to a Window.
                    window.Control.SetWindowTitle = (name) => { window.Control.Title = name; };
                    window.Control.SetData(selected.ResourceID.ToString(), selected, resourceRoot, displayAs);
                    window.Activate();
                }
            }
        }
    }
}
