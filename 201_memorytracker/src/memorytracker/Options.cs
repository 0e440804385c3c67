namespace memorytracker
{
    /// <summary>
    /// What the processor keeps of the stream; set from the application options at start.
    /// </summary>
    public static class Options
    {
        static Options()
        {
            TrackAllocationState = true;
            TrackAllocationScopes = true;
            TrackAllocationHistory = true;
            TrackResourceMemory = true;
        }

        /// <summary>
        /// Live allocations and the memory tree.
        /// </summary>
        public static bool TrackAllocationState { get; set; }

        public static bool TrackAllocationScopes { get; set; }

        /// <summary>
        /// Every allocation and free of each pool, for the time line.
        /// </summary>
        public static bool TrackAllocationHistory { get; set; }

        public static bool TrackResourceMemory { get; set; }
    }
}
