/*
 * Collects the hits of one named search and the error messages met during it, both kept in the
 * order they are added.
 */
using System.Collections.Generic;
using RENNOTIX.Base.Model.Errors;

namespace RENNOTIX.Tools.SceneSearchEngine
{
    /// <summary>
    /// The hits of one search, in the order they were found, and the errors met on the way.
    /// </summary>
    public sealed class EntitySearchResult
    {
        /// <summary>
        /// Only AddItem adds to this list; Items hands it out as a read-only enumeration.
        /// </summary>
        private readonly List<EntitySearchResultItem> items = new List<EntitySearchResultItem>();
        private readonly List<ErrorMessage> errors = new List<ErrorMessage>();

        public EntitySearchResult(string name, string comments)
        {
            Name = name;
            Comments = comments;
        }

        public string Name { get; private set; }
        public string Comments { get; private set; }
        public IEnumerable<EntitySearchResultItem> Items { get { return items; } }
        public IEnumerable<ErrorMessage> Errors { get { return errors; } }

        public void AddItem(EntitySearchResultItem item)
        {
            items.Add(item);
        }

        /// <summary>
        /// Errors from several sources can be added one after another; duplicates are kept.
        /// </summary>
        public void AddErrors(IEnumerable<ErrorMessage> errorMessages)
        {
            errors.AddRange(errorMessages);
        }
    }
}
