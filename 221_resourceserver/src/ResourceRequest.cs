using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using RENNOTIX.Tools.Build;
using RENNOTIX.Tools.Resource;
using RENNOTIX.Tools.Trace;
using RENNOTIX.Tools.G2Utility;
using RENNOTIX.Tools.Base;

namespace resourceserver
{
	[System.Diagnostics.DebuggerDisplay("{resourceId.uri}")]
	internal abstract class ResourceRequest
	{
		public readonly ResourceID resourceId;
		public Set<ResourceRequester> requesters = new Set<ResourceRequester>();
		public bool isOutOfDate;

		/// <summary>
		/// Requests in these sets are marked out of date whenever this one is bumped.
		/// </summary>
		public readonly Set<BuildableResourceRequest> dependencyFor = new Set<BuildableResourceRequest>(); // requests that depend on this
		public readonly Set<BuildableResourceRequest> packingDependencyFor = new Set<BuildableResourceRequest>();

		/// <summary>
		/// Guards isOutOfDate together with the finalization check in MakeOutOfDate.
		/// </summary>
		public readonly object finalizationLock = new object(); // lock for finalization details (isOutOfDate)
		readonly object monitorLockObj = new object();
		// for bubble up and monitoring change stuff
		Set<int> disabledMonitors;
		Set<int> enabledMonitors;
		Set<int> pendingSignaledMonitors;
		protected bool isMonitoring = false;
		public readonly uint uniqueID; // unique ID for tracing
		static int highestUniqueID = -1;

		protected ResourceRequest(ResourceID resourceId)
		{
			this.resourceId = resourceId;
			this.uniqueID = GetNewUniqueID();
		}

		public abstract bool? Succeeded { get; }
		public abstract bool HasBeenFinalized { get; }
		public MD5 MD5
		{
			get;
			protected set;
		}
		public abstract string FileName { get; }
		 // console output from the process
		public abstract string OutputMessage { get; }
		 // console error from the process
		public abstract string ErrorMessage { get; }

		/// <summary>
		/// Takes a copy under the set's lock, then calls MakeOutOfDate without holding it, because
		/// that call recurses into other requests' sets.
		/// </summary>
		static void BumpDependenciesFor(Set<BuildableResourceRequest> dependencyFor, ResourceServer server)
		{
			System.Collections.Generic.IEnumerable<BuildableResourceRequest> snapshot;
			lock (dependencyFor)
				snapshot = new System.Collections.Generic.List<BuildableResourceRequest>(dependencyFor);
			foreach (BuildableResourceRequest request in snapshot) {
				request.MakeOutOfDate(server);
			}
		}

		public void MakeOutOfDate(ResourceServer server)
		{
			lock (this.finalizationLock) {
				// Makes the call idempotent, so repeated or cyclic bumps stop after the first.
				if (this.isOutOfDate) {
					return;
				}
				this.isOutOfDate = true;

				if (!this.HasBeenFinalized) {
					return;
					 // we don't need to notify dependents or the like,
					 // because if we have not been finalized then no
					 // one knows about us yet anyway
				}
			}

			// Runs outside finalizationLock so that signalling and bumping dependents never
			// happens while that lock is held.
			BumpVersion(server);
		}

		public void BumpVersion(ResourceServer server)
		{
			// Unregisters first, so that requests arriving after this point get a new request
			// instead of this stale one.
			server.AtomicUnregisterRequest(this.resourceId);

			G2Debug.Assert(this.isMonitoring); // this can never be called (and therefore bumped), before BeginMonitoring

			SignalMonitors(server); // monitors want to know the item has changed

			// Packing dependents are bumped before ordinary dependents.
			BumpDependenciesFor(this.packingDependencyFor, server);
			BumpDependenciesFor(this.dependencyFor, server);
		}

		 // start monitoring the resourceURI for changes
		public void BeginMonitoring(ResourceServer server)
		{
			G2Debug.Assert(!isMonitoring);
			isMonitoring = true;
		}

		static System.Collections.Generic.IEnumerable<int> GetEnumerator(Set<int> monitorSet) {
			return monitorSet != null ? (System.Collections.Generic.IEnumerable<int>)monitorSet : new System.Collections.Generic.List<int>();
		}
		static bool DoesSetContainMonitor(int monitor, Set<int> monitorSet)
		{
			return monitorSet != null ? monitorSet.Contains(monitor) : false;
		}
		// adds new monitor into set, allocating the set when needed
		static void AddMonitorToSet(int monitor, ref Set<int> monitorSet)
		{
			if (monitorSet == null) {
				monitorSet = new Set<int>();
			}
			monitorSet.Add(monitor);
		}
		// removes monitor from set, releasing the set once empty
		void RemoveMonitorFromSet(int monitor, ref Set<int> monitorSet)
		{
			if (monitorSet == null) {
				return;
			}
			monitorSet.Remove(monitor);
			if (monitorSet.IsEmpty) {
				monitorSet = null;
			}
		}

		public void AddMonitor(int monitor)
		{
			lock (monitorLockObj) {
				AddMonitorToSet(monitor, ref disabledMonitors);
			}
		}

		public void RemoveMonitor(int monitor)
		{
			lock (monitorLockObj) {
				RemoveMonitorFromSet(monitor, ref disabledMonitors);
				RemoveMonitorFromSet(monitor, ref enabledMonitors);
				RemoveMonitorFromSet(monitor, ref pendingSignaledMonitors);
			}
		}

		public void EnableMonitor(ResourceServer server, int monitor)
		{
			lock (monitorLockObj) {
				 // below operations must respect the invariant:
				 // a monitor cannot be in both sets at the same time
				if (DoesSetContainMonitor(monitor, disabledMonitors)) {
					 // no change has been signaled yet
					 // only enable the monitor
					RemoveMonitorFromSet(monitor, ref disabledMonitors);
					// Enabled monitors are signalled on the next change.
					AddMonitorToSet(monitor, ref enabledMonitors);
				} else if (DoesSetContainMonitor(monitor, pendingSignaledMonitors)) {
					 // the notification of a change to this resource has already
					 // been queued. We need to signal it immediately
					RemoveMonitorFromSet(monitor, ref pendingSignaledMonitors);

					// The change already happened while the monitor was disabled, so it is
					// signalled now and leaves all sets.
					server.SignalMonitorDelayed(monitor, resourceId);
				} else {
					// Reached when the monitor was never added, was removed, or is already
					// enabled.
					string message = string.Format("Unable to enable monitor for resource: {0} monitor-id: {1}", resourceId, monitor);
					TraceSink.TraceError("Reload", message);
				}
			}
		}

		public bool IsOutOfDate
		{
			get
			{
				return isOutOfDate;
			}
		}

		void SignalMonitors(ResourceServer server)
		{
			Set<int> enabledCopy;
			lock (monitorLockObj) {
				 // all monitors in the disabled set must be moved to the pending set
				foreach (int monitor in GetEnumerator(disabledMonitors)) {
					AddMonitorToSet(monitor, ref pendingSignaledMonitors);
				}
				disabledMonitors = null;

				 // we want to signal the enabled monitors last, so grab them out
				 // of the monitors list and empty it, notify them later while no
				 // lock is held
				enabledCopy = enabledMonitors;
				// Enabled monitors are taken out, so each is signalled only once per change and
				// must be enabled again to hear about the next one.
				enabledMonitors = null;
			}

			foreach (int enabledMonitor in GetEnumerator(enabledCopy)) {
				server.SignalMonitorDelayed(enabledMonitor, resourceId);
			}
		}

		 // we want a unique ID for all buildable resource request instances up to
		 // a huge count
		static uint GetNewUniqueID()
		{
			// Starts from -1, so the first id is 0; the assert catches wrap past int.MaxValue.
			int newValue = Interlocked.Increment(ref highestUniqueID);
			G2Debug.Assert(newValue >= 0);
			return (uint)newValue;
		}
	}
}
