/*
 * Records a pool's allocations, frees, commits and decommits in order and lets a cursor rebuild
 * the state at any event position. AllocationHistory appends each memory event to one list, links
 * each free to its allocation through counterpart indices and interns repeated details. Every 1024
 * events it saves used memory and committed page count, and every 524288 events a copy of the live
 * address map and page bitmap. MemoryState restores the nearest saved copy and steps through the
 * events in between.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using RENNOTIX.Tools.G2Utility;
using RENNOTIX.Tools.Base;

namespace memorytracker
{
	/// <summary>
	/// Details of one allocation; AllocationHistory keeps a single instance per distinct value
	/// through its allocationInfos dictionary, so hashing and equality cover every field.
	/// </summary>
	public sealed class AllocationInfo
	{
		public UInt64 size;
		public UInt16 alignment;
		public UInt16 overhead;
		public UInt32 threadID;
		public FrameList stack;

		public AllocationInfo() { }
		public AllocationInfo(AllocationEvent e)
		{
			size = e.SizeIncludingOverhead;
			alignment = (UInt16)e.alignment;
			overhead = (UInt16)e.Overhead;
			threadID = e.threadID;
			stack = e.stack;
		}
		public override int GetHashCode()
		{
			var hasher = new Hasher();
			hasher.Append(size);
			hasher.Append(alignment);
			hasher.Append(overhead);
			hasher.Append(threadID);
			hasher.Append(stack.GetHashCode());
			return hasher.Value;
		}
		/// <summary>
		/// Two infos are equal when all five fields match, with the stacks compared by ==; any
		/// other object falls back to object's reference equality.
		/// </summary>
		public override bool Equals(object obj)
		{
			if (obj is AllocationInfo)
			{
				var other = (AllocationInfo)obj;
				return size == other.size && alignment == other.alignment && overhead == other.overhead && threadID == other.threadID && stack == other.stack;
			}
			else return base.Equals(obj);
		}
	}

	public sealed class FreeInfo
	{
		public UInt64 threadID;
		public FrameList stack;

		public FreeInfo() { }
        public FreeInfo(DeallocationEvent e)
        {
			threadID = e.threadID;
			stack = e.stack;
        }
		public override int GetHashCode()
		{
			var hasher = new Hasher();
			hasher.Append(threadID);
			// A free may carry no stack, and then the hash covers the thread alone.
			if(stack != null) hasher.Append(stack.GetHashCode());
			return hasher.Value;
		}
		public override bool Equals(object obj)
		{
			if (obj is FreeInfo)
			{
				var other = (FreeInfo)obj;
				return threadID == other.threadID && stack == other.stack;
			}
			else return base.Equals(obj);
		}
	}


	/// <summary>
	/// counterpartIndex packs the kind and the link together. An allocation has bit 31 set: it
	/// holds uint.MaxValue while live, or the free's index OR 0x80000000 once freed. A free holds
	/// its allocation's plain index. Example: an allocation at 5 freed at 9 stores 0x80000009, so
	/// FreeEventIndex is 9, and the free stores 5.
	/// </summary>
	public struct MemoryEvent
	{
        public UInt64 address;
        public uint counterpartIndex;
        public object eventInfo;

        public bool IsAllocationEvent { get { return IsCounterPartIndexOfAllocationEvent(counterpartIndex); } }

        public static bool IsCounterPartIndexOfAllocationEvent(uint counterpartIndex)
        {
            return 0 != (counterpartIndex & ~int.MaxValue);
        }

        public AllocationInfo AllocationInfo { get { return (AllocationInfo)eventInfo; } }
        /// <summary>
        /// Only meaningful on allocation events, since a free's stored index also differs from
        /// uint.MaxValue.
        /// </summary>
        public bool IsFreed { get { return counterpartIndex != uint.MaxValue; } }
        public int FreeEventIndex { get { return (int)counterpartIndex & int.MaxValue; } }
        public FreeInfo FreeInfo { get { return (FreeInfo)eventInfo; } }
        public int AllocationEventIndex { get { return (int)counterpartIndex; } }
    };

    // A memory event is either an allocation or a free.
    // Memory event allocations and frees are matched each other by a counterpart index
    //  where allocation events contain the index of its first counterpart event
    //  and free events contain the index of the allocation event
    public sealed class AllocationHistory
    {
		/// <summary>
		/// Memory events in arrival order; an index into this list is what positions, snapshots and
		/// counterpart links refer to.
		/// </summary>
		private readonly List<MemoryEvent> history = new List<MemoryEvent>(1024);
		private ulong maxUsedMem;
		private ulong currentUsedMem;


		/// <summary>
		/// Intern pools: equal infos map to the first instance seen, so events with the same
		/// details share one object.
		/// </summary>
		private readonly Dictionary<AllocationInfo, AllocationInfo> allocationInfos = new Dictionary<AllocationInfo, AllocationInfo>(8192);
		private readonly Dictionary<FreeInfo, FreeInfo> freeInfos = new Dictionary<FreeInfo, FreeInfo>(8192);


		/// <summary>
		/// usedMemSnapshots[k] is the used memory after the first k * usedMemSnapshotRate events;
		/// entry 0 is the empty start.
		/// </summary>
		private readonly List<ulong> usedMemSnapshots = new List<ulong>(1024);
		private readonly int usedMemSnapshotRate = 1024;
        /// <summary>
        /// Live allocations, from header address to the history index of the allocation event;
        /// allocationSnapshots stores copies of this map.
        /// </summary>
        private readonly Dictionary<ulong, int> currentAllocations = new Dictionary<ulong, int>(256);
        private readonly List<Dictionary<ulong, int>> allocationSnapshots = new List<Dictionary<ulong, int>>(8);
        private readonly int allocationSnapshotRate = 512 * 1024;
		private readonly List<KeyValuePair<int, string>> namedMarkers = new List<KeyValuePair<int, string>>(256);
        /// <summary>
        /// Page events: Key is the number of memory events recorded when the page changed, and
        /// Value is the page index, plus 0x80000000 for a decommit.
        /// </summary>
        private List<KeyValuePair<int, uint>> pageEventHistory = new List<KeyValuePair<int, uint>>(256);
        private readonly List<uint> numCommitedPagesSnapshots = new List<uint>(1024);
        private readonly List<uint[]> commitedPagesSnapshots = new List<uint[]>(8);
        private readonly List<int> pageEventHistoryIndicesPerCommitedPagesSnapshots = new List<int>(8);
        private readonly List<int> pageEventHistoryIndicesPerNumCommitedPagesSnapshots = new List<int>(1024);

		private PoolInfo info;

		private uint currentNumCommitedPages;
		/// <summary>
		/// One bit per pool page, bit i % 32 of word i / 32, set while page i is committed.
		/// </summary>
		private uint[] currentCommitedPages;

		public AllocationHistory()
        {
            // This constructor runs no snapshot, so entry 0 of both lists is added by hand.
            usedMemSnapshots.Add(0);
			allocationSnapshots.Add(new Dictionary<ulong, int>());
		}

        public AllocationHistory(PoolInfo info)
		{
			this.info = info;
			if(HasPageData)
            {
				var pageCount = info.Length / info.PageSize;
                // Rounds up to whole 32-bit words: 100 pages gives (100 + 31) >> 5 = 4 words.
                var numberOfChunks = (pageCount +(32-1)) >> 5;
                currentCommitedPages = new uint[numberOfChunks];
            }

			// With an empty history the count 0 is a multiple of both rates, so snapshot 0 is
			// recorded in every list.
			MakeSnapshotIfNeeded();
		}

		public AllocationHistory(
			Dictionary<AllocationInfo, AllocationInfo> allocationInfos,
			Dictionary<FreeInfo, FreeInfo> freeInfos,
			List<KeyValuePair<int, string>> namedMarkers,
			PoolInfo poolInfo
		) : this(poolInfo)
        {
            // These run after the chained constructor and replace its empty pools and markers with
            // the caller's objects, which later events then add to.
            this.allocationInfos = allocationInfos;
            this.freeInfos = freeInfos;
            this.namedMarkers = namedMarkers;
        }

		public void OnAllocation(AllocationEvent e)
		{
			AllocationInfo info = new AllocationInfo(e);
			AllocationInfo otherInfo;
			if (allocationInfos.TryGetValue(info, out otherInfo)) info = otherInfo;
			else allocationInfos.Add(info, info);
			OnAllocation(info, e.HeaderAddress);
		}
		internal void OnAllocation(AllocationInfo info, UInt64 address)
		{
			history.Add(new MemoryEvent
			{
				address = address,
				counterpartIndex = uint.MaxValue,
				eventInfo = info,
			});
			currentUsedMem += info.size;
			// A reused address overwrites its older entry, so the map points at the newest
			// allocation.
			currentAllocations[address] = history.Count - 1;
			maxUsedMem = Math.Max(maxUsedMem, currentUsedMem);
			MakeSnapshotIfNeeded();
		}

		public void OnFree(DeallocationEvent e, AllocationEvent ae)
		{
			FreeInfo info = new FreeInfo(e);
			FreeInfo otherInfo;
			if (freeInfos.TryGetValue(info, out otherInfo))
			{
				info = otherInfo;
			}
			else freeInfos.Add(info, info);
			// The internal OnFree looks the block up in currentAllocations by this value, so it
			// must equal the header address stored when the block was allocated.
			UInt64 address = e.address - ae.headerSize;
			OnFree(info, address);
		}
		internal void OnFree(FreeInfo info, UInt64 address)
		{
			// The indexer throws KeyNotFoundException when the address has no live allocation,
			// such as on a double free.
			int allocationIndex = currentAllocations[address];
			history.Add(new MemoryEvent
			{
				address = address,
				counterpartIndex = (uint)allocationIndex,
				eventInfo = info,
			});
			// MemoryEvent is a struct, so the list returns a copy; it is changed and written back
			// so that the allocation points at this free, with bit 31 set.
			MemoryEvent allocEvent = history[allocationIndex];
			allocEvent.counterpartIndex = (uint)(history.Count - 1 | int.MinValue);
			history[allocationIndex] = allocEvent;
			currentUsedMem -= ((AllocationInfo)allocEvent.eventInfo).size;
			currentAllocations.Remove(address);

			MakeSnapshotIfNeeded();
		}
        public void OnCommit(CommitEvent evnt)
        {
            G2Debug.Assert(HasPageData);
            G2Debug.Assert(evnt.start % info.PageSize == 0);
            G2Debug.Assert(evnt.length % info.PageSize == 0);
            var firstPageIndex = (uint)((evnt.start - info.StartAddress) / info.PageSize);
            var numberOfPages = (uint)(evnt.length / info.PageSize);
            currentNumCommitedPages += numberOfPages;

            for (uint i=firstPageIndex;i< firstPageIndex+ numberOfPages; i++)
            {
				// Each page gets its own event, stamped with the current memory event count;
				// commits neither add to history nor trigger snapshots.
				pageEventHistory.Add(new KeyValuePair<int, uint>(history.Count, i));
				var chunkIndex = i / 32;
                var chunkMask = 1U << (int)(i % 32);
				G2Debug.Assert((currentCommitedPages[chunkIndex] & chunkMask) == 0);
                currentCommitedPages[chunkIndex] |= chunkMask;
            }
        }
		public void OnDecommit(DecommitEvent evnt)
        {
			G2Debug.Assert(HasPageData);
			G2Debug.Assert(evnt.start % info.PageSize == 0);
			G2Debug.Assert(evnt.length % info.PageSize == 0);
			var firstPageIndex = (uint)((evnt.start - info.StartAddress) / info.PageSize);
			var numberOfPages = (uint)(evnt.length / info.PageSize);
            currentNumCommitedPages -= numberOfPages;

			for (uint i = firstPageIndex; i < firstPageIndex + numberOfPages; i++)
			{
				// Bit 31 marks a decommit, but MemoryState masks it off and toggles the page bit
				// either way.
				pageEventHistory.Add(new KeyValuePair<int, uint>(history.Count, i | 0x80000000));
				var chunkIndex = i / 32;
				var chunkMask = 1U << (int)(i % 32);
				G2Debug.Assert((currentCommitedPages[chunkIndex] & chunkMask) != 0);
				currentCommitedPages[chunkIndex] &= ~chunkMask;
			}
		}

		/// <summary>
		/// Called after each memory event and once from a constructor. It takes the light snapshot
		/// at multiples of 1024 events and the copied map and bitmap at multiples of 524288, each
		/// paired with the current page event count.
		/// </summary>
		private void MakeSnapshotIfNeeded()
		{
			if (this.history.Count % usedMemSnapshotRate == 0)
			{
				this.usedMemSnapshots.Add(this.currentUsedMem);
				if(HasPageData)
                {
					numCommitedPagesSnapshots.Add(currentNumCommitedPages);
					pageEventHistoryIndicesPerNumCommitedPagesSnapshots.Add(pageEventHistory.Count);
                }
			}

            if (this.history.Count % allocationSnapshotRate == 0)
            {
                allocationSnapshots.Add(new Dictionary<ulong, int>(currentAllocations));
				if (HasPageData)
				{
					commitedPagesSnapshots.Add((uint[])currentCommitedPages.Clone());
					pageEventHistoryIndicesPerCommitedPagesSnapshots.Add(pageEventHistory.Count);
				}
			}
		}

		public MemoryEvent GetMemoryEvent(int i)
		{
			return this.history[i];
		}

		public KeyValuePair<int, uint> GetPageEvent(int i) { return pageEventHistory[i]; }

		public int NumberOfEvents { get { return this.history.Count; } }
		public int NumberOfPageEvents { get { return pageEventHistory.Count; } }

		public ulong MaxUsedMem { get { return this.maxUsedMem; } }

		public ulong GetUsedMemSnapshot(int i)
		{
			return this.usedMemSnapshots[i];
		}
		public int UsedMemSnapshotRate { get { return usedMemSnapshotRate; } }

        public int AllocationSnapshotCount { get { return allocationSnapshots.Count; } }

		public Dictionary<ulong, int> GetAllocationSnapshot(int i)
		{
			return allocationSnapshots[i];
		}
		public uint[] GetCommitedPagesSnapshot(int i)
		{
			return commitedPagesSnapshots[i];
		}

		public int GetPageEventHistoryIndexForPageSnapshot(int i) { return pageEventHistoryIndicesPerCommitedPagesSnapshots[i]; }
		public int GetPageEventHistoryIndexForNumPageSnapshot(int i) { return pageEventHistoryIndicesPerNumCommitedPagesSnapshots[i]; }

		public int AllocationSnapshotRate { get { return allocationSnapshotRate; } }

        public void AddNamedMarker(string name)
        {
            namedMarkers.Add(new KeyValuePair<int, string>(history.Count, name));
        }
        public int NamedMarkerCount { get { return namedMarkers.Count; } }
        public KeyValuePair<int, string> GetNamedMarker(int i)
        {
            return namedMarkers[i];
        }

        /// <summary>
        /// Finds the first marker at or after position and returns the one before it, that is, the
        /// last marker strictly before position. It returns 0 if the very first marker qualifies,
        /// and NamedMarkerCount if none does. With markers at 10, 20 and 30, position 25 gives 1, 5
        /// gives 0 and 40 gives 3; an empty list gives 0.
        /// </summary>
        public int GetClosestNamedMarkerIndex(int position)
        {
            for (int i = 0; i < namedMarkers.Count; i++)
            {
                if (namedMarkers[i].Key >= position)
                {
                    return i > 0 ? i - 1 : 0;
                }
            }
            return namedMarkers.Count;
        }

        internal ICollection<FreeInfo> FreeInfos
        {
            get
            {
                return freeInfos.Values;
            }
        }
        internal ICollection<AllocationInfo> AllocationInfos
        {
            get
            {
                return allocationInfos.Values;
            }
        }
        public IList<KeyValuePair<int, string>> NamedMarkers
        {
            get { return namedMarkers; }
        }
		public uint GetNumCommitedPagesSnapshot(int i)
        {
            return numCommitedPagesSnapshots[i];
        }
		public PoolInfo Info { get { return info; } }
        public bool HasPageData
        {
            get
            {
				if (info == null) return false;
				return info.PageSize != 0;
            }
        }
    };

	/// <summary>
	/// A cursor over an AllocationHistory. position is how many events have been applied,
	/// allocations maps each live header address to its allocation event index, and commitedPages
	/// is the page bitmap at that point. The cursor starts at position 0 with no allocations.
	/// </summary>
	public class MemoryState
	{
		public MemoryState(AllocationHistory history)
		{
			this.history = history;
			if(history!=null && history.HasPageData)
			{
                this.commitedPages = (uint[])history.GetCommitedPagesSnapshot(0).Clone();
            }
		}

		private AllocationHistory history;

		private int position;

		private uint[] commitedPages;

		public AllocationHistory History { get { return history; } }
		public int Position { get { return position; } }
		private Dictionary<UInt64, int> allocations = new Dictionary<UInt64, int>();
		public IEnumerable<KeyValuePair<UInt64, int>> Allocations { get { return allocations; } }
		public bool TryGetAllocationIndex(ulong address, out int index)
		{
			return allocations.TryGetValue(address, out index);
		}
		public uint[] CommitedPages { get { return commitedPages; } }

		private void MoveForward(int count)
		{
			while (count-- > 0)
			{
				var evnt = history.GetMemoryEvent(position);
				if (evnt.IsAllocationEvent) allocations[evnt.address] = position;
				else allocations.Remove(evnt.address);
				++position;
			}
		}
		/// <summary>
		/// Undoes events in reverse order: an allocation's address is dropped, and a free's address
		/// is restored to the allocation index stored in that free.
		/// </summary>
		private void MoveBackward(int count)
		{
			while (count-- > 0)
			{
				--position;
				var evnt = history.GetMemoryEvent(position);
				if (evnt.IsAllocationEvent) allocations.Remove(evnt.address);
				else allocations[evnt.address] = evnt.AllocationEventIndex;
			}
		}

		public void MoveTo(int newPosition)
		{
			// We can use any allocation state we claim is valid for our purposes
			int delta = newPosition - this.position;
			if (delta == 0) return;

            lock(history)
            {
			    // Rounds to the nearest allocation snapshot, clamped to the last one taken. With a
			    // rate of 524288, moving from 0 to 800000 picks (800000 + 262144) / 524288 = 2,
			    // base 1048576, and walks back 248576 events instead of forward 800000.
			    int nearestSnapshotCandidate = (newPosition + history.AllocationSnapshotRate / 2) / history.AllocationSnapshotRate;
			    nearestSnapshotCandidate = Math.Min(nearestSnapshotCandidate, history.AllocationSnapshotCount - 1);
			    int newBasePosition = nearestSnapshotCandidate * history.AllocationSnapshotRate;
			    int alternativeDelta = newPosition - newBasePosition;
			    // The snapshot is used only when it is strictly closer than the current state.
			    if (Math.Abs(alternativeDelta) < Math.Abs(delta))
			    {
				    allocations = new Dictionary<ulong, int>(history.GetAllocationSnapshot(nearestSnapshotCandidate));
				    this.position = newBasePosition;
				    delta = alternativeDelta;
			    }

			    if (delta > 0)
			    {
				    MoveForward(delta);
			    }
			    else
			    {
				    MoveBackward(-delta);
			    }
                if (history.HasPageData)
                {
					// The bitmap is always rebuilt from the snapshot at or below newPosition,
					// because page events are only replayed forward.
					int nearestCommitedPagesSnapshotIndex = newPosition / history.AllocationSnapshotRate;
					this.commitedPages = (uint[])history.GetCommitedPagesSnapshot(nearestCommitedPagesSnapshotIndex).Clone();
                    int pageEventIndex = history.GetPageEventHistoryIndexForPageSnapshot(nearestCommitedPagesSnapshotIndex);
                    // Replays page events stamped at or before newPosition. Each one flips its
                    // page's bit, which works because commit and decommit assert that the bit was
                    // in the opposite state.
                    while (pageEventIndex < history.NumberOfPageEvents && history.GetPageEvent(pageEventIndex).Key <= newPosition)
                    {
                        var evnt = history.GetPageEvent(pageEventIndex);
						uint pageIndex = (uint)(evnt.Value & int.MaxValue);
						uint chunkIndex = pageIndex / 32;
						var chunkMask = 1U << (int)(pageIndex % 32);
						commitedPages[chunkIndex] ^= chunkMask;
						++pageEventIndex;
                    }
                }
            }
        }
	}
}
