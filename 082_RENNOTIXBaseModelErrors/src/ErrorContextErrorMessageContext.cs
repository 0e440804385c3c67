/*
 * Forwards each ErrorMessage to an IErrorContext as one flattened string that includes the create
 * time and every nested inner message on indented lines.
 */
using RENNOTIX.Tools.G2Utility;

namespace RENNOTIX.Base.Model.Errors
{
	public sealed class ErrorContextErrorMessageContext : AbstractErrorMessageContext
	{
		private readonly IErrorContext innerContext;
		
		public ErrorContextErrorMessageContext(IErrorContext innerContext, IErrorMessageOrigin defaultOrigin)
			: base(defaultOrigin)
		{
			this.innerContext = innerContext;
		}
		
		public override void ReportError(ErrorMessage error)
		{
			innerContext.ReportError(error.ToString(FormatFlags.Time));
		}
	}
}
