/*
 * Shared state for the graph's connection lines: colors, highlight, read-only flag, arrow-head
 * visibility and a Tag. Subclasses supply the end elements through the abstract FromElement and
 * ToElement, and ConnectsToFrom and the GVElement casts build on those two. Most setters compare
 * first and, only on a real change, notify the GraphControl given to the constructor.
 */
using System;
using System.Drawing;

namespace RENNOTIX.Tools.GraphControl
{
    /// <summary>
    /// Baseclass for connections.
    /// </summary>
    abstract class GVConnectionBase : GVTopLevelObject, IConnection
    {
        // Instance fields
        readonly GraphControl graphControl;
        bool isReadOnly;
        bool isHighlighted;
        int highlightCount;
        bool showArrowHead = true;
        Color color;
        Color outlineColor;

        // Constructors
        public GVConnectionBase(GraphControl graphControl)
        {
            // The field must be set before OutlineColor is assigned, because that setter calls
            // GraphControl.RequestInvalidate through this reference.
            this.graphControl = graphControl;
            OutlineColor = GraphControl.DefaultElementConnectionOutlineColor;
            ResetDrawState();
        }

        // Reset Functions
        public void ResetDrawState()
        {
            DrawState = DrawState.Normal;
            ZIndex = 0;
        }

        // Other
        public bool ConnectsToFrom(GVElement element)
        {
            // Reference comparison against either end; for a connection A→B, passing A or B gives
            // true and any other element gives false.
            return FromElement == element || ToElement == element;
        }

        // IConnection
        public GraphControl GraphControl { get { return graphControl; } }

        public Color Color
        {
            get { return color; }
            set
            {
                if (color == value) return;
                color = value;
                GraphControl.RequestInvalidate();
            }
        }

        public Color OutlineColor
        {
            get { return outlineColor; }
            set
            {
                if (outlineColor == value) return;
                outlineColor = value;
                GraphControl.RequestInvalidate();
            }
        }

        public bool IsReadOnly
        {
            get { return isReadOnly; }
            set { isReadOnly = value; }
        }

        public bool ShowArrowHead
        {
            get { return showArrowHead; }
            set
            {
                if (showArrowHead == value) return;
                showArrowHead = value;
                // Arrow-head visibility goes through VisibilityChanged rather than a plain repaint
                // request, unlike the color and highlight setters.
                GraphControl.VisibilityChanged();
            }
        }

        public abstract IElement FromElement { get; }

        public abstract IElement ToElement { get; }

        public bool IsHighlighted
        {
            get { return isHighlighted; }
            set
            {
                if (isHighlighted == value) return;
                isHighlighted = value;
                GraphControl.RequestInvalidate();
            }
        }

        public int HighlightCount
        {
            get { return highlightCount; }
            set
            {
                if (highlightCount == value) return;
                highlightCount = value;
                GraphControl.RequestInvalidate();
            }
        }

        public void RemoveHighlight()
        {
            IsHighlighted = false;
            HighlightCount = 0;
        }

        /// <summary>
        /// Sets the flag before the count; each setter notifies separately, so changing both
        /// requests two invalidations.
        /// </summary>
        public void SetHighlight(int hightlightCount)
        {
            IsHighlighted = true;
            HighlightCount = hightlightCount;
        }

        public Object Tag { get; set; }

        public GVElement FromGVElement
        {
            // Direct cast: throws InvalidCastException if a subclass returns an IElement that is
            // not a GVElement.
            get { return (GVElement) FromElement; }
        }

        public GVElement ToGVElement
        {
            get { return (GVElement) ToElement; }
        }
    }
}
