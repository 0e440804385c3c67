/*
 * Base type for editor files that own a set of root entities and a set of include files. It picks
 * a concrete subclass from the resource extension, reads a file into a reading context, and wires
 * include references after every file in that read is known. Saving goes through the subclass's
 * Save, and the source-control modified status is cleared afterwards. Adding or removing roots or
 * includes updates the entity's StorageManager or the include's InsertedInto, and raises
 * PropertyChanged for binding. Recovery mode sends stream creation and loading to recovery
 * resource IDs.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using RENNOTIX.Tools.Base;
using RENNOTIX.Tools.EntityModel;
using RENNOTIX.Tools.EntityModel.Serialization;
using RENNOTIX.Tools.G2Utility;
using RENNOTIX.Tools.Resource;
using RENNOTIX.Tools.Services;
using RENNOTIX.Tools.UserDialog;
using RENNOTIX.ToolsBase.Model.PluginServices;

namespace RENNOTIX.Tools.Editor.Model.Files {
    // Represents a file that supplies entities to the editor
    public abstract class EntityFile : INotifyPropertyChanged, IDisposable
    {
        public event PropertyChangedEventHandler PropertyChanged;

        public const string SCENE_FILE_EXTENSION =          "entity";
        public const string INCLUDE_FILE_EXTENSION =        "include";
        public const string TEMPLATE_FILE_EXTENSION =       "template";
        public const string UNSAVED_RECOVER_FILE_EXTENSION ="unsaved";
        public const string BRICK_FILE_EXTENSION =          "brick";

        /// <summary>
        /// Maps a resource extension to the subclass that opens it; "unsaved" recovery files open
        /// as SceneFile. Keys use the default case-sensitive string comparer, so an extension must
        /// match exactly.
        /// </summary>
        private static readonly Dictionary<string, Func<ResourceID, EntityFile>> ENTITYFILE_FACTORIES = new Dictionary<string, Func<ResourceID, EntityFile>>() 
        {
            { EntityFile.SCENE_FILE_EXTENSION,              resource => new SceneFile(resource) },
            { EntityFile.INCLUDE_FILE_EXTENSION,            resource => new IncludeFile(resource) },
            { EntityFile.TEMPLATE_FILE_EXTENSION,           resource => new TemplateFile(resource) },
            { EntityFile.UNSAVED_RECOVER_FILE_EXTENSION,    resource => new SceneFile(resource) },
            { EntityFile.BRICK_FILE_EXTENSION,              resource => new BrickFile(resource) }
        };

        #region Basic members

        /// <summary>
        /// Set only when the resource database reports the resource as existing; later changed
        /// through Exists.
        /// </summary>
        private bool exists;

        private bool isReadOnly;

        /// <summary>
        /// Backing flag for IsModified, changed only by SetModified.
        /// </summary>
        private bool isModified;

        private readonly ResourceID resourceID;
                                               
        /// <summary>
        /// Registers with ClassTracker before anything else. An empty resource ID skips the
        /// database query, so the file starts as not existing, writable, and with a default
        /// LastModified.
        /// </summary>
        protected EntityFile(ResourceID resourceID)
        {
            ClassTracker<EntityFile>.Register(this);
            this.resourceID = resourceID;
            if (!resourceID.IsNullOrEmpty())
            {
                var resourceInfo = Singleton<ResourceDatabase>.Instance.GetResourceInfo(resourceID); // passing in an unsaved file would not remain unknow of the resource so we can always call it here.
                // For a missing resource the read-only flag and modification time keep their
                // defaults rather than taking the database values.
                if (resourceInfo.Exists)
                {
                    this.isReadOnly = resourceInfo.IsReadOnly;
                    lastModified = resourceInfo.LastModificationTime;
                    exists = true;
                }
            }
        }

        /// <summary>
        /// Runs Dispose from finalization so root entities get their StorageManager cleared.
        /// </summary>
        ~EntityFile()
        {
            Dispose();
        }
        
        public virtual void Dispose()
        {
            DetachAllRootEntities();
        }

        public override string ToString()
        {
            return String.Format("{0}", ResourceID);
        }

        public ResourceID ResourceID
        {
            get { return resourceID; }
        }

        public virtual string Name 
        {
            get { return resourceID.DisplayName; }
        }

        /// <summary>
        /// The setter stores the new value before notifying. Handlers of both PropertyChanged and
        /// each entity's storage-status event then see the new state, and entities also receive the
        /// previous value.
        /// </summary>
        public bool IsReadOnly 
        { 
            get { return isReadOnly; } 
            protected set { 
                if (isReadOnly != value)
                {
                    var wasReadOnly = isReadOnly;
                    isReadOnly = value;
                    RaisePropertyChanged("IsReadOnly");

                    // Covers the roots and every descendant not owned by another file (see
                    // GetEntitiesInThisFile).
                    foreach(var entity in GetEntitiesInThisFile())
                    {
                        entity.RaiseStorageStatusChanged(this, wasReadOnly);
                    }
                }
            }
        }

        /// <summary>
        /// Plain type tests, so a subclass of any of these types also answers true.
        /// </summary>
        public bool IsInclude { get { return this is IncludeFile; } }
        public bool IsBrick { get { return this is BrickFile; } }
        public bool IsTemplate { get { return this is TemplateFile; } }
        public bool IsScene { get { return this is SceneFile; } }

        #endregion

        #region Mountinig and unmountig files

        public static UnsavedFile CreateNewUnsavedFile()
        {
            return new UnsavedFile();
        }

        #endregion

        #region Recovery file handling

        // Called after this file has been fully loaded. Any root entity has been created but the implementation 
        // allows for this file to change root entity(s) because if this file is in recovery mode then we don't 
        // need to use the actual content of this file. Instead, we can use the recovery content. If so, then we 
        // need to create and add entities from the recovery and replace the root entity(s) in this file.
        //
        // Returns true if data was created and this method should have created a dummy reading context.
        public virtual bool CreateSceneDataFromRoot(ReadingContext readingContext, out SceneReadingContext dummyReadingContext)
        {
            // Base files never substitute recovery data; overriding subclasses return true and a
            // context built with CreateDummyReadingContext.
            dummyReadingContext = null;
            return false;
        }

        /// <summary>
        /// Builds an empty scene inside a throw-away scene file and points the parent references of
        /// the given context at that scene's root. SceneRoot is read only after SetData has given
        /// the dummy context its data.
        /// </summary>
        protected SceneReadingContext CreateDummyReadingContext(ReadingContext readingContext)
        {
            var dummySceneFile = CreateDummySceneFile();
            var dummySceneData = EntitySceneData.CreateScene();
            var dummyReadingContextBehavior = new EditorReadingContextBehavior(dummySceneFile);
            var dummyReadingContext = new SceneReadingContext(dummyReadingContextBehavior);
            dummyReadingContext.SetData(dummySceneFile.ResourceID, dummySceneData);
            readingContext.ResolveParentReferencesTo(dummyReadingContext.SceneRoot);
            return dummyReadingContext;
        }

        internal static DummySceneFile CreateDummySceneFile()
        {
            return new DummySceneFile();
        }

        #endregion

        #region Loading

        /// <summary>
        /// Convenience overload: nothing counts as already loaded, and referenced bricks are loaded
        /// too.
        /// </summary>
        public static ReadingContext LoadFile(ResourceID resourceID)
        {
            return LoadFile(resourceID, new Dictionary<ResourceID, EntityFile>(), true);
        }

        /// <summary>
        /// Flow: choose the subclass from the extension, read into a context chosen by the same
        /// extension, then build a map of every file read plus the previously loaded ones. PostLoad
        /// resolves cross-file references against that map, so an include loaded earlier can still
        /// be found.
        /// </summary>
        public static ReadingContext LoadFile(ResourceID resourceID, IDictionary<ResourceID, EntityFile> previouslyLoadedFilesMap, bool loadReferencedBricks)
        {
            EntityFile file = null;
            try
            {
                // An unknown extension throws here, and that exception is wrapped below like any
                // read failure.
                file = CreateEntityFile(resourceID);
                var editorReadingContextBehavior = new EditorReadingContextBehavior(file);
                var rc = ReadingContextFactory.CreateReadingContextFromExtension(resourceID.Extension, editorReadingContextBehavior);
                EntityModelSerialization.Read(file.ResourceID, rc, previouslyLoadedFilesMap.Keys, loadReferencedBricks);
                // ToDictionary throws if two files in this read share a ResourceID.
                Dictionary<ResourceID, EntityFile> fileMap = rc.AllEntityFiles().ToDictionary(f => f.ResourceID);
                fileMap.AddRange(previouslyLoadedFilesMap);
                rc.PostLoad(fileMap);
                return rc;
            }
            catch (Exception e)
            {
                // file is still null if CreateEntityFile itself failed. Otherwise the half-loaded
                // file is disposed, detaching its roots, before the error is rethrown with the
                // resource ID.
                DisposableUtil.DisposeAndNull(ref file);
                throw new EntityFileLoadException(resourceID, e);
            }
        }

        /// <summary>
        /// Every include read into this file must be present in allLoadedFilesMap and be an
        /// IncludeFile. Otherwise the indexer or the cast throws. The internal add sets neither
        /// InsertedInto nor raises IncludeReferences.
        /// </summary>
        internal virtual void PostLoad(ReadingContext context, IDictionary<ResourceID, EntityFile> allLoadedFilesMap)
        {
            foreach (IncludeReadingContext includeContext in context.Includes)
            {
                AddIncludeReferenceInternal((IncludeFile)allLoadedFilesMap[includeContext.Resource]);
            }
        }

        /// <summary>
        /// Looks only at includes of the file that stores the entity, keeping those whose root is
        /// the entity itself or below it. The query is deferred, so it reflects the set at the time
        /// it is enumerated.
        /// </summary>
        public static IEnumerable<IncludeFile> GetIncludeFilesDirectlyBelowEntity(Entity entity)
        {
            var includeReferences = entity.StorageManager.IncludeReferences;
            var filtered = includeReferences.Where(includeFile => includeFile.RootEntity.IsSelfOrDescendantOf(entity));
            return filtered;
        }

        /// <summary>
        /// In recovery mode a recovery ID is registered for this resource and the write goes there,
        /// leaving the real resource unchanged.
        /// </summary>
        protected Stream CreateResourceStream(bool inRecoveryMode)
        {
            var resourceID = ResourceID;
            if (inRecoveryMode)
            {
                resourceID = RecoveryInformation.Global.RegisterRecoveryResourceIDForAssemblyResourceID(resourceID);
            }
            return Singleton<ResourceDatabase>.Instance.CreateResource(resourceID);
        }

        protected Stream LoadResourceStream(bool inRecoveryMode)
        {
            var resourceID = ResourceID;
            // Falls back to the real resource when recovery mode is on but no recovery file
            // matches this ID.
            if (inRecoveryMode && RecoveryInformation.Global.ContainsFileMatchingResourceID(ResourceID))
            {
                resourceID = RecoveryInformation.Global.GetRecoveryResourceIDForAssemblyResourceID(ResourceID);
            }
            return Singleton<ResourceDatabase>.Instance.LoadResource(resourceID, 100);
        }

        #endregion

        #region Saving

        /// <summary>
        /// Recovery mode is on whenever a global RecoveryInformation exists. The source-control
        /// modified status is cleared only after Save returns, so a throwing Save leaves it
        /// untouched.
        /// </summary>
        public static void SaveFile(EntityFile file)
        {
            var inRecoveryMode = RecoveryInformation.Global != null;
            file.Save(inRecoveryMode);
            ISourceControlService svc = ServiceManager.Instance.GetServiceInstance<ISourceControlService>();
            svc.SetResourceModifiedStatus(file.ResourceID, false);
        }

        protected abstract void Save(bool inRecoveryMode);

        #endregion

        #region Attaching and detaching files (brick files etc)

        public static BrickFile CreateNewBrickFile(ResourceID newBrickResourceID)
        {
            return new BrickFile(newBrickResourceID);
        }

        /// <summary>
        /// The subclass comes from the extension of newFileResource. AddRootEntities detaches the
        /// entity from its old file first if it was already a file root.
        /// </summary>
        public static EntityFile AttachFileTo(Entity newFileRootEntity, ResourceID newFileResource)
        {
            G2Debug.Assert(!newFileRootEntity.IsIncludeRoot, "Cannot add a new file on an entity that is already the root of another file. Detach the existing file first.");
            var file = CreateEntityFile(newFileResource);
            file.AddRootEntities(new[] { newFileRootEntity });
            return file;
        }

        /// <summary>
        /// Walks the tree level by level from the roots. A child with its own StorageManagerLocal
        /// is the root of another file, so neither it nor its subtree is collected. Example: root A
        /// has children B (no local manager) and C (own file), giving {A, B, B's descendants}.
        /// </summary>
        protected IEnumerable<Entity> GetEntitiesInThisFile()
        {
            var entitiesInThisFile = new HashSet<Entity>();

            var roots = RootEntities.ToArray();
            while (!roots.IsEmpty())
            {
                entitiesInThisFile.AddRange(roots);
                roots = roots.SelectMany(e1 => e1.Children.Where(e2 => e2.StorageManagerLocal == null)).ToArray();
            }

            return entitiesInThisFile;
        }

        public static void DisposeFile(EntityFile file)
        {
            file.Dispose();
        }

        #endregion

        #region Management methods

        /// <summary>
        /// The base implementation does nothing; subclasses may refresh state from the resource
        /// database.
        /// </summary>
        public virtual void UpdateResourceState()
        {
        }
        
        protected virtual void RaisePropertyChanged(string name)
        {
            // Copying the delegate first keeps a handler removed between the null check and the
            // call from causing a null reference.
            var handler = PropertyChanged;
            if (handler != null)
            {
                handler(this, new PropertyChangedEventArgs(name));
            }
        }
        
        /// <summary>
        /// Unsupported extensions raise NotImplementedException carrying the extension.
        /// </summary>
        private static EntityFile CreateEntityFile(ResourceID resourceId)
        {
            if (!ENTITYFILE_FACTORIES.ContainsKey(resourceId.Extension))
            {
                throw new NotImplementedException($"Unsupported extension \"{resourceId.Extension}\"");
            }
            return ENTITYFILE_FACTORIES[resourceId.Extension].Invoke(resourceId);
        }

        #endregion

        #region Root entities

        private readonly HashSet<Entity> rootEntities = new HashSet<Entity>();

        /// <summary>
        /// Returns the live set, not a copy. Adding or removing roots while enumerating it
        /// invalidates the enumerator.
        /// </summary>
        public IEnumerable<Entity> RootEntities
        {
            get { return this.rootEntities; }
        }

        /// <summary>
        /// Overridable view used by the add and remove helpers. DetachAllRootEntities and
        /// RootEntities read the field directly instead.
        /// </summary>
        internal virtual ISet<Entity> RootEntitiesModifiable //note: this is a hack since we need to do some set operations on it.
        {
            get { return this.rootEntities; }
        }

        public virtual void AddRootEntities(IEnumerable<Entity> rootEntitiesToAdd_)
        {
            // An empty input raises no notification.
            if (rootEntitiesToAdd_.IsEmpty())
            {
                return;
            }

            // Find roots that have been moved from an include file to something else. Detach them from the old file.
            var rootEntitiesToAdd = rootEntitiesToAdd_.ToArray();
            // Entities that are already file roots are grouped by their current file and removed
            // in one call per file. That file raises no PropertyChanged. An entity already rooted
            // in this file is removed and then re-added.
            var groupedByOldFile = rootEntitiesToAdd.Where(e => e.IsFileRoot).ToLookup(e => e.StorageManagerLocal, e => e);
            foreach (var group in groupedByOldFile)
            {
                group.Key.RemoveRootEntitiesInternal(group);
            }

            // A duplicate in the input trips the assertions in AddRootEntityInternal.
            foreach (var root in rootEntitiesToAdd)
            {
                AddRootEntityInternal(root);
            }

            // One notification covers the whole batch.
            RaisePropertyChanged("RootEntities");
        }

        public virtual void AddRootEntity(Entity rootEntity)
        {
            // Any current owner, including this file, gives up the entity first, so re-adding an
            // existing root succeeds without assertions.
            if (rootEntity.StorageManagerLocal != null)
            {
                rootEntity.StorageManagerLocal.RemoveRootEntityInternal(rootEntity);
            }

            AddRootEntityInternal(rootEntity);
            RaisePropertyChanged("RootEntities");
        }

        private void AddRootEntityInternal(Entity rootEntity)
        {
            // HashSet.Add returns false for an existing root. After the debug checks the
            // StorageManager is still set to this file.
            if (!RootEntitiesModifiable.Add(rootEntity))
            {
                G2Debug.Assert(rootEntity.StorageManagerLocal == this); // if ReferenceEquals(this, rootEntity.StorageManagerLocal) then we have already added this entity to this file - remove this assert if that is ok.
                G2Debug.Fail("Entity {0} is already a root entity", rootEntity);
            }

            rootEntity.StorageManager = this;
        }

        internal virtual void RemoveRootEntities(IEnumerable<Entity> rootEntitiesToRemove)
        {
            // Raises RootEntities only when the input had at least one item.
            if (RemoveRootEntitiesInternal(rootEntitiesToRemove))
            {
                RaisePropertyChanged("RootEntities");
            }
        }

        /// <summary>
        /// Returns true for any non-empty input, even for entities that were not roots. Their
        /// StorageManager is cleared in any case.
        /// </summary>
        internal bool RemoveRootEntitiesInternal(IEnumerable<Entity> rootEntitiesToRemove)
        {
            bool rootEntityRemoved = false;
            foreach (var rootEntityToRemove in rootEntitiesToRemove)
            {
                if (!RootEntitiesModifiable.Remove(rootEntityToRemove))
                {
                    G2Debug.Fail("Entity {0} is not a root entity", rootEntityToRemove);
                }

                rootEntityToRemove.StorageManager = null;
                rootEntityRemoved = true;
            }
            return rootEntityRemoved;
        }

        internal virtual void RemoveRootEntity(Entity rootEntity)
        {
            RemoveRootEntityInternal(rootEntity);
            RaisePropertyChanged("RootEntities");
        }

        internal virtual void RemoveRootEntityInternal(Entity rootEntity)
        {
            if (!RootEntitiesModifiable.Remove(rootEntity))
            {
                G2Debug.Fail("Entity {0} is not a root entity", rootEntity);
            }
            rootEntity.StorageManager = null;
        }

        /// <summary>
        /// Clears each root's StorageManager and then empties the set without raising
        /// PropertyChanged, so it is safe to reach from Dispose.
        /// </summary>
        internal virtual void DetachAllRootEntities()
        {
            foreach (var rootEntity in this.rootEntities)
            {
                rootEntity.StorageManager = null;
            }
            this.rootEntities.Clear();
        }
        #endregion

        #region Dates

        /// <summary>
        /// DateTime default (MinValue) until the constructor or a subclass sets it.
        /// </summary>
        private DateTime lastModified = new DateTime();

        public virtual DateTime LastModified 
        { 
            get { return lastModified; }
            protected set 
            {
                if (this.lastModified != value)
                {
                    this.lastModified = value;
                    RaisePropertyChanged("LastModified");
                }
            }
        }

        /// <summary>
        /// Publicly settable; raises Exists only on an actual change.
        /// </summary>
        public virtual bool Exists 
        { 
            get { return exists; } 
            set
            {
                if (exists != value)
                {
                    exists = value;
                    RaisePropertyChanged("Exists");
                }
            }
        }

        #endregion

        #region Modified flag

        /// <summary>
        /// Returns whether the flag changed. The read-only warning appears only on a change to
        /// modified, so repeated calls warn once. IsModifiedSinceLastRecovery is set on every call
        /// with true and is never cleared here. Example: SetModified(true) twice returns true then
        /// false, and both calls set the recovery flag.
        /// </summary>
        public virtual bool SetModified(bool modified)
        {
            var changed = this.isModified != modified;
            if (changed)
            {
                if (modified && this.IsReadOnly)
                {
                    var message = string.Format("WARNING: You are modifying the read-only file '{0}'.", this.ResourceID);
                    Dialog.ShowWarning(message);
                }

                this.isModified = modified;
                RaisePropertyChanged("IsModified");            
            }

            if (modified)
            {
                this.IsModifiedSinceLastRecovery = true;
            }
            return changed;
        }

        /// <summary>
        /// Marks every given file as modified; each read-only file among them shows its own
        /// warning.
        /// </summary>
        public static void SetModified(IEnumerable<EntityFile> entityFiles)
        {
            foreach (var entityFile in entityFiles)
            {
                entityFile.SetModified(true);
            }
        }

        public bool IsModified { get { return isModified; } }

        /// <summary>
        /// Cleared only by outside code, presumably after a recovery save.
        /// </summary>
        public bool IsModifiedSinceLastRecovery { get; set; }
        
        #endregion

        #region Includes

        private readonly HashSet<IncludeFile> includeReferences = new HashSet<IncludeFile>();

        public IEnumerable<IncludeFile> IncludeReferences 
        {
            get { return this.includeReferences; }
        }

        /// <summary>
        /// A file already referenced is ignored: InsertedInto is not reassigned and no event fires.
        /// </summary>
        public void AddIncludeReference(IncludeFile includeFile) 
        {
            if (this.AddIncludeReferenceInternal(includeFile))
            {
                includeFile.InsertedInto = this;
                RaisePropertyChanged("IncludeReferences");
            }
        }

        /// <summary>
        /// Batch form; a single IncludeReferences event fires only if at least one file was new.
        /// </summary>
        public void AddIncludeReferences(IEnumerable<IncludeFile> includeFiles)
        {
            bool included = false;
            foreach (var includeFile in includeFiles)
            {
                if (this.AddIncludeReferenceInternal(includeFile))
                {
                    includeFile.InsertedInto = this;
                    included = true;
                }
            }
            if (included)
            {
                RaisePropertyChanged("IncludeReferences");
            }
        }

        private bool AddIncludeReferenceInternal(IncludeFile includeFile)
        {
            return this.includeReferences.Add(includeFile);
        }

        /// <summary>
        /// InsertedInto is cleared only if the include was actually referenced by this file.
        /// </summary>
        public void RemoveIncludeReference(IncludeFile includeFile) 
        {
            if (this.RemoveIncludeReferenceInternal(includeFile))
            {
                includeFile.InsertedInto = null;
                RaisePropertyChanged("IncludeReferences");
            }
        }

        /// <summary>
        /// Batch form; the event fires only if something was removed.
        /// </summary>
        public void RemoveIncludeReferences(IEnumerable<IncludeFile> includeFiles)
        {
            bool removed = false;
            foreach (var includeFile in includeFiles)
            {
                if (this.RemoveIncludeReferenceInternal(includeFile))
                {
                    includeFile.InsertedInto = null;
                    removed = true;
                }
            }
            if (removed)
            {
                RaisePropertyChanged("IncludeReferences");
            }
        }

        private bool RemoveIncludeReferenceInternal(IncludeFile includeFile)
        {
            return this.includeReferences.Remove(includeFile);
        }

        #endregion

        /// <summary>
        /// A missing resource counts as writable.
        /// </summary>
        protected static bool IsResourceReadOnly(ResourceID resourceID)
        {
            var rdb = Singleton<ResourceDatabase>.Instance;
            var info = rdb.GetResourceInfo(resourceID);
            return info.Exists && info.IsReadOnly;
        }

        /// <summary>
        /// Null signals a missing resource, unlike the default DateTime stored in lastModified.
        /// </summary>
        protected static DateTime? GetResourceLastModified(ResourceID resourceID)
        {
            var rdb = Singleton<ResourceDatabase>.Instance;
            var info = rdb.GetResourceInfo(resourceID);
            return info.Exists ? (DateTime?)info.LastModificationTime : null;
        }
    }
}
