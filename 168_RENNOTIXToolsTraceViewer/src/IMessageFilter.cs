/*
 * Predicate contract where Include returns true for each TraceMessage to keep.
 */
using RENNOTIX.Tools.Trace;

namespace RENNOTIX.Tools.TraceViewer
{
	public interface IMessageFilter
	{
		bool Include(TraceMessage message);
	}
}
