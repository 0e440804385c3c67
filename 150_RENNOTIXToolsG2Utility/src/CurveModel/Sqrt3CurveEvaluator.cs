/*
 * Square root curve over the frame 1 to 4.
 */
namespace RENNOTIX.Tools.G2Utility.CurveModel
{
	public class Sqrt3CurveEvaluator : SqrtCurveEvaluatorBase
	{
		public Sqrt3CurveEvaluator()	: base( 1, 4 ) 
		{
		}
	}
}
