/*
 * Holds a repository id and matches when the filter is a case-insensitive part of it, or is found
 * in its extra data.
 */
using System;

namespace RENNOTIX.Editor.Services.Online
{
  public class SuccessEventValues : HasExtraData, IDoesMatch
  {
    public string RepositoryId { get; set; }

    public bool DoesMatch(string filterExpression)
    {
      return filterExpression.IsContainedIn(RepositoryId, StringComparison.OrdinalIgnoreCase) || this.DoesExtraDataMatch(filterExpression);
    }
  }
}
