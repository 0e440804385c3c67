/*
 * Draws a connection between two anchors as a line with an optional filled arrowhead, and tests
 * mouse positions against it. CalculateBounds disposes every cached path, calls UpdatePaths to
 * rebuild them, then derives the visible and hit-test rectangles. Paint and HitTest read those
 * cached paths afterwards, and Paint draws nothing until a line path exists. Colors and outlines
 * follow the DrawState, highlight flag and highlight count of the attached GVConnectionBase, with
 * fixed fallbacks when none is attached. The connector pen and brush come from the GraphControl
 * and get their color set on every paint, while highlight paths are built on the first highlighted
 * paint and dropped on the next bounds pass.
 */
using System.Drawing;
using System.Drawing.Drawing2D;
using RENNOTIX.Tools.Base;
using RENNOTIX.Tools.G2Utility;
using RENNOTIX.ToolsBase.Controls;
using TelmeVex;

namespace RENNOTIX.Tools.GraphControl
{
    /// <summary>
    ///     Base class for gadgets that display connections between two anchors.
    /// </summary>
    internal abstract class ConnectionGadgetBase : DisposableUtil.ManagedStrictDisposable, ITopLevelGraphGadget
    {
        protected const int ARROWHEAD_SIZE = 14;

        /// <summary>
        /// Owner control supplying widths, zoom scales, the shared pens and brush, and the gadget
        /// map that is told when the connection changes.
        /// </summary>
        private readonly GraphControl graphControl;

        /// <summary>
        /// Connection model read for draw state, colors, z-order and highlighting; it may be null,
        /// and every reader falls back to a default then.
        /// </summary>
        private GVConnectionBase gvConnectionBase;

        /// <summary>
        /// Line bounds, joined with the arrowhead bounds when there is one; also returned as
        /// FrameBounds.
        /// </summary>
        private RectangleF visibleBounds;
        /// <summary>
        /// Visible bounds grown by half the widest hit-test pen, the one used at the minimum zoom
        /// scale, so a hit found at any zoom lies inside it.
        /// </summary>
        private RectangleF hitTestBounds;

        // Filled in by UpdatePaths
        private GraphicsPath linePath;
        /// <summary>
        /// Copy of linePath widened by a pen half the connection width, stroked in the outline
        /// color behind the line.
        /// </summary>
        private GraphicsPath linePathOutline;
        /// <summary>
        /// Copy of linePath widened by five times HighlightRadius, built by CreateHighlights and
        /// stroked behind the line while highlighted.
        /// </summary>
        private GraphicsPath linePathHighlight;
        /// <summary>
        /// Filled arrowhead shape; when null, no arrowhead is painted, included in bounds or hit.
        /// </summary>
        private GraphicsPath arrowHeadPath;
        /// <summary>
        /// Widened copy of arrowHeadPath, filled in the outline color before the arrowhead itself.
        /// </summary>
        private GraphicsPath arrowHeadPathOutline;
        /// <summary>
        /// Highlight counterpart of arrowHeadPath; stays null when arrowHeadPath was null at
        /// creation.
        /// </summary>
        private GraphicsPath arrowHeadPathHighlight;

        #region IGraphGadget Members

        public virtual void CalculateBounds(Graphics g)
        {
            // Update outlines of lines and arrowheads.
            ClearPaths();
            // UpdatePaths has to leave linePath set, because GetLineBounds reads it without a null
            // check.
            UpdatePaths();

            if (arrowHeadPath != null)
            {
                VisibleBounds = RectangleF.Union(GetLineBounds(), GetArrowHeadBounds());
            }
            else
            {
                VisibleBounds = GetLineBounds();
            }

            // Example: ConnectionWidth 4 and ScaleMinimum 0.25 give an inside width of 6 plus an
            // extra width of 40, so the bounds grow by 46 / 2 = 23.
            HitTestBounds = VisibleBounds.Inflated(HitTestWidthAtMaxZoomOut / 2);
        }

        public virtual void PaintUnderlay(Graphics g)
        {
            return;
        }

        /// <summary>
        /// The wide highlight is drawn first so the line and arrowhead are painted over it.
        /// </summary>
        public virtual void Paint(Graphics g)
        {
            if (linePath == null)
            {
                return;
            }

            g.SmoothingMode = SmoothingMode.AntiAlias;

            if (IsHighlighted)
            {
                PaintHighlight(g);
            }

            PaintLine(g);

            if (arrowHeadPath != null)
            {
                PaintArrowHead(g);
            }
        }

        /// <summary>
        /// Narrows in from the widest zoom-dependent pen to report the tightest width that still
        /// hits. Example: ConnectionWidth 2 and ViewScale 0.5 give inside width 4 and extra 20;
        /// pens of 24, then 4, then 19, 14 and 9 are tried, and a hit at 14 but not at 9 yields
        /// distance (14 - 4) / 2 = 5.
        /// </summary>
        public virtual HitTestResult HitTest(PointF pos)
        {
            // Try at our current minimum hit test width
            HitTestResult outsideResult = HitTest(pos, HitTestWidthOutsideAtCurrentZoomLevel);

            // A miss with the widest pen for this zoom means the point is not near the connection.
            if (outsideResult == null)
            {
                // This is the best we can do
                return null;
            }
            
            // See if there's an arrowhead or line visible in an area that we want to
            // place more emphasis on
            HitTestResult insideResult = HitTest(pos, HitTestWidthInside);
            // A hit at the plain inside width, or inside the arrowhead fill, beats any wider
            // result.
            if (insideResult != null)
            {
                // Found something
                return insideResult;
            }

            // See if we can do better - the direct line between two targets isn't great
            // for selection
            HitTestResult outsideResultSoFar = outsideResult;
            // Factors run from wide to narrow, so the first miss ends the search and the last hit
            // kept is the tightest.
            foreach (float extraWidthFactor in extraWidthFactors)
            {
                HitTestResult middleResult = HitTest(pos, HitTestWidthInside +
                                                          (this.HitTestExtraWidthAtCurrentZoomLevel * extraWidthFactor));
                if (middleResult == null)
                {
                    // Couldn't do any better
                    break;
                }
                outsideResultSoFar = middleResult;

                // In theory we could continue until HitTestWidthInside but experiments show that this would be very slow,
                // so we stop here
            }
            return outsideResultSoFar;
        }

        #endregion

        #region ITopLevelGraphGadget Members

        public GVTopLevelObject GVTopLevelObject
        {
            get
            {
                return GVConnectionBase;
            }
        }

        public RectangleF HitTestBounds
        {
            get
            {
                return hitTestBounds;
            }
            protected set
            {
                hitTestBounds = value;
            }
        }

        /// <summary>
        /// Same rectangle as VisibleBounds.
        /// </summary>
        public RectangleF FrameBounds
        {
            get
            {
                return visibleBounds;
            }
        }

        public RectangleF VisibleBounds
        {
            get
            {
                return visibleBounds;
            }
            protected set
            {
                visibleBounds = value;
            }
        }

        /// <summary>
        /// Normal when no connection is attached, otherwise the model's state.
        /// </summary>
        public DrawState DrawState
        {
            get
            {
                if (GVConnectionBase == null)
                {
                    return DrawState.Normal;
                }
                return GVConnectionBase.DrawState;
            }
        }

        public int ZIndex
        {
            get
            {
                if (GVConnectionBase == null)
                {
                    return 0;
                }
                return GVConnectionBase.ZIndex;
            }
        }

        #endregion

        /// <summary>
        /// Stores the connection straight into the field, bypassing the GVConnectionBase setter, so
        /// no gadget map update happens here.
        /// </summary>
        protected ConnectionGadgetBase(GraphControl graphControl, GVConnectionBase gvConnectionBase)
        {
            this.graphControl = graphControl;
            this.gvConnectionBase = gvConnectionBase;
        }

        /// <summary>
        /// Only the cached paths are released; pens and brushes read from GraphControl are left
        /// alone.
        /// </summary>
        protected override void DisposeManagedResources()
        {
            ClearPaths();
        }

        /// <summary>
        /// Builds only the outline paths, from whatever LinePath and ArrowHeadPath hold; an outline
        /// stays null when its source is null. Example: ConnectionWidth 6 widens with a 3-unit pen.
        /// </summary>
        protected virtual void UpdatePaths()
        {
            // Create outlines of lines and arrowheads around them so we can draw block-colored lines.

            // Outlines can be half the connection size
            using (Pen transparentPen = new Pen(Color.Black, (float)GraphControl.ConnectionWidth / 2))
            {
                linePathOutline = CreateOutline(this.linePath, transparentPen);
                arrowHeadPathOutline = CreateOutline(this.arrowHeadPath, transparentPen);
            }
        }

        /// <summary>
        /// Widens a clone so the source stays unchanged for filling and hit testing; the caller
        /// disposes the returned path. A null source, or a clone that is not a GraphicsPath, gives
        /// null.
        /// </summary>
        private static GraphicsPath CreateOutline(GraphicsPath path, Pen outlinePen)
        {
            if (path != null)
            {
                GraphicsPath clonedPath = path.Clone() as GraphicsPath;
                if (clonedPath != null)
                {
                    clonedPath.SafeWiden(outlinePen, new Matrix(), 1.0f);
                    return clonedPath;
                }
            }

            return null;
        }

        /// <summary>
        /// A non-null linePathHighlight means both highlight paths were already built; ClearPaths
        /// nulls it, so the next paint after a bounds pass rebuilds them.
        /// </summary>
        private void CreateHighlights()
        {
            if (linePathHighlight != null)
            {
                return;
            }

            using (Pen transparentPen = new Pen(Color.Black, (float)GraphControl.HighlightRadius * 5))
            {
                linePathHighlight = CreateOutline(this.linePath, transparentPen);
                arrowHeadPathHighlight = CreateOutline(this.arrowHeadPath, transparentPen);
            }
        }

        /// <summary>
        /// Mixes source over dest weighted by alpha / 255, truncating each term. Example: source 0,
        /// dest 255, alpha 128 gives 0 + 255 * 127 / 255 = 127; alpha 255 returns source and alpha
        /// 0 returns dest.
        /// </summary>
        private static byte Blend(byte source, byte dest, byte alpha)
        {
            return (byte)(((source * alpha) / 255) + ((dest * (255 - alpha)) / 255));
        }

        /// <summary>
        ///     Adjusts the RGB values of the specified Color by premultiplying the alpha.
        /// </summary>
        /// <param name="color">The Color to adjust.</param>
        /// <returns>The new Color.</returns>
        /// <remarks>
        ///     Since we're using GDI to draw lines and GDI ignores the alpha channel, we need to premultiply lines with alpha
        ///     ourselves.
        /// </remarks>
        private static Color PremultiplyAlpha(Color color)
        {
            // Blends each channel against white and returns an opaque color, so half-transparent
            // black comes out mid grey.
            return Color.FromArgb(Blend(color.R, Color.White.R, color.A), Blend(color.G, Color.White.G, color.A),
                                  Blend(color.B, Color.White.B, color.A));
        }

        protected GraphControl GraphControl
        {
            get
            {
                return graphControl;
            }
        }

        protected GVConnectionBase GVConnectionBase
        {
            get
            {
                return gvConnectionBase;
            }
            // Tells GraphControl both the old and the new model so its gadget lookup follows the
            // change.
            set
            {
                GVConnectionBase oldBase = gvConnectionBase;
                gvConnectionBase = value;
                GraphControl.UpdateGadgetMap(this, gvConnectionBase, oldBase);
            }
        }

        protected bool ShowArrowHead
        {
            get
            {
                // True when no connection is attached.
                return GVConnectionBase == null || GVConnectionBase.ShowArrowHead;
            }
        }

        protected bool IsHighlighted
        {
            get
            {
                // False when no connection is attached.
                return GVConnectionBase != null && GVConnectionBase.IsHighlighted;
            }
        }

        protected GraphicsPath LinePath
        {
            get
            {
                return linePath;
            }
            // Stores the path without disposing the previous one; ClearPaths is what frees cached
            // paths.
            set
            {
                linePath = value;
            }
        }

        protected GraphicsPath ArrowHeadPath
        {
            get
            {
                return arrowHeadPath;
            }
            set
            {
                arrowHeadPath = value;
            }
        }

        /// <summary>
        /// Called only when IsHighlighted, so GVConnectionBase is non-null here. Even highlight
        /// counts draw with a lightened clone of HighlightPen and odd counts with the pen itself,
        /// giving the pulse.
        /// </summary>
        private void PaintHighlight(Graphics g)
        {
            CreateHighlights();

            Pen pen = null;
            if (GVConnectionBase.HighlightCount % 2 == 0)
            {
                // Pulse effect
                pen = (Pen)GraphControl.HighlightPen.Clone();
                pen.Color = NxColors.LightenColor(GraphControl.HighlightPen.Color, 0.8f);
            }
            else
            {
                pen = GraphControl.HighlightPen;
            }

            // linePath is non-null here because Paint returns early otherwise, so
            // linePathHighlight was built from it.
            g.DrawPath(pen, linePathHighlight);
            if (arrowHeadPathHighlight != null)
            {
                g.DrawPath(pen, arrowHeadPathHighlight);
            }
        }

        /// <summary>
        /// Fills the outline shape first when the draw state has an outline color, then the
        /// arrowhead in the effective color, setting the shared brush's color each time.
        /// </summary>
        private void PaintArrowHead(Graphics g)
        {
            if (arrowHeadPath == null)
            {
                return;
            }

            SolidBrush brush = GraphControl.ConnectorBrush;

            // The effective color goes out unblended only when highlighted with no outline drawn;
            // otherwise PremultiplyAlpha blends it against white.
            bool alreadyPremultiplied = IsHighlighted;

            // Optionally draw arrowhead outline. This is a perfect permiter that is not textured.
            Color? arrowOutlineColor = GetOutlineColor();
            if (arrowOutlineColor != null)
            {
                using (SolidBrush outlineBrush = new SolidBrush(arrowOutlineColor.Value))
                {
                    g.FillPath(outlineBrush, arrowHeadPathOutline);
                }

                alreadyPremultiplied = false;
            }

            brush.Color = GetEffectiveColor();

            // Fill the arrow head
            if (!alreadyPremultiplied)
            {
                brush.Color = PremultiplyAlpha(brush.Color);
            }

            g.FillPath(brush, arrowHeadPath);
        }

        /// <summary>
        /// Same scheme as PaintArrowHead but with strokes: the shared connector pen strokes the
        /// outline path in the outline color, then is recolored to stroke linePath over it.
        /// </summary>
        private void PaintLine(Graphics g)
        {
            Pen pen = GraphControl.ConnectorPen;

            bool alreadyPremultiplied = IsHighlighted;

            // Optionally draw line outline. This is a perfect permiter that is not textured.
            Color? arrowOutlineColor = GetOutlineColor();
            if (arrowOutlineColor != null)
            {
                pen.Color = arrowOutlineColor.Value;
                g.DrawPath(pen, linePathOutline);

                alreadyPremultiplied = false;
            }

            pen.Color = GetEffectiveColor();

            // Draw the line
            if (!alreadyPremultiplied)
            {
                pen.Color = PremultiplyAlpha(pen.Color);
            }

            g.DrawPath(pen, linePath);
        }

        /// <summary>
        /// Null means no outline. Without a connection the outline is white; Hover and Selected use
        /// the model's outline color, IndirectHover mixes it with white at 0.5, and Normal,
        /// EntitySelected and other states get none.
        /// </summary>
        private Color? GetOutlineColor()
        {
            if (GVConnectionBase == null)
            {
                return Color.White;
            }

            switch (DrawState)
            {
                case DrawState.Normal:
                case DrawState.EntitySelected:
                    return null;
                case DrawState.IndirectHover:
                    return NxColors.ColorLerp(GVConnectionBase.OutlineColor, Color.White, 0.50f);
                case DrawState.Hover:
                case DrawState.Selected:
                    return GVConnectionBase.OutlineColor;
            }

            return null;
        }

        /// <summary>
        /// Black without a connection; IndirectHover mixes the model color with white at 0.8, and
        /// an unlisted state reports a debug failure and returns Color.Empty.
        /// </summary>
        private Color GetEffectiveColor()
        {
            if (GVConnectionBase == null)
            {
                return Color.Black;
            }

            switch (DrawState)
            {
                case DrawState.Normal:
                case DrawState.EntitySelected:
                case DrawState.Hover:
                case DrawState.Selected:
                    return GVConnectionBase.Color;
                case DrawState.IndirectHover:
                    return NxColors.ColorLerp(GVConnectionBase.Color, Color.White, 0.8f);
            }

            G2Debug.Fail("Unknown gadget state {0}", DrawState);
            return Color.Empty;
        }

        /// <summary>
        /// Disposes and nulls all six cached paths, including those assigned through LinePath and
        /// ArrowHeadPath.
        /// </summary>
        private void ClearPaths()
        {
            DisposableUtil.DisposeAndNull(ref linePath);
            DisposableUtil.DisposeAndNull(ref linePathOutline);
            DisposableUtil.DisposeAndNull(ref linePathHighlight);
            DisposableUtil.DisposeAndNull(ref arrowHeadPath);
            DisposableUtil.DisposeAndNull(ref arrowHeadPathOutline);
            DisposableUtil.DisposeAndNull(ref arrowHeadPathHighlight);
        }

        /// <summary>
        /// GetBounds covers only the path's points, so it is grown by half the connection width to
        /// take in the stroke.
        /// </summary>
        private RectangleF GetLineBounds()
        {
            return linePath.GetBounds().Inflated((float)GraphControl.ConnectionWidth / 2);
        }

        private RectangleF GetArrowHeadBounds()
        {
            return arrowHeadPath.GetBounds();
        }

        /// <summary>
        /// Wraps the width in a temporary pen because IsOutlineVisible measures against a pen.
        /// </summary>
        private HitTestResult HitTest(PointF pos, float hitTestWidth)
        {
            using (Pen transparentPen = new Pen(Color.Black, hitTestWidth))
            {
                return HitTest(pos, transparentPen);
            }
        }

        /// <summary>
        /// Needs linePath set. Checks in order: inside the arrowhead fill gives distance 0, near
        /// the line gives how far the pen exceeds the inside width, and near the arrowhead edge
        /// gives half the pen width. Example: a 14-unit pen with inside width 4 gives 5 on the line
        /// but 7 on the arrowhead edge.
        /// </summary>
        private HitTestResult HitTest(PointF pos, Pen hitTestPen)
        {
            if (arrowHeadPath != null && arrowHeadPath.IsVisible(pos))
            {
                return new HitTestResult(this, GVConnectionBase, 0f);
            }

            if (linePath.IsOutlineVisible(pos, hitTestPen))
            {
                return new HitTestResult(this, GVConnectionBase, (hitTestPen.Width - HitTestWidthInside) / 2);
            }

            if (arrowHeadPath != null && arrowHeadPath.IsOutlineVisible(pos, hitTestPen))
            {
                return new HitTestResult(this, GVConnectionBase, (hitTestPen.Width / 2));
            }

            return null;
        }

        private void DebugDraw(Graphics g)
        {
            using (Pen pen1 = new Pen(Color.LightGray))
            {
                using (Pen pen2 = new Pen(Color.Khaki))
                {
                    g.DrawRectangle(pen1, VisibleBounds);
                    g.DrawRectangle(pen2, HitTestBounds);
                }
            }
        }

        /// <summary>
        /// Fractions of the zoom-dependent extra width, tried from wide to narrow once the inside
        /// test misses.
        /// </summary>
        private static readonly float[] extraWidthFactors = { 0.75f, 0.50f, 0.25f };

        /// <summary>
        ///     The indent effect we need to be able to select the line for highlighting purposes.
        /// </summary>
        private float HitTestWidthInside
        {
            get
            {
                // Independent of zoom; a 4-unit connection gives 6.
                return graphControl.ConnectionWidth + 2;
            }
        }

        private float HitTestExtraWidthAtCurrentZoomLevel
        {
            get
            {
                return GetHitTestExtraWidthAtZoomLevel(graphControl.ViewScale);
            }
        }

        private float HitTestWidthOutsideAtCurrentZoomLevel
        {
            get
            {
                // Example: ConnectionWidth 4 at ViewScale 1 gives 6 + 10 = 16.
                return HitTestWidthInside + HitTestExtraWidthAtCurrentZoomLevel;
            }
        }

        private float HitTestWidthAtMaxZoomOut
        {
            get
            {
                // Smallest scale gives the largest extra width, so this is the widest hit-test
                // pen; it sizes HitTestBounds.
                return HitTestWidthInside + GetHitTestExtraWidthAtZoomLevel(graphControl.ScaleMinimum);
            }
        }

        private static float GetHitTestExtraWidthAtZoomLevel(float viewScale)
        {
            // If we have 1 visual unit / object unit, then use 10 additional units to select
            return 10.0f * (1 / viewScale);
        }
    }
}
