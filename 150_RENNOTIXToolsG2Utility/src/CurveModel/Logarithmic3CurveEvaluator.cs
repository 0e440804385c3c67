/*
 * Logarithmic curve over the frame e^-2 to e^2.
 */
using System;

namespace RENNOTIX.Tools.G2Utility.CurveModel
{
	public class Logarithmic3CurveEvaluator : LogarithmicCurveEvaluatorBase
	{
		public Logarithmic3CurveEvaluator()	: base( Math.Exp(-2), Math.Exp(2) ) 
		{
		}
	}
}
