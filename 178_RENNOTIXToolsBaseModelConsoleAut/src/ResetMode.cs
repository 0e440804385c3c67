/*
 * Chooses whether a reset restarts the whole device or only the application.
 */
namespace RENNOTIX.ToolsBase.Model.ConsoleAutomation
{
  public enum ResetMode
  {
    RESET_DEVICE,
    RESET_APPLICATION
  }
}
