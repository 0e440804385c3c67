/*
 * Adds an "Export Crowd Grid" editor action that asks the running engine to build one crowd map
 * file per crowd entity in the open scene. The constructor subscribes to document changes so the
 * cached scene follows the editor's current document, and registers the action only once panels
 * finish initializing. On invocation, the export validates the scene, picks exportable crowd
 * entities, checks out target files through source control if present, calls the engine to build
 * the maps, then offers to add newly created files to source control.
 */
using RENNOTIX.Editor.Services;
using RENNOTIX.Tools.ActionSystem;
using RENNOTIX.Tools.Connection;
using RENNOTIX.Tools.Editor.Model;
using RENNOTIX.ToolsBase.Model.EngineInterface;
using RENNOTIX.Tools.G2Utility;
using RENNOTIX.Tools.Resource;
using RENNOTIX.Tools.Services;
using RENNOTIX.Tools.Trace;
using RENNOTIX.Tools.UserDialog;
using RENNOTIX.ToolsBase.Model.PluginServices;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using Action = RENNOTIX.Tools.ActionSystem.Action;

namespace RENNOTIX.Editor.CrowdServices
{
	[PluginDependency(typeof(IDOMService))]
	[PluginService(Description = "Crowd Service", Version = "1.0.0.0")]
	[PluginDependency(typeof(IEngineService))]
	[PluginDependency(typeof(IPanelService))]
	public class CrowdService : IPlugin
	{
		#region IPlugin Members

		[PluginStartup]
		public CrowdService(IServiceManager inManager)
		{
			this.serviceManager = inManager;
			IPanelService panelService = serviceManager.GetServiceInstance<IPanelService>();
			IDOMService domService = serviceManager.GetServiceInstance<IDOMService>();

			// Subscribing and then calling the handler once makes the scene field reflect a
			// document that was already open before this plugin started.
			domService.CurrentDocumentChanged += OnDocumentChanged;
			OnDocumentChanged(domService.CurrentDocument);

			panelService.InitializationFinished += panelService_InitializationFinished;
		}

		[PluginCanClose]
		public bool CanClose() { return true; }

		#endregion

		#region Logic

		/// <summary>
		/// Every failure path shows a dialog or returns before the engine is asked to build
		/// anything, so no partial export starts from a rejected check.
		/// </summary>
		private void ExportCrowdGrid(Action a)
		{
			bool addedToSourceControl = false;
			TraceSink.TracePrint("ExportCrowdGrid", "Start");

			if (scene == null)
			{
				Dialog.ShowError("No scene is open.");
				return;
			}
			ResourceID sceneResource = scene.StoredInResource;
			// The map file names are derived from the scene's resource path, so an unsaved scene
			// has nothing to derive them from.
			if (sceneResource == null)
			{
				Dialog.ShowError("Scene must be saved before crowd grid generation (the assembly name is needed)");
				return;
			}

			// find crowd entities in scene
			var crowdEntities = scene.AllEntitiesRecursive.Where(entity => entity.TypeResource == ridCrowdEntityType).OrderBy(entity => entity.Name);
			// check for duplicates
			if (crowdEntities.Select(e => e.Name).Distinct().Count() != crowdEntities.Count())
			{
				Dialog.ShowError("Several crowd entities with the same name exist.\n" +
					"Please make sure the names are unique.\n" +
					string.Join("\n", crowdEntities.Select(e => e.Name + "  \t" + e.Path).ToArray()));
				return;
			}

			// find running game or tool
			IEngineService engineService = ServiceManager.Instance.GetServiceInstance<IEngineService>();
			IEngineController engineController = engineService.ActiveEngine;


			// we require a crmd filename, all grid names will be derived from it
			string gridFilename = sceneResource.ReplaceExtension("crmd").ToString();
			// remove file extension
			string gridBaseName = gridFilename.Substring(0, gridFilename.LastIndexOf("."));

			// check for valid map parameters
			List<ResourceID> mapFilenames = new List<ResourceID>();
			// Kept index-aligned with mapFilenames: both lists grow together only for exportable
			// entities, so the engine receives entity and file pairs in matching order.
			List<EntityID> crowdEntityIds = new List<EntityID>();
			foreach (Entity e in crowdEntities)
			{
				bool canExport = false;
				try
				{
					// Each entity is queried separately; a false result skips it silently, while
					// any remote error aborts the whole export.
					canExport = (bool)engineController.Connection.CallWithErrors(
						"CanExportCrowdMap", engineController.EntityIDToRuntimeID(e.ID));
				}
				catch (RemoteCallException ex)
				{
					Dialog.ShowError($"Unable to export crowd maps: {ex.Message}");
					return;
				}
				if (canExport)
				{
					// For example, if gridFilename is "levels/town.crmd", the base becomes
					// "levels/town" and an entity named Market maps to "levels/town_Market.crmd";
					// the earlier duplicate-name check keeps these paths distinct.
					mapFilenames.Add(new ResourceID(gridBaseName + "_" + e.Name + ".crmd"));
					crowdEntityIds.Add(e.ID);
				}
			}
			if (crowdEntityIds.IsEmpty())
			{
				Dialog.ShowError("No crowd entities are ready for map building.\n" +
									"Possible reasons:\n" +
									"1. No crowd entities in the scene.\n" +
									"2. No crowd is currently streamed in.\n" +
									"3. No path finding data is available.");

				return;
			}

			// we need to check out the file first
			ISourceControlService sourceControlService = serviceManager.GetServiceInstance<ISourceControlService>();
			// Without a source control service, checkout is skipped; with one, a single file that
			// cannot be checked out stops the export before the engine builds anything.
			if (sourceControlService != null)
				foreach (ResourceID mapFilename in mapFilenames)
					if (sourceControlService.TryEnsureResourceCheckedOut(
						mapFilename,
						"The target resource for this tool needs to be checked out", false) != CheckoutState.CheckedOut)
						return;

			try
			{
				// The engine receives all selected entities and their target files in one call.
				engineController.Connection.CallWithErrors(
					"BuildCrowdMaps", engineController.EntityIDsToRuntimeIDs(crowdEntityIds), mapFilenames);
			}
			catch (RemoteCallException ex)
			{
				Dialog.ShowError($"Unable to export crowd maps: {ex.Message}");
				return;
			}

			// only add files to source control if they were newly created
			if (sourceControlService != null)
				sourceControlService.TryEnsureResourcesUnderSourceControl(mapFilenames.Where(ResourceDatabase.Instance.IsExistingFile), "'BuildCrowdMaps' completed. Add result(s) to source control?", out addedToSourceControl);
		}

		#endregion

		#region Implementation

		/// <summary>
		/// The action object is not kept; constructing it is enough to make the command available.
		/// </summary>
		void panelService_InitializationFinished()
		{
			// Set up our Actions...
			new DelegateAction("Tools.ExportCrowdGrid", "Export Crowd Grid", "Tools.Pathfinding", null, a => this.ExportCrowdGrid(a)) { Description = "Export Crowd Grid" };
		}


		/// <summary>
		/// A null document clears the scene, which makes the export report that no scene is open.
		/// </summary>
		private void OnDocumentChanged(IEntityDocument newCurrentDocument)
		{
			if (newCurrentDocument == null)
				scene = null;
			else
				scene = newCurrentDocument.SceneEntity;
		}

		#endregion

		#region Member Data

		IServiceManager serviceManager;

		Scene scene;

		#endregion

		#region Constants

		/// <summary>
		/// Entities whose TypeResource equals this resource are the ones treated as crowd entities.
		/// </summary>
		static readonly ResourceID ridCrowdEntityType = new ResourceID("[modules:/runtime.crowds.moduleinfo?ZCrowdEntity.class].entitytype");

		#endregion
	}
}
