/*
 * Scrolls the view by dragging. TopLeftViewPos is set to its starting value minus the drag delta,
 * so the content follows the mouse. Client-area change notifications are held back until
 * EndAction.
 */
using System.Windows.Forms;
using System.Drawing;

namespace RENNOTIX.Tools.GraphControl.ActiveStates
{
	internal sealed class PanningState : ActiveState
	{
		private readonly PointF originalTopLeftPos;

		public PanningState(GraphControl graphControl)
			:	base(graphControl)
		{
			this.originalTopLeftPos = GraphControl.TopLeftViewPos;
			GraphControl.SetCursor(Cursors.NoMove2D);
			GraphControl.SuppressClientAreaChanged = true;
		}
		
		public override void OnMouseMove(MouseEventArgs e)
		{
			GraphControl.HideTooltip();
			GraphControl.TopLeftViewPos = originalTopLeftPos - GetDragDelta();
		}

		public override void EndAction(bool isAborting)
		{
			GraphControl.SuppressClientAreaChanged = false;

			// ClientAreaChanged is raised once at the end, and only if the view really moved.
			if(GraphControl.TopLeftViewPos != originalTopLeftPos)
				GraphControl.RaiseClientAreaChanged();
		}
	}
}
