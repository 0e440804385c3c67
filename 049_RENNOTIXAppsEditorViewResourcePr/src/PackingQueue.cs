using System;
using System.Collections.Generic;
using System.Linq;

using RENNOTIX.Base.Model.Budgets;
using RENNOTIX.ToolsBase.EngineResourceGraph.RuntimeResourceIO;
using RENNOTIX.Tools.G2Utility;
using RENNOTIX.Tools.Resource;
using RENNOTIX.Tools.Base;

namespace RENNOTIX.Apps.Editor.View.ResourceProfiler
{
	/// <summary>
	/// Packing queue is a priority queue of runtime resource graph nodes to load off the server for packing
	/// </summary>
	internal sealed class PackingQueue : DisposableUtil.StrictDisposable
	{
		public event ResourceHeaderLoadedCallback ResourceLoaded;

		/// <summary>
		/// Start and stop packing
		/// </summary>
		public bool Packing
		{
			get
			{
				return this.packing;
			}
			set
			{
				// Polling only on a real change means switching packing back on at once dispatches
				// queued nodes up to the request limit.
				if (this.packing != value)
				{
					this.packing = value;
					this.PollPackingQueue();
				}
			}
		}

		private volatile bool packing = true;

		/// <summary>
		/// Initialize
		/// </summary>
		/// <param name="maxLoadRequestCount"></param>
		public PackingQueue(int maxLoadRequestCount)
		{
			// Created on the constructing thread, so posted work such as BeginLoadResource and
			// ResourceLoaded runs in that thread's context.
			this.aop						= SafeAsyncOperationManager.CreateOperation(null);
			
			this.maxLoadRequestCount		= maxLoadRequestCount;

			this.headerLoader.ResourceLoaded				+= this.headerLoader_ResourceLoadedFromServer;
			this.headerLoader.ResourceHeaderLoaded			+= this.headerLoader_ResourceHeaderLoaded;
		}

		/// <summary>
		/// Set filters to their packing priorities
		/// </summary>
		public void SetFilters(TargetPlatformID? platform, RuntimeResourceOwnerID? owner)
		{
			lock (this.packingQueueMutex)
			{
				this.packingQueuePrioritizedPlatform	= platform;
				this.packingQueuePrioritizedOwner		= owner;

				// Priorities depend on the filters, so every node is re-keyed; nodes now scoring
				// -1 stay in packingQueueNodes but leave the queue.
				this.ResetPackingQueue();
				this.PollPackingQueue();
			}
		}

		/// <summary>
		/// Add multiple nodes
		/// </summary>
		public void AddRange(IEnumerable<LiveRuntimeResourceNode> nodes)
		{
			lock (this.packingQueueMutex)
			{
				foreach (LiveRuntimeResourceNode node in nodes)
				{
					// packingQueueNodes rejects duplicates; a node already tracked is not queued
					// twice even when its priority is -1 and it is absent from the queue.
					if (!this.packingQueueNodes.Contains(node))
					{
						this.EnqueuePackingQueueNode(node);
						this.packingQueueNodes.Add(node);
					}
				}
			}

			this.PollPackingQueue();
		}

		/// <summary>
		/// Remove one node, if present
		/// </summary>
		/// <param name="node"></param>
		public void Remove(LiveRuntimeResourceNode node)
		{
			int priority;

			lock (this.packingQueueMutex)
			{
				// Only tracked nodes are removed from the queue; the priority is recomputed with
				// the current filters, matching the key it was queued under after the last reset.
				if (!this.packingQueueNodes.Remove(node))
				{
					return;
				}

				priority = this.GetPackingPriority(node);
				this.packingQueue.Remove(priority, node);
			}

			this.PollPackingQueue();
		}

		/// <summary>
		/// Clear the pack queue
		/// </summary>
		public void Clear()
		{
			lock (this.packingQueueMutex)
			{
				this.packingQueue.Clear();
				this.packingQueueNodes.Clear();
			}
		}

		protected override void Dispose(bool disposing)
		{
			if (disposing)
			{
				DisposableUtil.DisposeAndNull(ref this.headerLoader);
			}
		}

		#region loader event handlers

		private void headerLoader_ResourceLoadedFromServer()
		{
			lock (this.packingQueueMutex)
			{
				// Frees one request slot so the poll below can dispatch the next queued node.
				this.loadRequestCount--;
			}

			this.PollPackingQueue();
		}

		private void headerLoader_ResourceHeaderLoaded(ResourceHeaderLoadedEventArgs args)
		{
			this.aop.Post(delegate
			{
				this.RaiseResourceLoaded(args);
			}, null);
		}

		#endregion

		private void PollPackingQueue()
		{
			LiveRuntimeResourceNode node;	// one packing queue node, a live runtime resource graph node

			List<LiveRuntimeResourceNode> nextNodes = new List<LiveRuntimeResourceNode>();	// nodes to process

			lock (this.packingQueueMutex)
			{
				if (this.packing)
				{
					// Stops when the queue is empty or maxLoadRequestCount requests are
					// outstanding; with a limit of 0 nothing is ever dispatched.
					while (this.packingQueue.Count > 0 && this.loadRequestCount < this.maxLoadRequestCount)
					{
						node = this.packingQueue.Dequeue();
						this.packingQueueNodes.Remove(node);
						
						nextNodes.Add(node);
						// Counted under the lock before posting, so concurrent polls cannot
						// together exceed the limit.
						this.loadRequestCount++;
					}
				}
			}

			// The loads start outside the lock via the async operation, so no server call is made
			// while the mutex is held.
			if (nextNodes.Count > 0)
			{
				this.aop.Post(delegate
				{
					// A node dequeued before disposal is skipped here, and its counted request
					// slot is never released.
					if (!this.IsDisposed)
					{
						foreach (LiveRuntimeResourceNode theNode in nextNodes)
						{
							theNode.BeginLoadResource();
							Singleton<ResourceDatabase>.Instance.BeginLoadMonitoredResource(theNode.ID, this.headerLoader.ResourceLoadedCallBack);
						}
					}

				}, null);
			}
		}

		#region queue management routines

		private void ResetPackingQueue()
		{
			this.packingQueue.Clear();

			foreach (LiveRuntimeResourceNode node in this.packingQueueNodes)
			{
				this.EnqueuePackingQueueNode(node);
			}
		}

		private void EnqueuePackingQueueNode(LiveRuntimeResourceNode node)
		{
			int priority = this.GetPackingPriority(node);

			if (priority >= 0)
			{
				this.packingQueue.Enqueue(priority, node);
			}
		}

		private int GetPackingPriority(LiveRuntimeResourceNode node)
		{
			// Nodes of another platform get -1 and are kept out of the queue while a platform is
			// prioritized.
			if (this.packingQueuePrioritizedPlatform.HasValue
				&& Singleton<TargetPlatformFactory>.Instance[node.ID.PlatformFromExtension].ID != this.packingQueuePrioritizedPlatform.Value)
			{
				return -1;
			}

			if (this.packingQueuePrioritizedOwner.HasValue
				&& Singleton<RuntimeResourceOwnerFactory>.Instance[node.ID].ID == this.packingQueuePrioritizedOwner.Value)
			{
				return 100;
			}

			{
				// Extensions are compared lower-cased, so "EntityType" and "entitytype" score
				// alike.
				string extension = node.ID.PlatformNeutralExtension.ToLowerInvariant();

				if (	(extension == "entitytype") || (extension == "entityblueprint"))
				{
					if (node.ID.SourceResourceID.PlatformNeutralExtension.ToLowerInvariant() == "entitytemplate")
					{
						return 50;
					}
				}
			}

			return 0;
		}

		#endregion

		private void RaiseResourceLoaded(ResourceHeaderLoadedEventArgs args)
		{
			// With no subscribers the loaded header is dropped.
			if (this.ResourceLoaded != null)
			{
				this.ResourceLoaded(args);
			}
		}

		/// <summary>
		/// A simple max priority queue built on a multimap, taking its max key at each dequeue
		/// </summary>
		/// <typeparam name="T">A node</typeparam>
		private sealed class SimpleMaxPriorityQueue<T>
		{
			/// <summary>
			/// Clear the queue
			/// </summary>
			public void Clear()
			{
				this.queue.Clear();
			}

			/// <summary>
			/// Count the queue's items
			/// </summary>
			public int Count
			{
				get
				{
					return this.queue.Count;
				}
			}

			/// <summary>
			/// Remove a value
			/// </summary>
			/// <param name="priority"></param>
			/// <param name="value"></param>
			public void Remove(int priority, T value)
			{
				this.queue.Remove(priority, value);
			}

			/// <summary>
			/// Enqueue a new value with the given priority (higher values are dequeued first)
			/// </summary>
			/// <param name="priority"></param>
			/// <param name="value"></param>
			public void Enqueue(int priority, T value)
			{
				this.queue.Add(priority, value);
			}

			/// <summary>
			/// Dequeue next value
			/// </summary>
			/// <returns></returns>
			public T Dequeue()
			{
				G2Debug.Assert(this.queue.Keys.Count > 0);

				// Finding the max scans all keys on each dequeue; with only the values -1
				// excluded, 0, 50 and 100, there are at most three keys.
				int max = this.queue.Keys.Max();
				List<T> top = this.queue[max];

				// Within one priority the last added value comes out first.
				T maxValue = top[top.Count - 1];

				top.RemoveAt(top.Count - 1);

				if (top.Count == 0)
				{
					// Empty key lists are removed so Max never returns a priority with no values
					// left.
					this.queue.Remove(max);
				}

				return maxValue;
			}

			/// <summary>
			/// The priority queue
			/// </summary>
			private readonly MultiMap<int, T> queue = new MultiMap<int, T>();
		}

		/// <summary>
		/// Max number of outstanding load requests we'll allow to the server
		/// </summary>
		private readonly int maxLoadRequestCount;

		/// <summary>
		/// We use a header loader, the normal one, because we are interested in filtering the resource as soon as its
		/// header gets loaded.  It's only as visible as it is subterranean, we do not add nodes which represent it
		/// themselves to the live runtime list or the tree or anything else (we do remove the intermediate node from
		/// the graph as soon as its graphed, so they're already not in the cache/tree/etc)
		/// </summary>
		private ResourceHeaderLoader headerLoader = new ResourceHeaderLoader();

		/// <summary>
		/// Number of outstanding loadrequests
		/// </summary>
		private int loadRequestCount;

		/// <summary>
		/// A mutex for the packing queue, which is accessed from multiple threads
		/// </summary>
		private readonly object packingQueueMutex = new object();

		/// <summary>
		/// Priority queue of packing nodes
		/// </summary>
		private readonly SimpleMaxPriorityQueue<LiveRuntimeResourceNode> packingQueue = new SimpleMaxPriorityQueue<LiveRuntimeResourceNode>();

		/// <summary>
		/// All nodes in the queue
		/// </summary>
		private readonly Set<LiveRuntimeResourceNode> packingQueueNodes = new Set<LiveRuntimeResourceNode>();

		/// <summary>
		/// The currently prioritized platform, the one for which we wish to acquire header data, if any
		/// </summary>
		private TargetPlatformID? packingQueuePrioritizedPlatform;

		/// <summary>
		/// The currently prioritized runtime resource owner, the one for which we wish to acquire header data, if any
		/// </summary>
		private RuntimeResourceOwnerID? packingQueuePrioritizedOwner;

		/// <summary>
		/// for use by the async manager and the thread activation
		/// </summary>
		private readonly SafeAsyncOperation aop;
	}
}
