/*
 * Immutable description of one partition for display, holding its full name and a shortened name.
 * MetricMatrix.GetStateInfos creates these, with the full name made of the distinct state names
 * joined together and the short name made of at least five leading characters.
 */
namespace RENNOTIX.ToolsBase.Model.StatisticsDB
{
    using RENNOTIX.Base.Model.Budgets;

    public sealed class PartitionInfo
    {
        private readonly Partition partition;
        private readonly string name;
        private readonly string shortName;

        public PartitionInfo(Partition partition, string name, string shortName)
        {
            this.partition = partition;
            this.name = name;
            this.shortName = shortName;
        }

        public string Name
        {
            get { return this.name; }
        }

        public string ShortName
        {
            get { return this.shortName; }
        }

        public Partition Partition
        {
            get { return this.partition; }
        }
    }
}
