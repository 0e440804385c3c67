/*
 * Declares the delegate signatures for ScreenImagePanel's zoom-image and capture-start events,
 * both passing the panel as sender.
 */
using System;
using System.Windows.Forms;
using System.Diagnostics.CodeAnalysis;

namespace RENNOTIX.Tools.ColorSelector
{
   internal delegate void ImageZoomEventHandler(ScreenImagePanel sender, ImageZoomEventArgs e);

   internal delegate void ImageCaptureStartEventHandler(ScreenImagePanel sender, EventArgs e);
}
