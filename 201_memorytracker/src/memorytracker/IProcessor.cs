using System;
using System.Collections.Generic;
using System.Threading;
using RENNOTIX.Tools.G2Utility;

namespace memorytracker
{
    /// <summary>
    /// How allocations are grouped into scopes in the tree; chosen through SetCategorization.
    /// </summary>
    public enum ScopeMode
    {
        None,
        Raw,
        SimplifiedResources,
        ResourceOwners
    }

    public enum ResourceRelatedUpdate
    {
        Add,
        RefCount,
        Remove,
        Plus,
        Changed,
        Equal,
        Minus,
        ResourceLoaded,
        ResourceReloaded,
        ResourceAddRef,
        ResourceHeaderAddRef,
        ResourceRelease,
        ResourceHeaderRelease,
        ResourceUnloaded
    }

    /// <summary>
    /// Raised with the resource and the kind of change it went through.
    /// </summary>
    public delegate void ResourceRelatedUpdateHandler(LoadedResourceInfo resourceInfo, ResourceRelatedUpdate update);
    public delegate void AccessStateCallback(ProcessState state);

    public delegate void PoolAddedHandler(int i);

    public delegate void ResetHandler();
    public delegate void HistoryChangedHandler(int i);
    public delegate void ThreadAddedHandler(ulong id, string name);
    public delegate void RID64ResolutionFailedHandler(RuntimeResourceID failedResourceID, string reason);

    // Define an Address context resolver interface, so we can resolve symbols in this or remote target processes.
    public interface IProcessor
    {
        /// Something happened to a loaded resource instance.
        event ResourceRelatedUpdateHandler ResourceRelatedUpdateEvent;
        /// New Memory Pool Memory Range Entry become available.
        event PoolAddedHandler  PoolAddedEvent;
        /// Some changes happened to Scope Categorization... eg. type of categorization.
        event HistoryChangedHandler HistoryChanged;
        /// One or more packets with a new Thread ID + Thread name assignment were processed.
        event ThreadAddedHandler ThreadAddedEvent;
        /// <summary>
        /// Raised when the collected state is cleared and consumers must drop their data.
        /// </summary>
        event ResetHandler ResetEvent;
        /// Something happened that caused RID64 resolution failed (bad RID64 values).
        event RID64ResolutionFailedHandler RID64ResolutionFailed;


        /// The main tree model. Direct access from Content consumers.
        MemoryTreeModel Model { get; }

        /// <summary>
        /// Whether sizes are displayed in megabytes instead of bytes.
        /// </summary>
        bool      IsSizeInMB { get; }

        /// Something to preserve a certain state between scans.
        uint DeltaUpdateNumber { get; }

        // Access to information about the remote platform we are connected to... used for isolation and various hacks.
        string CurrentPlatform { get; set; }

        // Get the information about the memory pool ranges (as belongs to the debugged process)
        List<PoolInfo> Pools { get; }

        // Got address, find Symbol Name or static replacement string
        string ResolveAddress(ulong address);

        // A call stack. Finds a human readable stack (multi-line) for this process state.
        string[] ResolveStack(FrameList stack);

        // Given a scope ordinal, return a scope name.
        string GetScopeName(uint scopeID);

        /// <summary>
        /// Try to find the pool, inside which, this address is.
        /// </summary>
        /// <param name="address">memory address</param>
        /// <param name="poolIndex">returns the pool index</param>
        /// <returns>returns the pool, if successful, else returns null.</returns>
        PoolInfo FindPoolByAddress(ulong address, out int poolIndex);


        /// <summary>
        /// History entry for the given index, matching the index passed with HistoryChanged.
        /// </summary>
        AllocationHistory GetHistory(int i);

        void SyncTreeView(int markerIndex);

        void LoadSnapshot(string filename);
        void SaveSnapshot(string filename, bool includeHistory);
        void DiffSnapshots(string beginFilename, string endFilename);

        void SetCategorization(ScopeMode scopeMode);

        void AnalyzeMemory();

        /// <summary>
        /// Finds allocations inside both the address and the size range; results come through the
        /// callback with a progress value and a done flag.
        /// </summary>
        void Query(ulong minAddress, ulong maxAddress, ulong minSize, ulong maxSize, int maxResults, QueryCallback callback);

    }

    public delegate void QueryCallback(int prc, IEnumerable<AllocInfoEx> result, bool done);

    /// <summary>
    /// Command codes read from the wire; values are positional after PushScope, so new entries go
    /// only at the end and unused slots stay in place.
    /// </summary>
    public enum CommandType
    {
        Terminate = 0,
        PushScope = 1,
        __Unused__ = 2,
        ThreadName,
        SaveSnapshot,
        Available,
        PopScope,
        AppState,
        FreeWithStack,
        NewModule,
        PushScopeRid,
        LoadResource,
        UnloadResource,
        AddRefResource,
        ReleaseResource,
        HeaderAddRefResource,
        HeaderReleaseResource,
        BeginInstallingResource,
        EndInstallingResource,
        MemoryRange,
        NamedMarker,
        Commit,
        Decommit
    };

    /// <summary>
    /// Top-level packet kind; the numeric values must match the sender.
    /// </summary>
    public enum PacketType
    {
        Allocation = 0,
        Deallocation,
        Command,
        AllocationEx
    };

    /// <summary>
    /// Frame phase markers numbered from 1, so a value of 0 is never a marker.
    /// </summary>
    public enum Marker
    {
        Begin_FrameUpdate = 1,
        Begin_PhysicsBeginUpdate,
        End_PhysicsBeginUpdate,
        Begin_PhysicsEndUpdate,
        End_PhysicsEndUpdate,
        End_FrameUpdate
    }
}
