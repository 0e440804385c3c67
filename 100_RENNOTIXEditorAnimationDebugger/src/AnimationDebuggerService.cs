/*
 * Registers the animation debugger as an editor plugin. On startup it keeps the service manager,
 * builds one model and waits for the panel service to finish initializing. It then creates an
 * action whose executer opens the debugger window. That window is reused while it is alive and
 * rebuilt after it is disposed, and every window receives the same model.
 */
using System;
using System.Windows.Forms;

using RENNOTIX.Editor.AnimationDebugger.Model;
using RENNOTIX.Editor.AnimationDebugger.View;
using RENNOTIX.Tools.ActionSystem;
using RENNOTIX.Tools.G2Utility;
using RENNOTIX.Tools.Services;
using RENNOTIX.ToolsBase.Model.PluginServices;

namespace RENNOTIX.Editor.AnimationDebugger
{
  [PluginService(Description = "Animation Debugger Service", Version = "1.0.0.0")]
  [PluginDependency(typeof(IPanelService))]
  [PluginDependency(typeof(global::RENNOTIX.Editor.Services.IEngineService))]
  [PluginDependency(typeof(global::RENNOTIX.Editor.Services.IDOMService))]
  public class AnimationDebuggerService : IPlugin
  {
    /// <summary>
    /// The manager is handed to the model and to every window, and is used here to look up the
    /// panel service.
    /// </summary>
    private IServiceManager m_manager;
    private AnimationDebuggerMainWindow _animationDebuggerMainWindow;
    private AnimationDebuggerModel m_model;

    [PluginStartup]
    public AnimationDebuggerService(IServiceManager inManager)
    {
      m_manager = inManager;
      // The model is created once per service, so the state it holds outlives any single debugger
      // window.
      m_model = new AnimationDebuggerModel(m_manager);

      IPanelService panelService = m_manager.GetServiceInstance<IPanelService>();
      // Action creation waits for this event; the constructor itself only attaches the handler.
      panelService.InitializationFinished += new GenericDelegates.VoidFunc(panelService_InitializationFinished);
    }

    private void panelService_InitializationFinished()
    {
      DelegateAction animationDebuggerAction = new DelegateAction("Tools.AnimationDebugger",
                                                                  "Animation Debugger",
                                                                  "Tools.Default",
                                                                  null,
                                                                  new ActionExecuter(ShowAnimationDebugger));

      animationDebuggerAction.Description = "Monitor and record the state of an animation graph";
    }

    private void ShowAnimationDebugger(RENNOTIX.Tools.ActionSystem.Action action)
    {
      // A form shown modelessly is disposed when it is closed, so IsDisposed catches a closed
      // window and a fresh one is built. A window that is still open is only brought to the front.
      if (_animationDebuggerMainWindow == null || _animationDebuggerMainWindow.IsDisposed)
      {
        _animationDebuggerMainWindow = new AnimationDebuggerMainWindow(m_manager, m_model);
        // The process main window is passed as owner, so the debugger window is shown as an owned
        // window of the editor. Mono reports no main window handle (zero); the window then has no
        // owner.
        IntPtr mainWindowHandle = System.Diagnostics.Process.GetCurrentProcess().MainWindowHandle;
        _animationDebuggerMainWindow.Show(mainWindowHandle == IntPtr.Zero ? null : new Win32Window(mainWindowHandle));
      }
      else
      {
        _animationDebuggerMainWindow.Activate();
      }
    }

    /// <summary>
    /// This minimal IWin32Window wrapper lets a raw process window handle serve as the owner
    /// argument of Form.Show.
    /// </summary>
    private class Win32Window : IWin32Window
    {
      private IntPtr _hwnd;
      public Win32Window(IntPtr handle)
      {
        _hwnd = handle;
      }
      public IntPtr Handle { get { return _hwnd; } }
    }
  }
}
