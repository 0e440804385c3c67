using System.Collections.Generic;
using RENNOTIX.Tools.Base;
using RENNOTIX.Tools.G2Utility;
using RENNOTIX.Tools.G2Utility.WikiHelp;
using RENNOTIX.Tools.Trace;

namespace RENNOTIX.Base.Model.Errors
{
	/// <summary>
	/// Collects messages written through the older IErrorContext interface into the given
	/// collection, tagging each with the given origin.
	/// </summary>
	public sealed class ErrorMessageCollector : IErrorContext
	{
		private readonly IErrorContext innerErrorContext;
		
		public ErrorMessageCollector(ICollection<ErrorMessage> list, IErrorMessageOrigin origin)
		{
			this.innerErrorContext = new ErrorMessageContextErrorContext(new CollectionErrorMessageContext(list, origin));
		}
		
		public void ReportMessage(string sMessage)
		{
			innerErrorContext.ReportMessage(sMessage);
		}

		public void ReportError(string sMessage)
		{
			innerErrorContext.ReportError(sMessage);
		}
	}
}
