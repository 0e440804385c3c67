using System;
using System.Drawing;
using System.Windows.Forms;
using RENNOTIX.Tools.ColorSelector;

namespace MagnifierControl
{
   /// <summary>
   /// The zoom button strip: a click on one of its six zoom power regions (One at the top,
   /// Six at the bottom) raises ZoomPowerClick with that power.
   /// </summary>
   internal sealed class MagnifierControl : UserControl
   {
      private readonly ZoomButtonPanel m_zoomButtonPanel;
      private readonly ZoomPowerClickRegion[] m_regions;

      internal event ZoomPowerClickEventHandler ZoomPowerClick;

      internal MagnifierControl()
      {
         this.m_zoomButtonPanel = new ZoomButtonPanel();
         this.m_zoomButtonPanel.Location = new Point(4, 28);
         this.m_zoomButtonPanel.MouseClick += this.ZoomButtonPanel_MouseClick;
         this.Controls.Add(this.m_zoomButtonPanel);

         // Six regions of equal height over the strip; each remembers the point of its power in
         // the zoom power image.
         Size size = this.m_zoomButtonPanel.Size;
         int count = Enum.GetValues(typeof(ZoomPower)).Length;
         int height = size.Height / count;
         this.m_regions = new ZoomPowerClickRegion[count];
         for (int i = 0; i < count; i++)
         {
            Rectangle region = new Rectangle(0, i * height, size.Width, height);
            this.m_regions[i] = new ZoomPowerClickRegion(region, new Point(size.Width / 2, region.Y + height / 2));
         }
      }

      private void ZoomButtonPanel_MouseClick(object sender, MouseEventArgs e)
      {
         if (!this.Enabled || e.Button != MouseButtons.Left)
            return;
         for (int i = 0; i < this.m_regions.Length; i++)
         {
            if (this.m_regions[i].Region.Contains(e.Location))
            {
               if (this.ZoomPowerClick != null)
                  this.ZoomPowerClick(this, new ZoomPowerEventArgs((ZoomPower)i));
               return;
            }
         }
      }
   }
}
