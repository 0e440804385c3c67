/*
 * Declares the read-only statistics a memory node exposes: current size and count, average size,
 * per-update deltas, the largest delta count and the session total. The System.ComponentModel
 * Description and DisplayName attributes supply labels and help text for display, and IsByteSize
 * marks the properties whose values are byte amounts rather than counts.
 */
using System.ComponentModel;

namespace memorytracker
{
    public interface IMemNode
    {
        string Name { get; }

        [Description("Currently allocated memory."), IsByteSize(true), DisplayName("Size")]
        ulong Size { get; }

        [Description("Current number of memory allocations."),DisplayName("Count")]
        ulong Count { get; }

        [Description("Average size of current memory allocations."), DisplayName("Avg. size")]
        [IsByteSize(true)]
        ulong AvgSizeInt { get; }

        [Description("Size of memory allocated since last update."), DisplayName("Delta Size")]
        [IsByteSize(true)]
        ulong DeltaSize { get; }

        [Description("Number of memory allocations since last update."), DisplayName("Delta Count")]
        ulong DeltaCount { get; }

        [Description("Maximum number of memory allocations in all updates in this session."),DisplayName("Max Delta Count")]
        ulong MaxDeltaCount { get; }

        [Description("Total number of memory allocations in this session."),DisplayName("Total Count")]
        ulong TotalCount { get; }
    }
}
