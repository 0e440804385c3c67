/*
 * Sets up the repository migration tool window when the plugin starts. The constructor keeps the
 * service manager and hooks the panel service's InitializationFinished event. It also registers
 * the tool window, and reading the property for that creates the window. Once panel setup
 * finishes, an action bound to ShowView is created. ShowView activates the dock window through
 * ViewDockKey. Shutdown disposes the window.
 */
using RENNOTIX.Apps.Editor.View.WpfToolWindow;
using RENNOTIX.Editor.Services;
using RENNOTIX.Editor.Services.Repository;
using RENNOTIX.Tools.ActionSystem;
using RENNOTIX.Tools.Editor.Model;
using RENNOTIX.Tools.Editor.Model.Constraints;
using RENNOTIX.Tools.Editor.Model.Issues;
using RENNOTIX.Tools.EntityModel;
using RENNOTIX.Tools.G2Utility;
using RENNOTIX.Tools.Repository.Core;
using RENNOTIX.Tools.Services;
using RENNOTIX.ToolsBase.Model.PluginServices;

using IIssueFactory = RENNOTIX.Tools.Editor.Model.Issues.IIssueFactory;

namespace RENNOTIX.Editor.RepositoryMigration
{
	[PluginService(Description = "RepositoryMigrationPlugin", Version = "1.0.0.0")]
	[PluginDependency(typeof(IDOMService))]
	[PluginDependency(typeof(IRepositoryService))]
	[PluginDependency(typeof(IPanelService))]
	public class RepositoryMigrationPlugin : IPlugin
	{
		/// <summary>
		/// Has to match the key given to the WpfToolWindow in RepositoryMigrationView, because
		/// ShowView activates the window through this key.
		/// </summary>
		private const string ViewDockKey = "DockKey_RepositoryMigrationView";

		private readonly IServiceManager serviceManager;

		private WpfToolWindowBase view = null;

		[PluginStartup]
		public RepositoryMigrationPlugin(IServiceManager manager)
		{
			serviceManager = manager;
			
			IPanelService panelService = serviceManager.GetServiceInstance<IPanelService>();
			panelService.InitializationFinished += PanelServiceInitializationFinished;
			
			panelService.RegisterToolWindow(RepositoryMigrationView);
		}

		void PanelServiceInitializationFinished()
		{
			var showAction = new DelegateAction("View.RepositoryMigration", "Repository Migration", "View.RepositoryGroup", null,
				ShowView);
		}

		private void ShowView(RENNOTIX.Tools.ActionSystem.Action a)
		{
			serviceManager.GetServiceInstance<IPanelService>().ActivateDockWindow(ViewDockKey);
		}

		[PluginShutdown]
		public void Shutdown()
		{
			view.Dispose();
			view = null;
		}

		private WpfToolWindowBase RepositoryMigrationView
		{
			// Creates the window on first read and returns the same instance afterwards.
			get { return view ?? (view = new WpfToolWindow<RepositoryMigrationView>(ViewDockKey)); }
		}

	}
}
