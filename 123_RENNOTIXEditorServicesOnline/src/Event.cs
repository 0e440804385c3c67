/*
 * A named event whose DoesMatch checks EventName case-insensitively, then its own extra data.
 * EventValues is not searched.
 */
using System;

namespace RENNOTIX.Editor.Services.Online
{
  public class Event : HasExtraData, IDoesMatch
  {
    public string EventName { get; set; }

    public HasExtraData EventValues { get; set; }

    public bool DoesMatch(string filterExpression)
    {
      return filterExpression.IsContainedIn(EventName, StringComparison.OrdinalIgnoreCase) || this.DoesExtraDataMatch(filterExpression);
    }
  }
}
