/*
 * Callback for one TraceMessage, used by IMessageCollection's MessageAdded event.
 */
namespace RENNOTIX.Tools.TraceViewer
{
	public delegate void MessageDelegate(RENNOTIX.Tools.Trace.TraceMessage message);
}
