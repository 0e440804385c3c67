using System.Collections.Generic;
using RENNOTIX.Tools.G2Utility;
using RENNOTIX.Tools.Base;

namespace RENNOTIX.Base.Model.Budgets
{
    /// <summary>
    /// Stores the configured maximum capacities for runtime resource owners on individual out of memory pools.
    /// Not thread safe - use single threaded only.
    /// </summary>
    public class Budget
    {
        readonly ResourceID root;
        readonly BudgetConfiguration config;
        /// <summary>
        /// One matrix is cached per platform and built on first request, which is why this class is
        /// single-threaded only.
        /// </summary>
        readonly Dictionary<TargetPlatformID, BudgetMatrix> matrices = new Dictionary<TargetPlatformID, BudgetMatrix>();

        /// <summary>
        /// Returns the capacity for the specified owner on the specified system.
        /// </summary>
        /// <param name="platform">The platform of the out-of-memory pool.</param>
        /// <param name="pool">The out-of-memory pool.</param>
        /// <param name="owner">The runtime resource owner to query for.</param>
        public StorageSize GetAmount(TargetPlatformID platform, PoolID pool, RuntimeResourceOwnerID? owner)
        {
            // A specific owner reads one matrix cell. A null owner returns the sum over every
            // value of RuntimeResourceOwnerID in that pool.
            if (owner != null)
            {
                return GetMatrix(platform)[pool, (RuntimeResourceOwnerID)owner];
            }

            StorageSize size = new StorageSize();
            foreach (RuntimeResourceOwnerID id in System.Enum.GetValues(typeof(RuntimeResourceOwnerID)))
            {
                // Owners with no configured amount contribute zero to the total.
                size += GetMatrix(platform)[pool, id];
            }

            return size;
        }

        /// <summary>
        /// Returns whether global resources should be included in the budget or not.
        /// </summary>
        public bool IncludeGlobalResources { get { return GetIncludeGlobalResources(root); } }

        /// <summary>
        /// Returns whether global resources should be included in the budget or not based on the specified scope.
        /// </summary>
        public static bool GetIncludeGlobalResources(ResourceID root)
        {
            // Global resources count for any scope except a template root. An empty scope counts
            // them.
            return !IsTemplate(root);
        }

        /// <summary>
        /// Returns the scope of the budget.
        /// </summary>
        public ResourceID Root
        {
            get { return root; }
        }

        /// <summary>
        /// Creates a new budget based on the specified budget configuration and scope root resource ID.
        /// </summary>
        /// <param name="config">The budget configuration.</param>
        /// <param name="root">The root resource ID to select the correct budget from the configuration. If this parameter is null, the default configuration is used.</param>
        public Budget(BudgetConfiguration config, ResourceID root)
        {
            // The root must be a non-derived ID, because template detection reads its extension.
            G2Debug.Assert(root == null || root.IsEmpty || !root.IsDerived);
            this.config = config;
            // A null root is stored as the empty ID, so the default configuration applies and no
            // override scope is needed.
            this.root = root ?? ResourceID.Empty;
        }

        private BudgetMatrix GetMatrix(TargetPlatformID platform)
        {
            BudgetMatrix matrix;
            if (!this.matrices.TryGetValue(platform, out matrix))
    	    {
                // The matrix is built from the configuration at first use. Later changes to the
                // configuration are not seen for a platform that is already cached.
                this.matrices[platform] = matrix = new BudgetMatrix(this.config, this.root, platform);
            }

            return matrix;
        }

        private static bool IsTemplate(ResourceID resourceID)
        {
            if (resourceID.IsNullOrEmpty())
            {
                return false;
            }

            G2Debug.Assert(!resourceID.IsDerived);
            // Template detection is by extension alone and ignores case, so "X.TEMPLATE" also
            // counts as a template.
            return resourceID.Extension.Equals("template", System.StringComparison.OrdinalIgnoreCase);
        }
    }
}
