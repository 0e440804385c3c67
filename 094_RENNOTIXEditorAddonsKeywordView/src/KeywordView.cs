/*
 * Registers a dockable keyword view with the panel service and, once panel initialization
 * finishes, adds a "Keyword View" action to the "View" action group. Running that action activates
 * the dock window through the shared ToolWindowKey.
 */
using RENNOTIX.Tools.ActionSystem;
using RENNOTIX.Tools.Services;
using RENNOTIX.Tools.G2Utility;
using RENNOTIX.ToolsBase.Model.PluginServices;

namespace RENNOTIX.Editor.Addons.KeywordView
{
    [PluginService(Description = "Keyword View", Version = "1.0.0.0")]
    [PluginDependency(typeof(IPanelService))]
    public class KeywordView : IPlugin
    {
        public static string ToolWindowKey = "DockKey_KeywordViewView";
        KeywordViewView view;

        [PluginStartupAttribute]
        public KeywordView(IServiceManager manager)
        {
            IPanelService ps = manager.GetServiceInstance<IPanelService>();

            ps.InitializationFinished                            += PanelServiceInitializationFinished;
            // Passes the factory method rather than a view, so the view is built only when the
            // panel service requests it.
            ps.RegisterDockWindow(GetKeywordViewView, ToolWindowKey);
        }

        void PanelServiceInitializationFinished()
        {
            ActionGroup ag = Singleton<ActionManager>.Instance.GetGroup("View");
            new DelegateAction("View.KeywordView", "Keyword View", ag, null, ShowView);
        }

        void ShowView(Action a)
        {
            // Resolves the panel service through the ServiceManager singleton, not the
            // constructor's manager.
            ServiceManager.Instance.GetServiceInstance<IPanelService>().ActivateDockWindow(ToolWindowKey);
        }

        private KeywordViewView GetKeywordViewView()
        {
            // Builds the view on the first call and returns that same instance afterward.
            return view ?? ( view = new KeywordViewView() );
        }
    }
}
