/*
 * Draws a new comment box by dragging from the mouse-down point. Each move rebuilds the box from
 * the drag delta relative to that anchor, and the context gadget may grow to fit it. On a normal
 * release the box is shown in an edit dialog and added to the context element only if the dialog
 * returns true. An abort, or a drag that never passed the threshold, adds nothing.
 */
using System;
using System.Windows.Forms;
using System.Drawing;
using TelmeVex;
using RENNOTIX.ToolsBase.Controls;

namespace RENNOTIX.Tools.GraphControl.ActiveStates
{
	internal sealed class CreatingCommentBoxState : CommentBoxStateBase
	{
		private static readonly Color DEFAULT_CMT_BOX_BACK_COLOR = Color.Khaki;
		private static readonly Color DEFAULT_CMT_BOX_FORE_COLOR = Color.Black;
		
		public CreatingCommentBoxState(GraphControl graphControl)
			: base(graphControl)
		{
			this.draggedCmtBoxChanged = false;
			this.contextResizedByMove = false;

			this.draggedCmtBoxIdx = -1;
			// The anchor corner is in unscaled coordinates; the size is only the starting
			// rectangle that each move reshapes.
			this.originalCmtBoxBounds = new RectangleF(
				GraphControl.ConvertViewToAbs(GraphControl.MouseLocation),
				GraphControl.COMMENT_BOX_MIN_SIZE);
		}
		
		public override void OnMouseMove(MouseEventArgs e)
		{
			if(!draggedCmtBoxChanged)
			{
				if(NxCommon.Distance(DragLocation, GraphControl.MouseLocation) < 5) return;
				if(!GraphControl.RaiseTryEnsureElementModifiable(GraphControl.ContextElement)) return;

				draggedCmtBoxChanged = true;
				// The box lives only in this state until EndAction adds it to the context element.
				draggedCommentBox = new ElementCommentBox(
					originalCmtBoxBounds,
					"",
					"Creating commentbox... Press ESC or RMB to cancel!",
					DEFAULT_CMT_BOX_BACK_COLOR,
					DEFAULT_CMT_BOX_FORE_COLOR);
			}
			
			SizeF delta = GetDragDelta();
			
			RectangleF newBounds = originalCmtBoxBounds;
			
			// Dragging left or up moves the origin by the negative delta, so the anchor stays the
			// opposite corner. For example, anchor X 100 with delta width -30 gives X 70 and width
			// 30.
			if(delta.Width < 0)
				newBounds.X += delta.Width;
			
			newBounds.Width = Math.Abs(delta.Width);
			
			
			if(delta.Height < 0)
				newBounds.Y += delta.Height;

			newBounds.Height = Math.Abs(delta.Height);
			
			// The minimum size is applied after the origin moved. So a small leftward drag, such
			// as anchor X 100 and delta -2, gives X 98 with the minimum width, reaching past the
			// anchor.
			newBounds.Width = Math.Max(GraphControl.COMMENT_BOX_MIN_SIZE.Width, newBounds.Width);
			newBounds.Height = Math.Max(GraphControl.COMMENT_BOX_MIN_SIZE.Height, newBounds.Height);
			
			// The union of the old and new bounds, grown by 5, covers both drawings, so only that
			// area is repainted.
			RectangleF boundsAfter =
				RectangleF.Union(newBounds, draggedCommentBox.Bounds);
			
			boundsAfter = GraphicsUtil.Inflated(boundsAfter, 5);
			
			draggedCommentBox.Bounds = newBounds;
			
			if(GraphControl.ContextElementGadget != null)
				if(GraphControl.ContextElementGadget.NotifyCommentBoxChanged(draggedCommentBox))
					contextResizedByMove = true;
			
			GraphControl.InvalidateRange(boundsAfter);
		}
		
		public override void EndAction(bool isAborting)
		{
			if(draggedCmtBoxChanged)
			{
				if(!isAborting)
				{
					draggedCommentBox.Title = "Title";
					draggedCommentBox.Text = "Comment";

					if(CommentBoxDialog.EditCommentBox(ref draggedCommentBox))
					{
						GraphControl.ContextElement.AddCommentBox(draggedCommentBox);
						GraphControl.Invalidate();
						GraphControl.RaiseElementCommentBoxesChanged(GraphControl.ContextElement);
					}
				}
				
				// This is checked even after an abort or a cancelled dialog, because the context
				// element may already have grown while dragging.
				if(contextResizedByMove)
					GraphControl.RaiseElementResized(GraphControl.ContextElement);
				
			}
		}

		public bool DraggedCmtBoxChanged { get { return draggedCmtBoxChanged; } }
		
		public ElementCommentBox DraggedCommentBox { get { return draggedCommentBox; } }
	}
}
