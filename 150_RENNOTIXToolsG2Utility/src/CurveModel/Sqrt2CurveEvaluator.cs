/*
 * Square root curve over the frame 1 to 3.
 */
namespace RENNOTIX.Tools.G2Utility.CurveModel
{
	public class Sqrt2CurveEvaluator : SqrtCurveEvaluatorBase
	{
		public Sqrt2CurveEvaluator()	: base( 1, 3 ) 
		{
		}
	}
}
