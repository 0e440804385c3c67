/*
 * Summarises one capture session's recorded events into a text report. Analyze walks the events
 * once in order and keeps overall and per-thread counts and byte totals. It also tracks a map from
 * address to the still-unmatched allocation, the frees that matched nothing, and the blocks freed
 * on a different thread than the one that allocated them. Allocations left in the map at the end
 * are the unmatched ones. The report is written to outputFilename plus .summary.txt, with
 * symbolised stacks.
 */
namespace memorytracker {
    
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Text;
    using RENNOTIX.Tools.G2Utility;
    using RENNOTIX.Tools.Base;
    using System.IO;
    
    
    public sealed class ArrayComparer<T> : IComparer<T[]> where T : IComparable {
        
        /// <summary>
        /// Compares element by element up to the shorter length and returns the first nonzero
        /// result; equal prefixes order the shorter array first, so [1,2] &lt; [1,2,0] and [1,3]
        /// &gt; [1,2,9].
        /// </summary>
        public int Compare(T[] x, T[] y) {
            for (int i = 0; (i < Math.Min(x.Length, y.Length)); i = (i + 1)) {
                int comparison = ((IComparable)(x[i])).CompareTo(y[i]);
                if ((comparison != 0)) {
                    return comparison;
                }
            }
            return x.Length.CompareTo(y.Length);
        }
    }
    
    public class PerThreadPerFrameAnalyzer {
        
        /// <summary>
        /// Counters for the whole session or for one thread; byte figures use the allocation
        /// event's size, and maxUsedMemory is the peak of currentlyUsedMemory.
        /// </summary>
        private class MemStats {
            
            public uint numberOfAllocations;
            
            public uint numberOfDeallocations;
            
            public uint numberOfUnmatchedAllocations;
            
            public uint numberOfUnmatchedDeallocations;
            
            public ulong memoryAllocated;
            
            public ulong memoryDeallocatedWithinFrame;
            
            public ulong maxUsedMemory;
            
            public ulong currentlyUsedMemory;
        }
        
        /// <summary>
        /// A mutable pair holding an allocation and the free that released it on another thread.
        /// </summary>
        private class SimplePair<T1, T2> {
            
            public T1 first;
            
            public T2 second;
            
            public SimplePair(T1 first, T2 second) {
                this.first = first;
                this.second = second;
            }
        }
        
        public void Analyze(CaptureSession session) {
            PerThreadPerFrameAnalyzer.MemStats stat = new PerThreadPerFrameAnalyzer.MemStats();
            Dictionary<ulong, PerThreadPerFrameAnalyzer.MemStats> threadStats = new Dictionary<ulong, PerThreadPerFrameAnalyzer.MemStats>();
            Dictionary<ulong, AllocationEvent> alloc = new Dictionary<ulong, AllocationEvent>();
            List<DeallocationEvent> unmatched = new List<DeallocationEvent>();
            List<PerThreadPerFrameAnalyzer.SimplePair<AllocationEvent, DeallocationEvent>> movedMemory = new List<PerThreadPerFrameAnalyzer.SimplePair<AllocationEvent, DeallocationEvent>>();
            // Events are handled in recorded order, so a free can only match an allocation seen
            // earlier in the session.
            foreach (object e in session.recordedEvents) {
                if ((e is AllocationEvent)) {
                    AllocationEvent evt = ((AllocationEvent)(e));
                    // Dictionary.Add throws ArgumentException if a second allocation arrives at an
                    // address that is still unmatched.
                    alloc.Add(evt.address, evt);
                    stat.numberOfAllocations++;
                    stat.memoryAllocated = (stat.memoryAllocated + evt.size);
                    stat.currentlyUsedMemory = (stat.currentlyUsedMemory + evt.size);
                    stat.maxUsedMemory = Math.Max(stat.currentlyUsedMemory, stat.maxUsedMemory);
                    if (!threadStats.ContainsKey(evt.threadID)) {
                        threadStats.Add(evt.threadID, new PerThreadPerFrameAnalyzer.MemStats());
                    }
                    threadStats[evt.threadID].numberOfAllocations++;
                    threadStats[evt.threadID].memoryAllocated = (threadStats[evt.threadID].memoryAllocated + evt.size);
                    threadStats[evt.threadID].currentlyUsedMemory = (threadStats[evt.threadID].currentlyUsedMemory + evt.size);
                    threadStats[evt.threadID].maxUsedMemory = Math.Max(threadStats[evt.threadID].currentlyUsedMemory, threadStats[evt.threadID].maxUsedMemory);
                }
                else {
                    // Anything that is not an AllocationEvent is taken as a DeallocationEvent.
                    DeallocationEvent evt2 = (e as DeallocationEvent);
                    stat.numberOfDeallocations++;
                    if (!threadStats.ContainsKey(evt2.threadID)) {
                        threadStats.Add(evt2.threadID, new PerThreadPerFrameAnalyzer.MemStats());
                    }
                    threadStats[evt2.threadID].numberOfDeallocations++;
                    if (alloc.ContainsKey(evt2.address)) {
                        // Freed bytes and the used-memory drop are credited to the freeing thread,
                        // not the allocating one.
                        stat.memoryDeallocatedWithinFrame = (stat.memoryDeallocatedWithinFrame + alloc[evt2.address].size);
                        threadStats[evt2.threadID].memoryDeallocatedWithinFrame = (threadStats[evt2.threadID].memoryDeallocatedWithinFrame + alloc[evt2.address].size);
                        stat.currentlyUsedMemory = (stat.currentlyUsedMemory - alloc[evt2.address].size);
                        stat.maxUsedMemory = Math.Max(stat.currentlyUsedMemory, stat.maxUsedMemory);
                        threadStats[evt2.threadID].currentlyUsedMemory = (threadStats[evt2.threadID].currentlyUsedMemory - alloc[evt2.address].size);
                        threadStats[evt2.threadID].maxUsedMemory = Math.Max(threadStats[evt2.threadID].currentlyUsedMemory, threadStats[evt2.threadID].maxUsedMemory);
                        // A block freed on another thread is kept together with its allocation for
                        // the ownership report.
                        if ((alloc[evt2.address].threadID != evt2.threadID)) {
                            movedMemory.Add(new PerThreadPerFrameAnalyzer.SimplePair<AllocationEvent, DeallocationEvent>(alloc[evt2.address], evt2));
                        }
                        alloc.Remove(evt2.address);
                    }
                    else {
                        // A free with no earlier allocation at this address is counted and kept in
                        // unmatched.
                        stat.numberOfUnmatchedDeallocations++;
                        threadStats[evt2.threadID].numberOfUnmatchedDeallocations++;
                        unmatched.Add(evt2);
                    }
                }
            }
            foreach (AllocationEvent e2 in alloc.Values) {
                stat.numberOfUnmatchedAllocations++;
                // The thread entry exists because the allocation itself created it.
                threadStats[e2.threadID].numberOfUnmatchedAllocations++;
                string[] symStack = new string[e2.stack.Frames.Length];
                for (int i = 0; (i < symStack.Length); i = (i + 1)) {
                    symStack[i] = session.initialState.ResolveAddress(e2.stack.Frames[i]);
                }
            }
            {
                StringBuilder msgSB = new StringBuilder();
                // Placeholders do not follow argument order: {4} and {5}, the unmatched allocation
                // and free counts, are printed in parentheses after numalloc and numdealloc.
                msgSB.Append(string.Format("\nmemstats:\nnumalloc: {0}({4})\nnumdealloc: {1}({5})\nmemalloc: {2}\nmemdealloc: {3}\nmaxusedmemory: {6}\n", new object[] {
                            stat.numberOfAllocations,
                            stat.numberOfDeallocations,
                            stat.memoryAllocated,
                            stat.memoryDeallocatedWithinFrame,
                            stat.numberOfUnmatchedAllocations,
                            stat.numberOfUnmatchedDeallocations,
                            stat.maxUsedMemory}));
                foreach (KeyValuePair<ulong, PerThreadPerFrameAnalyzer.MemStats> kv in threadStats) {
                    // Here {6} is the thread name and {7} the peak usage.
                    msgSB.Append(string.Format("memstats for thread \"{6}\":\nnumalloc: {0}({4})\nnumdealloc: {1}({5})\nmemalloc: {2}\nmemdealloc: {3}\nmaxusedmemory: {7}\n", new object[] {
                                kv.Value.numberOfAllocations,
                                kv.Value.numberOfDeallocations,
                                kv.Value.memoryAllocated,
                                kv.Value.memoryDeallocatedWithinFrame,
                                kv.Value.numberOfUnmatchedAllocations,
                                kv.Value.numberOfUnmatchedDeallocations,
                                session.initialState.ThreadName(kv.Key),
                                kv.Value.maxUsedMemory}));
                }
                // Only the allocating stack is printed for each cross-thread release, in the order
                // the frees were seen.
                msgSB.Append("\n\nthread ownership report:\n");
                foreach (PerThreadPerFrameAnalyzer.SimplePair<AllocationEvent, DeallocationEvent> pair in movedMemory) {
                    msgSB.Append(string.Format("memory allocated on thread \"{0}\" was released on thread \"{1}\" stack:\n", session.initialState.ThreadName(pair.first.threadID), session.initialState.ThreadName(pair.second.threadID)));
                    for (int i = 0; (i < pair.first.stack.Frames.Length); i = (i + 1)) {
                        // Frame i is indented by i spaces and prefixed with +, so the third frame
                        // prints as two spaces, then +, then its symbol.
                        msgSB.Append(string.Format("{1}+{0}\n", session.initialState.ResolveAddress(pair.first.stack.Frames[i]), new StringBuilder().Append(' ', i)));
                    }
                }
                msgSB.Append("\n\nunmatched allocations report:\n");
                // The dictionary's enumeration order, not event order, decides the order of this
                // section.
                foreach (AllocationEvent e in alloc.Values) {
                    msgSB.Append(string.Format("memory allocated on thread \"{0}\" , size: {1} stack:\n", session.initialState.ThreadName(e.threadID), e.size));
                    string[] symStack = new string[e.stack.Frames.Length];
                    for (int i = 0; (i < symStack.Length); i = (i + 1)) {
                        msgSB.Append(string.Format("{1}+{0}\n", session.initialState.ResolveAddress(e.stack.Frames[i]), new StringBuilder().Append(' ', i)));
                    }
                }
                msgSB.Append("\n\n---End of report---\n");
                // WriteAllText replaces any existing summary file with the same name.
                System.IO.File.WriteAllText(session.outputFilename + ".summary.txt", msgSB.ToString());
            }
        }
    }
}
