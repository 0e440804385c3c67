using RENNOTIX.Tools.G2Utility;

namespace RENNOTIX.Base.Model.Errors
{
	/// <summary>
	/// Reports error messages during a bake operation or pre-processing during a validation step.
	/// </summary>
	/// <remarks>
	/// <para>
	/// Implementors should ensure that the <see cref="IErrorMessageContext"/> interface
	/// is thread-safe because may be invoked concurrently when baking multiple entities.
	/// </para>
	/// </remarks>
	public interface IErrorMessageContext
	{
		/// <summary>
		/// Reports an error condition.
		/// </summary>
		/// <param name="error">The error to report.</param>
		void ReportError(ErrorMessage error);
		
		/// <value>
		/// The default origin to use for this error message context, never null.
		/// </value>
		IErrorMessageOrigin DefaultOrigin { get; }
	}
}
