using System;
using System.Collections.Generic;
using System.Diagnostics;

namespace RENNOTIX.Tools.Base
{
    /// <summary>
    /// PriorityQueue is a heap-based queue data structure.
    ///
    /// By default, PriorityQueue is a maximum-heap where the
    /// item at the head of the queue (accessed by HeadValue and
    /// HeadPriority), and also returned by Dequeue) is the
    /// highest-priority item. (Min and max refer to the ordering
    /// on the _priorities_, NOT the values.)
    /// </summary>
    public class PriorityQueue<P, V> 
    {
        private const int DEFAULT_CAPACITY = 16;
        private KeyValuePair<P, V>[] items;
        private int capacity;
        private int count;
        private readonly Comparison<P> comparison;

        public PriorityQueue()
            :
            this(DEFAULT_CAPACITY, Comparer<P>.Default)
        {
        }

        public PriorityQueue(int initialCapacity)
            :
            this(initialCapacity, Comparer<P>.Default)
        {
        }

        public PriorityQueue(IComparer<P> comparer)
            :
            this(DEFAULT_CAPACITY, comparer)
        {
        }

        /// <summary>
        /// comparer must not be null. Ties between equal priorities have no defined order.
        /// </summary>
        public PriorityQueue(int initialCapacity, IComparer<P> comparer)
        {
            count      = 0;
            comparison = comparer.Compare;

            SetCapacity(initialCapacity);
        }

        public int Count
        {
            get { return count; }
        }

        public P HeadPriority
        {
            get
            {
                Debug.Assert(count > 0);
                return items[0].Key;
            }
        }

        public int Capacity
        {
            get
            {
                return items.Length;
            }
            set
            {
                SetCapacity(value);
            }
        }

        public void Clear()
        {
            count = 0;
            SetCapacity(DEFAULT_CAPACITY);
        }

        public void Enqueue(P priority, V value)
        {
            // Grows by half: 16 becomes 24, then 36.
            if (count == capacity)
                SetCapacity((3*capacity)/2);

            BubbleInsertItem(count++, new KeyValuePair<P,V>(priority, value));
        }

        /// <summary>
        /// Removes up to takeCount matching values, scanning from the root; the result does not
        /// follow priority order.
        /// </summary>
        public List<V> TakeUnordered(int takeCount, Predicate<V> predicate)
        {
            var list = new List<V>(takeCount);

            if (count > 0)
            {
                for (int i = 0; i < count; i++)
                {
                    var v = items[i].Value;

                    if (predicate(v))
                    {
                        list.Add(v);

                        RemoveAt(i);
                        // RemoveAt reorders the heap, so the scan starts over at index 0, which
                        // makes a large take quadratic.
                        i = -1;

                        if(list.Count == takeCount)
                            break;
                    }
                }
            }

            return list;
        }

        public V Dequeue()
        {
            Debug.Assert(count > 0);
            // Dequeue on an empty queue is only checked by the assert in debug builds; release
            // builds return a default item.
            var outValue = items[0];
            RemoveAt(0);

            return outValue.Value;
        }

        private void RemoveAt(int i)
        {
            Debug.Assert(count > 0);

            // Take the last item out and clear its slot
            var swapValue = items[--count];
            // The slot is cleared so the array does not keep the removed value alive.
            items[count] = new KeyValuePair<P, V>();

            // Nothing left, nothing else to do
            if(count == 0)
                return;

            // Removing the root only needs a sift-down, while a middle slot may also need to move
            // up.
            var wasHead   = i == 0;

            // Push the hole left by the removed item down the tree
            var childIndex = FirstChildIndex(i);

            while(HasChildren(i))
            {
                // HasRightSibling is true when childIndex + 1 is still below count.
                if (HasRightSibling(childIndex))
                {
                    // Pick the child with the higher priority
                    if(comparison(items[childIndex].Key, items[childIndex + 1].Key) < 0)
                        ++childIndex;
                }

                // If the swap value is not lower than the child, we are done
                if(comparison(items[childIndex].Key, swapValue.Key) <= 0)
                    break;

                // Move the child up into the hole
                InsertItem(i, items[childIndex]);

                i          = childIndex;
                childIndex = FirstChildIndex(childIndex);
            }

            // If we removed the head, the swap value belongs in the hole
            if (wasHead)
            {
                InsertItem(i, swapValue);
                return;
            }

            // Otherwise it may still need to move up towards the root
            BubbleInsertItem(i, swapValue);
        }

        private static int ParentIndex(int index)
        {
            return (index - 1)/2;
        }

        private static int FirstChildIndex(int index)
        {
            return (index*2) + 1;
        }

        private static bool IsRootIndex(int index)
        {
            return index == 0;
        }

        private bool HasChildren(int index)
        {
            return FirstChildIndex(index) < count;
        }

        private bool HasRightSibling(int index)
        {
            // Tests whether index + 1 is a valid position, not whether index shares a parent with
            // it.
            return index < (count - 1);
        }

        private void InsertItem(int index, KeyValuePair<P, V> item)
        {
            items[index] = item;
        }

        private void BubbleInsertItem(int emptyLocation, KeyValuePair<P, V> newItem)
        {
            // Note: duplicates are _OK.
            while ((!IsRootIndex(emptyLocation)) && (comparison(items[ParentIndex(emptyLocation)].Key, newItem.Key) < 0))
            {
                InsertItem(emptyLocation, items[ParentIndex(emptyLocation)]);
                emptyLocation = ParentIndex(emptyLocation);
            }

            InsertItem(emptyLocation, newItem);
        }

        private void SetCapacity(int newCapacity)
        {
            // Capacity never drops below 16, and Clear shrinks the array back to 16.
            if (newCapacity < DEFAULT_CAPACITY)
                newCapacity = DEFAULT_CAPACITY;

            Debug.Assert(newCapacity >= count);

            capacity = newCapacity;
            if (items == null)
                items = new KeyValuePair<P, V>[capacity];
            else
                Array.Resize(ref items, newCapacity);
        }

        #region Test

        private static void Shuffle(List<int> ary, Random rng)
        {
            var n = ary.Count;
            while (n > 1)
            {
                var k   = (rng.Next(n));
                var tmp = ary[--n];

                ary[n] = ary[k];
                ary[k] = tmp;
            }
        }

        /// <summary>
        /// Randomized check of TakeUnordered and of descending order on Dequeue; it relies on
        /// Debug.Assert, so it only checks anything in debug builds.
        /// </summary>
        public static void HeapPropertyTest()
        {
            var rng   = new Random();
            var items = new List<int>();

            // Start with a list of 100 random numbers in [0,99]
            for (var i = 0; i < 100; ++i)
                items.Add(rng.Next(100));

            // Repeat 50 times
            for (var test = 0; test < 50; ++test)
            {
                var numberOfEnqueuedAtOnce = rng.Next(2, 7);
                var queue                  = new PriorityQueue<int, T>();
                var alreadytaken           = new Dictionary<T, int>();
                var list                   = new Dictionary<T, int>();

                foreach (var index in items)
                {
                    var v = new T
                    {
                        i = index
                    };

                    queue.Enqueue(index, v);
                    list.Add(v, index);
                    // Mark about half of the items to be taken out unordered
                    if (rng.Next(2) == 1)
                        alreadytaken.Add(v, 1);
                }

                var prevItem = 100;            // = highest number, to make sure nothing's lower
                var list2 = queue.TakeUnordered(100, v => alreadytaken.ContainsKey(v));
                var seen  = new Dictionary<T, int>();
                foreach (var t1 in list2)
                {
                    Debug.Assert(alreadytaken.ContainsKey(t1));
                    seen.Add(t1, 1);
                    list.Remove(t1);
                }

                prevItem = 100;
                while (queue.Count > 0)
                {
                    var t = queue.Dequeue();
                    Debug.Assert(!alreadytaken.ContainsKey(t));
                    Debug.Assert(t.i <= prevItem);
                    prevItem = t.i;
                    seen.Add(t, 1);
                    list.Remove(t);
                }

                Debug.Assert(list.Count == 0);
                prevItem = 100;
            }
        }

        /// <summary>
        /// Reference type, so the dictionaries compare by identity and equal numbers stay separate
        /// keys.
        /// </summary>
        private class T
        {
            public int i;
        }


        #endregion
    }
}
