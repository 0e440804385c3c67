/*
 * A focusable test control that shows keyboard, focus and mouse-drag state visually. Holding the
 * key in mSpecKey lights a red indicator. A left drag captures the mouse and draws a selection
 * rectangle, blue for a plain drag or orange when the key was held at the press. The drag mode is
 * chosen in OnMouseDown and kept until the button is released or capture is lost, and both of
 * those clear the rectangle.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

using TelmeVex;

namespace TelmeVex.TestControls
{
    public class TestKeyControl : Control
    {
        private Point mDragAnchor = Point.Empty;
        private Rectangle mDragRect = Rectangle.Empty;
        /// <summary>
        /// 0 means no drag, 1 a plain drag and 2 a drag started while mSpecKey was held.
        /// </summary>
        private int mDragMode = 0;

        private bool mSpecKeyDown;
        private Keys mSpecKey = Keys.H;

        public TestKeyControl()
        {
            // With Opaque and AllPaintingInWmPaint the background is not erased, so OnPaint must
            // fill the whole client area first. Selectable lets the control take focus and receive
            // key events.
            SetStyle(ControlStyles.UserPaint, true);
            SetStyle(ControlStyles.AllPaintingInWmPaint, true);
            SetStyle(ControlStyles.DoubleBuffer, true);
            SetStyle(ControlStyles.ResizeRedraw, true);
            SetStyle(ControlStyles.Selectable, true);
            SetStyle(ControlStyles.Opaque, true);
            SetStyle(ControlStyles.SupportsTransparentBackColor, false);
        }

        protected override void OnPaint(PaintEventArgs e)
        {
            Graphics gr = e.Graphics;
            NxPaint.FillRect(gr, ClientRectangle, Color.White);
            Point pt = new Point(4, 4);
            // Each line moves right and down by the font height plus 3. The loop stops once the
            // next line would come within 4 pixels of the bottom.
            while (pt.Y + Font.Height < Height - 4) {
                NxPaint.DrawString(gr, pt, "This is a test control", Font, Color.Black);
                pt.Offset(Font.Height + 3, Font.Height + 3);
            }
            Rectangle rt = ClientRectangle;
            rt.Inflate(-4, -4);
            // This is a 12-pixel square in the top-right corner, inside the 4-pixel margin.
            rt.X = rt.Right - 12;
            rt.Width = rt.Height = 12;
            NxPaint.DrawBevelRect(gr, rt, Color.DimGray, Color.Silver);
            rt.Inflate(-1, -1);
            NxPaint.PaintGlassRect(gr, rt, false, NxColors.HSL(0, 200, mSpecKeyDown ? 200 : 50));
            if (!mDragRect.IsEmpty) {
                switch (mDragMode) {
                    case 1:
                        NxPaint.FillRect(gr, mDragRect, Color.FromArgb(160, Color.SkyBlue));
                        NxPaint.DrawRect(gr, mDragRect, Color.SkyBlue);
                        break;
                    case 2:
                        NxPaint.FillRect(gr, mDragRect, Color.FromArgb(160, Color.Orange));
                        NxPaint.DrawRect(gr, mDragRect, Color.Orange);
                        break;
                }
            }
            // The border is drawn last so it stays on top of a drag rectangle that reaches the
            // edge.
            NxPaint.DrawRect(gr, ClientRectangle, Focused ? Color.Red : Color.Black);
            base.OnPaint(e);
        }

        protected override void OnMouseDown(MouseEventArgs e)
        {
            if (!Focused) {
                Focus();
            }
            if (e.Button == MouseButtons.Left) {
                // The colour is fixed at the press, so pressing or releasing the key during a drag
                // does not change it.
                mDragMode = (mSpecKeyDown ? 2 : 1);
                mDragAnchor = e.Location;
                Capture = true;
            }
            base.OnMouseDown(e);
        }

        protected override void OnMouseUp(MouseEventArgs e)
        {
            if (e.Button == MouseButtons.Left) {
                if (mDragMode != 0) {
                    mDragMode = 0;
                    Capture = false;
                    mDragRect = Rectangle.Empty;
                    Invalidate();
                }
            }
            base.OnMouseUp(e);
        }

        protected override void OnMouseCaptureChanged(EventArgs e)
        {
            // Losing capture without a mouse-up, for example when another window takes the mouse,
            // also ends the drag and clears the rectangle.
            if (!Capture && mDragMode != 0) {
                mDragMode = 0;
                mDragRect = Rectangle.Empty;
                Invalidate();
            }
            base.OnMouseCaptureChanged(e);
        }

        protected override void OnMouseMove(MouseEventArgs e)
        {
            if (mDragMode != 0) {
                // Taking the minimum and maximum of both corners keeps the width and height
                // non-negative whatever direction the drag goes.
                mDragRect.X = Math.Min(e.X, mDragAnchor.X);
                mDragRect.Y = Math.Min(e.Y, mDragAnchor.Y);
                mDragRect.Width = Math.Max(e.X, mDragAnchor.X) - mDragRect.X;
                mDragRect.Height = Math.Max(e.Y, mDragAnchor.Y) - mDragRect.Y;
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
            // The key-up would go to another control once focus has left, so the held state is
            // cleared here.
            mSpecKeyDown = false;
            Invalidate();
            base.OnLeave(e);
        }

        protected override void OnKeyDown(KeyEventArgs e)
        {
            // KeyCode ignores modifiers, so Shift+H also lights the indicator.
            if (e.KeyCode == mSpecKey) {
                mSpecKeyDown = true;
                Invalidate();
            }
            base.OnKeyDown(e);
        }

        protected override void OnKeyUp(KeyEventArgs e)
        {
            if (e.KeyCode == mSpecKey) {
                mSpecKeyDown = false;
                Invalidate();
            }
            base.OnKeyUp(e);
        }
    }
}
