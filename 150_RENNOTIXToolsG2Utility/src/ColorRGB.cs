/*
 * Two color structs hold channels as floats, normally in 0..1, and convert to and from
 * System.Drawing.Color. The RGBA struct reuses ColorRGB.ToByte, so both map floats back to bytes
 * the same way. The StructConverter attribute gives each a text form built from its public fields
 * in declaration order.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using RENNOTIX.Tools.G2Utility.Design;

namespace RENNOTIX.Tools.G2Utility
{
	/// <summary>
	/// A color of float channels in 0..1 (engine type SColorRGB).
	/// </summary>
	[Serializable]
	[G2Type("SColorRGB")]
	[TypeConverter(typeof(StructConverter<ColorRGB>))]
	public struct ColorRGB
	{
		public static ResourceID typeID = new ResourceID("[modules:/base.moduleinfo?SColorRGB.class].pc_typeinfo");

		/// <summary>
		/// The order of these fields is the order of the values in the text form.
		/// </summary>
		public float r;
		public float g;
		public float b;

		public ColorRGB(Color color)
		{
			r = color.R / 255f;
			g = color.G / 255f;
			b = color.B / 255f;
		}

		public Color ToColor()
		{
			return Color.FromArgb(ToByte(r), ToByte(g), ToByte(b));
		}

		internal static int ToByte(float channel)
		{
			// Clamps before scaling, so 1.2 gives 255 and -0.1 gives 0; 0.5 gives 127.5, which
			// Math.Round rounds to the even 128.
			return (int)Math.Round(Math.Max(0f, Math.Min(1f, channel)) * 255f);
		}
	}

	/// <summary>
	/// A color with alpha, float channels in 0..1 (engine type SColorRGBA).
	/// </summary>
	[Serializable]
	[G2Type("SColorRGBA")]
	[TypeConverter(typeof(StructConverter<ColorRGBA>))]
	public struct ColorRGBA
	{
		public static ResourceID typeID = new ResourceID("[modules:/base.moduleinfo?SColorRGBA.class].pc_typeinfo");

		public float r;
		public float g;
		public float b;
		public float a;

		public ColorRGBA(Color color)
		{
			r = color.R / 255f;
			g = color.G / 255f;
			b = color.B / 255f;
			a = color.A / 255f;
		}

		public Color ToColor()
		{
			// FromArgb takes alpha first, unlike the field order.
			return Color.FromArgb(ColorRGB.ToByte(a), ColorRGB.ToByte(r), ColorRGB.ToByte(g), ColorRGB.ToByte(b));
		}
	}
}
