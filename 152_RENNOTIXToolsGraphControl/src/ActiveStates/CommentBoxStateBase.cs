/*
 * Shared fields for comment-box drags: the index of the box, a working copy of it and its bounds
 * before the drag. Two flags record whether the box was changed and whether the context element's
 * gadget grew as a result.
 */
using System.Windows.Forms;
using System.Drawing;
using System.Collections.Generic;

namespace RENNOTIX.Tools.GraphControl.ActiveStates
{
	internal abstract class CommentBoxStateBase : ActiveState
	{
		protected int draggedCmtBoxIdx = -1;
		
		protected bool draggedCmtBoxChanged = false;
		protected bool contextResizedByMove = false;
		protected ElementCommentBox draggedCommentBox;
		protected RectangleF originalCmtBoxBounds = RectangleF.Empty;
		
		protected CommentBoxStateBase(GraphControl graphControl)
			:	base(graphControl)
		{
		}
					
		protected List<ElementCommentBox> CommentBoxes { get { return ((GVElement)GraphControl.ContextElement).commentBoxes; } }
				
		protected virtual void ResetToOriginalBounds()
		{
			// The box is stored back at draggedCmtBoxIdx after its bounds are set. That index must
			// be valid in CommentBoxes, so it cannot still be -1.
			draggedCommentBox.Bounds = originalCmtBoxBounds;
			CommentBoxes[draggedCmtBoxIdx] = draggedCommentBox;
		}
	}
}
