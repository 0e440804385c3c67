/*
 * Supplies ApproximatedCurveEvaluator with F(x) = log of x to base baseNum and Fd(x) = lbe/x.
 * FlipForDescendingCurve returns true.
 */
using System;

namespace RENNOTIX.Tools.G2Utility.CurveModel
{
	public abstract class LogarithmicCurveEvaluatorBase : ApproximatedCurveEvaluator
	{
		protected LogarithmicCurveEvaluatorBase( double apx0, double apx1 ) : this( Math.E, apx0, apx1 )
		{
		}
		protected LogarithmicCurveEvaluatorBase( double baseNum, double apx0, double apx1 )
		{
			this.baseNum = baseNum;
			// Natural log of the base; the shown subclasses all use base e, which gives 1 and
			// makes Fd equal 1/x.
			this.lbe     = Math.Log( baseNum, Math.E );
			SetApproximationFrame( apx0, apx1 );
		}

		protected override double F( double x )
		{
			// The shown frames all start above zero, so the log stays defined.
			return Math.Log( x, baseNum );
		}

		protected override double Fd( double x )
		{
			return lbe/x;
		}

		/// <summary>
		/// This initializer is always overwritten by the constructor.
		/// </summary>
		private readonly double baseNum = Math.E;
		private readonly double lbe;
		
		protected override bool FlipForDescendingCurve
		{
			get { return true; }
		}
	}
}
