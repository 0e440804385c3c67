using System;
using System.Collections.Generic;
using RENNOTIX.Tools.G2Utility;

namespace RENNOTIX.Base.Model.Budgets
{
    /// <summary>
    /// Extracts the storage size for each runtime resource owner on each out-of-memory pool based on the specified budget configuration and runtime resource id scope.
    /// Once created, this class is immutable, and thread-safe.
    /// </summary>
    internal class BudgetMatrix
    {
        private class PoolConfig
        {
            public readonly Dictionary<RuntimeResourceOwnerID, StorageSize> ownerConfig = new Dictionary<RuntimeResourceOwnerID, StorageSize>();
        }

        readonly Dictionary<PoolID, PoolConfig> pools = new Dictionary<PoolID, PoolConfig>();

        public StorageSize this[PoolID pool, RuntimeResourceOwnerID owner]
        {
            get
            {
                PoolConfig poolConfig;
                StorageSize size;
                if (this.pools.TryGetValue(pool, out poolConfig) && poolConfig.ownerConfig.TryGetValue(owner, out size))
                {
                    return size;
                }

                // A pool or owner with no entry has a budget of zero.
                return new StorageSize(0);
            }
        }

        /// <summary>
        /// Creates a new matrix based on the specified budget configuration and scope root runtime resource id.
        /// </summary>
        /// <param name="config">The configuration to extract the budget from.</param>
        /// <param name="root">The root resource id. The "longest" match is picked.</param>
        /// <param name="platform">The target platform to query for the budget for.</param>
        public BudgetMatrix(BudgetConfiguration config, ResourceID root, TargetPlatformID platform)
        {
            // Every matching Platform entry is applied in document order, so a later duplicate
            // entry overwrites amounts set by an earlier one.
            foreach (Platform platformConfig in config.Platforms)
            {
                if (platformConfig.Name != platform)
                {
                    continue;
                }

                ApplyPlatformConfiguration(platformConfig, overrideTarget: null);
            }

            var overrides = new List<Override>(config.Overrides);
            // Overrides are applied from the shortest scope to the longest, so the most specific
            // matching scope is applied last and wins. Scopes of equal length may be reordered,
            // because List.Sort is not stable.
            overrides.Sort((a, b) => a.Scope.ToString().Length.CompareTo(b.Scope.ToString().Length));

            foreach (Override overrideConfig in overrides)
            {
                // Matching compares string prefixes ignoring case, on whole path segments. A scope
                // "a/b" matches the root "a/b/c" but not "a/bc".
                if (!StartsWith(root, overrideConfig.Scope))
                {
                    continue;
                }

                foreach (Platform platformConfig in overrideConfig.Platforms)
                {
                    if (platformConfig.Name != platform)
                    {
                        continue;
                    }

                    ApplyPlatformConfiguration(platformConfig, root);
                }
            }
        }

        private void ApplyPlatformConfiguration(Platform platformConfig, ResourceID overrideTarget)
        {
            foreach (var poolConfig in platformConfig.Pools)
            {
                foreach (var ownerConfig in poolConfig.OwnerAllocations)
                {
                    // Overrides merge into the values already set, owner by owner. Owners not
                    // named by an override keep their earlier amount.
                    SetOwnerAmount(poolConfig.ID, ownerConfig.Name, ownerConfig.Amount);
                }
            }
        }

        private void SetOwnerAmount(PoolID pool, RuntimeResourceOwnerID owner, StorageSize amount)
        {
            PoolConfig poolConfig;
            if (!this.pools.TryGetValue(pool, out poolConfig))
            {
                this.pools[pool] = poolConfig = new PoolConfig();
            }

            // An amount of zero removes the entry instead of storing it. An override with a zero
            // amount therefore clears the inherited budget, and it reads back as zero.
            if (amount.Bytes != 0)
            {
                poolConfig.ownerConfig[owner] = amount;
            }
            else
            {
                poolConfig.ownerConfig.Remove(owner);    // Remove any previous entry
            }
        }

        private static bool StartsWith(ResourceID resourceID, ResourceID prefixResourceID)
        {
            string id = resourceID.ToString();
            string prefix = prefixResourceID.ToString();
            if (!id.StartsWith(prefix, StringComparison.OrdinalIgnoreCase))
            {
                return false;
            }

            return prefix.Length == 0 || id.Length == prefix.Length || prefix.EndsWith("/") || id[prefix.Length] == '/';
        }
    }
}
