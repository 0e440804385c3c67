/*
 * Hosts a ContextTextBox in a context toolbar to edit one reflected property. The property belongs
 * either to a single handler object or to the targets passed to Update. Update loads the property
 * into the box, and the box's ValueChanged writes committed values back the same way. Optional
 * up/down buttons at the right edge step the value. A press steps once and starts a repeat timer,
 * and release or capture loss commits through Accept. Initialize creates the text box, so it must
 * run before SetBounds, Update, Paint or mouse handling.
 */
using System;
using System.Collections;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Reflection;
using System.Windows.Forms;
using TelmeVex.Values;

namespace TelmeVex.ContextTools
{
    internal class ContextToolbarEditor : ContextToolbarItem
    {
        private object mHandler;
        private PropertyInfo mProperty;
        private MethodInfo mCheckMixedFunc;
        private bool mShowUpDownButtons;
        private int mEdWidth;
        private int mFPS;
        private ContextTextBox mTextBox;
        private bool mMouseOver;
        private bool mMouseOverTB;
        /// <summary>
        /// Button being held: 1 for up, -1 for down, 0 for none. The same number is the direction
        /// passed to Step.
        /// </summary>
        private int mPressing;
        /// <summary>
        /// Button under the pointer, coded like mPressing; during a press it is nonzero only while
        /// the pointer is over the pressed button.
        /// </summary>
        private int mOverBtn;
        private System.Windows.Forms.Timer mStepTimer;
        private int mStepDir;
        /// <summary>
        /// Button rectangles in toolbar coordinates, set by SetBounds; they stay empty until then,
        /// so hit tests fail.
        /// </summary>
        private Rectangle mBoxUp = Rectangle.Empty;
        private Rectangle mBoxDown = Rectangle.Empty;
        private string mTooltip = "";

        /// <summary>
        /// Constructor for editing the targets given to Update. FramedTime uses a fixed 30 fps, and
        /// no mixed-check method is looked up, so mixing is decided by comparing target values.
        /// </summary>
        public ContextToolbarEditor(PropertyInfo prop)
        {
            mProperty = prop;
            var wAttr = NxCommon.GetPropAttribute<ContextPropertyEditorWidthAttribute>(mProperty);
            mEdWidth = wAttr == null ? 50 : wAttr.Width;
            if (mProperty.PropertyType == typeof(FramedTime))
                mFPS = 30;
            
            ContextPropertyUpDownEditAttribute updownAttribute = NxCommon.GetPropAttribute<ContextPropertyUpDownEditAttribute>(mProperty);
            if (updownAttribute != null)
                mShowUpDownButtons = true;

            ContextPropertyAttribute attr = NxCommon.GetPropAttribute<ContextPropertyAttribute>(prop);
            if (attr != null)
                mTooltip = attr.Tooltip;
        }
        /// <summary>
        /// Constructor for editing one handler object. If the handler type has a public,
        /// non-abstract method named Get plus the property name plus Mixed that returns bool,
        /// Update calls it with no arguments. E.g. GetWidthMixed serves a Width property.
        /// </summary>
        public ContextToolbarEditor(object handler, PropertyInfo prop)
        {
            mHandler = handler;
            mProperty = prop;
            var wAttr = NxCommon.GetPropAttribute<ContextPropertyEditorWidthAttribute>(mProperty);
            mEdWidth = wAttr == null ? 50 : wAttr.Width;

            ContextPropertyUpDownEditAttribute updownAttribute = NxCommon.GetPropAttribute<ContextPropertyUpDownEditAttribute>(mProperty);
            if (updownAttribute != null)
                mShowUpDownButtons = true;

            ContextPropertyAttribute attr = NxCommon.GetPropAttribute<ContextPropertyAttribute>(prop);
            if (attr != null)
                mTooltip = attr.Tooltip;

            string pname = "Get" + mProperty.Name + "Mixed";
            MethodInfo mx = mHandler.GetType().GetMethod(pname);
            if (mx != null && mx.IsPublic && !mx.IsAbstract && mx.ReturnType == typeof(bool))
            {
                mCheckMixedFunc = mx;
            }

            GetFPS();
        }

        /// <summary>
        /// Uses 30 fps unless the FPS attribute names an int property on the handler, whose current
        /// value is read once here. A missing or non-int property keeps 30, and non-FramedTime
        /// properties leave mFPS at 0.
        /// </summary>
        private void GetFPS()
        {
            if (mProperty.PropertyType != typeof(FramedTime))
                return;
            mFPS = 30;
            var attr = NxCommon.GetPropAttribute<ContextPropertyFPSPropNameAttribute>(mProperty);
            if (attr == null)
                return;
            PropertyInfo fpsprop = mHandler.GetType().GetProperty(attr.FPSPropertyName);
            if (fpsprop != null)
            {
                if (fpsprop.PropertyType == typeof(int))
                    mFPS = (int)fpsprop.GetValue(mHandler, null);
            }
        }
        /// <summary>
        /// Needs mToolbar from base.Initialize for colors and font, and copies mFPS before the box
        /// parses any text. ValidChanged is watched only when buttons exist, since only their
        /// arrows depend on validity.
        /// </summary>
        public override void Initialize(ContextToolbar toolbar)
        {
            base.Initialize(toolbar);
            mTextBox = new ContextTextBox(mProperty);
            mTextBox.BackColor = this.BackColor;
            mTextBox.NormalForeColor = mToolbar.EditForeColor;
            mTextBox.ErrorForeColor = mToolbar.EditInvalidTextColor;
            mTextBox.Font = mToolbar.Font;
            mTextBox.Parent = mToolbar;
            mTextBox.Width = mEdWidth;
            mTextBox.mFPS = mFPS;
            mTextBox.MouseEnter += new EventHandler(mTextBox_MouseEnter);
            mTextBox.MouseLeave += new EventHandler(mTextBox_MouseLeave);
            mTextBox.Enter += new EventHandler(mTextBox_FocusChanged);
            mTextBox.GotFocus += new EventHandler(mTextBox_FocusChanged);
            mTextBox.Leave += new EventHandler(mTextBox_FocusChanged);
            mTextBox.LostFocus += new EventHandler(mTextBox_FocusChanged);
            mTextBox.ValueChanged += new EventHandler(mTextBox_ValueChanged);
            if (mShowUpDownButtons)
            {
                mTextBox.ValidChanged += new EventHandler(mTextBox_ValidChanged);
            }

        }

        void mTextBox_ValidChanged(object sender, EventArgs e)
        {
            Invalidate();
        }

        /// <summary>
        /// Writes the accepted value to the handler alone when there is one, otherwise to every
        /// target from the last Update.
        /// </summary>
        void mTextBox_ValueChanged(object sender, EventArgs e)
        {
            object val = mTextBox.Value;
            if (mHandler != null)
            {
                mProperty.SetValue(mHandler, val, null);
                return;
            }
            foreach (object item in mTargets)
            {
                mProperty.SetValue(item, val, null);
            }
        }

        /// <summary>
        /// Focus is part of IsActive, so each focus change refreshes the box background and the
        /// frame.
        /// </summary>
        void mTextBox_FocusChanged(object sender, EventArgs e)
        {
            mTextBox.BackColor = BackColor;
            Invalidate();
        }

        void mTextBox_MouseLeave(object sender, EventArgs e)
        {
            bool old = IsActive;
            mMouseOverTB = false;
            CheckActive(old);
        }

        void mTextBox_MouseEnter(object sender, EventArgs e)
        {
            bool old = IsActive;
            mMouseOverTB = true;
            CheckActive(old);
        }

        /// <summary>
        /// Text box width plus 3 px padding on each side, plus the button column: the default width
        /// 50 gives 56, or 69 with buttons.
        /// </summary>
        public override int CalculateWidth(Graphics g)
        {
            int r = mEdWidth;
            r += 6;
            if (mShowUpDownButtons)
                r += mBtnWidth;
            return r;
        }

        public override Control ContainedControl
        {
            get { return mTextBox; }
        }

        public override bool HandlesMouse
        {
            get
            {
                return true;
            }
        }

        public override void SetBounds(Rectangle bounds)
        {
            base.SetBounds(bounds);
            // The text box is inset 3 px from the left and centered vertically on the font height.
            mTextBox.Location = new Point(mBounds.Left + 3,
                mBounds.Top + (mBounds.Height - mToolbar.Font.Height) / 2);
            if (mShowUpDownButtons)
            {
                Rectangle r = mBounds;
                r.X = r.Right - mBtnWidth;
                r.Width = mBtnWidth;
                // Each button gets half the height rounded up. Height 21 gives 11 per button,
                // overlapping on the middle row; height 20 gives two adjacent 10 px boxes.
                int id2 = r.Height / 2;
                if (id2 + id2 < r.Height)
                    id2++;
                mBoxUp = r;
                mBoxUp.Height = id2;
                mBoxDown = r;
                mBoxDown.Y = r.Bottom - id2;
                mBoxDown.Height = id2;
            }
        }

        /// <summary>
        /// A null value makes the text box show the mixed marker; targets are compared with Equals,
        /// and null property values are compared safely.
        /// </summary>
        public override void Update(IEnumerable targets)
        {
            mTargets = targets;
            object val = null;
            if (mHandler != null)
            {
                // A true result from the handler's mixed check skips reading the property
                // entirely.
                if (mCheckMixedFunc != null && (bool)mCheckMixedFunc.Invoke(mHandler, null))
                {
                    val = null;
                }
                else
                {
                    val = mProperty.GetValue(mHandler, null);
                }
            }
            else
            {
                // With no handler, the first target's value is the reference and the first
                // differing target ends the scan. An empty target collection leaves val null.
                bool first = true;
                foreach (object item in mTargets)
                {
                    object v = mProperty.GetValue(item, null);
                    if (first)
                    {
                        val = v;
                        first = false;
                    }
                    else if (!Equals(v, val))
                    {
                        val = null;
                        break;
                    }
                }
            }
            mTextBox.SetValue(val);
        }

        /// <summary>
        /// True while the pointer is over the item or the box, or while the box has focus; it
        /// drives the background and frame colors.
        /// </summary>
        private bool IsActive
        {
            get
            {
                return mMouseOver || mMouseOverTB || mTextBox.Focused;
            }
        }

        /// <summary>
        /// Recolors and repaints only when activity changed, comparing against the state captured
        /// before the flag was updated.
        /// </summary>
        private void CheckActive(bool old)
        {
            if (old != IsActive)
            {
                mTextBox.BackColor = BackColor;
                Invalidate();
            }
        }

        public override void OnMouseEnter()
        {
            bool old = IsActive;
            mMouseOver = true;
            CheckActive(old);
        }

        public override void OnMouseLeave()
        {
            bool old = IsActive;
            mMouseOver = false;
            mOverBtn = 0;
            CheckActive(old);
        }

        public override void OnMouseMove(MouseEventArgs e)
        {
            // During a press (mouse captured) only the pressed button matters. Leaving it stops
            // repetition; returning steps once at once and restarts the timer.
            if (mPressing != 0)
            {
                Rectangle r = mPressing == 1 ? mBoxUp : mBoxDown;
                int oldstate = mOverBtn;
                Point mp = e.Location;
                // Event coordinates are relative to the item, so they are offset by its location
                // to match the button rectangles.
                mp.Offset(mBounds.Location);
                mOverBtn = r.Contains(mp) ? mPressing : 0;
                if (mOverBtn != oldstate)
                {
                    if (mOverBtn != 0)
                    {
                        mTextBox.Step(mPressing);
                        StartStepTimer(mPressing);
                    }
                    else
                    {
                        StopStepTimer();
                    }
                    Invalidate();
                }
            }
            else if (mShowUpDownButtons)
            {
                // Without a press, only tracks which button is hovered and repaints when that
                // changes.
                int oldstate = mOverBtn;
                Point mp = e.Location;
                mp.Offset(mBounds.Location);
                if (mBoxUp.Contains(mp))
                    mOverBtn = 1;
                else if (mBoxDown.Contains(mp))
                    mOverBtn = -1;
                else
                    mOverBtn = 0;
                if (mOverBtn != oldstate)
                    Invalidate();
            }
            base.OnMouseMove(e);
        }
        public override void OnMouseDown(MouseEventArgs e)
        {
            // Stepping starts only with the left button over a button and with valid text that
            // yields a value. Capturing the mouse lets the release be seen outside the item.
            if (e.Button == MouseButtons.Left && mOverBtn != 0 && mTextBox.IsValid && mTextBox.ParsedValue != null)
            {
                mPressing = mOverBtn;
                CaptureMouse();
                mTextBox.Step(mPressing);
                StartStepTimer(mPressing);
                Invalidate();
            }
        }

        public override void OnMouseUp(MouseEventArgs e)
        {
            if (mPressing != 0 && e.Button == MouseButtons.Left)
            {
                mPressing = 0;
                StopStepTimer();
                ReleaseMouse();
                // Commits the stepped value. With tracking on, each Step already committed, so
                // this finds no change and raises nothing.
                mTextBox.Accept();
                Invalidate();
            }

        }

        /// <summary>
        /// Ends a press like a release when capture is taken away, but without releasing capture
        /// again.
        /// </summary>
        public override void OnMouseCaptureLost()
        {
            if (mPressing != 0)
            {
                mPressing = 0;
                StopStepTimer();
                mTextBox.Accept();
                Invalidate();
            }
        }

        /// <summary>
        /// Creates a new timer on each press. Its first tick comes after 500 ms, and the tick
        /// handler then shortens the interval to 50 ms for fast repeat.
        /// </summary>
        private void StartStepTimer(int dir)
        {
            mStepDir = dir;
            mStepTimer = new System.Windows.Forms.Timer();
            mStepTimer.Interval = 500;
            mStepTimer.Tick += new EventHandler(mStepTimer_Tick);
            mStepTimer.Enabled = true;
        }

        void mStepTimer_Tick(object sender, EventArgs e)
        {
            mTextBox.Step(mStepDir);
            mStepTimer.Interval = 50;
        }

        private void StopStepTimer()
        {
            // Does nothing when no timer exists, so stopping twice is harmless.
            if (mStepTimer != null)
            {
                mStepTimer.Dispose();
                mStepTimer = null;
                mStepDir = 0;
            }
        }

        /// <summary>
        /// Inactive items mix the edit background with the toolbar base color using factor 0.3;
        /// active items use the plain edit background.
        /// </summary>
        private Color BackColor
        {
            get
            {
                if (!IsActive)
                    return NxColors.ColorLerp(mToolbar.EditBackColor, mToolbar.BaseColor, 0.3f);
                return mToolbar.EditBackColor;
            }
        }
        /// <summary>
        /// Fills the rounded background, paints the buttons, then strokes the frame last with
        /// antialiasing so it lies over the button edges. The frame color uses factor 0.5 when
        /// active and 0.7 otherwise.
        /// </summary>
        public override void Paint(Graphics g)
        {
            GraphicsPath path = NxPaint.RoundedRectPath(mBounds, 2);
            Color framecolor = NxColors.LightenColor(mToolbar.BaseColor, IsActive ? 0.5f : 0.7f);
            Pen framepen = new Pen(framecolor);
            Brush bgbrush = new SolidBrush(BackColor);
            g.FillPath(bgbrush, path);
            if (mShowUpDownButtons)
            {
                PaintButtons(g, path, framepen);
            }
            g.SmoothingMode = SmoothingMode.AntiAlias;
            g.DrawPath(framepen, path);
            bgbrush.Dispose();
            framepen.Dispose();
            path.Dispose();
        }

        private void PaintButtons(Graphics g, GraphicsPath path, Pen framepen)
        {
            Color colh, coll;
            Color basecolor = mToolbar.BaseColor;
            // Button fills and lines are drawn without antialiasing; Paint turns it on afterwards
            // for the frame.
            g.SmoothingMode = SmoothingMode.None;
            // With invalid text or the mixed marker, buttons get no highlight and no arrow.
            bool valid = mTextBox.IsValid && mTextBox.ParsedValue != null;

            // cp means pressed with the pointer still on the button, and ch means hovered or held;
            // each state selects different top and bottom gradient colors.
            bool cp = valid && mPressing == 1 && mOverBtn == 1;
            bool ch = valid && (mPressing == 1 || mOverBtn == 1);
            colh = cp ? NxColors.LightenColor(basecolor, 0.7f) : (ch ? Color.White : NxColors.LightenColor(basecolor, 1.3f));
            coll = cp ? basecolor : (ch ? NxColors.LightenColor(basecolor, 0.7f) : basecolor);
            LinearGradientBrush brush = new LinearGradientBrush(mBoxUp, colh, coll, LinearGradientMode.Vertical);
            // Intersecting with the rounded path keeps the fill inside the frame's rounded
            // corners.
            Region reg = new Region(path);
            reg.Intersect(mBoxUp);
            g.FillRegion(brush, reg);
            reg.Dispose();
            brush.Dispose();
            if (valid)
                NxPaint.DrawStdTriangle(g, mBoxUp, Direction.Up, 3, cp ? Color.White : framepen.Color);

            cp = valid && mPressing == -1 && mOverBtn == -1;
            ch = valid && (mPressing == -1 || mOverBtn == -1);
            colh = cp ? NxColors.LightenColor(basecolor, 0.7f) : (ch ? Color.White : NxColors.LightenColor(basecolor, 1.3f));
            coll = cp ? basecolor : (ch ? NxColors.LightenColor(basecolor, 0.7f) : basecolor);
            brush = new LinearGradientBrush(mBoxDown, colh, coll, LinearGradientMode.Vertical);
            reg = new Region(path);
            reg.Intersect(mBoxDown);
            g.FillRegion(brush, reg);
            reg.Dispose();
            brush.Dispose();
            if (valid)
                NxPaint.DrawStdTriangle(g, mBoxDown, Direction.Down, 3, cp ? Color.White : framepen.Color);
            // Draws the separator left of the buttons, then the dividing lines. With height 21
            // both horizontal lines fall on the same shared row; with height 20 they sit on
            // adjacent rows.
            g.DrawLine(framepen, mBoxUp.Left, mBounds.Top, mBoxUp.Left, mBounds.Bottom - 1);
            g.DrawLine(framepen, mBoxUp.Left, mBoxUp.Bottom - 1, mBounds.Right - 1, mBoxUp.Bottom - 1);
            g.DrawLine(framepen, mBoxDown.Left, mBoxDown.Top, mBounds.Right - 1, mBoxDown.Top);
        }

        public override string Tooltip
        {
            get
            {
                return mTooltip;
            }
        }

        /// <summary>
        /// Width of the button column, shared by CalculateWidth and SetBounds.
        /// </summary>
        private static int mBtnWidth = 13;
    } //class ContextToolbarEditor

} //ns TelmeVex
