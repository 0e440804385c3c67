/*
 * Walks processState.Allocations once and writes a fragmentation report for the first memory pool
 * to memory_report.txt. Each allocation inside Pools[0] becomes a USED line with its collapsed
 * stack. Any gap between the previous block's end (address plus size plus footer) and the current
 * block's start (address minus header) becomes a FREE line, feeds the size buckets and competes
 * for the largest-gaps list. Gaps are measured only against the previous in-pool allocation, so
 * the walk relies on ascending address order.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.IO;

namespace memorytracker
{
    public static class MemoryStateAnalyzer
    {
        /// <summary>
        /// Per exact allocation size: how many allocations have it and their summed Overhead.
        /// </summary>
        private class AllocationsInfoBySize
        {
            public ulong count;
            public ulong overhead;
        }

        /// <summary>
        /// A gap between two consecutive in-pool blocks: start address and length in bytes.
        /// </summary>
        private struct FreeBlock
        {
            public ulong address;
            public ulong size;
        }

        public static void Analyze(ProcessState processState)
        {
            //analyze the current allocations
            //and get a feel for external fragmentation
            ulong totalFree = 0;
            ulong totalUsed = 0;
            ulong totalFreeLE16 = 0;
            ulong totalFreeLE32 = 0;
            ulong totalFreeLE64 = 0;
            ulong totalFreeLE128 = 0;
            ulong totalFreeLE256 = 0;
            ulong totalFreeLE512 = 0;
            ulong totalFreeLE1024 = 0;
            ulong totalOverhead = 0;
            UInt64 totalSmallPoolAllocation = 0;
            UInt64 totalSmallPoolOverhead = 0;

            Dictionary<ulong, AllocationsInfoBySize> allocInfo = new Dictionary<ulong, AllocationsInfoBySize>();
            Dictionary<string, ulong> totalStringAllocation = new Dictionary<string, ulong>();
            List<FreeBlock> topTenFreeBlocks = new List<FreeBlock>();
            // Smallest size currently in topTenFreeBlocks; once the list holds 20 gaps, a new gap
            // must be strictly larger to enter.
            ulong topTenFreeBlocksMin = 0;

            // Passed to every ResolveStack call below together with the allocation's stack.
            List<string> frameFilter = new List<string>();
            frameFilter.Add("MemDebug::OnAlloc");
            frameFilter.Add("ZAllocatorBase::AllocateAligned_");

            uint smallCount = 0;
            uint bigCount = 0;
            // CreateText overwrites any earlier report in the current working directory; the using
            // block closes the writer even if the walk throws.
            using (StreamWriter outputFile = File.CreateText("memory_report.txt"))
            {
                // Sentinel: its end computes to ulong.MaxValue without overflow, so the first
                // in-pool allocation never reports a gap and pool space before it is not counted
                // as free.
                AllocationEvent prev = new AllocationEvent
                {
                    address = ulong.MaxValue,
                    size = 0,
                    footerSize = 0,
                    headerSize = 0
                };
                // Allocations outside [StartAddress, StartAddress + Length) of Pools[0] are
                // skipped before any counting and never become prev, so gaps lie between in-pool
                // neighbours only.
                foreach (AllocationEvent allocation in processState.Allocations)
                {
                    //only allocations inside the first pool are part of this analysis
                    if (allocation.address < processState.Pools[0].StartAddress || allocation.address >= (processState.Pools[0].StartAddress + processState.Pools[0].Length))
                        continue;

                    //get info about size categories
                    if (!allocInfo.ContainsKey(allocation.size))
                        allocInfo.Add(allocation.size, new AllocationsInfoBySize());
                    allocInfo[allocation.size].count++;
                    allocInfo[allocation.size].overhead += (allocation.Overhead);

                    //get info about 1024 threshold
                    if (allocation.size <= 1024)
                        smallCount++;
                    else
                        bigCount++;

                    //check if the blocks are contiguous
                    ulong prevBlockEnd = prev.address + prev.size + prev.footerSize;
                    // Example: prev at 0x1000, size 0x20, footer 8 ends at 0x1028; current at
                    // 0x1040 with header 16 starts at 0x1030, leaving an 8-byte gap. Touching or
                    // overlapping blocks give none.
                    ulong currentBlockStart = allocation.address - allocation.headerSize;
                    if (prevBlockEnd < currentBlockStart)
                    {
                        //there's a free block
                        ulong address = prevBlockEnd;
                        ulong size = currentBlockStart - prevBlockEnd;

                        // End address is inclusive (address + size - 1); MB figures divide by
                        // 1048576 as float.
                        outputFile.WriteLine(string.Format("[{0:X16}-{1:X16}] FREE {2,9} bytes, {3,6:0.00} MBs", address, address + size - 1, size, size / 1048576.0f));

                        // New gaps are appended, the list re-sorted descending and cut to 20, and
                        // the minimum taken from its last entry; a gap equal to the minimum is not
                        // added once full.
                        if (topTenFreeBlocks.Count < 20 || topTenFreeBlocksMin < size)
                        {
                            topTenFreeBlocks.Add(new FreeBlock {address = address, size = size});
                            topTenFreeBlocks = topTenFreeBlocks.OrderByDescending(x => x.size).Take(20).ToList();
                            topTenFreeBlocksMin = topTenFreeBlocks.Last().size;
                        }

                        // totalFree counts every gap; the buckets below are disjoint, so a 40-byte
                        // gap adds only to totalFreeLE64 and gaps over 1024 bytes only to
                        // totalFree.
                        totalFree += size;

                        //various info
                        if (size <= 16)
                            totalFreeLE16 += size;
                        else if (size <= 32)
                            totalFreeLE32 += size;
                        else if (size <= 64)
                            totalFreeLE64 += size;
                        else if (size <= 128)
                            totalFreeLE128 += size;
                        else if (size <= 256)
                            totalFreeLE256 += size;
                        else if (size <= 512)
                            totalFreeLE512 += size;
                        else if (size <= 1024)
                            totalFreeLE1024 += size;
                    }

                    var resolvedStack = CollapseStackToSingleLine(processState.ResolveStack(allocation.stack, frameFilter));
                    // The printed range spans header to footer; effective and overhead columns
                    // come from the event's SizeIncludingOverhead and Overhead.
                    outputFile.WriteLine(string.Format("[{0:X16}-{1:X16}] USED {2,9} bytes, {3,6:0.00} MBs, effective:{4,9} bytes {5,6:0.00} MBs overhead:{6,4} bytes alignment: {7,5} [ordinal:{8,8}]- {9}",
                        allocation.address - allocation.headerSize,
                        allocation.address + allocation.size + allocation.footerSize - 1,
                        allocation.size,
                        allocation.size / 1048576.0f,
                        allocation.SizeIncludingOverhead,
                        allocation.SizeIncludingOverhead / 1048576.0f,
                        allocation.Overhead,
                        allocation.alignment,
                        allocation.number,
                        resolvedStack));

                    //get the string-sourced allocations and overhead
                    var resolvedStackLine0 = CollapseStackToSingleLine(processState.ResolveStack(allocation.stack, frameFilter), 1);
                    // The stack is resolved again but collapsed to its first entry only, so
                    // ZString must appear, case-sensitively, in the top resolved frame for the
                    // allocation to count as string related.
                    if (resolvedStackLine0.Contains("ZString"))
                    {
                        totalSmallPoolAllocation += allocation.size;
                        totalSmallPoolOverhead += allocation.Overhead;
                        // Keyed by the full collapsed stack, so allocations from identical call
                        // paths accumulate into one row.
                        if (!totalStringAllocation.ContainsKey(resolvedStack))
                            totalStringAllocation.Add(resolvedStack, 0);
                        totalStringAllocation[resolvedStack] += allocation.size;
                    }

                    //get totals
                    totalUsed += allocation.size;
                    totalOverhead += allocation.Overhead;

                    // Updated after the gap check so the next iteration measures from this block's
                    // end.
                    prev = allocation;
                }

                /*
                15. at the end, largest ten blocks with addresses    
                 */
                outputFile.WriteLine("\n\n{0} largest free blocks list:", topTenFreeBlocks.Count);
                // Printed largest first because the list is kept sorted descending; it has fewer
                // than 20 entries when fewer gaps exist.
                foreach (FreeBlock block in topTenFreeBlocks)
                {
                    outputFile.WriteLine(string.Format("[{0:X16}-{1:X16}]: {2,9} bytes, {3:0.##} MBs", block.address, block.address + block.size - 1, block.size, block.size / 1048576.0f));
                }

                outputFile.WriteLine("\n\n");

                /*
                10. total allocated space
                    total sizes with overhead
                    total free
                    total free <= 16,32,64,128,256,512,1024
                    small pool total allocation
                 */
                outputFile.WriteLine("total used: {0}", totalUsed);
                outputFile.WriteLine("total overhead: {0}", totalOverhead);
                outputFile.WriteLine("total free: {0}", totalFree);
                outputFile.WriteLine("total free <= 16: {0}", totalFreeLE16);
                outputFile.WriteLine("total free <= 32: {0}", totalFreeLE32);
                outputFile.WriteLine("total free <= 64: {0}", totalFreeLE64);
                outputFile.WriteLine("total free <= 128: {0}", totalFreeLE128);
                outputFile.WriteLine("total free <= 256: {0}", totalFreeLE256);
                outputFile.WriteLine("total free <= 512: {0}", totalFreeLE512);
                outputFile.WriteLine("total free <= 1024: {0}", totalFreeLE1024);
                outputFile.WriteLine("{0} small allocations (<=1024) {1} big allocations\n\n", smallCount, bigCount);

                /*
                11. Small pool total. sorted by most allocated reference stacks
                 */
                outputFile.WriteLine("string related total allocation size: {0} bytes and overhead: {1} bytes:", totalSmallPoolAllocation, totalSmallPoolOverhead);
                // Stacks ordered by their summed bytes, largest first.
                foreach (var kv in totalStringAllocation.OrderByDescending(x => x.Value))
                {
                    outputFile.WriteLine("{0,9}: {1}", kv.Value, kv.Key);
                }

                outputFile.WriteLine("\n\nAllocations per size");
                /*
                12. number of allocations and total size for each size category
                 */
                foreach (var kv in allocInfo.OrderBy(x => x.Key))
                {
                    outputFile.WriteLine("[{0,9} bytes] count: {1,5} overhead: {2,7} bytes", kv.Key, kv.Value.count, kv.Value.overhead);
                }
            }
        }

        /// <summary>
        /// Caps the collapsed stack at 1000 entries.
        /// </summary>
        private static string CollapseStackToSingleLine(string[] stack)
        {
            return CollapseStackToSingleLine(stack, 1000);
        }

        /// <summary>
        /// Appends each entry followed by a semicolon and tab, stopping after maxEntries; [a, b, c]
        /// with maxEntries 2 yields a;\tb;\t, and maxEntries 0 or an empty stack yields an empty
        /// string.
        /// </summary>
        private static string CollapseStackToSingleLine(string[] stack, uint maxEntries)
        {
            StringBuilder builder = new StringBuilder();
            foreach (string s in stack)
            {
                if (maxEntries == 0)
                    break;

                builder.Append(s + ";\t");
                maxEntries--;
            }

            return builder.ToString();
        }
    }
}
