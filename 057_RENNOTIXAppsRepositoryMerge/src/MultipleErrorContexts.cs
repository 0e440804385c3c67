/*
 * Sends each report to a fixed set of error contexts, so a single report reaches several sinks.
 */
using RENNOTIX.Tools.G2Utility;
using System;
using System.Collections.Generic;
using System.Linq;

namespace RENNOTIX.Apps.RepositoryMerge
{
	/// <summary>
	/// An error context that hands every report on to each of the given contexts, in order.
	/// </summary>
	internal sealed class MultipleErrorContexts : IErrorContext
	{
		private readonly List<IErrorContext> contexts;

		public MultipleErrorContexts(params IErrorContext[] contexts)
		{
			// ToList copies the params array, so changing the caller's array later does not change
			// the targets. With no arguments, every report goes nowhere.
			this.contexts = contexts.ToList();
		}

		public void ReportMessage(String sMessage)
		{
			// If a context throws, List.ForEach stops there and the contexts after it miss the
			// report.
			contexts.ForEach(c => c.ReportMessage(sMessage));
		}

		public void ReportMessage(String message, IErrorMessageOrigin origin)
		{
			contexts.ForEach(c => c.ReportMessage(message, origin));
		}

		public void ReportWarning(String sMessage)
		{
			contexts.ForEach(c => c.ReportWarning(sMessage));
		}

		public void ReportWarning(String message, IErrorMessageOrigin origin)
		{
			contexts.ForEach(c => c.ReportWarning(message, origin));
		}

		public void ReportError(String sMessage)
		{
			contexts.ForEach(c => c.ReportError(sMessage));
		}

		public void ReportError(String message, IErrorMessageOrigin origin)
		{
			contexts.ForEach(c => c.ReportError(message, origin));
		}
	}
}
