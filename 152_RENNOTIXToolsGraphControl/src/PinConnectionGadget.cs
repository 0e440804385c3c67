/*
 * Draws one connection between two element pins as a cubic Bezier curve, optionally ending in an
 * arrowhead. It also serves as the rubber band while a new connection is dragged from a pin to a
 * free point. UpdatePaths first recomputes the end and control points from the pins' connect
 * positions, then builds the line and arrowhead paths. CalculateBounds places the index badge on
 * the curve. During a drag there is no PinConnection, so the stored fromPin and the loose end
 * point set by SetEnd drive the geometry until EndDrag attaches the finished connection.
 */
using System;
using System.Drawing;
using System.Drawing.Drawing2D;
using RENNOTIX.Tools.G2Utility;
using RENNOTIX.ToolsBase.Controls;
using TelmeVex;
using TelmeVex.Math2D;

namespace RENNOTIX.Tools.GraphControl
{
    internal sealed class PinConnectionGadget : ConnectionGadgetBase
    {
        /// <summary>
        /// Wraps an existing connection: both element gadgets are looked up on the control, and the
        /// orientation is taken from the connection itself.
        /// </summary>
        public PinConnectionGadget(GraphControl control, GVPinConnection c)
            : base(control, c)
        {
            this.isHorizontal = c.IsHorizontal;
            this.fromPin = c.FromGVPin;
            FromElementGadget = GraphControl.GetElementGadget(c.FromGVElement);
            ToElementGadget = GraphControl.GetElementGadget(c.ToGVElement);
        }

        /// <summary>
        /// Starts a dragged connection that has no target yet. The curve is horizontal when the
        /// source pin sits on the left or right side, and vertical otherwise.
        /// </summary>
        public PinConnectionGadget(GraphControl control, GVPin fromPin, PointF endPoint)
            : base(control, null)
        {
            this.isHorizontal = fromPin.Placement == Placement.Left || fromPin.Placement == Placement.Right;
            this.fromPin = fromPin;
            FromElementGadget = GraphControl.GetElementGadget(fromPin.GVElement);
            ToElementGadget = null;
            this.endPoint = endPoint;
        }

        public GVPinConnection PinConnection
        {
            get { return (GVPinConnection)GVConnectionBase; }
            set { GVConnectionBase = value; }
        }

        public ElementGadget FromElementGadget
        { get; private set; }

        public ElementGadget ToElementGadget
        { get; private set; }

        /// <summary>
        /// Moves the loose end of a dragged connection and recomputes bounds, so the rubber band
        /// follows the given point.
        /// </summary>
        internal void SetEnd(PointF point)
        {
            this.endPoint = point;
            CalculateBounds(null);
        }

        /// <summary>
        /// Detaches the target and the connection, so UpdatePoints falls back to fromPin and the
        /// free endPoint. Bounds are not recomputed here.
        /// </summary>
        internal void BeginDrag()
        {
            ToElementGadget = null;
            PinConnection = null;
        }

        /// <summary>
        /// Attaches the finished connection and its target element gadget. It then recomputes
        /// bounds so the curve moves onto the target pin.
        /// </summary>
        internal void EndDrag(GVPinConnection c)
        {
            PinConnection = c;
            ToElementGadget = GraphControl.GetElementGadget(c.ToGVElement);
            CalculateBounds(null);
        }

        /// <summary>
        /// The order matters: the line and arrowhead paths read the points that UpdatePoints
        /// writes, and the base update runs last.
        /// </summary>
        protected override void UpdatePaths()
        {
            UpdatePoints();
            UpdateLinePath();
            UpdateArrowHeadPath();
            base.UpdatePaths();
        }

        /// <summary>
        /// The badge position is taken from the points last written by UpdatePoints.
        /// </summary>
        public override void CalculateBounds(Graphics g)
        {
            base.CalculateBounds(g);
            UpdateIndexDrawPoint();
        }

        public override void Paint(Graphics g)
        {
            // A connection touching an element whose customization hides pins is not drawn at all,
            // badges included.
            if (PinConnection != null)
            {
                if (PinConnection.FromElement.ElementGadgetCustomization != null && !PinConnection.FromElement.ElementGadgetCustomization.ShowPins)
                {
                    return;
                }

                if (PinConnection.ToElement.ElementGadgetCustomization != null && !PinConnection.ToElement.ElementGadgetCustomization.ShowPins)
                {
                    return;
                }
            }
            base.Paint(g);
            if (Index.HasValue)
            {
                PaintIndex(g);
            }
            // The highlight-count badge appears only while the connection is highlighted and more
            // than one highlight is counted.
            if (IsHighlighted && GVConnectionBase.HighlightCount > 1)
            {
                PaintHighlightCount(g);
            }
        }

        /// <summary>
        /// Draws the connection index in a circle at the badge point. This happens only when the
        /// gadget is not in the Normal state or the pointer is over the source pin.
        /// </summary>
        private void PaintIndex(Graphics g)
        {
            if (DrawState == DrawState.Normal && GraphControl.CurrentMouseOverPin != fromPin)
            {
                return;
            }
            var rect = new RectangleF(indexDrawPoint, SizeF.Empty);
            // The badge size scales with the font height: 0.5 * height + 3.5, so a 13 px font
            // gives 10.
            float size = GraphControl.Font.Height * 0.5f + 3.5f;
            rect = rect.Inflated(size);
            g.FillEllipse(Brushes.White, rect);
            using (var pen = new Pen(GraphControl.ConnectorPen.Color, 2))
            {
                g.DrawEllipse(pen, rect);
            }
            using (var sf = new StringFormat() { Alignment = StringAlignment.Center, LineAlignment = StringAlignment.Center })
            {
                rect.Width += 1;
                rect.Height += 1;
                g.DrawString(PinConnection.Index.ToString(), GraphControl.Font, Brushes.Black, rect, sf);
            }
        }

        /// <summary>
        /// The same badge as PaintIndex, but using a larger 0.65 font factor and the highlight
        /// colour, and showing HighlightCount.
        /// </summary>
        private void PaintHighlightCount(Graphics g)
        {
            var rect = new RectangleF(indexDrawPoint, SizeF.Empty);
            float size = GraphControl.Font.Height * 0.65f + 3.5f;
            rect = rect.Inflated(size);
            g.FillEllipse(Brushes.White, rect);
            using (var pen = new Pen(GraphControl.HighlightPen.Color, 2))
            {
                g.DrawEllipse(pen, rect);
            }
            using (var sf = new StringFormat() { Alignment = StringAlignment.Center, LineAlignment = StringAlignment.Center })
            {
                rect.Width += 1;
                rect.Height += 1;
                g.DrawString(GVConnectionBase.HighlightCount.ToString(), GraphControl.Font, GraphControl.HighlightPen.Brush, rect, sf);
            }
        }

        /// <summary>
        /// With a connection, both ends come from the element gadgets' pin positions. During a drag
        /// only the start is computed, and endPoint keeps the value from SetEnd or the constructor.
        /// </summary>
        private void UpdatePoints()
        {
            if (PinConnection != null)
            {
                startPoint = FromElementGadget.GetFromPinConnectionPosition(PinConnection.FromGVPin);
                endPoint = ToElementGadget.GetToPinConnectionPosition(PinConnection.ToGVPin);
            }
            else
            {
                startPoint = FromElementGadget.GetFromPinConnectionPosition(fromPin);
            }
            arrowHeadPointTip = endPoint;

            // The control-point reach is the larger axis distance times ConnectionRoundness,
            // truncated and capped at 500. For example, dx 200, dy 50 and roundness 0.5 give 100.
            float extraLen = Math.Min(500, (int)(Math.Max(Math.Abs(endPoint.X - startPoint.X), Math.Abs(endPoint.Y - startPoint.Y)) * GraphControl.ConnectionRoundness));

            if (isHorizontal)
            {
                if (ShowArrowHead)
                {
                    // The arrowhead base corners sit 14 px left of the tip and 7 px above and
                    // below it, so a horizontal arrow points right.
                    arrowHeadPoint1 = arrowHeadPointTip;
                    arrowHeadPoint1.X -= 14;
                    arrowHeadPoint1.Y -= 7;
                    arrowHeadPoint2 = arrowHeadPointTip;
                    arrowHeadPoint2.X -= 14;
                    arrowHeadPoint2.Y += 7;
                    // The curve stops one pixel inside the arrowhead base (tip.X - 13) instead of
                    // running to the tip.
                    endPoint.X = arrowHeadPoint1.X + 1;
                }
                  
                // A horizontal curve leaves the start to the right and enters the end from the
                // left.
                controlPoint1 = startPoint;
                controlPoint1.X += extraLen;

                controlPoint2 = endPoint;
                controlPoint2.X -= extraLen;

                // A connection is backwards when its end lies left of its start. With nearly level
                // ends its curve would fold onto itself, so both control points move down by the
                // same correction.
                if (startPoint.X > endPoint.X)
                {
                    float extraVertical = GetSelfConnectionCorrection(startPoint.Y, endPoint.Y);
                    controlPoint1.Y += extraVertical;
                    controlPoint2.Y += extraVertical;
                }
            }
            else
            {
                if (ShowArrowHead)
                {
                    // A vertical arrowhead points up: its base corners sit 14 px below the tip and
                    // 7 px to either side.
                    arrowHeadPoint1 = arrowHeadPointTip;
                    arrowHeadPoint1.Y += 14;
                    arrowHeadPoint1.X -= 7;
                    arrowHeadPoint2 = arrowHeadPointTip;
                    arrowHeadPoint2.Y += 14;
                    arrowHeadPoint2.X += 7;
                    endPoint.Y = arrowHeadPoint1.Y - 1;
                }

                // A vertical curve rises out of the start, with its control point above it, and
                // approaches the end from below.
                controlPoint1 = startPoint;
                controlPoint1.Y -= extraLen;

                controlPoint2 = endPoint;
                controlPoint2.Y += extraLen;

                // Here backwards means the end lies below the start; both control points then
                // shift right by the same correction.
                if (startPoint.Y < endPoint.Y)
                {
                    float extraHorizontal = GetSelfConnectionCorrection(startPoint.X, endPoint.X);
                    controlPoint1.X += extraHorizontal;
                    controlPoint2.X += extraHorizontal;
                }
            }
        }

        /// <summary>
        /// The arrowhead path is rebuilt only while arrowheads are shown.
        /// </summary>
        private void UpdateArrowHeadPath()
        {
            if (ShowArrowHead)
            {
                ArrowHeadPath = new GraphicsPath();
                ArrowHeadPath.AddPolygon(new[] { arrowHeadPointTip, arrowHeadPoint1, arrowHeadPoint2 });
            }
        }

        private void UpdateLinePath()
        {
            LinePath = new GraphicsPath();
            LinePath.AddBezier(startPoint, controlPoint1, controlPoint2, endPoint);
            // Flatten replaces the Bezier in the path with line segments.
            LinePath.Flatten();
        }

        private void UpdateIndexDrawPoint()
        {
            // A fixed weighted blend of the four curve points. The weights sum to 1, so the badge
            // moves with the curve and stays inside the hull of its control points.
            var p = 0.148877f * (NxVector2F)startPoint + 0.396069f * (NxVector2F)controlPoint1 + 0.351231f * (NxVector2F)controlPoint2 + 0.103823f * (NxVector2F)endPoint;
            this.indexDrawPoint = (PointF)p;
        }

        /// <summary>
        /// The offset for backwards connections fades as the two ends move apart. A difference of 0
        /// clamps (80-0)/40 = 2 to 1, giving 20. A difference of 60 gives 0.5, so 10. A difference
        /// of 80 or more gives 0.
        /// </summary>
        private static float GetSelfConnectionCorrection(float start, float end)
        {
            float diff = Math.Abs(start - end);
            float f2 = (80 - diff) / 40;
            return G2Math.Clamp(f2, 0, 1) * 20;
        }

        /// <summary>
        /// Null while no connection is attached, which hides the index badge during a drag.
        /// </summary>
        private int? Index
        {
            get
            {
                if (PinConnection == null)
                {
                    return null;
                }
                return PinConnection.Index;
            }
        }

        /// <summary>
        /// Kept because PinConnection is null during a drag, while the start point and badge
        /// visibility still need the source pin.
        /// </summary>
        readonly GVPin fromPin;
        readonly bool isHorizontal;
        /// <summary>
        /// Geometry written by UpdatePoints and read by the path builders and badge placement;
        /// during a drag, endPoint is the free end.
        /// </summary>
        PointF startPoint, endPoint, controlPoint1, controlPoint2, arrowHeadPointTip, arrowHeadPoint1, arrowHeadPoint2;

        private PointF indexDrawPoint = PointF.Empty;
    }
}
