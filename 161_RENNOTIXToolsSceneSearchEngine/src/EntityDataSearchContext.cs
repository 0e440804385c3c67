/*
 * Collects, for one entity being searched, its data, the store it was read from, the field values
 * pulled out during checking and the error messages met. Errors are stored one per entry and shown
 * as a single text.
 */
using System.Collections.Generic;
using RENNOTIX.Base.Model.EntityDataAccess;
using RENNOTIX.Tools.EntityModel;

namespace RENNOTIX.Tools.SceneSearchEngine
{
    /// <summary>
    /// Search context of one entity read from a file; errors are kept as lines of text.
    /// </summary>
    public class EntityDataSearchContext : ISearchContext
    {
        /// <summary>
        /// Handed out through ExtractedValues as the list itself, so callers add to it directly.
        /// </summary>
        private readonly List<FieldInfo> extractedValues = new List<FieldInfo>();
        private readonly List<string> errors = new List<string>();

        public EntityDataSearchContext(EntityData entityData, DocumentStore documentStore)
        {
            EntityData = entityData;
            DocumentStore = documentStore;
        }

        /// <summary>
        /// Entries are joined by newlines; with no errors this is an empty string.
        /// </summary>
        public string Errors { get { return string.Join("\n", errors.ToArray()); } }
        public IList<FieldInfo> ExtractedValues { get { return extractedValues; } }
        public DocumentStore DocumentStore { get; private set; }
        public EntityData EntityData { get; private set; }

        public void AddError(string errorMessage)
        {
            errors.Add(errorMessage);
        }

        /// <summary>
        /// The text is built with string.Format, so braces in format that are not placeholders make
        /// it throw.
        /// </summary>
        public void AddError(string format, params object[] args)
        {
            errors.Add(string.Format(format, args));
        }
    }
}
