/*
 * A connection point on one side of a GVElement, identified by Placement and Caption, with an
 * optional Tag. It counts the pin connections attached to it; GVPinConnection raises and lowers
 * that count through Connect and Disconnect, and IsConnected is true while the count is above
 * zero. Connection lists are not stored but filtered on demand from the owning control's
 * GVPinConnections.
 */
using System;
using RENNOTIX.Tools.Base;
using RENNOTIX.Tools.G2Utility;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;

namespace RENNOTIX.Tools.GraphControl
{
    /// <summary>
    /// Represents a connection position on a element's side.
    /// </summary>
    sealed class GVPin : GVObject, IPin
    {
        // Instance fields
        int connectionCount;
        bool isSquare;
        string caption;
        Color innerColor;

        // Constructors
        public GVPin(GVElement element, Placement placement, String caption)
        {
            Tag = null;
            GVElement = element;
            Placement = placement;
            this.caption = caption;
            // Starts at the control's default pin color, the same value ResetInnerColor restores.
            innerColor = element.GraphControl.DefaultPinBackColor;
        }

        // Reset Functions
        public void ResetDrawState()
        {
            DrawState = DrawState.Normal;
        }

        // Properties
        public GVElement GVElement { get; private set; }

        public bool IsHorizontal { get { return Placement == Placement.Left || Placement == Placement.Right; } }

        public bool IsConnected { get { return connectionCount > 0; } }

        public GraphControl GraphView { get { return GVElement.GraphControl; } }

        // Other
        public override string ToString()
        {
            // For example, a pin captioned "In" on an element headed "Node" gives "Node.In".
            return GVElement.Header + "." + caption;
        }

        // Functions
        public void Connect()
        {
            connectionCount++;
        }

        public void Disconnect()
        {
            connectionCount--;
            // The assert flags more Disconnect calls than Connect calls, which would push the
            // count below zero.
            G2Debug.Assert(connectionCount >= 0);
        }

        // IPin
        public IElement Element { get { return GVElement; } }

        public Placement Placement { get; private set; }

        public bool IsSquare
        {
            get { return isSquare; }
            set
            {
                isSquare = value;
                // Shape and caption affect the element's layout, so they call ContentChanged,
                // while InnerColor only repaints.
                GVElement.ContentChanged();
            }
        }

        public String Caption
        {
            get { return caption; }
            set
            {
                caption = value;
                GVElement.ContentChanged();
            }
        }

        public Object Tag { get; set; }

        public Color InnerColor
        {
            get { return innerColor; }
            set
            {
                innerColor = value;
                GVElement.Invalidate();
            }
        }

        public void ResetInnerColor()
        {
            InnerColor = GVElement.GraphControl.DefaultPinBackColor;
        }

        public IEnumerable<IPinConnection> PinConnectionsFrom
        {
            get
            {
                // Each enumeration rescans all of the control's pin connections.
                return from conn in GraphControl.GVPinConnections
                       where conn.FromGVPin == this
                       select (IPinConnection)conn;
            }
        }

        public IEnumerable<IPinConnection> PinConnectionsTo
        {
            get
            {
                return from conn in GraphControl.GVPinConnections
                       where conn.ToGVPin == this
                       select (IPinConnection)conn;
            }
        }

        public IEnumerable<IPinConnection> PinConnectionsFromTo
        {
            get
            {
                // A connection from this pin to itself appears in both halves and is returned
                // twice.
                return PinConnectionsFrom.Concat(PinConnectionsTo);
            }
        }

        public GraphControl GraphControl { get { return GVElement.GraphControl; } }
    }
}
