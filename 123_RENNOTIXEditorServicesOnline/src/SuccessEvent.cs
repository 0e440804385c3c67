/*
 * A success event searched by name, by its values when present, and by its own extra data.
 */
using System;

namespace RENNOTIX.Editor.Services.Online
{
  public class SuccessEvent : HasExtraData, IDoesMatch
  {
    public string EventName { get; set; }

    public SuccessEventValues EventValues { get; set; }

    public bool DoesMatch(string filterExpression)
    {
      return filterExpression.IsContainedIn(EventName, StringComparison.OrdinalIgnoreCase)
             || EventValues.SafeDoesMatch(filterExpression)
             || this.DoesExtraDataMatch(filterExpression);
    }
  }
}
