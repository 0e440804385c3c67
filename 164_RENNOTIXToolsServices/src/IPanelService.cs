/*
 * Contract for a plugin that hosts the main form and the dock layout manager. It holds dock and
 * tool windows keyed by string, plus the main action group and status strip, and raises
 * InitializationFinished and Closing events.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using RENNOTIX.Tools.ActionSystem;
using RENNOTIX.Tools.G2Utility;
using RENNOTIX.ToolsBase.Docking;
using RENNOTIX.ToolsBase.Model.PluginServices;
using Xceed.DockingWindows;

namespace RENNOTIX.Tools.Services
{
  public interface IPanelService : IPlugin
  {
    DockLayoutManager DockLayoutManager { get; }
    Form MainForm { get; }
    event GenericDelegates.VoidFunc InitializationFinished;
    event ClosingHandler Closing;

    /// <summary>
    /// Takes a factory rather than a window, so the implementation decides when to create it.
    /// </summary>
    void RegisterDockWindow(Func<DockWindow> controlFactory, string dockKey);

    void RegisterToolWindow(ToolWindow toolWindow);
    void ActivateDockWindow(string dockKey);
    ToolWindow GetToolWindow(string dockKey);
    IEnumerable<DockWindowDefinition> GetDockWindows();
    IEnumerable<ToolWindow> GetToolWindows();
    void EnsureDockWindowVisible(string dockKey);

    ActionGroup MainActionGroup { get; }
    StatusStrip StatusStrip { get; }
    void SetStatusText(string statusText);

    void AllViewsCreated();
  }
}
