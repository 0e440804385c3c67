/*
 * Gives every entity of a template scene its template root, the ancestor that is a direct child of
 * the scene, and pushes that root to the binding for each entity of a subtree. Two maps mirror
 * each other: entity to root, and root to the set of entities under it. Init must run first. It
 * decides whether the main resource is a template, clears both maps, then fills them and pushes
 * roots, or pushes null roots when the scene is not a template. OnHierarchyChanged then keeps the
 * maps current and notifies the binding only where a changed entity's root differs from before.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using RENNOTIX.Tools.EntityModel;
using RENNOTIX.Tools.G2Utility;
using RENNOTIX.Tools.Editor.Model;
using static RENNOTIX.Tools.EntityModel.EntitySceneData;

namespace RENNOTIX.Base.Model.EngineResourceGraph
{
    public sealed class TemplateRootTracker
    {
        public TemplateRootTracker(ITemplateRootBinding stateBinding)
        {
            this.stateBinding = stateBinding;
        }

        public void Init(Scene scene, ResourceID mainResourceID)
        {
            // The extension check is case-insensitive, and a null resource ID means the scene is
            // not a template.
            isTemplateScene = mainResourceID != null && mainResourceID.PlatformNeutralExtension.ToLowerInvariant() == "template";

            descendantToRootMap.Clear();
            rootToDescendantMap.Clear();

            if (isTemplateScene)
            {
                foreach (var child in scene.Children)
                {
                    SetSubtreeTemplateRoot(child);
                    // A direct child of the scene is its own root, so its subtree is pushed with
                    // the child itself.
                    UpdateSubtreeTemplateRootReferences(child, child);
                }
            }
            else
            {
                foreach (var child in scene.Children)
                {
                    UpdateSubtreeTemplateRootReferences(child, null);
                }
            }
        }

        public void OnHierarchyChanged(EntitySceneData.HierarchyChangeType changeType, Entity oldParent, Entity newParent, IEnumerable<Entity> entities)
        {
            // Outside template scenes the maps stay empty, so hierarchy changes need no work.
            if (!isTemplateScene)
            {
                return;
            }

            // Old roots are read before the maps change, and only for the entities passed in, not
            // their descendants.
            var oldRoots = GetStoredRoots(entities);

            switch (changeType)
            {
                case HierarchyChangeType.Add:
                    foreach (var entity in entities)
                    {
                        SetSubtreeTemplateRoot(entity);
                    }
                    break;

                case HierarchyChangeType.Remove:
                    foreach (var entity in entities)
                    {
                        ClearSubtreeTemplateRoot(entity);
                    }
                    break;

                case HierarchyChangeType.Move:
                    foreach (var entity in entities)
                    {
                        // Clearing first is required because SetTemplateRoot uses Dictionary.Add,
                        // which throws for an entity that is already mapped. FindRoot then reads
                        // the Parent chain as it is at call time.
                        ClearSubtreeTemplateRoot(entity);
                        SetSubtreeTemplateRoot(entity);
                    }
                    break;
            }

            UpdateChangedEntities(oldRoots);
        }

        void SetSubtreeTemplateRoot(Entity subtreeRoot)
        {
            Entity root = FindRoot(subtreeRoot);

            foreach (var entity in subtreeRoot.ChildrenRecursive.Concat(new[] { subtreeRoot }))
            {
                SetTemplateRoot(entity, root);
            }
        }

        void ClearSubtreeTemplateRoot(Entity subtreeRoot)
        {
            foreach (var entity in subtreeRoot.ChildrenRecursive.Concat(new[] { subtreeRoot }))
            {
                ClearTemplateRoot(entity);
            }
        }

        void SetTemplateRoot(Entity entity, Entity root)
        {
            // Add throws if the entity is already mapped, so each entity must be cleared before it
            // is set again.
            descendantToRootMap.Add(entity, root);

            if (root != null)
            {
                var set = DictionaryUtil.GetValueOrAddNew(rootToDescendantMap, root);
                set.Add(entity);
            }
        }

        void ClearTemplateRoot(Entity entity)
        {
            // The entity must be mapped, since the indexer throws KeyNotFoundException otherwise.
            Entity root = descendantToRootMap[entity];
            descendantToRootMap.Remove(entity);

            Set<Entity> set;
            if (rootToDescendantMap.TryGetValue(root, out set))
            {
                set.Remove(entity);

                // Empty sets are removed, so rootToDescendantMap only holds roots that still have
                // entities.
                if (set.IsEmpty)
                {
                    rootToDescendantMap.Remove(root);
                }
            }
        }

        /// <summary>
        /// Walks up until the parent has no parent and returns the child of the top entity.
        /// Example: for scene &gt; A &gt; B &gt; C, FindRoot(C) returns A, FindRoot(A) returns A,
        /// and the scene itself gets null.
        /// </summary>
        static Entity FindRoot(Entity initialEntity)
        {
            if (initialEntity.Parent == null)
            {
                return null;
            }
            else
            {
                Entity entity = initialEntity;

                while (true)
                {
                    // We're only interested in non-scene entities as roots.
                    var parent = entity.Parent;
                    if (parent.Parent == null)
                    {
                        return entity;
                    }

                    entity = parent;
                }
            }
        }

        Dictionary<Entity, Entity> GetStoredRoots(IEnumerable<Entity> entities)
        {
            var oldRoots = new Dictionary<Entity, Entity>();
            foreach (var entity in entities)
            {
                Entity root;
                // An unmapped entity records null, so a newly added entity counts as changing from
                // no root.
                descendantToRootMap.TryGetValue(entity, out root);
                oldRoots.Add(entity, root);
            }
            return oldRoots;
        }

        void UpdateChangedEntities(Dictionary<Entity, Entity> oldRoots)
        {
            foreach (var kv in oldRoots)
            {
                var entity = kv.Key;
                Entity newRoot;
                descendantToRootMap.TryGetValue(entity, out newRoot);
                // Casting to object forces a reference comparison, bypassing any == overload on
                // Entity. After a Remove, the new root is null, so the subtree's references are
                // cleared.
                if ((object)kv.Value != (object)newRoot)
                {
                    UpdateSubtreeTemplateRootReferences(entity, newRoot);
                }
            }
        }

        void UpdateSubtreeTemplateRootReferences(Entity subtree, Entity newRoot)
        {
            foreach (var subEntity in subtree.ChildrenRecursive.Concat(new[] { subtree }))
            {
                stateBinding.UpdateTemplateRootReferences(subEntity, newRoot);
            }
        }

        bool isTemplateScene;

        readonly ITemplateRootBinding stateBinding;
        readonly Dictionary<Entity, Entity> descendantToRootMap = new Dictionary<Entity, Entity>();
        readonly Dictionary<Entity, Set<Entity>> rootToDescendantMap = new Dictionary<Entity, Set<Entity>>();
    }
}
