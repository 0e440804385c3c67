using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using RENNOTIX.Base.Model.EngineResourceGraph;
using RENNOTIX.Tools.Connection;
using RENNOTIX.Tools.G2Utility;
using RENNOTIX.Tools.Resource;
using RENNOTIX.ToolsBase.EngineResourceGraph.RuntimeResourceIO;
using RENNOTIX.ToolsBase.Model.EngineResourceGraphFile;
using ResourceReference = RENNOTIX.ToolsBase.Model.EngineResourceGraphFile.ResourceReference;

namespace RENNOTIX.Apps.PackResourceGraph
{
  /// <summary>
  /// Loads runtime resources of one platform through the resource database, each ID once, reads
  /// their headers on a worker thread and reports each as a graph node: success, data size, type,
  /// the metrics of its header and its references with their streaming policies.
  /// </summary>
  internal sealed class LoadQueue : IDisposable
  {
    private readonly string platform;
    private readonly ResourceHeaderLoader headerLoader = new ResourceHeaderLoader();
    private readonly HashSet<ResourceID> enqueued = new HashSet<ResourceID>();
    private readonly HashSet<MetricDescription> metricDescriptions = new HashSet<MetricDescription>();
    private readonly ManualResetEvent idle = new ManualResetEvent(true);
    private int pendingCount;

    public LoadQueue(string platform)
    {
      this.platform = platform;
      headerLoader.ResourceHeaderLoaded += headerLoader_ResourceHeaderLoaded;
    }

    /// <summary>
    /// Raised on the loader's thread for each loaded (or failed) resource.
    /// </summary>
    public event Action<ResourceNode> ResourceLoaded;

    /// <summary>
    /// The descriptions of every metric reported so far.
    /// </summary>
    public IEnumerable<MetricDescription> CollectedMetricDescriptions
    {
      get { lock (metricDescriptions) return metricDescriptions.ToList(); }
    }

    /// <summary>
    /// Loads the resource unless it was enqueued before.
    /// </summary>
    public void Enqueue(ResourceID id)
    {
      lock (enqueued)
      {
        if (!enqueued.Add(id))
        {
          return;
        }
        if (pendingCount++ == 0)
        {
          idle.Reset();
        }
      }
      Singleton<ResourceDatabase>.Instance.BeginLoadResource(id, headerLoader.ResourceLoadedCallBack);
    }

    /// <summary>
    /// Returns once every enqueued resource has been reported, including those enqueued by the
    /// ResourceLoaded handlers. Calls the main dispatcher meanwhile when it is a ManualDispatcher
    /// of this thread.
    /// </summary>
    public void WaitForCompletion()
    {
      var dispatcher = RemoteCallManager.GetMainDispatcher() as ManualDispatcher;
      while (!idle.WaitOne(10))
      {
        if (dispatcher != null && !dispatcher.InvokeRequired)
        {
          dispatcher.Update();
        }
      }
    }

    public void Dispose()
    {
      headerLoader.ResourceHeaderLoaded -= headerLoader_ResourceHeaderLoaded;
      headerLoader.Dispose();
      idle.Close();
    }

    private void headerLoader_ResourceHeaderLoaded(ResourceHeaderLoadedEventArgs args)
    {
      var node = new ResourceNode { ID = args.Info.id, Success = args.Header != null && args.Info.Succeded, ErrorMessage = args.Info.errorMessage };
      if (args.Header != null)
      {
        node.DataSize = args.Header.DataSize;
        node.Type = args.Header.Type;
        foreach (ResourceID referenceID in args.Header.GetReferencedResources())
        {
          bool isLanguageSpecific = args.LanguageToReferenceMap != null && args.LanguageToReferenceMap.ContainsValue(referenceID);
          node.References.Add(new ResourceReference(referenceID, args.Header.IsInstallTimeReference(referenceID),
            StreamingPolicyUtil.GetResourceHeaderResourceReferencePolicy(args.Header.IsStateStreamed(referenceID), args.Header.IsMediaStreamed(referenceID),
              args.Header.IsTypeOfStreamingEntity(referenceID), isLanguageSpecific, referenceID)));
        }
      }
      if (args.Metrics != null)
      {
        foreach (var metric in args.Metrics.Where(metric => metric.Value != null && !(metric.Value is ITypedNull)))
        {
          node.Metrics[metric.Key.Name] = metric.Value;
          lock (metricDescriptions)
          {
            metricDescriptions.Add(metric.Key);
          }
        }
      }

      if (ResourceLoaded != null)
      {
        ResourceLoaded(node);
      }
      lock (enqueued)
      {
        if (--pendingCount == 0)
        {
          idle.Set();
        }
      }
    }
  }
}
