using System;

using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Text;
using System.Windows.Forms;

using RENNOTIX.Tools.ActionSystem;
using RENNOTIX.Tools.Base;
using RENNOTIX.Tools.Editor.Model;
using RENNOTIX.Tools.Editor.Workspace;
using RENNOTIX.Tools.G2Utility;
using RENNOTIX.Tools.Resource;
using RENNOTIX.Editor.Services;
using RENNOTIX.Apps.Editor
    .Favorites;
using MetaDB;
using Action = RENNOTIX.Tools.ActionSystem.Action;
namespace RENNOTIX.Tools.Editor.Favorites
{
    /// <summary>
    /// Provides functions to manage adding and removing favorites, as
    /// well as instancing favorites.
    /// </summary>
    public sealed class FavoritesManager : Singleton<FavoritesManager>, IFavoritesManager
    {
        /// <summary>
        /// Represents a group of favorite items.
        /// </summary>
        class FavoritesGroup
        {
            public FavoritesGroup(string name)
            {
                Name = name;
                items = new List<ResourceID>();
            }


            public string Name { get; private set; }

            public List<ResourceID> Items
            {
                get
                {
                    return this.items;
                }
            }

            private readonly List<ResourceID> items;
        }

        /// <summary>
        /// Compares FavoritesManager groups. Most groups are sorted alphabetically, while the
        /// group with the empty name is always sorted last.
        /// </summary>
        class FavoritesGroupComparer : IComparer<string>
        {
            /// <summary>
            /// Gives the top-level group (empty name) the highest position, so enumerating the
            /// sorted list visits named groups first, e.g. "Lights" &lt; "Recently Used" &lt; "".
            /// </summary>
            public int Compare(string x, string y)
            {
                if (x == y)
                    return 0;
                else if (x == "")
                    return 1;
                else if (y == "")
                    return -1;
                else
                    return Comparer<string>.Default.Compare(x, y);
            }
        }


        #region Fields


        /// <summary>
        /// Cap on recentList; AddToRecent evicts the oldest entry once the count reaches this
        /// value, and Load stops reading saved recent items at it.
        /// </summary>
        private const int MAX_RECENT_COUNT = 15;

        private const string GROUP_PREFIX = "Group";
        private const string RECENTLY_USED_GROUP_NAME = "Recently Used";
        private const string INSERT_FAVORITES_ACTION_GROUP_NAME = "Edit.FavoritesGroup.InsertFavoriteGroup";
        /// <summary>
        /// The empty name is the top-level group; its items go straight into the insert-favorites
        /// action group instead of a submenu.
        /// </summary>
        private const string TOP_LEVEL_GROUP_NAME = "";
        private const string FAVORITE_SETTING = "FavoriteEntities";

        private static readonly ResourceID COMPOSITE_ENTITY_TYPE_RESOURCE = new ResourceID(@"modules:/runtime.entity.moduleinfo?ZCompositeEntity.class");
        private static readonly ResourceID LIGHT_ENTITY_TYPE_RESOURCE = new ResourceID(@"modules:/runtime.render.moduleinfo?ZLightEntity.class");

        public event Action<string> FavoriteGroupAdded;
        public event Action<string> FavoriteGroupRemoved;

        // Sorted list of favorites.
        private readonly SortedList<string, FavoritesGroup> favoritesList;
        /// <summary>
        /// Actions for the recently used group, oldest at index 0; each action's Tag holds its
        /// ResourceID.
        /// </summary>
        private readonly List<Action> recentList;
        /// <summary>
        /// Every favorite outside the recently used group, used to refuse the same resource in a
        /// second group.
        /// </summary>
        private readonly Set<ResourceID> allFavorites;

        #endregion


        /// <summary>
        /// Enumerates the groups this FavoritesManager knows about.
        /// </summary>
        public IEnumerable<string> Groups
        {
            get
            {
                // Hides the two built-in groups so callers only see user-created ones.
                return favoritesList.Keys.Where(g => g != TOP_LEVEL_GROUP_NAME && g != RECENTLY_USED_GROUP_NAME);
            }
        }


        public bool IsFavorite(RENNOTIX.Tools.G2Utility.ResourceID resourceID)
        {
            return allFavorites.Contains(resourceID);
        }

        /// <summary>
        /// Adds the specified resource to the list of Recently Used resources. A recently used resource
        /// that already exists may be moved to the top of the list.
        /// </summary>
        /// <param name="resourceID"></param>
        public void AddToRecent(RENNOTIX.Tools.G2Utility.ResourceID resourceID)
        {
            // An existing recent entry is moved rather than added, so the list never holds the
            // same resource twice.
            if (HasFavorite(resourceID, RECENTLY_USED_GROUP_NAME))
            {
                // Just reinsert, to move it to the top.
                this.ReinsertFavorite(resourceID, RECENTLY_USED_GROUP_NAME);
                int existingIndex = recentList.FindIndex(a => (ResourceID)a.Tag == resourceID);
                if (existingIndex >= 0)
                {
                    Action existing = recentList[existingIndex];
                    recentList.RemoveAt(existingIndex);
                    recentList.Add(existing);  // Newest at end.
                }
            }
            else
            {
                if (recentList.Count == MAX_RECENT_COUNT)
                {
                    // Remove oldest.
                    Action act = recentList[0];
                    // Drop the oldest first so the count stays at MAX_RECENT_COUNT after the new
                    // action is appended.
                    recentList.RemoveAt(0);

                    ResourceID removedId = (ResourceID)act.Tag;
                    // Passing false skips the menu rebuild for the removal; the recently used
                    // group is never deleted even when emptied.
                    this.RemoveFavorite(removedId, RECENTLY_USED_GROUP_NAME, false);

                    Action newAction = this.AddFavorite(resourceID, RECENTLY_USED_GROUP_NAME);
                    G2Debug.Assert(newAction != null);

                    recentList.Add(newAction);  // Newest at end.
                }
                else
                {
                    // Add new.
                    Action newAction = this.AddFavorite(resourceID, RECENTLY_USED_GROUP_NAME);
                    G2Debug.Assert(newAction != null);

                    recentList.Add(newAction);  // Add new action at end.
                }
            }
        }

        /// <summary>
        /// Adds the given resource ID to the named group along with a display name.
        /// An accompanying action is generated and returned to facilitate adding this action
        /// to a menu immediately if desired.
        /// </summary>
        /// <remarks>
        /// <para>The display name can be used if the name associated with the resource ID – usually
        /// the filename – is not descriptive enough, or to hide incomprehensible filenames.</para>
        /// </remarks>
        /// <param name="resourceID">The resource to add as a favorite.</param>
        /// <param name="group">The group to which this item should be added.</param>
        /// <param name="displayName">The name with which to display this item in the Favorites menu.</param>
        /// <returns>
        /// The action that was generated.
        /// </returns>
        public Action AddFavorite(RENNOTIX.Tools.G2Utility.ResourceID resourceID, string group, string displayName)
        {
            // Recently used entries are not tracked in allFavorites, so a resource can be both
            // recent and a favorite in another group.
            if (group != RECENTLY_USED_GROUP_NAME)
            {
                // A resource may belong to only one non-recent group; null is returned when it
                // already does.
                if (allFavorites.Contains(resourceID) == true)
                    return null;

                allFavorites.Add(resourceID);
            }

            // Indexing throws if the group was never added, so AddGroup must run before this for
            // any new group name.
            if (favoritesList[group].Items.Contains(resourceID))
                return null;

            favoritesList[group].Items.Add(resourceID);

            string tempName = MakeActionGroupName(group);
            // Action name is the group's action name plus the lowercased resource text;
            // RemoveFavorite and ReinsertFavorite rebuild the same string to find it.
            Action addAction = new DelegateAction(tempName + "." + resourceID.ToString().ToLowerInvariant(), displayName,
                ActionManager.Instance.GetGroup(tempName), null,
                act => InsertFavorite(resourceID));
            addAction.Tag = resourceID;

            return addAction;
        }

        private bool HasFavorite(RENNOTIX.Tools.G2Utility.ResourceID resourceID, string group)
        {
            return favoritesList[group].Items.Contains(resourceID);
        }

        /// <summary>
        /// Gets the display name associated with the given resource ID. This can be different from
        /// the resource ID, which is often just a filename.
        /// </summary>
        /// <param name="resourceID">The ResourceID to get the display name for.</param>
        /// <returns>The display name for the specified resource.</returns>
        private static string GetFavoriteDisplayName(RENNOTIX.Tools.G2Utility.ResourceID resourceID)
        {
            // Falls back to the full resource text if neither rule below yields a shorter name.
            string displayName = resourceID.ToString();

            Dictionary<string, string> resourceProperties;
            using (Operation.Start(string.Format("Getting resource properties of {0}", resourceID)))
                resourceProperties = DisposableSingleton<MetaData2>.Instance.GetResourceProperties(resourceID).ToDictionary(k => k.Key, v => v.Value);
            if (resourceProperties.TryGetValue("LogicalEntityType", out string logicalEntityType))
            {
                // Keeps the part after the last dot, e.g. "a.b.Light" becomes "Light"; with no dot
                // the whole value is kept.
                displayName = logicalEntityType.Substring(logicalEntityType.LastIndexOf('.') + 1);
            }
            else
            {
                var path = resourceID.ToString();
                // Takes the segment after the last '/' or '?' up to the next dot, e.g.
                // "x/runtime?ZLightEntity.class" gives "ZLightEntity".
                var startIndex = path.LastIndexOfAny(new[] { '/', '?' }) + 1;
                var endIndex = path.IndexOf('.', startIndex);
                // Skips the trim when there is no dot after the start or the segment would be
                // empty.
                if (startIndex < endIndex)
                    displayName = path.Substring(startIndex, endIndex - startIndex);
            }

            return displayName;
        }

        /// <summary>
        /// Adds the given resource ID to the named group. An accompanying action is generated and
        /// returned to facilitate adding this action to a menu immediately if desired.
        /// </summary>
        /// <param name="resourceID">The resource to add as a favorite.</param>
        /// <param name="group">The group to which this item should be added.</param>
        /// <returns>
        /// The action that was generated.
        /// </returns>
        public Action AddFavorite(RENNOTIX.Tools.G2Utility.ResourceID resourceID, string group)
        {
            return AddFavorite(resourceID, group, GetFavoriteDisplayName(resourceID));
        }

        /// <summary>
        /// Adds a Favorites group if one with the same name does not already exist.
        /// </summary>
        /// <param name="group">The name of the group to add.</param>
        public void AddGroup(string group)
        {
            if (favoritesList.ContainsKey(group) == false)
            {
                favoritesList.Add(group, new FavoritesGroup(group));

                string addActionGroup = MakeActionGroupName(group);
                // An existing action group is reused, and then no FavoriteGroupAdded event is
                // raised.
                if (ActionManager.Instance.FindGroup(addActionGroup) == null)
                {
                    var actionGroup = new ActionGroup(
                            addActionGroup,
                            group,
                            ActionManager.Instance.GetGroup(INSERT_FAVORITES_ACTION_GROUP_NAME)
                            );
                    actionGroup.IsSorted = true;
                    actionGroup.IsSubMenu = true;
                    actionGroup.AllowLocalChanges = true;

                    // The recently used group is built in, so listeners are not told about it.
                    if (group != RECENTLY_USED_GROUP_NAME)
                        RaiseFavoriteGroupAdded(group);
                }
            }
        }

        public string FindParentGroup(RENNOTIX.Tools.G2Utility.ResourceID resourceID)
        {
            foreach (var group in this.favoritesList.Values)
            {
                // The recently used group is skipped so the result is the resource's real
                // favorites group, or null if it has none.
                if (group.Name == RECENTLY_USED_GROUP_NAME)
                    continue;

                foreach (var item in group.Items)
                {
                    if (resourceID == item)
                        return group.Name;
                }
            }

            return (null);
        }

        /// <summary>
        /// Removes the given resource ID from the favorites list.
        /// </summary>
        /// <remarks>
        /// <para>If the group(s) wherein the item is found become empty, the group(s) are not deleted.</para>
        /// </remarks>
        /// <param name="resourceID">The resource ID to remove from the favorites list.</param>
        public void RemoveFavorite(RENNOTIX.Tools.G2Utility.ResourceID resourceID)
        {
            var group = this.FindParentGroup(resourceID);
            if (group != null)
                this.RemoveFavorite(resourceID, group, true);
        }

        /// <summary>
        /// Removes from allFavorites only when group is not the recently used group, which never
        /// added it there.
        /// </summary>
        public void RemoveFavorite(RENNOTIX.Tools.G2Utility.ResourceID resourceID, string group, bool rebuildGui)
        {
            if (group != RECENTLY_USED_GROUP_NAME)
                allFavorites.Remove(resourceID);

            favoritesList[group].Items.Remove(resourceID);

            string tempName = MakeActionGroupName(group);
            ActionGroup editFavoritesGroup = ActionManager.Instance.GetGroup(tempName);

            Action act = ActionManager.Instance.FindAction(tempName + "." + resourceID.ToString().ToLowerInvariant());
            if(act != null)
            {
                editFavoritesGroup.RemoveAction(act, rebuildGui);
                ActionManager.Instance.UnregisterAction(act);
            }

            // Remove empty groups
            if (this.favoritesList[group].Items.Count == 0 && group != "" && group != RECENTLY_USED_GROUP_NAME)
                this.RemoveGroup(group);
        }

        public void ReinsertFavorite(RENNOTIX.Tools.G2Utility.ResourceID resourceID, string group)
        {
            // Remove then Add moves the item to the end of the list, matching the newest-last
            // order of the recent list.
            G2Debug.Assert(favoritesList[group].Items.Contains(resourceID) == true);

            favoritesList[group].Items.Remove(resourceID);
            favoritesList[group].Items.Add(resourceID);

            string editFavoritesGroupNameTemp = MakeActionGroupName(group);

            ActionGroup editFavoritesGroup = ActionManager.Instance.GetGroup(editFavoritesGroupNameTemp);
            Action removeFavoriteAct = ActionManager.Instance.FindAction(editFavoritesGroupNameTemp + "." + resourceID.ToString().ToLowerInvariant());

            // Parameter forces a remove and reinsert on the ActionManager level, which forces
            // a menu rebuild.
            G2Debug.Assert(editFavoritesGroup != null && removeFavoriteAct != null);
            editFavoritesGroup.ReinsertAction(removeFavoriteAct, true);
        }

        /// <summary>
        /// Removes the given group from the list of Favorites, as well as from the Insert Favorites menu. Built-in
        /// groups cannot be removed.
        /// </summary>
        /// <param name="group">The name of the Favorites group to remove.</param>
        public void RemoveGroup(string group)
        {
            // Fail only signals a debug failure; execution continues past it.
            if (group == "" || group == RECENTLY_USED_GROUP_NAME)
                G2Debug.Fail("Cannot remove built-in favorite groups.");

            // Iterates a copy because RemoveFavorite changes the list, and removing the last item
            // already calls RemoveGroup recursively.
            foreach (var item in favoritesList[group].Items.ToList())
                this.RemoveFavorite(item, group, false);

            // The recursive RemoveGroup from the last RemoveFavorite may already have removed the
            // group, so stop here to avoid a second removal and event.
            if (!favoritesList.ContainsKey(group))
                return;

            string tempName = MakeActionGroupName(group);
            ActionGroup editFavoritesGroup = ActionManager.Instance.GetGroup(tempName);
            ActionGroup insertFavoritesGroup = ActionManager.Instance.GetGroup(INSERT_FAVORITES_ACTION_GROUP_NAME);

            insertFavoritesGroup.RemoveAction(editFavoritesGroup, true);

            favoritesList.Remove(group);

            RaiseFavoriteGroupRemoved(group);
        }

        /// <summary>
        /// Removes all Favorite items except the recently used ones and restores the default favorites.
        /// </summary>
        public void ClearFavoritesAndGroups()
        {
            List<string> groupNames = new List<string>(favoritesList.Keys);

            foreach (string groupName in groupNames)
            {
                if (groupName != RECENTLY_USED_GROUP_NAME)
                {
                    // Copied because RemoveFavorite edits the group's list and may delete the
                    // group itself.
                    List<RENNOTIX.Tools.G2Utility.ResourceID> itemsCopy = new List<RENNOTIX.Tools.G2Utility.ResourceID>(favoritesList[groupName].Items);

                    // Remove all items from own list and Insert Favorites menu.
                    foreach (RENNOTIX.Tools.G2Utility.ResourceID id in itemsCopy)
                        RemoveFavorite(id, groupName, true);
                }
            }

            CreateDefaultFavorites();
        }

        public void Load(ISynchronizeInvoke dispatcher)
        {
            IUserSettingsService userSettingsService = MainForm.MainApplicationForm.ServiceManager.GetServiceInstance<IUserSettingsService>();

            string favoriteSettings = userSettingsService.UserSettings.GetUserSetting<string>(FAVORITE_SETTING);
            // No saved setting means first run; recreate only the defaults.
            if (favoriteSettings == null)
            {
                // Initialize the default favorites.
                this.CreateDefaultFavorites();
                return;
            }

            Dictionary<string, List<KeyValuePair<RENNOTIX.Tools.G2Utility.ResourceID, string>>> favorites = new Dictionary<string, List<KeyValuePair<RENNOTIX.Tools.G2Utility.ResourceID, string>>>();
            List<RENNOTIX.Tools.G2Utility.ResourceID> deletedIDs = new List<RENNOTIX.Tools.G2Utility.ResourceID>();
            // File checks and metadata lookups run off the UI thread; all group and action changes
            // are marshalled back through dispatcher.
            ThreadPoolHelper.QueueUserWorkItem(delegate(object _)
            {
                // Add elements to list
                string[] values = favoriteSettings.Split(new string[] { ";" }, StringSplitOptions.RemoveEmptyEntries);
                foreach (string resourceString in values)
                {
                    string[] resourceIDs = resourceString.Split(',');
                    if (resourceIDs.Length == 0)
                        continue;

                    string group = resourceIDs[0];

                    for (int index = 1; index < resourceIDs.Length; index++)
                    {
                        RENNOTIX.Tools.G2Utility.ResourceID resourceID = new RENNOTIX.Tools.G2Utility.ResourceID(resourceIDs[index]);

                        if (ResourceDatabase.Instance.IsExistingFile(resourceID) == false)
                        {
                            // Missing recent items are dropped silently; only missing favorites
                            // are reported to the user.
                            if (group != RECENTLY_USED_GROUP_NAME) // Don't save deleted objects in the recently used list
                                deletedIDs.Add(resourceID);
                        }
                        else
                        {
                            var value = favorites.GetValueOrAddNew(group);
                            value.Add(new KeyValuePair<ResourceID, string>(resourceID, GetFavoriteDisplayName(resourceID)));
                        }
                    }
                }

                dispatcher.BeginInvoke(new System.Action(() =>
                {
                    // Add favorites.
                    this.AddGroup(RECENTLY_USED_GROUP_NAME);
                    this.AddGroup(TOP_LEVEL_GROUP_NAME);

                    foreach (KeyValuePair<string, List<KeyValuePair<RENNOTIX.Tools.G2Utility.ResourceID, string>>> pair in favorites)
                    {
                        if (!pair.Value.IsEmpty())
                        {
                            // Add the group
                            string groupName = pair.Key;
                            this.AddGroup(groupName);
                            int count = 0;

                            // Add the IDs

                            foreach (var id in pair.Value)
                            {
                                // Returns null for duplicates, which are kept out of
                                // recentList below.
                                Action action = this.AddFavorite(id.Key, groupName, id.Value);

                                // If this is the recently used group, save the actions...
                                if (groupName == RECENTLY_USED_GROUP_NAME)
                                {
                                    // Stops at MAX_RECENT_COUNT, keeping the earliest saved
                                    // entries, which are the oldest.
                                    if (count == MAX_RECENT_COUNT)
                                        break; // It's too big, so just ignore the rest...

                                    if (action == null)
                                        continue;

                                    recentList.Add(action);
                                    count++;
                                }
                            }
                        }
                    }

                    if (deletedIDs.Count > 0)
                    {
                        StringBuilder sb = new StringBuilder();
                        sb.AppendLine("One or more favorites has been deleted from disk (or moved), and will be removed from your favorite list.\n");
                        foreach (var id in deletedIDs.Select(id => ("  " + id)))
                        {
                            sb.AppendLine(id);
                        }
                        MessageBox.Show(sb.ToString(), "Favorites Missing");
                    }
                }), new object[0]);
            }, null);
        }

        public void Save()
        {
            IUserSettingsService userSettingsService = MainForm.MainApplicationForm.ServiceManager.GetServiceInstance<IUserSettingsService>();

            userSettingsService.UserSettings.SetUserSetting(FAVORITE_SETTING, this.SaveToString());
        }

        /// <summary>
        /// Creates actions for each favorite that FavoritesManager knows about.
        /// </summary>
        public void CreateActions()
        {
            foreach (string groupName in favoritesList.Keys)
            {
                FavoritesGroup group = favoritesList[groupName];

                // The top-level group has no submenu header; its actions go straight into the
                // insert group.
                if (group.Name != TOP_LEVEL_GROUP_NAME)
                {
                    ActionGroup header = new ActionGroup(
                        MakeActionGroupName(group.Name),
                        group.Name, ActionManager.Instance.GetGroup(INSERT_FAVORITES_ACTION_GROUP_NAME)
                        );
                    header.IsSubMenu = true;
                    header.AllowLocalChanges = true;
                }


                foreach (ResourceID entityTypeResourceID in group.Items)
                {
                    new DelegateAction(MakeActionGroupName(group.Name) + "." + entityTypeResourceID.ToString().ToLowerInvariant(),
                        entityTypeResourceID.ToString(),
                        ActionManager.Instance.GetGroup(MakeActionGroupName(group.Name)), null,
                        act => InsertFavorite(entityTypeResourceID)
                        );
                }
            }
        }

        private void RaiseFavoriteGroupAdded(string group)
        {
            FavoriteGroupAdded?.Invoke(group);
        }

        private void RaiseFavoriteGroupRemoved(string group)
        {
            FavoriteGroupRemoved?.Invoke(group);
        }

        /// <summary>
        /// Generates the name that should be used for an action group of the given group name.
        /// </summary>
        private static string MakeActionGroupName(string group)
        {
            if (group == TOP_LEVEL_GROUP_NAME)
                return INSERT_FAVORITES_ACTION_GROUP_NAME;
            else
                return INSERT_FAVORITES_ACTION_GROUP_NAME + "." + GROUP_PREFIX + "." + group + "_";
        }

        private FavoritesManager()
        {
            // The comparer orders the top-level group last, which fixes the order groups are saved
            // and shown.
            favoritesList = new SortedList<string, FavoritesGroup>(new FavoritesGroupComparer());
            recentList = new List<Action>();
            allFavorites = new Set<ResourceID>();

            FavoritesGroup group;

            group = new FavoritesGroup(TOP_LEVEL_GROUP_NAME);
            favoritesList.Add(group.Name, group);

            group = new FavoritesGroup(RECENTLY_USED_GROUP_NAME);
            favoritesList.Add(group.Name, group);
        }

        /// <summary>
        /// Creates a serializable string listing the contents of all favorites groups.
        /// </summary>
        private string SaveToString()
        {
            StringBuilder sb = new StringBuilder();

            // Groups are written even when empty, so built-in groups always appear in the saved
            // string.
            foreach (string groupName in favoritesList.Keys)
            {
                sb.Append(groupName);
                foreach (var id in favoritesList[groupName].Items)
                {
                    sb.Append(",");
                    sb.Append(id.ToString());
                }

                sb.Append(";");
            }

            return sb.ToString();
        }

        /// <summary>
        /// Adds the default favorites.
        /// </summary>
        private void CreateDefaultFavorites()
        {
            AddFavorite(COMPOSITE_ENTITY_TYPE_RESOURCE, TOP_LEVEL_GROUP_NAME);
            AddFavorite(LIGHT_ENTITY_TYPE_RESOURCE, TOP_LEVEL_GROUP_NAME);
        }

        private static void InsertFavorite(RENNOTIX.Tools.G2Utility.ResourceID resourceID)
        {
            EntityActions.CreateEntityInActiveScope("Insert Favorite", resourceID, null, true);
        }
    }
}
