using System.Drawing;
using System.Collections.Generic;
using System.Linq;

using RENNOTIX.Tools.SequenceEditorControl;
using RENNOTIX.Tools.G2Utility;

namespace RENNOTIX.Editor.View.SequenceEditor.Items
{
	/// <summary>
	/// All the methods that are used to alter the control points need to be overridden in
	/// derived classes, since each ItemWithControlPointsBase knows what type of control points
	/// can exist.
	/// </summary>
	class AnimationResourceItemEditorBase : TrackItemEditorBase
	{
		#region Private Fields

		/// <summary>
		/// The left handle for blending.
		/// </summary>
		AnimationResourceItemBaseHandle leftBlendHandle;

		/// <summary>
		/// The right handle for blending.
		/// </summary>
		AnimationResourceItemBaseHandle rightBlendHandle;

		#endregion


		#region Constructor

		/// <summary>
		/// Blend handles are not built here; they stay null until UpdateHandles is called, so a new
		/// editor paints and hit-tests nothing until then.
		/// </summary>
		public AnimationResourceItemEditorBase(AnimationResourceItemBase resourceItem)
			: base(resourceItem)
		{
		}
		#endregion

		#region Public Methods
		public override void Paint(Graphics g, bool loop)
		{
			// Only handles that exist are painted; BlendHandles skips a null left or right handle.
			foreach (var hdl in BlendHandles) 
			{
				hdl.Paint(g);
			}
		}

		public override ITrackItemHandle HitTest(Point pos)
		{
			// A zero-size rectangle at the point makes hit testing reuse the selection test, and
			// the first handle whose knob contains the point wins, left before right.
			return Select(new Rectangle(pos, Size.Empty)).FirstOrDefault();
		}

		public override IEnumerable<ITrackItemHandle> Select(Rectangle selectionRect)
		{
			// Rectangle.IntersectsWith treats touching edges as no overlap, so a zero-size
			// rectangle at a knob's exact edge may not hit.
			foreach (AnimationResourceItemBaseHandle hdl in BlendHandles)
			{
				if (hdl.KnobRectangle.IntersectsWith(selectionRect))
				{
					yield return hdl;
				}
			}
		}

		public override void Select(ITrackItemHandle handle)
		{
			((AnimationResourceItemBaseHandle)handle).Selected = true;
		}

		public override void Unselect(ITrackItemHandle handle)
		{
			((AnimationResourceItemBaseHandle)handle).Selected = false;
		}

		public override ITrackItemHandle CreateNewControlPointAt(Point pos)
		{
			// Blend handles are fixed per side, so clicking never adds a control point here.
			return null;
		}

		public override void DeleteHandles(IEnumerable<ITrackItemHandle> handles)
		{
		}

		/// <summary>
		/// Update blend handles to match AI/Game state of item.
		/// </summary>
		public void UpdateHandles(){
			// Both handles are dropped first so a side that no longer qualifies loses its handle
			// instead of keeping a stale one.
			leftBlendHandle = null;
			rightBlendHandle = null;
			if (ShouldShowLeftHandle()){
				// The left handle edits m_fBlendIn and the right one m_fBlendOut; the -1 index is
				// passed the same for both.
				leftBlendHandle = new AnimationResourceItemBaseHandle(this, -1, "m_fBlendIn", AnimationResourceItemBaseHandle.Alignment.Left);
			}
			if (ShouldShowRightHandle()){
				rightBlendHandle = new AnimationResourceItemBaseHandle(this, -1, "m_fBlendOut", AnimationResourceItemBaseHandle.Alignment.Right);
			}
		}
	
		#endregion Public Methods

		#region Private Methods

		internal AnimationResourceItemBase AnimationResourceItem
		{
			get { return (AnimationResourceItemBase)Item; }
		}
		internal int LocalSecondsToLocalPixelX(double blendInSeconds)
		{
			// Floor-based conversion of the absolute time, made relative to the item's own floored
			// start pixel, so both ends round the same way.
			return SeqEditor.Time.SecondsToClientPixelXFloor(Item.Start+blendInSeconds)-ItemStartClientPixelX;
		}
		internal double LocalPixelXToLocalSeconds(double localPixelX)
		{
			// Truncated to int before converting, so fractional pixels are dropped and the result
			// snaps to whole-pixel times.
			double globalPixelX = ItemStartClientPixelX + localPixelX;
			return SeqEditor.Time.ClientPixelXToSeconds((int)globalPixelX)-Item.Start;
		}

		#endregion Private Methods

		#region Protected Properties

		/// <summary>
		/// Gets the blend handles for this item.
		/// This is a convenience property that combines the start and end blend knobs into an
		/// IEnumerable sequence that can be used (for exmaple) in a loop to update all the handles.
		/// </summary>
		/// <value>The blend handles.</value>
		internal IEnumerable<AnimationResourceItemBaseHandle> BlendHandles
		{
			get
			{
				if (leftBlendHandle != null){
					yield return leftBlendHandle;
				}
				if (rightBlendHandle != null){
					yield return rightBlendHandle;
				}
			}
		}

		#endregion Protected Properties

		#region Private Properties
		/// <summary>
		/// X coordinate of the start of AnimationResourceItem
		/// </summary>
		/// <value>The start X.</value>
		int ItemStartClientPixelX
		{
			get { return SeqEditor.Time.SecondsToClientPixelXFloor(Item.Start); }
		}
		#endregion Private Properties

		#region Protected Methods

		/// <summary>
		/// override to indicate that Blend In knob should show
		/// </summary>
		/// <returns></returns>
		protected virtual bool ShouldShowLeftHandle(){
			return false;
		}

		/// <summary>
		/// override to indicate that Blend Out knob should show
		/// </summary>
		/// <returns></returns>
		protected virtual bool ShouldShowRightHandle(){
			return false;
		}
		#endregion Protected Methods

	}
}
