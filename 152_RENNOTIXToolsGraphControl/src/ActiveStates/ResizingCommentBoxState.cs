/*
 * Resizes the comment box under the mouse by dragging, keeping its top-left corner fixed. Each
 * move adds the drag delta to the original size, applies COMMENT_BOX_MIN_SIZE, writes the box back
 * into the context element's list and lets the context gadget grow. An abort restores the original
 * bounds.
 */
using System;
using System.Windows.Forms;
using System.Drawing;
using TelmeVex;
using RENNOTIX.ToolsBase.Controls;


namespace RENNOTIX.Tools.GraphControl.ActiveStates
{
	internal sealed class ResizingCommentBoxState : CommentBoxStateBase
	{
		public ResizingCommentBoxState(GraphControl graphControl)
			: base(graphControl)
		{
			this.draggedCmtBoxChanged = false;
			this.contextResizedByMove = false;
			
			draggedCmtBoxIdx = graphControl.MouseOverCmtBoxIdx;
			draggedCommentBox = CommentBoxes[draggedCmtBoxIdx];
			originalCmtBoxBounds = draggedCommentBox.Bounds;
		}
		
		public override void OnMouseMove(MouseEventArgs e)
		{
			if(!draggedCmtBoxChanged)
			{
				// There is no 5 pixel threshold here. If modification is refused, nothing changes
				// and the check is repeated on the next move.
				if(!GraphControl.RaiseTryEnsureElementModifiable(GraphControl.ContextElement)) return;
				
				// set mouseover option to "resize" if we start modification for the very first time
				draggedCmtBoxChanged = true;
				GraphControl.SetCursor(Cursors.SizeNWSE);
			}
			
			SizeF delta = GetDragDelta();
			RectangleF newBounds = originalCmtBoxBounds;
			
			// set new size
			newBounds.Width = Math.Max(GraphControl.COMMENT_BOX_MIN_SIZE.Width, newBounds.Width + delta.Width);
			// Each new size comes from the original size. For example, original width 120 with
			// delta -100 gives 20, which is then raised to the minimum width if that is larger.
			newBounds.Height = Math.Max(GraphControl.COMMENT_BOX_MIN_SIZE.Height, newBounds.Height + delta.Height);
			
			RectangleF boundsAfter =
				RectangleF.Union(newBounds, draggedCommentBox.Bounds);
			
			boundsAfter = GraphicsUtil.Inflated(boundsAfter, 5);
			
			draggedCommentBox.Bounds = newBounds;
			// update bounds in internal logical commentbox list. 
			CommentBoxes[draggedCmtBoxIdx] = draggedCommentBox;
			
			if(GraphControl.ContextElementGadget != null)
				if(GraphControl.ContextElementGadget.NotifyCommentBoxChanged(draggedCommentBox))
					contextResizedByMove = true;
			
			// A box with a title is repainted in full; one without a title repaints only the old
			// and new bounds grown by 5.
			if(string.IsNullOrEmpty(draggedCommentBox.Title))
				GraphControl.InvalidateRange(boundsAfter); // faster than full client redrawing
			else
				GraphControl.Invalidate();

		}
		
		public override void EndAction(bool isAborting)
		{
			// A release without any accepted move reports nothing and restores nothing.
			if(!draggedCmtBoxChanged) return;
			
			if(isAborting)
			{
				ResetToOriginalBounds();
				return;
			}
			
			if(contextResizedByMove)
				GraphControl.RaiseElementResized(GraphControl.ContextElement);
			
			GraphControl.RaiseElementCommentBoxesChanged(GraphControl.ContextElement);
		}
	}
}
