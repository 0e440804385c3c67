/*
 * Builds the View main menu from three separated groups: sorted views with keyboard shortcuts,
 * sorted auxiliary dock windows, and window layout commands. Most entries activate and focus a
 * panel on the main form, or ask the panel service to activate a dock window by its key. Entries
 * for WPF-based views are added only when MainForm.WpfAvailable is true. The debug view also needs
 * the enableDeveloperMode application option.
 */
namespace RENNOTIX.Tools.Editor.ActionBindings
{
    using RENNOTIX.Tools.ActionSystem;
    using RENNOTIX.Tools.G2Utility;
    using RENNOTIX.Tools.Services;
    using RENNOTIX.ToolsBase.Model.PluginServices;
    using System.Windows.Forms;
    using System;

    public static class ViewActions
    {
        #region Methods

        public static void Initialize()
        {
            // Initialize all the view actions.
            CreateActions();
        }

        #endregion  // Methods

        #region Private methods

        /// <summary>
        /// Action for the "View" menu of the menu bar.
        /// </summary>
        private static void CreateActions()
        {
            // View menu bar item. Under it all the RENNOTIX specific views are defined.
            var viewGroup = new ActionGroup("View", "&View", "MainMenu");
            viewGroup.IsSubMenu = true;

            // This group has an empty label, so its entries appear directly in the View menu,
            // separated from the other sections and sorted.
            var viewsGroup = new ActionGroup("View.ViewsGroup", string.Empty, viewGroup);
            viewsGroup.IsSeparated = true;
            viewsGroup.IsSorted = true;
            {
                var engineViewAction = new DelegateAction("View.EngineView", "Engine View", viewsGroup,
                    null, action => MainForm.MainApplicationForm.EngineView.ActivateAndFocus());
                engineViewAction.Shortcut = (Keys.Control | Keys.Shift | Keys.E);
            }
            {
                var entitiesBrowser = new DelegateAction("View.EntitiesBrowser", "Entities Browser", viewsGroup,
                    null, action =>
                    {
                        // The dock window is activated first and then the browser's search box
                        // takes focus, so typing right after Ctrl+Shift+T goes into the search.
                        ServiceManager.Instance.GetServiceInstance<IPanelService>().ActivateDockWindow(
                            "DockKey_EntityView");
                        MainForm.MainApplicationForm.EntityTypeBrowser.FocusSearchBox();
                    });
                entitiesBrowser.Shortcut = (Keys.Control | Keys.Shift | Keys.T);
            }
            {
                var graphView = new DelegateAction("View.GraphView", "Graph View", viewsGroup,
                    null, action => MainForm.MainApplicationForm.GraphView.ActivateAndFocus());
                graphView.Shortcut = (Keys.Control | Keys.Shift | Keys.G);
            }
            {
                var resourcesBrowser = new DelegateAction("View.ResourceBrowser", "Resources Browser", viewsGroup,
                    null, action =>
                    {
                        ServiceManager.Instance.GetServiceInstance<IPanelService>().ActivateDockWindow(
                            "DockKey_ResourceView");
                        MainForm.MainApplicationForm.ResourceBrowser.FocusSearchBox();
                    });
                resourcesBrowser.Shortcut = (Keys.Control | Keys.Shift | Keys.C);
            }
            {
                var sceneView = new DelegateAction("View.SceneView", "Scene View", viewsGroup,
                    null, action => MainForm.MainApplicationForm.SceneView.ActivateAndFocus());
                sceneView.Shortcut = (Keys.Control | Keys.Shift | Keys.S);
            }
            // The WPF views exist only where WPF runs (see MainForm.CreateViews); so do their entries.
            if (MainForm.WpfAvailable)
            {
                // Refers to its parent by the id string View.ViewsGroup, which is the id given to
                // viewsGroup above. Its handler activates the browser with focus on the search
                // field.
                var assetBrowser = new DelegateAction("View.AssetBrowser", "Asset Browser", "View.ViewsGroup", null, action => MainForm.MainApplicationForm.AssetBrowser.ActivateAndFocusSearch());
                assetBrowser.Shortcut = (Keys.Control | Keys.Shift | Keys.Q);
            }
            if (MainForm.WpfAvailable)
            {
                var brickView = new DelegateAction("View.BrickView", "Brick View", viewsGroup,
                    null, action => MainForm.MainApplicationForm.BrickView.Activate());
              brickView.Shortcut = (Keys.Control | Keys.Shift | Keys.B);
            }


            if (MainForm.WpfAvailable)
            {
                // The Repository sub menu's two entries are built without a parent group and
                // attached through AddActionRange instead.
                var repositoryFramesGroup = new ActionGroup("View.RepositoryGroup", "Repository", viewsGroup);
                repositoryFramesGroup.IsSubMenu = true;

                //      Adds sub-menu items to the "Repository" item
                repositoryFramesGroup.AddActionRange(new[] {
                    new DelegateAction(
                        "View.RepositoryEntities",
                        "Repository Entities on scene",
                        false,
                        null,
                        action => MainForm.MainApplicationForm.RecordsOnSceneView.Activate()),

                    new DelegateAction(
                        "View.RepositoryContent",
                        "All Records/Templates",
                        false,
                        null,
                        action => MainForm.MainApplicationForm.RepositoryContentView.Activate()) });
            }

            if (MainForm.WpfAvailable)
            {
                var sceneIssuesView = new DelegateAction("View.SceneIssuesView", "Scene Issues View", viewsGroup,
                    null, action => MainForm.MainApplicationForm.SceneIssuesView.Activate());
                // Ctrl+Alt+Shift+S keeps Scene Issues distinct from Scene View, which uses
                // Ctrl+Shift+S.
                sceneIssuesView.Shortcut = (Keys.Control | Keys.Alt | Keys.Shift | Keys.S);
            }

            // Developer mode defaults to false when the option is absent. The debug view therefore
            // appears only when the option is set and WPF is available.
            if (G2Application.Instance.GetApplicationOptionBool("enableDeveloperMode", false) && MainForm.WpfAvailable)
            {
                var debugViewsAction = new DelegateAction("View.DebugViewWindow", "Debug View", viewsGroup,
                    null, action =>  MainForm.MainApplicationForm.DebugViewWindow.Activate());
                debugViewsAction.Shortcut = (Keys.Control | Keys.Alt | Keys.Shift | Keys.D);
            }

            // Second separated and sorted section, for auxiliary dock windows. The resource
            // analyzer entry created further down joins this group as well.
            ActionGroup auxViewsGroup = new ActionGroup("View.AuxViewsGroup", string.Empty, viewGroup);
            auxViewsGroup.IsSeparated = true;
            auxViewsGroup.IsSorted = true;
            {
                var commandSystemAction = new DelegateAction("View.CommandHistory", "Command History", auxViewsGroup,
                  null, action =>
                    {
                      ServiceManager.Instance.GetServiceInstance<IPanelService>().ActivateDockWindow(
                           "DockKey_CommandHistoryView");
                    });
                // Keys flags combine in any order, so this shortcut is Ctrl+Shift+M.
                commandSystemAction.Shortcut = (Keys.M | Keys.Shift | Keys.Control);
            }
          {
              // No shortcut is assigned to Resource References; it only activates its dock window
              // by key.
              var resourceReferencesAction = new DelegateAction("View.ResourceReferences", "Resource References", auxViewsGroup, null,
                action =>
                  {
                    ServiceManager.Instance.GetServiceInstance<IPanelService>().ActivateDockWindow(
                        "DockKey_ResourceReferencesView");
                  });
          }

            // view layout
            var layoutGroup = new ActionGroup("View.LayoutGroup", string.Empty, viewGroup);
            // The layout group is separated but, unlike the two groups above, not marked as
            // sorted.
            layoutGroup.IsSeparated = true;
          if (MainForm.WpfAvailable)
          {
              // Although it is created after layoutGroup, this entry is parented to auxViewsGroup,
              // whose sorting places it among the other auxiliary windows.
              var resourceAnalyserAction = new DelegateAction("View.ResourceAnalyzer", "Resource Analyzer", auxViewsGroup, null,
                action => MainForm.MainApplicationForm.ResourceAnalyzer.Activate());
          }
            {
                var resetLayoutAction = new DelegateAction("View.ResetWindowLayout", "Reset Window Layout", layoutGroup,
                    null, action => MainForm.MainApplicationForm.ResetWindowLayout());
            }
            {
                // Save and load both defer to the main form, which handles choosing the layout
                // file.
                var saveLayoutAction = new DelegateAction("View.SaveWindowLayoutAs", "Save Window Layout As", layoutGroup,
                    null, action => MainForm.MainApplicationForm.SaveWindowLayout());
                saveLayoutAction.UsingEllipses = true;
            }
            {
                var loadLayoutAction = new DelegateAction("View.LoadWindowLayout", "Load Window Layout", layoutGroup,
                    null, action => MainForm.MainApplicationForm.LoadWindowLayout());
                loadLayoutAction.UsingEllipses = true;
            }
        }

        #endregion  // Private methods
    }
}
