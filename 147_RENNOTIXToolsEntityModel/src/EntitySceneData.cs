/*
 * Keeps the root of an entity tree, which holds a lookup from EntityID to each registered entity
 * and sends out change notifications for the whole tree. Entities join and leave the lookup
 * through AddEntityToScene and RemoveEntityFromScene, and Clone rebuilds that lookup for the copy.
 * FindEntity resolves IDs and exposed-entity references through the lookup, while the name and
 * predicate searches walk AllEntitiesRecursive instead. Most Raise methods fire their own event
 * and then EntitiesModified for the affected entity, so a listener can follow every edit through
 * that one event. Changes that alter what an entity exposes also fire EntityInterfaceChanged in
 * between.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using RENNOTIX.Tools.Base;
using RENNOTIX.Tools.G2Utility;
using static RENNOTIX.Tools.G2Utility.GenericDelegates;
using RENNOTIX.Tools.TypeSystem;

namespace RENNOTIX.Tools.EntityModel
{
    /// <summary>
    /// The scene is itself an EntityData: it is the tree root, its Scene property returns itself,
    /// and it registers itself in its own lookup under EntityID.SCENE_ENTITY_ID.
    /// </summary>
    [Serializable]
    public class EntitySceneData : EntityData
    {
        /// <summary>
        /// Fixed ID of the folder that GetUnresolvedFolder creates, so later calls can find that
        /// same child again by ID.
        /// </summary>
        public static readonly EntityID UNRESOLVED_FOLDER_ENTITY_ID = new EntityID("UNRESOLVED_FOLDER");

        /// <summary>
        /// Events without an initializer are null until someone subscribes, so each Raise method
        /// copies the delegate to a local and checks it before invoking.
        /// </summary>
        public event HierarchyChangedEventHandler HierarchyChanged;
        public event EntityRenamedEventHandler EntityRenamed;
        public event EntitiesModifiedEventHandler EntitiesModified;
        public event PinConnectionsAddedEventHandler PinConnectionsAdded;
        public event PinConnectionsRemovedEventHandler PinConnectionsRemoved;

        #region EntityData specific notification
        public event VoidFunc<EntityData> EntityInterfaceChanged;
        public event ExposedPinAddedEventHandler ExposedInputPinAdded;
        public event ExposedPinRemovedEventHandler ExposedInputPinRemoved;
        public event ExposedPinAddedEventHandler ExposedOutputPinAdded;
        public event ExposedPinRemovedEventHandler ExposedOutputPinRemoved;
        public event ExposedEntityAddedEventHandler ExposedEntityAdded;
        public event ExposedEntityRemovedEventHandler ExposedEntityRemoved;
        public event ExposedEntitiesChangedEventHandler ExposedEntitiesChanged;
        public event ExposedPropertyAddedEventHandler ExposedPropertyAdded;
        public event ExposedPropertyRemovedEventHandler ExposedPropertyRemoved;
        public event PropertyAliasAddedEventHandler PropertyAliasAdded;
        public event PropertyAliasRemovedEventHandler PropertyAliasRemoved;
        public event ExposedInterfaceAddedHandler ExposedInterfaceAdded;
        public event ExposedInterfaceRemovedHandler ExposedInterfaceRemoved;
        /// <summary>
        /// Starts with a no-op handler, so the delegate is never null from outside subscriptions
        /// alone and RaiseEntityPropertyValueChanged invokes it without a null check.
        /// </summary>
        public event EntityPropertyValueChangedEventHandler EntityPropertyValueChanged = (param0, param1, param2) => { };
        public event EntityReferenceChangedEventHandler EntityReferenceChanged;
        /// <summary>
        /// Also starts with a no-op handler, which is why RaiseEntityExtraDataChanged calls it
        /// directly.
        /// </summary>
        public event EntityExtraDataChangedEventHandler EntityExtraDataChanged = (param0, param1) => { };
        public event VoidFunc<EntityData> PropertyEditorTypeChanged;
        #endregion

        /// <summary>
        /// Kind of change reported through HierarchyChanged, both by RaiseHierarchyChanged and by
        /// RaiseBricksChanged.
        /// </summary>
        public enum HierarchyChangeType
        {
            Add = 0,
            Remove = 1,
            Move = 2,
        }

        #region Delegates
        /// <summary>
        /// Either parent may be null: RaiseBricksChanged always passes null for both.
        /// </summary>
        public delegate void HierarchyChangedEventHandler(HierarchyChangeType changeType, EntityData oldParent, EntityData newParent, IEnumerable<EntityData> entities);

        public delegate void EntityRenamedEventHandler(EntityData entity, string name, string oldName);

        public delegate void PinConnectionsAddedEventHandler(EntityData context, ICollection<PinConnectionData> connections);

        public delegate void PinConnectionsRemovedEventHandler(EntityData context, ICollection<PinConnectionData> connections);

        public delegate void EntitiesModifiedEventHandler(IEnumerable<EntityData> entities);

        #region EntityData specific notification
        public delegate void ExposedPinAddedEventHandler(EntityData compositeEntity, string name, ResourceID type);

        public delegate void ExposedPinRemovedEventHandler(EntityData compositeEntity, string name);

        public delegate void ExposedEntityAddedEventHandler(EntityData compositeEntity, string sExposingName);

        public delegate void ExposedEntityRemovedEventHandler(EntityData compositeEntity, string sExposingName);

        public delegate void ExposedEntitiesChangedEventHandler(EntityData compositeEntity, IEnumerable<string> exposingNames, IEnumerable<EntityReference> previousValues);

        public delegate void ExposedPropertyAddedEventHandler(EntityData entity, string name);

        public delegate void ExposedPropertyRemovedEventHandler(EntityData entity, string name);

        public delegate void PropertyAliasAddedEventHandler(EntityData aliasEntity, string aliasName, PropertyReferenceData entityReferenceData);

        public delegate void PropertyAliasRemovedEventHandler(EntityData aliasEntity, string aliasName, PropertyReferenceData entityReferenceData, object propertyValue);

        public delegate void ExposedInterfaceAddedHandler(EntityData compositeEntity, string interfaceName, EntityReference interfaceEntity);

        public delegate void ExposedInterfaceRemovedHandler(EntityData compositeEntity, string interfaceName, EntityReference interfaceEntity);

        /// <summary>
        /// previousValue is the value from before the change; the new value has to be read from the
        /// entity.
        /// </summary>
        public delegate void EntityPropertyValueChangedEventHandler(EntityData entity, string propertyName, object previousValue);

        public delegate void EntityReferenceChangedEventHandler(EntityData entity, string sPropertyName, object previousValue);

        public delegate void EntityExtraDataChangedEventHandler(EntityData entity, string key);
        #endregion

        #endregion

        /// <summary>
        /// Maps each registered ID to its entity. It holds the scene itself from construction on,
        /// and holds other entities only once they are added through AddEntityToScene.
        /// </summary>
        private Dictionary<EntityID, EntityData> entityDictionary = new Dictionary<EntityID, EntityData>();

        /// <summary>
        /// Registering the scene here lets FindEntity(EntityID.SCENE_ENTITY_ID) return the scene
        /// like any other entity.
        /// </summary>
        internal EntitySceneData() : base(EntityID.SCENE_ENTITY_ID, "Scene", EntityType.SCENE_TYPE_RESOURCE)
        {
            entityDictionary.Add(EntityID.SCENE_ENTITY_ID, this);
        }

        /// <summary>
        /// Public way to build an empty scene, since the constructor is internal.
        /// </summary>
        public static EntitySceneData CreateScene()
        {
            return new EntitySceneData();
        }

        /// <summary>
        /// Creates the folder on first use. Later calls return the existing one for as long as
        /// FindChild still finds a child with UNRESOLVED_FOLDER_ENTITY_ID.
        /// </summary>
        public EntityData GetUnresolvedFolder()
        {
            EntityData unresolvedFolder = FindChild(UNRESOLVED_FOLDER_ENTITY_ID);

            if (unresolvedFolder == null)
            {
                // The ID is set in the object initializer, so it is in place before AddChild runs.
                unresolvedFolder = new EntityData("[Unresolved]", new ResourceID("[modules:/runtime.entity.moduleinfo?ZCompositeEntity.class].entitytype"))
                {
                    ID = UNRESOLVED_FOLDER_ENTITY_ID
                };
                AddChild(unresolvedFolder);
            }

            return unresolvedFolder;
        }

        #region Cloning
        /// <summary>
        /// The clone is passed both as the scene to copy into and as the copy of the root, with a
        /// null parent because a scene has none.
        /// </summary>
        public EntitySceneData Clone()
        {
            EntitySceneData clonedData = new EntitySceneData();

            CopyTo(clonedData, null, clonedData);

            return clonedData;
        }

        /// <summary>
        /// destination must be an EntitySceneData, or the cast throws InvalidCastException.
        /// </summary>
        protected override void CopyTo(EntitySceneData sceneDestination, EntityData parentDestination, EntityData destination)
        {
            ((EntitySceneData)destination).entityDictionary = new Dictionary<EntityID, EntityData> { { EntityID.SCENE_ENTITY_ID, destination } };
            // Replacing the lookup first means the copy starts with only its own root entry and
            // keeps no entries from an earlier state. Registration runs after the base copy so
            // that ChildrenRecursive already holds the copied entities.
            base.CopyTo(sceneDestination, parentDestination, destination);
            // The copies are not registered by the base copy, so the clone's lookup is filled here.
            foreach (EntityData entity in destination.ChildrenRecursive)
                ((EntitySceneData)destination).AddEntityToScene(entity);
        }
        #endregion

        #region Overridden Properties

        /// <summary>
        /// A scene always belongs to itself. The setter changes nothing and only reports a debug
        /// failure.
        /// </summary>
        public override EntitySceneData Scene
        {
            get
            {
                return this;
            }
            protected set
            {
                G2Debug.Fail("Can't set the Scene property on the scene itself");
            }
        }

        #endregion

        #region Non-model queries

        /// <summary>
        /// Hands out the live dictionary, not a snapshot, so edits made through it change what
        /// FindEntity returns.
        /// </summary>
        public IDictionary<EntityID, EntityData> EntityLookup
        {
            get
            {
                return entityDictionary;
            }
        }

        /// <summary>
        /// Returns null for an unknown ID instead of throwing.
        /// </summary>
        public EntityData FindEntity(EntityID id)
        {
            EntityData entity;

            if (entityDictionary.TryGetValue(id, out entity))
            {
                return entity;
            }

            return null;
        }

        /// <summary>
        /// With an empty exposedEntity, the result is the entity with entityID, or null. Otherwise
        /// the entity asks that entity for its exposed reference of that name and resolves the
        /// answer recursively, so chains of exposure are followed one step at a time. Example: {A,
        /// "X"} finds A; A.GetExposedEntity("X") gives {B, ""}, and the recursive call returns B.
        /// </summary>
        public EntityData FindEntity(EntityReference reference)
        {
            EntityData entity = FindEntity(reference.entityID);

            if (reference.exposedEntity.Length > 0)
            {
                if (entity != null)
                {
                    EntityReference actualReference = entity.GetExposedEntity(reference.exposedEntity);

                    // A null exposed reference, or a missing base entity, ends the lookup at the
                    // final return null.
                    if (!actualReference.IsNull)
                    {
                        return FindEntity(actualReference);
                    }
                }
            }
            else
            {
                return entity;
            }

            return null;
        }

        /// <summary>
        /// Linear walk over AllEntitiesRecursive that uses ordinal string equality. If several
        /// entities share a name, only the first one in enumeration order is returned, and null if
        /// none match.
        /// </summary>
        public EntityData FindEntityByName(string name)
        {
            return AllEntitiesRecursive.FirstOrDefault(e => e.Name == name);
        }

        /// <summary>
        /// Where runs lazily, so the predicate is applied against the tree as it stands when the
        /// result is enumerated, not when this method is called.
        /// </summary>
        public IEnumerable<EntityData> FindEntities(System.Func<EntityData, bool> predicate)
        {
            G2Debug.AssertNotNull(predicate);

            return AllEntitiesRecursive.Where(predicate);
        }

        /// <summary>
        /// Removes multiple property values from one or more entities.
        /// </summary>
        /// <param name="propertyValuesToRemove">The values to remove.</param>
        public void RemovePropertyValues(IEnumerable<Tuple<EntityData, string>> propertyValuesToRemove)
        {
            // A set reports each entity once, even if several of its properties are removed.
            // Entities are counted only when Remove actually found the name.
            HashSet<EntityData> modifiedEntities = new HashSet<EntityData>();

            foreach (Tuple<EntityData, string> tuple in propertyValuesToRemove)
            {
                EntityData entity = tuple.Item1;
                string propertyName = tuple.Item2;

                if (entity.PropertyValues.Remove(propertyName))
                {
                    modifiedEntities.Add(entity);
                }
            }

            // When nothing was removed, or the input was empty, no EntitiesModified fires.
            if (modifiedEntities.Count > 0)
            {
                RaiseEntitiesModified(modifiedEntities);
            }
        }

        /// <summary>
        /// Adds multiple property values to one or more entities.
        /// </summary>
        /// <param name="propertyValuesToAdd">The values to add.</param>
        public void AddPropertyValues(IEnumerable<Tuple<EntityData, string, object>> propertyValuesToAdd)
        {
            // Unlike removal, every tuple counts as a modification. Only one batched
            // EntitiesModified is raised, with no per-property EntityPropertyValueChanged.
            HashSet<EntityData> modifiedEntities = new HashSet<EntityData>();

            foreach (Tuple<EntityData, string, object> tuple in propertyValuesToAdd)
            {
                EntityData entity = tuple.Item1;
                string propertyName = tuple.Item2;
                object propertyValue = tuple.Item3;

                entity.PropertyValues.Add(propertyName, propertyValue);
                modifiedEntities.Add(entity);
            }

            if (modifiedEntities.Count > 0)
            {
                RaiseEntitiesModified(modifiedEntities);
            }
        }
        #endregion

        #region Event Dispatch
        /// <summary>
        /// newID and oldID are not used. This method neither re-keys entityDictionary nor fires an
        /// ID-specific event; it only reports the entity as modified.
        /// </summary>
        internal void RaiseEntityIDChanged(EntityData entity, EntityID newID, EntityID oldID)
        {
            RaiseEntitiesModified(new[] { entity });
        }

        internal void RaiseHierarchyChanged(HierarchyChangeType changeType, EntityData oldParent, EntityData newParent, IEnumerable<EntityData> entities)
        {
            // Copying to a local before the null check keeps a handler that unsubscribes between
            // the check and the call from causing a null invocation.
            HierarchyChangedEventHandler handler = HierarchyChanged;

            if (handler != null)
            {
                handler(changeType, oldParent, newParent, entities);
            }
        }

        /// <summary>
        /// Common sink that nearly every other Raise method ends in, so subscribers can watch only
        /// this event and still see each edit.
        /// </summary>
        internal void RaiseEntitiesModified(IEnumerable<EntityData> entities)
        {
            EntitiesModifiedEventHandler handler = EntitiesModified;

            if (handler != null)
            {
                handler(entities);
            }
        }

        /// <summary>
        /// Sends this change on HierarchyChanged with null for both parents, so handlers of that
        /// event must accept null parents.
        /// </summary>
        internal void RaiseBricksChanged(HierarchyChangeType changeType, IEnumerable<EntityData> entities)
        {
            HierarchyChangedEventHandler handler = HierarchyChanged;

            if (handler != null)
            {
                handler(changeType, null, null, entities);
            }
        }

        /// <summary>
        /// The specific event fires before the generic EntitiesModified, so rename listeners run
        /// first.
        /// </summary>
        internal void RaiseEntityRenamed(EntityData entity, string name, string oldName)
        {
            EntityRenamedEventHandler handler = EntityRenamed;

            if (handler != null)
            {
                handler(entity, name, oldName);
            }

            RaiseEntitiesModified(new[] { entity });
        }

        internal void RaisePinConnectionsAdded(EntityData context, ICollection<PinConnectionData> connections)
        {
            PinConnectionsAddedEventHandler handler = PinConnectionsAdded;

            if (handler != null)
            {
                handler(context, connections);
            }

            RaiseEntitiesModified(new[] { context });
        }

        internal void RaisePinConnectionsRemoved(EntityData context, ICollection<PinConnectionData> connections)
        {
            PinConnectionsRemovedEventHandler handler = PinConnectionsRemoved;

            if (handler != null)
            {
                handler(context, connections);
            }

            RaiseEntitiesModified(new[] { context });
        }

        #region EntityData specific notification
        /// <summary>
        /// Callers pass raiseModified false to avoid a per-entity EntitiesModified, for example
        /// when they report a batch themselves.
        /// </summary>
        internal void RaiseEntityPropertyValueChanged(EntityData entity, string propertyName, object previousValue, bool raiseModified)
        {
            EntityPropertyValueChanged(entity, propertyName, previousValue);

            if (raiseModified)
            {
                RaiseEntitiesModified(new[] { entity });
            }
        }

        internal void RaiseEntityReferenceChanged(EntityData entity, string sPropertyName, Object previousValue, bool raiseModified)
        {
            EntityReferenceChangedEventHandler handler = EntityReferenceChanged;

            if (handler != null)
            {
                handler(entity, sPropertyName, previousValue);
            }
            if (raiseModified)
            {
                RaiseEntitiesModified(new[] { entity });
            }
        }

        /// <summary>
        /// Has no event of its own. It is reported as an interface change followed by a
        /// modification.
        /// </summary>
        internal void RaiseEntityAttributeOverridesChanged(EntityData entity)
        {
            RaiseEntityInterfaceChanged(entity);
            RaiseEntitiesModified(new[] { entity });
        }

        internal void RaiseEntityExtraDataChanged(EntityData entity, string key)
        {
            EntityExtraDataChanged(entity, key);
            RaiseEntitiesModified(new[] { entity });
        }

        /// <summary>
        /// Fired together with the exposed pin, entity, property, interface and alias
        /// notifications, but not by RaiseExposedEntityChanged or RaisePropertyEditorTypeChanged.
        /// </summary>
        internal void RaiseEntityInterfaceChanged(EntityData entity)
        {
            VoidFunc<EntityData> handler = EntityInterfaceChanged;

            if (handler != null)
            {
                handler(entity);
            }
        }

        /// <summary>
        /// The exposed-pin, exposed-entity, exposed-property and exposed-interface methods all
        /// follow one order: their own event, then EntityInterfaceChanged, then EntitiesModified
        /// for the composite entity.
        /// </summary>
        internal void RaiseExposedInputPinAdded(EntityData compositeEntity, string name, ResourceID type)
        {
            ExposedPinAddedEventHandler handler = ExposedInputPinAdded;
            if (handler != null)
                handler(compositeEntity, name, type);
            RaiseEntityInterfaceChanged(compositeEntity);
            RaiseEntitiesModified(new[] { compositeEntity });
        }

        internal void RaiseExposedInputPinRemoved(EntityData compositeEntity, string name)
        {
            ExposedPinRemovedEventHandler handler = ExposedInputPinRemoved;
            if (handler != null)
                handler(compositeEntity, name);
            RaiseEntityInterfaceChanged(compositeEntity);
            RaiseEntitiesModified(new[] { compositeEntity });
        }

        internal void RaiseExposedOutputPinAdded(EntityData compositeEntity, string name, ResourceID type)
        {
            ExposedPinAddedEventHandler handler = ExposedOutputPinAdded;
            if (handler != null)
                handler(compositeEntity, name, type);
            RaiseEntityInterfaceChanged(compositeEntity);
            RaiseEntitiesModified(new[] { compositeEntity });
        }

        internal void RaiseExposedOutputPinRemoved(EntityData compositeEntity, string name)
        {
            ExposedPinRemovedEventHandler handler = ExposedOutputPinRemoved;
            if (handler != null)
                handler(compositeEntity, name);
            RaiseEntityInterfaceChanged(compositeEntity);
            RaiseEntitiesModified(new[] { compositeEntity });
        }

        internal void RaiseExposedEntityAdded(EntityData compositeEntity, string sExposingName)
        {
            ExposedEntityAddedEventHandler handler = ExposedEntityAdded;
            if (handler != null)
                handler(compositeEntity, sExposingName);
            RaiseEntityInterfaceChanged(compositeEntity);
            RaiseEntitiesModified(new[] { compositeEntity });
        }

        internal void RaiseExposedEntityRemoved(EntityData compositeEntity, string sExposingName)
        {
            ExposedEntityRemovedEventHandler handler = ExposedEntityRemoved;
            if (handler != null)
                handler(compositeEntity, sExposingName);
            RaiseEntityInterfaceChanged(compositeEntity);
            RaiseEntitiesModified(new[] { compositeEntity });
        }

        /// <summary>
        /// Unlike adding or removing an exposed entity, changing the targets does not fire
        /// EntityInterfaceChanged, only the specific event and EntitiesModified.
        /// </summary>
        internal void RaiseExposedEntityChanged(EntityData compositeEntity, IEnumerable<string> exposingNames, IEnumerable<EntityReference> previousValues)
        {
            ExposedEntitiesChangedEventHandler handler = ExposedEntitiesChanged;

            if (handler != null)
            {
                handler(compositeEntity, exposingNames, previousValues);
            }
            RaiseEntitiesModified(new[] { compositeEntity });
        }

        internal void RaiseExposedPropertyAdded(EntityData entity, string name)
        {
            ExposedPropertyAddedEventHandler handler = ExposedPropertyAdded;
            if (handler != null)
                handler(entity, name);
            RaiseEntityInterfaceChanged(entity);
            RaiseEntitiesModified(new[] { entity });
        }

        internal void RaiseExposedPropertyRemoved(EntityData entity, string name)
        {
            ExposedPropertyRemovedEventHandler handler = ExposedPropertyRemoved;
            if (handler != null)
                handler(entity, name);
            RaiseEntityInterfaceChanged(entity);
            RaiseEntitiesModified(new[] { entity });
        }

        /// <summary>
        /// Here EntityInterfaceChanged fires before the alias event. The aliased target is then
        /// also reported as modified, in a second call, when its ID is registered. Example: an
        /// alias on A for a property of B raises EntitiesModified with [A] and then with [B].
        /// </summary>
        internal void RaisePropertyAliasAdded(EntityData aliasEntity, string aliasName, PropertyReferenceData entityReferenceData)
        {
            RaiseEntityInterfaceChanged(aliasEntity);
            PropertyAliasAddedEventHandler handler = PropertyAliasAdded;
            if (handler != null)
                handler(aliasEntity, aliasName, entityReferenceData);
            RaiseEntitiesModified(new[] { aliasEntity });

            // An unregistered target is skipped silently.
            EntityData targetEntity = FindEntity(entityReferenceData.entityID);

            if (targetEntity != null)
            {
                RaiseEntitiesModified(new[] { targetEntity });
            }
        }

        /// <summary>
        /// Same order as RaisePropertyAliasAdded. propertyValue is handed only to
        /// PropertyAliasRemoved handlers.
        /// </summary>
        internal void RaisePropertyAliasRemoved(EntityData aliasEntity, string aliasName, PropertyReferenceData entityReferenceData, object propertyValue)
        {
            RaiseEntityInterfaceChanged(aliasEntity);
            PropertyAliasRemovedEventHandler handler = PropertyAliasRemoved;
            if (handler != null)
                handler(aliasEntity, aliasName, entityReferenceData, propertyValue);
            RaiseEntitiesModified(new[] { aliasEntity });

            EntityData targetEntity = FindEntity(entityReferenceData.entityID);

            if (targetEntity != null)
            {
                RaiseEntitiesModified(new[] { targetEntity });
            }
        }

        internal void RaiseExposedInterfaceAdded(EntityData entity, string interfaceName, EntityReference interfaceEntity)
        {
            ExposedInterfaceAddedHandler handler = ExposedInterfaceAdded;
            if (handler != null)
                handler(entity, interfaceName, interfaceEntity);
            RaiseEntityInterfaceChanged(entity);
            RaiseEntitiesModified(new[] { entity });
        }

        internal void RaiseExposedInterfaceRemoved(EntityData entity, string interfaceName, EntityReference interfaceEntity)
        {
            ExposedInterfaceRemovedHandler handler = ExposedInterfaceRemoved;
            if (handler != null)
                handler(entity, interfaceName, interfaceEntity);
            RaiseEntityInterfaceChanged(entity);
            RaiseEntitiesModified(new[] { entity });
        }

        /// <summary>
        /// Fires only its own event, with no EntitiesModified or EntityInterfaceChanged.
        /// </summary>
        internal void RaisePropertyEditorTypeChanged(EntityData entityData)
        {
            VoidFunc<EntityData> handler = PropertyEditorTypeChanged;
            if (handler != null)
                handler(entityData);
        }
        #endregion

        #endregion

        #region Internal
        /// <summary>
        /// The first entity registered under an ID keeps the entry. A later entity with the same ID
        /// is ignored without error, and so is re-adding the same entity, which is what the loop in
        /// CopyTo relies on.
        /// </summary>
        internal void AddEntityToScene(EntityData entity)
        {
            if (entityDictionary.ContainsKey(entity.ID))
            {
                return;
            }

            entityDictionary.Add(entity.ID, entity);
        }

        /// <summary>
        /// Removes whatever entry is stored under entity.ID at the time of the call. An ID that is
        /// not present is a no-op.
        /// </summary>
        internal void RemoveEntityFromScene(EntityData entity)
        {
            entityDictionary.Remove(entity.ID);
        }
        #endregion
    }
}
