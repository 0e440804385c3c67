using System.Collections.Generic;
using System.Drawing;

namespace TelmeVex.Math2D
{
    /// <summary>
    /// Расчёты с различными вещами
    /// </summary>
    public static class Math2D
    {
        #region PointF

        /// <summary>
        /// Получить последовательность Point
        /// </summary>
        public static IEnumerable<NxVector2F> ConvertPoints(IEnumerable<Point> points)
        {
            // Each Point reaches the result through NxVector2F's implicit conversion. The sequence
            // is lazy, so the source is read again on every enumeration.
            foreach (Point p in points)
                yield return p;
        }

        /// <summary>
        /// Получить последовательность Point
        /// </summary>
        public static IEnumerable<NxVector2F> ConvertPoints(IEnumerable<PointF> points)
        {
            foreach (PointF p in points)
                yield return p;
        }

        #endregion

        #region RectangleF

        /// <summary>
        /// Получить последовательность RectangleF
        /// </summary>
        public static IEnumerable<NxRectF> ConvertRects(IEnumerable<Rectangle> rects)
        {
            // Each Rectangle is converted to NxRectF as it is yielded. Nothing is read until the
            // result is enumerated.
            foreach (Rectangle p in rects)
                yield return p;
        }

        /// <summary>
        /// Получить последовательность RectangleF
        /// </summary>
        public static IEnumerable<NxRectF> ConvertRects(IEnumerable<RectangleF> rects)
        {
            foreach (RectangleF p in rects)
                yield return p;
        }

        #endregion

        #region Bounds

        /// <summary>
        /// Получить общую границу для Point
        /// </summary>
        /// <param name="points"></param>
        public static NxRectF GetBounds(IEnumerable<Point> points)
        {
            return GetBounds(ConvertPoints(points));
        }

        /// <summary>
        /// Получить общую границу для PointF
        /// </summary>
        /// <param name="points"></param>
        public static NxRectF GetBounds(IEnumerable<PointF> points)
        {
            return GetBounds(ConvertPoints(points));
        }

        /// <summary>
        /// Получить общую границу для последлвтельности точек
        /// </summary>
        /// <param name="points"></param>
        /// <returns></returns>
        public static NxRectF GetBounds(IEnumerable<NxVector2F> points)
        {
            // The sequence is walked exactly once through its enumerator, so a one-shot source is
            // read only once.
            IEnumerator<NxVector2F> seqe = points.GetEnumerator();
            // An empty sequence gives NxRectF.Empty rather than a rectangle at the origin.
            if (!seqe.MoveNext())
                return NxRectF.Empty;

            PointF min, max;
            // Both corners start at the first point, so min never exceeds max on either axis.
            min = max = (PointF)seqe.Current;

            while (seqe.MoveNext())
            {
                NxVector2F current = seqe.Current;

                // The else-if is enough because min <= max always holds. A value below min cannot
                // also be above max.
                if (current.X < min.X)
                    min.X = current.X;
                else if (current.X > max.X)
                    max.X = current.X;

                if (current.Y < min.Y)
                    min.Y = current.Y;
                else if (current.Y > max.Y)
                    max.Y = current.Y;
            }

            // The result spans the extremes, e.g. points (1,5), (4,2) give min (1,2) and max
            // (4,5).
            return new NxRectF(min, max);
        }

        /// <summary>
        /// Получить общую границу для Rectangle
        /// </summary>
        /// <returns></returns>
        public static NxRectF GetBounds(IEnumerable<Rectangle> rectangles)
        {
            return GetBounds(ConvertRects(rectangles));
        }

        /// <summary>
        /// Получить общую границу для RectangleF
        /// </summary>
        /// <returns></returns>
        public static NxRectF GetBounds(IEnumerable<RectangleF> rectangles)
        {
            return GetBounds(ConvertRects(rectangles));
        }

        /// <summary>
        /// Получить общую границу для последлвтельности RectangleF
        /// </summary>
        /// <returns></returns>
        public static NxRectF GetBounds(IEnumerable<NxRectF> rectangles)
        {
            bool first = true;
            // An empty sequence returns this Empty value unchanged.
            NxRectF result = NxRectF.Empty;
            foreach (NxRectF rect in rectangles)
            {
                // The first rectangle seeds the result, so Empty is never united into the bounds.
                if (first)
                {
                    result = rect;
                    first = false;
                }
                else
                {
                    result.Unite(rect);
                }
            }
            return result;
        }

        #endregion
    }
}
