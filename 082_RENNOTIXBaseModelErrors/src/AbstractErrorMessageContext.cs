/*
 * Base for error message contexts that fixes the default origin at construction and leaves
 * delivery of each ErrorMessage to subclasses through ReportError.
 */
using RENNOTIX.Tools.G2Utility;

namespace RENNOTIX.Base.Model.Errors
{
	public abstract class AbstractErrorMessageContext : IErrorMessageContext
	{
		private readonly IErrorMessageOrigin defaultOrigin;
		
		public IErrorMessageOrigin DefaultOrigin
		{
			get { return defaultOrigin; }
		}
		
		protected AbstractErrorMessageContext(IErrorMessageOrigin defaultOrigin)
		{
			this.defaultOrigin = defaultOrigin;
		}
		
		public abstract void ReportError(ErrorMessage error);
	}
}
