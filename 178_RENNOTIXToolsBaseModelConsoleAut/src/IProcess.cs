namespace RENNOTIX.ToolsBase.Model.ConsoleAutomation
{
  /// <summary>
  /// Handle of a process a target started.
  /// </summary>
  public interface IProcess
  {
  }
}
