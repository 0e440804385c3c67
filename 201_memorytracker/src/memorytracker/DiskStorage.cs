/*
 * Saves a ProcessState to a file with BinaryFormatter and loads it back, gzip-compressing the
 * stream whenever the file name ends in .gz. On save, OnDiskProcessState breaks the state into
 * column arrays. Stacks stores every unique call stack once in a flat frame array, and
 * allocations, frees and history events refer to a stack by its uint offset in that array rather
 * than holding frames themselves. On load, Stacks.GetAll first rebuilds the offset-to-stack map,
 * and every other part then uses that map to turn its indices back into shared FrameList
 * instances. The binder limits which types the formatter may create while reading.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Runtime.Serialization;
using System.Runtime.Serialization.Formatters.Binary;
using RENNOTIX.Tools.Base;
using RENNOTIX.Tools.G2Utility;
using JetBrains.Annotations;

namespace memorytracker
{
    public static class DiskStorage
    {
        /// <summary>
        /// Creates or overwrites the file and serializes a snapshot built from processState. When
        /// includeHistory is false the per-pool histories are left null, and loading then gives
        /// each pool an empty AllocationHistory instead.
        /// </summary>
        public static void SaveProcessStateTo(ProcessState processState, string filename, bool includeHistory)
        {
            using (Stream stream = OpenWrite(filename))
            {
                new BinaryFormatter().Serialize(stream, new OnDiskProcessState(processState, includeHistory));
                // Closing the outer stream lets a GZipStream write its trailing data and also
                // closes the FileStream it wraps; the Dispose from the using block afterwards has
                // nothing left to do.
                stream.Close();
            }
        }

        /// <summary>
        /// Reads a file written by SaveProcessStateTo, using the same .gz rule to choose
        /// decompression. A type outside the binder's set raises SerializationException. The root
        /// object is cast to IOnDiskProcessState, so a file whose root is any other allowed type
        /// fails with InvalidCastException.
        /// </summary>
        public static ProcessState LoadProcessStateFrom(string filename)
        {
            ProcessState processState;
            using (Stream stream = OpenRead(filename))
            {
                object onDiskState = new BinaryFormatter { Binder = new OnDiskTypesBinder() }.Deserialize(stream);
                processState = ((IOnDiskProcessState)onDiskState).ToProcessState();
                stream.Close();
            }

            if (processState == null)
            {
                throw new Exception("unrecognized disk format");
            }

            return processState;
        }

        /// <summary>
        /// Only the file name decides compression, so a file must be read back under a name with
        /// the same .gz ending it was written with.
        /// </summary>
        private static Stream OpenWrite(string filename)
        {
            FileStream fileStream = File.Create(filename);
            if (IsGZipFile(filename))
            {
                return new GZipStream(fileStream, CompressionMode.Compress);
            }

            return fileStream;
        }

        private static Stream OpenRead(string filename)
        {
            FileStream fileStream = File.OpenRead(filename);
            if (IsGZipFile(filename))
            {
                return new GZipStream(fileStream, CompressionMode.Decompress);
            }

            return fileStream;
        }

        /// <summary>
        /// The match ignores case: "dump.GZ" and "dump.gz" both match, while "dump.gzip" does not.
        /// </summary>
        private static bool IsGZipFile(string filename)
        {
            return filename.EndsWith(".gz", StringComparison.OrdinalIgnoreCase);
        }

        /// <summary>
        /// Lets LoadProcessStateFrom convert the deserialized root object without naming its
        /// concrete class.
        /// </summary>
        private interface IOnDiskProcessState
        {
            ProcessState ToProcessState();
        }

        /// <summary>
        /// Lets the formatter make only the types that the saved state is made of, so a state file
        /// naming any other type is refused before that type is made.
        /// </summary>
        private sealed class OnDiskTypesBinder : SerializationBinder
        {
            /// <summary>
            /// Besides the snapshot's own classes, the set lists each generic list, dictionary,
            /// stack, key-value pair and default equality comparer those classes hold, because the
            /// formatter also resolves these nested types through the binder while reading.
            /// </summary>
            private static readonly HashSet<Type> onDiskTypes = new HashSet<Type>
            {
                typeof(OnDiskProcessState), typeof(Stacks), typeof(Allocations), typeof(AllocationInfos),
                typeof(FreeInfos), typeof(AllocationHistories), typeof(LoadedResources),
                typeof(Module), typeof(List<Module>), typeof(Symbol), typeof(List<Symbol>),
                typeof(PoolInfo), typeof(List<PoolInfo>),
                typeof(Dictionary<ulong, string>), typeof(KeyValuePair<ulong, string>),
                typeof(Dictionary<string, uint>), typeof(KeyValuePair<string, uint>),
                typeof(Dictionary<ulong, Stack<uint>>), typeof(KeyValuePair<ulong, Stack<uint>>), typeof(Stack<uint>),
                typeof(Dictionary<string, string>), typeof(KeyValuePair<string, string>),
                typeof(List<KeyValuePair<int, string>>), typeof(KeyValuePair<int, string>),
                EqualityComparer<ulong>.Default.GetType(), EqualityComparer<string>.Default.GetType()
            };

            /// <summary>
            /// Resolves the stored assembly and type name as one assembly-qualified name. A name
            /// that fails to resolve, or that resolves to a type outside the set, throws here
            /// before any instance is created.
            /// </summary>
            public override Type BindToType(string assemblyName, string typeName)
            {
                Type type = Type.GetType(typeName + ", " + assemblyName);
                if (type == null || !onDiskTypes.Contains(type))
                {
                    throw new SerializationException("unrecognized disk format: " + typeName);
                }

                return type;
            }
        }

        /// <summary>
        /// Flattened snapshot of a ProcessState that BinaryFormatter writes field by field. Field
        /// names and types are written into the file, so changing them affects whether files saved
        /// earlier can still be read.
        /// </summary>
        [Serializable, UsedImplicitly]
        internal sealed class OnDiskProcessState : IOnDiskProcessState
        {
            private readonly Stacks stacks;

            private readonly Allocations allocations;

            /// <summary>
            /// One entry per pool, matched to pools by position; null when the state was saved
            /// without history.
            /// </summary>
            private readonly AllocationHistories[] allocationHistories;

            private readonly LoadedResources loadedResources;

            private readonly List<Module> modules;

            private readonly List<PoolInfo> pools;

            private readonly Dictionary<ulong, string> threadNames;

            private readonly uint ticksPerSecond;

            private readonly uint? processId = null;

            private readonly string platform;
            private readonly string language;

            private readonly Dictionary<string, uint> scopeIDs;
            private readonly Dictionary<ulong, Stack<uint>> scopeStacks;
            private readonly Dictionary<string, string> appState;

            /// <summary>
            /// The order matters: Stacks is built first because its StackToIndexMap is the lookup
            /// that allocations and histories use to replace each stack with an index.
            /// </summary>
            public OnDiskProcessState(ProcessState processState,
                                      bool               includeHistory)
            {
                this.stacks = new Stacks(processState.allUniqueStacks.Values);
                // Each allocation's stack must equal one of the stacks in allUniqueStacks, or the
                // map lookup inside Allocations throws KeyNotFoundException.
                this.allocations = new Allocations(processState.AllocationMap.Values,
                                                   this.stacks.StackToIndexMap);
                if (includeHistory)
                {
                    // Loading pairs allocationHistories[i] with pools[i], so
                    // PoolAllocationHistories must have the same order and count as Pools.
                    this.allocationHistories =
                        processState.PoolAllocationHistories
                            .Select(a => new AllocationHistories(a, this.stacks.StackToIndexMap))
                            .ToArray();
                }

                // Modules and pools are stored by reference. The dictionaries below are copied
                // into new Dictionary objects that use the default comparer, which is the comparer
                // type the binder allows. The Stack<uint> values in scopeStacks are shared with
                // the source rather than copied.
                this.modules = processState.Modules;
                this.pools = processState.Pools;
                this.threadNames = new Dictionary<ulong, string>(processState.ThreadNames);
                this.ticksPerSecond = processState.TicksPerSecond;
                this.processId = processState.ProcessID;
                this.platform = processState.Platform;
                this.language = processState.Language;
                this.scopeIDs = new Dictionary<string, uint>(processState.ScopeIDs);
                this.scopeStacks = new Dictionary<ulong, Stack<uint>>(processState.ScopeStacks);
                this.appState = new Dictionary<string, string>(processState.AppState);

                // Loaded resources are flattened into their own column arrays; their ridResource
                // values come back as the keys of processState.loadedResources on load.
                this.loadedResources = new LoadedResources(processState.loadedResources.Values);
            }

            /// <summary>
            /// Rebuilds a ProcessState in dependency order. Stacks come first because allocations
            /// and histories resolve their stack indices through the map that Stacks.GetAll
            /// returns.
            /// </summary>
            public ProcessState ToProcessState()
            {
                Dictionary<uint, FrameList> indexToStackMap = this.stacks.GetAll();

                var processState = new ProcessState();

                // allUniqueStacks is keyed and valued by the same FrameList, so the state's
                // unique-stack table holds the very instances that allocations and histories are
                // given below.
                indexToStackMap.Values
                    .Run(frames => processState.allUniqueStacks[frames] = frames);

                // Each rebuilt allocation is keyed by its address in AllocationMap.
                foreach (var allocation in this.allocations.GetAll(indexToStackMap))
                {
                    processState.AllocationMap.Add(allocation.address, allocation);
                }

                processState.Modules = this.modules;

                // The loop follows pools. With history saved, allocationHistories must have an
                // entry for each pool index.
                for (int i = 0; i < this.pools.Count; i++)
                {
                    AllocationHistory allocationHistory =
                        this.allocationHistories == null
                        ? new AllocationHistory()
                        : this.allocationHistories[i].GetAllocationHistory(indexToStackMap, this.pools[i]);

                    processState.AddPool(this.pools[i], allocationHistory);
                }

                // These maps are assigned directly, so the loaded state takes ownership of the
                // deserialized dictionaries.
                processState.threadNames = this.threadNames;
                processState.TicksPerSecond = this.ticksPerSecond;
                processState.ProcessID = this.processId;

                processState.Platform = this.platform;
                processState.Language = this.language;

                processState.scopeIDs = this.scopeIDs;
                processState.scopeStacks = this.scopeStacks;
                processState.appState = this.appState;

                // Resources are keyed by ridResource, as they were in the saved state.
                foreach (LoadedResourceInfo loadedResourceInfo in this.loadedResources.GetAll())
                {
                    processState.loadedResources.Add(loadedResourceInfo.ridResource, loadedResourceInfo);
                }

                return processState;
            }
        }

        /// <summary>
        /// Stores all unique stacks as one flat frame array plus one length per stack, and a
        /// stack's index is the offset of its first frame. Example: stacks [a,b,c], [d] and [] give
        /// frames [a,b,c,d], lengths [3,1,0] and indices 0, 3 and 4.
        /// </summary>
        [Serializable]
        private sealed class Stacks
        {
            /// <summary>
            /// The map is needed only while saving and is not written to the file. After
            /// deserialization it is null, so StackToIndexMap is usable only on an instance built
            /// by the constructor.
            /// </summary>
            [NonSerialized]
            private readonly Dictionary<FrameList, uint> stackToIndexMap;

            /// <summary>
            /// One byte per stack, in the same order as the frames, which limits a stack to 255
            /// frames; the assertion in the constructor checks this.
            /// </summary>
            private readonly byte[] stackLengths;

            private readonly ulong[] concatenatedStackFrames;

            public Stacks(ICollection<FrameList> stacks)
            {
                var concatenatedStackFrames = new List<ulong>();

                this.stackToIndexMap = new Dictionary<FrameList, uint>();

                this.stackLengths = new byte[stacks.Count];
                int index = 0;
                // The empty stack (at most one, as the stacks are unique) goes last: its index is the
                // count of all frames, where no other stack starts.
                foreach (FrameList stack in stacks.OrderBy(each => each.Frames.Length == 0))
                {
                    // The offset is read before the frames are appended, so it points at the
                    // stack's first frame.
                    this.stackToIndexMap[stack] = (uint)concatenatedStackFrames.Count;
                    concatenatedStackFrames.AddRange(stack.Frames);

                    G2Debug.Assert(stack.Frames.Length <= 0xff);
                    // Lengths are written in the sorted order, which GetAll relies on to walk the
                    // frames back in the same sequence.
                    this.stackLengths[index] = (byte)stack.Frames.Length;

                    ++index;
                }

                this.concatenatedStackFrames = concatenatedStackFrames.ToArray();
            }

            public Dictionary<FrameList, uint> StackToIndexMap
            {
                get
                {
                    return this.stackToIndexMap;
                }
            }

            /// <summary>
            /// Walks the lengths in stored order and keeps a running offset to recover each stack's
            /// index. For example, lengths [3,1,0] give keys 0 and 3, and the empty stack gets the
            /// total frame count, 4, which matches the index it received on save.
            /// </summary>
            public Dictionary<uint, FrameList> GetAll()
            {
                var result = new Dictionary<uint, FrameList>();
                uint startIndex = 0;
                foreach (byte stackLength in this.stackLengths)
                {
                    if (stackLength != 0)
                    {
                        var frameList = new ulong[stackLength];
                        // Copies the stack's frames into a new array, so each rebuilt FrameList
                        // owns its own frames.
                        Array.Copy(this.concatenatedStackFrames, startIndex, frameList, 0, stackLength);

                        result.Add(startIndex, new FrameList(frameList));

                        startIndex += stackLength;
                    }
                    else
                        result[(uint)this.concatenatedStackFrames.Length] = new FrameList(new ulong[0]);
                }

                return result;
            }
        }

        /// <summary>
        /// Column store of live allocations: entry i of every array belongs to the same allocation,
        /// and stackIndices holds Stacks offsets rather than frames.
        /// </summary>
        [Serializable]
        private sealed class Allocations
        {
            private readonly ulong[] addresses;
            private readonly ulong[] sizes;

            private readonly uint[] alignments;
            private readonly uint[] preOverheads;
            private readonly uint[] postOverheads;
            private readonly uint[] threadIDs;
            private readonly uint[] scopeIDs;
            private readonly ulong[] numbers;

            private readonly uint[] stackIndices;

            public Allocations(ICollection<AllocationEvent> allocations,
                               Dictionary<FrameList, uint>  stackToIndexMap)
            {
                int numberOfAllocations = allocations.Count;
                this.addresses = new ulong[numberOfAllocations];
                this.threadIDs = new uint[numberOfAllocations];
                this.scopeIDs = new uint[numberOfAllocations];
                this.sizes = new ulong[numberOfAllocations];
                this.alignments = new uint[numberOfAllocations];
                this.preOverheads = new uint[numberOfAllocations];
                this.postOverheads = new uint[numberOfAllocations];
                this.numbers = new ulong[numberOfAllocations];
                this.stackIndices = new uint[numberOfAllocations];

                int index = 0;
                foreach (AllocationEvent allocation in allocations)
                {
                    this.addresses[index] = allocation.address;
                    this.threadIDs[index] = allocation.threadID;
                    this.scopeIDs[index] = allocation.scopeID;
                    this.sizes[index] = allocation.size;
                    this.alignments[index] = allocation.alignment;
                    this.preOverheads[index] = allocation.headerSize;
                    this.postOverheads[index] = allocation.footerSize;
                    this.numbers[index] = allocation.number;
                    // A new FrameList is built around the raw frame array only to look up the
                    // index, which relies on FrameList equality matching by content.
                    this.stackIndices[index] = stackToIndexMap[new FrameList(allocation.stack)];

                    ++index;
                }
            }

            /// <summary>
            /// Yields lazily, creating a new AllocationEvent for each entry. Every stack index must
            /// be a key of the map from Stacks.GetAll, and equal indices resolve to the same
            /// FrameList instance.
            /// </summary>
            public IEnumerable<AllocationEvent> GetAll(Dictionary<uint, FrameList> indexToStackMap)
            {
                for (int i = 0; i < this.addresses.Length; ++i)
                {
                    var ai = new AllocationEvent();
                    ai.address = this.addresses[i];
                    ai.threadID = this.threadIDs[i];
                    ai.scopeID = this.scopeIDs[i];
                    ai.size = this.sizes[i];
                    ai.alignment = this.alignments[i];
                    ai.headerSize = this.preOverheads[i];
                    ai.footerSize = this.postOverheads[i];
                    ai.number = this.numbers[i];
                    ai.stack = indexToStackMap[this.stackIndices[i]];

                    yield return ai;
                }
            }
        }

        /// <summary>
        /// Column store for the allocation records of one pool's history, laid out like
        /// Allocations, with alignment and overhead held as ushort.
        /// </summary>
        [Serializable]
        private sealed class AllocationInfos
        {
            private readonly ulong[] sizes;
            private readonly ushort[] alignments;
            private readonly ushort[] overheads;
            private readonly uint[] threadIDs;

            private readonly uint[] stackIndices;

            public AllocationInfos(ICollection<AllocationInfo> allocationInfos,
                                   Dictionary<FrameList, uint>   stackToIndexMap)
            {
                int numberOfAllocationInfos = allocationInfos.Count;
                this.sizes = new ulong[numberOfAllocationInfos];
                this.alignments = new ushort[numberOfAllocationInfos];
                this.overheads = new ushort[numberOfAllocationInfos];
                this.threadIDs = new uint[numberOfAllocationInfos];
                this.stackIndices = new uint[numberOfAllocationInfos];

                int index = 0;
                foreach (AllocationInfo allocationInfo in allocationInfos)
                {
                    this.sizes[index] = allocationInfo.size;
                    this.alignments[index] = allocationInfo.alignment;
                    this.overheads[index] = allocationInfo.overhead;
                    this.threadIDs[index] = allocationInfo.threadID;
                    this.stackIndices[index] = stackToIndexMap[new FrameList(allocationInfo.stack)];

                    ++index;
                }
            }

            /// <summary>
            /// Yields records in stored order. That order is also the one GetIndexMap numbered them
            /// in when saving, so eventInfoIndices can index the resulting list directly.
            /// </summary>
            public IEnumerable<AllocationInfo> GetAll(Dictionary<uint, FrameList> indexToStackMap)
            {
                for (int i = 0; i < this.sizes.Length; ++i)
                {
                    yield return new AllocationInfo
                                 {
                                     size = this.sizes[i],
                                     alignment = this.alignments[i],
                                     overhead = this.overheads[i],
                                     threadID = this.threadIDs[i],
                                     stack = indexToStackMap[this.stackIndices[i]]
                                 };
                }
            }
        }

        /// <summary>
        /// Column store for the free records of one pool's history, with the same stack-index
        /// scheme as AllocationInfos.
        /// </summary>
        [Serializable]
        private sealed class FreeInfos
        {
            private readonly ulong[] threadIDs;

            private readonly uint[] stackIndices;

            public FreeInfos(ICollection<FreeInfo> freeInfos, Dictionary<FrameList, uint> stackToIndexMap)
            {
                this.threadIDs = new ulong[freeInfos.Count];
                this.stackIndices = new uint[freeInfos.Count];

                int index = 0;
                foreach (FreeInfo freeInfo in freeInfos)
                {
                    this.threadIDs[index] = freeInfo.threadID;
                    // A free recorded without a stack keeps no stack index.
                    this.stackIndices[index] = freeInfo.stack == null ? uint.MaxValue : stackToIndexMap[new FrameList(freeInfo.stack)];

                    ++index;
                }
            }

            /// <summary>
            /// Yields records in stored order, turning the uint.MaxValue marker back into a null
            /// stack.
            /// </summary>
            public IEnumerable<FreeInfo> GetAll(Dictionary<uint, FrameList> indexToStackMap)
            {
                for (int i = 0; i < this.threadIDs.Length; ++i)
                {
                    yield return new FreeInfo
                                 {
                                     threadID = this.threadIDs[i],
                                     stack = this.stackIndices[i] == uint.MaxValue ? null : indexToStackMap[this.stackIndices[i]]
                                 };
                }
            }
        }

        /// <summary>
        /// Flattens one pool's event history. Memory events are stored as parallel arrays, and each
        /// event points at its allocation or free record by position in allocationInfos or
        /// freeInfos. Page commit and decommit events are stored separately, together with the
        /// position of the memory event they come before.
        /// </summary>
        [Serializable]
        private sealed class AllocationHistories
        {
            /// <summary>
            /// Event addresses are stored in 32 bits; the constructor casts each event's address
            /// down to uint.
            /// </summary>
            private readonly uint[] addresses;
            private readonly uint[] counterpartIndices;
            private readonly uint[] eventInfoIndices;
            private readonly List<KeyValuePair<int, string>> namedMarkers;

            private readonly AllocationInfos allocationInfos;
            private readonly FreeInfos freeInfos;

            private readonly int[] pageEventToMemoryEventIndices;
            private readonly uint[] pageIndices;

            public AllocationHistories(AllocationHistory allocationHistory,
                                       Dictionary<FrameList,
                                           uint>    stackToIndexMap)
            {
                // Named markers are copied into a List, one of the generic types the binder
                // permits.
                this.namedMarkers = allocationHistory.NamedMarkers.ToList();

                this.freeInfos = new FreeInfos(allocationHistory.FreeInfos, stackToIndexMap);
                // The index maps come from the same collections, in the same enumeration order, as
                // the column stores, so an index here equals the record's position in the stored
                // arrays.
                Dictionary<FreeInfo, uint> freeInfoToIndexMap = GetIndexMap(allocationHistory.FreeInfos);

                this.allocationInfos = new AllocationInfos(allocationHistory.AllocationInfos, stackToIndexMap);
                Dictionary<AllocationInfo, uint> allocationInfoToIndexMap =
                    GetIndexMap(allocationHistory.AllocationInfos);

                int numberOfEvents = allocationHistory.NumberOfEvents;
                this.addresses = new uint[numberOfEvents];
                this.counterpartIndices = new uint[numberOfEvents];
                this.eventInfoIndices = new uint[numberOfEvents];

                for (int i = 0; i < numberOfEvents; ++i)
                {
                    MemoryEvent me = allocationHistory.GetMemoryEvent(i);

                    this.addresses[i] = (uint)me.address;
                    // On load, the counterpart index alone tells whether the event was an
                    // allocation or a free.
                    this.counterpartIndices[i] = me.counterpartIndex;

					if (me.IsAllocationEvent)
					{
						// The cast and lookup expect each event's info to be one of this history's
						// own records; otherwise the dictionary lookup throws.
						this.eventInfoIndices[i] = allocationInfoToIndexMap[(AllocationInfo)me.eventInfo];
					}
					else
					{
						this.eventInfoIndices[i] = freeInfoToIndexMap[(FreeInfo)me.eventInfo];
					}
                }

                int numberOfPageEvents = allocationHistory.NumberOfPageEvents;
                this.pageEventToMemoryEventIndices = new int[numberOfPageEvents];
                this.pageIndices = new uint[numberOfPageEvents];

                for (int i = 0; i < numberOfPageEvents; ++i)
                {
                    // Key is the position of the memory event this page event comes before; Value
                    // is the page number, with the high bit set for a decommit.
                    KeyValuePair<int, uint> pageEvent = allocationHistory.GetPageEvent(i);

                    this.pageEventToMemoryEventIndices[i] = pageEvent.Key;
                    this.pageIndices[i] = pageEvent.Value;
                }
            }

            /// <summary>
            /// Replays the saved events, in their original order, into a new AllocationHistory, so
            /// the history rebuilds its derived state through its own OnAllocation, OnFree,
            /// OnCommit and OnDecommit calls.
            /// </summary>
            public AllocationHistory GetAllocationHistory(Dictionary<uint, FrameList> indexToStackMap, PoolInfo info)
            {
                int numberOfEvents = this.addresses.Length;

                List<AllocationInfo> allocationInfos = this.allocationInfos.GetAll(indexToStackMap).ToList();
                List<FreeInfo> freeInfos = this.freeInfos.GetAll(indexToStackMap).ToList();

                // Each record maps to itself. ToDictionary throws ArgumentException if two records
                // compare equal.
                var allocationInfoMap =
                    allocationInfos.ToDictionary<AllocationInfo, AllocationInfo, AllocationInfo>
                        (a => a,
                         a => a);

                var freeInfoMap =
                    freeInfos.ToDictionary<FreeInfo, FreeInfo, FreeInfo>
                        (a => a,
                         a => a);

                // Cursor into the page-event arrays. It only moves forward, so the saved positions
                // must be in ascending order.
                int pageEventToMemoryEventIndex = 0;

                var allocationHistory =
                    new AllocationHistory(allocationInfoMap,
                                          freeInfoMap,
                                          this.namedMarkers,
                                          info);

                for (int i = 0; i < numberOfEvents; ++i)
                {
                    // Replays every page event saved at position i before memory event i, so
                    // commits and decommits keep their place relative to allocations and frees.
                    while ((pageEventToMemoryEventIndex < this.pageEventToMemoryEventIndices.Length)
                           && (this.pageEventToMemoryEventIndices[pageEventToMemoryEventIndex] == i))
                    {
                        // Page events use the high bit to indicate whether it's a commit or a decommit.

                        if ((this.pageIndices[pageEventToMemoryEventIndex] & 0x80000000) == 0)
                        {
                            // Example: StartAddress 0x10000, PageSize 0x1000 and page index 3 give
                            // a one-page commit at 0x13000.
                            var ce = new CommitEvent
                                     {
                                         start =
                                             info.StartAddress + (this.pageIndices[pageEventToMemoryEventIndex]
                                                                  * info.PageSize),
                                         length = info.PageSize
                                     };

                            allocationHistory.OnCommit(ce);
                        }
                        else
                        {
                            // Masking off the high bit restores the page number: 0x80000003
                            // decommits page 3, at StartAddress plus three pages.
                            var de = new DecommitEvent
                                     {
                                         start =
                                             info.StartAddress
                                             + ((this.pageIndices[pageEventToMemoryEventIndex] & 0x7FFFFFFF)
                                                * info.PageSize),
                                         length = info.PageSize
                                     };

                            allocationHistory.OnDecommit(de);
                        }

                        ++pageEventToMemoryEventIndex;
                    }

                    // The saved counterpart index decides the kind of event, and eventInfoIndices
                    // then picks the record from the matching list.
                    if (MemoryEvent.IsCounterPartIndexOfAllocationEvent(this.counterpartIndices[i]))
                    {
                        allocationHistory.OnAllocation(allocationInfos[(int)this.eventInfoIndices[i]],
                                                       this.addresses[i]);
                    }
                    else
                    {
                        allocationHistory.OnFree(freeInfos[(int)this.eventInfoIndices[i]],
                                                 this.addresses[i]);
                    }
                }

                return allocationHistory;
            }

            /// <summary>
            /// Numbers items from 0 in enumeration order. An item equal to an earlier one
            /// overwrites that entry and keeps the later index.
            /// </summary>
            private static Dictionary<T, uint> GetIndexMap<T>(ICollection<T> collection)
            {
                var indexMap = new Dictionary<T, uint>(collection.Count);

                uint index = 0;
                foreach (T item in collection)
                {
                    indexMap[item] = index;
                    ++index;
                }

                return indexMap;
            }
        }

        /// <summary>
        /// Column store of loaded resources, with entry i of every array belonging to the same
        /// resource.
        /// </summary>
        [Serializable]
        private sealed class LoadedResources
        {
            private readonly ulong[] rids;
            private readonly string[] ids;
            private readonly int[] refCounts;
            private readonly int[] headerRefCounts;
            private readonly int[] actualSysMemories;

            public LoadedResources(ICollection<LoadedResourceInfo> loadedResourceInfos)
            {
                int count = loadedResourceInfos.Count;
                this.rids = new ulong[count];
                this.ids = new string[count];
                this.refCounts = new int[count];
                this.headerRefCounts = new int[count];
                this.actualSysMemories = new int[count];

                int index = 0;
                foreach (LoadedResourceInfo info in loadedResourceInfos)
                {
                    this.rids[index] = info.ridResource;
                    this.ids[index] = info.idResource;
                    this.refCounts[index] = info.refCount;
                    this.headerRefCounts[index] = info.headerRefCount;
                    this.actualSysMemories[index] = info.actualSysMemory;

                    ++index;
                }
            }

            /// <summary>
            /// Rebuilds the resources in saved order, creating a new LoadedResourceInfo for each
            /// entry; the arrays share one length, and ids sets the count.
            /// </summary>
            public IEnumerable<LoadedResourceInfo> GetAll()
            {
                int count = this.ids.Length;
                for (int i = 0; i < count; ++i)
                {
                    var info = new LoadedResourceInfo
                               {
                                   ridResource = this.rids[i],
                                   idResource = this.ids[i],
                                   refCount = this.refCounts[i],
                                   headerRefCount = this.headerRefCounts[i],
                                   actualSysMemory = this.actualSysMemories[i]
                               };
                    yield return info;
                }
            }
        }
    }
}
