/*
 * Tracks a single live resource's pack cycle and publishes it as list metrics. BeginLoadResource
 * records the start time; ReportSuccess or ReportFailure then records the end, the duration and
 * the outcome, and State derives the load state from those timestamps. BeginMonitoring registers
 * with the resource database, whose reload callback is turned into this node's ResourceReload
 * event. Dispose releases the monitor.
 */
namespace RENNOTIX.Apps.Editor.View.ResourceProfiler
{
    using RENNOTIX.Base.Model.Budgets;
    using RENNOTIX.Base.Model.EngineResourceGraph;
    using RENNOTIX.Base.Model.Errors;
    using RENNOTIX.Tools.Base;
    using RENNOTIX.Tools.G2Utility;
    using RENNOTIX.Tools.Resource;
    using System;
    using System.Collections.Generic;
    using System.Threading;

    internal sealed class LiveRuntimeResourceNode : RuntimeResourceNode, IErrorMessageOrigin
    {
        private ResourceReloadHandler resourceReload;
        private DateTime? packEndTime = null;
        private TimeSpan? packDuration = null;
        private DateTime? packStart = null;
        private bool success;
        private string type;
        /// <summary>
        /// -1 means no monitor has been registered, and Dispose checks for it before releasing one.
        /// </summary>
        private int monitorID = -1;

        public LiveRuntimeResourceNode(ResourceID resourceID, bool root, GlobalResourceGraphState globalResourceGraphState) : base(resourceID, root, globalResourceGraphState)
        {
        }

        public void BeginLoadResource()
        {
            // Setting packStart switches State to Loading, or to Updating after an earlier
            // success, and the change is published at once.
            this.packStart = new DateTime?(DateTime.Now);
            Dictionary<MetricDescription, object> additionalMetrics = new Dictionary<MetricDescription, object>();
            LoadState state = this.State;
            additionalMetrics[RuntimeResourceNode.LOAD_STATE] = state;
            base.RaiseRuntimeResourceListItemChanged(additionalMetrics);
        }

        public void BeginMonitoring(int monitorID)
        {
            this.monitorID = monitorID;
            // Reloads reported for this monitor ID come back through RaiseResourceNodeNeedsReload.
            Singleton<ResourceDatabase>.Instance.BeginMonitoring(monitorID, new RENNOTIX.Tools.Resource.ResourceDatabase.ResourceReloadHandler(this.RaiseResourceNodeNeedsReload));
        }

        protected override void Dispose(bool disposing)
        {
            if (this.monitorID != -1)
            {
                Singleton<ResourceDatabase>.Instance.ReleaseMonitoredResource(this.monitorID);
            }
            base.Dispose(disposing);
        }

        private void RaiseResourceNodeNeedsReload(ResourceID resourceID, int monitorID)
        {
            // The callback has to match this node's ID and monitor; the node itself is passed to
            // the handlers.
            G2Debug.Assert(resourceID == base.ID);
            G2Debug.Assert(this.monitorID == monitorID);
            if (this.resourceReload != null)
            {
                this.resourceReload(this);
            }
        }

        public void ReportFailure(string message, bool selfInitiated)
        {
            // The timestamp is updated before State is read, so the published load state already
            // reflects the failure.
            this.UpdateTimestamp(selfInitiated);
            this.success = false;
            Dictionary<MetricDescription, object> additionalMetrics = new Dictionary<MetricDescription, object>();
            base.ExtractPoolMetrics(additionalMetrics);
            LoadState state = this.State;
            additionalMetrics[RuntimeResourceNode.LOAD_STATE] = state;
            // The file size and type metrics are reset to the list's empty value, so stale values
            // from an earlier success are not shown.
            additionalMetrics[RuntimeResourceNode.FILESIZE] = RuntimeResourceList.GetMetricValue<StorageSize>(null);
            additionalMetrics[RuntimeResourceNode.TYPE] = RuntimeResourceList.GetMetricValue<string>(null);
            TimeSpan? nullable2 = this.packDuration;
            additionalMetrics[RuntimeResourceNode.PACK_TIME] = RuntimeResourceList.GetMetricValue<TimeSpan>(nullable2);
            additionalMetrics[RuntimeResourceNode.ERROR_MESSAGE] = RuntimeResourceList.GetMetricValue<string>(message);
            base.RaiseRuntimeResourceListItemChanged(additionalMetrics);
        }

        public void ReportSuccess(ResourceHeader header, IDictionary<MetricDescription, object> additionalMetrics)
        {
            this.UpdateTimestamp(true);
            this.success = true;
            this.type = header.Type;
            // The caller's metrics are copied into a new dictionary before pool and load metrics
            // are added to it.
            Dictionary<MetricDescription, object> dictionary = new Dictionary<MetricDescription, object>(additionalMetrics);
            base.ExtractPoolMetrics(dictionary);
            LoadState state = this.State;
            dictionary[RuntimeResourceNode.LOAD_STATE] = state;
            dictionary[RuntimeResourceNode.FILESIZE] = new StorageSize(header.DataSize);
            dictionary[RuntimeResourceNode.TYPE] = header.Type;
            TimeSpan? nullable2 = this.packDuration;
            dictionary[RuntimeResourceNode.PACK_TIME] = RuntimeResourceList.GetMetricValue<TimeSpan>(nullable2);
            dictionary[RuntimeResourceNode.ERROR_MESSAGE] = TypedNull<string>.Value;
            base.RaiseRuntimeResourceListItemChanged(dictionary);
        }

        /// <summary>
        /// The duration is end minus start for self-initiated results and zero otherwise; with no
        /// start recorded the lifted subtraction gives null. For example, start 10:00:00 and end
        /// 10:00:02 gives 2 seconds. Clearing packStart ends the in-progress state.
        /// </summary>
        private void UpdateTimestamp(bool selfInitiated)
        {
            this.packEndTime = new DateTime?(DateTime.Now);
            this.packDuration = !selfInitiated ? new TimeSpan?(new TimeSpan(0L)) : (this.packEndTime - this.packStart);
            this.packStart = null;
        }

        public event ResourceReloadHandler ResourceReload
        {
            add
            {
                // Lock-free add: the combined delegate is stored only when the field still holds
                // the value it was built from, and the loop retries otherwise.
                ResourceReloadHandler comparand = this.resourceReload;
                while (true)
                {
                    ResourceReloadHandler handler2 = comparand;
                    ResourceReloadHandler handler3 = (ResourceReloadHandler) Delegate.Combine(handler2, value);
                    comparand = Interlocked.CompareExchange<ResourceReloadHandler>(ref this.resourceReload, handler3, handler2);
                    if (ReferenceEquals(comparand, handler2))
                    {
                        break;
                    }
                }
            }
            remove
            {
                // Same compare-and-swap retry as add, but using Delegate.Remove.
                ResourceReloadHandler comparand = this.resourceReload;
                while (true)
                {
                    ResourceReloadHandler handler2 = comparand;
                    ResourceReloadHandler handler3 = (ResourceReloadHandler) Delegate.Remove(handler2, value);
                    comparand = Interlocked.CompareExchange<ResourceReloadHandler>(ref this.resourceReload, handler3, handler2);
                    if (ReferenceEquals(comparand, handler2))
                    {
                        break;
                    }
                }
            }
        }

        public string Name
        {
            get
            {
                return base.ID.ToString();
            }
        }

        private LoadState State
        {
            get
            {
                // While a pack is running the node reads Updating only if a previous pack ended
                // with success; otherwise it reads Loading, covering both the first pack and a
                // retry after a failure.
                if (this.packStart.HasValue)
                {
                    return (this.packEndTime.HasValue && this.success ? LoadState.Updating : LoadState.Loading);
                }
                // With no pack running, the last outcome decides between Loaded and Failed, and
                // with no pack ever finished the node reads NotLoaded.
                if (this.packEndTime.HasValue)
                {
                    return (this.success ? LoadState.Loaded : LoadState.Failed);
                }
                return LoadState.NotLoaded;
            }
        }
    }
}
