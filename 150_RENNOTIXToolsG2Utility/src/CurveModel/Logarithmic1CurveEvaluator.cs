/*
 * Logarithmic curve over the frame 1 to e, passed as e^0 and e^1.
 */
using System;

namespace RENNOTIX.Tools.G2Utility.CurveModel
{
	public class Logarithmic1CurveEvaluator : LogarithmicCurveEvaluatorBase
	{
		public Logarithmic1CurveEvaluator()	: base( Math.Exp(0), Math.Exp(1) ) 
		{
		}
	}
}
