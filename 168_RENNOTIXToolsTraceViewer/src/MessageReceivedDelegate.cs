/*
 * Callback for a batch of TraceMessages, unlike the single-message MessageDelegate.
 */
using System.Collections.Generic;

namespace RENNOTIX.Tools.TraceViewer
{
	public delegate void MessageReceivedDelegate(IEnumerable<RENNOTIX.Tools.Trace.TraceMessage> messages);
}
