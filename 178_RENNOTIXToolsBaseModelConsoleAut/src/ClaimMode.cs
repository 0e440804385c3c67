/*
 * Ways to claim a target: an attempt, or forcing other clients off.
 */
namespace RENNOTIX.ToolsBase.Model.ConsoleAutomation
{
  public enum ClaimMode
  {
    TRY,
    FORCE_DISCONNECT_CLIENTS
  }
}
