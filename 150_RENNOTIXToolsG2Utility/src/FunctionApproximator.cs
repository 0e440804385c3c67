using System;
using System.Collections.Generic;
using RENNOTIX.Tools.Base;

namespace RENNOTIX.Tools.G2Utility
{	
	/// <summary>
	/// Approximates functions using a 3rd order hermite curves.  Can approximate convex polygons, though not
	/// guaranteed to be uniformly tight or optimal for that class of function.
	/// </summary>
	public static class FunctionApproximator
	{
		/// <summary>
		/// Approximates function with hermite curves chosen between x0 and x1.  Recursively efines and error variance
		/// </summary>
		/// <param name="function">Function to approximate</param>
		/// <param name="x0">Left most bound for approximation (inclusive).</param>
		/// <param name="x1">Right most boudn for approximation (inclusive).</param>
		/// <param name="approxDelta">As we are fitting hermite curves, we need a discrete sampling of the curve to determine error/goodness of fit.  This is the sample delta to use.</param>
		/// <param name="maxError">Error threshold for the approximation</param>
		/// <returns>List of approximations to function that are required to match it within maxError</returns>
		public static List<Approximation> Approximate(IDerivableFunction function, double x0, double x1, double approxDelta, double maxError)
		{
            G2Debug.Assert(approxDelta >= 0.0001, "G2Debug.Assert(approxDelta >= 0.0001);");
			G2Debug.Assert(maxError >= 0.0001, "G2Debug.Assert(maxError >= 0.0001);");

			List<Approximation> approximations = new List<Approximation>();

			// The polynomial works on t in [0, 1], so sample x values below are mapped by (x - x0)
			// * xScale.
			Polynomial approxPoly = CreateApproximationPoly(function, x0, x1);

			double xScale = 1.0 / (x1 - x0);
			// Starts true so the loop runs; it ends at the first sample whose error is maxError or
			// more.
			bool done = true;

			// The float step can skip x1 itself, so the right end may not be sampled.
			for (double x = x0; done && x <= x1; x += approxDelta)
			{
				// Approximation scales x from 0 to 1.
				done = Math.Abs(function.EvaluateAt(x) - approxPoly.EvaluateAt((x - x0) * xScale)) < maxError;
			}

			if (done)
			{
				approximations.Add(new Approximation(x0, x1, approxPoly));
			}
			else
			{
				// Halving has no depth limit; it ends only when each half fits, so a function that
				// never fits within maxError keeps recursing.
				double xMid = (x0 + x1) * 0.5;
				approximations.AddRange(Approximate(function, x0, xMid, approxDelta, maxError));
				approximations.AddRange(Approximate(function, xMid, x1, approxDelta, maxError));
			}

			return approximations;
		}

		/// <summary>
		/// Approximates function with hermite curves between x0 and x1.
		/// </summary>
		/// <param name="function">Function to approximate</param>
		/// <param name="x0">Leftmost bound of approximation.</param>
		/// <param name="x1">Rightmost bound of approximation.</param>
		/// <returns>Hermite curve approximation to function on [x0, x1]</returns>
		public static List<Approximation> SimpleApprox(IDerivableFunction function, double x0, double x1)
		{
			Polynomial approxPoly = CreateApproximationPoly(function, x0, x1);
			return new List<Approximation>() {new Approximation(x0, x1, approxPoly)};
		}

		/// <summary>
		/// Creates a single hermite approximation
		/// </summary>
		/// <param name="function">Function to approximate</param>
		/// <param name="x0">Leftmost bound of approximation.</param>
		/// <param name="x1">Rightmost bound of approximation.</param>
		/// <returns>Hermite curve approximation to function on [x0, x1]</returns>
		private static Polynomial CreateApproximationPoly(IDerivableFunction function, double x0, double x1)
		{
			// Computing hermite coefficients.
			double deltaX = (x1 - x0);
			double f0 = function.EvaluateAt(x0);
			// The derivative is multiplied by the interval width because the polynomial parameter
			// t spans the interval in one unit; for [2, 6], f'(2) = 0.5 becomes 2.
			double fDerivative0 = function.EvaluateDerivativeAt(x0) * deltaX;

			double f1 = function.EvaluateAt(x1);
			double fDerivative1 = function.EvaluateDerivativeAt(x1) * deltaX;

            // These are cubic Hermite coefficients on [0, 1]: p(0) = f0, p(1) = f1, p'(0) =
            // fDerivative0, p'(1) = fDerivative1.
            double fCoefficient2 = 3.0 * f1 - fDerivative1 - 2.0 * fDerivative0 - 3.0 * f0;
            double fCoefficient3 = f1 - f0 - fDerivative0 - fCoefficient2;
            
            return new Polynomial(new double[]{f0, fDerivative0, fCoefficient2, fCoefficient3});
		}

        /// <summary>
        /// Approximation crated by FunctionApproximator.
        /// </summary>
        public class Approximation
        {
            public readonly double StartX;
            public readonly double EndX;
            public readonly Polynomial Poly;

            internal Approximation(double startX, double endX, Polynomial poly)
            {
                G2Debug.Assert(endX > startX, "G2Debug.Assert(endX > startX);");
                this.StartX = startX;
                this.EndX = endX;
                this.Poly = poly;
                // Stored as a reciprocal so EvaluateAt multiplies instead of dividing; the assert
                // above keeps the width nonzero.
                this.scaling = 1.0 / (EndX - StartX);
            }

            /// <summary>
            /// Evaluates the approximation.
            /// </summary>
            /// <param name="x">Value to evaluate.</param>
            /// <returns>The value of approximation(x).</returns>
            public double EvaluateAt(double x)
            {
                return Poly.EvaluateAt((x - StartX) * scaling);
            }            

            private double scaling;
        }
	}
}
