/*
 * Item that interpolates to the original value, with a fixed label and no options.
 */
namespace RENNOTIX.Editor.View.SequenceEditor.Items {
    using JetBrains.Annotations;
    using Tools.Editor.Model;
    using Tools.SequenceEditorControl;


    [UsedImplicitly]
    internal sealed class InterpolateFloatToOriginalValueItem : ItemBase {
        public InterpolateFloatToOriginalValueItem(ITrack track, Entity entity)
            : base(track, entity) {
            DisplayText = "Interpolate to Original Value";            
            Options = TrackItemOptions.None;
        }
    }


}
