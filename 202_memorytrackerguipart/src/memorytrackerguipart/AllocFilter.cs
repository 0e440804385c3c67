/*
 * Decides whether one allocation passes the user's filter; a zero thread ID or zero maxSize
 * disables that test, and the address range applies only when maxAddress exceeds minAddress.
 */
using memorytracker;

namespace memorytrackerguipart
{
    public struct AllocFilter
    {
        public ulong allocThreadID;
        public ulong freeThreadID;

        public ulong minSize;
        public ulong maxSize;

        public ulong minAddress;
        public ulong maxAddress;

        public bool TestAllocation(ulong address, AllocationInfo allocInfo, FreeInfo freeInfo)
        {
            if (allocThreadID != 0 && allocInfo.threadID != allocThreadID)
                return false;

            if (freeThreadID != 0)
            {
                // A free-thread filter rejects any allocation that has no free info.
                if (freeInfo == null || freeInfo.threadID != freeThreadID)
                    return false;
            }

            if (allocInfo.size < minSize)
                return false;
            if (maxSize != 0 && allocInfo.size > maxSize)
                return false;

            // Keeps allocations that overlap [minAddress, maxAddress): address 0x1000 of size
            // 0x100 ends at 0x1100, so a minAddress of 0x1100 rejects it.
            if (maxAddress > minAddress
                && ((address + allocInfo.size) <= minAddress || address >= maxAddress))
            {
                return false;
            }

            return true;
        }
    }
}
