/*
 * Describes the platforms the tools build for and provides one shared registry of them. The
 * factory's constructor registers PC, Durango and PS4, all little endian, and links each to the
 * pools from PoolFactory that list its ID. Lookups work by enum ID or by name; the other enum
 * values have no entry.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace RENNOTIX.Tools.G2Utility
{
    public enum TargetPlatformID
    {
        /// <summary>
        /// The following members count up from here, so PC is 0, Durango 1, and so on.
        /// </summary>
        Unknown = -1,

        PC,
        Durango,
        PS4,
        ConsoleEditor,
        PS3,
        XBOX360,
    }
    public sealed class TargetPlatform
    {
        public TargetPlatformID ID => id;
        public string Name => name;
        public string Endianness => LittleEndian ? "little" : "big";
        public bool LittleEndian => endianness == G2Utility.Endianness.Little;
        /// <summary>
        /// The pool query is deferred, so it is re-run against PoolFactory.Instance.All each time
        /// this is enumerated.
        /// </summary>
        public IEnumerable<PoolID> Pools => pools;

        private readonly string name;
        private readonly Endianness endianness;
        private readonly TargetPlatformID id;
        private readonly IEnumerable<PoolID> pools;

        internal TargetPlatform(string name, Endianness endianness, TargetPlatformID id, IEnumerable<PoolID> pools)
        {
            this.name = name;
            this.endianness = endianness;
            this.id = id;
            this.pools = pools;
        }

        public override string ToString()
        {
            return string.Format("{0} ({1} endian)", name, endianness);
        }
    }
    public sealed class TargetPlatformFactory : Singleton<TargetPlatformFactory>
    {
        private readonly Dictionary<TargetPlatformID, TargetPlatform> targetPlatforms
            = new Dictionary<TargetPlatformID, TargetPlatform>();

        /// <summary>
        /// The dictionary indexer throws KeyNotFoundException for IDs that have no entry, such as
        /// PS3.
        /// </summary>
        public TargetPlatform this[TargetPlatformID index]
        {
            get
            {
                return targetPlatforms[index];
            }
        }
        /// <summary>
        /// The registered name is matched case-insensitively, because the input is lower-cased
        /// first, while the enum name is matched against the input exactly as given: "PS4" and
        /// "ps4" both find the PS4 entry. Unknown names throw.
        /// </summary>
        public TargetPlatform this[string index]
        {
            get
            {
                var targetString = index.ToLowerInvariant();

                foreach(var tp in targetPlatforms.Values)
                {
                    if(tp.Name == targetString || Enum.GetName(typeof(TargetPlatformID), tp.ID) == index)
                    {
                        return tp;
                    }
                }

                throw new IndexOutOfRangeException(string.Format("Unknown platform name '{0}'.", index));
            }
        }
        public IEnumerable<TargetPlatform> All
        {
            get
            {
                return targetPlatforms.Values;
            }
        }

        private TargetPlatformFactory()
        {
            AddTargetPlatform("pc", G2Utility.Endianness.Little, TargetPlatformID.PC);
            AddTargetPlatform("durango", G2Utility.Endianness.Little, TargetPlatformID.Durango);
            AddTargetPlatform("ps4", G2Utility.Endianness.Little, TargetPlatformID.PS4);
        }

        private void AddTargetPlatform(string name, Endianness endianness, TargetPlatformID id)
        {
            // find all pools for this platform...
            IEnumerable<PoolID> pools = PoolFactory.Instance
                .All
                .Where(pool => pool.TargetPlatformIDs.Contains(id))
                .Select(pool => pool.ID);

            targetPlatforms.Add(id, new TargetPlatform(name, endianness, id, pools));
        }
    }
}
