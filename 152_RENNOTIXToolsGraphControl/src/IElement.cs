using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;
using RENNOTIX.Tools.G2Utility;

namespace RENNOTIX.Tools.GraphControl
{
	/// <summary>
	/// Represents an element to be shown in the graph control.
	/// </summary>
	public interface IElement
	{
		/// <summary>
		/// Gets the parent element.
		/// </summary>
		IElement ParentElement { get; }

		/// <summary>
		/// Gets the children elements.
		/// </summary>
		/// <remarks>
		/// <para>
		/// The collection is guaranteed to be filled in such an order that painting an ordered foreach through the collection will ensure that partly inclusive elements are always 
		/// painted behind all subelements of it, allowing absolute correctness of paint ordering.
		/// </para>
		/// </remarks>
		IEnumerable<IElement> Children { get; }
		
		/// <summary>
		/// Retrieves connections going to elements outside of this connection as seen from the connection's from element.
		/// </summary>
		IEnumerable<IPinConnection> ExternalConnections { get; }

		/// <summary>
		/// Retrieves pin connections going to pins owned by elements within this element. The bends will be forwarded to the from pin's pin bend cache.
		/// </summary>
		IEnumerable<IPinConnection> InternalPinConnections { get; }

 		/// <summary>
		/// Retrieves pin connections going to pins owned by multiple different child elements in this element. The bends will **NOT** be forwarded to the from pin's pin bend cache.
		/// </summary>
		IEnumerable<IConnection> ConnectionsInside { get; }

		/// <summary>
		/// Gets or sets whether the element should be painted in a semi transparent mode. 
		/// </summary>
		/// <remarks>
		/// 	<para>
		/// If set to true, the element tree to which this element belongs to will be drawn semi-transparent.
		/// </para>
		/// 	<para>
		/// If the active element is within a tree that has this property set to true, the tree will automatically be in non semi-transparent mode.
		/// </para>
		/// </remarks>
		bool IsSemiTransparent { get; set; }

		/// <summary>
		/// Gets or sets whether the element gets highlighted. 
		/// </summary>
		bool IsHighlighted { get; set; }
		
		/// <summary>
		/// Gets or sets the state value.
		/// </summary>
		string StateValue { get; set; }

		/// <summary>
		/// Gets or sets whether to show the state value at the bottom of the element header.
		/// </summary>
		bool DisplayState { get; set; }

		/// <summary>
		/// Attaches an error icon to the element.
		/// </summary>
		/// <remarks>When present, the error icon will be painted absolutely positioned in the right hand corner directly over the element.</remarks>
        Image ErrorIcon { get; set; }

		/// <summary>
		/// Freezes the element, allowing updates to be performed without the drawing module intervening.
		/// If the IsFrozen property of IElementGadgetCustomization returns true, this property is ignored.
		/// </summary>
		bool IsFrozen { get; set; }
		
		/// <summary>
		/// Gets or sets whether the element is readonly. Readonly is not exposed via the GUI, example is Support Concepts on buildin types. With this property we can test and skip showing a readonly dialog, also menu support is needed later.
		/// </summary>
		bool IsReadOnly { get; set; }

		/// <summary>
		/// Gets or sets whether the element is expandable.
		/// </summary>
		bool IsExpandable { get; set; }

		/// <summary>
		/// Gets or sets whether the element will be drawn with a border even when it is expanded. 
		/// </summary>
		/// <remarks>Expanding an element will only show the header without any border of the element.</remarks>
		bool ShowBorderWhenExpanded { get; set; }

		/// <summary>
		/// Gets or sets whether the element is expanded.
		/// </summary>
		bool IsExpanded { get; set; }

		/// <summary>
		/// Gets the measured size of the element's frame.
		/// </summary>
        SizeD Size { get; }

		/// <summary>
		/// Gets or sets the expanded size of the element, weither it is expanded or not.
		/// </summary>
        SizeD ExpandedSize { get; set; }

		/// <summary>
		/// Gets or sets the expanded origin of the element, weither it is collapsed or not.
		/// It specify the upper left corner of the expanded element, regularly used by the
		/// IElementGadgetCustomization interface.
		/// </summary>
        PointD ExpandedOrigin { get; set; }

		/// <summary>
		/// Gets or sets the minimum size of the element if it has expanded.
		/// </summary>
        SizeD MinimumExpandedSize { get; set; }

		/// <summary>
		/// Gets or sets the header text.
		/// </summary>
		string Header { get; set; }

		/// <summary>
		/// Gets or sets the type string that appears after the header.
		/// </summary>
		string EntityTypeHeader { get; set; }

		/// <summary>
		/// Gets or sets the header color.
		/// </summary>
		Color HeaderColor { get; set; }

		/// <summary>
		/// Gets or sets the header **text** color.
		/// </summary>
		Color HeaderTextColor { get; set; }

		/// <summary>
		/// Gets or sets the background color.
		/// </summary>
		Color BackgroundColor { get; set; }

		/// <summary>
		/// Gets or sets the frame color.
		/// </summary>
		Color FrameColor { get; set; }

		/// <summary>
		/// Sets the icon image of the element.
		/// </summary>
        Image Icon { get; set; }

		/// <summary>
		/// Gets or sets the comment. The comment will be displayed as a tooltip in the element header.
		/// </summary>
		string Comment { get; set; }

		/// <summary>
		/// Gets or sets the position relative to the parent element.
		/// </summary>
		PointD LocalPosition { get; set; }

		/// <summary>
		/// Gets or sets the tag of the element.
		/// </summary>
		object Tag { get; set; }

		/// <summary>
		/// Gets or sets the customization of the element.
		/// </summary>
		IElementGadgetCustomization ElementGadgetCustomization { get; set; }

        #region Pin Functions

		/// <summary>
		/// Creates a new pin.
		/// </summary>
		/// <param name="pinDescription">The pin description to use.</param>
		/// <returns>The new element.</returns>
		IPin CreatePin(PinDescription pinDescription);

		/// <summary>
		/// Returns a new pin.
		/// </summary>
		/// <param name="placement">The placement of the pin.</param>
		/// <param name="caption">The caption of the pin.</param>
		/// <returns>The new element.</returns>
		IPin CreatePin(Placement placement, string caption);

		/// <summary>
		/// Removes a pin.
		/// </summary>
		/// <param name="pin">The pin to remove.</param>
		void RemovePin(IPin pin);

		/// <summary>
		/// Removes all pins.
		/// </summary>
		void RemoveAllPins();

		/// <summary>
		/// Returns a pin from its (display) name.
		/// </summary>
		/// <param name="pinDescription">The pin description to find.</param>
		/// <returns>The pin with the specified (display) name or null.</returns>
		/// <remarks>
		/// Note that (display) names are matched case insensitively.
		/// </remarks>
		IPin GetPinFromDisplayName(PinDescription pinDescription);

		/// <summary>
		/// Returns a pin from its (display) name.
		/// </summary>
		/// <param name="placement">The pin's placement.</param>
		/// <param name="caption">The caption of the pin.</param>
		/// <returns>The pin with the specified (display) name or null.</returns>
		/// <remarks>
		/// Note that (display) names are matched case insensitively.
		/// </remarks>
		IPin GetPinFromDisplayName(Placement placement, string caption);
 
		/// <summary>
		/// Returns a pin from its name.
		/// </summary>
		/// <param name="pinDescription">The pin description to find.</param>
		/// <returns>The pin with the specified name or null.</returns>
		IPin GetPinFromName(PinDescription pinDescription);

		/// <summary>
		/// Returns a pin from its name.
		/// </summary>
		/// <param name="placement">The pin's placement.</param>
		/// <param name="name">The name of the pin.</param>
		/// <returns>The pin with the specified name or null.</returns>
		IPin GetPinFromName(Placement placement, string name);

		/// <summary>
		/// Returns an enumeration of pins with a specific placement.
		/// </summary>
		/// <param name="placement">The pin placement to enumerate for.</param>
		/// <returns>An enumeration of pins with the specified placement.</returns>
		IEnumerable<IPin> GetPins(Placement placement);

		#endregion

		/// <summary>
		/// Converts an absolute position to a local position
		/// </summary>
		/// <remarks><para>Absolute positions are graph positions independent of any parent element.
		/// Local positions are relative to the parent element.</para><para>Use this function to prepare values
		/// for MoveElement.</para></remarks>
		PointD ConvertAbsoluteToLocalPosition(PointD point);

		/// <summary>
		/// Adds a comment box to the element.
		/// </summary>
		/// <param name="cmtbox">The comment box to add.</param>
		void AddCommentBox(ElementCommentBox cmtbox);

		/// <summary>
		/// Removes a comment box from the element.
		/// </summary>
		/// <param name="index">The comment box's index.</param>
		void RemoveCommentBox(int index);

		/// <summary>
		/// Removes all comment boxes from the element.
		/// </summary>
		void RemoveAllCommentBoxes();

		/// <summary>
		/// Gets an enumeration of comment boxes.
		/// </summary>
		IEnumerable<ElementCommentBox> CommentBoxes { get; }
	}
}
