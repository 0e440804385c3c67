/*
 * An objective with text and optional success, reset and failure events. DoesMatch searches the
 * text, each non-null event and extra data, but not Primary.
 */
using System;

namespace RENNOTIX.Editor.Services.Online
{
  public class Objective : HasExtraData, IDoesMatch
  {
    public bool Primary { get; set; }

    public string Text { get; set; }

    public SuccessEvent SuccessEvent { get; set; }

    public Event ResetEvent { get; set; }

    public Event FailedEvent { get; set; }

    public bool DoesMatch(string filterExpression)
    {
      // SafeDoesMatch lets any of the three events be null.
      return filterExpression.IsContainedIn(Text, StringComparison.OrdinalIgnoreCase)
             || SuccessEvent.SafeDoesMatch(filterExpression)
             || ResetEvent.SafeDoesMatch(filterExpression)
             || FailedEvent.SafeDoesMatch(filterExpression)
             || this.DoesExtraDataMatch(filterExpression);
    }
  }
}
