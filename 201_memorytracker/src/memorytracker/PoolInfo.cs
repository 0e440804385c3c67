using System;

namespace memorytracker
{
    /// <summary>
    /// A memory pool (address range) of the monitored process, as its MemoryRange packet names it.
    /// A page size of 0 means the pool reports no page commits.
    /// </summary>
    [Serializable]
    public sealed class PoolInfo
    {
        public PoolInfo(string name, ulong startAddress, ulong length, ulong pageSize)
        {
            Name = name;
            StartAddress = startAddress;
            Length = length;
            PageSize = pageSize;
        }

        public string Name { get; private set; }

        public ulong StartAddress { get; private set; }

        public ulong Length { get; private set; }

        public ulong PageSize { get; private set; }

        public ulong EndAddress
        {
            get { return StartAddress + Length; }
        }

        public bool Contains(ulong address)
        {
            return address >= StartAddress && address - StartAddress < Length;
        }

        public override string ToString()
        {
            return Name;
        }
    }
}
