/*
 * A graph node drawn as a box with a header, pins on its sides, child elements, comment boxes and
 * an optional error icon. Most setters notify the owning control in one of two ways.
 * Layout-affecting changes (text, icon, position, pins) call GraphControl.VisibilityChanged.
 * Purely visual changes go through Invalidate, which repaints only when the control reports the
 * element visible. Connection queries are not stored here but filtered on demand from the
 * control's connection collections, using Parent links to tell internal from external connections.
 * Element-to-element connections are also indexed per opposite element in a multimap.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Drawing;
using RENNOTIX.Tools.Base;
using RENNOTIX.Tools.G2Utility;

namespace RENNOTIX.Tools.GraphControl
{
    /// <summary>
    /// Represents a visual box that can expanded, collapsed and have pins attached.
    /// </summary>
    sealed class GVElement : GVTopLevelObject, IElement, IDisposable
    {
        /// <summary>
        /// Pins in creation order; PinsOnSide and GetPins filter this list by Placement.
        /// </summary>
        readonly List<GVPin> pins = new List<GVPin>();
        readonly List<GVElement> children = new List<GVElement>();
        /// <summary>
        /// ChangeCommentBoxZPos treats the end of this list as the front and index 0 as the back.
        /// </summary>
        internal readonly List<ElementCommentBox> commentBoxes = new List<ElementCommentBox>();

        /// <summary>
        /// Keyed by the element at the other end of each element connection; one key can hold
        /// several connections, e.g. two separate A→B lines both stored under B in A's map.
        /// </summary>
        readonly MultiMap<GVElement, GVElementConnection> elementConnectionsMap =
            new MultiMap<GVElement, GVElementConnection>();

        bool isExpandable = true;
        bool showBorderWhenExpanded = true;
        SizeF expandedSize = SizeF.Empty;
        PointF expandedOrigin = PointF.Empty;
        SizeF minimumExpandedSize = SizeF.Empty;

        string headerText = "(New Element)",
            entityTypeHeaderText = @"Entity Type",
            comment = "";

        Color headerColor = Color.LightBlue,
            headerTextColor = Color.Empty,
            backgroundColor = Color.Empty,
            frameColor = Color.Empty;

        GVElementErrorIcon errorIcon;
        bool isSemiTransparent;
        bool isHighlighted;
        bool isFrozen;
        bool isReadOnly;
        Image icon;
        bool isExpanded;
        String stateValue = "Foo";
        bool displayState;

        internal GVElement(GraphControl graphControl, GVElement parent)
        {
            GraphControl = graphControl;
            Parent = parent;
            // Replaces the LightBlue field initializer with the control's default header color.
            headerColor = graphControl.DefaultElementHeaderColor;
            ResetDrawState();
        }

        public override string ToString()
        {
            return Header ?? "";
        }

        public void Dispose()
        {
            // Each comment box is disposed; the list itself is left in place.
            commentBoxes.ForEach(box => box.Dispose());
        }

        internal void ResetDrawState()
        {
            DrawState = DrawState.Normal;
            // Elements reset to ZIndex 20 while connections reset to 0; the reset also returns
            // every pin to DrawState.Normal.
            ZIndex = 20;
            foreach (GVPin pin in pins)
                pin.ResetDrawState();
        }

        internal void AddChild(GVElement e)
        {
            children.Add(e);
        }

        internal void RemoveChild(GVElement e)
        {
            children.Remove(e);
        }

        internal void RemoveAllChildren()
        {
            children.Clear();
        }

        public IEnumerable<GVPin> PinsOnSide(Placement side)
        {
            // Lazy filter: the result reflects the pins list when it is enumerated, not when this
            // method is called.
            return pins.Where(pin => pin.Placement == side);
        }

        public GVElementErrorIcon ErrorIconElement
        {
            get { return errorIcon; }
        }

        internal void ContentChanged()
        {
            GraphControl.VisibilityChanged();
        }

        /// <summary>
        /// Repaints only when GraphControl.IsVisible reports this element on screen; otherwise the
        /// new value is stored without a repaint request.
        /// </summary>
        internal void Invalidate()
        {
            // Is the graph view visible?
            if (GraphControl.IsVisible(this))
                GraphControl.RequestInvalidate();
        }

        void VisibilityChanged()
        {
            GraphControl.VisibilityChanged();
        }

        void BoundsChanged()
        {
            GraphControl.VisibilityChanged();
        }

        public IElement ParentElement
        {
            get { return Parent; }
        }

        public Image ErrorIcon
        {
            // Returns null when no error icon is set.
            get { return errorIcon == null ? null : errorIcon.IconImage; }
            set
            {
                // Each non-null assignment builds a new GVElementErrorIcon that replaces the
                // previous one, and null removes it. The repaint request bypasses Invalidate, so
                // it is sent even when the element is off screen.
                if (value != null)
                {
                    errorIcon = new GVElementErrorIcon(this) { IconImage = value };
                }
                else
                {
                    errorIcon = null;
                }
                GraphControl.RequestInvalidate();
            }
        }

        public IEnumerable<IElement> Children
        {
            get { return children.Cast<IElement>(); }
        }

        public IEnumerable<IPinConnection> ExternalConnections
        {
            get
            {
                // A top-level element (no Parent) has no external connections, so the enumeration
                // yields nothing.
                if (Parent == null)
                    yield break;
                foreach (GVPinConnection connection in GraphControl.GVPinConnections)
                {
                    // Only pin connections are enumerated; element connections are not part of
                    // GVPinConnections.
                    var conn = connection;
                    if (!conn.ConnectsToFrom(this)) continue;
                    // Keeps a connection only if its other end is this element's parent, or if
                    // both ends share a parent. With one end here, the second case means the other
                    // end is a sibling or this element itself.
                    if (!conn.ConnectsToParent(this) && !conn.UnderTheSameParent()) continue;
                    yield return conn;
                }
            }
        }

        public IEnumerable<IPinConnection> InternalPinConnections
        {
            get
            {
                // Connections with one end on this element and the other on a direct child.
                // ConnectsToChild needs an end whose parent is this element, and that end cannot
                // be this element itself.
                return
                    from conn in GraphControl.GVPinConnections
                    where conn.ConnectsToChild(this)
                    where conn.ConnectsToFrom(this)
                    select conn;
            }
        }

        public IEnumerable<IConnection> ConnectionsInside
        {
            get
            {
                // Pin connections touching a child are kept if their other end is this element, or
                // if both ends share a parent, meaning both are children of this element.
                IEnumerable<IConnection> one =
                    from conn in GraphControl.GVPinConnections
                    where conn.ConnectsToChild(this) && (conn.ConnectsToFrom(this) || conn.UnderTheSameParent())
                    select conn;
                // Element connections count as inside when their From element's parent is this
                // element; the To end is not checked.
                IEnumerable<IConnection> two =
                    from c in GraphControl.GVElementConnections
                    where c.From.ParentElement == this
                    select c;
                return one.Concat(two);
            }
        }

        public IEnumerable<IConnection> ConnectionsToFrom
        {
            get
            {
                // Covers both pin and element connections from GVConnections, in either direction.
                return
                    from connection in GraphControl.GVConnections
                    where connection.ConnectsToFrom(this)
                    select connection;
            }
        }

        public bool IsSemiTransparent
        {
            get { return isSemiTransparent; }
            set
            {
                if (value == isSemiTransparent) return;
                isSemiTransparent = value;
                Invalidate();
            }
        }

        public bool IsHighlighted
        {
            get { return isHighlighted; }
            set
            {
                if (value == isHighlighted) return;
                isHighlighted = value;
                Invalidate();
            }
        }

        public String StateValue
        {
            get { return stateValue; }
            set
            {
                // The comparison is taken before assignment, so Invalidate runs only on an actual
                // change while the value is stored either way.
                bool wasChange = stateValue != value;
                stateValue = value;
                if (wasChange)
                    Invalidate();
            }
        }

        public bool DisplayState
        {
            get { return displayState; }
            set { displayState = value; }
        }

        public bool IsFrozen
        {
            get { return isFrozen; }
            set
            {
                if (value == isFrozen) return;
                isFrozen = value;
                // Freezing notifies the control through NotifyElementFrozen instead of repainting;
                // unfreezing repaints through Invalidate.
                if (isFrozen)
                    GraphControl.NotifyElementFrozen(this);
                else
                    Invalidate();
            }
        }

        public bool IsReadOnly
        {
            get { return isReadOnly; }
            set
            {
                if (value == isReadOnly) return;
                isReadOnly = value;
            }
        }

        public bool IsExpandable
        {
            get { return isExpandable; }
            set { isExpandable = value; }
        }

        public bool ShowBorderWhenExpanded
        {
            get { return showBorderWhenExpanded; }
            set
            {
                showBorderWhenExpanded = value;
                // Only the control's current ContextElement triggers a visibility update; for
                // other elements the flag is just stored.
                if (GraphControl.ContextElement == this)
                    VisibilityChanged();
            }
        }

        public bool IsExpanded
        {
            get { return isExpanded; }
            set { isExpanded = value; }
        }

        public SizeD Size
        {
            get
            {
                // Measured fresh on every read: a Graphics is created, an ElementGadget lays out
                // the element, and its VisibleBounds width and height are returned. The using
                // block disposes the Graphics.
                using (Graphics gr = GraphControl.CreateGraphics())
                {
                    var gadget = new ElementGadget(GraphControl, this);
                    gadget.CalculateBounds(gr);
                    RectangleF bounds = gadget.VisibleBounds;
                    return new SizeD(bounds.Width, bounds.Height);
                }
            }
        }

        public SizeD ExpandedSize
        {
            get { return (SizeD) expandedSize; }
            set
            {
                expandedSize = (SizeF) value;
                BoundsChanged();
            }
        }

        public PointD ExpandedOrigin
        {
            get { return (PointD) expandedOrigin; }
            set
            {
                expandedOrigin = (PointF) value;
                BoundsChanged();
            }
        }

        public SizeD MinimumExpandedSize
        {
            get { return (SizeD) minimumExpandedSize; }
            set
            {
                minimumExpandedSize = (SizeF) value;
                // Raises the stored expanded size to the new minimum in each dimension; e.g. an
                // expanded size of 50×200 with minimum 100×100 becomes 100×200.
                if (expandedSize.Width < minimumExpandedSize.Width)
                    expandedSize.Width = minimumExpandedSize.Width;
                if (expandedSize.Height < minimumExpandedSize.Height)
                    expandedSize.Height = minimumExpandedSize.Height;
            }
        }

        public String Header
        {
            get { return headerText; }
            set
            {
                headerText = value;
                BoundsChanged();
            }
        }

        public String EntityTypeHeader
        {
            get { return entityTypeHeaderText; }
            set
            {
                entityTypeHeaderText = value;
                BoundsChanged();
            }
        }

        public Color HeaderColor
        {
            get { return headerColor; }
            set
            {
                headerColor = value;
                Invalidate();
            }
        }

        public Color HeaderTextColor
        {
            get { return headerTextColor; }
            set
            {
                headerTextColor = value;
                Invalidate();
            }
        }

        public Color BackgroundColor
        {
                get { return backgroundColor; }
                set
                {
                    backgroundColor = value;
                    Invalidate();
                }
        }

        public Color FrameColor
        {
            get { return frameColor; }
            set
            {
                frameColor = value;
                Invalidate();
            }
        }

        public Image Icon
        {
            get
            {
                return icon;
            }
            set
            {
                icon = value;
                BoundsChanged();
            }
        }

        public String Comment
        {
            get { return comment; }
            set
            {
                comment = value;
                BoundsChanged();
            }
        }

        public PointD LocalPosition
        {
            // LocalPosition is the PointD view of LocalPositionF, converted by cast in both
            // directions.
            get { return (PointD) LocalPositionF; }
            set
            {
                LocalPositionF = (PointF) value;
                BoundsChanged();
            }
        }

        public Object Tag { get; set; }

        public IElementGadgetCustomization ElementGadgetCustomization { get; set; }

        public IPin CreatePin(PinDescription pinDescription)
        {
            // The description's Name becomes the pin caption; the pin's Tag starts null.
            var pin = new GVPin(this, pinDescription.Placement, pinDescription.Name);
            pins.Add(pin);
            // A new pin changes the element's layout, so the control re-evaluates visibility.
            ContentChanged();
            return pin;
        }

        public IPin CreatePin(Placement placement, String caption)
        {
            return CreatePin(new PinDescription(placement, caption));
        }

        public void RemovePin(IPin pin)
        {
            // Connections using the pin at either end are copied to a list before removal, so the
            // removals do not run against the lazy Where over the control's collection. The cast
            // throws if pin is not a GVPin.
            List<GVPinConnection> pinConnections = GraphControl.GVPinConnections.Where(
                connection => connection.ConnectsToFromPin((GVPin) pin)).ToList();
            pinConnections.Run(connection => GraphControl.InternalRemovePinConnection(connection));
            pins.Remove((GVPin) pin);
            ContentChanged();
        }

        public void RemoveAllPins()
        {
            // BeginUpdate and EndUpdate bracket the bulk removal of connections and pins.
            GraphControl.BeginUpdate();
            // Every pin connection whose From or To pin belongs to this element is removed,
            // whichever pin it uses.
            List<GVPinConnection> pinConnections =
                GraphControl.GVPinConnections.Where(connection => connection.ConnectsToFrom(this)).ToList();
            pinConnections.Run(connection => GraphControl.InternalRemovePinConnection(connection));
            pins.Clear();
            ContentChanged();
            GraphControl.EndUpdate();
        }

        public IPin GetPinFromDisplayName(PinDescription pinDescription)
        {
            // Matches on the visible Caption, so after a caption change the lookup needs the new
            // text.
            return pins.FirstOrDefault(
                pin => pin.Placement == pinDescription.Placement && pin.Caption == pinDescription.Name);
        }

        public IPin GetPinFromDisplayName(Placement placement, string caption)
        {
            return GetPinFromDisplayName(new PinDescription(placement, caption));
        }

        public IEnumerable<IPin> GetPins(Placement placement)
        {
            return
                from pin in pins
                where pin.Placement == placement
                select pin;
        }

        public IPin GetPinFromName(PinDescription pinDescription)
        {
            // Unlike GetPinFromDisplayName, this compares the pin's Tag with the description's
            // Name via ObjectUtil.SafeEquals. Pins keep the null Tag from their constructor until
            // a caller sets it.
            return pins.FirstOrDefault(
                pin => pin.Placement == pinDescription.Placement
                       && ObjectUtil.SafeEquals(pin.Tag, pinDescription.Name));
        }

        public IPin GetPinFromName(Placement placement, string name)
        {
            return GetPinFromName(new PinDescription(placement, name));
        }

        public PointD ConvertAbsoluteToLocalPosition(PointD point)
        {
            return point;
        }

        public void AddCommentBox(ElementCommentBox cmtbox)
        {
            commentBoxes.Add(cmtbox);
            ContentChanged();
        }

        public void RemoveCommentBox(int index)
        {
            // The box is disposed before it is removed; an index out of range throws from the list
            // indexer.
            commentBoxes[index].Dispose();
            commentBoxes.RemoveAt(index);
            ContentChanged();
        }

        public void RemoveAllCommentBoxes()
        {
            // Disposes every box before clearing the list, as Dispose does.
            commentBoxes.ForEach(box => box.Dispose());
            commentBoxes.Clear();
            ContentChanged();
        }

        public void AddElementConnection(GVElementConnection elementConnection)
        {
            // The key is the element at the other end: To if this element is From, otherwise From.
            // A self-loop is keyed by this element and, because GVElementConnection registers with
            // both ends, is stored twice.
            GVElement otherElement = GetOppositeElement(elementConnection);
            if (otherElement == null) return; // can happen if both from and to are null
            elementConnectionsMap.Add(otherElement, elementConnection);
        }

        public bool HasElementConnections()
        {
            return !elementConnectionsMap.IsEmpty();
        }

        public IList<GVElementConnection> GetElementConnectionsToFrom(GVElement otherElement)
        {
            List<GVElementConnection> elementConnections;
            bool hasList = elementConnectionsMap.TryGetValues(otherElement, out elementConnections);
            // Returns a read-only view of the stored list, or an empty array when no connection to
            // otherElement is recorded.
            return hasList ? elementConnections.AsReadOnly() : new GVElementConnection[0];
        }

        public IEnumerable<GVElement> GetElementConnectedElements()
        {
            // Each connected element appears once, however many connections link it.
            return elementConnectionsMap.Keys;
        }

        private GVElement GetOppositeElement(GVElementConnection elementConnection)
        {
            // Uses reference identity to test whether this element is From; the result is cast
            // back to GVElement.
            return (GVElement) (ReferenceEquals(elementConnection.From, this) ? elementConnection.To : elementConnection.From);
        }

        public IEnumerable<GVPin> Pins
        {
            get { return pins; }
        }

        public IEnumerable<ElementCommentBox> CommentBoxes
        {
            get { return commentBoxes; }
        }

        internal void ChangeCommentBoxZPos(int idx, bool tofront)
        {
            G2Debug.Assert(idx >= 0);
            // Moves the box at idx to the end when tofront is true, or to index 0 otherwise; e.g.
            // [a, b, c] with idx 0 and tofront becomes [b, c, a].
            ElementCommentBox cmtbox = commentBoxes[idx];
            commentBoxes.RemoveAt(idx);
            if (tofront)
                commentBoxes.Add(cmtbox);
            else
                commentBoxes.Insert(0, cmtbox);
        }

        /// <summary>
        /// Set only by the constructor.
        /// </summary>
        internal GraphControl GraphControl { get; private set; }

        internal PointF LocalPositionF { get; private set; }

        internal GVElement Parent { get; private set; }
    }
}
