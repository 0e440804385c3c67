/*
 * Null-tolerant checks over a carrier's extra data.
 */
using System.Linq;

namespace RENNOTIX.Editor.Services.Online
{
  public static class HasExtraDataExtensions
  {
    public static bool HasExtraData(this IHasExtraData carrier)
    {
      return carrier != null && carrier.ExtraData != null && carrier.ExtraData.Any();
    }

    public static bool DoesExtraDataMatch(this IHasExtraData carrier, string filterExpression)
    {
      // Matches an exact key, or filter text inside a value's JSON text using ordinal,
      // case-sensitive Contains, unlike the other matchers.
      return carrier.HasExtraData() && (carrier.ExtraData.ContainsKey(filterExpression)
                                        || carrier.ExtraData.Values.Any(t => t.ToString().Contains(filterExpression)));
    }
  }
}
