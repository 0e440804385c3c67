/*
 * Reads resource headers on a dedicated background thread and reports each result through an
 * event. ResourceLoadedCallBack queues notifications from any thread and signals a semaphore once
 * per item. The worker wakes per signal, opens the file and parses the ResourceHeader, then
 * gathers pool-size metrics and the type helper's metrics before raising ResourceHeaderLoaded. The
 * thread starts in the constructor and runs until Dispose sets the stop event and joins it. Both
 * events are raised on the worker thread.
 */
using RENNOTIX.Base.Model.Budgets;
using RENNOTIX.Base.Model.EngineResourceGraph;
using RENNOTIX.Tools.G2Utility;
using static RENNOTIX.Tools.G2Utility.DisposableUtil;
using RENNOTIX.Tools.Resource;
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading;

namespace RENNOTIX.ToolsBase.EngineResourceGraph.RuntimeResourceIO
{
	public delegate void ResourceHeaderLoadedCallback(ResourceHeaderLoadedEventArgs args);

	public sealed class ResourceHeaderLoader : StrictDisposable
	{
		public event System.Action ResourceLoaded;
		public event ResourceHeaderLoadedCallback ResourceHeaderLoaded;

		private readonly object loadQueueMutex = new object();
		private readonly Queue<ResourceLoadedCallbackInfo> loadQueue = new Queue<ResourceLoadedCallbackInfo>();
		private readonly ManualResetEvent stopLoadThread = new ManualResetEvent(false);
		/// <summary>
		/// Counts queued items: it is released once per enqueue and consumed once per WaitAny wake,
		/// so each wake has an item to dequeue.
		/// </summary>
		private readonly Semaphore loadQueueSemaphore = new Semaphore(0, int.MaxValue);
		private readonly Thread loadThread;

		private readonly TraceSinkErrorContext traceSinkErrorContext;

		public ResourceHeaderLoader()
		{
			traceSinkErrorContext = new TraceSinkErrorContext(GetType().Name);
			loadThread = new Thread(ResourceHeaderLoadWorker);
			loadThread.Start();
		}

		public void ResourceLoadedCallBack(ResourceLoadedCallbackInfo info)
		{
			lock (loadQueueMutex)
			{
				loadQueue.Enqueue(info);
				// Releasing inside the lock keeps the semaphore count in step with the queue
				// contents.
				loadQueueSemaphore.Release();
			}
		}

		protected override void Dispose(bool disposing)
		{
			if (disposing)
			{
				// Join waits for any item in progress to finish; items still queued after the stop
				// signal are never processed.
				stopLoadThread.Set();
				loadThread.Join();
			}
		}

		private void ResourceHeaderLoadWorker()
		{
			// WaitAny returns the lowest signaled index, so once stop is set the loop exits even
			// if the semaphore still has pending counts.
			while (WaitHandle.WaitAny(new WaitHandle[] { stopLoadThread, loadQueueSemaphore }) != 0)
			{
				// Raised on every wake, before the item is dequeued or checked for success.
				if (ResourceLoaded != null)
					ResourceLoaded();

				ResourceLoadedCallbackInfo info;
				lock (loadQueueMutex)
				{
					info = loadQueue.Dequeue();
				}
				if (!info.Succeded)
				{
					RaiseResourceHeaderLoaded(info, null, null, null);
					continue;
				}

				try
				{
					using (FileStream stream = new FileStream(info.path, FileMode.Open, FileAccess.Read))
					{
						TargetPlatform platform = Singleton<TargetPlatformFactory>.Instance[info.id.PlatformFromExtension];
						ResourceHeader resourceHeader;
						try
						{
							resourceHeader = new ResourceHeader(stream, platform.LittleEndian);
						}
						catch (Exception ex)
						{
							info.errorMessage = string.Format("Unable to read resource header: {0}", ex.Message);
							RaiseResourceHeaderLoaded(info, null, null, null);
							continue;
						}
						// Pool sizes go in first and helper metrics after; a key present in both
						// makes Add throw, which the generic catch below reports as a load
						// failure.
						Dictionary<MetricDescription, object> metrics = new Dictionary<MetricDescription, object>();
						IDictionary<PoolID, StorageSize> poolSizes = ResourceTypePoolInfo.GetPoolMetrics(platform.ID, resourceHeader.SystemMemoryRequirement,
							resourceHeader.VideoMemoryRequirement);
						if (poolSizes != null)
						{
							foreach (KeyValuePair<PoolID, StorageSize> poolSizePair in poolSizes)
							{
								metrics.Add(Singleton<PoolMetrics>.Instance[poolSizePair.Key], poolSizePair.Value);
							}
						}

						IMetricHelper helper = Singleton<MetricHelperManager>.Instance.GetHelperForResourceType(resourceHeader.Type);
						if (helper != null)
						{
							Dictionary<MetricDescription, object> resourceMetrics =
								helper.LoadMetrics(stream, resourceHeader, platform.LittleEndian, traceSinkErrorContext);
							if (resourceMetrics != null)
							{
								foreach (KeyValuePair<MetricDescription, object> metricPair in resourceMetrics)
								{
									metrics.Add(metricPair.Key, metricPair.Value);
								}
							}
						}

						object langObject;
						// The language map travels in its own event argument, so it is taken out
						// of metrics; when absent, langObject stays null and the cast yields null.
						if (metrics.TryGetValue(LocalizedResourceMetricHelper.LanguageToReferenceMap, out langObject))
							metrics.Remove(LocalizedResourceMetricHelper.LanguageToReferenceMap);
						RaiseResourceHeaderLoaded(info, resourceHeader, metrics, (Dictionary<string, ResourceID>)langObject);


					}
				}
				catch (IOException e)
				{
					info.errorMessage = string.Format("Unable to read resource stream: {0}", e.Message);
					RaiseResourceHeaderLoaded(info, null, null, null);
					continue;
				}
				catch (UnauthorizedAccessException e)
				{
					info.errorMessage = string.Format("Unable to read resource stream: {0}", e.Message);
					RaiseResourceHeaderLoaded(info, null, null, null);
					continue;
				}
				catch (Exception e)
				{
					// Any other exception from the steps above ends here with a generic message
					// and a null header.
					info.errorMessage = string.Format("Unable to load resource header: {0}", e.Message);
					RaiseResourceHeaderLoaded(info, null, null, null);
					continue;
				}
			}
		}

		private void RaiseResourceHeaderLoaded(ResourceLoadedCallbackInfo info, ResourceHeader header,
			Dictionary<MetricDescription, object> metrics, Dictionary<string, ResourceID> languageToReferenceMap)
		{
			if (ResourceHeaderLoaded != null)
				ResourceHeaderLoaded(new ResourceHeaderLoadedEventArgs(info, header, metrics, languageToReferenceMap));
		}
	}
}
