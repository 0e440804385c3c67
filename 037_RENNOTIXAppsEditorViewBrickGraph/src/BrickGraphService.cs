/*
 * Hosts a graph control inside a dockable tool window as a plugin. The constructor builds the
 * control, wraps it and registers the wrapper with the panel service; once that service reports
 * initialization finished, an action is created whose handler activates the window by its key.
 * Settings persistence and shutdown go to the stored wrapper.
 */
using System.Windows.Forms;
using RENNOTIX.Apps.Editor.View.WpfToolWindow;
using RENNOTIX.Editor.Services;
using RENNOTIX.Tools.ActionSystem;
using RENNOTIX.Tools.G2Utility;
using RENNOTIX.Tools.GraphControl;
using RENNOTIX.Tools.Selection;
using RENNOTIX.Tools.Services;
using RENNOTIX.ToolsBase.Model.PluginServices;
using MetaDB;
using Xceed.DockingWindows;

namespace RENNOTIX.Apps.Editor.View.BrickGraph
{
	[PluginDependency(typeof (IPanelService))]
	[PluginDependency(typeof (IUserSettingsService))]
	[PluginServiceAttribute(Name = "BrickGraphService", Description = "Brick Graph", Version = "1.0.0.0")]
	public class BrickGraphService : IUserCustomizable, IPlugin
	{
		[PluginStartup]
		public BrickGraphService(IServiceManager serviceManager_)
		{
			serviceManager = serviceManager_;
			var ps = serviceManager.GetServiceInstance<IPanelService>();
			// Subscribing here defers creating the action until the panel service is ready.
			ps.InitializationFinished += PanelServiceInitializationFinished;

			var gc = new GraphControl();
			var window_ = new BrickGraphWindow (gc);
			window = new WpfToolWindow.WpfToolWindow<BrickGraphWindow>(window_);
			// The inner window can receive its wrapper only once the wrapper exists, so these
			// lines keep this order.
			window_.SetupWinForms(window);
			ps.RegisterToolWindow(window);
		}
    
  [PluginShutdown]
  public void Shutdown()
  {
    window.Dispose ();
    // After this, settings calls, ShowWindow and BrickGraph find window null.
    window = null;
  }
  
    [PluginCanClose]
    public bool CanClose()
  	{
  		return true;
  	}
  	
    public void LoadSettings( string prefix, IUserSettings settings )
    {
      window.LoadSettings (prefix, settings);
    }
    
    public void SaveSettings( string prefix, IUserSettings settings )
    {
      window.SaveSettings( prefix, settings );
    }

    private void PanelServiceInitializationFinished()
    {
      // ShowWindow runs when this action fires.
      new DelegateAction( "Tools.BrickGraph", "Brick Graph", "Tools.Default", null, ShowWindow );
    }
		
    private void ShowWindow( RENNOTIX.Tools.ActionSystem.Action action )
    {
      var panelService = ServiceManager .Instance .GetServiceInstance< IPanelService >(  );
      panelService.ActivateDockWindow(window.Key);
    }

		private readonly IServiceManager serviceManager;
		private WpfToolWindow<BrickGraphWindow> window;
		
		
		public BrickGraphWindow BrickGraph { get { return (window.Control); } }
	}
}
