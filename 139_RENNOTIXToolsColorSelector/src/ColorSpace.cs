/*
 * Declares the event delegate shapes raised by color spaces and their components, and the two
 * supported color space kinds.
 */
using System;
using System.Windows.Forms;

namespace RENNOTIX.Tools.ColorSelector
{
   internal delegate void ColorSpaceEventHandler(ColorSpace sender, EventArgs e);
   internal delegate void ColorSpaceComponentEventHandler(ColorSpaceComponent sender, EventArgs e);
   internal enum ColorSpaces
   {
      HueSaturationBrightness,
      RedGreenBlue,
   }
}
