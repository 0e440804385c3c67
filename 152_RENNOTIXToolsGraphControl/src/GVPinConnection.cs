/*
 * A directed line between two pins, which may sit on different elements. The FromGVPin and ToGVPin
 * setters keep each pin's connection count in step: the old pin is disconnected and the new one
 * connected. Remove disconnects both current pins. Helper predicates compare the end elements'
 * Parent links so GVElement can sort connections into internal and external ones.
 */
using System;
using RENNOTIX.Tools.Base;
using RENNOTIX.Tools.G2Utility;

namespace RENNOTIX.Tools.GraphControl
{
    /// <summary>
    /// Represents a directed "connector line" from a pin on a visible element to a
    /// pin on another visible element.
    /// </summary>
    sealed class GVPinConnection : GVConnectionBase, IPinConnection
    {
        // Instance fields
        GVPin fromGVPin;
        GVPin toGVPin;
        int? index;

        // Constructors
        /// <summary>
        /// Construct a pin connection.
        /// </summary>
        /// <param name="fromPin">Connector line starts here.</param>
        /// <param name="toPin">Connector line ends here.</param>
        public GVPinConnection(GVPin fromPin, GVPin toPin)
            : base(fromPin.GVElement.GraphControl)
        {
            // Assigning through the setters connects both pins; the previous values are null, so
            // DisconnectPin does nothing here.
            FromGVPin = fromPin;
            ToGVPin = toPin;
            // Color follows the From pin's side: Top or Bottom gives the vertical default, and
            // Left or Right gives the horizontal one.
            Color = IsVertical
                        ? GraphControl.DefaultVerticalPinConnectionColor
                        : GraphControl.DefaultHorizontalPinConnectionColor;
        }

        // IConnection
        public override IElement FromElement { get { return FromGVPin.GVElement; } }

        public override IElement ToElement { get { return ToGVPin.GVElement; } }

        // Properties
        public bool ConnectsToFromPin(GVPin pin)
        {
            return FromGVPin == pin || ToGVPin == pin;
        }

        public bool UnderTheSameParent()
        {
            return (FromGVPin.GVElement.Parent == ToGVPin.GVElement.Parent);
        }

        public bool ConnectsToParent(GVElement e)
        {
            // True when either end lies on e's parent element; for a top-level e the parent is
            // null, so no end element matches.
            return (FromGVPin.GVElement == e.Parent) || (ToGVPin.GVElement == e.Parent);
        }

        /// <summary>
        /// Returns true if it connects to a direct child element of <c>e</c>.
        /// </summary>
        public bool ConnectsToChild(GVElement e)
        {
            return (FromGVPin.GVElement.Parent == e) || (ToGVPin.GVElement.Parent == e);
        }

        /// <summary>
        /// Both orientation checks look only at the From pin; the To pin's side does not matter.
        /// </summary>
        public bool IsVertical { get { return FromGVPin.Placement == Placement.Top || FromGVPin.Placement == Placement.Bottom; } }

        public bool IsHorizontal { get { return FromGVPin.Placement == Placement.Left || FromGVPin.Placement == Placement.Right; } }

        // Other
        public override String ToString()
        {
            // e.g. "Connection [A.out -> B.in]", or with Index 3, "Connection [A.out (#3) ->
            // B.in]".
            if (Index == null)
                return String.Format("Connection [{0} -> {1}]", FromGVPin, ToGVPin);
            else
                return String.Format("Connection [{0} (#{2}) -> {1}]", FromGVPin, ToGVPin, Index);
        }

        // Functions
        internal void Remove()
        {
            // Disconnects both pins but keeps the references, so From and To still return them
            // afterwards.
            FromGVPin.Disconnect();
            ToGVPin.Disconnect();
        }

        static void ConnectPin(GVPin pin)
        {
            if (pin == null) return;
            pin.Connect();
        }

        static void DisconnectPin(GVPin pin)
        {
            if (pin == null) return;
            pin.Disconnect();
        }

        // IPinConnection
        public IPin From
        {
            get { return FromGVPin; }
        }

        public IPin To
        {
            get { return ToGVPin; }
        }

        public int? Index
        {
            get { return index; }
            set
            {
                index = value;
                GraphControl.RequestInvalidate();
            }
        }

        public GVPin FromGVPin
        {
            get { return fromGVPin; }
            set
            {
                // The previous pin loses its count before the new one gains it, so assigning the
                // same pin leaves its count unchanged.
                DisconnectPin(fromGVPin);
                fromGVPin = value;
                ConnectPin(fromGVPin);
            }
        }

        public GVPin ToGVPin
        {
            get { return toGVPin; }
            set
            {
                DisconnectPin(toGVPin);
                toGVPin = value;
                ConnectPin(toGVPin);
            }
        }
    }
}
