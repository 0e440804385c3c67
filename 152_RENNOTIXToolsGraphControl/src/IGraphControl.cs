using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;
using RENNOTIX.Tools.G2Utility;

namespace RENNOTIX.Tools.GraphControl
{
	/// <summary>
	/// This interface defines the top level graph control.
	/// </summary>
	public interface IGraphControl
	{
		/// <summary>
		/// Gets all pin connections.
		/// </summary>
		IEnumerable<IPinConnection> Connections { get; }

		#region Events

		/// <summary>
		/// Occurs when the graph selection changes.
		/// </summary>
		event EventHandler SelectionChanged;

		/// <summary>
		/// Occurs when elements were moved by the user.
		/// </summary>
		event ElementsDelegate ElementsMoved;

		/// <summary>
		/// Occurs when an element was resized by the user.
		/// </summary>
		event ElementDelegate ElementResized;

		/// <summary>
		/// Occurs when an element's expanded origin was modified.
		/// </summary>
		event ElementDelegate ElementExpandedOriginChanged;

		/// <summary>
		/// Occurs when a connection was created by the user.
		/// </summary>
		event ConnectionDelegate ConnectionCreated;
		
		/// <summary>
		/// Occurs when a connection of the user was deleted.
		/// </summary>
 		event ConnectionDelegate ConnectionDeleted;

		/// <summary>
		/// Occurs when a connection end point was set by the end user.
		/// </summary>
		event ConnectionEndPointModifiedDelegate ConnectionEndPointModified;

		/// <summary>
		/// Occurs when the textual comment of an element was changed.
		/// </summary>
		event ElementDelegate ElementCommentChanged;

		/// <summary>
		/// Occurs when the comment boxes of an element have changed.
		/// </summary>
		event ElementDelegate ElementCommentBoxesChanged;

		/// <summary>
		/// Requests validation of an element name.
		/// </summary>
		event ElementNameValidator CheckElementName;

		/// <summary>
		/// Occurs when an element has been renamed.
		/// </summary>
		event ElementRenameHandler ElementRenamed;

		/// <summary>
		/// Validates an element's modification.
		/// </summary>
		event ElementValidationDelegate ElementRenaming;

		/// <summary>
		/// Occurs when a context menu needs an extension.
		/// </summary>
		event ContextMenuExtendDelegate ExtendCommentBoxContextMenu;

		/// <summary>
		/// Gets or sets the delegate to use for validating connection begin points.
		/// </summary>
		PinValidationDelegate ValidateConnectionBegin { set; get; }
		
		/// <summary>
		/// Occurs when a connection is ended. At this point the connection hasn't been accepted yet.
		/// </summary>
		event ConnectionPinsValidationDelegate ValidateConnectionEnd;

		/// <summary>
		/// Gets or sets the delegate to use for validating the modification of elements.
		/// </summary>
		ElementValidationDelegate ValidateElementModification { set; get; }

		/// <summary>
		/// Occurs when a connection's modification needs validation.
		/// </summary>
		event ConnectionValidationDelegate ValidateConnectionModification;

		/// <summary>
		/// Requests a tool tip.
		/// </summary>
		event ToolTipAquisitionDelegate ToolTipRequested;

		/// <summary>
		/// Occurs when an element is hovered with a drag object.
		/// </summary>
		event ElementDragOverDelegate ElementDragOver;

		/// <summary>
		/// Occurs when an element is dropped with a drag object.
		/// </summary>
		event ElementDropDelegate ElementDrop;

		/// <summary>
		/// Occurs when a pin is hovered with a drag object.
		/// </summary>
		event PinDragOverDelegate PinDragOver;
		
		/// <summary>
		/// Occurs when a pin is dropped with a drag object.
		/// </summary>
		event PinDropDelegate PinDrop;

		/// <summary>
		/// Occurs when the user double clicks an element.
		/// </summary>
		event GraphObjectDelegate LeftMouseDoubleClicked;

		/// <summary>
		/// Occurs when the user right clicks.
		/// </summary>
		event GenericDelegates.VoidFunc RightMouseClicked;

		/// <summary>
		/// Occurs when the user presses a key on the canvas.
		/// </summary>
		event KeyDelegate KeyDownEvent;

		/// <summary>
		/// Occurs when the status changes, informs the main window about cursor and user.
		/// </summary>
		event GraphCommandEvent UserModificationStarted;

		/// <summary>
		/// Occurs when the status changes, informs the main window about normal cursor and no user.
		/// </summary>
		event GenericDelegates.VoidFunc UserModificationEnded;

		/// <summary>
		/// Occurs when this fires, informs the main window about that an Viewobject has been Alt+Left clicked on.
		/// </summary>
		event AltSelectedHandler AltSelected;

		#endregion

		/// <summary>
		/// Notifies the element control that the provided elements were moved.
		/// </summary>
		/// <param name="movedElements">The elements that were moved.</param>
		void NotifyChildrenMoved(IEnumerable<IElement> movedElements);

		/// <summary>
		/// Prevents automatic invalidation.
		/// </summary>
		/// <remarks>Call <see cref="NotifyChildrenMoved"/> to keep the connections in these
		/// elements synchronized.</remarks>
		void BeginUpdate();

		/// <summary>
		/// Restores automatic invalidation.
		/// </summary>
		void EndUpdate();

		/// <summary>
		/// Gets or sets the element associated with last context menu request.
		/// </summary>
		/// <remarks>
		/// Functions can always query the element that was focused when the context menu requests came up.
		/// </remarks>
		IElement ContextElement { get; set; }

		/// <summary>
		/// Gets the absolute position of the top left of the graph control.
		/// </summary>
		PointF TopLeftViewPos { get; }

		/// <summary>
		/// Gets the zoom factor used to display the contents of the graph control.
		/// </summary>
		float ViewScale { get; }

		/// <summary>
		/// Sets the top left absolute position and zoom factor used to display the 
		/// contents of the graph control.
		/// </summary>
		/// <param name="topLeft">The absolute position of the top left of the new view.</param>
		/// <param name="scale">The scale factor of the new view.</param>
		void SetView(PointF topLeft, float scale);

		/// <summary>
		/// Gets a graph bounds rectangle of currently visible graph area.
		/// </summary>
		RectangleF ViewRectangle { get; }

		/// <summary>
		/// Gets the element currently under the mouse.
		/// </summary>
		IElement CurrentMouseOverElement { get; }

		/// <summary>
		/// Gets the connection currently under the mouse.
		/// </summary>
		IPinConnection CurrentMouseOverConnection { get; }

		/// <summary>
		/// Gets the pin currently under the mouse.
		/// </summary>
		IPin CurrentMouseOverPin { get; }

		/// <summary>
		/// Gets or sets a value indicating whether dropping is allowed on elements.
		/// </summary>
		bool AllowElementDrop { get; set; }

		/// <summary>
		/// Gets or sets a value indicating whether dropping is allowed on pins.
		/// </summary>
		bool AllowPinDrop { get; set; }

		/// <summary>
		/// Gets the header height used for elements, pins and es caption.
		/// </summary>
		float HeaderHeight { get; }

		/// <summary>
		/// Create a new element.
		/// </summary>
		/// <param name="parentElement">The element which is the parent element.</param>
		/// <returns>A new element.</returns>
		IElement CreateElement(IElement parentElement);

		/// <summary>
		/// Removes an element.
		/// </summary>
		/// <param name="element">The element to remove.</param>
		void RemoveElement(IElement element);

		/// <summary>
		/// Moves an element to a new position.
		/// </summary>
		/// <param name="element">The element to move.</param>
		/// <param name="absolutePosition">The new absolute position.</param>
		void MoveElement(IElement element, PointD absolutePosition);

		/// <summary>
		/// Creates a new pin connection.
		/// </summary>
		/// <param name="fromPin">The pin the connection starts.</param>
		/// <param name="toPin">The pin the connection ends.</param>
		/// <returns>The new pin connection.</returns>
		IPinConnection CreatePinConnection(IPin fromPin, IPin toPin);

		/// <summary>
		/// Removes a pin connection.
		/// </summary>
		/// <param name="connection">The pin connection to remove.</param>
		void RemovePinConnection(IPinConnection connection);

		/// <summary>
		/// Determines whether a pin connection exists.
		/// </summary>
		/// <param name="connection">The pin connection to check.</param>
		/// <returns>Whether the pin connection exists.</returns>
		bool HasPinConnection(IPinConnection connection);

		/// <summary>
		/// Determines whether a pin connection exists.
		/// </summary>
		/// <param name="fromPin">The pin the connection starts.</param>
		/// <param name="toPin">The pin the connection ends.</param>
		/// <returns>Whether the pin connection exists.</returns>
		bool HasPinConnection(IPin fromPin, IPin toPin);

		/// <summary>
		/// Creates a new element connection.
		/// </summary>
		/// <param name="fromElement">The element the connection starts.</param>
		/// <param name="toElement">The element the connection ends.</param>
		/// <returns>The new element connection.</returns>
		IElementConnection CreateElementConnection(IElement fromElement, IElement toElement);

		/// <summary>
		/// Determines whether an element connection exists.
		/// </summary>
		/// <param name="fromElement">The element the connection starts.</param>
		/// <param name="toElement">The element the connection ends.</param>
		/// <returns>Whether an element connection exists.</returns>
		bool HasElementConnection(IElement fromElement, IElement toElement);

		/// <summary>
		/// Finds element connections.
		/// </summary>
		/// <param name="fromElement">The element the connection starts.</param>
		/// <param name="toElement">The element the connection ends.</param>
		/// <returns>An enumeration of matching element connections.</returns>
		IEnumerable<IElementConnection> FindElementConnections(IElement fromElement, IElement toElement);

		/// <summary>
		/// Removes connections highlights from all pin connections.
		/// </summary>
		void RemoveAllConnectionHighlights();

		/// <summary>
		/// Gets pin connections from a pin.
		/// </summary>
		/// <param name="fromPin">The pin the connections start.</param>
		/// <returns>An enumeration of matching pin connections.</returns>
		IEnumerable<IPinConnection> GetConnectionsFromPin(IPin fromPin);

		/// <summary>
		/// Returns element from an element's tag.
		/// </summary>
		/// <param name="tag">The tag of the element.</param>
		/// <returns>The element or null.</returns>
		IElement FindElementFromTag(Object tag);

		/// <summary>
		/// Gets an element's frame bounds.
		/// </summary>
		/// <param name="element">The element to check.</param>
		/// <returns>The bounds of the element's frame.</returns>
		RectangleF? GetElementFrameBounds(IElement element);

		/// <summary>
		/// Returns elements in a rect.
		/// </summary>
		/// <param name="rect">The rect to check.</param>
		/// <returns>An enumeration of elements inside the rect.</returns>
		IEnumerable<IElement> FindElementsInRect(RectangleF rect);

		/// <summary>
		/// Returns a pin connection from its matching value.
		/// </summary>
		/// <param name="fromPin">The pin the connection starts.</param>
		/// <param name="toPin">The pin the connection ends.</param>
		/// <returns>The pin connection or null.</returns>
		IPinConnection FindPinConnection(IPin fromPin, IPin toPin);

		/// <summary>
		/// Returns a pin connection from its tag.
		/// </summary>
		/// <param name="tag">The tag of the connection.</param>
		/// <returns>The pin connection or null.</returns>
		IPinConnection FindPinConnectionFromTag(Object tag);

		/// <summary>
		/// Clears the whole canvas.
		/// </summary>
		void Clear();

		/// <summary>
		/// Zooms to the specified element to fill the whole editor canvas.
		/// </summary>
		/// <param name="element">The element to zoom to.</param>
		void ZoomToElement(IElement element);

		/// <summary>
		/// Zooms to the specified elements if at least one element is outside of the control's visible area.
		/// </summary>
		/// <param name="zoomElements">The elements to zoom to.</param>
		void ZoomToElementsIfOutsideView(IEnumerable<IElement> zoomElements);

		/// <summary>
		/// Zooms to the currently selected elements to fill the whole editor canvas.
		/// </summary>
		void ZoomToSelection();

		/// <summary>
		/// Zooms to all elements to fill the whole editor canvas.
		/// </summary>
		void ZoomToAll();

		/// <summary>
		/// Arranges the currently selected elements for optimal viewing.
		/// </summary>
		void ArrangeSelected();

		/// <summary>
		/// Gets an enumeration of currently selected elements.
		/// </summary>
		IEnumerable<IElement> SelectedElements { get; }

		/// <summary>
		/// Gets or sets a value indicating whether the user may create connections between pins.
		/// </summary>
		bool UserCanCreateConnections { set; get; }

		/// <summary>
		/// Sets the items currently selected.
		/// </summary>
		/// <param name="newSelection">The new selection.</param>
		void SetSelection(IEnumerable<IElement> newSelection);

		/// <summary>
		/// Clear the current selection.
		/// </summary>
		void ClearSelection();

		/// <summary>
		/// Converts a view position of the canvas (control) to an absolute position.
		/// </summary>
		/// <param name="p">The view position to convert.</param>
		/// <returns>The converted absolute position.</returns>
		PointF ConvertViewToAbs(PointF p);

		/// <summary>
		/// Requests an invalidation of the whole control.
		/// </summary>
		void RequestInvalidate();
	}
}
