/*
 * Registers a lazily created charset editor view with the panel service when the plugin starts.
 * Once the panel service raises InitializationFinished, it adds a menu action to the "View" group
 * that activates the dock window registered under the same key.
 */
using System;
using System.ComponentModel;
using System.Windows.Forms;
using RENNOTIX.Editor.EntityCommands;
using RENNOTIX.Editor.Services;
using RENNOTIX.Tools.ActionSystem;
using RENNOTIX.Tools.Editor.Model;
using RENNOTIX.Tools.Editor.Model.Files;
using RENNOTIX.Tools.EntityModel;
using RENNOTIX.Tools.G2Utility;
using RENNOTIX.Tools.Selection;
using RENNOTIX.Tools.Services;
using RENNOTIX.Tools.TypeSystem;
using RENNOTIX.ToolsBase.Docking;
using RENNOTIX.ToolsBase.Model.PluginServices;

namespace RENNOTIX.Editor.Addons.CharsetEditor
{
    /// <summary>
    /// Registers the charset editor dock window and adds a menu action to show it.
    /// </summary>
    [PluginService(Description = "Charset Editor", Version = "1.0.0.0")]
    [PluginDependency(typeof(IPanelService))]
    public class CharsetEditor : IPlugin
    {
        /// <summary>
        /// Initializes the <see cref="CharsetEditor"/>.
        /// </summary>
        /// <param name="manager">The <see cref="IServiceManager"/>, which owns the <see cref="CharsetEditor"/>.</param>
        [PluginStartup]
        public CharsetEditor(IServiceManager manager)
        {
            var panelService = manager.GetServiceInstance<IPanelService>();
            // The handler is attached before the window is registered. Menu action creation waits
            // until this event fires.
            panelService.InitializationFinished += PanelServiceInitializationFinished;
            // GetView is passed as a factory, not as a view instance. The key string must match
            // the one used in ShowView, or activation will not find this window.
            panelService.RegisterDockWindow(GetView, "DockKey_CharsetEditor");
        }

        private void PanelServiceInitializationFinished()
        {
            var action = Singleton<ActionManager>.Instance.GetGroup("View");
            // The new action's reference is not kept. Its id, label, parent group and the ShowView
            // callback all go to the constructor.
            new DelegateAction("View.CharsetEditor", "Charset editor", action, null,ShowView);
        }



        private void ShowView(RENNOTIX.Tools.ActionSystem.Action action)
        {
            // Looks up the panel service through the global ServiceManager rather than the manager
            // given to the constructor, then activates the window by its key.
            ServiceManager.Instance.GetServiceInstance<IPanelService>().ActivateDockWindow("DockKey_CharsetEditor");
        }

        CharsetEditorView view;
        private CharsetEditorView GetView()
        {
            // Creates the view on the first request and returns the same instance afterwards, so
            // every activation shows one shared view.
            return view ?? (view = new CharsetEditorView());
        }

    }

}
