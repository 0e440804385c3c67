/*
 * Reverses the byte order of 32-bit values when constructed with swap set and returns them
 * unchanged otherwise, so callers convert every field the same way.
 */
using System;
namespace TraceSink
{
    public sealed class EndianSwapper
    {
        private readonly bool swap;
        public EndianSwapper(bool swap)
        {
            this.swap = swap;
        }

        public UInt32 Swap(UInt32 v)
        {
            if (!swap)
            {
                return v;
            }
            return SwapEndian(v);
        }

        public Int32 Swap(Int32 v)
        {
            if (!swap)
            {
                return v;
            }
            return (int)SwapEndian((uint)v);
        }

        private static UInt32 SwapEndian(UInt32 v)
        {
            // Mirrors the four bytes, for example 0x11223344 becomes 0x44332211.
            return ((v << 24) | ((v & 0xFF00) << 8) | ((v & 0xFF0000) >> 8) | (v >> 24));
        }
    }
}
