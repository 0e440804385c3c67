using System.Collections;
using System.Collections.Generic;
using System.Collections.Specialized;

namespace RENNOTIX.Tools.G2Utility.Collections
{
	/// <summary>
	/// Decorates a generic collection to present the interface of ObservableCollection.
	/// Improves behavior of remove to support index update, which is neccessary in cases
	/// such as data grid views.
	/// </summary>
	public class ObservableCollectionViewList<T> : ObservableCollectionWrapper<T>
	{
		/// <summary>
		/// Creates a view list around a new, empty list.
		/// </summary>
		public ObservableCollectionViewList()
            : base(new List<T>())
		{
		}

        /// <summary>
        /// Removes an item from the collection.
        /// </summary>
        /// <param name="item">The object to remove from the collection.</param>
        /// <returns>true if an item was removed from the collection; otherwise false.</returns>
        public override bool Remove(T item)
        {
            ReentrancyCheck();
            // The index is taken before removal; an item listed more than once gives the index of
            // its first occurrence, which matches what Remove takes out.
            int removedIndex = EnumerableUtil.IndexOf(collection, item);
            bool result = collection.Remove(item);
            if (result)
            {
                // Holds the reentrancy flag over both the property and collection events, so a
                // handler cannot change the list between them.
                using (reentrancy.Set())
                {
                    CollectionPropertiesChanged();
                    // Gives the position of the removal, which positional views such as data grids
                    // need to drop the right row.
                    RaiseCollectionChangedRemove(new T[] { item }, removedIndex);
                }
            }
            return result;
        }

		/// <summary>
		/// Removes a range of items.
		/// </summary>
		/// <param name="items">The range of items to remove.</param>
		public override void RemoveRange(IEnumerable<T> items)
		{
            ReentrancyCheck();
            // Each notification is raised with its own Count and Item[] change, so views stay in
            // step after every removal.
            IEnumerable<NotifyCollectionChangedEventArgs> notifs = CollectionUtil.RemoveRangeAndGenerateNotifications(collection, items);

            foreach (NotifyCollectionChangedEventArgs notif in notifs)
            {
                CollectionPropertiesChanged();
                RaiseCollectionChanged(notif);
            }
		}

        /// <summary>
        /// Raises an event: Remove.
        /// </summary>
        /// <param name="removedItems">Items that were removed.</param>
        /// <param name="startIndex">Start index of the remove event notification.</param>
        private void RaiseCollectionChangedRemove(IList removedItems, int startIndex)
        {
            RaiseCollectionChanged(new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Remove, removedItems, startIndex));
        }
	}
}
