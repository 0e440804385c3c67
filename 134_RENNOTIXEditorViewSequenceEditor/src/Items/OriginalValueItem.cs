/*
 * Item that holds the original value, with a fixed label and no options.
 */
namespace RENNOTIX.Editor.View.SequenceEditor.Items {
    using JetBrains.Annotations;
    using Tools.Editor.Model;
    using Tools.SequenceEditorControl;


    [UsedImplicitly]
    internal sealed class OriginalValueItem : ItemBase {
        public OriginalValueItem(ITrack track, Entity entity)
            : base(track, entity) {
            DisplayText = "Original Value";
            Options = TrackItemOptions.None;
        }
    }


}
