/*
 * Flag queries for track item handles: each asserts the handle is not null, then tests one bit of
 * its Options, so a method returns true only when its flag is set.
 */
using RENNOTIX.Tools.Base;

namespace RENNOTIX.Tools.SequenceEditorControl
{
	public static class ITrackItemHandleExtensions
	{
		public static bool IsSelectable(this ITrackItemHandle handle)
		{
			G2Debug.AssertNotNull(handle);
			return (handle.Options & TrackItemHandleOptions.Selectable) != TrackItemHandleOptions.None;
		}

		public static bool IsClickable(this ITrackItemHandle handle)
		{
			G2Debug.AssertNotNull(handle);
			return (handle.Options & TrackItemHandleOptions.Clickable) != TrackItemHandleOptions.None;
		}

		public static bool IsDoubleClickable(this ITrackItemHandle handle)
		{
			G2Debug.AssertNotNull(handle);
			return (handle.Options & TrackItemHandleOptions.DoubleClickable) != TrackItemHandleOptions.None;
		}

		/// <summary>
		/// Mouse-over and mouse-move are separate flags, so a handle can accept one without the
		/// other.
		/// </summary>
		public static bool DoesHandleMouseOver(this ITrackItemHandle handle)
		{
			G2Debug.AssertNotNull(handle);
			return (handle.Options & TrackItemHandleOptions.HandlesMouseOver) != TrackItemHandleOptions.None;
		}

		public static bool DoesHandleMouseMove(this ITrackItemHandle handle)
		{
			G2Debug.AssertNotNull(handle);
			return (handle.Options & TrackItemHandleOptions.HandlesMouseMove) != TrackItemHandleOptions.None;
		}

		public static bool IsDeletable(this ITrackItemHandle handle)
		{
			G2Debug.AssertNotNull(handle);
			return (handle.Options & TrackItemHandleOptions.Deletable) != TrackItemHandleOptions.None;
		}

		/// <summary>
		/// Vertical and horizontal movement are separate flags, so a handle may be limited to a
		/// single axis.
		/// </summary>
		public static bool CanMoveVertically(this ITrackItemHandle handle)
		{
			G2Debug.AssertNotNull(handle);
			return (handle.Options & TrackItemHandleOptions.VerticallyMovable) != TrackItemHandleOptions.None;
		}

		public static bool CanMoveHorizontally(this ITrackItemHandle handle)
		{
			G2Debug.AssertNotNull(handle);
			return (handle.Options & TrackItemHandleOptions.HorizontallyMovable) != TrackItemHandleOptions.None;
		}
	}
}
