/*
 * Keeps a scene condition in step with the active brick: while a scene is bound, each
 * ActiveBrickChanged event re-evaluates the condition delegate, and the handler is removed again
 * when the scene is unbound.
 */
using RENNOTIX.Tools.Editor.Model;
using RENNOTIX.Tools.Editor.Model.Files;

namespace RENNOTIX.Editor.Conditions
{
    public class ActiveBrickCondition : SceneCondition
    {
        public ActiveBrickCondition(string id, SceneConditionDelegate condition)
            : base(id, condition)
        {
            this.Initialize();
        }

        protected override void Bind(Scene scene)
        {
            scene.ActiveBrickChanged += SceneOnActiveBrickChanged;
        }

        protected override void UnBind(Scene scene)
        {
            scene.ActiveBrickChanged -= SceneOnActiveBrickChanged;
        }

        private void SceneOnActiveBrickChanged(BrickFile oldActiveBrick, BrickFile newActiveBrick)
        {
            Recalc();
        }
    }
}
