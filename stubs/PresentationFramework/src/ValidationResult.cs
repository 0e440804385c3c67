// Stands in for System.Windows.Controls.ValidationResult of WPF (PresentationFramework), which Mono
// does not ship.
namespace System.Windows.Controls
{
	/// <summary>
	/// Whether a value passed a validation rule, and the error shown when it did not.
	/// </summary>
	public class ValidationResult
	{
		private static readonly ValidationResult validResult = new ValidationResult(true, null);

		public ValidationResult(bool isValid, object errorContent)
		{
			IsValid = isValid;
			ErrorContent = errorContent;
		}

		public static ValidationResult ValidResult
		{
			get { return validResult; }
		}

		public bool IsValid { get; private set; }

		public object ErrorContent { get; private set; }
	}
}
