/*
 * Double-precision counterparts of System.Drawing's point, size and rectangle. Conversions from
 * the float and int types are implicit, and conversions to float are explicit because they can
 * lose precision. Equality uses double.Equals, so it is exact with no tolerance, and NaN equals
 * NaN. PointDConverter writes and reads "X, Y" text. SizeDConverter reuses it by casting between
 * SizeD and PointD. RectangleD has no converter.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Globalization;

namespace RENNOTIX.Tools.G2Utility
{
	/// <summary>
	/// A point with double coordinates.
	/// </summary>
	[Serializable]
	[TypeConverter(typeof(PointDConverter))]
	public struct PointD : IEquatable<PointD>
	{
		/// <summary>
		/// The default value (0,0), which IsEmpty reports as empty.
		/// </summary>
		public static readonly PointD Empty = new PointD();

		public PointD(double x, double y) : this()
		{
			X = x;
			Y = y;
		}

		public double X { get; set; }

		public double Y { get; set; }

		public bool IsEmpty
		{
			// Exact zeros only: an explicitly set (0,0) also counts as empty.
			get { return X == 0 && Y == 0; }
		}

		public double Length
		{
			get { return Math.Sqrt(LengthSqr); }
		}

		public double LengthSqr
		{
			// Avoids Sqrt when only comparing lengths; (3,4) gives 25, and Length gives 5.
			get { return X * X + Y * Y; }
		}

		/// <summary>
		/// Moves the point by the given offset.
		/// </summary>
		public void Offset(PointD delta)
		{
			// Changes this struct in place; called on a copy, such as one returned by a property,
			// it moves only the copy.
			X += delta.X;
			Y += delta.Y;
		}

		public static double Distance(PointD a, PointD b)
		{
			return Math.Sqrt(DistanceSqr(a, b));
		}

		public static double DistanceSqr(PointD a, PointD b)
		{
			// Example: a=(4,6), b=(1,2) gives dx=3, dy=4, which is 25, so Distance is 5.
			double dx = a.X - b.X, dy = a.Y - b.Y;
			return dx * dx + dy * dy;
		}

		public static PointD operator +(PointD a, PointD b)
		{
			return new PointD(a.X + b.X, a.Y + b.Y);
		}

		public static PointD operator -(PointD a, PointD b)
		{
			return new PointD(a.X - b.X, a.Y - b.Y);
		}

		/// <summary>
		/// The width is added to X and the height to Y.
		/// </summary>
		public static PointD operator +(PointD a, SizeD b)
		{
			return new PointD(a.X + b.Width, a.Y + b.Height);
		}

		public static PointD operator -(PointD a, SizeD b)
		{
			return new PointD(a.X - b.Width, a.Y - b.Height);
		}

		public static PointD operator *(PointD a, double factor)
		{
			return new PointD(a.X * factor, a.Y * factor);
		}

		public static PointD operator *(double factor, PointD a)
		{
			return new PointD(a.X * factor, a.Y * factor);
		}

		public static explicit operator PointF(PointD p)
		{
			return new PointF((float)p.X, (float)p.Y);
		}

		public static implicit operator PointD(PointF p)
		{
			return new PointD(p.X, p.Y);
		}

		public static implicit operator PointD(Point p)
		{
			return new PointD(p.X, p.Y);
		}

		public static explicit operator SizeD(PointD p)
		{
			return new SizeD(p.X, p.Y);
		}

		public bool Equals(PointD other)
		{
			// double.Equals, not ==, so NaN coordinates still make a point equal to itself.
			return X.Equals(other.X) && Y.Equals(other.Y);
		}

		public override bool Equals(object obj)
		{
			return obj is PointD && Equals((PointD)obj);
		}

		public override int GetHashCode()
		{
			// The Y hash is scaled so that (1,2) and (2,1) usually hash differently.
			return X.GetHashCode() ^ (Y.GetHashCode() * 397);
		}

		public static bool operator ==(PointD a, PointD b)
		{
			return a.Equals(b);
		}

		public static bool operator !=(PointD a, PointD b)
		{
			return !a.Equals(b);
		}

		public override string ToString()
		{
			return string.Format("{{X={0}, Y={1}}}", X, Y);
		}
	}

	/// <summary>
	/// Converts a point to and from its text "X, Y" (the culture's list separator), as scene files
	/// keep it.
	/// </summary>
	public class PointDConverter : TypeConverter
	{
		public override bool CanConvertFrom(ITypeDescriptorContext context, Type sourceType)
		{
			return sourceType == typeof(string) || base.CanConvertFrom(context, sourceType);
		}

		public override object ConvertFrom(ITypeDescriptorContext context, CultureInfo culture, object value)
		{
			string text = value as string;
			if (text == null)
				return base.ConvertFrom(context, culture, value);
			culture = culture ?? CultureInfo.CurrentCulture;
			// Splits on the culture's list separator. Example: in en-US, "1.5, 2" becomes "1.5"
			// and " 2", and double.Parse's default style skips the leading space. Any other part
			// count throws.
			string[] parts = text.Split(new[] { culture.TextInfo.ListSeparator }, StringSplitOptions.None);
			if (parts.Length != 2)
				throw new FormatException(string.Format("'{0}' does not hold the 2 values of a PointD.", text));
			// A part that is not a number throws FormatException from double.Parse.
			return new PointD(double.Parse(parts[0], culture), double.Parse(parts[1], culture));
		}

		public override object ConvertTo(ITypeDescriptorContext context, CultureInfo culture, object value, Type destinationType)
		{
			// Other target types or non-PointD values go to TypeConverter's default handling.
			if (destinationType != typeof(string) || !(value is PointD))
				return base.ConvertTo(context, culture, value, destinationType);
			culture = culture ?? CultureInfo.CurrentCulture;
			var point = (PointD)value;
			// "R" round-trips, so parsing the text back gives the same doubles; (1.5,2) becomes
			// "1.5, 2" in en-US.
			return point.X.ToString("R", culture) + culture.TextInfo.ListSeparator + " " + point.Y.ToString("R", culture);
		}
	}

	/// <summary>
	/// Converts a size to and from its text "Width, Height", as PointDConverter does a point.
	/// </summary>
	public class SizeDConverter : PointDConverter
	{
		public override object ConvertFrom(ITypeDescriptorContext context, CultureInfo culture, object value)
		{
			object point = base.ConvertFrom(context, culture, value);
			// For a string, the base returns a PointD, which is rewrapped as a SizeD; any other
			// result passes through unchanged.
			return point is PointD ? new SizeD(((PointD)point).X, ((PointD)point).Y) : point;
		}

		public override object ConvertTo(ITypeDescriptorContext context, CultureInfo culture, object value, Type destinationType)
		{
			// The cast to PointD lets the base's value-is-PointD check succeed; without it, a
			// SizeD would go to TypeConverter's own ConvertTo.
			return base.ConvertTo(context, culture, value is SizeD ? (object)(PointD)(SizeD)value : value, destinationType);
		}
	}

	/// <summary>
	/// A size with double width and height.
	/// </summary>
	[Serializable]
	[TypeConverter(typeof(SizeDConverter))]
	public struct SizeD : IEquatable<SizeD>
	{
		public static readonly SizeD Empty = new SizeD();

		public SizeD(double width, double height) : this()
		{
			Width = width;
			Height = height;
		}

		public double Width { get; set; }

		public double Height { get; set; }

		public bool IsEmpty
		{
			// Both must be exactly zero; RectangleD.IsEmpty instead treats any non-positive side
			// as empty.
			get { return Width == 0 && Height == 0; }
		}

		public static explicit operator SizeF(SizeD s)
		{
			return new SizeF((float)s.Width, (float)s.Height);
		}

		public static implicit operator SizeD(SizeF s)
		{
			return new SizeD(s.Width, s.Height);
		}

		public static explicit operator PointD(SizeD s)
		{
			// Width becomes X and Height becomes Y.
			return new PointD(s.Width, s.Height);
		}

		public bool Equals(SizeD other)
		{
			return Width.Equals(other.Width) && Height.Equals(other.Height);
		}

		public override bool Equals(object obj)
		{
			return obj is SizeD && Equals((SizeD)obj);
		}

		public override int GetHashCode()
		{
			return Width.GetHashCode() ^ (Height.GetHashCode() * 397);
		}

		public static bool operator ==(SizeD a, SizeD b)
		{
			return a.Equals(b);
		}

		public static bool operator !=(SizeD a, SizeD b)
		{
			return !a.Equals(b);
		}

		public override string ToString()
		{
			return string.Format("{{Width={0}, Height={1}}}", Width, Height);
		}
	}

	/// <summary>
	/// An axis-aligned rectangle with double coordinates; Right and Bottom are X + Width and
	/// Y + Height, and Contains includes all four edges.
	/// </summary>
	[Serializable]
	public struct RectangleD : IEquatable<RectangleD>
	{
		public static readonly RectangleD Empty = new RectangleD();

		public RectangleD(double x, double y, double width, double height) : this()
		{
			X = x;
			Y = y;
			Width = width;
			Height = height;
		}

		/// <summary>
		/// The rectangle spanned by two corners, in any order.
		/// </summary>
		public RectangleD(PointD corner1, PointD corner2)
			: this(Math.Min(corner1.X, corner2.X), Math.Min(corner1.Y, corner2.Y), Math.Abs(corner2.X - corner1.X), Math.Abs(corner2.Y - corner1.Y))
		{
		}

		/// <summary>
		/// The location is the top-left corner (X, Y).
		/// </summary>
		public RectangleD(PointD location, SizeD size) : this(location.X, location.Y, size.Width, size.Height)
		{
		}

		/// <summary>
		/// The rectangle of the given size centred on the point.
		/// </summary>
		public static RectangleD FromCS(PointD center, SizeD size)
		{
			// Example: center (10,10), size (4,2) gives X=8, Y=9, width 4, height 2.
			return new RectangleD(center.X - size.Width / 2, center.Y - size.Height / 2, size.Width, size.Height);
		}

		public static RectangleD FromLTRB(double left, double top, double right, double bottom)
		{
			// A right below left gives a negative width, which IsEmpty reports as empty.
			return new RectangleD(left, top, right - left, bottom - top);
		}

		public double X { get; set; }

		public double Y { get; set; }

		public double Width { get; set; }

		public double Height { get; set; }

		public double Left
		{
			get { return X; }
		}

		public double Top
		{
			get { return Y; }
		}

		public double Right
		{
			get { return X + Width; }
		}

		public double Bottom
		{
			get { return Y + Height; }
		}

		public PointD Location
		{
			get { return new PointD(X, Y); }
			set { X = value.X; Y = value.Y; }
		}

		public SizeD Size
		{
			get { return new SizeD(Width, Height); }
			set { Width = value.Width; Height = value.Height; }
		}

		public PointD Center
		{
			get { return new PointD(X + Width / 2, Y + Height / 2); }
		}

		public bool IsEmpty
		{
			// Zero or negative widths and heights both count as empty.
			get { return Width <= 0 || Height <= 0; }
		}

		public bool Contains(PointD point)
		{
			// With a negative width, Right is below X, so no point is contained.
			return point.X >= X && point.X <= Right && point.Y >= Y && point.Y <= Bottom;
		}

		public bool Contains(RectangleD rect)
		{
			// A rectangle contains itself, since every edge comparison allows equality.
			return rect.X >= X && rect.Right <= Right && rect.Y >= Y && rect.Bottom <= Bottom;
		}

		public bool IntersectsWith(RectangleD rect)
		{
			// Inclusive, so touching rectangles intersect: (0,0,1,1) and (1,0,1,1) share the line
			// x=1.
			return rect.X <= Right && rect.Right >= X && rect.Y <= Bottom && rect.Bottom >= Y;
		}

		/// <summary>
		/// Grows the rectangle to take in the point.
		/// </summary>
		public void Unite(double x, double y)
		{
			// Example: (0,0,2,2) united with (5,-1) gives left 0, top -1, right 5, bottom 2, which
			// is (0,-1,5,3). Starting from Empty, the origin stays inside: uniting with (3,4)
			// gives (0,0,3,4).
			double left = Math.Min(X, x), top = Math.Min(Y, y);
			double right = Math.Max(Right, x), bottom = Math.Max(Bottom, y);
			X = left;
			Y = top;
			Width = right - left;
			Height = bottom - top;
		}

		public void Unite(PointD point)
		{
			Unite(point.X, point.Y);
		}

		/// <summary>
		/// The smallest rectangle holding both.
		/// </summary>
		public static RectangleD Unite(RectangleD a, RectangleD b)
		{
			// Goes through FromLTRB, so negative sizes in either input take part as they are.
			return FromLTRB(Math.Min(a.Left, b.Left), Math.Min(a.Top, b.Top), Math.Max(a.Right, b.Right), Math.Max(a.Bottom, b.Bottom));
		}

		public void Offset(double dx, double dy)
		{
			X += dx;
			Y += dy;
		}

		public void Inflate(double dx, double dy)
		{
			// Grows by dx on each side: (0,0,4,4) with dx=dy=1 becomes (-1,-1,6,6). Negative
			// values shrink the rectangle.
			X -= dx;
			Y -= dy;
			Width += 2 * dx;
			Height += 2 * dy;
		}

		public static explicit operator RectangleF(RectangleD r)
		{
			return new RectangleF((float)r.X, (float)r.Y, (float)r.Width, (float)r.Height);
		}

		public static implicit operator RectangleD(RectangleF r)
		{
			return new RectangleD(r.X, r.Y, r.Width, r.Height);
		}

		public bool Equals(RectangleD other)
		{
			return X.Equals(other.X) && Y.Equals(other.Y) && Width.Equals(other.Width) && Height.Equals(other.Height);
		}

		public override bool Equals(object obj)
		{
			return obj is RectangleD && Equals((RectangleD)obj);
		}

		public override int GetHashCode()
		{
			// Each part is scaled by a different factor so that swapped values usually hash
			// differently.
			return X.GetHashCode() ^ (Y.GetHashCode() * 397) ^ (Width.GetHashCode() * 17) ^ (Height.GetHashCode() * 31);
		}

		public static bool operator ==(RectangleD a, RectangleD b)
		{
			return a.Equals(b);
		}

		public static bool operator !=(RectangleD a, RectangleD b)
		{
			return !a.Equals(b);
		}

		public override string ToString()
		{
			return string.Format("{{X={0}, Y={1}, Width={2}, Height={3}}}", X, Y, Width, Height);
		}
	}
}
