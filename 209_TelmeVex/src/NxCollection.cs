/*
 * An ordered list of reference items that validates each insert, raises AttachItem or DetachItem
 * for every item added or removed, and raises Changed after each mutation. By default validation
 * rejects null and duplicates; a CheckItem handler replaces the duplicate test but not the null
 * check. Lock and Unlock nest, and while any lock is held Changed is deferred and then raised once
 * when the last Unlock runs. Non-generic IList calls are forwarded to the typed members.
 */
using System;
using System.Collections.Generic;
using System.Collections;

namespace TelmeVex
{
	public class NxCollection<T> : INxCollection<T>, IList<T>, IList
		where T : class
	{
		#region Data

		protected List<T> mItems;
		private bool mReadOnly;

		#endregion
		#region Constructors

		public NxCollection()
		{
			mItems = new List<T>();
		}

		public NxCollection( bool pReadOnly )
		{
			mItems = new List<T>();
			mReadOnly = pReadOnly;
		}

		#endregion
		#region List specific

		/// <summary>
		/// Sorting reorders in place without calling OnChanged, so listeners are not notified.
		/// </summary>
		public void Sort()
		{
			mItems.Sort();
		}

		public void Sort( Comparison<T> pComparison )
		{
			mItems.Sort( pComparison );
		}

		public void Sort( IComparer<T> pComparer )
		{
			mItems.Sort( pComparer );
		}

		public void Sort( int pIndex, int pCount, IComparer<T> pComparer )
		{
			mItems.Sort( pIndex, pCount, pComparer );
		}

		#endregion
		#region Changed event

		public event NxCollectionEventHandler<T> Changed;

		protected virtual void OnChanged()
		{
			// While locked, only a flag is set; Unlock raises the event later.
			if ( mLockCount == 0 )
			{
				if ( Changed != null )
					Changed( this );
			}
			else
				mChanged = true;
		}

		#endregion
		#region Item validation

		public event NxCollectionItemChecker<T> CheckItem;

		protected virtual bool OnCheckItem( T pItem )
		{
			if ( CheckItem != null )
				return CheckItem( this, pItem );
			else
				return !mItems.Contains( pItem );
		}

		#endregion
		#region Attach/Detach item events

		public event NxCollectionItemHandler<T> AttachItem;
		protected virtual void OnAttachItem( T pItem )
		{
			if ( AttachItem != null )
				AttachItem( this, pItem );
		}

		public event NxCollectionItemHandler<T> DetachItem;
		protected virtual void OnDetachItem( T pItem )
		{
			if ( DetachItem != null )
				DetachItem( this, pItem );
		}

		#endregion
		#region IList<T> Members

		public int IndexOf( T item )
		{
			return mItems.IndexOf( item );
		}

		public void Insert( int index, T item )
		{
			if ( item == null || !OnCheckItem( item ) )
				throw new ArgumentException( "Ivalid item", "item" );
			// Attach runs before the item is stored and detach runs before it is removed, so
			// handlers see the collection as it was before the change.
			OnAttachItem( item );
			mItems.Insert( index, item );
			OnChanged();
		}

		public void RemoveAt( int index )
		{
			T item = mItems[index];
			OnDetachItem( item );
			mItems.RemoveAt( index );
			OnChanged();
		}

		public T this[int index]
		{
			get
			{
				return GetAtIndex( index );
			}
			set
			{
				SetAtIndex( index, value );
			}
		}

		protected virtual T GetAtIndex( int index )
		{
			return mItems[index];
		}

		protected virtual void SetAtIndex( int index, T value )
		{
			throw new System.Exception( "The method or operation is not implemented." );
		}

		#endregion
		#region ICollection<T> Members

		public void Add( T item )
		{
			InternalAdd( item );
			OnChanged();
		}

		/// <summary>
		/// Validates, attaches and stores without raising Changed, so callers can batch several
		/// adds into one notification.
		/// </summary>
		protected void InternalAdd( T item )
		{
			if ( item == null || !OnCheckItem( item ) )
				throw new ArgumentException( "Ivalid item", "item" );
			OnAttachItem( item );
			mItems.Add( item );
		}

		public void Clear()
		{
			// Every item is detached, in order, before the list is emptied, and Changed is raised
			// once.
			for ( int i = 0; i < mItems.Count; i++ )
				OnDetachItem( mItems[i] );
			mItems.Clear();
			OnChanged();
		}

		public bool Contains( T item )
		{
			return mItems.Contains( item );
		}

		public void CopyTo( T[] array, int arrayIndex )
		{
			mItems.CopyTo( array, arrayIndex );
		}

		public int Count
		{
			get
			{
				return mItems.Count;
			}
		}

		public bool IsReadOnly
		{
			get
			{
				return mReadOnly;
			}
		}

		public bool Remove( T item )
		{
			// Null or absent items return false with no events.
			if ( item == null || !mItems.Contains( item ) )
				return false;
			OnDetachItem( item );
			mItems.Remove( item );
			OnChanged();
			return true;
		}

		#endregion
		#region IEnumerable<T> Members

		public IEnumerator<T> GetEnumerator()
		{
			return mItems.GetEnumerator();
		}

		#endregion
		#region IEnumerable Members

		IEnumerator IEnumerable.GetEnumerator()
		{
			return mItems.GetEnumerator();
		}

		#endregion
		#region IList Members

		public int Add( object value )
		{
			// Values that are not T become null through the cast and are rejected with
			// ArgumentException. The returned index is the new last position.
			Add( value as T );
			return mItems.Count - 1;
		}

		public bool Contains( object value )
		{
			return mItems.Contains( value as T );
		}

		public int IndexOf( object value )
		{
			return mItems.IndexOf( value as T );
		}

		public void Insert( int index, object value )
		{
			Insert( index, value as T );
		}

		public bool IsFixedSize
		{
			get
			{
				return false;
			}
		}

		public void Remove( object value )
		{
			Remove( value as T );
		}

		object IList.this[int index]
		{
			get
			{
				return mItems[index];
			}
			set
			{
				throw new System.Exception( "The method or operation is not implemented." );
			}
		}


		#endregion
		#region ICollection Members

		public void CopyTo( Array array, int index )
		{
			// Each item is written with SetValue, starting at index.
			for ( int i = 0; i < mItems.Count; i++ )
				array.SetValue( mItems[i], index + i );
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
				return null;
			}
		}

		#endregion
		#region Locking

		private int mLockCount;
		private bool mChanged;

		public void Lock()
		{
			mLockCount++;
		}

		public void Unlock()
		{
			if ( mLockCount <= 0 )
				throw new Exception( "Invalid Unlock" );

			// Nested locks count: Lock, Lock, Add, Add, Unlock leaves the count at 1 and nothing
			// is raised; the final Unlock raises one Changed.
			if ( (--mLockCount) == 0 )
				if ( mChanged )
				{
					OnChanged();
					mChanged = false;
				}
		}

		public bool IsLocked
		{
			get
			{
				return mLockCount > 0;
			}
		}

		#endregion
		#region Helpers

		public void AddRange( T[] pItems )
		{
			// The whole array produces one Changed. If an item fails validation, items added
			// earlier stay in the list and no Changed is raised.
			foreach ( T item in pItems )
				InternalAdd( item );
			OnChanged();
		}

		public void Swap( int pIdx1, int pIdx2 )
		{
			if ( pIdx1 == pIdx2 )
				return;
			T item1 = mItems[pIdx1];
			T item2 = mItems[pIdx2];
			// The higher index is removed first so the lower index stays valid. For [A,B,C,D],
			// Swap(1,3) gives [A,C], then [A,D,C], then [A,D,C,B].
			if ( pIdx1 < pIdx2 )
			{
				mItems.RemoveAt( pIdx2 );
				mItems.RemoveAt( pIdx1 );
				mItems.Insert( pIdx1, item2 );
				mItems.Insert( pIdx2, item1 );
			}
			else
			{
				mItems.RemoveAt( pIdx1 );
				mItems.RemoveAt( pIdx2 );
				mItems.Insert( pIdx2, item1 );
				mItems.Insert( pIdx1, item2 );
			}
			OnChanged();
		}

		public void Move( int pOldIdx, int pNewIdx )
		{
			if ( pOldIdx == pNewIdx )
				return;
			T item = mItems[pOldIdx];
			// The new index counts positions after removal: for [A,B,C,D], Move(0,2) gives
			// [B,C,A,D]. No attach or detach events are raised.
			mItems.RemoveAt( pOldIdx );
			mItems.Insert( pNewIdx, item );
			OnChanged();
		}

		#endregion
	}
}
