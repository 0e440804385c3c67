using System;
using System.Drawing;

namespace TelmeVex
{
	/// <summary>
	/// Float rectangle kept as two corners.
	/// </summary>
	[Serializable]
	public struct NxRectF
	{
		public float X1;
		public float Y1;
		public float X2;
		public float Y2;

		public static readonly NxRectF Empty = new NxRectF();

		public NxRectF(float x1, float y1, float x2, float y2)
		{
			X1 = x1;
			Y1 = y1;
			X2 = x2;
			Y2 = y2;
		}

		public NxRectF(PointF topLeft, PointF bottomRight)
			: this(topLeft.X, topLeft.Y, bottomRight.X, bottomRight.Y)
		{
		}

		public float Width
		{
			get { return X2 - X1; }
			set { X2 = X1 + value; }
		}

		public float Height
		{
			get { return Y2 - Y1; }
			set { Y2 = Y1 + value; }
		}

		public PointF TopLeft
		{
			get { return new PointF(X1, Y1); }
		}

		public PointF BottomRight
		{
			get { return new PointF(X2, Y2); }
		}

		public bool IsEmpty
		{
			get { return X1 == 0 && Y1 == 0 && X2 == 0 && Y2 == 0; }
		}

		/// <summary>
		/// Grows this rectangle to also cover other.
		/// </summary>
		public void Unite(NxRectF other)
		{
			X1 = Math.Min(X1, other.X1);
			Y1 = Math.Min(Y1, other.Y1);
			X2 = Math.Max(X2, other.X2);
			Y2 = Math.Max(Y2, other.Y2);
		}

		public static implicit operator NxRectF(RectangleF r)
		{
			return new NxRectF(r.Left, r.Top, r.Right, r.Bottom);
		}

		public static implicit operator NxRectF(Rectangle r)
		{
			return new NxRectF(r.Left, r.Top, r.Right, r.Bottom);
		}

		public static implicit operator RectangleF(NxRectF r)
		{
			return RectangleF.FromLTRB(r.X1, r.Y1, r.X2, r.Y2);
		}

		public override string ToString()
		{
			return ((RectangleF)this).ToString();
		}
	}
}
