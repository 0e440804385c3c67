/*
 * Moves the comment box under the mouse together with all selected boxes, or toggles its selection
 * on a plain click. The constructor copies each selected box and its original bounds into parallel
 * lists. Each move offsets every entry from its original bounds and writes it back into the
 * context element's list. An abort restores all bounds, and a completed move raises resize and
 * comment-box change events.
 */
using System;
using System.Windows.Forms;
using System.Drawing;
using System.Collections.Generic;
using TelmeVex;
using System.Linq;


namespace RENNOTIX.Tools.GraphControl.ActiveStates
{
	internal sealed class MovingCommentBoxState : CommentBoxStateBase
	{
		private List<int> draggedCmtBoxIndices = new List<int>();
		private List<ElementCommentBox> draggedCommentBoxes = new List<ElementCommentBox>();
		private List<RectangleF> originalCmtBoxesBounds = new List<RectangleF>();
		
		public MovingCommentBoxState(GraphControl graphControl)
			: base(graphControl)
		{
			this.draggedCmtBoxChanged = false;
			this.contextResizedByMove = false;
			
			// MouseOverCmtBoxIdx must index a box of the context element, otherwise the
			// CommentBoxes list indexer throws.
			this.draggedCmtBoxIdx = GraphControl.MouseOverCmtBoxIdx;
			this.draggedCommentBox = CommentBoxes[draggedCmtBoxIdx];
			this.originalCmtBoxBounds = this.draggedCommentBox.Bounds;
			
			// Entry i of draggedCmtBoxIndices, draggedCommentBoxes and originalCmtBoxesBounds
			// always describes the same box; every add below touches all three.
			this.draggedCmtBoxIndices.AddRange(GraphControl.SelectedCommentBoxIndices);
			GraphControl.SelectedCommentBoxIndices.ForEach(
				delegate(int index) {
					draggedCommentBoxes.Add(CommentBoxes[index]);});
			draggedCommentBoxes.ForEach(delegate(ElementCommentBox box) { originalCmtBoxesBounds.Add(box.Bounds);});
		}
		
		public override void OnMouseMove(MouseEventArgs e)
		{
			if(!draggedCmtBoxChanged)
			{
				if(NxCommon.Distance(DragLocation, GraphControl.MouseLocation) < 5) return;
				if(!GraphControl.RaiseTryEnsureElementModifiable(GraphControl.ContextElement)) return;

				// set mouseover option to "move" if we start modification for the very first time
				this.draggedCmtBoxChanged = true;				
				
				// if the commentbox wasn't selected yet, move it exclusively
				if(!GraphControl.SelectedCommentBoxIndices.Contains(GraphControl.MouseOverCmtBoxIdx))
				{
					// The box under the mouse joins the selection and the three lists, so it moves
					// together with any boxes that were already selected.
					GraphControl.SelectedCommentBoxIndices.Add(GraphControl.MouseOverCmtBoxIdx);
					draggedCmtBoxIndices.Add(GraphControl.MouseOverCmtBoxIdx);
					draggedCommentBoxes.Add(draggedCommentBox);
					originalCmtBoxesBounds.Add(originalCmtBoxBounds);
				}
				
				GraphControl.SetCursor(Cursors.SizeAll);
			}
			
			SizeF delta = GetDragDelta();

			// Each box is offset from its original bounds rather than its current ones, so moves
			// do not accumulate. Original X 40 with delta 12 gives X 52 every time.
			for(int i = 0; i < draggedCmtBoxIndices.Count; i++)
			{
				RectangleF newBounds = originalCmtBoxesBounds[i];
				newBounds.Offset(delta.Width, delta.Height);
				
				ElementCommentBox gadgetCmtBox = draggedCommentBoxes[i];
				gadgetCmtBox.Bounds = newBounds;
				draggedCommentBoxes[i] = gadgetCmtBox;
				
				// update bounds in internal logical commentbox list. 
				CommentBoxes[draggedCmtBoxIndices[i]] = gadgetCmtBox;
				
				// The context is notified with the box at index i.
				if(GraphControl.ContextElementGadget != null)
					if(GraphControl.ContextElementGadget.NotifyCommentBoxChanged(gadgetCmtBox))
						contextResizedByMove = true;
			}
			
			GraphControl.Invalidate();
		}
		
		protected override void ResetToOriginalBounds()
		{
			// Every dragged box gets its original bounds back first. The base call then restores
			// the box under the mouse, which is one of them once a drag has started.
			if(draggedCmtBoxChanged)
			{
				for(int i = 0; i < draggedCmtBoxIndices.Count; i++)
				{
					ElementCommentBox gadgetCmtBox = draggedCommentBoxes[i];
					gadgetCmtBox.Bounds = originalCmtBoxesBounds[i];
					draggedCommentBoxes[i] = gadgetCmtBox;
					
					// update bounds in internal logical commentbox list. 
					CommentBoxes[draggedCmtBoxIndices[i]] = gadgetCmtBox;
				}
			}
			
			base.ResetToOriginalBounds();
		}
		
		public override void EndAction(bool isAborting)
		{
			// Without a drag past the threshold, the release counts as a click and toggles the box
			// under the mouse in the selection.
			if(!draggedCmtBoxChanged)
			{
				if(GraphControl.SelectedCommentBoxIndices.Contains(GraphControl.MouseOverCmtBoxIdx))
				{
					GraphControl.SelectedCommentBoxIndices.Remove(GraphControl.MouseOverCmtBoxIdx);
				}
				else
				{
					GraphControl.SelectedCommentBoxIndices.Add(GraphControl.MouseOverCmtBoxIdx);
				}
			}
			else
			{
				if(isAborting)
				{
					// An abort returns before any event is raised, even if contextResizedByMove
					// was set.
					ResetToOriginalBounds();
					return;
				}
				
				if(contextResizedByMove)
					GraphControl.RaiseElementResized(GraphControl.ContextElement);

				GraphControl.RaiseElementCommentBoxesChanged(GraphControl.ContextElement);
			}
		}
	}
}
