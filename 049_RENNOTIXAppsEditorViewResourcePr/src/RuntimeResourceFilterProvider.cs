/*
 * Decides which runtime resource graph nodes pass a filter, based on a partition and a switch that
 * turns partition matching off. Each property assignment notifies FilterChanged subscribers.
 * Filter wraps IsMatch, which reads the fields at call time, so a delegate fetched earlier follows
 * later changes.
 */
using System;
using RENNOTIX.Base.Model.Budgets;
using RENNOTIX.Base.Model.EngineResourceGraph;
using RENNOTIX.Tools.G2Utility;

namespace RENNOTIX.Apps.Editor.View.ResourceProfiler
{
    /// <summary>
    /// Filter provider for run-time resource graph.
    /// </summary>
    sealed class RuntimeResourceFilterProvider : IFilterProvider<IRuntimeResourceGraphNode>
    {
        /// <summary>
        /// Partition filter.
        /// </summary>
        public Partition PartitionFilter
        {
            get { return partitionFilter; }
            set
            {
                partitionFilter = value;
                // Raised on every assignment, even when the value is unchanged.
                RaiseFilterChanged();
            }
        }
        Partition partitionFilter = new Partition(EntityID.Empty, null);
        /// <summary>
        /// Change whether partitions are ignored.
        /// </summary>
        public bool IgnorePartitionFilter
        {
            get { return ignorePartitionFilter; }
            set
            {
                ignorePartitionFilter = value;
                RaiseFilterChanged();
            }
        }
        /// <summary>
        /// Starting true makes every node match until a caller turns this off.
        /// </summary>
        bool ignorePartitionFilter = true;

        /// <summary>
        /// Flag that filter has changed.
        /// </summary>
        public event Action FilterChanged;
        void RaiseFilterChanged()
        {
            // Invoking an event with no subscribers would throw, so it is skipped.
            if (FilterChanged != null)
                FilterChanged();
        }

        /// <summary>
        /// Filter for run-time resource nodes.
        /// </summary>
        public Func<IRuntimeResourceGraphNode, bool> Filter
        {
            get { return new Func<IRuntimeResourceGraphNode, bool>(IsMatch); }
        }

        bool IsMatch(IRuntimeResourceGraphNode node)
        {
            if (ignorePartitionFilter)
                return true;

            return node.IsPartOfPartition(partitionFilter);
        }
    }
}
