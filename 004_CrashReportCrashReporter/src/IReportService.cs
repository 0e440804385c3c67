using System;

namespace CrashReport.CrashReporter
{
    /// <summary>
    /// Represents an interface for reporting crash related information and exceptions from
    /// user code.
    /// </summary>
    public interface IReportService
    {
        /// <summary>
        /// Reports a specified error message and exception to the appropriate target system. Default
        /// is to the Crash Service Host.
        /// </summary>
        /// <param name="message">Error message to accompany the exception.</param>
        /// <param name="exception">Exception to be reported.</param>
        void Report(string message, Exception exception = null);
    }
}
