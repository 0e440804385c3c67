/*
 * Keeps an observable, ID-keyed collection of assets and loads the ones it lacks through
 * AssetFactory, running the loads on AssetTaskScheduler. Lookups return assets already held and
 * load only the remaining IDs. Bulk loads send new entries through UIUpdateThrottler, which adds
 * them to AllAssets in batches, while entries that already exist are overwritten directly.
 * Per-parent loads register a CancellationTokenSource in runningCancellationTokens, so
 * CancelLoadingAssets, CancelLoadingAllAssets or Clear can stop them; the loader checks the token
 * before each asset. Assets with a null LogicalPath count as not found and are kept out.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using RENNOTIX.Tools.G2Utility;
using RENNOTIX.Tools.G2Utility.Collections;

namespace RENNOTIX.Apps.Editor.View.AssetBrowser.Business
{
	public class AssetCollection
	{
		private readonly AssetFactory assetFactory;
		private readonly AssetTaskScheduler scheduler;
		private readonly UIUpdateThrottler<ObservableDictionary<ResourceID, Asset>, KeyValuePair<ResourceID, Asset>> throttler;
		private readonly Dictionary<ResourceID, CancellationTokenSource> runningCancellationTokens = new Dictionary<ResourceID, CancellationTokenSource>();

		public AssetCollection(AssetFactory assetFactory, AssetTaskScheduler scheduler, int updateIntervalMilliseconds, int maxUpdatesPerFrame)
		{
			this.AllAssets = new ObservableDictionary<ResourceID, Asset>();
			this.assetFactory = assetFactory;
			this.scheduler = scheduler;
			// The throttler filter drops queued pairs whose key is already in the collection and
			// keeps only the first pair for each key. For example, if A, B, A are queued and B is
			// already present, only the first A is added.
			this.throttler = new UIUpdateThrottler<ObservableDictionary<ResourceID, Asset>, KeyValuePair<ResourceID, Asset>>(this.AllAssets, updateIntervalMilliseconds, maxUpdatesPerFrame,
				(enumerable, collection) => enumerable
				.Where(x => !collection.ContainsKey(x.Key))
				.GroupBy(x => x.Key)
				.Select(group => group.First()));
		}

		public ObservableDictionary<ResourceID, Asset> AllAssets { get; private set; }

		public void Clear()
		{
			this.CancelLoadingAllAssets();
			this.throttler.PurgeOperations();
			this.AllAssets.Clear();
		}

		public bool Contains(Asset asset)
		{
			return this.AllAssets.ContainsKey(asset.ID);
		}

		public void Add(Asset asset)
		{
			if (asset.LogicalPath == null) // not found
				return;

			// Overwrites an existing entry, so a reloaded asset replaces the one already held.
			if (this.AllAssets.ContainsKey(asset.ID))
				this.AllAssets[asset.ID] = asset;
			else
				this.AllAssets.Add(asset.ID, asset);
		}

		public async Task<Asset> GetAssetAsync(ResourceID resourceID)
		{
			if (this.AllAssets.ContainsKey(resourceID))
				return this.AllAssets[resourceID];

			// Uses the default token, so this single load cannot be cancelled.
			Asset asset = await this.scheduler.EnqueueTask(() => this.assetFactory.LoadAsset(resourceID), default(CancellationToken));

			if (asset != null)
				this.Add(asset);
			return asset;
		}

		public async Task<IEnumerable<Asset>> GetAssetsAsync(IEnumerable<ResourceID> resourceIDs)
		{
			var resourceIDArray = resourceIDs.ToArray();

			// Splits the requested IDs into those already held and those still to load. Except
			// also collapses repeated IDs, and it is evaluated lazily inside the scheduled task.
			var availableResources = this.AllAssets.Keys.Intersect(resourceIDArray).ToList();
			var newResources = resourceIDArray.Except(availableResources);

			var cancelSource = new CancellationTokenSource();
			var newAssets =
				await this.scheduler.EnqueueTask(() => this.LoadAssets(newResources, cancelSource.Token), cancelSource.Token);

			var foundAssets = newAssets.Where(x => x.Value.LogicalPath != null);
			// Found assets go straight into AllAssets here, not through the throttler.
			this.AllAssets.AddRange(foundAssets);

			var availableAssets = availableResources.Select(x => this.AllAssets[x]);
			// Union yields each asset only once across freshly loaded and already held results.
			return foundAssets.Select(x => x.Value).Union(availableAssets);
		}

		public async Task<IEnumerable<Asset>> GetAssetsAndLoadParentsAsync(IEnumerable<ResourceID> resourceIDs)
		{
			var resourceIDArray = resourceIDs.ToArray();

			var availableResources = this.AllAssets.Keys.Intersect(resourceIDArray).ToList();
			var newResources = resourceIDArray.Except(availableResources);

			var cancelSource = new CancellationTokenSource();
			var initialAssets =
				await this.scheduler.EnqueueTask(() => LoadAssetsWithParents(newResources, cancelSource.Token), cancelSource.Token);

			var assets = initialAssets
				.Where(x => x.Value.LogicalPath != null).ToList();

			// Loaded parents may already be held, so only keys that are absent get added.
			this.AllAssets.AddRange(assets.Where(x => !this.AllAssets.ContainsKey(x.Key)));

			// Only the requested IDs are returned. Parents that were loaded along the way are
			// stored but not returned.
			var availableAssets = from x in assets
				where resourceIDArray.Contains(x.Key)
				select x.Value;
			var assetsWithParents = from x in availableResources
				select this.AllAssets[x];

			return availableAssets.Union(assetsWithParents);
		}

		public void AddRange(IEnumerable<Asset> assets)
		{
			// The input must not contain two assets with the same ID, or ToDictionary throws.
			var foundAssets = assets
				.Where(asset => asset != null && asset.LogicalPath != null)
				.ToDictionary(x => x.ID, x => x);

			var newAssets = foundAssets.Where(x => !this.AllAssets.ContainsKey(x.Key)).ToList();
			var existingAssets = foundAssets.Except(newAssets);

			// New entries go through the throttler so the UI receives them in batches, while
			// existing entries are replaced at once.
			this.throttler.EnqueueElements(newAssets);

			foreach (var existingAsset in existingAssets)
				this.AllAssets[existingAsset.Key] = existingAsset.Value;
		}

		public bool Remove(ResourceID assetID)
		{
			Asset found;
			if (this.AllAssets.TryGetValue(assetID, out found))
			{
				// Remove children
				foreach (var childID in found.Children)
					this.Remove(childID);

				// Children are removed first. This call removes the entry only if the stored value
				// is still the asset that was found.
				return this.AllAssets.Remove(new KeyValuePair<ResourceID, Asset>(assetID, found));
			}
			return false;
		}

		public async void LoadAssetsAsync(ResourceID parent, IEnumerable<ResourceID> assets, IProgress<int> progress)
		{
			// Only one load per parent runs at a time, so a repeat call returns without loading.
			if (this.runningCancellationTokens.ContainsKey(parent))
				return;

			var cancelSource = new CancellationTokenSource();
			var token = cancelSource.Token;
			this.runningCancellationTokens.Add(parent, cancelSource);

			await this.LoadAssetsAsync(parent, assets, progress, token);

			// Runs after cancellation as well, because the inner method swallows
			// OperationCanceledException, and this frees the parent for a new load.
			this.runningCancellationTokens.Remove(parent);
		}

		/// <summary>
		/// The caller owns this token, and it is not registered, so CancelLoadingAssets has no
		/// effect on this load.
		/// </summary>
		public async void LoadAssetsCancellableAsync(ResourceID parent, IEnumerable<ResourceID> assets, IProgress<int> progress,
			CancellationToken token)
		{
			await this.LoadAssetsAsync(parent, assets, progress, token);
		}

		private async Task LoadAssetsAsync(ResourceID parent, IEnumerable<ResourceID> assets, IProgress<int> progress, CancellationToken token)
		{
			IEnumerable<KeyValuePair<ResourceID, Asset>> newAssets = new KeyValuePair<ResourceID, Asset>[0];
			try
			{
				var loaded = await this.scheduler.EnqueueTask(() => this.LoadAssets(assets, token), token);

				// Filter already present assets
				newAssets = loaded
					.Except(this.AllAssets);

				this.throttler.EnqueueElements(newAssets);

				// Reports the number of requested IDs, not the number loaded. It is skipped if the
				// load was cancelled.
				progress.Report(assets.Count());
			}
			catch (OperationCanceledException)
			{
			}
		}

		private List<KeyValuePair<ResourceID, Asset>> LoadAssets(IEnumerable<ResourceID> assets, CancellationToken token)
		{
			var loadedAssets = new List<KeyValuePair<ResourceID, Asset>>();

			foreach (var assetResourceID in assets)
			{
				// Cancellation takes effect between individual loads, and IDs for which the
				// factory returns null are left out.
				token.ThrowIfCancellationRequested();
				var newAsset = this.assetFactory.LoadAsset(assetResourceID);

				if (newAsset != null)
				{
					loadedAssets.Add(new KeyValuePair<ResourceID, Asset>(assetResourceID, newAsset));
				}
			}
			return loadedAssets;
		}

		public void CancelLoadingAssets(ResourceID parent)
		{
			CancellationTokenSource cancelSource;
			if (this.runningCancellationTokens.TryGetValue(parent, out cancelSource))
			{
				cancelSource.Cancel();
			}
		}

		public void CancelLoadingAllAssets()
		{
			// Cancels every load but leaves the entries in place. Each LoadAssetsAsync removes its
			// own entry when it finishes.
			foreach (var cancelSource in this.runningCancellationTokens)
			{
				cancelSource.Value.Cancel();
			}
		}

		private IEnumerable<KeyValuePair<ResourceID, Asset>> LoadAssetsWithParents(IEnumerable<ResourceID> assets, CancellationToken token)
		{
			var loadedAssets = new Dictionary<ResourceID, Asset>();

			// The parent walk stops at the assembly: or modules: root, at an ID already loaded, or
			// at a parent the factory cannot load. So siblings share one load of their common
			// parents.
			var assembly = new ResourceID("assembly:");
			var modules = new ResourceID("modules:");

			foreach (var assetResourceID in assets)
			{
				token.ThrowIfCancellationRequested();
				var newAsset = this.assetFactory.LoadAsset(assetResourceID);
				if (newAsset == null)
					continue;
				loadedAssets[assetResourceID] = newAsset;

				// insert parents
				for (var parentResourceID = assetResourceID.GetParentResourceID();
					parentResourceID != assembly && parentResourceID != modules && !loadedAssets.ContainsKey(parentResourceID);
					parentResourceID = parentResourceID.GetParentResourceID())
				{
					var parentAsset = this.assetFactory.LoadAsset(parentResourceID);
					if (parentAsset == null)
						break;
					loadedAssets[parentResourceID] = parentAsset;
				}
			}

			return loadedAssets;

		}
	}
}
