using System.Windows.Forms;
using System.Drawing;
using TelmeVex;


namespace RENNOTIX.Tools.GraphControl.ActiveStates
{
	internal sealed class ResizingContextElementState : ActiveState
	{
		private bool resized = false;
		private RectangleF originalBounds;
		private bool canResizeRight;
		private bool canResizeBottom;
		private bool canResizeLeft;
		private bool canResizeTop;

		public ResizingContextElementState(GraphControl graphControl)
			:	base(graphControl)
		{
			graphControl.HideTooltip();
			
			originalBounds = graphControl.ContextElementGadget.FrameBounds;
			resized = false;
			
			PointF absMousePos = GraphControl.ConvertViewToAbs(GraphControl.MouseLocation);
			
			// Which edges move is fixed by the mouse-down position. Example: near the right and
			// bottom edges, both the width and the height follow the mouse.
			canResizeRight = graphControl.ContextElementGadget.IsNearRightFrameEdge(absMousePos);
			canResizeLeft = graphControl.ContextElementGadget.IsNearLeftFrameEdge(absMousePos);
			canResizeBottom = graphControl.ContextElementGadget.IsNearBottomFrameEdge(absMousePos);
			canResizeTop = graphControl.ContextElementGadget.IsNearTopFrameEdge(absMousePos);
			
			GraphControl.SetResizeCursor(canResizeRight, canResizeBottom, canResizeLeft, canResizeTop);		
		}
		
		public override void OnMouseMove(MouseEventArgs e)
		{
			SizeF delta = GetDragDelta();

			// A delta on an axis with no grabbed edge is dropped, so the drag does not start
			// there.
			if(!canResizeRight && !canResizeLeft)
				delta.Width = 0;

			if(!canResizeBottom && !canResizeTop)
				delta.Height = 0;

			// resized?
			if(resized || !delta.IsEmpty)
			{
				// ResizableGVElement? -> abort if resizing is forbidden
				if(!resized)
				{
					if(!GraphControl.RaiseTryEnsureElementModifiable(GraphControl.ContextElement))
						return; 
					
					resized = true;
				}

				// convert child bounds to local pos ...
				RectangleF childBounds = GraphControl.ContextElementGadget.ChildBounds;
				
				// original (frame) bounds are always given in local size from the beginning.
				// the BoundingBox delta and calculation of new origin should be done there
				// only. The difference is that we have always to increment local bounds
				// and move the orign in another way than when the left or topp borders
				// of a gadget are dragged.
				// Size may be increased as usual as the origin moves along also, 
				// while a left or upper border of the frame is pulled.
				RectangleF newBounds = originalBounds;
				
				// Dragging a left or top edge outward gives a negative delta, so its sign is
				// flipped to grow the size while the origin shifts by the delta.
				SizeF sizeDelta = new SizeF()
				{
					Width = canResizeLeft ? -delta.Width : delta.Width,
					Height = canResizeTop ? -delta.Height : delta.Height
				};
				
				newBounds.Size += sizeDelta;
				
				// is origin also moving?
				if(canResizeLeft || canResizeTop)
				{
					newBounds.Location += new SizeF(canResizeLeft ? delta.Width : 0, canResizeTop ? delta.Height : 0);
					
					// The union with the children's bounds keeps the frame from shrinking over any
					// child.
					newBounds = RectangleF.Union(newBounds, childBounds);
					
					GraphControl.ContextElementGadget.MoveExpandedOrigin(newBounds);
				}
				else
				{
					//use union to avoid that the childrens get cut off
					newBounds = RectangleF.Union(newBounds, childBounds); 
					
					// resize only
					GraphControl.ContextElementGadget.Resize(newBounds.Size);
				}
			}
			
			GraphControl.SetResizeCursor(canResizeRight, canResizeBottom, canResizeLeft, canResizeTop);
		}

		public override void EndAction(bool isAborting)
		{
			if(!resized) return;
			
			if(isAborting)
			{
				ResetAction();
				return;
			}
			
			// Modifiability is checked again on release. If it is refused, the frame reverts.
			if(GraphControl.RaiseTryEnsureElementModifiable(GraphControl.ContextElement))
			{
				GraphControl.RaiseElementResized(GraphControl.ContextElement);
				GraphControl.RaiseElementExpandedOriginChanged(GraphControl.ContextElement);
			}
			else
			{
				ResetAction();
			}
		}

		/// <summary>
		/// Restores through the same call that was used during the drag, origin move or plain
		/// resize.
		/// </summary>
		private void ResetAction()
		{
				if(canResizeLeft || canResizeTop)
					GraphControl.ContextElementGadget.MoveExpandedOrigin(originalBounds);
				else
					GraphControl.ContextElementGadget.Resize(originalBounds.Size);
		}
	}
}
