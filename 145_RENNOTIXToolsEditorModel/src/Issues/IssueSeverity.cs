using RENNOTIX.Tools.G2Utility;

using RENNOTIX.Tools.Editor.Model.Files;


namespace RENNOTIX.Tools.Editor.Model.Issues
{
	// NOTE: IssueSeverity.Info will be, currently, only used/presented to the user for short, onscreen, non-modal messages
	public enum IssueSeverity
	{
		/// <summary>
		/// The values rise with severity, so they can be compared by order.
		/// </summary>
		INFO = 0,
		WARNING,
		ERROR
	}
}
