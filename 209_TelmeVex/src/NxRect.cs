using System;
using System.Drawing;
using System.Windows.Forms;

namespace TelmeVex
{
	/// <summary>
	/// Integer rectangle kept as two corners (X2, Y2 exclusive) whose edges can be moved one by one.
	/// </summary>
	[Serializable]
	public struct NxRect
	{
		public int X1;
		public int Y1;
		public int X2;
		public int Y2;

		public NxRect(int x1, int y1, int x2, int y2)
		{
			X1 = x1;
			Y1 = y1;
			X2 = x2;
			Y2 = y2;
		}

		public int Left { get { return X1; } set { X1 = value; } }
		public int Top { get { return Y1; } set { Y1 = value; } }
		public int Right { get { return X2; } set { X2 = value; } }
		public int Bottom { get { return Y2; } set { Y2 = value; } }

		public int X
		{
			get { return X1; }
			set { X2 += value - X1; X1 = value; }
		}

		public int Y
		{
			get { return Y1; }
			set { Y2 += value - Y1; Y1 = value; }
		}

		public int Width
		{
			get { return X2 - X1; }
			set { X2 = X1 + value; }
		}

		public int Height
		{
			get { return Y2 - Y1; }
			set { Y2 = Y1 + value; }
		}

		public void Move(int dx, int dy)
		{
			X1 += dx; X2 += dx;
			Y1 += dy; Y2 += dy;
		}

		public void Expand(int d)
		{
			Expand(d, d);
		}

		public void Expand(int dx, int dy)
		{
			X1 -= dx; X2 += dx;
			Y1 -= dy; Y2 += dy;
		}

		public void Shrink(int d)
		{
			Expand(-d, -d);
		}

		public void Shrink(int dx, int dy)
		{
			Expand(-dx, -dy);
		}

		public void Pad(Padding padding)
		{
			X1 += padding.Left;
			Y1 += padding.Top;
			X2 -= padding.Right;
			Y2 -= padding.Bottom;
		}

		public Rectangle GetAlignedRect(Size size, ContentAlignment alignment)
		{
			return GetAlignedRect(size.Width, size.Height, 0, alignment);
		}

		/// <summary>
		/// A width x height rectangle placed inside this one at the given alignment, margin pixels
		/// away from the edges it is aligned to.
		/// </summary>
		public Rectangle GetAlignedRect(int width, int height, int margin, ContentAlignment alignment)
		{
			int x, y;
			switch (alignment)
			{
				case ContentAlignment.TopLeft:
				case ContentAlignment.MiddleLeft:
				case ContentAlignment.BottomLeft:
					x = X1 + margin;
					break;
				case ContentAlignment.TopRight:
				case ContentAlignment.MiddleRight:
				case ContentAlignment.BottomRight:
					x = X2 - margin - width;
					break;
				default:
					x = X1 + (Width - width) / 2;
					break;
			}
			switch (alignment)
			{
				case ContentAlignment.TopLeft:
				case ContentAlignment.TopCenter:
				case ContentAlignment.TopRight:
					y = Y1 + margin;
					break;
				case ContentAlignment.BottomLeft:
				case ContentAlignment.BottomCenter:
				case ContentAlignment.BottomRight:
					y = Y2 - margin - height;
					break;
				default:
					y = Y1 + (Height - height) / 2;
					break;
			}
			return new Rectangle(x, y, width, height);
		}

		public static implicit operator NxRect(Rectangle r)
		{
			return new NxRect(r.Left, r.Top, r.Right, r.Bottom);
		}

		public static implicit operator Rectangle(NxRect r)
		{
			return Rectangle.FromLTRB(r.X1, r.Y1, r.X2, r.Y2);
		}

		public static implicit operator RectangleF(NxRect r)
		{
			return RectangleF.FromLTRB(r.X1, r.Y1, r.X2, r.Y2);
		}

		public override string ToString()
		{
			return ((Rectangle)this).ToString();
		}
	}
}
