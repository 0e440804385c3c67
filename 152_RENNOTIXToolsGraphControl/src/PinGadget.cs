/*
 * Positions, hit-tests and paints one pin of an element. Update caches the pin's midpoint,
 * computed from the element's frame, the header height, the pin index and the placement. All other
 * geometry (hit bounds, visual rectangle, connection anchors) derives from that cached point, so
 * it stays stale until Update runs again. Left and right pins are drawn as circles with a caption
 * and an optional hover bar. Top and bottom pins are drawn as a circle or square on a short handle
 * line, and connected pins get a centre dot. Sizes come from the owning GraphControl, whose shared
 * PinBackBrush is recoloured before every fill.
 */
using System;
using System.Drawing;
using System.Drawing.Drawing2D;
using RENNOTIX.Tools.Base;
using RENNOTIX.ToolsBase.Controls;
using TelmeVex;
using Placement = RENNOTIX.Tools.GraphControl.Placement;

namespace RENNOTIX.Tools.GraphControl
{
    internal class PinGadget : IGraphGadget
    {
        /// <summary>
        /// The midpoint is computed from the element gadget's frame as it stands when the pin is
        /// constructed.
        /// </summary>
        public PinGadget(GraphControl graphControl, ElementGadget elementGadget, GVPin pin, int pinIndex)
        {
            this.graphControl = graphControl;
            this.elementGadget = elementGadget;
            this.pin = pin;
            this.pinIndex = pinIndex;
            Update();
        }

        public void Update()
        {
            this.midPoint = CalculateMidPoint();
        }

        /// <summary>
        /// A square pre-check rejects far points cheaply before the exact distance is measured. Its
        /// half-size widens as the view zooms out.
        /// </summary>
        public HitTestResult HitTest(PointF pos)
        {
            // check bounds first
            if (!CurrentHitTestBounds.Contains(pos))
            {
                return null;
            }

            // if it passed, calculate distance
            float distance = Math.Max(0, TelmeVex.NxCommon.Distance(pos, MidPoint) - HitTestRadiusInside);
            // The distance is measured from the edge of the pin circle and clamped at 0. With a
            // radius of 5, a point 8 px from the centre scores 3. Any point inside the circle
            // scores 0, which ends GetBestResultAtPoint's search.
            return new HitTestResult(elementGadget, pin, distance);
        }

        public void Paint(Graphics g)
        {
            // Any placement other than Left or Right is painted as a top or bottom pin.
            if (pin.Placement == Placement.Left || pin.Placement == Placement.Right)
            {
                PaintLeftRightPin(g);
            }
            else
            {
                PaintTopBottomPin(g);
            }
        }

        public PointF MidPoint
        {
            get { return midPoint; }
        }

        public RectangleF CurrentHitTestBounds
        {
            get
            {
                var mrect = new RectangleF(MidPoint, new SizeF(0, 0));
                mrect = mrect.Inflated(HitTestRadiusOutsideAtCurrentZoomLevel);
                return mrect;
            }
        }

        /// <summary>
        /// The same square computed at graphControl.ScaleMinimum. Because 3/scale grows as the
        /// scale falls, a smaller scale gives wider bounds.
        /// </summary>
        public RectangleF HitTestBoundsAtMaxZoomOut
        {
            get
            {
                var mrect = new RectangleF(MidPoint, new SizeF(0, 0));
                mrect = mrect.Inflated(HitTestRadiusAtMaxZoomOut);
                return mrect;
            }
        }

        public RectangleF VisualPinRect
        {
            get
            {
                var mrect = new RectangleF(MidPoint, new SizeF(0, 0));
                mrect = mrect.Inflated(PinRadius);
                return mrect;
            }
        }

        /// <summary>
        /// Where outgoing connections attach. For side pins this is a point right of the pin by
        /// radius plus spacing, whichever side the pin is on. A Top pin uses the upper edge of its
        /// circle, and a Bottom pin uses the point where its handle meets the frame.
        /// </summary>
        public PointF ConnectFromPosition
        {
            get
            {
                switch (pin.Placement)
                {
                    case Placement.Left:
                    case Placement.Right:
                        return MidPoint + new SizeF(PinRadius + PinSpacing, 0);
                    case Placement.Top:
                        return MidPoint - new SizeF(0, PinRadius);
                    case Placement.Bottom:
                        return MidPoint - new SizeF(0, PinRadius + PinHandleLength);
                }
                // An unknown placement reports a debug failure and falls back to PointF.Empty.
                G2Debug.Fail("Unknown pin placement {0}", pin.Placement);
                return PointF.Empty;
            }
        }

        /// <summary>
        /// Where incoming connections attach, mirroring ConnectFromPosition. Side pins use a point
        /// to their left, a Top pin uses the frame edge, and a Bottom pin uses the lower edge of
        /// its circle.
        /// </summary>
        public PointF ConnectToPosition
        {
            get
            {
                switch (pin.Placement)
                {
                    case Placement.Left:
                    case Placement.Right:
                        return MidPoint - new SizeF(PinRadius + PinSpacing, 0);
                    case Placement.Top:
                        return MidPoint + new SizeF(0, PinRadius + PinHandleLength);
                    case Placement.Bottom:
                        return MidPoint + new SizeF(0, PinRadius);
                }
                G2Debug.Fail("Unknown pin placement {0}", pin.Placement);
                return PointF.Empty;
            }
        }

        public GVPin Pin
        {
            get { return pin; }
        }

        public void DebugDraw(Graphics g)
        {
            using (var hitTestRectPen = new Pen(Color.DarkGray))
            using (var visualRectPen = new Pen(Color.Gray))
            {
                g.DrawRectangle(hitTestRectPen, CurrentHitTestBounds);
                g.DrawRectangle(visualRectPen, VisualPinRect);
                DebugDrawPoint(ConnectFromPosition, Color.Green, g);
                DebugDrawPoint(ConnectToPosition, Color.Red, g);
                DebugDrawPoint(MidPoint, Color.Gray, g);
            }
        }

        private PointF CalculateMidPoint()
        {
            // A non-empty entity type header adds a second header row.
            float headerHeight = graphControl.HeaderHeight + (elementGadget.Element.EntityTypeHeader != string.Empty ? graphControl.HeaderHeight : 0);
            // Side pins stack downward from the header. Example: HeaderHeight 20 with a type
            // header gives 40; with VerticalPinDistance 16, pin 2 then sits 40 + 4 + 8 + 32 = 84
            // below the frame top.
            float topPinDistance = headerHeight + 4 + VerticalPinDistance / 2 + pinIndex * VerticalPinDistance;
            // Top and bottom pins line up from the rounded corner, one HorizontalPinDistance
            // apart.
            float leftRightOffset = graphControl.ElementRounding + HorizontalPinDistance / 2 + pinIndex * HorizontalPinDistance;
            // Context elements put side pins on the frame edge itself; other elements inset them
            // by 3 px plus the pin radius.
            float horizontalMargin = elementGadget.IsContextElement ? 0 : 3 + PinRadius;

            switch (pin.Placement)
            {
                case Placement.Left:
                    return elementGadget.FrameBounds.Location + new SizeF(horizontalMargin, topPinDistance);
                case Placement.Right:
                    return elementGadget.FrameBounds.Location + new SizeF(elementGadget.FrameBounds.Width - horizontalMargin - 1, topPinDistance);
                case Placement.Top:
                    // Top pins float above the frame by the handle length plus the radius, so the
                    // handle reaches back down to the frame.
                    PointF result = elementGadget.FrameBounds.Location + new SizeF(leftRightOffset, -PinHandleLength - PinRadius);
                    if (elementGadget.IsContextElement)
                    {
                        // On context elements, top pins start after the context header.
                        result.X += elementGadget.ContextHeaderWidth;
                    }
                    return result;
                case Placement.Bottom:
                    return elementGadget.FrameBounds.Location + new SizeF(leftRightOffset, elementGadget.FrameBounds.Height + PinHandleLength + PinRadius);
            }
            G2Debug.Fail("Unknown pin placement {0}", pin.Placement);
            return PointF.Empty;
        }

        private static void DebugDrawPoint(PointF point, Color color, Graphics g)
        {
            DebugDrawPoint(point, color, g, 1);
        }

        private static void DebugDrawPoint(PointF point, Color color, Graphics g, int size)
        {
            using (var brush = new SolidBrush(color))
            {
                var rect = new RectangleF(point, new Size(0, 0));
                rect = rect.Inflated(size);
                g.FillRectangle(brush, rect.X, rect.Y, rect.Width, rect.Height);
            }
        }

        private void PaintLeftRightPin(Graphics g)
        {
            // The source side is Right for context elements and Left otherwise. The caption goes
            // right of the pin on the source side and left of it on the other side.
            bool isSourceSide = pin.Placement == (elementGadget.IsContextElement ? Placement.Right : Placement.Left);
            bool isHover = pin.DrawState == DrawState.Hover;

            // The caption width gets 1 added and is then truncated to whole pixels, so 37.6
            // becomes 38.
            float pinTextWidth = (int)(g.MeasureString(pin.Caption, graphControl.Font).Width + 1);
            var sf = new StringFormat(StringFormatFlags.NoWrap) { LineAlignment = StringAlignment.Center};

            var textDrawRect = new RectangleF()
            {
                X = isSourceSide ? (VisualPinRect.Right + PinSpacing) : (VisualPinRect.Left - PinSpacing - pinTextWidth),
                Y = MidPoint.Y - VerticalPinDistance / 2,
                Width = pinTextWidth,
                Height = VerticalPinDistance
            };

            // text alignment
            sf.Alignment = isSourceSide ? StringAlignment.Near : StringAlignment.Far;

            if (isHover)
            {                
                var hoverHighlightRect = textDrawRect;
                // The hover bar extends past the text by the pin size plus two spacings on the
                // pin's side, covering the pin, and by 3 px on the other side.
                float extraSpaceAtEnd = PinSize + 2 * PinSpacing;
                if (isSourceSide)
                {
                    hoverHighlightRect = ExpandRect(hoverHighlightRect, extraSpaceAtEnd, 3f, 0, 0); 
                }
                else
                {
                    hoverHighlightRect = ExpandRect(hoverHighlightRect, 3f, extraSpaceAtEnd, 0, 0);
                }
                using (var path = NxPaint.RoundedHBarPath(hoverHighlightRect))
                {
                    g.FillPath(graphControl.PinHoverBrush, path);
                    g.DrawPath(graphControl.PinHoverPen, path);
                }
            }

            // PinBackBrush is shared, so its colour must be set right before each fill.
            var innerColor = pin.InnerColor;
            graphControl.PinBackBrush.Color = innerColor;
            g.FillEllipse(graphControl.PinBackBrush, VisualPinRect);

            g.DrawEllipse(graphControl.PinFramePen, VisualPinRect);
            if (pin.IsConnected)
            {
                PaintDotInsidePin(g);
            }

            // A frozen element takes precedence over selection, and context elements never use the
            // selected text brush.
            Brush textBrush;
            if (elementGadget.Element.IsFrozen)
            {
                textBrush = graphControl.FrozenElementTextBrush;
            }
            else if (elementGadget.DrawState == DrawState.Selected && !elementGadget.IsContextElement)
            {
                textBrush = graphControl.SelectedElementTextBrush;
            }
            else
            {
                textBrush = graphControl.ElementTextBrush;
            }
            // Disposes the StringFormat created above once the caption is drawn.
            using (sf)
            {
                g.DrawString(pin.Caption, graphControl.Font, textBrush, textDrawRect, sf);
            }
        }

        private void PaintTopBottomPin(Graphics g)
        {
            PointF end, end2;
            // The handle runs PinHandleLength from the edge of the circle toward the element: down
            // from a Top pin and up from a Bottom pin, ending on the frame.
            if (pin.Placement == Placement.Top)
            {
                PointF mp = MidPoint;
                end = new PointF(mp.X, MidPoint.Y + PinRadius);
                end2 = end + new SizeF(0, PinHandleLength);
            }
            else
            {
                PointF mp = MidPoint;
                end = new PointF(mp.X, MidPoint.Y - PinRadius);
                end2 = end - new SizeF(0, PinHandleLength);
            }

            // Smoothing is off so the handle line and square pins render on whole pixels; round
            // pins switch to antialiasing below.
            g.SmoothingMode = SmoothingMode.None;

            g.DrawLine(graphControl.PinHandlePen, end, end2);
            if (pin.IsSquare)
            {
                g.SmoothingMode = SmoothingMode.None;
                // On hover, a glow outline is drawn first. The pin is then filled with its colour
                // lightened by a factor of 1.4 and framed with the hover pen.
                if (pin.DrawState == DrawState.Hover)
                {
                    g.DrawRectangle(graphControl.GlowPen, VisualPinRect);
                    var innerColor = NxColors.LightenColor(pin.InnerColor, 1.4f);
                    graphControl.PinBackBrush.Color = innerColor;
                    g.FillRectangle(graphControl.PinBackBrush, VisualPinRect);
                    g.DrawRectangle(graphControl.PinHoverFramePen, VisualPinRect);
                }
                else
                {
                    graphControl.PinBackBrush.Color = pin.InnerColor;
                    g.FillRectangle(graphControl.PinBackBrush, VisualPinRect);
                    g.DrawRectangle(graphControl.PinFramePen, VisualPinRect);
                }
            }
            else
            {
                g.SmoothingMode = SmoothingMode.AntiAlias;
                // Same hover treatment as for square pins, applied to the round shape.
                if (pin.DrawState == DrawState.Hover)
                {
                    g.DrawEllipse(graphControl.GlowPen, VisualPinRect);
                    var innerColor = NxColors.LightenColor(pin.InnerColor, 1.4f);
                    graphControl.PinBackBrush.Color = innerColor;
                    g.FillEllipse(graphControl.PinBackBrush, VisualPinRect);
                    g.DrawEllipse(graphControl.PinHoverFramePen, VisualPinRect);

                }
                else
                {
                    graphControl.PinBackBrush.Color = pin.InnerColor;
                    g.FillEllipse(graphControl.PinBackBrush, VisualPinRect);
                    g.DrawEllipse(graphControl.PinFramePen, VisualPinRect);
                }
            }
            if (pin.IsConnected)
            {
                PaintDotInsidePin(g);
            }
        }

        /// <summary>
        /// Marks a connected pin with a centred dot sized from PinDotSize and drawn in the frame
        /// colour. The dot is square or round to match the pin.
        /// </summary>
        private void PaintDotInsidePin(Graphics g)
        {
            g.SmoothingMode = SmoothingMode.AntiAlias;
            var dotRect = new RectangleF(MidPoint, new SizeF());
            float size = graphControl.PinDotSize / 2f;
            dotRect = dotRect.Inflated(size);
            graphControl.PinBackBrush.Color = graphControl.PinFrameColor;
            if (pin.IsSquare)
            {
                g.FillRectangle(graphControl.PinBackBrush, dotRect);
            }
            else
            {
                g.FillEllipse(graphControl.PinBackBrush, dotRect);
            }
        }

        /// <summary>
        /// Grows a rectangle outward by a separate amount on each side. For example, left 3 and
        /// right 10 turn X=50, Width=40 into X=47, Width=53.
        /// </summary>
        private static RectangleF ExpandRect(RectangleF hoverHighlightRect, float left, float right, float top, float bottom)
        {
            RectangleF r = hoverHighlightRect;
            r.X -= left;
            r.Width += left + right;
            r.Y -= top;
            r.Height += top + bottom;
            return r;
        }

        /// <summary>
        /// The extra hit margin beyond the pin radius, larger when zoomed out. Scale 1 gives 8 and
        /// scale 0.25 gives 17; a scale of 0 yields positive infinity through float division.
        /// </summary>
        private static float HitTestExtraRadiusAtZoomLevel(float viewScale)
        {
            return 5f + 3f * (1f / viewScale);
        }

        private float PinSize
        {
            get
            {
                return graphControl.PinSize;
            }
        }

        private float PinRadius
        {
            get
            {
                return PinSize / 2f;
            }
        }

        private float PinSpacing
        {
            get
            {
                return graphControl.PinSpacing;
            }
        }

        private float PinHandleLength
        {
            get
            {
                return graphControl.PinHandleLength;
            }
        }

        private float VerticalPinDistance
        {
            get
            {
                return elementGadget.VerticalPinDistance;
            }
        }

        /// <summary>
        /// The spacing between neighbouring top or bottom pins; for example, PinSize 10 and
        /// PinSpacing 4 give 14.
        /// </summary>
        private float HorizontalPinDistance
        {
            get
            {
                return PinSize + PinSpacing;
            }
        }

        /// <summary>
        /// returns the radius of pin.
        /// </summary>
        private float HitTestRadiusInside
        {
            get
            {
                return PinRadius;
            }
        }

        private float HitTestExtraRadiusAtCurrentZoomLevel
        {
            get { return HitTestExtraRadiusAtZoomLevel(graphControl.ViewScale); }
        }

        /// <summary>
        /// The half-size of the current hit square; with radius 5 at scale 1 it is 5 + 8 = 13.
        /// </summary>
        private float HitTestRadiusOutsideAtCurrentZoomLevel
        {
            get { return HitTestRadiusInside + HitTestExtraRadiusAtCurrentZoomLevel; }
        }

        private float HitTestRadiusAtMaxZoomOut
        {
            get { return HitTestRadiusInside + HitTestExtraRadiusAtZoomLevel(graphControl.ScaleMinimum); }
        }

        readonly GraphControl graphControl;
        ElementGadget elementGadget;
        GVPin pin;
        /// <summary>
        /// Offsets the pin along its edge in steps of VerticalPinDistance or HorizontalPinDistance.
        /// </summary>
        int pinIndex;
        /// <summary>
        /// Cached by Update; every position property reads it.
        /// </summary>
        private PointF midPoint;
    }
}
