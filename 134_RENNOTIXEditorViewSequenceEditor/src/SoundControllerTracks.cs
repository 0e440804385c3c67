/*
 * Two sequence-editor track wrappers, each built on EntityTrackWrapperBase from an Entity and its
 * parent node, that differ only in the fixed name they report; both turn down every resource
 * dragged onto them.
 */
using RENNOTIX.Tools.Connection;
using RENNOTIX.Tools.Editor.Model;
using RENNOTIX.Tools.Editor.Workspace;
using RENNOTIX.Tools.Exchange;
using RENNOTIX.Tools.G2Utility;
using RENNOTIX.Tools.SequenceEditorControl;
using RENNOTIX.Tools.UserDialog;

namespace RENNOTIX.Editor.View.SequenceEditor
{
    class SoundAmbienceControllerTrackWrapper : EntityTrackWrapperBase
    {
        public SoundAmbienceControllerTrackWrapper(Entity instance, ISequenceNode parent)
            : base(instance, parent)
        {
        }

        /// <summary>
        /// Fixed text, not read from the wrapped entity, so every controller track reports the same
        /// name.
        /// </summary>
        public override string Name
        {
            get { return "Sound Ambience Controller Track"; }
        }

        /// <summary>
        /// Rejects every resource, whatever its ID, so nothing can be dropped on this track.
        /// </summary>
        protected override bool IsValidResourceDragItem(ResourceID r)
        {
            return false;
        }

        protected override ResourceID GetResourceItemEntityType(ResourceID resource)
        {
            return null; // not used
        }
    }

    class SoundAmbienceTrackWrapper : EntityTrackWrapperBase
    {
        public SoundAmbienceTrackWrapper(Entity instance, ISequenceNode parent)
            : base(instance, parent)
        {
        }

        public override string Name
        {
            get { return "Ambience Track"; }
        }

        /// <summary>
        /// As with the controller track, no resource is accepted as a drag item.
        /// </summary>
        protected override bool IsValidResourceDragItem(ResourceID r)
        {
            return false;
        }

        protected override ResourceID GetResourceItemEntityType(ResourceID resource)
        {
            return null; // not used
        }
    }
}
