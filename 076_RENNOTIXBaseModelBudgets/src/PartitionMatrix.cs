using System.Collections.Generic;
using System.Linq;
using RENNOTIX.Tools.G2Utility;

namespace RENNOTIX.Base.Model.Budgets
{
    /// <summary>
    /// A matrix of partitions generated from a Cartesian product of a list of streaming state IDs and a list of template root IDs.
    /// This includes the Non-streamable special ID.
    /// </summary>
    public sealed class PartitionMatrix
    {
        readonly List<EntityID> streamingStateIDs = new List<EntityID>();
        readonly List<EntityID> templateRootIDs = new List<EntityID>();

        /// <param name="streamingStateIDs"> Must not contain Partition.AnyEntityID or null. If it is empty, the "Non-streamable" ID is inserted.</param>
        /// <param name="templateRootIDs"> Must not contain Partition.AnyEntityID or null. If it is empty, null is inserted.</param>
        public PartitionMatrix(IEnumerable<EntityID> streamingStateIDs, IEnumerable<EntityID> templateRootIDs)
        {
            this.streamingStateIDs.AddRange(streamingStateIDs);
            this.templateRootIDs.AddRange(templateRootIDs);
        }

        public IEnumerable<EntityID> StreamingStateIDs
        {
            get
            {
                // An empty input list still yields one row, so the product is never empty.
                if (streamingStateIDs.Count == 0)
                {
                    return new EntityID[] { EntityID.Empty };
                }
                else
                {
                    return streamingStateIDs;
                }
            }
        }

        public IEnumerable<EntityID> TemplateRootIDs
        {
            get
            {
                if (templateRootIDs.Count == 0)
                {
                    // A null template root means "no template root". The product then has one
                    // partition for each streaming state.
                    return new EntityID[] { null };
                }
                else
                {
                    return templateRootIDs;
                }
            }
        }

        public IEnumerable<Partition> Partitions
        {
            get
            {
                // There is one partition for each streaming state and template root pair,
                // streaming state first. For example, 2 states and 3 roots give 6 partitions. The
                // sequence is lazy, so partitions are rebuilt on every enumeration.
                return this.StreamingStateIDs.SelectMany(streamingStateID => GetPartitionsForTemplateRoots(streamingStateID));
            }
        }

        private IEnumerable<Partition> GetPartitionsForTemplateRoots(EntityID streamingStateID)
        {
            return from templateRootID in this.TemplateRootIDs
                   select new Partition(streamingStateID, templateRootID);
        }
    }
}
