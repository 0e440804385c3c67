/*
 * Builds the asset browser's tree context menu, a "Tree View" submenu with expand and collapse of
 * the selection, refresh and collapse-all, each forwarding to the AssetBrowserView. It also
 * registers a "Select in Asset Browser" action with the shared resource-actions service's
 * navigation actions. That action's enabled state comes from resourceSelected, updated on each
 * service selection change. Dispose must run to detach the condition and event handler and to
 * remove the action from the service.
 */
using System;
using System.Linq;
using RENNOTIX.Apps.Editor.View.AssetBrowser.Controls;
using RENNOTIX.Editor.Services;
using RENNOTIX.Tools.ActionSystem;
using RENNOTIX.Tools.G2Utility;
using Action = RENNOTIX.Tools.ActionSystem.Action;

namespace RENNOTIX.Apps.Editor.View.AssetBrowser.Actions
{
    public class TreeActions : ActionGroup, IDisposable
    {
        readonly AssetBrowserView treeView;
        readonly AssetBrowserSelectionCondition treeSelectionNotEmpty;
        readonly IResourceActionsService resourceActionsService;
        readonly DelegateAction selectInBrowserAction;

        #region Properties

        /// <summary>
        /// Exposes the "Tree View" submenu; the setter only swaps the stored reference.
        /// </summary>
        public ActionGroup TreeGroup
        {
            get { return treeGroup; }
            set { treeGroup = value; }
        }

        #endregion

        /// <summary>
        /// The group is named qualifiedName + ".TreeContextMenuGroup", and the submenu name is
        /// derived from that.
        /// </summary>
        internal TreeActions(string qualifiedName, AssetBrowserView treeView, IResourceActionsService resourceActionsService)
            : base(qualifiedName + ".TreeContextMenuGroup")
        {
            this.treeView = treeView;
            this.resourceActionsService = resourceActionsService;

            // True while the tree view has at least one selected resource; gates only the expand
            // and collapse of the selection.
            treeSelectionNotEmpty = new AssetBrowserSelectionCondition(treeView,
                chooser => !chooser.SelectedResources.IsNullOrEmpty());

            CreateTreeActions(base.QualifiedName + ".Tree");

            // resourceSelected is a field initializer, so it already exists when this constructor
            // body runs. HideWhenDisabled makes the entry disappear rather than grey out.
            selectInBrowserAction = new DelegateAction(QualifiedName + ".SelectInAssetBrowser",
                "Select in Asset Browser", resourceSelected, OnSelectInAssetBrowser)
            {
                HideWhenDisabled = true
            };

            // It is essential that we add our action after the actions from VisualTree, for situations 
            // where both of them are open. (Since VisualTree is initialized when the model is locked
            // and we are initialized when the model is unlocked)
            resourceActionsService.NavigationResourceActions.AddAction(selectInBrowserAction, true);
            resourceActionsService.SelectedResourcesChanged += resourceActionsService_SelectedResourcesChanged;
        }

        public void Dispose()
        {
            // Detaches the condition and handler and withdraws the navigation action so the shared
            // service keeps no reference to this object.
            treeSelectionNotEmpty.Dispose();
            resourceActionsService.SelectedResourcesChanged -= resourceActionsService_SelectedResourcesChanged;
            resourceActionsService.NavigationResourceActions.RemoveAction(selectInBrowserAction);
        }

        /// <summary>
        /// Empty resource IDs do not count; a selection holding only empty IDs sets the condition
        /// to false.
        /// </summary>
        void resourceActionsService_SelectedResourcesChanged()
        {
            var any = resourceActionsService.SelectedResources.Where(res => !res.IsEmpty);
            resourceSelected.Value = any.Any();
        }

        readonly SimpleCondition resourceSelected = new SimpleCondition(null);

        ActionGroup treeGroup;
        void CreateTreeActions(string treeActionGroupName)
        {
            treeGroup = new ActionGroup(treeActionGroupName, "Tree View", this);
            treeGroup.IsSubMenu = true;

            // A separated section holding the actions that depend on the tree selection.
            var selectedGroup = new ActionGroup(treeActionGroupName + "SelectedGroup", "", treeGroup) {IsSeparated = true};
            new DelegateAction(treeActionGroupName + ".ExpandSelected", "Expand Selected", selectedGroup,
                treeSelectionNotEmpty, ExpandSelected);
            new DelegateAction(treeActionGroupName + ".CollapseSelected", "Collapse Selected", selectedGroup,
                treeSelectionNotEmpty, CollapseSelected);

            var globalGroup = new ActionGroup(treeActionGroupName + ".AllGroup", "", treeGroup) {IsSeparated = true};
            // Refresh and Collapse All get no condition, unlike the selection-dependent actions.
            new DelegateAction(treeActionGroupName + ".Refresh", "Refresh", globalGroup,
                null, Refresh);
            new DelegateAction(treeActionGroupName + ".CollapseAll", "Collapse All", globalGroup,
                null, CollapseAll);
        }



        /// <summary>
        /// Each handler ignores the action argument and forwards to the matching AssetBrowserView
        /// method.
        /// </summary>
        void ExpandSelected(Action a)
        {
            treeView.ExpandSelected();
        }

        void CollapseSelected(Action a)
        {
            treeView.CollapseSelected();
        }

        void Refresh(Action a)
        {
            treeView.Refresh();
        }

        void CollapseAll(Action a)
        {
            treeView.CollapseAll();
        }

        void OnSelectInAssetBrowser(Action a)
        {
            treeView.OnSelectInAssetBrowser();
        }
    }
}
