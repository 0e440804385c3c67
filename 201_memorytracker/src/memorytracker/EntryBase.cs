/*
 * MemoryTreeRoot.Add walks one path down the tree and adds the allocation to each node on it: the
 * root, a DomainEntry for each part of its domain name, then the frame children of its stack.
 * Remove walks the same keys and takes the size back off. Each node keeps live Size and Count,
 * plus delta figures for the current update number. Nodes are created on first use and stay in the
 * dictionary even when emptied; Children and IsLeaf hide those with Count 0.
 */
using System.Collections.Generic;
using System.Linq;

namespace memorytracker
{
    /// <summary>
    /// A node of the memory tree: what is allocated under it now, and what changed since the last
    /// update of the tree. Children are keyed by a domain name part or by a stack frame address.
    /// </summary>
    public abstract class EntryBase : IMemoryTreeNode
    {
        /// <summary>
        /// Keys are either domain-part strings or boxed frame addresses; a string never equals a
        /// ulong, so the two kinds cannot collide.
        /// </summary>
        private readonly Dictionary<object, EntryBase> children = new Dictionary<object, EntryBase>();
        private uint deltaUpdateNumber;

        protected EntryBase(string name, IMemNode parent, IProcessor processor)
        {
            Name = name;
            Parent = parent;
            Processor = processor;
        }

        public string Name { get; private set; }

        public IMemNode Parent { get; private set; }

        /// <summary>
        /// The names from the root down to this node, separated by '/'.
        /// </summary>
        public string Path
        {
            get
            {
                var parent = Parent as EntryBase;
                // Example: a node "Mesh" under "Render" under the root gives "All/Render/Mesh".
                return parent == null ? Name : parent.Path + "/" + Name;
            }
        }

        protected IProcessor Processor { get; private set; }

        public ulong Size { get; private set; }

        public ulong Count { get; private set; }

        public ulong AvgSizeInt
        {
            // Integer division: Size 100 over Count 3 gives 33.
            get { return Count == 0 ? 0 : Size / Count; }
        }

        public ulong DeltaSize { get; private set; }

        public ulong DeltaCount { get; private set; }

        public ulong MaxDeltaCount { get; private set; }

        public ulong TotalCount { get; private set; }

        public IEnumerable<IMemoryTreeNode> Children
        {
            get { return children.Values.Where(child => child.Count > 0).ToList(); }
        }

        public bool IsLeaf
        {
            get { return !children.Values.Any(child => child.Count > 0); }
        }

        protected void AddAllocation(ulong size, uint nextDeltaUpdateNumber)
        {
            // The deltas reset lazily. A node zeroes them only when it next gets an allocation
            // under a new update number, so nodes untouched since keep their older deltas.
            if (nextDeltaUpdateNumber != deltaUpdateNumber)
            {
                deltaUpdateNumber = nextDeltaUpdateNumber;
                DeltaSize = 0;
                DeltaCount = 0;
            }

            Size += size;
            ++Count;
            // TotalCount only grows and counts every allocation ever added, while Count drops
            // again on removal.
            ++TotalCount;
            DeltaSize += size;
            ++DeltaCount;
            if (DeltaCount > MaxDeltaCount)
                MaxDeltaCount = DeltaCount;
        }

        /// <summary>
        /// Only the live figures shrink; deltas, MaxDeltaCount and TotalCount stay. The size must
        /// be one added on this same path, since Size and Count are unsigned.
        /// </summary>
        protected void RemoveAllocation(ulong size)
        {
            Size -= size;
            --Count;
        }

        /// <summary>
        /// The child for a stack frame, named by the frame's symbol.
        /// </summary>
        protected OverviewEntry GetOrAddNewChild(ulong frameAddress)
        {
            EntryBase child;
            if (!children.TryGetValue(frameAddress, out child))
            {
                // The symbol name is resolved once, when the frame's child is first made.
                child = new OverviewEntry(Processor.ResolveAddress(frameAddress), this, Processor);
                children.Add(frameAddress, child);
            }
            return (OverviewEntry)child;
        }

        protected DomainEntry GetOrAddDomainChild(string domainPart)
        {
            EntryBase child;
            if (!children.TryGetValue(domainPart, out child))
            {
                child = new DomainEntry(domainPart, this, Processor);
                children.Add(domainPart, child);
            }
            return (DomainEntry)child;
        }

        protected void ClearChildren()
        {
            children.Clear();
            Size = 0;
            Count = 0;
            DeltaSize = 0;
            DeltaCount = 0;
            MaxDeltaCount = 0;
            TotalCount = 0;
        }

        public override string ToString()
        {
            return Name;
        }

        /// <summary>
        /// A part of a domain name; below the last part come the stack frames.
        /// </summary>
        protected internal sealed class DomainEntry : EntryBase
        {
            public DomainEntry(string name, IMemNode parent, IProcessor processor)
                : base(name, parent, processor)
            {
            }

            public void Add(ulong size, ulong[] stack, DomainName domainName, int partIndex, uint nextDeltaUpdateNumber)
            {
                AddAllocation(size, nextDeltaUpdateNumber);
                // partIndex is this node's own part. Further parts go to a domain child, and after
                // the last part the stack starts at frame 0. Example: name "Render/Mesh" with
                // stack [a, b] goes root → Render → Mesh → child for a. With an empty stack the
                // walk ends at the last part.
                if (partIndex + 1 < domainName.Length)
                    GetOrAddDomainChild(domainName[partIndex + 1]).Add(size, stack, domainName, partIndex + 1, nextDeltaUpdateNumber);
                else if (stack.Length > 0)
                    GetOrAddNewChild(stack[0]).Add(size, stack, 0, nextDeltaUpdateNumber);
            }

            public void Remove(ulong size, ulong[] stack, DomainName domainName, int partIndex)
            {
                RemoveAllocation(size);
                // Takes the same route as Add and creates any node missing on it.
                if (partIndex + 1 < domainName.Length)
                    GetOrAddDomainChild(domainName[partIndex + 1]).Remove(size, stack, domainName, partIndex + 1);
                else if (stack.Length > 0)
                    GetOrAddNewChild(stack[0]).Remove(size, stack, 0);
            }
        }
    }

    /// <summary>
    /// The top of the memory tree: everything allocated, split by domain name, then by stack.
    /// </summary>
    public sealed class MemoryTreeRoot : EntryBase
    {
        public MemoryTreeRoot(IProcessor processor)
            : base("All", null, processor)
        {
        }

        public void Add(AllocationEvent info, DomainName fullDomainName)
        {
            ulong size = info.SizeIncludingOverhead;
            // Read once, so every node on the path compares against the same update number.
            uint nextDeltaUpdateNumber = Processor.DeltaUpdateNumber;
            AddAllocation(size, nextDeltaUpdateNumber);
            // The domain name needs at least one part.
            GetOrAddDomainChild(fullDomainName[0]).Add(size, info.stack.Frames, fullDomainName, 0, nextDeltaUpdateNumber);
        }

        public void Remove(ulong size, ulong[] stack, DomainName fullDomainName)
        {
            RemoveAllocation(size);
            GetOrAddDomainChild(fullDomainName[0]).Remove(size, stack, fullDomainName, 0);
        }

        public void Clear()
        {
            ClearChildren();
        }
    }
}
