using System;
using System.Drawing;
using System.Reflection;
using System.Windows.Forms;

namespace TelmeVex
{
	/// <summary>
	/// Small helpers for numbers, points, rectangles and reflection.
	/// </summary>
	public static class NxCommon
	{
		private static readonly Random mRandom = new Random();

		public static int ToRange(int value, int min, int max)
		{
			return value < min ? min : value > max ? max : value;
		}

		public static float ToRange(float value, float min, float max)
		{
			return value < min ? min : value > max ? max : value;
		}

		public static double ToRange(double value, double min, double max)
		{
			return value < min ? min : value > max ? max : value;
		}

		/// <summary>
		/// A random number from 0 to max - 1.
		/// </summary>
		public static int Rnd(int max)
		{
			return mRandom.Next(max);
		}

		public static float Distance(Point a, Point b)
		{
			return Distance((PointF)a, (PointF)b);
		}

		public static float Distance(PointF a, PointF b)
		{
			float dx = a.X - b.X, dy = a.Y - b.Y;
			return (float)Math.Sqrt(dx * dx + dy * dy);
		}

		/// <summary>
		/// a - b as a point.
		/// </summary>
		public static Point PointDiff(Point a, Point b)
		{
			return new Point(a.X - b.X, a.Y - b.Y);
		}

		/// <summary>
		/// a - b as a size.
		/// </summary>
		public static Size PointDiffS(Point a, Point b)
		{
			return new Size(a.X - b.X, a.Y - b.Y);
		}

		public static Size Max(Size a, Size b)
		{
			return new Size(Math.Max(a.Width, b.Width), Math.Max(a.Height, b.Height));
		}

		/// <summary>
		/// Pairs of coordinates (x0, y0, x1, y1, ...) as points.
		/// </summary>
		public static PointF[] Points(float[] coords)
		{
			PointF[] res = new PointF[coords.Length / 2];
			for (int i = 0; i < res.Length; i++)
				res[i] = new PointF(coords[2 * i], coords[2 * i + 1]);
			return res;
		}

		/// <summary>
		/// A rectangle of the given size centred in r.
		/// </summary>
		public static Rectangle GetCenterRect(Rectangle r, Size size)
		{
			return new Rectangle(r.X + (r.Width - size.Width) / 2, r.Y + (r.Height - size.Height) / 2, size.Width, size.Height);
		}

		/// <summary>
		/// A rectangle of the given size placed against one side of r and centred along it.
		/// </summary>
		public static Rectangle GetRectangleAt(Rectangle r, Side side, Size size)
		{
			Rectangle c = GetCenterRect(r, size);
			switch (side)
			{
				case Side.Left: c.X = r.Left; break;
				case Side.Right: c.X = r.Right - size.Width; break;
				case Side.Top: c.Y = r.Top; break;
				case Side.Bottom: c.Y = r.Bottom - size.Height; break;
			}
			return c;
		}

		/// <summary>
		/// Where a button shows its image inside r: the image size, scaled down (keeping its
		/// aspect) when larger than r, centred. Empty when there is no image.
		/// </summary>
		public static Rectangle GetBtnImageRect(Rectangle r, Image image)
		{
			if (image == null)
				return Rectangle.Empty;
			Size size = image.Size;
			if (size.Width > r.Width || size.Height > r.Height)
			{
				float scale = Math.Min((float)r.Width / size.Width, (float)r.Height / size.Height);
				size = new Size(Math.Max(0, (int)(size.Width * scale)), Math.Max(0, (int)(size.Height * scale)));
			}
			return GetCenterRect(r, size);
		}

		/// <summary>
		/// The first attribute of type T on the property, or null.
		/// </summary>
		public static T GetPropAttribute<T>(PropertyInfo prop) where T : Attribute
		{
			if (prop == null)
				return null;
			object[] attrs = prop.GetCustomAttributes(typeof(T), true);
			return attrs.Length > 0 ? (T)attrs[0] : null;
		}

		/// <summary>
		/// Hides separators that would show at the start, at the end or next to another shown
		/// separator.
		/// </summary>
		public static void HideDoubleSeparators(ToolStrip strip)
		{
			ToolStripItem lastShown = null;
			foreach (ToolStripItem item in strip.Items)
			{
				if (item is ToolStripSeparator)
				{
					item.Available = lastShown != null && !(lastShown is ToolStripSeparator);
				}
				if (item.Available)
					lastShown = item;
			}
			if (lastShown is ToolStripSeparator)
				lastShown.Available = false;
		}
	}
}
