/*
 * Runs one background thread that drains a queue of events and applies each to the current
 * ProcessState. The queue holds memory and process events from the monitored process and requests
 * from the user interface, which the public request methods post. Each batch is handled under
 * stateLock, and allocations and frees are grouped before they go to the MemoryTreeModel. Reset
 * swaps in a whole new ProcessState, either fresh or loaded from disk, then clears the model and
 * context and announces each pool again. Other threads should read the state through AccessState,
 * which waits for the current batch to finish.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using memorytrackerinternals;
using RENNOTIX.Tools.Base;
using RENNOTIX.Tools.G2Utility;

namespace memorytracker
{
    /// <summary>
    /// Works off the events the Server receives from the monitored process (and the requests of the
    /// user interface) on its own thread: keeps the ProcessState and the memory tree up to date, and
    /// saves, loads and compares snapshots.
    /// </summary>
    public sealed class Processor : IProcessor
    {
        /// <summary>
        /// When the queue is empty, Run sleeps this long before it checks again, so an idle
        /// processor polls about a hundred times a second.
        /// </summary>
        private const int IDLE_WAIT_MS = 10;
        /// <summary>
        /// An AppState event with this key triggers an automatic snapshot save in Handle, but only
        /// when EnableDumpOnStreamingStateChange is set.
        /// </summary>
        private const string STREAMING_STATE_KEY = "StreamingState";

        private readonly Server server;
        private readonly Parser parser;
        private readonly ProcessorStartupOptions options;
        private readonly DomainStatistics domainStatistics;
        private readonly IMemoryTrackerContext context;
        private readonly ProcessorEventQueue incomingEventQueue = new ProcessorEventQueue();
        private readonly IRID64Resolver rid64Resolver;
        /// <summary>
        /// Held by Run for a whole batch and by AccessState for its callback.
        /// GetCanonicalStackInstance locks the stack dictionary instead.
        /// </summary>
        private readonly object stateLock = new object();
        private readonly MemoryTreeModel model;

        /// <summary>
        /// Reset replaces this whole object. Members such as ResolveAddress read it with no lock,
        /// so they see whichever state is current at that moment.
        /// </summary>
        private ProcessState state = new ProcessState();
        private Thread thread;
        /// <summary>
        /// Volatile so that the value Stop sets on another thread is seen by the loop in Run.
        /// </summary>
        private volatile bool stop;
        /// <summary>
        /// Set once a snapshot is loaded, so that the next ProcessInfoEvent starts a fresh state
        /// instead of mixing live data into the snapshot. Reset clears it.
        /// </summary>
        private bool snapshotLoaded;
        /// <summary>
        /// Counts every event taken off the queue, including events the handlers ignore. It is
        /// never reset in this class, and Run reports it after each batch.
        /// </summary>
        private int processedEvents;

        public Processor(Server server, Parser parser, ProcessorStartupOptions options, DomainStatistics domainStatistics, IAllocationCategorizer categorizer, IMemoryTrackerContext context)
        {
            this.server = server;
            this.parser = parser;
            // A null options argument falls back to the defaults, so later reads of options need
            // no null check.
            this.options = options ?? new ProcessorStartupOptions();
            this.domainStatistics = domainStatistics;
            this.context = context;
            this.model = new MemoryTreeModel(this, categorizer);
            // The resolver exists only with LoadResourceMappingFile set; otherwise it stays null
            // and ResolveRID64 always uses its fallback text.
            if (this.options.LoadResourceMappingFile)
                rid64Resolver = new StandaloneRID64Resolver();
        }

        public event ResourceRelatedUpdateHandler ResourceRelatedUpdateEvent;
        public event PoolAddedHandler PoolAddedEvent;
        public event HistoryChangedHandler HistoryChanged;
        public event ThreadAddedHandler ThreadAddedEvent;
        public event ResetHandler ResetEvent;
        public event RID64ResolutionFailedHandler RID64ResolutionFailed;

        internal ProcessorEventQueue IncomingEventQueue
        {
            get { return incomingEventQueue; }
        }

        public MemoryTreeModel Model
        {
            get { return model; }
        }

        public bool IsSizeInMB
        {
            get { return server.IsSizeInMB; }
        }

        public uint DeltaUpdateNumber
        {
            get { return model.DeltaUpdateNumber; }
        }

        public string CurrentPlatform { get; set; }

        public List<PoolInfo> Pools
        {
            get { return state.Pools; }
        }

        /// <summary>
        /// The state as it is now; read it only through AccessState while the processor runs.
        /// </summary>
        public void AccessState(AccessStateCallback callback)
        {
            // The callback runs under the same lock as a batch, so a slow callback stalls
            // processing. A later Reset may replace the state it was given.
            lock (stateLock)
                callback(state);
        }

        public void Start()
        {
            // Cleared so that a Start after Stop runs the loop again.
            stop = false;
            thread = new Thread(Run) { Name = "MemoryTrackerProcessor", IsBackground = true };
            thread.Start();
        }

        public void Stop()
        {
            // Run checks the flag only between batches and after its idle sleep, so Join waits for
            // the current batch to finish.
            stop = true;
            if (thread != null)
            {
                thread.Join();
                thread = null;
            }
        }

        /// <summary>
        /// The one shared instance of a stack, so equal stacks are stored once.
        /// </summary>
        public FrameList GetCanonicalStackInstance(ulong[] frames)
        {
            // The new list serves as both key and value. Lookups rely on FrameList's own equality,
            // so two allocations with equal frames end up sharing the first instance stored.
            var stack = new FrameList(frames);
            // Read once: a reset on the processor thread may replace the state meanwhile.
            var stacks = state.allUniqueStacks;
            // Locks the dictionary, not stateLock, because the receive thread also calls this
            // while Run may hold stateLock.
            lock (stacks)
            {
                FrameList canonical;
                if (stacks.TryGetValue(stack, out canonical))
                    return canonical;
                stacks.Add(stack, stack);
                return stack;
            }
        }

        public string ResolveAddress(ulong address)
        {
            // Reads the current state without taking stateLock.
            return state.ResolveAddress(address);
        }

        public string[] ResolveStack(FrameList stack)
        {
            return state.ResolveStack(stack);
        }

        public string GetScopeName(uint scopeID)
        {
            // Scope ID 0 means no scope, as PushScope numbers real scopes from 1, so it returns
            // null without searching.
            return scopeID == 0 ? null : state.GetScopeName(scopeID);
        }

        public PoolInfo FindPoolByAddress(ulong address, out int poolIndex)
        {
            // -1 is no valid hint, so FindPoolByAddress searches every pool; the index comes back
            // as -1 when no pool holds the address.
            poolIndex = -1;
            return state.FindPoolByAddress(address, ref poolIndex);
        }

        public AllocationHistory GetHistory(int i)
        {
            return state.GetPoolAllocationHistory(i);
        }

        public void SyncTreeView(int markerIndex)
        {
            // Only queues the request. The work happens later on the processor thread, in order
            // with the events queued before it.
            incomingEventQueue.AtomicAppendEvent(new SyncTreeViewEvent(markerIndex));
        }

        public void LoadSnapshot(string filename)
        {
            incomingEventQueue.AtomicAppendEvent(new LoadSnapshotEvent(filename));
        }

        public void SaveSnapshot(string filename, bool includeHistory)
        {
            incomingEventQueue.AtomicAppendEvent(new SaveSnapshotEvent(filename, includeHistory));
        }

        /// <summary>
        /// Loads the end snapshot and keeps only the allocations that the begin snapshot does not
        /// have: what was allocated between the two and is still live.
        /// </summary>
        public void DiffSnapshots(string beginFilename, string endFilename)
        {
            // The load comes first because its Reset replaces the state; the subtraction then
            // removes the begin snapshot's allocations from that loaded state.
            incomingEventQueue.AtomicAppendEvent(new LoadSnapshotEvent(endFilename));
            incomingEventQueue.AtomicAppendEvent(new SubtractSnapshotEvent(beginFilename));
        }

        public void SetCategorization(ScopeMode scopeMode)
        {
            // The categorizer is built on the caller's thread, but RebuildModel installs it on the
            // processor thread.
            incomingEventQueue.AtomicAppendEvent(new SetCategorizerEvent(new DefaultAllocationCategorizer(domainStatistics, scopeMode)));
        }

        public void AnalyzeMemory()
        {
            incomingEventQueue.AtomicAppendEvent(new AnalyzeMemoryEvent());
        }

        public void Query(ulong minAddress, ulong maxAddress, ulong minSize, ulong maxSize, int maxResults, QueryCallback callback)
        {
            // maxResults is stored as uint in the event.
            incomingEventQueue.AtomicAppendEvent(new QueryMemoryEvent(minAddress, maxAddress, minSize, maxSize, (uint)maxResults, callback));
        }

        private void Run()
        {
            while (!stop)
            {
                // Checks for work without taking events; AtomicFlushEvents below takes them.
                if (!incomingEventQueue.HasEvents())
                {
                    Thread.Sleep(IDLE_WAIT_MS);
                    continue;
                }

                // SetProcessing brackets each batch so the context can show that work is under
                // way.
                context.SetProcessing(true);
                var memoryEvents = new List<object>();
                lock (stateLock)
                {
                    // Takes every queued event at once; events queued while this batch runs wait
                    // for the next pass of the loop.
                    foreach (object event_ in incomingEventQueue.AtomicFlushEvents())
                    {
                        // Allocations and frees go to the tree in one batch; any other event first
                        // lets the batch so far through, so the tree sees events in their order.
                        if (event_ is AllocationEvent || event_ is DeallocationEvent)
                        {
                            // Only memory events that Handle accepts are batched; with allocation
                            // tracking off they never reach the tree.
                            if (Handle(event_))
                                memoryEvents.Add(event_);
                        }
                        else
                        {
                            FlushToModel(memoryEvents);
                            Handle(event_);
                        }
                        // Counts the event whether or not its handler accepted it.
                        ++processedEvents;
                    }
                    // Sends the memory events left at the end of the batch.
                    FlushToModel(memoryEvents);
                }
                // Runs after the lock is released, so AccessState callers are not kept waiting for
                // the context.
                context.SetProcessed(processedEvents);
                context.SetProcessing(false);
                context.OnDataChange();
            }
        }

        private void FlushToModel(List<object> memoryEvents)
        {
            // Returns early for an empty batch, such as two non-memory events in a row.
            if (memoryEvents.Count == 0)
                return;
            // When ProcessData is false, the batch is dropped for the tree only; the state has
            // already taken in these events.
            if (context.ProcessData)
                model.RegisterAllocationEvents(memoryEvents);
            // Cleared so the same list can collect the next run of memory events.
            memoryEvents.Clear();
        }

        /// <summary>
        /// Applies one event to the state; false for a memory event the tree must not see.
        /// </summary>
        private bool Handle(object event_)
        {
            // Only the allocation and free handlers can return false, and only when allocation
            // tracking is off. Every other known event returns true.
            if (event_ is AllocationEvent)
                return OnAllocation((AllocationEvent)event_);
            if (event_ is DeallocationEvent)
                return OnDeallocation((DeallocationEvent)event_);

            var processInfo = event_ as ProcessInfoEvent;
            if (processInfo != null)
            {
                // A game's events go into a state of their own, not into a snapshot loaded before it
                // connected: the Server queues a ResetEvent only for a connection after its first.
                if (snapshotLoaded)
                    Reset(new ProcessState());
                // These fields go into whichever state is current after the optional reset.
                state.ProcessID = processInfo.processId;
                state.TicksPerSecond = processInfo.ticksPerSecond;
                state.Platform = processInfo.platform;
                CurrentPlatform = processInfo.platform;
                // Each module text goes through the Parser; AddModule skips any description the
                // parser rejects.
                foreach (string moduleInfo in processInfo.modules)
                    AddModule(moduleInfo);
                return true;
            }

            var newModule = event_ as NewModuleEvent;
            if (newModule != null)
            {
                AddModule(newModule.moduleInfo);
                return true;
            }

            var threadName = event_ as ThreadNameEvent;
            if (threadName != null)
            {
                // A later name for the same thread ID replaces the earlier one, and
                // ThreadAddedEvent is raised again for the rename.
                state.threadNames[threadName.threadID] = threadName.threadName;
                var handler = ThreadAddedEvent;
                if (handler != null)
                    handler(threadName.threadID, threadName.threadName);
                return true;
            }

            var pushScope = event_ as PushScopeEvent;
            if (pushScope != null)
            {
                PushScope(pushScope.threadID, pushScope.scopeName);
                return true;
            }

            var pushScopeRid = event_ as PushScopeRidEvent;
            if (pushScopeRid != null)
            {
                // The resource ID is turned into a name first, so scopes are keyed by name;
                // unresolved IDs get their own "rid:" names.
                PushScope(pushScopeRid.threadID, ResolveRID64(pushScopeRid.rid));
                return true;
            }

            var popScope = event_ as PopScopeEvent;
            if (popScope != null)
            {
                Stack<uint> scopes;
                // A pop on a thread with no scopes is ignored, so unmatched pops do nothing.
                if (state.scopeStacks.TryGetValue(popScope.threadID, out scopes) && scopes.Count > 0)
                    scopes.Pop();
                return true;
            }

            var appState = event_ as AppStateEvent;
            if (appState != null)
            {
                // Each key keeps only its latest value.
                state.appState[appState.key] = appState.value;
                if (options.EnableDumpOnStreamingStateChange && appState.key == STREAMING_STATE_KEY)
                {
                    // Named after the new value and the platform, so the same pair overwrites the
                    // same file. History is left out of the save, and a null AutoDumpPath resolves
                    // against the working directory.
                    string file = string.Format("state-{0}-{1}.mtsnapshot.gz", appState.value, state.Platform);
                    DiskStorage.SaveProcessStateTo(state, Path.Combine(options.AutoDumpPath ?? string.Empty, file), false);
                }
                return true;
            }

            var memoryRange = event_ as MemoryRangeEvent;
            if (memoryRange != null)
            {
                var pool = new PoolInfo(memoryRange.name, memoryRange.start, memoryRange.length, memoryRange.pageSize);
                // Pool and history are added together so their indexes match. For example, the
                // third pool sits at index 2 in both lists, and PoolAddedEvent receives Count - 1,
                // which is 2.
                state.AddPool(pool, new AllocationHistory(pool));
                var handler = PoolAddedEvent;
                if (handler != null)
                    handler(state.Pools.Count - 1);
                return true;
            }

            var commit = event_ as CommitEvent;
            if (commit != null)
            {
                // -1 forces a search of every pool; a commit outside every pool is ignored.
                int poolIndex = -1;
                if (state.FindPoolByAddress(commit.start, ref poolIndex) != null)
                    state.GetPoolAllocationHistory(poolIndex).OnCommit(commit);
                return true;
            }

            var decommit = event_ as DecommitEvent;
            if (decommit != null)
            {
                int poolIndex = -1;
                if (state.FindPoolByAddress(decommit.start, ref poolIndex) != null)
                    state.GetPoolAllocationHistory(poolIndex).OnDecommit(decommit);
                return true;
            }

            var marker = event_ as NamedMarkerEvent;
            if (marker != null)
            {
                // The marker goes into every existing pool's history, so marker index i names the
                // same marker in each. A pool added later has fewer markers, which
                // AllocationsAtMarker allows for.
                for (int i = 0; i < state.Pools.Count; ++i)
                {
                    state.GetPoolAllocationHistory(i).AddNamedMarker(marker.name);
                    RaiseHistoryChanged(i);
                }
                return true;
            }

            var available = event_ as AvailableEvent;
            if (available != null)
            {
                context.SetAvailableMemory(available.freeMemory);
                return true;
            }

            // HandleResourceEvent returns false for anything that is not a resource event, so the
            // checks continue below.
            if (HandleResourceEvent(event_))
                return true;

            var save = event_ as SaveSnapshotEvent;
            if (save != null)
            {
                // Saves the state as it stands at this point in the queue, under the batch lock.
                DiskStorage.SaveProcessStateTo(state, save.filename, save.includeHistory);
                return true;
            }

            var load = event_ as LoadSnapshotEvent;
            if (load != null)
            {
                Reset(DiskStorage.LoadProcessStateFrom(load.filename));
                // Set after Reset because Reset clears the flag.
                snapshotLoaded = true;
                return true;
            }

            var subtract = event_ as SubtractSnapshotEvent;
            if (subtract != null)
            {
                ProcessState begin = DiskStorage.LoadProcessStateFrom(subtract.filename);
                // An allocation is removed only if the end state holds the same address with the
                // same size. For example, 0x1000 of size 64 in the begin snapshot and 0x1000 of
                // size 128 at the end counts as new and is kept.
                foreach (var allocation in begin.AllocationMap.Values)
                {
                    AllocationEvent current;
                    if (state.AllocationMap.TryGetValue(allocation.address, out current) && current.size == allocation.size)
                        state.AllocationMap.Remove(allocation.address);
                }
                // The removals went straight into the map and bypassed the tree, so the tree is
                // rebuilt from what remains.
                RebuildModel(null);
                return true;
            }

            if (event_ is AnalyzeMemoryEvent)
            {
                MemoryStateAnalyzer.Analyze(state);
                return true;
            }

            var categorizer = event_ as SetCategorizerEvent;
            if (categorizer != null)
            {
                RebuildModel(categorizer.categorizer);
                return true;
            }

            if (event_ is ResetEvent)
            {
                // Drops everything known so far in favour of an empty state.
                Reset(new ProcessState());
                return true;
            }

            var query = event_ as QueryMemoryEvent;
            if (query != null)
            {
                RunQuery(query);
                return true;
            }

            var sync = event_ as SyncTreeViewEvent;
            if (sync != null)
            {
                // The tree control is updated on the window's thread by the OnDataChange that Run
                // calls next.
                model.Clear();
                // Shows the allocations live at the marker instead of the current live map; the
                // state itself is left unchanged.
                model.RegisterAllocationEvents(AllocationsAtMarker(sync.markerIndex).Cast<object>().ToList());
                return true;
            }

            // An unknown event type fails the debug check and is otherwise dropped.
            G2Debug.Fail(string.Format("Unknown event {0}", event_.GetType().Name));
            return false;
        }

        private bool OnAllocation(AllocationEvent allocation)
        {
            // False keeps the allocation out of both the state and the tree batch.
            if (!Options.TrackAllocationState)
                return false;

            // Interned here, in the state that keeps the allocation: a reset queued before it
            // replaces the state that the receive thread interned the stack into.
            allocation.stack = GetCanonicalStackInstance(allocation.stack.Frames);

            // Tags the allocation with the innermost open scope of its thread; without one,
            // scopeID is left as it came.
            Stack<uint> scopes;
            if (state.scopeStacks.TryGetValue(allocation.threadID, out scopes) && scopes.Count > 0)
                allocation.scopeID = scopes.Peek();

            int poolIndex = -1;
            // The history is recorded before the duplicate check, so a second allocation at the
            // same address still appears in the pool's history.
            if (Options.TrackAllocationHistory && state.FindPoolByAddress(allocation.address, ref poolIndex) != null)
                state.GetPoolAllocationHistory(poolIndex).OnAllocation(allocation);

            if (state.AllocationMap.ContainsKey(allocation.address))
            {
                // The tree reports the double allocation; the state keeps the first.
                return true;
            }
            // The address serves as the key; the matching free removes the entry.
            state.AllocationMap.Add(allocation.address, allocation);
            return true;
        }

        private bool OnDeallocation(DeallocationEvent deallocation)
        {
            // False keeps the free out of the tree batch, just as for allocations.
            if (!Options.TrackAllocationState)
                return false;

            // Interned here as an allocation's is. Plain free packets carry no stack and keep none:
            // the history shows such a free with its allocation's stack.
            if (deallocation.stack != null)
                deallocation.stack = GetCanonicalStackInstance(deallocation.stack.Frames);

            AllocationEvent allocation;
            // A free of an unknown address changes neither the map nor any history, but it still
            // returns true, so the tree sees it.
            if (state.AllocationMap.TryGetValue(deallocation.address, out allocation))
            {
                state.AllocationMap.Remove(deallocation.address);
                int poolIndex = -1;
                if (Options.TrackAllocationHistory && state.FindPoolByAddress(deallocation.address, ref poolIndex) != null)
                    state.GetPoolAllocationHistory(poolIndex).OnFree(deallocation, allocation);
            }
            return true;
        }

        private void PushScope(uint threadID, string scopeName)
        {
            // With scope tracking off, pushes are dropped; pops then find no stack and do nothing.
            if (!Options.TrackAllocationScopes)
                return;

            uint scopeID;
            if (!state.scopeIDs.TryGetValue(scopeName, out scopeID))
            {
                // 0 stands for "no scope".
                scopeID = (uint)state.scopeIDs.Count + 1;
                state.scopeIDs.Add(scopeName, scopeID);
            }
            // Each thread has its own stack, so nested scopes on different threads do not mix.
            state.scopeStacks.GetValueOrAddNew(threadID).Push(scopeID);
        }

        private string ResolveRID64(ulong rid)
        {
            string name;
            if (rid64Resolver != null)
            {
                // On success the resolved name is returned and no event is raised.
                if (rid64Resolver.TryResolveRID64(rid, out name))
                    return name;

                // The failure event receives the ID and whatever name TryResolveRID64 left in its
                // out argument.
                var handler = RID64ResolutionFailed;
                if (handler != null)
                    handler(RuntimeResourceID.FromULong(rid), name);
            }
            // The fallback for an unknown ID. For example, ID 0x1A gives "rid:000000000000001A".
            return string.Format("rid:{0:X16}", rid);
        }

        private bool HandleResourceEvent(object event_)
        {
            ulong rid;
            ResourceRelatedUpdate update;
            int refCountChange = 0, headerRefCountChange = 0;

            // Each resource event type sets the update kind and the change to one of the two
            // counters. A load of a known ID counts as a reload, and an unload changes no counter.
            if (event_ is LoadResourceEvent) { rid = ((LoadResourceEvent)event_).rid; update = state.loadedResources.ContainsKey(rid) ? ResourceRelatedUpdate.ResourceReloaded : ResourceRelatedUpdate.ResourceLoaded; refCountChange = 1; }
            else if (event_ is UnloadResourceEvent) { rid = ((UnloadResourceEvent)event_).rid; update = ResourceRelatedUpdate.ResourceUnloaded; }
            else if (event_ is AddRefResourceEvent) { rid = ((AddRefResourceEvent)event_).rid; update = ResourceRelatedUpdate.ResourceAddRef; refCountChange = 1; }
            else if (event_ is ReleaseResourceEvent) { rid = ((ReleaseResourceEvent)event_).rid; update = ResourceRelatedUpdate.ResourceRelease; refCountChange = -1; }
            else if (event_ is HeaderAddRefResourceEvent) { rid = ((HeaderAddRefResourceEvent)event_).rid; update = ResourceRelatedUpdate.ResourceHeaderAddRef; headerRefCountChange = 1; }
            else if (event_ is HeaderReleaseResourceEvent) { rid = ((HeaderReleaseResourceEvent)event_).rid; update = ResourceRelatedUpdate.ResourceHeaderRelease; headerRefCountChange = -1; }
            else if (event_ is BeginInstallingResourceEvent || event_ is EndInstallingResourceEvent) { return true; }
            else { return false; }

            // With resource tracking off, the event is consumed without any change to the state.
            if (!Options.TrackResourceMemory)
                return true;

            LoadedResourceInfo info;
            if (!state.loadedResources.TryGetValue(rid, out info))
            {
                // Any event for an unknown ID creates an entry starting from the default counts,
                // even a release or an unload.
                info = new LoadedResourceInfo { ridResource = rid, idResource = ResolveRID64(rid) };
                state.loadedResources.Add(rid, info);
            }
            info.refCount += refCountChange;
            info.headerRefCount += headerRefCountChange;
            if (update == ResourceRelatedUpdate.ResourceUnloaded)
                state.loadedResources.Remove(rid);

            var handler = ResourceRelatedUpdateEvent;
            if (handler != null)
                handler(info, update);
            return true;
        }

        private void AddModule(string moduleInfo)
        {
            Module module = parser.ParseModule(moduleInfo);
            if (module != null)
            {
                state.Modules.Add(module);
                // The list is sorted again after every add, and FindModuleByAddress returns the
                // first module in this order that contains the address.
                state.Modules.Sort();
            }
        }

        private void Reset(ProcessState newState)
        {
            state = newState;
            // A fresh or loaded state counts as no snapshot pending, and the load handler sets the
            // flag again afterwards.
            snapshotLoaded = false;
            CurrentPlatform = newState.Platform;
            // The model and context are cleared before listeners hear of the reset, so handlers
            // see an empty view.
            model.Clear();
            context.Reset();
            var handler = ResetEvent;
            if (handler != null)
                handler();
            // The tree is refilled from the new state's live allocations, which are empty for a
            // fresh state.
            RebuildModel(null);
            // Each pool of the new state is announced again in index order, so listeners rebuild
            // their per-pool views after the reset cleared them.
            for (int i = 0; i < state.Pools.Count; ++i)
            {
                var poolAdded = PoolAddedEvent;
                if (poolAdded != null)
                    poolAdded(i);
            }
        }

        /// <summary>
        /// Builds the tree again from the live allocations, with another categorizer if given. The
        /// tree control is updated on the window's thread by the OnDataChange that Run calls next.
        /// </summary>
        private void RebuildModel(IAllocationCategorizer categorizer)
        {
            // With no categorizer given, the tree keeps the one it already has.
            if (categorizer != null)
                model.Clear(categorizer);
            else
                model.Clear();
            // Allocations are registered in address order, the order that ProcessState.Allocations
            // gives.
            model.RegisterAllocationEvents(state.Allocations.Cast<object>().ToList());
        }

        /// <summary>
        /// The allocations that each pool's history holds live at its named marker markerIndex.
        /// </summary>
        private IEnumerable<AllocationEvent> AllocationsAtMarker(int markerIndex)
        {
            for (int i = 0; i < state.Pools.Count; ++i)
            {
                AllocationHistory history = state.GetPoolAllocationHistory(i);
                // Skips pools whose history has fewer markers, such as pools added after the
                // marker was set.
                if (markerIndex >= history.NamedMarkerCount)
                    continue;
                var memoryState = new MemoryState(history);
                // Replays the pool's history up to the marker's position.
                memoryState.MoveTo(history.GetNamedMarker(markerIndex).Key);
                foreach (var allocation in memoryState.Allocations)
                {
                    // The history keeps header addresses and sizes that include the overhead.
                    AllocationInfo info = history.GetMemoryEvent(allocation.Value).AllocationInfo;
                    // The address is the key from the replayed state, and size, alignment, thread
                    // and stack come from the history record.
                    yield return new AllocationEvent { address = allocation.Key, size = info.size, alignment = info.alignment, threadID = info.threadID, stack = info.stack };
                }
            }
        }

        private void RaiseHistoryChanged(int poolIndex)
        {
            var handler = HistoryChanged;
            if (handler != null)
                handler(poolIndex);
        }

        private void RunQuery(QueryMemoryEvent query)
        {
            var result = new List<AllocInfoEx>();
            int index = 0;
            // Walks the live allocations in address order and stops once maxResults matches are
            // found.
            foreach (var allocation in state.Allocations)
            {
                if (result.Count >= query.maxResults)
                    break;
                if (allocation.address >= query.minAddress && allocation.address <= query.maxAddress
                    && allocation.size >= query.minSize && allocation.size <= query.maxSize)
                {
                    // The module comes from the first frame, which is the leaf, and an empty stack
                    // gets no module.
                    Module module = allocation.stack.Frames.Length > 0 ? state.FindModuleByAddress(allocation.stack.Frames[0]) : null;
                    result.Add(new AllocInfoEx
                    {
                        AllocIndex = index,
                        AllocInfo = allocation,
                        StackTrace = state.ResolveStack(allocation.stack),
                        Lib = module == null ? string.Empty : module.filename,
                    });
                }
                // Counts every allocation, matching or not, so AllocIndex is the position among
                // all live allocations. For example, with allocations at 0x10 (size 8) and 0x20
                // (size 32), a query with minSize 16 returns one match with AllocIndex 1.
                ++index;
            }
            // The callback is called once, with 100 and true, after the whole query is done.
            query.callback(100, result, true);
        }
    }
}
