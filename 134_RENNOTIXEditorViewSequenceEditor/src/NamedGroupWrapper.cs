using RENNOTIX.Tools.Editor.Model;
using RENNOTIX.Tools.SequenceEditorControl;

namespace RENNOTIX.Editor.View.SequenceEditor
{
    /// <summary>
    /// A track group the user names (ZNamedGroup): it holds tracks and other track groups and is
    /// shown under its entity's name.
    /// </summary>
    internal sealed class NamedGroupWrapper : EntityWrapper
    {
        public NamedGroupWrapper(Entity instance, ISequenceNode parent)
            : base(instance, parent)
        {
        }

        public override bool IsTrackGroup
        {
            get { return true; }
        }

        public override bool CanInsertNode(ISequenceNode node)
        {
            return node != this && (node.IsTrackGroup || node is ITrack);
        }
    }
}
