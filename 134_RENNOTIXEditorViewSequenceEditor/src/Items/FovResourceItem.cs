/*
 * Declares a sealed item type whose construction and behavior come entirely from
 * AnimationResourceItemBase.
 */
namespace RENNOTIX.Editor.View.SequenceEditor.Items
{
	using JetBrains.Annotations;

	/// <summary>
	/// Tells JetBrains code analysis not to report this type as unused.
	/// </summary>
	[UsedImplicitly]
	internal sealed class FovResourceItem : AnimationResourceItemBase
	{
		/// <summary>
		/// Passes track and entity unchanged to the base constructor and keeps no state of its own.
		/// </summary>
		public FovResourceItem(RENNOTIX.Tools.SequenceEditorControl.ITrack track, RENNOTIX.Tools.Editor.Model.Entity entity)
			: base(track, entity)
		{
		}
	}
}
