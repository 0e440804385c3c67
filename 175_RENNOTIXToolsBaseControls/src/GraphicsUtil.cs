/*
 * Extension helpers for System.Drawing: a RectangleF overload of DrawRectangle, inflation by the
 * same amount on every side, a rectangle's centre point, and string measurement that splits long
 * text into pieces. Both measuring overloads follow the same path. Null or empty text gives a zero
 * size, text of up to 2046 characters is measured in one call, and longer text is measured in
 * consecutive chunks whose sizes are added up.
 */
using System;
using System.Drawing;

namespace RENNOTIX.ToolsBase.Controls
{
    public static class GraphicsUtil
    {
        public static void DrawRectangle(this Graphics g, Pen pen, RectangleF rectangle)
        {
            g.DrawRectangle(pen, rectangle.X, rectangle.Y, rectangle.Width, rectangle.Height);
        }
        /// <summary>
        /// Rectangle.Inflate returns a new rectangle and leaves the argument unchanged. Example:
        /// (10,10,20,20) inflated by 2 gives (8,8,24,24).
        /// </summary>
        public static Rectangle Inflated(this Rectangle rectangle, int inflation)
        {
            return Rectangle.Inflate(rectangle, inflation, inflation);
        }
        public static RectangleF Inflated(this RectangleF rectangle, float inflation)
        {
            return RectangleF.Inflate(rectangle, inflation, inflation);
        }
        /// <summary>
        /// Example: X=0, Y=0, Width=10, Height=4 gives (5, 2).
        /// </summary>
        public static PointF GetMidPoint(this RectangleF rectangle)
        {
            return new PointF(rectangle.X + 0.5f * rectangle.Width, rectangle.Y + 0.5f * rectangle.Height);
        }

        public static SizeF SafeMeasureString(this Graphics g, string text, Font font)
        {
            // Uses no width limit, since int.MaxValue is passed as the layout width, together with
            // a fresh default StringFormat.
            return SafeMeasureString(g, text, font, int.MaxValue, new StringFormat());
        }
        public static SizeF SafeMeasureString(this Graphics g, string text, Font font, PointF origin, StringFormat stringFormat)
        {
            const int unsafeLength = 2047; // 2048 Means the measurement will be wrong and too small!

            if ( String.IsNullOrEmpty(text))
            {
                return default(SizeF);
            }

            int remainingLength = text.Length;

            if ( remainingLength <= (unsafeLength-1) )
            {
                // Short enough.
                return g.MeasureString(text, font, origin, stringFormat);
            }

            // Measure in pieces.

            SizeF accumulatedSize = new SizeF();

            int offset = 0;
            // Example: 5000 characters are measured as pieces of 2046, 2046 and 908 characters.
            // The width and the height of each piece are both added to the total.
            while ( remainingLength > 0 )
            {
                int length = Math.Min(remainingLength, unsafeLength-1);
                string substring = text.Substring(offset, length);
                accumulatedSize = accumulatedSize + g.MeasureString(substring, font, origin, stringFormat);
                offset += length;
                remainingLength -= substring.Length;
            }

            return accumulatedSize;
        }
        public static SizeF SafeMeasureString(this Graphics g, string text, Font font, int width)
        {
            return SafeMeasureString(g, text, font, width, new StringFormat());
        }
        public static SizeF SafeMeasureString(this Graphics g, string text, Font font, int width, StringFormat stringFormat)
        {
            const int unsafeLength = 2047; // 2048 Means the measurement will be wrong and too small!

            if ( String.IsNullOrEmpty(text) )
            {
                return default(SizeF);
            }

            int remainingLength = text.Length;

            // Uses the same splitting as the origin overload, but each piece is measured against
            // the given layout width.
            if ( remainingLength <= (unsafeLength-1) )
            {
                // Short enough.
                return g.MeasureString(text, font, width, stringFormat);
            }

            // Measure in pieces.

            SizeF accumulatedSize = new SizeF();

            int offset = 0;
            while ( remainingLength > 0 )
            {
                int length = Math.Min(remainingLength, unsafeLength-1);
                string substring = text.Substring(offset, length);
                accumulatedSize = accumulatedSize + g.MeasureString(substring, font, width, stringFormat);
                offset += length;
                remainingLength -= substring.Length;
            }

            return accumulatedSize;
        }
    }
}
