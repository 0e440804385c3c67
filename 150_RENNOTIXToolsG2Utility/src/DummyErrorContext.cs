/*
 * Error context that drops every message, warning and error, for callers that require an
 * IErrorContext but need no reports; each origin overload forwards to its empty plain form.
 */
namespace RENNOTIX.Tools.G2Utility
{
    public class DummyErrorContext : IErrorContext
    {
        public void ReportMessage(string message)
        {
        }


        public void ReportMessage(string message, IErrorMessageOrigin origin)
        {
            ReportMessage(message);
        }


        public void ReportWarning(string message)
        {
        }


        public void ReportWarning(string message, IErrorMessageOrigin origin)
        {
            ReportWarning(message);
        }


        public void ReportError(string message)
        {
        }


        public void ReportError(string message, IErrorMessageOrigin origin)
        {
            ReportError(message);
        }
    }
}
