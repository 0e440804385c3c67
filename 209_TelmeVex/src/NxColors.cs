using System;
using System.Drawing;

namespace TelmeVex
{
	/// <summary>
	/// Colour arithmetic used by the painting code.
	/// </summary>
	public static class NxColors
	{
		/// <summary>
		/// A neutral gray with all three channels at level (0..255).
		/// </summary>
		public static Color Gray(int level)
		{
			level = NxCommon.ToRange(level, 0, 255);
			return Color.FromArgb(level, level, level);
		}

		/// <summary>
		/// Linear blend of a towards b: 0 gives a, 1 gives b; alpha is blended too.
		/// </summary>
		public static Color ColorLerp(Color a, Color b, float t)
		{
			t = NxCommon.ToRange(t, 0f, 1f);
			return Color.FromArgb(
				Lerp(a.A, b.A, t),
				Lerp(a.R, b.R, t),
				Lerp(a.G, b.G, t),
				Lerp(a.B, b.B, t));
		}

		private static int Lerp(int a, int b, float t)
		{
			return (int)Math.Round(a + (b - a) * t);
		}

		/// <summary>
		/// factor 1 leaves the colour as it is; below 1 it is darkened towards black (0 gives
		/// black), above 1 it is lightened towards white (2 gives white). Alpha is kept.
		/// </summary>
		public static Color LightenColor(Color c, float factor)
		{
			if (factor <= 1f)
			{
				factor = Math.Max(0f, factor);
				return Color.FromArgb(c.A, (int)(c.R * factor), (int)(c.G * factor), (int)(c.B * factor));
			}
			float t = Math.Min(1f, factor - 1f);
			return Color.FromArgb(c.A,
				Lerp(c.R, 255, t),
				Lerp(c.G, 255, t),
				Lerp(c.B, 255, t));
		}

		/// <summary>
		/// Colour from hue, saturation and lightness, each 0..255.
		/// </summary>
		public static Color HSL(int hue, int saturation, int lightness)
		{
			return HSL(hue / 255f, saturation / 255f, lightness / 255f);
		}

		/// <summary>
		/// Colour from hue, saturation and lightness, each 0..1.
		/// </summary>
		public static Color HSL(float hue, float saturation, float lightness)
		{
			hue = hue - (float)Math.Floor(hue);
			saturation = NxCommon.ToRange(saturation, 0f, 1f);
			lightness = NxCommon.ToRange(lightness, 0f, 1f);
			if (saturation == 0)
			{
				int v = (int)Math.Round(lightness * 255);
				return Color.FromArgb(v, v, v);
			}
			float q = lightness < 0.5f ? lightness * (1 + saturation) : lightness + saturation - lightness * saturation;
			float p = 2 * lightness - q;
			return Color.FromArgb(
				HueToChannel(p, q, hue + 1f / 3),
				HueToChannel(p, q, hue),
				HueToChannel(p, q, hue - 1f / 3));
		}

		private static int HueToChannel(float p, float q, float t)
		{
			if (t < 0) t += 1;
			if (t > 1) t -= 1;
			float v;
			if (t < 1f / 6) v = p + (q - p) * 6 * t;
			else if (t < 0.5f) v = q;
			else if (t < 2f / 3) v = p + (q - p) * (2f / 3 - t) * 6;
			else v = p;
			return NxCommon.ToRange((int)Math.Round(v * 255), 0, 255);
		}

		/// <summary>
		/// Scales saturation and lightness of c by the given factors (1 leaves them as they are);
		/// hue and alpha are kept.
		/// </summary>
		public static Color ModifyColorSL(Color c, float saturation, float lightness)
		{
			Color res = HSL(c.GetHue() / 360f, c.GetSaturation() * saturation, c.GetBrightness() * lightness);
			return Color.FromArgb(c.A, res);
		}

		/// <summary>
		/// The colour as a 0xAARRGGBB value, the layout of a 32bpp ARGB pixel.
		/// </summary>
		public static uint ColorToUint(Color c)
		{
			return (uint)c.ToArgb();
		}

		/// <summary>
		/// Perceived brightness (0..255) of a 0xAARRGGBB pixel; alpha is ignored.
		/// </summary>
		public static uint ColorBrightness(uint argb)
		{
			uint r = (argb >> 16) & 0xFF;
			uint g = (argb >> 8) & 0xFF;
			uint b = argb & 0xFF;
			return (r * 299 + g * 587 + b * 114) / 1000;
		}

		/// <summary>
		/// The colours of a 3D frame drawn around base: outer line, shadow, highlight and the
		/// colour for a title on it.
		/// </summary>
		public static void GetCtrl3DColors(Color baseColor, out Color outer, out Color shadow, out Color highlight, out Color title)
		{
			outer = LightenColor(baseColor, 0.5f);
			shadow = LightenColor(baseColor, 0.7f);
			highlight = LightenColor(baseColor, 1.5f);
			title = ColorBrightness(ColorToUint(baseColor)) > 128 ? Color.Black : Color.White;
		}
	}
}
