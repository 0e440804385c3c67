/*
 * Keeps one editable scene together with the entity files it is stored in (the main file plus
 * include, brick and unsaved files held by a DocumentFileManager), and keeps the two in step. A
 * document starts empty from CreateNewDocument or is filled from reading contexts by InsertScene
 * or InsertSingleRoot. Each of these sets MainFile, builds entity proxies, attaches include roots
 * and only then subscribes to the scene's events. Scene edits mark the owning files modified, and
 * file-manager notifications are passed on as document events. Commands run through the document's
 * CommandContext nest a transaction counter, and saving goes through a single FileTransaction,
 * either as a normal save or to recovery.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Text;
using RENNOTIX.Base.Model.Errors;
using RENNOTIX.Base.Model.Progress;
using RENNOTIX.ToolsBase.Controls;
using RENNOTIX.Tools.Base;
using RENNOTIX.Tools.CommandSystem;
using RENNOTIX.Tools.Editor.Model;
using RENNOTIX.Tools.Editor.Model.Constraints;
using RENNOTIX.Tools.Editor.Model.Files;
using RENNOTIX.Tools.EntityModel;
using RENNOTIX.Tools.EntityModel.Serialization;
using RENNOTIX.Tools.G2Utility;
using RENNOTIX.Tools.Resource;
using RENNOTIX.Tools.Selection;
using RENNOTIX.Tools.Services;
using RENNOTIX.Tools.Trace;
using RENNOTIX.Tools.TypeSystem;
using RENNOTIX.Tools.UserDialog;
using RENNOTIX.Apps.Editor.Model.Errors;
using RENNOTIX.ToolsBase.Model.PluginServices;
using RENNOTIX.Editor.Services;
using CommandContext = RENNOTIX.Tools.CommandSystem.CommandContext;

namespace RENNOTIX.Tools.Editor.Workspace
{
    /// <summary>
    /// Dispose(bool) below does its work only when disposing and not already disposed, so a second
    /// Dispose call does nothing.
    /// </summary>
    public class EntityDocument : RENNOTIX.Tools.G2Utility.DisposableUtil.StrictDisposable, IEntityDocument, INotifyPropertyChanged
    {
        public event GenericDelegates.VoidFunc BeginningBulkChange;
        public event GenericDelegates.VoidFunc EndedBulkChange;
        public event EntityFileChangedHandler EntityFileChanged;
        public event EntityFileAddedHandler EntityFileAdded;
        public event EntityFileRemovedHandler EntityFileRemoved;
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Root scene proxy. It is replaced by InsertScene and InsertSingleRoot and set to null by
        /// Dispose, so members that read it need a document that has been set up and not disposed.
        /// </summary>
        private Scene scene;

        private readonly DocumentFileManager fileManager = new DocumentFileManager();
        /// <summary>
        /// Written only through the MainFile setter, so its property-change notifications fire,
        /// except in Dispose, which clears it directly.
        /// </summary>
        private EntityFile mainFile;
        /// <summary>
        /// Set for the length of SaveAllFiles. While it is set, fileManager_FileChanged returns
        /// early and save-time file notifications are not passed on.
        /// </summary>
        private readonly ScopeFlag ignoreFileChanged = new ScopeFlag();
        /// <summary>
        /// Activate makes this context current. Its CommandBeginning and CommandEnded events drive
        /// BeginTransaction and EndTransaction.
        /// </summary>
        private readonly CommandContext commandContext = new CommandContext();
        private G2DocumentType documentType;
        /// <summary>
        /// Nesting depth of open transactions. Zero means none is open, and the root events fire
        /// only on the 0→1 and 1→0 steps.
        /// </summary>
        private int transactionCounter;

        /// <summary>
        /// The constructor only wires handlers and leaves scene null. Callers must follow it with
        /// SetupEmptyDocument, InsertScene or InsertSingleRoot before the scene-based members are
        /// used.
        /// </summary>
        internal EntityDocument()
        {
            fileManager.FileChanged += fileManager_FileChanged;
            commandContext.CommandBeginning += commandContext_CommandBeginning;
            // EndTransaction already has the handler's shape. The begin side needs an adapter
            // because that event passes the command name.
            commandContext.CommandEnded += EndTransaction;
        }

        public static EntityDocument CreateNewDocument()
        {
            EntityDocument document = new EntityDocument();
            document.SetupEmptyDocument();
            return document;
        }

        /// <summary>
        /// The scene has to exist before the unsaved file is created for it. Callbacks are
        /// registered last because RegisterSceneCallbacks subscribes on the scene field.
        /// </summary>
        private void SetupEmptyDocument()
        {
            scene = Scene.CreateScene();
            MainFile = fileManager.CreateNewUnsavedFile(scene);
            RegisterSceneCallbacks();
        }

        internal void InsertSingleRoot(ReadingContext readingContext, string rootEntityName)
        {
            // The cast throws unless the context is a SceneReadingContext.
            SceneReadingContext inCastedTemplate = (SceneReadingContext)readingContext;
            EntitySceneData sceneRoot = inCastedTemplate.SceneRoot;
            // MainFile is assigned first, so listeners get the new resource and name before any
            // entities are built.
            MainFile = readingContext.GetEntityFile();

            // Unresolved entities go in as temporary children of the root before proxies are
            // created over that root.
            HandleUnresolvedEntities(readingContext, sceneRoot);
            Scene.CreateEntityProxiesSingleRoot(sceneRoot, rootEntityName);
            AttachReadingContext(readingContext);
            // GetProxy is called only after CreateEntityProxiesSingleRoot has built the proxies.
            // The scene field switches to the loaded root here, and the callbacks are attached to
            // it below.
            scene = Entity.GetProxy(sceneRoot);

            // An empty transaction scope is opened and closed on this document once the loaded
            // data is in place.
            using (new TransactionScope(this))
            {
            }

            RegisterSceneCallbacks();
        }

        /// <summary>
        /// There are two modes. With a dummy context, the root comes from the dummy, and bricks
        /// come from readingContext only when it is a BrickReadingContext. Without one,
        /// readingContext must be a SceneReadingContext and supplies both the root and its loaded
        /// bricks.
        /// </summary>
        internal void InsertScene(ReadingContext readingContext, SceneReadingContext dummyReadingContext)
        {
            EntitySceneData sceneRoot;
            // Starts as an empty array, so the attach and register loops below do nothing when
            // there are no bricks.
            IEnumerable<BrickReadingContext> loadedBricks = new BrickReadingContext[] { };
            if (dummyReadingContext != null)
            {
                sceneRoot = dummyReadingContext.SceneRoot;
                BrickReadingContext asBrick = readingContext as BrickReadingContext;
                if (asBrick != null)
                    loadedBricks = asBrick.AllBricks;
            }
            else
            {
                SceneReadingContext scene = (SceneReadingContext)readingContext;
                sceneRoot = scene.SceneRoot;
                loadedBricks = scene.LoadedBricks;
            }
            MainFile = readingContext.GetEntityFile();

            HandleUnresolvedEntities(readingContext, sceneRoot);
            Scene.CreateEntityProxies(sceneRoot);
            // Include roots are attached in order: first the dummy's, then the main context's,
            // then each loaded brick's.
            if (dummyReadingContext != null)
                AttachReadingContext(dummyReadingContext);
            AttachReadingContext(readingContext);
            AttachReadingContexts(loadedBricks);
            scene = Entity.GetProxy(sceneRoot);

            // Bricks are registered on the new scene proxy, so this has to come after scene is
            // reassigned. Each brick context's file is cast to BrickFile.
            foreach (BrickReadingContext brick in loadedBricks)
                scene.RegisterBrick((BrickFile)brick.GetEntityFile());

            using (new TransactionScope(this))
            {
            }

            RegisterSceneCallbacks();
        }

        private void RegisterSceneCallbacks()
        {
            scene.EntitiesModified += Scene_HandleEntitiesModified;
            scene.HierarchyChanged += Scene_HierarchyChanged;
        }

        /// <summary>
        /// Mirrors RegisterSceneCallbacks. Dispose calls it only when scene is non-null.
        /// </summary>
        private void UnregisterSceneCallbacks()
        {
            scene.EntitiesModified -= Scene_HandleEntitiesModified;
            scene.HierarchyChanged -= Scene_HierarchyChanged;
        }

        /// <summary>
        /// Installs this document's command context globally, so commands run after this call open
        /// and close transactions on this document.
        /// </summary>
        public void Activate()
        {
            CommandManager.SetCommandContext(commandContext);
        }

        /// <summary>
        /// Teardown order: stop listening to the scene, unhook and dispose the file manager, unhook
        /// the command context, then drop selection and proxy back-pointers and detach the root's
        /// children. The fields are nulled last.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing && !IsDisposed)
            {
                if (scene != null)
                {
                    UnregisterSceneCallbacks();
                }

                if (fileManager != null)
                {
                    fileManager.FileChanged -= fileManager_FileChanged;
                    fileManager.Dispose();
                }

                commandContext.CommandBeginning -= commandContext_CommandBeginning;
                commandContext.CommandEnded -= EndTransaction;

                if (scene != null)
                {
                    // The recursive entity set is copied into a list once and used for both the
                    // selection removal and the proxy-map clearing.
                    var allEntitiesRecursive = new List<Entity>(scene.AllEntitiesRecursive);

                    Singleton<SelectionManager>.Instance.RemoveRange(allEntitiesRecursive);

                    // Clear IEntityProxy back-pointers.
                    Entity.ClearProxyMap(allEntitiesRecursive);

                    // Sets Parent to null on each direct child of the scene's entity data.
                    foreach (EntityData child in scene.EntityData.Children)
                        child.Parent = null;
                }

                scene = null;
                mainFile = null;
            }
        }

        /// <summary>
        /// Hangs every unresolved entity from the reading context under the given scene data as
        /// temporary children.
        /// </summary>
        private static void HandleUnresolvedEntities(ReadingContext readingContext, EntitySceneData scene)
        {
            scene.AddChildrenTemporary(readingContext.AllUnresolvedEntities);
        }

        /// <summary>
        /// Does nothing for a document that is already unsaved. Otherwise it unregisters all
        /// bricks, disposes every file and rebinds the scene to a new unsaved file marked modified,
        /// all between the bulk-change events, and then shows an information notice.
        /// </summary>
        public void MakeSceneOffline()
        {
            if (MainFile is UnsavedFile)
                return;

            RaiseBeginningBulkChange();
            SceneEntity.UnregisterAllBricks();
            fileManager.DisposeAllFiles();
            MainFile = fileManager.CreateNewUnsavedFile(scene);
            MainFile.SetModified(true);
            RaisePropertyChanged("IsModified");
            RaiseEndedBulkChange();
            DisposableSingleton<ErrorManager>.Instance.NonModalEventNotification(Severity.Information, "Offline mode", "Current scene has changed to unsaved");
        }

        /// <summary>
        /// Runs only when some file has changed since the last recovery save. SaveAllFiles, given
        /// the recovery information, then picks files by IsModifiedSinceLastRecovery rather than
        /// IsModified.
        /// </summary>
        public void SaveModifiedFilesToRecovery()
        {
            if (AllFiles.Any(file => file.IsModifiedSinceLastRecovery))
            {
                FileRecovery recovery = DisposableSingleton<Workspace>.Instance.FileRecovery;
                var recoveryInformation = recovery.SaveRecoveryInformationForMainFile(mainFile);

                RaiseBeginningBulkChange();
                SaveAllFiles(recoveryInformation);
                recoveryInformation.MarkFinishedSaving();
                RaiseEndedBulkChange();
            }
        }

        /// <summary>
        /// Storage changes when the document is unsaved or the target differs from the main
        /// resource; otherwise it is a plain save. For example, an unsaved document always goes
        /// through ChangeStorageToNewFile first. On success the result lists the resource IDs that
        /// were written.
        /// </summary>
        public Result<IEnumerable<ResourceID>> SaveToResource(ResourceID newDocumentResource)
        {
            // Change storage if requested.
            if (MainFile is UnsavedFile || newDocumentResource != MainFile.ResourceID)
                if (!ChangeStorageToNewFile(newDocumentResource))
                    return Result.Failure("Can't save as different file");

            return SaveAllFiles(null);
        }

        /// <summary>
        /// Requires a saved scene whose main file is a BrickFile. The new brick file is created by
        /// the file manager and registered on the scene.
        /// </summary>
        public void CreateEmptyBrick(ResourceID newBrickResourceId)
        {
            G2Debug.Require(!(scene.StorageManager is UnsavedFile), "Creating an empty brick in an unsaved scene or an include opened as a scene is not allowed.");
            G2Debug.Require(MainFile is BrickFile, "Creating an empty brick in a scene opened from an include file is not allowed.");

            var brickFile = fileManager.CreateNewBrickFile(newBrickResourceId);
            scene.RegisterBrick(brickFile);
        }

        /// <summary>
        /// Same preconditions as CreateEmptyBrick. Prepare gathers errors for all requested bricks.
        /// If it fails, each error is traced, one dialog is shown and Execute is never called. The
        /// operation is disposed on every path.
        /// </summary>
        public void LoadBricks(IEnumerable<ResourceID> brickResourceIds)
        {
            G2Debug.Require(!(scene.StorageManager is UnsavedFile), "Loading bricks into an unsaved scene or an include opened as a scene is not allowed.");
            G2Debug.Require(MainFile is BrickFile, "Loading bricks into scene opened from an include file is not allowed.");

            using (WaitCursor.Show())
            using (Progress.Start("Loading document", 0, 1))
            using (var operation = new InsertBrickFilesOperation(this, fileManager))
            {
                if (!operation.Prepare(brickResourceIds))
                {
                    foreach (string error in operation.Errors)
                        TraceSink.TraceError("Editor", error);
                    Dialog.ShowError("One or more bricks failed loading.\nCheck the Trace Viewer for more details.");
                    return;
                }
                operation.Execute();
            }
        }

        public void UnloadBricks(IEnumerable<ResourceID> brickResourceIds)
        {
            // Select is lazy, so FindBrick runs for each ID only while the other overload
            // enumerates.
            var brickFiles = brickResourceIds.Select(rid => scene.FindBrick(rid));
            UnloadBricks(brickFiles);
        }

        /// <summary>
        /// Steps for each brick, in order: snapshot its roots, dispose the include files it reaches
        /// recursively, detach the roots, drop its brick references, unregister it from the scene,
        /// detach its property overrides and override deletes, and finally dispose the brick file
        /// itself.
        /// </summary>
        public void UnloadBricks(IEnumerable<BrickFile> brickFiles)
        {
            foreach (BrickFile brickFile in brickFiles)
            {
                // The roots are snapshotted before any detaching, so the detach below acts on the
                // roots as they were when this brick's unload began.
                var rootsInThisBrick = brickFile.RootEntities.ToArray();

                fileManager.DisposeFiles(brickFile.IncludeReferencesRecursive);

                Entity.DetachEntitiesFromParents(rootsInThisBrick);
                brickFile.DetachAllBrickReferences(); // Even include files can depend on other bricks.
                scene.UnregisterBrick(brickFile);

                brickFile.DetachPropertyOverrides(scene);
                brickFile.DetachOverrideDeletes(scene);

                fileManager.DisposeFile(brickFile);
            }
        }

        /// <summary>
        /// Pass-through to the BrickFile. The document adds nothing to reference changes.
        /// </summary>
        public void AddBrickReferences(BrickFile from, IEnumerable<BrickFile> to)
        {
            from.AddBrickReferences(to);
        }

        public void RemoveBrickReferences(BrickFile from, IEnumerable<BrickFile> to)
        {
            from.RemoveBrickReferences(to);
        }

        /// <summary>
        /// Unlike InsertScene, this merges into the existing scene. Proxies are made for the
        /// unresolved entities, include roots are attached, parents are resolved against the
        /// scene's entity lookup, and whatever is left goes under the scene as temporary children.
        /// Each brick file's overrides and override deletes are then attached to the scene.
        /// </summary>
        internal void InsertBrick(BrickReadingContext readingContext)
        {
            Scene.CreateEntityProxies(readingContext.AllUnresolvedEntities);
            AttachReadingContext(readingContext);
            AttachReadingContexts(readingContext.LoadedBricks);
            readingContext.ResolveParentsExternally(scene.EntityData.EntityLookup);
            HandleUnresolvedEntities(readingContext, scene.EntityData);

            foreach (var file in readingContext.AllBrickFiles())
            {
                file.AttachPropertyOverrides(scene);
                file.AttachOverrideDeletes(scene);
            }

            using (new TransactionScope(this))
            {
            }
        }

        /// <summary>
        /// Puts a new include file between the entity's current storage and the includes directly
        /// below it. Example: storage S references I1 and I2 under the root; afterwards S
        /// references New, New references I1 and I2, and S, New, I1 and I2 are all marked modified.
        /// </summary>
        public void CreateInclude(Entity newIncludeRoot, ResourceID newIncludeResourceID)
        {
            var currentStorage = newIncludeRoot.StorageManager;
            // The storage and the includes below are captured before AttachFileTo, so they
            // describe the layout as it was before the new file existed.
            var existingIncludes = EntityFile.GetIncludeFilesDirectlyBelowEntity(newIncludeRoot).ToArray();

            IncludeFile newIncludeFile = (IncludeFile)fileManager.AttachFileTo(newIncludeRoot, newIncludeResourceID);
            currentStorage.AddIncludeReference(newIncludeFile);

            currentStorage.RemoveIncludeReferences(existingIncludes);
            newIncludeFile.AddIncludeReferences(existingIncludes);

            newIncludeFile.SetModified(true);
            currentStorage.SetModified(true);
            foreach (IncludeFile existingInclude in existingIncludes)
                existingInclude.SetModified(true);
        }

        /// <summary>
        /// Reverses CreateInclude. The parent's storage adopts the removed file's include
        /// references before that file is disposed. Example: P references R and R references A and
        /// B; afterwards P references A and B. The entity must be the root of its file, and this is
        /// asserted.
        /// </summary>
        public void RemoveInclude(Entity includeRoot)
        {
            var currentStorage = includeRoot.Parent.StorageManager;
            var fileToRemove = (IncludeFile)includeRoot.StorageManager;
            G2Debug.Assert(fileToRemove.RootEntity == includeRoot, string.Format("The entity '{0}' is not the root entity of a file.", includeRoot.Name));

            // Read before DisposeFile, because the removed file's references are handed to the
            // parent.
            var includesBelowRemovedInclude = fileToRemove.IncludeReferences;
            currentStorage.RemoveIncludeReference(fileToRemove);
            currentStorage.AddIncludeReferences(includesBelowRemovedInclude);

            fileManager.DisposeFile(fileToRemove);
            currentStorage.SetModified(true);
            foreach (IncludeFile existingInclude in includesBelowRemovedInclude)
                existingInclude.SetModified(true);

            RaisePropertyChanged("IsModified");
        }


        public static void AttachReadingContexts(IEnumerable<ReadingContext> readingContexts)
        {
            foreach (ReadingContext thisReadingContext in readingContexts)
                AttachReadingContext(thisReadingContext);
        }

        /// <summary>
        /// Adds the root entities of every include context reachable from this context.
        /// </summary>
        public static void AttachReadingContext(ReadingContext thisReadingContext)
        {
            foreach (ReadingContext context in thisReadingContext.AllIncludes)
                context.AddRootEntities();
        }


        /// <summary>
        /// Unsaved documents are shown as "Untitled"; saved ones use the main resource's
        /// CharacteristicName.
        /// </summary>
        public string Name
        {
            get
            {
                if (!IsUnsaved)
                    return MainResource.CharacteristicName;

                return "Untitled";
            }
        }

        /// <summary>
        /// True when any file is modified, and false when the file manager holds no files.
        /// </summary>
        public bool IsModified
        {
            get
            {
                return AllFiles.Any(file => file.IsModified);
            }
        }

        public bool IsModifiedSinceLastRecovery
        {
            get
            {
                return AllFiles.Any(file => file.IsModifiedSinceLastRecovery);
            }
        }

        public bool IsUnsaved
        {
            get { return MainFile is UnsavedFile; }
        }

        public Scene SceneEntity
        {
            get { return scene; }
        }

        public G2DocumentType DocumentType
        {
            get { return documentType; }
            set { documentType = value; }
        }

        public IEnumerable<Entity> RootEntities
        {
            get { return MainFile.RootEntities; }
        }

        internal DocumentFileManager FileManager
        {
            get { return fileManager; }
        }

        public ResourceID MainResource
        {
            get { return MainFile.ResourceID; }
        }

        /// <summary>
        /// Every assignment asserts a non-null value, records the resource for crash reports and
        /// raises four notifications, because Name, IsModified and IsUnsaved are all derived from
        /// the main file.
        /// </summary>
        public EntityFile MainFile
        {
            get
            {
                return mainFile;
            }
            private set
            {
                G2Debug.Assert(value != null);

                mainFile = value;
                CrashHandler.SetCustomState("MainResource", value.ResourceID.ToString());
                RaisePropertyChanged("MainResource");
                RaisePropertyChanged("Name");
                RaisePropertyChanged("IsModified");
                RaisePropertyChanged("IsUnsaved");
            }
        }

        public IEnumerable<ResourceID> IncludeFileResources
        {
            get { return AllFiles.OfType<IncludeFile>().Select(file => file.ResourceID); }
        }

        public IEnumerable<ResourceID> ModifiedResources
        {
            get { return AllFiles.Where(file => file.IsModified).Select(file => file.ResourceID); }
        }

        /// <summary>
        /// Rejects the "include" extension with a specific hint and any extension other than entity
        /// or template with a general error; both return false before any file is touched.
        /// Otherwise it drops all files and attaches a new main file to the scene root, marked
        /// modified.
        /// </summary>
        private bool ChangeStorageToNewFile(ResourceID newStorageResource)
        {
            if (newStorageResource.Extension == "include")
            {
                Dialog.ShowError("Cannot save directly as include file, use Edit->Create Include instead.");
                return false;
            }

            string[] entityExtensions = new[] { "entity", "template" };
            if (!entityExtensions.Contains(newStorageResource.Extension))
            {
                Dialog.ShowError("Unknown file extension, unable to change storage");
                return false;
            }

            // Save the brick references before disposing all files
            IEnumerable<BrickFile> brickReferences = null;
            // If the old main file was a brick, it is unregistered and its brick references are
            // kept so they can be restored after the files are disposed.
            if (MainFile is BrickFile)
            {
                scene.UnregisterBrick(MainFile as BrickFile);
                brickReferences = (MainFile as BrickFile).BrickReferences;
            }

            fileManager.DisposeAllFiles(false, false);

            if (entityExtensions.Contains(newStorageResource.Extension))
            {
                // If the new main file is also a BrickFile, the saved references are added back to
                // it.
                MainFile = fileManager.AttachFileTo(SceneEntity, newStorageResource);

                // If we saved the document into a brick scene, then recover the brick references
                if (MainFile is BrickFile && brickReferences != null)
                    (MainFile as BrickFile).AddBrickReferences(brickReferences);

                MainFile.SetModified(true);
            }
            else
            {
                Dialog.ShowError("Unknown file extension, unable to change storage");
                return false;
            }

            return true;
        }

        public event TransactionDelegate RootTransactionBegun;

        /// <summary>
        /// Only the outermost call raises RootTransactionBegun. Example: Begin, Begin, End, End
        /// raises one Begun and one Ended event.
        /// </summary>
        public void BeginTransaction()
        {
            if (transactionCounter == 0)
                RaiseRootTransactionBegun();

            transactionCounter++;
        }

        public event TransactionDelegate RootTransactionEnded;

        /// <summary>
        /// The counter is decremented before the check, so RootTransactionEnded fires on the call
        /// that brings it back to zero.
        /// </summary>
        public void EndTransaction()
        {
            transactionCounter--;
            if (transactionCounter == 0)
                RaiseRootTransactionEnded();
        }

        public bool IsTransactionInProgress
        {
            get { return transactionCounter != 0; }
        }

        public IEnumerable<EntityFile> AllFiles
        {
            get { return fileManager.Files; }
        }

        /// <summary>
        /// Marks the storage file of each modified entity. SetModified's return value decides
        /// whether to notify, so a batch raises IsModified at most once and only when some file's
        /// state turned.
        /// </summary>
        private void Scene_HandleEntitiesModified(IEnumerable<Entity> entities)
        {
            bool isModifiedChanged = false;
            foreach (Entity entity in entities)
            {
                EntityFile file = entity.StorageManager;
                G2Debug.Assert(file != null, string.Format("The modified entity '{0}' is not attached to a file!", entity.Name));

                if (file.SetModified(true))
                    isModifiedChanged = true;
            }

            if (isModifiedChanged)
                RaisePropertyChanged("IsModified");
        }

        /// <summary>
        /// On removal, any selected entity whose ancestor-or-self is among the removed ones is
        /// deselected, which also covers descendants. The HashSet keeps each ancestor test a
        /// lookup.
        /// </summary>
        private static void Scene_HierarchyChanged(EntitySceneData.HierarchyChangeType changeType, Entity oldParent, Entity newParent, IEnumerable<Entity> entities)
        {
            if (changeType == EntitySceneData.HierarchyChangeType.Remove)
            {
                // deselect all removed entities and their descendants
                var removedEntities = new HashSet<Entity>(entities);
                Singleton<SelectionManager>.Instance.RemoveWhere<Entity>(entity => entity.AncestorsAndSelf.Any(removedEntities.Contains));
            }
        }

        private void RaisePropertyChanged(string name)
        {
            if (PropertyChanged != null)
                PropertyChanged(this, new PropertyChangedEventArgs(name));
        }

        /// <summary>
        /// One failed file save, kept so that all failures can be reported together after the loop.
        /// </summary>
        private struct FileSaveError
        {
            public ResourceID resourceID;
            public Exception exception;
        }

        /// <summary>
        /// Normal saves choose files by IsModified and recovery saves by
        /// IsModifiedSinceLastRecovery, with RecoveryInformation.Global set during the writes.
        /// Access and IO errors are collected and the loop continues. Any other exception cancels
        /// the transaction and is rethrown. Collected errors cancel the transaction and return a
        /// failure, and no flags are cleared. Example: of three files, the second throws
        /// IOException; the other two are written, but the result is a failure and all three stay
        /// modified.
        /// </summary>
        private Result<IEnumerable<ResourceID>> SaveAllFiles(RecoveryInformation recoveryInformationOrNull)
        {
            bool usingRecovery = (recoveryInformationOrNull != null);
            // Global is cleared in the finally block below, so it does not outlive the writes even
            // when an exception is rethrown.
            RecoveryInformation.Global = recoveryInformationOrNull;

            var errors = new List<FileSaveError>();
            var savedFiles = new HashSet<ResourceID>();
            // ToArray fixes the file set before saving, so the flag clearing below covers exactly
            // the files that were written.
            var filesToSave = AllFiles.Where(file => usingRecovery ? file.IsModifiedSinceLastRecovery : file.IsModified).ToArray();

            using (ignoreFileChanged.Set())
            {
                using (FileTransaction transaction = new FileTransaction("SaveAllFiles"))
                {
                    // Save out all files that need saving.
                    // Don't set files unmodified here, it must be an atomic operation with the .brick save if the file is in a scene.
                    try
                    {
                        foreach (EntityFile file in filesToSave)
                        {
                            try
                            {
                                EntityFile.SaveFile(file);
                                savedFiles.Add(file.ResourceID);
                            }
                            catch (UnauthorizedAccessException ex)
                            {
                                errors.Add(new FileSaveError { resourceID = file.ResourceID, exception = ex });
                            }
                            catch (System.IO.IOException ex)
                            {
                                errors.Add(new FileSaveError { resourceID = file.ResourceID, exception = ex });
                            }
                            catch (Exception ex)
                            {
                                transaction.Cancel(string.Format("Exception occured: {0}", ex.Message));
                                throw;
                            }
                        }
                    }
                    finally
                    {
                        RecoveryInformation.Global = null;
                    }

                    if (errors.Count > 0)
                    {
                        StringBuilder builder = new StringBuilder("Saving the following files failed and caused the entire save operation to be cancelled:\n");
                        foreach (FileSaveError error in errors)
                            builder.AppendFormat("{0} ({1})\n", error.resourceID, error.exception.Message);

                        // Recovery saves do not show a dialog; they report only through the
                        // returned failure.
                        if (!usingRecovery)
                            Dialog.ShowError("No files were saved.\n\n" + builder);

                        transaction.Cancel(builder.ToString());
                        savedFiles.Clear();
                        return Result.Failure(builder.ToString());
                    }
                }

                // Mark the files whose save succeeded as unmodified.
                foreach (EntityFile file in filesToSave)
                {
                    // The flags are cleared only after the FileTransaction block has closed
                    // without errors, and only the flag matching the save mode is reset.
                    if (usingRecovery)
                        file.IsModifiedSinceLastRecovery = false;
                    else
                        file.SetModified(false);

                    file.UpdateResourceState();
                }

                // A recovery save leaves IsModified untouched, so it raises no notification.
                if (!usingRecovery)
                    RaisePropertyChanged("IsModified");
            }

            return Result.Success<IEnumerable<ResourceID>>(savedFiles);
        }

        private void RaiseRootTransactionBegun()
        {
            if (RootTransactionBegun != null)
                RootTransactionBegun(this);
        }

        private void RaiseRootTransactionEnded()
        {
            if (RootTransactionEnded != null)
                RootTransactionEnded(this);
        }

        void commandContext_CommandBeginning(string name)
        {
            BeginTransaction();
        }

        /// <summary>
        /// Passes file-manager notifications on as document events, unless a save is in progress. A
        /// Changed notification also raises the document's IsModified when the changed property is
        /// IsModified.
        /// </summary>
        void fileManager_FileChanged(EntityFile file, FileChangeType change, string propertyName)
        {
            if (ignoreFileChanged)
                return;

            switch (change)
            {
                case FileChangeType.Changed:
                    if (propertyName == "IsModified")
                        RaisePropertyChanged("IsModified");
                    if (EntityFileChanged != null)
                        EntityFileChanged(this, file, propertyName);
                    break;
                case FileChangeType.Added:
                    if (EntityFileAdded != null)
                        EntityFileAdded(this, file);
                    break;
                case FileChangeType.Removed:
                    if (EntityFileRemoved != null)
                        EntityFileRemoved(this, file);
                    break;
                // Any FileChangeType value outside the three handled ones fails a debug check and
                // is otherwise ignored.
                default:
                    G2Debug.Fail("Unexpected change value " + change);
                    break;
            }
        }

        private void RaiseBeginningBulkChange()
        {
            if (BeginningBulkChange != null)
                BeginningBulkChange();
        }

        private void RaiseEndedBulkChange()
        {
            if (EndedBulkChange != null)
                EndedBulkChange();
        }

        /// <summary>
        /// Used as a method group when TryEnsureModified builds its resource set.
        /// </summary>
        static ResourceID GetResource(Entity entity)
        {
            return entity.StoredInResource;
        }

        /// <summary>
        /// Wraps the entity's storage file in a ConstraintResult and reports only whether the check
        /// allowed it.
        /// </summary>
        public bool TryEnsureModifiable(Entity entity)
        {
            ConstraintResult constraintResult = new ConstraintResult();
            constraintResult.AddFilesToCheckOut(entity.StorageManager);
            return TryEnsureModifiable(constraintResult).IsAllowed;
        }

        public bool TryEnsureModifiable(IEnumerable<Entity> entities)
        {
            ConstraintResult constraintResult = new ConstraintResult();
            // Entities that share a storage file each add it once more to the check request.
            constraintResult.AddFilesToCheckOut(entities.Select(entity => entity.StorageManager));
            return TryEnsureModifiable(constraintResult).IsAllowed;
        }

        /// <summary>
        /// Delegates directly to EntityFileActions; the document adds no state of its own.
        /// </summary>
        public ConstraintResult TryEnsureModifiableWithDialogOnError(ConstraintResult constraintResult)
        {
            return EntityFileActions.TryEnsureModifiableWithDialogOnError(constraintResult);
        }

        public ConstraintResult TryEnsureModifiable(ConstraintResult constraintResult)
        {
            return EntityFileActions.TryEnsureModifiable(constraintResult);
        }

        /// <summary>
        /// Fails when the scene is null or when two direct children share a name, and reports the
        /// first duplicate found. Example: children "A", "B", "A" fail on the second "A". A scene
        /// with no children passes with an empty message.
        /// </summary>
        public bool ValidateDocumentAsTemplateCollection(out string message)
        {
            if (scene == null)
            {
                message = "Scene entity is null.";
                return false;
            }

            var names = new SortedList<string, object>();
            foreach (Entity child in scene.Children)
            {
                string name = child.Name;
                if (names.ContainsKey(name))
                {
                    message = string.Format("Template entities must have unique names, but at least two entities are named '{0}'.", name);
                    return false;
                }
                names.Add(name, null);
            }

            message = "";
            return true;
        }

        /// <summary>
        /// Builds the set of resources that hold the given entities and uses its Contains method as
        /// the predicate.
        /// </summary>
        internal bool TryEnsureModified(IEnumerable<Entity> entities)
        {
            var changedResources = new HashSet<ResourceID>(entities.Select(GetResource));
            return TryEnsureFilesModified(changedResources.Contains);
        }

        /// <summary>
        /// Works in two passes. The first collects matching saved files, skipping unsaved and
        /// dummy-scene files, and asks source control to check them out; anything short of
        /// CheckedOut returns false with no file changed. The second pass marks matching files
        /// modified, and an unsaved file matches through the default unsaved resource ID.
        /// </summary>
        internal bool TryEnsureFilesModified(Predicate<ResourceID> markAsModified)
        {
            var resources = new List<ResourceID>();
            foreach (EntityFile file in AllFiles)
            {
                // Don't check out the DummySceneFile.
                if (file is UnsavedFile || file is DummySceneFile)
                    continue;

                if (markAsModified(file.ResourceID))
                    resources.Add(file.ResourceID);
            }

            ISourceControlService sourceControlService = ServiceManager.Instance.GetServiceInstance<ISourceControlService>();
            // The files are checked out together in one call, under the prompt "Check out files?".
            CheckoutState checkoutResult = sourceControlService.TryEnsureResourcesCheckedOut(resources, "Check out files?", false);
            if (checkoutResult != CheckoutState.CheckedOut)
                return false;

            foreach (EntityFile file in AllFiles)
            {
                // Don't check out the DummySceneFile.
                if (file is DummySceneFile)
                    continue;

                var resource = file.ResourceID;
                if (file is UnsavedFile)
                    resource = UnsavedFile.ConstructDefaultResourceID();

                // Example: if the predicate accepts the default unsaved resource ID, the unsaved
                // file is marked modified here even though it was never part of the checkout list.
                if (markAsModified(resource))
                {
                    file.UpdateResourceState();
                    file.SetModified(true);
                }
            }

            return true;
        }
    }
}
