/*
 * Game animation item with a fixed label and no options.
 */
namespace RENNOTIX.Editor.View.SequenceEditor.Items {
    using JetBrains.Annotations;
    using Tools.Editor.Model;
    using Tools.SequenceEditorControl;


    [UsedImplicitly]
    internal sealed class GameAnimationItem : ItemBase {
        public GameAnimationItem(ITrack track, Entity entity)
            : base(track, entity) {
            DisplayText = "Game Animation";
            Options = TrackItemOptions.None;
        }
    }


}
