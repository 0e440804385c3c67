using System;
using System.Collections.Generic;
using System.Linq;
using RENNOTIX.Editor.Services;
using RENNOTIX.Tools.ActionSystem;
using RENNOTIX.Tools.G2Utility;
using RENNOTIX.Tools.Selection;
using RENNOTIX.Tools.Editor.Model;
using RENNOTIX.ToolsBase.Model.PluginServices;
using RENNOTIX.Tools.Services;

namespace RENNOTIX.Editor.SelectionSetServices
{

	/// <summary>
	/// Implementation of Selection Set service
	/// </summary>
	[PluginService(Description = "Selection Sets", Version ="1.0.0.0")]
	[PluginDependency(typeof(IUserSettingsService))]
	[PluginDependency(typeof(IPanelService))]
	[PluginDependency(typeof(IDOMService))]
	public sealed class SelectionSetService : DisposableUtil.StrictDisposable, ISelectionSetService, IPlugin
	{
		/// <summary>
		/// Constructor for <see cref="SelectionSetService"/>
		/// The IPluginService attribute makes the service automatically load on startup.
		/// This service outputs a factory for editor panels used for managing sets of selected entities during editing.
		/// </summary>
		/// <param name="manager">The service manager.</param>
		[PluginStartup]
		public SelectionSetService(IServiceManager manager)
		{
			// The manager is created first so the dock window factory below can capture it.
			selectionSetManager = new SelectionSetManager(this);
			var panelService = manager.GetServiceInstance<IPanelService>();
			// The menu action is added only after the panel service finishes starting, since the
			// action group it uses is looked up then.
			panelService.InitializationFinished += panelService_InitializationFinished;
			// The view is built lazily by this factory each time the dock window is needed, and
			// all views share one manager.
			panelService.RegisterDockWindow(
				() => new SelectionSetView(selectionSetManager),
				"DockKey_SelectionSetView");
		}

		/// <summary>
		/// Check for return status from prepcanclose within plugins before closing an editor panel
		/// Always return true because we have no dependencies to check for
		/// </summary>
		/// <returns>always true</returns>
		[PluginCanClose]
		public bool CanClose()
		{
			return true;
		}

		/// <summary>
		/// Clean up on shutdown
		/// </summary>
		[PluginShutdown]
		public void ShutDown()
		{
			Dispose();
		}

		/// <summary>
		/// Nothing is released here; the manager's event handlers stay attached to the editor
		/// services.
		/// </summary>
		protected override void Dispose(bool disposing)
		{
		}

		public void CreateNewSelectionSet(IEnumerable<Entity> entities)
		{
			// "Set" is a base name; the manager adds a numeric suffix if a set with that name
			// already exists.
			selectionSetManager.CreateEditableSelectionSet("Set", entities);
		}

		public void CreateNewLiveFolder(Entity root)
		{
			selectionSetManager.CreateLiveFolder(root);
		}

		public void RemoveEntitiesFromSets(IEnumerable<Entity> entities)
		{
			selectionSetManager.RemoveEntitiesFromSets(entities);
		}

		void panelService_InitializationFinished()
		{
			var actionManager = Singleton<ActionManager>.Instance;

			var viewAuxGroup = actionManager.GetGroup("View.AuxViewsGroup");

			new DelegateAction(
				"View.SelectionSetView",
				"Selection Sets View",
				viewAuxGroup, null, ShowSelectionSetView);
		}

		static void ShowSelectionSetView(RENNOTIX.Tools.ActionSystem.Action a)
		{
			var panelService = RENNOTIX.ToolsBase.Model.PluginServices.ServiceManager.Instance.GetServiceInstance<IPanelService>();
			// The key must match the one passed to RegisterDockWindow in the constructor.
			panelService.ActivateDockWindow("DockKey_SelectionSetView");
		}

		#region Member Data
		private readonly SelectionSetManager selectionSetManager;
		#endregion

	}
}
