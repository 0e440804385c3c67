using System.Collections.Generic;
using RENNOTIX.Tools.G2Utility;
using RENNOTIX.Tools.Base;

namespace RENNOTIX.Base.Model.Budgets
{
    /// <summary>
    /// Stores the connections between a resource type and the pool used for allocating memory to resource of
    /// that type.
    /// </summary>
    public sealed class ResourceTypePoolInfo
    {
        class PoolConfig
        {
            public readonly List<string> typeAllocations = new List<string>();
        }

        readonly Dictionary<TargetPlatformID, Dictionary<PoolID, PoolConfig>> pools = new Dictionary<TargetPlatformID, Dictionary<PoolID, PoolConfig>>();
        readonly Dictionary<TargetPlatformID, Dictionary<string, List<PoolID>>> typeAllocations = new Dictionary<TargetPlatformID, Dictionary<string, List<PoolID>>>();

        /// <summary>
        /// Creates a new "pool to resource type" information based on the specified budget configuration.
        /// </summary>
        /// <param name="config">The configuration to extract the budget from.</param>
        public ResourceTypePoolInfo(BudgetConfiguration config)
        {
            foreach (Platform platformConfig in config.Platforms)
            {
                ApplyPlatformConfiguration(platformConfig);
            }
        }

        /// <summary>
        /// Gets metrics for pools based on the specific system and video memory requirements of a resource.
        /// </summary>
        /// <param name="targetPlatformID">The platform to get resource type information for.</param>
        /// <param name="systemMemoryRequirement">How many bytes of system memory a resource should allocate.</param>
        /// <param name="videoMemoryRequirement">How many bytes of video memory a resource should allocate.</param>
        /// <returns>A filled in pool metrics if either of the memory requirements is not -1, otherwise  returns null.</returns>
        public static IDictionary<PoolID, StorageSize> GetPoolMetrics(TargetPlatformID targetPlatformID, long systemMemoryRequirement, long videoMemoryRequirement)
        {
            // A value of -1 means "unknown". When both values are unknown, the result is null
            // rather than an empty map.
            if(systemMemoryRequirement == -1 && videoMemoryRequirement == -1)
            {
                return null;
            }

            var poolMetrics = new Dictionary<PoolID, StorageSize>();

            if(systemMemoryRequirement != -1)
            {
                poolMetrics[PoolID.System] = new StorageSize(systemMemoryRequirement);
            }

            if(videoMemoryRequirement != -1)
            {
                poolMetrics[PoolID.GPU] = new StorageSize(videoMemoryRequirement);
            }

            return poolMetrics;
        }

        /// <summary>
        /// Gets metrics for pools based on the specific resource type and file size.
        /// </summary>
        /// <param name="targetPlatformID">The platform to get resource type information for.</param>
        /// <param name="type">The resource to count a resource file against memory pools for.</param>
        /// <param name="filesize">The size of the file in bytes.</param>
        public IDictionary<PoolID, StorageSize> GetPoolMetrics(TargetPlatformID targetPlatformID, string type, StorageSize filesize)
        {
            var poolMetrics = new Dictionary<PoolID, StorageSize>();

            // A null or empty type yields an empty map. It does not fall back to system memory.
            if(!string.IsNullOrEmpty(type))
            {
                foreach(var poolId in GetPools(targetPlatformID, type))
                {
                    // A type mapped to several pools is charged the full file size in each one.
                    poolMetrics[poolId] = filesize;
                }

                // Folder and type folder don't have file extensions. Safest place to account in would then be system memory.
                if(poolMetrics.Count == 0)
                {
                    poolMetrics[PoolID.System] = filesize;
                }
            }

            return poolMetrics;
        }

        private IEnumerable<PoolID> GetPools(TargetPlatformID targetPlatformID, string type)
        {
            Dictionary<string, List<PoolID>> types;
            List<PoolID> pools;
            // Type names are stored and looked up in upper case, so matching ignores case under
            // invariant rules.
            if(this.typeAllocations.TryGetValue(targetPlatformID, out types) && types.TryGetValue(type.ToUpperInvariant(), out pools))
            {
                return pools;
            }

            // An unmapped type or platform yields no pools. The caller then charges system memory.
            return new PoolID[0];
        }

        private void ApplyPlatformConfiguration(Platform platformConfig)
        {
            foreach (var poolConfig in platformConfig.Pools)
            {
                foreach (var typeConfig in poolConfig.TypeAllocations)
                {
                    // Every Platform entry is applied regardless of overrides. A pool listed twice
                    // adds the same type twice, which duplicates that pool in the lookup list.
                    AddType(platformConfig.Name, poolConfig.ID, typeConfig.Name.ToUpperInvariant());
                }
            }
        }

        private void AddType(TargetPlatformID targetPlatformID, PoolID pool, string type)
        {
            this.pools.GetValueOrAddNew(targetPlatformID).GetValueOrAddNew(pool).typeAllocations.Add(type);
            this.typeAllocations.GetValueOrAddNew(targetPlatformID).GetValueOrAddNew(type).Add(pool);
        }
    }
}
