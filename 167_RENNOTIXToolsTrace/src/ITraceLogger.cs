/*
 * Contract for a component that accepts trace messages one at a time.
 */
namespace RENNOTIX.Tools.Trace
{
    public interface ITraceLogger
    {
        void LogMessage(TraceMessage message);
    }
}
