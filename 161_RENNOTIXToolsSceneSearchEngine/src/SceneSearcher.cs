/*
 * Runs a scene search over the open document and any given files or folders, adding each matching
 * entity to an EntitySearchResult. Search sets the order: first the open document's scene, then
 * optionally the templates it references, then the custom locations, then optionally their
 * referenced templates. Each pass checks the expression on every entity and returns the template
 * references it found. The dependency pass takes these from a stack and pushes further references
 * as it finds them. Errors raised while searching are gathered in one collecting error context and
 * copied into the result at the end.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using RENNOTIX.Base.Model.Errors;
using RENNOTIX.Editor.Services;
using RENNOTIX.Tools.EntityModel;
using RENNOTIX.Tools.Editor.Model;
using RENNOTIX.Tools.EntityModel.Serialization;
using RENNOTIX.Tools.EntityTemplate;
using RENNOTIX.Tools.G2Utility;
using RENNOTIX.Tools.Resource;

namespace RENNOTIX.Tools.SceneSearchEngine
{
    public static class SceneSearcher
    {
        /// <summary>
        /// Pairs the root resource of a template with the subpath of the entity inside it. Because
        /// it is a struct, a HashSet compares it by both field values, so repeated references
        /// within one pass collapse to one.
        /// </summary>
        private struct TemplateReference
        {
            public readonly ResourceID templateReference;
            public readonly string subpath;

            public TemplateReference(ResourceID templateReference, string subpath)
            {
                this.templateReference = templateReference;
                this.subpath = subpath;
            }
        }

        /// <summary>
        /// Every pass shares the document store. It is pointed at the current document, and its
        /// Results are cleared before searching. When followTemplateDependencies is false, only
        /// entities directly in the open document and in the listed files are checked.
        /// </summary>
        public static EntitySearchResult Search(SceneSearchOperation searchOperation, DocumentStore documentStore, bool followTemplateDependencies = false)
        {
            // Create result object
            var result = new EntitySearchResult(searchOperation.Name, searchOperation.Comments);

            // collect errors
            var collectErrorContext = new CollectionErrorMessageContext(StringOriginUtil.AsOrigin("Scene Search"));

            // The store is set before any retrieval; the value is null when no document is open.
            documentStore.SetCurrentDocument(searchOperation.CurrentDocument);

            // Create search expression from logic
            var searchExpression = searchOperation.SearchLogic.CreateSearchExpression();

            documentStore.Results.Clear();
            Stack<TemplateReference> templateDependencies;
            // Errors reported while this context is open are collected by collectErrorContext and
            // added to the result once the block ends.
            using (CurrentErrorMessageContext.BeginContext(collectErrorContext))
            {
                templateDependencies = new Stack<TemplateReference>();
                // 1. search open document if selected
                if (searchOperation.CurrentDocument != null)
                {
                    // With no current document the stack stays empty, so the next dependency pass
                    // does nothing.
                    templateDependencies = SearchInDocument(searchExpression, searchOperation.CurrentDocument.MainResource, documentStore, result);
                }
                if (followTemplateDependencies)
                {
                    // 2. do we need to follow dependencies in documents referred to from the open document? 
                    SearchInTemplateDependencies(searchExpression, templateDependencies, documentStore, result);
                }

                // 3. Search in custom locations. Transform all edpath -> tpl
                var filesToSearch = new Stack<TemplateReference>();
                // The list is reversed before pushing so that popping returns the files in their
                // original location order. Reverse also runs the whole lazy folder walk here,
                // before any file is read.
                foreach (var resourceID in GetDocumentsInLocations(searchOperation.Locations).Reverse())
                {
                    // Each found file becomes a reference to its innermost source root plus its
                    // template subpath.
                    var templateRef = new TemplateReference(GetSourceResourceId(resourceID), EntityTemplateUtil.GetTemplateSubPath(resourceID));
                    filesToSearch.Push(templateRef);
                }
                var customDependencies = SearchInCustomLocations(searchExpression, filesToSearch, documentStore, result);
                if (followTemplateDependencies)
                {
                    // 4. do we need to follow dependencies in custom locations?
                    SearchInTemplateDependencies(searchExpression, customDependencies, documentStore, result);
                }

            }
            // consider errors as they occurred
            result.AddErrors(collectErrorContext.ErrorMessages); 
            return result;
        }
        /// <summary>
        /// Given a scene and an entity, create an entity search result item
        /// </summary>
        /// <param name="entity"></param>
        /// <param name="doc"></param>
        /// <param name="ctx"></param>
        /// <param name="pathprefix"></param>
        /// <returns></returns>
        private static EntitySearchResultItem CreateSceneSearchResult(Entity entity, IEntityDocument doc, ISearchContext ctx, string pathprefix = "")
        {
            // A scene hit records the document's main resource as the scene and the entity's own
            // StoredInResource as the storage.
            return new EntitySearchResultItem(entity.ID, pathprefix + entity.Path, entity.TypeResource, doc.MainResource, entity.StoredInResource, ctx.ExtractedValues, ctx.Errors);
        }

        private static EntitySearchResultItem CreateTemplateSearchResult(EntityData entityData, ReadingContext context, ISearchContext ctx, string pathprefix = "")
        {
            // A template hit has no open scene, so the resource of the file being read fills both
            // the scene and the storage slots.
            return new EntitySearchResultItem(entityData.ID, pathprefix + entityData.Path, entityData.TypeResource, context.Resource, context.Resource, ctx.ExtractedValues, ctx.Errors);
        }

        private static EntitySearchResultItem CreateCustomLocationSearchResult(EntityData entityData, ReadingContext context, ISearchContext ctx, string pathprefix = "")
        {
            // Like template results, the searched file serves as both the scene and the storage
            // resource; the path gets no prefix.
            return new EntitySearchResultItem(entityData.ID, pathprefix + entityData.Path, entityData.TypeResource, context.Resource, context.Resource, ctx.ExtractedValues, ctx.Errors);
        }

        /// <summary>
        /// Search in the document
        /// </summary>
        /// <param name="searchExpression"></param>
        /// <param name="documentToSearch"></param>
        /// <param name="documentStore"></param>
        /// <param name="result"></param>
        /// <returns></returns>
        private static Stack<TemplateReference> SearchInDocument(IEntitySearchExpression searchExpression, ResourceID documentToSearch, DocumentStore documentStore, EntitySearchResult result)
        {
            // Copies the scene's deduplicated references onto a new stack for the dependency pass.
            // A document that cannot be retrieved, or that has no scene entity, yields an empty
            // stack.
            var templateDependencies = new Stack<TemplateReference>();
            var document = documentStore.RetrieveDocument(documentToSearch);
            if (document != null && document.SceneEntity != null)
            {
                var templateRefs = SearchScene(document.SceneEntity, searchExpression, document, result, documentStore);
                foreach (var templateRef in templateRefs)
                {
                    templateDependencies.Push(templateRef);
                }
            }
            return templateDependencies;
        }

        /// <summary>
        /// Search in the scene
        /// </summary>
        /// <param name="scene"></param>
        /// <param name="searchExpression"></param>
        /// <param name="document"></param>
        /// <param name="result"></param>
        /// <param name="documentStore"></param>
        private static IEnumerable<TemplateReference> SearchScene(Scene scene, IEntitySearchExpression searchExpression, IEntityDocument document, EntitySearchResult result, DocumentStore documentStore)
        {
            var templates = new HashSet<TemplateReference>();
            foreach (var entity in scene.AllEntitiesRecursive)
            {
                // The scene root is itself part of AllEntitiesRecursive and is skipped, so only
                // entities below it are checked.
                if (entity == scene)
                {
                    continue;
                }
                if (IsTemplate(entity.TypeResource)) // a "brick" is also processed as a "template". A "brick" is a "template" used in "simulate" entities.
                {
                    var templateRef = new TemplateReference(GetSourceResourceId(entity.TypeResource), EntityTemplateUtil.GetTemplateSubPath(entity.TypeResource));
                    templates.Add(templateRef);
                }
                // Each entity gets a new context, and that context's extracted values and errors
                // go into the result item for that entity.
                var context = new EntitySearchContext(entity, documentStore);
                if (searchExpression.Check(context))
                {
                    result.AddItem(CreateSceneSearchResult(entity, document, context));
                }
            }
            return templates;
        }

        /// <summary>
        /// Searches templates. Templates implicitly referenced by other templates (e.g. from a <geometry file="Player/Adonis"/> element)
        /// are also considered.
        /// </summary>
        /// <param name="searchExpression"></param>
        /// <param name="templateDependencies"></param>
        /// <param name="documentStore"></param>
        /// <param name="result"></param>
        private static void SearchInTemplateDependencies(IEntitySearchExpression searchExpression, Stack<TemplateReference> templateDependencies, DocumentStore documentStore, EntitySearchResult result)
        {
            // Works depth-first: sub-templates found in a popped template are pushed onto the same
            // stack and searched before the older entries. The loop ends once the stack is empty.
            while (templateDependencies.Count > 0)
            {
                var templateSource = templateDependencies.Pop();
                var readingContext = documentStore.RetrieveReadingContext(templateSource.templateReference);
                // A reference whose file cannot be read is dropped without adding anything.
                if (readingContext != null)
                {
                    foreach (var entityData in readingContext.TopLevelEntities)
                    {
                        // The subpath picks the entity inside the file that forms the template;
                        // top-level entities for which no root is found are skipped.
                        var templateRoot = EntityTemplateUtil.FindTemplateRoot(entityData, templateSource.subpath);
                        if (templateRoot != null)
                        {
                            var subTemplates = SearchTemplate(searchExpression, readingContext, templateRoot, result, documentStore);
                            foreach (var template in subTemplates)
                            {
                                templateDependencies.Push(template);
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Search in specific template
        /// </summary>
        /// <param name="searchExpression"></param>
        /// <param name="readingContext"></param>
        /// <param name="templateRoot"></param>
        /// <param name="result"></param>
        /// <param name="documentStore"></param>
        private static IEnumerable<TemplateReference> SearchTemplate(IEntitySearchExpression searchExpression, ReadingContext readingContext, EntityData templateRoot, EntitySearchResult result, DocumentStore documentStore)
        {
            var templates = new HashSet<TemplateReference>();
            foreach (var entityData in templateRoot.AllEntitiesRecursive)
            {
                // The root itself is not recorded as a reference, because it is the template being
                // searched; it is still checked against the expression below.
                if (entityData != templateRoot && IsTemplate(entityData.TypeResource))
                {
                    var templateRef = new TemplateReference(GetSourceResourceId(entityData.TypeResource), EntityTemplateUtil.GetTemplateSubPath(entityData.TypeResource));
                    templates.Add(templateRef);
                }
                var context = new EntityDataSearchContext(entityData, documentStore);
                if (searchExpression.Check(context))
                {
                    // The prefix marks the path of these hits as coming from a referenced template
                    // rather than from the searched files.
                    result.AddItem(CreateTemplateSearchResult(entityData, readingContext, context, "ReferencedTemplate -> "));
                }
            }
            return templates;
        }
        /// <summary>
        /// Search in any custom location.
        /// </summary>
        /// <param name="searchExpression"></param>
        /// <param name="customLocations"></param>
        /// <param name="documentStore"></param>
        /// <param name="result"></param>
        private static Stack<TemplateReference> SearchInCustomLocations(IEntitySearchExpression searchExpression, Stack<TemplateReference> customLocations, DocumentStore documentStore, EntitySearchResult result)
        {
            var templateDependencies = new Stack<TemplateReference>();
            while (customLocations.Count > 0)
            {
                documentStore.ClearBrickCache();
                var file = customLocations.Pop();
                // Only the file's resource is used here: every top-level entity in the file is
                // searched, whatever subpath the reference holds.
                var readingContext = documentStore.RetrieveReadingContext(file.templateReference);
                if (readingContext != null)
                {
                    foreach (var entityData in readingContext.TopLevelEntities)
                    {
                        var refs = SearchCustomLocation(searchExpression, readingContext, entityData, result, documentStore);
                        foreach (var templateRef in refs)
                        {
                            templateDependencies.Push(templateRef);
                        }
                    }
                }
            }
            return templateDependencies;
        }
        /// <summary>
        /// Search in entity root
        /// </summary>
        /// <param name="searchExpression"></param>
        /// <param name="readingContext"></param>
        /// <param name="templateRoot"></param>
        /// <param name="result"></param>
        /// <param name="documentStore"></param>
        private static IEnumerable<TemplateReference> SearchCustomLocation(IEntitySearchExpression searchExpression, ReadingContext readingContext, EntityData templateRoot, EntitySearchResult result, DocumentStore documentStore)
        {
            var templates = new HashSet<TemplateReference>();
            foreach (var entityData in templateRoot.AllEntitiesRecursive)
            {
                // Unlike SearchTemplate, this does not exclude the root, so a top-level entity
                // whose type is a template is also queued for the dependency pass.
                if (IsTemplate(entityData.TypeResource))
                {
                    var templateRef = new TemplateReference(GetSourceResourceId(entityData.TypeResource), EntityTemplateUtil.GetTemplateSubPath(entityData.TypeResource));
                    templates.Add(templateRef);
                }
                var context = new EntityDataSearchContext(entityData, documentStore);
                if (searchExpression.Check(context))
                {
                    result.AddItem(CreateCustomLocationSearchResult(entityData, readingContext, context));
                }
            }
            return templates;
        }
        /// <summary>
        /// get the relevant resourceid
        /// </summary>
        /// <param name="ed"></param>
        /// <returns></returns>

        private static ResourceID GetSourceResourceId(ResourceID ed)
        {
            // Follows the resource to its innermost source and takes that source's root, which is
            // the resource later passed to RetrieveReadingContext.
            var templateResource = ed.InnermostSourceResourceID.Root;
            var resourceID = templateResource;
            return resourceID;

        }
        /// <summary>
        /// Find out whether a resource is a template
        /// </summary>
        /// <param name="resourceID"></param>
        /// <returns></returns>
        private static bool IsTemplate(ResourceID resourceID)
        {
            // Entity data without a type resource is not a template.
            if (resourceID == null)
                return false;
            // Checks the root of the innermost source rather than the resource itself, and
            // compares its extension with "template" ignoring case.
            var templateResource = resourceID.InnermostSourceResourceID.Root;
            if (string.Equals(templateResource.Extension, "template", StringComparison.OrdinalIgnoreCase))
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// Generate all documents in the locations.
        /// </summary>
        /// <param name="locations"></param>
        /// <returns></returns>
        private static IEnumerable<ResourceID> GetDocumentsInLocations(IEnumerable<string> locations)
        {
            // Joins the documents of every location in the given order; Locations must not be
            // null, because SelectMany throws on a null source.
            return locations.SelectMany(GetDocumentsInPath);
        }

        /// <summary>
        /// Generate all documents in the path
        /// </summary>
        /// <param name="path"></param>
        /// <returns></returns>
        private static IEnumerable<ResourceID> GetDocumentsInPath(string path)
        {
            // An existing file counts only if it has one of the four accepted extensions, compared
            // in lower case; any other file yields an empty array, and any path that is not a file
            // is treated as a folder.
            if (System.IO.File.Exists(path))
            {
                var extension = Path.GetExtension(path).ToLowerInvariant();
                if (extension == ".template" || extension == ".entity" || extension == ".include" || extension == ".brick")
                {
                    // Converts the file path to a resource ID through the resource database
                    // singleton.
                    return new[] { Singleton<ResourceDatabase>.Instance.ConvertFilePathToResourceID(path) };
                }
                return new ResourceID[0];
            }
            // Search for .entity and .template files and then recursively in subfolders.
            return GetDocumentsInFolder(path);
        }


        //---------------------------------------------------------
        // Helper methods to process different type of files.
        //---------------------------------------------------------

        private static IEnumerable<ResourceID> GetDocumentsInFolder(string folder)
        {
            // Runs lazily, so files are listed only as the caller enumerates. Within each folder,
            // .entity files come before .template files, and then each subfolder is walked
            // depth-first in turn.
            foreach (var file in Directory.GetFiles(folder, "*.entity"))
            {
                var path = file;
                var resourceID = Singleton<ResourceDatabase>.Instance.ConvertFilePathToResourceID(path);
                yield return resourceID;
            }
            foreach (var file in Directory.GetFiles(folder, "*.template"))
            {
                var path = file;
                var resourceID = Singleton<ResourceDatabase>.Instance.ConvertFilePathToResourceID(path);
                yield return resourceID;
            }
            // Search in sub-folders if any.
            foreach (var subFolder in Directory.GetDirectories(folder))
            {
                // Each nesting level passes its child's items on through its own iterator, so a
                // deep tree needs one iterator per level.
                foreach (var doc in GetDocumentsInFolder(subFolder))
                {
                    yield return doc;
                }
            }
        }
    }
}
