/*
 * Re-evaluates a scene predicate whenever the hierarchy changes, the active brick actually
 * changes, an entity's override-delete state changes, or the entity part of the active selection
 * changes. Unlike SelectionCondition it has no selection context of its own and always listens to
 * the active selection, subscribing in Bind and removing the same handlers in UnBind.
 */
using System.ComponentModel;
using System.Collections.Generic;
using System.Linq;

using RENNOTIX.Tools.Base;
using RENNOTIX.Tools.EntityModel;
using RENNOTIX.Tools.Editor.Model;
using RENNOTIX.Tools.Editor.Model.Files;
using RENNOTIX.ToolsBase.Model.PluginServices;
using RENNOTIX.Tools.Selection;
using RENNOTIX.Tools.G2Utility;

namespace RENNOTIX.Editor.Conditions
{
    public class SelectionOverrideDeleteCondition : SceneCondition
    {
        public SelectionOverrideDeleteCondition(string id, SceneConditionDelegate condition)
            : base(id, condition)
        {
            this.Initialize();
        }

        protected override void Bind(Scene scene)
        {
            scene.HierarchyChanged += scene_HierarchyChanged;
            scene.ActiveBrickChanged += scene_ActiveBrickChanged;
            scene.EntityOverrideDeleteChanged += scene_EntityOverrideDeleteChanged;
            Singleton<SelectionManager>.Instance.ActiveSelectionChanged += OnSelectionChanged;
        }

        protected override void UnBind(Scene scene)
        {
            scene.HierarchyChanged -= scene_HierarchyChanged;
            scene.ActiveBrickChanged -= scene_ActiveBrickChanged;
            scene.EntityOverrideDeleteChanged -= scene_EntityOverrideDeleteChanged;
            Singleton<SelectionManager>.Instance.ActiveSelectionChanged -= OnSelectionChanged;
        }

        private void scene_EntityOverrideDeleteChanged(Entity entity, BrickFile brick, Entity.OverrideDeleteChange change)
        {
            Recalc();
        }

        private void scene_ActiveBrickChanged(BrickFile oldActiveBrick, BrickFile newActiveBrick)
        {
            // Events reporting the same brick as old and new are skipped.
            if (oldActiveBrick != newActiveBrick)
            {
                Recalc();
            }
        }

        void scene_HierarchyChanged(EntitySceneData.HierarchyChangeType changeType, Entity oldParent, Entity newParent, IEnumerable<Entity> entities)
        {
            // Every hierarchy change type re-runs the predicate.
            Recalc();
        }

        private void OnSelectionChanged(IEnumerable<System.Type> changedSelectionTypes)
        {
            // Selection changes that do not include the Entity type, such as selections of other
            // kinds, leave the state alone.
            if (changedSelectionTypes.Contains(typeof(Entity)))
            {
                Recalc();
            }
        }
    }
}
