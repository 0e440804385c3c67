/*
 * Implements IErrorContext by writing to text writers. Plain messages go to the output writer, and
 * warnings and errors go to the error writer, which is the same writer when the one-writer
 * constructor is used. Warnings and errors are prefixed with the level that
 * ErrorContextUtil.ParseAndRemoveTraceLevel returns, and that call may also rewrite the message.
 * Every line is indented with the indent text repeated IndentLevel times. Origin arguments are
 * accepted and ignored.
 */
using System;
using System.IO;

using RENNOTIX.Tools.Base;
using RENNOTIX.Tools.Trace;


namespace RENNOTIX.Tools.G2Utility
{ 
  /// <summary>
  /// Provides an IErrorContext facility which reports all information to
  /// TextWriter objects.  
  /// </summary>
  public sealed class TextWriterErrorContext : IErrorContext
  {
    private const string DEFAULT_INDENT = "  ";

    #region Construction

    public TextWriterErrorContext(TextWriter writer, int indentLevel = 0, string indentText = DEFAULT_INDENT) : 
                                  this (writer, writer, indentLevel, indentText)
    {}

    public TextWriterErrorContext(TextWriter outputWriter, TextWriter errorWriter, int indentLevel = 0, string indentText = DEFAULT_INDENT)
    {
      this.outputWriter = outputWriter;
      this.errorWriter  = errorWriter;

      this.indentLevel  = indentLevel;
      this.indentText   = indentText;
    }

    #endregion


    #region Implementation of IErrorContext


    public string IndentText
    {
      get { return this.indentText; }
    }
    
    public int IndentLevel
    {
      get { return this.indentLevel; }
    }

    public void ReportMessage(string message)
    {
      AppendMessage(outputWriter, message);
    }

    public void ReportMessage(string message, IErrorMessageOrigin origin)
    {
      ReportMessage(message);
    }

    public void ReportWarning(string message)
    {
      TraceMessage.TraceLevel level = ErrorContextUtil.ParseAndRemoveTraceLevel(ref message, TraceMessage.TraceLevel.Warning);
      // Warnings pass Warning as the level argument; errors rely on the helper's own default.
      AppendMessage(errorWriter, string.Format("{0}: {1}", level, message));
    }

    public void ReportWarning(string message, IErrorMessageOrigin origin)
    {
      ReportWarning(message);
    }

    public void ReportError(string message, IErrorMessageOrigin origin)
    {
      ReportError(message);
    }

    public void ReportError(string message)
    {
      TraceMessage.TraceLevel level = ErrorContextUtil.ParseAndRemoveTraceLevel(ref message);
      string errorMessage = string.Format("{0}: {1}", level, message);

      AppendMessage(errorWriter, errorMessage);
    }

    #endregion

    private void AppendMessage(TextWriter writer, string message)
    {
      // At level 0 the message is written as one unchanged WriteLine, even when it spans several
      // lines.
      if (indentLevel == 0)
      {
        writer.WriteLine(message);
      }
      else
      {
        // Splits on '\n' only, so a '\r' from Windows line endings stays at the end of each piece.
        // For example, level 2 with the default indent writes four spaces before each line.
        foreach (string line in message.Split('\n'))
        {
          for (int i = 0; i < indentLevel; ++i)
          {
            writer.Write(indentText);
          }

          writer.WriteLine(line);
        }
      }
    }


    #region Fields

    private readonly string indentText;
    private readonly int indentLevel;
    
    private readonly TextWriter errorWriter;
    private readonly TextWriter outputWriter;

    #endregion
  }
}
