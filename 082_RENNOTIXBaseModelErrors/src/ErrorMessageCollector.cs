/*
 * Lets code that reports plain strings through IErrorContext fill a caller-supplied list of
 * ErrorMessage objects. Each call passes through ErrorMessageContextErrorContext, which parses
 * help topics and a leading severity prefix, and then through CollectionErrorMessageContext, which
 * adds the result to the list.
 */
using System.Collections.Generic;
using RENNOTIX.Tools.Base;
using RENNOTIX.Tools.G2Utility;
using RENNOTIX.Tools.G2Utility.WikiHelp;
using RENNOTIX.Tools.Trace;

namespace RENNOTIX.Base.Model.Errors
{
	public sealed class ErrorMessageCollector : IErrorContext
	{
		private readonly IErrorContext innerErrorContext;
		
		public ErrorMessageCollector(ICollection<ErrorMessage> list, IErrorMessageOrigin origin)
		{
			this.innerErrorContext = new ErrorMessageContextErrorContext(new CollectionErrorMessageContext(list, origin));
		}
		
		/// <summary>
		/// Nothing is added unless the text starts with a severity prefix such as Warning:, because
		/// message reports carry no default severity.
		/// </summary>
		public void ReportMessage(string sMessage)
		{
			innerErrorContext.ReportMessage(sMessage);
		}

		public void ReportMessage(string message, IErrorMessageOrigin origin)
		{
			innerErrorContext.ReportMessage(message, origin);
		}

		public void ReportWarning(string sMessage)
		{
			innerErrorContext.ReportWarning(sMessage);
		}

		public void ReportWarning(string message, IErrorMessageOrigin origin)
		{
			innerErrorContext.ReportWarning(message, origin);
		}

		public void ReportError(string sMessage)
		{
			innerErrorContext.ReportError(sMessage);
		}

		public void ReportError(string message, IErrorMessageOrigin origin)
		{
			innerErrorContext.ReportError(message, origin);
		}
	}
}
