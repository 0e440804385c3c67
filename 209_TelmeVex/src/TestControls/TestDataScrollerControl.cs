/*
 * Draws a 16 by 16 grid of numbered boxes under a row of four headers, inside the scrolling data
 * area supplied by the NxDataScroller base. The scroll position is counted in pixels in smooth
 * mode and in whole cells in hard mode. Painting and mouse hit testing both turn it into pixels by
 * multiplying by the cell pitch BoxSize + 2. OnMouseMove stores hover indices that OnPaint reads
 * to highlight one header or box. Keys switch the scroll mode or resize cells and headers; each
 * change is followed by a range update and a repaint.
 */
using System;
using System.Windows.Forms;
using System.Drawing;
using System.ComponentModel;

using TelmeVex;

namespace TelmeVex.TestControls
{
    [ToolboxItem(true)]
    public class TestDataScrollerControl : NxDataScroller, INxImageListSource
    {
        private ImageList mImageList;
        private NxImageProp mImage;
        /// <summary>
        /// Side of one grid cell in pixels. Cells sit BoxSize + 2 apart, so the default 48 gives a
        /// pitch of 50. The minus keys stop shrinking it at 16.
        /// </summary>
        private int BoxSize = 48;
        /// <summary>
        /// Height of the header row. PixelRangeToDataRange subtracts it from the visible height,
        /// and Ctrl+minus stops at 10.
        /// </summary>
        private int HeaderHeight = 25;
        /// <summary>
        /// A value of -1 means nothing is hovered. mHoverBox holds a box value from 0 to 255 and
        /// mHoverHeader a header index from 0 to 3.
        /// </summary>
        private int mHoverBox = -1, mHoverHeader = -1;
        /// <summary>
        /// When true, ScrollPos is in pixels; when false, ScrollPos counts whole cells.
        /// </summary>
        private bool mSmoothScroll = true;
        private NxMixedColor mImageColor = new NxMixedColor(Color.YellowGreen);
        private NxColorPair mImageColorPair = new NxColorPair(Color.White, Color.Black);
        private NxColor mNxColorTest = new NxColor(Color.Yellow);

        public TestDataScrollerControl()
        {
            // The image property repaints the control through its Changed event whenever it
            // changes.
            this.mImage = new NxImageProp(this);
            this.mImage.Changed += new EventHandler(mImage_Changed);
        }

        void mImage_Changed(object sender, EventArgs e)
        {
            Invalidate();
        }

        protected override void InitDataScroller()
        {
            BackColor = NxSysSkin.FrameColor.Back;
            // The top padding of 30 leaves room for the status strip that OnPaint draws in the top
            // 30 pixels.
            ScrollPadding = new Padding(7, 30, 7, 7);
            HScrollbarVisibility = NxScrollbarVisibility.WhenNeeded;
            VScrollbarVisibility = NxScrollbarVisibility.WhenNeeded;
            UpdateDataRange();
        }

        /// <summary>
        /// In smooth mode the range is 16 pitches plus a 2-pixel outer margin; with BoxSize 48 that
        /// is 16 * 50 + 2 = 802 each way. In hard mode it is 16 by 16 cell steps.
        /// </summary>
        private void UpdateDataRange()
        {
            if (mSmoothScroll)
            {
                DataRange = new Size(
                    16 * (BoxSize + 2) + 2,
                    16 * (BoxSize + 2) + 2
                );
            }
            else
            {
                DataRange = new Size(
                    16, 16
                );
            }
        }

        protected override void OnPaint(PaintEventArgs e)
        {
            BackColor = NxSysSkin.FrameColor.Back;
            Graphics gr = e.Graphics;
            gr.SmoothingMode = System.Drawing.Drawing2D.SmoothingMode.None;

            NxRect dr = ClientRectangle;
            NxPaint.FillRect(gr, dr, BackColor);
            NxPaint.DrawRect(gr, dr, Color.Black);
            Color c1 = NxColors.LightenColor(BackColor, 1.3f);
            Color c2 = NxColors.LightenColor(BackColor, 0.7f);
            dr.Shrink(1);
            NxPaint.DrawBevelRect(gr, dr, c1, c2);

            // The padded data area is grown by 2 so the sunken bevel and black border land just
            // outside the white area where content is drawn.
            dr = ClientRectangle;
            dr.Pad(ScrollPadding);
            dr.Expand(2);
            NxPaint.DrawBevelRect(gr, dr, c2, c1);
            dr.Shrink(1);
            NxPaint.DrawRect(gr, dr, Color.Black);
            dr.Shrink(1);
            NxPaint.FillRect(gr, dr, Color.White);

            // The status strip is the top 30 pixels inset by 4. A 32-pixel image slot sits at its
            // left, and the text moves right by 32 only when an image is present.
            Rectangle rt = ClientRectangle;
            rt.Height = 30;
            rt.Inflate(-4, -4);
            NxRect rci = rt;
            rci.Width = 32;
            Image img = mImage.ActualImage;
            if (img != null) {
                rt.Offset(32, 0);
                rt.Width -= 32;
                Size isz = mImage.ImageSize;
                if (isz.IsEmpty) {
                    isz = img.Size;
                }
                // Images larger than the slot are scaled to fit it. Smaller ones keep their own
                // size and are centred in the slot.
                if (isz.Width > rci.Width || isz.Height > rci.Height) {
                    NxImages.DrawAutoScaleImage(gr, img, rci);
                } else {
                    NxImages.DrawAutoScaleImage(gr, img, rci.GetAlignedRect(isz, ContentAlignment.MiddleCenter));
                }
            }

            string smoothHint = mSmoothScroll ? "(Smooth scroll)" : "(Hard scroll)";
            NxPaint.DrawString(gr, rt, ContentAlignment.MiddleLeft,
                string.Format("ScrollPos = {0}, {1}", ScrollPos, smoothHint),
                NxSysSkin.HeaderFont, NxColors.HSL(60, 200, 150));

            // The indicator is bright red while the control or a child has focus, and dark red
            // otherwise.
            Color cres = ContainsFocus ? Color.FromArgb(255, 64, 64) : Color.FromArgb(80, 8, 8);

            NxRect ri;

            ri = ((NxRect)ClientRectangle).GetAlignedRect(12, 12, 4, ContentAlignment.TopRight);
            NxPaint.FillRect(gr, ri, BackColor);
            NxPaint.DrawBevelRect(gr, ri, c2, c1);
            ri.Shrink(1);
            NxPaint.PaintGlassRect(gr, ri, false, cres);

            // Starting from the top-right indicator, each step moves left by two widths plus 10.
            // Expand(1) restores the size after each Shrink(1), so the Back and Fore swatches sit
            // side by side and the NxColorTest swatch sits further left.
            ri = ((NxRect)ClientRectangle).GetAlignedRect(12, 12, 4, ContentAlignment.TopRight);
            ri.Move(-ri.Width*2 - 10, 0);
            NxPaint.DrawBevelRect(gr, ri, c2, c1);
            ri.Shrink(1);
            NxPaint.PaintGlassRect(gr, ri, false, ImageColorPair.Back);
            ri.Expand(1);
            ri.Move(ri.Width, 0);
            NxPaint.DrawBevelRect(gr, ri, c2, c1);
            ri.Shrink(1);
            NxPaint.PaintGlassRect(gr, ri, false, ImageColorPair.Fore);

            ri.Expand(1);
            ri.Move(-ri.Width * 2 - 10, 0);
            NxPaint.DrawBevelRect(gr, ri, c2, c1);
            ri.Shrink(1);
            NxPaint.PaintGlassRect(gr, ri, false, mNxColorTest);

            Rectangle rs = ScrollCornerArea;
            if (!rs.IsEmpty) {
                NxControlPaint.PaintScrollCorner(gr, rs);
            }

            Rectangle ra;

            // The clip keeps horizontally scrolled headers inside the data area.
            gr.Clip = new Region(ScrollDataArea);
            // In hard mode the cell counts are turned into pixels. For example, ScrollPos (3, 0)
            // with BoxSize 48 gives an X offset of 150.
            Point pSmooth = ScrollPos;
            if (!mSmoothScroll) {
                pSmooth.X *= BoxSize + 2;
                pSmooth.Y *= BoxSize + 2;
            }

            // Headers scroll horizontally only. Each header spans 4 cells (200 pixels at the
            // default size), so the four headers cover all 16 columns.
            ra = ScrollDataArea;
            ra.Height = HeaderHeight;
            ra.Width = 4 * (BoxSize + 2);
            ra.X -= pSmooth.X;
            for (int i = 0; i < 4; i++) {
                NxColorPair p = (i == mHoverHeader) ? NxSysSkin.HeaderSelectedColor : NxSysSkin.HeaderColor;
                NxPaint.PaintPlasticRect(gr, ra, false, p.Back);
                NxPaint.DrawString(gr, ra, string.Format("Header #{0}", i+1), NxSysSkin.HeaderFont, p.Fore);
                ra.X += ra.Width;
            }
            // If the headers end before the right edge, a blank header fills the rest. The extra 4
            // pixels make it reach past the edge.
            if (ra.X < ScrollDataArea.Right) {
                ra.Width = ScrollDataArea.Right - ra.X + 4;
                NxPaint.PaintPlasticRect(gr, ra, false, NxSysSkin.HeaderColor.Back);
            }

            // The grid is clipped below the header row so that vertically scrolled boxes never
            // draw over the headers.
            ra = ScrollDataArea;
            ra.Y += HeaderHeight;
            ra.Height -= HeaderHeight;
            gr.Clip = new Region(ra);
            Point pArea = ra.Location;
            pArea.Offset(-pSmooth.X, -pSmooth.Y);
            // This 2-pixel offset is the leading margin that the + 2 in the DataRange accounts
            // for.
            pArea.Offset(2, 2);
            Rectangle rb = new Rectangle(pArea,new Size(BoxSize, BoxSize));
            int val = 0;
            for (int y = 0; y < 16; y++) {
                rb.X = pArea.X;
                for (int x = 0; x < 16; x++) {
                    // Green equals the value and blue is half of it; for example, 200 gives (0,
                    // 200, 100). White text is used below 128, where the fill is dark.
                    Color back = (val == mHoverBox) ? Color.Gold : Color.FromArgb(0, val, val >> 1);
                    Color fore = (val == mHoverBox) ? Color.Black 
                                : (val < 128) ? Color.White : Color.Black;
                    NxPaint.PaintGradRect(gr, rb, false, back);
                    NxPaint.DrawString(gr, rb, val.ToString(), Font, fore);
                    rb.X += BoxSize + 2;
                    val++;
                }
                rb.Y += BoxSize + 2;
            }
        }

        protected override void OnMouseDown(MouseEventArgs e)
        {
            if (!Focused) {
                Focus();
            }
            base.OnMouseDown(e);
        }

        protected override void OnMouseLeave(EventArgs e)
        {
            int hth = mHoverHeader;
            int hbx = mHoverBox;
            // Both hover indices are cleared, and a repaint happens only if something was
            // highlighted before.
            mHoverBox = mHoverHeader = -1;
            if (hth != mHoverHeader || hbx != mHoverBox) {
                Invalidate();
            }
            base.OnMouseLeave(e);
        }

        protected override void OnMouseMove(MouseEventArgs e)
        {
            int hth = mHoverHeader;
            int hbx = mHoverBox;

            // Hit testing repeats the header and grid geometry of OnPaint, so a change to either
            // method must be mirrored in the other.
            Point pSmooth = ScrollPos;
            if (!mSmoothScroll) {
                pSmooth.X *= BoxSize + 2;
                pSmooth.Y *= BoxSize + 2;
            }
            Rectangle ra = ScrollDataArea;
            ra.Height = HeaderHeight;
            ra.X -= pSmooth.X;
            ra.Width = 4 * (BoxSize + 2);
            for (int i = 0; i < 4; i++) {
                if (ra.Contains(e.Location)) {
                    if (i != mHoverHeader) {
                        mHoverHeader = i;
                        mHoverBox = -1;
                        Invalidate();
                    }
                    return;
                }
                ra.Offset(ra.Width, 0);
                
            }
            // When the pointer is not over a header, both indices are reset before the grid test.
            // This way, leaving the grid or landing in a gap clears the highlight.
            mHoverHeader = -1;
            mHoverBox = -1;

            ra = ScrollDataArea;
            ra.Y += HeaderHeight;
            ra.Offset(-pSmooth.X, -pSmooth.Y);
            ra.Offset(2, 2);
            int t = BoxSize + 2;
            // The grid spans 16 pitches minus the trailing 2-pixel gap, which is 798 pixels at the
            // default size.
            ra.Width = ra.Height = t * 16 - 2;
            if (ra.Contains(e.Location)) {
                Point pArea = NxCommon.PointDiff(e.Location, ra.Location);
                // A remainder of at least BoxSize means the pointer is in the gap between cells.
                // For example, offset (260, 110) with pitch 50 gives remainders 10 and 10, so the
                // index is 110 / 50 * 16 + 260 / 50 = 37.
                if (pArea.X % t < BoxSize && pArea.Y % t < BoxSize) {
                    mHoverBox = pArea.Y / t * 16 + pArea.X / t;
                }
            }
            // The repaint happens only when the hovered header or box actually changed.
            if (mHoverBox != hbx || mHoverHeader != hth) {
                Invalidate();
            }

            base.OnMouseMove(e);
        }

        protected override void OnEnter(EventArgs e)
        {
            Invalidate();
 	        base.OnEnter(e);
        }

        protected override void OnLeave(EventArgs e)
        {
            Invalidate();
 	        base.OnLeave(e);
        }

        protected override void OnMouseWheel(MouseEventArgs e)
        {
            Point p = ScrollPos;
            // The wheel scrolls horizontally by Delta / 20 units, clamped to the range from 0 to
            // MaxScrollPos.X. One standard notch of 120 moves 6 pixels in smooth mode or 6 cells
            // in hard mode.
            p.X = Math.Max(0, p.X + e.Delta / 20);
            p.X = Math.Min(p.X, MaxScrollPos.X);
            ScrollPos = p;
            base.OnMouseWheel(e);
        }

        protected override void OnKeyDown(KeyEventArgs e)
        {
            // KeyData includes the modifier keys, so the Ctrl cases match only with Ctrl held, and
            // the plain cases match only without it.
            switch (e.KeyData) {
                case Keys.Space:
                    SmoothScroll = !SmoothScroll;
                    e.Handled = true;
                    break;
                case Keys.Add:
                case Keys.Oemplus:
                    ++BoxSize;
                    UpdateDataRange();
                    Invalidate();
                    e.Handled = true;
                    break;
                case Keys.Subtract:
                case Keys.OemMinus:
                    if (BoxSize > 16) {
                        --BoxSize;
                        UpdateDataRange();
                        Invalidate();
                    }
                    e.Handled = true;
                    break;
                case Keys.Control | Keys.Add:
                case Keys.Control | Keys.Oemplus:
                    ++HeaderHeight;
                    // The header height does not change DataRange. It does change what
                    // PixelRangeToDataRange returns, so the base is told the pixel range changed.
                    OnPixelRangeChanged();
                    e.Handled = true;
                    break;
                case Keys.Control | Keys.Subtract:
                case Keys.Control | Keys.OemMinus:
                    if (HeaderHeight > 10) {
                        --HeaderHeight;
                        OnPixelRangeChanged();
                    }
                    e.Handled = true;
                    break;
                default:
                    base.OnKeyDown(e);
                    break;
            }
        }

        /// <summary>
        /// Switching modes converts the current position to the new units so the view stays near
        /// the same place. Going to hard mode uses integer division, which drops the partial cell:
        /// pixel 130 with pitch 50 becomes cell 2.
        /// </summary>
        private bool SmoothScroll {
            set {
                if (mSmoothScroll != value) {
                    mSmoothScroll = value;
                    Point p = ScrollPos;
                    if (mSmoothScroll) {
                        p.X *= BoxSize + 2;
                        p.Y *= BoxSize + 2;
                        DataRange = new Size(
                            16 * (BoxSize + 2) + 2,
                            16 * (BoxSize + 2) + 2
                        );
                    } else {
                        p.X /= BoxSize + 2;
                        p.Y /= BoxSize + 2;
                        DataRange = new Size(16, 16);
                    }
                    ScrollPos = p;
                }
            }
            get {
                return mSmoothScroll;
            }
        }

        /// <summary>
        /// Turns the visible pixel size into data units: the header row is excluded, and in hard
        /// mode only whole cells count. For example, 400 by 300 with header 25 and pitch 50 gives 8
        /// by 5.
        /// </summary>
        protected override Size PixelRangeToDataRange(Size range)
        {
            range.Height -= HeaderHeight;
            if (!mSmoothScroll) {
                range.Width /= BoxSize + 2;
                range.Height /= BoxSize + 2;
            }
            return range;
        }

        [RefreshProperties(RefreshProperties.Repaint)]
        public ImageList ImageList
        {
            get { return mImageList; }
            set { mImageList = value; }
        }

        [DesignerSerializationVisibility(DesignerSerializationVisibility.Content)]
        public NxImageProp Image
        {
            get { return this.mImage; }
        }

        public NxMixedColor ImageColor
        {
            get { return this.mImageColor; }
            set { this.mImageColor = value; this.Invalidate(); }
        }

        public NxColorPair ImageColorPair
        {
            get { return this.mImageColorPair; }
            set { this.mImageColorPair = value; this.Invalidate(); }
        }

        public NxColor NxColorTest
        {
            get { return this.mNxColorTest; }
            set { this.mNxColorTest = value; this.Invalidate(); }
        }

        /// <summary>
        /// The same list is returned whatever the index.
        /// </summary>
        ImageList INxImageListSource.GetImageList(int index)
        {
            return this.mImageList;
        }
    }
}
