/*
 * Provides the editor's scene search plugin: it registers a lazily created search dock window with
 * the panel service and runs quick searches over the current scene on request. The constructor
 * registers the window factory, hooks panel start-up and shutdown, and creates the toolbar that
 * calls back into this service. A quick search runs under a progress log and a temporary document
 * store. Any errors are shown in a dialog, and the hits are converted into entity list items. The
 * items are pushed to the entity list window chosen in user settings.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Windows.Forms;
using RENNOTIX.Base.Model.Errors;
using RENNOTIX.Base.Model.Progress;
using RENNOTIX.Editor.EntityListModel;
using RENNOTIX.Editor.EntityListWindows;
using RENNOTIX.Editor.Services;
using RENNOTIX.Tools.ActionSystem;
using RENNOTIX.Tools.G2Utility;
using RENNOTIX.Tools.Resource;
using RENNOTIX.Tools.SceneSearchEngine;
using RENNOTIX.Tools.Services;
using RENNOTIX.Tools.UserDialog;
using RENNOTIX.ToolsBase.Model.PluginServices;
using RENNOTIX.Base.Model.EntityDataAccess;
using System.ComponentModel;


namespace RENNOTIX.Editor.SceneSearchService
{
    [PluginDependency(typeof(IPanelService))]
    [PluginDependency(typeof(IDOMService))]
    [PluginDependency(typeof(IUserSettingsService))]
    [PluginDependency(typeof(IEditorSettingsService))]
    [PluginService(Description = "Scene search service", Version = "1.0.0.1")]
    public sealed class SceneSearchService : ISceneSearchService, IPlugin
    {
        private readonly IPanelService panelService;
        private readonly IDOMService domService;
        private SceneSearchWindow view;

        /// <summary>
        /// The service manager parameter is not used; both services are fetched from the singleton
        /// instead.
        /// </summary>
        [PluginStartup]
        public SceneSearchService(IServiceManager doNotUse)
        {
            this.panelService = ServiceManager.Instance.GetServiceInstance<IPanelService>();
            // The window is not built here; the panel service calls GetSearchWindow when it needs
            // it under this key.
            this.panelService.RegisterDockWindow(this.GetSearchWindow, "DOCKKEY_SCENE_SEARCH_WINDOW");
            this.panelService.InitializationFinished += this.PanelServiceInitializationFinished;
            this.panelService.Closing += this.PanelServiceClosing;

            this.domService = ServiceManager.Instance.GetServiceInstance<IDOMService>();

            // note: initializer will hook itself to editorService via it's constructor
            new SceneSearchToolbar(this);
        }

        [PluginCanClose]
        public bool CanClose()
        {
            return true;
        }

        [PluginShutdown]
        public void Shutdown()
        {
            // nothing to do
        }

        /// <summary>
        /// Brings the docked window to the front by its key, then gives keyboard focus to the
        /// cached view.
        /// </summary>
        public void ActivateSearchWindow()
        {
            ServiceManager.Instance.GetServiceInstance<IPanelService>().ActivateDockWindow("DOCKKEY_SCENE_SEARCH_WINDOW");
            view.Focus();
        }

        public void SearchAnyWhereInCurrentScene(string searchExpression)
        {
            // An empty location list is passed, with a simple expression-based search logic over
            // the current document.
            SceneSearchOperation operation = new SceneSearchOperation
            {
                Name = "Quick search",
                CurrentDocument = this.domService.CurrentDocument,
                Locations = new string[0],
                SearchLogic = new SimpleEntitySearchLogic(searchExpression)
            };

            EntitySearchResult result;
            // The log window, progress scope and document store are disposed as soon as the search
            // returns, before any results are shown.
            using (ProgressLogWindow.ShowIfHidden(this.panelService.MainForm))
            using (Progress.Start("Quick scene search", 0, 1))
            using (DocumentStore documentStore = new DocumentStore())
            {
                result = SceneSearcher.Search(operation, documentStore, false);
            }

            // Errors do not stop the results from being listed; they are only reported in an
            // OK-only dialog, one per line.
            if (!result.Errors.IsEmpty())
            {
                Dialog.Ask(new DialogQuestion("Search completed with errors",
                    string.Format("Errors occured during the search operation:\n{0}",
                        StringUtil.Join("\n", result.Errors.Select(error => error.ToString(default(FormatFlags))))),
                    new[] { DialogQuestion.OK },
                    DialogQuestion.OK));
            }

            int targetWindow = GetTargetWindowIndex();
            Singleton<EntityListManager>.Instance.SetList(targetWindow, ConvertSearchResultToEntityListItems(result));
            Singleton<EntityListWindowManager>.Instance.ActivateWindow(targetWindow);
        }

        /// <summary>
        /// Each hit maps to one entity list item, with its extracted field values turned into the
        /// item's comment text.
        /// </summary>
        internal static IEnumerable<EntityListItem> ConvertSearchResultToEntityListItems(EntitySearchResult searchResult)
        {
            return searchResult.Items
                .Select(item =>
                    new EntityListItem(item.EntityID,
                        item.EntityPath,
                        item.TypeResourceID,
                        item.SceneResourceID,
                        item.StoredInResourceID,
                        ConvertExtractedValuesToComments(item.ExtractedValues),
                        item.Errors,
                        null));
        }


        /// <summary>
        /// Builds one line per field, and every line ends with a newline. For a field Health = 100
        /// and a field Tag with no value, it gives "Health = 100" and "Tag found". An empty list
        /// gives an empty string.
        /// </summary>
        private static string ConvertExtractedValuesToComments(IEnumerable<FieldInfo> infoList)
        {
            StringBuilder sb = new StringBuilder();


            foreach (FieldInfo fieldInfo in infoList)
            {
                if (fieldInfo.Value == null)
                {
                    sb.AppendFormat("{0} found", fieldInfo.FieldName);
                }
                else
                {
                    // A type converter gives culture-invariant text such as "1.5"; without one,
                    // plain ToString is used.
                    TypeConverter converter = TypeConverters.GetTypeConverter(fieldInfo.Value);
                    string valueText = converter != null
                                           ? converter.ConvertToInvariantString(fieldInfo.Value)
                                           : fieldInfo.Value.ToString();
                    sb.AppendFormat("{0} = {1}", fieldInfo.FieldName, valueText);
                }
                sb.AppendLine();
            }

            return sb.ToString();
        }

        private SceneSearchWindow GetSearchWindow()
        {
            // The window is created and its settings are loaded only once; later calls reuse the
            // same instance.
            if (this.view == null)
            {
                this.view = new SceneSearchWindow();
                this.view.LoadSettings();
            }
            return this.view;
        }

        private void PanelServiceInitializationFinished()
        {
            // Defines the "Scene Search Window" action in the auxiliary views group, with the find
            // icon and no shortcut, so that invoking it opens the search window.
            DelegateAction action = new DelegateAction(
                "SceneSearch.ActivateSearchWindow",
                "Scene Search Window",
                "View.AuxViewsGroup",
                null,
                this.HandleActivateSearchWindow)
                                        {
                                            Image = Properties.Resources.FindIcon,
                                            Shortcut = Keys.None
                                        };
        }

        private void PanelServiceClosing(IPanelService service)
        {
            // Settings are saved only if the window was ever created.
            if (this.view != null)
            {
                this.view.SaveSettings();
            }
        }

        private void HandleActivateSearchWindow(RENNOTIX.Tools.ActionSystem.Action a)
        {
            this.ActivateSearchWindow();
        }

        private static int GetTargetWindowIndex()
        {
            IUserSettingsService userSettings = ServiceManager.Instance.GetServiceInstance<IUserSettingsService>();
            int index;
            // Falls back to list window 0 when the user has no target window setting.
            bool found = userSettings.UserSettings.TryGetSetting("SceneSearchWindow.TargetWindow", out index);
            if (!found)
            {
                return 0;
            }
            return index;
        }
    }
}
