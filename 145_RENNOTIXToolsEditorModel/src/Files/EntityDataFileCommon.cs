/*
 * Keeps an editor entity file in step with its resource on disk and turns the file's entities into
 * XML. The constructor starts a file watcher on the resource's path. Each watcher event queues
 * UpdateResourceState on a shared dispatcher, which refreshes Exists, LastModified and IsReadOnly.
 * Save builds an XML writer from the serializable entities and include references, writes it to a
 * resource stream, then refreshes state. Dispose unhooks and releases the watcher and sets
 * IsDisposed, so refreshes still queued after that do nothing.
 */
namespace RENNOTIX.Tools.Editor.Model.Files {
    using Base;
    using EntityModel;
    using EntityModel.ToFromXML;
    using G2Utility;
    using System;
    using System.Collections.Generic;
    using System.IO;
    using System.Linq;
    using System.Windows.Threading;
    using Resource;



    public abstract class EntityDataFileCommon : EntityFile {
        public bool IsDisposed { get; private set; }

        private FileSystemWatcher fileSystemWatcher;
        /// <summary>
        /// Static and shared by every instance, it is captured once, from the thread of the first
        /// CreateWatcher call that has a resource ID.
        /// </summary>
        private static Dispatcher dispatchOnOwningThread;

        /// <summary>
        /// Each read rebuilds the writer from the current entities; nothing is cached.
        /// </summary>
        public string XmlText { get { return SaveInternal().Text; } }

        protected EntityDataFileCommon(ResourceID resourceID)
            : base(resourceID) {
            CreateWatcher();
        }

        public override void UpdateResourceState() {
            // Refreshes queued by watcher events before Dispose can still run afterwards; this
            // makes them no-ops.
            if(IsDisposed)
                return;

            Nullable<DateTime> resourceLastModified = GetResourceLastModified(ResourceID);

            // No value means the resource is missing; LastModified then keeps its previous value.
            if(resourceLastModified.HasValue) {
                LastModified = resourceLastModified.Value;
                Exists = true;
            } else {
                Exists = false;
            }

            IsReadOnly = IsResourceReadOnly(ResourceID);
        }

        public override void Dispose() {
            // The watcher is null when the resource ID was empty or Dispose already ran, so
            // calling Dispose twice is harmless.
            if(fileSystemWatcher != null) {
                fileSystemWatcher.Changed -= this.fileSystemWatcher_Changed;
                fileSystemWatcher.Deleted -= this.fileSystemWatcher_Deleted;
                fileSystemWatcher.Created -= this.fileSystemWatcher_Created;
                fileSystemWatcher.Renamed -= this.fileSystemWatcher_Renamed;
                fileSystemWatcher.Dispose();
                fileSystemWatcher = null;
            }

            IsDisposed = true;
            base.Dispose();
        }

        protected override void Save(bool inRecoveryMode) {
            using(Stream outStream = CreateResourceStream(inRecoveryMode)) {
                var writer = SaveInternal();
                writer.Save(outStream);
            }

            // Runs after the stream is closed, so the refreshed timestamp reflects the bytes just
            // written.
            UpdateResourceState();
        }

        protected virtual List<EntityData> GetSerializableEntities() {
            IEnumerable<Entity> entitiesInThisFile = GetEntitiesInThisFile();

            // The unresolved-folder entity itself is never written.
            Entity[] entities = entitiesInThisFile.Where(entity => entity.ID != EntitySceneData.UNRESOLVED_FOLDER_ENTITY_ID).ToArray();

            return entities.Select(e => e.EntityData).ToList();
        }

        protected virtual EntityDataXMLWriter SaveInternal() {
            EntityDataXMLWriter writer = new EntityDataXMLWriter();

            List<EntityData> entities = GetSerializableEntities();

            List<EntityData> reparented = new List<EntityData>();
            foreach(EntityData ed in entities) {
                // Children of the unresolved folder are written as root entities. For example,
                // ParentId UNRESOLVED is written as Empty and then restored in the finally block,
                // so the in-memory tree is unchanged even if WriteEntities throws.
                if(ed.ParentId == EntitySceneData.UNRESOLVED_FOLDER_ENTITY_ID) {
                    ed.ParentId = EntityID.Empty;
                    reparented.Add(ed);
                }
            }

            try {
                writer.WriteEntities(entities);
            } finally {
                foreach(EntityData ed in reparented)
                    ed.ParentId = EntitySceneData.UNRESOLVED_FOLDER_ENTITY_ID;
            }

            foreach(IncludeFile ir in this.IncludeReferences) {
                // Each include is recorded against the entity data of its root entity's parent.
                writer.WriteIncludeReference(ir.RootEntity.Parent.EntityData, ir.ResourceID);
            }

            return writer;
        }

        public IEnumerable<IncludeFile> IncludeReferencesRecursive { get { return IncludeReferences.Concat(IncludeReferences.SelectMany(i => i.IncludeReferencesRecursive)); } }

        protected void CreateWatcher() {
            // With no resource ID there is no watcher and no initial state refresh.
            if(ResourceID.IsNullOrEmpty())
                return;

            if(dispatchOnOwningThread == null)
                dispatchOnOwningThread = Dispatcher.FromThread(System.Threading.Thread.CurrentThread);

            string bundleFileName = Singleton<ResourceDatabase>.Instance.ConvertResourceIDToFilePath(ResourceID);

            // Watches only this one file name in its directory, for name, size, write, attribute
            // and creation changes.
            fileSystemWatcher = new FileSystemWatcher(System.IO.Path.GetDirectoryName(bundleFileName), System.IO.Path.GetFileName(bundleFileName)) {
                NotifyFilter = NotifyFilters.FileName | NotifyFilters.DirectoryName | NotifyFilters.Attributes | NotifyFilters.Size | NotifyFilters.LastWrite | NotifyFilters.CreationTime,
                EnableRaisingEvents = true
            };

            fileSystemWatcher.Changed += this.fileSystemWatcher_Changed;
            fileSystemWatcher.Deleted += this.fileSystemWatcher_Deleted;
            fileSystemWatcher.Created += this.fileSystemWatcher_Created;
            fileSystemWatcher.Renamed += this.fileSystemWatcher_Renamed;

            // Sets the initial state at once instead of waiting for the first event.
            UpdateResourceState();
        }

        private void fileSystemWatcher_Renamed(object sender, RenamedEventArgs e) {
            // FileSystemWatcher raises events on a worker thread; BeginInvoke queues the refresh
            // asynchronously onto the captured dispatcher's thread.
            dispatchOnOwningThread.BeginInvoke(new GenericDelegates.VoidFunc(UpdateResourceState));
        }

        private void fileSystemWatcher_Created(object sender, FileSystemEventArgs e) {
            dispatchOnOwningThread.BeginInvoke(new GenericDelegates.VoidFunc(UpdateResourceState));
        }

        private void fileSystemWatcher_Deleted(object sender, FileSystemEventArgs e) {
            dispatchOnOwningThread.BeginInvoke(new GenericDelegates.VoidFunc(UpdateResourceState));
        }

        private void fileSystemWatcher_Changed(object sender, FileSystemEventArgs e) {
            dispatchOnOwningThread.BeginInvoke(new GenericDelegates.VoidFunc(UpdateResourceState));
        }
    }
}
