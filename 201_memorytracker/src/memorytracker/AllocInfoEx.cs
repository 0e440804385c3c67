using System.Collections.Generic;

namespace memorytracker
{
    /// <summary>
    /// One allocation found by a memory query, with its resolved stack.
    /// </summary>
    public sealed class AllocInfoEx
    {
        public int AllocIndex { get; set; }

        public AllocationEvent AllocInfo { get; set; }

        public IEnumerable<string> StackTrace { get; set; }

        /// <summary>
        /// The module the allocation's innermost frame lies in.
        /// </summary>
        public string Lib { get; set; }
    }

    public delegate void SeachCallback(int found);
}
