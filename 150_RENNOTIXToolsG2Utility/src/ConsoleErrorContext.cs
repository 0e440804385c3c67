/*
 * Writes an error context's reports to the console. Messages and warnings go as plain lines to
 * standard output. Errors go to standard error in white on dark red. Every overload that takes an
 * origin ignores it and forwards to its plain form.
 */
using System;

namespace RENNOTIX.Tools.G2Utility
{
    public sealed class ConsoleErrorContext : IErrorContext
    {
        #region Methods

        public void ReportMessage(string message)
        {
            Console.Out.WriteLine(message);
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


        public void ReportError(string message)
        {
            Console.BackgroundColor = ConsoleColor.DarkRed;
            Console.ForegroundColor = ConsoleColor.White;
            Console.Error.WriteLine(message);
            // Without this reset the error colours would stay on the console for all later output.
            Console.ResetColor();
        }


        public void ReportError(string message, IErrorMessageOrigin origin)
        {
            ReportError(message);
        }

        #endregion
    }
}
