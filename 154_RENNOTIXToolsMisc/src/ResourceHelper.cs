/*
 * Caches, for one source resource, two kinds of information taken from the singleton
 * ResourceDatabase: a property dictionary read from a scan resource derived from the resource's
 * root, and whether derived "pc" resources exist. Both are loaded lazily on first query and kept
 * current through monitor IDs: when the database signals a reload, the monitor is released and the
 * data is either reloaded or dropped from the cache, and DataChanged is raised so listeners query
 * again. Load callbacks are re-posted to the main dispatcher before they touch cached state.
 * Subclasses supply the derived extension and can react when the property dictionary is replaced.
 */
using System;
using System.Collections.Generic;
using System.IO;
using RENNOTIX.Tools.G2Utility;
using RENNOTIX.Tools.Resource;
using RENNOTIX.Tools.Base;
using RENNOTIX.Tools.Connection;

namespace RENNOTIX.Tools.Misc
{
    public class ResourceHelper: IDisposable
    {
        public void Dispose()
        {
            Dispose(true);
        }

        /// <summary>
        /// Raised after scan data reloads, after a derived existence check completes, and after a
        /// derived entry is dropped; the argument is always Resource, the source id.
        /// </summary>
        public event GenericDelegates.VoidFunc<ResourceID> DataChanged;

        protected ResourceID resource;
        /// <summary>
        /// Null until the first GetResourceProperty call makes LoadScanData fill it.
        /// </summary>
        private Dictionary<string, string> cachedResourceProperties;
        /// <summary>
        /// Keyed by derived "pc" resource id; DerivedResourceExists adds entries and
        /// OnResourceReload removes them.
        /// </summary>
        private Dictionary<ResourceID, ResourceCacheElement> cachedResourceInfos = new Dictionary<ResourceID, ResourceCacheElement>();
        /// <summary>
        /// -1 means no scan monitor is held: before the first load, and between
        /// OnScanDataNeedsReload and OnScanDataReloaded.
        /// </summary>
        private int scanDataMonitorID = -1;

        private class ResourceCacheElement
        {
            /// <summary>
            /// Stays false until OnResourceLoaded runs, so a first query reports false.
            /// </summary>
            public bool exists;
            public int reloadMonitorID;
        }

        internal ResourceHelper(ResourceID resource)
        {
            G2Debug.Assert(resource != null);

            this.resource = resource;
        }

        protected void Dispose(bool disposing)
        {
            // A RemoteCallException while releasing monitors is swallowed so the cache is still
            // cleared afterwards.
            try
            {
                if (scanDataMonitorID != -1)
                {
                    Singleton<ResourceDatabase>.Instance.ReleaseMonitoredResource(scanDataMonitorID);
                    cachedResourceProperties = null;
                }

                // Entries whose load has not completed still hold the ID returned by
                // BeginLoadMonitoredResource.
                foreach (ResourceCacheElement element in cachedResourceInfos.Values)
                {
                    int monitorID = element.reloadMonitorID;

                    if (monitorID != -1)
                    {
                        Singleton<ResourceDatabase>.Instance.ReleaseMonitoredResource(monitorID);
                    }
                }
            }
            catch (RemoteCallException)
            {
            }

            cachedResourceInfos.Clear();
            GC.SuppressFinalize(this);
        }

        ~ResourceHelper()
        {
            Dispose(false);
        }

        /// <summary>
        /// Loads the scan data on first use; a name with no entry yields "" rather than null.
        /// </summary>
        protected string GetResourceProperty(string propertyName)
        {
            if (cachedResourceProperties == null)
            {
                LoadScanData();
            }

            string retVal;
            if (!cachedResourceProperties.TryGetValue(propertyName, out retVal))
            {
                return "";
            }

            return retVal;
        }

        private void LoadScanData()
        {
            // LoadScanData must run only while no scan monitor is held.
            G2Debug.Assert(scanDataMonitorID == -1);

            Stream scanStream;
            // The scan id is derived from resource.Root, so helpers sharing a root read the same
            // scan resource; GetResourceProperties picks this resource's properties out of it.
            scanDataMonitorID = Singleton<ResourceDatabase>.Instance.LoadMonitoredResource(resource.Root.CreateDerivedResourceID("pc_scan"), out scanStream);
            UpdateCachedResourceProperties(Singleton<ResourceDatabase>.Instance.GetResourceProperties(scanStream, resource));

            if (scanStream != null)
            {
                scanStream.Close();
                scanStream = null;
            }

            // Monitoring starts only after the properties are cached, so a reload callback finds
            // scanDataMonitorID already set.
            Singleton<ResourceDatabase>.Instance.BeginMonitoring(scanDataMonitorID, OnScanDataNeedsReload);
        }

        private void OnScanDataNeedsReload(ResourceID id, int monitorID)
        {
            G2Debug.Assert(scanDataMonitorID == monitorID);

            Singleton<ResourceDatabase>.Instance.ReleaseMonitoredResource(scanDataMonitorID);
            // The ID stays -1 until the asynchronous reload reports the new monitor in
            // OnScanDataReloaded.
            scanDataMonitorID = -1;
            Singleton<ResourceDatabase>.Instance.BeginLoadMonitoredResource(id, OnScanDataReloaded);
        }

        private void OnScanDataReloaded(ResourceLoadedCallbackInfo info)
        {
            // Re-posts itself to the main dispatcher so the cached state and DataChanged handlers
            // are touched on that thread only.
            if (RemoteCallManager.GetMainDispatcher().InvokeRequired)
            {
                RemoteCallManager.GetMainDispatcher().BeginInvoke(new Action(() => OnScanDataReloaded(info)));
                return;
            }

            Stream scanStream = null;

            scanDataMonitorID = info.monitorID;

            try
            {
                StreamUtil.TryOpen(info.path, out scanStream);
                UpdateCachedResourceProperties(Singleton<ResourceDatabase>.Instance.GetResourceProperties(scanStream, resource));

                // TryOpen may leave scanStream null, so it is closed only if it was opened.
                if (scanStream != null)
                {
                    scanStream.Close();
                    scanStream = null;
                }

                RaiseDataChanged();
            }
            finally
            {
                // In finally so monitoring resumes even if reading the properties or a DataChanged
                // handler throws.
                Singleton<ResourceDatabase>.Instance.BeginMonitoring(scanDataMonitorID, OnScanDataNeedsReload);
            }
        }

        public ResourceID Resource
        {
            get
            {
                return resource;
            }
        }

        public ResourceID GetDerivedPCResourceID(string packArguments)
        {
            // Combines the subclass extension, the pack arguments and "pc" into the derived id.
            return resource.CreateDerivedResourceID(GetDerivedExtension(), packArguments, "pc");
        }

        public bool DerivedResourceExists()
        {
            return DerivedResourceExists("");
        }

        protected virtual string GetDerivedExtension()
        {
            // The base class has no derived extension; subclasses override this.
            G2Debug.Fail("Unknown extension");
            return "";
        }

        /// <summary>
        /// The first call for an id creates a cache entry, starts an asynchronous load and returns
        /// false. When the load finds the file, DataChanged is raised and the next call returns
        /// true.
        /// </summary>
        public bool DerivedResourceExists(string packArguments)
        {
            ResourceID derivedPCResource = GetDerivedPCResourceID(packArguments);

            if (cachedResourceInfos.ContainsKey(derivedPCResource))
            {
                return cachedResourceInfos[derivedPCResource].exists;
            }

            ResourceCacheElement cacheElement = new ResourceCacheElement();
            // Stored before the load starts so that OnResourceLoaded can look the entry up by
            // info.id.
            cachedResourceInfos[derivedPCResource] = cacheElement;
            cacheElement.reloadMonitorID = Singleton<ResourceDatabase>.Instance.BeginLoadMonitoredResource(derivedPCResource, OnResourceLoaded);

            return cacheElement.exists;
        }

        protected virtual void BeforePropertiesChange(Dictionary<string, string> resourceProperties)
        {
        }

        protected virtual void AfterPropertiesChange(Dictionary<string, string> resourceProperties)
        {
        }

        protected void RaiseDataChanged()
        {
            if (DataChanged != null)
            {
                DataChanged(Resource);
            }
        }

        private void OnResourceLoaded(ResourceLoadedCallbackInfo info)
        {
            if (RemoteCallManager.GetMainDispatcher().InvokeRequired)
            {
                RemoteCallManager.GetMainDispatcher().BeginInvoke(new Action(() => OnResourceLoaded(info)));
                return;
            }

            Singleton<ResourceDatabase>.Instance.BeginMonitoring(info.monitorID, OnResourceReload);

            ResourceCacheElement cacheElement = cachedResourceInfos[info.id];

            // A null path counts as missing; otherwise the file's presence on disk decides.
            if (info.path == null)
            {
                cacheElement.exists = false;
            }
            else
            {
                FileInfo fi = new FileInfo(info.path);
                cacheElement.exists = fi.Exists;
            }

            RaiseDataChanged();
        }

        /// <summary>
        /// Drops the entry so the next DerivedResourceExists starts a fresh load; DataChanged tells
        /// listeners to ask again.
        /// </summary>
        private void OnResourceReload(ResourceID id, int monitorID)
        {
            G2Debug.Assert(cachedResourceInfos[id].reloadMonitorID == monitorID);

            Singleton<ResourceDatabase>.Instance.ReleaseMonitoredResource(monitorID);
            cachedResourceInfos.Remove(id);
            RaiseDataChanged();
        }

        private void UpdateCachedResourceProperties(Dictionary<string, string> properties)
        {
            // The hooks receive the old dictionary, which is null on the first load, and then the
            // new one.
            BeforePropertiesChange(cachedResourceProperties);
            cachedResourceProperties = properties;
            AfterPropertiesChange(cachedResourceProperties);
        }
    }
}
