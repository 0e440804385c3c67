/*
 * Supplies ApproximatedCurveEvaluator with F(x) = baseNum^x and its derivative
 * ln(baseNum)·baseNum^x, with base e by default; FlipForDescendingCurve returns true.
 */
using System;

namespace RENNOTIX.Tools.G2Utility.CurveModel
{
	public abstract class ExponentialCurveEvaluatorBase : ApproximatedCurveEvaluator
	{
		protected ExponentialCurveEvaluatorBase( double apx0, double apx1 ) : this( Math.E, apx0, apx1 )
		{
		}
		protected ExponentialCurveEvaluatorBase( double baseNum, double apx0, double apx1 )
		{
			this.baseNum = baseNum;
			// Natural log of the base, cached for Fd; for base e it is 1, so Fd equals F.
			this.lna = Math.Log( baseNum );
			SetApproximationFrame( apx0, apx1 );
		}

		protected override double F( double x )
		{
			return Math.Pow( baseNum, x );
		}

		protected override double Fd( double x )
		{
			return lna * Math.Pow( baseNum, x );
		}

		private double baseNum;
		private double lna;

		protected override bool FlipForDescendingCurve
		{
			get { return true; }
		}
	}
}
