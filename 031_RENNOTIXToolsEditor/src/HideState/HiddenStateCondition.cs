/*
 * Keeps a scene condition current with entity hide state: while bound to a scene, it calls Recalc
 * when entities' editor hidden state or the hierarchy changes, and when the active selection
 * changes to include entities if it was built with watchSelection. Bind and UnBind attach and
 * detach the same three handlers, so each Bind needs a matching UnBind to avoid duplicate
 * recalculations.
 */
using System.Collections.Generic;
using System.Linq;
using RENNOTIX.Editor.Conditions;
using RENNOTIX.Tools.Editor.Model;
using RENNOTIX.Tools.EntityModel;
using RENNOTIX.Tools.G2Utility;
using RENNOTIX.Tools.Selection;

namespace RENNOTIX.Tools.Editor.HideState
{
    public class HiddenStateCondition : SceneCondition
    {
        /// <summary>
        /// Fixed at construction. The two-argument constructor sets it to false, so selection
        /// changes are then ignored.
        /// </summary>
        private readonly bool watchSelection;

        public HiddenStateCondition(string id, SceneConditionDelegate condition)
            : this(id, false, condition)
        {
        }

        public HiddenStateCondition(string id, bool watchSelection, SceneConditionDelegate condition)
            : base(id, condition)
        {
            this.watchSelection = watchSelection;
            Initialize();
        }

        protected override void Bind(Scene scene)
        {
            scene.EntityEditorHiddenStateChanged += scene_EntityEditorHiddenStateChanged;
            scene.HierarchyChanged += scene_HierarchyChanged;
            // This subscription is on the global SelectionManager rather than the scene, so it
            // stays active until UnBind removes it.
            Singleton<SelectionManager>.Instance.ActiveSelectionChanged += OnSelectionChanged;
        }

        protected override void UnBind(Scene scene)
        {
            scene.EntityEditorHiddenStateChanged -= scene_EntityEditorHiddenStateChanged;
            scene.HierarchyChanged -= scene_HierarchyChanged;
            Singleton<SelectionManager>.Instance.ActiveSelectionChanged -= OnSelectionChanged;
        }

        private void OnSelectionChanged(IEnumerable<System.Type> changedSelectionTypes)
        {
            // Selection changes that do not include the Entity type never trigger a recalculation,
            // whatever watchSelection is.
            if (!changedSelectionTypes.Contains(typeof(Entity)))
            {
                return;
            }

            if (watchSelection)
            {
                Recalc();
            }
        }

        private void scene_HierarchyChanged(EntitySceneData.HierarchyChangeType changeType, Entity oldParent,
                                            Entity newParent, IEnumerable<Entity> entities)
        {
            // Every hierarchy change recalculates, whatever its change type, parents or entities.
            Recalc();
        }

        private void scene_EntityEditorHiddenStateChanged(IEnumerable<Entity> entities)
        {
            Recalc();
        }
    }
}
