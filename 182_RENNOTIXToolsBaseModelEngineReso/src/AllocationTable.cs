/*
 * Records storage sizes in a three-level lookup keyed by streaming state name, then memory pool,
 * then resource. Writes go through the three-key indexer, which builds the outer levels on demand.
 * Reads fetch one size, test presence, gather distinct keys, or lazily list one resource's sizes
 * across states or pools. Missing entries read as default(StorageSize), so only HasAllocation
 * tells an absent entry from a stored default.
 */
using System.Collections.Generic;
using System.Linq;
using RENNOTIX.Base.Model.Budgets;
using RENNOTIX.Tools.G2Utility;

namespace RENNOTIX.ToolsBase.Model.EngineResourceGraphFile.MemoryTrackerAdapter
{
    public sealed class AllocationTable
    {
        /// <summary>
        /// A null state name makes the TryGetValue lookups here throw ArgumentNullException.
        /// </summary>
        private readonly Dictionary<string, Dictionary<MemoryTrackerPoolID, Dictionary<ResourceID, StorageSize>>> table = new Dictionary<string, Dictionary<MemoryTrackerPoolID, Dictionary<ResourceID, StorageSize>>>();

        /// <summary>
        /// True when any pool under the named state holds the resource, even with a default size;
        /// false for an unknown state.
        /// </summary>
        public bool HasAllocation(ResourceID resourceID, string streamingStateName)
        {
            Dictionary<MemoryTrackerPoolID, Dictionary<ResourceID, StorageSize>> streamingStateTable;
            if (!table.TryGetValue(streamingStateName, out streamingStateTable))
            {
                return false;
            }

            return streamingStateTable.Values.Any((poolTable) =>
            {
                return poolTable.ContainsKey(resourceID);
            });
        }


        public IEnumerable<ResourceID> GetAllResourceIDs()
        {
            // One resource can sit in several pools and states, so the set keeps it once; ToList
            // returns a snapshot unaffected by later writes.
            HashSet<ResourceID> resourceIDs = new HashSet<ResourceID>();

            foreach (Dictionary<MemoryTrackerPoolID, Dictionary<ResourceID, StorageSize>> streamingStateTable in table.Values)
            foreach (Dictionary<ResourceID, StorageSize> pool in streamingStateTable.Values)
            {
                resourceIDs.AddRange(pool.Keys);
            }

            return resourceIDs.ToList();
        }


        public IEnumerable<MemoryTrackerPoolID> GetAllPoolIDs()
        {
            HashSet<MemoryTrackerPoolID> poolIDs = new HashSet<MemoryTrackerPoolID>();

            foreach (Dictionary<MemoryTrackerPoolID, Dictionary<ResourceID, StorageSize>> streamingStateTable in table.Values)
            {
                poolIDs.AddRange(streamingStateTable.Keys);
            }

            return poolIDs.ToList();
        }


        public IEnumerable<string> GetAllStreamingStateNames()
        {
            // Returns the live key collection, so adding a state while enumerating it throws
            // InvalidOperationException.
            return table.Keys;
        }


        /// <summary>
        /// Each missing level returns default(StorageSize) at once, so reading never adds entries.
        /// </summary>
        public StorageSize this[ResourceID resourceID, string streamingStateName, MemoryTrackerPoolID poolID]
        {
            get
            {
                Dictionary<MemoryTrackerPoolID, Dictionary<ResourceID, StorageSize>> streamingStateTable;
                if (!table.TryGetValue(streamingStateName, out streamingStateTable))
                {
                    return default(StorageSize);
                }

                Dictionary<ResourceID, StorageSize> poolTable;
                if (!streamingStateTable.TryGetValue(poolID, out poolTable))
                {
                    return default(StorageSize);
                }
                
                StorageSize bytes;
                if (!poolTable.TryGetValue(resourceID, out bytes))
                {
                    return default(StorageSize);
                }

                return bytes;
            }
            set
            {
                Dictionary<MemoryTrackerPoolID, Dictionary<ResourceID, StorageSize>> streamingStateTable = table.GetValueOrAddNew(streamingStateName); 
                Dictionary<ResourceID, StorageSize> poolTable = streamingStateTable.GetValueOrAddNew(poolID); 
                // Overwrites any size already stored for this resource, state and pool.
                poolTable[resourceID] = value;
            }
        }


        /// <summary>
        /// An iterator, so nothing runs until enumeration. Example: sizes 4 under "Low" and 8 under
        /// "High" for one resource and pool yield ("Low", 4) and ("High", 8) in dictionary order,
        /// skipping states lacking either key.
        /// </summary>
        public IEnumerable<KeyValuePair<string, StorageSize>> this[ResourceID resourceID, MemoryTrackerPoolID poolID]
        {
            get
            {
                foreach (KeyValuePair<string, Dictionary<MemoryTrackerPoolID, Dictionary<ResourceID, StorageSize>>> streamingState in table)
                {
                    Dictionary<ResourceID, StorageSize> poolTable;
                    StorageSize size;
                    if (streamingState.Value.TryGetValue(poolID, out poolTable) && poolTable.TryGetValue(resourceID, out size))
                    {
                        yield return new KeyValuePair<string, StorageSize>(streamingState.Key, size);
                    }
                }
            }
        }
        

        /// <summary>
        /// An unknown state gives an empty sequence rather than throwing, though the check runs
        /// only once enumeration starts.
        /// </summary>
        public IEnumerable<KeyValuePair<MemoryTrackerPoolID, StorageSize>> this[ResourceID resourceID, string streamingStateName]
        {
            get
            {
                Dictionary<MemoryTrackerPoolID, Dictionary<ResourceID, StorageSize>> poolTable;
                if (!table.TryGetValue(streamingStateName, out poolTable))
                {
                    yield break;
                }

                foreach (KeyValuePair<MemoryTrackerPoolID, Dictionary<ResourceID, StorageSize>> pool in poolTable)
                {
                    StorageSize size;
                    if (pool.Value.TryGetValue(resourceID, out size))
                    {
                        yield return new KeyValuePair<MemoryTrackerPoolID, StorageSize>(pool.Key, size);
                    }
                }
            }
        }
    }
}
