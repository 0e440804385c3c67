/*
 * Hosts a G-buffer picking dock window inside the editor's panel service and forwards G-buffer
 * samples to it. The constructor subscribes to the panel service's initialization and closing
 * events, loads the view's settings, and registers a factory that supplies the dock window on
 * demand. Shutdown saves the settings under the same prefix the constructor loaded them from.
 * Settings calls and the registered factory all go through GetGBufferPickingView, which creates
 * the single view on first use, so the view already exists once construction finishes.
 */
using RENNOTIX.Editor.Services;
using RENNOTIX.Tools.ActionSystem;
using RENNOTIX.Tools.G2Utility;
using RENNOTIX.Tools.Services;
using RENNOTIX.ToolsBase.Model.PluginServices;
using System;
using DelegateAction = RENNOTIX.Tools.ActionSystem.DelegateAction;
using Action = RENNOTIX.Tools.ActionSystem.Action;

namespace RENNOTIX.Editor.GBufferPickingServices
{
    [PluginDependencyAttribute(typeof(IUserSettingsService))]
    [PluginDependencyAttribute(typeof(IPanelService))]
    [PluginServiceAttribute(Description = "GBufferPickingService", Version = "1.0.0.0")]
    public class GBufferPickingServices : IGBufferPickingService, IPlugin
    {
        GBufferPickingView gbufferPickingView;

        [PluginStartupAttribute]
        public GBufferPickingServices(IServiceManager manager)
        {
            IPanelService presenter = manager.GetServiceInstance<IPanelService>();
            presenter.InitializationFinished += new RENNOTIX.Tools.G2Utility.GenericDelegates.VoidFunc(panelService_InitializationFinished);
            presenter.Closing += new ClosingHandler(panelService_Closing);

            // Loading settings here calls GetGBufferPickingView, so the view is created before the
            // dock window is registered; the prefix must match the one in Shutdown so saved keys
            // are read back.
            LoadSettings("GBufferPickingService.", ServiceManager.Instance.GetServiceInstance<IUserSettingsService>().UserSettings);
            // This key must match the one passed to ActivateDockWindow in ShowGBufferPickingView,
            // or the menu action would not find the window.
            presenter.RegisterDockWindow((System.Func<RENNOTIX.ToolsBase.Docking.DockWindow>)GetGBufferPickingView, "DockKey_GBufferPickingView");
        }

        [PluginShutdownAttribute]
        public void Shutdown()
        {
            SaveSettings("GBufferPickingService.", ServiceManager.Instance.GetServiceInstance<IUserSettingsService>().UserSettings);
        }

        public void LoadSettings(string prefix, IUserSettings settings)
        {
            GetGBufferPickingView().LoadSettings(prefix, settings);
        }

        public void SaveSettings(string prefix, IUserSettings settings)
        {
            GetGBufferPickingView().SaveSettings(prefix, settings);
        }

        // Events

        void panelService_InitializationFinished()
        {
            // Add Menu Item
            Action action = new DelegateAction(
                    "Tools.GBufferPicking",
                    "G-Buffer Picking",
                    "Tools.Default",
                    null,
                    ShowGBufferPickingView);
        }

        /// <summary>
        /// The view is closed only if it was created; the null check avoids creating one just to
        /// close it.
        /// </summary>
        void panelService_Closing(IPanelService service)
        {
            if (gbufferPickingView != null)
            {
                gbufferPickingView.Close();
            }
        }

        void ShowGBufferPickingView(Action a)
        {
            ServiceManager.Instance.GetServiceInstance<IPanelService>().ActivateDockWindow("DockKey_GBufferPickingView");
        }

        /// <summary>
        /// Lazily creates one view and keeps it in the field, so the dock factory and the settings
        /// methods all get the same instance.
        /// </summary>
        GBufferPickingView GetGBufferPickingView()
        {
            if (gbufferPickingView == null)
            {
                gbufferPickingView = new GBufferPickingView();
            }
            return gbufferPickingView;
        }

        /// <summary>
        /// A sample that arrives while no view exists is dropped instead of forcing the view to be
        /// created.
        /// </summary>
        public void SetGBufferSample(GBufferSample sample)
        {
            if (gbufferPickingView != null)
            {
                gbufferPickingView.SetGBufferSample(sample);
            }
        }

    }
}
