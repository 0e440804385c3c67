/*
 * Square root curve over the frame 1 to 2.
 */
namespace RENNOTIX.Tools.G2Utility.CurveModel
{
	public class Sqrt1CurveEvaluator : SqrtCurveEvaluatorBase
	{
		public Sqrt1CurveEvaluator()	: base( 1, 2 ) 
		{
		}
	}
}
