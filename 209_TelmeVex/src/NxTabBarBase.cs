/*
 * Lays out and paints a horizontal strip of tabs. Tab widths come from text measured in both the
 * normal and the selected font, plus padding and an optional image. When the tabs overflow the
 * width, a scroll length is kept and a navigator area is reserved at the right. Almost every
 * property setter clamps its value and calls CheckSize and/or OnTabsChanged, which recomputes
 * positions before scroll state, then clamps the selection and repaints. OnPaint draws in a fixed
 * order: background, unselected tabs, the raised selected tab, baseline segments, the navigator
 * when scrolling, and the base bar. Each stage goes through virtual hooks that subclasses
 * override.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using System.Drawing;
using System.Drawing.Imaging;
using System.Drawing.Drawing2D;
using System.ComponentModel;

namespace TelmeVex
{
    [System.ComponentModel.ToolboxItem(false)]
    public class NxTabBarBase : NxControl
    {

        /// <summary>
        /// Identifies which navigator button PaintNavigatorButton is asked to draw.
        /// </summary>
        protected enum NavigatorButton
        {
            Left, Right, List, Close
        }

        #region privates
        /// <summary>
        /// Created in the constructor with this control as owner; OnTabsChanged is internal so the
        /// collection can report changes.
        /// </summary>
        private NxTabCollection mTabs;
        private ImageList mImages;
        private int mBaseLineHeight = 1;
        private int mTabMargin = 4;
        /// <summary>
        /// Setters keep this value no larger than mTabMargin, so the raised selected tab stays
        /// inside the margin.
        /// </summary>
        private int mSelectedTabRaise = 2;
        private NxTabSide mTabSide = NxTabSide.Bottom;
        private int mIndent = 4;
        private Font mSelectedTabFont;
        private FontStyle mSelectedTabFontStyle = FontStyle.Bold;

        /// <summary>
        /// Gap added after each tab; not clamped, so a negative value makes tabs overlap.
        /// </summary>
        private int mTabSpacing;
        private HorizontalAlignment mTabAlignment;
        /// <summary>
        /// mTabsLength is the total tab width, mScrollLength is how far it overflows the visible
        /// tab area, and mScrollPos is the offset subtracted from each tab's x when painting.
        /// </summary>
        private int mScrollPos;
        private int mScrollLength;
        private int mTabsLength;

        private NxTabCloseButtonMode mCloseButtonMode = NxTabCloseButtonMode.OnEveryTab;

        private bool mShowGlobalCloseButton = true;
        private bool mShowGlobalListButton= true;

        /// <summary>
        /// -1 means no tab is selected.
        /// </summary>
        private int mSelectedIndex = -1;

        #endregion

        #region constructor
        public NxTabBarBase()
            : base()
        {

            mTabs = new NxTabCollection(this);

            // Derived from the control Font; it is disposed and recreated whenever the font or
            // SelectedTabFontStyle changes.
            mSelectedTabFont = new Font(Font, mSelectedTabFontStyle);

        }

        #endregion

        #region protected/internal methods

        /// <summary>
        /// Recomputes layout only when asked, then clamps the selection into the current tab range.
        /// When tabs are added to an empty bar, the selection falls on index 0. With no tabs it
        /// stays at -1.
        /// </summary>
        internal void OnTabsChanged(bool needresize)
        {
            // Positions must come first, because UpdateScrollPos reads the mTabsLength that
            // CalculateTabPositions sets.
            if (needresize)
            {
                CalculateTabPositions();
                UpdateScrollPos();
            }

            // Keeps the selection inside the range after removals; for example, 5 tabs with index
            // 4 selected, reduced to 3 tabs, selects index 2.
            if (mSelectedIndex >= mTabs.Count)
            {
                mSelectedIndex = mTabs.Count - 1;
            }

            if (mSelectedIndex < 0 && mTabs.Count > 0)
            {
                if (mTabs.Count > 2)
                {
                    mSelectedIndex = 0;
                }
                else
                {
                    mSelectedIndex = 0;
                }
            }
            Invalidate();
        }

        /// <summary>
        /// Compares the total tab length with the space between the indents. Example: width 300,
        /// indent 4 gives 292; with 400 px of tabs and a navigator 76 px wide, 216 px remain and
        /// the scroll length is 184.
        /// </summary>
        private void UpdateScrollPos()
        {
            int tw = ClientSize.Width - 2 * mIndent;

            if (mTabsLength > tw)
            {
                tw -= NavigatorWidth;
                if (mIndent == 0)
                {
                    // These extra 4 pixels match the same deduction in TabsRect, so the scroll
                    // extent agrees with the painted tab area.
                    tw -= 4;
                }
                mScrollLength = mTabsLength - tw;
                mScrollPos = Math.Min(mScrollPos, mScrollLength);
            }
            else
            {
                mScrollLength = 0;
                mScrollPos = 0;
            }
        }

        private void CalculateTabPositions()
        {
            // A Graphics object is created only for text measurement and is disposed after the
            // loop.
            Graphics g = CreateGraphics();

            Padding pad = TabPadding;
            // A tab's image size is capped at the tab height minus the vertical padding (3 + 2).
            int imgh = TabHeight - pad.Vertical;

            int pos = 0;
            int i;
            NxTab tab;
            for (i = 0; i < mTabs.Count; i++)
            {
                tab = mTabs[i];
                tab.mPosition = pos;
                // Each width starts with the horizontal padding, whose right part includes
                // TabHeight to leave room for the slanted right edge.
                int w = pad.Horizontal;
                SizeF sz = g.MeasureString(tab.Text, Font);

                int w1 = (int)Math.Ceiling(sz.Width);
                // Taking the larger of the two measured widths keeps a tab from changing width
                // when it becomes selected in the bolder font.
                int w2 = (int)Math.Ceiling(g.MeasureString(tab.Text, mSelectedTabFont).Width);

                w += Math.Max(w2, w1) + 1;
                if (tab.Image.ActualImage != null)
                {
                    w += 2;
                    // An image adds a 2 px gap plus its height, capped at imgh.
                    w += Math.Min(imgh, tab.Image.ActualImage.Height);
                }
                tab.mWidth = w;
                pos += w + mTabSpacing;
            }
            g.Dispose();

            // Drops the spacing added after the last tab.
            mTabsLength = pos - mTabSpacing;
            // Right alignment shifts every tab by the whole free width, and Center by half. For
            // example, 292 px available and 200 px of tabs shift tabs by 92 or 46. When the tabs
            // overflow, nothing is shifted.
            int d = ClientSize.Width - 2 * mIndent - mTabsLength; //free distance
            if (d > 0 && mTabAlignment != HorizontalAlignment.Left)
            {
                if (mTabAlignment == HorizontalAlignment.Center)
                {
                    d = d / 2;
                }
                for (i = 0; i < mTabs.Count; i++)
                {
                    mTabs[i].mPosition += d;
                }

            }
        }

        internal void OnTabDisabled(NxTab tab)
        {
        }

        #endregion

        #region public properties

        /// <summary>
        /// Content serialization makes the designer write out the collection's items rather than
        /// replace the collection.
        /// </summary>
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Content)]
        public NxTabCollection Tabs
        {
            get { return mTabs; }
        }

        [Category("Appearance")]
        [RefreshProperties(RefreshProperties.Repaint)]
        [DefaultValue(null)]
        public ImageList Images
        {
            get { return mImages; }
            set
            {
                mImages = value;
                Invalidate();
            }
        }

        [Category("Appearance")]
        [DefaultValue(1)]
        public int BaseLineHeight
        {
            get { return mBaseLineHeight; }
            set
            {
                mBaseLineHeight = Math.Max(0, value);
                // A larger baseline can raise the minimum height, so CheckSize may grow the
                // control.
                CheckSize();
            }
        }

        [Category("Appearance")]
        [DefaultValue(4)]
        public int TabMargin
        {
            get { return mTabMargin; }
            set
            {
                mTabMargin = Math.Max(0, value);
                // Keeps the raise at or below the margin; setting the margin to 1 while the raise
                // is 2 lowers the raise to 1.
                mSelectedTabRaise = Math.Min(mSelectedTabRaise, mTabMargin);
                CheckSize();
                OnTabsChanged(true);
            }
        }

        [Category("Appearance")]
        [DefaultValue(2)]
        public int SelectedTabRaise
        {
            get { return mSelectedTabRaise; }
            set
            {
                mSelectedTabRaise = Math.Max(0, value);
                // The reverse rule: raising the selected tab by 6 with a margin of 4 widens the
                // margin to 6.
                mTabMargin = Math.Max(mTabMargin, mSelectedTabRaise);
                CheckSize();
                OnTabsChanged(true);
            }
        }

        [Category("Appearance")]
        [DefaultValue(0)]
        public int TabSpacing
        {
            get { return mTabSpacing; }
            set
            {
                mTabSpacing = value;
                OnTabsChanged(true);
            }
        }

        [Category("Appearance")]
        [DefaultValue(typeof(HorizontalAlignment), "Left")]
        public HorizontalAlignment TabAlignment
        {
            get { return mTabAlignment; }
            set
            {
                mTabAlignment = value;
                OnTabsChanged(true);
            }
        }

        [Category("Appearance")]
        [DefaultValue(typeof(NxTabSide), "Bottom")]
        public NxTabSide TabSide
        {
            get { return mTabSide; }
            set
            {
                // Only a repaint is needed, since the side does not affect tab widths or
                // positions.
                mTabSide = value;
                Invalidate();
            }
        }

        [Category("Appearance")]
        [DefaultValue(4)]
        public int Indent
        {
            get { return mIndent; }
            set
            {
                mIndent = Math.Max(0, value);
                OnTabsChanged(true);
            }
        }

        [Category("Appearance")]
        [DefaultValue(typeof(FontStyle), "Bold")]
        public FontStyle SelectedTabFontStyle
        {
            get { return mSelectedTabFontStyle; }
            set
            {
                mSelectedTabFontStyle = value;
                // The old font is disposed before it is replaced so its handle is released.
                mSelectedTabFont.Dispose();
                mSelectedTabFont = new Font(Font, mSelectedTabFontStyle);
                OnTabsChanged(true);
            }
        }

        [Category("Appearance")]
        [DefaultValue(typeof(NxTabCloseButtonMode), "OnEveryTab")]
        public NxTabCloseButtonMode CloseButtonMode
        {
            get { return mCloseButtonMode; }
            set
            {
                mCloseButtonMode = value;
                OnTabsChanged(true);
            }
        }

        [Category("Appearance")]
        [DefaultValue(true)]
        public bool ShowGlobalCloseButton
        {
            get { return mShowGlobalCloseButton; }
            set
            {
                mShowGlobalCloseButton = value;
                // The global buttons change NavigatorWidth, which UpdateScrollPos uses, so a full
                // relayout follows.
                OnTabsChanged(true);
            }
        }

        [Category("Appearance")]
        [DefaultValue(true)]
        public bool ShowGlobalListButton
        {
            get { return mShowGlobalListButton; }
            set
            {
                mShowGlobalListButton = value;
                OnTabsChanged(true);
            }
        }

        #endregion

        #region protected/viual attribites
        protected virtual Padding TabPadding
        {
            get
            {
                // Left 4, top 3, bottom 2. The right padding reserves the tab's height for the
                // diagonal edge plus 10 px, where the close cross is drawn, plus the selected
                // raise.
                return new Padding(4, 3, TabHeight + 10 + mSelectedTabRaise, 2);
            }
        }

        protected virtual int NavigatorButtonWidth
        {
            get { return 11; }
        }

        protected virtual Padding NavigatorPadding
        {
            // The left padding grows with TabHeight; the right padding is 2 px.
            get { return new Padding(TabHeight + 4, 0, 2, 0); }
        }

        /// <summary>
        /// The base bar has no hit area for a tab close button; subclasses may return one.
        /// </summary>
        protected virtual Rectangle GetTabCloseButtonRect(Rectangle tabrect, bool selected)
        {
            return Rectangle.Empty;
        }

        #endregion

        #region painting
        /// <summary>
        /// Fills and outlines a tab shape, then lays out image, text and an optional close cross
        /// inside the padded rectangle. The pen is reused for the cross, and the path, brush and
        /// pen are disposed at the end.
        /// </summary>
        private void InternalPaintTab(Graphics g, Rectangle r, NxTab tab, Color backcolor, Color framecolor, Color textcolor, Font fnt, bool closebtn)
        {
            g.SmoothingMode = SmoothingMode.None;

            GraphicsPath path = new GraphicsPath();
            // Bottom tabs run up the left edge, along the top, then diagonally down to the
            // bottom-right corner. The other branch mirrors this one pixel higher so the shape
            // opens upward.
            if (mTabSide == NxTabSide.Bottom)
            {
                path.AddLine(r.Left, r.Bottom, r.Left, r.Top);
                path.AddLine(r.Left, r.Top, r.Right - r.Height, r.Top);
                path.AddLine(r.Right - r.Height, r.Top, r.Right, r.Bottom);
            }
            else
            {
                path.AddLine(r.Left, r.Top - 1, r.Left, r.Bottom - 1);
                path.AddLine(r.Left, r.Bottom - 1, r.Right - r.Height, r.Bottom - 1);
                path.AddLine(r.Right - r.Height, r.Bottom - 1, r.Right, r.Top - 1);
            }
            path.CloseAllFigures();

            SolidBrush brush = new SolidBrush(backcolor);
            Pen pen = new Pen(framecolor);

            g.FillPath(brush, path);
            g.DrawPath(pen, path);

            Rectangle cr2 = NxPaint.PadRectangle(r, TabPadding);
            Image img = tab.Image.ActualImage;
            if (img != null)
            {
                // The image is drawn in a square of side min(image width, content height), centred
                // vertically. Text then starts 2 px after it.
                int d = Math.Min(img.Width, cr2.Height);
                Rectangle cr3 = cr2;
                cr3.Width = d;
                if (cr3.Height > d)
                {
                    cr3.Y += (cr3.Height - d) / 2;
                    cr3.Height = d;
                }
                g.DrawImage(img, cr3);
                cr2.X += d + 2;
                cr2.Width -= d + 2;
            }

            if (!string.IsNullOrEmpty(tab.Text))
            {
                NxPaint.DrawString(g, cr2, ContentAlignment.MiddleLeft, tab.Text, StringTrimming.EllipsisCharacter, fnt, textcolor);
            }
            //dwaw close button
            if (closebtn)
            {
                pen.Color = Color.Black;
                int mx = 7;
                // The cross sits 4 px past the content area, inside the reserved right padding, in
                // a 7 px square. Each diagonal is drawn twice, one pixel apart, giving a 2 px
                // stroke.
                cr2.X = cr2.Right + 4;
                cr2.Width = mx;
                cr2.Y = cr2.Y + (cr2.Height - mx + 1) / 2;
                cr2.Height = mx - 1;

                g.DrawLine(pen, cr2.X, cr2.Y, cr2.X + mx - 1, cr2.Y + mx - 1);
                g.DrawLine(pen, cr2.X + 1, cr2.Y, cr2.X + mx, cr2.Y + mx - 1);
                g.DrawLine(pen, cr2.X + mx, cr2.Y, cr2.X + 1, cr2.Y + mx - 1);
                g.DrawLine(pen, cr2.X + mx - 1, cr2.Y, cr2.X, cr2.Y + mx - 1);
            }

            path.Dispose();
            brush.Dispose();
            pen.Dispose();
        }

        protected virtual void PaintTab(Graphics g, Rectangle r, NxTab tab)
        {
            // Unselected tabs show a close cross only in OnEveryTab mode.
            InternalPaintTab(g, r, tab, Color.LightGray, Color.Black,Color.Black, Font,
                mCloseButtonMode == NxTabCloseButtonMode.OnEveryTab);
        }

        protected virtual void PaintSelectedTab(Graphics g, Rectangle r, NxTab tab)
        {
            // The selected tab shows a close cross in every mode except DontDraw.
            InternalPaintTab(g, r, tab, Color.White, Color.Blue,Color.Black, mSelectedTabFont,
                (mCloseButtonMode != NxTabCloseButtonMode.DontDraw));
        }

        protected virtual void PaintBackground(Graphics g, Rectangle r)
        {
            // A vertical gradient between two shades that NxColors.LightenColor derives from
            // DarkGray.
            LinearGradientBrush brush = new LinearGradientBrush(r,
                NxColors.LightenColor(Color.DarkGray, 0.9f),
                NxColors.LightenColor(Color.DarkGray, 1.1f), LinearGradientMode.Vertical);

            g.FillRectangle(brush, r);
            brush.Dispose();

       }

        /// <summary>
        /// Draws a panel with an 8 px rounded corner on its left: at the top for bottom-side tabs,
        /// and at the bottom, with the rectangle moved up one pixel, otherwise.
        /// </summary>
        protected virtual void PaintNavigatorBackground(Graphics g, Rectangle r)
        {
            GraphicsPath path = new GraphicsPath();
            if (TabSide == NxTabSide.Bottom)
            {
                path.AddArc(r.Left, r.Top, 8, 8, 180f, 90f);
                path.AddLine(r.Right, r.Top, r.Right, r.Bottom);
                path.AddLine(r.Right, r.Bottom, r.Left, r.Bottom);
            }
            else
            {
                r.Y = r.Y - 1;
                path.AddArc(r.Left, r.Bottom - 8, 8, 8, 180f, -90f);
                path.AddLine(r.Right, r.Bottom, r.Right, r.Top);
                path.AddLine(r.Right, r.Top, r.Left, r.Top);

            }
            path.CloseAllFigures();

            g.SmoothingMode = SmoothingMode.AntiAlias;

            g.FillPath(Brushes.White, path);
            g.DrawPath(Pens.Blue, path);
            path.Dispose();
         }

        /// <summary>
        /// Draws nothing here; subclasses supply button visuals.
        /// </summary>
        protected virtual void PaintNavigatorButton(Graphics g, Rectangle r, NavigatorButton btn, bool hover, bool enabled)
        {
        }

        protected virtual void PaintBaseBar(Graphics g, Rectangle r)
        {
            g.SmoothingMode = SmoothingMode.None;
            g.FillRectangle(Brushes.White, r);
        }

        protected virtual void DrawBaseLine(Graphics g, int y, int x1, int x2)
        {
            g.DrawLine(Pens.Blue, x1, y, x2, y);
        }

        /// <summary>
        /// InitPaint and FinalizePaint bracket every OnPaint pass as overridable hooks.
        /// </summary>
        protected virtual void InitPaint(Graphics g)
        { }

        protected virtual void FinalizePaint(Graphics g)
        { }

        #endregion

        #region customize attribites & areas
        /// <summary>
        /// Unselected tabs get the client height minus the margin and baseline: 25 - 4 - 1 = 20
        /// with the defaults.
        /// </summary>
        protected int TabHeight
        {
            get
            {
                return ClientSize.Height - mTabMargin - mBaseLineHeight;
            }
        }

        protected int SelectedTabHeight
        {
            get
            {
                return ClientSize.Height - mSelectedTabRaise - mBaseLineHeight;
            }
        }

        /// <summary>
        /// The client area without the baseline strip. For bottom-side tabs the strip is taken off
        /// the top, otherwise off the bottom.
        /// </summary>
        protected Rectangle BackgroundRect
        {
            get
            {
                Rectangle r = ClientRectangle;

                if (mBaseLineHeight > 0)
                {
                    if (mTabSide == NxTabSide.Bottom)
                    {
                        r.Y += mBaseLineHeight;
                    }
                    r.Height -= mBaseLineHeight;
                }
                return r;
            }
        }

        /// <summary>
        /// Empty when the baseline height is 0. Otherwise it is a full-width strip, at the bottom
        /// for bottom-side tabs and at the top otherwise.
        /// </summary>
        protected Rectangle BaselineRect
        {
            get
            {
                if (mBaseLineHeight == 0)
                {
                    return Rectangle.Empty;
                }
                Rectangle r = ClientRectangle;

                if (mTabSide == NxTabSide.Bottom)
                {
                    r.Y = r.Bottom - mBaseLineHeight;
                }
                r.Height = mBaseLineHeight;
                return r;
            }
        }

        protected Rectangle TabsArea
        {
            get
            {
                Rectangle r = BackgroundRect;
                if (mTabMargin > 0)
                {
                    if (mTabSide == NxTabSide.Bottom)
                    {
                        r.Y += mTabMargin;
                    }
                    r.Height -= mTabMargin;
                }
                return r;
            }
        }

        /// <summary>
        /// Like TabsArea, but indented on both sides and, while scrolling, narrowed by the
        /// navigator width the same way UpdateScrollPos narrows its available width.
        /// </summary>
        protected Rectangle TabsRect
        {
            get
            {
                Rectangle r = BackgroundRect;
                if (mTabMargin > 0)
                {
                    if (mTabSide == NxTabSide.Bottom)
                    {
                        r.Y += mTabMargin;
                    }
                    r.Height -= mTabMargin;
                }
                r.Inflate(-mIndent, 0);

                if (mScrollLength > 0)
                {
                    r.Width -= NavigatorWidth;
                    if (mIndent == 0)
                    {
                        r.Width -= 4;
                    }
                }
                return r;
            }
        }

        /// <summary>
        /// Padding plus the left and right buttons and a 2 px gap, plus 13 px per enabled global
        /// button. With TabHeight 20: 26 + 24 + 13 + 13 = 76.
        /// </summary>
        protected int NavigatorWidth
        {
            get
            {
                int bw = NavigatorButtonWidth;
                int w = NavigatorPadding.Horizontal + bw + bw + 2;
                if (mShowGlobalCloseButton)
                {
                    w += bw + 2;
                }
                if (mShowGlobalListButton)
                {
                    w += bw + 2;
                }

                return w;
            }
        }

        /// <summary>
        /// Right-aligned inside TabsArea, so it overlaps the end of the tab strip that TabsRect
        /// leaves free.
        /// </summary>
        protected Rectangle NavigatorRect
        {
            get
            {
                Rectangle r = TabsArea;
                int w = NavigatorWidth;
                r.X = r.Right - w;
                r.Width = w;
                return r;
            }
        }

        protected Rectangle NavLeftButtonRect
        {
            get
            {
                Rectangle r = NavigatorRect;
                r.Inflate(0, -2);
                r.X = r.X + NavigatorPadding.Left;
                r.Width = NavigatorButtonWidth;
                return r;
            }
        }

        protected Rectangle NavRightButtonRect
        {
            get
            {
                Rectangle r = NavigatorRect;
                r.Inflate(0, -2);
                int bw = NavigatorButtonWidth;
                r.X = r.X + (NavigatorPadding.Left + bw + 2);
                r.Width = bw;

                return r;
            }
        }

        protected Rectangle NavCloseButtonRect
        {
            get
            {
                Rectangle r = NavigatorRect;
                r.Inflate(0, -2);

                int bw = NavigatorButtonWidth;
                // Close sits against the right padding; the list button in NavListButtonRect sits
                // one button and a 2 px gap to its left.
                r.X = r.Right - NavigatorPadding.Right - bw;
                r.Width = bw;
                return r;
            }
        }

        protected Rectangle NavListButtonRect
        {
            get
            {
                Rectangle r = NavigatorRect;
                r.Inflate(0, -2);

                int bw = NavigatorButtonWidth;
                r.X = r.Right - NavigatorPadding.Right - bw - 2 - bw;
                r.Width = bw;

                return r;
            }
        }

        #endregion

        #region overrided methods

        protected override void OnPaint(PaintEventArgs e)
        {
            Graphics g = e.Graphics;
            Rectangle cr = ClientRectangle;
            InitPaint(g);

            PaintBackground(g, BackgroundRect);

            // The original clip is saved so each stage can narrow it and then restore it.
            Region clip = g.Clip;
            Rectangle tr = TabsRect;

            g.IntersectClip(tr);
            //paint normal tabs first.
            int i;
            NxTab tab;
            // Painting from last to first means that where tabs overlap, each tab covers the one
            // to its right.
            for (i = mTabs.Count - 1; i >= 0; i--)
            {
                if (i != mSelectedIndex)
                {
                    tab = mTabs[i];
                    // A tab's x is the indent plus its laid-out position minus the current scroll
                    // offset.
                    tr.X = mIndent + tab.mPosition - mScrollPos;
                    tr.Width = tab.mWidth;
                    PaintTab(g, tr, tab);
                }
            }

            g.Clip = clip;

            Rectangle sr = Rectangle.Empty;

            //then paint selected tab
            if (mSelectedIndex >= 0)
            {
                tab = mTabs[mSelectedIndex];
                tr.X = mIndent + tab.mPosition - mScrollPos;
                tr.Width = tab.mWidth;

                // The selected tab grows by the raise toward the background side: upward for
                // bottom-side tabs, downward otherwise.
                if (mSelectedTabRaise > 0)
                {
                    if (mTabSide == NxTabSide.Bottom)
                    {
                        tr.Y -= mSelectedTabRaise;
                    }
                    tr.Height += mSelectedTabRaise;
                }
                sr = tr;
                // The clip is set to the selected tab's own rectangle rather than TabsRect, so the
                // tab can extend into the raise area.
                g.IntersectClip(sr);
                PaintSelectedTab(g, tr, tab);
            }

            g.Clip = clip;

            // The baseline y is taken from the last tab rectangle painted, or from TabsRect when
            // nothing is selected.
            int ty = mTabSide == NxTabSide.Bottom ? (tr.Bottom - 1) : tr.Top;

            //other part of baseline
            Rectangle snr = NavigatorRect;

            int x0 = 0;
            int x2 = ClientSize.Width;
            if (mScrollLength > 0)
            {
                // While scrolling, the baseline stops where the navigator begins.
                x2 -= snr.Width;
            }
            if (mSelectedIndex >= 0)
            {

                // The line is drawn on each side of the selected tab only, leaving the span under
                // that tab without a line.
                if (sr.Left > x0)
                {
                    DrawBaseLine(g, ty, x0, Math.Min(sr.Left, x2));
                }

                if (sr.Right < x2)
                {
                    DrawBaseLine(g, ty, Math.Max(x0, sr.Right), x2);
                }
            }
            else
            {
                DrawBaseLine(g, ty, x0, x2);
            };

            if (mScrollLength > 0)
            {
                // The navigator is painted after the tabs, so it covers any tab drawn beneath it;
                // buttons are passed hover and enabled as false.
                g.IntersectClip(snr);

                PaintNavigatorBackground(g, snr);

                PaintNavigatorButton(g, NavLeftButtonRect, NavigatorButton.Left, false, false);
                PaintNavigatorButton(g, NavRightButtonRect, NavigatorButton.Right, false, false);
                if (mShowGlobalListButton)
                {
                    PaintNavigatorButton(g, NavListButtonRect, NavigatorButton.List, false, false);
                }
                if (mShowGlobalCloseButton)
                {
                    PaintNavigatorButton(g, NavCloseButtonRect, NavigatorButton.Close, false, false);
                }

            }

            g.Clip = clip;

            //at last paint base bar.
            tr = BaselineRect;
            // The base bar is painted last, clipped to the baseline strip.
            g.IntersectClip(tr);
            PaintBaseBar(g, tr);

            FinalizePaint(g);

            base.OnPaint(e);
        }

        /// <summary>
        /// Grows the control to at least the font height plus the vertical tab padding, margin and
        /// baseline; for example 13 + 5 + 4 + 1 = 23. It never shrinks the control.
        /// </summary>
        protected void CheckSize()
        {
            int mh = Font.Height + TabPadding.Vertical + mTabMargin + mBaseLineHeight;
            if (Height < mh)
            {
                Height = mh;
            }
        }

        protected override void OnFontChanged(EventArgs e)
        {
            // The selected font depends on Font, so it is rebuilt before widths are measured
            // again.
            mSelectedTabFont.Dispose();
            mSelectedTabFont = new Font(Font, mSelectedTabFontStyle);
            CheckSize();
            OnTabsChanged(true);
            base.OnFontChanged(e);
        }

        protected override void OnSizeChanged(EventArgs e)
        {
            // Width drives alignment and scroll length, so every resize triggers a relayout.
            CheckSize();
            OnTabsChanged(true);
            base.OnSizeChanged(e);
        }

        #endregion

    }
}
