/*
 * Handle editor for trajectory items that never shows a left handle. It shows a right handle only
 * when the item sits on an entity track, uses sequence-origin space, and the track's target entity
 * supports ICharacterCollision. The item calls UpdateHandles when these inputs change.
 */
using NotNull = JetBrains.Annotations.NotNullAttribute;
using RENNOTIX.Tools.Editor.Model;
using RENNOTIX.Tools.G2Utility;
using RENNOTIX.Tools.Misc;
using RENNOTIX.Tools.SequenceEditorControl;

namespace RENNOTIX.Editor.View.SequenceEditor.Items
{
	internal class TrajectoryResourceItemEditor : AnimationResourceItemEditorBase
	{
		public TrajectoryResourceItemEditor( [NotNull] TrajectoryResourceItem item )
			: base( item )
		{
		}

		protected override bool ShouldShowLeftHandle()
		{
			return false;
		}

		protected override bool ShouldShowRightHandle()
		{
			EntityTrackWrapperBase trackWrapper = AnimationResourceItem.Track as EntityTrackWrapperBase;
			if( trackWrapper == null )
			{
				return false;
			}
			TrajectoryResourceItem trajectoryItem = Item as TrajectoryResourceItem;
			if( trajectoryItem == null || trajectoryItem.CoordinateSpace != ItemCoordinateSpace.SequenceOrigin )
			{
				return false;
			}
			// A null target entity also hides the handle.
			Entity targetEntity = trackWrapper.GetTargetEntity();
			return targetEntity != null && targetEntity.SupportsType( "ICharacterCollision" );
		}
	}
}
