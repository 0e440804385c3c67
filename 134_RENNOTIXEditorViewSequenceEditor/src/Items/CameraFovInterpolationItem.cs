using RENNOTIX.Tools.Editor.Model;
using RENNOTIX.Tools.SequenceEditorControl;
using JetBrains.Annotations;

namespace RENNOTIX.Editor.View.SequenceEditor.Items
{
    /// <summary>
    /// This is a copy of CameraInterpolationItem just with a different type
    /// </summary>
    [UsedImplicitly]
    internal class CameraFovInterpolationItem : CameraInterpolationItem
    {
        /// <summary>
        /// Adds nothing to CameraInterpolationItem and only differs by type. Track and entity pass
        /// straight through.
        /// </summary>
        public CameraFovInterpolationItem( ITrack track, Entity entity )
            : base( track, entity )
        {
        }
    }
}
