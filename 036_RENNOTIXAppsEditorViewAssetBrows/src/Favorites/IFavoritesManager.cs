/*
 * Contract for keeping resources as favourites in named groups. Adding and removing groups is
 * announced through events that carry the group name. AddFavorite returns an action-system Action,
 * while the other changes return nothing.
 */
using System;
using System.Collections.Generic;
using RENNOTIX.Tools.G2Utility;
using Action = RENNOTIX.Tools.ActionSystem.Action;

namespace RENNOTIX.Apps.Editor.Favorites
{
    /// <summary>
    /// Named groups of favourite resources.
    /// </summary>
    public interface IFavoritesManager
    {
        event Action<string> FavoriteGroupAdded;
        event Action<string> FavoriteGroupRemoved;

        IEnumerable<string> Groups { get; }

        bool IsFavorite(ResourceID resourceID);
        Action AddFavorite(ResourceID resourceID, string group);
        void AddGroup(string group);
        void RemoveFavorite(ResourceID resourceID);
        void ClearFavoritesAndGroups();
    }
}
