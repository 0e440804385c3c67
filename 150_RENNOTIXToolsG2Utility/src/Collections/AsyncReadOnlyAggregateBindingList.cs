using System.Collections.Generic;
using System.Collections;
using System.ComponentModel;
using System;
using System.Linq;
using System.Threading;
using RENNOTIX.Tools.Base;

namespace RENNOTIX.Tools.G2Utility.Collections
{
	/// <summary>
	/// Represents an aggregate read only IListSource that raises ListChanged events for all asynchronous operations that might run.
	/// If there are multiple BindingLists within the IListSource, the changes are serialized over the aggregation of all contained IListSources, i.e. casted to BindingList<T>.
	/// Note that the IListSource must assert being a BindingList<T>.
	/// </summary>
	public class AsyncReadOnlyAggregateBindingList<T> : AsyncAbstractReadOnlyBindingList<T>
	{
		#region Fields

		/// <summary>
		/// Element lists in insertion order; an item's aggregate index is the sum of the counts of
		/// the lists before it plus its index in its own list.
		/// </summary>
		private readonly List<BindingList<T>> lists = new List<BindingList<T>>();

		/// <summary>
		/// Non-null only while AddList or RemoveList is raising per-item events, so GetCount can
		/// report a partial count for the list being added or removed.
		/// </summary>
		private IncrementalChangeNotificationState modification;
		/// <summary>
		/// Kept separately so listeners see one more or one fewer item per event during an
		/// incremental add or removal.
		/// </summary>
		private int count;

		#endregion

		/// <summary>
		/// Creates a new instance of <see cref="AsyncReadOnlyAggregateBindingList" />.
		/// </summary>
		/// <param name="enableXceedGridWorkaround">
		/// Since the WPF Grid control of the 3rd-pary software Xceed (as of version 2.0) is not able to handle ListChanged notifications from other threads,
		/// one can enable this flag in order to apply a hotfix, which is known to work in all situations.
		/// </param>
		public AsyncReadOnlyAggregateBindingList( bool enableXceedGridWorkaround )
			: base( enableXceedGridWorkaround )
		{
		}

		/// <summary>
		/// Adds the given list to this aggregated list.
		/// List change notifications will be triggered for each added item separately.
		/// </summary>
		public void AddList( BindingList<T> list )
		{
			// A nested add or removal would overwrite the single in-progress state.
			G2Debug.Assert( modification == null, "Element lists cannot be added while processing list add or removal." );

			int initialCount = this.count;
			lock( lists )
			{
				lists.Add( list );

				// Taken before the loop because count changes inside it; the finally block
				// restores this total even if a listener throws.
				int finalCount = count + list.Count;

				modification = new IncrementalChangeNotificationState( list, IncrementalChangeType.Add );
				try
				{
					// One ItemAdded per element, so a list of 3 appended after 5 items raises
					// indices 5, 6 and 7.
					for( int i = 0; i < list.Count; ++i )
					{
						this.count++;
						// Advances the partial count so GetCount on the new list agrees with the
						// event just raised.
						modification.Step();
						RaiseListChangedOutsideLock( new ListChangedEventArgs( ListChangedType.ItemAdded, initialCount + i ) );
					}
				}
				finally
				{
					modification = null;
					this.count = finalCount;
					// Subscribed only after the incremental events, so changes to the list cannot
					// interleave with them.
					list.ListChanged += OnAggregatedListChanged;
				}
			}
		}

		/// <summary>
		/// Removes the given list from this aggregated list.
		/// List change notifications will be triggered for each removed item separately.
		/// </summary>
		public void RemoveList( BindingList<T> list )
		{
			G2Debug.Assert( modification == null, "Element lists cannot be removed while processing list add or removal." );

			lock( lists )
			{
				int baseIndex;
				int index = IndexOfList( list, out baseIndex );
				if( index == -1 )
					throw new KeyNotFoundException();

				// For example, removing a list of 3 from a total of 8 leaves 5.
				int finalCount = count - list.Count;

				modification = new IncrementalChangeNotificationState( list, IncrementalChangeType.Remove );
				try
				{
					// Removes from the last item backwards so each deleted index stays valid for
					// listeners as the list shrinks.
					for( int i = list.Count - 1; i >= 0; --i )
					{
						this.count--;
						modification.Step();
						RaiseListChangedOutsideLock( new ListChangedEventArgs( ListChangedType.ItemDeleted, baseIndex + i ) );
					}
				}
				finally
				{
					modification = null;
					this.count = finalCount;
					// Unsubscribed before the list leaves the collection; the list's own items are
					// never touched.
					list.ListChanged -= OnAggregatedListChanged;
					lists.RemoveAt( index );
				}
			}
		}

		/// <summary>
		/// Returns the index of the specified item in this aggregated binding list.
		/// In order to work on a thread which creates and runs this aggregated list, the index is only <b>eventually</b> correct.
		/// </summary>
		public override int IndexOf( T item )
		{
			int baseIndex = 0;
			lock( lists )
			{
				foreach( var list in lists )
				{
					int index = list.IndexOf( item );
					if( index != -1 )
						return baseIndex + index;

					// GetCount, not list.Count, so the offset matches the partial count during an
					// incremental change.
					baseIndex += GetCount( list );
				}
			}
			return -1;
		}

		/// <summary>
		/// Returns the element at the given index in this aggregated binding list.
		/// In order to work on a thread which creates and runs this aggregated list, the item is only <b>eventually</b> correct.
		/// </summary>
		public override T this[int index]
		{
			get
			{
				int baseIndex;
				BindingList<T> list = FindList( index, out baseIndex );
				// FindList returns null for any index at or past the total count.
				if( list == null )
					throw new IndexOutOfRangeException( string.Format( "Array index must be in range [0, {0}], was {1}.", ( count - 1 ), index ) );
				return list[index - baseIndex];
			}
			set
			{
				throw new NotSupportedException();
			}
		}

		/// <summary>
		/// Copies the aggregated elements to the provided array.
		/// </summary>
		public override void CopyTo( T[] array, int arrayIndex )
		{
			int toIndex = arrayIndex;
			lock( lists )
			{
				// Enumerates this aggregate; the caller must supply an array with room for Count
				// items from arrayIndex on.
				foreach( T item in this )
				{
					array[toIndex] = item;
					toIndex++;
				}
			}
		}

		/// <summary>
		/// Returns the number of elements in this aggregated binding list.
		/// In order to work on a thread which creates and runs this aggregated list, the count is only <b>eventually</b> correct.
		/// </summary>
		public override int Count
		{
			get
			{
				return count;
			}
		}

		/// <summary>
		/// Copies the aggregated elements to the provided array.
		/// </summary>
		public override void CopyTo( Array array, int index )
		{
			int toIndex = index;
			lock( lists )
			{
				foreach( T item in this )
				{
					array.SetValue( item, toIndex );
					toIndex++;
				}
			}
		}

		/// <summary>
		/// Returns an enumerator to iterator over aggregated elements.
		/// In order to work on a thread which creates and runs this aggregated list, the enumerated elements are only <b>eventually</b> correct, the enumeration order however remains consistent.
		/// </summary>
		public override IEnumerator<T> GetEnumerator()
		{
			lock( lists )
			{
				// The enumerator walks the live list collection; it takes no snapshot of it.
				return new Enumerator( lists.GetEnumerator(), GetCount );
			}
		}


		private void OnAggregatedListChanged( object sender, ListChangedEventArgs e )
		{
			G2Debug.Assert( modification == null, "Element lists must not be modified while processing list add or removal." );

			BindingList<T> list = (BindingList<T>)sender;
			ListChangedEventArgs args;
			lock( lists )
			{
				switch( e.ListChangedType )
				{
				case ListChangedType.ItemAdded:
				case ListChangedType.ItemDeleted:
					int baseIndex;
					// The base index is computed before the count changes, so the event index is
					// relative to the state the sender reports.
					IndexOfList( list, out baseIndex );

					count += ( e.ListChangedType == ListChangedType.ItemAdded ? +1 : -1 );
					args = new ListChangedEventArgs( e.ListChangedType, baseIndex + e.NewIndex );
					break;

				case ListChangedType.Reset:
					int resetToCount = 0;
					// A reset of any one list recomputes the total from all lists and raises a
					// single Reset for the whole aggregate.
					resetToCount += lists.Sum( aggregatedList => aggregatedList.Count );

					count = resetToCount;
					args = new ListChangedEventArgs( ListChangedType.Reset, -1 );
					break;


				case ListChangedType.ItemChanged:
					int changedBaseIndex;
					IndexOfList( list, out changedBaseIndex );
					args = new ListChangedEventArgs( ListChangedType.ItemChanged, changedBaseIndex + e.NewIndex, e.PropertyDescriptor );
					break;

				default:
					G2Debug.Fail( "Unexpected list change type {0}", e.ListChangedType );
					// Other change types, such as ItemMoved, are not forwarded at
					// all.
					return;
				}
			}

			G2Debug.Assert( args != null );
			RaiseListChanged( args );
		}

		/// <summary>
		/// Raises a notice from AddList or RemoveList with the lists lock let go: off the UI thread
		/// this thread waits for the UI thread's handlers, which read the items under the lock.
		/// </summary>
		private void RaiseListChangedOutsideLock( ListChangedEventArgs e )
		{
			Monitor.Exit( lists );
			try
			{
				RaiseListChanged( e );
			}
			finally
			{
				Monitor.Enter( lists );
			}
		}

		private int IndexOfList( BindingList<T> list, out int baseIndex )
		{
			baseIndex = 0;
			lock( lists )
			{
				for( int i = 0; i < lists.Count; i++ )
				{
					if( lists[i] == list )
						return i;

					baseIndex += GetCount( lists[i] );
				}
			}

			return -1;
		}

		private BindingList<T> FindList( int index, out int baseIndex )
		{
			baseIndex = 0;
			lock( lists )
			{
				foreach( BindingList<T> list in lists )
				{
					if( index - baseIndex < GetCount( list ) )
						return list;

					baseIndex += GetCount( list );
				}
			}
			return null;
		}

		/// <summary>
		/// Reports the partial count for the list under incremental change, and the real count for
		/// every other list.
		/// </summary>
		private int GetCount( BindingList<T> list )
		{
			if( modification != null && list == modification.List )
				return modification.Count;
			return list.Count;
		}



		private sealed class Enumerator : IEnumerator<T>
		{
			/// <summary>
			/// Sentinels: int.MaxValue before the first list and -1 after the last, both
			/// unambiguous beside valid indices of 0 and up.
			/// </summary>
			private const int BeforeFirstList = int.MaxValue;
			private const int AfterLastList = -1;

			private readonly IEnumerator<BindingList<T>> listEnumerator;
			private readonly Func<BindingList<T>, int> getCount;
			private int index = BeforeFirstList;


			public Enumerator( IEnumerator<BindingList<T>> listEnumerator, Func<BindingList<T>, int> getListCount )
			{
				this.listEnumerator = listEnumerator;
				this.getCount = getListCount;
			}

			public T Current
			{
				get
				{
					return listEnumerator.Current[index];
				}
			}

			public void Dispose()
			{
			}

			object IEnumerator.Current
			{
				get
				{
					return Current;
				}
			}

			public bool MoveNext()
			{
				if( index == AfterLastList )
					return false;

				// Advances within the current list while items remain; otherwise moves on to the
				// next list.
				if( index != BeforeFirstList && ( index + 1 < getCount( listEnumerator.Current ) ) )
				{
					index++;
					return true;
				}

				while( true )
				{
					if( !listEnumerator.MoveNext() )
					{
						index = AfterLastList;
						return false;
					}

					// Skips empty lists so Current never indexes into one.
					if( getCount( listEnumerator.Current ) != 0 )
						break;
				}
				index = 0;
				return true;
			}

			public void Reset()
			{
				index = BeforeFirstList;
				listEnumerator.Reset();
			}
		}

		private sealed class IncrementalChangeNotificationState
		{
			public IncrementalChangeNotificationState( BindingList<T> list, IncrementalChangeType changeType )
			{
				this.list = list;
				this.changeType = changeType;

				// An add starts at 0 and grows to the list's count; a removal starts at the list's
				// count and falls to 0.
				switch( changeType )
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
				get
				{
					return count;
				}
			}

			public BindingList<T> List
			{
				get
				{
					return list;
				}
			}

			public void Step()
			{
				switch( changeType )
				{
				case IncrementalChangeType.Add:
					count++;
					break;

				case IncrementalChangeType.Remove:
					count--;
					break;
				}
			}

			private readonly BindingList<T> list;
			private int count;
			private readonly IncrementalChangeType changeType;
		}

		private enum IncrementalChangeType
		{
			Add,
			Remove,
		}
	}
}
