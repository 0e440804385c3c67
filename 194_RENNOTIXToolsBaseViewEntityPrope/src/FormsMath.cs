using System;
using System.Drawing;
using RENNOTIX.Tools.G2Utility;

namespace RENNOTIX.ToolsBase.View.EntityPropertyGrid
{
    /// <summary>
    /// This class provides mathematical operations over System.Drawing dimension
    /// structures, such as Size and Point. The functions are named as follows:
    ///
    ///		{add, subtract, min, max,...}[MaximumSize, ...]
    ///
    /// In the MaximumSize case, the size operand may be empty. When this is
    /// the case, the resulting size is also empty.
    /// </summary>
    internal static class FormsMath
    {
        /// <summary>
        /// Computes the element-wise sum of the passed in values
        /// </summary>
        /// <param name="a">The first addend</param>
        /// <param name="b">The second addend</param>
        /// <returns></returns>
        public static Point Add(this Point a, Point b)
        {
            return new Point(a.X + b.X, a.Y + b.Y);
        }

        /// <summary>
        /// Computes the element-wise sum of the passed in values
        /// </summary>
        /// <param name="a">The first addend</param>
        /// <param name="b">The second addend</param>
        /// <returns></returns>
        public static Size Add(this Size a, Size b)
        {
            return new Size(a.Width + b.Width, a.Height + b.Height);
        }

        /// <summary>
        /// Used to add a size value to a value that might be Empty. In
        /// such cases, the result is Empty. Otherwise, just good old
        /// add is performed.
        ///
        /// NB: This function is for adding maximum sizes in Controls.
        /// </summary>
        public static Size AddMaximumSize(this Size size, Size delta)
        {
            // Empty, meaning both sides zero, stands for no limit. (0,0) plus (16,48) stays (0,0),
            // while (300,200) plus (16,48) gives (316,248).
            if (size.IsEmpty) return Size.Empty;
            else return new Size(size.Width + delta.Width, size.Height + delta.Height);
        }

        /// <summary>
        /// Used to compute the maximum element-wise value over all elements in
        /// the given sizes.
        /// </summary>
        public static Size MaximumSize(Size s1, Size s2)
        {
            return new Size(Math.Max(s1.Width, s2.Width), Math.Max(s1.Height, s2.Height));
        }

        /// <summary>
        /// Used to compute the minimum element-wise value over all elements in
        /// the given sizes.
        /// </summary>
        public static Size MinimumSize(Size s1, Size s2)
        {
            return new Size(Math.Min(s1.Width, s2.Width), Math.Min(s1.Height, s2.Height));
        }

        /// <summary>
        /// Subtracts two Point values
        /// </summary>
        public static Point Sub(this Point a, Point b)
        {
            return new Point(a.X - b.X, a.Y - b.Y);
        }

        /// <summary>
        /// Subtracts two Size values
        /// </summary>
        public static Size Sub(this Size a, Size b)
        {
            // Example: (300,300) minus (284,264) gives (16,36).
            return new Size(a.Width - b.Width, a.Height - b.Height);
        }

        private static int Clamp(this int a, int min, int max)
        {
            return G2Math.Clamp(a, min, max);
        }

        /// <summary>
        /// Clamps the point to the range defined by the two extremum points.
        /// </summary>
        public static Point Clamp(this Point a, Point min, Point max)
        {
            return new Point(a.X.Clamp(min.X, max.X), a.Y.Clamp(min.Y, max.Y));
        }

        /// <summary>
        /// Clamps the size to the range defined by the two extremum values. An empty
        /// max value is treated as unbounded.
        /// </summary>
        public static Size Clamp(this Size a, Size min, Size max)
        {
            // Only a max of exactly (0,0) counts as unbounded. A max of (0,300) is still a real
            // bound of width 0.
            if (max == Size.Empty)
            {
                // Both axes become int.MaxValue, so only min limits the result. Min itself is
                // never treated as empty.
                max.Width = max.Height = int.MaxValue;
            }

            return new Size(a.Width.Clamp(min.Width, max.Width), a.Height.Clamp(min.Height, max.Height));
        }
    }
}
