/*
 * Loads a document through DocumentFileManager and returns its reading context together with the
 * scene data tree the editor works on. A scene file supplies its own root. Any other file is
 * wrapped in a dummy scene context. For an include inserted into another resource, the sticky
 * includes found along that resource chain are also loaded and placed under the dummy root. The
 * sticky-include search reads files directly through EntityFile.LoadFile and disposes them, so
 * those lookups are never registered with the manager.
 */
using System.Linq;
using System.IO;
using System.Collections.Generic;
using System.Windows.Forms;

using Ex = RENNOTIX.Tools.Base.G2Exception;
using G2 = RENNOTIX.Tools.Base;
using EngineDataInterfaces = RENNOTIX.ToolsBase.Model.EngineInterface;

using RENNOTIX.Tools.CommandSystem;
using RENNOTIX.Tools.EntityModel;
using RENNOTIX.Tools.EntityModel.Serialization;
using RENNOTIX.Tools.EntityModel.ToFromXML;
using EM = RENNOTIX.Tools.EntityModel;
using RENNOTIX.Tools.Resource;
using EditorModel = RENNOTIX.Tools.Editor.Model;
using RENNOTIX.Tools.Editor.Model.Files;
using RENNOTIX.Tools.TypeSystem;
using RENNOTIX.Tools.G2Utility;
using DisposableUtil = RENNOTIX.Tools.G2Utility.DisposableUtil;

namespace RENNOTIX.Tools.Editor.Workspace {
    // ---------------------------------------------------------------------------------------------
    // File data I/O.  Applies edits to the scene data tree in order to map I/O data into the
    // workspace.
    static class EntityDataSerialization {

        public static ReadingContext LoadExpandedTemplate(ResourceID documentResource, DocumentFileManager fileManager, out EntitySceneData sceneEntityData) {
            var newFile = fileManager.LoadFile(documentResource);
            // Only scene files fit here: for any other context the as-cast yields null, and
            // reading SceneRoot then fails.
            var sceneContext = newFile as SceneReadingContext;
            G2.G2Debug.Assert(sceneContext != null);
            sceneEntityData = sceneContext.SceneRoot;
            return newFile;
        }

        // -----------------------------------------------------------------------------------------
        // Load file, and set internal variables.
        public static ReadingContext LoadEntitySceneData(ResourceID documentResource, DocumentFileManager fileManager, out EntitySceneData sceneEntityData, out SceneReadingContext dummyReadingContext) {
            var readingContext = fileManager.LoadFile(documentResource);

            G2.G2Debug.Assert(readingContext != null);

            var sceneContext = readingContext as SceneReadingContext;
            if (sceneContext != null) {
                sceneEntityData = sceneContext.SceneRoot;
                // A null dummy context tells the caller that the scene root came from the file
                // itself.
                dummyReadingContext = null;
                return readingContext;
            }

            // A non-scene file gets a dummy scene whose root stands in for the scene root it
            // lacks.
            dummyReadingContext = fileManager.CreateDummySceneContext(readingContext);
            G2.G2Debug.Assert(dummyReadingContext != null);

            var includeContext = readingContext as IncludeReadingContext;

            sceneEntityData = dummyReadingContext.SceneRoot;
            if (includeContext != null && !includeContext.InsertedIntoReference.IsEmpty) {
                foreach (var stickyIncludeResource in GetStickyIncludeResources(includeContext.InsertedIntoReference)) {
                    // Each sticky include is loaded through the manager, so it is registered with
                    // it. LoadFile asserts if that resource is already held.
                    var loadedStickyInclude = fileManager.LoadFile<IncludeReadingContext>(stickyIncludeResource);
                    var stickyIncludeData = loadedStickyInclude.IncludeRoot;
                    readingContext.Includes.Add(loadedStickyInclude);
                    // The include is recorded on the loaded context and also attached under the
                    // dummy root, so it appears in the displayed tree.
                    sceneEntityData.AddChild(stickyIncludeData);
                }
            }

            return readingContext;
        }

        /// <summary>
        /// Walks up the InsertedIntoReference chain to the first file that is not itself an
        /// inserted include, then yields that file's include references whose root is sticky. For
        /// example, include A inserted into include B, which is inserted into scene S, resolves to
        /// the sticky includes of S.
        /// </summary>
        private static IEnumerable<ResourceID> GetStickyIncludeResources(ResourceID parentResource) {
            var readingContext = EntityFile.LoadFile(parentResource);
            // In this iterator the using blocks stay open across yields, so each temporary context
            // lives until enumeration moves past it or the consuming foreach ends.
            using (readingContext.CreateDisposeGuard()) {
                var includeReadingContext = readingContext as IncludeReadingContext;
                if (includeReadingContext != null && !includeReadingContext.InsertedIntoReference.IsEmpty) {
                    foreach (var secondLevelResource in GetStickyIncludeResources(includeReadingContext.InsertedIntoReference))
                        yield return secondLevelResource;
                } else {
                    var includeReferences = readingContext.AllIncludeReferences.ToArray();
                    foreach (var includeReference in includeReferences) {
                        // The cast assumes each include reference loads as an include file; any
                        // other context throws InvalidCastException.
                        var includeContext = (IncludeReadingContext)EntityFile.LoadFile(includeReference.includeResource);
                        using (includeContext.CreateDisposeGuard()) {
                            if (includeContext.IncludeRoot.IsStickyIncludeRoot) {
                                yield return includeReference.includeResource;
                            }
                        }
                    }
                }
            }
        }
    }
}
