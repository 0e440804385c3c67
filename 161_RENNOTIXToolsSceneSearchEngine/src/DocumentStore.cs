using System;
using System.Collections.Generic;
using RENNOTIX.Base.Model.Errors;
using RENNOTIX.Editor.Services;
using RENNOTIX.Tools.EntityModel.Serialization;
using RENNOTIX.Tools.G2Utility;

namespace RENNOTIX.Tools.SceneSearchEngine
{
    /// <summary>
    /// Holds what a search reads: the document being searched, the files read as reading contexts
    /// (bricks kept apart so they can be dropped per file) and the search contexts of entities
    /// already checked, by entity ID.
    /// </summary>
    public sealed class DocumentStore : IDisposable
    {
        private readonly Dictionary<ResourceID, ReadingContext> readingContexts = new Dictionary<ResourceID, ReadingContext>();
        private readonly Dictionary<ResourceID, ReadingContext> brickReadingContexts = new Dictionary<ResourceID, ReadingContext>();
        private readonly Dictionary<EntityID, ISearchContext> results = new Dictionary<EntityID, ISearchContext>();
        private IEntityDocument currentDocument;

        public Dictionary<EntityID, ISearchContext> Results
        {
            get { return results; }
        }

        /// <summary>
        /// Starts a new search: files read before may have changed since, so every cache is
        /// dropped.
        /// </summary>
        public void SetCurrentDocument(IEntityDocument document)
        {
            currentDocument = document;
            readingContexts.Clear();
            brickReadingContexts.Clear();
            results.Clear();
        }

        /// <summary>
        /// Only the current document is open in the editor; any other resource gives null.
        /// </summary>
        public IEntityDocument RetrieveDocument(ResourceID resource)
        {
            if (currentDocument != null && currentDocument.MainResource == resource)
            {
                return currentDocument;
            }
            return null;
        }

        /// <summary>
        /// Reads the file with its includes once and returns the same context afterwards. A
        /// resource inside a file (a template root, an entity type of it) stands for that file. A
        /// file that cannot be read is reported to the current error context and gives null.
        /// </summary>
        public ReadingContext RetrieveReadingContext(ResourceID resource)
        {
            resource = resource.InnermostSourceResourceID.Root;
            var cache = string.Equals(resource.Extension, "brick", StringComparison.OrdinalIgnoreCase) ? brickReadingContexts : readingContexts;
            ReadingContext context;
            if (!cache.TryGetValue(resource, out context))
            {
                context = ReadReadingContext(resource);
                cache.Add(resource, context);
            }
            return context;
        }

        public void ClearBrickCache()
        {
            brickReadingContexts.Clear();
        }

        public void Dispose()
        {
            currentDocument = null;
            readingContexts.Clear();
            brickReadingContexts.Clear();
            results.Clear();
        }

        private static ReadingContext ReadReadingContext(ResourceID resource)
        {
            try
            {
                ReadingContext context = ReadingContextFactory.CreateReadingContextFromExtension(resource.Extension);
                EntityModelSerialization.ReadWithIncludes(resource, context);
                context.ResolveParentsInAllFiles();
                return context;
            }
            catch (Exception e)
            {
                CurrentErrorMessageContext.Instance.ReportError(Severity.Error, "Unable to read '{0}': {1}", resource, e.Message);
                return null;
            }
        }
    }
}
