/*
 * Holds the graph model (elements, pin connections, element connections, the selection and the
 * context element) and draws the part of it that is shown. Model edits only set dirty flags.
 * EnsureStructure then builds or disposes one gadget per shown element and shown pin connection,
 * and EnsureLayout computes their bounds, before painting, hit testing or zooming uses them.
 * Positions are absolute graph coordinates mapped to the client area through topLeftViewPos and
 * viewScale. OnMouseDown picks an IActiveState from what lies under the pointer, mouse moves go to
 * it, and mouse up, Escape or a right click ends it. Host code learns of user changes through
 * events and can veto them through validation delegates.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Linq;
using System.Windows.Forms;
using RENNOTIX.Tools.G2Utility;
using RENNOTIX.Tools.GraphControl.ActiveStates;
using RENNOTIX.ToolsBase.Controls;

namespace RENNOTIX.Tools.GraphControl
{
	/// <summary>
	/// The node graph canvas. It shows the inside of the context element (or the top-level
	/// elements when there is none): its children as boxes with pins, the pin connections between
	/// them, and the context element as a frame with its own pins and comment boxes. The mouse
	/// drives a state machine (ActiveStates): dragging pins connects, dragging elements moves,
	/// dragging empty space selects, the middle button pans, the wheel zooms, Shift+drag on empty
	/// space creates a comment box.
	/// </summary>
	public class GraphControl : Control, IGraphControl
	{
		/// <summary>Alpha used by callers for translucent connection colours.</summary>
		public const int CONNECTION_TRANSPARENCY = 160;

		/// <summary>
		/// Smallest comment box size, in absolute graph units.
		/// </summary>
		internal readonly SizeF COMMENT_BOX_MIN_SIZE = new SizeF(40, 30);
		/// <summary>
		/// Bounds for ViewScale: any scale set or zoomed to is clamped to the range 0.1 to 4.
		/// </summary>
		internal readonly float ScaleMinimum = 0.1f;
		internal readonly float ScaleMaximum = 4f;

		/// <summary>
		/// Every element of the model at any depth, not only the shown ones; the gadget map holds
		/// only the shown subset.
		/// </summary>
		private readonly List<GVElement> elements = new List<GVElement>();
		private readonly List<GVPinConnection> pinConnections = new List<GVPinConnection>();
		private readonly List<GVElementConnection> elementConnections = new List<GVElementConnection>();
		private readonly List<GVElement> selectedElements = new List<GVElement>();
		/// <summary>
		/// One gadget per shown element or shown pin connection, keyed by the model object.
		/// EnsureStructure keeps it in step with the model, and removing an entry also disposes its
		/// gadget.
		/// </summary>
		private readonly Dictionary<GVTopLevelObject, ITopLevelGraphGadget> gadgetMap = new Dictionary<GVTopLevelObject, ITopLevelGraphGadget>();
		private readonly ToolTip toolTip = new ToolTip();

		/// <summary>
		/// The element whose inside is shown; null shows the top-level elements, those with no
		/// parent.
		/// </summary>
		private GVElement contextElement;
		/// <summary>
		/// The drag or edit in progress, from StartState until EndState; while set, mouse moves go
		/// to it instead of hover tracking.
		/// </summary>
		private IActiveState activeState;
		/// <summary>
		/// structureDirty means gadgets must be added or dropped; layoutDirty means bounds must be
		/// recomputed. Both start true so the first use builds everything.
		/// </summary>
		private bool structureDirty = true;
		private bool layoutDirty = true;
		/// <summary>
		/// Nesting depth of BeginUpdate; while above zero, RequestInvalidate does not repaint.
		/// </summary>
		private int updateCount;
		/// <summary>
		/// Absolute position shown at the client area's top-left corner.
		/// </summary>
		private PointF topLeftViewPos;
		private float viewScale = 1f;
		private GVObject mouseOverObject;
		private string shownToolTip;
		/// <summary>
		/// Where the last button press happened; moves more than 3 from here count as a drag, which
		/// turns the button release into something other than a click.
		/// </summary>
		private Point mouseDownLocation;
		private bool mouseDragged;
		/// <summary>
		/// Non-null exactly while the in-place rename text box is open.
		/// </summary>
		private TextBox renameEditor;

		public GraphControl()
		{
			// Double buffering with all painting in WM_PAINT avoids flicker, ResizeRedraw repaints
			// the whole area on resize, and Selectable lets the control take focus for key input.
			SetStyle(ControlStyles.AllPaintingInWmPaint | ControlStyles.OptimizedDoubleBuffer | ControlStyles.ResizeRedraw
				| ControlStyles.UserPaint | ControlStyles.Selectable, true);
			SelectedCommentBoxIndices = new List<int>();
			// -1 means no comment box under the pointer.
			MouseOverCmtBoxIdx = -1;
			UserCanCreateConnections = true;
			BackColor = Color.FromArgb(200, 200, 205);

			HeaderHeight = 18f;
			PinSize = 9f;
			PinSpacing = 4f;
			PinHandleLength = 6f;
			PinDotSize = 4f;
			ElementRounding = 5f;
			ConnectionWidth = 3f;
			ConnectionRoundness = 0.5f;
			HighlightRadius = 3f;

			DefaultElementHeaderColor = Color.LightBlue;
			DefaultElementHeaderTextColor = Color.Black;
			DefaultPinBackColor = Color.FromArgb(228, 228, 231);
			DefaultHorizontalPinConnectionColor = Color.SteelBlue;
			DefaultVerticalPinConnectionColor = Color.RoyalBlue;
			DefaultElementConnectionColor = Color.DarkOrange;
			DefaultElementConnectionOutlineColor = Color.Black;
			ElementBackColor = Color.WhiteSmoke;
			ElementForeColor = Color.Black;
			ElementFrameColor = Color.DimGray;
			ElementSelectedBackColor = Color.White;
			ElementSelectedForeColor = Color.DarkOliveGreen;
			ElementSelectedFrameColor = Color.Goldenrod;
			FrozenElementBackColor = Color.Gainsboro;
			SelectionRectangleColor = SystemColors.Highlight;
			PinFrameColor = Color.Black;
			PinHoverColor = Color.FromArgb(64, 0, 0, 0);
			CommentColor = SystemColors.ControlDarkDark;
			CommentHighlightColor = Color.Black;

			// The brush takes the colour once, here; a later DefaultPinBackColor setting does not
			// change this brush.
			PinBackBrush = new SolidBrush(DefaultPinBackColor);
			GlowPen = new Pen(Color.FromArgb(128, Color.Gold), 4f);
			HighlightPen = new Pen(Color.OrangeRed, 3f);
			PinHandlePen = new Pen(Color.Black, 1.5f);
			ConnectorPen = new Pen(Color.Black, 1f);
			ConnectorBrush = new SolidBrush(Color.Black);
			ElementTextBrush = new SolidBrush(Color.Black);
			SelectedElementTextBrush = new SolidBrush(ElementSelectedForeColor);
			FrozenElementTextBrush = new SolidBrush(Color.Gray);
			PinHoverFramePen = new Pen(Color.OrangeRed, 1.5f);
			// Builds the pin frame and hover pens from the colours set above; every later
			// PinFrameColor or PinHoverColor setting rebuilds them.
			UpdatePinPens();
		}

		#region Appearance

		public float HeaderHeight { get; set; }
		public float PinSize { get; set; }
		public float PinSpacing { get; set; }
		public float PinHandleLength { get; set; }
		public float PinDotSize { get; set; }
		public float ElementRounding { get; set; }
		public float ConnectionWidth { get; set; }
		public float ConnectionRoundness { get; set; }
		public float HighlightRadius { get; set; }

		public Color DefaultElementHeaderColor { get; set; }
		public Color DefaultElementHeaderTextColor { get; set; }
		public Color DefaultPinBackColor { get; set; }
		public Color DefaultHorizontalPinConnectionColor { get; set; }
		public Color DefaultVerticalPinConnectionColor { get; set; }
		public Color DefaultElementConnectionColor { get; set; }
		public Color DefaultElementConnectionOutlineColor { get; set; }
		public Color ElementBackColor { get; set; }
		public Color ElementFrameColor { get; set; }
		public Color ElementSelectedBackColor { get; set; }
		public Color ElementSelectedFrameColor { get; set; }
		public Color FrozenElementBackColor { get; set; }
		public Color SelectionRectangleColor { get; set; }
		public Color CommentColor { get; set; }
		public Color CommentHighlightColor { get; set; }

		public Color ElementForeColor
		{
			// The null check only matters if the colour is read before the constructor has set the
			// brush.
			get { return ElementTextBrush == null ? Color.Black : ElementTextBrush.Color; }
			// The colour lives only in the brush, so each setting replaces the brush.
			set { ElementTextBrush = new SolidBrush(value); }
		}

		public Color ElementSelectedForeColor
		{
			get { return SelectedElementTextBrush == null ? Color.Black : SelectedElementTextBrush.Color; }
			set { SelectedElementTextBrush = new SolidBrush(value); }
		}

		private Color pinFrameColor;
		public Color PinFrameColor
		{
			get { return pinFrameColor; }
			set { pinFrameColor = value; UpdatePinPens(); }
		}

		private Color pinHoverColor;
		public Color PinHoverColor
		{
			get { return pinHoverColor; }
			set { pinHoverColor = value; UpdatePinPens(); }
		}

		/// <summary>Elements with an error icon get a red frame.</summary>
		public bool DrawErrorBorder { get; set; }

		/// <summary>Elements with an error icon get a reddish background.</summary>
		public bool DrawErrorBackground { get; set; }

		/// <summary>
		/// Builds new pens and a new brush from the two pin colours; the gadgets read them through
		/// the properties below.
		/// </summary>
		private void UpdatePinPens()
		{
			PinFramePen = new Pen(pinFrameColor, 1f);
			PinHoverPen = new Pen(pinHoverColor, 1f);
			PinHoverBrush = new SolidBrush(pinHoverColor);
		}

		internal SolidBrush PinBackBrush { get; private set; }
		internal Pen PinFramePen { get; private set; }
		internal Pen PinHoverFramePen { get; private set; }
		internal Pen PinHoverPen { get; private set; }
		internal SolidBrush PinHoverBrush { get; private set; }
		internal Pen PinHandlePen { get; private set; }
		internal Pen GlowPen { get; private set; }
		internal Pen HighlightPen { get; private set; }
		internal Pen ConnectorPen { get; private set; }
		internal SolidBrush ConnectorBrush { get; private set; }
		internal SolidBrush ElementTextBrush { get; private set; }
		internal SolidBrush SelectedElementTextBrush { get; private set; }
		internal SolidBrush FrozenElementTextBrush { get; private set; }

		#endregion

		#region Events

		public event EventHandler SelectionChanged;
		public event ElementsDelegate ElementsMoved;
		public event ElementDelegate ElementResized;
		public event ElementDelegate ElementExpandedOriginChanged;
		public event ConnectionDelegate ConnectionCreated;
		public event ConnectionDelegate ConnectionDeleted;
		public event ConnectionEndPointModifiedDelegate ConnectionEndPointModified;
		public event ElementDelegate ElementCommentChanged;
		public event ElementDelegate ElementCommentBoxesChanged;
		public event ElementNameValidator CheckElementName;
		public event ElementRenameHandler ElementRenamed;
		public event ElementValidationDelegate ElementRenaming;
		public event ContextMenuExtendDelegate ExtendCommentBoxContextMenu;
		/// <summary>
		/// A single assigned delegate, not an event; when none is set, every pin may start a
		/// connection.
		/// </summary>
		public PinValidationDelegate ValidateConnectionBegin { get; set; }
		public event ConnectionPinsValidationDelegate ValidateConnectionEnd;
		/// <summary>
		/// Assigned, not subscribed; it gets the list of elements about to change and returns false
		/// to forbid the change.
		/// </summary>
		public ElementValidationDelegate ValidateElementModification { get; set; }
		public event ConnectionValidationDelegate ValidateConnectionModification;
		public event ToolTipAquisitionDelegate ToolTipRequested;
		public event ElementDragOverDelegate ElementDragOver;
		public event ElementDropDelegate ElementDrop;
		public event PinDragOverDelegate PinDragOver;
		public event PinDropDelegate PinDrop;
		public event GraphObjectDelegate LeftMouseDoubleClicked;
		public event GenericDelegates.VoidFunc LeftMouseClicked;
		public event GenericDelegates.VoidFunc RightMouseClicked;
		public event KeyDelegate KeyDownEvent;
		public event GraphCommandEvent UserModificationStarted;
		public event GenericDelegates.VoidFunc UserModificationEnded;
		public event AltSelectedHandler AltSelected;
		/// <summary>Occurs when the visible part of the graph was moved or zoomed.</summary>
		public event EventHandler ClientAreaChanged;

		#endregion

		#region Model

		public IEnumerable<IPinConnection> Connections
		{
			// Cast is deferred, so this enumerates the live list; if connections are added or
			// removed during the loop, the enumeration fails.
			get { return pinConnections.Cast<IPinConnection>(); }
		}

		public IEnumerable<IElementConnection> ElementConnections
		{
			get { return elementConnections.Cast<IElementConnection>(); }
		}

		internal IEnumerable<GVPinConnection> GVPinConnections
		{
			get { return pinConnections; }
		}

		internal IEnumerable<GVElementConnection> GVElementConnections
		{
			get { return elementConnections; }
		}

		internal IEnumerable<GVConnectionBase> GVConnections
		{
			// Pin connections come first, then element connections.
			get { return pinConnections.Cast<GVConnectionBase>().Concat(elementConnections.Cast<GVConnectionBase>()); }
		}

		public IElement ContextElement
		{
			get { return contextElement; }
			// Selecting the same context element again does nothing at all, so the selection
			// survives.
			set
			{
				if (contextElement == value)
					return;
				// The state is ended before the switch, while the gadgets it works on still belong
				// to the old context.
				AbortActiveState();
				// Any IElement not made by this control fails this cast.
				contextElement = (GVElement)value;
				// Comment box indices refer to the old context element's list, so they are
				// dropped.
				SelectedCommentBoxIndices.Clear();
				MouseOverCmtBoxIdx = -1;
				bool hadSelection = selectedElements.Count > 0;
				ClearSelectionInternal();
				StructureChanged();
				// SelectionChanged fires only if something was actually selected before the
				// switch.
				if (hadSelection)
					HandleSelectionChanged();
			}
		}

		public IElement CreateElement(IElement parentElement)
		{
			// A null parent makes a top-level element, which is shown only while ContextElement is
			// null.
			GVElement parent = (GVElement)parentElement;
			GVElement element = new GVElement(this, parent);
			if (parent != null)
				parent.AddChild(element);
			elements.Add(element);
			StructureChanged();
			return element;
		}

		/// <summary>Removes the element with its children and every connection that touches them.</summary>
		public void RemoveElement(IElement element)
		{
			GVElement gvElement = (GVElement)element;
			// BeginUpdate also nests across the recursive calls below, so the whole subtree is
			// removed with one repaint when the outermost EndUpdate brings the count back to zero.
			BeginUpdate();
			// Children go first, depth first. ToList copies the list because each call changes the
			// parent's child list.
			foreach (GVElement child in gvElement.Children.Cast<GVElement>().ToList())
				RemoveElement(child);
			// Both ends are checked. InternalRemovePinConnection also disposes the connection's
			// gadget, and the copy is needed because the list shrinks inside the loop.
			foreach (GVPinConnection connection in pinConnections.Where(c => c.ConnectsToFrom(gvElement)).ToList())
				InternalRemovePinConnection(connection);
			elementConnections.RemoveAll(c => c.ConnectsToFrom(gvElement));
			if (gvElement.Parent != null)
				gvElement.Parent.RemoveChild(gvElement);
			elements.Remove(gvElement);
			// Removing the shown element falls back to showing the top-level elements.
			if (contextElement == gvElement)
				contextElement = null;
			bool wasSelected = selectedElements.Remove(gvElement);
			gvElement.Dispose();
			StructureChanged();
			EndUpdate();
			// The event fires after EndUpdate, so handlers see the finished removal and a repaint
			// has already been requested.
			if (wasSelected)
				HandleSelectionChanged();
		}

		public void MoveElement(IElement element, PointD absolutePosition)
		{
			// The absolute point goes through the element's own conversion, so the element's
			// position stays relative to its parent.
			element.LocalPosition = element.ConvertAbsoluteToLocalPosition(absolutePosition);
		}

		public IPinConnection CreatePinConnection(IPin fromPin, IPin toPin)
		{
			// Both pins must be pins made by this control, or the cast fails; no check for an
			// existing equal connection is made here.
			GVPinConnection connection = new GVPinConnection((GVPin)fromPin, (GVPin)toPin);
			pinConnections.Add(connection);
			StructureChanged();
			return connection;
		}

		public void RemovePinConnection(IPinConnection connection)
		{
			InternalRemovePinConnection((GVPinConnection)connection);
		}

		/// <summary>Removes the connection and disposes its gadget.</summary>
		internal void InternalRemovePinConnection(GVPinConnection connection)
		{
			ITopLevelGraphGadget gadget;
			// A gadget that is still mapped to the connection is removed from the map and disposed
			// before the connection itself goes.
			if (gadgetMap.TryGetValue(connection, out gadget))
			{
				gadgetMap.Remove(connection);
				gadget.Dispose();
			}
			RemovePinConnectionInternal(connection);
		}

		/// <summary>Removes the connection; a gadget that was detached for dragging is left to its owner.</summary>
		internal void RemovePinConnectionInternal(GVPinConnection connection)
		{
			// A connection that is not in the list is left alone, so connection.Remove runs at
			// most once per connection.
			if (!pinConnections.Remove(connection))
				return;
			connection.Remove();
			StructureChanged();
		}

		public bool HasPinConnection(IPinConnection connection)
		{
			// Any other kind of connection turns into null through as, and no such null is ever
			// added to the list.
			return pinConnections.Contains(connection as GVPinConnection);
		}

		public bool HasPinConnection(IPin fromPin, IPin toPin)
		{
			return FindPinConnection(fromPin, toPin) != null;
		}

		public IPinConnection FindPinConnection(IPin fromPin, IPin toPin)
		{
			// Direction matters: a connection from A to B is not found when searching from B to A.
			// The first match is returned.
			return pinConnections.FirstOrDefault(c => c.From == fromPin && c.To == toPin);
		}

		public IPinConnection FindPinConnectionFromTag(object tag)
		{
			return pinConnections.FirstOrDefault(c => ObjectUtil.SafeEquals(c.Tag, tag));
		}

		public IEnumerable<IPinConnection> GetConnectionsFromPin(IPin fromPin)
		{
			// ToList takes a copy, so callers may remove the returned connections while looping
			// over them.
			return pinConnections.Where(c => c.From == fromPin).Cast<IPinConnection>().ToList();
		}

		public IElementConnection CreateElementConnection(IElement fromElement, IElement toElement)
		{
			GVElementConnection connection = new GVElementConnection((GVElement)fromElement, (GVElement)toElement);
			elementConnections.Add(connection);
			// Element connections have no gadgets and are drawn straight from the list in
			// PaintElementConnections, so a repaint is enough and no structure rebuild is needed.
			RequestInvalidate();
			return connection;
		}

		public bool HasElementConnection(IElement fromElement, IElement toElement)
		{
			return FindElementConnections(fromElement, toElement).Any();
		}

		public IEnumerable<IElementConnection> FindElementConnections(IElement fromElement, IElement toElement)
		{
			// All matches are returned as a copy, since several connections may join the same
			// pair.
			return elementConnections.Where(c => c.From == fromElement && c.To == toElement).Cast<IElementConnection>().ToList();
		}

		public IEnumerable<IElementConnection> FindElementConnectionsTo(IElement element)
		{
			return elementConnections.Where(c => c.To == element).Cast<IElementConnection>().ToList();
		}

		public IEnumerable<IElementConnection> FindElementConnectionsFrom(IElement element)
		{
			return elementConnections.Where(c => c.From == element).Cast<IElementConnection>().ToList();
		}

		public void RemoveAllConnectionHighlights()
		{
			foreach (GVConnectionBase connection in GVConnections)
				connection.RemoveHighlight();
		}

		public IElement FindElementFromTag(object tag)
		{
			// Compares tags with ObjectUtil.SafeEquals, so a null tag can be looked up too; the
			// first match wins.
			return elements.FirstOrDefault(e => ObjectUtil.SafeEquals(e.Tag, tag));
		}

		public RectangleF? GetElementFrameBounds(IElement element)
		{
			// EnsureLayout runs first so the returned bounds are current. Null means the element
			// is not shown.
			EnsureLayout();
			ElementGadget gadget = GetElementGadget(element);
			return gadget == null ? (RectangleF?)null : gadget.FrameBounds;
		}

		/// <summary>The shown elements whose frames lie inside the rectangle.</summary>
		public IEnumerable<IElement> FindElementsInRect(RectangleF rect)
		{
			EnsureLayout();
			// The context element's frame encloses the others, so it is excluded. Only frames
			// lying wholly inside rect count.
			return ElementGadgets.Where(g => !g.IsContextElement && rect.Contains(g.FrameBounds)).Select(g => (IElement)g.Element).ToList();
		}

		public void Clear()
		{
			// The state is ended first so it does not work on gadgets that are about to be
			// disposed.
			AbortActiveState();
			foreach (GVPinConnection connection in pinConnections.ToList())
				InternalRemovePinConnection(connection);
			elementConnections.Clear();
			foreach (GVElement element in elements)
				element.Dispose();
			elements.Clear();
			contextElement = null;
			bool hadSelection = selectedElements.Count > 0;
			ClearSelectionInternal();
			SelectedCommentBoxIndices.Clear();
			StructureChanged();
			if (hadSelection)
				HandleSelectionChanged();
		}

		internal void NotifyElementFrozen(GVElement element)
		{
			// A frozen element leaves the selection and goes back to normal drawing.
			// SelectionChanged fires only if it had been selected.
			if (selectedElements.Remove(element))
			{
				element.DrawState = DrawState.Normal;
				HandleSelectionChanged();
			}
			RequestInvalidate();
		}

		public void NotifyChildrenMoved(IEnumerable<IElement> movedElements)
		{
			// VisibilityChanged marks the layout dirty, and EnsureLayout recomputes it, so the
			// context gadget is told about children whose bounds are already up to date.
			VisibilityChanged();
			EnsureLayout();
			if (ContextElementGadget != null)
				ContextElementGadget.NotifyChildrenMoved(movedElements.Select(GetElementGadget).Where(g => g != null).ToList());
		}

		/// <summary>Whether an in-place edit (an element rename) is open, so keys belong to its editor.</summary>
		public bool IsEditing
		{
			get { return renameEditor != null; }
		}

		/// <summary>Asks for a new comment for the element and reports the change.</summary>
		public void EditElementComment(IElement element)
		{
			// Read-only elements, or a veto from ValidateElementModification, stop the dialog from
			// opening at all.
			if (!RaiseTryEnsureElementModifiable(element))
				return;
			using (Form form = new Form { Text = "Comment", FormBorderStyle = FormBorderStyle.SizableToolWindow, ClientSize = new Size(320, 160), StartPosition = FormStartPosition.CenterParent })
			{
				TextBox text = new TextBox { Multiline = true, Dock = DockStyle.Fill, Text = element.Comment, AcceptsReturn = true };
				Button ok = new Button { Text = "OK", DialogResult = DialogResult.OK, Dock = DockStyle.Bottom };
				form.Controls.Add(text);
				form.Controls.Add(ok);
				// Cancelling, or leaving the text as it was, changes nothing and raises no event.
				if (form.ShowDialog(this) != DialogResult.OK || text.Text == element.Comment)
					return;
				element.Comment = text.Text;
			}
			// The event fires after the dialog has been disposed.
			if (ElementCommentChanged != null)
				ElementCommentChanged(element);
		}

		#endregion

		#region Gadgets and layout

		internal IEnumerable<ITopLevelGraphGadget> Gadgets
		{
			get
			{
				// Structure and layout are brought up to date first. The result is a copy sorted
				// by ascending ZIndex, so the topmost gadget comes last.
				EnsureLayout();
				return gadgetMap.Values.OrderBy(g => g.ZIndex).ToList();
			}
		}

		private IEnumerable<ElementGadget> ElementGadgets
		{
			// Runs straight on the map without EnsureStructure, so callers must have brought the
			// structure up to date themselves.
			get { return gadgetMap.Values.OfType<ElementGadget>(); }
		}

		internal ElementGadget ContextElementGadget
		{
			get { return contextElement == null ? null : GetElementGadget(contextElement); }
		}

		internal ElementGadget GetElementGadget(IElement element)
		{
			if (element == null)
				return null;
			// Only the structure is ensured here, not the layout; callers that need current bounds
			// call EnsureLayout themselves.
			EnsureStructure();
			ITopLevelGraphGadget gadget;
			gadgetMap.TryGetValue((GVElement)element, out gadget);
			return gadget as ElementGadget;
		}

		/// <summary>
		/// Unlike GetElementGadget, this also ensures the layout; it returns null when the object
		/// has no gadget.
		/// </summary>
		internal ITopLevelGraphGadget GetGadget(GVTopLevelObject gvObject)
		{
			EnsureLayout();
			ITopLevelGraphGadget gadget;
			gadgetMap.TryGetValue(gvObject, out gadget);
			return gadget;
		}

		/// <summary>Moves a gadget in the map from the object it showed to the one it shows now.</summary>
		internal void UpdateGadgetMap(ITopLevelGraphGadget gadget, GVTopLevelObject newObject, GVTopLevelObject oldObject)
		{
			// The old key is removed only while it still maps to this same gadget, so an entry
			// that already points to another gadget is kept.
			if (oldObject != null)
			{
				ITopLevelGraphGadget mapped;
				if (gadgetMap.TryGetValue(oldObject, out mapped) && mapped == gadget)
					gadgetMap.Remove(oldObject);
			}
			if (newObject != null)
				gadgetMap[newObject] = gadget;
		}

		private bool IsShown(GVElement element)
		{
			// Shows the context element and its direct children. With a null context, the elements
			// whose Parent is null are shown, because both sides of the comparison are null.
			return element == contextElement || element.Parent == contextElement;
		}

		/// <summary>
		/// A structure change always also needs a new layout and a repaint.
		/// </summary>
		private void StructureChanged()
		{
			structureDirty = true;
			VisibilityChanged();
		}

		/// <summary>Something changed the layout; bounds are computed again before the next use.</summary>
		internal void VisibilityChanged()
		{
			layoutDirty = true;
			RequestInvalidate();
		}

		/// <summary>
		/// Keeps a gadget for every shown element and for every pin connection between shown
		/// elements, reusing the ones that exist.
		/// </summary>
		private void EnsureStructure()
		{
			if (!structureDirty)
				return;
			// The flag is cleared first; layoutDirty is set because new gadgets have no bounds
			// yet.
			structureDirty = false;
			layoutDirty = true;
			HashSet<GVTopLevelObject> wanted = new HashSet<GVTopLevelObject>();
			// Gadgets that already exist are reused, so their state survives a rebuild.
			foreach (GVElement element in elements.Where(IsShown))
			{
				wanted.Add(element);
				if (!gadgetMap.ContainsKey(element))
					gadgetMap[element] = new ElementGadget(this, element);
			}
			// A pin connection gets a gadget only when both of its elements are shown. A
			// connection that leaves the shown set keeps its model object but loses its gadget.
			foreach (GVPinConnection connection in pinConnections.Where(c => IsShown(c.FromGVElement) && IsShown(c.ToGVElement)))
			{
				wanted.Add(connection);
				if (!gadgetMap.ContainsKey(connection))
					gadgetMap[connection] = new PinConnectionGadget(this, connection);
			}
			// Any mapped object not wanted this time has its gadget removed and disposed; ToList
			// is needed because the map changes inside the loop.
			foreach (KeyValuePair<GVTopLevelObject, ITopLevelGraphGadget> entry in gadgetMap.Where(kv => !wanted.Contains(kv.Key)).ToList())
			{
				gadgetMap.Remove(entry.Key);
				entry.Value.Dispose();
			}
		}

		/// <summary>Children first, then the context frame around them, then the connections.</summary>
		private void EnsureLayout()
		{
			EnsureStructure();
			if (!layoutDirty)
				return;
			layoutDirty = false;
			// Bounds are measured with a Graphics object from the control itself.
			using (Graphics g = CreateGraphics())
			{
				foreach (ElementGadget gadget in ElementGadgets.Where(e => !e.IsContextElement).ToList())
					gadget.CalculateBounds(g);
				if (ContextElementGadget != null)
					ContextElementGadget.CalculateBounds(g);
				// Connection gadgets and any others come last, after every element gadget has its
				// bounds.
				foreach (ITopLevelGraphGadget gadget in gadgetMap.Values.Where(v => !(v is ElementGadget)).ToList())
					gadget.CalculateBounds(g);
			}
		}

		#endregion

		#region View

		public PointF TopLeftViewPos
		{
			get { return topLeftViewPos; }
			set
			{
				// Setting the same position does nothing and raises no event.
				if (topLeftViewPos == value)
					return;
				topLeftViewPos = value;
				Invalidate();
				// SetView suppresses this event so it can raise it once itself after also changing
				// the scale.
				if (!SuppressClientAreaChanged)
					RaiseClientAreaChanged();
			}
		}

		public float ViewScale
		{
			get { return viewScale; }
			set
			{
				// The value is clamped before the equality check. For example 5 becomes 4 and 0.05
				// becomes 0.1, and a value that clamps to the current scale changes nothing.
				value = Math.Max(ScaleMinimum, Math.Min(ScaleMaximum, value));
				if (viewScale == value)
					return;
				viewScale = value;
				layoutDirty = true;
				Invalidate();
				// Raised every time the scale changes, whether or not SuppressClientAreaChanged is
				// set.
				RaiseClientAreaChanged();
			}
		}

		internal bool SuppressClientAreaChanged { get; set; }

		public void SetView(PointF topLeft, float scale)
		{
			SuppressClientAreaChanged = true;
			// The scale is set before the position, so the new top-left is kept exactly as given.
			ViewScale = scale;
			TopLeftViewPos = topLeft;
			SuppressClientAreaChanged = false;
			RaiseClientAreaChanged();
		}

		public void ResetView()
		{
			SetView(PointF.Empty, 1f);
		}

		public RectangleF ViewRectangle
		{
			// Client size divided by the scale. For example an 800 by 600 client at scale 2 shows
			// a 400 by 300 absolute area starting at topLeftViewPos.
			get { return new RectangleF(topLeftViewPos, new SizeF(ClientSize.Width / viewScale, ClientSize.Height / viewScale)); }
		}

		/// <summary>
		/// Example: with topLeftViewPos (10, 20) and scale 2, the client point (100, 40) maps to
		/// (60, 40).
		/// </summary>
		public PointF ConvertViewToAbs(PointF p)
		{
			return new PointF(topLeftViewPos.X + p.X / viewScale, topLeftViewPos.Y + p.Y / viewScale);
		}

		internal PointF ConvertAbsToView(PointF p)
		{
			// The exact inverse of ConvertViewToAbs.
			return new PointF((p.X - topLeftViewPos.X) * viewScale, (p.Y - topLeftViewPos.Y) * viewScale);
		}

		/// <summary>Shows the rectangle as large as fits, centred, within the zoom limits.</summary>
		private void ZoomToRect(RectangleF rect)
		{
			// Nothing happens for an empty rectangle or a control with no client area, which also
			// avoids dividing by zero.
			if (rect.IsEmpty || ClientSize.Width <= 0 || ClientSize.Height <= 0)
				return;
			// The margin keeps the edges of the shown items off the border.
			rect = rect.Inflated(20);
			// The smaller ratio makes both dimensions fit. Zooming to fit never goes beyond 1.5,
			// even though ViewScale allows up to 4.
			float scale = Math.Min(ClientSize.Width / rect.Width, ClientSize.Height / rect.Height);
			scale = Math.Max(ScaleMinimum, Math.Min(1.5f, scale));
			PointF center = rect.GetMidPoint();
			// Centres the view on the rectangle. Example: an 800 by 600 client with a 400 by 300
			// rectangle at the origin gives min(2, 2) = 2, clamped to 1.5; the centre (200, 150)
			// then gives a top-left of (200 - 266.7, 150 - 200) = (-66.7, -50).
			SetView(new PointF(center.X - ClientSize.Width / scale / 2, center.Y - ClientSize.Height / scale / 2), scale);
		}

		private static RectangleF UnionOf(IEnumerable<RectangleF> rects)
		{
			RectangleF result = RectangleF.Empty;
			foreach (RectangleF r in rects)
				result = result.IsEmpty ? r : RectangleF.Union(result, r);
			return result;
		}

		public void ZoomToElement(IElement element)
		{
			EnsureLayout();
			ElementGadget gadget = GetElementGadget(element);
			if (gadget != null)
				ZoomToRect(gadget.VisibleBounds);
		}

		public void ZoomToElementsIfOutsideView(IEnumerable<IElement> zoomElements)
		{
			EnsureLayout();
			List<ElementGadget> gadgets = zoomElements.Select(GetElementGadget).Where(g => g != null).ToList();
			RectangleF view = ViewRectangle;
			// The view moves only if some frame is not wholly inside it; an empty list leaves the
			// view alone.
			if (gadgets.Any(g => !view.Contains(g.FrameBounds)))
				ZoomToRect(UnionOf(gadgets.Select(g => g.VisibleBounds)));
		}

		public void ZoomToSelection()
		{
			EnsureLayout();
			ZoomToRect(UnionOf(selectedElements.Select(GetElementGadget).Where(g => g != null).Select(g => g.VisibleBounds)));
		}

		public void ZoomToAll()
		{
			EnsureLayout();
			// Takes every gadget into account, connections included.
			ZoomToRect(UnionOf(gadgetMap.Values.Select(g => g.VisibleBounds)));
		}

		/// <summary>
		/// Lines the selected elements up in a row in their left-to-right order, top-aligned, with
		/// an even gap, and reports them moved.
		/// </summary>
		public void ArrangeSelected()
		{
			EnsureLayout();
			// Elements that are not shown are skipped, and the rest are sorted by their current
			// left edge.
			List<ElementGadget> gadgets = selectedElements.Select(GetElementGadget).Where(g => g != null).OrderBy(g => g.FrameBounds.X).ToList();
			// At least two elements are needed, and the whole group must be modifiable, or nothing
			// moves.
			if (gadgets.Count < 2 || !RaiseTryEnsureElementsModifiable(gadgets.Select(g => g.Element)))
				return;
			// The row starts at the leftmost frame and at the highest top among the selected
			// frames.
			float x = gadgets[0].FrameBounds.X;
			float y = gadgets.Min(g => g.FrameBounds.Y);
			BeginUpdate();
			foreach (ElementGadget gadget in gadgets)
			{
				gadget.MoveTo(new PointF(x, y));
				// The gap is 40 units. Example: widths 100, 60 and 80 with the first frame at x 50
				// put the frames at 50, 190 and 290.
				x += gadget.FrameBounds.Width + 40;
			}
			EndUpdate();
			// The move is reported once for all of them, after the repaint suppression has ended.
			RaiseElementsMoved(gadgets.Select(g => g.Element));
		}

		public bool IsVisible(IElement element)
		{
			// The gadget is looked up before EnsureLayout, so an element that is not shown is
			// answered without doing any layout.
			ElementGadget gadget = GetElementGadget(element);
			if (gadget == null)
				return false;
			EnsureLayout();
			// Uses the visible bounds, so a partial overlap counts as visible.
			return ViewRectangle.IntersectsWith(gadget.VisibleBounds);
		}

		#endregion

		#region Selection

		public IEnumerable<IElement> SelectedElements
		{
			get { return selectedElements.Cast<IElement>(); }
		}

		/// <summary>
		/// Indices into the context element's comment box list. They are cleared whenever that
		/// list's order or contents change through this control.
		/// </summary>
		internal List<int> SelectedCommentBoxIndices { get; private set; }

		public bool UserCanCreateConnections { get; set; }

		/// <summary>
		/// Sets the selection without reporting it: SelectionChanged tells of the user's changes.
		/// </summary>
		public void SetSelection(IEnumerable<IElement> newSelection)
		{
			// Comment box selections are left as they are.
			ClearSelectionInternal();
			foreach (GVElement element in newSelection.Cast<GVElement>())
				SelectElement(element, true, false);
			RequestInvalidate();
		}

		public void ClearSelection()
		{
			// Comment boxes count too, so clearing only selected comment boxes still raises
			// SelectionChanged.
			bool changed = selectedElements.Count > 0 || SelectedCommentBoxIndices.Count > 0;
			ClearSelectionInternal();
			SelectedCommentBoxIndices.Clear();
			if (changed)
				HandleSelectionChanged();
		}

		private void ClearSelectionInternal()
		{
			// Each element goes back to normal drawing before the list is emptied.
			foreach (GVElement element in selectedElements)
				element.DrawState = DrawState.Normal;
			selectedElements.Clear();
		}

		/// <summary>
		/// Selects the element, adding it to the selection or replacing it; a null element only
		/// clears. With notify the selection change is reported.
		/// </summary>
		public void SelectElement(IElement element, bool addToSelection, bool notify)
		{
			if (!addToSelection)
				ClearSelectionInternal();
			GVElement gvElement = element as GVElement;
			// Selecting an element twice does not add it twice; anything that is not an element
			// made by this control is ignored.
			if (gvElement != null && !selectedElements.Contains(gvElement))
			{
				selectedElements.Add(gvElement);
				gvElement.DrawState = DrawState.Selected;
			}
			RequestInvalidate();
			if (notify)
				HandleSelectionChanged();
		}

		internal void DeselectElement(IElement element)
		{
			GVElement gvElement = (GVElement)element;
			// Nothing happens to the drawing state of an element that was not selected.
			if (selectedElements.Remove(gvElement))
				gvElement.DrawState = DrawState.Normal;
			RequestInvalidate();
		}

		internal void HandleSelectionChanged()
		{
			RequestInvalidate();
			// Always requests a repaint, even when no handler is attached.
			if (SelectionChanged != null)
				SelectionChanged(this, EventArgs.Empty);
		}

		#endregion

		#region Raise helpers

		internal bool RaiseTryEnsureElementModifiable(IElement element)
		{
			return RaiseTryEnsureElementsModifiable(new[] { element });
		}

		internal bool RaiseTryEnsureElementsModifiable(IEnumerable<IElement> toModify)
		{
			// Null entries are dropped. Any read-only element refuses the whole set without asking
			// the validator; a null element alone gives an empty list, which is still passed to
			// the validator.
			List<IElement> list = toModify.Where(e => e != null).ToList();
			if (list.Any(e => e.IsReadOnly))
				return false;
			return ValidateElementModification == null || ValidateElementModification(list);
		}

		internal bool RaiseTryEnsureConnectionBeginnable(IPin pin)
		{
			// With no delegate assigned, the answer is yes.
			return ValidateConnectionBegin == null || ValidateConnectionBegin(pin);
		}

		internal bool RaiseValidateConnectionEnd(IPin fromPin, IPin toPin)
		{
			return ValidateConnectionEnd == null || ValidateConnectionEnd(fromPin, toPin);
		}

		internal void RaiseElementsMoved(IEnumerable<IElement> moved)
		{
			if (ElementsMoved != null)
				ElementsMoved(moved.ToList());
		}

		internal void RaiseElementResized(IElement element)
		{
			if (ElementResized != null)
				ElementResized(element);
		}

		internal void RaiseElementExpandedOriginChanged(IElement element)
		{
			if (ElementExpandedOriginChanged != null)
				ElementExpandedOriginChanged(element);
		}

		internal void RaiseElementCommentBoxesChanged(IElement element)
		{
			if (ElementCommentBoxesChanged != null)
				ElementCommentBoxesChanged(element);
		}

		internal void RaiseConnectionCreated(IPinConnection connection)
		{
			if (ConnectionCreated != null)
				ConnectionCreated(connection);
		}

		internal void RaiseConnectionDeleted(IPinConnection connection)
		{
			if (ConnectionDeleted != null)
				ConnectionDeleted(connection);
		}

		internal void RaiseConnectionEndPointModified(IPinConnection connection, IPin oldEndPoint)
		{
			if (ConnectionEndPointModified != null)
				ConnectionEndPointModified(connection, oldEndPoint);
		}

		internal void RaiseClientAreaChanged()
		{
			if (ClientAreaChanged != null)
				ClientAreaChanged(this, EventArgs.Empty);
		}

		#endregion

		#region Invalidation

		public void BeginUpdate()
		{
			updateCount++;
		}

		public void EndUpdate()
		{
			// Only the outermost EndUpdate repaints. EndUpdate with no matching BeginUpdate is
			// ignored. Example: two BeginUpdate calls and two EndUpdate calls count 2, 1, 0 and
			// repaint once, at 0.
			if (updateCount > 0 && --updateCount == 0)
				Invalidate();
		}

		public void RequestInvalidate()
		{
			if (updateCount == 0)
				Invalidate();
		}

		/// <summary>
		/// Turns an absolute rectangle into client coordinates, rounds it and adds a small margin
		/// so anti-aliased edges are repainted too.
		/// </summary>
		internal void InvalidateRange(RectangleF absRect)
		{
			PointF a = ConvertAbsToView(absRect.Location);
			PointF b = ConvertAbsToView(new PointF(absRect.Right, absRect.Bottom));
			Invalidate(Rectangle.Round(RectangleF.FromLTRB(a.X, a.Y, b.X, b.Y)).Inflated(2));
		}

		#endregion

		#region Mouse and hovering

		internal Point MouseLocation { get; private set; }

		internal GVObject MouseOverObject { get { return mouseOverObject; } }

		internal int MouseOverCmtBoxIdx { get; private set; }

		public IElement CurrentMouseOverElement
		{
			get
			{
				GVElement element = mouseOverObject as GVElement;
				// The context element is drawn as the surrounding frame and never counts as the
				// hovered element.
				return element != null && element != contextElement ? element : null;
			}
		}

		public IPinConnection CurrentMouseOverConnection
		{
			get { return mouseOverObject as GVPinConnection; }
		}

		public IPin CurrentMouseOverPin
		{
			get { return mouseOverObject as GVPin; }
		}

		// Allowing element or pin drops lets drops reach OnDragDrop; clearing them leaves AllowDrop as the caller set it.
		bool allowElementDrop, allowPinDrop;
		public bool AllowElementDrop { get { return allowElementDrop; } set { allowElementDrop = value; AllowDrop |= value; } }
		public bool AllowPinDrop { get { return allowPinDrop; } set { allowPinDrop = value; AllowDrop |= value; } }

		/// <summary>Finds the object under the mouse and marks it hovered; the comment box under the mouse is found when nothing else is.</summary>
		internal void UpdateHovering()
		{
			// Gadgets is sorted bottom to top, so reversing it lets the topmost gadgets come first
			// when hit testing.
			PointF abs = ConvertViewToAbs(MouseLocation);
			List<IGraphGadget> gadgets = Gadgets.Reverse().Cast<IGraphGadget>().ToList();
			HitTestResult hit = HitTestResult.GetBestResultAtPoint(abs, gadgets);
			GVObject newObject = hit == null ? null : hit.ObjectHit;
			int newBoxIndex = -1;
			// Comment boxes are checked only when no gadget was hit. The highest index that
			// contains the point wins.
			if (newObject == null && contextElement != null)
			{
				List<ElementCommentBox> boxes = contextElement.commentBoxes;
				for (int i = boxes.Count - 1; i >= 0; i--)
				{
					if (boxes[i].Bounds.Contains(abs))
					{
						newBoxIndex = i;
						break;
					}
				}
			}
			if (newObject != mouseOverObject)
			{
				// The object that is no longer hovered goes back to selected or normal drawing,
				// depending on whether it is in the selection.
				if (mouseOverObject != null)
					mouseOverObject.DrawState = selectedElements.Contains(mouseOverObject as GVElement) ? DrawState.Selected : DrawState.Normal;
				mouseOverObject = newObject;
				// A selected object keeps its selected look while hovered.
				if (mouseOverObject != null && !selectedElements.Contains(mouseOverObject as GVElement))
					mouseOverObject.DrawState = DrawState.Hover;
				Invalidate();
			}
			if (newBoxIndex != MouseOverCmtBoxIdx)
			{
				MouseOverCmtBoxIdx = newBoxIndex;
				Invalidate();
			}
		}

		internal void SetCursor(Cursor cursor)
		{
			if (Cursor != cursor)
				Cursor = cursor;
		}

		internal void SetResizeCursor(bool right, bool bottom, bool left, bool top)
		{
			// Diagonal combinations come first. For example right and bottom together give the
			// NW-SE cursor, and right alone gives the horizontal one.
			if ((right && bottom) || (left && top))
				SetCursor(Cursors.SizeNWSE);
			else if ((right && top) || (left && bottom))
				SetCursor(Cursors.SizeNESW);
			else if (right || left)
				SetCursor(Cursors.SizeWE);
			else if (top || bottom)
				SetCursor(Cursors.SizeNS);
			else
				SetCursor(Cursors.Default);
		}

		internal void HideTooltip()
		{
			// shownToolTip remembers the text on display, so hiding a tooltip that is not showing
			// does nothing.
			if (shownToolTip != null)
			{
				shownToolTip = null;
				toolTip.Hide(this);
			}
		}

		private void UpdateTooltip()
		{
			string text = null;
			GVElement element = mouseOverObject as GVElement;
			GVPin pin = mouseOverObject as GVPin;
			GVPinConnection connection = mouseOverObject as GVPinConnection;
			GVElementErrorIcon errorIcon = mouseOverObject as GVElementErrorIcon;
			// The element the hovered thing belongs to: the element itself, the pin's element or
			// the error icon's element.
			IElement owner = element ?? (pin != null ? pin.Element : errorIcon != null ? errorIcon.Element : null);
			// The element's own customization is asked first, with the absolute pointer position.
			if (owner != null && owner.ElementGadgetCustomization != null)
				owner.ElementGadgetCustomization.RequestTooltip(out text, ConvertViewToAbs(MouseLocation));
			// ToolTipRequested is asked only when the customization gave no text and something is
			// actually hovered.
			if (text == null && mouseOverObject != null && ToolTipRequested != null)
				text = ToolTipRequested(element, null, pin, connection, errorIcon);
			if (text == null)
				HideTooltip();
			else if (text != shownToolTip)
			{
				shownToolTip = text;
				// Shown below the pointer at once: Mono pops a control's tooltip up only as the pointer enters the control.
				toolTip.Show(text, this, MouseLocation.X, MouseLocation.Y + 20);
			}
		}

		private void StartState(IActiveState state, string command)
		{
			activeState = state;
			// Capturing the mouse lets moves and the button release reach the state even outside
			// the control.
			Capture = true;
			if (UserModificationStarted != null)
				UserModificationStarted(command);
		}

		private void EndState(bool isAborting)
		{
			// activeState is cleared before EndAction, so a second call during the ending finds no
			// state and returns at once.
			IActiveState state = activeState;
			if (state == null)
				return;
			activeState = null;
			try
			{
				state.EndAction(isAborting);
			}
			finally
			{
				state.Dispose();
				Capture = false;
				SetCursor(Cursors.Default);
				VisibilityChanged();
				if (UserModificationEnded != null)
					UserModificationEnded();
			}
		}

		private void AbortActiveState()
		{
			EndState(true);
		}

		protected override void OnMouseDown(MouseEventArgs e)
		{
			base.OnMouseDown(e);
			// Taking focus here lets key handling such as Escape and F2 reach this control.
			Focus();
			MouseLocation = e.Location;
			mouseDownLocation = e.Location;
			mouseDragged = false;
			// While a state runs, a right click aborts it and other presses are ignored.
			if (activeState != null)
			{
				if (e.Button == MouseButtons.Right)
					AbortActiveState();
				return;
			}
			// Hover is refreshed here because the checks below depend on what is under the pointer
			// now.
			UpdateHovering();
			if (e.Button == MouseButtons.Middle)
			{
				StartState(new PanningState(this), "Pan view");
				return;
			}
			if (e.Button != MouseButtons.Left)
				return;
			HideTooltip();
			PointF abs = ConvertViewToAbs(MouseLocation);
			GVElement element = mouseOverObject as GVElement;
			// Alt+click only reports the element and starts nothing; Alt+click on empty space does
			// nothing.
			if ((ModifierKeys & Keys.Alt) != 0)
			{
				if (element != null && AltSelected != null)
					AltSelected(element);
				return;
			}
			// Pins take priority over everything below them. When connections may not be created,
			// pressing a pin does nothing.
			if (mouseOverObject is GVPin)
			{
				if (UserCanCreateConnections)
					StartState(ConnectingStateBase.Create(this, mouseOverObject), "Create connection");
				return;
			}
			GVPinConnection connection = mouseOverObject as GVPinConnection;
			if (connection != null)
			{
				// Dragging a connection changes one of its ends. The connection must not be
				// read-only, and ValidateConnectionModification may veto it.
				if (UserCanCreateConnections && !connection.IsReadOnly
					&& (ValidateConnectionModification == null || ValidateConnectionModification(connection)))
					StartState(ConnectingStateBase.Create(this, connection), "Modify connection");
				return;
			}
			// Ctrl toggles, Shift adds, and a plain click selects only this element unless it is
			// already selected, so a group drag keeps the whole selection. The SelectionChanged
			// event is raised once below, for each branch that changes the selection.
			if (element != null && element != contextElement)
			{
				bool changed = true;
				if ((ModifierKeys & Keys.Control) != 0)
				{
					if (selectedElements.Contains(element))
						DeselectElement(element);
					else
						SelectElement(element, true, false);
				}
				else if ((ModifierKeys & Keys.Shift) != 0)
					SelectElement(element, true, false);
				else if (!selectedElements.Contains(element))
					SelectElement(element, false, false);
				else
					changed = false;
				if (changed)
					HandleSelectionChanged();
				// Moving starts only if the element is still selected after the toggle and is not
				// frozen. A Ctrl+click that deselects therefore starts no drag.
				if (selectedElements.Contains(element) && !element.IsFrozen)
					StartState(new MovingElementsState(this), "Move elements");
				return;
			}
			// From here on, the press hit no element or only the context frame. Being near any
			// edge of that frame starts a resize.
			ElementGadget context = ContextElementGadget;
			if (context != null && (context.IsNearRightFrameEdge(abs) || context.IsNearLeftFrameEdge(abs)
				|| context.IsNearBottomFrameEdge(abs) || context.IsNearTopFrameEdge(abs)))
			{
				StartState(new ResizingContextElementState(this), "Resize element");
				return;
			}
			if (MouseOverCmtBoxIdx >= 0)
			{
				RectangleF box = contextElement.commentBoxes[MouseOverCmtBoxIdx].Bounds;
				// The grip is 8 screen pixels at any zoom, since it is divided by the scale. For
				// example at scale 2 it covers the last 4 units of the box.
				float grip = 8 / viewScale;
				if (abs.X >= box.Right - grip && abs.Y >= box.Bottom - grip)
					StartState(new ResizingCommentBoxState(this), "Resize comment box");
				else
					StartState(new MovingCommentBoxState(this), "Move comment box");
				return;
			}
			// Shift on empty space creates a comment box, but only when a context element exists
			// to own it.
			if ((ModifierKeys & Keys.Shift) != 0 && contextElement != null)
			{
				StartState(new CreatingCommentBoxState(this), "Create comment box");
				return;
			}
			// Without Ctrl, a rubber-band selection replaces the current selection; with Ctrl it
			// adds to it.
			if ((ModifierKeys & Keys.Control) == 0)
				ClearSelection();
			StartState(new SelectingState(this), "Select elements");
		}

		protected override void OnMouseMove(MouseEventArgs e)
		{
			base.OnMouseMove(e);
			MouseLocation = e.Location;
			// Only a move with a button held, more than 3 from the press point, marks a drag, so
			// small jitter still counts as a click.
			if (e.Button != MouseButtons.None && NxDistance(mouseDownLocation, e.Location) > 3)
				mouseDragged = true;
			if (activeState != null)
			{
				// The active state handles the move alone; hover, tooltip and cursor stay as they
				// were.
				activeState.OnMouseMove(e);
				return;
			}
			UpdateHovering();
			UpdateTooltip();
			ElementGadget context = ContextElementGadget;
			PointF abs = ConvertViewToAbs(MouseLocation);
			// Only when nothing is hovered does the cursor show a resize shape near the context
			// frame's edges.
			if (mouseOverObject == null && context != null)
				SetResizeCursor(context.IsNearRightFrameEdge(abs), context.IsNearBottomFrameEdge(abs), context.IsNearLeftFrameEdge(abs), context.IsNearTopFrameEdge(abs));
			else
				SetCursor(Cursors.Default);
		}

		private static float NxDistance(Point a, Point b)
		{
			// Passes both points to TelmeVex.NxCommon.Distance and returns its result.
			return TelmeVex.NxCommon.Distance(a, b);
		}

		protected override void OnMouseUp(MouseEventArgs e)
		{
			base.OnMouseUp(e);
			MouseLocation = e.Location;
			if (activeState != null)
			{
				// The state is ended first; the click events below still fire when no drag
				// happened.
				EndState(false);
			}
			if (e.Button == MouseButtons.Left && !mouseDragged)
			{
				if (LeftMouseClicked != null)
					LeftMouseClicked();
			}
			else if (e.Button == MouseButtons.Right && !mouseDragged)
			{
				// Hover is refreshed, so the comment box menu opens for the box under the release
				// point.
				UpdateHovering();
				if (RightMouseClicked != null)
					RightMouseClicked();
				if (MouseOverCmtBoxIdx >= 0)
					ShowCommentBoxMenu(e.Location);
			}
		}

		protected override void OnMouseDoubleClick(MouseEventArgs e)
		{
			base.OnMouseDoubleClick(e);
			if (e.Button != MouseButtons.Left)
				return;
			MouseLocation = e.Location;
			// The second press of a double click has already started a state in OnMouseDown; it is
			// aborted so the double click does not act as a drag.
			AbortActiveState();
			UpdateHovering();
			PointF abs = ConvertViewToAbs(MouseLocation);
			GVElement element = mouseOverObject as GVElement;
			GVPin pin = mouseOverObject as GVPin;
			GVPinConnection connection = mouseOverObject as GVPinConnection;
			GVElementErrorIcon errorIcon = mouseOverObject as GVElementErrorIcon;
			// The element's customization may take the double click for itself by returning true.
			if (element != null && element.ElementGadgetCustomization != null
				&& element.ElementGadgetCustomization.LeftMouseDoubleClickedHandler(abs))
				return;
			// A double click on a comment box with nothing else under it opens the box editor
			// instead of raising the event.
			if (mouseOverObject == null && MouseOverCmtBoxIdx >= 0)
			{
				EditCommentBox(MouseOverCmtBoxIdx);
				return;
			}
			if (LeftMouseDoubleClicked != null)
				LeftMouseDoubleClicked(element, pin, connection, errorIcon);
		}

		/// <summary>Zooms around the point under the mouse.</summary>
		protected override void OnMouseWheel(MouseEventArgs e)
		{
			base.OnMouseWheel(e);
			PointF before = ConvertViewToAbs(e.Location);
			// Each notch multiplies or divides the scale by 1.2, within the limits.
			float scale = Math.Max(ScaleMinimum, Math.Min(ScaleMaximum, viewScale * (e.Delta > 0 ? 1.2f : 1 / 1.2f)));
			// Keeps the absolute point under the pointer fixed. Example: at scale 1 with top-left
			// (0, 0) and the pointer at (100, 50), the new scale is 1.2 and the top-left becomes
			// (16.67, 8.33), so (100, 50) still maps to absolute (100, 50).
			SetView(new PointF(before.X - e.X / scale, before.Y - e.Y / scale), scale);
		}

		protected override void OnMouseLeave(EventArgs e)
		{
			base.OnMouseLeave(e);
			HideTooltip();
		}

		protected override bool IsInputKey(Keys keyData)
		{
			// Escape is claimed as an input key, so it reaches OnKeyDown instead of being handled
			// as a dialog key.
			return (keyData & Keys.KeyCode) == Keys.Escape || base.IsInputKey(keyData);
		}

		protected override void OnKeyDown(KeyEventArgs e)
		{
			base.OnKeyDown(e);
			// Escape aborts a running drag, like a right click does.
			if (e.KeyCode == Keys.Escape && activeState != null)
			{
				AbortActiveState();
				return;
			}
			// F2 with no modifier renames, and only when exactly one element is selected; all
			// other keys go to KeyDownEvent.
			if (e.KeyCode == Keys.F2 && e.Modifiers == Keys.None && selectedElements.Count == 1)
			{
				BeginRenameElement(selectedElements[0]);
				return;
			}
			if (KeyDownEvent != null)
				KeyDownEvent(e.KeyCode, e.Modifiers);
		}

		/// <summary>
		/// Opens a text box over the element's header. Enter accepts a name that CheckElementName
		/// allows, sets it and reports ElementRenamed; Escape or leaving the box cancels.
		/// </summary>
		private void BeginRenameElement(GVElement element)
		{
			// ElementRenaming may veto the rename, and read-only elements cannot be renamed.
			if (element.IsReadOnly || (ElementRenaming != null && !ElementRenaming(new IElement[] { element })))
				return;
			EnsureLayout();
			ElementGadget gadget = GetElementGadget(element);
			if (gadget == null)
				return;
			PointF topLeft = ConvertAbsToView(gadget.FrameBounds.Location);
			// The editor covers the header at the current zoom and is at least 80 pixels wide.
			TextBox editor = new TextBox
			{
				Text = element.Header,
				Bounds = new Rectangle(Point.Round(topLeft), new Size((int)Math.Max(80, gadget.FrameBounds.Width * viewScale), (int)(HeaderHeight * viewScale))),
			};
			// done makes finish run only once. Removing the editor moves focus away, and the
			// LostFocus that follows would otherwise call finish a second time.
			bool done = false;
			Action<bool> finish = accept =>
			{
				if (done)
					return;
				string name = editor.Text;
				// A new name that CheckElementName rejects beeps and keeps the editor open; an
				// unchanged name is never checked.
				if (accept && name != element.Header && CheckElementName != null && !CheckElementName(element, name))
				{
					System.Media.SystemSounds.Beep.Play();
					return;
				}
				done = true;
				// renameEditor is cleared before focus returns, so IsEditing is false again by
				// then.
				renameEditor = null;
				Controls.Remove(editor);
				editor.Dispose();
				Focus();
				// Cancelling, or keeping the old name, sets nothing and raises no event.
				if (!accept || name == element.Header)
					return;
				element.Header = name;
				if (ElementRenamed != null)
					ElementRenamed(element, name);
			};
			editor.KeyDown += (s, a) =>
			{
				if (a.KeyCode == Keys.Enter)
					finish(true);
				else if (a.KeyCode == Keys.Escape)
					finish(false);
			};
			// Clicking elsewhere cancels, just like Escape.
			editor.LostFocus += (s, a) => finish(false);
			renameEditor = editor;
			Controls.Add(editor);
			editor.SelectAll();
			editor.Focus();
		}

		protected override void OnDragOver(DragEventArgs drgevent)
		{
			base.OnDragOver(drgevent);
			// Drag events give screen coordinates, so they are converted to client coordinates
			// before hit testing.
			MouseLocation = PointToClient(new Point(drgevent.X, drgevent.Y));
			UpdateHovering();
			// The drop is refused unless a handler below accepts it.
			drgevent.Effect = DragDropEffects.None;
			GVPin pin = mouseOverObject as GVPin;
			// A hovered pin takes priority; otherwise the element under the pointer, or the
			// context element, receives the drop together with the absolute point. With no context
			// element at the top level, that target is null.
			if (pin != null && AllowPinDrop && PinDragOver != null)
				drgevent.Effect = PinDragOver(pin, drgevent.Data);
			else if (AllowElementDrop && ElementDragOver != null)
				drgevent.Effect = ElementDragOver(CurrentMouseOverElement ?? contextElement, (PointD)ConvertViewToAbs(MouseLocation), drgevent.Data);
		}

		protected override void OnDragDrop(DragEventArgs drgevent)
		{
			base.OnDragDrop(drgevent);
			MouseLocation = PointToClient(new Point(drgevent.X, drgevent.Y));
			UpdateHovering();
			GVPin pin = mouseOverObject as GVPin;
			if (pin != null && AllowPinDrop && PinDrop != null)
				PinDrop(pin, drgevent.Data);
			else if (AllowElementDrop && ElementDrop != null)
				ElementDrop(CurrentMouseOverElement ?? contextElement, (PointD)ConvertViewToAbs(MouseLocation), drgevent.Data);
		}

		#endregion

		#region Comment boxes

		private void EditCommentBox(int index)
		{
			// The context element owns the boxes, so it must be modifiable; the box is written
			// back at its index only when the dialog reports a change.
			if (!RaiseTryEnsureElementModifiable(contextElement))
				return;
			ElementCommentBox box = contextElement.commentBoxes[index];
			if (CommentBoxDialog.EditCommentBox(ref box))
			{
				contextElement.commentBoxes[index] = box;
				VisibilityChanged();
				RaiseElementCommentBoxesChanged(contextElement);
			}
		}

		private void ShowCommentBoxMenu(Point location)
		{
			// The index and owner are captured when the menu opens, so later hover changes do not
			// change what the menu items act on.
			int index = MouseOverCmtBoxIdx;
			GVElement owner = contextElement;
			ContextMenuStrip menu = new ContextMenuStrip();
			menu.Items.Add("Edit...", null, (s, a) => EditCommentBox(index));
			menu.Items.Add("Bring to front", null, (s, a) => ChangeCommentBoxOrder(owner, index, true));
			menu.Items.Add("Send to back", null, (s, a) => ChangeCommentBoxOrder(owner, index, false));
			menu.Items.Add("Delete", null, (s, a) =>
			{
				if (!RaiseTryEnsureElementModifiable(owner))
					return;
				// Deleting shifts the later indices, so the box selection is dropped.
				SelectedCommentBoxIndices.Clear();
				owner.RemoveCommentBox(index);
				RaiseElementCommentBoxesChanged(owner);
			});
			if (ExtendCommentBoxContextMenu != null)
				ExtendCommentBoxContextMenu(this, menu, owner.commentBoxes[index]);
			menu.Show(this, location);
		}

		private void ChangeCommentBoxOrder(GVElement owner, int index, bool toFront)
		{
			if (!RaiseTryEnsureElementModifiable(owner))
				return;
			// Reordering changes the indices, so the box selection is dropped.
			SelectedCommentBoxIndices.Clear();
			owner.ChangeCommentBoxZPos(index, toFront);
			RequestInvalidate();
			RaiseElementCommentBoxesChanged(owner);
		}

		#endregion

		#region Painting

		protected override void OnPaint(PaintEventArgs e)
		{
			Graphics g = e.Graphics;
			g.Clear(BackColor);
			// Layout is ensured before drawing, since model changes only mark it dirty.
			EnsureLayout();
			GraphicsState state = g.Save();
			// The translate is applied to points first, then the scale, which matches
			// ConvertAbsToView: a point p is drawn at (p - topLeftViewPos) * viewScale.
			g.ScaleTransform(viewScale, viewScale);
			g.TranslateTransform(-topLeftViewPos.X, -topLeftViewPos.Y);
			RectangleF view = ViewRectangle;
			// Gadgets outside the view are skipped; the rest are painted bottom to top by ZIndex.
			List<ITopLevelGraphGadget> visible = gadgetMap.Values.Where(v => v.VisibleBounds.IntersectsWith(view)).OrderBy(v => v.ZIndex).ToList();
			// All underlays come before any gadget body, so no underlay is drawn over another
			// gadget.
			foreach (ITopLevelGraphGadget gadget in visible)
				gadget.PaintUnderlay(g);
			foreach (ITopLevelGraphGadget gadget in visible)
				gadget.Paint(g);
			// Element connections are drawn on top of all gadgets.
			PaintElementConnections(g);
			ConnectingStateBase connecting = activeState as ConnectingStateBase;
			// A connection being dragged may have no entry in the map or may lie outside the view,
			// so it is painted here directly.
			if (connecting != null && connecting.DraggedPinConnectionGadget != null && !visible.Contains(connecting.DraggedPinConnectionGadget))
				connecting.DraggedPinConnectionGadget.Paint(g);
			SelectingState selecting = activeState as SelectingState;
			if (selecting != null && !selecting.SelectionRange.IsEmpty)
			{
				using (SolidBrush brush = new SolidBrush(Color.FromArgb(48, SelectionRectangleColor)))
					g.FillRectangle(brush, selecting.SelectionRange);
				// A pen width of 1 / viewScale keeps the outline one pixel wide at any zoom.
				using (Pen pen = new Pen(SelectionRectangleColor, 1 / viewScale))
					g.DrawRectangle(pen, selecting.SelectionRange);
			}
			CreatingCommentBoxState creating = activeState as CreatingCommentBoxState;
			// The dashed preview appears only once the drag has changed the new comment box.
			if (creating != null && creating.DraggedCmtBoxChanged)
			{
				using (Pen pen = new Pen(CommentHighlightColor, 1 / viewScale) { DashStyle = DashStyle.Dash })
					g.DrawRectangle(pen, creating.DraggedCommentBox.Bounds);
			}
			// The saved state is restored before base.OnPaint, so Paint handlers draw in client
			// coordinates.
			g.Restore(state);
			base.OnPaint(e);
		}

		/// <summary>Element connections are drawn as straight arrows between the shown elements' frames.</summary>
		private void PaintElementConnections(Graphics g)
		{
			foreach (GVElementConnection connection in elementConnections)
			{
				ElementGadget from = GetElementGadget(connection.From);
				ElementGadget to = GetElementGadget(connection.To);
				// Only connections between two shown children are drawn; connections that touch
				// the context element are skipped.
				if (from == null || to == null || from.IsContextElement || to.IsContextElement)
					continue;
				// The line runs from the middle of the source frame's right edge to the middle of
				// the target frame's left edge.
				PointF a = new PointF(from.FrameBounds.Right, from.FrameBounds.Y + from.FrameBounds.Height / 2);
				PointF b = new PointF(to.FrameBounds.Left, to.FrameBounds.Y + to.FrameBounds.Height / 2);
				Color color = connection.IsHighlighted ? HighlightPen.Color : connection.Color;
				using (Pen pen = new Pen(color, ConnectionWidth))
				{
					if (connection.ShowArrowHead)
						pen.CustomEndCap = new AdjustableArrowCap(3, 3);
					g.DrawLine(pen, a, b);
				}
				if (connection.BallPosition.HasValue)
				{
					// The ball sits at fraction t along the line. Example: from (100, 50) to (300,
					// 150) with t = 0.5 it is centred at (200, 100), with a diameter of 8 units.
					float t = connection.BallPosition.Value;
					PointF p = new PointF(a.X + (b.X - a.X) * t, a.Y + (b.Y - a.Y) * t);
					using (SolidBrush brush = new SolidBrush(color))
						g.FillEllipse(brush, p.X - 4, p.Y - 4, 8, 8);
				}
			}
		}

		protected override void OnFontChanged(EventArgs e)
		{
			base.OnFontChanged(e);
			// Text sizes change with the font, so the bounds are recomputed.
			VisibilityChanged();
		}

		protected override void OnHandleCreated(EventArgs e)
		{
			base.OnHandleCreated(e);
			// Bounds are recomputed once the window handle exists.
			layoutDirty = true;
		}

		protected override void Dispose(bool disposing)
		{
			if (disposing)
			{
				// The state is aborted before the gadgets it may use are disposed.
				AbortActiveState();
				foreach (ITopLevelGraphGadget gadget in gadgetMap.Values.ToList())
					gadget.Dispose();
				gadgetMap.Clear();
				toolTip.Dispose();
			}
			base.Dispose(disposing);
		}

		#endregion
	}
}
