using System;
using System.Drawing;
using System.Windows.Forms;
using RENNOTIX.Tools.G2Utility;

namespace RENNOTIX.Tools.GraphControl
{
	/// <summary>
	/// Represents a gadget inside the GraphControl.
	/// </summary>
	internal interface IGraphGadget
	{
		/// <summary>
		/// Test whether a given point hits the object.
		/// </summary>
		HitTestResult HitTest(PointF pos);
	}

	/// <summary>
	/// Represents a top-level gadget inside the GraphControl.
	/// </summary>
	internal interface ITopLevelGraphGadget : IGraphGadget, IDisposable
	{
		/// <summary>
		/// Calculate the bounds.
		/// </summary>
		void CalculateBounds(Graphics g);

		/// <summary>
		/// Paint the underlay first.
		/// </summary>
		void PaintUnderlay(Graphics g);

		/// <summary>
		/// Middle paint.
		/// </summary>
		void Paint(Graphics g);

		/// <summary>
		/// Returns the respective IndexedObject.
		/// </summary>
		GVTopLevelObject GVTopLevelObject { get; }

		/// <summary>
		/// Returns the visible bounds.
		/// </summary>
		/// <remarks>This is the single most important rectangle that cullings rely on.
		/// Its size MUST be bigger or equal to the size in FrameBounds.
		/// All painting code will rely on this for optimization, so make sure it is always visible.
		/// </remarks>
		RectangleF VisibleBounds { get; }

		/// <summary>
		/// Returns the clip bounds.
		/// </summary>
		/// <remarks>This is the actual bounds of the object inside the visible bounds and are always either within the bounds or equal.
		/// It also describes the (regular) maximum frame bounds of the object.</remarks>
		RectangleF FrameBounds { get; }
		
		/// <summary>
		/// Returns the hit test bounds.
		/// </summary>
		/// <remarks>Click actions reside within this bounds. 
		/// This is the single most important rectangle for mouse interaction with objects.
		/// Its size should always be greater than FrameBounds and VisibleBounds as the mouse hitboxes should 
		/// easilly be clickable as well by not having to stick on the self-explanatory strings and circles 
		/// (which could be too thin/small to interact).
		/// The Hitbox doubles as the regular interaction bounds rectangle.
		/// </remarks>
		RectangleF HitTestBounds { get; }

		/// <summary>
		/// Gets the stacking index of the gadget. It has only a getter, so only the implementing
		/// gadget sets the value; nothing can change it through this interface.
		/// </summary>
		int ZIndex { get; }
	}
}
