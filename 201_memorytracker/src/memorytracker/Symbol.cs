/*
 * Immutable symbol record of offset, size and text, ordered by offset alone when compared or
 * sorted.
 */
using System;
using System.Diagnostics;

namespace memorytracker
{
    [Serializable]
    [DebuggerDisplay("[{offset}] ({size}) {text}")]
    public sealed class Symbol : IComparable<Symbol>
    {
        public readonly ulong offset, size;
        public readonly string text;

        /// <summary>
        /// Leaves offset and size at zero and text null.
        /// </summary>
        public Symbol()
        {
        }

        public Symbol(ulong offset, ulong size, string text)
        {
            this.offset = offset;
            this.size = size;
            this.text = text;
        }

        /// <summary>
        /// Equal offsets compare as equal whatever the size or text.
        /// </summary>
        public int CompareTo(Symbol rhs)
        {
            return offset.CompareTo(rhs.offset);
        }
    }
}
