/*
 * Sine over -π/2 to π/2, one rising half wave from -1 to 1, with cosine as its derivative.
 */
using System;

namespace RENNOTIX.Tools.G2Utility.CurveModel
{
	public class SineCurveEvaluator : ApproximatedCurveEvaluator
	{
		public SineCurveEvaluator()
		{
			SetApproximationFrame( -Math.PI / 2, Math.PI / 2 );
		}

		protected override double F( double x )
		{
			return Math.Sin( x );
		}

		protected override double Fd( double x )
		{
			return Math.Cos( x );
		}
	}
}
