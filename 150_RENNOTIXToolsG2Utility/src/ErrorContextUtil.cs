using System;
using RENNOTIX.Tools.Trace;

namespace RENNOTIX.Tools.G2Utility
{
	public static class ErrorContextUtil
	{
		/// <summary>
		/// An error context that drops everything.
		/// </summary>
		public class DummyErrorContext : G2Utility.DummyErrorContext
		{
		}

		public static TraceMessage.TraceLevel ParseAndRemoveTraceLevel(ref string message)
		{
			return ParseAndRemoveTraceLevel(ref message, TraceMessage.TraceLevel.Error);
		}

		/// <summary>
		/// A message may start with a level name and a colon, "Warning: text"; then the level is
		/// returned and the prefix taken off the message. Otherwise the default is returned.
		/// </summary>
		public static TraceMessage.TraceLevel ParseAndRemoveTraceLevel(ref string message, TraceMessage.TraceLevel defaultLevel)
		{
			if (message == null)
				return defaultLevel;
			int colon = message.IndexOf(':');
			if (colon <= 0)
				return defaultLevel;
			string prefix = message.Substring(0, colon).Trim();
			foreach (TraceMessage.TraceLevel level in Enum.GetValues(typeof(TraceMessage.TraceLevel)))
			{
				if (string.Equals(prefix, level.ToString(), StringComparison.OrdinalIgnoreCase))
				{
					message = message.Substring(colon + 1).TrimStart();
					return level;
				}
			}
			return defaultLevel;
		}

		public static void ReportMessage(this IErrorContext context, string format, params object[] args)
		{
			context.ReportMessage(Format(format, args));
		}

		public static void ReportWarning(this IErrorContext context, string format, params object[] args)
		{
			context.ReportWarning(Format(format, args));
		}

		public static void ReportError(this IErrorContext context, string format, params object[] args)
		{
			context.ReportError(Format(format, args));
		}

		private static string Format(string format, object[] args)
		{
			return args == null || args.Length == 0 ? format : string.Format(format, args);
		}
	}
}
