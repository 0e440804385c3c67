using System;

namespace RENNOTIX.ToolsBase.Docking
{
  /// <summary>
  /// A dock window registered under a dock key, with the factory that creates it when it is first shown.
  /// </summary>
  public sealed class DockWindowDefinition
  {
    public DockWindowDefinition(string dockKey, Func<DockWindow> controlFactory)
    {
      DockKey = dockKey;
      ControlFactory = controlFactory;
    }

    public string DockKey { get; private set; }

    public Func<DockWindow> ControlFactory { get; private set; }
  }
}
