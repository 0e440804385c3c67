using System;
using System.Drawing;
using System.Collections.Generic;
using RENNOTIX.Tools.Base;

namespace RENNOTIX.Tools.G2Utility
{
	/// <summary>
	/// Common math operations in one place
	/// </summary>
	public static class G2Math
	{
		private const float FloatEpsilon = 0.001f;

		public const double DegToRad = 0.017453292519943295769236907684886;
		public const double RadToDeg = 57.295779513082320876798154814105;

		/// <summary>
		/// Converts a Single to a decimal.  Clamps to decimal range.
		/// </summary>
		/// <param name="value">Value to convert</param>
		/// <returns>Converted value.</returns>
		public static decimal ToClampedDecimal(float value)
		{
			// The extreme float values and NaN are mapped by hand before the cast; NaN gives zero
			// rather than an exception.
			if (value == float.MinValue)
				return new decimal(-1, -1, -1, true, 0);
			else if (value == float.MaxValue)
				return new decimal(-1, -1, -1, false, 0);
			else if (float.IsNaN(value))
				return decimal.Zero;

			try
			{
				// A float cast to decimal throws OverflowException beyond about ±7.9e28, which the
				// catch turns into the decimal limit with the same sign.
				return (decimal)value;
			}
			catch (OverflowException)
			{
				return (value < 0.0f) ? new decimal(-1, -1, -1, true, 0) : new decimal(-1, -1, -1, false, 0);
			}
		}

		/// <summary>
		/// Converts a Double to a decimal.  Clamps to decimal range.
		/// </summary>
		/// <param name="value">Value to convert</param>
		/// <returns>Converted value.</returns>
		public static decimal ToClampedDecimal(double value)
		{
			// Same mapping as the float overload: extreme values go to the decimal limits and NaN
			// to zero.
			if (value == double.MinValue)
				return new decimal(-1, -1, -1, true, 0);
			else if (value == double.MaxValue)
				return new decimal(-1, -1, -1, false, 0);
			else if (double.IsNaN(value))
				return decimal.Zero;

			try
			{
				return (decimal)value;
			}
			catch (OverflowException)
			{
				return (value < 0.0) ? new decimal(-1, -1, -1, true, 0) : new decimal(-1, -1, -1, false, 0);
			}
		}

		/// <summary>
		/// Clamps a value to a min max range; inclusive.
		/// </summary>
		public static T Clamp<T>(T val, T min, T max) where T : IComparable<T>
		{
			G2Debug.Assert(min.CompareTo(max) <= 0, "Min must be less than or equal to max.");

			// Values equal to a bound return that bound, so results are always one of val, min or
			// max.
			if (val.CompareTo(min) <= 0) return min;
			if (val.CompareTo(max) >= 0) return max;
			return val;
		}

		/// <summary>
		/// Clamps a point to a rectangle.
		/// </summary>
		public static Point ClampPointToRectangle(Point p, Rectangle r)
		{
			if (p.X < r.Left)
				p.X = r.Left;
			// Rectangle.Right and Bottom are X + Width and Y + Height, one past the last interior
			// pixel, so a point can be clamped onto that edge.
			if (p.X > r.Right)
				p.X = r.Right;
			if (p.Y < r.Top)
				p.Y = r.Top;
			if (p.Y > r.Bottom)
				p.Y = r.Bottom;
			return p;
		}
		/// <summary>
		/// Returns vector of { +1 | -1 } component wise
		/// </summary>
		/// <param name="input">Vector to evaluate sign.</param>
		/// <returns>Vector of { +1 | -1 } component wise</returns>
		public static Vector3 ExtractSign(Vector3 input)
		{
			float x = ExtractSign(input.x), y = ExtractSign(input.y), z = ExtractSign(input.z);
			return new Vector3(x, y, z);
		}

		/// <summary>
		/// +1/-1 based on scalar sign.
		/// </summary>
		/// <param name="input">scalar to evalutate.</param>
		/// <returns>+1 or -1</returns>
		public static float ExtractSign(float input)
		{
			// Zero and negative zero both give +1, so the result is never 0.
			return input < 0 ? -1.0f : 1.0f;
		}

		/// <summary>
		/// Linear regression result.  Can be computed using ComputeLinearRegression.
		/// </summary>
		/// <remarks>from http://mathworld.wolfram.com/LeastSquaresFitting.html</remarks>
		public struct LinearRegressionResult
		{
			// Regression output
			public double alpha, beta;

			// Misc regression stats
			public double rSquared;
			public double standardErrorSquared;
			public double alphaStandardErrorSquared;
			public double betaStandardErrorSquared;
			public double yMean;
			public double sumSquaredRegression;
			public double sumSquaredError;
			public double sumSquaredTotal;

			// Raw values (useful for debugging)
			public long n;                // number of x,y values (not computed, just a convenience) 
			public long xSum;		  // Sum(xi) 
			public long ySum;           // Sum(yi)
			public long xxSum;          // Sum(xi^2) 
			public long xySum;          //Sum(xi yi) 
			public long yySum;          // Sum(yi^2)
		}

		/// <summary>
		/// Computes the linear regression yi = alpha + beta * xi.  Result is computed as right multiply (Ax = b)
		/// http://mathworld.wolfram.com/LeastSquaresFitting.html
		/// </summary>
		/// <param name="xValues">[x1 x2 .. xn]</param>
		/// <param name="yValues">[y1 y2 .. yn]</param>
		/// <returns>If the xValues/yValues is a well formed dataset, will return the linear regression (y = beta x + alpha) with n > 2.</returns>
		public static G2Math.LinearRegressionResult? ComputeLinearRegression(List<long> xValues, List<long> yValues)
		{
			long n = xValues.Count;
			G2Debug.Assert(yValues.Count == n, "G2Debug.Assert(yValues.Count == n);");

			// Two or fewer points give no degrees of freedom for the error statistics, so no
			// result is returned.
			if (n <= 2)
			{
				return null;
			}

			// Compute totals
			long xSum = 0, ySum = 0, xxSum = 0, xySum = 0, yySum = 0;

			for (int i = 0; i < n; i++)
			{
				long x = xValues[i];
				long y = yValues[i];

				xSum += x;
				// Sums are kept as long with no overflow check, so large inputs can wrap the
				// squares and products silently.
				xxSum += x * x;
				xySum += x * y;
				ySum += y;
				yySum += y * y;
			}

			// Compute the regression

			// Convert to double to prevent instability
			// Edge cases:
			//     * (n <= 2) check guarantees N (xxNumerator) is not zero
			//     * numerators of B are nearly identical

			double foo = (double)ySum / (double)n;

			// This is n·Σx² − (Σx)², zero only when all x are equal; the fit then has no slope.
			double xxDenominator = n * xxSum - xSum * xSum;

			if (xxDenominator == 0)
			{
				return null;
			}

			double beta = (double)(n * xySum - xSum * ySum) / (double)xxDenominator;
			double alpha = (double)ySum / (double)n - beta * ((double)xSum / (double)n);
			// This is n·SSE: with n = 3, x = 1,2,3 and y = 2,4,7, it gives 3·69 − 169 − 2.5²·6 =
			// 0.5.
			double diff = (n * yySum - ySum * ySum - beta * beta * (n * xxSum - xSum * xSum));

			// Regression stats on the output			
			long degreesOfFreedom = n * (n - 2);

			if (degreesOfFreedom == 0)
			{
				return null;
			}
			double sSquared = diff / degreesOfFreedom;

			long alphaDenominator = n * xxSum - xSum * xSum;

			if (alphaDenominator == 0)
			{
				return null;
			}

			double alphaSignificance = n * sSquared / alphaDenominator;
			double alphaStandardError = alphaSignificance * xxSum / n;

			double sumSquaredError = .0, alphaSignificanceCalc = 0.0, sumSquaredRegression = 0.0;

			for (int i = 0; i < n; i++)
			{
				long x = xValues[i];
				long y = yValues[i];

				double yEst = beta * x + alpha;
				double yMinusYMean = (y - foo);
				double yEstMinusYMean = (yEst - foo);

				alphaSignificanceCalc += yMinusYMean * yMinusYMean;
				sumSquaredRegression += yEstMinusYMean * yEstMinusYMean;

				double yEstMinusY = (y - yEst);
				sumSquaredError += yEstMinusY * yEstMinusY;
			}

			// Zero total variance means every y is the same, and rSquared would divide by zero.
			if (alphaSignificanceCalc == 0)
			{
				return null;
			}

			// This is regression sum of squares over total sum of squares; 1 means every point is
			// on the line.
			double rSquared = sumSquaredRegression / alphaSignificanceCalc;

			LinearRegressionResult r = new G2Math.LinearRegressionResult();

			r.alpha = alpha;
			r.beta = beta;

			r.rSquared = rSquared;
			r.standardErrorSquared = sSquared;
			r.alphaStandardErrorSquared = alphaStandardError;
			r.betaStandardErrorSquared = alphaSignificance;
			r.yMean = foo;
			r.sumSquaredRegression = sumSquaredRegression;
			r.sumSquaredError = sumSquaredError;
			r.sumSquaredTotal = alphaSignificanceCalc;

			r.n = n;
			r.xSum = xSum;
			r.ySum = ySum;
			r.xxSum = xxSum;
			r.xySum = xySum;
			r.yySum = yySum;

			return r;
		}

		/// Convert between radians and degrees.
		/// <param name="value">angle in degrees / radians</param>
		/// <returns>angle in radians / degrees</returns>
		public static float ConvertToRadians(float value)
		{
			return (float)((double)value * G2Math.DegToRad);
		}

		/// Convert between radians and degrees.
		/// <param name="value">angle in degrees / radians</param>
		/// <returns>angle in radians / degrees</returns>
		public static double ConvertToRadians(double value)
		{
			return ((double)value * G2Math.DegToRad);
		}

		public static double ConvertToDegree(double value)
		{
			return ((double)value * G2Math.RadToDeg);
		}

		public static float ConvertToDegree(float value)
		{
			return (float)((double)value * G2Math.RadToDeg);
		}
		/// <summary>
		/// Sqr for Float
		/// </summary>
		/// <param name="value">value to square</param>
		/// <returns>value squared</returns>
		public static float Sqr(float value)
		{
			return (float)(value * value);
		}

		/// <summary>
		/// Sqr for Double
		/// </summary>
		/// <param name="value">value to square</param>
		/// <returns>value squared</returns>
		public static double Sqr(double value)
		{
			return (double)(value * value);
		}

		/// <summary>
		/// Are two doubles numerically equal, or are they both non-numbers
		/// </summary>
		/// <param name="a"></param>
		/// <param name="b"></param>
		/// <returns></returns>
		public static bool EqualsOrBothNaN(double a, double b)
		{
			// This calls the three-argument tolerant Equals in this class, so values within 0.001
			// also count as equal, not only exact matches.
			return Equals(a, b) || (double.IsNaN(a) && double.IsNaN(b));
		}

		/// <summary>
		/// Are two floats numerically equal, or are they both non-numbers
		/// </summary>
		/// <param name="a"></param>
		/// <param name="b"></param>
		/// <returns></returns>
		public static bool EqualsOrBothNaN(float a, float b)
		{
			return Equals(a, b) || (float.IsNaN(a) && float.IsNaN(b));
		}

		/// <summary>
		/// Are double values equal within numeric epsilon?
		/// </summary>
		/// <param name="a"></param>
		/// <param name="b"></param>
		/// <param name="epsilon"></param>
		/// <returns></returns>
		public static bool Equals(double a, double b, double epsilon)
		{
			// a.Equals(b) handles equal infinities, where the difference would be NaN and the
			// tolerance test would fail.
			return a.Equals(b) || Math.Abs(a - b) < epsilon;
		}

		/// <summary>
		/// Are double values equal within numeric epsilon?
		/// </summary>
		/// <param name="a"></param>
		/// <param name="b"></param>
		/// <returns></returns>
		public static bool Equals(double a, double b)
		{
			// The default tolerance is the float constant 0.001, used for doubles as well.
			return Equals(a, b, FloatEpsilon);
		}

		/// <summary>
		/// Are float values equal within numeric epsilon?
		/// </summary>
		/// <param name="a"></param>
		/// <param name="b"></param>
		/// <returns></returns>
		public static bool Equals(float a, float b, float epsilon)
		{
			return a.Equals(b) || Math.Abs(a - b) < epsilon;
		}

		/// <summary>
		/// Are float values equal within numeric epsilon?
		/// </summary>
		/// <param name="a"></param>
		/// <param name="b"></param>
		/// <returns></returns>
		public static bool Equals(float a, float b)
		{
			return Equals(a, b, FloatEpsilon);
		}

		/// <summary>
		/// True when the values are equal or lie at most epsilon apart; NaN equals nothing.
		/// </summary>
		public static bool ApproximatelyEqual(float a, float b, float epsilon)
		{
			return a == b || Math.Abs(a - b) <= epsilon;
		}

		public static bool ApproximatelyEqual(double a, double b, double epsilon)
		{
			return a == b || Math.Abs(a - b) <= epsilon;
		}

		/// <summary>
		/// Attempts to parse the floating point number in string s.
		/// </summary>
		/// <param name="s">String to parse.</param>
		/// <param name="result">Result of parse.</param>
		/// <returns>Returns true if the parsed result is a valid floating point number that is not NaN.</returns>
		public static bool TryParseNonNaN(string s, out double result)
		{
			// Uses the current culture, so decimal separators depend on the thread's culture.
			if (double.TryParse(s, out result) == false)
				return false;

			if (double.IsNaN(result))
				return false;

			return true;
		}

		/// <summary>
		/// Attempts to parse the floating point number in string s.
		/// </summary>
		/// <param name="s">String to parse.</param>
		/// <param name="result">Result of parse.</param>
		/// <returns>Returns true if the parsed result is a valid floating point number that is not NaN.</returns>
		public static bool TryParseNonNaN(string s, out float result)
		{
			if (float.TryParse(s, out result) == false)
				return false;

			if (float.IsNaN(result))
				return false;

			return true;
		}

		/// <summary>
		/// Returns the next smallest power of 2 for the parameter number.
		/// </summary>
		public static long GetPowOf2Ceiling(long number)
		{
			// Starting at 2 means every input of 2 or less, including zero and negatives, gives 2.
			long n = 2;

			// For a number above 2^62 the shift wraps into negative values, so the loop never
			// ends.
			while (n < number)
			{
				n <<= 1;
			}

			return n;
		}

		/// <summary>
		/// Returns the next largest power of 2 for the parameter number.
		/// </summary>
		public static long GetPowOf2Floor(long number)
		{
			long n = GetPowOf2Ceiling(number);

			if (n == number)
				return n;

			// Values at or below 2 return 2 even when that is above the input, for example 1 gives
			// 2.
			if (n <= 2)
				return n;

			n >>= 1;

			return n;
		}
	}
}
