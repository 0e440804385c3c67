/*
 * Wraps a private List<T> and raises CollectionChanged after each change, so handlers already see
 * the list in its new state. Single-item changes report Add, Remove or Replace with the item and
 * its index. InsertRange and RemoveRange report the whole run of items with its start index.
 * RemoveWhere, ReplaceRangeUnordered, Replace and Clear report Reset, so handlers must read the
 * whole list again. Add and AddRange call Insert and InsertRange at Count, and Remove calls
 * RemoveAt, so each change raises one event. Dispose only drops the handlers; the items stay and
 * the list can still be used.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Linq;

namespace RENNOTIX.Tools.G2Utility
{
	/// <summary>
	/// A list that raises CollectionChanged for every change. Range operations raise one event.
	/// </summary>
	public class ObservableList<T> : IObservableList<T>, IDisposable
	{
		private readonly List<T> items = new List<T>();

		public event NotifyCollectionChangedEventHandler CollectionChanged;

		public int Count
		{
			get { return items.Count; }
		}

		public bool IsReadOnly
		{
			get { return false; }
		}

		public T this[int index]
		{
			get { return items[index]; }
			set
			{
				// The old item is read first so that the Replace event carries both items. A bad
				// index throws here, before anything changes or any event is raised.
				T oldItem = items[index];
				items[index] = value;
				OnCollectionChanged(new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Replace, value, oldItem, index));
			}
		}

		public void Add(T item)
		{
			Insert(items.Count, item);
		}

		public void Insert(int index, T item)
		{
			items.Insert(index, item);
			OnCollectionChanged(new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Add, item, index));
		}

		public void AddRange(IEnumerable<T> collection)
		{
			InsertRange(items.Count, collection);
		}

		public void InsertRange(int index, IEnumerable<T> collection)
		{
			// Snapshot: a lazy sequence is enumerated once, so the items inserted are the same as
			// the items reported. An empty input returns without an event.
			List<T> newItems = collection.ToList();
			if (newItems.Count == 0)
				return;

			items.InsertRange(index, newItems);
			OnCollectionChanged(new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Add, newItems, index));
		}

		public bool Remove(T item)
		{
			int index = items.IndexOf(item);
			if (index < 0)
				return false;

			RemoveAt(index);
			return true;
		}

		public void RemoveAt(int index)
		{
			T oldItem = items[index];
			items.RemoveAt(index);
			OnCollectionChanged(new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Remove, oldItem, index));
		}

		public void RemoveRange(int index, int count)
		{
			// A count of zero raises no event. A bad range throws from GetRange before anything is
			// removed.
			if (count == 0)
				return;

			List<T> oldItems = items.GetRange(index, count);
			items.RemoveRange(index, count);
			OnCollectionChanged(new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Remove, oldItems, index));
		}

		/// <summary>
		/// Removes every item that matches; raises one Reset when any was removed.
		/// </summary>
		public int RemoveWhere(Predicate<T> match)
		{
			int removed = items.RemoveAll(match);
			if (removed > 0)
				OnCollectionChanged(new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Reset));
			return removed;
		}

		/// <summary>
		/// Removes the given items and adds the new ones in one change (a Reset); the order of
		/// the remaining items is not kept.
		/// </summary>
		public void ReplaceRangeUnordered(IEnumerable<T> added, IEnumerable<T> removed)
		{
			// Duplicates in removed are harmless, and every list entry equal to one of them goes,
			// including repeats. Example: [a,b,c,d] with {b}: i=3 and i=2 keep d and c; at i=1 d
			// moves into the hole, giving [a,d,c]. Going backwards means the item moved in from
			// the end was already checked.
			HashSet<T> removedSet = new HashSet<T>(removed);
			for (int i = items.Count - 1; i >= 0; i--)
			{
				if (removedSet.Contains(items[i]))
				{
					// Fill the hole with the last item instead of shifting the rest.
					items[i] = items[items.Count - 1];
					items.RemoveAt(items.Count - 1);
				}
			}
			// The added items are appended after the removals, so they keep their own order at the
			// end.
			items.AddRange(added);
			OnCollectionChanged(new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Reset));
		}

		public void Replace(IEnumerable<T> collection)
		{
			// Copied before Clear, so a sequence built on this list still yields its old items.
			List<T> newItems = collection.ToList();
			items.Clear();
			items.AddRange(newItems);
			OnCollectionChanged(new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Reset));
		}

		public void Clear()
		{
			items.Clear();
			// Raises Reset even when the list was already empty.
			OnCollectionChanged(new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Reset));
		}

		public bool Contains(T item)
		{
			return items.Contains(item);
		}

		public int IndexOf(T item)
		{
			return items.IndexOf(item);
		}

		public void CopyTo(T[] array, int arrayIndex)
		{
			items.CopyTo(array, arrayIndex);
		}

		public IEnumerator<T> GetEnumerator()
		{
			// This is List<T>'s enumerator, so changing the list while enumerating makes the next
			// MoveNext throw InvalidOperationException.
			return items.GetEnumerator();
		}

		IEnumerator IEnumerable.GetEnumerator()
		{
			return GetEnumerator();
		}

		/// <summary>
		/// Drops all CollectionChanged subscribers.
		/// </summary>
		public void Dispose()
		{
			CollectionChanged = null;
		}

		protected virtual void OnCollectionChanged(NotifyCollectionChangedEventArgs e)
		{
			// The handler is copied to a local so that an unsubscribe between the null check and
			// the call cannot lead to a call on null.
			NotifyCollectionChangedEventHandler handler = CollectionChanged;
			if (handler != null)
				handler(this, e);
		}
	}
}
