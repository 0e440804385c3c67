/*
 * Mirrors the scene of an entity document into a LiveRuntimeResourceManager. Each entity gets an
 * EntityResourceReferences entry, and its unique references are added to or removed from the
 * manager through a deferred adapter. The scene's main resource, and the game modules and global
 * resources of every target platform, contribute references as well. Scene events keep these
 * entries current. A streaming state tracker and a template root tracker queue node updates in an
 * EntityNodeUpdateBuffer, which is given this binding. Flush pushes the queued changes when the
 * document is set, when its main resource changes, and when a root transaction ends.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using RENNOTIX.Base.Model.EngineResourceGraph;
using RENNOTIX.Base.Model.GlobalResources;
using RENNOTIX.Editor.Services;
using RENNOTIX.Tools.Base;
using RENNOTIX.Tools.EntityModel;
using RENNOTIX.Tools.G2Utility;
using static RENNOTIX.Tools.G2Utility.DisposableUtil;
using RENNOTIX.Tools.TypeSystem;
using RENNOTIX.Tools.Editor.Model;
using Util = RENNOTIX.Tools.Editor.Model.Util;
using RENNOTIX.Tools.Trace;

namespace RENNOTIX.Apps.Editor.View.ResourceProfiler {
    internal sealed class SceneBinding : StrictDisposable, IEntityNodeUpdateBinding {
        /// <summary>
        /// Null when no document is set; otherwise the document's scene entity, which the callers
        /// still check for null.
        /// </summary>
        public Scene Scene {
            get {
                if (document == null) {
                    return null;
                }
                else {
                    return document.SceneEntity;
                }
            }
        }
        /// <summary>
        /// Swapping documents runs between manager.BeginInit and EndInit. First the old document
        /// and scene are unhooked and every entity's references are removed. Then the new scene's
        /// modules, entities and handlers are set up, and the scene resource ID is applied last.
        /// The finally block flushes and ends init even when a step throws, so the manager is not
        /// left inside BeginInit.
        /// </summary>
        public IEntityDocument Document {
            get {
                return document;
            }
            set {
                manager.BeginInit();
                try {
                    if (document != null) {
                        document.RootTransactionEnded -= document_RootTransactionEnded;
                        changeHandlers.Remove(document, "MainResource");
                        // Clearing the ID first removes the old scene reference and rebuilds the
                        // old top-level entities without it, just before they are all removed
                        // below.
                        SceneResourceID = null;
                    }
                    if (Scene != null) {
                        Scene.HierarchyChanged -= OnHierarchyChanged;
                        Scene.EntityPropertyValueChanged -= OnEntityPropertyValueChanged;
                        Scene.EntityReferenceChanged -= OnEntityReferenceChanged;
                        Scene.EntityInterfaceChanged -= OnEntityInterfaceChanged;
                        Scene.PropertyAliasAdded -= OnPropertyAliasAdded;
                        Scene.PropertyAliasRemoved -= OnPropertyAliasRemoved;
                        // Iterates a copy of the keys because RemoveEntityRuntimeResources deletes
                        // from entities while the loop runs.
                        foreach (Entity entity in new List<Entity>(entities.Keys)) {
                            RemoveEntityRuntimeResources(entity);
                        }
                        G2Debug.Assert(entities.Count == 0);
                        // Modules are detached but stay loaded, so the next document reattaches
                        // the same references without reloading them.
                        DetachModules();
                    }
                    document = value;
                    if (Scene != null) {
                        LoadModules();
                        AttachModules();
                        // Entities are added while sceneResourceID is still null, since it was
                        // cleared above or never set. The SceneResourceID assignment below then
                        // rebuilds the top-level ones with the real ID.
                        foreach (Entity entity in Scene.AllEntitiesRecursive) {
                            AddEntityRuntimeResources(entity);
                        }
                        Scene.HierarchyChanged += OnHierarchyChanged;
                        Scene.EntityPropertyValueChanged += OnEntityPropertyValueChanged;
                        Scene.EntityReferenceChanged += OnEntityReferenceChanged;
                        Scene.EntityInterfaceChanged += OnEntityInterfaceChanged;
                        Scene.PropertyAliasAdded += OnPropertyAliasAdded;
                        Scene.PropertyAliasRemoved += OnPropertyAliasRemoved;
                        // The tracker starts from the full subtree of the scene, after every
                        // entity already has its references and node.
                        streamingStateTracker.Init(Util.GetFullSubtreeInHierarchyChange(new[] { Scene }));
                    }
                    if (document != null) {
                        SceneResourceID = document.MainResource;
                        document.RootTransactionEnded += document_RootTransactionEnded;
                        // Watching MainResource lets a later change re-target the scene resource
                        // through document_MainResource_Changed.
                        changeHandlers.Add(document, "MainResource", document_MainResource_Changed);
                    }
                }
                finally {
                    Flush();
                    manager.EndInit();
                }
            }
        }
        /// <summary>
        /// Returns null when there is no scene or the ID does not resolve to an entity in it.
        /// </summary>
        public IStreamingStateTrackerNode GetStreamingStateTrackerNode(EntityID entityID) {
            if (Scene == null) {
                return null;
            }
            Entity entity = Scene.FindEntity(entityID);
            if (entity == null) {
                return null;
            }
            return streamingStateTracker.GetNode(entity);
        }
        /// <summary>
        /// Both trackers share one update buffer built on this binding, so their node updates are
        /// queued together and applied when Flush runs.
        /// </summary>
        public SceneBinding(LiveRuntimeResourceManager manager) {
            this.manager = manager;
            managerAdapter = new DeferredLiveRuntimeResourceManagerAdapter(manager);
            entityNodeUpdateBuffer = new EntityNodeUpdateBuffer(this);
            streamingStateTracker = new StreamingStateTracker(entityNodeUpdateBuffer);
            templateRootTracker = new TemplateRootTracker(entityNodeUpdateBuffer);
        }
        /// <summary>
        /// Applies a queued tracker update to the entity's node. Entity diffs become ID diffs, null
        /// roots become null IDs, and the changed flags pass through unchanged. An entity that is
        /// no longer tracked is skipped silently.
        /// </summary>
        public void UpdateStreamingStateAndTemplateRootReferences(Entity entity, DiffList<Entity> streamingStatesDiff, Entity streamingRoot, bool streamingRootChanged, Entity templateRoot, bool templateRootChanged) {
            EntityResourceReferences entityReferences;
            if (entities.TryGetValue(entity, out entityReferences)) {
                var changes = new DiffList<EntityID>(
                    GetIDs(streamingStatesDiff.Added),
                    GetIDs(streamingStatesDiff.Removed)
                );
                entityReferences.Node.UpdateStreamingStates(
                    changes,
                    streamingRoot != null ? streamingRoot.ID : null, streamingRootChanged,
                    templateRoot != null ? templateRoot.ID : null, templateRootChanged
                );
            }
        }
        /// <summary>
        /// Resolves the ID against the current scene and returns the node of its tracked
        /// references. Returns null for a null ID, no scene, an unknown ID or an untracked entity.
        /// </summary>
        public EntityNode FindEntityNode(EntityID entityID) {
            if (entityID == null) {
                return null;
            }
            if (Scene == null) {
                return null;
            }
            Entity entity = Scene.FindEntity(entityID);
            if (entity == null) {
                return null;
            }
            EntityResourceReferences resourceReferences;
            if (!entities.TryGetValue(entity, out resourceReferences)) {
                return null;
            }
            return resourceReferences.Node;
        }
        /// <summary>
        /// manager is cleared only after Document = null, because the Document setter still calls
        /// BeginInit and EndInit on it and sets its scene resource ID.
        /// </summary>
        protected sealed override void Dispose(bool disposing) {
            if (disposing) {
                changeHandlers.Clear();
                Document = null;
                manager = null;
            }
        }

        /// <summary>
        /// One entry per entity currently in the scene; the unique references of every entry are
        /// held by the manager.
        /// </summary>
        readonly Dictionary<Entity, EntityResourceReferences> entities = new Dictionary<Entity, EntityResourceReferences>();
        /// <summary>
        /// Filled once by LoadModules and kept across document changes.
        /// </summary>
        readonly List<ModuleReferences> modules = new List<ModuleReferences>();
        readonly PropertyChangeHandlerList changeHandlers = new PropertyChangeHandlerList();

        /// <summary>
        /// These flags make LoadModules run once, and they keep AttachModules and DetachModules
        /// from adding or removing the module references twice.
        /// </summary>
        bool modulesLoaded;
        bool modulesAttached;

        ResourceID sceneResourceID;
        LiveRuntimeResourceManager manager;
        /// <summary>
        /// The last state pushed by Flush. New entity and module nodes are created with it, so they
        /// match what the manager already holds.
        /// </summary>
        GlobalResourceGraphState prevGlobalResourceGraphState = new GlobalResourceGraphState();
        IEntityDocument document;
        readonly StreamingStateTracker streamingStateTracker;
        readonly TemplateRootTracker templateRootTracker;
        readonly EntityNodeUpdateBuffer entityNodeUpdateBuffer;
        readonly DeferredLiveRuntimeResourceManagerAdapter managerAdapter;

        /// <summary>
        /// The reference derived from the old ID is removed before the new ID is stored, because
        /// both helpers recompute it from the current value. The setter then informs the manager
        /// and rebuilds only the scene's direct children, just as the Move handler rebuilds only
        /// when the scene is a parent. Finally it reinitialises the template root tracker.
        /// </summary>
        ResourceID SceneResourceID {
            get {
                return sceneResourceID;
            }
            set {
                RemoveSceneRuntimeResource();
                sceneResourceID = value;
                manager.SceneResourceID = value;
                AddSceneRuntimeResource();
                if (Scene != null) {
                    foreach (Entity entity in Scene.Children) {
                        UpdateEntityRuntimeResources(entity);
                    }
                    templateRootTracker.Init(Scene, sceneResourceID);
                }
            }
        }
        static IEnumerable<EntityID> GetIDs(IEnumerable<Entity> entities) {
            return entities.Select(entity => entity.ID);
        }
        /// <summary>
        /// For every target platform, each game module and global resource that loaded becomes a
        /// module node with its references. A node that failed to load is reported and skipped.
        /// modulesLoaded is set even after failures, so failed nodes are not retried for later
        /// documents.
        /// </summary>
        void LoadModules() {
            if (modulesLoaded) {
                return;
            }
            foreach (var platform in Singleton<TargetPlatformFactory>.Instance.All) {
                foreach (var resourceNode in ModulesUtil.GetGameModules(platform.Name).Concat(GlobalResourcesUtil.GetGlobalResources(platform.Name))) {
                    if (resourceNode.Success) {
                        var moduleNode = new ModuleNode(resourceNode.ID, prevGlobalResourceGraphState);
                        modules.Add(new ModuleReferences(moduleNode, resourceNode.References));
                    }
                    else {
                        TraceSink.PostError(GetType().Name, "Global resources will not show completely in the Resource Profiler: Unable to load {0}: {1}.", resourceNode.ID, resourceNode.ErrorMessage);
                    }
                }
            }
            modulesLoaded = true;
        }
        void AttachModules() {
            if (modulesAttached) {
                return;
            }
            foreach (var m in modules) {
                foreach (var r in m.References) {
                    managerAdapter.AddRuntimeResource(r);
                }
            }
            modulesAttached = true;
        }
        void DetachModules() {
            if (!modulesAttached) {
                return;
            }
            foreach (var m in modules) {
                foreach (var r in m.References) {
                    managerAdapter.RemoveRuntimeResource(r);
                }
            }
            modulesAttached = false;
        }
        /// <summary>
        /// Wraps each reference of a module as a TemporaryResourceReference owned by the module
        /// node, keeping its ID, install-time flag and streaming policy.
        /// </summary>
        sealed class ModuleReferences {
            readonly List<TemporaryResourceReference> references = new List<TemporaryResourceReference>();
            public ModuleReferences(ModuleNode node, IEnumerable<RENNOTIX.ToolsBase.Model.EngineResourceGraphFile.ResourceReference> references) {
                foreach (var reference in references) {
                    this.references.Add(new TemporaryResourceReference(node, reference.ID, reference.IsInstallTime, reference.StreamingPolicy));
                }
            }
            public IEnumerable<TemporaryResourceReference> References {
                get {
                    return references;
                }
            }
        }
        /// <summary>
        /// Re-targets the scene resource and flushes at once, without waiting for a transaction
        /// end.
        /// </summary>
        void document_MainResource_Changed(object sender, PropertyChangedEventArgs e) {
            SceneResourceID = document.MainResource;
            Flush();
        }
        /// <summary>
        /// Adapter and node changes queued during a transaction reach the manager here, when the
        /// root transaction ends.
        /// </summary>
        void document_RootTransactionEnded(IEntityDocument document) {
            Flush();
        }
        /// <summary>
        /// The streaming tracker is told only when the entity was tracked and its references were
        /// rebuilt.
        /// </summary>
        void OnEntityInterfaceChanged(Entity entity) {
            if (!UpdateEntityRuntimeResources(entity)) {
                return;
            }
            streamingStateTracker.OnEntityInterfaceChanged(entity);
        }
        /// <summary>
        /// An alias change is replayed as a value change of the aliased property on its own entity;
        /// adding passes no previous value.
        /// </summary>
        void OnPropertyAliasAdded(Entity aliasEntity, string aliasName, PropertyReference propertyReference) {
            var entity = Scene.FindEntity(propertyReference.EntityID);
            OnEntityPropertyValueChanged(entity, propertyReference.PropertyName, null);
        }
        /// <summary>
        /// Removal passes the value the alias held as the previous value.
        /// </summary>
        void OnPropertyAliasRemoved(Entity aliasEntity, string aliasName, PropertyReference propertyReference, object propertyValue) {
            var entity = Scene.FindEntity(propertyReference.EntityID);
            OnEntityPropertyValueChanged(entity, propertyReference.PropertyName, propertyValue);
        }
        /// <summary>
        /// Only ResourceID-typed properties matter. For a plain property, the entity's Properties
        /// map links each property name to one reference, and the manager holds each distinct
        /// reference once per entity. The old reference is released only when no other property
        /// still maps to an equal one. The new one is added only when none already does. An exposed
        /// property is not recorded on this entity; the change is forwarded to each property it
        /// aliases.
        /// </summary>
        void OnEntityPropertyValueChanged(Entity simpleEntity, string propertyName, object previousValue) {
            var entity = simpleEntity as Entity;

            if (!entity.HasPropertyInfo(propertyName)) {
                return;
            }
            PropertyInfo propertyInfo = entity.GetPropertyInfo(propertyName);
            if (TypeInfoManager.GetType(propertyInfo.DataTypeID) == typeof(ResourceID)) {
                if (!IsExposedProperty(entity, propertyName)) {
                    EntityResourceReferences entityReferences;
                    if (!entities.TryGetValue(entity, out entityReferences)) {
                        TraceSink.TraceWarning("Editor", string.Format("Received entity property value change event for non-existent entity {0}.", entity.Path));
                        return;
                    }
                    ResourceID resourceID = (ResourceID)entity.GetInitialPropertyValue(propertyName);
                    G2Debug.Assert(resourceID != null);
                    TemporaryResourceReference newResourceReference = EntityResourceReferences.CreatePropertyResourceReference(resourceID, propertyInfo, entityReferences.Node);
                    TemporaryResourceReference oldResourceReference;
                    if (entityReferences.Properties.TryGetValue(propertyName, out oldResourceReference)) {
                        // An equal reference leaves both the map and the manager untouched.
                        if (oldResourceReference == newResourceReference) {
                            return;
                        }
                        entityReferences.Properties.Remove(propertyName);
                        if (!entityReferences.Properties.ContainsValue(oldResourceReference)) {
                            managerAdapter.RemoveRuntimeResource(oldResourceReference);
                        }
                    }
                    // An empty target ID leaves the property without an entry, so clearing a
                    // resource property only releases the old reference.
                    if (!newResourceReference.Target.ID.IsEmpty) {
                        if (!entityReferences.Properties.ContainsValue(newResourceReference)) {
                            managerAdapter.AddRuntimeResource(newResourceReference);
                        }
                        entityReferences.Properties[propertyName] = newResourceReference;
                    }
                } else {
                    // Each alias names another entity and property, and the recursive call repeats
                    // the type and exposure checks there.
                    foreach (var alias in entity.GetPropertyAliases(propertyName)) {
                        var aliasEntity = Scene.FindEntity(alias.EntityID);
                        OnEntityPropertyValueChanged(aliasEntity, alias.PropertyName, previousValue);
                    }
                }
            }
        }
        void OnEntityReferenceChanged(Entity entity, String propertyName, Object previousValue) {
            streamingStateTracker.OnEntityReferenceChanged(entity, propertyName);
        }
        void OnHierarchyChanged(EntitySceneData.HierarchyChangeType changeType, Entity oldParent, Entity newParent, IEnumerable<Entity> changedEntities) {
            // Handlers work on the changed entities plus all of their descendants.
            IEnumerable<Entity> entities = Util.GetFullSubtreeInHierarchyChange(changedEntities);
            switch (changeType) {
                // References are added before the trackers run, so every new entity already has a
                // node when they queue updates.
                case EntitySceneData.HierarchyChangeType.Add:
                    foreach (Entity entity in entities) {
                        AddEntityRuntimeResources(entity);
                    }
                    streamingStateTracker.OnEntitiesAdded(entities);
                    templateRootTracker.OnHierarchyChanged(changeType, oldParent, newParent, changedEntities);
                    break;
                // The trackers see the entities before their references go. Removal then also
                // discards any node updates still queued for them.
                case EntitySceneData.HierarchyChangeType.Remove:
                    streamingStateTracker.OnEntitiesRemoved(entities);
                    templateRootTracker.OnHierarchyChanged(changeType, oldParent, newParent, changedEntities);

                    foreach (Entity entity in entities) {
                        RemoveEntityRuntimeResources(entity);
                    }
                    break;
                case EntitySceneData.HierarchyChangeType.Move:
                    // Only entities entering or leaving the scene's top level are rebuilt, and
                    // only the moved entities themselves, not their descendants. The streaming
                    // tracker still gets the full subtree, and the template tracker gets the moved
                    // roots.
                    if (oldParent == this.Scene || newParent == this.Scene) {
                        foreach (Entity entity in changedEntities) {
                            UpdateEntityRuntimeResources(entity);
                        }
                    }

                    streamingStateTracker.OnEntitiesMoved(oldParent, newParent, entities);
                    templateRootTracker.OnHierarchyChanged(changeType, oldParent, newParent, changedEntities);
                    break;
            }
        }
        /// <summary>
        /// Builds references with the current graph state and scene ID. Dictionary.Add throws if
        /// the entity is already tracked.
        /// </summary>
        void AddEntityRuntimeResources(Entity entity) {
            EntityResourceReferences resourceReferences = new EntityResourceReferences(entity, prevGlobalResourceGraphState, sceneResourceID);

            foreach (var r in resourceReferences.AllUnique) {
                managerAdapter.AddRuntimeResource(r);
            }

            entities.Add(entity, resourceReferences);
        }
        /// <summary>
        /// An untracked entity only logs a warning and changes nothing.
        /// </summary>
        void RemoveEntityRuntimeResources(Entity entity) {
            EntityResourceReferences resourceReferences;
            if (!entities.TryGetValue(entity, out resourceReferences)) {
                TraceSink.TraceWarning("Editor", string.Format("Entity {0} was removed without being added.", entity.Path));
                return;
            }

            foreach (var r in resourceReferences.AllUnique) {
                managerAdapter.RemoveRuntimeResource(r);
            }

            entities.Remove(entity);
            entityNodeUpdateBuffer.DiscardChanges(entity);
        }
        /// <summary>
        /// Rebuilds the references on the existing node, so the node object stays the same. Returns
        /// false, after a warning, for an untracked entity.
        /// </summary>
        bool UpdateEntityRuntimeResources(Entity entity) {
            EntityResourceReferences oldResourceReferences;
            if (!entities.TryGetValue(entity, out oldResourceReferences)) {
                TraceSink.TraceWarning("Editor", string.Format("Received entity interface change event for non-existent entity {0}.", entity.Path));
                return false;
            }

            foreach (var r in oldResourceReferences.AllUnique) {
                managerAdapter.RemoveRuntimeResource(r);
            }

            var newResourceReferences = new EntityResourceReferences(oldResourceReferences.Node, sceneResourceID);

            foreach (var r in newResourceReferences.AllUnique) {
                managerAdapter.AddRuntimeResource(r);
            }

            entities[entity] = newResourceReferences;
            return true;
        }
        /// <summary>
        /// Nothing is added when the current ID yields no reference; the removal below mirrors
        /// this.
        /// </summary>
        void AddSceneRuntimeResource() {
            TemporaryResourceReference sceneResourceReference = TryGetSceneResourceReference(SceneResourceID);

            if (sceneResourceReference != null) {
                managerAdapter.AddRuntimeResource(sceneResourceReference);
            }
        }
        void RemoveSceneRuntimeResource() {
            TemporaryResourceReference sceneResourceReference = TryGetSceneResourceReference(SceneResourceID);

            if (sceneResourceReference != null) {
                managerAdapter.RemoveRuntimeResource(sceneResourceReference);
            }
        }
        /// <summary>
        /// Null or empty IDs yield no reference. The reference built below has no owning node.
        /// </summary>
        static TemporaryResourceReference TryGetSceneResourceReference(ResourceID sceneResourceID) {
            if (sceneResourceID.IsNullOrEmpty()) {
                return null;
            }

            // Only scene IDs with the "entity" extension, compared case-insensitively, produce a
            // reference, to the derived "entityTemplate" resource, install-time and non-streamable.
            if (!sceneResourceID.Extension.Equals("entity", StringComparison.OrdinalIgnoreCase)) {
                return null;
            }

            ResourceID entityTemplateID = sceneResourceID.CreateDerivedResourceID("entityTemplate");

            return new TemporaryResourceReference(null, entityTemplateID, true, StreamingPolicy.NonStreamable);
        }
        /// <summary>
        /// Runs in a fixed order: adapter changes first, then queued node updates, then the graph
        /// state rebuilt from the tracker's managed streaming state count. Only when that state
        /// differs from the previous one (by !=) is it set on every entity node and on the manager,
        /// and then remembered.
        /// </summary>
        void Flush() {
            managerAdapter.Flush();
            entityNodeUpdateBuffer.Flush();

            GlobalResourceGraphState newGlobalResourceGraphState = new GlobalResourceGraphState(streamingStateTracker.GetManagedStreamingStateCount());
            if (prevGlobalResourceGraphState != newGlobalResourceGraphState) {
                foreach (var nodes in entities.Values) {
                    nodes.Node.GlobalResourceGraphState = newGlobalResourceGraphState;
                }
                manager.GlobalResourceGraphState = newGlobalResourceGraphState;
                prevGlobalResourceGraphState = newGlobalResourceGraphState;
            }
        }

        /// <summary>
        /// True when the entity exposes a property of that name.
        /// </summary>
        internal static bool IsExposedProperty(Entity entity, string propertyName) {
            return entity.FindExposedProperty(propertyName) != null;
        }
    }
}
