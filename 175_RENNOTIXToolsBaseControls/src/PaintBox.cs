/*
 * Draws a control that fills its client area with the background colour, raises Paint so handlers
 * can draw on top, and then outlines the area with a one-pixel frame if DrawFrame is set. Changing
 * DrawFrame or FrameColor invalidates the control so the next paint shows it.
 */
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

namespace RENNOTIX.ToolsBase.Controls {
    /// <summary>
    /// Effectively a control with a black frame. Can show some picture.
    /// </summary>
    [DefaultEvent("Paint")]
    public class PaintBox : Control {

        private bool drawFrame = true;
        private Color frameColor = Color.Black;

        public PaintBox() : base() {
            SetStyle(ControlStyles.AllPaintingInWmPaint, true);
            SetStyle(ControlStyles.OptimizedDoubleBuffer, true);
            // ResizeRedraw repaints the whole area on resize; otherwise the old right and bottom
            // frame edges would stay on screen.
            SetStyle(ControlStyles.ResizeRedraw, true);

            BackColor = Color.White;
        }

        public override Color BackColor {
            get {
                return base.BackColor;
            }
            set {
                base.BackColor = value;
            }
        }
        
        /// <summary>
        /// The designer finds the ShouldSerialize and Reset pairs by name, so only non-default
        /// colours are written to designer code.
        /// </summary>
        public bool ShouldSerializeBackColor() {
            return BackColor != Color.White;
        }
        public override void ResetBackColor() {
            BackColor = Color.White;
        }

        /// <summary>
        /// Draws a black frame if true
        /// </summary>
        [DefaultValue(true)]
        public bool DrawFrame {
            get {
                return drawFrame;
            }
            set {
                drawFrame = value;
                Invalidate();
            }
        }
        /// <summary>
        /// Color of the frame
        /// </summary>
        public Color FrameColor {
            get {
                return frameColor;
            }
            set {
                frameColor = value;
                Invalidate();
            }
        }

        public bool ShouldSerializeFrameColor() {
            return frameColor != Color.Black;
        }
        public void ResetFrameColor() {
            FrameColor = Color.Black;
        }

        /// <summary>
        /// Occurs when a mouse wheel moves while the control has focus.
        /// </summary>
        public new event MouseEventHandler MouseWheel {
            add { base.MouseWheel += value; }
            remove { base.MouseWheel -= value; }
        }

        protected override void OnPaint(PaintEventArgs e) {
            using( var backBrush = new SolidBrush( BackColor ) ) {
                e.Graphics.FillRectangle( backBrush, ClientRectangle );
            }

            // The fill comes before base.OnPaint, so Paint handlers draw over the background, and
            // the frame comes after them so it stays on top.
            base.OnPaint(e);

            if (drawFrame) {
                using (var framePen = new Pen(frameColor)) {
                    var rect = ClientRectangle;
                    // DrawRectangle covers Width+1 by Height+1 pixels, so a 100x50 client area is
                    // outlined from 0 to 99 and 0 to 49.
                    --rect.Width;
                    --rect.Height;
                    e.Graphics.DrawRectangle( framePen, rect );
                }
            }
        }
    }
}
