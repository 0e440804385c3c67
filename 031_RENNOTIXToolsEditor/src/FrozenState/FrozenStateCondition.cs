/*
 * A scene condition whose value comes from the delegate given to the constructor, and which is
 * recalculated when an entity's editor frozen state changes or entities are removed from the scene
 * hierarchy.
 */
using System.Collections.Generic;

using RENNOTIX.Tools.Editor.Model;
using RENNOTIX.Tools.EntityModel;
using RENNOTIX.Editor.Conditions;
using RENNOTIX.Editor.EntityCommands;

namespace RENNOTIX.Tools.Editor.FrozenState
{
    public class FrozenStateCondition : SceneCondition
    {
        public FrozenStateCondition(string id, SceneConditionDelegate condition)
            : base(id, condition)
        {
            base.Initialize();
        }

        protected override void Bind(Scene scene)
        {
            scene.EntityEditorFrozenStateChanged += scene_EntityEditorFrozenStateChanged;
            scene.HierarchyChanged += new Scene.HierarchyChangedEventHandler(scene_HierarchyChanged);
        }

        protected override void UnBind(Scene scene)
        {
            scene.EntityEditorFrozenStateChanged -= scene_EntityEditorFrozenStateChanged;
            // Removing a newly created delegate still detaches the handler, because delegates
            // compare equal by target and method.
            scene.HierarchyChanged -= new Scene.HierarchyChangedEventHandler(scene_HierarchyChanged);
        }

        void scene_HierarchyChanged(EntitySceneData.HierarchyChangeType changeType, Entity oldParent, Entity newParent, IEnumerable<Entity> entities)
        {
            // Only removals trigger a recalculation, and every other hierarchy change type returns
            // early.
            if (changeType != EntitySceneData.HierarchyChangeType.Remove)
                return;

            base.Recalc();
        }

        void scene_EntityEditorFrozenStateChanged(IEnumerable<Entity> entities)
        {
            base.Recalc();
        }


    }


}
