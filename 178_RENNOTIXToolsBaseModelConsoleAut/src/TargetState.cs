/*
 * States a target reports through ITarget.TargetStateChanged events.
 */
namespace RENNOTIX.ToolsBase.Model.ConsoleAutomation
{
  public enum TargetState
  {
    Rebooting,
    Crashed,
    Ready
  }
}
