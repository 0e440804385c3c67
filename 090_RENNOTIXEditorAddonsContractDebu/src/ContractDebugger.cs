/*
 * Plugs the contract debugger panel into the editor. The startup constructor hooks the panel
 * service's initialization event and registers a factory for a dock window key. The panel is later
 * activated by that same key. The view is built lazily on the first factory call and reused
 * afterwards.
 */
using System;
using RENNOTIX.ToolsBase.Model.PluginServices;
using RENNOTIX.Tools.Services;
using RENNOTIX.Editor.Services;
using RENNOTIX.Editor.Addons.ContractDebugger.Properties;
using RENNOTIX.Tools.G2Utility;
using RENNOTIX.Tools.ActionSystem;
using RENNOTIX.ToolsBase.Docking;

namespace RENNOTIX.Editor.Addons.ContractDebugger
{
	[PluginDependency(typeof(IPanelService))]
	[PluginService(Description="Contract Debugger", Version="1.0.0.0")]
	public class ContractDebugger : IPlugin
	{
		private readonly IServiceManager serviceManager;
		private ContractDebuggerView view;

		/// <summary>
		/// Initializes a new instance of the ContractDebugger class.
		/// </summary>
		/// <param name="manager">Service Manager</param>
		[PluginStartup]
		public ContractDebugger(IServiceManager manager)
		{
      this.serviceManager = manager;

			//register all callbacks etc with the panel service
			IPanelService panelService = this.serviceManager.GetServiceInstance<IPanelService>();
			panelService.InitializationFinished += this.PanelServiceInitializationFinished;
			// The method group is passed as a factory, so no view is built during startup.
			panelService.RegisterDockWindow(this.GetContractDebuggerView, "DockKey_ContractDebuggerView");

		}

		private void PanelServiceInitializationFinished()
		{
			var action = new DelegateAction("Tools.ContractDebugger", "Contract Debugger", "Tools.GameSpecific", null, this.ShowView);

		}

		
		private void ShowView(RENNOTIX.Tools.ActionSystem.Action a)
		{
			IPanelService panelService = ServiceManager.Instance.GetServiceInstance<IPanelService>();
			// This uses the same key string registered in the constructor; both must stay
			// identical for activation to find the window.
			panelService.ActivateDockWindow("DockKey_ContractDebuggerView");
		}
    
		private ContractDebuggerView GetContractDebuggerView()
		{
			// The view is created only once and later calls return the cached instance, so its
			// engine event subscriptions are made a single time.
			if (this.view == null)
			{
				this.view = new ContractDebuggerView(this.serviceManager.GetServiceInstance<IDOMService>(), this.serviceManager.GetServiceInstance<IEngineService>());
			}
			return this.view;
		}
	}
}
