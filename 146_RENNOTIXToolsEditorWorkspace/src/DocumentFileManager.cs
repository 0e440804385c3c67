/*
 * Keeps the editor's open entity files in one HashSet and is the single route by which they enter
 * and leave it. The create and load methods build files through the static EntityFile factory and
 * pass them to Add. Add hooks each file's PropertyChanged and raises FileChanged with Added.
 * Remove disposes the file, drops it from the set, unhooks it and raises Removed. Property changes
 * on any held file are forwarded as FileChanged with Changed and the property name. After disposal
 * the set is null, so Add must not be called again.
 */
using System.Collections.Generic;
using System.Linq;
using System.IO;
using System.ComponentModel;
using G2 = RENNOTIX.Tools.Base;

using RENNOTIX.Tools.CommandSystem;
using RENNOTIX.Tools.EntityModel.Serialization;
using EM = RENNOTIX.Tools.EntityModel;
using EditorModel = RENNOTIX.Tools.Editor.Model;
using RENNOTIX.Tools.Editor.Model.Files;

using RENNOTIX.Tools.G2Utility;
using static RENNOTIX.Tools.G2Utility.DisposableUtil;

namespace RENNOTIX.Tools.Editor.Workspace {

    // ---------------------------------------------------------------------------------------------
    sealed class DocumentFileManager : ManagedStrictDisposable {

        // -----------------------------------------------------------------------------------------
        // NOTE: This is the same design offered by an IDE.  Somewhere we must externally manage 
        // all file data (including unsaved files not yet added to scene again).
        public bool IsFileLoaded(ResourceID resourceID) {
            // Linear scan comparing ResourceID: the set holds EntityFile objects, so a lookup by
            // ID has to walk every entry.
            return files.Any(file => file.ResourceID == resourceID);
        }

        // -----------------------------------------------------------------------------------------
        internal event FileManagerChangedHandler FileChanged;

        // -----------------------------------------------------------------------------------------
        // Create the new file structure based on attaching the File's root entity and properties to
        //    the scene.
        internal UnsavedFile CreateNewUnsavedFile(EditorModel.Scene scene) {
            // The file is attached to the scene before Add, so FileChanged listeners receive a
            // file that is already attached.
            var newFile = EntityFile.CreateNewUnsavedFile();
            newFile.Attach(scene);
            Add(newFile);
            return newFile;
        }

        internal BrickFile CreateNewBrickFile(ResourceID newbrickResourceID) {
            var brickFile = EntityFile.CreateNewBrickFile(newbrickResourceID);
            Add(brickFile);
            // Marked modified only after Add; if SetModified raises PropertyChanged, the handler
            // hooked in Add forwards it as a Changed event after the Added one.
            brickFile.SetModified(true);
            return brickFile;
        }

        internal SceneReadingContext LoadSceneFile(ResourceID resourceID) {
            return LoadFile<SceneReadingContext>(resourceID);
        }

        internal T LoadFile<T>(ResourceID resourceID) where T : ReadingContext {
            // Always loads with referenced bricks; if the loaded context is not a T, the cast
            // throws InvalidCastException.
            return (T)LoadFile(resourceID);
        }

        internal ReadingContext LoadFile(ResourceID resourceID, bool loadReferencedBricks = true) {
            // Loading the same resource twice would register two files with one ResourceID, so a
            // repeat load is treated as an error.
            G2.G2Debug.Assert(!IsFileLoaded(resourceID), "The file '{0}' has already been loaded. Something has gone wrong during file loading - contact a tools programmer.", resourceID);

            // Files already held are passed in keyed by ResourceID; ToDictionary throws
            // ArgumentException if two held files share an ID.
            var newFile = EntityFile.LoadFile(resourceID, files.ToDictionary(f => f.ResourceID), loadReferencedBricks);
            // Every file listed by AllEntityFiles is registered, not just the returned context's
            // own file.
            Add(newFile.AllEntityFiles());

            return newFile;
        }

        internal SceneReadingContext CreateDummySceneContext(ReadingContext readingContext) {
            SceneReadingContext sceneContext;
            // The generated scene file is registered only when CreateSceneDataFromRoot returns
            // true, but the out context is returned either way.
            if (readingContext.GetEntityFile().CreateSceneDataFromRoot(readingContext, out sceneContext)) {
                Add(sceneContext.GetEntityFile());
            }
            return sceneContext;
        }

        internal EntityFile AttachFileTo(EditorModel.Entity newFileRootEntity, ResourceID newFileResource) {
            var newFile = EntityFile.AttachFileTo(newFileRootEntity, newFileResource);
            Add(newFile);

            return newFile;
        }

        internal void DisposeFiles(IEnumerable<EntityFile> files) {
            foreach (var file in files) {
                Remove(file);
            }
        }

        internal void DisposeFile(EntityFile file) {
            Remove(file);
        }

        internal void DisposeAllFiles() {
            DisposeAllFiles(true, true);
        }

        internal void DisposeAllFiles(bool disposeStickyIncludes, bool disposeBricks) {
            if (files != null) {
                var numNotDeleted = 0;
                // Iterates a copy because Remove changes the set, and changing a HashSet while
                // enumerating it throws.
                var filesList = new List<EntityFile>(Files);
                SceneFile sceneFile = null;
                foreach (var file in filesList) {
                    // The scene file is held back here and removed only after every other file has
                    // been handled.
                    if (file.IsScene) {
                        sceneFile = file as SceneFile;
                        continue;
                    }

                    var isInclude = file.IsInclude;
                    var includeEntity = isInclude ? ((IncludeFile)file).RootEntity : null;

                    // Sticky include roots are kept unless disposeStickyIncludes is set. Bricks,
                    // and includes whose containing brick file is not a SceneFile, are kept unless
                    // disposeBricks is set. For example, DisposeAllFiles(false, true) keeps only
                    // the sticky includes.
                    var isStickyInclude = !disposeStickyIncludes && isInclude && includeEntity.IsStickyIncludeRoot;
                    var isBrick = !disposeBricks && file.IsBrick && !file.IsScene;
                    var isBrickInclude = !disposeBricks &&
                                         isInclude &&
                                         !(includeEntity.ContainingBrickFile is SceneFile);

                    if (isStickyInclude || isBrick || isBrickInclude) {
                        numNotDeleted++;
                        continue;
                    }

                    Remove(file);
                }
                if (sceneFile != null) Remove(sceneFile);
                // Only the skipped files may remain; the scene file is removed in every case.
                G2.G2Debug.Assert(files.Count == numNotDeleted);
            }

            if (nullStorageManager != null) {
                nullStorageManager.Dispose();
                nullStorageManager = null;
            }
        }

        internal IEnumerable<EntityFile> Files {
            get {
                return files;
            }
        }
      
        protected override void DisposeManagedResources() {
            DisposeAllFiles();
            // With the set nulled, a later DisposeAllFiles skips the file loop, while a later Add
            // would fail on the null set.
            files = null;
        }

        // -----------------------------------------------------------------------------------------
        // Construction
        public DocumentFileManager() {
        }

        // -----------------------------------------------------------------------------------------
        // EntityFile events
        private void OnFilePropertyChanged(object sender, PropertyChangedEventArgs e) {
            RaiseFileChanged((EntityFile)sender, FileChangeType.Changed, e.PropertyName);
        }

        private void RaiseFileChanged(EntityFile doc, FileChangeType change, string propertyName) {
            // With no subscribers the event field is null, so the call is skipped.
            if (FileChanged != null) FileChanged(doc, change, propertyName);
        }

        internal void Add(IEnumerable<EntityFile> entityFiles) {
            foreach (var entityFile in entityFiles) Add(entityFile);
        }

        internal void Add(EntityFile newFile) {
            // Attach the handler.
            newFile.PropertyChanged += new PropertyChangedEventHandler(OnFilePropertyChanged);
            files.Add(newFile);

            // Notify listeners.
            RaiseFileChanged(newFile, FileChangeType.Added, null);
        }

        private void Remove(EntityFile file) {
            // The file is disposed while it is still in the set and still hooked, so any
            // PropertyChanged raised during disposal is still forwarded.
            EntityFile.DisposeFile(file);

            // Remove
            files.Remove(file);

            // Disconnect the handler.
            file.PropertyChanged -= new PropertyChangedEventHandler(OnFilePropertyChanged);

            RaiseFileChanged(file, FileChangeType.Removed, null);
        }

        // -----------------------------------------------------------------------------------------
        // Private data
        private HashSet<EntityFile> files = new HashSet<EntityFile>();

        static EntityFile nullStorageManager = null;
    } // DocumentFileManager

} // RENNOTIX.Tools.Editor.Workspace
