/*
 * Plugin service that hosts the brick properties panel as a dockable WPF tool window. The
 * constructor wraps a new BrickPropertiesWindow and registers it with the panel service. It then
 * waits for that service's InitializationFinished event before creating the action that activates
 * the window. User settings pass straight through to the wrapped window. Shutdown disposes and
 * clears the wrapper, so the settings methods and BrickProperties must not be called afterwards.
 */
using System;

using RENNOTIX.Editor.Services;
using RENNOTIX.Tools.ActionSystem;
using RENNOTIX.Tools.Editor.Model;
using RENNOTIX.Tools.EntityModel;
using RENNOTIX.Tools.G2Utility;
using RENNOTIX.Tools.Services;
using RENNOTIX.Tools.WPF.UIUtility;
using RENNOTIX.ToolsBase.Model.PluginServices;

using Action = RENNOTIX.Tools.ActionSystem.Action;

namespace RENNOTIX.Apps.Editor.View.BrickProperties
{
    [PluginDependency(typeof(IPanelService))]
    [PluginService(Name = "BrickPropertiesService", Description = "Brick Properties", Version = "1.0.0.0")]
    [PluginDependency(typeof(IUserSettingsService))]
    public class BrickPropertiesService : IUserCustomizable, IPlugin
    {
        #region Init/Shutdown

        [PluginStartup]
        public BrickPropertiesService(IServiceManager serviceManager_)
        {
            serviceManager = serviceManager_;

            IPanelService panels = serviceManager.GetServiceInstance<IPanelService>();
            // The handler is attached before the window is registered, so the menu action is only
            // built once the panel service reports it has finished initializing.
            panels.InitializationFinished += PanelServiceInitializationFinished;

            BrickPropertiesWindow toolWindow = new BrickPropertiesWindow();
            window = new WpfToolWindow.WpfToolWindow<BrickPropertiesWindow>(toolWindow);

            panels.RegisterToolWindow(window);
        }

        [PluginShutdown]
        public void Shutdown()
        {
            window.Dispose();
            window = null;
        }

        #endregion

        #region Public Methods

        [PluginCanClose]
        public bool CanClose()
        {
            // The service never blocks the editor from closing.
            return true;
        }

        public void LoadSettings(string prefix, IUserSettings settings)
        {
            window.LoadSettings(prefix, settings);
        }

        public void SaveSettings(string prefix, IUserSettings settings)
        {
            window.SaveSettings(prefix, settings);
        }

        #endregion

        #region Event Handlers

        private void PanelServiceInitializationFinished()
        {
            // The new action is not kept in a field; ShowWindow runs when it fires.
            new DelegateAction("Tools.BrickProperties", "Brick Properties", "Tools.Default", null, ShowWindow);
        }

        #endregion

        #region Action Methods

        void ShowWindow(Action action)
        {
            // The window is looked up by the wrapper's Key, matching the window registered in the
            // constructor.
            ServiceManager.Instance.GetServiceInstance<IPanelService>().ActivateDockWindow(window.Key);
        }

        #endregion

        #region Properties

        public BrickPropertiesWindow BrickProperties
        {
            get { return window.Control; }
        }

        #endregion

        #region Members

        WpfToolWindow.WpfToolWindow<BrickPropertiesWindow> window;
        readonly IServiceManager serviceManager;

        #endregion
    }
}
