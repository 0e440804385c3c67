/*
 * Holds storage-size figures indexed by scene, partition, platform, resource owner and a string
 * key, along with a display name and ID for each scene, partition and platform, and build results
 * for each scene and platform. The setters create intermediate dictionaries on demand. The size
 * indexer returns the default StorageSize whenever any level is missing. GetStateInfos turns the
 * stored state names into sorted PartitionInfo entries, each with a full name and a shortened name
 * that stays distinct from its siblings where possible. Each partition listed for a scene in the
 * size data needs state info set for it, because the name lookup indexes that map directly.
 */
namespace RENNOTIX.ToolsBase.Model.StatisticsDB
{
    using System;
    using System.Collections.Generic;
    using System.Linq;

    using RENNOTIX.Base.Model.Budgets;
    using RENNOTIX.Tools.G2Utility;

    public sealed class MetricMatrix
    {
        /// <summary>
        /// Results of one build of a scene for one platform.
        /// </summary>
        public sealed class BuildInfo
        {
            public BuildInfo(int autobuildID, int errorCount, int warningCount)
            {
                this.autobuildID = autobuildID;
                this.errorCount = errorCount;
                this.warningCount = warningCount;
            }

            /// <summary>
            /// Represents a missing build, with autobuild ID -1 and no errors or warnings.
            /// </summary>
            public BuildInfo()
                : this(-1, 0, 0)
            {
            }

            public int AutobuildID
            { get { return autobuildID; } }

            public int ErrorCount
            { get { return errorCount; } }

            public int WarningCount
            { get { return warningCount; } }

            private readonly int autobuildID;

            private readonly int errorCount;

            private readonly int warningCount;
        }

        public StorageSize this[TargetPlatformID targetPlatform, Partition partition, RuntimeResourceOwnerID ownerID, ResourceID sceneResourceID, string key]
        {
            get
            {
                Dictionary<Partition, Dictionary<TargetPlatformID, Dictionary<RuntimeResourceOwnerID, Dictionary<string, StorageSize>>>> partitionMap;
                Dictionary<TargetPlatformID, Dictionary<RuntimeResourceOwnerID, Dictionary<string, StorageSize>>> platformMap;
                Dictionary<RuntimeResourceOwnerID, Dictionary<string, StorageSize>> ownerMap;
                Dictionary<string, StorageSize> keyMap;
                StorageSize endSize;
                if (scenes.TryGetValue(sceneResourceID, out partitionMap)
                    && partitionMap.TryGetValue(partition, out platformMap)
                    && platformMap.TryGetValue(targetPlatform, out ownerMap)
                    && ownerMap.TryGetValue(ownerID, out keyMap)
                    && keyMap.TryGetValue(key, out endSize))
                {
                    return endSize;
                }
                return default(StorageSize);
            }

            set
            {
                // Each missing level from scene down to owner is created before the key is
                // assigned, and an existing value is overwritten.
                scenes.GetValueOrAddNew(sceneResourceID).GetValueOrAddNew(partition).GetValueOrAddNew(targetPlatform).GetValueOrAddNew(ownerID)[key] = value;
            }
        }

        public void SetStateInfo(TargetPlatformID targetPlatform, Partition partition, ResourceID sceneResourceID, long id, string name)
        {
            // A later call for the same scene, partition and platform replaces the earlier entry.
            states.GetValueOrAddNew(sceneResourceID).GetValueOrAddNew(partition)[targetPlatform] = new InternalPartitionInfo(name, id);
        }

        public void SetBuildInfo(TargetPlatformID targetPlatform, ResourceID sceneResourceID, int autobuildID, int errorCount, int warningCount)
        {
            builds.GetValueOrAddNew(sceneResourceID)[targetPlatform] = new BuildInfo(autobuildID, errorCount, warningCount);
        }

        public BuildInfo GetBuildInfo(TargetPlatformID targetPlatform, ResourceID sceneResourceID)
        {
            return builds.GetValueOrNew(sceneResourceID).GetValueOrNew(targetPlatform);
        }

        /// <summary>
        /// Only scenes that have at least one size entry are listed; scenes that have only state or
        /// build info are not.
        /// </summary>
        public IEnumerable<ResourceID> SceneResourceIDs
        {
            get { return scenes.Keys; }
        }

        public IEnumerable<Partition> GetPartitions(ResourceID sceneResourceID)
        {
            return scenes.GetValueOrNew(sceneResourceID).Keys;
        }

        private readonly Dictionary<ResourceID, Dictionary<TargetPlatformID, BuildInfo>> builds
            = new Dictionary<ResourceID, Dictionary<TargetPlatformID, BuildInfo>>();

        private readonly Dictionary<ResourceID, Dictionary<Partition, Dictionary<TargetPlatformID, InternalPartitionInfo>>> states = new Dictionary<ResourceID, Dictionary<Partition, Dictionary<TargetPlatformID, InternalPartitionInfo>>>();

        /// <summary>
        /// Keyed by scene, then partition, platform, owner and key; GetPartitions and
        /// SceneResourceIDs read their keys from here.
        /// </summary>
        private readonly Dictionary<ResourceID, Dictionary<Partition, Dictionary<TargetPlatformID, Dictionary<RuntimeResourceOwnerID, Dictionary<string, StorageSize>>>>> scenes
            = new Dictionary<ResourceID, Dictionary<Partition, Dictionary<TargetPlatformID, Dictionary<RuntimeResourceOwnerID, Dictionary<string, StorageSize>>>>>();

        /// <summary>
        /// Example: the full names "Forest" and "Field" share one leading character, so each needs
        /// a 2-character prefix to be unique. That is raised to the minimum of 5, giving the short
        /// names "Fores" and "Field". The result is sorted by full name.
        /// </summary>
        public IEnumerable<PartitionInfo> GetStateInfos(ResourceID sceneResourceID)
        {
            List<PartitionInfo> result = new List<PartitionInfo>();

            Dictionary<Partition, string> fullNames = new Dictionary<Partition, string>();
            // Full names are computed first, so each partition's prefix can be compared against
            // all of its siblings.
            foreach (Partition partition in this.GetPartitions(sceneResourceID))
            {
                fullNames[partition] = GetPartitionName(sceneResourceID, partition);
            }

            foreach (Partition partition in this.GetPartitions(sceneResourceID))
            {
                string fullName = fullNames[partition];
                // The length of the prefix that uniquely identifies the partition.
                int uniquePrefixLength = GetUniquePrefixLength(fullName,
                    fullNames.Values);

                // The name we would like to show. Minimum length 5.
                int desiredNameLength = Math.Max(uniquePrefixLength, 5);

                // Shorten the name if possible.
                string shortName = fullName.Substring(0,
                    Math.Min(desiredNameLength, fullName.Length));

                result.Add(new PartitionInfo(partition, fullName, shortName));
            }

            result.Sort(delegate(PartitionInfo a, PartitionInfo b)
            {
                return a.Name.CompareTo(b.Name);
            });

            return result;
        }

        /// <summary>
        /// Returns 1 plus the longest common prefix with any other name, and at least 1. Names
        /// identical to this one, including itself, are skipped, so partitions with the same full
        /// name end up with the same short name.
        /// </summary>
        private int GetUniquePrefixLength(string name, IEnumerable<string> otherNames)
        {
            int result = 1;
            foreach (string otherName in otherNames)
            {
                if (name == otherName)
                {
                    continue;
                }

                int commonPrefixLength = StringUtil.GetCommonPrefixLength(name, otherName);
                result = Math.Max(result, commonPrefixLength + 1);
            }
            return result;
        }

        private string GetPartitionName(ResourceID sceneResourceID, Partition partition)
        {
            List<string> names = new List<string>();
            // Throws KeyNotFoundException if SetStateInfo was never called for this scene and
            // partition. Duplicate names across platforms are kept once, in the order the
            // dictionary enumerates them, and joined with ", ".
            foreach (InternalPartitionInfo stateInfo in states[sceneResourceID][partition].Values)
            {
                if (!names.Contains(stateInfo.name))
                {
                    names.Add(stateInfo.name);
                }
            }
            return StringUtil.Join(", ", names);
        }

        private struct InternalPartitionInfo
        {
            public InternalPartitionInfo(string name, long id)
            {
                this.name = name;
                this.id = id;
            }

            public readonly string name;

            public readonly long id;
        }
    }
}
