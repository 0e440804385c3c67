/*
 * Filters trace messages for display: sign-on and sign-off messages are dropped unless
 * ShowSignOnSignOffMessages is true, and every other message passes.
 */
using RENNOTIX.ToolsBase.Controls;
using RENNOTIX.Tools.Trace;

namespace RENNOTIX.Tools.TraceViewer
{
	internal sealed class SignOnSignOffMessageFilter : IMessageFilter
	{
		public bool ShowSignOnSignOffMessages { get; set; }

		public bool Include(TraceMessage message)
		{
			if (!ShowSignOnSignOffMessages)
			{
				if (message.IsSignOnMessage || message.IsSignOffMessage)
				{
					return false;
				}
			}
			return true;
		}
	}
}
