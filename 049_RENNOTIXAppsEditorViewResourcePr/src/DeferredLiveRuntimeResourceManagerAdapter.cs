/*
 * Holds back additions and removals of temporary resource references and passes them to a
 * LiveRuntimeResourceManager in one batch.
 */
using System.Collections.Generic;
using RENNOTIX.Tools.G2Utility;

namespace RENNOTIX.Apps.Editor.View.ResourceProfiler
{
    internal sealed class DeferredLiveRuntimeResourceManagerAdapter
    {
        private readonly LiveRuntimeResourceManager manager;
        private readonly Dictionary<ResourceID, DiffList<TemporaryResourceReference>> modifiedResources = new Dictionary<ResourceID,DiffList<TemporaryResourceReference>>();

        public DeferredLiveRuntimeResourceManagerAdapter(LiveRuntimeResourceManager manager)
        {
            this.manager = manager;
        }

        /// <summary>
        /// Hands every pending DiffList, keyed by resource ID, to UpdateUsers in one call and then
        /// empties the dictionary. Nothing reaches the manager until this runs.
        /// </summary>
        public void Flush()
        {
            manager.UpdateUsers(modifiedResources);
            modifiedResources.Clear();
        }

        public void AddRuntimeResource(TemporaryResourceReference r)
        {
            GetDiffList(r.Target.ID).Add(r);
        }

        public void RemoveRuntimeResource(TemporaryResourceReference r)
        {
            GetDiffList(r.Target.ID).Remove(r);
        }

        /// <summary>
        /// Creates an empty DiffList the first time a resource ID is seen, so later adds and
        /// removes for that ID go into the same list.
        /// </summary>
        private DiffList<TemporaryResourceReference> GetDiffList(ResourceID resourceID)
        {
            DiffList<TemporaryResourceReference> diffList;
            if (!modifiedResources.TryGetValue(resourceID, out diffList))
                modifiedResources[resourceID] = diffList = new DiffList<TemporaryResourceReference>();

            return diffList;
        }
    }
}
