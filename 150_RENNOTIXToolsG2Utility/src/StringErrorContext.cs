/*
 * Collects error, warning and plain messages as text in memory. Each report is appended both to a
 * shared buffer, which Text and ToString return, and to a buffer for its own category. Warnings
 * and errors get a trace level prefix, taken from the message when ErrorContextUtil finds one
 * there and otherwise Warning or Error. A nonzero indent level puts the indent text before every
 * line of every message.
 */
using System;
using System.Linq;
using System.Text;
using RENNOTIX.Tools.Trace;

namespace RENNOTIX.Tools.G2Utility {
    /// <summary>
    /// Implementation of IErrorContext backed by a string.
    /// </summary>
    public class StringErrorContext : IErrorContext
    {
        private readonly string indentText;
        private readonly int indentLevel;

        private readonly StringBuilder errorText = new StringBuilder();
        private readonly StringBuilder warningText = new StringBuilder();
        private readonly StringBuilder outputText = new StringBuilder();
        private readonly StringBuilder commonText = new StringBuilder();

        public StringErrorContext(int indentLevel = 0, string indentText = "  ")
        {
            // Both values are readonly, so one instance keeps its indentation for all of its
            // messages.
            this.indentLevel = indentLevel;
            this.indentText = indentText;
        }

        /// <summary>
        /// Empties all four buffers and returns this instance, so a reset can be chained with
        /// further calls.
        /// </summary>
        public StringErrorContext Clear()
        {
            commonText.Clear();
            errorText.Clear();
            warningText.Clear();
            outputText.Clear();
            return this;
        }

        public string Text { get { return commonText.ToString(); } }
        public string ErrorText { get { return errorText.ToString(); } }
        public string WarningText { get { return warningText.ToString(); } }
        public string OutputText { get { return outputText.ToString(); } }
        public string IndentText { get { return indentText; } }
        public int IndentLevel { get { return indentLevel; } }

        public override string ToString()
        {
            return Text;
        }

        public void ReportMessage(string message)
        {
            // Plain messages get no level prefix, unlike warnings and errors.
            AppendMessage(commonText, message);
            AppendMessage(outputText, message);
        }

        /// <summary>
        /// The origin is not recorded; only the message text is kept.
        /// </summary>
        public void ReportMessage(string message, IErrorMessageOrigin origin)
        {
            this.ReportMessage(message);
        }

        public void ReportWarning(string message)
        {
            // The level may be parsed out of the message text, which then loses that part before
            // it is stored.
            TraceMessage.TraceLevel traceLevel = ErrorContextUtil.ParseAndRemoveTraceLevel(ref message, TraceMessage.TraceLevel.Warning);
            string levelText = string.Format("{0}: {1}", traceLevel, message);
            AppendMessage(commonText, levelText);
            AppendMessage(warningText, levelText);
        }

        public void ReportWarning(string message, IErrorMessageOrigin origin)
        {
            this.ReportWarning(message);
        }

        public void ReportError(string message)
        {
            TraceMessage.TraceLevel traceLevel = ErrorContextUtil.ParseAndRemoveTraceLevel(ref message, TraceMessage.TraceLevel.Error);
            string levelText = string.Format("{0}: {1}", traceLevel, message);
            AppendMessage(commonText, levelText);
            AppendMessage(errorText, levelText);
        }

        public void ReportError(string message, IErrorMessageOrigin origin)
        {
            this.ReportError(message);
        }

        private void AppendMessage(StringBuilder buf, string message)
        {
            // With no indentation the message goes in whole, including any line breaks it already
            // holds.
            if (indentLevel == 0) {
                buf.AppendLine(message);
            }
            else {
                // Each line is indented on its own, so a two-line message at level 2 with the
                // default text gets four spaces before each line.
                string[] lines = message.Split(new char[] { '\n' });
                foreach (var line in lines)
                {
                    for (int k = 0; k < indentLevel; ++k)
                        buf.Append(indentText);
                    buf.AppendLine(line);
                }
            }
        }
    }
}
