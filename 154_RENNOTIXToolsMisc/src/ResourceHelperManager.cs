/*
 * Hands out one ResourceHelper per source resource for the whole process. A derived id is first
 * mapped to its source id. The manager then returns a cached helper, or creates one with a factory
 * chosen by extension, falling back to the plain ResourceHelper. Disposing the manager disposes
 * every helper it created.
 */
using System;
using System.Collections.Generic;
using RENNOTIX.Tools.G2Utility;

namespace RENNOTIX.Tools.Misc
{
    public sealed class ResourceHelperManager: IDisposable
    {
        /// <summary>
        /// The nested static constructor builds the single manager on the first access to Instance.
        /// </summary>
        private class InternalInstance
        {
            internal static readonly ResourceHelperManager Instance;

            static InternalInstance()
            {
                Instance = new ResourceHelperManager();
            }
        }

        private readonly Dictionary<ResourceID, ResourceHelper> resourceHelpers = new Dictionary<ResourceID, ResourceHelper>();
        private readonly Dictionary<string, ResourceHelperFactoryMethod> factoryDict = new Dictionary<string, ResourceHelperFactoryMethod>();

        private delegate ResourceHelper ResourceHelperFactoryMethod(ResourceID rid);

        private ResourceHelperManager()
        {
            // Keys are matched against resource.Extension with the dictionary's default
            // case-sensitive ordinal comparison.
            factoryDict.Add("xmdtake", rid => new AnimationResourceHelper(rid));
            factoryDict.Add("wav", rid => new WavResourceHelper(rid));
            factoryDict.Add("wwiseevent", rid => new RalbetroEventResourceHelper(rid));
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        private void Dispose(bool disposing)
        {
            // Helpers are disposed only on an explicit Dispose call, not from the finalizer.
            if (disposing)
            {
                foreach (ResourceHelper helper in resourceHelpers.Values)
                {
                    helper.Dispose();
                }
            }
        }

        ~ResourceHelperManager()
        {
            Dispose(false);
        }

        public static ResourceHelperManager Instance
        {
            get
            {
                return InternalInstance.Instance;
            }
        }

        public ResourceHelper GetResourceInfo(ResourceID resource)
        {
            // Normalising derived ids means a derived id and its source share one helper.
            if (resource.IsDerived)
            {
                resource = resource.SourceResourceID;
            }

            ResourceHelper retVal;
            if (resourceHelpers.TryGetValue(resource, out retVal))
            {
                return retVal;
            }

            ResourceHelperFactoryMethod factoryMethod;
            if (factoryDict.TryGetValue(resource.Extension, out factoryMethod))
            {
                retVal = factoryMethod(resource);
            }
            else
            {
                retVal = new ResourceHelper(resource);
            }

            // Cached helpers are never removed, so later calls for the same source return this
            // instance.
            resourceHelpers[resource] = retVal;
            return retVal;
        }
    }
}
