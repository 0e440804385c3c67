/*
 * Collects issue messages as strings, formats each one and, if the bool constructor turned it on,
 * sends it to the trace sink before storing it. The issues are joined with newlines and shown in a
 * multi-line text window.
 */
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using RENNOTIX.Apps.Sweet.SweetDLL.MultiLineTextView;
using RENNOTIX.Tools.Trace;

namespace RENNOTIX.Apps.Sweet.SweetDLL.Core
{
  public class ErrorList : List<string>
  {
    private bool logToTraceSink = false;
    private TraceMessage.TraceLevel traceSinkLevel;

    public ErrorList()
      : base()
    {
    }

    public ErrorList(IEnumerable<string> items)
    {
      // AddRange comes from List and does not go through Add, so these items are never traced.
      this.AddRange(items);
    }

    public ErrorList(bool logToTraceSink, TraceMessage.TraceLevel level = TraceMessage.TraceLevel.Warning)
      : this()
    {
      this.logToTraceSink = logToTraceSink;
      this.traceSinkLevel = level;
    }

    public void Add(string format, params object[] args)
    {
      string item = string.Format(format, args);
      if (this.logToTraceSink)
      {
        TraceSink.Trace(this.traceSinkLevel, "sweet", item);
      }

      base.Add(item);
    }

    /// <summary>
    /// The "{0}" format keeps braces in item from being read as placeholders. Calls made through a
    /// List&lt;string&gt; reference reach the base Add and skip tracing.
    /// </summary>
    public new void Add(string item)
    {
      this.Add("{0}", item);
    }

    public string AllIssues()
    {
      return string.Join("\n", this.ToArray());
    }

    public void ShowIfNonEmpty(string introText, string caption = "Issues found")
    {
      // With an empty list, no window opens.
      if (this.Any()) this.Show(introText, caption);
    }

    public void Show(string introText, string caption = "Issues found")
    {
      MultiLineTextView.MultiLineTextView.Show(this.AllIssues(), caption, introText);
    }

  }
}
