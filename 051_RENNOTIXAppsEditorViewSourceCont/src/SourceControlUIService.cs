/*
 * Adds source-control dialogs and a "Go Offline" toolbar command to the editor. The constructor
 * subscribes to two query events of the source-control service, and it waits for the panel
 * service's InitializationFinished event before creating the toolbar group, the action and the
 * condition that enables it. When the service asks about checking out or locking files, the
 * handlers build a message and a button set from the reported resource lists, ask the user, and
 * write the answer back into the event arguments as a cancel flag or a locking flag. The service
 * reference is shared by the handlers and GetSubmitLockMessage, and DisposeManagedResources
 * detaches the handlers and clears it.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Text;

using RENNOTIX.Editor.Conditions;
using RENNOTIX.Editor.Services;
using RENNOTIX.Tools.ActionSystem;
using RENNOTIX.Tools.Base;
using RENNOTIX.Tools.Editor.Model.Files;
using RENNOTIX.Tools.Editor.Workspace;
using RENNOTIX.Tools.G2Utility;
using static RENNOTIX.Tools.G2Utility.DisposableUtil;
using RENNOTIX.Tools.Services;
using RENNOTIX.Tools.UserDialog;
using RENNOTIX.ToolsBase.Model.PluginServices;

using Action = RENNOTIX.Tools.ActionSystem.Action;

namespace RENNOTIX.Apps.Editor.View.SourceControl
{
    /// <summary>
    /// Registers the class as a plugin service that depends on the panel, DOM and source-control
    /// services, which are the three services this class looks up through ServiceManager.Instance.
    /// </summary>
    [PluginService(Description = "SourceControl UI Editor Service", Version = "1.0.0.1")]
    [PluginDependency(typeof(IPanelService))]
    [PluginDependency(typeof(IDOMService))]
    [PluginDependency(typeof(ISourceControlService))]
    public class SourceControlUIService :
        ManagedStrictDisposable,
        IPlugin
    {
        /// <summary>
        /// Possible outcomes of the check-out prompt; GetSubmitLockMessage maps each button label
        /// to one of these so the handler can act on the label the user picked.
        /// </summary>
        enum CheckOutAction
        {
            CheckOutWithoutLocking,
            CheckOutAndLockIfPossible,
            CancelCheckOut,
        }

        /// <summary>
        /// Enabling condition for the Go Offline action; it stays null until the panel service
        /// reports that initialization has finished.
        /// </summary>
        DocumentCondition canGoOffline;
        /// <summary>
        /// Set in the constructor and read by both query handlers and GetSubmitLockMessage; set to
        /// null on disposal so the unsubscription in DisposeManagedResources runs at most once.
        /// </summary>
        ISourceControlService sourceControlService;

        [PluginStartup]
        public SourceControlUIService(IServiceManager doNotUse)
        {
            // The constructor ignores its parameter and resolves both services through
            // ServiceManager.Instance instead.
            IPanelService panelService = ServiceManager.Instance.GetServiceInstance<IPanelService>();
            panelService.InitializationFinished += panelService_InitializationFinished;

            sourceControlService = ServiceManager.Instance.GetServiceInstance<ISourceControlService>();
            sourceControlService.QuerySubmitLockEntityFiles += sourceControlService_QuerySubmitLockEntityFiles;
            sourceControlService.QueryCheckoutEntityFiles += sourceControlService_QueryCheckoutEntityFiles;
        }

        [PluginShutdown]
        public void Shutdown()
        {
            Dispose();
        }

        /// <summary>
        /// Detaches the two query handlers so the source-control service stops calling into this
        /// instance; the null check makes a repeated call do nothing.
        /// </summary>
        protected override void DisposeManagedResources()
        {
            if (sourceControlService != null)
            {
                sourceControlService.QuerySubmitLockEntityFiles -= sourceControlService_QuerySubmitLockEntityFiles;
                sourceControlService.QueryCheckoutEntityFiles -= sourceControlService_QueryCheckoutEntityFiles;
                sourceControlService = null;
            }
        }


        void panelService_InitializationFinished()
        {
            // A document can go offline only when it has no unsaved changes, its main file is
            // read-only and it is not of the Object document type.
            canGoOffline = new DocumentCondition("CanGoOffline",
                document =>
                {
                    EntityFile entity = document.MainFile;
                    return !document.IsUnsaved && entity.IsReadOnly && (document.DocumentType != G2DocumentType.Object);
                });
            ActionGroup sourceControlToolbar = new ActionGroup("SourceControl", "", "MainToolbar");

            DelegateAction goOfflineAction = new DelegateAction("SourceControl.GoOffline", "Go Offline", sourceControlToolbar, canGoOffline, GoOffline);
        }

        /// <summary>
        /// Asks whether unlocked checked-out scenes should be locked before submitting; when
        /// unlocked checkouts are not allowed it returns without prompting and leaves args
        /// unchanged.
        /// </summary>
        void sourceControlService_QuerySubmitLockEntityFiles(QuerySubmitLockEntityFilesEventArgs args)
        {
            if (sourceControlService.AllowUnlockedCheckouts)
            {
                string[] buttons;
                string defaultButton;
                string message = GetPrepareMessage(args.UnlockedResources, args.NotLockableByYouResources, out buttons, out defaultButton);
                DialogQuestion question = new DialogQuestion("Locking checked-out resources.", message, buttons, defaultButton);

                // The returned index is used to pick from the same buttons array passed to the
                // dialog, so it must lie within that array; any answer other than Cancel lets the
                // submit go ahead.
                int index = Dialog.Ask(question);
                if (buttons[index] == DialogQuestion.Cancel)
                {
                    args.Cancel = true;
                }
            }
        }

        /// <summary>
        /// Builds the check-out prompt from the resource lists in args and turns the chosen button
        /// into either a locking choice or a cancellation.
        /// </summary>
        void sourceControlService_QueryCheckoutEntityFiles(QueryCheckoutEntityFileEventArgs args)
        {
            string[] buttons;
            IDictionary<string, CheckOutAction> actionMapping;
            string defaultButton;
            string message = GetSubmitLockMessage(args.ReadOnlyResources, args.NotLockableByYouResources, args.ExclusiveOpenResources, args.HaveRevisionNotLatestResourceIDs, out buttons, out actionMapping, out defaultButton);
            DialogQuestion question = new DialogQuestion(args.Reason, message, buttons, defaultButton);

            int index = Dialog.Ask(question);
            // Looks up the chosen label in the mapping built together with the buttons, so every
            // label shown has an entry; the default branch is reached only if a new CheckOutAction
            // value is mapped without a matching case here.
            CheckOutAction action = actionMapping[buttons[index]];
            switch (action)
            {
                case CheckOutAction.CheckOutWithoutLocking:
                    args.LockingEnabled = false;
                    break;
                case CheckOutAction.CheckOutAndLockIfPossible:
                    args.LockingEnabled = true;
                    break;
                case CheckOutAction.CancelCheckOut:
                    args.Cancel = true;
                    break;
                default:
                    G2Debug.Fail("Unknown action {0}", action);
                    break;
            }
        }

        // Executer for the command bar button "Go Offline..."
        static void GoOffline(Action obj)
        {
            IDOMService domService = ServiceManager.Instance.GetServiceInstance<IDOMService>();
            // Does nothing when there is no current scene ID; an empty ID means the scene was
            // never saved, so going offline is refused.
            if (null != domService.CurrentSceneResourceID)
            {
                if (domService.CurrentSceneResourceID.IsEmpty)
                {
                    Dialog.ShowError("Scene has not been saved. Off-line mode cancelled.");
                    return;
                }

                string message = "After going off-line, you will not be able to save changes to the same file " +
                                "again and all include files will be merged into the scene.";

                // Converts the scene only after the user confirms the warning that includes will
                // be merged and the file can no longer be saved again.
                if (Dialog.Confirm(message))
                    domService.MakeSceneOffline();
            }
        }

        /// <summary>
        /// Runs the service's environment preparation and reports an error dialog when it returns
        /// false.
        /// </summary>
        static void OnPrepare(Action obj)
        {
            ISourceControlService sourceControlService = ServiceManager.Instance.GetServiceInstance<ISourceControlService>();
            bool isOk = sourceControlService.TryPrepareEnvironment();
            if (!isOk)
            {
                Dialog.ShowError("Sanitization failed.");
            }
        }

        /// <summary>
        /// Builds the lock prompt and returns its two buttons through the out parameters, with
        /// "&amp;Lock resources" as the default. For example, unlocked {A, B, C} and
        /// not-lockable-by-you {B} list B under "cannot be locked" and A and C under "will be
        /// locked".
        /// </summary>
        static string GetPrepareMessage(IEnumerable<ResourceID> unlockedResourceIDs, IEnumerable<LockedResource> notLockableByYouResources, out string[] buttons, out string defaultButton)
        {
            buttons = new string[] { "&Lock resources", DialogQuestion.Cancel };
            defaultButton = "&Lock resources";

            StringBuilder buf = new StringBuilder();
            buf.AppendLine("Some of the scenes you have checked out manually are not locked. ");
            buf.AppendLine();
            buf.AppendLine("If they are not locked, you may have to resolve changes in these files later. ");
            buf.AppendLine();
            buf.AppendLine("Do you want to automatically lock the scenes in question?");
            buf.AppendLine();
            if (!EnumerableUtil.IsNullOrEmpty(notLockableByYouResources))
            {
                buf.AppendLine("Note: Some scenes are already locked by others, and cannot be locked by you.");
                buf.AppendLine();
                AppendItems(buf, "Resources that cannot be locked", notLockableByYouResources);
            }

            // A null not-lockable list is treated as empty so that Except still works;
            // unlockedResourceIDs itself must not be null. Except relies on ResourceID equality
            // and also drops duplicate IDs.
            IEnumerable<ResourceID> unlockableResourceIDs = notLockableByYouResources == null ? Enumerable.Empty<ResourceID>() : notLockableByYouResources.Select(resource => resource.ResourceID);
            AppendItems(buf, "Resources that will be locked", unlockedResourceIDs.Except(unlockableResourceIDs));

            return buf.ToString();
        }


        /// <summary>
        /// Builds the check-out message, the buttons, the label-to-action mapping and the default
        /// button in one pass. Problem sections are written in a fixed order (exclusively opened,
        /// not at the latest revision, not lockable), and their IDs are gathered in
        /// problemResourceIDs so that the final list shows only the read-only resources without
        /// problems.
        /// </summary>
        string GetSubmitLockMessage(IEnumerable<ResourceID> readOnlyResourceIDs, IEnumerable<LockedResource> notLockableByYouResources, IEnumerable<LockedResource> exclusiveOpenResources, IEnumerable<ResourceID> haveRevisionNotLatestResourceIDs, out string[] buttons, out IDictionary<string, CheckOutAction> actionMapping, out string defaultButton)
        {
            // Both flags hold the same value: true when the service requires every checkout to be
            // locked.
            bool userRequiresLocking = !sourceControlService.AllowUnlockedCheckouts;
            bool cancel = !sourceControlService.AllowUnlockedCheckouts;

            bool onlyCancelPossible = false;
            List<ResourceID> problemResourceIDs = new List<ResourceID>();
            StringBuilder buf = new StringBuilder();
            if (!EnumerableUtil.IsNullOrEmpty(exclusiveOpenResources))
            {
                buf.AppendLine("ERROR: Some resources are opened exclusively by other users, and cannot be checked out. Please contact the user in question to obtain access.");
                buf.AppendLine();
                AppendItems(buf, "Resources that cannot be checked out", exclusiveOpenResources);
                problemResourceIDs.AddRange(exclusiveOpenResources.Select(resource => resource.ResourceID));
                // Resources opened exclusively by others block the whole check-out, whatever the
                // locking setting.
                onlyCancelPossible = true;
            }

            if (!EnumerableUtil.IsNullOrEmpty(haveRevisionNotLatestResourceIDs))
            {
                // When locking is required, a resource at an old revision cannot be locked, so
                // only Cancel is offered; otherwise it is checked out unlocked with a warning.
                if (cancel)
                {
                    buf.AppendLine("ERROR: There is a later version available on the server of some resources. These will not be checked out to prevent conflicts.");
                    buf.AppendLine();
                    buf.AppendLine("You can either get the latest version of the files, or enable check out without locking in Preferences.");
                    buf.AppendLine();
                    AppendItems(buf, "Resources for which there is a later version available on the server", haveRevisionNotLatestResourceIDs);
                    onlyCancelPossible = true;
                }
                else
                {
                    buf.AppendLine("WARNING: There is a later version available on the server of some resources. These will not be locked, and you will have to resolve your changes later.");
                    buf.AppendLine();
                    buf.AppendLine("You must get the latest version of the files to lock them, or lock them manually using the perforce client.");
                    buf.AppendLine();

                    AppendItems(buf, "Resources that will be checked out and NOT locked because there is a later version available on the server", haveRevisionNotLatestResourceIDs);
                }

                problemResourceIDs.AddRange(haveRevisionNotLatestResourceIDs);
            }

            if (!EnumerableUtil.IsNullOrEmpty(notLockableByYouResources))
            {
                // Resources locked by others block the check-out only when locking is required;
                // otherwise they are listed as checked out without a lock.
                if (!userRequiresLocking)
                {
                    buf.AppendLine("WARNING: Some resources cannot be locked, and must be resolved if others make changes to them while you work. ");
                    buf.AppendLine();
                    AppendItems(buf, "Resources that will be checked out and NOT locked", notLockableByYouResources);
                }
                else
                {
                    buf.AppendLine("WARNING: Some resources cannot be locked, and must be resolved if others make changes to them while you work. ");
                    buf.AppendLine();
                    AppendItems(buf, "Resources that cannot be locked", notLockableByYouResources);
                    onlyCancelPossible = true;
                }
                problemResourceIDs.AddRange(notLockableByYouResources.Select(resource => resource.ResourceID));
            }

            // If any blocking case was found, the dialog offers Cancel alone, mapped to
            // CancelCheckOut.
            if (onlyCancelPossible)
            {
                defaultButton = DialogQuestion.Cancel;
                buttons = new string[] { DialogQuestion.Cancel };
                actionMapping = new Dictionary<string, CheckOutAction>
                {
                    {DialogQuestion.Cancel, CheckOutAction.CancelCheckOut}
                };
            }
            else
            {
                if (sourceControlService.AllowUnlockedCheckouts)
                {
                    List<string> possibleButtons = new List<string>()
                    {
                        "Check &Out And Lock If Possible",
                        "Check Out &Without Locking",
                        "&Cancel Check Out"
                    };

                    actionMapping = new Dictionary<string, CheckOutAction>()
                    {
                        {"Check &Out And Lock If Possible", CheckOutAction.CheckOutAndLockIfPossible},
                        {"Check Out &Without Locking", CheckOutAction.CheckOutWithoutLocking},
                        {"&Cancel Check Out", CheckOutAction.CancelCheckOut}
                    };

                    // Drops the locking choice when no read-only resource is left to lock. For
                    // example, read-only {B} with B behind the latest revision leaves nothing, so
                    // the buttons become "Without Locking" and "Cancel" and the default becomes
                    // "Without Locking"; read-only {A, B} keeps all three buttons. The mapping
                    // keeps the unused entry, which does no harm.
                    if (EnumerableUtil.IsNullOrEmpty(readOnlyResourceIDs.Except(problemResourceIDs)))
                    {
                        possibleButtons.Remove("Check &Out And Lock If Possible");
                    }
                    
                    buttons = possibleButtons.ToArray();
                    // The default is whichever button comes first after the removal.
                    defaultButton = possibleButtons.First();
                }
                else
                {
                    // When locking is required, the single "Check &Out" button maps to
                    // CheckOutAndLockIfPossible.
                    defaultButton = "Check &Out";
                    buttons = new string[] { "Check &Out", DialogQuestion.Cancel };
                    actionMapping = new Dictionary<string, CheckOutAction>()
                    {
                        {"Check &Out", CheckOutAction.CheckOutAndLockIfPossible},
                        {DialogQuestion.Cancel, CheckOutAction.CancelCheckOut}
                    };
                }
            }

            // The closing list uses a conditional header so that, in the cancel-only case, it
            // shows what would have been checked out; it is left out entirely when no read-only
            // resource remains. readOnlyResourceIDs must not be null because Except is called on
            // it.
            AppendItems(buf, onlyCancelPossible ? "Resources that would have been checked out and locked" : "Resources that will be checked out and locked", readOnlyResourceIDs.Except(problemResourceIDs));
            
            return buf.ToString();
        }

        /// <summary>
        /// Writes a header line and then one line per item, indented by two spaces and formatted
        /// with ToString. Nothing is written when EnumerableUtil.IsNullOrEmpty reports the items as
        /// null or empty, so empty sections leave no stray headers.
        /// </summary>
        static void AppendItems<T>(StringBuilder buf, string header, IEnumerable<T> items)
        {
            if (!EnumerableUtil.IsNullOrEmpty(items))
            {
                buf.AppendLine(header + ":");
                foreach (T item in items)
                {
                    buf.Append("  ");
                    buf.AppendLine(item.ToString());
                }
            }
        }
    }
}
