/*
 * Gives derived classes a read-only list that binding consumers can use through IList<T>, IList
 * and IBindingList. The derived class supplies lookup, indexing, count, copying and enumeration,
 * while the add, insert, remove, clear, sort and index members here throw NotSupportedException.
 * Change notices go through RaiseListChanged, which hands the call to
 * SafeAsyncOperationManager.Synchronizer when that reports InvokeRequired. It then either raises
 * ListChanged or, between BeginInit and EndInit, only counts the notice. The outermost EndInit
 * raises Initialized and then a single Reset if anything was held.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;

namespace RENNOTIX.Tools.G2Utility.Collections
{
	public abstract class AsyncAbstractReadOnlyBindingList<T> : IList<T>, ICollection<T>, IEnumerable<T>, IEnumerable, IBindingList, IList, ICollection, IRaiseItemChangedEvents, ISupportFullInitializeNotification, ISupportInitializeNotification, ISupportInitialize
	{
		/// <summary>
		/// Counts notices swallowed while initialization is open; only whether it is above zero
		/// matters, since EndInit turns any number of them into one Reset.
		/// </summary>
		private int supressedEvents;

		private int initializationDepth;

		/// <summary>
		/// Set once by the constructor; it only changes what IsReadOnly and AllowRemove report, and
		/// no other member reads it.
		/// </summary>
		private readonly bool enableXceedGridWorkaround;

		public event ListChangedEventHandler ListChanged;

		public event EventHandler Initializing;

		public event EventHandler Initialized;

		public abstract int IndexOf(T item);

		public abstract T this[int index] { get; set; }

		public abstract void CopyTo(T[] array, int arrayIndex);

		public abstract int Count { get; }

		public abstract void CopyTo(Array array, int index);

		public abstract IEnumerator<T> GetEnumerator();

		protected AsyncAbstractReadOnlyBindingList(bool enableXceedGridWorkaround)
		{
			this.enableXceedGridWorkaround = enableXceedGridWorkaround;
		}

		public void Insert(int index, T item)
		{
			throw new NotSupportedException();
		}

		public void RemoveAt(int index)
		{
			throw new NotSupportedException();
		}

		public int Add(object value)
		{
			throw new NotSupportedException();
		}

		public bool Contains(object value)
		{
			int index = IndexOf(value);
			return index != -1;
		}

		/// <summary>
		/// A non-null value that is not a T gives -1 without reaching the derived IndexOf; null is
		/// cast and passed on, so the derived IndexOf decides whether null is present.
		/// </summary>
		public int IndexOf(object value)
		{
			return (value != null && !(value is T)) ? -1 : IndexOf((T)value);
		}

		public void Insert(int index, object value)
		{
			throw new NotSupportedException();
		}

		public bool IsFixedSize
		{
			get
			{
				return false;
			}
		}

		public void Remove(object value)
		{
			throw new NotSupportedException();
		}

		object IList.this[int index]
		{
			get
			{
				return this[index];
			}
			set
			{
				throw new NotSupportedException();
			}
		}

		public void Add(T item)
		{
			throw new NotSupportedException();
		}

		public void Clear()
		{
			throw new NotSupportedException();
		}

		public bool Contains(T item)
		{
			return IndexOf(item) != -1;
		}

		public bool IsReadOnly
		{
			get
			{
				return !enableXceedGridWorkaround;
			}
		}

		public bool Remove(T item)
		{
			throw new NotSupportedException();
		}

		public bool IsSynchronized
		{
			get
			{
				return false;
			}
		}

		public object SyncRoot
		{
			get
			{
				throw new NotSupportedException();
			}
		}

		IEnumerator IEnumerable.GetEnumerator()
		{
			return GetEnumerator();
		}

		public bool AllowEdit
		{
			get
			{
				return false;
			}
		}

		public bool AllowNew
		{
			get
			{
				return false;
			}
		}

		public object AddNew()
		{
			throw new NotSupportedException();
		}

		public bool AllowRemove
		{
			get
			{
				return enableXceedGridWorkaround;
			}
		}

		public bool SupportsChangeNotification
		{
			get
			{
				return true;
			}
		}

		public bool SupportsSearching
		{
			get
			{
				return false;
			}
		}

		public void AddIndex(PropertyDescriptor property)
		{
			throw new NotSupportedException();
		}

		public void RemoveIndex(PropertyDescriptor property)
		{
			throw new NotSupportedException();
		}

		public int Find(PropertyDescriptor property, object key)
		{
			throw new NotSupportedException();
		}

		public bool SupportsSorting
		{
			get
			{
				return false;
			}
		}

		public ListSortDirection SortDirection
		{
			get
			{
				throw new NotSupportedException();
			}
		}

		public PropertyDescriptor SortProperty
		{
			get
			{
				throw new NotSupportedException();
			}
		}

		public bool IsSorted
		{
			get
			{
				return false;
			}
		}

		public void ApplySort(PropertyDescriptor property, ListSortDirection direction)
		{
			throw new NotSupportedException();
		}

		public void RemoveSort()
		{
			throw new NotSupportedException();
		}

		public bool RaisesItemChangedEvents
		{
			get
			{
				return true;
			}
		}

		public bool IsInitialized
		{
			get
			{
				return initializationDepth == 0;
			}
		}

		public void BeginInit()
		{
			// Initializing fires only when the depth goes from 0 to 1, so nested BeginInit calls
			// add depth without raising it again.
			initializationDepth++;
			EventHandler initializing = this.Initializing;

			if (initializationDepth == 1 && initializing != null)
			{
				initializing(this, EventArgs.Empty);
			}
		}

		public void EndInit()
		{
			// Decrementing first means IsInitialized is already true when the Reset below passes
			// through RaiseListChanged; otherwise that Reset would itself be counted and held.
			initializationDepth--;
			EventHandler initialized = this.Initialized;

			// Held notices are flushed when the outermost EndInit completes, whether or not an
			// Initialized handler is attached.
			if (initializationDepth == 0)
			{
				if (initialized != null)
				{
					initialized(this, EventArgs.Empty);
				}

				if (supressedEvents > 0)
				{
					supressedEvents = 0;
					// A Reset at index -1 tells bound consumers to reread the whole list, standing
					// in for every held notice.
					RaiseListChanged(new ListChangedEventArgs(ListChangedType.Reset, -1));
				}
			}
		}

		protected void RaiseListChanged(ListChangedEventArgs e)
		{
			// A closure repeating this same call goes to the synchronizer's Invoke and this call
			// returns, so the initialization check and the handlers run wherever the synchronizer
			// invokes them.
			if (SafeAsyncOperationManager.Synchronizer != null && SafeAsyncOperationManager.Synchronizer.InvokeRequired)
			{
				SafeAsyncOperationManager.Synchronizer.Invoke(new Action(delegate
				{
					RaiseListChanged(e);
				}), new object[0]);

				return;
			}

			if (!IsInitialized)
			{
				supressedEvents++;
				return;
			}

			ListChangedEventHandler listChanged = this.ListChanged;

			if (listChanged != null)
			{
				listChanged(this, e);
			}
		}
	}
}
