/*
 * Logarithmic curve over the frame 1/e to e, passed as e^-1 and e^1.
 */
using System;

namespace RENNOTIX.Tools.G2Utility.CurveModel
{
	public class Logarithmic2CurveEvaluator : LogarithmicCurveEvaluatorBase
	{
		public Logarithmic2CurveEvaluator()	: base( Math.Exp(-1), Math.Exp(1) ) 
		{
		}
	}
}
