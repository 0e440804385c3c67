using RENNOTIX.Tools.Trace;

namespace RENNOTIX.Tools.G2Utility
{
    /// <summary>
    /// Sends IErrorContext reports to a TraceSink channel. Each Report method supplies a default
    /// level, the origin argument is dropped, and the private overload lets ErrorContextUtil choose
    /// the final level from the message text.
    /// </summary>
    public sealed class TraceSinkErrorContext : IErrorContext
    {
        private readonly string traceChannel;

        public TraceSinkErrorContext(string traceChannel)
        {
            this.traceChannel = traceChannel;
        }

        public void ReportMessage(string message)
        {
            this.ReportError(message, TraceMessage.TraceLevel.Information);
        }

        public void ReportMessage(string message, IErrorMessageOrigin origin)
        {
            this.ReportMessage(message);
        }

        public void ReportWarning(string message)
        {
            this.ReportError(message, TraceMessage.TraceLevel.Warning);
        }

        public void ReportWarning(string message, IErrorMessageOrigin origin)
        {
            this.ReportWarning(message);
        }

        public void ReportError(string message)
        {
            this.ReportError(message, TraceMessage.TraceLevel.Error);
        }

        public void ReportError(string message, IErrorMessageOrigin origin)
        {
            this.ReportError(message);
        }

        private void ReportError(string message, TraceMessage.TraceLevel defaultTraceLevel)
        {
            // Arguments are evaluated left to right, so the message passed third has already been
            // changed through ref by the level parse.
            TraceSink.Trace(ErrorContextUtil.ParseAndRemoveTraceLevel(ref message, defaultTraceLevel), this.traceChannel, message);
        }
    }


}
