/*
 * Implements an owner-drawn drop-down picker. The control paints a rounded frame, the selected
 * item's text and an arrow button on the right. It opens a borderless popup list below itself, or
 * above it when there is no room below. The popup exists only while open: a non-null mDropDown is
 * the open state. DropDown creates and shows the popup, and CloseUp closes and disposes it. While
 * open, an application message filter and a watcher on the owner form close the popup on an
 * outside click or when the application is deactivated. Selection changes always go through the
 * SelectedIndex setter, which clamps the value, repaints and raises SelectionChanged.
 */
using System;
using System.Windows.Forms;
using System.Drawing;
using System.Drawing.Drawing2D;

namespace TelmeVex.ContextTools
{
    public class ContextToolbarComboBox : Control
    {
        bool mMouseOver = false;
        /// <summary>
        /// Popup list while open, null while closed; IsDroppedDown and the painting of the pressed
        /// state depend on this.
        /// </summary>
        DropDownWindow mDropDown = null;
        object[] mItems = new object[0];
        int mSelectedIndex = -1;
        Color mBackColor = Color.White;
        Color mNormalColor = Color.SlateBlue;
        /// <summary>
        /// Width in pixels of the arrow button strip at the right edge; used by layout, painting
        /// and width calculation.
        /// </summary>
        int mButtonWidth = 13;

        public ContextToolbarComboBox()
        {
            SetStyle(ControlStyles.AllPaintingInWmPaint, true);
            SetStyle(ControlStyles.UserPaint, true);
            SetStyle(ControlStyles.OptimizedDoubleBuffer, true);
            SetStyle(ControlStyles.ResizeRedraw, true);
            SetStyle(ControlStyles.Selectable, true);
            SetStyle(ControlStyles.SupportsTransparentBackColor, true);
            // The control paints its own rounded background, so the base background is left
            // transparent around the corners.
            base.BackColor = Color.Transparent;
        }
        protected override void Dispose(bool disposing)
        {
            if (mDropDown != null)
            {
                mDropDown.Close();
                mDropDown.Dispose();
                mDropDown = null;
            }
            base.Dispose(disposing);
        }
        public object[] Items
        {
            get { return mItems; }
            set
            {
                mItems = value;
                // Keeps the selection inside the new array: shrinking from 5 items to 2 with index
                // 4 gives Min(1, 4) = 1, and an empty array gives -1. This goes through the
                // setter, so SelectionChanged fires if the index changes.
                SelectedIndex = Math.Min(mItems.Length - 1, mSelectedIndex);
                Invalidate();
            }
        }
        public event EventHandler SelectionChanged;

        public int SelectedIndex
        {
            get { return mSelectedIndex; }
            set
            {
                // validate
                value = Math.Max(-1, Math.Min(value, mItems.Length - 1));
                
                // change it
                if (value != mSelectedIndex)
                {
                    mSelectedIndex = value;
                    if (mDropDown != null)
                        mDropDown.SelectIndex(mSelectedIndex);
                    Invalidate();
                    if (SelectionChanged != null)
                        SelectionChanged(this, EventArgs.Empty);
                }
            }
        }
        public object SelectedItem
        {
            get {
                if (mSelectedIndex < 0)
                    return null;
                return mItems[mSelectedIndex];
            }
            set
            {
                // Array.IndexOf returns -1 for null or an unknown value, which clears the
                // selection.
                SelectedIndex = Array.IndexOf(mItems, value);
            }
        }
        /// <summary>
        /// Hides Control.BackColor: this is the fill colour of the box and popup, while
        /// base.BackColor stays transparent.
        /// </summary>
        public Color BackColor
        {
            get { return mBackColor; }
            set { mBackColor = value; Invalidate(); }
        }
        public Color NormalColor
        {
            get { return mNormalColor; }
            set { mNormalColor = value; Invalidate(); }
        }

        /// <summary>
        /// Returns the widest item text plus 1, at least 16, plus 6 pixels of padding and the
        /// button strip. A widest text of 50 gives 50 + 6 + 13 = 69; no items give 16 + 19 = 35.
        /// </summary>
        public int CalculateNeededWidth()
        {
            int minWidth = 16;
            using (Graphics g = this.CreateGraphics())
            {
                for (int i = 0; i < mItems.Length; i++)
                {
                    int nw = (int)g.MeasureString(mItems[i].ToString(), this.Font).Width + 1;
                    if (nw > minWidth)
                        minWidth = nw;
                }
            }
            return minWidth + 6 + mButtonWidth;
        }
        public override Size MinimumSize
        {
            get
            {
                // Room for the button plus 40 pixels of text, and one line of the font plus 4;
                // passed together with the base minimum to NxCommon.Max.
                Size res = new Size(mButtonWidth + 40, Font.Height + 4);
                return NxCommon.Max(base.MinimumSize, res);
            }
            set
            {
                base.MinimumSize = value;
            }
        }
        public Rectangle ButtonRect
        {
            get
            {
                // The right-hand strip of the client area, mButtonWidth wide and full height.
                Rectangle r = ClientRectangle;
                r.X = r.Right - mButtonWidth;
                r.Width = mButtonWidth;

                return r;
            }
        }
        public Rectangle ContentRect
        {
            get
            {
                // The client area minus the button, inset 3 horizontally and 2 vertically: a
                // 100x22 control gives X=3, Y=2, 81x18.
                Rectangle r = ClientRectangle;
                r.Width -= mButtonWidth;
                r.Inflate(-3, -2);
                return r;
            }
        }
        protected override void OnPaint(PaintEventArgs e)
        {
            Graphics g = e.Graphics;
            g.SmoothingMode = SmoothingMode.None;

            // get dimensions
            Rectangle rc = ClientRectangle;
            GraphicsPath path = NxPaint.RoundedRectPath(rc, 3);

            // determine colours
            bool hot = mMouseOver || Focused || IsDroppedDown;
            Color fillColor = hot ? mBackColor : NxColors.ColorLerp(mBackColor, mNormalColor, 0.3f);

            // draw back rectangle
            Brush fill = new SolidBrush(fillColor);
            g.FillPath(fill, path);
            fill.Dispose();

            // draw focus rect
            if (Focused)
            {
                // The focus area covers the text part and stops one pixel into the button strip.
                RectangleF fr = rc;
                fr.Width -= mButtonWidth - 1;
                fr.Inflate(-1.5f, -1.5f);
                GraphicsPath fpath = NxPaint.RoundedRectPath(fr, 2);
                Color tlBackColor = NxColors.ColorLerp(mBackColor, SystemColors.Highlight, 0.4f);
                Color brBackColor = NxColors.ColorLerp(mBackColor, SystemColors.Highlight, 0.6f);

                // draw focus background
                fill = new LinearGradientBrush(rc, tlBackColor, brBackColor, LinearGradientMode.Vertical);
                g.SmoothingMode = SmoothingMode.None;
                g.FillPath(fill, fpath);
                fill.Dispose();

                Pen focusPen = new Pen(SystemColors.Highlight)
                {
                    DashPattern = new float[] { 1, 1 }
                };
                focusPen.Dispose();
                fpath.Dispose();
                g.SmoothingMode = SmoothingMode.None;
            }

            // button colours
            Color bboxBorder = mNormalColor;
            // The button is drawn pressed while the popup is open; the gradient ends swap so it
            // looks sunken.
            bool pressed = IsDroppedDown;
            Color bboxTL = NxColors.LightenColor(bboxBorder, hot ? 0.5f : 0.7f);
            Color bboxGrad1 = pressed ? Color.White : NxColors.LightenColor(bboxBorder, 0.4f);
            Color bboxGrad2 = pressed ? NxColors.LightenColor(bboxBorder, 0.4f) : hot ? Color.White : NxColors.LightenColor(bboxBorder, 1.3f);
            Color bboxBR = pressed ? bboxBorder : hot ? NxColors.LightenColor(bboxBorder, 0.7f) : bboxBorder;

            // draw button
            Rectangle bbox = ButtonRect;
            // Clips the button fill to the rounded outline, so the right corners stay rounded.
            Region bclip = new Region(path);
            bclip.Intersect(bbox);
            LinearGradientBrush bfill = new LinearGradientBrush(bbox, bboxGrad2, bboxBR, LinearGradientMode.Vertical);
            g.FillRegion(bfill, bclip);
            bfill.Dispose();
            bclip.Dispose();

            // draw button content
            NxPaint.DrawStdTriangle(g, bbox, Direction.Down, 3, bboxGrad1);

            // draw main frame & buttom divider
            g.SmoothingMode = SmoothingMode.AntiAlias;
            using (Pen p = new Pen(bboxTL))
            {
                g.DrawPath(p, path);
                g.DrawLine(p, bbox.Left, bbox.Top, bbox.Left, bbox.Bottom - 1);
            }

            // draw content
            if (mSelectedIndex >= 0)
            {
                Color strColor = Focused ? SystemColors.HighlightText : this.ForeColor;
                strColor = this.ForeColor;
                NxPaint.DrawString(g, ContentRect, ContentAlignment.MiddleLeft, mItems[mSelectedIndex].ToString(), StringTrimming.EllipsisCharacter, this.Font, strColor);
            }
            base.OnPaint(e);
        }
        private void FocusChanged()
        {
            // Each focus event repaints, because both the focus background and the hot fill depend
            // on Focused.
            Invalidate();
        }
        protected override void OnGotFocus(EventArgs e)
        {
            FocusChanged();
        }
        protected override void OnLostFocus(EventArgs e)
        {
            FocusChanged();
        }
        protected override void OnEnter(EventArgs e)
        {
            FocusChanged();
        }
        protected override void OnLeave(EventArgs e)
        {
            FocusChanged();
        }
        protected override void OnMouseEnter(EventArgs e)
        {
            mMouseOver = true;
            Invalidate();
        }
        protected override void OnMouseLeave(EventArgs e)
        {
            mMouseOver = false;
            Invalidate();
        }
        protected override void OnMouseDown(MouseEventArgs e)
        {
            // Clicking takes focus first, so arrow keys work right after opening with the mouse.
            if (!Focused)
                Focus();
            if (e.Button == MouseButtons.Left)
            {
                // A left click toggles the popup.
                if (IsDroppedDown)
                    CloseUp();
                else
                    DropDown();
            }
        }
        public bool IsDroppedDown
        {
            get {
                return mDropDown != null;
            }
        }
        public void DropDown()
        {
            if (mDropDown == null)
            {
                mDropDown = new DropDownWindow(this);
                mDropDown.Show();
                mDropDown.SelectIndex(mSelectedIndex);
                Invalidate();
            }
        }
        public void CloseUp()
        {
            if (mDropDown != null)
            {
                mDropDown.Close();
                mDropDown.Dispose();
                mDropDown = null;
                Invalidate();
           }
        }

        protected override bool IsInputKey(Keys keyData)
        {
            // Arrow and page keys are always claimed as input keys, so the form does not use them
            // for navigation.
            switch (keyData)
            {
                case Keys.Up:
                case Keys.Down:
                case Keys.Alt | Keys.Up:
                case Keys.Alt | Keys.Down:
                case Keys.Prior:
                case Keys.Next:
                    return true;
                default:
                    // Return and Escape are claimed only while open; otherwise they stay with the
                    // form for its default key handling.
                    if (this.IsDroppedDown)
                    {
                        switch (keyData)
                        {
                            case Keys.Return:
                            case Keys.Escape:
                                return true;
                        }
                    }
                    return base.IsInputKey(keyData);
            }
        }

        protected override void OnKeyDown(KeyEventArgs e)
        {
            switch (e.KeyData)
            {
                case Keys.Return:
                case Keys.Escape:
                    CloseUp();
                    break;
                case Keys.Up:
                    MoveSelection(-1);
                    break;
                case Keys.Down:
                    MoveSelection(+1);
                    break;
                case Keys.Alt | Keys.Down:
                    DropDown();
                    break;
                case Keys.Alt | Keys.Up:
                    CloseUp();
                    break;
                // Page Up jumps to the first item and Page Down to the last, both through the
                // clamping setter.
                case Keys.Prior:
                    SelectedIndex = 0;
                    break;
                case Keys.Next:
                    SelectedIndex = mItems.Length - 1;
                    break;
            }
            base.OnKeyDown(e);
        }

        void MoveSelection(int d) 
        {
            if (mItems.Length < 0)
                return;
            // With no selection, any arrow key selects index 0; otherwise the index moves by d and
            // is bounded by NxCommon.ToRange to 0..Length-1.
            int idx = mSelectedIndex < 0 ? 0 : NxCommon.ToRange(mSelectedIndex + d, 0, mItems.Length - 1);
            SelectedIndex = idx;
        }

        /// <summary>
        /// Borderless topmost popup listing the owner's items. It reads items, font and colours
        /// from the owner and writes the selection back through the owner.
        /// </summary>
        class DropDownWindow : Control, IMessageFilter
        {
            ContextToolbarComboBox mOwner;
            FormWatcher mFormWatcher;
            /// <summary>
            /// Row under the mouse, or -1 when the mouse is outside the list rows.
            /// </summary>
            int mMouseOverIndex = -1;

            internal DropDownWindow(ContextToolbarComboBox owner)
            {
                // Built with no parent and hidden; Show places it in screen coordinates as a popup
                // window.
                this.Parent = null;
                this.Visible = false;

                SetStyle(ControlStyles.ResizeRedraw, true);
                SetStyle(ControlStyles.AllPaintingInWmPaint, true);
                SetStyle(ControlStyles.UserPaint, true);
                SetStyle(ControlStyles.DoubleBuffer, true);
                SetStyle(ControlStyles.UserMouse, true);
                // Not selectable, so keyboard focus stays with the owner combo.
                SetStyle(ControlStyles.Selectable, false);
                SetStyle(ControlStyles.StandardClick, false);
                SetStyle(ControlStyles.StandardDoubleClick, false);

                this.mOwner = owner;
                this.Font = mOwner.Font;
                this.BackColor = mOwner.BackColor;
                this.ForeColor = mOwner.ForeColor;
                mFormWatcher = new FormWatcher();
            }

            protected override void Dispose(bool disposing)
            {
                if (mFormWatcher != null)
                {
                    mFormWatcher.ReleaseHandle();
                    mFormWatcher = null;
                }
                base.Dispose(disposing);
            }

            public void Show()
            {
                // position it
                CalculateSize();
                // Starts just below the owner, in screen coordinates.
                Point loc = mOwner.PointToScreen(new Point(0, mOwner.Height));
                Rectangle screen = Screen.GetWorkingArea(mOwner);
                // Shifts left, but not past the left edge, so the list stays inside the working
                // area horizontally.
                if (loc.X + this.Width > screen.Right)
                    loc.X = screen.Right - this.Width;
                if (loc.X < screen.Left)
                    loc.X = screen.Left;
                // Flips above the owner when the list would run off the bottom. With the owner top
                // at 700, height 20 and a 100-pixel list: loc.Y = 720, and 820 exceeds a bottom of
                // 768, so Y = 720 - 20 - 100 = 600, ending at the owner's top.
                if (loc.Y + this.Height > screen.Bottom)
                    loc.Y = Math.Max(0, loc.Y - mOwner.Height - this.Height);

                // show it
                this.Location = loc;
                // Hooks are installed before the popup becomes visible: the filter catches outside
                // clicks and the watcher catches application deactivation.
                Application.AddMessageFilter(this);
                mFormWatcher.AssignHandle(mOwner.FindForm().Handle);
                mFormWatcher.MsgCaptured += new EventHandler(mFormWatcher_MsgCaptured);
                this.Visible = true;
            }

            void mFormWatcher_MsgCaptured(object sender, EventArgs e)
            {
                mOwner.CloseUp();
            }

            internal void Close()
            {
                // Undoes both hooks from Show, so a closed popup never calls CloseUp again.
                Application.RemoveMessageFilter(this);
                mFormWatcher.MsgCaptured -= mFormWatcher_MsgCaptured;
                mFormWatcher.ReleaseHandle();
                this.Hide();
            }

            private void CalculateSize()
            {
                // Each row is the font height plus 4, and 4 pixels are added for the 2-pixel
                // border: Font.Height 13 with 5 items gives 17*5 + 4 = 89.
                int itemsHeight = (this.Font.Height + 4) * mOwner.Items.Length + 4;
                int itemsWidth = 0;
                using (Graphics g = this.CreateGraphics())
                {
                    for (int i = 0; i < mOwner.Items.Length; i++)
                    {
                        int nw = (int)g.MeasureString(mOwner.Items[i].ToString(), this.Font).Width + 1;
                        if (nw > itemsWidth)
                            itemsWidth = nw;
                    }
                }

                // At least as wide as the owner, or the widest text plus 8 for the borders and
                // text inset.
                this.Size = new Size(Math.Max(itemsWidth + 8, mOwner.Width), itemsHeight);
            }

            protected override void OnPaint(PaintEventArgs e)
            {
                Graphics g = e.Graphics;
                NxPaint.FillRect(g, this.ClientRectangle, NxColors.LightenColor(this.BackColor, 0.9f), NxColors.LightenColor(this.BackColor, 1.1f), LinearGradientMode.Vertical);
                NxPaint.DrawRect(g, this.ClientRectangle, NxColors.LightenColor(mOwner.NormalColor, 0.5f));
                // The highlighted row is the hovered row, or the owner's selection when nothing is
                // hovered.
                int mouseOverIndex = this.OverIndex;
                // Rows start 2 pixels inside the border; the text inset is another 2 pixels per
                // side.
                Rectangle itemRc = Rectangle.Inflate(ClientRectangle, -2, -2);
                itemRc.Height = Font.Height + 4;
                Rectangle strRc = itemRc;
                strRc.Inflate(-2, -2);
                for (int i = 0; i < mOwner.Items.Length; i++)
                {
                    Color strColor = this.ForeColor;
                    if (i == mouseOverIndex)
                    {
                        Color itemBackColor = NxColors.ColorLerp(this.BackColor, SystemColors.Highlight, 0.4f);
                        Color itemBackColor2 = NxColors.ColorLerp(this.BackColor, SystemColors.Highlight, 0.7f);
                        NxPaint.FillRoundedRect(g, itemRc, 2, itemBackColor, itemBackColor2, LinearGradientMode.Vertical);
                        NxPaint.DrawRoundedRect(g, itemRc, 2, NxColors.LightenColor(SystemColors.Highlight, 0.7f));
                    }
                    NxPaint.DrawString(g, strRc, ContentAlignment.MiddleLeft, mOwner.Items[i].ToString(), this.Font, strColor);
                    itemRc.Y += itemRc.Height;
                    // Both rectangles move down by one row height.
                    strRc.Y += itemRc.Height;
                }
                base.OnPaint(e);
            }
            private int OverIndex
            {
                get
                {
                    // Falls back to the owner's selection, so the current item stays highlighted
                    // until the mouse moves over a row.
                    if (mMouseOverIndex < 0)
                        return mOwner.SelectedIndex;
                    return mMouseOverIndex;
                }
            }
            

            protected override void OnMouseDown(MouseEventArgs e)
            {
                if (e.Button == MouseButtons.Left)
                {
                    // A click on a row selects it and closes the popup; a click on the border
                    // margin (-1) only closes it.
                    if (mMouseOverIndex >= 0)
                        mOwner.SelectedIndex = mMouseOverIndex;
                    mOwner.CloseUp();
                }
            }
            protected override void OnMouseMove(MouseEventArgs e)
            {
                int ni = -1;
                Rectangle r = this.ClientRectangle;
                r.Inflate(-2, -2);
                if (r.Contains(e.Location))
                    ni = (e.Location.Y - r.Top) / (Font.Height + 4);

                if (ni != mMouseOverIndex)
                {
                    mMouseOverIndex = ni;
                    Invalidate();
                }
                base.OnMouseMove(e);
            }
            protected override void OnMouseLeave(EventArgs e)
            {
                mMouseOverIndex = -1;
                Invalidate();
                base.OnMouseLeave(e);
            }
            
            protected override CreateParams CreateParams
            {
                get
                {
                    CreateParams cp = base.CreateParams;
                    // Replaces the style with a plain popup; the TOPMOST and NOACTIVATE extended
                    // styles keep it above other windows without taking activation from the owner
                    // form.
                    cp.Style = unchecked((int)(WindowStyleFlags.WS_POPUP));
                    cp.ExStyle |= (int)(WindowExStyleFlags.WS_EX_TOPMOST | WindowExStyleFlags.WS_EX_NOACTIVATE);
                    // The drop shadow class style is requested only when the OS version is above
                    // 5.0.
                    if (Environment.OSVersion.Version.Major > 5 || (Environment.OSVersion.Version.Major == 5 && Environment.OSVersion.Version.Minor > 0))
                        cp.ClassStyle |= (int)ClassStyleFlags.CS_DROPSHADOW;
                    return cp;
                }
            }

            protected override void WndProc(ref Message m)
            {
                switch (m.Msg)
                {
                    case 0x0007: // WM_SETFOCUS
                        // A focus notification for the popup is passed on to the owner combo and
                        // reported handled here, instead of going to the base handler.
                        Win32.SendMessage(mOwner.Handle, (uint)m.Msg, m.WParam.ToInt32(), m.LParam.ToInt32());
                        m.Result = IntPtr.Zero;
                        break;
                    default:
                        base.WndProc(ref m);
                        break;
                }
            }

            public void SelectIndex(int idx)
            {
                // Clears the hover, so the highlight falls back to the owner's current selection
                // through OverIndex.
                mMouseOverIndex = -1;
                Invalidate();
            }

            #region IMessageFilter Members

            bool IMessageFilter.PreFilterMessage(ref Message m)
            {
                switch (m.Msg)
                {
                    case Win32.WM_LBUTTONDOWN:
                    case Win32.WM_RBUTTONDOWN:
                    case Win32.WM_MBUTTONDOWN:
                    case Win32.WM_NCLBUTTONDOWN:
                    case Win32.WM_NCRBUTTONDOWN:
                    case Win32.WM_NCMBUTTONDOWN:
                    {
                        // Any mouse press in the application, client or non-client, is checked
                        // against the window under the cursor. Presses outside the popup and the
                        // owner close it. Presses on the owner are left to its own OnMouseDown
                        // toggle.
                        IntPtr hWnd = Win32.WindowHandleFromPoint(Cursor.Position);
                        if (hWnd != Handle && hWnd != mOwner.Handle)
                            mOwner.CloseUp();

                        // Returns false so the click is still delivered to its target.
                        return false;
                    }
                }
                return false; // allow the message to go to the control.
            }

            #endregion

            /// <summary>
            /// Watch our owner form for changes
            /// </summary>
            class FormWatcher : NativeWindow
            {
                /// <summary>
                /// Subclasses the owner form's window handle; each message still reaches
                /// base.WndProc, so the form behaves as before.
                /// </summary>
                protected override void WndProc(ref Message msg)
                {
                    switch (msg.Msg)
                    {
                        case 0x001C: // WM_ACTIVATEAPP
                            // A zero wParam means the application is losing activation;
                            // MsgCaptured is raised, which closes the popup.
                            if (msg.WParam.ToInt32() == 0x0)
                                OnEvent();
                            break;
                        default:
                            break;
                    }
                    base.WndProc(ref msg);
                }
                public event EventHandler MsgCaptured;
                protected void OnEvent()
                {
                    if (MsgCaptured != null)
                        MsgCaptured(this, EventArgs.Empty);
                }
            }
        }



    }
}
