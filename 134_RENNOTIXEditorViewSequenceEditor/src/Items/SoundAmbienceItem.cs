/*
 * Represents an ambience element entity on a track, shown with the fixed label "Ambience Element",
 * using Right as its truncation end and created with no item options.
 */
using RENNOTIX.Tools.Editor.Model;
using RENNOTIX.Tools.SequenceEditorControl;
using JetBrains.Annotations;

namespace RENNOTIX.Editor.View.SequenceEditor.Items
{
	[UsedImplicitly]
	internal class SoundAmbienceItem : ItemBase
	{
		public SoundAmbienceItem( ITrack track, Entity entity )
			: base( track, entity )
		{
			Options = TrackItemOptions.None;
		}

		public override string DisplayText
		{
			get { return "Ambience Element"; }
		}

		public override TrackItemDisplayTextTruncate TruncateEnd
		{
			get { return TrackItemDisplayTextTruncate.Right; }
		}
	}
}
