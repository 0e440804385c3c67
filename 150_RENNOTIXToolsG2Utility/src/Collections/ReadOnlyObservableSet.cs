/*
 * Presents an ObservableSet<T> as a read-only collection. Membership tests, copying, enumeration
 * and CollectionChanged subscriptions all pass straight to the wrapped set, so the view follows
 * later changes to it. The explicitly implemented Add, Clear and Remove throw
 * NotSupportedException.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Diagnostics;
using RENNOTIX.Tools.Base;

namespace RENNOTIX.Tools.G2Utility.Collections
{
	[DebuggerDisplay("Count = {Count}")]
	public class ReadOnlyObservableSet<T> : ICollection<T>, IEnumerable<T>, IEnumerable, INotifyCollectionChanged
	{
		private ObservableSet<T> innerCollection;

		/// <summary>
		/// Handlers are attached to the wrapped set itself, so they see every change made through
		/// it, and the sender they get is whatever the set supplies rather than this wrapper.
		/// </summary>
		public event NotifyCollectionChangedEventHandler CollectionChanged
		{
			add
			{
				innerCollection.CollectionChanged += value;
			}
			remove
			{
				innerCollection.CollectionChanged -= value;
			}
		}

		public int Count => innerCollection.Count;

		public bool IsReadOnly
		{
			get
			{
				return true;
			}
		}

		public ReadOnlyObservableSet(ObservableSet<T> set)
		{
			G2Debug.Assert(set != null, "G2Debug.Assert(set != null);");
			innerCollection = set;
		}

		void ICollection<T>.Add(T item)
		{
			throw new NotSupportedException();
		}

		void ICollection<T>.Clear()
		{
			throw new NotSupportedException();
		}

		bool ICollection<T>.Remove(T item)
		{
			throw new NotSupportedException();
		}

		public bool Contains(T item)
		{
			return innerCollection.Contains(item);
		}

		public void CopyTo(T[] array, int arrayIndex)
		{
			innerCollection.CopyTo(array, arrayIndex);
		}

		public IEnumerator<T> GetEnumerator()
		{
			return innerCollection.GetEnumerator();
		}

		IEnumerator IEnumerable.GetEnumerator()
		{
			return innerCollection.GetEnumerator();
		}
	}
}
