namespace RENNOTIX.Base.Model.Errors
{
	/// <summary>
	/// Describes the origin of an error or warning condition.
	/// </summary>
	/// <remarks>
	/// <para>
	/// Held as the subject of each <see cref="ErrorMessage"/> passed to <see cref="IErrorMessageContext.ReportError"/>.  The
	/// <see cref="IErrorMessageContext"/> can choose how to display the origin to the user.
	/// </para>
	/// </remarks>
	public interface IErrorMessageOrigin
	{
		/// <summary>
		/// The text shown as the message origin. ErrorMessage.SubjectName reads it, so the subject
		/// must not be null.
		/// </summary>
		string Name { get; }
	}
}
