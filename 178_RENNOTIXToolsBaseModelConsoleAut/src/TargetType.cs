/*
 * Target platforms; TargetManager maps only XboxOne and PS4 to manager assemblies.
 */
namespace RENNOTIX.ToolsBase.Model.ConsoleAutomation
{
  public enum TargetType
  {
    PS3,
    Xbox360,
    XboxOne,
    PS4,
    Pc,
    Player
  }
}
