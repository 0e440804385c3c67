/*
 * Presents several BindingLists as one read-only list whose indices run through each sub-list in
 * the order the sub-lists were added. Adding or removing a whole sub-list is announced one item at
 * a time as ItemAdded or ItemDeleted events. During that run, the modification state makes
 * GetCount report the partly processed size of that sub-list, so indexing, IndexOf and enumeration
 * from a handler agree with the events raised so far. After a sub-list is added, its own events
 * are relayed with indices shifted by the sizes of the sub-lists before it.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using RENNOTIX.Tools.Base;

namespace RENNOTIX.Tools.G2Utility.Collections
{
    /// <summary>
    /// A read-only aggregate binding list that raises incremental change notifications when
    /// sub-lists are added or removed, and passes on the change notifications of its sub-lists.
    /// </summary>
    public class ReadOnlyAggregateBindingList<T> : AbstractReadOnlyBindingList<T>
    {
        /// <summary>
        /// Non-null only while AddList or RemoveList is raising its per-item events; GetCount
        /// consults it for the sub-list being processed.
        /// </summary>
        private IncrementalChangeNotificationState modification;
        /// <summary>
        /// Cached total that Count returns; it is adjusted per event so it matches the
        /// notifications raised so far.
        /// </summary>
        private int count;
        /// <summary>
        /// Order of this list fixes each sub-list's base index, which is the sum of the sizes of
        /// the lists before it.
        /// </summary>
        private readonly List<BindingList<T>> lists = new List<BindingList<T>>();

        public ReadOnlyAggregateBindingList(bool enableXceedGridWorkaround)
            : base(enableXceedGridWorkaround)
        {
            
        }

        /// <summary>
        /// Adds a list to the aggregation.
        /// </summary>
        /// <param name="list">The list to add.</param>
        public void AddList(BindingList<T> list)
        {
            G2Debug.Assert(modification == null, "Element lists cannot be added while processing list add or removal.");

            // Items of the new list start at the old total; with 5 items already present, a 3-item
            // list gets indices 5, 6 and 7.
            int oldCount = count;

            // The list is stored before any event so FindList and IndexOf can reach it, while the
            // modification state hides items not yet announced.
            lists.Add(list);

            int newCount = count + list.Count;

            // Do not want to respond to list changes while we do this
            modification = new IncrementalChangeNotificationState(list, IncrementalChangeType.Add);
            try
            {
                for (int ii = 0; ii < list.Count; ii++)
                {
                    // count and the state's count rise together, so when the event for item ii
                    // fires, the aggregate reports exactly ii+1 items of the new list.
                    count++;

                    modification.Step();

                    RaiseListChanged(new ListChangedEventArgs(ListChangedType.ItemAdded, oldCount + ii));
                }
            }
            finally
            {
                // The finally block sets the full total and subscribes even if a handler throws.
                // Subscribing only after the loop keeps the list's own events from being relayed
                // during the run.
                modification = null;

                count = newCount;

                list.ListChanged += list_ListChanged;
            }
        }

        /// <summary>
        /// Removes a list from the aggregation.
        /// </summary>
        /// <param name="list">The list to remove.</param>        
        public void RemoveList(BindingList<T> list)
        {
            G2Debug.Assert(modification == null, "Element lists cannot be removed while processing list add or removal.");
            
            int baseIndex;
            // Throws when the list is not part of the aggregation, before any state changes.
            int listIndex = IndexOfList(list, out baseIndex);
            if (listIndex == -1)
                throw new KeyNotFoundException();

            int newCount = count - list.Count;

            // Do not want to respond to list changes while we do this
            modification = new IncrementalChangeNotificationState(list, IncrementalChangeType.Remove);
            try
            {
                // Deletions go from the last item down, so each index is valid against the
                // reported state; a 3-item list at base 5 yields deletions at 7, 6, then 5.
                for (int ii = list.Count - 1; ii >= 0; ii--)
                {
                    count--;

                    modification.Step();

                    RaiseListChanged(new ListChangedEventArgs(ListChangedType.ItemDeleted, baseIndex + ii));
                }
            }
            finally
            {
                modification = null;

                count = newCount;

                list.ListChanged -= list_ListChanged;

                // The list stays in lists while its reported size shrinks through the modification
                // state, and is dropped only after its handler is detached.
                lists.RemoveAt(listIndex);
            }
        }
        
        /// <summary>
        /// Returns the first match across sub-lists in order, offset by the sizes of the earlier
        /// sub-lists.
        /// </summary>
        public override int IndexOf(T item)
        {
            int listBaseIndex = 0;
            foreach (BindingList<T> list in lists)
            {
                int listIndex = list.IndexOf(item);
                if (listIndex != -1)
                    return listBaseIndex + listIndex;

                listBaseIndex += GetCount(list);
            }

            return -1;
        }

        public override T this[int index]
        {
            get
            {
                int listBaseIndex;
                // With sub-lists of sizes 3 and 2, index 4 falls in the second list at base 3, so
                // list[1] is returned.
                BindingList<T> list = FindList(index, out listBaseIndex);
                if (list == null)
                    throw new IndexOutOfRangeException(string.Format("Array index must be in range [0, {0}], was {1}.", count - 1, index));

                return list[index - listBaseIndex];
            }
            set
            {
                throw new NotSupportedException();
            }
        }

        public override void CopyTo(T[] array, int arrayIndex)
        {
            int currentIndex = arrayIndex;
            // Copies in enumeration order, so the target array must have room for Count items from
            // arrayIndex.
            foreach (T item in this)
            {
                array[currentIndex] = item;
                currentIndex++;
            }
        }

        public override int Count
        {
            get
            {
                return count;
            }
        }

        public override void CopyTo(Array array, int index)
        {
            int currentIndex = index;
            foreach (T item in this)
            {
                array.SetValue(item, currentIndex);
                currentIndex++;
            }
        }

        public override IEnumerator<T> GetEnumerator()
        {
            // Passing GetCount lets enumeration respect the partial size of a sub-list under
            // incremental change.
            return new Enumerator(lists.GetEnumerator(), GetCount);
        }

        private void list_ListChanged(object sender, ListChangedEventArgs e)
        {
            G2Debug.Assert(modification == null, "Element lists must not be modified while processing list add or removal.");
            
            // Only BindingList sub-lists are subscribed, so the sender cast matches what AddList
            // registered.
            BindingList<T> list = (BindingList<T>)sender;

            switch (e.ListChangedType)
            {
                case ListChangedType.ItemAdded:
                case ListChangedType.ItemDeleted:
                    int listBaseIndex;
                    // Only the base index is used here; the returned position is not needed.
                    IndexOfList(list, out listBaseIndex);
                    
                    count += e.ListChangedType == ListChangedType.ItemAdded ? 1 : -1;

                    // An item added at index 1 of a sub-list that follows a 3-item list is
                    // reported at index 4.
                    RaiseListChanged(new ListChangedEventArgs(e.ListChangedType, listBaseIndex + e.NewIndex));

                    break;

                case ListChangedType.ItemChanged:
                    int changedBaseIndex;
                    IndexOfList(list, out changedBaseIndex);

                    RaiseListChanged(new ListChangedEventArgs(ListChangedType.ItemChanged, changedBaseIndex + e.NewIndex, e.PropertyDescriptor));

                    break;

                case ListChangedType.Reset:
                    int newCount = 0;
                    // A reset gives no per-item counts, so the total is recomputed from every
                    // sub-list rather than adjusted.
                    foreach (BindingList<T> currentList in lists)
                        newCount += currentList.Count;

                    count = newCount;
                    
                    RaiseListChanged(new ListChangedEventArgs(ListChangedType.Reset, -1));

                    break;

                default:
                    G2Debug.Fail(string.Format("Unexpected list change type {0}", e.ListChangedType));
                    break;
            }
        }

        /// <summary>
        /// Returns the index for the specified list, and the base index for that list maintained by this aggregate list.
        /// </summary>
        private int IndexOfList(BindingList<T> list, out int baseIndex)
        {
            baseIndex = 0;

            for (int ii = 0; ii < lists.Count; ii++)
            {
                if (object.ReferenceEquals(lists[ii], list))
                    return ii;

                // GetCount is used so base indices during incremental change reflect only the
                // items announced so far.
                baseIndex += GetCount(lists[ii]);
            }

            return -1;
        }

        /// <summary>
        /// Returns the list and base index for that list maintained by this aggregate list that contains the list item at the specified index.
        /// </summary>
        private BindingList<T> FindList(int index, out int baseIndex)
        {
            baseIndex = 0;
            foreach (BindingList<T> list in lists)
            {
                // Example: sizes 3 and 2, index 3; 3 < 3 fails, base becomes 3, then 0 < 2 selects
                // the second list.
                if (index - baseIndex < GetCount(list))
                    return list;

                baseIndex += GetCount(list);
            }

            return null;
        }

        /// <summary>
        /// Returns the count for the specified list.  If the specified list is involved in incremental change, it reflects the incremental progress.
        /// </summary>
        private int GetCount(BindingList<T> list)
        {
            // For the sub-list being added or removed, the number of items announced so far
            // replaces its real Count.
            if (modification != null && object.ReferenceEquals(list, modification.List))
                return modification.Count;

            return list.Count;
        }

        private enum IncrementalChangeType
        {
            Add,
            Remove
        }

        /// <summary>
        /// Tracks how much of one sub-list is visible while its whole addition or removal is being
        /// announced item by item.
        /// </summary>
        private sealed class IncrementalChangeNotificationState
        {
            private readonly BindingList<T> list;
            private readonly IncrementalChangeType changeType;

            /// <summary>
            /// Stores a number that reflects how many items  of the specified list were involved in incremental change.
            /// </summary>
            private int count;

            public IncrementalChangeNotificationState(BindingList<T> list, IncrementalChangeType changeType)
            {
                this.list = list;
                this.changeType = changeType;

                // An add starts with no items visible and grows, while a remove starts with all
                // items visible and shrinks.
                switch (changeType)
                {
                    case IncrementalChangeType.Add:
                        count = 0;
                        break;

                    case IncrementalChangeType.Remove:
                        count = list.Count;
                        break;
                }
            }

            public int Count
            {
                get { return count; }
            }

            public BindingList<T> List
            {
                get { return list; }
            }

            public void Step()
            {
                switch (changeType)
                {
                    case IncrementalChangeType.Add:
                        count++;
                        break;

                    case IncrementalChangeType.Remove:
                        count--;
                        break;
                }
            }
        }

        private sealed class Enumerator : IEnumerator<T>
        {
            /// <summary>
            /// int.MaxValue marks that no sub-list is current yet, and -1 marks that every sub-list
            /// has been passed.
            /// </summary>
            private const int BEFORE_FIRST_LIST = int.MaxValue;
            private const int AFTER_LAST_LIST = -1;

            private readonly Func<BindingList<T>, int> getCount;
            private readonly IEnumerator<BindingList<T>> listEnumerator;
            private int index = BEFORE_FIRST_LIST;

            public Enumerator(IEnumerator<BindingList<T>> listEnumerator, Func<BindingList<T>, int> getListCount)
            {
                this.listEnumerator = listEnumerator;
                this.getCount = getListCount;
            }

            public T Current
            {
                // index is the position within the current sub-list, not within the aggregate.
                get { return listEnumerator.Current[index]; }
            }

            public void Dispose()
            {
            }

            object IEnumerator.Current
            {
                get { return this.Current; }
            }

            public bool MoveNext()
            {
                if (index == AFTER_LAST_LIST)
                    return false;

                // The BEFORE_FIRST_LIST test keeps listEnumerator.Current from being read before
                // the list enumerator has moved at all.
                if (index != BEFORE_FIRST_LIST && index + 1 < getCount(listEnumerator.Current))
                {
                    index++;
                    return true;
                }

                // Empty sub-lists are skipped; with sizes 2, 0 and 1, the enumerator yields two
                // items, skips the middle list, then yields one more.
                do
                {
                    if (!listEnumerator.MoveNext())
                    {
                        index = AFTER_LAST_LIST;
                        return false;
                    }
                } while (getCount(listEnumerator.Current) == 0);

                index = 0;

                return true;
            }

            public void Reset()
            {
                // Restores the before-first sentinel so the next MoveNext starts again from the
                // first sub-list.
                index = BEFORE_FIRST_LIST;
                listEnumerator.Reset();
            }
        }
    }
}
