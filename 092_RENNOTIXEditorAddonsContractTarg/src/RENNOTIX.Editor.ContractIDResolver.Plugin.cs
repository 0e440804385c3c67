/*
 * Adds a contract target ID resolver panel to the editor's docking system. At startup the
 * constructor registers a dock window factory under a key and waits for the panel service to
 * finish initializing. It then builds an action whose callback activates that window by the same
 * key. The view is created once and reused.
 */
using System;
using System.Windows.Forms;
using RENNOTIX.Editor.Services;
using RENNOTIX.Editor.Services.Repository;
using RENNOTIX.Tools.ActionSystem;
using RENNOTIX.ToolsBase.Docking;
using RENNOTIX.Tools.Services;
using RENNOTIX.ToolsBase.Model.PluginServices;
using RENNOTIX.Tools.EntityModel;
using RENNOTIX.Tools.Selection;
using static RENNOTIX.Tools.G2Utility.GenericDelegates;


namespace RENNOTIX.Editor.Addons.ContractTargetIDResolver
{
    [PluginDependency(typeof(IPanelService))]
    [PluginDependency(typeof(IDOMService))]
    [PluginDependency(typeof(IRepositoryService))]
    [PluginServiceAttribute(Description = "ContractIDResolver", Version = "1.0.0.0")]
    public class ContractTargetIDResolver : IPlugin
    {
        ContractTargetIDResolverView view;

        [PluginStartup]
        public ContractTargetIDResolver(IServiceManager manager)
        {
            var panelService = manager.GetServiceInstance<IPanelService>();
            panelService.InitializationFinished += PanelServiceInitializationFinished;

            // This key string must match the one in ShowView, or activation will not find this
            // window.
            panelService.RegisterDockWindow(GetContractIDResolverView, "DockKey_ContractTargetIDResolverView");
        }

        private void PanelServiceInitializationFinished()
        {
            var action = new DelegateAction("Tools.ContractTargetIDResolver", "Contract Target ID Resolver", "Tools.GameSpecific", null, ShowView);         
        }

        /// <summary>
        /// This method is static, so it reaches the panel service through the global ServiceManager
        /// instance rather than the constructor's manager.
        /// </summary>
        static void ShowView(Tools.ActionSystem.Action a)
        {
            ServiceManager.Instance.GetServiceInstance<IPanelService>().ActivateDockWindow("DockKey_ContractTargetIDResolverView");
        }

        ContractTargetIDResolverView GetContractIDResolverView()
        {
            // The view is created on the first call, and later calls return the same instance.
            return view ?? (view = new ContractTargetIDResolverView());
        }
    }
}
