/*
 * Shows the resource tree for a selected node, either in a standalone WPF window or, inside the
 * editor, in a tool window obtained from the panel service. Both paths hand the tree control the
 * same node, root, size unit and expansion direction.
 */
using System.Windows;
using RENNOTIX.Apps.CreateResourcePackages;
using RENNOTIX.Apps.Editor.View.WpfToolWindow;
using RENNOTIX.Apps.ResourceAnalyzer.Converters;
using RENNOTIX.Apps.ResourceAnalyzer.Windows;
using RENNOTIX.Tools.Services;
using RENNOTIX.ToolsBase.Model.PluginServices;


namespace RENNOTIX.Apps.ResourceAnalyzer
{
    /// <summary>
    /// Interaction logic for TreeWindow.xaml
    /// </summary>
    public partial class TreeWindow : Window
    {
        public TreeWindow()
        {
            InitializeComponent();
        }

        public static void OpenWindow(ResourceNode selected, ResourceRoot resourceRoot, ResourceTreeControl.TreeExpandDirection treeExpandDirection, SizeDisplayConverter.DisplayAs displayAs = SizeDisplayConverter.DisplayAs.MB)
        {
            // A null selection opens nothing.
            if (selected == null)
                return;

            if (!ResourceAnalyzerWpfToolWindow.IsInEditor)
            {
                WPFWindowOpener.OpenWindow<TreeWindow>(w => w.TreeControl.SetData(selected.ResourceID.ToString(), selected, resourceRoot, displayAs, treeExpandDirection));
            }
            else
            {
                var service = ServiceManager.Instance.GetServiceInstance<IPanelService> ();
                // The editor path looks up the tool window by this ID; the `as` cast yields null
                // if it is another type.
                var window = service.GetToolWindow ("RESOURCEANALYZER_TREE") as WpfToolWindow<ResourceTreeControl>;
                window.Control.SetData(selected.ToString(), selected, resourceRoot, displayAs, treeExpandDirection);
                // Activation follows SetData, so the window comes forward already filled.
                window.Activate ();
            }
        }


    }
}
