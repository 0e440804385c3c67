/*
 * Exponential curve with base e over the approximation frame 0 to 1.
 */
namespace RENNOTIX.Tools.G2Utility.CurveModel
{
	public class Exponential1CurveEvaluator : ExponentialCurveEvaluatorBase
	{
		public Exponential1CurveEvaluator()	: base( 0, 1 ) 
		{
		}
	}
}
