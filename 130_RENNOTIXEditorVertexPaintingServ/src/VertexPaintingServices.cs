/*
 * Plug-in that creates the vertex painting view once. It fills the view from the user settings at
 * startup and writes them back at shutdown, both times under the key prefix
 * "VertexPaintingService.". The panel service gets a factory for the view under the dock key
 * "DockKey_VertexPaintingView", and the same key is used when the view is activated.
 */
using RENNOTIX.Editor.Services;
using RENNOTIX.Tools.ActionSystem;
using RENNOTIX.Tools.Services;
using RENNOTIX.ToolsBase.Model.PluginServices;
using DelegateAction = RENNOTIX.Tools.ActionSystem.DelegateAction;
using Action = RENNOTIX.Tools.ActionSystem.Action;

namespace RENNOTIX.Editor.VertexPaintingServices
{
    /// <summary>
    /// The plug-in that owns the vertex painting view: registers it as a dock window, adds its
    /// menu entry and keeps its settings in the user settings.
    /// </summary>
    [PluginDependencyAttribute(typeof(IUserSettingsService))]
    [PluginDependencyAttribute(typeof(IPanelService))]
    [PluginDependencyAttribute(typeof(IEngineService))]
    [PluginServiceAttribute(Description = "VertexPaintingService", Version = "1.0.0.0")]
    public class VertexPaintingServices : IPlugin
    {
        /// <summary>
        /// The view is created on the first GetVertexPaintingView call, which happens in the
        /// constructor, so Shutdown finds it set.
        /// </summary>
        VertexPaintingView vertexPaintingView;

        [PluginStartupAttribute]
        public VertexPaintingServices(IServiceManager manager)
        {
            IPanelService presenter = manager.GetServiceInstance<IPanelService>();
            // The handler runs once the panel service reports that its initialization has
            // finished, not during this constructor.
            presenter.InitializationFinished += new RENNOTIX.Tools.G2Utility.GenericDelegates.VoidFunc(panelService_InitializationFinished);

            GetVertexPaintingView().LoadSettings("VertexPaintingService.", ServiceManager.Instance.GetServiceInstance<IUserSettingsService>().UserSettings);
            // The factory returns the one lazily created view, so every request for the dock
            // window gets the instance that loaded the settings.
            presenter.RegisterDockWindow((System.Func<RENNOTIX.ToolsBase.Docking.DockWindow>)GetVertexPaintingView, "DockKey_VertexPaintingView");
        }

        [PluginShutdownAttribute]
        public void Shutdown()
        {
            GetVertexPaintingView().SaveSettings("VertexPaintingService.", ServiceManager.Instance.GetServiceInstance<IUserSettingsService>().UserSettings);
            vertexPaintingView.Shutdown();
        }

        void panelService_InitializationFinished()
        {
            Action action = new DelegateAction(
                    "Tools.VertexPainting",
                    "Vertex Painting",
                    "Tools.Default",
                    null,
                    ShowVertexPaintingView);
        }

        void ShowVertexPaintingView(Action a)
        {
            // Uses the same key string that the constructor passed to RegisterDockWindow.
            ServiceManager.Instance.GetServiceInstance<IPanelService>().ActivateDockWindow("DockKey_VertexPaintingView");
        }

        VertexPaintingView GetVertexPaintingView()
        {
            if (vertexPaintingView == null)
            {
                vertexPaintingView = new VertexPaintingView();
            }
            return vertexPaintingView;
        }
    }
}
