/*
 * Wraps an EntitySceneData tree as the editor's root Scene entity and re-raises every data-layer
 * event it subscribes to with Entity proxies in place of EntityData objects. Static helpers build
 * proxies for whole data trees: they batch-load the entity types, then the property data types,
 * and only then create proxies, since proxy construction reads those types. The scene also keeps
 * the set of registered brick files and one active brick, and answers property-override and
 * override-delete questions across all of them. Its editor hidden and frozen state methods change
 * entity flags, prune the main selection of frozen entities and raise change events listing the
 * affected entities.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.ComponentModel;

using RENNOTIX.Tools.CommandSystem;
using RENNOTIX.Tools.EntityModel;
using RENNOTIX.Tools.TypeSystem;
using RENNOTIX.Tools.G2Utility;
using RENNOTIX.Tools.Editor.Model.Files;
using RENNOTIX.Tools.Editor.Model.Issues;
using System.Security.Permissions;
using RENNOTIX.Tools.Base;
using RENNOTIX.Tools.Selection;
using RENNOTIX.Tools.Resource;
using RENNOTIX.Base.Model.Progress;

namespace RENNOTIX.Tools.Editor.Model
{
 	/// <summary>
 	/// Root entity of an editor scene; the constructor is internal, so CreateScene is the public
 	/// way to build one.
 	/// </summary>
 	[Serializable()]
	public class Scene : Entity
	{
		/// <summary>
		/// Handler signatures for the scene's events; most mirror an EntityData-level event but
		/// carry Entity proxies, PinConnection or PropertyReference wrappers instead of the data
		/// objects.
		/// </summary>
		public delegate void ActiveBrickChangedHandler(BrickFile oldActiveBrick, BrickFile newActiveBrick);
		public delegate void ContextEntityChangedEventHandler(Entity oldContextEntity, Entity newContextEntity);
		public delegate void EntitiesCreatedHandler(IEnumerable<Entity> entities);
		public delegate void EntitiesModifiedEventHandler(IEnumerable<Entity> entities);
		public delegate void EntityEditorStateChangedEventHandler(IEnumerable<Entity> entities);
		public delegate void EntityExtraDataChangedEventHandler(Entity entity, string key);
		public delegate void EntityOverrideDeleteChangedHandler(Entity entity, BrickFile brick, Entity.OverrideDeleteChange change);
		public delegate void EntityPropertyValueChangedEventHandler(Entity entity, string propertyName, object previousValue);
		public delegate void EntityReferenceChangedEventHandler(Entity entity, string sPropertyName, object previousValue);
		public delegate void EntityRenamedEventHandler(Entity entity, string name, string oldName);
		public delegate void ExposedEntitiesChangedEventHandler(Entity compositeEntity, IEnumerable<string> exposingNames, IEnumerable<EntityReference> previousValues);
		public delegate void ExposedEntityAddedEventHandler(Entity compositeEntity, string sExposingName);
		public delegate void ExposedEntityRemovedEventHandler(Entity compositeEntity, string sExposingName);
		public delegate void ExposedInterfaceAddedHandler(Entity compositeEntity, string interfaceName, EntityReference interfaceEntity);
		public delegate void ExposedInterfaceRemovedHandler(Entity compositeEntity, string interfaceName, EntityReference interfaceEntity);
		public delegate void ExposedPinAddedEventHandler(Entity compositeEntity, string name, ResourceID type);
		public delegate void ExposedPinRemovedEventHandler(Entity compositeEntity, string name);
		public delegate void ExposedPropertyAddedEventHandler(Entity entity, string name);
		public delegate void ExposedPropertyRemovedEventHandler(Entity entity, string name);
		public delegate void HierarchyChangedEventHandler(EntitySceneData.HierarchyChangeType changeType, Entity oldParent, Entity newParent, IEnumerable<Entity> entities);
		public delegate void PinConnectionsAddedEventHandler(Entity context, IEnumerable<PinConnection> connections);
		public delegate void PinConnectionsRemovedEventHandler(Entity context, IEnumerable<PinConnection> connections);
		public delegate void PropertyAliasAddedEventHandler(Entity aliasEntity, string aliasName, PropertyReference propertyReference);
		public delegate void PropertyAliasRemovedEventHandler(Entity aliasEntity, string aliasName, PropertyReference propertyReference, object propertyValue);
		public delegate void PropertyOverrideChangedHandler(PropertyOverrideChange change, BrickFile brickFile, PropertyOverride propertyOverride);

		/// <summary>
		/// Passed through NotifyPropertyOverrideChanged to PropertyOverrideChanged to say whether
		/// the given override was added to or taken from a brick.
		/// </summary>
		public enum PropertyOverrideChange
		{
			CREATED = 0,
			REMOVED = 1,
		}

		/// <summary>
		/// These events have no default handler, so they are null until someone subscribes and
		/// every place that raises them checks for null first.
		/// </summary>
		public event ActiveBrickChangedHandler ActiveBrickChanged;
		public event EntityOverrideDeleteChangedHandler EntityOverrideDeleteChanged;
		public event HierarchyChangedEventHandler HierarchyChanged;

		/// <summary>
		/// Events initialised with an empty lambda always have at least that handler, since an
		/// anonymous lambda cannot be unsubscribed, so the forwarding methods invoke them without a
		/// null check.
		/// </summary>
		public event EntitiesModifiedEventHandler EntitiesExposedInGraph = (param0) => { };
		public event EntitiesModifiedEventHandler EntitiesRemovedFromGraph = (param0) => { };
		public event EntityRenamedEventHandler EntityRenamed;

		public event EntitiesCreatedHandler EntitiesCreated;

		public event PinConnectionsAddedEventHandler PinConnectionsAdded;
		public event PinConnectionsRemovedEventHandler PinConnectionsRemoved;

		public event EntitiesModifiedEventHandler EntitiesModified = (param0) => { };
		public event GenericDelegates.VoidFunc<Entity> EntityInterfaceChanged = (param0) => { };

		public event ExposedPinAddedEventHandler ExposedInputPinAdded = (param0, param1, param2) => { };
		public event ExposedPinRemovedEventHandler ExposedInputPinRemoved = (param0, param1) => { };
		public event ExposedPinAddedEventHandler ExposedOutputPinAdded = (param0, param1, param2) => { };
		public event ExposedPinRemovedEventHandler ExposedOutputPinRemoved = (param0, param1) => { };
		public event ExposedEntityAddedEventHandler ExposedEntityAdded = (param0, param1) => { };
		public event ExposedEntityRemovedEventHandler ExposedEntityRemoved = (param0, param1) => { };
		public event ExposedEntitiesChangedEventHandler ExposedEntitiesChanged = (param0, param1, param2) => { };
		public event ExposedPropertyAddedEventHandler ExposedPropertyAdded = (param0, param1) => { };
		public event ExposedPropertyRemovedEventHandler ExposedPropertyRemoved = (param0, param1) => { };
		public event PropertyAliasAddedEventHandler PropertyAliasAdded = (param0, param1, param2) => { };
		public event PropertyAliasRemovedEventHandler PropertyAliasRemoved = (param0, param1, param2, param3) => { };
		public event EntityPropertyValueChangedEventHandler EntityPropertyValueChanged = (param0, param1, param2) => { };
		public event EntityReferenceChangedEventHandler EntityReferenceChanged = (param0, param1, param2) => { };
		public event EntityExtraDataChangedEventHandler EntityExtraDataChanged = (param0, param1) => { };
		public event ContextEntityChangedEventHandler ContextEntityChanged = (param0, param1) => { };
		public event ExposedInterfaceAddedHandler ExposedInterfaceAdded = (param0, param1, param2) => { };
		public event ExposedInterfaceRemovedHandler ExposedInterfaceRemoved = (param0, param1, param2) => { };
        public event EntityEditorStateChangedEventHandler EntityEditorHiddenStateChanged = (param0) => { };
        public event EntityEditorStateChangedEventHandler EntityEditorFrozenStateChanged = (param0) => { };

        public event PropertyOverrideChangedHandler PropertyOverrideChanged;

        public event GenericDelegates.VoidFunc<Entity> PropertyEditorTypeChanged;

        /// <summary>
        /// Backing field for ContextEntity; the constructor sets it to the scene itself.
        /// </summary>
        private Entity contextEntity;

		/// <summary>
		/// A hash set, so registering the same brick twice keeps one entry; its enumeration order
		/// is not defined, so FirstOrDefault on it picks an arbitrary brick.
		/// </summary>
		readonly HashSet<BrickFile> bricks = new HashSet<BrickFile>();
		/// <summary>
		/// The brick currently active for editing, or null once no brick is registered.
		/// </summary>
		BrickFile activeBrick = null;

		/// <summary>
		/// The scene passes null to the base constructor and gives itself the "$Scene" type;
		/// ContextEntity is set before any data events are hooked, so the first
		/// ContextEntityChanged reports null as the old value.
		/// </summary>
		internal Scene(EntitySceneData entityData)
			: base(entityData, null)
		{
			entityType = new EntityType("$Scene");
			ContextEntity = this;

			// Each data-level event is forwarded by a matching EntityData_ handler below that
			// converts the data objects to proxies before raising the scene event.
			EntityData.HierarchyChanged += EntityData_HierarchyChanged;
			EntityData.EntityRenamed += EntityData_EntityRenamed;
			EntityData.PinConnectionsAdded += EntityData_PinConnectionsAdded;
			EntityData.PinConnectionsRemoved += EntityData_PinConnectionsRemoved;
			EntityData.EntitiesModified += EntityData_EntitiesModified;
			EntityData.EntityInterfaceChanged += EntityData_EntityInterfaceChanged;
			EntityData.ExposedInputPinAdded += EntityData_ExposedInputPinAdded;
			EntityData.ExposedInputPinRemoved += EntityData_ExposedInputPinRemoved;
			EntityData.ExposedOutputPinAdded += EntityData_ExposedOutputPinAdded;
			EntityData.ExposedOutputPinRemoved += EntityData_ExposedOutputPinRemoved;
			EntityData.ExposedEntityAdded += EntityData_ExposedEntityAdded;
			EntityData.ExposedEntityRemoved += EntityData_ExposedEntityRemoved;
			EntityData.ExposedEntitiesChanged += EntityData_ExposedEntitiesChanged;
			EntityData.ExposedPropertyAdded += EntityData_ExposedPropertyAdded;
			EntityData.ExposedPropertyRemoved += EntityData_ExposedPropertyRemoved;
			EntityData.PropertyAliasAdded += EntityData_PropertyAliasAdded;
			EntityData.PropertyAliasRemoved += EntityData_PropertyAliasRemoved;
			EntityData.EntityPropertyValueChanged += EntityData_EntityPropertyValueChanged;
			EntityData.EntityReferenceChanged += EntityData_EntityReferenceChanged;
			EntityData.EntityExtraDataChanged += EntityData_EntityExtraDataChanged;
			EntityData.ExposedInterfaceAdded += EntityData_ExposedInterfaceAdded;
			EntityData.ExposedInterfaceRemoved += EntityData_ExposedInterfaceRemoved;
			EntityData.PropertyEditorTypeChanged += EntityData_PropertyEditorTypeChanged;

            // Assigned once here; the property setter is private.
            SceneIssues = new SceneIssues();
		}

		/// <summary>
		/// Creates fresh scene data and wraps it in its proxy, which is the Scene object returned.
		/// </summary>
		public static Scene CreateScene()
        {
            Scene scene = Entity.CreateProxy(EntitySceneData.CreateScene());
            return scene;
        }

        /// <summary>
        /// Handles each root on its own, so entity and property types are loaded in one batch per
        /// root, not once for all roots.
        /// </summary>
        public static void CreateEntityProxies(IEnumerable<EntityData> roots)
        {
            foreach (var r in roots)
                CreateEntityProxies(r);
        }

        /// <summary>
        /// Creates proxies for the scene data and, if a child named rootEntityName is found, for
        /// that entity and all its descendants; when no such child exists only the scene proxy is
        /// created.
        /// </summary>
        public static void CreateEntityProxiesSingleRoot(EntityData scene, String rootEntityName)
        {
            var entitiesToCreate = new List<EntityData>() { scene};    

            var rootEntity = scene.FindChildByName(rootEntityName);
            if (rootEntity != null)
            {
                entitiesToCreate.Add(rootEntity);
                entitiesToCreate.AddRange(rootEntity.ChildrenRecursive);
            }

            CreateEntityProxiesInternal(entitiesToCreate);   
        }

        /// <summary>
        /// Creates proxies for the root and every descendant, root first.
        /// </summary>
        public static void CreateEntityProxies(EntityData root)
		{
            var entitiesToCreate = new EntityData[] { root }.Concat(root.ChildrenRecursive).ToList();     
            CreateEntityProxiesInternal(entitiesToCreate);        
		}

        /// <summary>
        /// Works in three passes: gather distinct type resources, load entity types and then their
        /// property data types, and finally create a proxy per entity in list order.
        /// </summary>
        static void CreateEntityProxiesInternal(List<EntityData> entitiesToCreate)
        {
            // Entities with a null or empty TypeResource add nothing here and later get a null
            // entity type.
            var entityTyeNames = new Set<ResourceID>();

            foreach (var entityData in entitiesToCreate)
            {
                if (!entityData.TypeResource.IsNullOrEmpty())
                {
                    if (!entityTyeNames.Contains(entityData.TypeResource))
                        entityTyeNames.Add(entityData.TypeResource);
                }
            }

            // One batch load returns a map from type resource to EntityType; a value may be null,
            // which the loop below skips.
            var types = Singleton<EntityTypeManager>.Instance.LoadEntityTypes(entityTyeNames);

            // It's necessary to preload all property data types because entity proxies use those 
            // during construction to gather entity overrides...
            var propertyDataTypes = new Set<ResourceID>();
            foreach (KeyValuePair<ResourceID, EntityType> entityTypeMapping in types)
            {
                if (entityTypeMapping.Value != null)
                {
                    foreach (PropertyInfo propertyInfo in entityTypeMapping.Value.PropertyInfos)
                    {
                        if (!propertyDataTypes.Contains(propertyInfo.DataTypeID))
                            propertyDataTypes.Add(propertyInfo.DataTypeID);
                    }
                }
            }
            TypeInfoManager.LoadTypes( propertyDataTypes);

            // Reports progress every tenth of the work, but never in steps smaller than 500: 2,000
            // entities give 200, raised to 500; 10,000 give 1,000.
            int progressStep = Math.Max(entitiesToCreate.Count / 10, 500);
            using (Progress.Phase progressPhase = Progress.Start("Initializing entities", entitiesToCreate.Count, progressStep))
            {
                foreach (var entityData in entitiesToCreate)
                {
                    EntityType entityType = null;
                    // Looks up the type loaded above; untyped entities keep a null type.
                    if( !entityData.TypeResource.IsNullOrEmpty() )
                        entityType = types[entityData.TypeResource];

                    Entity.CreateProxy(entityData, entityType);
                    progressPhase.Advance(1);
                }
            }
        }

        /// <summary>
        /// A deferred query over ChildrenRecursive, so it reflects IsHidden at the time it is
        /// enumerated, not when the property is read.
        /// </summary>
        public IEnumerable<Entity> VisibleEntities
        {
            get
            {
                return this.ChildrenRecursive.Where(entity => !entity.IsHidden);
            }
        }

        public IEnumerable<Entity> HiddenEntities
        {
            get
            {
                return this.ChildrenRecursive.Where(entity => entity.IsHidden);
            }
        }

        public IEnumerable<Entity> FrozenEntities
        {
            get
            {
                return this.ChildrenRecursive.Where(entity => entity.IsFrozen);
            }
        }

        /// <summary>
        /// Unlike FrozenEntities, this walks AllEntitiesRecursive and filters on FrozenState, the
        /// flag the freeze methods below write, rather than on IsFrozen.
        /// </summary>
        public IEnumerable<Entity> EntitiesWithFrozenState
        {
            get 
            {
                return this.AllEntitiesRecursive.Where(entity => entity.FrozenState);
            }
        }

        /// <summary>
        /// The setter has no equality check, so assigning the current value still raises the
        /// property change, the event and both notifications; the value must not be null because
        /// the new entity is always notified.
        /// </summary>
        public Entity ContextEntity
		{
			get
			{
				return contextEntity;
			}
			set
			{
				// Order: store the new value, raise the property change and ContextEntityChanged,
				// then tell the old entity and after that the new one that their context flag
				// changed.
				var oldContextEntity = contextEntity;
				contextEntity = value;
				RaisePropertyChanged("ContextEntity");
				ContextEntityChanged(oldContextEntity, contextEntity);
				if (oldContextEntity != null)
				{
					oldContextEntity.RaiseIsContextEntityChanged();
				}
				contextEntity.RaiseIsContextEntityChanged();
			}
		}

		/// <summary>
		/// Looks up the data entity by ID and returns it through TryWrap.
		/// </summary>
		public Entity FindEntity(EntityID id)
		{
			return EntityData.FindEntity(id).TryWrap();
		}

		public Entity FindEntity(EntityReference reference)
		{
			return EntityData.FindEntity(reference).TryWrap();
		}

		/// <summary>
		/// Unlike the EntityID overload, results are not filtered, so the sequence has one element
		/// per reference, in order.
		/// </summary>
		public IEnumerable<Entity> FindEntities(IEnumerable<EntityReference> references)
		{
			return references.Select(FindEntity);
		}

		/// <summary>
		/// Lookups that give null are dropped, so the result can be shorter than the ID list.
		/// </summary>
		public IEnumerable<Entity> FindEntities(IEnumerable<EntityID> ids)
		{
			return ids.Select(FindEntity).Where(e => e != null);
		}

		public Entity FindEntityByName(string name)
		{
			return EntityData.FindEntityByName(name).TryWrap();
		}
		
		/// <summary>
		/// The predicate only sees data entities that already have a proxy; data without a proxy is
		/// skipped rather than wrapped.
		/// </summary>
		public IEnumerable<Entity> FindEntities(Func<Entity, bool> predicate)
		{
			G2Debug.AssertNotNull(predicate);
			return EntityData.FindEntities(ed => Entity.TryGetProxy(ed) != null && predicate(Entity.GetProxy(ed)))
				.Select(Entity.GetProxy);
		}

        /// <summary>
        /// Gathers connections on both sides of a pin: from the parent's context, where the
        /// entity's input pin is a connection target, and from the entity's own context, where the
        /// same input pin feeds its children as a source.
        /// </summary>
        public static IEnumerable<PinConnection> GetPinConnections(Entity entity, string pinName, bool isInputPin)
        {
            var connections = new List<PinConnection>();
            // Outer side: an output pin matches as FromEntity and an input pin as ToEntity;
            // entity.Parent must not be null.
            foreach (var connection in entity.Parent.GetPinConnectionsToFromEntity(entity))
            {
                if ((!isInputPin && connection.FromEntity == entity.ID && connection.FromPinName == pinName) || (isInputPin && connection.ToEntity == entity.ID && connection.ToPinName == pinName))
                    connections.Add(connection);
            }

            foreach (var child in entity.Children)
            {
                // Inner side flips direction: with isInputPin true and pin "In", an outer link X
                // to entity.In and an inner link entity.In to a child both match.
                foreach (var connection in entity.GetPinConnectionsToFromEntity(child))
                {
                    if ((isInputPin && connection.FromEntity == entity.ID && connection.FromPinName == pinName) || (!isInputPin && connection.ToEntity == entity.ID && connection.ToPinName == pinName))
                        connections.Add(connection);
                }
            }

            return connections;
        }

        /// <summary>
        /// Every entity gets MustShowInGraph set, but the event lists only those that were not
        /// shown in the graph before the call.
        /// </summary>
        public void ShowEntitiesInGraph(IEnumerable<Entity> entities)
        {
            var invisibleEntities = new List<Entity>();
            foreach (var entity in entities)
            {
                if (!entity.ShownInGraph)
                    invisibleEntities.Add(entity);
                entity.MustShowInGraph = true;
            }

            EntitiesExposedInGraph(invisibleEntities);
        }

        /// <summary>
        /// The event lists only entities that were shown before and are no longer shown after
        /// clearing MustShowInGraph, because ShownInGraph can stay true for other reasons.
        /// </summary>
        public void RemoveEntitiesFromGraph(IEnumerable<Entity> entities)
        {
            var visibleEntities = new List<Entity>();
            foreach (var entity in entities)
            {
                var wasShown = entity.ShownInGraph;
                entity.MustShowInGraph = false;
                if (wasShown && !entity.ShownInGraph)                    
                    visibleEntities.Add(entity);
            }

            EntitiesRemovedFromGraph(visibleEntities);
        }

        /// <summary>
        /// The event receives the input sequence itself, which is enumerated twice, so it should be
        /// a sequence that yields the same entities again.
        /// </summary>
        public void ToggleEditorHiddenState(IEnumerable<Entity> entities)
        {
            foreach (var entity in entities)
            {
                entity.IsHidden = !entity.IsHidden;
            }

            EntityEditorHiddenStateChanged( entities );
        }

        /// <summary>
        /// Only entities whose hidden flag actually changed are set and reported; an empty list is
        /// still raised when nothing changed.
        /// </summary>
        public void SetEditorHiddenState(IEnumerable<Entity> entities, bool bHidden)
        {
            var changedEntities = new List<Entity>();
            foreach (var entity in entities) 
            {
                if (entity.IsHidden != bHidden)
                {
                    entity.IsHidden = bHidden;
                    changedEntities.Add(entity);
                }
            }

            EntityEditorHiddenStateChanged(changedEntities);
        }

        /// <summary>
        /// Walks entities and states in step; the assert expects at least one state per entity and
        /// extra states are ignored.
        /// </summary>
        public void SetEditorHiddenState(IEnumerable<Entity> entities, IEnumerable<bool> hiddenStates)
        {
            var changedEntities = new List<Entity>();
            var hidingStatesEnumerator = hiddenStates.GetEnumerator();
            foreach (var entity in entities)
            {
                G2Debug.Assert(hidingStatesEnumerator.MoveNext());
                if (entity.IsHidden != hidingStatesEnumerator.Current)
                {
                    entity.IsHidden = hidingStatesEnumerator.Current;
                    changedEntities.Add(entity);
                }
            }

            EntityEditorHiddenStateChanged(changedEntities);
        }

        /// <summary>
        /// Captures the main selection before flipping each entity's FrozenState, so entities that
        /// become frozen can be taken out of it afterwards.
        /// </summary>
        public void SwitchEditorFrozenState(IEnumerable<Entity> entities)
        {
            var oldSelection = new List<Entity>(Singleton<SelectionManager>.Instance.GetMainSelection<Entity>());

            foreach (var entity in entities)
            {
                entity.FrozenState = !entity.FrozenState;
            }

            //Make sure actual selection equals new generated selection
            for (int i = oldSelection.Count - 1; i >= 0; i--)
            {
                if (oldSelection[i].IsFrozen)
                {
                    oldSelection.RemoveAt(i);
                }
            }
            // Only a change in count is tested, so the selection is replaced only when at least
            // one selected entity is now frozen.
            if (oldSelection.Count != Singleton<SelectionManager>.Instance.GetMainSelection<Entity>().Count)
            {
                Singleton<SelectionManager>.Instance.SetMainSelection(oldSelection);
            }

            EntityEditorFrozenStateChanged(entities);
        }

        /// <summary>
        /// Like SwitchEditorFrozenState, but sets one value and reports only the entities whose
        /// FrozenState changed.
        /// </summary>
        public void SetEditorFrozenState(IEnumerable<Entity> entities, bool frozen)
        {
            var oldSelection = new List<Entity>(Singleton<SelectionManager>.Instance.GetMainSelection<Entity>());

            var changedEntities = new List<Entity>();
            foreach (var entity in entities)
            {
                if (entity.FrozenState != frozen)
                {
                    entity.FrozenState = frozen;
                    changedEntities.Add(entity);
                }
            }

            //Make sure actual selection equals new generated selection
            for (int i = oldSelection.Count - 1; i >= 0; i--)
            {
                if (oldSelection[i].IsFrozen)
                {
                    oldSelection.RemoveAt(i);
                }
            }
            if (oldSelection.Count != Singleton<SelectionManager>.Instance.GetMainSelection<Entity>().Count)
            {
                Singleton<SelectionManager>.Instance.SetMainSelection(oldSelection);
            }

            EntityEditorFrozenStateChanged(changedEntities);
        }

        /// <summary>
        /// The caller's list is appended to, not cleared, with the current main selection, pruned
        /// of frozen entities and left holding the result; states pair with entities as in the
        /// hidden-state overload.
        /// </summary>
        public void SetEditorFrozenState(IEnumerable<Entity> entities, IEnumerable<bool> frozenStates, List<Entity> selection) //copying of the selection is time expensive once we've a lot of entities -> use byReference param
        {
            selection.AddRange(Singleton<SelectionManager>.Instance.GetMainSelection<Entity>());

            var changedEntities = new List<Entity>();
            var frozenStateEnumerator = frozenStates.GetEnumerator();
            foreach (var entity in entities)
            {
                G2Debug.Assert(frozenStateEnumerator.MoveNext());
                bool frozen = frozenStateEnumerator.Current;
                if (entity.FrozenState != frozen)
                {
                    entity.FrozenState = frozen;
                    changedEntities.Add(entity);
                }
            }

            //Make sure actual selection equals new generated selection
            for (int i = selection.Count - 1; i >= 0; i--)
            {
                if (selection[i].IsFrozen)
                {
                    selection.RemoveAt(i);
                }
            }
            // Compares contents regardless of order rather than by count, and sets the main
            // selection from the pruned list only if they differ.
            if (!selection.IsPermutationOf(Singleton<SelectionManager>.Instance.GetMainSelection<Entity>().ToList()))
            {
                Singleton<SelectionManager>.Instance.SetMainSelection(selection);
            }
            EntityEditorFrozenStateChanged(changedEntities);
        }

        /// <summary>
        /// Casts the base entityData field; the constructor only accepts EntitySceneData, so the
        /// cast holds.
        /// </summary>
        public EntitySceneData EntityData
		{
			get
			{
				return (EntitySceneData)entityData;
			}
		}

		public BrickFile ActiveBrick
		{
			get
			{
				return activeBrick;
			}
			// ActiveBrickChanged is raised only when the new brick differs from the old one.
			set
			{
				var oldActiveBrick = activeBrick;
				activeBrick = value;
				if (oldActiveBrick != activeBrick)
					RaiseActiveBrickChanged(oldActiveBrick, activeBrick);
			}
		}

        /// <summary>
        /// Public raiser, since entity creation is not forwarded from the data layer; callers raise
        /// it after creating proxies.
        /// </summary>
        public void RaiseEntitiesCreated(IEnumerable<Entity> entities)
        {
            var handler = EntitiesCreated;
            if (handler != null) handler(entities);
        }

        internal void RaiseActiveBrickChanged(BrickFile oldActiveBrick, BrickFile newActiveBrick)
		{
			var handler = ActiveBrickChanged;
			if (handler != null) handler(oldActiveBrick, newActiveBrick);
		}

        /// <summary>
        /// Forwarding handlers from here on turn the data entity into its proxy with
        /// Entity.GetProxy and pass the other arguments through.
        /// </summary>
        void EntityData_ExposedInterfaceAdded(EntityData compositeEntity, string interfaceName, EntityReference interfaceEntity)
        {
            ExposedInterfaceAdded(Entity.GetProxy(compositeEntity), interfaceName, interfaceEntity);
        }

        void EntityData_ExposedInterfaceRemoved(EntityData compositeEntity, string interfaceName, EntityReference interfaceEntity)
        {
            ExposedInterfaceRemoved(Entity.GetProxy(compositeEntity), interfaceName, interfaceEntity);
        }

        internal void RaiseEntityInterfaceChanged(Entity entity)
		{
			GenericDelegates.VoidFunc<Entity> handler = EntityInterfaceChanged;
			if (handler != null) handler(entity);
		}

        internal void RaiseOverrideDeleteChanged(Entity entity, BrickFile brick, Entity.OverrideDeleteChange change)
		{
			var handler = EntityOverrideDeleteChanged;
			if (handler != null) handler(entity, brick, change);
		}        

        /// <summary>
        /// Converts both parents and the moved entities to proxies before raising HierarchyChanged.
        /// </summary>
        void EntityData_HierarchyChanged(EntitySceneData.HierarchyChangeType changeType, EntityData oldParent, EntityData newParent, System.Collections.Generic.IEnumerable<EntityData> entities)
		{
			if (HierarchyChanged != null)
				HierarchyChanged(changeType, Entity.GetProxy(oldParent), Entity.GetProxy(newParent), Entity.GetProxy(entities));
		}
		void EntityData_EntityRenamed(EntityData entity, string name, string oldName)
		{
			if (EntityRenamed != null)
				EntityRenamed(Entity.GetProxy(entity), name, oldName);
		}
		
		/// <summary>
		/// Connection data is wrapped into PinConnection objects for subscribers.
		/// </summary>
		void EntityData_PinConnectionsAdded(EntityData context, ICollection<PinConnectionData> connections)
		{
			if (PinConnectionsAdded != null)
				PinConnectionsAdded(Entity.GetProxy(context), connections.Wrap());
		}

		void EntityData_PinConnectionsRemoved(EntityData context, ICollection<PinConnectionData> connections)
		{
			if (PinConnectionsRemoved != null)
				PinConnectionsRemoved(Entity.GetProxy(context), connections.Wrap());
		}
	    
		void EntityData_EntitiesModified(IEnumerable<EntityData> entities)
		{
			EntitiesModified(Entity.GetProxy(entities));
		}

		void EntityData_EntityPropertyValueChanged(EntityData entity, string propertyName, object previousValue)
		{
			EntityPropertyValueChanged(Entity.GetProxy(entity), propertyName, previousValue);
		}

		void EntityData_EntityReferenceChanged(EntityData entity, string sPropertyName, object previousValue)
		{
			EntityReferenceChanged(Entity.GetProxy(entity), sPropertyName, previousValue);
		}

		void EntityData_EntityExtraDataChanged(EntityData entity, string key)
		{
			EntityExtraDataChanged(Entity.GetProxy(entity), key);
		}

		/// <summary>
		/// A new PropertyReference is built around the data reference on each call; the removed
		/// alias's value is passed along unchanged.
		/// </summary>
		private void EntityData_PropertyAliasRemoved(EntityData aliasEntity, string aliasName, PropertyReferenceData entityReferenceData, object propertyValue)
		{
			PropertyReference propertyReference = new PropertyReference(entityReferenceData);
			PropertyAliasRemoved(Entity.GetProxy(aliasEntity), aliasName, propertyReference, propertyValue);
		}

		private void EntityData_PropertyAliasAdded(EntityData aliasEntity, string aliasName, PropertyReferenceData entityReferenceData)
		{
			PropertyReference propertyReference = new PropertyReference(entityReferenceData);
			PropertyAliasAdded(Entity.GetProxy(aliasEntity), aliasName, propertyReference);
		}

		private void EntityData_ExposedPropertyRemoved(EntityData entity, string name)
		{
			ExposedPropertyRemoved(Entity.GetProxy(entity), name);
		}

		private void EntityData_ExposedPropertyAdded(EntityData entity, string name)
		{
			ExposedPropertyAdded(Entity.GetProxy(entity), name);
		}

		private void EntityData_ExposedOutputPinRemoved(EntityData compositeEntity, string name)
		{
			ExposedOutputPinRemoved(Entity.GetProxy(compositeEntity), name);
		}

		private void EntityData_ExposedOutputPinAdded(EntityData compositeEntity, string name, ResourceID type)
		{
			ExposedOutputPinAdded(Entity.GetProxy(compositeEntity), name, type);
		}

		void EntityData_ExposedInputPinRemoved(EntityData compositeEntity, string name)
		{
			ExposedInputPinRemoved(Entity.GetProxy(compositeEntity), name);
		}

		void EntityData_ExposedInputPinAdded(EntityData compositeEntity, string name, ResourceID type)
		{
			ExposedInputPinAdded(Entity.GetProxy(compositeEntity), name, type);
		}

		void EntityData_ExposedEntityAdded(EntityData compositeEntity, string sExposingName)
		{
			ExposedEntityAdded(Entity.GetProxy(compositeEntity), sExposingName);
		}

		void EntityData_ExposedEntityRemoved(EntityData compositeEntity, string sExposingName)
		{
			ExposedEntityRemoved(Entity.GetProxy(compositeEntity), sExposingName);
		}

		void EntityData_ExposedEntitiesChanged(EntityData compositeEntity, IEnumerable<string> exposingNames, IEnumerable<EntityReference> previousValues)
		{
			ExposedEntitiesChanged(Entity.GetProxy(compositeEntity), exposingNames, previousValues);
		}

		void EntityData_EntityInterfaceChanged(EntityData a1)
		{
			EntityInterfaceChanged(Entity.GetProxy(a1));
		}

		void EntityData_PropertyEditorTypeChanged(EntityData entityData)
		{
			if (PropertyEditorTypeChanged != null)
				PropertyEditorTypeChanged(Entity.GetProxy(entityData));
		}

		public override EntityFile StorageManager
		{
			get
			{
				return base.StorageManager;
			}
			// Unregisters the old storage brick before the base setter runs and registers the new
			// one after, so the brick set follows the scene's own storage file.
			internal set
			{
                if (StorageManagerLocal is BrickFile)
                    UnregisterBrick((BrickFile)StorageManagerLocal);                
				base.StorageManager = value;
				if (StorageManagerLocal is BrickFile)
                    RegisterBrick((BrickFile)StorageManagerLocal);                
			}
		}

		/// <summary>
		/// Null when the scene's storage manager is not a BrickFile.
		/// </summary>
		public BrickFile BrickFile
		{
			get
			{
				return StorageManager as BrickFile;
			}
		}

		#region *** EntityBricks ***				

		/// <summary>
		/// The first brick registered while none is active becomes the active brick.
		/// </summary>
		public void RegisterBrick(BrickFile brick)
		{
			bricks.Add(brick);
			// Don't set IsModified=true as we have to listen to bricks'
			// "Saved"-events which result in loadLayers being removed
            RaisePropertyChanged("Bricks");			
            if (ActiveBrick == null)
                ActiveBrick = brick;
		}
        /// <summary>
        /// The active brick is chosen from the input before the bricks are added; empty input
        /// leaves ActiveBrick null.
        /// </summary>
        public void RegisterBricks(IEnumerable<BrickFile> bricks_)
        {
            if (ActiveBrick == null)
                ActiveBrick = bricks_.FirstOrDefault();
            bricks.AddRange(bricks_);
            // Don't set IsModified=true as we have to listen to bricks'
            // "Saved"-events which result in loadLayers being removed
            RaisePropertyChanged("Bricks");
        }

		/// <summary>
		/// Removing the active brick makes an arbitrary remaining brick active, or null if the set
		/// is now empty.
		/// </summary>
		public void UnregisterBrick(BrickFile brick)
		{
			bricks.Remove(brick);
            if (ActiveBrick == brick)
                ActiveBrick = bricks.FirstOrDefault();
            RaisePropertyChanged("Bricks");			
		}

		/// <summary>
		/// Clearing sets ActiveBrick to null, which raises ActiveBrickChanged only if a brick was
		/// active.
		/// </summary>
		public void UnregisterAllBricks()
		{
			bricks.Clear();
			ActiveBrick = null;
			RaisePropertyChanged("Bricks");
		}

		/// <summary>
		/// Returns the live set, so changes through Register and Unregister show up in later
		/// enumerations.
		/// </summary>
		public IEnumerable<BrickFile> Bricks
		{
			get
			{
                return bricks;
			}
		}

		/// <summary>
		/// Returns null when no registered brick has this ResourceID.
		/// </summary>
		public BrickFile FindBrick(ResourceID resourceId)
		{
			return bricks.FirstOrDefault(b => b.ResourceID == resourceId);
		}

		public bool IsBrickRegistered(ResourceID resourceId)
		{
			return bricks.Any(b => b.ResourceID == resourceId);
		}

		/// <summary>
		/// Lists every brick whose override table has an entry for this entity ID and property
		/// name.
		/// </summary>
		public IEnumerable<BrickFile> FindPropertyOverridingBricks(Entity entity, string propertyName)
		{
			return Bricks.Where(b => b.PropertyOverrides.Contains(entity.ID, propertyName));
		}
		
		/// <summary>
		/// Lazy: the bricks are scanned when the result is enumerated, yielding a brick and
		/// override pair for each brick that overrides the property.
		/// </summary>
		public IEnumerable<System.Tuple<BrickFile, PropertyOverride>> GetPropertyOverrides(EntityID entityId, string propertyName)
		{
			foreach(var brickfile in Bricks)
			{	
				var propertyOverride = brickfile.PropertyOverrides[entityId, propertyName];
				if (propertyOverride == null)
					continue;
				yield return new System.Tuple<BrickFile, PropertyOverride>(brickfile, propertyOverride);
			}
        }

        /// <summary>
        /// Public raiser so override changes made on a brick can be announced through the scene.
        /// </summary>
        public void NotifyPropertyOverrideChanged(PropertyOverrideChange change, BrickFile brickFile, PropertyOverride propertyOverride)
        {
            var handler = PropertyOverrideChanged;
            if (handler != null) handler(change, brickFile, propertyOverride);
        }

		/// <summary>
		/// Lists every registered brick that marks this entity as deleted.
		/// </summary>
		public IEnumerable<BrickFile> FindOverrideDeletingBricks(Entity entity)
        {
            return Bricks.Where(b => b.DoesOverrideDelete(entity));
        }

        /// <summary>
        /// True if any registered brick marks the entity as deleted.
        /// </summary>
        public bool IsOverrideDeleted(Entity entity)
        {
            return Bricks.Any(b => b.DoesOverrideDelete(entity));
        }

        /// <summary>
        /// Checks the entity itself first, then each ancestor up to the top, so an entity under a
        /// deleted parent counts as deleted.
        /// </summary>
        public bool IsInOverrideDeletedSubTree(Entity entity)
        {
            var c = entity;
            while (c != null)
            {
                if (IsOverrideDeleted(c))
                    return true;
                c = c.Parent;
            }
            return false;
        }

        /// <summary>
        /// Yields breadth-first, level by level, leaving out override-deleted entities and all
        /// their descendants, since each level is filtered before its children are taken; the scene
        /// itself is never yielded.
        /// </summary>
        public IEnumerable<Entity> GetAllEntitiesNotOverrideDeleted(Entity root)
        {
            if (root != this)
            {
                G2Debug.Assert(!IsOverrideDeleted(root));
                yield return root;
            }

            var children = root.Children.Where(c => !IsOverrideDeleted(c) );
            while (!children.IsEmpty())
            {
                foreach (var c in children)
                    yield return c;

                // children stays a deferred query, so each deeper level re-runs the filters of the
                // levels above it when enumerated.
                children = children.SelectMany(e => e.Children).Where(c => !IsOverrideDeleted(c));
            }
        }

		/// <summary>
		/// Writes the brick graph to a temporary file, closes the stream, then opens the file and
		/// brings the debugger to the front.
		/// </summary>
		public void ShowBrickGraphInDebugger()
		{
			string filePath;
			using (var fileStream = Dgml.CreateTemporaryFile(out filePath)) 
			{
				var brickGraph = new BrickGraph(this);
				brickGraph.SerializeDgml(fileStream);
			}

			VisualStudioInteraction.OpenFile(filePath);
			VisualStudioInteraction.BringDebuggerToFront();
		}
		#endregion *** Bricks ***

		/// <summary>
		/// Created in the constructor and not replaced afterwards.
		/// </summary>
		public SceneIssues SceneIssues { get; private set; }
    }
}
