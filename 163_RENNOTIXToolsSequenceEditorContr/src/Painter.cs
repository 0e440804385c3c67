/*
 * Paints the sequence editor control on each Paint event. It clears to the back colour and stops
 * if there is no layout or sequence; otherwise it rebuilds the track item data, then draws tracks,
 * track headers and timeline, and finally overlays the selection rectangle, the snap line and the
 * current time line, each layer over the ones before it. All geometry comes from the editor's
 * TrackLayout and all time-to-pixel mapping from editor.Time, so the painter keeps no per-paint
 * state. InvalidateItem requests a partial repaint of a single item.
 */
namespace RENNOTIX.Tools.SequenceEditorControl
{
    using System;
    using System.Collections.Generic;
    using System.Drawing;
    using System.Drawing.Drawing2D;
    using System.Windows.Forms;
    using RENNOTIX.Tools.SequenceEditorControl.ActiveStates;
    using RENNOTIX.Tools.G2Utility;
    using TelmeVex;

    /// <summary>
    /// Draws the whole control: the timeline with the play range and the current time knob, the
    /// track headers, the tracks with their items and item editors, the selection rectangle, the
    /// snap line and the current time line. The control is opaque, so every pixel is painted here.
    /// </summary>
    internal class Painter
    {
        /// <summary>
        /// Default palette. A node or item whose CustomBackColor or CustomForeColor is not
        /// Color.Empty uses that colour instead.
        /// </summary>
        private static readonly Color TimeLineBackColor = Color.FromArgb(220, 220, 220);
        private static readonly Color PlayRangeColor = Color.FromArgb(170, 200, 240);
        private static readonly Color HeaderBackColor = Color.FromArgb(235, 235, 235);
        private static readonly Color GroupBackColor = Color.FromArgb(200, 205, 215);
        private static readonly Color TrackBackColor = Color.FromArgb(245, 245, 245);
        private static readonly Color OutsidePlayRangeColor = Color.FromArgb(225, 225, 225);
        private static readonly Color ItemBackColor = Color.FromArgb(150, 180, 220);
        private static readonly Color SelectedColor = Color.FromArgb(255, 200, 80);
        private static readonly Color ErrorColor = Color.Red;
        private static readonly Color LineColor = Color.FromArgb(160, 160, 160);
        private static readonly Color CurrentTimeColor = Color.Red;

        private readonly SequenceEditorControl editor;

        public Painter(SequenceEditorControl editor)
        {
            this.editor = editor;
        }

        public Color InPlaceEditBackgroundColor
        {
            get { return SystemColors.Window; }
        }

        public Color InPlaceEditForegroundColor
        {
            get { return SystemColors.WindowText; }
        }

        /// <summary>
        /// Invalidates the area of an item, with its loops when asked, plus a small margin for the
        /// selection frame.
        /// </summary>
        public void InvalidateItem(ITrackItem item, bool withLoops)
        {
            // Before a layout exists there is no item rectangle to invalidate.
            if (editor.TrackLayout == null)
            {
                return;
            }
            Rectangle r = editor.TrackLayout.GetItemRect(item, withLoops);
            // The 2-pixel margin covers the selected border, whose 2-pixel pen reaches past the
            // item rectangle; e.g. an item at (100, 20, 50×18) invalidates (98, 18, 54×22).
            r.Inflate(2, 2);
            editor.Invalidate(r);
        }

        public void Paint(PaintEventArgs e)
        {
            Graphics g = e.Graphics;
            // The clear comes before the early return, so an editor with no layout or sequence
            // still shows a plain background rather than stale pixels.
            g.Clear(editor.BackColor);

            TrackLayout layout = editor.TrackLayout;
            if (layout == null || editor.Sequence == null)
            {
                return;
            }

            // Runs before anything reads editor.TrackItems.Items below.
            editor.TrackItems.BuildItemData();

            // Order sets stacking: headers and timeline are drawn after the tracks, and the
            // overlays go last so they lie on top.
            PaintTracks(g, layout);
            PaintTrackHeaders(g, layout);
            PaintTimeLine(g, layout);
            PaintSelectionRectangle(g, layout);
            PaintSnapLine(g, layout);
            PaintCurrentTime(g, layout);
        }

        private void PaintTimeLine(Graphics g, TrackLayout layout)
        {
            Rectangle r = layout.TimeLineRect;
            NxPaint.FillRect(g, r, TimeLineBackColor);

            // Play range band in the lower half of the timeline.
            int x0 = editor.Time.SecondsToClientPixelXFloor(editor.Sequence.PlayStart);
            int x1 = editor.Time.SecondsToClientPixelXFloor(editor.Sequence.PlayEnd());
            // The play range is clamped to the timeline's width and fills its lower half. E.g.
            // Left 150, Right 800, Top 0, Height 24, x0 100, x1 500 gives LTRB (150, 12, 500, 24).
            // A range wholly off screen has width ≤ 0 and is skipped.
            Rectangle range = Rectangle.FromLTRB(Math.Max(x0, r.Left), r.Top + r.Height / 2, Math.Min(x1, r.Right), r.Bottom);
            if (range.Width > 0)
            {
                NxPaint.FillRect(g, range, PlayRangeColor);
            }

            PaintTicks(g, r);

            using (Pen pen = new Pen(Color.Blue))
            {
                // Each play boundary line is drawn only when it falls inside the timeline
                // horizontally.
                if (x0 >= r.Left && x0 <= r.Right)
                    g.DrawLine(pen, x0, r.Top, x0, r.Bottom);
                if (x1 >= r.Left && x1 <= r.Right)
                    g.DrawLine(pen, x1, r.Top, x1, r.Bottom);
            }

            // The current time knob.
            Rectangle knob = layout.ActualTimeKnobRect;
            // An empty knob rectangle means no knob is drawn.
            if (!knob.IsEmpty)
            {
                using (Brush brush = new SolidBrush(CurrentTimeColor))
                {
                    g.FillRectangle(brush, knob);
                }
            }

            // Fills the corner above the track headers and writes the current time there,
            // left-aligned with a 4-pixel inset.
            NxPaint.FillRect(g, new Rectangle(1, 1, layout.TrackHeaderWidth, TrackLayout.TIME_LINE_HEIGHT), HeaderBackColor);
            TextRenderer.DrawText(g, editor.Time.GetTimeString(editor.CurrentTime), editor.Font,
                new Rectangle(4, 1, layout.TrackHeaderWidth - 8, TrackLayout.TIME_LINE_HEIGHT), editor.ForeColor,
                TextFormatFlags.VerticalCenter | TextFormatFlags.Left);

            using (Pen pen = new Pen(LineColor))
            {
                // Separator under the timeline, across the full display width.
                g.DrawLine(pen, 1, r.Bottom, editor.DisplayWidth, r.Bottom);
            }
        }

        /// <summary>
        /// Ticks with labels; the label step grows by 1-2-5 until labels are at least 60 pixels apart.
        /// </summary>
        private void PaintTicks(Graphics g, Rectangle r)
        {
            double pixelsPerSecond = editor.Time.PixelsPerSecond;
            // Without this guard, a zero or negative scale would keep step × pixelsPerSecond below
            // 60 forever.
            if (pixelsPerSecond <= 0)
            {
                return;
            }

            double step = 0.01;
            int factor = 0;
            // Factors alternate ×2, ×2.5, ×2, giving steps of 0.01, 0.02, 0.05, 0.1, 0.2, 0.5, 1,
            // 2, 5 and so on. At 100 px/s: 0.5 s gives 50 px (too close), so step becomes 1 s (100
            // px).
            while (step * pixelsPerSecond < 60)
            {
                step *= (factor % 3 == 1) ? 2.5 : 2;
                factor++;
            }

            // Starts at the last multiple of step at or before the left edge, so the first visible
            // tick is not skipped; e.g. an edge at 3.7 s with a 1 s step starts at 3 s.
            double t = Math.Floor(editor.Time.ClientPixelXToSeconds(r.Left) / step) * step;
            using (Pen pen = new Pen(Color.Black))
            {
                for (; ; t += step)
                {
                    int x = editor.Time.SecondsToClientPixelXFloor(t);
                    // Ticks left of the edge are skipped but still advance t; the loop ends at the
                    // first tick past the right edge.
                    if (x > r.Right)
                        break;
                    if (x < r.Left)
                        continue;
                    g.DrawLine(pen, x, r.Bottom - 6, x, r.Bottom);
                    // Minor 3-pixel tick halfway between 6-pixel major ticks, drawn only if still
                    // within the timeline.
                    int xm = editor.Time.SecondsToClientPixelXFloor(t + step / 2);
                    if (xm <= r.Right)
                        g.DrawLine(pen, xm, r.Bottom - 3, xm, r.Bottom);
                    TextRenderer.DrawText(g, editor.Time.GetTimeString(t), editor.Font, new Point(x + 2, r.Top + 2), editor.ForeColor);
                }
            }
        }

        private void PaintTrackHeaders(Graphics g, TrackLayout layout)
        {
            Rectangle headers = layout.TrackHeadersRect;
            Region oldClip = g.Clip;
            // The clip keeps rows that are partly scrolled out from spilling outside the header
            // area. It is restored before the sizer strip is painted.
            g.SetClip(headers);
            NxPaint.FillRect(g, headers, HeaderBackColor);

            foreach (ISequenceNode node in layout.VisibleNodes)
            {
                // The row is the full header row. The rectangle requested with true is the
                // indented part, and the gap between their left edges is the indent. Rows wholly
                // outside the headers are skipped.
                Rectangle row = layout.GetNodeHeaderRect(node, false);
                if (row.Bottom < headers.Top || row.Top > headers.Bottom)
                    continue;
                Rectangle r = layout.GetNodeHeaderRect(node, true);

                bool selected = editor.Selection.Contains(node);
                // Background precedence: selection, then custom colour, then group or plain header
                // colour.
                Color back = selected ? SelectedColor
                    : (node.CustomBackColor != Color.Empty ? node.CustomBackColor
                    : (node.IsTrackGroup ? GroupBackColor : HeaderBackColor));
                NxPaint.FillRect(g, r, back);

                ITrack track = node as ITrack;
                // Only nested tracks (level above 0) get their indent strip, and the track paints
                // it itself.
                if (track != null && layout.GetLevel(node) > 0)
                {
                    Rectangle indent = row;
                    indent.Width = r.Left - row.Left;
                    track.PaintIndentArea(g, indent);
                }

                Rectangle text = r;
                // Nodes with sub-nodes get an expander centred on the row height, and the text
                // moves right by the button size plus 6 pixels.
                if (!node.SubNodes.IsEmpty())
                {
                    Rectangle expander = new Rectangle(r.X + 4, r.Y + (row.Height - TrackLayout.TRACK_EXPAND_BUTTON_SIZE) / 2, TrackLayout.TRACK_EXPAND_BUTTON_SIZE, TrackLayout.TRACK_EXPAND_BUTTON_SIZE);
                    PaintExpander(g, expander, layout.GetExpanded(node));
                    text.X += TrackLayout.TRACK_EXPAND_BUTTON_SIZE + 6;
                    text.Width -= TrackLayout.TRACK_EXPAND_BUTTON_SIZE + 6;
                }
                if (node.Icon != null)
                {
                    g.DrawImage(node.Icon, text.X + 2, text.Y + (text.Height - node.Icon.Height) / 2, node.Icon.Width, node.Icon.Height);
                    text.X += node.Icon.Width + 4;
                    text.Width -= node.Icon.Width + 4;
                }

                // Without a custom text colour, dark backgrounds get white text.
                Color fore = node.HasErrors ? ErrorColor : (node.CustomForeColor != Color.Empty ? node.CustomForeColor
                    : (back.GetBrightness() < 0.4f ? Color.White : editor.ForeColor));
                if (layout.IsNodeLocked(node))
                    fore = SystemColors.GrayText;
                // NoPrefix shows '&' literally; EndEllipsis shortens names that don't fit.
                TextRenderer.DrawText(g, node.Name, editor.Font, text, fore,
                    TextFormatFlags.VerticalCenter | TextFormatFlags.Left | TextFormatFlags.EndEllipsis | TextFormatFlags.NoPrefix);

                using (Pen pen = new Pen(LineColor))
                {
                    g.DrawLine(pen, row.Left, row.Bottom - 1, row.Right, row.Bottom - 1);
                }
            }

            g.Clip = oldClip;
            // Drawn after the clip is restored, so it is not limited to the headers rectangle.
            NxPaint.FillRect(g, layout.TrackHeadersSizerRect, TimeLineBackColor);
        }

        /// <summary>
        /// White box with grey frame and a horizontal bar; a vertical bar is added when collapsed,
        /// making a plus.
        /// </summary>
        private static void PaintExpander(Graphics g, Rectangle r, bool expanded)
        {
            g.FillRectangle(Brushes.White, r);
            g.DrawRectangle(Pens.Gray, r.X, r.Y, r.Width - 1, r.Height - 1);
            int cy = r.Y + r.Height / 2;
            int cx = r.X + r.Width / 2;
            g.DrawLine(Pens.Black, r.X + 3, cy, r.Right - 4, cy);
            if (!expanded)
            {
                g.DrawLine(Pens.Black, cx, r.Y + 3, cx, r.Bottom - 4);
            }
        }

        private void PaintTracks(Graphics g, TrackLayout layout)
        {
            Rectangle tracks = layout.TracksRect;
            Region oldClip = g.Clip;
            g.SetClip(tracks);
            // The whole area starts in the outside-play-range colour. Track rows then repaint only
            // their in-range span, so time outside the play range stays darker.
            NxPaint.FillRect(g, tracks, OutsidePlayRangeColor);

            int x0 = editor.Time.SecondsToClientPixelXFloor(editor.Sequence.PlayStart);
            int x1 = editor.Time.SecondsToClientPixelXFloor(editor.Sequence.PlayEnd());

            foreach (ISequenceNode node in layout.VisibleNodes)
            {
                Rectangle row = layout.GetNodeRect(node);
                if (row.Bottom < tracks.Top || row.Top > tracks.Bottom)
                    continue;

                if (node is ITrack)
                {
                    // Same clamping to the play range as in the timeline.
                    Rectangle inRange = Rectangle.FromLTRB(Math.Max(x0, row.Left), row.Top, Math.Min(x1, row.Right), row.Bottom);
                    if (inRange.Width > 0)
                        NxPaint.FillRect(g, inRange, node.CustomBackColor != Color.Empty ? node.CustomBackColor : TrackBackColor);
                }
                else
                {
                    // Non-track nodes fill their whole row, regardless of the play range.
                    NxPaint.FillRect(g, row, GroupBackColor);
                }

                using (Pen pen = new Pen(LineColor))
                {
                    g.DrawLine(pen, row.Left, row.Bottom - 1, row.Right, row.Bottom - 1);
                }

                ITrack track = node as ITrack;
                List<ITrackItem> items;
                // A track without an entry in Items has no items to draw.
                if (track != null && editor.TrackItems.Items.TryGetValue(track, out items))
                {
                    foreach (ITrackItem item in items)
                    {
                        PaintItem(g, layout, item, tracks);
                    }
                }
            }

            g.Clip = oldClip;
        }

        private void PaintItem(Graphics g, TrackLayout layout, ITrackItem item, Rectangle clip)
        {
            Rectangle r = layout.GetItemRect(item, false);
            Rectangle withLoops = layout.GetItemRect(item, true);
            // Skips items lying wholly outside the clip: the loop extent is tested on the right,
            // the plain rectangle on the left.
            if (withLoops.Right < clip.Left || r.Left > clip.Right)
                return;

            bool selected = editor.Selection.Contains(item);
            bool locked = editor.TrackItems.IsItemLockedEx(item);

            // Loops are drawn as lighter copies after the item itself.
            if (withLoops.Width > r.Width)
            {
                // The loop band starts at the item's right edge and is capped just past the clip's
                // right edge. It is filled with the item colour at alpha 100.
                Rectangle loops = Rectangle.FromLTRB(r.Right, r.Top, Math.Min(withLoops.Right, clip.Right + 1), r.Bottom);
                using (Brush brush = new SolidBrush(Color.FromArgb(100, ItemBackColor)))
                {
                    g.FillRectangle(brush, loops);
                }
            }

            // Background precedence: range paint colour, then custom colour, then the default.
            Color back = item.CustomBackColor != Color.Empty ? item.CustomBackColor : ItemBackColor;
            TrackItemRangePaintInfo range = item.RangePaintInfo;
            if (range != null && range.BackColor != Color.Empty)
                back = range.BackColor;
            NxPaint.FillRect(g, r, back);

            if (item.Editor != null)
            {
                // An editor draws in item-local coordinates, clipped to the item's size. Save and
                // Restore undo the transform and clip before the next item; the editor replaces
                // the display text.
                GraphicsState state = g.Save();
                g.TranslateTransform(r.Left, r.Top);
                g.IntersectClip(new Rectangle(0, 0, r.Width, r.Height));
                item.Editor.Paint(g, false);
                g.Restore(state);
            }
            else if (!string.IsNullOrEmpty(item.DisplayText))
            {
                TextFormatFlags flags = TextFormatFlags.VerticalCenter | TextFormatFlags.NoPrefix | TextFormatFlags.SingleLine;
                flags |= item.TextAlignment == TrackItemTextAlignment.Right ? TextFormatFlags.Right
                    : item.TextAlignment == TrackItemTextAlignment.Center ? TextFormatFlags.HorizontalCenter : TextFormatFlags.Left;
                // Left truncation uses PathEllipsis; any other value uses EndEllipsis.
                flags |= item.TruncateEnd == TrackItemDisplayTextTruncate.Left ? TextFormatFlags.PathEllipsis : TextFormatFlags.EndEllipsis;
                Color fore = item.CustomForeColor != Color.Empty ? item.CustomForeColor : editor.ForeColor;
                if (locked)
                    fore = SystemColors.GrayText;
                TextRenderer.DrawText(g, item.DisplayText, editor.Font, r, fore, flags);
            }

            // Border precedence: selection, then errors, then border info, then dark grey. A
            // selected item gets a 2-pixel pen.
            Color border = Color.FromArgb(80, 80, 80);
            TrackItemBorderPaintInfo borderInfo = item.BorderPaintInfo;
            if (borderInfo != null && borderInfo.Color != Color.Empty)
                border = borderInfo.Color;
            if (item.HasErrors)
                border = ErrorColor;
            if (selected)
                border = SelectedColor;
            using (Pen pen = new Pen(border, selected ? 2 : 1))
            {
                // Width − 1 and Height − 1 keep a 1-pixel outline inside r.
                g.DrawRectangle(pen, r.X, r.Y, r.Width - 1, r.Height - 1);
            }
        }

        private void PaintSelectionRectangle(Graphics g, TrackLayout layout)
        {
            SelectingStateBase state = editor.ActiveState as SelectingStateBase;
            // Drawn only while the active state is selecting by rectangle.
            if (state == null || state.ItemSelecting != ItemSelecting.Rectangle)
            {
                return;
            }

            Rectangle tracks = layout.TracksRect;
            // SelRectY1 is measured from the top of the track content; the scroll offset turns it
            // into client coordinates. E.g. tracks Top 30, Y1 200, scroll 120 gives y = 110.
            int y = tracks.Top + state.SelRectY1;
            if (editor.VScrollbar.Enabled)
            {
                y -= editor.VScrollbar.Value;
            }
            int x0 = editor.Time.SecondsToClientPixelXFloor(state.SelRectT1);
            int x1 = editor.Time.SecondsToClientPixelXFloor(state.SelRectT1 + state.SelRectLength);
            Rectangle r = new Rectangle(x0, y, x1 - x0, state.SelRectHeight);

            using (Brush brush = new SolidBrush(Color.FromArgb(60, SystemColors.Highlight)))
            using (Pen pen = new Pen(SystemColors.Highlight))
            {
                g.FillRectangle(brush, r);
                g.DrawRectangle(pen, r);
            }
        }

        private void PaintSnapLine(Graphics g, TrackLayout layout)
        {
            if (!editor.TrackItems.SnapLineVisible)
            {
                return;
            }
            Rectangle tracks = layout.TracksRect;
            using (Pen pen = new Pen(Color.Green) { DashStyle = DashStyle.Dash })
            {
                // SnapLinePixelX is already a client x, so no time conversion is needed.
                g.DrawLine(pen, editor.TrackItems.SnapLinePixelX, tracks.Top, editor.TrackItems.SnapLinePixelX, tracks.Bottom);
            }
        }

        private void PaintCurrentTime(Graphics g, TrackLayout layout)
        {
            Rectangle tracks = layout.TracksRect;
            int x = editor.Time.SecondsToClientPixelXFloor(editor.CurrentTime);
            // The line is skipped when the current time is off the tracks horizontally. Otherwise
            // it runs from the timeline's top to the tracks' bottom.
            if (x < tracks.Left || x > tracks.Right)
            {
                return;
            }
            using (Pen pen = new Pen(CurrentTimeColor))
            {
                g.DrawLine(pen, x, layout.TimeLineRect.Top, x, tracks.Bottom);
            }
        }
    }
}
