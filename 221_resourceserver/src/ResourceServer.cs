/*
 * Uploads finished builds to a shared resource cache, delays reload signals to site monitors until
 * resource files can be opened, and converts between resource IDs and runtime IDs through a
 * resolver. An upload checks the request is still current, reads the resource and build-info
 * files, applies size and dependency limits, serializes everything, writes it under a new GUID in
 * the share's upload folder and then tells the cache server proxy. A delayed signal is queued with
 * a due time; the handler sleeps until then, takes the shared delayed-resource set under its lock,
 * polls until all of it is readable, then calls the matching monitor remotely.
 */
using System;
using System.Text;
using System.Collections.Generic;
using System.Threading;
using System.IO;
using System.ServiceModel;
using ResourceCacheServer;
using RENNOTIX.Tools;
using RENNOTIX.Tools.Base;
using RENNOTIX.Tools.Connection;
using RENNOTIX.Tools.G2Utility;
using RENNOTIX.Tools.ResourceServerServices;
using RENNOTIX.Tools.Trace;
using RENNOTIX.Tools.UserDialog;
using RENNOTIX.Tools.Build;
using System.Linq;

namespace resourceserver
{
    internal sealed partial class ResourceServer : IResourceServer
    {
      #region Events
      /// <summary>
      /// Each event starts with an empty delegate, so raising it needs no null check even with no
      /// subscribers.
      /// </summary>
      public event UpdateJobStartedHandler UpdateJobStarted = delegate { };

      public event UpdateJobEndedHandler UpdateJobEnded = delegate { };

      public event UpdateQueuedResourceCount ResourceCountEvent = delegate { };

      public event StatusBarUpdate StatusBarUpdateEvent = delegate { };
      #endregion

      #region Properties
    /// <summary>
    /// The static job handler reaches instance state only through this property.
    /// </summary>
    public static ResourceServer Instance
    {
      get
      {
        return InternalInstance.Instance;
      }
    }

    public bool OptionShowErrors { get; private set; }

    public bool OptionFollowTail { get; private set; }

    public bool OptionSaveBounds { get; private set; }

    public string DataFolder { get; private set; }
      #endregion

    /// <summary>
    /// Increasing the MinThreads for various threadpools allows work to be performed faster on 
    /// multithreaded systems (synchronous calls to processor queue wil block until one is available)
    /// </summary>
    private static void InitializeThreadPool()
    {
      int workerThreads;
      int completionPortThreads;
      // The defaults are scaled up: for example minimums of 4 workers and 4 completion-port
      // threads become 32 and 8.
      ThreadPool.GetMinThreads(out workerThreads, out completionPortThreads);
      ThreadPool.SetMinThreads(workerThreads * 8, completionPortThreads * 2);
    }

      #region Caching
      /// <summary>
      /// Each rejected case logs a reason and returns without uploading.
      /// </summary>
      private void AsyncUploadToCache(BuildableResourceRequest request)
    {
      // Checked here to avoid reading files for a stale build, and again after serialization
      // because dependencies can change while the files are read.
      if (request.IsOutOfDate) {
        logger.Log(TraceMessage.TraceLevel.Information, "Dependencies for resource: \"{0}\" changed during of after the asset was build. Skipping upload.", request.resourceId);
        return;
      }

      var localFile = protocolWrapper.ConvertResourceIDToFilePath(request.resourceId);
      var buildInfoFile = protocolWrapper.ConvertResourceIDToFilePath(request.resourceId.CreateBuildInfoResourceID());
      var localFileInfo = new FileInfo(localFile);
      var buildInfoFileInfo = new FileInfo(buildInfoFile);

      // Both the resource and its build info must exist and be non-empty; only the resource file
      // is measured against the size limit below.
      if (!localFileInfo.Exists || localFileInfo.Length == 0 || !buildInfoFileInfo.Exists || buildInfoFileInfo.Length == 0) {
        logger.Log(TraceMessage.TraceLevel.Warning, "Unexpected error while uploading resource {0}. Local file {1} does not exist or has zero size", request.resourceId, localFile);
        return;
      }

      if (localFileInfo.Length > settings.cacheUploadMaxSize) {
        logger.Log(TraceMessage.TraceLevel.Information, "Resource {0} is too big ({1}) to be cached. Skipping upload.", request.resourceId, localFileInfo.Length);
        return;
      }

      var serializeDictionary = new Dictionary<ResourceCacheServerData.ContentType, byte[]>();
      try {
        // FileShare.Read lets other readers open the file at the same time while the bytes are
        // read.
        using (var fs = localFileInfo.Open(FileMode.Open, FileAccess.Read, FileShare.Read)) {
          serializeDictionary[ResourceCacheServerData.ContentType.Resource] = StreamUtil.ReadBytes(fs, fs.Length);
        }

        using (var fs = buildInfoFileInfo.Open(FileMode.Open, FileAccess.Read, FileShare.Read)) {
          serializeDictionary[ResourceCacheServerData.ContentType.BuildInfo] = StreamUtil.ReadBytes(fs, fs.Length);
        }
      } catch (IOException e) {
        logger.Log(TraceMessage.TraceLevel.Warning, "Unexpected error while uploading resource {0}. Unable to read local files due to: {1}", request.resourceId, e.Message);
        return;
      }

      var resourceVersionID = ResourceVersionID.Create(request.resourceId, request.MD5);
      G2Debug.Assert(resourceVersionID.MD5 != null);

      // The build-info hash is computed on its own; an empty MD5 is treated as failure to
      // calculate it.
      var buildInfoMD5 = GetResourceMD5(request.resourceId.CreateBuildInfoResourceID());
      if (buildInfoMD5 == MD5.EmptyMD5) {
        logger.Log(TraceMessage.TraceLevel.Warning, "Skipping upload, unable to calculate MD5 for buildinfo {0}", request.resourceId);
        return;
      }

      var deps = new List<ResourceVersionID>();
      // The dependency map is locked while it is copied into a list of versioned IDs, so the copy
      // is a consistent snapshot.
      lock (request.allDependencies) {
        foreach (var depReq in request.allDependencies.Values) {
          var dep = ResourceVersionID.Create(depReq.resourceId, depReq.MD5);
          G2Debug.Assert(dep.MD5 != null);
          deps.Add(dep);
        }
      }

      // Debug-only check that no dependency ID appears twice.
      G2Debug.Assert(deps.Select(d => d.ID).Distinct().Count() == deps.Count);

      // For example, with a limit of 500 a resource with 501 dependencies is not cached.
      if (deps.Count > settings.cacheUploadMaxDependencies) {
        logger.Log(TraceMessage.TraceLevel.Information, "Resource ({0}) has too many dependencies ({1}) to be cached. Skipping upload.", request.resourceId, deps.Count);
        return;
      }

      // Text is encoded as ASCII, so characters outside it become '?'; error output is only added
      // when the build had warnings.
      serializeDictionary[ResourceCacheServerData.ContentType.TextOutput] = Encoding.ASCII.GetBytes(request.OutputMessage);
      if (request.hasWarnings == true) {
        serializeDictionary[ResourceCacheServerData.ContentType.ErrorOutput] = Encoding.ASCII.GetBytes(request.ErrorMessage);
      }

      var bytesToUpload = ResourceCacheServerData.Serialize(serializeDictionary);

      if (request.IsOutOfDate) {
        logger.Log(TraceMessage.TraceLevel.Information, "Dependencies for resource: \"{0}\" changed during or after the asset was build. Skipping upload.", request.resourceId);
        return;
      }

      try {
        logger.Log(TraceMessage.TraceLevel.Debug, "[CACHE] Starting upload of {0}", request.resourceId);
        // A fresh GUID names the file so parallel uploads never share a path; the proxy learns the
        // GUID only after the whole file is written.
        var uniqueId = Guid.NewGuid();
        File.WriteAllBytes(Path.Combine(settings.cacheShares, ResourceCacheServerSettings.UploadFolder, uniqueId.ToString()),
                           bytesToUpload);
        this.resourceCacheServerProxy.ResourceUploaded(this.cacheClientGuid, uniqueId, request.resourceId, request.MD5, buildInfoMD5, deps);
        logger.Log(TraceMessage.TraceLevel.Debug, "[CACHE] Completed upload of {0}", request.resourceId);
      } catch (IOException e) {
        logger.Log(TraceMessage.TraceLevel.Information, "[CACHE] IOException thrown while writing data to cache server for {0} during upload: {1}", request.resourceId, e);
      } catch (Exception e) {
        logger.Log(TraceMessage.TraceLevel.Information, "[CACHE] Unknown exception thrown while uploading resource {0} to cache server: {1}", request.resourceId, e);
      }
    }
      #endregion

      #region Resource can be read functions
      /// <summary>
      /// Returns true when the path is empty or the file does not exist; false only when opening
      /// the file throws an IO or access error, which detects a file held locked by another
      /// process.
      /// </summary>
      internal bool CanReadResource(ResourceID resource)
    {
      try {
        var resourcePath = protocolWrapper.ConvertResourceIDToFilePath(resource);
        if (!string.IsNullOrEmpty(resourcePath)) {
          var resourceInfo = new FileInfo(resourcePath);
          if (resourceInfo.Exists) {
            using (resourceInfo.OpenRead()) {
            }
          }
        }
      } catch (IOException) {
        return false;
      } catch (UnauthorizedAccessException) {
        return false;
      }

      return true;
    }

    private bool CanReadResources(IEnumerable<ResourceID> resources)
    {
      // Stops at the first unreadable resource; an empty set gives true.
      return resources.All(CanReadResource);
    }
    #endregion
    #region Signal monitors
    private static void ExecuteJobHandler(DelayedSignalMonitor job, int jobsLeft)
    {
      // A null job is ignored.
      if (job == null) {
        return;
      }

      var currentTime = DateTime.Now;
      // For example, a signal due in 3 seconds is logged and slept for 3 seconds; one due in 1
      // second is slept without logging.
      if (job.SignalTime > currentTime) {
        var timeToDelay = job.SignalTime - currentTime;
        if (timeToDelay > TimeSpan.FromSeconds(2)) {
          TraceSink.TraceInfo(RESOURCE_SERVER_CHANNEL, string.Format("Delaying monitor signals for : {0}", timeToDelay));
        }
        Thread.Sleep(timeToDelay);
      }

      Set<ResourceID> delayResources;
      // The whole pending set is swapped for an empty one under the lock, so resources added
      // afterwards wait for a later job while this job waits on every resource collected so far,
      // not only its own.
      lock (signalMonitorDelayedResourcesLock) {
        delayResources = signalMonitorDelayedResources;
        signalMonitorDelayedResources = new Set<ResourceID>();
      }

      // Polls every 100 ms with no limit until all taken resources can be opened.
      while (!Instance.CanReadResources(delayResources)) {
        TraceSink.TraceInfo(RESOURCE_SERVER_CHANNEL, string.Format("Delaying monitor signals while resources are locked"));
        Thread.Sleep(100);
      }

      int siteMonitorID;
      string siteMonitorAddress;
      // The read lock keeps the monitor mapping stable during the lookup.
      using (Instance.reloadMonitorsLock.ReadLock()) {
        siteMonitorID = Instance.reloadMappingManager.GetSiteMonitorID(job.GlobalID, out siteMonitorAddress);
      }
      // A result of -1 means the global ID has no site monitor and the reload is skipped.
      if (siteMonitorID != -1) {
        // Runtime-monitored sites get the runtime ID; other sites get the plain resource ID.
        if (Instance.IsRuntimeResourceMonitoredID(siteMonitorAddress, siteMonitorID)) {
          var rid = Instance.RuntimeResourceIDFromResourceID(job.ID);
          RemoteCallManager.Instance.CallNoReturn(siteMonitorAddress, "OnRuntimeResourceNeedsReload",
                                                  siteMonitorID, rid);
        } else {
          RemoteCallManager.Instance.CallNoReturn(siteMonitorAddress, "OnResourceNeedsReload", siteMonitorID, job.ID);
        }
      } else {
        TraceSink.TraceInfo(RESOURCE_SERVER_CHANNEL, string.Format("Reload skipped globalID({0}) was not found in map for {1}",
                            job.GlobalID, job.ID));
      }
    }

    public void SignalMonitorDelayed(int globalID, ResourceID id)
    {
      // The job is due signalMonitorDelay after the current time.
      this.delaySignalMonitorProcessor.AddNewJob(new DelayedSignalMonitor(globalID, id, DateTime.Now + signalMonitorDelay));
    }
      #endregion
    public ProtocolWrapper ProtocolWrapper
    {
      get
      {
        return protocolWrapper;
      }
    }

    #region resource id transforms

    RuntimeResourceID RuntimeResourceIDFromResourceID(ResourceID idResource)
    {
      return resolver.RuntimeResourceIDFromResourceID(idResource);
    }

    ResourceID ResourceIDFromRuntimeResourceID(RuntimeResourceID ridResource)
    {
      ResourceID resourceId;
      // On failure a warning is traced and a default ResourceID is returned rather than throwing.
      if (resolver.ResourceIDFromRuntimeResourceID(ridResource, out resourceId)) {
        return resourceId;
      } else {
        TraceSink.TraceWarning("RID resolution", "failed to resolve {0}", ridResource);
        return new ResourceID();
      }
    }

    private void RecordForResolution(ResourceID idResource)
    {
      // Entries are handed to the resolver's lazy add.
      resolver.LazyAddEntry(idResource);
    }

    private void RecordManyForResolution(List<ResourceID> idResources)
    {
      foreach (var resource in idResources) {
        resolver.LazyAddEntry(resource);
      }
    }

    #endregion

    #region IResourceServer
    /// <summary>
    /// Reports the instance's isInitialized flag.
    /// </summary>
    public bool IsInitialized {
        get { return this.isInitialized; }
    }
      #endregion
  }
}
