/*
 * Callback signature for a Counters value; IMessageCollection's CountersChanged event uses it.
 */
using RENNOTIX.Tools.Trace;

namespace RENNOTIX.Tools.TraceViewer
{
	public delegate void CountersDelegate(Counters counters);
}
