/*
 * Classes a target can belong to; Unspecified is 0, so it is the default value.
 */
namespace RENNOTIX.ToolsBase.Model.ConsoleAutomation
{
  public enum TargetClass
  {
    Unspecified,
    DevKit,
    TestKit,
    CrashDump
  }
}
