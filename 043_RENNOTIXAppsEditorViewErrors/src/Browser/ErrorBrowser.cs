using System;
using System.Collections.Specialized;
using System.Linq;
using System.Text;
using System.Windows.Forms;
using RENNOTIX.Apps.Editor.Model.Errors;
using RENNOTIX.Base.Model.Errors;
using RENNOTIX.Editor.EntityCommands;
using RENNOTIX.Editor.Services;
using RENNOTIX.Tools.ActionSystem;
using RENNOTIX.Tools.Base;
using RENNOTIX.Tools.EntityModel;
using RENNOTIX.Tools.G2Utility;
using RENNOTIX.Tools.G2Utility.Collections;
using static RENNOTIX.Tools.G2Utility.DisposableUtil;
using static RENNOTIX.Tools.G2Utility.GenericDelegates;
using RENNOTIX.Tools.Selection;
using RENNOTIX.Tools.Services;
using RENNOTIX.Tools.Trace;
using RENNOTIX.ToolsBase.Controls;
using RENNOTIX.ToolsBase.Docking;

namespace RENNOTIX.Apps.Editor.View.Errors.Browser
{
    /// <summary>
    ///    GUI component for the browser.
    /// </summary>
    public class ErrorBrowser : ManagedStrictDisposable
    {
        /// <summary>
        /// This is the prefix under which the view's settings are loaded and saved in the user
        /// settings. Changing it orphans the settings already stored.
        /// </summary>
        private const string ViewSettingsKey = "ErrorBrowserService.View.";
        private ToolStripLabel errorCountLabel;
        private readonly CounterSet<Severity> severityCounts = new CounterSet<Severity>();
        private ObservableListBindingListAdapter<ErrorMessage, IErrorMessageCollection> observableErrorMessageList;
        private ErrorBrowserView view;
        private IPanelService panelService;
        private IUserSettingsService userSettingsService;
        private IDOMService domService;
        private IResourceActionsService resourceActionsService;

        /// <summary>
        /// Constructor.
        /// </summary>
        /// <param name="panelService">service with information about the panels</param>
        /// <param name="userSettingsService">service holding user settings</param>
        /// <param name="domService">document object model service</param>
        /// <param name="resourceActionsService">service for resource specific actions</param>
        public ErrorBrowser(IPanelService panelService, IUserSettingsService userSettingsService, IDOMService domService, IResourceActionsService resourceActionsService)
        {
            this.resourceActionsService = resourceActionsService;
            this.domService = domService;
            this.userSettingsService = userSettingsService;

            // The adapter wraps the shared ErrorManager list. Every add, remove or reset there
            // reaches ObservableErrorMessageListCollectionChanged, which keeps severityCounts in
            // step.
            observableErrorMessageList = new ObservableListBindingListAdapter<ErrorMessage, IErrorMessageCollection>(DisposableSingleton<ErrorManager>.Instance.List);
            observableErrorMessageList.CollectionChanged += ObservableErrorMessageListCollectionChanged;

            this.panelService = panelService;
            panelService.RegisterDockWindow(GetErrorView, "DockKey_ErrorView");
            panelService.Closing += OnPanelServiceClosing;
            panelService.InitializationFinished += PanelServiceInitializationFinished;

            // The label starts hidden and is shown by the collection handler only while messages
            // exist.
            errorCountLabel = new ToolStripLabel { Visible = false, IsLink = true };
            errorCountLabel.Click += ErrorCountLabelClick;
            panelService.StatusStrip.Items.Add(errorCountLabel);
        }

        /// <summary>
        /// Determines the number of errors of the provided severity.
        /// </summary>
        /// <param name="severity">the severity</param>
        /// <returns>the number of errors</returns>
        public int GetErrorCount(Severity severity)
        {
            return severityCounts.GetCount(severity);
        }

        /// <summary>
        /// Handles disposal of managed resources.
        /// </summary>
        protected override void DisposeManagedResources()
        {
            // The adapter is disposed before the label so that no change event can reach a label
            // that has been disposed.
            DisposableUtil.DisposeAndNull(ref observableErrorMessageList);
            if (errorCountLabel!=null)
            {
                // The label is taken off the status strip before it is disposed, so the strip
                // never holds a disposed item.
                panelService.StatusStrip.Items.Remove(errorCountLabel);
                DisposableUtil.DisposeAndNull(ref errorCountLabel);
            }
            panelService = null;
            userSettingsService = null;
            domService = null;
            resourceActionsService = null;
        }
        #region Intialization

        /// <summary>
        /// Create a new action object.
        /// </summary>
        private void PanelServiceInitializationFinished()
        {
            // The View menu action is created only after the panel service finishes initializing.
            // The instance is not stored, because the constructor is relied on to register it.
            new DelegateAction("View.ErrorBrowser", "Error Browser", "View.AuxViewsGroup", null, ShowErrorBrowser);
        }

        /// <summary>  
        ///    Executes the action, called by the framework.
        /// </summary>
        private void ShowErrorBrowser(RENNOTIX.Tools.ActionSystem.Action a)
        {
            panelService.ActivateDockWindow("DockKey_ErrorView");
        }
        /// <summary>
        /// Creates the view.
        /// </summary>
        /// <returns>the view</returns>
        private ErrorBrowserView GetErrorView()
        {
            // The dock window is created lazily and then reused, so the settings are loaded once,
            // on first activation. OnPanelServiceClosing saves only if this ran.
            if (view == null)
            {
                view = new ErrorBrowserView(this, domService, resourceActionsService);
                view.LoadSettings(ViewSettingsKey, userSettingsService.UserSettings);
            }
            return view;
        }

        /// <summary>
        /// Handles closing of the panel service.
        /// </summary>
        /// <param name="service">the current panel service</param>
        private void OnPanelServiceClosing(IPanelService service)
        {
            if (view != null)
            {
                view.SaveSettings(ViewSettingsKey, userSettingsService.UserSettings);
            }
        }
        #endregion
        #region Event handlers
        /// <summary>
        /// Handles click events for the status bar label.
        /// </summary>
        /// <param name="sender">the event sender</param>
        /// <param name="e">the event args</param>
        private void ErrorCountLabelClick(object sender, EventArgs e)
        {
            panelService.ActivateDockWindow("DockKey_ErrorView");
        }

        /// <summary>
        /// Handles the list collection changed event of the binding list.
        /// </summary>
        /// <param name="sender">the event sender</param>
        /// <param name="e">the event arguments</param>
        private void ObservableErrorMessageListCollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            switch (e.Action)
            {
                case NotifyCollectionChangedAction.Add:
                    AddToCounts(e.NewItems);
                    break;
                case NotifyCollectionChangedAction.Remove:
                    RemoveFromCounts(e.OldItems);
                    break;
                // A Replace counts as a removal plus an addition, so a message whose severity
                // changes moves from one bucket to the other and the total stays the same.
                case NotifyCollectionChangedAction.Replace:
                    RemoveFromCounts(e.OldItems);
                    AddToCounts(e.NewItems);
                    break;
                case NotifyCollectionChangedAction.Reset:
                    ClearCounts();
                    // A Reset carries no items, so the counts are rebuilt from the whole observed
                    // list. Clearing first keeps stale severities from adding to the new total.
                    AddToCounts(observableErrorMessageList.ToList());
                    break;
                default:
                    G2Debug.Fail("Unsupported action {0}", e.Action);
                    break;
            }

            // The label is hidden when the list is empty. Its text and image then keep their last
            // values until the next non-empty change.
            errorCountLabel.Visible = observableErrorMessageList.Count > 0;
            if (observableErrorMessageList.Count > 0)
            {
                // The lowest Severity value present is taken as the most severe one for the icon.
                // Keys.Min() throws on an empty sequence; the Count check above makes that safe
                // only if severityCounts drops a severity once its count reaches zero.
                Severity severity = severityCounts.Keys.Min();
                errorCountLabel.Image = Singleton<ErrorMessageIconMap>.Instance[severity];
                var errors = severityCounts.GetCount(Severity.Error);
                var sb = new StringBuilder();
                // Only errors and warnings are named in the text. With, say, 2 errors, 1 warning
                // and 3 of another severity, the label reads "2 errors, 1 warning". If only the
                // other severity is present, the text is empty and only the icon shows.
                if (errors > 0)
                {
                    sb.AppendFormat(errors == 1 ? "{0} error" : "{0} errors", errors);
                }
                var warnings = severityCounts.GetCount(Severity.Warning);
                if (warnings > 0)
                {
                    // The separator is added only when both parts are written, so a lone warning
                    // count has no leading comma.
                    if (errors > 0)
                    {
                        sb.Append(", ");
                    }
                    sb.AppendFormat(warnings == 1 ? "{0} warning" : "{0} warnings", warnings);
                }
                errorCountLabel.Text = sb.ToString();
            }
        }
        #endregion

        #region Severity counter methods
        /// <summary>
        /// Clears all counts.
        /// </summary>
        private void ClearCounts()
        {
            severityCounts.Clear();
        }

        /// <summary>
        /// Adds a list of errors to the count.
        /// </summary>
        /// <param name="newItems">the errors</param>
        private void AddToCounts(System.Collections.IList newItems)
        {
            // Each item is cast to ErrorMessage; any other item type throws an
            // InvalidCastException here.
            foreach (ErrorMessage error in newItems)
            {
                severityCounts.Add(error.Severity);
            }
        }

        /// <summary>
        /// Removes a list of errors from the count.
        /// </summary>
        /// <param name="oldItems">the errors</param>
        private void RemoveFromCounts(System.Collections.IList oldItems)
        {
            foreach (ErrorMessage error in oldItems)
            {
                severityCounts.Remove(error.Severity);
            }
        }
        #endregion

    }
}
