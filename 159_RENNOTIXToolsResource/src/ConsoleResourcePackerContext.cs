/*
 * Sends packer and error-context reports to the console: messages and warnings go to standard
 * output, errors to standard error. Warnings get no prefix of their own, and every overload taking
 * an IErrorMessageOrigin ignores the origin and forwards to the plain-text overload.
 */
using System;
using RENNOTIX.Tools.G2Utility;

namespace RENNOTIX.Tools.Resource
{
    public class ConsoleResourcePackerContext: IResourcePackerContext, IThreadSafeErrorContext
    {
        public void ReportMessage(string sMessage)
        {
            System.Console.Out.WriteLine(sMessage);
        }

        public void ReportError(string sMessage)
        {
            System.Console.Error.WriteLine(sMessage);
        }

        public void ReportMessage(string message, IErrorMessageOrigin origin)
        {
            ReportMessage(message);
        }

        public void ReportWarning(string message)
        {
            ReportMessage(message);
        }

        public void ReportWarning(string message, IErrorMessageOrigin origin)
        {
            ReportMessage(message);
        }

        public void ReportError(string message, IErrorMessageOrigin origin)
        {
            ReportError(message);
        }
    }
}
