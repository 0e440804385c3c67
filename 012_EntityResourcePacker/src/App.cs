using System;
using System.IO;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using RENNOTIX.Tools.Resource;
using RENNOTIX.Tools.G2Utility;


namespace EntityResourcePacker
{
    class App : IResourcePacker
    {
        public bool PackResource(IResourcePackerContext context, ResourceID source, ResourceID target, Dictionary<string, string> options)
        {
            // The options must contain "t"; otherwise the indexer throws KeyNotFoundException.
            string targetPlatformName = options["t"];
            bool bLittleEndian = Singleton<TargetPlatformFactory>.Instance[targetPlatformName].LittleEndian;

            //----------------------------------------------------------
            // Create a dependent resource ID using the transformed id

            ResourceID derivedId = Singleton<ResourceDatabase>.Instance.CreateDerivedResourceID(source, targetPlatformName + "_entitytype");

            //----------------------------------------------------------
            // Load all resources that we reference directly or indirectly

            // Load all referenced resources into a helper structure
            var resourceSet = new ResourceSet(derivedId, target, bLittleEndian);

            // Wait for all resources to be loaded
            resourceSet.WaitForResources();

            //----------------------------------------------------------
            // Create and write outgoing resource

            // Create resource header, which references our derived resource as well as any other resources
            // that we reference directly or indirectly and that doesn't reside on the streaming heap
            var header = new ResourceHeader("ERES", targetPlatformName);

            // Add reference to derived id
            header.AddReferencedResource(derivedId);

            // Add references to all non-streaming referenced resources in a sorted order (in order to get a deterministic result)
            foreach (var resource in resourceSet.GetResources().OrderBy(kv => kv.Key))
            {
                // Key is resource id, Value is set to true if the resource is on the non-streaming heap
                if (resource.Value)
                    header.AddReferencedResource(resource.Key);
            }

            // Register added resources with dynamic dependencies
            Singleton<ResourceDatabase>.Instance.RegisterDynamicDependencies(resourceSet.GetResources().Keys);

            // The written resource holds only the header, so the data size is zero.
            using (var hResource = Singleton<ResourceDatabase>.Instance.CreateResource(target))
            {
                // Write header to stream
                header.DataSize = 0;
                header.WriteToStream(hResource, bLittleEndian);
            }

            return true;
        }
    }


    /// <summary>
    /// Collects the resource graph reachable from a root id, loading asynchronously and following
    /// only non-streaming references.
    /// </summary>
    class ResourceSet
    {
        // Set of visited resources (we'll filter away dupes)
        private HashSet<ResourceID> visitedResources = new HashSet<ResourceID>();
        
        // Dictionary of loaded resources. (All resources on our non-streaming heap, plus their direct dependencies)
        // Value is set to true if the dictionary key is on our non-streaming heap
        private Dictionary<ResourceID, bool> resources = new Dictionary<ResourceID, bool>();
        private bool bLittleEndian;
        private long loadCount;
        private object finishedObject = new object();
        private bool finished;

        private ResourceID targetId;

        public ResourceSet(ResourceID rootId, ResourceID targetId, bool bLittleEndian)
        {
            this.bLittleEndian = bLittleEndian;
            this.targetId = targetId;
            StartLoading(rootId);
        }

        public void WaitForResources()
        {
            lock (finishedObject)
            {
                // Loop on the flag rather than trusting a single wake-up, so Wait is only left
                // once the last load has finished.
                while (!finished)
                    Monitor.Wait(finishedObject);
            }
        }

        /// <summary>
        /// Only complete after WaitForResources has returned.
        /// </summary>
        public Dictionary<ResourceID, bool> GetResources()
        {
            return resources;
        }

        private void StartLoading(ResourceID id)
        {
            // The check and the add must happen under one lock, so each id is loaded and counted
            // exactly once even when callbacks race.
            lock (visitedResources)
            {
                if (visitedResources.Contains(id))
                    return; // Already visited

                // Mark id as visited
                visitedResources.Add(id);
            }

            // Count the load before starting it. The callback may run at once, and children are
            // counted inside their parent's callback before the parent's own decrement, so the
            // count only reaches zero once the whole graph is done.
            Interlocked.Increment(ref loadCount);
            
            using (new ResourceDatabase.PerThreadAncestorRegistrar(targetId))
            {
                Singleton<ResourceDatabase>.Instance.BeginLoadResource(id, OnResourceLoaded);
            }

        }

        private void OnResourceLoaded(ResourceLoadedCallbackInfo info)
        {
            // The decrement sits in finally so a failing load or a bad header still lets
            // WaitForResources return.
            try
            {
                // Stays false when there is no path or the file can't be read, so such resources
                // are recorded but left out of the output header.
                bool bOnNonStreamingHeap = false;

                if (info.path != null)
                {
                    using (var fs = new FileStream(info.path, FileMode.Open, FileAccess.Read, FileShare.Read))
                    {
                        if (fs.CanRead)
                        {
                            bOnNonStreamingHeap = true;

                            var header = new ResourceHeader(fs, bLittleEndian);

                            // Build the list of resources. We do not need to follow resources with the IsOnStreamHeap flag
                            // set since then there's no way to follow any outgoing references.
                            foreach (var reference in header.GetReferencedResources())
                            {
                                // Streaming references are not followed, so their dependencies
                                // never enter the set.
                                if (!header.GetReferenceFlags(reference).HasFlag(ResourceHeader.EResourceReferenceFlags.IsStreamingReference))
                                    StartLoading(reference);
                            }
                        }
                    }
                }

                lock (resources)
                {
                    // Guards the Add, which would throw on a duplicate key.
                    if (!resources.ContainsKey(info.id))
                        resources.Add(info.id, bOnNonStreamingHeap);
                }
            }
            finally
            {
                // Done? Pulse...
                if (Interlocked.Decrement(ref loadCount) == 0)
                    lock (finishedObject)
                    {
                        // Set the flag as well as pulsing, so a waiter that arrives after the
                        // pulse sees it and does not block.
                        finished = true;
                        Monitor.Pulse(finishedObject);
                    }
            }
        }
    }

}
