using System;
using System.Diagnostics;
using System.Diagnostics.CodeAnalysis;
using System.Runtime.InteropServices;


namespace memorytracker
{
    /// <summary>
    /// Events are super-fast and simple collections to use as messages from the game to the memory tracker.
    /// They are the "data" part of a command pattern - the processor already knows what that data means, what to execute and how to route it.
    /// 
    /// An event must either:
    /// 1) Operate on the MemoryHistory, or
    /// 2) Be routed to another class, probably via the Processor which its processed by.
    /// 
    /// Scopes need to implement the alloc/dealloc events, because those are handled after decode, and we need to be able to return dummy scopes
    /// that have no actual history, route events to sub-scopes etc.
    /// 
    /// Events are added to a thread-safe queue in the processor and get added after any connected mouse input.
    /// </summary>
    [StructLayout(LayoutKind.Auto)]
    [DebuggerDisplay("[{address}] ({size}) TID:{threadID}")]
    public struct AllocationEvent
    {
        /// <summary>
        /// Comments on the fields of this struct are ordinary comments, not XML documentation.
        /// </summary>
        public ulong address; /// start address of the allocation - this address can be the headerAddress if we're tracking header and footers!
        public ulong size; /// length of the allocation - this length can exclude the header and footer length if present and enabled
        public uint alignment; /// alignment requested
        public uint headerSize; /// length of header - when trackheaders is on
        public uint footerSize; /// length of footer - when trackheaders is on
        public uint threadID;
        public uint scopeID;
        public ulong number;
        public FrameList stack;

        // as seen by the OS/system/underlying allocator etc (e.g. the address written to)
        public ulong SizeIncludingOverhead { get { return headerSize + size + footerSize; } }
        public ulong Overhead { get { return headerSize + footerSize; } }
        /// <summary>
        /// Example: address 0x1010 with a 16-byte header gives header address 0x1000.
        /// </summary>
        public ulong HeaderAddress { get { return address - headerSize; } }

        /// <summary>
        /// Alignment, header and footer sizes and number are ignored, so events that differ only in
        /// those fields compare equal.
        /// </summary>
        public override bool Equals(object obj)
        {
            return obj is AllocationEvent
                && address == ((AllocationEvent)obj).address
                && threadID == ((AllocationEvent)obj).threadID
                && scopeID == ((AllocationEvent)obj).scopeID
                && size == ((AllocationEvent)obj).size
                && stack.Equals(((AllocationEvent)obj).stack);
        }

        /// <summary>
        /// Only the low 32 bits of the address are used, which agrees with Equals because equal
        /// events always share an address.
        /// </summary>
        public override int GetHashCode()
        {
            return (int)address;
        }

        public static bool operator==(AllocationEvent a, AllocationEvent b)
        {
            return a.Equals(b);
        }

        public static bool operator!=(AllocationEvent a, AllocationEvent b)
        {
            return !a.Equals(b);
        }

        /// <summary>
        /// The end passed is address + size. Example: address 100 and size 4 give (100, 104).
        /// </summary>
        public MemoryInterval Interval { get { return new MemoryInterval(address, address + size); } }
    }


    /// <summary>
    /// Only this event type is marked Serializable.
    /// </summary>
    [Serializable]
    [DebuggerDisplay("[{address}] TID:{threadID}")]
    public sealed class DeallocationEvent
    {
        public ulong address; ///< start address of the deallocation - this address can be the headerAddress if we're tracking header and footers!
        public uint threadID;
        public FrameList stack;
    }


    [DebuggerDisplay("({threadID}) {threadName}")]
    public sealed class ThreadNameEvent
    {
        public uint threadID;
        public string threadName;
    }


    [DebuggerDisplay("")]
    public sealed class AvailableEvent
    {
        public ulong[] freeMemory;
    }


    public sealed class PushScopeEvent
    {
        public uint threadID;
        public string scopeName;

    }


    public sealed class PushScopeRidEvent
    {
        public uint threadID;
        public ulong rid;
    }


    public sealed class PopScopeEvent
    {
        public uint threadID;
    }


    public class ProcessInfoEvent
    {
        public uint processId;
        public uint ticksPerSecond;
        public string platform;
        public string[] modules;
    }


    public sealed class AppStateEvent
    {
        public string key;
        public string value;
    }

    public sealed class SaveSnapshotEvent
    {
        public readonly string filename;
        public readonly bool includeHistory;

        public SaveSnapshotEvent(string filename, bool includeHistory)
        {
            this.filename = filename;
            this.includeHistory = includeHistory;
        }
    }

    public sealed class SyncTreeViewEvent
    {
        /// <summary>
        /// Holds the marker index to sync the tree view to.
        /// </summary>
        public readonly int markerIndex;

        public SyncTreeViewEvent(int markerIndex)
        {
            this.markerIndex = markerIndex;
        }
    }

    public sealed class LoadSnapshotEvent
    {
        public readonly string filename;

        public LoadSnapshotEvent(string filename)
        {
            this.filename = filename;
        }
    }

    public sealed class SubtractSnapshotEvent
    {
        public readonly string filename;

        public SubtractSnapshotEvent(string filename)
        {
            this.filename = filename;
        }
    }

    public sealed class AnalyzeMemoryEvent { }

    public sealed class SetCategorizerEvent
    {
        public readonly IAllocationCategorizer categorizer;

        public SetCategorizerEvent(IAllocationCategorizer categorizer)
        {
            this.categorizer = categorizer;
        }
    }

    public sealed class ResetEvent { }

    public sealed class QueryMemoryEvent
    {
        /// <summary>
        /// Passed on as given; the constructor does not check that min is at most max.
        /// </summary>
        public readonly ulong minAddress, maxAddress, minSize, maxSize;
        public readonly uint maxResults;
        public readonly QueryCallback callback;
        public QueryMemoryEvent(ulong minAddress, ulong maxAddress, ulong minSize, ulong maxSize, uint maxResults, QueryCallback callback)
        {
            this.minAddress = minAddress;
            this.maxAddress = maxAddress;
            this.minSize = minSize;
            this.maxSize = maxSize;
            this.maxResults = maxResults;
            this.callback = callback;
        }
    }

    public sealed class NewModuleEvent
    {
        public string moduleInfo;
    }

    public sealed class LoadResourceEvent
    {
        public ulong rid;
        public uint threadId;
    }

    public sealed class UnloadResourceEvent
    {
        public ulong rid;
        public uint threadId;
    }

    public sealed class AddRefResourceEvent
    {
        public ulong rid;
        public uint threadId;
    }

    public sealed class ReleaseResourceEvent
    {
        public ulong rid;
        public uint threadId;
    }

    public sealed class HeaderAddRefResourceEvent
    {
        public ulong rid;
        public uint threadId;
    }

    public sealed class HeaderReleaseResourceEvent
    {
        public ulong rid;
        public uint threadId;
    }

    public sealed class BeginInstallingResourceEvent
    {
        public ulong rid;
        public uint threadId;
    }

    public sealed class EndInstallingResourceEvent
    {
        public ulong rid;
        public uint threadId;
    }

    public sealed class MemoryRangeEvent
    {
        public string name;
        public ulong start, length, pageSize;
    }

    public sealed class NamedMarkerEvent
    {
        public string name;
    }

    public sealed class CommitEvent
    {
        public ulong start, length;
    }

    public sealed class DecommitEvent
    {
        public ulong start, length;
    }

}
