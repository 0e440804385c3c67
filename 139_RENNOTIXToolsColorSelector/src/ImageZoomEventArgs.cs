using System;
using System.Drawing;

namespace RENNOTIX.Tools.ColorSelector
{
   /// <summary>
   /// Carries a new zoomed image; the receiver owns it and must dispose it.
   /// </summary>
   internal sealed class ImageZoomEventArgs : EventArgs
   {
      private readonly Image m_zoomImage;

      internal Image ZoomImage
      {
         get { return m_zoomImage; }
      }

      internal ImageZoomEventArgs(Image zoomImage)
      {
         this.m_zoomImage = zoomImage;
      }
   }
}
