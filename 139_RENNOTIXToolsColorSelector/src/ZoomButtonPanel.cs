/*
 * Defines the zoom power values and event data passed from the magnifier control, and a small
 * panel that draws the zoom power strip and magnifier images from embedded resources. The panel
 * clips itself to a rounded capsule outline and tints that area with translucent red when
 * painting.
 */
using System;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Windows.Forms;
using System.Reflection;
using System.Diagnostics.CodeAnalysis;

namespace RENNOTIX.Tools.ColorSelector
{
   /// <summary>
   /// Pairs a clickable rectangle with a point in an image; both are fixed at construction.
   /// </summary>
   internal struct ZoomPowerClickRegion
   {
      private Rectangle m_region;

      internal Rectangle Region
      {
         get { return m_region; }
      }

      private Point m_imageCoordinates;

      internal Point ImageCoordinates
      {
         get { return m_imageCoordinates; }
      }

      internal ZoomPowerClickRegion(Rectangle region, Point imageCoordinates)
      {
         this.m_region = region;
         this.m_imageCoordinates = imageCoordinates;
      }
   }

   /// <summary>
   /// Zero-based: ZoomPower.One is 0, so each enum value is one less than the number in its name.
   /// </summary>
   internal enum ZoomPower
   {
      One = 0,
      Two = 1,
      Three = 2,
      Four = 3,
      Five = 4,
      Six = 5,
   }

   internal delegate void ZoomPowerClickEventHandler(MagnifierControl.MagnifierControl sender, ZoomPowerEventArgs e);

   internal sealed class ZoomPowerEventArgs : EventArgs
   {
      private ZoomPower m_zoomPower;

      internal ZoomPower ZoomPower
      {
         get { return this.m_zoomPower; }
      }

      internal ZoomPowerEventArgs(ZoomPower zoomPower)
      {
         this.m_zoomPower = zoomPower;
      }
   }
}

namespace MagnifierControl
{
    internal sealed partial class ZoomButtonPanel : UserControl
    {
        internal ZoomButtonPanel()
        {
            InitializeComponent();

         GraphicsPath zoomButtonRegion;

         Assembly controlAssembly = Assembly.GetExecutingAssembly();

         System.IO.Stream zoomPowerStream = controlAssembly.GetManifestResourceStream("RENNOTIX.Tools.ColorSelector.Images.zoompower.png");
         this.m_zoomPowerImage = (Bitmap)Image.FromStream(zoomPowerStream);

         System.IO.Stream zoomerStream = controlAssembly.GetManifestResourceStream("RENNOTIX.Tools.ColorSelector.Images.magnifier.png");
         // GDI+ needs the source stream open for an image made by Image.FromStream; copying into a
         // new Bitmap detaches it, which is why this stream can be closed below.
         using (Image zoomerImage = Image.FromStream(zoomerStream))
            this.m_magnifierImage = new Bitmap(zoomerImage);

         this.m_zoomPowerImageRect = new Rectangle(new Point(0, 0), new Size(this.m_zoomPowerImage.Width, this.m_zoomPowerImage.Height));
         this.m_magnifierImageRect = new Rectangle(new Point(31, 0), new Size(this.m_magnifierImage.Width, this.m_magnifierImage.Height));

         // Clean up.
         zoomerStream.Close();

         // Two 27 px arcs, a top half-circle at y = -1 and a bottom one at y = 111, are joined by
         // the path into a capsule about 27 px wide running from y = -1 to y = 138; it becomes the
         // control's clip region.
         zoomButtonRegion = new GraphicsPath();
         zoomButtonRegion.AddArc(-1, -1, 27, 27, 180, 180);
         zoomButtonRegion.AddArc(-1, 111, 27, 27, 0, 180);

         this.Region = new Region(zoomButtonRegion);
      }

      [SuppressMessage("Microsoft.Security", "CA2123:OverrideLinkDemandsShouldBeIdenticalToBase")]
      protected override void OnPaint(PaintEventArgs e)
      {
         base.OnPaint(e);

         Graphics g = e.Graphics;
         {
            g.DrawImage(this.m_zoomPowerImage, this.m_zoomPowerImageRect);
            g.DrawImage(this.m_magnifierImage, this.m_magnifierImageRect);
            // Alpha 100 of 255 lets the images show through the red tint.
            g.FillRegion(new SolidBrush(Color.FromArgb(100, 255, 0, 0)), this.Region);
         }
      }

      private Bitmap m_zoomPowerImage;
      private Bitmap m_magnifierImage;
      private Rectangle m_zoomPowerImageRect;
      private Rectangle m_magnifierImageRect;

      [SuppressMessage("Microsoft.Security", "CA2123:OverrideLinkDemandsShouldBeIdenticalToBase")]
      protected override void Dispose(bool disposing)
      {
         if (disposing)
         {
            if (components != null)
               components.Dispose();
         }
         base.Dispose(disposing);
      }
   }
}
