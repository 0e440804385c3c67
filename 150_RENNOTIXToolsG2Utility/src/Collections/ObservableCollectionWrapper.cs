using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Linq;
using RENNOTIX.Tools.Base;

namespace RENNOTIX.Tools.G2Utility.Collections
{
	/// <summary>
	/// Decorates a generic collection to present the interface of ObservableCollection.
	/// </summary>
	public class ObservableCollectionWrapper<T> : ICollection<T>, INotifyPropertyChanged, INotifyCollectionChanged, IAddRange<T>, IRemoveRange<T>
	{
		/// <summary>
		/// Creates a wrapper around a new, empty list.
		/// </summary>
		public ObservableCollectionWrapper()
		{
			collection = new List<T>();
		}

		/// <summary>
		/// Wraps the given collection without copying it, so later changes made directly to it
		/// raise no events until Reset or ResetAndAdd is called.
		/// </summary>
		public ObservableCollectionWrapper(ICollection<T> collection_)
		{
			collection = collection_;
			// Raises a reset then an add of the existing members in the constructor, when no
			// handler can be attached yet, so these events only reach handlers if raised again
			// later.
			ResetAndAdd();
		}

		/// <summary>
		/// Forces a reset notification followed by an add of all members.
		/// </summary>
		public void ResetAndAdd()
		{
			// Only checks and does not throw, so a change made from inside a handler still goes
			// ahead after the debug failure.
			ReentrancyCheck();

			CollectionPropertiesChanged();
			// Reset comes before the add so that bound views first drop what they held and then
			// take the full current contents.
			RaiseCollectionChangedReset();

			// An empty collection gets only the reset, because an Add event with an empty item
			// list is not wanted.
			if (!EnumerableUtil.IsEmpty(collection))
				RaiseCollectionChangedAdd(collection.ToArray());
		}

		/// <summary>
		/// Adds the specified item to the collection.
		/// </summary>
		/// <param name="item">The object to add to the collection.</param>
		public void Add(T item)
		{
			Add_(item);
		}

		/// <summary>
		/// <para>Adds the specified item to the collection.</para>
		/// </summary>
		/// <param name="item">The object to add to the collection.</param>
		protected virtual void Add_(T item)
		{
			// The item is added before the events, so handlers already see the new count.
			ReentrancyCheck();
			collection.Add(item);

			CollectionPropertiesChanged();
			RaiseCollectionChangedAdd(new T[] { item });
		}

		/// <summary>
		/// Adds a range of items.
		/// </summary>
		/// <param name="items">The range of items to add.</param>
		public virtual void AddRange(IEnumerable<T> items)
		{
			ReentrancyCheck();
			// An empty range returns before any event, so callers may pass empty sequences freely.
			if (EnumerableUtil.IsEmpty(items))
				return;

			// Copied to an array once, so a lazy sequence is enumerated only once and the same
			// items go both to the collection and into the event.
			T[] array = items.ToArray();
			CollectionUtil.AddRange(collection, array);

			CollectionPropertiesChanged();
			RaiseCollectionChangedAdd(array);
		}

		/// <summary>
		/// Removes all items from the collection.
		/// </summary>
		public virtual void Clear()
		{
			ReentrancyCheck();
			collection.Clear();

			CollectionPropertiesChanged();
			RaiseCollectionChangedReset();
		}

		/// <summary>
		/// Removes the first occurrence of a specific object from the collection.
		/// </summary>
		/// <param name="item">The object to remove from the collection.</param>
		/// <returns>true if an item was removed from the collection; otherwise false.</returns>
		public virtual bool Remove(T item)
		{
			ReentrancyCheck();
			// Events are raised only when something was actually removed; a missing item returns
			// false silently.
			bool result = collection.Remove(item);
			if (result)
			{
				CollectionPropertiesChanged();
				RaiseCollectionChangedRemove(new T[] { item });
			}
			return result;
		}

		/// <summary>
		/// Removes a range of items.
		/// </summary>
		/// <param name="items">The range of items to remove.</param>
		public virtual void RemoveRange(IEnumerable<T> items)
		{
			ReentrancyCheck();
			if (EnumerableUtil.IsEmpty(items))
				return;

			// The event lists every requested item, even one the collection did not hold, and
			// gives no index.
			List<T> itemsToRemove = items.ToList();
			CollectionUtil.RemoveRange(collection, itemsToRemove);

			CollectionPropertiesChanged();
			RaiseCollectionChangedRemove(itemsToRemove);
		}

		/// <summary>
		/// Removes all items from the collection that match a specified predicate.
		/// </summary>
		/// <param name="match">The predicate used to perform the match.</param>
		public virtual void RemoveWhere(Predicate<T> match)
		{
			// The matches are copied to a list first, so the collection is not changed while the
			// predicate is being run over it.
			List<T> itemsToRemove = collection.
                Where(e => match(e)).
                ToList();
			RemoveRange(itemsToRemove);
		}

        /// <summary>
        /// Removes all items from the collection that match a specified predicate, and signals a reset.
        /// </summary>
        /// <param name="match">The predicate used to perform the match.</param>
        /// <param name="reset">Whether to signal a reset.</param>
        public void RemoveWhere(Predicate<T> match, bool reset)
        {
            // With reset, the items are removed with no per-item events and one reset follows;
            // Count and Item[] change notifications are not raised on this path.
            if (reset)
            {
                CollectionUtil.RemoveWhere(Collection, match);
                Reset();
            }
            else
                RemoveWhere(match);
        }

		/// <summary>
		/// The wrapped collection.  If you access this directly, you take responsibility for
		/// signalling changes.
		/// </summary>
		public ICollection<T> Collection
		{
			get { return collection; }
		}

		/// <summary>
		/// Sends a reset event for this collection, which may cause UIs bound to this collection to
		/// fully refresh.  This may only need to be called if "Collection" is accessed directly.
		/// </summary>
		public void Reset()
		{
			// Raises no Count or Item[] property changes, only the collection reset.
			RaiseCollectionChangedReset();
		}

		#region ICollection<T> Members

		/// <summary>
		/// Determines whether an element is in the collection.
		/// </summary>
		/// <param name="item">The object to locate in the collection.</param>
		/// <returns>true if item is found in the collection; otherwise, false.</returns>
		public bool Contains(T item)
		{
			return collection.Contains(item);
		}

		/// <summary>
		/// Copies the elements of the collection to an <see cref="System.Array"/>,
		/// starting at a particular <see cref="System.Array"/> index.
		/// </summary>
		/// <param name="array">The one-dimensional target array that is the destination
		/// of the elements copied from the collection.</param>
		/// <param name="arrayIndex">A zero-based index in the array at which the copying begins.</param>
		public void CopyTo(T[] array, int arrayIndex)
		{
			collection.CopyTo(array, arrayIndex);
		}

		/// <summary>
		/// Returns an enumerator over the wrapped collection.
		/// </summary>
		/// <returns>An enumerator over the wrapped collection.</returns>
		public IEnumerator<T> GetEnumerator()
		{
			return collection.GetEnumerator();
		}

		/// <summary>
		/// Gets a value indicating whether the collection is read-only.
		/// </summary>
		/// <returns>
		/// true if the collection is read-only; otherwise, false.
		/// </returns>
		public bool IsReadOnly
		{
			get { return collection.IsReadOnly; }
		}

		/// <summary>
		/// Gets the number of elements contained in the collection.
		/// </summary>
		/// <returns>
		/// The number of elements contained in the <see cref="System.Collections.Generic.ICollection`1"/>.
		/// </returns>
		public int Count
		{
			get { return collection.Count; }
		}

		#endregion

		#region IEnumerable Members

		IEnumerator IEnumerable.GetEnumerator()
		{
			return ((IEnumerable)collection).GetEnumerator();
		}

		#endregion

		#region INotifyPropertyChanged Members

		/// <summary>
		/// Occurs when a property value changes.
		/// </summary>
		public event PropertyChangedEventHandler PropertyChanged;

		#endregion

		#region INotifyCollectionChanged Members

		/// <summary>
		/// Occurs when the collection changes.
		/// </summary>
		public event NotifyCollectionChangedEventHandler CollectionChanged;

		#endregion

		#region INotifyPropertyChanged and INotifyCollectionChanged subsfunctions

		/// <summary>
		/// Raises an event.
		/// </summary>
		/// <param name="propertyName">Name of the property.</param>
		protected virtual void RaisePropertyChanged(string propertyName)
		{
			PropertyChangedEventHandler propertyChanged;
			// The flag is set while handlers run, so any change a handler makes to this wrapper
			// trips ReentrancyCheck.
			using (reentrancy.Set())
			{
				propertyChanged = PropertyChanged;
				if (propertyChanged != null)
				{
					propertyChanged(this, new PropertyChangedEventArgs(propertyName));
				}
			}
		}

		/// <summary>
		/// Raises an event.
		/// </summary>
		/// <param name="args">EventArgs parameter.</param>
		protected void RaiseCollectionChanged(NotifyCollectionChangedEventArgs args)
		{
			NotifyCollectionChangedEventHandler collectionChanged;
			using (reentrancy.Set())
			{
				collectionChanged = CollectionChanged;
				if (collectionChanged != null)
				{
					collectionChanged(this, args);
				}
			}
		}

		/// <summary>
		/// Raises an event: Add.
		/// </summary>
		/// <param name="addedItems">Items that were added.</param>
		protected void RaiseCollectionChangedAdd(IList addedItems)
		{
			using (reentrancy.Set())
			{
				RaiseCollectionChanged(new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Add, addedItems));
			}
		}

		/// <summary>
		/// Raises an event: Remove.
		/// </summary>
		/// <param name="removedItems">Items that were removed.</param>
		private void RaiseCollectionChangedRemove(IList removedItems)
		{
			using (reentrancy.Set())
			{
				RaiseCollectionChanged(new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Remove, removedItems));
			}
		}

		/// <summary>
		/// Raises an event: Reset.
		/// </summary>
		protected void RaiseCollectionChangedReset()
		{
			using (reentrancy.Set())
				RaiseCollectionChanged(new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Reset));
		}

		/// <summary>
		/// Generic raise property changed event.
		/// </summary>
		protected void CollectionPropertiesChanged()
		{
			// Property changed events are not released for some of these changes.
			// We raise "Count" manually.
			using (reentrancy.Set())
			{
				// Item[] is the indexer name that WPF bindings listen to for indexed values.
				RaisePropertyChanged("Count");
                RaisePropertyChanged("Item[]");
			}
		}

		/// <summary>
		/// Fails if reentrancy is occurring.
		/// </summary>
		protected void ReentrancyCheck()
		{
			if (reentrancy)
			{
				G2Debug.Fail("Manipulating an ObservableCollectionWrapper in CollectionChanged handler is not allowed.");
			}
		}
		#endregion

		#region members

		/// <summary>
		/// The wrapped collection.
		/// </summary>
		protected readonly ICollection<T> collection;

		/// <summary>
		/// Set while notifications are being raised, to detect reentrant changes.
		/// </summary>
		protected readonly ScopeFlag reentrancy = new ScopeFlag();

		#endregion
	}
}
