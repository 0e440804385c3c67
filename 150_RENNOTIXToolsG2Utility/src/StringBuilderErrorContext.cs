/*
 * Implements IErrorContext by appending every report as one line to a private buffer, read back
 * whole through Text; the origin overloads ignore the origin and forward.
 */
using RENNOTIX.Tools.Trace;
using System.Text;

namespace RENNOTIX.Tools.G2Utility {

  public class StringBuilderErrorContext : IErrorContext {

    public string Text {
      get { return _buffer.ToString(); }
    }

    public void ReportMessage(string message) {
      _buffer.AppendLine(message);
    }

    public void ReportMessage(string message, IErrorMessageOrigin origin) {
      ReportMessage(message);
    }

    public void ReportWarning(string message) {
      // Warnings and errors are prefixed with the TraceLevel value's text and a colon, while plain
      // messages get no prefix.
      _buffer.AppendFormat("{0}: {1}{2}", TraceMessage.TraceLevel.Warning, message, System.Environment.NewLine);
    }

    public void ReportWarning(string message, IErrorMessageOrigin origin) {
      ReportWarning(message);
    }

    public void ReportError(string message) {
      _buffer.AppendFormat("{0}: {1}{2}", TraceMessage.TraceLevel.Error, message, System.Environment.NewLine);
    }

    public void ReportError(string message, IErrorMessageOrigin origin) {
      ReportError(message);
    }

    private readonly StringBuilder _buffer = new StringBuilder();
  }
}
