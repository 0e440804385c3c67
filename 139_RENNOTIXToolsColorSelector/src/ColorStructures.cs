using System;
using System.Drawing;
using System.Globalization;

namespace RENNOTIX.Tools.ColorSelector
{
   /// <summary>
   /// A colour as red, green and blue, each 0..255.
   /// </summary>
   internal struct RGB
   {
      internal int Red;
      internal int Green;
      internal int Blue;

      internal RGB(int red, int green, int blue)
      {
         this.Red = red;
         this.Green = green;
         this.Blue = blue;
      }
   }

   /// <summary>
   /// A colour as hue (degrees 0..359), saturation and brightness (percent 0..100).
   /// </summary>
   internal struct HSB
   {
      internal int Hue;
      internal int Saturation;
      internal int Brightness;

      internal HSB(int hue, int saturation, int brightness)
      {
         this.Hue = hue;
         this.Saturation = saturation;
         this.Brightness = brightness;
      }
   }

   /// <summary>
   /// Conversions from a Color to the structures the colour spaces show.
   /// </summary>
   internal static class ColorConverter
   {
      internal static RGB ColorToRgb(Color color)
      {
         return new RGB(color.R, color.G, color.B);
      }

      /// <summary>
      /// HSB (also called HSV): brightness is the largest channel, saturation the spread of the
      /// channels relative to it.
      /// </summary>
      internal static HSB ColorToHsb(Color color)
      {
         int max = Math.Max(color.R, Math.Max(color.G, color.B));
         int min = Math.Min(color.R, Math.Min(color.G, color.B));
         int delta = max - min;
         double hue = 0;
         if (delta > 0)
         {
            if (max == color.R)
               hue = 60.0 * (color.G - color.B) / delta;
            else if (max == color.G)
               hue = 60.0 * (color.B - color.R) / delta + 120;
            else
               hue = 60.0 * (color.R - color.G) / delta + 240;
            if (hue < 0)
               hue += 360;
         }
         int saturation = max == 0 ? 0 : (int)Math.Round(100.0 * delta / max);
         int brightness = (int)Math.Round(100.0 * max / 255);
         return new HSB((int)Math.Round(hue) % 360, saturation, brightness);
      }

      internal static string RgbToHex(RGB rgb)
      {
         return string.Format(CultureInfo.InvariantCulture, "{0:X2}{1:X2}{2:X2}", rgb.Red, rgb.Green, rgb.Blue);
      }
   }
}
