/*
 * Mirrors an editor scene, or one nested scope of it, into the running engine through batched
 * remote calls, and keeps the two in step while the document is edited. Scene event handlers send
 * simple property, rename, hidden-state and connection edits straight to the engine. Edits that
 * change structure only add entities to a pending resync set. Resynchronize later deletes the
 * affected engine entities, widens that set along back-references and subset links, and recreates
 * them in init-dependency order. Each manager keeps EngineEntity records of what it sent, and all
 * live managers sit in a static list keyed by scope path.
 */
using System;
using System.IO;
using System.Collections.Generic;
using System.Linq;
using RENNOTIX.ToolsBase.Model.EngineInterface;
using RENNOTIX.ToolsBase.Model.EngineInterface.BatchCalls;
using RENNOTIX.ToolsBase.Model.ConsoleAutomation;
using RENNOTIX.Tools.EntityModel;
using RENNOTIX.Tools.Editor.Model;
using RENNOTIX.Tools.Editor.Model.Files;
using RENNOTIX.Tools.G2Utility;
using RENNOTIX.Tools.Base;
using RENNOTIX.Tools.Trace;
using RENNOTIX.Tools.TypeSystem;
using RENNOTIX.Tools.Exchange;
using RENNOTIX.Tools.EntityTemplate;
using RENNOTIX.Tools.Selection;
using RENNOTIX.Tools.Connection;
using RENNOTIX.Base.Model.Progress;


namespace RENNOTIX.ToolsBase.Model.Engine
{
	/// <summary>
	/// One instance per open scope; the main scene has an empty scope path, and a nested scope can
	/// only be built while its parent scope's manager is registered.
	/// </summary>
	public class ResyncManager : RENNOTIX.Tools.G2Utility.DisposableUtil.Disposable
	{
		/// <summary>
		/// Each limit caps how many calls a batch collects before CommitIfTooLarge sends it early;
		/// a batch is flushed as soon as its BatchSize goes above 1000.
		/// </summary>
		private const int SET_PROPERTY_BATCH_LIMIT = 1000;
		private const int CONNECTION_BATCH_LIMIT = 1000;
		private const int CREATE_ENTITY_BATCH_LIMIT = 1000;
		private const int ADD_EXPOSED_ENTITY_BATCH_LIMIT = 1000;
		private const int ADD_EXPOSED_INTERFACE_BATCH_LIMIT = 1000;
		private const int ADD_PROPERTY_ALIAS_BATCH_LIMIT = 1000;
		private const int ADD_TO_ENTITY_SUBSET_BATCH_LIMIT = 1000;
		private const int SET_ENTITY_SUBSET_FLAGS_BATCH_LIMIT = 1000;

		#region resync manager list
		/// <summary>
		/// Registry of every constructed manager: the constructor adds to it and Dispose removes
		/// from it. GetResyncManager searches it by scope path, so a child scope finds its parent
		/// here.
		/// </summary>
		private static readonly List<ResyncManager> allResyncManagers = new List<ResyncManager>();
		#endregion

		private readonly EngineControllerList engineController;
		/// <summary>
		/// Runtime IDs leading from the main scene down to this scope. Empty means the main scene,
		/// and the last element is the runtime ID of this scope's root entity inside the parent
		/// scope.
		/// </summary>
		private readonly List<ulong> scopePath;
		private readonly ResourceID sceneResID;
		/// <summary>
		/// Null for the main scene; otherwise the manager whose scope path is this one minus its
		/// last element.
		/// </summary>
		private ResyncManager parentResyncManager;
		private Entity rootEntityInParentScope;
		/// <summary>
		/// Used by AllSceneEntities to limit the scope to this subtree; when null the whole Scene
		/// is used.
		/// </summary>
		private Entity rootEntityInThisScope;

		/// <summary>
		/// Record of engine-side state per editor entity; the scene itself always gets a record
		/// from InitEngineEntityMaps. Many methods index it with [] and so expect a record to exist
		/// for every entity they look up.
		/// </summary>
		private Dictionary<Entity, EngineEntity> engineEntities;
		/// <summary>
		/// Same records keyed by runtime ID; every add and remove on engineEntities is paired with
		/// one here.
		/// </summary>
		private Dictionary<ulong, EngineEntity> engineEntitiesIDMap;
		/// <summary>
		/// Entities waiting to be deleted and recreated in the engine by the next Resynchronize;
		/// replaced by an empty set once a pass finishes.
		/// </summary>
		private HashSet<Entity> resyncEntities;
		/// <summary>
		/// Entities that are not themselves pending but reference a pending one; after recreation
		/// their pins and reference properties are reapplied instead of recreating them.
		/// </summary>
		private HashSet<Entity> entitiesReferencingResyncEntities;
		/// <summary>
		/// Set by the selection handler and cleared by Resynchronize, which is where the selection
		/// is actually sent.
		/// </summary>
		private bool selectionHasChanged;
		/// <summary>
		/// Connections that failed validation; invalidConnectionBoard shows one error per entry and
		/// is rebuilt whenever an entry is removed.
		/// </summary>
		private HashSet<PinConnection> invalidConnections;
		private TraceMessageBoard invalidConnectionBoard;
		/// <summary>
		/// Static, so one value is shared by all managers; every CreateConnectionBatch commit
		/// passes it along, and Activate resends it for the scope being activated.
		/// </summary>
		private static bool interceptPinConnections;


		/// <summary>
		/// The manager registers itself before looking up its parent. For a nested scope the parent
		/// path drops the last ID: with scopePath [5, 9] the parent is the manager for [5], and the
		/// root entity is the entity whose runtime ID is 9 there. SetScene then builds the maps and
		/// does the first sync.
		/// </summary>
		public ResyncManager(EngineControllerList engineController, ResourceID sceneResID, Scene sceneIn, List<ulong> scopePath, Entity rootEntity)
		{
			G2Debug.Assert(sceneIn != null);

			this.engineController = engineController;
			this.scopePath = scopePath;
			this.sceneResID = sceneResID;
			this.rootEntityInThisScope = rootEntity;

			// Registered before SetScene runs, so the manager is already listed while its own
			// first sync takes place.
			ResyncManager.allResyncManagers.Add(this);

			if(!IsMainScene())
			{
				List<ulong> parentScopePath = scopePath.GetRange(0, scopePath.Count - 1);
				this.parentResyncManager = GetResyncManager(parentScopePath);
				G2Debug.Assert(this.parentResyncManager != null);
				this.rootEntityInParentScope = this.parentResyncManager.GetEntityByRuntimeID(scopePath.Last());
				G2Debug.Assert(this.rootEntityInParentScope != null);
			}

			SetScene(sceneIn);
		}



		/// <summary>
		/// Static flag read only by Dispose: when set, disposing the main scene also reports
		/// SceneSynchronized after the engine reset.
		/// </summary>
		private static bool isShuttingDown;
		public static bool IsShuttingDown
		{
			get
			{
				return isShuttingDown;
			}
			set
			{
				isShuttingDown = value;
			}
		}

		/// <summary>
		/// Acts only on explicit disposal and only while a scene is set. The engine selection for
		/// this scope is cleared first. Then the whole engine is reset for the main scene, or only
		/// this scope is closed for a nested one. Event handlers are removed before the collections
		/// are set to null, so later scene events no longer reach this manager.
		/// </summary>
		protected override void Dispose(bool disposing)
		{
			if(disposing && this.Scene != null)
			{
				this.engineController.Selection.SetSelected(this.scopePath, new EntityReference[0]);

				if(IsMainScene())
				{
					TraceSink.TraceInfo(RESYNC_MANAGER_CHANNEL, "Reset.");
					// True is the same flag ResetAndReload passes as releasePrefetchedEntityTypes.
					this.engineController.Reset(true);
					if(isShuttingDown)
					{
						this.engineController.SceneSynchronized(this.sceneResID);
					}
				}
				else
				{
					this.engineController.Scene.CloseScope(scopePath);
				}

				// And finally null out our members in case the garbage collector is slow
				RemoveSceneEventHandlers();
				this.engineEntities = null;
				this.resyncEntities = null;
				this.entitiesReferencingResyncEntities = null;

				ResyncManager.allResyncManagers.Remove(this);
			}
		}

		/// <summary>
		/// ProtectedScope runs OnDocumentChanging at the start and OnDocumentChanged at the end of
		/// this setup. Fresh collections are made before handlers are attached, and handlers are
		/// attached before the first sync. The main scene pushes everything through SynchronizeAll.
		/// A nested scope only fills its records from the scene data and asks the engine to
		/// ExpandScope, with no create calls from here.
		/// </summary>
		private void SetScene(Scene newScene)
		{
			using(new ProtectedScope(/*beginAction*/ delegate { engineController.OnDocumentChanging(); },
									  /*endAction*/   delegate { engineController.OnDocumentChanged(); }))
			{
				G2Debug.Assert(newScene != null);

				this.Scene = newScene;

				InitEngineEntityMaps();
				this.resyncEntities = new HashSet<Entity>();
				this.entitiesReferencingResyncEntities = new HashSet<Entity>();
				this.invalidConnections = new HashSet<PinConnection>();
				this.invalidConnectionBoard = new TraceMessageBoard();
				AddSceneEventHandlers();

				// Entity types are prefetched on every engine before any create calls reference
				// them.
				PrefetchEntityTypes(this.engineController);

				if(IsMainScene())
				{
					SynchronizeAll();
					this.engineController.Scene.EndSceneLoad();
				}
				else
				{
					BuildEngineEntityMaps();
					this.engineController.Scene.ExpandScope(scopePath);
				}
			}
		}


		public Scene Scene
		{
			get;
			private set;
		}

		/// <summary>
		/// Returns the stored list itself, which GetResyncManager compares element by element.
		/// </summary>
		public List<ulong> ScopePath
		{
			get
			{
				return scopePath;
			}
		}

		public static List<ResyncManager> AllResyncManagers
		{
			get
			{
				return ResyncManager.allResyncManagers;
			}
		}

		/// <summary>
		/// Matches by SequenceEqual, so [5, 9] finds a manager built with an equal but separate
		/// list; an empty list finds the main scene, and null is returned when no manager matches.
		/// </summary>
		public static ResyncManager GetResyncManager(List<ulong> scope)
		{
			return ResyncManager.allResyncManagers.FirstOrDefault(r => r.ScopePath.SequenceEqual(scope));
		}

		/// <summary>
		/// Looks up the runtime-ID map and returns EntityID.Empty for IDs with no record, such as
		/// entities not yet created by a resync.
		/// </summary>
		public EntityID GetEntityIDByRuntimeID(ulong runtimeID)
		{
			EngineEntity engineEntity = null;
			if(engineEntitiesIDMap.TryGetValue(runtimeID, out engineEntity))
			{
				return engineEntity.entity.ID;
			}
			else
			{
				return EntityID.Empty;
			}
		}

		/// <summary>
		/// Same lookup as above but returns the editor entity, or null when unknown; the
		/// constructor uses it to find a nested scope's root entity in the parent.
		/// </summary>
		public Entity GetEntityByRuntimeID(ulong runtimeID)
		{
			EngineEntity engineEntity = null;
			if(engineEntitiesIDMap.TryGetValue(runtimeID, out engineEntity))
			{
				return engineEntity.entity;
			}
			else
			{
				return null;
			}
		}

		private bool IsMainScene()
		{
			return scopePath.Count == 0;
		}

		#region engine entity map methods

		/// <summary>
		/// Replaces both maps with new ones holding only the scene's own record, dropping every
		/// earlier record; SetScene and SynchronizeAll both start from here.
		/// </summary>
		private void InitEngineEntityMaps()
		{
			G2Debug.Assert(this.Scene != null);
			this.engineEntities = new Dictionary<Entity, EngineEntity>();
			this.engineEntitiesIDMap = new Dictionary<ulong, EngineEntity>();
			EngineEntity sceneEngineEntity = new EngineEntity();
			sceneEngineEntity.entity = this.Scene;
			this.engineEntities.Add(this.Scene, sceneEngineEntity);

			ulong runtimeID = sceneEngineEntity.entity.ID.ToRuntimeID();
			this.engineEntitiesIDMap.Add(runtimeID, sceneEngineEntity);
		}

		/// <summary>
		/// Two passes are needed because UpdateEngineEntity indexes engineEntities for children,
		/// reference targets and subset members. Every record must exist before any of them is
		/// filled in. The second pass also visits the scene's own record from InitEngineEntityMaps.
		/// </summary>
		public void BuildEngineEntityMaps()
		{
			G2Debug.Assert(this.Scene != null);

			// This loop puts in an EngineEntity for every entity in the editFile
			var entityTypes = EntityTypeManager.Instance.LoadEntityTypes(Scene.EntityData.CollectUsedTypeResources());
			EntitySubsetUtil subsetUtil = new EntitySubsetUtil(Scene.EntityData, entityTypes, null);
			foreach(Entity entity in AllSceneEntities)
			{
				EngineEntity engineEntity = new EngineEntity();
				engineEntity.entity = entity;

				ulong runtimeID = entity.ID.ToRuntimeID();
				this.engineEntitiesIDMap.Add(runtimeID, engineEntity);
				this.engineEntities.Add(entity, engineEntity);
			}

			// This loop updates them with runtime data
			foreach(EngineEntity engineEntity in this.engineEntities.Values)
			{
				UpdateEngineEntity(engineEntity.entity, engineEntity, subsetUtil);
			}
		}
		#endregion


		#region scene message handlers
		/// <summary>
		/// Makes this scope current in the engine and resends the shared intercept flag for this
		/// scope's connections, since another scope may have changed it.
		/// </summary>
		public void Activate()
		{
			this.engineController.Scene.SetCurrentScope(this.scopePath);
			SetConnectionsIntercepted(interceptPinConnections);
		}

		/// <summary>
		/// Removing with new delegate instances works because delegates compare equal when target
		/// and method match; this list must mirror AddSceneEventHandlers exactly.
		/// </summary>
		private void RemoveSceneEventHandlers()
		{
			this.Scene.HierarchyChanged -= new Scene.HierarchyChangedEventHandler(scene_OnHierarchyChanged);
			this.Scene.EntityInterfaceChanged -= new RENNOTIX.Tools.G2Utility.GenericDelegates.VoidFunc<Entity>(scene_OnEntityInterfaceChanged);
			this.Scene.EntityRenamed -= new Scene.EntityRenamedEventHandler(scene_OnEntityRenamed);
			this.Scene.PinConnectionsAdded -= new Scene.PinConnectionsAddedEventHandler(scene_OnPinConnectionsAdded);
			this.Scene.PinConnectionsRemoved -= new Scene.PinConnectionsRemovedEventHandler(scene_OnPinConnectionsRemoved);
			this.Scene.EntityPropertyValueChanged -= new Scene.EntityPropertyValueChangedEventHandler(scene_OnEntityPropertyValueChanged);
			this.Scene.EntityReferenceChanged -= new Scene.EntityReferenceChangedEventHandler(scene_OnEntityReferenceChanged);
			this.Scene.ExposedEntitiesChanged -= new Scene.ExposedEntitiesChangedEventHandler(scene_OnExposedEntitiesChanged);
			this.Scene.EntityOverrideDeleteChanged -= new Scene.EntityOverrideDeleteChangedHandler(scene_OnEntityOverrideDeleteChanged);
			// The selection handler sits on the global main selection context, not on the scene,
			// so it must be removed here as well or it keeps the manager reachable.
			SelectionManager.Instance.GetMainSelectionContext().SelectionChanged -= new SelectionChangedHandler(scene_OnSelectionChanged);
			this.Scene.EntityEditorHiddenStateChanged -= new Scene.EntityEditorStateChangedEventHandler(scene_OnEntityEditorHiddenStateChanged);
		}

		private void AddSceneEventHandlers()
		{
			this.Scene.HierarchyChanged += new Scene.HierarchyChangedEventHandler(scene_OnHierarchyChanged);
			this.Scene.EntityInterfaceChanged += new RENNOTIX.Tools.G2Utility.GenericDelegates.VoidFunc<Entity>(scene_OnEntityInterfaceChanged);
			this.Scene.EntityRenamed += new Scene.EntityRenamedEventHandler(scene_OnEntityRenamed);
			this.Scene.PinConnectionsAdded += new Scene.PinConnectionsAddedEventHandler(scene_OnPinConnectionsAdded);
			this.Scene.PinConnectionsRemoved += new Scene.PinConnectionsRemovedEventHandler(scene_OnPinConnectionsRemoved);
			this.Scene.EntityPropertyValueChanged += new Scene.EntityPropertyValueChangedEventHandler(scene_OnEntityPropertyValueChanged);
			this.Scene.EntityReferenceChanged += new Scene.EntityReferenceChangedEventHandler(scene_OnEntityReferenceChanged);
			this.Scene.ExposedEntitiesChanged += new Scene.ExposedEntitiesChangedEventHandler(scene_OnExposedEntitiesChanged);
			this.Scene.EntityOverrideDeleteChanged += new Scene.EntityOverrideDeleteChangedHandler(scene_OnEntityOverrideDeleteChanged);
			SelectionManager.Instance.GetMainSelectionContext().SelectionChanged += new SelectionChangedHandler(scene_OnSelectionChanged);
			this.Scene.EntityEditorHiddenStateChanged += new Scene.EntityEditorStateChangedEventHandler(scene_OnEntityEditorHiddenStateChanged);
		}

		/// <summary>
		/// Every affected entity and all its descendants are queued for resync whatever the change
		/// type; the old and new parents are not queued.
		/// </summary>
		private void scene_OnHierarchyChanged(EntitySceneData.HierarchyChangeType changeType, Entity oldParent, Entity newParent, IEnumerable<Entity> entities)
		{
			// add new entities to the resync list
			foreach(Entity entity in entities)
			{
				CollectionUtil.AddRange(resyncEntities, entity.AllEntitiesRecursive);
			}
		}

		/// <summary>
		/// Sent at once rather than queued; typeless records and entities with no record have no
		/// engine entity to rename.
		/// </summary>
		private void scene_OnEntityRenamed(Entity entity, string name, string oldName)
		{
			if(this.engineEntities.ContainsKey(entity) && !this.engineEntities[entity].IsTypeless())
			{
				engineController.Scene.SetEntityDebugName(this.scopePath, entity.ID, name);
			}
		}

		/// <summary>
		/// Each connection goes through a fixed ladder. An invalid one is reported and skipped. One
		/// whose source is pending is left to the resync. An input pin forward queues its source.
		/// One whose target is pending marks the source for reconnection. Anything else is sent
		/// right away.
		/// </summary>
		private void scene_OnPinConnectionsAdded(Entity context, IEnumerable<PinConnection> connections)
		{
			foreach(PinConnection connection in connections)
			{
				bool hasPinConnectionError = false;
				if(!Validator.ValidatePinConnection(connection, this.Scene, out hasPinConnectionError) || hasPinConnectionError)
				{
					AddConnectionToInvalidSet(connection);
					continue;
				}

				Entity newFromEntity = Scene.FindEntity(connection.FromEntity);

				if(this.resyncEntities.Contains(newFromEntity))
				{
					// It'll be taken care of by the resync
					continue;
				}

				if(PinConnection.IsInputPinForward(connection, this.Scene))
				{
					// Need to resync the 'from' entity (to take care of dependencies / sending orders)
					this.resyncEntities.Add(newFromEntity);
					continue;
				}

				Entity newToEntity = Scene.FindEntity(connection.ToEntity);
				if(this.resyncEntities.Contains(newToEntity))
				{
					// We're referencing a new entity, but we don't know what kind of reference it is
					// We need to resync after reapplying entity properties, so just add the caller
					// to the resync list
					this.entitiesReferencingResyncEntities.Add(newFromEntity);
					continue;
				}



				// Fresh batches per connection, so each valid connection costs its own pair of
				// commits.
				AddOutputPinForwardBatch addPinForwardBatch = new AddOutputPinForwardBatch(this.scopePath);
				CreateConnectionBatch createConnectionBatch = new CreateConnectionBatch(this.scopePath);
				SetPinConnection(addPinForwardBatch, createConnectionBatch, connection);
				this.engineController.Scene.CommitBatch(addPinForwardBatch);
				// Only the connection batch carries the shared intercept flag; pin forwards are
				// committed without it.
				this.engineController.Scene.CommitBatch(createConnectionBatch, interceptPinConnections);
			}
		}

		/// <summary>
		/// Follows the same ladder as the add handler, but removals build up in two shared batches
		/// that are flushed when large and once more at the end.
		/// </summary>
		private void scene_OnPinConnectionsRemoved(Entity context, IEnumerable<PinConnection> connections)
		{
			RemoveOutputPinForwardBatch removePinForwardBatch = new RemoveOutputPinForwardBatch(this.scopePath);
			RemoveConnectionBatch removeConnectionBatch = new RemoveConnectionBatch(this.scopePath);

			foreach(PinConnection connection in connections)
			{
				// Done before any skip, so a removed connection leaves the error board even when
				// the resync handles the rest.
				RemoveConnectionFromInvalidSet(connection);

				Entity newFromEntity = Scene.FindEntity(connection.FromEntity);
				if(this.resyncEntities.Contains(newFromEntity))
				{
					// It'll be taken care of by the resync
					continue;
				}

				Entity newToEntity = Scene.FindEntity(connection.ToEntity);
				if(this.resyncEntities.Contains(newToEntity))
				{
					// It'll be taken care of by the resync
					continue;
				}

				if(PinConnection.IsInputPinForward(connection, this.Scene))
				{
					// Need to resync the from entity (to take care of dependencies / sending orders)
					this.resyncEntities.Add(newFromEntity);
					continue;
				}

				// The indexer expects the source entity to have a record; pending entities were
				// already skipped above.
				EngineEntity engineEntity = this.engineEntities[newFromEntity];
				EngineEntity.PinConnection pinConnection = engineEntity.FindPinConnection(connection);
				// No recorded connection means nothing was ever sent for it, for example because
				// it was invalid, so there is nothing to remove.
				if(pinConnection.IsNull)
				{
					// nothing connected to this pin
					continue;
				}
				else if(pinConnection.OutPinForward)
				{
					removePinForwardBatch.RemoveOutputPinForward(connection.FromEntity, connection.FromPinName, connection.ToEntity, connection.ToPinName);
				}
				else
				{
					removeConnectionBatch.RemoveConnection(connection.FromEntity, connection.FromPinName, connection.ToEntity, connection.ToPinName);
				}
				// The record is updated so later SetConnectionsIntercepted, DisconnectPins and
				// ConnectPins calls no longer see this connection.
				engineEntity.RemovePinConnection(connection.FromPinName, pinConnection);

				CommitIfTooLarge(this.engineController.Scene.CommitBatch, removePinForwardBatch, SET_PROPERTY_BATCH_LIMIT);
				CommitIfTooLarge(this.engineController.Scene.CommitBatch, removeConnectionBatch, SET_PROPERTY_BATCH_LIMIT);

			}

			this.engineController.Scene.CommitBatch(removePinForwardBatch);
			this.engineController.Scene.CommitBatch(removeConnectionBatch);

		}

		/// <summary>
		/// When the property has any aliases, the change is raised again on each exposing entity
		/// under the alias name, and this entity sends nothing, even if an exposing entity is not
		/// found. Otherwise a pending entity is skipped. Design-only properties, and
		/// const-after-start ones while playing, queue a resync. Anything else is validated and
		/// sent as a single property set.
		/// </summary>
		private void scene_OnEntityPropertyValueChanged(Entity entity, string propertyName, object previousValue)
		{
			PropertyInfo propInfo = null;
			if(!entity.TryGetPropertyInfo(propertyName, out propInfo))
			{
				return;
			}

			bool hasWrittenAlias = false;
			IEnumerable<PropertyReference> propAliasers = entity.GetPropertyAliases(propertyName);
			foreach(PropertyReference propAliaser in propAliasers)
			{
				hasWrittenAlias = true;
				Entity exposedOn = Scene.FindEntity(propAliaser.EntityID);
				if(exposedOn != null)
				{
					scene_OnEntityPropertyValueChanged(exposedOn, propAliaser.PropertyName, previousValue);
				}

			}
			if(hasWrittenAlias)
			{
				return; // No need to alter anything here
			}

			if(this.resyncEntities.Contains(entity))
			{
				return;
			}
			else if(propInfo.IsDesignOnly
			   || (propInfo.IsConstAfterStart && IsGameStarted()))
			{
				this.resyncEntities.Add(entity); // need to resync
				return;
			}
			else
			{
				object actualValue = entity.GetEnginePropertyValue(propertyName);
				actualValue = Validator.ValidatePropertyValueIgnoreBrickConstraints(entity, propertyName, actualValue);
				// A null result after validation means nothing is sent.
				if(actualValue == null)
				{
					return;
				}
				else if(actualValue is EntityReference)
				{
					// Entity references need to be resolved to a EngineEntity * before anything else can be done
					EntityReference entityRef = (EntityReference)actualValue;
					EngineEntity target = null;
					if(!entityRef.IsNull)
					{
						Entity ent = Scene.FindEntity(entityRef.entityID);
						if(this.resyncEntities.Contains(ent))
						{
							// We're referencing a new entity, and won't know what type an entity is until the resync,
							// and we need to resync in order to reapply the entity props, so the caller needs to be
							// added to the resync list
							entitiesReferencingResyncEntities.Add(entity);
							return;
						}
						// The indexer expects a record for the target; pending targets were
						// handled just above.
						target = this.engineEntities[ent];
					}
					EngineEntity engineEntity = this.engineEntities[entity];
					engineEntity.SetRTERefProp(propertyName, new EngineEntity.RTERef(target, entityRef.exposedEntity));
				}
				else if(actualValue is List<EntityReference>)
				{
					// Entity references need to be resolved to a EngineEntity * before anything else can be done
					List<EntityReference> entityRefs = (List<EntityReference>)actualValue;
					List<EngineEntity.RTERef> targets = new List<EngineEntity.RTERef>();
					foreach(EntityReference entityRef in entityRefs)
					{
						Entity ent = Scene.FindEntity(entityRef.entityID);
						if(this.resyncEntities.Contains(ent))
						{
							// We're referencing a new entity, and won't know what kind of reference it is
							// until the resync, and we need to resync in order to reapply the entity props,
							// so the caller needs to be added to the resync list
							entitiesReferencingResyncEntities.Add(entity);
							return;
						}
						// The whole property is abandoned as soon as one element points at a
						// pending entity, so the record is never left half-updated.
						targets.Add(new EngineEntity.RTERef(this.engineEntities[ent], entityRef.exposedEntity));
					}
					EngineEntity engineEntity = this.engineEntities[entity];
					engineEntity.SetRTERefArrayProp(propertyName, targets);
				}

				// Reference values pass through unchanged here; only editor-enum properties are
				// rewritten.
				actualValue = ConvertEnumToInt(actualValue, propInfo);

				// Set the property value on the engine
				SetEntityPropertyBatch setPropertyBatch = new SetEntityPropertyBatch(this.scopePath);
				setPropertyBatch.SetEntityProperty(entity.ID, propertyName, actualValue);


				this.engineController.Scene.CommitBatch(setPropertyBatch);
			}
		}


		/// <summary>
		/// Only for editor enums: the value is read as a SerializedValue and its Content name is
		/// mapped through ValueForName. Any other property type is returned as is.
		/// </summary>
		private object ConvertEnumToInt(object propertyValue, PropertyInfo propertyInfo)
		{
			EnumType enumType = TypeInfoManager.GetDynamicType(propertyInfo.DataTypeID) as EnumType;
			if(enumType != null && enumType.IsEditorEnum)
			{
				var serialized = propertyValue as SerializedValue;
				return enumType.ValueForName(serialized.Content);
			}
			else
			{
				return propertyValue;
			}
		}

		/// <summary>
		/// Override-delete changes queue the entity and every descendant; a null entity is ignored.
		/// </summary>
		private void scene_OnEntityOverrideDeleteChanged(Entity entity, BrickFile brick, Entity.OverrideDeleteChange change)
		{
			if(entity != null)
			{
				CollectionUtil.AddRange(this.resyncEntities, entity.AllEntitiesRecursive);
			}
		}

		/// <summary>
		/// Reference changes take the same path as plain property changes, which already resolves
		/// EntityReference values.
		/// </summary>
		private void scene_OnEntityReferenceChanged(Entity entity, string propertyName, object previousValue)
		{
			// handle references
			scene_OnEntityPropertyValueChanged(entity, propertyName, previousValue);
		}

		/// <summary>
		/// Only the entity itself is queued, not its descendants as in the hierarchy handler.
		/// </summary>
		private void scene_OnExposedEntitiesChanged(Entity entity, IEnumerable<string> exposingNames, IEnumerable<EntityReference> previousValues)
		{
			this.resyncEntities.Add(entity);
		}

		private void scene_OnEntityInterfaceChanged(Entity entity)
		{
			this.resyncEntities.Add(entity);
		}

		private void scene_OnSelectionChanged(IEnumerable<Type> changedSelectionTypes)
		{
			this.selectionHasChanged = true;
		}

		/// <summary>
		/// Sent straight to the engine: each entity's IsHidden value is paired by index with its
		/// ID.
		/// </summary>
		private void scene_OnEntityEditorHiddenStateChanged(IEnumerable<Entity> entities)
		{
			List<EntityID> entityIDs = new List<EntityID>();
			List<bool> visibleFlags = new List<bool>();

			foreach(Entity entity in entities)
			{
				entityIDs.Add(entity.ID);
				visibleFlags.Add(entity.IsHidden);
			}

			engineController.Scene.SetEditorHidden(scopePath, entityIDs, visibleFlags);
		}
		#endregion

		#region resync code
		/// <summary>
		/// Frozen elements and elements with no entity type are left out before the refs go to this
		/// scope; the send is skipped if the controller has no Selection.
		/// </summary>
		private void SendSelection(IEngineControllerList engineController)
		{
			// first set the selection
			var engineRefs = SelectionManager.Instance.GetMainSelection<Entity>()
				.Where(element => !element.IsFrozen && element.EntityType != null)
				.Select(element => element.Ref);
			// only send viewable entities to the engine as selected.  If we don't do this,
			// then the engine can set up duplicates of load-type selections
			if(engineController.Selection != null)
			{
				engineController.Selection.SetSelected(this.scopePath, engineRefs);
			}

		}

		/// <summary>
		/// Stores the shared flag, then sends it for every recorded direct connection in this
		/// scope; out-pin forwards are skipped. The batch is flushed after each entity once it
		/// grows past the limit, and the rest is committed with the same flag.
		/// </summary>
		public void SetConnectionsIntercepted(bool intercept)
		{
			interceptPinConnections = intercept;
			SetConnectionInterceptedBatch batch = new SetConnectionInterceptedBatch(this.scopePath);
			foreach(KeyValuePair<Entity, EngineEntity> entityKV in this.engineEntities)
			{
				foreach(KeyValuePair<string, EngineEntity.PinConnection> kv in entityKV.Value.PinConnections)
				{
					if(!kv.Value.OutPinForward)
					{
						batch.SetConnectionIntercepted(entityKV.Key.ID, kv.Key, kv.Value.Target.entity.ID, kv.Value.TargetPin);
					}
				}

				CommitIfTooLarge(this.engineController.Scene.CommitBatch, batch, intercept, CONNECTION_BATCH_LIMIT);
			}
			this.engineController.Scene.CommitBatch(batch, intercept);
		}

		/// <summary>
		/// Brings one newly attached engine up to date. The main scene replays all records, a
		/// nested scope only asks that engine to expand the scope, and nothing happens without a
		/// scene.
		/// </summary>
		public void SynchronizeEngine(EngineController newEngine)
		{
			if(this.Scene == null)
			{
				return;
			}

			if(IsMainScene())
			{
				SynchronizeAllSingleEngine(newEngine);
			}
			else
			{
				newEngine.Scene.ExpandScope(scopePath);
			}
		}

		/// <summary>
		/// Replays the current records to one engine without working out any deletes. Entity
		/// initialization is locked during creation, connections and references are sent from the
		/// records, and then entities are post-initialized and editor states applied. After
		/// unlocking, remote properties, selection and the scene read-only flag follow.
		/// </summary>
		public void SynchronizeAllSingleEngine(EngineController engineController)
		{
			TraceSink.TraceInfo(RESYNC_MANAGER_CHANNEL, "Synchronizing {0}...", engineController.Connection.SiteName);

			PrefetchEntityTypes(engineController);
			engineController.Scene.LockEntityInitialization(this.scopePath);
			if(IsMainScene())
			{
				CreateDefaultCamera();
			}

			var entityTypes = EntityTypeManager.Instance.LoadEntityTypes(Scene.EntityData.CollectUsedTypeResources());
			var subsetUtil = new EntitySubsetUtil(Scene.EntityData, entityTypes, null);

			// dependency order
			List<EngineEntity> createList = SortSet(new HashSet<EngineEntity>(engineEntities.Values.Where(e => e.entity != Scene)));

			CreateEntities(engineController, createList, subsetUtil);
			SyncConnections(engineController, createList);
			SyncRTERefs(engineController, createList);

			// Typeless records were never created, so they are left out of post-init.
			engineController.Scene.PostInitAndActivateEntity(this.scopePath, createList.Where(eentity => !eentity.IsTypeless()).Select(eentity => eentity.entity.ID).ToList());

			SetEditorStates(engineController, createList);

			engineController.Scene.UnlockEntityInitialization(this.scopePath);

			engineController.NotifyAllRemotePropertiesChanged();
			SendSelection(engineController);

			engineController.Scene.SetEntityReadOnlyFlag(this.scopePath, Scene.ID, Scene.IsReadOnly);

			if(IsMainScene())
			{
				engineController.SceneSynchronized(this.sceneResID);
			}

			TraceSink.TraceInfo(RESYNC_MANAGER_CHANNEL, "Synchronization complete.");
			TraceSink.TraceInfo("g2testers", "Editor initialization complete");

		}

		/// <summary>
		/// Each recorded RTERef is turned back into an EntityReference built from its target's ID
		/// and exposed-entity name. Single and array properties go through the same batch, which is
		/// flushed per entity when large.
		/// </summary>
		private void SyncRTERefs(IEngineControllerList engineController, IEnumerable<EngineEntity> entities)
		{
			SetEntityPropertyBatch setPropertyBatch = new SetEntityPropertyBatch(this.scopePath);
			foreach(EngineEntity engineEntity in entities)
			{
				Entity entity = engineEntity.entity;
				foreach(var rteRefKV in engineEntity.RTERefProps)
				{
					EntityReference entityRef = new EntityReference(rteRefKV.Value.Target.entity.ID, rteRefKV.Value.ExposedEntity);
					setPropertyBatch.SetEntityProperty(entity.ID, rteRefKV.Key, entityRef);
				}

				foreach(var rteRefArrayKV in engineEntity.RTERefArrayProps)
				{
					List<EntityReference> entityRefs = new List<EntityReference>(
						rteRefArrayKV.Value.Select(r => new EntityReference(r.Target.entity.ID, r.ExposedEntity)));
					setPropertyBatch.SetEntityProperty(entity.ID, rteRefArrayKV.Key, entityRefs);
				}

				CommitIfTooLarge(engineController.Scene.CommitBatch, setPropertyBatch, SET_PROPERTY_BATCH_LIMIT);
			}
			engineController.Scene.CommitBatch(setPropertyBatch);
		}

		/// <summary>
		/// Sends every recorded pin connection of the given entities, routing output pin forwards
		/// and direct connections to their own batches; only direct connections carry the intercept
		/// flag.
		/// </summary>
		private void SyncConnections(IEngineControllerList engineController, IEnumerable<EngineEntity> entities)
		{
			AddOutputPinForwardBatch addPinForwardBatch = new AddOutputPinForwardBatch(this.scopePath);
			CreateConnectionBatch createConnectionBatch = new CreateConnectionBatch(this.scopePath);

			foreach(EngineEntity engineEntity in entities)
			{
				Entity entity = engineEntity.entity;
				foreach(var kv in engineEntity.PinConnections)
				{
					var pinConnection     = kv.Value;
					var fromPinName       = kv.Key;
					var toEntity          = pinConnection.Target.entity;
					var toPinName         = pinConnection.TargetPin;
					var fromRuntimeEntity = entity;
					var toRuntimeEntity   = toEntity;

					if(pinConnection.OutPinForward)
					{
						addPinForwardBatch.AddOutputPinForward(fromRuntimeEntity.ID, fromPinName, toRuntimeEntity.ID, toPinName);
					}
					else
					{
						createConnectionBatch.CreateConnection(fromRuntimeEntity.ID, fromPinName, toRuntimeEntity.ID, toPinName);
					}
				}

				CommitIfTooLarge(engineController.Scene.CommitBatch, addPinForwardBatch, CONNECTION_BATCH_LIMIT);
				CommitIfTooLarge(engineController.Scene.CommitBatch, createConnectionBatch, interceptPinConnections, CONNECTION_BATCH_LIMIT);
			}
			engineController.Scene.CommitBatch(addPinForwardBatch);
			engineController.Scene.CommitBatch(createConnectionBatch, interceptPinConnections);
		}

		/// <summary>
		/// With nothing pending, at most the selection is sent. Otherwise old engine entities are
		/// removed in order: references and pins pointing at them are cleared, parents detached,
		/// then entities deleted. After that the records are rebuilt and everything is recreated.
		/// Example: pending {A}, B holds a sync back-ref to A and C has a reference property to A.
		/// The delete set grows to {A, B}, C's reference is cleared, and A and B are recreated
		/// before C's reference is set again.
		/// </summary>
		public void Resynchronize()
		{
			if(resyncEntities.Count == 0)
			{
				if(this.selectionHasChanged)
				{
					SendSelection(this.engineController);
					this.selectionHasChanged = false;
				}
				return;
			}
			TraceSink.TraceInfo(RESYNC_MANAGER_CHANNEL, "Resynchronizing...");
			RemoteCallManager.Instance.ClearStatistics();

			// A pending entity is recreated anyway, so it does not also need reconnecting as a
			// referencing entity.
			entitiesReferencingResyncEntities.ExceptWith(resyncEntities);

			engineController.Scene.LockEntityInitialization(this.scopePath);

			engineController.Selection.SetSelected(this.scopePath, new EntityReference[] { }); // deselect everything so that removing entities doesn't break

			Dictionary<ResourceID, EntityType> entityTypes = null;
			entityTypes = EntityTypeManager.Instance.LoadEntityTypes(Scene.EntityData.CollectUsedTypeResources());

			EntitySubsetUtil subsetUtil = null;
			subsetUtil = new EntitySubsetUtil(Scene.EntityData, entityTypes, null);

			// Only pending entities that already have records can be deleted; brand-new entities
			// have none.
			HashSet<EngineEntity> entitiesToDeleteSet = BuildDeleteSet();
			ExpandDeleteSet(entitiesToDeleteSet, IsGameStarted(), subsetUtil);

		  	// Entities outside the delete set whose reference properties or pins point into it
		  	// must be cleaned before the deletions.
		  	HashSet<EngineEntity> entitiesReferencingEntitiesToDeleteSet = CreateDeleteRTERefSet(entitiesToDeleteSet);

			ClearRTERefProperties(entitiesReferencingEntitiesToDeleteSet, entitiesToDeleteSet);
			
			DisconnectPins(entitiesReferencingEntitiesToDeleteSet, entitiesToDeleteSet);
						
			ClearEntityParents(entitiesToDeleteSet);

			List<EngineEntity> deleteList = SortSet(entitiesToDeleteSet);
			// Reversed init order, so an entity is deleted before the entities it depends on.
			DeleteEntities(deleteList.Reverse<EngineEntity>());

			IEnumerable<Entity> createSet = BuildCreateSet(entitiesToDeleteSet);


			// Records are rebuilt before sorting because SortSet reads the InitRefs of the new
			// records.
			UpdateEngineEntities(entitiesToDeleteSet, createSet, subsetUtil);

			// dependency order
			List<EngineEntity> createList = SortSet(new HashSet<EngineEntity>(createSet.Select(e => engineEntities[e])));

			CreateEntities(engineController, createList, subsetUtil);

			IEnumerable<EngineEntity> entitiesReferencingEntitiesToCreateSet = CreateCreateRefSet(entitiesToDeleteSet, entitiesReferencingEntitiesToDeleteSet);

			ConnectPins(createList, entitiesReferencingEntitiesToCreateSet);

			SetRTERefs(createList, entitiesReferencingEntitiesToCreateSet);

			engineController.Scene.PostInitAndActivateEntity(this.scopePath, createList.Where(eentity => !eentity.IsTypeless()).Select(eentity => eentity.entity.ID).ToList());

			SetEditorStates(engineController, createList);

			SendSelection(engineController);
			engineController.RefreshActivePostfilter();

			engineController.Scene.UnlockEntityInitialization(this.scopePath);

			// New sets rather than cleared ones, so callers holding the old sets are not affected.
			this.resyncEntities = new HashSet<Entity>();
			this.entitiesReferencingResyncEntities = new HashSet<Entity>();
			this.selectionHasChanged = false;

			RemoteCallManager.Instance.DumpStatistics();

		}


		private const string RESYNC_MANAGER_CHANNEL = "ResyncManager";

		/// <summary>
		/// Any play mode other than Stopped counts as started, which changes how const-after-start
		/// properties are handled.
		/// </summary>
		private bool IsGameStarted()
		{
			return this.engineController.PlayMode != PlayMode.Stopped;
		}

		/// <summary>
		/// Gathers the runtime type and every referenced type of each typed entity in this scope;
		/// the HashSet removes duplicates before the list is sent.
		/// </summary>
		public void PrefetchEntityTypes(IEngineControllerList engines)
		{
			HashSet<ResourceID> types = new HashSet<ResourceID>();

			foreach(Entity entity in AllSceneEntities)
			{
				if(entity.EntityType != null)
				{
					types.Add(entity.EntityType.RuntimeType);
					foreach(ResourceID referencedType in entity.EntityType.ReferencedEntityTypes)
					{
						types.Add(referencedType);
					}
				}
			}
			List<ResourceID> prefetchList = new List<ResourceID>(types);
			engines.PrefetchEntityTypes(prefetchList);
		}


		/// <summary>
		/// Main scene only. The controller's default camera transform is read before the camera
		/// entity is created and written back after InitEntities, so the transform held before
		/// creation is kept.
		/// </summary>
		private void CreateDefaultCamera()
		{
			G2Debug.Assert(IsMainScene());
			Matrix43 worldTransform = this.engineController.Camera.DefaultCameraWorldTransform;
			ResourceID ZCameraEntityType = new ResourceID("[modules:/runtime.render.moduleinfo?ZCameraEntity.class].entitytype");
			CreateEntityBatch createBatch = new CreateEntityBatch(this.scopePath);
			createBatch.CreateEntity(EngineControllerUtil.DEFAULT_CAMERA_ENTITYID, "DefaultCamera", ZCameraEntityType, EntityID.Empty);
			this.engineController.Scene.CommitBatch(createBatch);

			SetEntityPropertyBatch setPropertyBatch = new SetEntityPropertyBatch(this.scopePath);
			// The camera's parent is set to the scene entity in the same batch as its other
			// start-up properties, before InitEntities.
			setPropertyBatch.SetEntityProperty(EngineControllerUtil.DEFAULT_CAMERA_ENTITYID, "m_eidParent", new EntityReference(EntityID.SCENE_ENTITY_ID));
			setPropertyBatch.SetEntityProperty(EngineControllerUtil.DEFAULT_CAMERA_ENTITYID, "m_bAutoSize", true);
			setPropertyBatch.SetEntityProperty(EngineControllerUtil.DEFAULT_CAMERA_ENTITYID, "m_bAutoAspect", true);
			this.engineController.Scene.CommitBatch(setPropertyBatch);

			this.engineController.Scene.InitEntities(scopePath, new EntityID[] { EngineControllerUtil.DEFAULT_CAMERA_ENTITYID });

			this.engineController.Camera.DefaultCameraWorldTransform = worldTransform;
			this.engineController.Camera.DefaultCameraNearDistance = 0.05f; // This is the default.
			this.engineController.Camera.DefaultCameraFarDistance = 3000.0f;
		}

		/// <summary>
		/// Main scene only; BeginReload and EndReload bracket the engine reset and the full resync.
		/// </summary>
		public void ResetAndReload(bool releasePrefetchedEntityTypes)
		{
			G2Debug.Assert(this.IsMainScene());
			this.engineController.Scene.BeginReload();
			TraceSink.TraceInfo(RESYNC_MANAGER_CHANNEL, "Reset.");
			this.engineController.Reset(releasePrefetchedEntityTypes);
			SynchronizeAll();
			this.engineController.Scene.EndReload();
		}

		/// <summary>
		/// Every entity is marked pending and the maps are reset to the scene record alone, so
		/// entities from an earlier sync have no records and are created rather than deleted. The
		/// default camera is made before Resynchronize runs.
		/// </summary>
		public void SynchronizeAll()
		{
			this.resyncEntities = new HashSet<Entity>(this.AllSceneEntities);
			this.entitiesReferencingResyncEntities = new HashSet<Entity>();
			InitEngineEntityMaps();
			if(IsMainScene())
			{
				CreateDefaultCamera();
			}
			Resynchronize();

			this.engineController.Scene.SetEntityReadOnlyFlag(this.scopePath, this.Scene.ID, this.Scene.IsReadOnly);
			if(IsMainScene())
			{
				this.engineController.SceneSynchronized(this.sceneResID);
			}
		}


		#region supplemental resync methods

		/// <summary>
		/// Keeps only pending entities that have records and maps them to those records.
		/// </summary>
		private HashSet<EngineEntity> BuildDeleteSet()
		{
			return new HashSet<EngineEntity>(this.resyncEntities.Intersect(this.engineEntities.Keys).Select(e => this.engineEntities[e]));
		}

		/// <summary>
		/// Worklist expansion: each round looks only at entities added in the previous round, and
		/// AddToNewSet skips anything already in the delete set, so the loop ends once a round adds
		/// nothing. Example: A has back-ref B and B has back-ref C; round one adds B, round two
		/// adds C, and round three adds nothing.
		/// </summary>
		private void ExpandDeleteSet(HashSet<EngineEntity> entitiesToDelete, bool gameStarted, EntitySubsetUtil subsetUtil)
		{
			ExpandWithSubsetsOfNewEntities(subsetUtil, entitiesToDelete);

			HashSet<EngineEntity> currentSet = new HashSet<EngineEntity>(entitiesToDelete);
			while(currentSet.Count > 0)
			{
				HashSet<EngineEntity> newSet = new HashSet<EngineEntity>();

				ExpandWithBackRefs(entitiesToDelete, currentSet, newSet, gameStarted);
				ExpandWithSubsets(entitiesToDelete, currentSet, newSet, subsetUtil);

				CollectionUtil.AddRange(entitiesToDelete, newSet);
				currentSet = newSet;
			}
		}

		/// <summary>
		/// For pending entities with no record yet whose data has subsets, any subset exposer that
		/// has a record is deleted so its old subset wiring is rebuilt.
		/// </summary>
		private void ExpandWithSubsetsOfNewEntities(EntitySubsetUtil subsetUtil, HashSet<EngineEntity> entitiesToDelete)
		{
			Dictionary<string, EntitySubsetUtil.EntitySubset> subsetsInEntityData;
			foreach(Entity entity in this.resyncEntities)
			{
				if(!engineEntities.ContainsKey(entity) && subsetUtil.Subsets.TryGetValue(entity.EntityData, out subsetsInEntityData))
				{
					// For engine entities that don't exist, if an exposer went away, we need to delete the old subset
					foreach(EntitySubsetUtil.EntitySubset subset in subsetsInEntityData.Values)
					{
						if(subset.exposer != null)
						{
							// If exposer == entityData, then it's new, and there's no prior state to worry about.
							Entity exposer = Entity.GetProxy(subset.exposer);
							if(engineEntities.ContainsKey(exposer))
							{
								entitiesToDelete.Add(engineEntities[exposer]);
							}
						}
					}
				}
			}
		}

		/// <summary>
		/// Null entries are ignored; entries already in the delete set are skipped, which is what
		/// lets the worklist in ExpandDeleteSet end.
		/// </summary>
		private static void AddToNewSet(EngineEntity entity, HashSet<EngineEntity> newSet, HashSet<EngineEntity> entitiesToDelete)
		{
			if(entity != null && !entitiesToDelete.Contains(entity))
			{
				newSet.Add(entity);
			}
		}

		/// <summary>
		/// Sync back-refs are always followed; CAS sync back-refs are only followed while the game
		/// is started.
		/// </summary>
		private static void ExpandWithBackRefs(HashSet<EngineEntity> entitiesToDelete, IEnumerable<EngineEntity> currentSet, HashSet<EngineEntity> newSet, bool gameStarted)
		{
			// Back refs
			foreach(EngineEntity engineEntity in currentSet)
			{
				// SyncBackRefs happen when an entity was initialized pre-start
				foreach(EngineEntity syncBackRefEntity in engineEntity.SyncBackRefs)
				{
					AddToNewSet(syncBackRefEntity, newSet, entitiesToDelete);
				}
			}
			if(gameStarted)
			{
				foreach(EngineEntity engineEntity in currentSet)
				{
					// CASSyncBackRefs happen when an entity was initialized post-start
					foreach(EngineEntity CASSyncBackRefEntity in engineEntity.CASSyncBackRefs)
					{
						AddToNewSet(CASSyncBackRefEntity, newSet, entitiesToDelete);
					}
				}
			}
		}

		/// <summary>
		/// Each entity in the round is checked four ways: who exposes it, who exposes its current
		/// subsets, which of its old exposures disappear, and which current subsets it did not
		/// expose before. Matching entities are added through AddToNewSet.
		/// </summary>
		private void ExpandWithSubsets(HashSet<EngineEntity> entitiesToDelete, IEnumerable<EngineEntity> currentSet, HashSet<EngineEntity> newSet, EntitySubsetUtil subsetUtil)
		{
			// Subset refs
			// 
			// We need to delete every entity in any subset of any entity we're deleting
			// We also need to delete any entities that have subsets being exposed that will go away
			// We also need to delete any exposers where a subset they exposed went away

			foreach(EngineEntity currentEntity in currentSet)
			{
				// If I'm being exposed by anyone, delete them
				foreach(var entityKV in currentEntity.Subset_ExposedBy)
				{
					AddToNewSet(entityKV.Value, newSet, entitiesToDelete);
				}


				// We'll find the exposer entities in subsetsInEntityData, and we need to put them in the 
				// deletion set right here since they aren't in there already
				// We also must look to see if this entity will still expose the subsets the previous entity exposed.
				// If not, we need to put the exposees in the deletion set
				// Next we need to check and see if the subsets of the current entity will still exist in the next entity
				// If not, we need to put those subset entities in the deletion set

				Dictionary<string, EntitySubsetUtil.EntitySubset> subsetsInEntityData;
				if(subsetUtil.Subsets.TryGetValue(currentEntity.entity.EntityData, out subsetsInEntityData))
				{
					foreach(EntitySubsetUtil.EntitySubset subset in subsetsInEntityData.Values)
					{
						if(subset.exposer != null)
						{
							// If exposer == editFileEntity, then it's new, and there's no prior state to worry about.
							EngineEntity engineSubsetExposer;
							if(engineEntities.TryGetValue(Entity.GetProxy(subset.exposer), out engineSubsetExposer))
							{
								AddToNewSet(engineSubsetExposer, newSet, entitiesToDelete);
							}
						}
					}
				}

				// subset exposures

				// If I'm exposing a subset, and the subset I'm exposing won't exist, and I'm not being deleted
				// then delete the subset's root entity

				foreach(var subsetEntityIDPair in currentEntity.Subset_Exposes)
				{
					// A previously exposed subset counts as gone when the entity has left the
					// scene, has no subsets now, lacks this subset name, or the subset is now
					// empty.
					if(currentEntity.entity.Scene == null
					   || subsetsInEntityData == null
					   || !subsetsInEntityData.ContainsKey(subsetEntityIDPair.Key)
					   || subsetsInEntityData[subsetEntityIDPair.Key].entities.Count == 0)
					{
						foreach(EngineEntity exposedEntity in subsetEntityIDPair.Value)
						{
							if(exposedEntity.entity.Scene != null)
							{
								// An exposed entity still in the scene has its current exposer
								// deleted when subsetUtil finds one; otherwise the exposed entity
								// itself is deleted.
								EntityData realExposer = subsetUtil.GetExposerOf(exposedEntity.entity.EntityData, subsetEntityIDPair.Key);
								if(realExposer != null)
								{
									EngineEntity exposer = null;
									if(engineEntities.TryGetValue(Entity.GetProxy(realExposer), out exposer))
									{
										AddToNewSet(exposer, newSet, entitiesToDelete);
									}
								}
								else
								{
									AddToNewSet(exposedEntity, newSet, entitiesToDelete);
								}
							}
						}
					}

				}

				// If I'm being exposed by a subset, and the subset that'll expose me doesn't expose me, delete the subset
				if(subsetsInEntityData != null)
				{
					// Subsets the record did not expose before: each member with a record is
					// deleted through its old exposer under that subset name, or deleted itself
					// when it had no exposer.
					foreach(var subsetInEntityDataKV in subsetsInEntityData)
					{
						if(!currentEntity.Subset_Exposes.ContainsKey(subsetInEntityDataKV.Key))
						{
							foreach(EntityData entity in subsetInEntityDataKV.Value.entities)
							{
								EngineEntity engineEntity = null;
								engineEntities.TryGetValue(Entity.GetProxy(entity), out engineEntity);
								if(engineEntity != null)
								{
									EngineEntity exposer = null;
									if(engineEntity.Subset_ExposedBy.TryGetValue(subsetInEntityDataKV.Key, out exposer))
									{
										AddToNewSet(exposer, newSet, entitiesToDelete);
									}
									else
									{
										AddToNewSet(engineEntity, newSet, entitiesToDelete);
									}
								}
							}
						}
					}
				}
			}
		}

		/// <summary>
		/// Collects every entity holding an RTE back-ref to a deleted entity, then removes the
		/// deleted ones, which need no clearing.
		/// </summary>
		private static HashSet<EngineEntity> CreateDeleteRTERefSet(IEnumerable<EngineEntity> entitiesToDelete)
		{
			// This loop finds entities with rte refs to the entities to be deleted
			HashSet<EngineEntity> entitiesReferencingEntitiesToDelete = new HashSet<EngineEntity>();

			foreach(EngineEntity engineProduct in entitiesToDelete)
			{
				CollectionUtil.AddRange(entitiesReferencingEntitiesToDelete, engineProduct.RTEBackRefs.Keys);
			}
			entitiesReferencingEntitiesToDelete.ExceptWith(entitiesToDelete); // we don't need to clear rte refs on entities we're deleting

			return entitiesReferencingEntitiesToDelete;
		}

		/// <summary>
		/// Single references pointing into the delete set are cleared to an empty EntityReference
		/// in the engine and reset to default in the record. Arrays are filtered and resent only
		/// when something was dropped. Example: [X, Y, Z] with Y deleted sends [X, Z]. Keys are
		/// copied first so the record can change during the loop.
		/// </summary>
		private void ClearRTERefProperties(IEnumerable<EngineEntity>  entitiesReferencingEntitiesToDelete, HashSet<EngineEntity>  entitiesToDelete)
		{

			SetEntityPropertyBatch batch = new SetEntityPropertyBatch(this.scopePath);
			foreach(EngineEntity engineEntity in entitiesReferencingEntitiesToDelete)
			{
				List<string> potentiallyNullifiedSingleRTERefs = new List<string>(engineEntity.RTERefProps.Keys);
				foreach(string singleRTERefToClear in potentiallyNullifiedSingleRTERefs)
				{
					if(entitiesToDelete.Contains(engineEntity.RTERefProps[singleRTERefToClear].Target))
					{
						batch.SetEntityProperty(engineEntity.entity.ID, singleRTERefToClear, new EntityReference());
						engineEntity.SetRTERefProp(singleRTERefToClear, default(EngineEntity.RTERef));
					}
				}

				List<string> potentiallyNullifiedArrayRTERefs = new List<string>(engineEntity.RTERefArrayProps.Keys);
				foreach(string singleRTERefToClear in potentiallyNullifiedArrayRTERefs)
				{
					List<EngineEntity.RTERef> rteRefsToRetain               = new List<EngineEntity.RTERef>();
					List<EntityReference> optEntityRefsToSet                = new List<EntityReference>();
					foreach(EngineEntity.RTERef r in engineEntity.RTERefArrayProps[singleRTERefToClear])
					{
						if(!entitiesToDelete.Contains(r.Target))
						{
							rteRefsToRetain.Add(new EngineEntity.RTERef(r.Target, r.ExposedEntity));
							optEntityRefsToSet.Add(new EntityReference(r.Target.entity.ID, r.ExposedEntity));
						}
					}

					if(rteRefsToRetain.Count != engineEntity.RTERefArrayProps[singleRTERefToClear].Count)
					{
						batch.SetEntityProperty(engineEntity.entity.ID, singleRTERefToClear, optEntityRefsToSet);
						engineEntity.SetRTERefArrayProp(singleRTERefToClear, rteRefsToRetain);
					}
				}

				CommitIfTooLarge(this.engineController.Scene.CommitBatch, batch, SET_PROPERTY_BATCH_LIMIT);
			}

			this.engineController.Scene.CommitBatch(batch);


		}

		/// <summary>
		/// Works over both referencing and deleted entities, but removes only connections whose
		/// target is being deleted. Matches are collected and removed from the record after the
		/// loop, because the connection dictionary cannot change while it is being enumerated.
		/// </summary>
		private void DisconnectPins(IEnumerable<EngineEntity> entitiesReferencingEntitiesToDelete, HashSet<EngineEntity>  entitiesToDelete)
		{
			RemoveOutputPinForwardBatch  removePinForwardBatch = new RemoveOutputPinForwardBatch (this.scopePath);
			RemoveConnectionBatch    removeConnectionBatch = new RemoveConnectionBatch (this.scopePath);

			foreach(EngineEntity engineEntity in entitiesReferencingEntitiesToDelete.Union(entitiesToDelete))
			{
				List<KeyValuePair<string, EngineEntity.PinConnection>> pinConnectionsToRemove = new List<KeyValuePair<string, EngineEntity.PinConnection>>();
				foreach(KeyValuePair<string, EngineEntity.PinConnection> kv in engineEntity.PinConnections)
				{
					if(entitiesToDelete.Contains(kv.Value.Target))
					{
						if(kv.Value.OutPinForward)
						{
							removePinForwardBatch.RemoveOutputPinForward(engineEntity.entity.ID, kv.Key,
																		kv.Value.Target.entity.ID, kv.Value.TargetPin);
						}
						else
						{
							removeConnectionBatch.RemoveConnection(engineEntity.entity.ID, kv.Key, kv.Value.Target.entity.ID, kv.Value.TargetPin);
						}

						pinConnectionsToRemove.Add(kv);
					}
				}

				foreach(var kv in pinConnectionsToRemove)
				{
					engineEntity.RemovePinConnection(kv.Key, kv.Value);
				}

				CommitIfTooLarge(this.engineController.Scene.CommitBatch, removePinForwardBatch, SET_PROPERTY_BATCH_LIMIT);
				CommitIfTooLarge(this.engineController.Scene.CommitBatch, removeConnectionBatch, SET_PROPERTY_BATCH_LIMIT);
			}

			this.engineController.Scene.CommitBatch(removePinForwardBatch);
			this.engineController.Scene.CommitBatch(removeConnectionBatch);
		}

		/// <summary>
		/// Dependencies are added only when both ends are in the set, so links to entities outside
		/// it do not affect the order.
		/// </summary>
		private static List<EngineEntity> SortSet(IEnumerable<EngineEntity> entitiesToSort)
		{
			InitOrderSorter<EngineEntity> sorter = new InitOrderSorter<EngineEntity>();
			foreach(EngineEntity engineEntity in entitiesToSort)
			{
				sorter.AddEntity(engineEntity);
			}

			foreach(EngineEntity engineEntity in entitiesToSort)
			{
				foreach(EngineEntity initRef in engineEntity.InitRefs)
				{
					if(entitiesToSort.Contains(initRef))
					{
						sorter.AddInitDependency(engineEntity, initRef);
					}
				}
			}

			return sorter.GetSortedList();
		}

		/// <summary>
		/// Typeless records never had an engine entity, so they are left out of the delete call.
		/// </summary>
		private void DeleteEntities(IEnumerable<EngineEntity> entitiesToDelete)
		{
			engineController.Scene.DeleteEntities(scopePath, entitiesToDelete.Where(r => !r.IsTypeless()).Select(r => r.entity.ID));
		}

		/// <summary>
		/// Pending entities that have left the scene or lie in an override-deleted subtree are
		/// deleted but not recreated. Entities pulled in only by expansion are always recreated.
		/// </summary>
		private IEnumerable<Entity> BuildCreateSet(IEnumerable<EngineEntity> entitiesToDelete)
		{
			// All entities we're resyncing that are not being overridedeleted
			HashSet<Entity> entitiesToCreate = this.resyncEntities.Where(e => e.Scene != null && !this.Scene.IsInOverrideDeletedSubTree(e)).ToHashSet();
			// All entities being deleted that are not already being resynced
			CollectionUtil.AddRange(entitiesToCreate, entitiesToDelete.Where(e => !this.resyncEntities.Contains(e.entity)).Select(e => e.entity));

			return entitiesToCreate;
		}

		/// <summary>
		/// Deleted records are unlinked and removed from both maps. Blank records for every entity
		/// to create are added before any is filled in, so UpdateEngineEntity can index any of
		/// them. The asserts catch an entity that already has a record.
		/// </summary>
		private void UpdateEngineEntities(IEnumerable<EngineEntity> entitiesToDelete, IEnumerable<Entity> entitiesToCreate, EntitySubsetUtil subsetUtil)
		{
			foreach (EngineEntity engineEntity in entitiesToDelete)
			{
				engineEntity.Unlink();

				var runtimeID = engineEntity.entity.ID.ToRuntimeID();
				this.engineEntitiesIDMap.Remove(runtimeID);
				this.engineEntities.Remove(engineEntity.entity);
			}

			// Ensure that dictionary entries exist only for those entities that do in fact exist

			foreach(Entity entity in entitiesToCreate)
			{
				EngineEntity runtimeHolderSansData = new EngineEntity();
				var runtimeID                      = entity.ID.ToRuntimeID();
				G2Debug.Assert(!this.engineEntitiesIDMap.ContainsKey(runtimeID));
				this.engineEntitiesIDMap.Add(runtimeID, runtimeHolderSansData);

				G2Debug.Assert(!this.engineEntities.ContainsKey(entity));
				this.engineEntities.Add(entity, runtimeHolderSansData);
			}

			foreach(Entity entity in entitiesToCreate)
			{
				EngineEntity runtimeHolderSansData = engineEntities[entity];
				UpdateEngineEntity(entity, runtimeHolderSansData, subsetUtil);
			}
		}

		/// <summary>
		/// The record is bound to its entity; a typeless entity gets no links. The rest records
		/// dependencies: from reference properties, property aliases, exposed interfaces and
		/// entities, outgoing pins to children, and subsets. AddInitRef makes SortSet place the
		/// target earlier.
		/// </summary>
		private void UpdateEngineEntity(Entity entity, EngineEntity eentity, EntitySubsetUtil subsetUtil)
		{
			eentity.entity = entity;
			if(eentity.IsTypeless())
			{
				return;
			}

			// set rte ref init deps before rte ref properties
			foreach(PropertyInfo propInfo in entity.EntityType.PropertyInfos)
			{
				// Only non-runtime-editable reference properties add dependencies; auto-set or
				// null values are skipped.
				if(!propInfo.IsRunTimeEditable)
				{
					if(TypeInfoManager.GetType(propInfo.DataTypeID) == typeof(EntityReference)
					|| TypeInfoManager.GetType(propInfo.DataTypeID) == typeof(List<EntityReference>))
					{
						bool autoEntitySet, hasUnresolvableEnumerationValue;
						object value = entity.GetEnginePropertyValue(propInfo.Name, out autoEntitySet, out hasUnresolvableEnumerationValue);
						if(autoEntitySet == false && value != null)
						{
							if(value is EntityReference)
							{
								AddPropertyReference(eentity, (EntityReference)value, propInfo);
							}
							else
							{
								foreach(EntityReference propValue in (List<EntityReference>)value)
								{
									AddPropertyReference(eentity, propValue, propInfo);
								}
							}
						}
					}
				}
			}

			foreach(var nameEntityRefKV in entity.EntityData.PropertyAliases)
			{
				// If it's not an actual property, and the entity is there, and it has the right property
				var propAliasKV = nameEntityRefKV;
				// Aliases naming a real property of the type are ignored. For a child that has the
				// aliased property, the child's own link back to this entity depends on the alias
				// property's kind, mirroring AddPropertyReference.
				if(!entity.EntityType.HasPropertyInfo(propAliasKV.Key))
				{
					Entity child = entity.FindChild(propAliasKV.Value.entityID);
					if(child != null && child.PropertyInfos.Any(p => p.Name == propAliasKV.Value.propertyName))
					{
						EngineEntity engineChild = this.engineEntities[child];
						eentity.AddSyncRef(engineChild);
						eentity.AddInitRef(engineChild);

						PropertyInfo propInfo = entity.GetPropertyInfo(propAliasKV.Key);
						if(propInfo.IsConstAfterStart)
						{
							engineChild.AddCASSyncRef(eentity);
						}
						else if(propInfo.IsDesignOnly)
						{
							engineChild.AddSyncRef(eentity);
						}
					}
				}
			}

			foreach(var nameEntityRefKV in entity.EntityData.ExposedInterfaces)
			{
				Entity child = entity.FindChild(nameEntityRefKV.Value.entityID);
				if(child != null)
				{
					EngineEntity engineChild = this.engineEntities[child];
					
					eentity.AddSyncRef(engineChild);
					eentity.AddInitRef(engineChild);
				}
			}

			foreach(ExposedEntityInfo exposedEntityInfo in entity.EntityData.ExposedEntityInfos)
			{
				Entity exposed = entity.FindChild(entity.GetExposedEntity(exposedEntityInfo.Name).entityID);
				if(exposed != null)
				{
					EngineEntity engineChild = this.engineEntities[exposed];
					eentity.AddSyncRef(engineChild);
					eentity.AddInitRef(engineChild);
				}
			}

			foreach(PinConnectionData conn in entity.EntityData.PinConnections)
			{
				// Only connections from this entity into one of its children count; these are the
				// input pin forwards that CreateEntities sends.
				if(conn.FromEntity == entity.ID)
				{
					Entity child = entity.FindChild(conn.ToEntity);
					if(child != null)
					{
						EngineEntity engineChild = this.engineEntities[child];
						eentity.AddSyncRef(engineChild);
						// This ensures that the caller connect doesn't happen before anyoneInitialized (and thus is mapped)
						eentity.AddInitRef(engineChild);
					}
				}
			}

			Dictionary<string, EntitySubsetUtil.EntitySubset> subsetsInEntityData = null;
			subsetUtil.Subsets.TryGetValue(entity.EntityData, out subsetsInEntityData);
			if(subsetsInEntityData != null)
			{
				foreach(var subsetKV in subsetsInEntityData)
				{
					// Empty subsets are not recorded, so ExpandWithSubsets treats them like
					// missing ones.
					if(subsetKV.Value.entities.Count > 0)
					{
						eentity.Subset_Exposes.Add(subsetKV.Key, new HashSet<EngineEntity>());

						foreach(EntityData exposed in subsetKV.Value.entities)
						{
							EngineEntity engineChild = engineEntities[Entity.GetProxy(exposed)];
							eentity.AddInitRef(engineChild);
							eentity.Subset_Exposes[subsetKV.Key].Add(engineChild);
							engineChild.Subset_ExposedBy.Add(subsetKV.Key, eentity);
						}
					}
				}
			}
		}

		/// <summary>
		/// Targets that are missing or override-deleted add nothing. A const-after-start property
		/// adds only a CAS sync ref with no init order. A design-only property adds both a sync ref
		/// and an init dependency. Any other property adds nothing.
		/// </summary>
		private void AddPropertyReference(EngineEntity engineEntity, EntityReference target, PropertyInfo propInfo)
		{
			Entity entity = Scene.FindEntity(target.entityID);
			if(entity == null || Scene.IsInOverrideDeletedSubTree(entity))
			{
				return;
			}
			EngineEntity targetEngine = this.engineEntities[entity];

			if(propInfo.IsConstAfterStart)
			{
				engineEntity.AddCASSyncRef(targetEngine);
			}
			else if(propInfo.IsDesignOnly)
			{
				engineEntity.AddSyncRef(targetEngine);
				engineEntity.AddInitRef(targetEngine);
			}
		}

		/// <summary>
		/// Surviving children of deleted entities that have records are detached along with the
		/// deleted entities themselves, so nothing the engine keeps is left under an entity it is
		/// about to delete.
		/// </summary>
		private void ClearEntityParents(IEnumerable<EngineEntity> entitiesToDelete)
		{
			
			HashSet<Entity> entitiesToClear = new HashSet<Entity>();
			
			foreach(EngineEntity engineProduct in entitiesToDelete)
			{
				CollectionUtil.AddRange(entitiesToClear, engineProduct.entity.Children.Where(e => this.engineEntities.ContainsKey(e)));
			}
			
			// also clear parents for the entities being deleted
			CollectionUtil.AddRange(entitiesToClear, entitiesToDelete.Select(engineEntity => engineEntity.entity));
			
			engineController.Scene.ClearEntityParents(scopePath, entitiesToClear.Select(entity => entity.ID).ToList());
		}

		/// <summary>
		/// Typeless records are dropped, and the create list keeps its sorted order. Stages run in
		/// a fixed sequence, each in its own batch: create with parent, parent links, input pin
		/// forwards, exposed entities, interfaces, aliases, pre-init properties, subsets.
		/// InitEntities comes last, after all wiring is in place.
		/// </summary>
		private void CreateEntities(IEngineControllerList engineController, IEnumerable<EngineEntity> sortedCreateList, EntitySubsetUtil subsetUtil)
		{
			List<Entity> entityList = sortedCreateList.Where(eentity => !eentity.IsTypeless()).Select(eentity => eentity.entity).ToList();

			// Create all the entities and set their parents (by hierarchy)
			using(Progress.Phase phase = Progress.Start("Creating entities", entityList.Count, entityList.Count / 10))
			{

				CreateEntityBatch batch = new CreateEntityBatch(this.scopePath);
				foreach(Entity entity in entityList)
				{
					phase.Advance(1);
					// Every created entity must have a parent; its ID is sent with the create
					// call.
					batch.CreateEntity(entity.ID, entity.Name, entity.EntityType.RuntimeType, entity.Parent.ID);
					CommitIfTooLarge(engineController.Scene.CommitBatch, batch, CREATE_ENTITY_BATCH_LIMIT);
				}
				engineController.Scene.CommitBatch(batch);
			}

			HashSet<Entity> entitiesToFillOut = new HashSet<Entity>();
			foreach(Entity entity in entityList)
			{
				// Children that already have records are included, so survivors detached by
				// ClearEntityParents are attached to their recreated parent again.
				CollectionUtil.AddRange(entitiesToFillOut, entity.Children.Where(engineEntities.ContainsKey));
			}
			CollectionUtil.AddRange(entitiesToFillOut, entityList);

			List<EntityID> entitiesToFillOutIDs    = entitiesToFillOut.Select(entity => entity.ID).ToList();
			List<EntityID> entitiesToFillOutParent = entitiesToFillOut.Select(entity => entity.Parent.ID).ToList();

			// Set the parents in the engine
			engineController.Scene.SetEntityParents(this.scopePath, entitiesToFillOutIDs, entitiesToFillOutParent);

			// Create all connections
			using(Progress.Phase phase = Progress.Start("Setting input pin forwardings", entityList.Count, entityList.Count / 10))
			{
				AddInputPinForwardBatch batch = new AddInputPinForwardBatch(this.scopePath);
				foreach(Entity entity in entityList)
				{
					phase.Advance(1);
					foreach(PinConnectionData conn in entity.EntityData.PinConnections)
					{
						// We only care about retargeting connections to us, not outbound ones
						if(conn.FromEntity == entity.ID)
						{
							Entity target = entity.FindChild(conn.ToEntity);
							if(target != null)
							{
								// Only children that exist are forwarded; a connection to a
								// missing child is skipped.
								batch.AddInputPinForward(entity.ID, conn.FromPinName, target.ID, conn.ToPinName);
							}
						}
					}
					CommitIfTooLarge(engineController.Scene.CommitBatch, batch, CONNECTION_BATCH_LIMIT);
				}
				engineController.Scene.CommitBatch(batch);
			}

			// Create all exposed entities
			using(Progress.Phase phase = Progress.Start("Adding exposed entities", entityList.Count, entityList.Count / 10))
			{
				AddExposedEntityBatch batch = new AddExposedEntityBatch(this.scopePath);
				foreach(Entity entity in entityList)
				{
					phase.Advance(1);
					foreach(ExposedEntityInfo info in entity.EntityData.ExposedEntityInfos)
					{
						EntityReference exposeeRef = entity.GetExposedEntity(info.Name);
						Entity exposee = entity.FindChild(exposeeRef.entityID);
						// Exposed entity names whose target child is missing are skipped rather
						// than sent.
						if(exposee != null)
						{
							batch.AddExposedEntity(entity.ID, info.Name, exposeeRef);
						}
					}
					CommitIfTooLarge(engineController.Scene.CommitBatch, batch, ADD_EXPOSED_ENTITY_BATCH_LIMIT);
				}
				engineController.Scene.CommitBatch(batch);
			}

			// Add exposed interfaces
			using(Progress.Phase phase = Progress.Start("Adding exposed interfaces", entityList.Count, entityList.Count / 10))
			{
				AddExposedInterfaceBatch batch = new AddExposedInterfaceBatch(this.scopePath);
				foreach(Entity entity in entityList)
				{
					phase.Advance(1);
					foreach(KeyValuePair<string, EntityReference> exposure in entity.EntityData.ExposedInterfaces)
					{
						Entity exposee = entity.FindChild(exposure.Value.entityID);
						if(exposee != null)
						{
							batch.AddExposedInterface(entity.ID, exposure.Key, exposee.ID);
						}
					}
					CommitIfTooLarge(engineController.Scene.CommitBatch, batch, ADD_EXPOSED_INTERFACE_BATCH_LIMIT);
				}
				engineController.Scene.CommitBatch(batch);
			}

			// Add property aliases
			using(Progress.Phase phase = Progress.Start("Adding exposed properties", entityList.Count, 500))
			{
				AddPropertyAliasBatch batch = new AddPropertyAliasBatch(this.scopePath);
				foreach(Entity entity in entityList)
				{
					phase.Advance(1);
					foreach(KeyValuePair<string, PropertyReferenceData> propAliasKV in entity.EntityData.PropertyAliases)
					{
						// If it's not an actual property, and the entity is there, and it has the right property
						if(!entity.EntityType.HasPropertyInfo(propAliasKV.Key))
						{
							Entity child = entity.FindChild(propAliasKV.Value.entityID);
							if(child != null && child.EntityType != null)
							{
								// The alias is sent only when the child is typed and either has
								// the property or exposes one with that name itself.
								if(child.EntityType.HasPropertyInfo(propAliasKV.Value.propertyName)
								|| child.EntityData.HasExposedProperty(propAliasKV.Value.propertyName))
								{
									batch.AddPropertyAlias(entity.ID, propAliasKV.Key, propAliasKV.Value.entityID, propAliasKV.Value.propertyName);
								}
							}
						}
					}
					CommitIfTooLarge(engineController.Scene.CommitBatch, batch, ADD_PROPERTY_ALIAS_BATCH_LIMIT);
				}
				engineController.Scene.CommitBatch(batch);
			}

			// Set the property values the engine needs before init
			using(Progress.Phase phase = Progress.Start("Setting pre-init entity properties", entityList.Count, entityList.Count / 10))
			{
				SetEntityPropertyBatch batch = new SetEntityPropertyBatch(this.scopePath);
				foreach(Entity entity in entityList)
				{
					phase.Advance(1);
					List<KeyValuePair<string, object>> props = new List<KeyValuePair<string, object>>();
					foreach(PropertyInfo p in entity.EntityType.PropertyInfos)
					{
						bool hasEntityReference, hasUnresolvableEnumerationValue;
						object value = entity.GetEnginePropertyValue(p.Name, out hasEntityReference, out hasUnresolvableEnumerationValue);
						// Values flagged with hasEntityReference are skipped before validation.
						if(hasEntityReference)
						{
							continue;
						}
						// References on runtime-editable or const-after-start properties are sent
						// after init by SetRTERefs.
						if(p.IsRunTimeEditableOrConstAfterStart && (value is EntityReference || value is List<EntityReference>))
						{
							// set when the entity references are set after init
							continue;
						}

						value = Validator.ValidatePropertyValueIgnoreBrickConstraints(entity, p.Name, value);
						if(value != null)
						{
							value = ConvertEnumToInt(value, p);
							props.Add(new KeyValuePair<string, object>(p.Name, value));
						}
					}

					// Entities with no values left are not added to the batch.
					if(props.Count > 0)
					{
						batch.SetEntityProperties(entity.ID, props);
					}

					CommitIfTooLarge(engineController.Scene.CommitBatch, batch, SET_PROPERTY_BATCH_LIMIT);
				}
				engineController.Scene.CommitBatch(batch);
			}

			// Configure Subsets
			using(Progress.Phase phase = Progress.Start("Configuring subsets", entityList.Count, entityList.Count / 10))
			{
				SetEntitySubsetFlagsBatch subsetFlagBatch = new SetEntitySubsetFlagsBatch(scopePath);
				AddToEntitySubsetBatch addToSubsetBatch = new AddToEntitySubsetBatch(scopePath);
				foreach(Entity entity in entityList)
				{
					phase.Advance(1);
					Dictionary<string, EntitySubsetUtil.EntitySubset> subsetsInEntityData = null;
					subsetUtil.Subsets.TryGetValue(entity.EntityData, out subsetsInEntityData);
					if(subsetsInEntityData != null)
					{
						foreach(EntitySubsetUtil.EntitySubset subset in subsetsInEntityData.Values)
						{
							addToSubsetBatch.AddToEntitySubset(entity.ID, subset.subsetName, subset.entities.Select(e => e.ID).ToList());
							// Besides its member list, a caught subset gets the ExposerCaugt flag
							// in a separate batch.
							if(subset.IsCaught)
							{
								subsetFlagBatch.SetEntitySubsetFlags(entity.ID, subset.subsetName, (uint)EntitySubsetFlags.ExposerCaugt);
							}
						}
					}

					CommitIfTooLarge(engineController.Scene.CommitBatch, addToSubsetBatch, ADD_TO_ENTITY_SUBSET_BATCH_LIMIT);
					CommitIfTooLarge(engineController.Scene.CommitBatch, subsetFlagBatch, SET_ENTITY_SUBSET_FLAGS_BATCH_LIMIT);
				}
				engineController.Scene.CommitBatch(addToSubsetBatch);
				engineController.Scene.CommitBatch(subsetFlagBatch);
			}


			engineController.Scene.InitEntities(this.scopePath, entityList.Select(entity => entity.ID).ToList());
		}

		/// <summary>
		/// Starts from entities noted as referencing pending ones, minus those being deleted, since
		/// they are recreated anyway. It then adds every entity whose references were cleared
		/// before deletion, so all of them get pins and references reapplied.
		/// </summary>
		private IEnumerable<EngineEntity> CreateCreateRefSet(IEnumerable<EngineEntity> entitiesToDelete, IEnumerable<EngineEntity> entitiesWithRTERefsToDeleteSet)
		{
			// Find all entities that had rtrefs to resync entities that aren't already being resynced
			HashSet<EngineEntity> entitiesReferencingEntitiesToCreate = new HashSet<EngineEntity>(this.entitiesReferencingResyncEntities.Select(e => this.engineEntities[e]));
			entitiesReferencingEntitiesToCreate.ExceptWith(entitiesToDelete); // If we're deleting/re-creating we don't need to note rtrefs from everything we're deleting

			// We're re-initializing them.  Since they didn't get resynced, they had a dependency on the entity somewhere, and need reconnecting.
			CollectionUtil.AddRange(entitiesReferencingEntitiesToCreate, entitiesWithRTERefsToDeleteSet);
			return entitiesReferencingEntitiesToCreate;
		}

		/// <summary>
		/// For each created or referencing entity, scans its parent's connections that start at it.
		/// Only connections missing from the record are sent, so connections that survived are not
		/// sent twice; invalid ones are reported instead of sent.
		/// </summary>
		private void ConnectPins(IEnumerable<EngineEntity> sortedCreateList, IEnumerable<EngineEntity> entitiesReferencingEntitiesToCreate)
		{
			AddOutputPinForwardBatch addPinForwardBatch = new AddOutputPinForwardBatch(this.scopePath);
			CreateConnectionBatch createConnectionBatch = new CreateConnectionBatch(this.scopePath);
			foreach(EngineEntity engineEntity in Enumerable.Union(sortedCreateList, entitiesReferencingEntitiesToCreate))
			{
				// Can't set connections on an entity that effectively doesn't exist
				if(engineEntity.IsTypeless())
				{
					continue;
				}

				Entity entity = engineEntity.entity;
				Entity parent = entity.Parent;
				foreach(PinConnection conn in parent.PinConnections)
				{
					// Only handle connections that start at the current entity
					if(conn.FromEntity != entity.ID)
					{
						continue;
					}

					if(engineEntity.FindPinConnection(conn).IsNull)
					{
						bool hasPinConnectionError = false;
						// If this an invalid pinconnection, make sure we get a message out and don't try to set it
						if(Validator.ValidatePinConnection(conn, this.Scene, out hasPinConnectionError) && !hasPinConnectionError)
						{
							SetPinConnection(addPinForwardBatch, createConnectionBatch, conn);
						}
						else
						{
							AddConnectionToInvalidSet(conn);
						}
					}
				}

				CommitIfTooLarge(this.engineController.Scene.CommitBatch, addPinForwardBatch, CONNECTION_BATCH_LIMIT);
				CommitIfTooLarge(this.engineController.Scene.CommitBatch, createConnectionBatch, interceptPinConnections, CONNECTION_BATCH_LIMIT);
			}

			this.engineController.Scene.CommitBatch(addPinForwardBatch);
			this.engineController.Scene.CommitBatch(createConnectionBatch, interceptPinConnections);
		}

		/// <summary>
		/// A connection already in the set is not posted again. Entities that cannot be found are
		/// shown by ID instead of by path.
		/// </summary>
		private void AddConnectionToInvalidSet(PinConnection connection)
		{
			if(!this.invalidConnections.Contains(connection))
			{
				this.invalidConnections.Add(connection);
				Entity fromEntity = Scene.FindEntity(connection.FromEntity);
				Entity toEntity = Scene.FindEntity(connection.ToEntity);
				string fromEntityPath = (fromEntity != null) ? fromEntity.Path.ToString() : string.Format("<unknown entity:{0}>", connection.FromEntity);
				string toEntityPath = (toEntity != null) ? toEntity.Path.ToString() : string.Format("<unknown entity:{0}>", connection.ToEntity);
				TraceMessageBoardUtil.PostError(this.invalidConnectionBoard, "scene",
					"Connection setup: Problem with connection from {0} pin {1} to {2} pin {3}",
					fromEntityPath, connection.FromPinName, toEntityPath, connection.ToPinName);
			}
		}

		/// <summary>
		/// The board is cleared and the remaining invalid connections are posted again, because the
		/// board is updated only by clearing it and posting anew.
		/// </summary>
		private void RemoveConnectionFromInvalidSet(PinConnection connection)
		{
			if(this.invalidConnections.Contains(connection))
			{
				this.invalidConnections.Remove(connection);
				TraceMessageBoardUtil.Clear(this.invalidConnectionBoard);
				foreach(PinConnection conn in this.invalidConnections)
				{
					Entity fromEntity = Scene.FindEntity(conn.FromEntity);
					Entity toEntity = Scene.FindEntity(conn.ToEntity);
					string fromEntityPath = (fromEntity != null) ? fromEntity.Path.ToString() : string.Format("<unknown entity:{0}>", conn.FromEntity);
					string toEntityPath = (toEntity != null) ? toEntity.Path.ToString() : string.Format("<unknown entity:{0}>", conn.ToEntity);
					TraceMessageBoardUtil.PostError(this.invalidConnectionBoard, "scene",
						"Connection setup: Problem with connection from {0} pin {1} to {2} pin {3}",
						fromEntityPath, conn.FromPinName,
						toEntityPath, conn.ToPinName);
				}
			}
		}

		/// <summary>
		/// Adds the connection as an output pin forward or a direct connection, then records it on
		/// the source's record. Both source and target need records, or the indexer throws.
		/// </summary>
		private void SetPinConnection(AddOutputPinForwardBatch addOutputPinForwardBatch, CreateConnectionBatch createConnectionBatch, PinConnection connection)
		{
			bool isOutputPinForward = PinConnection.IsOutputPinForward(connection, Scene);
			if(isOutputPinForward)
			{
				addOutputPinForwardBatch.AddOutputPinForward(connection.FromEntity, connection.FromPinName, connection.ToEntity, connection.ToPinName);
			}
			else
			{
				createConnectionBatch.CreateConnection(connection.FromEntity, connection.FromPinName, connection.ToEntity, connection.ToPinName);
			}

			engineEntities[Scene.FindEntity(connection.FromEntity)].AddPinConnection(
				connection.FromPinName,
				new EngineEntity.PinConnection(engineEntities[Scene.FindEntity(connection.ToEntity)], connection.ToPinName, isOutputPinForward));
		}

		/// <summary>
		/// Runs over created and referencing entities alike. Each reference-typed property that is
		/// not auto-set is validated and compared with the record. Only changed values are recorded
		/// and sent, so unchanged references on referencing entities cause no calls. Array targets
		/// that are missing or have no record are left out of the record.
		/// </summary>
		private void SetRTERefs(IEnumerable<EngineEntity> sortedCreateList, IEnumerable<EngineEntity> entitiesReferencingEntitiesToCreate)
		{
			var batch = new SetEntityPropertyBatch(this.scopePath);

			foreach(EngineEntity engineEntity in Enumerable.Union(sortedCreateList, entitiesReferencingEntitiesToCreate))
			{
				if(engineEntity.IsTypeless())
				{
					continue;
				}
				
				Entity entity = engineEntity.entity;

				List<KeyValuePair<string, object>> propertiesToSet = new List<KeyValuePair<string, object>>();
				foreach(PropertyInfo propInfo in entity.EntityType.PropertyInfos)
				{
					if(propInfo.IsDesignOnly)
					{
						// this causes two sets on recreate
						continue; // let runtime synthesizes from design handle it, for now (?)
					}

					Type propType = TypeInfoManager.GetType(propInfo.DataTypeID);
					if(propType == typeof(EntityReference) || propType == typeof(List<EntityReference>))
					{
						bool autoEntitySet, hasUnresolvableEnumerationValue;
						object value = entity.GetEnginePropertyValue(propInfo.Name, out autoEntitySet, out hasUnresolvableEnumerationValue);

						if(!autoEntitySet)
						{
							value = Validator.ValidatePropertyValueIgnoreBrickConstraints(entity, propInfo.Name, value);
							if(value != null)
							{
								if(value is EntityReference)
								{
									EntityReference entRef = (EntityReference)value;

									Entity target = Scene.FindEntity(entRef.entityID);
									if(target != null)
									{
										EngineEntity.RTERef engineRef = new EngineEntity.RTERef(engineEntities[target], entRef.exposedEntity);
										// A single reference whose target cannot be found is
										// neither recorded nor sent.
										if(!engineEntity.CompareRTERefProp(propInfo.Name, engineRef))
										{
											engineEntity.SetRTERefProp(propInfo.Name, engineRef);
											propertiesToSet.Add(new KeyValuePair<string, object>(propInfo.Name, value));
										}
									}
								}
								else
								{
									List<EntityReference> entRefs = (List<EntityReference>)value;

									var engineRefs = new List<EngineEntity.RTERef>(entRefs
										.Select(eRef => new { eRef, target = Scene.FindEntity(eRef.entityID) })
										.Where(x => x.target != null && engineEntities.ContainsKey(x.target))
										.Select(x => new EngineEntity.RTERef(engineEntities[x.target], x.eRef.exposedEntity)));
									if(!engineEntity.CompareRTERefArrayProp(propInfo.Name, engineRefs))
									{
										engineEntity.SetRTERefArrayProp(propInfo.Name, engineRefs);
										propertiesToSet.Add(new KeyValuePair<string, object>(propInfo.Name, value));
									}
								}
							}
						}
					}
				}
				if(propertiesToSet.Count > 0)
				{
					batch.SetEntityProperties(entity.ID, propertiesToSet);
				}
				CommitIfTooLarge(this.engineController.Scene.CommitBatch, batch, SET_PROPERTY_BATCH_LIMIT);
			}

			this.engineController.Scene.CommitBatch(batch);
		}

		/// <summary>
		/// Only hidden entities are sent, each with a true flag; file roots among the created
		/// entities get their own read-only flag.
		/// </summary>
		private void SetEditorStates(IEngineControllerList engineController, IEnumerable<EngineEntity> sortedCreateList)
		{
			List<EntityID> entityIDs = new List<EntityID>();
			List<Entity> fileRoots = new List<Entity>();
			List<bool> visibleFlags = new List<bool>();

			foreach(EngineEntity engineEntity in sortedCreateList)
			{
				if(!engineEntity.IsTypeless())
				{
					Entity entity = engineEntity.entity;

					if(entity.IsHidden)
					{
						entityIDs.Add(entity.ID);
						visibleFlags.Add(true);
					}

					if(entity.IsFileRoot)
					{
						fileRoots.Add(entity);
					}
				}
			}

			if(entityIDs.Count != 0)
			{
				engineController.Scene.SetEditorHidden(scopePath, entityIDs, visibleFlags);
			}

			foreach(Entity root in fileRoots)
			{
				engineController.Scene.SetEntityReadOnlyFlag(scopePath, root.ID, root.IsReadOnly);
			}
		}
		#endregion
		#endregion

		#region utilities
		/// <summary>
		/// Commits and clears a batch once its size goes above the limit; callers still commit the
		/// remainder themselves. The check runs after each entity, so with limit 1000 a batch that
		/// jumps from 998 to 1005 calls is sent whole at 1005.
		/// </summary>
		private static void CommitIfTooLarge<U>(Action<U> commitBatch, U batch, int limit) where U : IBatch
		{
			if(batch.BatchSize > limit)
			{
				commitBatch(batch);
				batch.Clear();
			}
		}

		/// <summary>
		/// Same as above but passes one extra argument to the commit, here always the shared
		/// intercept flag.
		/// </summary>
		private static void CommitIfTooLarge<U, A0>(Action<U, A0> commitBatch, U batch, A0 arg0, int limit) where U : IBatch
		{
			if(batch.BatchSize > limit)
			{
				commitBatch(batch, arg0);
				batch.Clear();
			}
		}
		#endregion

		#region accessors / utility methods
		/// <summary>
		/// The scope root's subtree, or the whole scene when there is no root, skipping
		/// override-deleted entities.
		/// </summary>
		public IEnumerable<Entity> AllSceneEntities
		{
			get
			{
				return Scene.GetAllEntitiesNotOverrideDeleted(rootEntityInThisScope ?? Scene);
			}
		}

		/// <summary>
		/// Yields each scope's root entity as seen from its parent, nearest first, and stops at the
		/// main scene. For scope [5, 9] it yields the root of [5, 9] inside [5], then the root of
		/// [5] inside the main scene.
		/// </summary>
		public IEnumerable<Entity> AllParentScopeRootEntities
		{
			get
			{
				ResyncManager resyncManager = this;
				while(resyncManager != null && resyncManager.rootEntityInParentScope != null)
				{
					yield return resyncManager.rootEntityInParentScope;
					resyncManager = resyncManager.parentResyncManager;
				}
			}
		}
		#endregion
	}
}
