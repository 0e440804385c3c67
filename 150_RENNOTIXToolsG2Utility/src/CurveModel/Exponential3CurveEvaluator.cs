/*
 * Exponential curve with base e over the approximation frame -2 to 2.
 */
namespace RENNOTIX.Tools.G2Utility.CurveModel
{
	public class Exponential3CurveEvaluator : ExponentialCurveEvaluatorBase
	{
		public Exponential3CurveEvaluator()	: base( -2, 2 ) 
		{
		}
	}
}
