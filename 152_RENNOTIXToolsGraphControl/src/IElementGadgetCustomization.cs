using System;
using System.Drawing;

namespace RENNOTIX.Tools.GraphControl
{
	/// <summary>
	/// Customization of an element gadget.
	/// </summary>
	public interface IElementGadgetCustomization : IDisposable
	{
		/// <summary>
		/// Modifies the visible bounds when the element is expanded. 
		/// </summary>
		/// <remarks>Customize this function to display elements outside of the normal drawn frame bounds.</remarks>
		RectangleF ExpandVisibleBounds(RectangleF visibleBounds);

		/// <summary>
		/// Draw a underlay with custom paint code. 
		/// </summary>
		/// <remarks>
		/// <para>Customize this function to display custom graphics not relying on the normal header drawn and pin system. 
		/// This function is called before the normal element header and pin paint code.</para>
		/// </remarks>
		void DrawCustomUnderlay(Graphics g);

		/// <summary>
		/// Draw the element face paint code.
		/// </summary>
		/// <remarks>
		/// <para>Customize this function to display custom graphics not relying on the normal header drawn and pin system. 
		/// With this method, some of the normal base drawing features would be redundant but still allowed to use. 
		/// This function is called after the normal element header and pin paint code, and should be coded with that in mind.</para>
		/// </remarks>
		void DrawCustomElementFace(Graphics g);

		/// <summary>
		/// Acquires tooltips when hovered over an element.
		/// </summary>
		/// <param name="tooltip">The tooltip.</param>
		/// <param name="mouseAbsPos">The mouse position.</param>
		/// <returns>Whether the method handled the tooltip request.</returns>
		bool RequestTooltip(out string tooltip, PointF mouseAbsPos);
		
		/// <summary>
		/// Acquires a double gets clicked on the element.
		/// </summary>
		/// <param name="mouseAbsPos">Mouse Position.</param>
		/// <returns>Whether the method handled the event.</returns>
		bool LeftMouseDoubleClickedHandler(PointF mouseAbsPos);

		/// <summary>
		/// Gets whether to show pins.
		/// </summary>
		bool ShowPins { get; }

		/// <summary>
		/// Gets the custom color of the element's header background.
		/// </summary>
        Nullable<Color> HeaderBackgroundColor { get; }

		/// <summary>
		/// Gets whether to show the type text after the header name.
		/// </summary>
		bool ShowTypeInNameHeader { get; }

		/// <summary>
		/// Gets the custom brush to back elements.
		/// </summary>
		SolidBrush ElementBackBrush { get; }

		/// <summary>
		/// Gets the custom brush to back selected elements.
		/// </summary>
		SolidBrush SelectedElementBackBrush { get; }

		/// <summary>
		/// Gets the custom brush to back frozen elements.
		/// </summary>
		SolidBrush FrozenElementBackBrush { get; }

		/// <summary>
		/// Gets the custom pen to use to frame elements.
		/// </summary>
		Pen ElementFramePen { get; }

		/// <summary>
		/// Gets the custom pen to frame selected elements.
		/// </summary>
		Pen SelectedElementFramePen { get; }

		/// <summary>
		/// Gets the custom pen to frame frozen elements.
		/// </summary>
		Pen FrozenElementFramePen { get; }

		/// <summary>
		/// Gets the custom text (string) to write out in the element background.
		/// </summary>
		String BackgroundText { get; }

		/// <summary>
		/// Gets the font of the text written out in the element background.
		/// </summary>
		Font BackgroundTextFont { get; }

		/// <summary>
		/// Gets the brush of the text written out in the element background.
		/// </summary>
		Brush BackgroundTextBrush { get; }

		/// <summary>
		/// Gets the preferred minimum body size.
		/// </summary>
		Size MinBodySize { get; }

		/// <summary>
		/// Gets the context menu for the element.
		/// </summary>
		System.Windows.Forms.ContextMenuStrip ContextMenu { get; }
	}
}
