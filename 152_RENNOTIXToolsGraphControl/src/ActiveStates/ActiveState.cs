/*
 * Base class for mouse-driven interaction states on a GraphControl. The constructor records the
 * current mouse location as the drag origin. Subclasses react through OnMouseMove and EndAction.
 * GetDragDelta turns the mouse offset from that origin into view-scale-independent units.
 */
using System.Windows.Forms;
using System.Drawing;
using RENNOTIX.Tools.G2Utility;
using TelmeVex;

namespace RENNOTIX.Tools.GraphControl.ActiveStates
{
	internal abstract class ActiveState : DisposableUtil.ManagedStrictDisposable, IActiveState
	{
		private GraphControl graphControl = null;
		private System.Drawing.Point dragLocation = Point.Empty;
		
		protected ActiveState(GraphControl graphControl)
		{
			this.graphControl = graphControl;
		
			// This is captured only once, so a state must be created at the point where the drag
			// starts, and every later delta is measured from it.
			dragLocation = graphControl.MouseLocation;
		}
		
		protected override void DisposeManagedResources()
		{
			graphControl = null;
		}
				
		protected SizeF GetDragDelta()
		{
			SizeF delta = (SizeF)NxCommon.PointDiffS(graphControl.MouseLocation, dragLocation);
        	// Dividing by ViewScale removes the zoom. At ViewScale 2, a 7 pixel move gives 3.5,
        	// which Size.Ceiling rounds up to 4; -3.5 would round to -3.
        	delta.Width /= (float)graphControl.ViewScale;
			delta.Height /= (float)graphControl.ViewScale;
			
			return (SizeF)Size.Ceiling(delta);
		}
		
		protected GraphControl GraphControl { get { return graphControl; } }
		
		protected Point DragLocation { get { return dragLocation; } }
		
		public abstract void OnMouseMove(MouseEventArgs e);
		public abstract void EndAction(bool isAborting);
	}
}
