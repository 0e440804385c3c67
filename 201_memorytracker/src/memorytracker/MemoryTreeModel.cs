/*
 * Tracks a process's live heap blocks from allocation and free events and serves them as a tree
 * model for an Aga tree view. RegisterAllocationEvents sends each event to RegisterAllocation or
 * RegisterFree. These keep an address-to-entry map of outstanding blocks and a per-address history
 * of freed ones, and add or subtract each block's size in the MemoryTreeRoot under a domain name
 * from the categorizer. Double allocations and double frees raise a dialog instead of changing the
 * tree. After a batch, UpdateData tells the view to reload from the root.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Runtime;
using System.Windows.Forms;
using System.Reflection;

using Aga.Controls;
using Aga.Controls.Tree;
using RENNOTIX.Tools.Base;
using RENNOTIX.Tools.G2Utility;
using RENNOTIX.Tools.UserDialog;

namespace memorytracker
{
    /// <summary>
    /// Holds a single flag, fixed when the attribute is applied and read back through IsByteSize.
    /// </summary>
    public sealed class IsByteSizeAttribute : Attribute
    {
        private readonly bool isByteSize;

        public IsByteSizeAttribute(bool isByteSize)
        {
            this.isByteSize = isByteSize;
        }

        public bool IsByteSize
        {
            get { return this.isByteSize; }
        }
    }

    public sealed class MemoryTreeModel : ITreeModel
    {
        public MemoryTreeRoot Root
        {
            get { return root; }
        }

        IAllocationCategorizer allocationCategorizer;

        /// <summary>
        /// Sorter
        /// </summary>
        readonly Comp comparer = new Comp();

        /// <summary>
        /// Blocks currently allocated, keyed by address; an address is present from its allocation
        /// until its matching free.
        /// </summary>
        readonly Dictionary<ulong, OutstandingEntry> outstanding = new Dictionary<ulong, OutstandingEntry>();

        /// <summary>
        /// History per freed address: after a normal free it holds the allocation call followed by
        /// the free call, and each further free of that address is appended.
        /// </summary>
        readonly Dictionary<ulong, List<LoggedMemoryCall>> freed = new Dictionary<ulong, List<LoggedMemoryCall>>();

        /// <summary>
        /// Every frame list that had a domain name cached on it, so Clear can erase those caches.
        /// </summary>
        readonly HashSet<FrameList> cachedStacks = new HashSet<FrameList>();

        readonly MemoryTreeRoot root;
        readonly IProcessor processor;
        uint currentUpdateNumber;
        /// <summary>
        /// memoryErrorRaised becomes true at the first error, and showMemoryErrorOnlyOnce is set
        /// when the user chooses to ignore further errors; only both together suppress the dialog.
        /// </summary>
        bool memoryErrorRaised = false;
        bool showMemoryErrorOnlyOnce = false;

        public MemoryTreeModel(IProcessor p, IAllocationCategorizer categorizer)
        {
            this.allocationCategorizer = categorizer;
            this.processor = p;
            this.root = new MemoryTreeRoot(p);
        }

        public event EventHandler<TreePathEventArgs> StructureChanged;

        /// <summary>
        /// Subscribers to this event and the next two are dropped, so the view is told of changes
        /// only through StructureChanged.
        /// </summary>
        public event EventHandler<TreeModelEventArgs> NodesChanged
        {
            add { }
            remove { }
        }

        public event EventHandler<TreeModelEventArgs> NodesInserted
        {
            add { }
            remove { }
        }

        public event EventHandler<TreeModelEventArgs> NodesRemoved
        {
            add { }
            remove { }
        }

        public Comp Comparer
        {
            get
            {
                return comparer;
            }
        }

        public uint DeltaUpdateNumber
        {
            get { return currentUpdateNumber; }
        }

        public IEnumerable GetChildren(TreePath treePath)
        {
            // With no processor the tree is empty; an empty path yields the single root, and a
            // node that is not an IMemoryTreeNode yields null.
            if (processor == null)
                return new int[0];

            if (treePath.IsEmpty())
                return new object[] { Root };

            if (treePath.LastNode is IMemoryTreeNode)
            {
                IMemoryTreeNode treeNode = (IMemoryTreeNode)treePath.LastNode;
                return treeNode.Children;
            }

            return null;
        }

        public bool IsLeaf(TreePath treePath)
        {
            // Any object that is not an IMemoryTreeNode is shown as a leaf.
            IMemoryTreeNode mt = treePath.LastNode as IMemoryTreeNode;
            if (mt == null)
                return true;
            return mt.IsLeaf;
        }

        public IEnumerable Search(string searchPattern, SeachCallback callback)
        {
            return new int[0];
        }

        public void UpdateData()
        {
            if (StructureChanged != null)
            {
                // A default TreePathEventArgs carries an empty path, which asks the view to reload
                // everything below the root.
                StructureChanged(this, new TreePathEventArgs());
            }
        }

        public void Clear()
        {
            // Resets the current categorizer and keeps it, then clears through the overload below.
            allocationCategorizer.Reset();
            Clear(allocationCategorizer);
        }

        public void Clear(IAllocationCategorizer newAllocationCategorizer)
        {
            this.allocationCategorizer = newAllocationCategorizer;

            // Cached names must be wiped before the set is cleared, or GetFullDomainName would go
            // on returning names computed by the old categorizer.
            foreach (FrameList cachedStack in this.cachedStacks)
            {
                cachedStack.CachedDomainName = null;
            }
            this.cachedStacks.Clear();

            this.root.Clear();
            this.outstanding.Clear();
            this.freed.Clear();
        }

        public void RegisterAllocationEvents(IEnumerable<Object> allocList)
        {
            foreach (var alloc in allocList)
            {
                if (alloc is AllocationEvent)
                {
                    var info = (AllocationEvent)alloc;
                    RegisterAllocation(info);
                }
                else if (alloc is DeallocationEvent)
                {
                    var info = (DeallocationEvent)alloc;
                    RegisterFree(info.address, info.stack);
                }
                else
                {
                    G2Debug.Fail(string.Format("Unknown packet type received: {0}", alloc.GetType().Name));
                }
            }

            // Advanced once per batch, not once per event, and exposed as DeltaUpdateNumber.
            currentUpdateNumber++;
        }

        public void RegisterFree(ulong address, FrameList stack)
        {
            // A free of an address that is not outstanding is a double free. The address's history
            // decides the message: if its first entry is itself a free, no allocation was ever
            // seen.
            if (!outstanding.ContainsKey(address))
            {
                List<LoggedMemoryCall> freeCalls = freed.GetValueOrAddNew(address);

                freeCalls.Add(new LoggedMemoryCall(stack));

                if (freeCalls[0].IsFreeCall)
                {
                    RaiseMemoryError(address, 0, null, freeCalls, "Double free. No known previous allocation.");
                }
                else
                {
                    // The first entry is the earlier allocation, and the rest are its frees. With
                    // entries [alloc, free, free], the range is the two frees.
                    RaiseMemoryError(address, freeCalls[0].Bytes, freeCalls[0].Stack.Frames, freeCalls.GetRange(1, freeCalls.Count - 1), "Double free.");
                }
            }
            else
            {
                OutstandingEntry allocationEntry = outstanding[address];
                // The domain name is looked up again from the stored stack and scope, so a cache
                // hit files the removal under the same node the allocation was added to.
                Remove(allocationEntry.Bytes, allocationEntry.Stack.Frames, GetFullDomainName(address, ref allocationEntry));

                outstanding.Remove(address);

                LoggedMemoryCall allocationCall = new LoggedMemoryCall(allocationEntry.Bytes, allocationEntry.Stack);
                LoggedMemoryCall freeCall = new LoggedMemoryCall(stack);

                // Replaces any older history, so a later free of this address is reported against
                // this allocation.
                freed[address] = new List<LoggedMemoryCall>() { allocationCall, freeCall };
            }
        }

        public void RegisterAllocation(AllocationEvent info)
        {
            // A second allocation at an outstanding address is reported and ignored, leaving the
            // first block's entry and tree totals unchanged.
            if (outstanding.ContainsKey(info.address))
            {
                RaiseMemoryError(info.address, info.SizeIncludingOverhead, info.stack.Frames, new LoggedMemoryCall[0], "Double allocation");
                return;
            }

            // The address is live again, so its freed history no longer applies.
            freed.Remove(info.address);

            OutstandingEntry oe = new OutstandingEntry()
            {
                Bytes = info.SizeIncludingOverhead,
                Stack = info.stack,
                ScopeID = info.scopeID
            };

            outstanding.Add(info.address, oe);

            Add(info, GetFullDomainName(info.address, ref oe));
        }

        struct OutstandingEntry
        {
            public uint ScopeID { get; set; }
            public ulong Bytes { get; set; }
            public FrameList Stack { get; set; }
        }

        struct LoggedMemoryCall
        {
            /// <summary>
            /// Free calls are stored with this byte count, which is what IsFreeCall checks.
            /// </summary>
            private const uint FREE_CALL_MARKER = uint.MaxValue;

            readonly ulong bytes;
            readonly FrameList stack;

            public LoggedMemoryCall(ulong bytes, FrameList stack)
            {
                this.bytes = bytes;
                this.stack = stack;
            }

            public LoggedMemoryCall(FrameList stack)
                : this(FREE_CALL_MARKER, stack)
            {
            }

            public ulong Bytes
            {
                get { return this.bytes; }
            }

            public FrameList Stack
            {
                get { return this.stack; }
            }

            public bool IsFreeCall
            {
                get { return this.bytes == FREE_CALL_MARKER; }
            }
        }

        void RaiseMemoryError(ulong realAddress, ulong size, ulong[] allocationStack, IEnumerable<LoggedMemoryCall> freeCalls, string description)
        {
            // Once the user has answered Yes, every later error returns here without building a
            // message.
            if (memoryErrorRaised && showMemoryErrorOnlyOnce)
            {
                return;
            }

            memoryErrorRaised = true;

            StringBuilder buf = new StringBuilder();

            buf.AppendFormat("Detected memory error: {0}.\n", description);
            buf.AppendFormat("Address: 0x{0:X16}\n", realAddress);

            // The size and allocation trace are printed only when an allocation stack is known; a
            // double free with no earlier allocation shows only its free traces.
            if (allocationStack != null)
            {
                buf.AppendFormat("Size: {0} bytes\n", size);
                this.AppendStackTrace(buf, "Allocation", allocationStack);
            }

            foreach (LoggedMemoryCall freeCall in freeCalls)
            {
                G2Debug.Assert(freeCall.IsFreeCall);

                if (freeCall.Stack != null)
                {
                    AppendStackTrace(buf, "Free", freeCall.Stack.Frames);
                }
                else
                {
                    buf.AppendLine("Free call (no stack trace)");
                }
            }

            // The returned value is used as an index into DialogQuestion.YesNo to find which
            // answer was chosen.
            int result = Dialog.Ask(new DialogQuestion("Ignore Following Errors?", buf.ToString(), DialogQuestion.YesNo, DialogQuestion.No));

            if (DialogQuestion.YesNo[result] == DialogQuestion.Yes)
            {
                showMemoryErrorOnlyOnce = true;
            }
        }

        void AppendStackTrace(StringBuilder buf, string description, ICollection<ulong> stack)
        {
            buf.AppendFormat("Stack trace ({0}, {1} frames):\n", description, stack.Count);

            foreach (var address in stack)
            {
                // Each frame prints as its 16-digit hex address followed by the name the processor
                // resolves for it.
                buf.AppendFormat("\t0x{0:X16}: {1}\n", address, processor.ResolveAddress(address));
            }
        }

        DomainName GetFullDomainName(ulong address, ref OutstandingEntry entry)
        {
            int poolIndex;
            // The pool index is part of the cache key below, and the pool's name (null when no
            // pool contains the address) goes to the categorizer.
            var pool = processor.FindPoolByAddress(address, out poolIndex);

            FrameList stack = entry.Stack;
            DomainName result = stack.CachedDomainName;

            // The result is cached on the shared frame list and reused only while the pool and
            // scope match. Clear drops this cache on every frame list it was set on.
            if (result != null && stack.CachedPoolIndex == poolIndex && stack.CachedScopeID == entry.ScopeID)
                return result;

            var poolName = pool != null ? pool.Name : null;
            var scope = processor.GetScopeName(entry.ScopeID);

            result = allocationCategorizer.GetFullDomainName(poolName, scope, processor.ResolveAddress, entry.Stack);

            // The pool, scope and name are stored on the frame list, which other entries may
            // share. The list is recorded in cachedStacks so Clear can reset it.
            stack.CachedScopeID = entry.ScopeID;
            stack.CachedPoolIndex = poolIndex;
            stack.CachedDomainName = result;
            cachedStacks.Add(stack);

            return result;
        }

        void Remove(ulong size, ulong[] allocStack, DomainName fullDomainName)
        {
            this.root.Remove(size, allocStack, fullDomainName);
        }

        void Add(AllocationEvent info, DomainName fullDomainName)
        {
            this.root.Add(info, fullDomainName);
        }

        /// <summary>
        /// Sorts tree nodes by reading the property named SortPropertyName via reflection. Its
        /// value must implement IComparable, and the result is negated for descending order.
        /// </summary>
        public class Comp : IComparer
        {
            /// <summary>
            /// Current sort order
            /// </summary>
            public SortOrder SortOrder = SortOrder.Ascending;
            public string SortPropertyName { get; set; }

            public int Compare(object x, object y)
            {
                // With no property name, or when either object is null, the two count as equal and
                // the order is left as it is.
                if (this.SortPropertyName == null)
                    return 0;

                if (x == null || y == null)
                    return 0;

                PropertyInfo p = x.GetType().GetProperty(this.SortPropertyName);
                IComparable cx = (IComparable)p.GetValue(x, null);
                IComparable cy = (IComparable)p.GetValue(y, null);

                var result = cx.CompareTo(cy);
                // Descending order flips the sign: a raw result of -1 becomes 1.
                if (this.SortOrder != SortOrder.Ascending)
                    return -result;
                return result;
            }
        }
    }
}
