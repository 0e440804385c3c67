/*
 * Converts string reports made through IErrorContext into ErrorMessage objects for an
 * IErrorMessageContext. Every public method ends in the private three-argument ReportError, which
 * pulls help topics out of the text, strips them, reads an optional leading severity prefix and
 * reports the rest with the given or default origin.
 */
using System;
using System.Linq;
using RENNOTIX.Tools.G2Utility;
using RENNOTIX.Tools.G2Utility.WikiHelp;
using RENNOTIX.Tools.Trace;

namespace RENNOTIX.Base.Model.Errors
{
	/// <summary>
	/// Adapts an IErrorMessageContext to the IErrorContext interface.
	/// </summary>
	public sealed class ErrorMessageContextErrorContext : IErrorContext
	{
		private readonly IErrorMessageContext innerContext;
		
		public ErrorMessageContextErrorContext(IErrorMessageContext innerContext)
		{
			this.innerContext = innerContext;
		}
		
		public void ReportMessage(string sMessage)
		{
			// The cast to Severity? selects the private two-argument overload; a bare null would
			// be ambiguous with the public ReportError(string, IErrorMessageOrigin).
			ReportError(sMessage, (Severity?)null);
		}

		public void ReportMessage(string message, IErrorMessageOrigin origin)
		{
			ReportError(message, null, origin);
		}

		public void ReportWarning(string sMessage)
		{
			ReportError(sMessage, Severity.Warning);
		}

		public void ReportWarning(string message, IErrorMessageOrigin origin)
		{
			ReportError(message, Severity.Warning, origin);
		}

		public void ReportError(string sMessage)
		{
			ReportError(sMessage, Severity.Error);
		}

		public void ReportError(string message, IErrorMessageOrigin origin)
		{
			ReportError(message, Severity.Error, origin);
		}

		private void ReportError(string message, Severity? defaultSeverity)
		{
			ReportError(message, defaultSeverity, innerContext.DefaultOrigin);
		}
		
		private void ReportError(string message, Severity? defaultSeverity, IErrorMessageOrigin origin)
		{
			var helpTopics = HelpTopicParser.GetHelpTopics(message).ToList();
			// An empty result becomes null, so the ErrorMessage constructor stores its own empty
			// array.
			if(helpTopics.Count == 0)
				helpTopics = null;
			
			message = HelpTopicParser.RemoveHelpTopics(message);
			var severity = ParseAndRemoveSeverity(ref message, defaultSeverity);
			// With no prefix and no default severity, as for ReportMessage, the text is dropped
			// and nothing is reported.
			if(!severity.HasValue)
				return;
			
			innerContext.ReportError(new ErrorMessage(message,
				origin, severity.Value, helpTopics));
		}
		
		/// <summary>
		/// The check ignores case, and the prefixes Error:, Warning: and Information: cannot
		/// overlap, so at most one matches. Example: "warning: disk low" yields Warning and the
		/// text " disk low", leading space kept.
		/// </summary>
		private static Severity? ParseAndRemoveSeverity(ref string message, Severity? defaultSeverity)
		{
			foreach (var severity in EnumUtil.GetValues<Severity>())
			{
				var prefix = severity + ":";
				if (message.StartsWith(prefix, StringComparison.OrdinalIgnoreCase))
				{
					message = message.Substring(prefix.Length);
					return severity;
				}
			}
			return defaultSeverity;
		}
	}
}
