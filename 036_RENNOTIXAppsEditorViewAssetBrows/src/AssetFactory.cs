/*
 * Keeps one Asset per ResourceID in a concurrent cache and fills in each asset's children lazily
 * from the file system and the resource database. LoadAsset is the entry point. It filters by
 * extension, gets or creates the cached asset, and then, under that asset's lock, links it into an
 * already cached parent. It scans metadata only once, guarded by ExternalInformationLoaded. Each
 * scan caches every included child, so later loads find those children ready. A missing file or
 * directory evicts the asset and its cached descendants.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using RENNOTIX.Apps.Editor.View.AssetBrowser.Business;
using RENNOTIX.Tools.G2Utility;
using RENNOTIX.Tools.Resource;
using RENNOTIX.Tools.Trace;

namespace RENNOTIX.Apps.Editor.View.AssetBrowser
{
    public class AssetFactory
    {
        /// <summary>
        /// Entity types yield an empty string. Otherwise the first ASSEMBLY_PATH.Length characters
        /// of the ID string are cut off and every '?' is deleted. String.Remove throws if the ID
        /// string is shorter than that prefix.
        /// </summary>
        public static string GenerateFullPathFromAssetID(ResourceID id)
        {
            Asset.AssetType type = Asset.TypeFromID(id, id.Extension);
            if (type == Asset.AssetType.Entity)
            {
                return string.Empty;
            }
            string path = id.ToString();
            path = path.Remove(0, Asset.ASSEMBLY_PATH.Length);
            path = path.Replace("?", "");
            return path;
        }

        /// <summary>
        /// IsIncluded lowercases the extension before the lookup, so entries added here must be
        /// lowercase to ever match.
        /// </summary>
        public HashSet<string> IncludedResourceTypes { get; private set; }
        /// <summary>
        /// Reads and inserts go straight to the concurrent dictionary without a lock. Only
        /// RemoveFromCache takes factoryModificationLock.
        /// </summary>
        private readonly ConcurrentDictionary<ResourceID, Asset> assetCache = new ConcurrentDictionary<ResourceID, Asset>();
        private readonly object factoryModificationLock = new object();

        public AssetFactory()
        {
            // By default only IDs with an empty extension or the "directory" extension load. Every
            // other type must be added here first, or LoadAsset returns null for it.
            this.IncludedResourceTypes = new HashSet<string> { "", "directory" };
        }

        public Asset LoadAsset(ResourceID id)
        {
            var extension = Asset.ExtensionFromID(id);
            if (!IsIncluded(extension))
            {
                return null;
            }

            Asset newAsset = GetOrCreateCachedAsset(id, extension);

            // Locking the asset instance serializes loads of the same ID. Checking the flag inside
            // the lock means the scan below runs at most once per cached instance.
            lock (newAsset)
            {
                if (newAsset.ExternalInformationLoaded)
                {
                    return newAsset;
                }

                try
                {
                    // Update the parent's asset and set it as a parent
                    var parentID = id.GetParentResourceID();
                    Asset parentAsset;
                    // The child is linked only if its parent is already cached. Otherwise the
                    // parent picks it up when its own scan runs.
                    if (assetCache.TryGetValue(parentID, out parentAsset))
                    {
                        lock (parentAsset)
                        {
                            if (!parentAsset.Children.Contains(id))
                            {
                                parentAsset.Children.Add(id);
                            }
                        }
                    }

                    // Get things off the file system last
                    GetMetaData(newAsset);
                }
                catch (NullReferenceException)
                {
                }
                catch (FileNotFoundException)
                {
                    // A missing path evicts this asset, along with any children the partial scan
                    // already cached, and returns null. The flag stays false, so a later LoadAsset
                    // recreates the asset and scans again.
                    RemoveFromCache(id);
                    return null;
                }
                catch (DirectoryNotFoundException)
                {
                    RemoveFromCache(id);
                    return null;
                }

                // Only reached after a successful scan or a swallowed NullReferenceException. In
                // the second case the asset keeps whatever children were gathered before the
                // exception.
                newAsset.ExternalInformationLoaded = true;
                return newAsset;
            }
        }

        public Asset GetOrCreateCachedAsset(ResourceID id)
        {
            var extension = Asset.ExtensionFromID(id);
            return GetOrCreateCachedAsset(id, extension);
        }

        public Asset GetOrCreateCachedAsset(ResourceID id, Dictionary<string, string> properties)
        {
            var extension = Asset.ExtensionFromID(id);
            return GetOrCreateCachedAsset(id, properties, extension);
        }

        public Asset GetOrCreateCachedAsset(ResourceID id, string extension)
        {
            return GetOrCreateCachedAsset(id, new Dictionary<string, string>(), extension);
        }

        /// <summary>
        /// The properties and extension are used only when the ID is not yet cached. An existing
        /// asset is returned unchanged.
        /// </summary>
        public Asset GetOrCreateCachedAsset(ResourceID id, Dictionary<string, string> properties, string extension)
        {
            Asset assetToReturn;
            if (!assetCache.TryGetValue(id, out assetToReturn))
            {
                assetToReturn = new Asset(id, extension, properties);
                CacheAsset(assetToReturn);
            }
            return assetToReturn;
        }

        public IEnumerable<ResourceID> GetChildIds(ResourceID id)
        {
            if (id.IsEmpty)
            {
                return new List<ResourceID>();
            }

            Asset loadedAsset = this.LoadAsset(id);

            if (loadedAsset != null)
            {
                // Returns the asset's own Children collection, so later scans or removals show
                // through it.
                return loadedAsset.Children;
            }

            return new List<ResourceID>();
        }

        public IEnumerable<Asset> LoadChildren(ResourceID id)
        {
            if (id.IsEmpty)
            {
                return new List<Asset>();
            }

            Asset loadedAsset = this.LoadAsset(id);
            if (loadedAsset == null)
            {
                return new List<Asset>();
            }
            // Lazy: each child is loaded only when the sequence is enumerated. Children whose
            // files have vanished come back null and are filtered out.
            return loadedAsset.Children.Select(LoadAsset).Where(childAsset => childAsset != null);
        }

        /// <summary>
        /// Recursion re-enters factoryModificationLock on the same thread, which Monitor allows.
        /// The whole subtree is therefore removed under one lock hold.
        /// </summary>
        public void RemoveFromCache(ResourceID id)
        {
            lock (factoryModificationLock)
            {
                Asset assetToRemove;
                if (assetCache.TryRemove(id, out assetToRemove))
                {
                    // remove all its children too, since they'll have no parent any more
                    foreach (var c in assetToRemove.Children.ToArray())
                    {
                        RemoveFromCache(c);
                    }
                }
                // The parent is detached even when the ID itself was not cached.
                ResourceID id_parent = id.GetParentResourceID();
                Asset parent_asset;
                if (assetCache.TryGetValue(id_parent, out parent_asset))
                {
                    parent_asset.Children.Remove(id);
                }
            }
        }

        public bool HasAsset(ResourceID id)
        {
            return assetCache.ContainsKey(id);
        }

        public bool HasParent(ResourceID id)
        {
            ResourceID id_parent = id.GetParentResourceID();

            // A parent whose ID string ends in ':' counts as present without being cached.
            if (id_parent.ToString().EndsWith(":")) // Parent is directory
            {
                return true;
            }
            return HasAsset(id_parent);
        }

        public bool IsIncluded(string extension)
        {
            return IncludedResourceTypes.Contains(extension.ToLowerInvariant());
        }

        public IEnumerable<ResourceID> GetLoadedResourceIds()
        {
            return assetCache.Keys;
        }

        public IEnumerable<Asset> GetLoadedAssets()
        {
            return assetCache.Values;
        }

        private void GetMetaData(Asset asset)
        {
            // The file-system scan runs first. Its FileNotFoundException or
            // DirectoryNotFoundException reaches LoadAsset before the resource database is
            // queried.
            GetFileSystemMetadata(asset);
            GetResourceDatabaseMetadata(asset);
        }

        private void GetFileSystemMetadata(Asset asset)
        {
            string filePath;
            // Polls every 100 ms with no retry limit while the file is held locked. The
            // caller holds the asset's lock the whole time, so other loads of this ID wait too.
            while (!AssetReadyForReading(asset.ID, out filePath))
            {
                TraceSink.TraceInfo("AssetBrowser", string.Format("Delaying scan while resource is locked : {0}", asset.ID));
                Thread.Sleep(100);
            }

            // File.GetAttributes on a vanished path raises the not-found exceptions that LoadAsset
            // turns into eviction.
            FileAttributes attr = File.GetAttributes(filePath);
            bool isDirectory = ((attr & FileAttributes.Directory) == FileAttributes.Directory);

            if (!isDirectory)
            {
                return;
            }

            // Each included entry is both recorded as a child and cached as a fresh Asset. That
            // fresh Asset replaces any instance already cached under the same ID.
            IEnumerable<string> children = Directory.EnumerateFileSystemEntries(filePath);
            foreach (string c in children)
            {
                ResourceID child_id = Singleton<ResourceDatabase>.Instance.ConvertFilePathToResourceID(c);
                if (IsIncluded(child_id.Extension))
                {
                    asset.Children.Add(child_id);

                    Asset new_asset = new Asset(child_id);
                    CacheAsset(new_asset);
                }
            }
        }

        private void GetResourceDatabaseMetadata(Asset asset)
        {
            // Extensionless IDs and container entries have no scan data to query, so they keep
            // only their file-system children.
            if (asset.ID.Extension == "")
            {
                return;
            }
            if (asset.IsContainerEntry)
            {
                return;
            }

            ResourceScanData data = Singleton<ResourceDatabase>.Instance.GetResourceScanData(asset.ID);

            if (data == null)
            {
                return;
            }

            // Sub-resources become children with their scan properties. For example, a resource
            // with three sub-resources, two of them of included types, gains two children.
            foreach (SubResourceScanData c in data.subResources)
            {
                if (IsIncluded(c.id.Extension))
                {
                    asset.Children.Add(c.id);
                    Asset new_asset = new Asset(c.id, c.properties);
                    CacheAsset(new_asset);
                }
            }
        }

        private void CacheAsset(Asset newAsset)
        {
            // The indexer overwrites, so the most recently created Asset for an ID wins.
            this.assetCache[newAsset.ID] = newAsset;
        }

        /// <summary>
        /// Opening the file for read and closing it at once probes whether another process holds
        /// it. An IOException reports not ready, which makes the caller retry. Lack of permission,
        /// a non-existent file or an empty path all report ready, so the scan goes ahead.
        /// </summary>
        private bool AssetReadyForReading(ResourceID id, out string filePath)
        {
            filePath = string.Empty;
            try
            {
                filePath = Singleton<ResourceDatabase>.Instance.ConvertResourceIDToFilePath(id);
                if (!string.IsNullOrEmpty(filePath))
                {
                    FileInfo fi = new FileInfo(filePath);
                    if (fi.Exists)
                    {
                        using (fi.OpenRead())
                        {

                        }
                    }
                }
            }
            catch (IOException)
            {
                return false;
            }
            // the file was found but couldn't be accessed
            catch (UnauthorizedAccessException)
            {
                return true;
            }
            return true;
        }
    }
}
