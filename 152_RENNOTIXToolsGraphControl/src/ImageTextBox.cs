/*
 * A text box that paints an Image over its client area, stretched or letterboxed to keep the
 * image's proportions. The box owns the image: replacing it disposes the old one, and disposing
 * the box disposes the current one. Painting is triggered from WndProc after the native WM_PAINT
 * handling. OnPaint then draws the image before raising the Paint event through the base.
 */
using System.Drawing;
using System.Windows.Forms;
using RENNOTIX.Tools.G2Utility;

namespace RENNOTIX.Tools.GraphControl
{
    public class ImageTextBox : TextBox
    {
        public Image Image
        {
            get { return image; }
            set
            {
                // Assigning a new image disposes the previous one, so a caller must not keep using
                // an image after replacing it.
                if (image != null)
                {
                    image.Dispose();
                }
                image = value;
            }
        }

        public bool MaintainAspectRatio
        { get; set; }

        public ImageTextBox() : base()
        {
            SetStyle(ControlStyles.ResizeRedraw | ControlStyles.AllPaintingInWmPaint | ControlStyles.OptimizedDoubleBuffer, true);
            UpdateStyles();
            this.Image = null;
            this.MaintainAspectRatio = false;
        }

        protected override void Dispose(bool disposing)
        {
            base.Dispose(disposing);
            if (disposing)
            {
                DisposableUtil.DisposeAndNull(ref image);
            }
        }

        protected override void OnPaint(PaintEventArgs e)
        {
            if (Image != null)
            {
                if (MaintainAspectRatio)
                {
                    var size = Image.Size;
                    float aspect = (float)size.Width / size.Height;
                    Rectangle r = e.ClipRectangle;
                    // Fits the image along its limiting side. Example: a 200x100 image (aspect 2)
                    // in a 100x100 clip gives 2*100 > 100. The height then changes by 0.5*(50-100)
                    // = -25 on each side, leaving a centred 100x50 rectangle.
                    if (aspect * e.ClipRectangle.Height > e.ClipRectangle.Width)
                    {
                        r.Inflate(new Size(0, (int)(0.5f * (e.ClipRectangle.Width / aspect - e.ClipRectangle.Height))));
                    }
                    else
                    {
                        r.Inflate(new Size((int)(0.5f * (e.ClipRectangle.Height * aspect - e.ClipRectangle.Width)), 0));
                    }
                    e.Graphics.DrawImage(Image, r);
                }
                else
                {
                    e.Graphics.DrawImage(Image, e.ClipRectangle);
                }
            }
            base.OnPaint(e);
        }

        protected override void WndProc(ref Message m)
        {
            base.WndProc(ref m);
            // Without the UserPaint style, WinForms does not call OnPaint for a TextBox. So after
            // the native painting finishes, OnPaint is invoked here for the whole client
            // rectangle, using a Graphics created for the window handle.
            if (m.Msg == WM_PAINT)
            {
                using (var g = Graphics.FromHwnd(m.HWnd))
                {
                    this.OnPaint(new PaintEventArgs(g, ClientRectangle));
                }
            }
        }

        const int WM_PAINT = 0x000F;
        private Image image;
    }
}
