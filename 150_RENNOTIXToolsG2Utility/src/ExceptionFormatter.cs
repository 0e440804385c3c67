using System;
using System.Collections.Generic;

namespace RENNOTIX.Tools.G2Utility
{
	/// <summary>
	/// Formats an exception for a message box.
	/// </summary>
	public static class ExceptionFormatter
	{
		/// <summary>
		/// The message of the exception and of each inner exception, one a line.
		/// </summary>
		public static string GetMessagesAsLines(Exception exception)
		{
			var lines = new List<string>();
			for (Exception e = exception; e != null; e = e.InnerException)
			{
				lines.Add(e.Message);
			}
			return string.Join("\n", lines);
		}
	}
}
