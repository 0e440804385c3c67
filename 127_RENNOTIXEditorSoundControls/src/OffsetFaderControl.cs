using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Windows.Forms;

namespace RENNOTIX.Editor.SoundControls
{
    /// <summary>
    /// A popup fader window used to pick an attenuation offset between the minimum and maximum
    /// attenuation.
    /// </summary>
    public class OffsetFaderControl : Form
    {
        // Constants are precalculated to adjust for the required marings
        private const float SLIT_WIDTH = 2.5F;
        private const int VERT_MARGIN_TOP = 35;
        private const int VERT_MARGIN_BOTTOM = 23;
        private const int HOR_MARGIN_LEFT = 10;
        private const int HOR_MARGIN_RIGHT = 5;
        /// <summary>
        /// Range of the fader. ChangeAttenuation clamps to it, with MAX_ATT at the top and MIN_ATT
        /// at the bottom.
        /// </summary>
        private const double MAX_ATT = 3;
        private const double MIN_ATT = -36;


        // Fader ticks
        private static readonly double[] intervals = { MAX_ATT, 0, -3, -6, -12, -24, MIN_ATT };

        #region UI

        private const int WM_NCACTIVATE = 0x0086;
        private const int CS_DROPSHADOW = 0x020000;

        private System.ComponentModel.IContainer components;
        private ContextMenuStrip resetContextMenu;
        private ToolStripMenuItem resetToZeroMenuItem;

        private RectangleF faderBounds = new RectangleF();
        private RectangleF labelBounds = new RectangleF();
        private Pen slitPen = new Pen(Color.Black, 2.5F);
        private Pen markerPen = Pens.Black;
        private Pen refMarkerPen = new Pen(Color.Red, 1.5F);
        private StringFormat dbLabelFormat = new StringFormat
        {
            Alignment = StringAlignment.Far
        };

        private StringFormat attLabelFormat = new StringFormat
        {
            Alignment = StringAlignment.Center
        };
        private float m_horCenter;
        private float m_fontMiddle;
        /// <summary>
        /// Height of one tick-to-tick segment. Every segment has the same height whatever its dB
        /// span.
        /// </summary>
        private float m_intervalHeight;


        private Rectangle currentFader = Rectangle.Empty;

        /// <summary>
        /// Initializes a new instance of the <see cref="RENNOTIX.Editor.SoundControls.OffsetFaderControl" /> class
        /// at the given screen position with the given attenuation.
        /// </summary>
        public OffsetFaderControl(Point startPos, double attenuation)
        {
            // Stored before any layout, without clamping or raising the event. Later changes go
            // through ChangeAttenuation.
            this.CurrentAttenuation = attenuation;
            Top = startPos.Y;
            Left = startPos.X;

            // Setting the styles
            this.SetStyle(ControlStyles.UserPaint | ControlStyles.AllPaintingInWmPaint | ControlStyles.OptimizedDoubleBuffer, true);

            // Setting label formats
            this.slitPen.SetLineCap(LineCap.Round, LineCap.Round, DashCap.Round);

            // Calculating the size of the fader image
            Bitmap bmp = Resources.fader;
            this.currentFader = new Rectangle(0, 0, bmp.Width, bmp.Height);
           
            InitializeComponent();

            // Raise the display if it is lower than the visible screen area
            Screen screen = Screen.FromPoint(startPos);
            // Uses the form height set by InitializeComponent, so this must follow it.
            if (startPos.Y + this.Height > screen.WorkingArea.Bottom)
            {
                /* Necesita un area de 2 px de seguridad del extremo inferior de la pantalla*/
                Top = screen.WorkingArea.Bottom - (this.Height + 2);
            }

            // Calc layout parameters
            this.OnFontChanged(null);

        }

        /// <summary>
        /// Releases the components used by the form.
        /// </summary>
        /// <param name="disposing"></param>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            this.resetContextMenu = new System.Windows.Forms.ContextMenuStrip(this.components);
            this.resetToZeroMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.resetContextMenu.SuspendLayout();
            this.SuspendLayout();
            // 
            // resetContextMenu
            // 
            this.resetContextMenu.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.resetToZeroMenuItem});
            this.resetContextMenu.Name = "resetContextMenu";
            this.resetContextMenu.ShowImageMargin = false;
            this.resetContextMenu.Size = new System.Drawing.Size(118, 26);
            // 
            // resetToZeroMenuItem
            // 
            this.resetToZeroMenuItem.Name = "resetToZeroMenuItem";
            this.resetToZeroMenuItem.Size = new System.Drawing.Size(127, 22);
            this.resetToZeroMenuItem.Text = "Reset to 0 dB";
            this.resetToZeroMenuItem.Click += new System.EventHandler(this.resetToZeroMenuItem_Click);
            // 
            // OffsetFaderControl
            // 
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.None;
            this.AutoSizeMode = System.Windows.Forms.AutoSizeMode.GrowAndShrink;
            this.BackColor = System.Drawing.Color.LightSteelBlue;
            this.ClientSize = new System.Drawing.Size(56, 194);
            this.ContextMenuStrip = this.resetContextMenu;
            this.ControlBox = false;
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedToolWindow;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "OffsetFaderControl";
            this.RightToLeft = System.Windows.Forms.RightToLeft.No;
            this.ShowIcon = false;
            this.ShowInTaskbar = false;
            this.SizeGripStyle = System.Windows.Forms.SizeGripStyle.Hide;
            this.StartPosition = System.Windows.Forms.FormStartPosition.Manual;
            this.resetContextMenu.ResumeLayout(false);
            this.ResumeLayout(false);

        }
        #endregion

        /// <summary>
        /// The current position at which the fader is. Chosen value.
        /// </summary>
        public double CurrentAttenuation
        {
            get; 
            private set;
        }


        // Hanlde the fader drag state
        private bool isDragging;
        public void ChangeAttenuation(double newAttenuation, bool raiseEvents)
        {
            var change = CurrentAttenuation;
            // Clamped to MIN_ATT..MAX_ATT, so keys and drags cannot leave -36..+3 dB.
            CurrentAttenuation = newAttenuation < MIN_ATT ? MIN_ATT : (newAttenuation > MAX_ATT ? MAX_ATT : newAttenuation);
            this.Invalidate();
            // Compared with the clamped value, so pressing Up at +3 raises no event.
            if (raiseEvents && Math.Abs(CurrentAttenuation - change) > 0.01)
            {
                if (this.CurrentAttenuationChanged != null) this.CurrentAttenuationChanged(this, new AttenuationChangedArgs(change, CurrentAttenuation));
            }
        }

        #region Events and overrides

        #region Events

        // Event that fires when the attenuation trackbar changes value
        public event EventHandler<AttenuationChangedArgs> CurrentAttenuationChanged;

        #endregion

        /// <summary>
        /// Recalculate the layout of the control when the dimensions change
        /// </summary>
        /// <param name="e"></param>
        protected override void OnResize(EventArgs e)
        {
            base.OnResize(e);
            // Setting ClientSize in InitializeComponent comes through here, so the bounds are
            // ready before painting.
            this.faderBounds = new RectangleF(
                HOR_MARGIN_LEFT, 
                VERT_MARGIN_TOP, 
                this.Size.Width - HOR_MARGIN_LEFT + HOR_MARGIN_RIGHT, 
                this.Size.Height - VERT_MARGIN_TOP - VERT_MARGIN_BOTTOM);
            this.m_horCenter = faderBounds.Width / 2 + faderBounds.X;
            // Seven ticks give six equal segments. For example, a 200 px tall form gives 142 / 6 ≈
            // 23.7 px per segment, so the 3 dB at the top and the 12 dB at the bottom take the
            // same travel.
            this.m_intervalHeight = faderBounds.Height / (intervals.Length - 1);
            this.labelBounds = new RectangleF(
                HOR_MARGIN_LEFT, 
                2, 
                this.Size.Width - 5, 
                this.Font.GetHeight() + 2);
        }

        /// <summary>
        /// Store the font height to place elements right
        /// </summary>
        /// <param name="e"></param>
        protected override void OnFontChanged(EventArgs e)
        {
            base.OnFontChanged(e);
            // Reading Handle creates the window handle if it does not exist yet, as when called
            // from the constructor.
            using (Graphics graphics = Graphics.FromHwnd(this.Handle))
            {
                SizeF size = graphics.MeasureString("0", this.Font);
                this.m_fontMiddle = size.Height / 2;
            }
        }

        private double GetYValueForAttenuation(double attenuation)
        {
            // 3 equals MAX_ATT.
            if (attenuation >= 3)
            {
                return faderBounds.Top;
            }
            if (attenuation <= MIN_ATT)
            {
                return faderBounds.Bottom;
            }

            // Calcular el intervalo donde cae la atenuación
            int intervalIndex = 0;
            // Finds the segment whose lower tick is below the value. Values reaching here are
            // above MIN_ATT, so the loop always breaks by the last segment and intervalIndex + 1
            // stays in range.
            for (; intervalIndex < intervals.Length - 1; intervalIndex++)
            {
                if (attenuation > intervals[intervalIndex + 1])
                {
                    break;
                }
            }

            double sup = intervals[intervalIndex];
            double qty = attenuation - sup;
            double inc = intervals[intervalIndex + 1] - sup;
            double frac = qty / inc;

            // Linear inside the segment. For -9 dB: segment 3 (-6 to -12), frac = -3 / -6 = 0.5,
            // so y = Top + 3.5 segment heights.
            return faderBounds.Top + (intervalIndex + frac) * m_intervalHeight;
        }

        private double GetAttenuationFromYValue(int y)
        {
            // VERT_MARGIN_TOP equals faderBounds.Top.
            double pos = y - VERT_MARGIN_TOP;
            if (pos <= 0)
            {
                // It is over the top
                return 3;
            }
            if (pos >= faderBounds.Height)
            {
                // It is over the bottom
                return MIN_ATT;
            }

            // pos lies strictly inside the scale, so the segment index is 0..5 and the next tick
            // exists. This is the inverse of GetYValueForAttenuation: 3.5 segments gives -6 + 0.5
            // * (-12 + 6) = -9. Results are not rounded.
            double posesTicks = pos / m_intervalHeight;
            int posicionTic = (int)posesTicks;

            double frac = posesTicks - posicionTic; // Fracción con la que calcular el resto de atenuación para esa posición
            double tic1 = intervals[posicionTic];

            return tic1 + (frac) * (intervals[posicionTic + 1] - tic1);

        }

        /// <summary>
        /// Paint the background and tic marks for the control
        /// </summary>
        /// <param name="e"></param>
        protected override void OnPaintBackground(PaintEventArgs e)
        {
            base.OnPaintBackground(e);
            e.Graphics.SmoothingMode = SmoothingMode.AntiAlias;
            e.Graphics.DrawLine(slitPen, m_horCenter + 1, faderBounds.Top, m_horCenter + 1, faderBounds.Bottom);
            DrawTicks(e.Graphics, m_horCenter);
        }

        /// <summary>
        /// Places the tics and their labels in the bachground. Extracted for OnPaintBackground to avoid
        /// code clutter.
        /// </summary>
        /// <param name="g"> The <see cref="System.Drawing.Graphics" /> object to draw into</param>
        private void DrawTicks(Graphics g, float center)
        {
            RectangleF labelBounds = new RectangleF(
                center - 41, 
                faderBounds.Top, 
                30,
                this.Font.GetHeight());
            // 35 is VERT_MARGIN_TOP. Stepping by the segment height puts each tick where
            // GetYValueForAttenuation places that value.
            float labelNextPosition = 35;
            foreach (double att in intervals)
            {
                float val = (float)att;
                // 0 dB gets the red marker, matching the reset menu.
                Pen tempMarkerPen = val == 0 ? refMarkerPen : markerPen;
                g.DrawLine(tempMarkerPen, center - 9, labelNextPosition, center - 4, labelNextPosition);
                g.DrawLine(tempMarkerPen, center + 4 + slitPen.Width - 1, labelNextPosition, center + 9 + slitPen.Width, labelNextPosition);
                
                labelBounds.Y = labelNextPosition - m_fontMiddle;
                g.DrawString(String.Format("{0}", val), this.Font, Brushes.Black, labelBounds, dbLabelFormat);

                labelNextPosition += m_intervalHeight;
            }
        }


        /// <summary>
        /// Draw the attenuation value and the fader image representing the position in the control.
        /// </summary>
        /// <param name="e">The paint event arguments of the <see cref="RENNOTIX.Editor.SoundControls.OffsetFaderControl" /></param>
        protected override void OnPaint(PaintEventArgs e)
        {
            Image faderImg = Resources.fader;

            // Draw the attenuation in the top of the control
            e.Graphics.DrawString(
                String.Format("{0:0.0}", CurrentAttenuation),
                this.Font, 
                Brushes.Black, 
                labelBounds, 
                attLabelFormat);

            // Drawing the fader
            var x = (int) (m_horCenter - faderImg.Width/2);
            int hh = faderImg.Height / 2;
            int y = (int)GetYValueForAttenuation(CurrentAttenuation) - hh;
            e.Graphics.DrawImageUnscaled(faderImg, x, y);

            // Calcing the hit zone for the fader
            currentFader.X = x;
            currentFader.Y = y;
        }

        /// <summary>
        /// Overrides the default WndProc to close the form as soon as it is deactivated.
        /// </summary>
        /// <param name="m"></param>
        protected override void WndProc(ref System.Windows.Forms.Message m)
        {
            base.WndProc(ref m);
            // WM_NCACTIVATE with wParam zero means the window is losing activation, so the popup
            // closes as soon as focus moves elsewhere.
            if (m.WParam == IntPtr.Zero && m.Msg == WM_NCACTIVATE)
            {
                m.Result = new System.IntPtr(1);
                Close();
            }
        }

        /// <summary>
        /// Overrided to add a drop shadow into the control.
        /// </summary>
        protected override CreateParams CreateParams
        {
            get
            {
                CreateParams cp = base.CreateParams;
                cp.ClassStyle |= CS_DROPSHADOW;
                return cp;
            }
        }

        /// <summary>
        /// Start the fader drag tracking or move the stringer to the clicked point
        /// </summary>
        /// <param name="e"></param>
        protected override void OnMouseDown(MouseEventArgs e)
        {
            // A left click anywhere jumps to the point. Dragging continues only when the click hit
            // the knob as last painted.
            if (!isDragging && e.Button == MouseButtons.Left)
            {
                if (currentFader.Contains(e.Location))
                {
                    isDragging = true;
                }
                ChangeAttenuation(GetAttenuationFromYValue(e.Y), true);
            }
        }

        /// <summary>
        /// Stop the drag tracking
        /// </summary>
        /// <param name="e"></param>
        protected override void OnMouseUp(MouseEventArgs e)
        {
            isDragging = false;
        }

        /// <summary>
        /// If the user is dragging the fader, update the value to the new position
        /// </summary>
        /// <param name="e"></param>
        protected override void OnMouseMove(MouseEventArgs e)
        {
            if (isDragging)
            {
                ChangeAttenuation(GetAttenuationFromYValue(e.Y), true);
            }
        }

        /// <summary>
        /// Provides the ability to quick-close the dialog and to increase the value
        /// by .1 or 1, depending on modifier.
        /// </summary>
        /// <param name="e">The event arguments.</param>
        protected override void OnKeyUp(KeyEventArgs e)
        {
            if (e.KeyCode == Keys.Escape )
            {
                // Escape closes with OK. The value chosen so far has already been reported through
                // the event.
                DialogResult = DialogResult.OK;
                Close();
            }
            else if (e.KeyCode == Keys.Up)
            {
                // Key release steps by 0.1 dB, or 1 dB with Ctrl, within the clamped range.
                ChangeAttenuation(CurrentAttenuation + (e.Control ? 1 : .1), true);
                e.Handled = true;
            }
            else if (e.KeyCode == Keys.Down)
            {
                ChangeAttenuation(CurrentAttenuation - (e.Control ? 1 : .1), true);
                e.Handled = true;
            }
        }
        #endregion

        private void resetToZeroMenuItem_Click(object sender, EventArgs e)
        {
            ChangeAttenuation(0, true);
        }


    }
}
