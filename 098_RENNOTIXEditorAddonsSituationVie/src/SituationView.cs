/*
 * Plugin setup for a "Situation View" dock panel. The constructor registers a dock window under
 * ToolWindowKey with the panel service, backed by a lazily built view. It also registers element
 * gadget customizations for two entity type names. Once the panel service signals that
 * initialization has finished, a "View.SituationView" action is created in the "View" action
 * group; invoking it activates the dock window. EntityRoleReference is a separate data holder for
 * a source name, a target name and an entity.
 */
using System;
using System.Windows.Forms;

using RENNOTIX.ToolsBase.Model.PluginServices;
using RENNOTIX.Tools.Services;
using RENNOTIX.Tools.G2Utility;
using RENNOTIX.Editor.GraphViewCustomization;
using RENNOTIX.Tools.GraphControl;
using RENNOTIX.ToolsBase.Docking;
using RENNOTIX.Tools.ActionSystem;
using RENNOTIX.Editor.Model.RuntimeParameters;

namespace RENNOTIX.Editor.Addons.SituationView
{
    /// <summary>
    /// Holds two names alongside an entity; the constructor copies its three arguments into public
    /// fields without checks, so nulls are kept as given.
    /// </summary>
    public class EntityRoleReference
    {
        public string sourceName;
        public string targetName;
        public RENNOTIX.Tools.Editor.Model.Entity entity;

        public EntityRoleReference(string _sourceName, string _targetName, RENNOTIX.Tools.Editor.Model.Entity _entity)
        {
            sourceName = _sourceName;
            targetName = _targetName;
            entity = _entity;
        }
    }

    [PluginService(Description = "Situation View", Version = "1.0.0.0")]
    [PluginDependency(typeof(IPanelService))]
    public class SituationView : IPlugin
    {
        public static string ToolWindowKey = "DockKey_SituationViewView";
        private readonly IServiceManager serviceManager;
        private SituationViewView view;

        /// <summary>
        /// The handler is attached before the dock window is registered, and the window is supplied
        /// through the GetSituationViewView callback rather than built here.
        /// </summary>
        [PluginStartup]
        public SituationView(IServiceManager manager)
        {
            serviceManager = manager;
            IPanelService panelService = serviceManager.GetServiceInstance<IPanelService>();
            panelService.InitializationFinished += PanelServiceInitializationFinished;
            panelService.RegisterDockWindow(GetSituationViewView, ToolWindowKey);

            Singleton<ElementGadgetCustomizationFactory>.Instance.RegisterCustomization(
               "ZDramaSituationEntity",
               data => new ElementCustomization_ZDramaSituationEntity(data));

            Singleton<ElementGadgetCustomizationFactory>.Instance.RegisterCustomization(
               "ZActBehaviorEntity",
               data => new ElementCustomization_ZActBehaviorEntity(data));
        }

        /// <summary>
        /// The DelegateAction is not stored; it is built with the "View" group, a null fourth
        /// argument, and ShowView as its handler.
        /// </summary>
        private void PanelServiceInitializationFinished()
        {
            ActionGroup mGroup = Singleton<ActionManager>.Instance.GetGroup("View");
            new DelegateAction("View.SituationView", "Situation View", mGroup, null, ShowView);
        }

        private void ShowView(RENNOTIX.Tools.ActionSystem.Action a)
        {
            // Activates the window registered under ToolWindowKey in the constructor.
            ServiceManager.Instance.GetServiceInstance<IPanelService>().ActivateDockWindow(ToolWindowKey);
        }

        /// <summary>
        /// Creates the view on the first call and returns that same instance on every later call.
        /// </summary>
        private SituationViewView GetSituationViewView()
        {
            if (view == null)
                view = new SituationViewView();

            return view;
        }
    }
}
