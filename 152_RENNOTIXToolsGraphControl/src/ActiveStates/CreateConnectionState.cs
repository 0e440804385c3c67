/*
 * Drags out a new connection from a pin. Once the mouse has moved at least 5 pixels and the
 * control allows it, a PinConnectionGadget is created at the start pin. Its end then follows the
 * mouse or snaps to a pin that passes CanConnectTo. Releasing normally over such a pin creates the
 * connection and raises ConnectionCreated.
 */
using System.Windows.Forms;
using System.Drawing;
using RENNOTIX.Tools.G2Utility;
using TelmeVex;
using RENNOTIX.Tools.Base;

namespace RENNOTIX.Tools.GraphControl.ActiveStates
{
	internal class CreateConnectionState : ConnectingStateBase
	{
		public CreateConnectionState(GraphControl graphControl, GVObject gvObject)
			:	base(graphControl)
		{
			this.connectFromPin = (GVPin)gvObject;
		}
	
		

		public override void OnMouseMove(MouseEventArgs e)
		{			
			if(!connectorMoved)
			{
				// The 5 pixel threshold keeps a plain click from starting a connection; until it
				// is passed no gadget exists and EndAction returns at once.
				if(NxCommon.Distance(DragLocation, GraphControl.MouseLocation) < 5) return;
				if(!TryEnsureConnectBeginnable(connectFromPin)) return; // readonly mode etc.
				
				CreateGadget();
				connectorMoved = true;
			}
			
			GraphControl.UpdateHovering();
			
			GVPin newEndPin = GraphControl.MouseOverObject as GVPin;
			// A pin that fails CanConnectTo is treated as no pin, so the end keeps following the
			// mouse.
			connectToPin = CanConnectTo(newEndPin) ? newEndPin : null;
				
			UpdateCursor();		
			UpdateEndPoint();
		}
		
		public override void EndAction(bool isAborting)
		{
			if(!connectorMoved) return;
			
			if(!isAborting)
			{
				if(connectToPin != null)
				{
					IPinConnection pinConnection = GraphControl.CreatePinConnection(connectFromPin, connectToPin);
					GraphControl.RaiseConnectionCreated(pinConnection);
				}
			}
					
			// The temporary gadget is disposed however the drag ends: aborted, dropped over no
			// pin, or after the connection was created.
			DisposableUtil.DisposeAndNull(ref draggedPinConnectionGadget);
		}
		
		private void CreateGadget()
		{
			PointF absPos = GraphControl.ConvertViewToAbs(GraphControl.MouseLocation);
			draggedPinConnectionGadget = new PinConnectionGadget(GraphControl, connectFromPin, absPos);
			
			// Bounds are calculated once, with a temporary Graphics that the using block disposes.
			using(Graphics g = GraphControl.CreateGraphics())
				draggedPinConnectionGadget.CalculateBounds(g);
		}
	}
}
