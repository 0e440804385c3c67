using System.Linq;
using System.Collections.Generic;

using RENNOTIX.Tools.TypeSystem;
using RENNOTIX.Tools.Selection;
using RENNOTIX.Tools.EntityModel;
using RENNOTIX.Tools.Exchange;

using RENNOTIX.Tools.G2Utility;
using RENNOTIX.Tools.Editor.Model.Files;
using RENNOTIX.Tools.Base;
using RENNOTIX.Tools.Resource;

namespace RENNOTIX.Tools.Editor.Model
{
    partial class Entity
    {
        /// <returns>null, if the property is not exported from one of its parents</returns>
        public RENNOTIX.Tools.TypeSystem.PropertyInfo FindExposedPropertyFromPropertyAlias(Entity entity, string propertyName)
        {
            // The cheap alias check on the data comes first, so the scan over every exposed
            // property's alias list runs only when a match exists.
            if (EntityData.HasExposedPropertyAlias(entity.EntityData, propertyName))
                foreach (var exposedProperty in ExposedProperties)
                    foreach (var propertyReference in GetPropertyAliases(exposedProperty.Name))
                        if (propertyReference.EntityID == entity.ID && propertyReference.PropertyName == propertyName)
                            return exposedProperty;

            return null;
        }


        /// <summary>
        /// Spatial entities: Pointer to the target entity
        /// usages: object to world matrix calculation
        /// </summary>
        public Entity TransformParent
        {
            get
            {
                var explicitParent = ExplicitTransformParent;

                // Engine does not resolve references when they point to a null entity, so if the parent
                // is explicitly set, respect it.
                if (explicitParent != null)
                    return explicitParent;

                // Otherwise the nearest spatial ancestor is used
                var nonSpatialParent = Parent;
                while (nonSpatialParent != null && !nonSpatialParent.IsSpatial)
                    nonSpatialParent = nonSpatialParent.Parent;

                if (nonSpatialParent != null)
                {
                    // If the default parent /was/ this entity, we go one up before doing anything (would lead to endless loop). This
                    // happens when you select an entity's only root child and move it to a new scene (huh?).
                    var aliasIDs = nonSpatialParent.GetPropertyAliases("m_eidParent");
                    // Every alias of m_eidParent that points at this entity moves the result one
                    // more transform parent up.
                    foreach (var aliasID in aliasIDs)
                    {
                        if (aliasID.EntityID == ID)
                        {
                            nonSpatialParent = nonSpatialParent.TransformParent;
                        }
                    }
                }

                return nonSpatialParent;
            }
        }

        /// <summary>
        /// @returns the explicitly set m_eidParent property, or null. Does *not* return the parent spatial entity if null is set..
        /// </summary>
        public Entity ExplicitTransformParent
        {
            get
            {
                if (Scene != null)
                {
                    // A value that is not an EntityReference makes this cast throw. A null or Nil
                    // reference, or an ID the scene cannot find, yields null.
                    var transformParentReference = (EntityReference)GetPropertyValue("m_eidParent");
                    if (transformParentReference != null && !transformParentReference.IsNull)
                        return Scene.FindEntity((EntityReference)GetPropertyValue("m_eidParent"));
                }

                return null;
            }
        }

        public IEnumerable<Entity> TransformParents
        {
            get
            {
                // Nearest transform parent first, ending at the first entity without one.
                for (var transformParent = TransformParent;
                    transformParent != null;
                    transformParent = transformParent.TransformParent)
                    yield return transformParent;
            }
        }

        public static void MoveEntities(IEnumerable<Entity> entities_, Entity newParent)
        {
            var entities = entities_.ToArray();

            // Each entity's brick is recorded before the move. After the move it must still be the
            // same, which is checked below.
            var originalBricks = entities.ToDictionary(e => e, e => e.ContainingBrickFile);

            var touchedStorageManagers = new HashSet<EntityFile>();
            // Files are collected before anything moves, so the files the entities came from are
            // the ones marked modified.
            touchedStorageManagers.AddRange(entities.Select(e => e.StorageManager));

            // Root status has to be settled while the entities still hang under their old parents,
            // since it compares their current brick with the new parent's brick.
            UpdateRootEntityStatus(entities, newParent.ContainingBrickFile);

            // Since the code below changes the parents of the entities, the parent relationship has to be established outside of the foreach loop.
            // Else entities with multiple parents in the list of entities to move get inserted multiple times in the move target.
            ILookup<Entity, Entity> parentEntitiesLookup = entities.ToLookup(e => e.Parent, e => e);

            foreach (IGrouping<Entity, Entity> parentEntitiesPair in parentEntitiesLookup)
            {

                var oldParent = parentEntitiesPair.Key;
                
                // update frozen states and storage manager
                foreach (var child in parentEntitiesPair)
                    oldParent.UpdateFrozenChildrenCount(child, remove: true);

                var entityDatas = parentEntitiesPair.Select(e => e.EntityData).ToArray(); ;
                EntityData.MoveEntities(entityDatas, oldParent.EntityData, newParent.EntityData);

                foreach (var child in parentEntitiesPair)
                {
                    newParent.UpdateFrozenChildrenCount(child, remove: false);
                    Base.G2Debug.Ensure(child.ContainingBrickFile == originalBricks[child]);
                }
            }

            // update read-only/modified
            foreach (var storageManager in touchedStorageManagers)
                storageManager.SetModified(true);
        }

        private static void UpdateRootEntityStatus(IEnumerable<Entity> entities, BrickFile newParentBrick)
        {
            foreach (var entity in entities)
            {
                entity.UpdateRootEntityStatus(newParentBrick);
            }
        }

        private void UpdateRootEntityStatus(BrickFile newParentBrick)
        {
            var change = GetRootEntityChangeStatus(newParentBrick);
            switch (change)
            {
                // A root moving under a parent in its own brick becomes an ordinary descendant and
                // is dropped from the file's root list.
                case RootEntityChangeStatus.Lost:
                    StorageManagerLocal.RemoveRootEntity(this);
                    break;
                case RootEntityChangeStatus.Gained:
                    // A non-root moving under a parent in a different brick becomes a root of its
                    // current brick, so it stays stored there.
                    ContainingBrickFile.AddRootEntity(this);
                    break;
                default:
                    // Nothing to do
                    break;
            }
        }

        public enum RootEntityChangeStatus
        {
            Unchanged,
            Gained,
            Lost
        };

        public RootEntityChangeStatus GetRootEntityChangeStatus(BrickFile newParentBrick)
        {
            if (IsFileRoot)
            {
                // Include roots must not be moved between bricks this way.
                Base.G2Debug.Require(!IsIncludeRoot);

                // Root entity is about to be just moved beneath a new root in the same storage manager
                if (StorageManagerLocal == newParentBrick)
                {
                    return RootEntityChangeStatus.Lost;
                }

                return RootEntityChangeStatus.Unchanged;
            }

            // We have a descendant of a known root entity.

            // Further descendants of this entity are going to be adhere to the new entity' storage manager
            // and will no longer be roots (we remove them from our selves).
            if (ContainingBrickFile == newParentBrick)
            {
                return RootEntityChangeStatus.Unchanged;
            }

            // We just assigned a new parent of a different storage manager and need to assign a new
            // root in the new storage manager.
            return RootEntityChangeStatus.Gained;
        }

        public void MoveToBrick(BrickFile brickFile)
        {
            // The file is captured before the root status changes, so both the old and the new
            // file are marked modified.
            var oldStorageManager = StorageManager;

            Base.G2Debug.Require(brickFile != null);
            Base.G2Debug.Require(ContainingBrickFile != brickFile);

            if (this.IsFileRoot)
            {
                Base.G2Debug.Require(!IsIncludeRoot);
                StorageManagerLocal.RemoveRootEntity(this);
            }

            // After a root is removed it may already inherit the target brick from its parent, and
            // then it must not be added again.
            if (ContainingBrickFile != brickFile)
            {
                brickFile.AddRootEntity(this);
            }

            ConsolidateChildRootEntities(brickFile);

            oldStorageManager.SetModified(true);
            StorageManager.SetModified(true);
        }

        public static void MoveToBrick(IEnumerable<Entity> entities, BrickFile brickFile)
        {
            foreach (var entity in entities)
            {
                entity.MoveToBrick(brickFile);
            }
        }

        private void ConsolidateChildRootEntities(BrickFile newBrick)
        {
            // Direct children that were roots of the target brick now inherit it from this entity,
            // so their root entries are dropped. Deeper descendants are not checked.
            var childrenInOldBrick = Children.Where(e => e.StorageManagerLocal == newBrick);
            newBrick.RemoveRootEntities(childrenInOldBrick);
        }

        public void AddChild(Entity entity, EntityFile storageManager = null)
        {
            AddChildren(new Entity[] { entity }, storageManager);
        }

        public void AddChildren(IEnumerable<Entity> entities, EntityFile storageManager = null)
        {
            var children = entities.ToArray();
            // The file is registered and the frozen counters are updated before the data is
            // attached. The counters walk from this entity up to its scene.
            InitializeStorageManagers(children, storageManager);
            UpdateFrozenChildrenCount(children, remove: false);

            var childrenData = children.Select(entity => entity.EntityData);
            EntityData.AddChildren(childrenData);
        }

        public void RemoveChild(Entity entity)
        {
            RemoveChildren(new Entity[] { entity });
        }

        public void RemoveChildren(IEnumerable<Entity> entities)
        {
            var children = entities.ToArray();
            // Files are gathered before removal, while the children still resolve their files
            // through this entity.
            var affectedFiles = GetStorageManagers(children);
            UpdateFrozenChildrenCount(children, remove: true);

            var childrenData = children.Select(entity => entity.EntityData);
            EntityData.RemoveChildren(childrenData, raiseModifiedEvent: true);

            // File roots anywhere inside the removed subtrees are unregistered from their files,
            // and all affected files are marked modified.
            RemoveStorageManagersRecursive(children);
            EntityFile.SetModified(affectedFiles);
        }

        public void DetachChild(Entity entity)
        {
            DetachChildren(new Entity[] { entity });
        }

        public void DetachChildren(IEnumerable<Entity> entities)
        {
            var children = entities.ToArray();
            // Unlike RemoveChildren, no file bookkeeping happens here and the modification bits
            // are not kept.
            UpdateFrozenChildrenCount(children, remove: true);

            var childrenData = children.Select(entity => entity.EntityData);
            EntityData.RemoveChildren(childrenData, raiseModifiedEvent: false);
        }


        /// <summary>
        /// Returns the unique set of all storage managers to which @entities belong.
        /// </summary>
        public static ISet<EntityFile> GetStorageManagers(IEnumerable<Entity> entities)
        {
            return entities
                .Select(entity => entity.StorageManager)
                .ToHashSet();
        }


        /// <summary>
        /// Return nearest child with a certain ID.
        /// </summary>
        /// <param name="id">Entity ID to search for.</param>
        /// <returns>Return either the child with the specific ID, or null if it can not be found.</returns>
        /// <remarks>Only searches for entity with ID in direct children, use FindEntityRecursive recursive search.</remarks>
        public Entity FindChild(EntityID id)
        {
            // Searches direct children only. Returns null when no child has the ID or the child
            // has no proxy.
            return TryGetProxy(EntityData.FindChild(id));
        }

        public Entity FindEntityRecursive(EntityID id)
        {
            return TryGetProxy(EntityData.FindEntityRecursive(id));
        }

        public IEnumerable<Entity> FindEntitiesByResourceType(ResourceID type)
        {
            return AllEntitiesRecursive.Where(e => e.TypeResource == type);
        }

        public IEnumerable<Entity> AllEntitiesRecursive
        {
            get
            {
                return EntityData.AllEntitiesRecursive.Select(TryGetProxy).ExceptNull();
            }
        }

        #region Frozen states

        /// <summary>
        /// Indicates, if any child of this entity has an explicit frozen state.
        /// A child entity might still be implicitly frozen (i.e. by a parent above this entity), while this
        /// property is false.
        /// </summary>
        public bool HasFrozenChildren
        {
            get { return frozenChildrenCount > 0; }
        }

        #endregion

        #region Utility Functions

        public string GetPropertyDisplayName(string property)
        {
            PropertyInfo pi;
            return property != null && TryGetPropertyInfo(property, out pi)
                ? pi.DisplayName
                : null;
        }

        #endregion


        #region private Members

        protected void UpdateFrozenChildrenCount(IEnumerable<Entity> children, bool remove)
        {
            foreach (var child in children)
                UpdateFrozenChildrenCount(child, remove);
        }

        protected void UpdateFrozenChildrenCount(Entity child, bool remove)
        {
            // The delta is the child's frozen-descendant count plus one if the child itself is
            // frozen. For example, a frozen child with 2 frozen descendants gives 3, or -3 on
            // removal.
            int newFreezes = 0;
            var c = child as Entity;
            if (c != null) newFreezes = c.frozenChildrenCount;
            newFreezes += child.FrozenState ? 1 : 0;
            if (newFreezes != 0)
            {
                if (remove == FreezeUpdateRemove)
                    newFreezes = -newFreezes;

                var scene = Scene;
                // The delta is applied to this entity and every ancestor up to, but not including,
                // the scene.
                for (var parent = this; parent != scene; parent = parent.Parent)
                {
                    parent.frozenChildrenCount += newFreezes;
                    Base.G2Debug.Assert((parent.frozenChildrenCount >= 0));
                }
            }
        }

        private void ChildFrozenStateChanged(bool newState)
        {
            var scene = Scene;

            // Only the changed entity's own flag is counted, so each ancestor below the scene
            // moves by exactly one.
            int deltaCount = newState ? 1 : -1;

            for (var parent = this; parent != scene; parent = parent.Parent)
            {
                parent.frozenChildrenCount += deltaCount;
                Base.G2Debug.Assert((parent.frozenChildrenCount >= 0));
            }
        }

        #endregion
    }
}
