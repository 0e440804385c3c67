/*
 * Hooks a metrics viewer into the docking panels: startup registers a lazy factory for its dock
 * window under a fixed key, and a tools action set up after panel initialization activates the
 * window by that same key.
 */
using System;
using static RENNOTIX.Tools.G2Utility.GenericDelegates;
using RENNOTIX.Tools.ActionSystem;
using RENNOTIX.ToolsBase.Model.PluginServices;
using RENNOTIX.Tools.Services;
using RENNOTIX.ToolsBase.Docking;

namespace RENNOTIX.Editor.MetricsViewerServices
{
    #region Metrics Viewer Services
    [PluginService(Description = "MetricsViewerService", Version = "1.0.0.0"),
	    PluginDependency(typeof(IPanelService))]
    public class MetricsViewerServices : IPlugin
    {
        private readonly IServiceManager serviceManager;
        private MetricsViewer metricsView;

        [PluginStartup]
        public MetricsViewerServices(IServiceManager manager)
        {
            serviceManager = manager;

            var panelService = serviceManager.GetServiceInstance<IPanelService>();
            panelService.InitializationFinished += PanelServiceInitializationFinished;
            // The key must match the one passed to ActivateDockWindow in ShowMetricsView, or
            // activation will not reach this window.
            panelService.RegisterDockWindow(GetMetricsView, "DockKey_MetricsViewer");
        
        }

        private void PanelServiceInitializationFinished()
        {
            var showMetricsViewerAction = new DelegateAction("Tools.MetricsViewer", 
                "Metrics Viewer", "Tools.Default", null, ShowMetricsView);
        }

        /// <summary>
        /// Brings up the Metrics Viewer, if it isn't already shown.
        /// </summary>
        void ShowMetricsView(RENNOTIX.Tools.ActionSystem.Action a)
        {
            var panelService = ServiceManager.Instance.GetServiceInstance<IPanelService>();
            panelService.ActivateDockWindow("DockKey_MetricsViewer");
        }

        private MetricsViewer GetMetricsView()
        {
            // Creates the viewer on the first call and returns the cached instance afterward, so
            // repeated requests share one viewer.
            return metricsView ?? (metricsView = new MetricsViewer());
        }
    }
    #endregion
}
