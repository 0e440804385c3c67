using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Threading;
using G2 = RENNOTIX.Tools.G2Utility;
using RENNOTIX.Tools.Resource;
using RENNOTIX.Tools.Trace;
using System.Diagnostics.CodeAnalysis;
using RENNOTIX.Tools.Base;
using RENNOTIX.Tools.Build;
using System.Threading.Tasks;
using System.ServiceModel;
using System.Linq;
using RENNOTIX.Tools.Connection;

namespace resourceserver
{
    internal sealed partial class ResourceServer : IResourceServer
    {
        #region Root requests

        /// <summary>
        /// Sends exactly one LoadResourceResult to the requester and then reports the pair through
        /// OnRequestFullfilled. A successful request yields its FileName. A failed request, or one
        /// whose Succeeded is still null, yields GetInvalidPath() with the request's own output and
        /// error text. A null request also gets the invalid path, with a fixed internal-error text
        /// in both message fields.
        /// </summary>
        private void ReturnResultToRequester(ResourceRequester requester, ResourceRequest request)
        {
            if (request != null)
            {
                // Succeeded is nullable, and null is treated as false, so an undecided request is
                // reported as a failure rather than as a file.
                if (request.Succeeded ?? false)
                    requester.DispatchResult(new LoadResourceResult(request.FileName, request.OutputMessage, request.ErrorMessage));
                else
                    requester.DispatchResult(new LoadResourceResult(GetInvalidPath(), request.OutputMessage, request.ErrorMessage));
            }
            else
            {
                requester.DispatchResult(new LoadResourceResult(GetInvalidPath(), "INTERNAL ERROR: Request does not exist", "INTERNAL ERROR: Request does not exist"));
            }

            // This also runs in the null-request case, so OnRequestFullfilled can receive a null
            // request.
            OnRequestFullfilled(request, requester);
        }

        // Registers (and sends) a new build or leafrequest
        // Should be called atomically for a single ResourceID. Two simultanious calls with the same ID are not allowed. Consider LoadResources.
        internal void LoadResource(ResourceRequester requester, G2.ResourceID incommingResourceId, G2.ResourceID ancestorId, int priority, int monitorID, string monitorSite)
        {
            // The outer finally reads timedScope.duration after the ScopeTimer block, so stats get
            // an entry on the early return for a finalized request and when an exception escapes.
            var timedScope = new TimedScope();
            try
            {
                using (new ScopeTimer(timedScope))
                {
                    OnRequestReceived();

                    // Derived IDs are kept whole; any other ID is reduced to its Root, so two
                    // non-derived IDs with the same Root look up the same request.
                    var resourceId = incommingResourceId.IsDerived ? incommingResourceId : incommingResourceId.Root;
                    logger.Log(TraceMessage.TraceLevel.Information, "[LOAD] LoadResource({0}) from {1}", resourceId, requester.RequesterInfo);

                    // The caller's priority is replaced, not added to, by the ancestor's priority
                    // plus one when a live ancestor is found, and ForcedPriority is added on top.
                    // Example: caller 5, ancestor 10, ForcedPriority 3 gives 10 + 1 + 3 = 14.
                    int priorityForRequest = priority; // Find a good priority from the ancestors priority in the first lookup

                    // Ancestor is only supplied when the request comes from a forked/packer process and is used to find a good priority and dependencies for requests.
                    ResourceRequest request = null;
                    BuildableResourceRequest ancestorRequest = null;
                    if (!ancestorId.IsEmpty)
                    {
                        // No lock is held during this lookup, and the ancestor may finalize before
                        // its finalizationLock is taken. That is why HasBeenFinalized is read only
                        // after taking that lock.
                        ResourceRequest lookupAncestorRequest = AtomicFindExistingRequest(ancestorId);
                        if (lookupAncestorRequest != null)
                        {
                            ancestorRequest = lookupAncestorRequest as BuildableResourceRequest;
                            if (ancestorRequest != null)
                            {
                                bool hasAncestorRequestLock = false;
                                try
                                {
                                    // While finalizationLock is held, the ancestor's finalized
                                    // flag and its dependency table are read together.
                                    // allDependencies is locked inside it, in the same order
                                    // RegisterDynamicDependencies uses.
                                    Monitor.Enter(ancestorRequest.finalizationLock, ref hasAncestorRequestLock);
                                    if (ancestorRequest.HasBeenFinalized)
                                    {
                                        logger.Log(TraceMessage.TraceLevel.Error, "LoadResource({0}, ancestor: {1}) from [{2}], with ancestor request which has already finished", resourceId, ancestorId, requester.ToString());
                                        // Once the ancestor is dropped, the load goes on as a
                                        // plain root load with the caller's priority and no
                                        // ancestor bookkeeping.
                                        ancestorRequest = null;
                                    }
                                    else
                                    {
                                        // If ancestor is a better fit than the lookup name, accept it instead.
                                        bool hasDependenciesLock = false;
                                        try
                                        {
                                            Monitor.Enter(ancestorRequest.allDependencies, ref hasDependenciesLock);
                                            // If the ancestor already lists a request under this
                                            // ID, that request is reused and the global lookup
                                            // below is skipped. On a miss, TryGetValue leaves
                                            // request null.
                                            ancestorRequest.allDependencies.TryGetValue(resourceId, out request);
                                        }
                                        finally
                                        {
                                            if (hasDependenciesLock)
                                                Monitor.Exit(ancestorRequest.allDependencies);
                                        }
                                        priorityForRequest = ancestorRequest.Priority + 1;
                                    }
                                }
                                finally
                                {
                                    if (hasAncestorRequestLock)
                                        Monitor.Exit(ancestorRequest.finalizationLock);
                                }
                            }
                            else
                            {
                                logger.Log(TraceMessage.TraceLevel.Error, "LoadResource({0}, ancestor: {1}) from [{2}], with ancestor request which is not a build request", resourceId, ancestorId, requester.ToString());
                                ancestorRequest = null;
                            }
                        }
                        else
                        {
                            // A missing ancestor is only a warning: ancestorRequest stays null, so
                            // priority and dependency links are skipped as if no ancestor had been
                            // sent.
                            logger.Log(TraceMessage.TraceLevel.Warning, "LoadResource({0}, ancestor: {1}) from [{2}], with ancestor request not existing, is this a Run'n'Break packer?", resourceId, ancestorId, requester.ToString());
                        }
                    }

                    // wasCreated is true only when the global lookup created the request; a
                    // request reused from the ancestor's dependencies counts as existing.
                    bool wasCreated = false;
                    if (request == null)
                        request = AtomicFindExistingRequestOrCreateNew(resourceId, priority, out wasCreated);

                    // Leaf requests give null here, so ForcedPriority applies only to buildable
                    // requests.
                    var buildableRequest = request as BuildableResourceRequest;
                    if (buildableRequest != null)
                        if (buildableRequest.BuildRule.ForcedPriority != null) // This sets the priority of the request such that it is executed earlier.
                            priorityForRequest += buildableRequest.BuildRule.ForcedPriority.Value;

                    if (wasCreated)
                    {
                        // The requester is attached before the priority is set and the request is
                        // enqueued, so it is already in the requesters list when processing of the
                        // new request can start.
                        AttachToUnfinalizedRequest(buildableRequest, requester, ancestorRequest, monitorID, monitorSite);

                        buildableRequest.AtomicUpdatePriority(priorityForRequest);
                        EnqueueForProcessing(buildableRequest);
                    }
                    else
                    {
                        bool hasLock = false;
                        try
                        {
                            // The HasBeenFinalized check and the attach share one hold of
                            // finalizationLock, so code that finalizes under the same lock cannot
                            // run between the check and the attach.
                            Monitor.Enter(request.finalizationLock, ref hasLock);

                            // If we got an existing request which has already finished - only return its result without adding any requests as dependencies.
                            if (request.HasBeenFinalized)
                            {
                                AttachToFinalizedRequest(request, requester, ancestorRequest, monitorID, monitorSite);
                                // Returning here skips UpdateRequestPriority, so a finalized
                                // request gets no priority change.
                                return;
                            }

                            // If the request hasn't been finalized we add it as a dependent and a dependency (inside AddDependentRequest and AddDependencies).
                            AttachToUnfinalizedRequest(buildableRequest, requester, ancestorRequest, monitorID, monitorSite);
                        }
                        finally
                        {
                            if (hasLock)
                                Monitor.Exit(request.finalizationLock);
                        }

                        // This is called after finalizationLock is released. Existing requests get
                        // UpdateRequestPriority instead of the AtomicUpdatePriority-and-enqueue
                        // used for new ones.
                        UpdateRequestPriority(buildableRequest, priorityForRequest);
                    }
                }
            }
            finally
            {
                stats.NewLoadedResource(timedScope.duration);
            }
        }

        /// <summary>
        /// Joins a requester to a request whose result is already fixed. It registers any monitor,
        /// records the request as a packing dependent of a live ancestor, and answers the requester
        /// at once.
        /// </summary>
        private void AttachToFinalizedRequest(
            ResourceRequest request,
            ResourceRequester requester,
            BuildableResourceRequest ancestorRequest,
            int monitorID,
            string monitorSite)
        {
            // -1 is the no-monitor sentinel. Any other ID is combined with monitorSite into a
            // global ID that maps to this request, replacing whatever request was stored under
            // that global ID before.
            if (monitorID != -1)
            {
                int globalID;
                using (reloadMonitorsLock.WriteLock())
                {
                    globalID = reloadMappingManager.CreateGlobalID(monitorSite, monitorID);
                    reloadMonitors[globalID] = request;
                }
                // AddMonitor runs outside reloadMonitorsLock, after the map entry is already in
                // place.
                request.AddMonitor(globalID);
            }

            // When finalized, we just want to add the request as dependent for the ancestor, if there is one.
            if ((ancestorRequest != null) && !ancestorRequest.HasBeenFinalized)
                ancestorRequest.AddPackingDependentRequest(request);

            // The result is sent on the caller's thread, from inside LoadResource while the
            // request's finalizationLock is still held.
            ReturnResultToRequester(requester, request);
        }

        /// <summary>
        /// Joins a requester to a request that has not finished. Unlike AttachToFinalizedRequest,
        /// it sends nothing; the requester is only stored in request.requesters.
        /// </summary>
        private void AttachToUnfinalizedRequest(
            BuildableResourceRequest request,
            ResourceRequester requester,
            BuildableResourceRequest ancestorRequest,
            int monitorID,
            string monitorSite)
        {
            // Registers the monitor the same way as AttachToFinalizedRequest.
            if (monitorID != -1)
            {
                int globalID;
                using (reloadMonitorsLock.WriteLock())
                {
                    globalID = reloadMappingManager.CreateGlobalID(monitorSite, monitorID);
                    reloadMonitors[globalID] = request;
                }
                request.AddMonitor(globalID);
            }

            // Add our new requester.
            bool lockTaken = false;
            try
            {
                // requesters has its own lock, separate from finalizationLock, which LoadResource
                // may already hold when calling here.
                Monitor.Enter(request.requesters, ref lockTaken);
                request.requesters.Add(requester);
            }
            finally
            {
                if (lockTaken)
                    Monitor.Exit(request.requesters);
            }

            // Update the dependencies of our ancestors.
            if ((ancestorRequest == null) || ancestorRequest.HasBeenFinalized)
                return;

            // Only when AddPackingDependentRequest returns true is the ancestor passed to
            // OnPackRequestOnHold.
            var shouldRegisterPriority = ancestorRequest.AddPackingDependentRequest(request);

            if (shouldRegisterPriority)
                OnPackRequestOnHold(ancestorRequest);
        }

        /// <summary>
        /// Wraps a remote call in a requester. The second flag is true exactly when an ancestor ID
        /// was sent; the third is false here and true in the runtime-ID handlers. The site name is
        /// passed only for monitored loads, since monitorID -1 means none.
        /// </summary>
        private void LoadResource(RemoteCallManager.RemoteCall call,
            G2.ResourceID resourceId, G2.ResourceID ancestorId, int priority, int monitorID)
        {
            var requester = new RemoteCallResourceRequester(call, !ancestorId.IsEmpty, false);

            LoadResource(requester, resourceId, ancestorId, priority, monitorID, monitorID != -1 ? call.SiteName : null);
        }

        private void LoadResourceDirectHandler(RemoteCallManager.RemoteCall call)
        {
            // The caller fixes the argument order: 0 is the resource ID, 1 the priority, 2 the
            // ancestor ID. This unmonitored form passes -1 as the monitor ID.
            var resourceId = (G2.ResourceID) call.GetArg(0);
            var priority = (int) call.GetArg(1);
            var ancestorId = (G2.ResourceID) call.GetArg(2);

            LoadResource(call, resourceId, ancestorId, priority, -1);
        }

        #endregion

        #region Dynamic Dependencies

        private bool RegisterDynamicDependencyFiles(G2.ResourceID ancestorID, IEnumerable<string> files)
        {
            // Every path is converted with an empty second argument, and the list is built up
            // front, so conversion finishes before any lock is taken.
            var resourceIDs = (from file in files select ConvertFilePathToResourceID(file, "")).ToList();


            return RegisterDynamicDependencies(ancestorID, resourceIDs);
        }

        /// <summary>
        /// Attaches IDs reported by a running packer as dependencies of its buildable ancestor. It
        /// returns false and registers nothing when the ancestor ID is empty, unknown, not
        /// buildable or already finalized. Otherwise it returns true, even if some IDs were
        /// rejected as derived.
        /// </summary>
        private bool RegisterDynamicDependencies(G2.ResourceID ancestorID, IEnumerable<G2.ResourceID> dependencies)
        {
            if (ancestorID.IsEmpty)
            {
                logger.Log(TraceMessage.TraceLevel.Error, "RegisterDynamicDependencies(...) with invalid ancestorID");
                return false;
            }

            ResourceRequest request = AtomicFindExistingRequest(ancestorID);

            if (request == null)
            {
                logger.Log(TraceMessage.TraceLevel.Error, "RegisterDynamicDependencies(ancestor: {0}), with ancestor request not existing, is this a Run'n'Break packer?", ancestorID);
                return false;
            }

            var ancestorRequest = request as BuildableResourceRequest;
            if (ancestorRequest == null)
            {
                logger.Log(TraceMessage.TraceLevel.Error, "RegisterDynamicDependencies(ancestor: {0}), with ancestor request which is not a build request", ancestorID);
                return false;
            }

            // Non-derived IDs are reduced to their Root before the duplicate and derived checks.
            var cleanedupDependencies = dependencies.Select(id => id.IsDerived ? id : id.Root).ToList();

            bool lockTaken = false;
            try
            {
                // Uses the same lock order as LoadResource: finalizationLock first, then
                // allDependencies.
                Monitor.Enter(ancestorRequest.finalizationLock, ref lockTaken);

                if (ancestorRequest.HasBeenFinalized)
                {
                    logger.Log(TraceMessage.TraceLevel.Error, "RegisterDynamicDependencies(ancestor: {0}), with ancestor request which has already finished", ancestorID);
                    return false;
                }

                // Tell the ancestor to register the dependency for packing.
                bool lockTaken1 = false;
                try
                {
                    Monitor.Enter(ancestorRequest.allDependencies, ref lockTaken1);

                    // IDs the ancestor already depends on are skipped, so duplicates within the
                    // list, or repeats across calls, add nothing.
                    foreach (var id in cleanedupDependencies)
                    {
                        if (ancestorRequest.DependsOn(id)) // We assume that a successful registration only occurs once per packer, else we have to check registration time.
                            continue;

                        // Derived IDs are not registered. The ancestor gets an error message and
                        // the loop moves on to the next ID.
                        if (id.IsDerived)
                        {
                            logger.Log(TraceMessage.TraceLevel.Error, "RegisterDynamicDependencies(ancestor: {0}), dependency {1} is derived and has not been loaded using 'LoadResource' - this will result in dependency errors.", ancestorID, id);
                            ancestorRequest.SetErrorMessage(string.Format("Packer for {0} registered a dynamic dependency {1} that is derived (and didn't load it through 'LoadResource'). This circumvents the dependency system in the Resource Server", ancestorID, id));
                            continue;
                        }

                        bool isRequestor;
                        // Each non-derived ID resolves to a leaf request whose outcome is already
                        // set, as the asserts check. The dependency takes the ancestor's priority,
                        // the created flag is ignored and nothing is enqueued.
                        ResourceRequest dependentRequest = AtomicFindExistingRequestOrCreateNew(id, ancestorRequest.Priority, out isRequestor);

                        G2Debug.Assert(dependentRequest is LeafResourceRequest, "A non-derived ResourceID resulted in a non-leaf request - this should never happen");
                        G2Debug.Assert(dependentRequest.Succeeded.HasValue, "A leaf requests Succeeded property should always have a value");

                        // Dynamic dependencies are expected only while the ancestor is in
                        // BeingPacked.
                        G2Debug.Assert(ancestorRequest.BuildState == BuildableResourceRequest.State.BeingPacked);

                        ancestorRequest.AddNonPackingDependentRequest(dependentRequest);
                    }
                }
                finally
                {
                    if (lockTaken1)
                        Monitor.Exit(ancestorRequest.allDependencies);
                }
            }
            finally
            {
                if (lockTaken)
                    Monitor.Exit(ancestorRequest.finalizationLock);
            }

            return true;
        }

        /// <summary>
        /// Resolves a runtime ID, retrying until retryDuration has passed, and returns an empty ID
        /// on failure. The loop never blocks, so with the one-second duration used here the calling
        /// thread can spin for about a second.
        /// </summary>
        private G2.ResourceID RetryResourceIDFromRuntimeResourceID(G2.RuntimeResourceID ridResource, TimeSpan retryDuration)
        {
            G2.ResourceID idResource = ResourceIDFromRuntimeResourceID(ridResource);

            if (!idResource.IsEmpty)
                return idResource;

            // This is needed if a particular process is loading a resource while trying to break, before it has received the next pack.
            for (var time = DateTime.Now; (DateTime.Now - time) < retryDuration; )
            {
                idResource = ResourceIDFromRuntimeResourceID(ridResource);
                if (!idResource.IsEmpty)
                    return idResource;
                // Sleep(0) gives up the rest of the time slice to other ready threads but adds no
                // real wait.
                Thread.Sleep(0);
            }

            return idResource; // Fail
        }

        private void LoadRuntimeResourceDirectHandler(RemoteCallManager.RemoteCall call)
        {
            var ridResource = (G2.RuntimeResourceID) call.GetArg(0);
            // The runtime ID is resolved before the other arguments are read. If resolution fails,
            // the caller gets an error result and no request is created or counted.
            var idResource = RetryResourceIDFromRuntimeResourceID(ridResource, TimeSpan.FromSeconds(1));
            var priority = (int) call.GetArg(1);
            var ancestorID = (G2.ResourceID) call.GetArg(2);

            if (idResource.IsEmpty)
            {
                LoadResourceProtocolError(call, string.Format("LoadRuntimeResource failed due to unresolvable resource-id: {0}", ridResource), true);
                return;
            }

            // The third argument corresponds to the usesRuntimeResourceIDs flag that
            // LoadResourceProtocolError receives.
            var requester = new RemoteCallResourceRequester(call, !ancestorID.IsEmpty, true);

            LoadResource(requester, idResource, ancestorID, priority, -1, null);
        }

        private void LoadMonitoredResourceDirectHandler(RemoteCallManager.RemoteCall call)
        {
            var resourceId = (G2.ResourceID) call.GetArg(0);
            var priority = (int) call.GetArg(1);
            var ancestorId = (G2.ResourceID) call.GetArg(2);
            // Argument 3 carries the monitor ID. The assert rules out -1, which the attach methods
            // read as "no monitor".
            var monitorID = (int) call.GetArg(3);

            G2Debug.Assert(monitorID >= 0);

            LoadResource(call, resourceId, ancestorId, priority, monitorID);
        }

        /// <summary>
        /// Answers an unresolvable call with the invalid path and the same text as both output and
        /// error. It bypasses LoadResource, so no request, monitor or stats entry is made.
        /// </summary>
        private void LoadResourceProtocolError(RemoteCallManager.RemoteCall call, string error, bool usesRuntimeResourceIDs)
        {
            logger.Log(TraceMessage.TraceLevel.Error, error);
            var requester = new RemoteCallResourceRequester(call, false, usesRuntimeResourceIDs);
            requester.DispatchResult(new LoadResourceResult(GetInvalidPath(), error, error));
        }

        private void LoadMonitoredRuntimeResourceDirectHandler(RemoteCallManager.RemoteCall call)
        {
            var ridResource = (G2.RuntimeResourceID) call.GetArg(0);
            var idResource = RetryResourceIDFromRuntimeResourceID(ridResource, TimeSpan.FromSeconds(1));
            var priority = (int) call.GetArg(1);
            var ancestorId = (G2.ResourceID) call.GetArg(2);
            var monitorID = (int) call.GetArg(3);
            G2Debug.Assert(monitorID >= 0);

            if (idResource.IsEmpty)
            {
                LoadResourceProtocolError(call, string.Format("LoadMonitoredRuntimeResource failed due to unresolvable resource-id: {0}", ridResource), true);
                return;
            }

            // The runtime ID is recorded for this site and monitor only after resolution succeeds,
            // so failed calls leave no entry.
            AddMonitoredRuntimeResourceID(call.SiteName, monitorID, ridResource);
            var requester = new RemoteCallResourceRequester(call, !ancestorId.IsEmpty, true);
            LoadResource(requester, idResource, ancestorId, priority, monitorID, call.SiteName);
        }

        /// <summary>
        /// Loads a batch for one caller and blocks until all results are in. IDs are loaded in turn
        /// on this thread with priority 0 and no monitor, each requester getting its own index i
        /// into resourceResults. Results come back in input order; an empty list returns an empty
        /// list without waiting.
        /// </summary>
        private List<LoadResourceResult> LoadResources(List<G2.ResourceID> resourceIDs, G2.ResourceID ancestorId)
        {
            string callingProcess;
            try
            {
                // ArgumentException covers a process ID with no running process, and
                // InvalidOperationException a process that has exited. Both fall back to "Unknown
                // process".
                var process = System.Diagnostics.Process.GetProcessById((int)RemoteCallManager.GetCallingProcessID());
                try
                {
                    callingProcess = process.ProcessName;
                }
                catch (InvalidOperationException)
                {
                    callingProcess = "Unknown process";
                }
            }
            catch (ArgumentException)
            {
                callingProcess = "Unknown process";
            }

            var resourceResults = new LoadResourceResult[resourceIDs.Count];
            // Initial count 0 makes each WaitOne block until a release; the int.MaxValue maximum
            // allows any number of pending releases.
            using (var semaphore = new Semaphore(0, int.MaxValue))
            {
                for (int i = 0; i < resourceIDs.Count; ++i)
                {
                    // The calls are sequential, which keeps to LoadResource's rule that one ID is
                    // never loaded twice at the same time, even when the list holds duplicates.
                    LoadResource(new MultipleResourceRequester(resourceResults, semaphore, i, callingProcess, !ancestorId.IsEmpty), resourceIDs[i], ancestorId, 0, -1, null);
                }
                foreach(var id in resourceIDs)
                {
                    // Waiting once per ID means the method returns only after as many releases as
                    // IDs were given.
                    semaphore.WaitOne();
                }
            }

            return new List<LoadResourceResult>(resourceResults);
        }

        #endregion

        #region Reload/GUI handling

        /// <summary>
        /// Enables a monitor that the calling site registered earlier through a monitored load. The
        /// lookup is done under the read lock, and EnableMonitor is called after the lock is
        /// released.
        /// </summary>
        private void BeginMonitoring(int monitorID)
        {
            string siteName = RemoteCallManager.GetCallingSiteName();

            ResourceRequest request;
            int globalID;

            using (reloadMonitorsLock.ReadLock())
            {
                globalID = reloadMappingManager.GetGlobalID(siteName, monitorID);
                // -1 from GetGlobalID means this site never registered the monitor ID.
                if ((globalID == -1) || !reloadMonitors.TryGetValue(globalID, out request))
                {
                    logger.Log(TraceMessage.TraceLevel.Error, "BeginMonitoring called on unknown monitor {0} {1}", monitorID, siteName);
                    return;
                }
            }
            request.EnableMonitor(this, globalID);
        }

        /// <summary>
        /// Removes every global ID of a site from both the mapping manager and reloadMonitors in
        /// one write-locked pass, telling each request to drop its monitor. The site's runtime-ID
        /// table is removed afterwards, under its own lock.
        /// </summary>
        private void ReleaseMonitoredResources(string siteName)
        {
            G2.Set<int> monitorGlobalIDs;

            using (reloadMonitorsLock.WriteLock())
            {
                monitorGlobalIDs = reloadMappingManager.GetGlobalIDs(siteName);

                foreach (var globalID in monitorGlobalIDs)
                {
                    reloadMappingManager.RemoveGlobalID(globalID);

                    ResourceRequest request;
                    if (reloadMonitors.TryGetValue(globalID, out request))
                    {
                        request.RemoveMonitor(globalID);
                        reloadMonitors.Remove(globalID);
                    }
                }
            }

            RemoveMonitoredRuntimeResourceIDIfAny(siteName);
        }

        /// <summary>
        /// Releases one monitor of the calling site. An unknown monitor is only logged, but its
        /// runtime-ID entry is still removed.
        /// </summary>
        private void ReleaseMonitoredResource(int monitorID)
        {
            string siteName = RemoteCallManager.GetCallingSiteName();

            int globalID;
            ResourceRequest request;

            using (reloadMonitorsLock.WriteLock())
            {
                globalID = reloadMappingManager.GetGlobalID(siteName, monitorID);
                if ((globalID != -1) && reloadMonitors.TryGetValue(globalID, out request))
                {
                    request.RemoveMonitor(globalID);
                    reloadMonitors.Remove(globalID);
                }
                else
                {
                    logger.Log(TraceMessage.TraceLevel.Error, "ReleaseMonitoredResource called on unknown monitor {0} {1}", monitorID, siteName);
                }
            }

            RemoveMonitoredRuntimeResourceIDIfAny(siteName, monitorID);
        }

        /// <summary>
        /// Unknown IDs and leaf requests are ignored without logging.
        /// </summary>
        private void RaiseResourcePriority(G2.ResourceID id, int priority)
        {
            var request = AtomicFindExistingRequest(id) as BuildableResourceRequest;
            if (request == null)
                return;

            UpdateRequestPriority(request, priority);
        }

        /// <summary>
        /// Works like RaiseResourcePriority once the runtime ID is resolved with the one-second
        /// retry; only a failed resolution is logged.
        /// </summary>
        private void RaiseRuntimeResourcePriority(G2.RuntimeResourceID rid, int priority)
        {
            var id = RetryResourceIDFromRuntimeResourceID(rid, TimeSpan.FromSeconds(1));

            if (id.IsEmpty)
            {
                logger.Log(TraceMessage.TraceLevel.Error, string.Format("RaiseRuntimeResourcePriority failed due to unresolvable resource-id: {0}", rid));
                return;
            }

            var request = AtomicFindExistingRequest(id) as BuildableResourceRequest;
            if (request == null)
                return;

            UpdateRequestPriority(request, priority);
        }

        /// <summary>
        /// monitoredRuntimeResourceIDs maps site name to monitor ID to runtime ID, creating the
        /// per-site table on first use. Every access in these methods locks the outer dictionary.
        /// </summary>
        private void AddMonitoredRuntimeResourceID(string siteName, int monitorID, G2.RuntimeResourceID ridResource)
        {
            bool lockTaken = false;
            try
            {
                Monitor.Enter(monitoredRuntimeResourceIDs, ref lockTaken);

                if (!monitoredRuntimeResourceIDs.ContainsKey(siteName))
                    monitoredRuntimeResourceIDs.Add(siteName, new Dictionary<int, G2.RuntimeResourceID>());

                try
                {
                    // Dictionary.Add throws on a duplicate monitor ID. The first runtime ID is
                    // kept and only a warning is logged.
                    monitoredRuntimeResourceIDs[siteName].Add(monitorID, ridResource);
                }
                catch (ArgumentException e)
                {
                    // Might be caused by Run'n'Break unpausing and starting a site with an already used monitor id,
                    //  but where the old monitor id has already been released.
                    logger.Log(TraceMessage.TraceLevel.Warning, "AddMonitoredRuntimeResourceID thrown {0}", e.ToString());
                }
            }
            finally
            {
                if (lockTaken)
                    Monitor.Exit(monitoredRuntimeResourceIDs);
            }
        }

        private bool IsRuntimeResourceMonitoredID(string siteName, int monitorID)
        {
            bool monitored = false;

            bool lockTaken = false;
            try
            {
                Monitor.Enter(monitoredRuntimeResourceIDs, ref lockTaken);

                // A site with no table counts as not monitored; the short-circuit keeps the
                // indexer from throwing KeyNotFoundException.
                monitored = monitoredRuntimeResourceIDs.ContainsKey(siteName) &&
                                        monitoredRuntimeResourceIDs[siteName].ContainsKey(monitorID);
            }
            finally
            {
                if (lockTaken)
                    Monitor.Exit(monitoredRuntimeResourceIDs);
            }

            return monitored;
        }

        private void RemoveMonitoredRuntimeResourceIDIfAny(string siteName, int monitorID)
        {
            bool lockTaken = false;
            try
            {
                Monitor.Enter(monitoredRuntimeResourceIDs, ref lockTaken);

                Dictionary<int, G2.RuntimeResourceID> monitored;
                // A missing site or monitor is a no-op, since Dictionary.Remove returns false
                // instead of throwing.
                if (monitoredRuntimeResourceIDs.TryGetValue(siteName, out monitored))
                {
                    monitored.Remove(monitorID);
                }
            }
            finally
            {
                if (lockTaken)
                    Monitor.Exit(monitoredRuntimeResourceIDs);
            }
        }

        private void RemoveMonitoredRuntimeResourceIDIfAny(string siteName)
        {
            bool lockTaken = false;
            try
            {
                Monitor.Enter(monitoredRuntimeResourceIDs, ref lockTaken);

                // Removes the site's whole table in one step; a site with no table is a no-op.
                monitoredRuntimeResourceIDs.Remove(siteName);
            }
            finally
            {
                if (lockTaken)
                    Monitor.Exit(monitoredRuntimeResourceIDs);
            }
        }

        #endregion

        #region Implementation

        /// <summary>
        /// Keeps only each version's ID and forwards to the ResourceID overload. Versions of an ID
        /// already depended on are skipped there by DependsOn.
        /// </summary>
        private StepOutcome SetupDependencyExtraction(BuildableResourceRequest request, IEnumerable<G2.ResourceVersionID> idsOfDependencies,
            BuildableResourceRequest.State waitState, BuildableResourceRequest.State completeState)
        {
            var idList = (from dependency in idsOfDependencies select dependency.ID).ToList();

            return SetupDependencyExtraction(request, idList, waitState, completeState);
        }

        /// <summary>
        /// Registers each dependency with the request and then decides whether the request must
        /// wait. New buildable dependencies are enqueued and existing ones get a priority update.
        /// ProcessFurther means BuildState is already completeState; ShouldWait means it is
        /// waitState and the request must be resumed later.
        /// </summary>
        private StepOutcome SetupDependencyExtraction(BuildableResourceRequest request, IEnumerable<G2.ResourceID> idsOfDependencies,
            BuildableResourceRequest.State waitState, BuildableResourceRequest.State completeState)
        {
            // This extra count is held for the whole method, so the counter cannot reach zero
            // during the loop, whatever else changes it. One of the two decrements below gives it
            // back.
            Interlocked.Increment(ref request.incompleteDependencies);
            int priority = request.Priority; // 'request' could be finalized during this method, so we assume our copy is the most accurate priority.
            foreach (var id in idsOfDependencies)
            {
                // A dependency the request already knows, from this list or an earlier step, is
                // skipped.
                if (request.DependsOn(id))
                    continue;

                bool isRequestor;
                var depRequest = AtomicFindExistingRequestOrCreateNew(id, priority, out isRequestor);

                bool depLocked = false;
                try
                {
                    // The dependency's finalizationLock is held during the add, so the add cannot
                    // overlap code that finalizes under that lock.
                    Monitor.Enter(depRequest.finalizationLock, ref depLocked);

                    request.AddNonPackingDependentRequest(depRequest);
                }
                finally
                {
                    if (depLocked)
                        Monitor.Exit(depRequest.finalizationLock);
                }

                logger.Log(TraceMessage.TraceLevel.Information, isRequestor ? "[STEP] NewDependency;{0}" : "[STEP] ExistingDependency;{0}", depRequest);
                var bdepRequest = depRequest as BuildableResourceRequest;
                if (bdepRequest != null)
                {
                    // A newly created buildable dependency gets the copied priority and is
                    // enqueued, like a new root load, while an existing one only has its priority
                    // updated. Leaf dependencies are neither enqueued nor reprioritised.
                    if (isRequestor)
                    {
                        bdepRequest.AtomicUpdatePriority(priority);
                        EnqueueForProcessing(bdepRequest);
                    }
                    else
                    {
                        UpdateRequestPriority(bdepRequest, priority);
                    }
                }
            }
            // resumeState is set before BuildState changes to waitState, so whatever resumes the
            // request finds its next state already in place.
            request.resumeState = completeState;
            // An empty allDependencies means nothing was registered to wait on. The guard count is
            // returned and the request goes straight to completeState.
            if (request.allDependencies.Count == 0)
            {
                Interlocked.Decrement(ref request.incompleteDependencies);
                request.BuildState = request.resumeState;
                return StepOutcome.ProcessFurther;
            }

            request.BuildState = waitState;
            // Zero after releasing the guard means no dependency is still counted as incomplete,
            // so the request skips the wait; otherwise it stays in waitState.
            if (Interlocked.Decrement(ref request.incompleteDependencies) == 0)
            {
                request.BuildState = request.resumeState;
                return StepOutcome.ProcessFurther;
            }
            logger.Log(TraceMessage.TraceLevel.Information, "[STEP] WaitingDependencies;{0}", request);
            // The Stopwatch timestamp marks when the wait began, and it is set only on the path
            // that waits.
            request.dependencyWaitStartTime = Stopwatch.GetTimestamp();
            return StepOutcome.ShouldWait;
        }

        /// <summary>
        /// Asks the build rule for this resource's static dependencies, adds their number to the
        /// stats, and registers them. The request waits in WaitingStaticDependencies and resumes in
        /// AnalyzeStaticDependencies.
        /// </summary>
        private StepOutcome ExtractStaticDependencies(BuildableResourceRequest request)
        {
            using (new ScopeTimer(request.Stats.extractStaticDependenciesStepTime))
            {
                request.staticDependencies = request.BuildRule.GetStaticDependencies(request.resourceId);
                request.Stats.staticDependencyCount += request.staticDependencies.Count;

                return SetupDependencyExtraction(request, request.staticDependencies, BuildableResourceRequest.State.WaitingStaticDependencies, BuildableResourceRequest.State.AnalyzeStaticDependencies);
            }
        }

        /// <summary>
        /// Checks the outcomes of the static dependencies in list order. If all succeeded, the
        /// request moves on to CouldQueryCache. At the first failure it stops and fails the request
        /// itself, naming the source resource when the failed dependency is the Root of the
        /// resource's SourceResourceID.
        /// </summary>
        private StepOutcome AnalyzeStaticDependencies(BuildableResourceRequest request)
        {
            using (new ScopeTimer(request.Stats.analyzeStaticDependenciesStepTime))
            {
                bool allStaticDependenciesSucceeded = true;
                string errorMessage = null;
                string errorShortMessage = null;
                foreach (var resource in request.staticDependencies)
                {
                    // The indexer relies on each static dependency being in allDependencies, which
                    // SetupDependencyExtraction ensures by adding it or finding it already there.
                    ResourceRequest depRequest = request.allDependencies[resource];

                    G2Debug.Assert(depRequest.Succeeded.HasValue);
                    if (!depRequest.Succeeded.Value)
                    {
                        allStaticDependenciesSucceeded = false;

                        // Example: with static dependencies [S, D], where S is the Root of this
                        // resource's SourceResourceID and both failed, S is met first and the
                        // message is "Missing source resource". If only D failed, the message is
                        // "Missing static dependency".
                        if (resource == request.resourceId.SourceResourceID.Root)
                        {
                            errorMessage = String.Format("Missing source resource {0}. Error for source resource: {1}", resource, depRequest.ErrorMessage);
                            errorShortMessage = "Missing source resource";
                            break;
                        }
                        errorMessage = String.Format("Missing static dependency {0}. Error for dependency: {1}", resource, depRequest.ErrorMessage);
                        errorShortMessage = "Missing static dependency";
                        break;
                    }
                }
                if (allStaticDependenciesSucceeded)
                {
                    request.BuildState = BuildableResourceRequest.State.CouldQueryCache;
                    return StepOutcome.ProcessFurther;
                }
                // On failure, a job record is made only to report the error: it starts Pending and
                // is stopped as Failed with zero duration, without any build being run.
                var job = new UpdateJobInfo(JobStatus.Pending, request.resourceId, "", request.Priority);

                bn(job);

                // This is essentially just a shortcut for NotifyError
                var entries = string.Format("{0}\n{1}\n", errorMessage, request.GetRequesterInformation());
                // cacheState is set on the request before SetStopped reads it, so the job and the
                // request report the same cache state.
                request.cacheState = CacheState.CacheUnrelatedError;
                job.SetStopped(JobStatus.Failed, entries, errorShortMessage, TimeSpan.Zero, request.cacheState);
                bo(job);

                // The failure is stored with an empty MD5 and the request goes straight to
                // ReadyForFinalization. ProcessFurther is returned so the request is processed
                // further in that state instead of waiting.
                request.SetSuccess(false, G2.MD5.EmptyMD5, errorMessage, errorShortMessage);
                request.BuildState = BuildableResourceRequest.State.ReadyForFinalization;
                return StepOutcome.ProcessFurther;
            }
        }
        #endregion
    }
}
