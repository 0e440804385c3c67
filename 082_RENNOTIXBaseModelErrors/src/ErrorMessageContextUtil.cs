/*
 * Extension overloads that build an ErrorMessage from parts and pass it to an
 * IErrorMessageContext, plus AsErrorContext for the reverse adaptation. Overloads without an
 * origin use the context's DefaultOrigin, and the two params overloads run description through
 * string.Format first.
 */
using System.Collections.Generic;
using System.Linq;
using RENNOTIX.Tools.Base;
using RENNOTIX.Tools.G2Utility;
using RENNOTIX.Tools.G2Utility.WikiHelp;
using JetBrains.Annotations;

namespace RENNOTIX.Base.Model.Errors
{
	public static class ErrorMessageContextUtil
	{
		/// <summary>
		/// Returns an IErrorContext that wraps an IErrorMessageContext.
		/// </summary>
		/// <param name="context">The error message context to wrap.</param>
		/// <returns>The equivalent error context.</returns>
		public static IErrorContext AsErrorContext(this IErrorMessageContext context)
		{
			return new ErrorMessageContextErrorContext(context);
		}

		public static void ReportError(this IErrorMessageContext context, Severity severity, IErrorMessageOrigin origin, string description, HelpTopic helpTopic)
		{
			context.ReportError(new ErrorMessage(description, origin, severity, helpTopic));
		}

		/// <summary>
		/// ToList takes a snapshot of innerErrors, so later changes to a lazy or mutable source
		/// don't reach the message; a null sequence throws ArgumentNullException.
		/// </summary>
		public static void ReportError(this IErrorMessageContext context, Severity severity, IErrorMessageOrigin origin, string description, IEnumerable<ErrorMessage> innerErrors)
		{
			context.ReportError(new ErrorMessage(description, origin, severity, innerErrors.ToList()));
		}
		
		/// <summary>
		/// A call with no format arguments binds here, or to the overload without an origin, rather
		/// than to a params overload, because C# prefers the unexpanded form; braces in description
		/// therefore stay literal.
		/// </summary>
		public static void ReportError(this IErrorMessageContext context, Severity severity, IErrorMessageOrigin origin, string description)
		{
			context.ReportError(new ErrorMessage(description, origin, severity));
		}
		
		public static void ReportError(this IErrorMessageContext context, Severity severity, string description, IEnumerable<ErrorMessage> innerErrors)
		{
			context.ReportError(new ErrorMessage(description, context.DefaultOrigin, severity, innerErrors.ToList()));
		}
		
		public static void ReportError(this IErrorMessageContext context, Severity severity, string description)
		{
			context.ReportError(new ErrorMessage(description, context.DefaultOrigin, severity));
		}

		/// <summary>
		/// With args, description must be a valid composite format; a placeholder such as {2} with
		/// only two args throws FormatException.
		/// </summary>
		[StringFormatMethod("description")]
		public static void ReportError(this IErrorMessageContext context, Severity severity, IErrorMessageOrigin origin, string description, params object[] args)
		{
			context.ReportError(new ErrorMessage(string.Format(description, args), origin, severity));
		}

		[StringFormatMethod("description")]
		public static void ReportError(this IErrorMessageContext context, Severity severity, string description, params object[] args)
		{
			context.ReportError(new ErrorMessage(string.Format(description, args), context.DefaultOrigin, severity));
		}
	}
}
