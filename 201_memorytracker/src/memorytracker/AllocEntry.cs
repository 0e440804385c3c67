/*
 * Holds one allocation's address, size and captured stack frames.
 */
namespace memorytracker
{
    public struct AllocEntry
    {
        public ulong address;
        public ulong size;
        public FrameList stack;
    }
}
