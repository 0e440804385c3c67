using System;
using System.Collections;
using System.Collections.Generic;

using RENNOTIX.Tools.Editor.Model;
using RENNOTIX.Tools.EntityModel;
using RENNOTIX.Tools.Exchange;
using RENNOTIX.Tools.G2Utility;

namespace RENNOTIX.ToolsBase.Model.EngineInterface
{
	/// <summary>
	/// Engine controller, which provides a set of serializable and non-serializable core engine controller functions
	/// for the engine controller, as well as a set of controllers for more specific control a la Camera, Selection, etc.
	/// 
	/// This is the interface implemented by StandaloneEngineController, RemoteEngineController, and EditorEngineController.
	/// </summary>
	public interface IEngineController : IEngineControllerList
	{
		// Sub controllers
		IEngineCameraController Camera { get; }
		/// <summary>
		/// Each member hides the matching IEngineControllerList member with a richer type, so
		/// callers holding the list interface get only the serialisable subset.
		/// </summary>
		IEngineConnectionController Connection { get; }
		IEngineSceneController Scene { get; }
		IEngineSelectionController Selection { get; }
		IEngineSnappingController Snapping { get; }

		/// <summary>
		/// Returns list of compiled runtime parameters for the current game.
		/// If the target engine is a remote process, it will contain the full configuration.
		/// If the engine is the editor context, it will only contain what came out of the command line.
		/// The editor context will default to an empty list.
		/// </summary>
		List<string> GetRuntimeParametersAsStringList();

		//PortalModule
		void SetMetricDrawMode(int drawmode);
		/// <summary>
		/// Returns an id to pass to RemoveMetricDrawCall; color and drawmode are raw ints whose
		/// meaning the engine defines.
		/// </summary>
		int AddMetricDrawCall(RENNOTIX.Tools.G2Utility.Vector3 pos, RENNOTIX.Tools.G2Utility.Vector3 size, int color, string text);
		void RemoveMetricDrawCall(int id);
		void RemoveAllMetricDrawCalls();
		/// <summary>
		/// A single selected drawing separate from the added draw calls;
		/// ClearMetricSelectedDrawCall removes it, and RemoveAllMetricDrawCalls does not remove it.
		/// </summary>
		void SetMetricSelectedDrawCall(RENNOTIX.Tools.G2Utility.Vector3 pos, RENNOTIX.Tools.G2Utility.Vector3 size, int color);
		void ClearMetricSelectedDrawCall();
        // Related helper methods for EntityID and EntityReference

		/// <summary>
		/// Converts EntityID into its own RuntimeID, within the specific scope of the engine.
		/// For the editor context, this calls EntityIDToRuntimeID on the EntityIDLookup table.
		/// For runtime contexts, this calls out to runtime method to look it up in a idList.root.
		/// </summary>
		/// <param name="id">EntityID to convert into an RuntimeID.</param>
		/// <returns>Corresponding RuntimeID.</returns>
		ulong EntityIDToRuntimeID(EntityID id);

		/// <summary>
		/// Bulk form of EntityIDToRuntimeID; results are in input order.
		/// </summary>
		List<ulong> EntityIDsToRuntimeIDs(IEnumerable<EntityID> entityIDs);

		/// <summary>
		/// Converts EntityReference into an 64-bit ER, relative to the engine object.
		/// This should only be used when sending to the runtime and not for serialization,
		/// because ScopedER64 is a better method for serialization.
		/// </summary>
		ER64 MapEntityReference64(EntityReference entity);

		/// <summary>
		/// Bulk form; results follow the collection's enumeration order.
		/// </summary>
		List<ER64> MapEntityReferences64(ICollection<EntityReference> entities);
		ScopedER64 CalculateScopedER64(Entity entity);

		/// <summary>
		/// Converts a 64-bit ER + scope path of parent entities into an EntityReference that is relative to
		/// the current context engine (ex. 64-bit ER into editor-context ER).
		/// </summary>
		/// <param name="scopePath">Path to the entity that holds the ER, using runtime IDs.</param>
		/// <param name="er">ER64 to convert.</param>
		/// <returns>EntityReference that is relative to the engine object.</returns>
		EntityReference MapEntityReference64(List<ulong> scopePath, ER64 er);

		/// <summary>
		/// Scoped overload; it carries its own scope path instead of taking a separate list.
		/// </summary>
		EntityReference MapEntityReference64(ScopedER64 er);
	}

	/// <summary>
	/// The list of controllers that are available (and therefore have serializable versions of their functions).
	/// </summary>
	public interface IEngineControllerList
	{
		// Sub controllers
		IEngineCameraControllerList Camera { get; }
		IEngineConnectionControllerList Connection { get; }
		IEngineSceneControllerList Scene { get; }
		IEngineSelectionControllerList Selection { get; }
		IEngineSnappingControllerList Snapping { get; }

		/// <summary>
		/// Invoked when a scene reset is completed.
		/// </summary>
		event SceneResetCompleteHandler SceneResetComplete;

		/// <summary>
		/// Gets or sets the scene ResourceID for the engine context.
		/// 
		/// For remote/standalone contexts, this value will be null on construction and set once a scene opens/parses.
		/// </summary>
		ResourceID SceneResourceID { get; set; }

		PlayMode PlayMode { get; set; }

		bool GameOutputEnabledWhileStopped { get; set; }

		bool GameOutputEnabledWhileNotStopped { get; set; }

		bool MaterialPickingModeEnabled { get; set; }

		event EventHandler MaterialPickingModeEnabledChanged;

		bool GBufferPickingModeEnabled { get; set; }

		event EventHandler GBufferPickingModeEnabledChanged;

		/// <summary>
		/// Tells the controller which scene has just finished syncing.
		/// </summary>
		void SceneSynchronized(ResourceID sceneResID);

		/// <summary>
		/// Called after sync completes in order to look up entity types that we need.
		/// If the engine context is remote, this will warm the cache and avoid asking over and over again.
		/// 
		/// Only pass the ResourceIDs, not the underlying data.
		/// Only call once every entity has been processed.
		/// </summary>
		void PrefetchEntityTypes(List<ResourceID> entityTypes);
	}
}
