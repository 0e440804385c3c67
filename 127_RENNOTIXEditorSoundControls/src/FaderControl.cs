/*
 * Draws a fixed-size vertical fader in decibels and turns mouse clicks, drags, arrow keys and a
 * context-menu reset into attenuation changes. Attenuation maps to a 0–1 volume through
 * 10^(dB/80), and volume maps linearly to height inside the slit. Painting and mouse mapping share
 * the layout computed on resize. Every input path goes through ChangeAttenuation, which stores the
 * value, repaints, and raises CurrentAttenuationChanged with the old and new values; the public
 * property setter uses the same path without the event. OnPaint records where the knob was drawn,
 * and mouse-down tests against that rectangle to decide whether to start a drag.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Drawing.Imaging;
using System.Windows.Forms;

namespace RENNOTIX.Editor.SoundControls
{
    /// <summary>
    /// Provides the information required when an attenuation value is changed
    /// </summary>
    public class AttenuationChangedArgs : EventArgs
    {
        /// <summary>
        /// Captured when the event is raised and exposed only through getters, so handlers can read
        /// but not replace them.
        /// </summary>
        private double oldAttenuation;
        private double newAttenuation;

        public AttenuationChangedArgs(double oldAttenuation, double newAttenuation)
        {
            this.oldAttenuation = oldAttenuation;
            this.newAttenuation = newAttenuation;
        }

        /// <summary>
        /// The old attenuation value
        /// </summary>
        public double OldAttenuation
        {
            get { return this.oldAttenuation; }
        }

        public double NewAttenuation
        {
            get { return this.newAttenuation; }
        }
    }

    /// <summary>
    /// A sound style fader control 
    /// </summary>
    public class FaderControl : UserControl
    {

        // Fader ticks
        private static readonly double[] m_intervals = { 0, -6, -12, -20, -30, -40, -55, -80, -120 };

        // Drawing constants
        private const float SLIT_WIDTH = 2.5F;
        /// <summary>
        /// The top margin leaves room for the value label. VERT_MARGIN_TOP must equal the fader
        /// top, because GetVolumeFromYValue subtracts it directly from the mouse y.
        /// </summary>
        private const int VERT_MARGIN_TOP = 35;
        private const int VERT_MARGIN_BOTTOM = 23;
        private const int HOR_MARGIN_LEFT = 10;
        private const int HOR_MARGIN_RIGHT = 5;
        /// <summary>
        /// Reference level in dB: its tick is drawn with the red pen, the context menu resets to
        /// it, and the control starts at it.
        /// </summary>
        private const double REF_LEVEL = -6;

        // constants
        private const double DB_CONVERSION_FACTOR = 80;
       
        #region UI

        /// <summary>
        /// Container that owns the context menu, released in Dispose.
        /// </summary>
        private System.ComponentModel.IContainer components;
        private ContextMenuStrip faderContextMenu;
        private ToolStripMenuItem resetToRefLevelToolStripMenuItem;

        private RectangleF m_faderBounds = new RectangleF();
        private RectangleF m_labelBounds = new RectangleF();
        private float m_horCenter;
        private float m_fontMiddle;

        private Pen m_slitPen = new Pen(Color.Black, SLIT_WIDTH);
        private Pen m_markerPen = Pens.Black;
        private Pen m_refMarkerPen = new Pen(Color.Red, 1.5f);
        private StringFormat m_dbLabelFormat = new StringFormat();
        private StringFormat m_attLabelFormat = new StringFormat();

        /// <summary>
        /// Hit rectangle of the knob image. Its size comes from the bitmap in the constructor and
        /// its position from the last OnPaint, so mouse tests use where the knob was last drawn.
        /// </summary>
        private Rectangle m_currentfader = Rectangle.Empty;

        /// <summary>
        /// Releases the components used by the control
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

        /// <summary>
        /// Designer-style setup; the constructor later overrides the 60x313 size and the menu text
        /// set here.
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            this.faderContextMenu = new System.Windows.Forms.ContextMenuStrip(this.components);
            this.resetToRefLevelToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.faderContextMenu.SuspendLayout();
            this.SuspendLayout();
            // 
            // faderContextMenu
            // 
            this.faderContextMenu.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.resetToRefLevelToolStripMenuItem});
            this.faderContextMenu.Name = "faderContextMenu";
            this.faderContextMenu.ShowImageMargin = false;
            this.faderContextMenu.Size = new System.Drawing.Size(128, 48);
            // 
            // resetToRefLevelToolStripMenuItem
            // 
            this.resetToRefLevelToolStripMenuItem.Name = "resetToRefLevelToolStripMenuItem";
            this.resetToRefLevelToolStripMenuItem.Size = new System.Drawing.Size(127, 22);
            this.resetToRefLevelToolStripMenuItem.Text = "Reset to -6 dB";
            this.resetToRefLevelToolStripMenuItem.Click += new System.EventHandler(this.resetToRefLevelToolStripMenuItem_Click);
            // 
            // FaderControl
            // 
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.None;
            this.BackColor = System.Drawing.Color.LightSteelBlue;
            this.ContextMenuStrip = this.faderContextMenu;
            this.DoubleBuffered = true;
            this.Font = new System.Drawing.Font("Microsoft Sans Serif", 7F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.Name = "FaderControl";
            this.Size = new System.Drawing.Size(60, 313);
            this.faderContextMenu.ResumeLayout(false);
            this.ResumeLayout(false);

        }

        public FaderControl()
        {
            // Setting the styles
            this.SetStyle(ControlStyles.UserPaint | ControlStyles.AllPaintingInWmPaint | ControlStyles.OptimizedDoubleBuffer, true);

            // Setting label formats
            this.m_slitPen.SetLineCap(LineCap.Round, LineCap.Round, DashCap.Round);
            this.m_dbLabelFormat.Alignment = StringAlignment.Far;
            this.m_attLabelFormat.Alignment = StringAlignment.Center;

            // Calculating the size of the fader image
            Bitmap bmp = Resources.fader;
            this.m_currentfader = new Rectangle(0, 0, bmp.Width, bmp.Height);

            InitializeComponent();

            // Set control size and  limits
            this.Size = new Size(50, 200);
            // Equal minimum and maximum sizes pin the control at 50x200, which makes the slit span
            // y 35 to 177 (142 px).
            this.MinimumSize = this.Size;
            this.MaximumSize = this.Size;
            // Builds the menu text from REF_LEVEL, giving "Reset to -6 dB", so the label follows
            // the constant.
            resetToRefLevelToolStripMenuItem.Text = string.Format("Reset to {0} dB", REF_LEVEL);

            // Calc layout parameters
            this.OnFontChanged(null);
        }

        /// <summary>
        /// Recalculate the layout of the control when the dimensions change
        /// </summary>
        /// <param name="e"></param>
        protected override void OnResize(EventArgs e)
        {
            base.OnResize(e);
            // Must run before the next paint, because drawing and mouse mapping both read
            // m_faderBounds and m_horCenter.
            CalcLayoutParameters();
        }

        private void CalcLayoutParameters()
        {
            // With the 50x200 size this gives X 10, Y 35, width 50 - 10 + 5 = 45, and height 200 -
            // 35 - 23 = 142, so Bottom is 177.
            this.m_faderBounds = new RectangleF(
                HOR_MARGIN_LEFT, 
                VERT_MARGIN_TOP, 
                this.Size.Width - HOR_MARGIN_LEFT + HOR_MARGIN_RIGHT, 
                this.Size.Height - VERT_MARGIN_TOP - VERT_MARGIN_BOTTOM);
            // Center x = 45 / 2 + 10 = 32.5; the slit, ticks, labels and knob are all placed
            // relative to it.
            this.m_horCenter = m_faderBounds.Width / 2 + m_faderBounds.X;
           
            // Strip at the top of the control where OnPaint writes the current value.
            this.m_labelBounds = new RectangleF(
                HOR_MARGIN_LEFT, 
                2, 
                this.Size.Width - 5, 
                this.Font.GetHeight() + 2);
        }


        /// <summary>
        /// Paints the background and decoration for the control
        /// </summary>
        /// <param name="e"></param>
        protected override void OnPaintBackground(PaintEventArgs e)
        {
            base.OnPaintBackground(e);
            e.Graphics.SmoothingMode = SmoothingMode.AntiAlias;
            // The slit is drawn one pixel right of center; it and the ticks are painted here,
            // before OnPaint draws the knob over them.
            e.Graphics.DrawLine(m_slitPen, m_horCenter + 1, m_faderBounds.Top, m_horCenter + 1, m_faderBounds.Bottom);
            DrawTicks(e.Graphics, m_horCenter);
        }

        /// <summary>
        /// Limits <paramref name="value"/> from above and below
        /// </summary>
        /// <param name="value"></param>
        /// <param name="lower"></param>
        /// <param name="higher"></param>
        /// <returns></returns>
        static private double Clamp(double value, double lower, double higher)
        {
            // Returns higher when value reaches it and lower when value is at or below lower; e.g.
            // Clamp(1.3, 0, 1) = 1 and Clamp(-0.2, 0, 1) = 0.
            return value < higher ? (value > lower ? value : lower) : higher;
        }

        private double ConvertAttenuationToVolume(double att)
        {
            // Uses 10^(att/80): -6 gives about 0.841 and -80 gives 0.1. At -120 and below it
            // returns 0, although the formula would give about 0.032, so the -120 tick sits at the
            // slit bottom while -119.9 sits about 3% above it.
            if (att <= -120)
            {
                return 0f;
            }
            // Zero and above map to full volume, so any positive value is drawn at the top.
            if (att >= 0)
            {
                return 1f;
            }

            return Math.Pow(10, att / DB_CONVERSION_FACTOR);
        }

        private double ConvertVolumeToAttenuation(double volume)
        {
            // Inverse of ConvertAttenuationToVolume, rounded to 0.1 dB: volume 0.5 gives 80 ×
            // log10(0.5) = -24.08, stored as -24.1. A volume of 0 or less gives -120, and 1 or
            // more gives 0.
            if (volume <= 0)
            {
                return -120;
            }
            if (volume >= 1)
            {
                return 0;
            }

            return Math.Round(DB_CONVERSION_FACTOR * Math.Log10(volume), 1);
        }

        private double GetYValueForAttenuation(double attenuation)
        {
            // Volume 1 gives the fader top and 0 gives the bottom; for -6 dB, y = 177 - 0.841 ×
            // 142 ≈ 57.5.
            return m_faderBounds.Bottom - ConvertAttenuationToVolume(attenuation) * m_faderBounds.Height;
        }

        private double GetVolumeFromYValue(int y)
        {
            // Linear inverse of GetYValueForAttenuation: y = 106 gives 1 - 71 / 142 = 0.5.
            // Clamping pins pointer positions above or below the slit at 1 or 0, which is 0 dB or
            // -120 dB.
            var volume = 1 - ((y - VERT_MARGIN_TOP) / m_faderBounds.Height);
            return Clamp(volume, 0, 1);
        }

        /// <summary>
        /// Paints the marks out the ticks in the background
        /// </summary>
        /// <param name="g"></param>
        private void DrawTicks(Graphics g, float center)
        {
            // Labels go in a 30 px box ending 11 px left of center and are right-aligned, so each
            // number ends next to its tick.
            RectangleF labelBounds = new RectangleF(center - 41, m_faderBounds.Top, 30, this.Font.GetHeight());
            foreach (double att in m_intervals)
            {
                float val = (float)att;
                // -6 converts to float exactly, so the equality test matches the reference tick.
                Pen pen = val == REF_LEVEL ? m_refMarkerPen : m_markerPen;
                int y = (int)GetYValueForAttenuation(val);
                g.DrawLine(pen, center - 9, y, center - 4, y);
                // The right tick is shifted by the slit pen width so it clears the slit line.
                g.DrawLine(pen, center + 4 + m_slitPen.Width - 1, y, center + 9 + m_slitPen.Width, y);
                // Subtracting half the font height centers the label text on the tick.
                labelBounds.Y = y - m_fontMiddle;
                g.DrawString(String.Format("{0}", val), this.Font, Brushes.Black, labelBounds, m_dbLabelFormat);
            }
        }

        /// <summary>
        /// Paint the foreground elements
        /// </summary>
        /// <param name="e"></param>
        protected override void OnPaint(PaintEventArgs e)
        {
            Image faderImg = Resources.fader;

            // Draw the attenuation in the top of the control
            e.Graphics.DrawString(
                string.Format("{0:0.0}", m_currentAttenuation),
                this.Font, 
                Brushes.Black, 
                m_labelBounds, 
                m_attLabelFormat);

            // Drawing the fader
            var x = (int) (m_horCenter - faderImg.Width/2);
            int hh = faderImg.Height / 2;
            // Subtracting half the image height centers the knob on the value's y, so its midpoint
            // marks the attenuation.
            int y = (int)GetYValueForAttenuation(m_currentAttenuation) - hh;
            e.Graphics.DrawImageUnscaled(faderImg, x, y);

            // Calcing the hit zone for the fader
            m_currentfader.X = x;
            // Storing the drawn position keeps the hit rectangle in step with what the user sees.
            m_currentfader.Y = y;
        }

        /// <summary>
        /// Start the fader drag tracking or move the stringer to the clicked point
        /// </summary>
        /// <param name="e"></param>
        protected override void OnMouseDown(MouseEventArgs e)
        {
            base.OnMouseDown(e);
            // A left click anywhere jumps the value to the pointer. A click on the knob also
            // starts a drag, and even then the knob recenters on the pointer.
            if (!m_isDragging && e.Button == MouseButtons.Left)
            {
                if (m_currentfader.Contains(e.Location))
                {
                    m_isDragging = true;
                }
                ChangeAttenuation(ConvertVolumeToAttenuation(GetVolumeFromYValue(e.Y)), true);
            }
        }

        /// <summary>
        /// Stop the drag tracking
        /// </summary>
        /// <param name="e"></param>
        protected override void OnMouseUp(MouseEventArgs e)
        {
            base.OnMouseUp(e);
            // Releasing any button ends the drag.
            m_isDragging = false;
        }

        /// <summary>
        /// If the user is dragging the fader, update the value to the new position
        /// </summary>
        /// <param name="e"></param>
        protected override void OnMouseMove(MouseEventArgs e)
        {
            base.OnMouseMove(e);
            if (m_isDragging)
            {
                // While dragging, each move maps the pointer y to a volume and then to dB;
                // positions beyond the slit pin at 0 or -120 dB.
                ChangeAttenuation(ConvertVolumeToAttenuation(GetVolumeFromYValue(e.Y)), true);
            }
        }

        public double CurrentAttenuation
        {
            get { return m_currentAttenuation; }
            // The setter repaints but never raises CurrentAttenuationChanged, so host code can
            // update the control without getting its own change back as an event.
            set { this.ChangeAttenuation(value, false); }
        }

        // Handle the fader drag state
        private bool m_isDragging;
        /// <summary>
        /// Stores the value without range checks and repaints. It raises the event only when asked
        /// and when the value moved by more than 0.01 dB; e.g. -6 to -5.9 fires, but setting -6
        /// again does not. Values above 0 or below -120 are kept and shown in the label, while the
        /// knob stays at the nearest end.
        /// </summary>
        public void ChangeAttenuation(double newAttenuation, bool raiseEvents)
        {
            var change = m_currentAttenuation;
            m_currentAttenuation = newAttenuation;
            this.Invalidate();
            if (raiseEvents && Math.Abs(newAttenuation - change) > 0.01)
            {
                // Handlers receive the previous value, captured before the assignment.
                if (this.CurrentAttenuationChanged != null) this.CurrentAttenuationChanged(this, new AttenuationChangedArgs(change, newAttenuation));
            }
        }


        /// <summary>
        /// If up or down are pressed, increase or decrease the fader's current position by 0.1 or 1,
        /// depending on modifier
        /// </summary>
        /// <param name="e"></param>
        protected override void OnKeyUp(KeyEventArgs e)
        {
            base.OnKeyUp(e);
            if (e.KeyCode == Keys.Up)
            {
                // Runs on key release; Ctrl steps by 1 dB and otherwise by 0.1 dB, e.g. -6 becomes
                // -5 or -5.9.
                ChangeAttenuation(m_currentAttenuation + (e.Control ? 1 : 0.1), true);
                e.Handled = true;
            }
            else if (e.KeyCode == Keys.Down)
            {
                ChangeAttenuation(m_currentAttenuation - (e.Control ? 1 : 0.1), true);
                e.Handled = true;
            }
        }


        /// <summary>
        /// Variable that tracks the value corresponding to the attenuation
        /// </summary>
        private double m_currentAttenuation = REF_LEVEL;

        #region Event management
        // Fires when the attenuation value changes
        public event EventHandler<AttenuationChangedArgs> CurrentAttenuationChanged;

        #endregion

        /// <summary>
        /// Calculates the height of the font, used to position labels and ticks.
        /// </summary>
        /// <param name="e"></param>
        protected override void OnFontChanged(EventArgs e)
        {
            base.OnFontChanged(e);
            // Reading Handle creates the window handle if it does not exist yet, which lets the
            // constructor call this before the control is shown.
            using (Graphics graphics = Graphics.FromHwnd(this.Handle))
            {
                SizeF size = graphics.MeasureString("0", this.Font);
                // Half the text height, used by DrawTicks to center labels on their ticks.
                this.m_fontMiddle = size.Height / 2;
            }
        }

        private void resetToRefLevelToolStripMenuItem_Click(object sender, EventArgs e)
        {
            // Uses ChangeAttenuation with events on, so listeners see the reset like a user edit.
            ChangeAttenuation(REF_LEVEL, true);
        }


        #endregion
    }
}
