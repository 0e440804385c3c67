using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using RENNOTIX.Tools.Base;

namespace RENNOTIX.Editor.SceneSearchService
{
    /// <summary>
    /// Items are owned by one collection at a time through their Collection property; every change
    /// recomputes which items are covered by others.
    /// </summary>
    sealed class SearchLocationCollection : Collection<SearchLocation>
    {
        /// <summary>
        /// Returns a collection of file paths that don't overlap into other scopes.
        /// </summary>
        public IEnumerable<string> GetFilteredPathList()
        {
            // Drops items already covered by another entry so the same files are not searched
            // twice.
            return Items.Where(item => !item.IsIncludedInOtherLocation)
                        .Select(item => item.FilePath);
        }


        /// <summary>
        /// Update all sub-collections before clearing the whole collection.
        /// </summary>
        protected override void ClearItems()
        {
            // Ownership is released before the base clear, which raises no per-item removal.
            foreach (SearchLocation sl in Items)
            {
                sl.Collection = null;
            }

            base.ClearItems();
        }


        /// <summary>
        /// Record the parent of the new Location, add it to the collection, and update the rest of the collection.
        /// </summary>
        protected override void InsertItem(int index, SearchLocation item)
        {
            // An item already owned by a collection cannot be added again.
            G2Debug.Assert(item != null && item.Collection == null);
            item.Collection = this;

            base.InsertItem(index, item);

            UpdateDependencies();
        }


        /// <summary>
        /// Remove the item, and update the rest of the collection.
        /// </summary>
        protected override void RemoveItem(int index)
        {
            Items[index].Collection = null;

            base.RemoveItem(index);

            UpdateDependencies();
        }


        /// <summary>
        /// Update the item at the specified index, then update the rest of the collection.
        /// </summary>
        protected override void SetItem(int index, SearchLocation item)
        {
            G2Debug.Assert(item != null && item.Collection == null);
            // The replaced item is released before the new one takes its slot.
            Items[index].Collection = null;

            item.Collection = this;

            base.SetItem(index, item);

            UpdateDependencies();
        }


        /// <summary>
        /// Checks each item in the list to see if it's a folder that contains the specified location.
        /// </summary>
        /// <param name="location">The location being searched for.</param>
        /// <returns>True if the item is in a folder already in the list; false otherwise.</returns>
        private bool ContainsParentFolder(SearchLocation location)
        {
            return Items.Any
            ( 
                item => item != location && item.IsFolder && 
                location.FilePath.StartsWith(item.FilePath, System.StringComparison.InvariantCultureIgnoreCase) &&
                (location.FilePath.Length == item.FilePath.Length
                    ? Items.IndexOf(item) < Items.IndexOf(location)
                    : IsSeparatorAt(item.FilePath, item.FilePath.Length - 1) || IsSeparatorAt(location.FilePath, item.FilePath.Length))
            );
        }


        private static bool IsSeparatorAt(string path, int index)
        {
            return index >= 0 && index < path.Length &&
                (path[index] == System.IO.Path.DirectorySeparatorChar || path[index] == System.IO.Path.AltDirectorySeparatorChar);
        }


        /// <summary>
        /// Recheck every path in the collection to see if it's included by another search item.
        /// </summary>
        private void UpdateDependencies()
        {
            foreach (SearchLocation sl in Items)
            {
                if (sl.IsInclude)
                {
                    // Includes can be covered by a referencing file or a folder; scenes and
                    // folders only by a folder. Every item is rechecked on each change, so the
                    // cost grows with the square of the count.
                    sl.IsIncludedInOtherLocation = ContainsReferencingDocument(sl) || ContainsParentFolder(sl);
                }
                else
                {
                    sl.IsIncludedInOtherLocation = ContainsParentFolder(sl);
                }
            }
        }


        /// <summary>
        /// Checks each include in the list to see if it's referenced by another file already in the list.
        /// </summary>
        /// <param name="location">The location being searched for.</param>
        /// <returns>True if the location is referenced by another file already in the list.</returns>
        private bool ContainsReferencingDocument(SearchLocation location)
        {
            // Lowercased to match the lowercased paths in ReferencedDocuments.
            string path = location.FilePath.ToLowerInvariant();
            // Folders are skipped because they have no ReferencedDocuments list.
            return Items.Any(item => !item.IsFolder && item.ReferencedDocuments.Contains(path));
        }
    }
}
