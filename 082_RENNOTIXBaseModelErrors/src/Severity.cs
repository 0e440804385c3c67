namespace RENNOTIX.Base.Model.Errors
{
	/// <summary>
	/// Defines the possible severities of an <see cref="ErrorMessage"/>.
	/// </summary>
	public enum Severity
	{
		/// <summary>
		/// Indicates that the model or operation encountered an error condition.
		/// </summary>
		Error,
		
		/// <summary>
		/// Indicates that the model or operation encountered a warning condition.
		/// </summary>
		Warning,
		
		/// <summary>
		/// Indicates some noteworthy information.
		/// </summary>
		Information
	}
}
