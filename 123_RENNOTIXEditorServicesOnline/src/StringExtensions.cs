/*
 * Substring test for the DoesMatch methods, with the filter as the receiver.
 */
using System;
using RENNOTIX.Tools.G2Utility;

namespace RENNOTIX.Editor.Services.Online
{
  internal static class StringExtensions
  {
    public static bool IsContainedIn(this string match, string candidate, StringComparison comparison = StringComparison.OrdinalIgnoreCase)
    {
      // A null candidate never matches. The comparison defaults to OrdinalIgnoreCase.
      return candidate != null && candidate.Contains(match, comparison);
    }
  }
}
