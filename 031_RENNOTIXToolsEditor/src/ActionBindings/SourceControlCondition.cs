/*
 * Provides a main-selection condition that is also recalculated whenever the workspace reports a
 * file change, so source control actions follow file status. Bind and UnBind keep at most one
 * FileChanged subscription while the condition is bound, and each change event triggers Recalc
 * regardless of which file or property changed.
 */
namespace RENNOTIX.Tools.Editor.ActionBindings
{
    using RENNOTIX.Editor.Conditions;
    using RENNOTIX.Tools.Editor.Model.Files;
    using RENNOTIX.Tools.Editor.Workspace;
    using RENNOTIX.Tools.G2Utility;

    /// <summary>
    /// Used to recalc Source Control Buttons when file status changes.
    /// </summary>
    public class SourceControlCondition : SelectionCondition
    {
        public SourceControlCondition(string id, SceneConditionDelegate condition)
            : base(id, "Main", condition)
        {
        }

        protected override void Bind(RENNOTIX.Tools.Editor.Model.Scene scene)
        {
            base.Bind(scene);
            // Removing before adding keeps Bind idempotent. A second Bind does not attach a second
            // handler, because removing a handler that is not attached does nothing.
            DisposableSingleton<Workspace>.Instance.
                FileChanged -= OnFileChanged;
            DisposableSingleton<Workspace>.Instance.
                FileChanged += OnFileChanged;
        }

        protected override void UnBind(RENNOTIX.Tools.Editor.Model.Scene scene)
        {
            base.UnBind(scene);
            // Detaches the handler so file changes stop recalculating the condition once it is
            // unbound.
            DisposableSingleton<Workspace>.Instance.
                FileChanged -= OnFileChanged;
        }

        private void OnFileChanged(
            EntityDocument sender, EntityFile file, string propertyName)
        {
            base.Recalc();
        }
    }
}
