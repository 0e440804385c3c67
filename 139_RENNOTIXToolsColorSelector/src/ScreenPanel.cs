/*
 * Hosts a screen-capture panel, a magnifier, a zoomed-image picture box and read-only RGB, HSB and
 * hex readouts, and wires them together. Capturing starts in the screen image panel, which enables
 * the magnifier. The magnifier's zoom power choice is pushed back into the panel, and each zoomed
 * image the panel produces replaces the picture box image. Dragging with the left button over the
 * zoomed image samples the pixel under the cursor, updates the swatch and readouts, and raises
 * ColorSelected.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using System.Diagnostics.CodeAnalysis;

namespace RENNOTIX.Tools.ColorSelector
{
   public delegate void ColorSelectedEventHandler(object sender, ColorSelectedEventArgs e);

   internal delegate void ColorSwatchSelectedHandler(object sender, ColorSelectedEventArgs e);

   /// <summary>
   /// Summary description for ScreenPanel.
   /// </summary>
   public sealed partial class ScreenPanel : UserControl
   {
      private ScreenImagePanel screenImagePanel;
      private MagnifierControl.MagnifierControl magnifierControl;
      private RgbColorSpace rgbColorSpace;
      private HsbColorSpace hsbColorSpace;
      private PictureBox picZoomedImage;
      private Label lblSelectedColor;
      private HexTextBox hexTextBox;
      private Label hexLabel;
      /// <summary>
      /// Frames drawn in OnPaint just outside the child controls: the screen panel sits at (12,12)
      /// sized 301x261, so this rectangle starts 2 px up and left of it and ends at (316,276), 3 px
      /// past its (313,273) corner; the zoomed image frame wraps picZoomedImage the same way.
      /// </summary>
      private readonly System.Drawing.Rectangle m_screenImageOuterRegion = new Rectangle(10, 10, 306, 266);
      private readonly System.Drawing.Rectangle m_zoomedImageOuterRegion = new Rectangle(392, 15, 164, 138);

      [SuppressMessage("Microsoft.Usage", "CA2214:DoNotCallOverridableMethodsInConstructors")]
      public ScreenPanel()
      {
         InitializeComponent();

         // The magnifier stays disabled until the first capture starts, so no zoom power can be
         // chosen before there is an image to zoom.
         this.magnifierControl.ZoomPowerClick += new ZoomPowerClickEventHandler(this.magnifierControl_ZoomPowerClick);
         this.magnifierControl.Enabled = false;

         this.screenImagePanel.ImageZoom += new ImageZoomEventHandler(this.screenImagePanel_ImageZoom);
         this.screenImagePanel.ImageCaptureStart += new ImageCaptureStartEventHandler(this.screenImagePanel_ImageCaptureStart);
      }

      /// <summary>
      /// Forwards focus to the screen image panel so keyboard input goes to it rather than to this
      /// container.
      /// </summary>
      protected override void OnGotFocus(EventArgs e)
      {
         this.screenImagePanel.Focus();
      }
      
      [SuppressMessage("Microsoft.Security", "CA2123:OverrideLinkDemandsShouldBeIdenticalToBase")]
      protected override void OnPaint(PaintEventArgs e)
      {
         base.OnPaint(e);

         using (Brush screenImageBrush = new SolidBrush(Color.FromArgb(100, 255, 0, 0)))
         {
            Graphics g = e.Graphics;
            ControlPaint.DrawBorder3D(g, this.m_screenImageOuterRegion);
            ControlPaint.DrawBorder3D(g, this.m_zoomedImageOuterRegion);
         }
      }

      private void magnifierControl_ZoomPowerClick(MagnifierControl.MagnifierControl sender, ZoomPowerEventArgs e)
      {
         this.screenImagePanel.CurrentZoomPower = e.ZoomPower;
      }

      private void screenImagePanel_ImageZoom(ScreenImagePanel sender, ImageZoomEventArgs e)
      {
         // The picture box takes ownership of each zoomed image: the previous bitmap is disposed
         // before the new one is assigned, so repeated zooms do not pile up GDI+ bitmaps.
         if (this.picZoomedImage.Image != null)
         {
            this.picZoomedImage.Image.Dispose();
            this.picZoomedImage.Image = null;
         }
         this.picZoomedImage.Image = e.ZoomImage;
      }

      [SuppressMessage("Microsoft.Security", "CA2123:OverrideLinkDemandsShouldBeIdenticalToBase")]
      protected override void Dispose(bool disposing)
      {
         base.Dispose(disposing);
      }

      private void screenImagePanel_ImageCaptureStart(ScreenImagePanel sender, EventArgs e)
      {
         this.magnifierControl.Enabled = true;
      }

      private void picZoomedImage_MouseMove(object sender, MouseEventArgs e)
      {
         // The bounds check matters because the picture box keeps receiving mouse moves while the
         // button is held and the cursor leaves it, and GetPixel throws for negative coordinates;
         // e.g. X = -3 or X = Width is skipped.
         if (this.m_zoomedImageLeftMouseButtonDown &&
             e.X >= 0 && e.X < this.picZoomedImage.Width &&
             e.Y >= 0 && e.Y < this.picZoomedImage.Height &&
             this.picZoomedImage.Image != null)
         {
            Bitmap zoomedImageBitmap = (Bitmap)this.picZoomedImage.Image;
            Color newColor = zoomedImageBitmap.GetPixel(e.X, e.Y);

            this.lblSelectedColor.BackColor = newColor;
            // Both color-space readouts and the hex text are refreshed from the same sampled
            // color; the hex string is derived from the RGB structure just set, so this order must
            // hold.
            this.rgbColorSpace.Structure = ColorConverter.ColorToRgb(newColor);
            this.hsbColorSpace.Structure = ColorConverter.ColorToHsb(newColor);
            this.hexTextBox.Text = this.rgbColorSpace.ConvertToHex().ToString();

            this.OnColorSelected(new ColorSelectedEventArgs(newColor));
         }
      }

      private void picZoomedImage_MouseDown(object sender, MouseEventArgs e)
      {
         if (e.Button == MouseButtons.Left)
         {
            this.m_zoomedImageLeftMouseButtonDown = true;
            // Sampling once on press picks a color on a plain click, without waiting for movement.
            this.picZoomedImage_MouseMove(sender, e);
         }
      }

      private void picZoomedImage_MouseUp(object sender, MouseEventArgs e)
      {
         if (e.Button == MouseButtons.Left)
         {
            this.m_zoomedImageLeftMouseButtonDown = false;
         }
      }

      private ColorSelectedEventHandler m_colorSelected;
      [EditorBrowsable(EditorBrowsableState.Always)]
      public event ColorSelectedEventHandler ColorSelected
      {
          // Lock-free add: combine with a snapshot of the handler list and publish it only if no
          // other thread changed the field meanwhile. CompareExchange returns the value it found,
          // so a mismatch with the snapshot means another add or remove won, and the loop retries
          // with that newer list.
          add
          {
              ColorSelectedEventHandler current = m_colorSelected;
              ColorSelectedEventHandler previous;
              do
              {
                  previous = current;
                  ColorSelectedEventHandler combined =
                      (ColorSelectedEventHandler)System.Delegate.Combine(previous, value);
                  current = System.Threading.Interlocked.CompareExchange<ColorSelectedEventHandler>(
                                                                                      ref m_colorSelected,
                                                                                      combined,
                                                                                      previous);
              } while (!ReferenceEquals(current, previous));
          }
          remove
          {
              // Same retry loop as add, but with Delegate.Remove; removing a handler that is not
              // subscribed leaves the list unchanged.
              ColorSelectedEventHandler current = m_colorSelected;
              ColorSelectedEventHandler previous;
              do
              {
                  previous = current;
                  ColorSelectedEventHandler reduced =
                      (ColorSelectedEventHandler)System.Delegate.Remove(previous, value);
                  current = System.Threading.Interlocked.CompareExchange<ColorSelectedEventHandler>(
                                                                                      ref m_colorSelected,
                                                                                      reduced,
                                                                                      previous);
              } while (!ReferenceEquals(current, previous));
          }
      }
      private void OnColorSelected(ColorSelectedEventArgs e)
      {
         if (this.m_colorSelected != null)
         {
            m_colorSelected(this, e);
         }
      }

      private void lblSelectedColor_Click(object sender, EventArgs e)
      {

      }

       /// <summary>
       /// True between a left button press and release on the zoomed image; gates sampling in
       /// picZoomedImage_MouseMove.
       /// </summary>
       private bool m_zoomedImageLeftMouseButtonDown;
   }
}
