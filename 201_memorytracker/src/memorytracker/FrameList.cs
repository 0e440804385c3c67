using System;
using System.Linq;

namespace memorytracker
{
    /// <summary>
    /// A call stack: the frame addresses of one allocation or free, leaf first. Equal stacks are
    /// shared (see Processor.GetCanonicalStackInstance), so the categorization caches kept on it
    /// serve every allocation with this stack.
    /// </summary>
    [Serializable]
    public sealed class FrameList
    {
        private readonly ulong[] frames;
        private readonly int hashCode;

        [NonSerialized] private DomainName cachedDomainName;
        [NonSerialized] private int cachedPoolIndex = -1;
        [NonSerialized] private uint cachedScopeID;
        [NonSerialized] private int cachedDomainID = -1;

        public FrameList(ulong[] frames)
        {
            this.frames = frames ?? new ulong[0];
            int hash = this.frames.Length;
            foreach (ulong frame in this.frames)
                hash = unchecked(hash * 31 + frame.GetHashCode());
            hashCode = hash;
        }

        public FrameList(FrameList other)
            : this(other.frames)
        {
        }

        public ulong[] Frames
        {
            get { return frames; }
        }

        public DomainName CachedDomainName
        {
            get { return cachedDomainName; }
            set { cachedDomainName = value; }
        }

        public int CachedPoolIndex
        {
            get { return cachedPoolIndex; }
            set { cachedPoolIndex = value; }
        }

        public uint CachedScopeID
        {
            get { return cachedScopeID; }
            set { cachedScopeID = value; }
        }

        /// <summary>
        /// The stack's domain in DomainStatistics; -1 until resolved.
        /// </summary>
        public int CachedDomainID
        {
            get { return cachedDomainID; }
            set { cachedDomainID = value; }
        }

        public override bool Equals(object obj)
        {
            var other = obj as FrameList;
            return other != null && hashCode == other.hashCode && frames.SequenceEqual(other.frames);
        }

        public override int GetHashCode()
        {
            return hashCode;
        }
    }
}
