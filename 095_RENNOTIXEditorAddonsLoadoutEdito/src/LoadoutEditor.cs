/*
 * Plugin that registers a WPF tool window with the panel service at startup. Once that service
 * finishes initializing, it builds an action that activates the window by its dock key. Settings
 * load and save are forwarded to the window, and shutdown disposes it.
 */
using RENNOTIX.Apps.Editor.View.WpfToolWindow;
using RENNOTIX.Editor.Services;
using RENNOTIX.Editor.Services.Repository;
using RENNOTIX.Tools.ActionSystem;
using RENNOTIX.Tools.Services;
using RENNOTIX.ToolsBase.Model.PluginServices;
using Xceed.DockingWindows;

namespace RENNOTIX.Editor.Addons.LoadoutEditor
{
    [PluginDependency(typeof(IRepositoryService))]
    [PluginDependency(typeof(IPanelService))]
    [PluginDependency(typeof(IUserSettingsService))]
    [PluginService(Name = "LoadoutEditor", Description = "Loadout Editor", Version = "1.0.0.0")]
    public class LoadoutEditor : IUserCustomizable, IPlugin
    {
        [PluginStartup]
        public LoadoutEditor(IServiceManager manager)
        {
            serviceManager = manager;
            IPanelService ps = serviceManager.GetServiceInstance<IPanelService>();
            ps.InitializationFinished += PanelServiceInitializationFinished;
            // Reading LoadoutEditorView creates the window here, so view is set before
            // LoadSettings, SaveSettings or Shutdown dereference it.
            ps.RegisterToolWindow(LoadoutEditorView);
        }

        [PluginShutdown]
        public void Shutdown()
        {
            view.Dispose();
            // With the reference cleared, a later read of LoadoutEditorView would build a fresh
            // window instead of returning the disposed one.
            view = null;
        }

        private void PanelServiceInitializationFinished()
        {
            // The executer wraps ShowView, so running this action brings the loadout window
            // forward.
            DelegateAction action = new DelegateAction(
                "Tools.LoadoutEditor",
                "Loadout Editor",
                "Tools.GameSpecific",
                null,
                new ActionExecuter(ShowView));
        }

        private void ShowView(RENNOTIX.Tools.ActionSystem.Action a)
        {
            ServiceManager.Instance.GetServiceInstance<IPanelService>().ActivateDockWindow("DockKey_LoadoutEditorView");
        }

        private WpfToolWindowBase LoadoutEditorView
        {
            get
            {
                // The window is built on the first read only; later reads return the same
                // instance.
                return view ?? (view = new WpfToolWindow<LoadoutEditorControl>("DockKey_LoadoutEditorView"));
            }
        }

        #region IUserCustomizable

        public void LoadSettings(string prefix, IUserSettings settings)
        {
            view.LoadSettings(prefix, settings);
        }

        public void SaveSettings(string prefix, IUserSettings settings)
        {
            view.SaveSettings(prefix, settings);
        }

        #endregion IUserCustomizable

        #region Private Fields

        private readonly IServiceManager serviceManager;
        private WpfToolWindowBase view;

        #endregion Private Fields
    }
}
