/*
 * Exponential curve with base e over the approximation frame -1 to 1.
 */
namespace RENNOTIX.Tools.G2Utility.CurveModel
{
	public class Exponential2CurveEvaluator : ExponentialCurveEvaluatorBase
	{
		public Exponential2CurveEvaluator()	: base( -1, 1 ) 
		{
		}
	}
}
