/*
 * Lets callers test an IDoesMatch that may be null, which then never matches.
 */
namespace RENNOTIX.Editor.Services.Online
{
  public static class DoesMatchExtensions
  {
    public static bool SafeDoesMatch(this IDoesMatch candidate, string filterExpression)
    {
      return candidate != null && candidate.DoesMatch(filterExpression);
    }
  }
}
