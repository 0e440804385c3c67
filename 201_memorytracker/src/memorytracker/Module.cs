using System;
using System.Collections.Generic;
using System.Diagnostics;

namespace memorytracker
{
    /// <summary>
    /// An executable module - that is, an executable file or DLL, loaded into the processor's memory.
    /// </summary>
    /// 
    [Serializable]
    [DebuggerDisplay("[{baseAddress}] ({size}) {filename}")]
    public sealed class Module : IComparable<Module>
    {
        public Module()
        {
        }

        /// <summary>
        /// Takes ownership of the symbol list and sorts it in place, so the caller's list is
        /// reordered and later lookups can binary-search it.
        /// </summary>
        public Module(ulong baseAddress, ulong size, string filename, string pdbFilename, List<Symbol> symbols)
        {
            this.baseAddress = baseAddress;
            this.size = size;
            this.filename = filename;
            this.pdbFilename = pdbFilename;
            this.symbols = symbols;

            symbols.Sort();
            foreach (var symbol in symbols)
            {
                // Offsets are relative to baseAddress; a symbol ending past size would let lookups
                // return a symbol for an address outside this module.
                if (symbol.offset + symbol.size > size)
                    throw new Exception("Symbols is outside module range!");
            }
        }

        /// <summary>
        /// Find a symbol by its address. Largest Symbol of symbol < address is returned
        /// </summary>
        public Symbol FindSymbolByAddress(ulong address)
        {
            if (!Contains(address))
                return null;

            // Cache and search work on module-relative offsets, so the same symbol table serves
            // wherever the module is loaded.
            ulong offset = address - this.baseAddress;
            // The cache is not serialized, so after deserialization it is null and must be rebuilt
            // here.
            if (this.queryCache == null)
                this.queryCache = new Dictionary<ulong, Symbol>();

            Symbol result;

            if (this.queryCache.TryGetValue(offset, out result))
            {
                this.cacheHits++;
                return result;
            }

            // Symbols compare by offset, so the probe only needs the offset; size and name are
            // placeholders.
            int idx = this.symbols.BinarySearch(new Symbol(offset, 0, null));

            // An exact hit, including one at index 0, is taken directly; a miss falls to the scan
            // below.
            if (idx >= 0)
            {
                result = this.symbols[idx];
            }
            else
            {
                // ~idx is the insertion point, so the element before it is the last symbol
                // starting below the offset. Example: symbols at 0x10 and 0x40, offset 0x30 gives
                // insertion point 1, so the scan starts at index 0.
                idx=~idx - 1;
                for (;idx >= 0; idx--)
                {
                    var s = this.symbols[idx];
                    // Unsigned subtraction cannot go negative here because every scanned symbol
                    // starts at or below the offset.
                    var sOffset = offset - s.offset;
                    // Walks backwards until a symbol actually covers the offset, which allows for
                    // gaps and overlapping symbols.
                    if (sOffset < s.size)
                    {
                        result = s;
                        break;
                    }
                }
            }

            // Misses are cached as null too, so an address with no covering symbol is not searched
            // again.
            this.queryCache.Add(offset, result);

            return result;
        }

        /// <summary>
        /// Return whether this module contains a given address
        /// </summary>
        public bool Contains(ulong address)
        {
            // For a module reaching the top of the address space, baseAddress + size overflows and
            // the test fails for every address.
            return address >= this.baseAddress && address < this.baseAddress + this.size;
        }

        /// <summary>
        /// Sort modules by their base address
        /// </summary>
        public int CompareTo(Module rhs)
        {
            return this.baseAddress.CompareTo(rhs.baseAddress);
        }

        // Basic information about this module
        public ulong baseAddress;
        public readonly ulong size;
        public readonly string filename;
        public readonly string pdbFilename;

        // All symbols for this module (possibly empty)
        public readonly List<Symbol> symbols;

        // Debugging purposes
        [NonSerialized] uint cacheHits = 0;

        [NonSerialized]
        Dictionary<ulong, Symbol> queryCache = new Dictionary<ulong, Symbol>();

    }
}
