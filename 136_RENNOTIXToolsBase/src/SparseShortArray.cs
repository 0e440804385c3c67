using System;

namespace RENNOTIX.Tools.Base
{
    /// <summary>
    /// Stores values only for the indices that were set. The size must be lower than 255
    /// </summary>
    [Serializable]
    public class SparseShortArray<T>
    {
        // The size of the index buffer
        public int size;

        // Position of each index in the items array, 255 when unused
        public byte[] indices;

        // The values that were set, grows by one for each new index
        public T[] items = new T[0];

        /// <summary>
        /// size must be under 255, because the byte value 255 marks an unused slot.
        /// </summary>
        public SparseShortArray(int size)
        {
            if(size >= 255)
                throw new ArgumentException("SparseShortArray should be shorter than 255");

            this.size = size;
            indices   = new byte[size];
            for(var i = 0; i < size; ++i)
                indices[i] = 255;
        }

        public T this[int i]
        {
            get
            {
                // Reading an index that was never set uses 255 as the position and throws
                // IndexOutOfRange unless that many items exist.
                return items[this.indices[i]];
            }
            set
            {
                if (this.indices[i] == 255)
                {
                    // Need to add a new item when the index is unused
                    this.indices[i] = (byte) items.Length;
                    // Each new index resizes and copies the array, so setting n indices costs
                    // O(n²) copies; items are never removed.
                    Array.Resize(ref items, items.Length + 1);

                    // Set the value
                    items[items.Length - 1] = value;
                }
                else
                {
                    // Otherwise override
                    items[this.indices[i]] = value;
                }
            }
        }
    }
}
