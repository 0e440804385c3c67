using System;
using System.Collections.Generic;
using System.Linq;

namespace memorytracker
{
    /// <summary>
    /// What is known of the monitored process: its live allocations, stacks, pools with their
    /// allocation histories, modules, threads, scopes, application state and loaded resources.
    /// DiskStorage saves and loads it.
    /// </summary>
    [Serializable]
    public sealed class ProcessState
    {
        public readonly Dictionary<FrameList, FrameList> allUniqueStacks = new Dictionary<FrameList, FrameList>();
        public readonly Dictionary<ulong, LoadedResourceInfo> loadedResources = new Dictionary<ulong, LoadedResourceInfo>();
        public Dictionary<ulong, string> threadNames = new Dictionary<ulong, string>();
        public Dictionary<string, uint> scopeIDs = new Dictionary<string, uint>();
        public Dictionary<ulong, Stack<uint>> scopeStacks = new Dictionary<ulong, Stack<uint>>();
        public Dictionary<string, string> appState = new Dictionary<string, string>();

        private readonly Dictionary<ulong, AllocationEvent> allocationMap = new Dictionary<ulong, AllocationEvent>();
        private readonly List<PoolInfo> pools = new List<PoolInfo>();
        private readonly List<AllocationHistory> poolAllocationHistories = new List<AllocationHistory>();
        private List<Module> modules = new List<Module>();

        public ProcessState()
        {
            Platform = string.Empty;
            Language = string.Empty;
        }

        /// <summary>
        /// Live allocations by address.
        /// </summary>
        public Dictionary<ulong, AllocationEvent> AllocationMap
        {
            get { return allocationMap; }
        }

        /// <summary>
        /// Live allocations in address order.
        /// </summary>
        public IEnumerable<AllocationEvent> Allocations
        {
            get { return allocationMap.Values.OrderBy(allocation => allocation.address); }
        }

        public List<PoolInfo> Pools
        {
            get { return pools; }
        }

        /// <summary>
        /// One history a pool, in the order of Pools.
        /// </summary>
        public IEnumerable<AllocationHistory> PoolAllocationHistories
        {
            get { return poolAllocationHistories; }
        }

        public List<Module> Modules
        {
            get { return modules; }
            set { modules = value ?? new List<Module>(); }
        }

        public IDictionary<ulong, string> ThreadNames
        {
            get { return threadNames; }
        }

        public IDictionary<string, uint> ScopeIDs
        {
            get { return scopeIDs; }
        }

        public IDictionary<ulong, Stack<uint>> ScopeStacks
        {
            get { return scopeStacks; }
        }

        public IDictionary<string, string> AppState
        {
            get { return appState; }
        }

        public uint TicksPerSecond { get; set; }

        public uint? ProcessID { get; set; }

        public string Platform { get; set; }

        public string Language { get; set; }

        public void AddPool(PoolInfo pool, AllocationHistory allocationHistory)
        {
            pools.Add(pool);
            poolAllocationHistories.Add(allocationHistory);
        }

        public AllocationHistory GetPoolAllocationHistory(int poolIndex)
        {
            return poolAllocationHistories[poolIndex];
        }

        /// <summary>
        /// The pool holding the address, or null. poolIndex comes in as a hint (the pool found
        /// last, tried first) and goes out as the index found, -1 for none.
        /// </summary>
        public PoolInfo FindPoolByAddress(ulong address, ref int poolIndex)
        {
            if (poolIndex < 0 || poolIndex >= pools.Count || !pools[poolIndex].Contains(address))
                poolIndex = pools.FindIndex(pool => pool.Contains(address));
            return poolIndex < 0 ? null : pools[poolIndex];
        }

        public Module FindModuleByAddress(ulong address)
        {
            return modules.FirstOrDefault(module => module.Contains(address));
        }

        public string ThreadName(ulong threadID)
        {
            string name;
            return threadNames.TryGetValue(threadID, out name) ? name : string.Format("0x{0:X}", threadID);
        }

        public string GetScopeName(uint scopeID)
        {
            foreach (var scope in scopeIDs)
            {
                if (scope.Value == scopeID)
                    return scope.Key;
            }
            return null;
        }

        /// <summary>
        /// The symbol of an address: "module!symbol", "module+0xoffset" without symbols, or the bare
        /// address outside every module.
        /// </summary>
        public string ResolveAddress(ulong address)
        {
            Module module = FindModuleByAddress(address);
            if (module == null)
                return string.Format("0x{0:X16}", address);

            string moduleName = System.IO.Path.GetFileName((module.filename ?? string.Empty).Replace('\\', '/'));
            Symbol symbol = module.symbols == null ? null : module.FindSymbolByAddress(address);
            return symbol != null
                ? string.Format("{0}!{1}", moduleName, symbol.text)
                : string.Format("{0}+0x{1:X}", moduleName, address - module.baseAddress);
        }

        public string[] ResolveStack(FrameList stack)
        {
            return ResolveStack(stack, null);
        }

        /// <summary>
        /// The symbols of a stack, leaf first, leaving out frames whose symbol holds one of the
        /// filter texts.
        /// </summary>
        public string[] ResolveStack(FrameList stack, IList<string> frameFilter)
        {
            return stack.Frames
                .Select(ResolveAddress)
                .Where(symbol => frameFilter == null || !frameFilter.Any(symbol.Contains))
                .ToArray();
        }
    }
}
