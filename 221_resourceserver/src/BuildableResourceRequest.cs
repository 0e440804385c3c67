using RENNOTIX.Tools.Base;
using RENNOTIX.Tools.Build;
using RENNOTIX.Tools.G2Utility;
using ResourceCacheServer;
using System.Collections.Generic;
using System.Text;
using System.Threading;

namespace resourceserver
{
    /// <summary>
    /// The information available at any moment for a resource that needs to be loaded and,
    /// eventually, it could need packing and sending.
    ///
    /// All threads that are manipulating data of an instance of this class should acquire
    /// a lock on this object.
    /// </summary>
    internal class BuildableResourceRequest : ResourceRequest
    {
        /// <summary>
        /// The possible states in which we can find ourselves for a resource being built.
        /// </summary>
        public enum State
        {
            /// <summary>
            /// This is the initial state.
            /// </summary>
            ExtractExistingDependencies,

            /// <summary>
            /// One or more of our existing dependencies are modified and furthermore need primary builds.
            /// In this case, we don't need to extract static dependencies, because our existing dependencies
            /// have not yet been reloaded with the results of their build jobs.
            /// </summary>
            WaitingExistingDependencies,

            AnalyzeExistingDependencies,

            /// <summary>
            /// The resource has no needed dependencies, or it has already run the extract needed dependencies
            /// for the current build.
            /// </summary>
            ExtractStaticDependencies,

            /// <summary>
            /// One or more of our dependencies are modified and furthermore need primary builds.
            /// Alternatively our flags and some of out dependencies' flags require a unification step,
            /// </summary>
            WaitingStaticDependencies,
            AnalyzeStaticDependencies,


            /// <summary>
            /// The resource is ready for cache checking.
            /// this does not mean the resource is a prime candidate for cache checking.
            /// </summary>
            CouldQueryCache,
            WaitingCacheDependencies,
            QueryingCache,

            CouldBeDownladed,
            BeingDownloaded,

            ReadyForPacking,
            BeingPacked,

            ReadyForFinalization,
            /// <summary>
            /// Must stay last; HasBeenFinalized compares states with &gt;=.
            /// </summary>
            Done
        }

        /// <summary>
        /// Holds both packing and non-packing dependencies, keyed by resource ID. Guarded by
        /// locking the dictionary itself.
        /// </summary>
        public readonly Dictionary<ResourceID, ResourceRequest> allDependencies = new Dictionary<ResourceID, ResourceRequest>();
        public List<ResourceID> staticDependencies = new List<ResourceID>();
        public Set<ResourceID> cacheQueryingDependencies = new Set<ResourceID>();
        private BuildableRequestStats stats = new BuildableRequestStats();
        public List<ResourceID> modifiedDependencies = new List<ResourceID>();

        public int incompleteDependencies;  // Not changed under a lock, you must use Interlocked functions

        public long dependencyWaitStartTime;
        public State resumeState;
        public QueryAvailableInfo cacheServerInfo;
        public List<ResourceVersionID> ExistingDependencies;
        public bool? hasWarnings = null;
        public long onHoldStartTime;
        public UpdateJobInfo jobInfo;

        public BuildableResourceRequest(ResourceID resourceId, BuildRuleBase buildRule, int basePriority)
            : base(resourceId)
        {
            // Clamps the base priority to -100..100, so 150 becomes 100 and -200 becomes -100. A
            // ForcedPriority on the build rule replaces the clamped value as is.
            this.priority = basePriority < -100 ? -100 : basePriority > 100 ? 100 : basePriority;
            if (buildRule.ForcedPriority != null)
                this.priority = buildRule.ForcedPriority.Value;

            this.buildRule = buildRule;
        }

        private readonly BuildRuleBase buildRule;
        private State state = State.ExtractExistingDependencies;
        private BuildRequestHistory? history;

        private int incompletePackingDependencies;
        private bool? succeeded;
        private string fileName;
        private string outputMessage;
        private string errorMessage;
        public CacheState cacheState = CacheState.NotChecked;

        private int priority;

        public State BuildState
        {
            get { return this.state; }
            set { this.state = value; }
        }

        /// <summary>
        /// False while the request is waiting on dependencies, is being worked on (cache query,
        /// download, pack) or is Done. Every other state counts as sitting in a queue.
        /// </summary>
        public bool IsQueued
        {
            get
            {
                return this.state != State.WaitingStaticDependencies
                    && this.state != State.WaitingExistingDependencies
                    && this.state != State.WaitingCacheDependencies
                    && this.state != State.QueryingCache
                    && this.state != State.BeingDownloaded
                    && this.state != State.BeingPacked
                    && this.state != State.Done;
            }
        }

        public override bool? Succeeded
        {
            get { return this.succeeded; }
        }

        public override bool HasBeenFinalized
        {
            // Depends on Done being the last enum member, so the enum order must be kept.
            get { return this.state >= State.Done; }
        }

        public BuildableRequestStats Stats
        {
            get { return this.stats; }
        }

        public BuildRequestHistory? History
        {
            get { return this.history; }  // May be null if nonprimary
            set { this.history = value; }  // May be null if nonprimary
        }

        public override string FileName
        {
            get
            {
                // Computed on first access and cached afterwards.
                return this.fileName ?? (this.fileName = ResourceServer.Instance.ConvertResourceIDToFilePath(this.resourceId));
            }
        }

        public override string OutputMessage
        {
            get
            {
                return this.outputMessage;
            }
        }

        public override string ErrorMessage
        {
            get
            {
                return this.errorMessage;
            }
        }

        public void SetOutputMessage(string message)
        {
            this.outputMessage = message;
        }

        public void SetErrorMessage(string message)
        {
            this.errorMessage = message;
            // Any non-empty error message counts as a warning. A null or empty one resets
            // hasWarnings to false.
            this.hasWarnings = (!string.IsNullOrEmpty(this.errorMessage));
        }

        public BuildRuleBase BuildRule
        {
            get
            {
                return this.buildRule;
            }
        }

        public void SetSuccess(bool success, MD5 md5, string outputMessage, string errorMessage)
        {
            // The result may be set only once. hasWarnings is updated only on success, so a failed
            // request keeps its earlier value.
            G2Debug.Assert(this.succeeded == null); // Success can be set only once
            this.succeeded = success;
            this.MD5 = md5;
            this.outputMessage = StringUtil.SanitizeStringForXML(outputMessage);
            this.errorMessage = StringUtil.SanitizeStringForXML(errorMessage);
            if (success)
                this.hasWarnings = (!string.IsNullOrEmpty(errorMessage));
        }

        public int PackQueueID
        {
            // The pack queue ID is the packer ID offset by 2, so packer 0 maps to queue 2.
            get { return 2 + this.buildRule.GetNonReentrantPersistentPackerID(); }
        }

        public int NonReentrantPersistentPackerID
        {
            get
            {
                // A single thread runs each packer, thus we don't need more synchronization on this resource for pack- or finalization purposes
                return this.buildRule.GetNonReentrantPersistentPackerID();
            }
        }

        public void AddNonPackingDependentRequest(ResourceRequest depRequest)
        {
            // States in which non-packing dependencies may be attached.
            G2Debug.Assert(this.state == State.WaitingExistingDependencies || this.state == State.ExtractStaticDependencies || this.state == State.BeingPacked || this.state == State.QueryingCache);
            // Only unfinished dependencies are counted, so the counter matches the number of
            // NotifyNonPackingDependentRequestHasCompleted calls still to come. This counter is
            // changed outside any lock, hence Interlocked.
            if (!depRequest.HasBeenFinalized)
            {
                Interlocked.Increment(ref this.incompleteDependencies);
            }

            // The same dependency may be added more than once. The dictionary keeps the first
            // entry, and a later add must be the same request object.
            lock (this.allDependencies)
            {
                // A particular dependency can only be recorded once in each request (though we detect that, so that the Query's dependency checking works)
                ResourceRequest existingRequest;
                if (this.allDependencies.TryGetValue(depRequest.resourceId, out existingRequest))
                    G2Debug.Assert(existingRequest == depRequest);
                else
                    this.allDependencies.Add(depRequest.resourceId, depRequest);
            }

            // The reverse link lets the dependency find this request when it completes. It is
            // taken under the dependency's own list lock, separately from the lock above.
            lock (depRequest.dependencyFor)
            {
                depRequest.dependencyFor.Add(this);
            }
        }

        public bool NotifyNonPackingDependentRequestHasCompleted(BuildableResourceRequest depRequest)
        {
            // Only called for non-packing dependencies; AddPackingDependentRequest/NotifyPackingDependentRequestHasCompleted are used for packing dependendencies

            return Interlocked.Decrement(ref this.incompleteDependencies) == 0;
        }

        public bool AddPackingDependentRequest(ResourceRequest packRequest)
        {
            // May only be called while this resource is being packed

            G2Debug.Assert(this.state == State.BeingPacked);

            // A dependency that is already finalized yields -1 instead of touching the counter.
            // That way it is never reported as the first unfinished packing dependency.
            int incompletePackingDependencies = packRequest.HasBeenFinalized ? -1 // -1 = this pack request has already finished
                : Interlocked.Increment(ref this.incompletePackingDependencies);  // 1 = this is the first unfinished packing request, 2+ = n packing requests are unfinished

            // This statistic is incremented even when the dependency is already finalized.
            this.stats.packingDependencyCount++;
            lock (this.allDependencies)
            {
                ResourceRequest existingRequest;
                if (this.allDependencies.TryGetValue(packRequest.resourceId, out existingRequest))
                    G2Debug.Assert(existingRequest == packRequest);
                else
                    this.allDependencies.Add(packRequest.resourceId, packRequest);
            }
            lock (packRequest.packingDependencyFor)
            {
                packRequest.packingDependencyFor.Add(this);
            }

            // True only for the call that raised the counter from 0 to 1.
            return incompletePackingDependencies == 1; // i.e. we were the first packing dependency added
        }

        public bool NotifyPackingDependentRequestHasCompleted(BuildableResourceRequest packRequest)
        {
            // Only called for packing dependencies; AddNonPackingDependentRequest/NotifyNonPackingDependentRequestHasCompleted are used for non-packing dependencies

            int incompletePackingDependencies = Interlocked.Decrement(ref this.incompletePackingDependencies);
            // More completions than additions would drive this below zero.
            G2Debug.Assert(incompletePackingDependencies >= 0);
            // True only for the completion that brings the counter back to zero.
            return incompletePackingDependencies == 0; // i.e. we were the last packing dependency that completed
        }

        public bool DependsOn(ResourceID resourceId)
        {
            lock (this.allDependencies)
            {
                return this.allDependencies.ContainsKey(resourceId);
            }
        }

        public string GetRequesterInformation()
        {
            StringBuilder str = new StringBuilder();
            StringBuilder dependents = new StringBuilder();

            // Each list is locked on its own, one after the other, never nested.
            lock (this.dependencyFor)
            {
                foreach (BuildableResourceRequest dependent in this.dependencyFor)
                    dependents.AppendLine(dependent.resourceId.ToString());
            }

            lock (this.packingDependencyFor)
            {
                foreach (BuildableResourceRequest packDependent in this.packingDependencyFor)
                    dependents.AppendLine(packDependent.resourceId.ToString());
            }

            if (dependents.Length > 0)
            {
                str.AppendLine("Resources depending on this resource:");
                str.AppendLine(dependents.ToString());
                str.AppendLine(" ");
            }

            // With one requester the heading uses the singular form.
            lock (this.requesters)
            {
                if (this.requesters.Count > 0)
                {
                    str.AppendLine(this.requesters.Count == 1 ? "Loaded by process:" : "Loaded by processes:");
                    foreach (ResourceRequester requester in this.requesters)
                    {
                        str.AppendLine(requester.RequesterInfo);
                    }
                }
            }

            str.AppendLine(" ");

            return str.ToString();
        }

        public string GetModifiedDependenciesInformation()
        {
            StringBuilder str = new StringBuilder();

            if (this.modifiedDependencies.Count > 0)
            {
                str.AppendLine("Modified dependencies:");
                str.AppendLine(StringUtil.Join("\n", this.modifiedDependencies));
                str.AppendLine(" ");
            }

            return str.ToString();
        }

        public void CleanIntermediateData()
        {
            // After this call Stats returns null.
            this.stats = null;
        }

        public int Priority
        {
            get { return this.priority; }
        }

        /// <summary>
        /// Ordering key for the queues, with the priority band in the upper 32 bits and the
        /// inverted uniqueID in the lower 32. Because the lower half never exceeds uint.MaxValue, a
        /// higher priority always wins over any uniqueID. Within one band, a smaller uniqueID gives
        /// a larger key. Example: priority 0 gives band 100, so 100 &lt;&lt; 32 = 429496729600;
        /// uniqueID 5 adds 4294967290, giving 433791696890. At priority 100 the band is 200, so 200
        /// &lt;&lt; 32 plus the lower half still fits in a long.
        /// </summary>
        public long QueuesPriority
        {
            get
            {
                // The uniqueId is making sure that LIFO order is preserved within the priority band.
                uint uniqueIdInReverse = uint.MaxValue - this.uniqueID;
                // Note that priorityBand can be relatively small (-100 to 100). To
                // make sure there is a generous range between the small priorityBand numbers, the Most Significant Bits are shifted by 32
                // like: 0xAAAAAAAABBBBBBBB (ulong ~ int64).
                ulong result = ((ulong)(this.priority - (-100)) << 32) + uniqueIdInReverse;

                G2Debug.Assert(result <= (ulong)long.MaxValue);

                return (long) result;
            }
        }

        /// <summary>
        /// Only ever raises the priority. It returns false without writing when the current value
        /// is already at or above newPriority. A failed CompareExchange means another thread
        /// changed priority in between, so the loop rereads it and compares again.
        /// </summary>
        public bool AtomicUpdatePriority(int newPriority)
        {
            for (int oldPriority = this.priority; oldPriority < newPriority; oldPriority = this.priority)
            {
                if (Interlocked.CompareExchange(ref this.priority, newPriority, oldPriority) == oldPriority)
                    return true;
            }

            return false;
        }
    }
}
