/*
 * Rubber-band selection. On each move the rectangle between the drag origin and the mouse is
 * rebuilt in unscaled coordinates. Without Control, every non-frozen child element gadget is
 * selected if it intersects the rectangle and deselected if not. With Control, the context
 * element's comment boxes are handled the same way by index. HandleSelectionChanged runs only when
 * something changed, and EndAction clears the rectangle.
 */
using System;
using System.Windows.Forms;
using System.Drawing;
using System.Linq;
using RENNOTIX.Tools.G2Utility;

namespace RENNOTIX.Tools.GraphControl.ActiveStates
{
	internal sealed class SelectingState : ActiveState
	{
		private RectangleF selectionRange = RectangleF.Empty;

		public SelectingState(GraphControl graphControl)
			:	base(graphControl)
		{
		}

		public override void OnMouseMove(MouseEventArgs e)
		{	
			GraphControl.HideTooltip();
			
			PointF absMousePos = GraphControl.ConvertViewToAbs(GraphControl.MouseLocation);
			PointF absDragPos = GraphControl.ConvertViewToAbs(DragLocation);
			
			selectionRange = new RectangleF();
			
			// The rectangle is normalised so width and height are never negative. Drag X 200 with
			// mouse X 150 gives X 150 and width 50.
			if(absMousePos.X < absDragPos.X)
			{
				selectionRange.X = absMousePos.X;
				selectionRange.Width = absDragPos.X - absMousePos.X;
			}
			else
			{
				selectionRange.X = absDragPos.X;
				selectionRange.Width = absMousePos.X - absDragPos.X;
			}			

			if(absMousePos.Y < absDragPos.Y)
			{
				selectionRange.Y = absMousePos.Y;
				selectionRange.Height = absDragPos.Y - absMousePos.Y;
			}
			else
			{
				selectionRange.Y = absDragPos.Y;
				selectionRange.Height = absMousePos.Y - absDragPos.Y;
			}
			
			
			bool changed = false;
			
			// select within elements
			if((Control.ModifierKeys & Keys.Control) == 0)
			{
				// The context element's own gadget is excluded, so only its children can be
				// selected; the loop runs over a ToList copy.
				foreach(ElementGadget c in GraphControl.Gadgets.OfType<ElementGadget>().Except(GraphControl.ContextElementGadget.SingleValue()).ToList())
				{
					// if element is frozen don't select it
					if(c.Element.IsFrozen) continue;
					
					RectangleF childBounds = c.FrameBounds;
				
					// Touching the rectangle is enough: a child only partly inside it is selected.
					if(childBounds.IntersectsWith(selectionRange))
					{
						if(!GraphControl.SelectedElements.Contains(c.Element))
						{
							GraphControl.SelectElement(c.Element, true, false);
							changed = true;
						}
					}
					else
					{
						if(GraphControl.SelectedElements.Contains(c.Element))
						{
							GraphControl.DeselectElement(c.Element);
							
							changed = true;
						}
					}
				}
			}
			else // select comment boxes  
			{
				// idx follows the position in CommentBoxes, because comment-box selection is
				// stored as indices.
				int idx = 0;
				foreach(ElementCommentBox b in GraphControl.ContextElement.CommentBoxes)
				{
					if(b.Bounds.IntersectsWith(selectionRange))
					{
						if(!GraphControl.SelectedCommentBoxIndices.Contains(idx))
						{
							GraphControl.SelectedCommentBoxIndices.Add(idx);
							changed = true;
						}
					}
					else
					{
						if(GraphControl.SelectedCommentBoxIndices.Contains(idx))
						{
							GraphControl.SelectedCommentBoxIndices.Remove(idx);
							changed = true;
						}
					}
					idx++;
				}
			}
			
			if(changed)
				GraphControl.HandleSelectionChanged();
							
			GraphControl.Invalidate();			
		}

		public override void EndAction(bool isAborting)
		{
			selectionRange = RectangleF.Empty;
		}
		
		/// <summary>
		/// This is empty before the first move and after EndAction.
		/// </summary>
		public RectangleF SelectionRange { get { return selectionRange; } }
	}
}
