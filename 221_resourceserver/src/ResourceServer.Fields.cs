/*
 * Holds the state the ResourceServer partial files share, and four small notifiers for the status
 * bar, request counts and build job start and end. Each notifier first calls its delegate field,
 * which the constructor sets to an empty delegate so it is never null. It then copies the matching
 * event to a local and raises it only if that copy has subscribers, so an unsubscribe between the
 * test and the call cannot cause a null call.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics;
using System.Text.RegularExpressions;
using System.Threading;
using RENNOTIX.Tools.Base;
using RENNOTIX.Tools.Connection;
using RENNOTIX.Tools.G2Utility;
using RENNOTIX.Tools.Resource;
using ResourceCacheServer;
using ResourceScanner2;

namespace resourceserver
{
	/// <summary>
	/// The state of the ResourceServer that its other parts use; set up in the constructor (ResourceServer.Constructor.cs).
	/// </summary>
	internal sealed partial class ResourceServer
	{
		private const string RESOURCE_SERVER_CHANNEL = "ResourceServer";
		private const string USER_COMMAND_TAG = "UserCommand";

		/// <summary>
		/// Guid.Empty while not connected; set by ConnectToCache and reset by DisconnectFromCache,
		/// and sent with every cache query and disconnect.
		/// </summary>
		private Guid cacheClientGuid;
		private readonly CongestionController congestionController;
		private readonly PriorityAwareWorkerThreads queryThreads;
		private readonly PriorityAwareWorkerThreads downloadThreads;
		private readonly PriorityAwareWorkerThreads uploadThreads;
		private readonly CacheStats cacheStats;
		private readonly Settings settings;
		private readonly IDMappingManager changeMonitorIDManager;
		private readonly ConnectionListener listener;
		/// <summary>
		/// Runs DelayedSignalMonitor jobs through ExecuteJobHandler on the processor the
		/// constructor names SignalMonitorJobProcessor.
		/// </summary>
		private readonly JobProcessor<DelayedSignalMonitor> delaySignalMonitorProcessor;
		private readonly ProtocolWrapper protocolWrapper;
		private readonly RuntimeResourceIDsResolver resolver;

		private UpdateJobStartedHandler StartedUpdateJobDelegate;
		private UpdateJobEndedHandler EndingUpdateJobDelegate;
		private UpdateQueuedResourceCount UpdateQueuedResourceCountDelegate;
		private StatusBarUpdate UpdateStatusPresenter;

		/// <summary>
		/// Values are Lazy, so an entry can be added to the map before its MD5 info is computed.
		/// </summary>
		private readonly ConcurrentDictionary<ResourceID, Lazy<MD5CacheInfo>> md5Cache;
		private DateTime lastCacheWriteTime;
		private readonly string MD5CacheFileVersionLine;
		private readonly Regex userCommandsRegex;

		private readonly Dictionary<ResourceID, ResourceRequest> requests;
		private readonly ReaderWriterLockSlim requestsLock;
		private readonly ResourcePriorityQueue<long, BuildableResourceRequest> workQueue;
		private readonly Semaphore workSemaphore;
		private readonly ThrottleCounters throttling;
		private readonly ManualResetEvent shutdownEvent;
		private readonly List<Thread> workerThreads;
		private readonly ReaderWriterLockSlim reloadMonitorsLock;
		private readonly IDMappingManager reloadMappingManager;
		private readonly Dictionary<int, ResourceRequest> reloadMonitors;
		private readonly Dictionary<string, Dictionary<int, RuntimeResourceID>> monitoredRuntimeResourceIDs;
		private ProtocolManager protocolManager;
		private ResourceRequestsQueue requestsQueue;
		private Stats stats;
		private bool isInitialized;

		private IniFile iniFile;
		private Logger logger;
		private FileServer fileServer;
		private string resourceServerDataFolder;
		private string temporaryFilesFolder;
		private string buildRulesFile;
		/// <summary>
		/// A null value means no cache connection; it is written by the connect and disconnect code
		/// and by the proxy's disconnect event, and readers on other threads copy it to a local
		/// before use.
		/// </summary>
		private ResourceCacheServerProxy resourceCacheServerProxy;

		private int resourceRequestsReceived;
		private int resourceRequestsProcessed;

		/// <summary>Shows a line in the window's status bar.</summary>
		private void bq(string text)
		{
			UpdateStatusPresenter(text);
			var handler = StatusBarUpdateEvent;
			if (handler != null)
				handler(text);
		}

		/// <summary>Reports the received and processed request counts.</summary>
		private void bp(int received, int processed)
		{
			// Both consumers get the same pair of counts: the delegate set through the constructor
			// and the ResourceCountEvent subscribers.
			UpdateQueuedResourceCountDelegate(received, processed);
			var handler = ResourceCountEvent;
			if (handler != null)
				handler(received, processed);
		}

		/// <summary>Reports a build job that started.</summary>
		private void bn(UpdateJobInfo jobInfo)
		{
			StartedUpdateJobDelegate(jobInfo);
			var handler = UpdateJobStarted;
			if (handler != null)
				handler(jobInfo);
		}

		/// <summary>Reports a build job that ended.</summary>
		private void bo(UpdateJobInfo jobInfo)
		{
			EndingUpdateJobDelegate(jobInfo);
			var handler = UpdateJobEnded;
			if (handler != null)
				handler(jobInfo);
		}
	}
}
