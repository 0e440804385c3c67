using System;

namespace memorytracker
{
    /// <summary>
    /// A resource the monitored process has loaded, by its 64-bit runtime id.
    /// </summary>
    [Serializable]
    public sealed class LoadedResourceInfo
    {
        public ulong ridResource;
        public string idResource;
        public int refCount;
        public int headerRefCount;
        public int actualSysMemory;
    }
}
