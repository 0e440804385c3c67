/*
 * Builds and holds, as static state, the actions for the entity tree's context menu. Initialize
 * must run first: it stores the tree, creates the selection conditions, then builds the actions
 * that use them. Favorites actions are enabled or disabled by conditions on the tree's current
 * node. One "Add in:" entry exists per favorites group; entries for existing groups are made at
 * setup and kept in step through FavoritesManager group events. The filter submenu holds three
 * entries tagged with an EntityFilterEnum; picking one records it, refreshes the check marks,
 * applies the matching EntityTypeTreeModel filter and reloads Model if one is set.
 */
using System.Drawing;
using System.Windows.Forms;

using RENNOTIX.Editor.Controls;

using RENNOTIX.Tools.Editor.Properties;
using RENNOTIX.Tools.Editor.Model;
using RENNOTIX.Tools.Editor.Favorites;
using RENNOTIX.Apps.Editor.Favorites;

using RENNOTIX.Tools.G2Utility;
using RENNOTIX.Tools.ActionSystem;
using RENNOTIX.Tools.EntityModel;
using RENNOTIX.Tools.Connection;

using Aga.Controls.Tree;

namespace RENNOTIX.Tools.Editor.Views.Entities
{
    public static class EntityViewActions
    {
        /// <summary>
        /// Each filter action stores one of these values in its Tag, and the code casts it back
        /// when the action runs or the check marks are refreshed.
        /// </summary>
        public enum EntityFilterEnum { ProjectFilter, PersonalFilter, NoFilter }

        private static TreeViewAdv treeView;
        private static ActionGroup actions;
        private static ActionGroup contextActions;
        private static ActionGroup addGroup;

        /// <summary>
        /// Starts at ProjectFilter, so that entry is the one checked when CreateActions first calls
        /// CheckEntityFilter.
        /// </summary>
        private static EntityFilterEnum activeFilter = EntityFilterEnum.ProjectFilter;

        private static ActionGroup entityFilterGroup;

        private static TreeViewSelectionCondition treeSingleSelection;
        /// <summary>
        /// True only when the tree's current node carries an EntityTypeNode whose ID
        /// FavoritesManager reports as a favorite.
        /// </summary>
        private static TreeViewSelectionCondition treeSelectionIsFavorite;

        /// <summary>
        /// The order matters: the conditions read the stored tree, and the actions are built with
        /// those conditions. Subscribing last means addGroup already exists when a group event
        /// arrives.
        /// </summary>
        public static void Initialize(TreeViewAdv treeView)
        {
            EntityViewActions.treeView = treeView;
            CreateConditions();
            CreateActions();

            FavoritesManager.Instance.FavoriteGroupAdded +=
                FavoriteGroupAdded;
            FavoritesManager.Instance.FavoriteGroupRemoved +=
                FavoriteGroupRemoved;
        }

        public static ActionGroup Actions
        {
            get { return actions; }
        }

        static void FavoriteGroupRemoved(string group)
        {
            // The ID must be built exactly as in FavoriteGroupAdded and CreateActions, e.g. group
            // "Props" gives "EntityViewActions.AddToFavorites.Props_".
            addGroup.RemoveAction(ActionManager.Instance.FindAction(
                "EntityViewActions.AddToFavorites." + group + "_"), true);
        }

        static void FavoriteGroupAdded(string group)
        {
            // The new action is not kept in a variable; FavoriteGroupRemoved finds it again by
            // this ID. It is enabled only for a single selected node that is not already a
            // favorite.
            new DelegateAction(
                "EntityViewActions.AddToFavorites." + group + "_",
                "Add in: " + group,
                addGroup,
                CompoundCondition.AND(
                    CompoundCondition.NOT(treeSelectionIsFavorite),
                    treeSingleSelection),
                delegate(Action act)
                {
                    AddToFavorites(group);
                });
        }

        public static ActionGroup ContextActions
        {
            get { return contextActions; }
        }

        public static void CreateConditions()
        {
            treeSingleSelection = new TreeViewSelectionCondition(treeView,
                delegate(TreeViewAdv tva)
                    {
                        // Counts the selected nodes only; it does not check what kind of node is
                        // selected.
                        return tva.SelectedNodes.Count == 1;
                    });

            treeSelectionIsFavorite = new TreeViewSelectionCondition(treeView,
                delegate(TreeViewAdv tva)
                    {
                        // Reads the stored treeView's CurrentNode rather than the tva argument.
                        if (treeView.CurrentNode == null)
                        {
                            return false;
                        }

                        EntityTypeNode entType =
                            treeView.CurrentNode.Tag as EntityTypeNode;
                        if (entType == null)
                        {
                            return false;
                        }

                        return FavoritesManager.Instance.IsFavorite(entType.ID);
                    });
        }

        public static void CreateActions()
        {
            // contextActions takes actions as its parent argument, and addGroup and the other menu
            // entries later chain onto contextActions.
            actions = new ActionGroup("EntityViewActions");

            contextActions = new ActionGroup("EntityViewActions.ContextMenu",
                "", actions);

            TreeActions treeActions = new TreeActions(
                "EntityViewActions.Tree", "Tree View", treeView);
            treeActions.IsSubMenu = true;
            contextActions.AddAction(treeActions);

            // The filter group has no ID and sits inside the Tree View submenu; each entry uses
            // Condition.True, so it is always enabled.
            entityFilterGroup = new ActionGroup(null);
            entityFilterGroup.AddAction(new DelegateAction(null,
                "Use Project Filter",
                true,
                Condition.True,
                OnEntityFiltersChanged)
            {
                Description = "Use project settings to filter entity list",
                Image = Properties.Resources.Action_ShowTestFolders,
                Tag = EntityFilterEnum.ProjectFilter
            });

            entityFilterGroup.AddAction(new DelegateAction(null,
                "Use Personal Filter",
                true,
                Condition.True,
                OnEntityFiltersChanged)
            {
                Description = "Use personal settings to filter entity list",
                Image = Properties.Resources.Action_ShowOwnTestFolders,
                Tag = EntityFilterEnum.PersonalFilter
            });

            entityFilterGroup.AddAction(new DelegateAction(null,
                "No Filter",
                true,
                Condition.True,
                OnEntityFiltersChanged)
            {
                Description = "No filters on the entity list",
                Image = Properties.Resources.Action_HideTestFolders,
                Tag = EntityFilterEnum.NoFilter
            });

            treeActions.AddAction(entityFilterGroup);

            // Sets the check marks from activeFilter as soon as all three filter entries exist.
            CheckEntityFilter();

            addGroup = new ActionGroup("EntityViewAction.AddToFavorites",
                "Add to Favorites", contextActions);
            addGroup.IsSubMenu = true;

            // Shared by the new-group and top-level entries: enabled only when exactly one node is
            // selected and it is not already a favorite.
            CompoundCondition cmp1 = CompoundCondition.AND(
                CompoundCondition.NOT(treeSelectionIsFavorite),
                treeSingleSelection);

            new DelegateAction(
                "EntityViewActions.AddToFavorites.AddInNewGroup",
                "Add in new group...",
                addGroup,
                cmp1,
                AddToNewGroup);

            new DelegateAction(
                "EntityViewActions.AddToFavorites.TopLevel",
                "Add at top-level",
                addGroup,
                cmp1,
                delegate(Action act)
                {
                    // An empty group name places the favorite at the top level.
                    AddToFavorites("");
                });

            new DelegateAction(
                "EntityViewActions.RemoveFromFavorites",
                "Remove from Favorites",
                contextActions,
                CompoundCondition.AND(treeSelectionIsFavorite,
                                        treeSingleSelection),
                RemoveFromFavorites);

            new DelegateAction(
                "EntityViewActions.ClearFavorites",
                "Clear Favorites",
                contextActions,
                null,
                ClearFavorites);

            DelegateAction insertSelected = new DelegateAction(
                "EntityViewActions.InsertSelected",
                "Insert in Scene",
                contextActions,
                treeSingleSelection,
                InsertSelected);

            // Ctrl+Enter runs the insert.
            insertSelected.Shortcut = Keys.Enter | Keys.Control;

            // Groups that already exist get their entries here; groups created later get theirs
            // from FavoriteGroupAdded.
            foreach (string favouritesGroup in FavoritesManager.Instance.Groups)
            {
                new DelegateAction(
                    "EntityViewActions.AddToFavorites." + favouritesGroup + "_",
                    "Add in: " + favouritesGroup,
                    addGroup,
                    CompoundCondition.AND(
                        CompoundCondition.NOT(treeSelectionIsFavorite),
                        treeSingleSelection),
                    delegate(Action act)
                        {
                            AddToFavorites(favouritesGroup);
                        });
            }
        }

        public static void ClearFavorites(Action a)
        {
            FavoritesManager.Instance.ClearFavoritesAndGroups();
        }


        public static void AddToNewGroup(Action a)
        {
            NewFavoritesGroupDialog dlg = new NewFavoritesGroupDialog();
            // Only OK changes anything; the group is created first, then the node is added to it
            // under the same text.
            if (dlg.ShowDialog() == DialogResult.OK)
            {
                FavoritesManager.Instance.AddGroup(dlg.textBoxGroupName.Text);
                AddToFavorites(dlg.textBoxGroupName.Text);

                TouchTreeSelection();
            }
        }

        /// <summary>
        /// Acts on the tree's CurrentNode. Nodes whose Tag is not an EntityTypeNode, or whose ID is
        /// empty, are ignored.
        /// </summary>
        public static void AddToFavorites(string group)
        {
            EntityTypeNode entType =
                treeView.CurrentNode.Tag as EntityTypeNode;

            if (entType != null && !entType.ID.IsNullOrEmpty())
            {
                FavoritesManager.Instance.AddFavorite(entType.ID, group);

                // Resetting the selection lets the favorite conditions read the new state, so the
                // menu then offers Remove instead of Add.
                TouchTreeSelection();
            }
        }

        public static void RemoveFromFavorites(Action a)
        {
            EntityTypeNode entType =
                treeView.CurrentNode.Tag as EntityTypeNode;

            if (entType != null && !entType.ID.IsNullOrEmpty())
            {
                // Removal is by ID only, so no group name is needed.
                FavoritesManager.Instance.RemoveFavorite(entType.ID);

                TouchTreeSelection();
            }
        }

        public static void InsertSelected(Action a)
        {
            // Same guard as AddToFavorites: only entity type nodes with a non-empty ID are
            // inserted.
            EntityTypeNode entType =
                treeView.CurrentNode.Tag as EntityTypeNode;

            if (entType != null && !entType.ID.IsNullOrEmpty())
            {
                EntityActions.CreateEntityInActiveScope(
                    "Insert Selected Entity", entType.ID, null, true);
            }
        }
        
        /// <summary>
        /// Only records the value; the check marks and the filter itself are applied in
        /// OnEntityFiltersChanged.
        /// </summary>
        public static void SetActiveEntityFilter(EntityFilterEnum filter)
        {
            activeFilter = filter;
        }


        /// <summary>
        /// Optional; when it is null, a filter change is applied without reloading the tree.
        /// </summary>
        public static EntityTypeTreeModel Model
        {
            get;
            set;
        }


        private static void CheckEntityFilter()
        {
            // Each action in the group must carry an EntityFilterEnum Tag for this cast to
            // succeed; with three distinct tags, exactly one entry ends up checked.
            foreach (Action action in entityFilterGroup.Actions)
            {
                if ((EntityFilterEnum)action.Tag == activeFilter)
                {
                    action.Checked = true;
                }
                else
                {
                    action.Checked = false;
                }
            }
        }


        /// <summary>
        /// Example: choosing "No Filter" casts its Tag to NoFilter, stores it, checks only that
        /// entry, calls EntityTypeTreeModel.NoFilter, then reloads Model.
        /// </summary>
        private static void OnEntityFiltersChanged(Action action)
        {
            EntityFilterEnum entityFilter = (EntityFilterEnum)action.Tag;
            SetActiveEntityFilter(entityFilter);

            CheckEntityFilter();

            switch (entityFilter)
            {
                case EntityFilterEnum.ProjectFilter:
                    EntityTypeTreeModel.ProjectFilter();
                    break;
                case EntityFilterEnum.PersonalFilter:
                    EntityTypeTreeModel.PersonalFilter();
                    break;
                case EntityFilterEnum.NoFilter:
                    EntityTypeTreeModel.NoFilter();
                    break;
            }

            if (Model != null)
            {
                // The filter calls are static, so a reload is what makes the tree show the new
                // filtering.
                Model.Reload();
            }
        }

        private static void TouchTreeSelection()
        {
            // Clearing and then restoring the selection changes it twice, so conditions that track
            // the tree selection update without the user selecting again.
            TreeNodeAdv restoreSelection = treeView.SelectedNode;
            treeView.SelectedNode = null;
            treeView.SelectedNode = restoreSelection;
        }
    }    
}
