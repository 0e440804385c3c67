/*
 * Builds the asset browser's selection context-menu actions: inserting the selected resource into
 * the scene and adding it to or removing it from favorites groups. Two selection conditions enable
 * or disable these actions. They are recalculated when the chooser's selection changes and after
 * each favorites edit. The "Add to Favorites" submenu gets one action per existing group at
 * construction and is kept in step through the favorites manager's group-added and group-removed
 * events, which rebuild or look up the same command name. Insertion is not done here; it raises
 * the static OnInsertEntity event for whoever subscribes, and Dispose detaches every handler this
 * object attached.
 */
using System;
using System.Linq;
using System.Windows.Forms;
using RENNOTIX.Apps.Editor.Favorites;
using RENNOTIX.Editor.Services;
using RENNOTIX.Tools.ActionSystem;
using RENNOTIX.Tools.G2Utility;
using Action = RENNOTIX.Tools.ActionSystem.Action;

namespace RENNOTIX.Apps.Editor.View.AssetBrowser.Actions
{
    public class SelectionActions : ActionGroup, IDisposable
    {
        /// <summary>
        /// RaiseInsertEntity always passes a fixed command name, a null entity name and true for
        /// expose, so only the resource ID varies.
        /// </summary>
        public delegate void InsertEntityDelegate(string commandName, ResourceID resourceID, string entityName, bool expose);

        /// <summary>
        /// Static, so it is shared by every SelectionActions instance and fired by any caller of
        /// RaiseInsertEntity.
        /// </summary>
        public static event InsertEntityDelegate OnInsertEntity;

        private readonly INotifyingResourceChooser notifyingResourceChooser;
        private readonly IFavoritesManager favoritesManager;

        /// <summary>
        /// True when exactly one resource is selected.
        /// </summary>
        AssetBrowserSelectionCondition isSingleSelection;
        /// <summary>
        /// True when the first selected resource is already a favorite.
        /// </summary>
        AssetBrowserSelectionCondition selectionIsFavorite;
        ActionGroup favouritesGroup;

        /// <summary>
        /// For qualifiedName "A" and instanceName "B" the group name becomes
        /// "A.B.SelectionContextMenuGroup". favoritesManager may be null; the favorites actions are
        /// still built, but their handlers then do nothing.
        /// </summary>
        internal SelectionActions(string qualifiedName, string instanceName,
            INotifyingResourceChooser notifyingResourceChooser, IFavoritesManager favoritesManager)
            : base(qualifiedName + "." + instanceName + ".SelectionContextMenuGroup")
        {
            this.notifyingResourceChooser = notifyingResourceChooser;
            this.favoritesManager = favoritesManager;

            if (favoritesManager != null)
            {
                favoritesManager.FavoriteGroupAdded += FavoriteGroupAdded;
                favoritesManager.FavoriteGroupRemoved += FavoriteGroupRemoved;
            }

            // Conditions must exist before the favorites actions are built, because those actions
            // take them as arguments; swapping these calls would hand null conditions to
            // CompoundCondition.
            CreateConditions();
            CreateFavouritesActions();

            var insertInSceneAction = new DelegateAction(base.QualifiedName + ".InsertSelected", "Insert in Scene", this, isSingleSelection, InsertSelected);
            insertInSceneAction.Shortcut = Keys.Control | Keys.Enter;
        }


        /// <summary>
        /// Both conditions subscribed to the chooser's SelectionChanged in their constructors, so
        /// they must be disposed here to detach them.
        /// </summary>
        public void Dispose()
        {
            isSingleSelection.Dispose();
            selectionIsFavorite.Dispose();

            if (favoritesManager != null)
            {
                favoritesManager.FavoriteGroupAdded -= FavoriteGroupAdded;
                favoritesManager.FavoriteGroupRemoved -= FavoriteGroupRemoved;
            }
        }

        #region Conditions

        void CreateConditions()
        {
            // Count() walks the whole selection; two or more selected resources make this false.
            isSingleSelection = new AssetBrowserSelectionCondition(notifyingResourceChooser,
                chooser => chooser.SelectedResources.Count() == 1);

            // Only the first selected resource is checked; an empty selection, a null first item
            // or a missing favorites manager all give false.
            selectionIsFavorite =
                new AssetBrowserSelectionCondition(notifyingResourceChooser, chooser =>
                {
                    var resources = chooser.SelectedResources.ToList();
                    if (resources.IsNullOrEmpty())
                        return false;

                    var item = resources.First();
                    if (item == null)
                        return false;

                    return favoritesManager != null && favoritesManager.IsFavorite(item);
                });
        }

        #endregion

        #region Actions

        void CreateFavouritesActions()
        {
            favouritesGroup = new ActionGroup(QualifiedName + ".AddToFavorites", "Add to Favorites", this)
            {
                IsSubMenu = true
            };

            // Shared by every "add" entry: enabled only for a single selection that is not yet a
            // favorite.
            var addToFavouritesCondition = CompoundCondition.AND(CompoundCondition.NOT(selectionIsFavorite),
                isSingleSelection);

            new DelegateAction(QualifiedName + ".AddToFavorites.AddInNewGroup", "Add in new group...",
                favouritesGroup, addToFavouritesCondition, AddToNewGroup);

            // The empty group name files the resource at top level.
            new DelegateAction(QualifiedName + ".AddToFavorites.TopLevel", "Add at top-level", favouritesGroup,
                addToFavouritesCondition,
                act => AddToFavorites(""));

            new DelegateAction(QualifiedName + ".RemoveFromFavorites", "Remove from Favorites", this,
                CompoundCondition.AND(selectionIsFavorite, isSingleSelection), RemoveFromFavorites);

            // Gets no condition, unlike the other favorites actions.
            new DelegateAction(QualifiedName + ".ClearFavorites", "Clear Favorites", this, null, ClearFavorites);

            if (favoritesManager != null)
            {
                foreach (var g in favoritesManager.Groups)
                {
                    string group = g; // avoid access to modified closure
                    // This name must match the one built in FavoriteGroupAdded and looked up in
                    // FavoriteGroupRemoved; group "Props" gives QualifiedName +
                    // ".AddToFavorites.Props_".
                    string commandName = QualifiedName + ".AddToFavorites." + g + "_";
                        // append "_" at end to avoid potential problems with reserved keywords
                    string commandText = "Add in: " + g;
                    new DelegateAction(commandName, commandText, favouritesGroup,
                        addToFavouritesCondition,
                        act => AddToFavorites(group));
                }
            }
        }

        /// <summary>
        /// Acts only on the first selected resource and skips a null or empty ID. It recalculates
        /// the conditions afterwards so the add entries disable and Remove enables.
        /// </summary>
        public void AddToFavorites(string group)
        {
            var resources = notifyingResourceChooser.SelectedResources.ToList();
            if (resources.IsNullOrEmpty())
                return;

            var item = resources.First();
            if (item != null && !item.IsNullOrEmpty() && favoritesManager != null)
            {
                favoritesManager.AddFavorite(item, group);
                ReevaluateConditions();
            }
        }


        public void ClearFavorites(Action a)
        {
            if (favoritesManager != null)
                favoritesManager.ClearFavoritesAndGroups();
        }

        /// <summary>
        /// The dialog's text is used both as the new group name and as the group the selection is
        /// filed in; a cancelled dialog or a missing manager changes nothing.
        /// </summary>
        public void AddToNewGroup(Action a)
        {
            var dialog = new NewFavoritesGroupDialog();
            if (dialog.ShowDialog() == DialogResult.OK && favoritesManager != null)
            {
                favoritesManager.AddGroup(dialog.textBoxGroupName.Text);
                AddToFavorites(dialog.textBoxGroupName.Text);

                ReevaluateConditions();
            }
        }

        /// <summary>
        /// Same guards as AddToFavorites, applied to the first selected resource.
        /// </summary>
        public void RemoveFromFavorites(Action a)
        {
            var resources = notifyingResourceChooser.SelectedResources.ToList();
            if (resources.IsNullOrEmpty())
                return;

            var item = resources.First();
            if (item != null && !item.IsNullOrEmpty() && favoritesManager != null)
            {
                favoritesManager.RemoveFavorite(item);
                ReevaluateConditions();
            }
        }

        /// <summary>
        /// Copying the event into a local before the null check keeps a handler removed in between
        /// from causing a call on null.
        /// </summary>
        internal static void RaiseInsertEntity(ResourceID resourceID)
        {
            var local = OnInsertEntity;
            if (local != null)
                local.Invoke("Insert Selected Entity", resourceID, null, true);
        }

        /// <summary>
        /// Inserts only the first selected resource; an empty selection or an empty ID raises
        /// nothing.
        /// </summary>
        public void InsertSelected(Action a)
        {
            var resources = notifyingResourceChooser.SelectedResources.ToList();
            if (resources.IsNullOrEmpty())
                return;

            var item = resources.First();
            if (item != null && !item.IsNullOrEmpty())
            {
                RaiseInsertEntity(item);
            }
        }

        /// <summary>
        /// Favorites edits do not change the selection, so without these explicit calls the
        /// conditions would keep their old state until the next SelectionChanged.
        /// </summary>
        void ReevaluateConditions()
        {
            isSingleSelection.Recalc();
            selectionIsFavorite.Recalc();
        }


        /// <summary>
        /// Finds the action through the global ActionManager by the same name pattern used when it
        /// was created, then removes it from the submenu.
        /// </summary>
        void FavoriteGroupRemoved(string group)
        {
            favouritesGroup.RemoveAction(
                Singleton<ActionManager>.Instance.FindAction(base.QualifiedName + ".AddToFavorites." + group + "_"),
                true);
        }

        void FavoriteGroupAdded(string group)
        {
            var commandName = base.QualifiedName + ".AddToFavorites." + group + "_";
                // append "_" at end to avoid potential problems with reserved keywords
            var commandText = "Add in: " + group;
            // Builds the same single-selection, not-yet-favorite condition that
            // CreateFavouritesActions uses for the other group entries.
            new DelegateAction(commandName, commandText, favouritesGroup,
                CompoundCondition.AND(CompoundCondition.NOT(selectionIsFavorite), isSingleSelection),
                act => AddToFavorites(group));
        }

        #endregion
    }
}
