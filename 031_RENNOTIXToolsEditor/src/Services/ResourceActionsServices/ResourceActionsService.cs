/*
 * Owns the tree of resource actions: a root group "ResourceActions" built in the constructor over
 * four child groups for navigation, clipboard, edit and custom actions. SelectedResources reads
 * and writes the shared selection manager's active ResourceID selection. Selection changes are
 * relayed as SelectedResourcesChanged only when they involve ResourceID. GetDefaultAction picks an
 * action by matching its Tag against a resource's lowercase extension. The selection subscription
 * is taken in the constructor and released when Shutdown disposes the service.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using RENNOTIX.Tools.ActionSystem;
using RENNOTIX.ToolsBase.Model.PluginServices;
using RENNOTIX.Tools.Selection;
using RENNOTIX.Tools.G2Utility;
using static RENNOTIX.Tools.G2Utility.DisposableUtil;
using JetBrains.Annotations;
using Action = RENNOTIX.Tools.ActionSystem.Action;
using IResourceActionsService = RENNOTIX.Editor.Services.IResourceActionsService;

namespace RENNOTIX.Tools.Editor.Services.ResourceActionsServices
{
    [SuppressMessage("ReSharper", "RedundantExtendsListEntry")]
    [SuppressMessage("Usage", "CA2213:Disposable fields should be disposed", Justification = "Singletons live for the entire lifetime of the application.")]
    [PluginService(Description = "Resource Actions Service")]
    internal sealed class ResourceActionsService : ManagedStrictDisposable, IResourceActionsService, IPlugin
    {
        public event System.Action SelectedResourcesChanged;

        [PluginStartup]
        [SuppressMessage("Reliability", "CA2000:Dispose objects before losing scope", Justification = "Expected behaviour")]
        public ResourceActionsService([NotNull] IServiceManager doNotUse)
        {
            // Field initializers run before the constructor body, so the four child groups already
            // exist when the root is built.
            resourceActions = new ActionGroup("ResourceActions",
                new[] { navigationResourceActions, clipboardResourceActions, editResourceActions, customResourceActionGroups }
            );

            SelectionManager.Instance.ActiveSelectionChanged += SelectionManager_Instance_ActiveSelectionChanged;
        }

        [PluginShutdown, UsedImplicitly]
        public void Shutdown()
        {
            // Disposing runs DisposeManagedResources, which drops the selection subscription.
            Dispose();
        }

        public IEnumerable<ResourceID> SelectedResources
        {
            get { return SelectionManager.Instance.GetActiveSelection<ResourceID>(); }
            set { SelectionManager.Instance.SetActiveSelection(value); }
        }

        public Action GetDefaultAction(ResourceID id)
        {
            // Tags are compared ordinally against the lowered extension, so only lowercase tags
            // can match; "PNG" becomes "png" and matches tag "png" but never "PNG".
            string extension = id.Extension.ToLowerInvariant();
            // The first match in ActionsRecursive order wins; null means no action claims this
            // extension.
            foreach (Action action in resourceActions.ActionsRecursive)
            {
                // A Tag may be one extension string or a sequence of them; any other Tag type is
                // skipped.
                if (action.Tag is string && (string) action.Tag == extension)
                    return action;

                if (action.Tag is IEnumerable<string> && ((IEnumerable<string>) action.Tag).Contains(extension))
                    return action;
            }
            return null;
        }

        public ActionGroup ClipboardResourceActions
        {
            get { return clipboardResourceActions; }
        }

        public ActionGroup NavigationResourceActions
        {
            get { return navigationResourceActions; }
        }

        public ActionGroup EditResourceActions
        {
            get { return editResourceActions; }
        }

        public ActionGroup CustomResourceActionGroups
        {
            get { return customResourceActionGroups; }
        }

        public ActionGroup ResourceActions
        {
            get { return resourceActions; }
        }

        protected override void DisposeManagedResources()
        {
            SelectionManager.Instance.ActiveSelectionChanged -= SelectionManager_Instance_ActiveSelectionChanged;
        }

        private void SelectionManager_Instance_ActiveSelectionChanged(IEnumerable<Type> changedSelectionTypes)
        {
            // Changes to other selection types are ignored, so subscribers only hear about
            // resource selection.
            if (!changedSelectionTypes.Contains(typeof(ResourceID)))
                return;

            // Copying to a local keeps a handler that unsubscribes between the check and the call
            // from causing a null invocation.
            System.Action seletedResoucesChanged = SelectedResourcesChanged;
            if (seletedResoucesChanged != null)
                seletedResoucesChanged();
        }

        private readonly ActionGroup resourceActions;
        private readonly ActionGroup clipboardResourceActions = new ActionGroup("ResourceActions.ClipboardGroup") { IsSeparated = true, IsSorted = true };
        private readonly ActionGroup navigationResourceActions = new ActionGroup("ResourceActions.NavigationGroup") { IsSeparated = true, IsSorted = true };
        private readonly ActionGroup editResourceActions = new ActionGroup("ResourceActions.EditGroup") { IsSeparated = true, IsSorted = true };
        /// <summary>
        /// The custom group is the only one with IsSorted false.
        /// </summary>
        private readonly ActionGroup customResourceActionGroups = new ActionGroup("ResourceActions.OtherGroup") { IsSeparated = true, IsSorted = false };
    }
}
