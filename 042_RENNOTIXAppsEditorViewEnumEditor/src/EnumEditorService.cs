/*
 * Plugs the enum editor panel into the host's docking system. The constructor registers a window
 * factory under a fixed dock key and waits for the panel service to finish initialising. It then
 * creates a "View.AuxViewsGroup" action that activates and focuses that window.
 */
using RENNOTIX.Tools.ActionSystem;
using RENNOTIX.Tools.G2Utility;
using RENNOTIX.Tools.Services;
using RENNOTIX.ToolsBase.Docking;
using RENNOTIX.ToolsBase.Model.PluginServices;
using System.Windows.Forms;

namespace RENNOTIX.Apps.Editor.View.EnumEditor
{
    [PluginService(Description = "Enum Editor Service", Version = "1.0.0.0")]
    public class EnumEditorService : IPlugin
    {
        private const string DOCKKEY = "DOCKKEY_ENUM_EDITOR_WINDOW";

        private readonly IPanelService panelService;
        private EnumEditorWindow      window;

        [PluginStartup]
        public EnumEditorService(IServiceManager manager)
        {
            panelService = manager.GetServiceInstance<IPanelService>();
            panelService.RegisterDockWindow(GetWindow, DOCKKEY);

            // The constructor only subscribes here; the action itself is created later, in
            // PanelServiceInitializationFinished.
            panelService.InitializationFinished += PanelServiceInitializationFinished;
        }

        [PluginCanClose]
        public bool CanClose()
        {
            return true;
        }

        private void PanelServiceInitializationFinished()
        {
            new DelegateAction("EnumEditor.ActivateEnumEditor",
                               "Enum Editor",
                               "View.AuxViewsGroup",
                               null,
                               new ActionExecuter(ActivateWindow));
        }

        private void ActivateWindow(Action action)
        {
            panelService.ActivateDockWindow(DOCKKEY);
            ((Control) window).Focus();
        }

        private EnumEditorWindow GetWindow()
        {
            // The window is built on the first request, and every later call returns that same
            // instance.
            if (window == null)
            {
                window = new EnumEditorWindow();
            }

            return window;
        }
    }
}
