using System;
using System.Windows.Forms;
using System.Drawing;
using System.Collections.Generic;
using System.Collections;
using System.Linq;

namespace RENNOTIX.Tools.GraphControl.ActiveStates
{
	internal sealed class MovingElementsState : ActiveState
	{
		// this state is used to hold the active states when the elements are moving around
		private List<PointF> originalElementPositions;
		private List<GVElement> draggedElements;

		private bool elementsMoved = false;
		private bool contextResizedByMove = false;

		public MovingElementsState(GraphControl graphControl)
			: base(graphControl)
		{
			// Positions are snapshotted at mouse-down, so their order matches draggedElements.
			this.draggedElements = new List<GVElement>(graphControl.SelectedElements.Cast<GVElement>());			
			this.originalElementPositions = new List<PointF>(draggedElements.Count);
			
			// build list of all dragged elements with their original positions
			foreach(GVElement child in draggedElements)
				originalElementPositions.Add(child.LocalPositionF);
			
			this.elementsMoved = false;
			this.contextResizedByMove = false;
		}
		
		// mouse movements while a drag state is active
		public override void OnMouseMove(MouseEventArgs e)
		{
			SizeF delta = GetDragDelta();

			// dragged significantly
			if(elementsMoved || !delta.IsEmpty)
			{
				if(draggedElements != null)
				{
					GraphControl.HideTooltip();

					if(!elementsMoved)
					{
						// ask if any element is read-only or so and abort
				   		if(!this.CanModifyElements(new GVElement[] { (GVElement)GraphControl.ContextElement }.Concat(draggedElements)))
						   	return;
						
						elementsMoved = true;
						GraphControl.SetCursor(Cursors.SizeAll);
					}
					
					GraphControl.BeginUpdate();
					List<ElementGadget> children = new List<ElementGadget>(draggedElements.Count);
					
					for(int i = 0; i < draggedElements.Count; i++)
					{
						PointF movePos = originalElementPositions[i] + delta;
						
						// only move child if element position has changed
						if(movePos != draggedElements[i].LocalPosition)
						{
							ElementGadget childGadget = GraphControl.GetElementGadget(draggedElements[i]);
							
							if(childGadget != null)
							{
								childGadget.MoveTo(movePos);
								children.Add(childGadget);
							}
						}
					}
					
					if(GraphControl.ContextElementGadget != null &&
						GraphControl.ContextElementGadget.NotifyChildrenMoved(children))
							contextResizedByMove = true;
					
					GraphControl.EndUpdate();
					GraphControl.Invalidate(); // update gadgetbounds etc.
				}
			}
		}

		public override void EndAction(bool isAborting)
		{
			if(isAborting)
			{
				ResetToOriginalPositions();
			}
			else
			{
				// notify only if the elements were dragged at least once
				if(elementsMoved)
					GraphControl.RaiseElementsMoved(draggedElements);
				
				if(contextResizedByMove)
					GraphControl.RaiseElementResized(GraphControl.ContextElement);
				
				// After a commit the lists are cleared. Only the abort path still needs them.
				draggedElements = null;
				originalElementPositions = null;
			}
		}
		
		#region Methods
		private bool CanModifyElements(IEnumerable<GVElement> elements)
		{
			return GraphControl.RaiseTryEnsureElementsModifiable(elements);
		}
		
		// logically modifies the elements to there original positions.
		private void ResetToOriginalPositions()
		{
			// Positions are reset on the model only. Gadgets are not moved here.
			for(int i = 0; i < draggedElements.Count; i++)
				draggedElements[i].LocalPosition = originalElementPositions[i];
		}
		#endregion
	}
}
