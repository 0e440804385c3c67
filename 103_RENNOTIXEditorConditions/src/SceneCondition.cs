/*
 * Provides a base for conditions that evaluate a scene predicate against the DOM service's current
 * scene and re-run it on scene events chosen by each subclass. The base constructor registers the
 * id and follows current-document changes, while subclasses call Initialize last in their own
 * constructors to bind the first scene. Switching documents unbinds the old scene and binds the
 * new one. The two subclasses here re-evaluate on context-entity and hierarchy changes, or on
 * hierarchy changes alone.
 */
using System;
using System.Collections.Generic;

using RENNOTIX.Editor.Services;
using RENNOTIX.Tools.ActionSystem;
using RENNOTIX.Tools.Editor.Model;
using RENNOTIX.Tools.EntityModel;
using RENNOTIX.Tools.G2Utility;
using RENNOTIX.ToolsBase.Model.PluginServices;

namespace RENNOTIX.Editor.Conditions
{
    public delegate bool SceneConditionDelegate(Scene scene);

    public abstract class SceneCondition : Condition
    {
        readonly IDOMService domService;

        Scene scene;
        readonly SceneConditionDelegate condition;

        protected SceneCondition(string id, SceneConditionDelegate condition)
        {
            this.ID = id;
            this.domService = ServiceManager.Instance.GetServiceInstance<IDOMService>();
            this.condition = condition;

            if (!String.IsNullOrEmpty(id))
            {
                Singleton<ActionManager>.Instance.RegisterCondition(id, this);
            }

            domService.CurrentDocumentChanged += domService_DocumentChanged;
        }

        /// <summary>
        /// Kept apart from the constructor because Bind is abstract: a subclass must finish setting
        /// its own fields before the first scene is bound, so each subclass calls this as its last
        /// constructor step.
        /// </summary>
        protected void Initialize()
        {
            BindNewScene();
        }

        /// <summary>
        /// The argument is ignored; the scene is read again from the service, and if it is null the
        /// condition keeps its last state because Recalc then skips.
        /// </summary>
        void domService_DocumentChanged(IEntityDocument newCurrentDocument)
        {
            if (scene != null)
            {
                UnBind(scene);
            }
            BindNewScene();
        }

        private void BindNewScene()
        {
            scene = domService.CurrentScene;
            if (scene != null)
            {
                Bind(scene);
                Recalc();
            }
        }

        protected abstract void Bind(Scene scene);
        protected abstract void UnBind(Scene scene);

        /// <summary>
        /// Callable from outside as well as from event handlers; with no bound scene it leaves the
        /// state unchanged.
        /// </summary>
        public void Recalc()
        {
            if (scene != null)
            {
                SetState(condition(scene));
            }
        }

        public string ID { get; private set; }
    }

    public class ContextEntityCondition : SceneCondition
    {
        public ContextEntityCondition(string id, SceneConditionDelegate condition)
            : base(id, condition)
        {
            this.Initialize();
        }

        protected override void Bind(Scene scene)
        {
            scene.ContextEntityChanged += scene_ContextEntityChanged;
            scene.HierarchyChanged += scene_HierarchyChanged;
        }

        protected override void UnBind(Scene scene)
        {
            scene.ContextEntityChanged -= scene_ContextEntityChanged;
            scene.HierarchyChanged -= scene_HierarchyChanged;
        }

        private void scene_HierarchyChanged(
            EntitySceneData.HierarchyChangeType changeType,
            Entity oldParent, Entity newParent, IEnumerable<Entity> entities
            )
        {
            Recalc();
        }

        private void scene_ContextEntityChanged(Entity oldContextEntity, Entity newContextEntity)
        {
            Recalc();
        }
    }

    public class SceneContentCondition : SceneCondition
    {
        public SceneContentCondition(string id, SceneConditionDelegate condition)
            : base(id, condition)
        {
            this.Initialize();
        }

        protected override void Bind(Scene scene)
        {
            // Any kind of hierarchy change re-runs the predicate, whatever its type or entities.
            scene.HierarchyChanged += scene_HierarchyChanged;
        }

        protected override void UnBind(Scene scene)
        {
            scene.HierarchyChanged -= scene_HierarchyChanged;
        }

        private void scene_EntityRenamed(Entity entity, string name, string oldName)
        {
            Recalc();
        }

        private void scene_HierarchyChanged(
            EntitySceneData.HierarchyChangeType changeType,
            Entity oldParent, Entity newParent, IEnumerable<Entity> entities
            )
        {
            Recalc();
        }
    }
}
