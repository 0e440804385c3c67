using RENNOTIX.Base.Model.Errors;
using RENNOTIX.Tools.G2Utility;
using RENNOTIX.Tools.EntityModel;

namespace RENNOTIX.Base.Model.EntityValidation
{
	/// <summary>
	/// A fix for a problem introduced by a validation rule.
	/// </summary>
	public interface IFix
	{
		/// <summary>
		/// Returns true if the fix succeeded.
		/// </summary>
		bool Apply(IEntityCommands entityCommands, IErrorMessageContext context);
	}

	/// <summary>
	/// A fix that requires configuration before it can succeed.
	/// </summary>
	public interface IInteractiveFix : IFix
	{
		/// <summary>
		/// Must be true before ApplyFixes applies the fix; otherwise the runner warns and stops.
		/// </summary>
		bool IsConfigured { get; }
	}
}
