/*
 * Maintains the profiler's live graph of platform-specific runtime resource nodes and keeps it in
 * step with the packer. UpdateUsers takes per-resource diffs of incoming references, creates a
 * node per matching target platform, updates each node's users and removes nodes that lose them.
 * Removing a node cascades removals to the resources it referenced. New nodes go into a
 * PackingQueue. When a header loads or fails, UpdateResource swaps the node's old outgoing
 * references for the header's and feeds the result back through UpdateUsers. Reload notifications
 * from monitored nodes re-queue them, and the Packing condition is mirrored onto the queue.
 */
namespace RENNOTIX.Apps.Editor.View.ResourceProfiler
{
    using RENNOTIX.Base.Model.Budgets;
    using RENNOTIX.Base.Model.EngineResourceGraph;
    using RENNOTIX.Base.Model.Errors;
    using RENNOTIX.Tools.ActionSystem;
    using RENNOTIX.Tools.Base;
    using RENNOTIX.Tools.G2Utility;
    using RENNOTIX.Tools.Packers.Utility;
    using RENNOTIX.Tools.Resource;
    using RENNOTIX.Tools.Trace;
    using RENNOTIX.ToolsBase.EngineResourceGraph.RuntimeResourceIO;
    using System;
    using System.Collections.Generic;
    using System.Linq;

    public sealed class LiveRuntimeResourceManager : RuntimeResourceManager
    {
        private readonly RENNOTIX.Tools.G2Utility.SafeAsyncOperation aop;
        private readonly string currentLanguage;
        private RENNOTIX.Base.Model.EngineResourceGraph.GlobalResourceGraphState globalResourceGraphState = new RENNOTIX.Base.Model.EngineResourceGraph.GlobalResourceGraphState();
        private readonly ResourceTypePoolInfo poolInfo;
        /// <summary>
        /// Exposed through Packing; its Changed handler copies the state into the queue, so the two
        /// stay in step after construction.
        /// </summary>
        private readonly SimpleCondition packing = new SimpleCondition(null);
        private PackingQueue queue = new PackingQueue(0x80);

        public LiveRuntimeResourceManager(ResourceTypePoolInfo poolInfo)
        {
            this.poolInfo = poolInfo;
            // The language is read once here, so a later change of the option does not affect this
            // instance.
            string applicationOption = G2Application.Instance.GetApplicationOption("ActiveLocale");
            this.currentLanguage = string.IsNullOrEmpty(applicationOption) ? LocalizedResource.DEFAULT_LANGUAGE : applicationOption;
            this.aop = SafeAsyncOperationManager.CreateOperation(null);
            // The subscription to ResourceLoaded and the initial copy of queue.Packing must come
            // before the Changed subscription, so the first sync does not trigger a redundant
            // write back to the queue.
            this.queue.ResourceLoaded += new ResourceHeaderLoadedCallback(this.OnResourceLoadedOrFailed);
            this.Packing.Value = this.queue.Packing;
            this.Packing.Changed += new ConditionChangedHandler(this.Packing_Changed);
        }

        public void Clear()
        {
            // Each reload handler is detached before the list is emptied; otherwise a monitored
            // node could still re-queue itself after being dropped.
            foreach (LiveRuntimeResourceNode node in base.List.Items)
            {
                node.ResourceReload -= new ResourceReloadHandler(this.OnResourceReload);
            }
            base.List.Clear();
            this.queue.Clear();
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                // Clear runs first so nodes stop feeding the queue before its event is detached
                // and it is disposed and nulled.
                this.Clear();
                if (this.queue != null)
                {
                    this.queue.ResourceLoaded -= new ResourceHeaderLoadedCallback(this.OnResourceLoadedOrFailed);
                }
                DisposableUtil.DisposeAndNull<PackingQueue>(ref this.queue);
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Linear search of userNode's outgoing references for the first one whose Target equals
        /// targetNode, returning its position or -1.
        /// </summary>
        private static int IndexOf(IRuntimeResourceNode targetNode, IRuntimeResourceGraphNode userNode)
        {
            for (int i = 0; i < userNode.References.Count; i++)
            {
                if (userNode.References[i].Target.Equals(targetNode))
                {
                    return i;
                }
            }
            return -1;
        }

        /// <summary>
        /// A diff counts as a root change when its only added, or only removed, reference has no
        /// source; for example, Added holding one reference with Source null gives true.
        /// </summary>
        private static bool IsRootResourceReferenceDiff(DiffList<TemporaryResourceReference> diffList)
        {
            return ((diffList.Added.Count == 1) && (diffList.Added.First<TemporaryResourceReference>().Source == null)) || ((diffList.Removed.Count == 1) && (diffList.Removed.First<TemporaryResourceReference>().Source == null));
        }

        /// <summary>
        /// Lazily re-targets each temporary reference at the platform-specific node. A
        /// platform-neutral reference must name the node's ID with the neutral extension; a
        /// platform-specific one must name the node's ID exactly.
        /// </summary>
        private static IEnumerable<ResourceReference> MapReferences(IEnumerable<TemporaryResourceReference> references, LiveRuntimeResourceNode target)
        {
            foreach (TemporaryResourceReference reference in references)
            {
                G2Debug.Assert(((reference.Target.ID.PlatformFromExtension == "") && (reference.Target.ID == target.ID.ReplaceExtension(target.ID.PlatformNeutralExtension))) || ((reference.Target.ID.PlatformFromExtension != "") && (reference.Target.ID == target.ID)));
                yield return new LiveResourceReference(reference.Source, target, reference.InstallTime, reference.StreamingPolicy);
            }
        }

        private void OnResourceLoadedOrFailed(ResourceHeaderLoadedEventArgs args)
        {
            // The lookup can give null when the node was removed after being queued, and the
            // result is then ignored.
            LiveRuntimeResourceNode node = (LiveRuntimeResourceNode) base.List[args.Info.id];
            if (node != null)
            {
                // Monitoring starts before the update so that reloads of this resource reach
                // RaiseResourceNodeNeedsReload and then OnResourceReload.
                node.BeginMonitoring(args.Info.monitorID);
                this.UpdateResource(node, args.Header, args.Info.errorMessage, (Dictionary<MetricDescription, object>) args.Metrics, args.LanguageToReferenceMap, true);
            }
        }

        private void OnResourceReload(LiveRuntimeResourceNode node)
        {
            // Re-queueing is posted through the async operation instead of touching the queue
            // inside the database callback.
            this.aop.Post(delegate (object alwaysNull) {
                this.queue.AddRange(new LiveRuntimeResourceNode[] { node });
            }, null);
        }

        private void Packing_Changed(Condition sender)
        {
            this.queue.Packing = sender.State;
        }

        public void SetQueueFilters(TargetPlatformID? platform, RuntimeResourceOwnerID? owner)
        {
            this.queue.SetFilters(platform, owner);
        }

        /// <summary>
        /// Applies incoming-reference diffs keyed by source resource ID. The reference diffs that
        /// removed nodes generate for their targets are gathered and applied recursively, so a
        /// chain of nodes that lose their only user is torn down level by level.
        /// </summary>
        public void UpdateUsers(Dictionary<ResourceID, DiffList<TemporaryResourceReference>> modifiedResources)
        {
            Dictionary<ResourceID, DiffList<TemporaryResourceReference>> modifiedReferrers = new Dictionary<ResourceID, DiffList<TemporaryResourceReference>>();
            List<LiveRuntimeResourceNode> itemsToAdd = new List<LiveRuntimeResourceNode>();
            List<LiveRuntimeResourceNode> itemsToRemove = new List<LiveRuntimeResourceNode>();
            foreach (KeyValuePair<ResourceID, DiffList<TemporaryResourceReference>> pair in modifiedResources)
            {
                ResourceID sourceRuntimeID = pair.Key;
                G2Debug.Assert(!sourceRuntimeID.IsEmpty);
                // Only derived IDs become nodes; other IDs are logged and skipped, and empty diffs
                // are ignored.
                if (!sourceRuntimeID.IsDerived)
                {
                    TraceSink.TraceWarning("Editor", string.Format("Resource ID \"{0}\" does not designate a derived resource.", sourceRuntimeID));
                }
                else if (!pair.Value.IsEmpty)
                {
                    foreach (TargetPlatform current in Singleton<TargetPlatformFactory>.Instance.All)
                    {
                        // A platform-neutral ID fans out to every platform. With three platforms,
                        // one neutral key yields three nodes, each keyed by ReplacePlatform, while
                        // a platform-specific ID matches only its own platform.
                        if ((sourceRuntimeID.PlatformFromExtension == string.Empty) || (sourceRuntimeID.PlatformFromExtension == current.Name))
                        {
                            bool removeNode;
                            ResourceID key = sourceRuntimeID.ReplacePlatform(current.Name);
                            LiveRuntimeResourceNode item = (LiveRuntimeResourceNode) base.List[key];
                            // A missing node can only be created by an addition, and whether it is
                            // a root is fixed at creation.
                            if (item == null)
                            {
                                G2Debug.Assert(pair.Value.Added.Count > 0);
                                bool isRoot = IsRootResourceReferenceDiff(pair.Value);
                                item = new LiveRuntimeResourceNode(key, isRoot, this.globalResourceGraphState);
                                item.ResourceReload += new ResourceReloadHandler(this.OnResourceReload);
                                base.List.Add(item);
                                itemsToAdd.Add(item);
                            }
                            // Non-root nodes record users on both ends: the source's outgoing list
                            // via UpdateUserReferences and the node's own users via
                            // item.UpdateUsers, which reports whether the node should go.
                            if (!item.IsRoot)
                            {
                                DiffList<ResourceReference> references = new DiffList<ResourceReference>(MapReferences(pair.Value.Added, item), MapReferences(pair.Value.Removed, item));
                                this.UpdateUserReferences(references);
                                removeNode = item.UpdateUsers(references);
                            }
                            else
                            {
                                // A root has no real users, so any removed reference drops it.
                                removeNode = pair.Value.Removed.Count > 0;
                            }
                            // The node is detached from reload, the list and the queue, and is
                            // taken out of itemsToAdd when it was created in this same pass.
                            if (removeNode)
                            {
                                item.ResourceReload -= new ResourceReloadHandler(this.OnResourceReload);
                                base.List.Remove(item);
                                this.queue.Remove(item);
                                itemsToAdd.Remove(item);
                                // Each outgoing reference of the removed node becomes a removal
                                // diff for its target, to be applied by the recursive call below.
                                foreach (LiveResourceReference reference in item.References)
                                {
                                    modifiedReferrers.GetValueOrAddNew<ResourceID, DiffList<TemporaryResourceReference>>(reference.Target.ID).Remove(new TemporaryResourceReference(reference));
                                }
                                itemsToRemove.Add(item);
                            }
                        }
                    }
                }
            }
            if (itemsToAdd.Count > 0)
            {
                // Queued only after the whole diff is applied, so nodes created and removed in the
                // same pass were already taken out of itemsToAdd.
                this.queue.AddRange(itemsToAdd);
            }
            // Recursion ends once a pass removes no node, because only removals add entries to
            // modifiedReferrers.
            if (modifiedReferrers.Count > 0)
            {
                this.UpdateUsers(modifiedReferrers);
            }
            // Disposal waits until the recursive pass has run, so the removed nodes' references
            // are still readable while they are unlinked.
            foreach (LiveRuntimeResourceNode node3 in itemsToRemove)
            {
                node3.Dispose();
            }
        }

        /// <summary>
        /// Keeps each source node's References list consistent with a diff. Additions are appended,
        /// and removals delete the first reference whose target matches.
        /// </summary>
        private void UpdateUserReferences(DiffList<ResourceReference> diff)
        {
            foreach (ResourceReference reference in diff.Added)
            {
                reference.Source.References.Add(reference);
            }
            foreach (ResourceReference reference2 in diff.Removed)
            {
                int index = IndexOf(reference2.Target, reference2.Source);
                G2Debug.Assert(index != -1);
                if (index != -1)
                {
                    reference2.Source.References.RemoveAt(index);
                }
            }
        }

        /// <summary>
        /// Rebuilds a node's outgoing references after a pack. The old ones are always queued for
        /// removal, so on failure the node simply loses all of them. On success they are replaced
        /// by the header's filtered, cycle-free references, and the net change goes through
        /// UpdateUsers.
        /// </summary>
        private void UpdateResource(LiveRuntimeResourceNode node, ResourceHeader header, string errorMessage, Dictionary<MetricDescription, object> contentBasedMetrics, Dictionary<string, ResourceID> languageToReferenceMap, bool selfInitiated)
        {
            using (Operation.Start("Loading resource in resource profiler"))
            {
                Dictionary<ResourceID, DiffList<TemporaryResourceReference>> modifiedReferrers = new Dictionary<ResourceID, DiffList<TemporaryResourceReference>>();
                // Every current outgoing reference is queued for removal, keyed by the target's
                // ID.
                foreach (LiveResourceReference reference in node.References)
                {
                    ((DiffList<TemporaryResourceReference>) modifiedReferrers.GetValueOrAddNew<ResourceID, DiffList<TemporaryResourceReference>>(reference.Target.ID)).Remove(new TemporaryResourceReference(reference));
                }
                if (header == null)
                {
                    node.ReportFailure(errorMessage, selfInitiated);
                }
                else
                {
                    List<ResourceID> references = new List<ResourceID>();
                    foreach (ResourceID runtimeID in header.GetReferencedResources())
                    {
                        // Null, empty and non-derived IDs in the header are logged with their kind
                        // and dropped.
                        if ((runtimeID != null) && (!runtimeID.IsEmpty && runtimeID.IsDerived))
                        {
                            references.Add(runtimeID);
                        }
                        else
                        {
                            TraceSink.TraceWarning("Editor", "Header of {0} contains an {1} resource ID.", new object[] { node.ID, (runtimeID == null) ? "null" : (runtimeID.IsEmpty ? "empty" : "non-derived") });
                        }
                    }
                    ResourceID y = null;
                    if (languageToReferenceMap != null)
                    {
                        HashSet<ResourceID> ignoredReferences;
                        // Selects the reference for the current language; the references returned
                        // as ignored are removed, and the selected one is later marked when its
                        // streaming policy is computed.
                        y = LocalizedResource.GetLanguageSpecificReference(languageToReferenceMap, this.currentLanguage, out ignoredReferences);
                        Predicate<ResourceID> match = new Predicate<ResourceID>(ignoredReferences.Contains);
                        references.RemoveAll(match);
                    }
                    // For an entity template of the current scene, only the scene's own
                    // entityblueprint reference for the same platform is kept.
                    bool isSceneTemplate = (node.ID.SourceResourceID.Root == this.SceneResourceID) && node.ID.PlatformNeutralExtension.Equals("entitytemplate", StringComparison.OrdinalIgnoreCase);
                    if (isSceneTemplate)
                    {
                        ResourceID sceneBlueprintResourceID = node.ID.SourceResourceID.CreateDerivedResourceID("entityblueprint", null, node.ID.PlatformFromExtension);
                        references.RemoveAll(id => id != sceneBlueprintResourceID);
                    }
                    // Whatever CycleFixer reports is traced, and only its SafeReferences become
                    // edges.
                    CycleFixer fixer = new CycleFixer(node, references);
                    foreach (ErrorMessage message in fixer.Errors)
                    {
                        TraceSink.Trace(message.TraceLevel, "Resource Profiler", message.ToString(FormatFlags.None), new object[0]);
                    }
                    foreach (ResourceID id3 in fixer.SafeReferences)
                    {
                        // Each kept reference is re-targeted to the node's platform and queued as
                        // an addition keyed by that target.
                        ResourceID target = id3.ReplacePlatform(node.ID.PlatformFromExtension);
                        TemporaryResourceReference reference2 = new TemporaryResourceReference(node, target, header.IsInstallTimeReference(id3), StreamingPolicyUtil.GetResourceHeaderResourceReferencePolicy(header.IsStateStreamed(target), header.IsMediaStreamed(id3), header.IsTypeOfStreamingEntity(id3), id3 == y, id3));
                        ((DiffList<TemporaryResourceReference>) modifiedReferrers.GetValueOrAddNew<ResourceID, DiffList<TemporaryResourceReference>>(target)).Add(reference2);
                    }
                    TargetPlatform platform = Singleton<TargetPlatformFactory>.Instance[node.ID.PlatformFromExtension];
                    // Pool metrics are added to the content-based metrics when missing, using the
                    // node's platform, the header's type and its data size.
                    PoolMetrics.AddPoolMetricsIfMissing(this.poolInfo, contentBasedMetrics, platform.ID, header.Type, new StorageSize(header.DataSize));
                    node.ReportSuccess(header, contentBasedMetrics);
                }
                this.UpdateUsers(modifiedReferrers);
            }
        }

        public ResourceID SceneResourceID { get; set; }

        public string CurrentLanguage
        {
            get
            {
                return this.currentLanguage;
            }
        }

        public GlobalResourceGraphState GlobalResourceGraphState
        {
            get
            {
                return this.globalResourceGraphState;
            }
            set
            {
                // Setting the same instance does nothing; a new state is pushed to every existing
                // node before it is stored for nodes created later.
                if (this.globalResourceGraphState != value)
                {
                    foreach (LiveRuntimeResourceNode node in base.List.Items)
                    {
                        node.GlobalResourceGraphState = value;
                    }
                    this.globalResourceGraphState = value;
                }
            }
        }

        public SimpleCondition Packing
        {
            get
            {
                return this.packing;
            }
        }
    }
}
