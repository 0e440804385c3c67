/*
 * Labels an event item with its entity's name and keeps the label current by listening to the
 * scene's EntityRenamed event until it is disposed.
 */
namespace RENNOTIX.Editor.View.SequenceEditor.Items {
    using JetBrains.Annotations;
    using Tools.Editor.Model;
    using Tools.SequenceEditorControl;


    [UsedImplicitly]
    internal sealed class EventItem : ItemBase {        
        public EventItem(ITrack track, Entity entity)
            : base(track, entity) {
            Options = TrackItemOptions.None;

            DisplayText = entity.Name;

            this.scene = entity.Scene;
            scene.EntityRenamed += Scene_EntityRenamed;
        }

        protected override void Dispose(bool disposing) {
            // The scene is cleared after unsubscribing, so a second dispose skips this.
            if (disposing && scene != null) {
                scene.EntityRenamed -= Scene_EntityRenamed;
                scene = null;
            }
            base.Dispose(disposing);
        }

        private void Scene_EntityRenamed(Entity entity, string name, string oldName) {
            // Renames of other entities in the scene are ignored.
            if (entity == EntityInstance) {
                DisplayText = entity.Name;
            }
        }

        private Scene scene;
    }


}
