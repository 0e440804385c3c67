using RENNOTIX.Tools.Editor.Model;
using RENNOTIX.Tools.G2Utility;
using RENNOTIX.Tools.SequenceEditorControl;

namespace RENNOTIX.Editor.View.SequenceEditor
{
    /// <summary>
    /// Track of the sequence's event items. Events are created on the track, no resource can be
    /// dropped onto it.
    /// </summary>
    internal class EventTrackWrapper : EntityTrackWrapperBase
    {
        public EventTrackWrapper(Entity instance, ISequenceNode parent)
            : base(instance, parent)
        {
        }

        public override string Name
        {
            get { return "Event Track"; }
        }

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
