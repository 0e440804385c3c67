using System;
using System.Drawing;

namespace TelmeVex.Math2D
{
    /// <summary>
    /// Двумерный вектор (float)
    /// </summary>
    [Serializable]
    public struct NxVector2F
    {
        public float X;
        public float Y;

        public NxVector2F(float x, float y)
        {
            X = x;
            Y = y;
        }

        public float Length
        {
            get { return (float)Math.Sqrt(X * X + Y * Y); }
        }

        /// <summary>
        /// The vector scaled to length 1; a zero vector stays zero.
        /// </summary>
        public NxVector2F Normalized
        {
            get
            {
                float len = Length;
                return len == 0 ? this : new NxVector2F(X / len, Y / len);
            }
        }

        /// <summary>
        /// The perpendicular turned clockwise (in screen coordinates, Y down).
        /// </summary>
        public NxVector2F NormalCW
        {
            get { return new NxVector2F(-Y, X); }
        }

        public float Dot(NxVector2F other)
        {
            return X * other.X + Y * other.Y;
        }

        public bool IsPerpendicularTo(NxVector2F other)
        {
            return Math.Abs(Dot(other)) < 1e-5f;
        }

        public static NxVector2F operator +(NxVector2F a, NxVector2F b)
        {
            return new NxVector2F(a.X + b.X, a.Y + b.Y);
        }

        public static NxVector2F operator -(NxVector2F a, NxVector2F b)
        {
            return new NxVector2F(a.X - b.X, a.Y - b.Y);
        }

        public static NxVector2F operator *(NxVector2F a, float f)
        {
            return new NxVector2F(a.X * f, a.Y * f);
        }

        public static NxVector2F operator *(float f, NxVector2F a)
        {
            return new NxVector2F(a.X * f, a.Y * f);
        }

        public static implicit operator NxVector2F(PointF p)
        {
            return new NxVector2F(p.X, p.Y);
        }

        public static implicit operator NxVector2F(Point p)
        {
            return new NxVector2F(p.X, p.Y);
        }

        public static explicit operator PointF(NxVector2F v)
        {
            return new PointF(v.X, v.Y);
        }

        public override string ToString()
        {
            return string.Format("({0}, {1})", X, Y);
        }
    }
}
