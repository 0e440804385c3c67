using System;
using RENNOTIX.Tools.Trace;

namespace RENNOTIX.Tools.TraceViewer
{
	/// <summary>
	/// Keeps the messages whose text contains the search text, ignoring case. An empty text keeps
	/// every message.
	/// </summary>
	public sealed class TraceMessageTextFilter : IMessageFilter
	{
		public string Text { get; set; }

		public bool Include(TraceMessage message)
		{
			if (string.IsNullOrEmpty(Text))
			{
				return true;
			}
			return Contains(message.Body) || Contains(message.Channel) || Contains(message.ProcessName) ||
				   Contains(message.HostName) || Contains(message.FileName);
		}

		private bool Contains(string field)
		{
			return field != null && field.IndexOf(Text, StringComparison.CurrentCultureIgnoreCase) >= 0;
		}
	}
}
