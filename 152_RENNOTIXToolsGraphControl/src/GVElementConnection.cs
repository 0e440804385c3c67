/*
 * A pin-less, directed line between two elements, with an optional ball marker whose position is
 * held as a fraction of the line. On construction it registers itself in the connection multimap
 * of both end elements, so each element can look up its connections by opposite element.
 */
using RENNOTIX.Tools.Base;
using RENNOTIX.Tools.G2Utility;

namespace RENNOTIX.Tools.GraphControl
{
    /// <summary>
    /// Represents a directed line from one visual element to another. 
    /// </summary>
    sealed class GVElementConnection : GVConnectionBase, IElementConnection
    {
        GVElement from;
        GVElement to;
        float? ballPosition;

        /// <summary>
        /// Construct a non-pin connection from one element to another.
        /// </summary>
        /// <param name="fromElement">This connection starts here.</param>
        /// <param name="toElement">This connection ends here.</param>
        public GVElementConnection(GVElement fromElement, GVElement toElement)
            : base(fromElement.GraphControl)
        {
            // Both ends must be stored before AddElementConnections runs, because
            // GVElement.AddElementConnection reads From and To to choose its map key.
            from = fromElement;
            to = toElement;
            AddElementConnections();
            Color = GraphControl.DefaultElementConnectionColor;
        }

        // IConnection
        public override IElement FromElement
        {
            get { return From; }
        }

        public override IElement ToElement
        {
            get { return To; }
        }

        // IElementConnection
        public IElement From
        {
            get { return from; }
        }

        public IElement To
        {
            get { return to; }
        }

        public float? BallPosition
        {
            get { return ballPosition; }
            set
            {
                if (ballPosition == value) return;
                // The setter asserts a position from 0 to 1; e.g. 0.5 passes and 1.5 fails.
                G2Debug.Assert(value >= 0 && value <= 1);
                ballPosition = value;
                GraphControl.RequestInvalidate();
            }
        }

        // Other
        void AddElementConnections()
        {
            AddElementConnection(from);
            AddElementConnection(to);
        }

        void AddElementConnection(GVElement element)
        {
            // A null end is skipped, so a connection can exist with one or both ends unregistered.
            if (element == null) return;
            element.AddElementConnection(this);
        }
    }
}
