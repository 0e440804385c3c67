/*
 * Loads asset browser entries from protocol folders and from a metadata database, then keeps them
 * current by watching the protocol folders on disk. Loading work is handed to an
 * AssetTaskScheduler as delegates, which may wait until an earliest scan time before asking the
 * AssetFactory to load. A protocol scan reports its children in batches through an IProgress,
 * reports the children of moduleinfo entries in place of those entries, then records the
 * folder-to-protocol mapping and starts a monitor. Monitor events are moved onto the dispatcher
 * thread, where the affected asset is evicted from the factory cache and the collection, then
 * reloaded.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using RENNOTIX.Apps.Editor.View.AssetBrowser.Business;
using RENNOTIX.Tools.G2Utility;
using RENNOTIX.Tools.G2Utility.Protocol;
using FileSystemChangeType = RENNOTIX.Tools.G2Utility.Protocol.FileSystemChangeType;
using RENNOTIX.Tools.Resource;
using RENNOTIX.Tools.Trace;
using MetaDB;
using System.Windows.Threading;

namespace RENNOTIX.Apps.Editor.View.AssetBrowser
{
  /// <summary>
  /// Owns every G2FileSystemMonitor it creates, and disposes them in DisposeManagedResources.
  /// </summary>
  class AssetMonitor : RENNOTIX.Tools.G2Utility.DisposableUtil.ManagedStrictDisposable
  {
    #region Constructor

    public AssetMonitor(AssetFactory assetFactory, Business.AssetCollection assetCollection, AssetTaskScheduler scheduler, Dispatcher dispatcher = null)
    {
      this.assetFactory = assetFactory;
      this.assetCollection = assetCollection;
      this.scheduler = scheduler;
      // Without an explicit dispatcher, the dispatcher of the constructing thread is used, so file
      // events are handled on that thread.
      this.dispatcher = dispatcher ?? Dispatcher.CurrentDispatcher;
    }

    #endregion

    #region Methods

    /// <summary>
    /// Being async void, callers cannot await completion, and exceptions surface through the
    /// synchronization context rather than to the caller.
    /// </summary>
    public async void AddScanProtocolAsync(ResourceID protocol, IProgress<IEnumerable<Asset>> insertBatch)
    {
      Func<Asset> loadProtocolAsset = () => LoadAsset(protocol, DateTime.Now);
      Asset protocolAsset = await scheduler.EnqueueTask(loadProtocolAsset);

      // Runs only after the protocol asset has loaded, because it reads that asset's Children.
      Func<IEnumerable<Asset>> loadProtocolChildren = () => LoadAssets(protocolAsset.Children, DateTime.Now);
      IEnumerable<Asset> protocolChildrenAssets = await scheduler.EnqueueTask(loadProtocolChildren);
      List<Asset> protocolChildren = protocolChildrenAssets.ToList();

      // handle metaInfo directly so we can set the name of the application

      List<Asset> orderedProtocolChildren = protocolChildren.Where(x => x.ID.Extension.ToLowerInvariant().Equals(MODULEINFO)).ToList();
      // moduleinfo children are held back, and only the remaining children go out in one batch.
      List<Asset> restProtocolChildren = protocolChildren.Except(orderedProtocolChildren).ToList();

      if (restProtocolChildren.Any())
        insertBatch.Report(restProtocolChildren);

      // Each moduleinfo child that has children gets its own scheduled load and its own batch,
      // while the moduleinfo asset itself is never reported.
      foreach (var asset in orderedProtocolChildren.Where(asset => asset.HasChildren))
      {
        Func<IEnumerable<Asset>> loadTemplateChildren = () => LoadAssets(asset.Children, DateTime.Now);
        IEnumerable<Asset> templateChildrenAssets = await scheduler.EnqueueTask(loadTemplateChildren);
        insertBatch.Report(templateChildrenAssets);
      }

      string protocolPath = Singleton<ResourceDatabase>.Instance.ConvertResourceIDToFilePath(protocol);
      // Keeps the ResourceID text minus its last two characters, so a 10-character ID stores 8;
      // rescanning the same path overwrites the entry.
      pathToProtocols[protocolPath] = protocol.ToString().Substring(0, protocol.ToString().Count() - 2);

      // The monitor starts only after the initial batches have been reported.
      var protocolMonitor = new G2FileSystemMonitor(protocolPath);
      protocolMonitor.FileSystemEvent += OnUpdateToProtocolResources;
      protocolMonitor.EnableRaisingEvents = true;
      protocolMonitors.Add(protocolMonitor);
    }

    /// <summary>
    /// Runs synchronously on the calling thread, with no scheduler involved.
    /// </summary>
    public void LoadInformationFromDatabase(ResourceID rootPath, IProgress<IEnumerable<Asset>> insertBatch)
    {
      TraceSink.TraceInfo("AssetBrowser", "Starting loading information from DB");

      var assetInformation = DisposableSingleton<MetaData2>.Instance.GetResourceMap(rootPath, assetFactory.IncludedResourceTypes);

      int batchSize = 128;
      List<Asset> templatesCache = new List<Asset>(batchSize);

      foreach (var kvp in assetInformation.Where(x => (!x.Key.IsEmpty)))
      {
        var assetID = kvp.Key;
        var information = kvp.Value;

        Asset asset = assetFactory.GetOrCreateCachedAsset(assetID, information.Properties);
        asset.Children.AddRange(information.Children);
        asset.ExternalInformationLoaded = true;

        // Only template assets are reported, although every non-empty entry is created or updated
        // in the factory cache.
        if (asset.IsTemplate)
          templatesCache.Add(asset);

        // A flush happens once the list exceeds 128 items, so full batches hold 129. A fresh list
        // is created so that a batch already reported is never mutated afterwards.
        if (templatesCache.Count > batchSize)
        {
          insertBatch.Report(templatesCache);
          templatesCache = new List<Asset>(batchSize);
        }
      }

      // Reports the remainder even when it is empty.
      insertBatch.Report(templatesCache);

      TraceSink.TraceInfo("AssetBrowser", "Finishing loading information from DB");
    }

    private async void OnUpdateToProtocolResources(FileSystemChangeType change, bool isDirectory, string fullPath)
    {
      // Re-posts itself to the dispatcher so pathToProtocols and assetCollection are touched only
      // on that thread.
      if (!dispatcher.CheckAccess())
      {
        dispatcher.BeginInvoke(new Action(() => OnUpdateToProtocolResources(change, isDirectory, fullPath)));
        return;
      }

      // Takes the first registered folder that is a case-insensitive prefix of fullPath. Events
      // outside every monitored folder give null and are ignored.
      string protocol = pathToProtocols.Where(x => fullPath.StartsWith(x.Key, StringComparison.InvariantCultureIgnoreCase)).Select(x => pathToProtocols[x.Key]).FirstOrDefault();
      if (protocol == null)
        return;

      ResourceID rID = Singleton<ResourceDatabase>.Instance.ConvertFilePathToResourceID(fullPath, protocol);

      // if a files has been deleted or changed we remove all references + caches

      if ((change == FileSystemChangeType.Removed || change == FileSystemChangeType.Modified))
      {
        // A Modified change passes through both branches: it is removed here, then reloaded below,
        // so the asset is replaced rather than duplicated.
        if (assetFactory.HasAsset(rID))
        {
          assetFactory.RemoveFromCache(rID);
          assetCollection.Remove(rID);
        }
      }

      // if a new file has been created of a file has been changed we try to update the cache where this file war already loaded

      if ((change == FileSystemChangeType.Added || change == FileSystemChangeType.Modified) && assetFactory.HasParent(rID))
      {
        // Reloads only when the factory reports a parent for the ID, and waits at least
        // DISCOVERY_TO_LOAD_DELAY after the event.
        Func<Asset> loadAsset = () => LoadAsset(rID, DateTime.Now + DISCOVERY_TO_LOAD_DELAY);
        Asset newAsset = await scheduler.EnqueueTask(loadAsset);
        
        if (newAsset != null)
        {
          // As in the scan, a moduleinfo asset contributes its children rather than itself.
          if (newAsset.ID.Extension.ToLowerInvariant().Equals(MODULEINFO))
          {
            Func<IEnumerable<Asset>> loadChildren = () => LoadAssets(newAsset.Children, DateTime.Now + DISCOVERY_TO_LOAD_DELAY);
            IEnumerable<Asset> newAssetChildren = await scheduler.EnqueueTask(loadChildren);
            assetCollection.AddRange(newAssetChildren);
          }
          else
          {
            assetCollection.Add(newAsset);
          }
        }
      }
    }

    private Asset LoadAsset(ResourceID asset, DateTime earliestScanTime)
    {
      DateTime now = DateTime.Now;
      // Blocks the worker thread until earliestScanTime. For example, DateTime.Now plus one second
      // waits about one second, measured from the captured now.
      if (DateTime.Now < earliestScanTime)
        Task.Delay(earliestScanTime - now).Wait();

      return assetFactory.LoadAsset(asset);
    }

    private IEnumerable<Asset> LoadAssets(IEnumerable<ResourceID> assets, DateTime earliestScanTime)
    {
      DateTime now = DateTime.Now;
      if (DateTime.Now < earliestScanTime)
        Task.Delay(earliestScanTime - now).Wait();

      // The result is materialised, so assetFactory.LoadAsset runs for each ID once, before
      // this method returns.
      return assets.Select(assetFactory.LoadAsset).ToList();
    }

    protected override void DisposeManagedResources()
    {
      // After disposal the list is cleared, so the monitors are not disposed a second time.
      if (protocolMonitors != null)
      {
        foreach (var protocolWatcher in protocolMonitors)
        {
          protocolWatcher.Dispose();
        }
        protocolMonitors.Clear();
      }
    }

    #endregion

    #region Fields

    private const string MODULEINFO = "moduleinfo";

    readonly AssetFactory assetFactory;
    readonly Business.AssetCollection assetCollection;
    readonly AssetTaskScheduler scheduler;

    readonly List<G2FileSystemMonitor> protocolMonitors = new List<G2FileSystemMonitor>();
    readonly Dispatcher dispatcher;

    /// <summary>
    /// 10,000,000 ticks of 100 ns each, which is one second.
    /// </summary>
    readonly TimeSpan DISCOVERY_TO_LOAD_DELAY = new TimeSpan(10000000);
    /// <summary>
    /// Maps each monitored folder path to its trimmed protocol string. It is written by
    /// AddScanProtocolAsync and read by the event handler.
    /// </summary>
    readonly Dictionary<string, string> pathToProtocols = new Dictionary<string, string>();

    #endregion
  }
}
