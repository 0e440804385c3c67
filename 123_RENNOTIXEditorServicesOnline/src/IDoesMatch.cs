/*
 * Shared test of an object against a filter string.
 */
namespace RENNOTIX.Editor.Services.Online
{
  public interface IDoesMatch
  {
    bool DoesMatch(string filterExpresssion);
  }
}
