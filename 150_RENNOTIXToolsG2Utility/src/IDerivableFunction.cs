namespace RENNOTIX.Tools.G2Utility
{
	/// <summary>
	/// Signature of a function evaluation.
	/// </summary>
	/// <param name="x">The input value with which the function evaluation is performed.</param>
	public delegate double FunctionEvaluator( double x );

	/// <summary>
	/// This interface marks objects that can be evaluated with a continuous input value.
	/// Additionally, the derivative must be computable at all points.
	/// </summary>
	public interface IDerivableFunction
	{
		/// <summary>
		/// Evaluates this function at the given X-value.
		/// </summary>
		/// <param name="x">Input value with which this function is to be evaluated.</param>
		double EvaluateAt( double x );
		/// <summary>
		/// Evaluates the first order derivative of this function at the given X-value.
		/// </summary>
		/// <param name="x">Input value with which this function's derivative is to be evaluated.</param>
		double EvaluateDerivativeAt( double x );
	}
}
