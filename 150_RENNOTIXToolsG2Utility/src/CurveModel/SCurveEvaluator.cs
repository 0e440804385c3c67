/*
 * Logistic S curve 1/(1+e^-x) over the frame -6 to 6, with derivative e^-x/(1+e^-x)^2 for the
 * approximation.
 */
using System;

namespace RENNOTIX.Tools.G2Utility.CurveModel
{
	public class SCurveEvaluator : ApproximatedCurveEvaluator
	{
		public SCurveEvaluator()
		{
			SetApproximationFrame( -6, 6 );
		}

		protected override double F( double x )
		{
			return 1 / (1 + Math.Exp( -x ));
		}

		protected override double Fd( double x )
		{
			double e = Math.Exp( -x );
			double ex = 1 + e;
			return e / (ex*ex);
		}
	}
}
