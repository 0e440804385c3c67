/*
 * Subclasses CameraInterpolationItem without adding members; the constructor passes the track and
 * entity to the base, so only the type differs.
 */
using RENNOTIX.Tools.Editor.Model;
using RENNOTIX.Tools.SequenceEditorControl;
using JetBrains.Annotations;

namespace RENNOTIX.Editor.View.SequenceEditor.Items
{
    [UsedImplicitly]
    internal class CameraTrajectoryInterpolationItem : CameraInterpolationItem
    {
        public CameraTrajectoryInterpolationItem( ITrack track, Entity entity )
            : base( track, entity )
        {
        }
    }
}
