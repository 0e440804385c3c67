using System.Windows.Forms;
using TelmeVex;
using RENNOTIX.Tools.Base;
using RENNOTIX.Tools.G2Utility;

namespace RENNOTIX.Tools.GraphControl.ActiveStates
{
	internal class ModifyConnectionState : ConnectingStateBase
	{
		private readonly GVPinConnection draggedConnection;
		private readonly GVPin oldConnectToPin;
			
		/// <summary>
		/// The gadget is the one already shown for this connection. No new gadget is created.
		/// </summary>
		public ModifyConnectionState(GraphControl graphControl, GVObject gvObject)
			:	base(graphControl)
		{
			G2Debug.Assert(gvObject != null);
			
			this.draggedConnection = (GVPinConnection)gvObject;
			this.connectFromPin = draggedConnection.FromGVPin;
			this.oldConnectToPin = draggedConnection.ToGVPin;

			draggedPinConnectionGadget = (PinConnectionGadget)GraphControl.GetGadget(draggedConnection);
			G2Debug.Assert(draggedPinConnectionGadget != null);
		}
	
		public override void OnMouseMove(MouseEventArgs e)
		{			
			if(!connectorMoved)
			{
				if(NxCommon.Distance(DragLocation, GraphControl.MouseLocation) < 5) return;
				if(!TryEnsureConnectBeginnable(connectFromPin)) return; // readonly mode etc.

				draggedPinConnectionGadget.BeginDrag();
				
				connectorMoved = true;
			}
			
			GraphControl.UpdateHovering();

			GVPin newEndPin = GraphControl.MouseOverObject as GVPin;
			connectToPin = null;
			
			// The current end pin is always accepted, even though CanConnectTo rejects it as an
			// existing connection.
			if(CanConnectTo(newEndPin) || newEndPin == oldConnectToPin)
				connectToPin = newEndPin;
				
			UpdateCursor();		
			UpdateEndPoint();		
		}
		
		public override void EndAction(bool isAborting)
		{			
			if(!connectorMoved) return;
				
			// abort = ESC or RMB
			if(isAborting)
			{
				// EndDrag with the unchanged connection restores the gadget to its original end.
				draggedPinConnectionGadget.EndDrag(draggedConnection);
			}
			else
			{
				// if we are over any pin let's connect it to the pin under the mouse location
				if(connectToPin != null)
				{
					// connection is connected to a new pin
					if(connectToPin != oldConnectToPin)
					{
						// assigning toPin before calling EndDrag()
						// causes the gadget to connect to the new end pin
						draggedConnection.ToGVPin = connectToPin;
						
						// finish manipulation on the gadget, depending on assigned endpins
						draggedPinConnectionGadget.EndDrag(draggedConnection);

						// notify case which should do a command
						GraphControl.RaiseConnectionEndPointModified(draggedConnection, oldConnectToPin);
						
					}
					else // connection is connected to the same pin
					{
						draggedPinConnectionGadget.EndDrag(draggedConnection);
					}
				}
				else // connection got chucked out somewhere in the blue :-)
				{
					// we have to remove it because we created a temporary gadget.
					GraphControl.RemovePinConnectionInternal(draggedConnection);
					
					// notify command case
					GraphControl.RaiseConnectionDeleted(draggedConnection);

					// After the connection is removed, its gadget is disposed here. In every other
					// branch the gadget stays in place.
					DisposableUtil.DisposeAndNull(ref draggedPinConnectionGadget);
				}					
			}
		}
	}
}
