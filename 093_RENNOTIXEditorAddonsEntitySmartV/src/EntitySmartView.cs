/*
 * Adds a dockable smart-view panel to the editor and a View menu action that opens it. The
 * constructor registers a factory for the panel under a dock key and waits for the panel service's
 * initialization event. When that event fires, the action is created. Running the action activates
 * the dock window by the same key, and the factory builds the panel once and returns that same
 * instance on every later call.
 */
using System;
using RENNOTIX.Editor.Services;
using RENNOTIX.Editor.Services.Repository;
using RENNOTIX.Tools.ActionSystem;
using RENNOTIX.Tools.G2Utility;
using RENNOTIX.ToolsBase.Model.PluginServices;
using RENNOTIX.Tools.Selection;
using RENNOTIX.Tools.Services;
using RENNOTIX.Tools.Editor.Model;
using Action = RENNOTIX.Tools.ActionSystem.Action;

namespace RENNOTIX.Editor.Addons.EntitySmartView
{
	[PluginDependency(typeof(IPanelService))]
	[PluginDependency(typeof(IRepositoryService))]
	[PluginDependency(typeof(IEngineService))]
	[PluginDependency(typeof(IDOMService))]
	[PluginService(Description = "ContractIDResolver", Version = "1.0.0.0")]
	public class EntitySmartView : IPlugin
	{
		private readonly IServiceManager serviceManager;
		private EntitySmartViewView view;

		[PluginStartup]
		public EntitySmartView(IServiceManager manager)
		{
			serviceManager = manager;
			var panelService = serviceManager.GetServiceInstance<IPanelService>();
			panelService.InitializationFinished += PanelServiceInitializationFinished;
			// The key must match the one passed to ActivateDockWindow in ShowView, or the action
			// would not find this window.
			panelService.RegisterDockWindow(GetEntitySmartViewView, "DockKey_EntitySmartViewView");
		}

		private void PanelServiceInitializationFinished()
		{
			// This runs from InitializationFinished rather than the constructor, so the action is
			// only created after the panel service reports that it is set up.
			var group = Singleton<ActionManager>.Instance.GetGroup("View");
			new DelegateAction("View.EntitySmartView", "Entity Smart View", group, null, ShowView);
		}

		private void ShowView(Action a)
		{
			serviceManager.GetServiceInstance<IPanelService>().ActivateDockWindow("DockKey_EntitySmartViewView");
		}

		private EntitySmartViewView GetEntitySmartViewView()
		{
			// Creates the view on the first call, stores it, and hands back the stored instance
			// from then on.
			return view ?? (view = new EntitySmartViewView());
		}
	}
}
