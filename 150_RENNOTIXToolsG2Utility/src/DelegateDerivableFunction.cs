/*
 * Wraps two FunctionEvaluator delegates, one for the value and one for the derivative, as an
 * IDerivableFunction, passing each call straight through.
 */
namespace RENNOTIX.Tools.G2Utility
{
	public class DelegateDerivableFunction : IDerivableFunction
	{
		public DelegateDerivableFunction(FunctionEvaluator function, FunctionEvaluator derivative)
		{
			this.function = function;
			this.derivative = derivative;
		}

		public double EvaluateAt(double x)
		{
			return function(x);
		}

		/// <summary>
		/// Returns only what the second delegate gives.
		/// </summary>
		public double EvaluateDerivativeAt(double x)
		{
			return derivative(x);
		}

		private FunctionEvaluator function;
		private FunctionEvaluator derivative;
	}
}
