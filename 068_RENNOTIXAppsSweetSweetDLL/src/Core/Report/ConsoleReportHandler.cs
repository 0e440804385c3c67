/*
 * Report handler that writes errors and warnings to the console, indenting multi-line messages
 * under a label line. It never asks the user anything.
 */
using System;
using System.Linq;

namespace RENNOTIX.Apps.Sweet.SweetDLL.Core.Report
{
    public class ConsoleReportHandler : IReportHandler
    {
        private const string INDENTATION = "  ";

        public void ReportError(string message)
        {
            if (message.Contains("\n"))
            {
                Console.WriteLine("Error:\n{0}", GetIndentedText(message));
            }
            else
            {
                Console.WriteLine("Error: {0}", message);
            }
        }

        /// <summary>
        /// Always returns true, so a console run never cancels on a warning.
        /// </summary>
        public bool ReportCancelableWarning(string message, string caption)
        {
            if (message.Contains("\n"))
            {
                Console.WriteLine("Warning:\n{0}", GetIndentedText(message));
            }
            else
            {
                Console.WriteLine("Warning: {0}", message);
            }
            return true;
        }

        /// <summary>
        /// Example: "a\nb" becomes "  a\n  b". Only '\n' splits lines, so any '\r' stays at the
        /// line ends.
        /// </summary>
        private static string GetIndentedText(string text)
        {
            string newline = "\n";

            string[] lines = text.Split('\n');
            return string.Join(newline, lines.Select(s => INDENTATION + s).ToArray());
        }
    }
}
