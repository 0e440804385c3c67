using System;
using System.Drawing;

namespace TelmeVex
{
	/// <summary>
	/// A colour value that can stand where a System.Drawing.Color is expected.
	/// </summary>
	[Serializable]
	public struct NxColor
	{
		private Color mColor;

		public NxColor(Color color)
		{
			mColor = color;
		}

		public NxColor(int alpha, int red, int green, int blue)
		{
			mColor = Color.FromArgb(alpha, red, green, blue);
		}

		public Color Color
		{
			get { return mColor; }
			set { mColor = value; }
		}

		public static implicit operator Color(NxColor c)
		{
			return c.mColor;
		}

		public static implicit operator NxColor(Color c)
		{
			return new NxColor(c);
		}

		public override string ToString()
		{
			return mColor.ToString();
		}
	}
}
