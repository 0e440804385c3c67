using System.Windows.Forms;
using System.Drawing;

namespace RENNOTIX.Tools.GraphControl.ActiveStates
{
	internal abstract class ConnectingStateBase : ActiveState
	{
		protected PinConnectionGadget draggedPinConnectionGadget;
		protected bool connectorMoved = false;
		
		protected GVPin connectFromPin;
		protected GVPin connectToPin = null;
		
		/// <summary>
		/// A pin starts a new connection; any other object is treated as an existing connection to
		/// rewire.
		/// </summary>
		public static ConnectingStateBase Create(GraphControl graphControl, GVObject gvObject)
		{
			if(gvObject is GVPin)
				return new CreateConnectionState(graphControl, gvObject);
			
			return new ModifyConnectionState(graphControl, gvObject);
		}

		public PinConnectionGadget DraggedPinConnectionGadget { get { return draggedPinConnectionGadget; } }

		protected ConnectingStateBase(GraphControl graphControl)
			:	base(graphControl)
		{
		}
	
		protected bool TryEnsureConnectBeginnable(IPin p)
		{
			return GraphControl.RaiseTryEnsureConnectionBeginnable(p);
		}
		
		/// <summary>
		/// Pins are rejected for self, differing orientation, placement rules, and a duplicate
		/// connection. The host gets the final say only after all local checks pass.
		/// </summary>
		protected bool CanConnectTo(GVPin pin)
		{
			if(pin == null) return false;
			
			// no connection to itself
			if(connectFromPin == pin) return false;
			
			// no connections between vertical and horizontal pins
			if(connectFromPin.IsHorizontal != pin.IsHorizontal)
				return false;
			
			if(pin.Element == GraphControl.ContextElement)
			{
				// connections should not be possible from a left pin to
				// the left border of the owner element
				if(pin.Placement == Placement.Left)
					return false;
			}
			else
			{
				// connections to left pins of nested elements or
				// right pins of parent element are forbidden
				// because your are looking from an toplevel element.
				// Everything that is on other elements is invisible in terms
				// of an building block.
				
				if(pin.Placement == Placement.Right || pin.Placement == Placement.Top)
					return false;
			}

			// connection exists already				
			if(GraphControl.HasPinConnection(connectFromPin, pin))
				return false;
			
			// Is my connectToPin allowed?
			return GraphControl.RaiseValidateConnectionEnd(connectFromPin, pin);		
		}		

		/// <summary>
		/// The No cursor appears only while a pin other than the start pin is hovered and was
		/// rejected as an end.
		/// </summary>
		protected void UpdateCursor()
		{
			Cursor newCursor = Cursors.Default;
			
			if(GraphControl.CurrentMouseOverPin != null &&
				GraphControl.CurrentMouseOverPin != connectFromPin && connectToPin == null)
				
					newCursor = Cursors.No;
			
			GraphControl.SetCursor(newCursor);		
		}
		
		/// <summary>
		/// Snaps to the accepted pin's anchor. Otherwise the end follows the mouse, converted to
		/// graph coordinates.
		/// </summary>
		protected void UpdateEndPoint()
		{
			if(connectToPin != null)
			{
				System.Drawing.PointF endPos =
					GraphControl.GetElementGadget(connectToPin.Element).GetToPinConnectionPosition(connectToPin);
				
				draggedPinConnectionGadget.SetEnd(endPos);
			}
			else
			{
				PointF absPos = GraphControl.ConvertViewToAbs(GraphControl.MouseLocation);
				draggedPinConnectionGadget.SetEnd(absPos);
			}
			
			GraphControl.Invalidate();
		}
	}
}
