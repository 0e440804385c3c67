/*
 * Contains includes Start but excludes End: [16, 32) holds 16 and 31 but not 32, and holds nothing
 * when End is not above Start.
 */
using System;

namespace memorytracker
{
    /// <summary>
    /// An address range [Start, End).
    /// </summary>
    [Serializable]
    public class MemoryInterval
    {
        public MemoryInterval(ulong start, ulong end)
        {
            Start = start;
            End = end;
        }

        public ulong Start { get; private set; }

        public ulong End { get; private set; }

        public bool Contains(ulong address)
        {
            return address >= Start && address < End;
        }
    }
}
