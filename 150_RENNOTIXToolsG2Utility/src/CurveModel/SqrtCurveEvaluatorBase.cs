/*
 * Supplies ApproximatedCurveEvaluator with sqrt(x) and its derivative 1/(2·sqrt(x)); the frames in
 * the shown subclasses start at 1, which keeps x positive.
 */
using System;

namespace RENNOTIX.Tools.G2Utility.CurveModel
{
	public abstract class SqrtCurveEvaluatorBase : ApproximatedCurveEvaluator
	{
		protected SqrtCurveEvaluatorBase( double apx0, double apx1 ) 
		{
			SetApproximationFrame( apx0, apx1 );
		}

		protected override double F( double x )
		{
			return Math.Sqrt( x );
		}

		protected override double Fd( double x )
		{
			return 1/(2*Math.Sqrt( x ));
		}
	}
}
