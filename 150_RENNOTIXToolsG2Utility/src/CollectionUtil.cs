using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Linq;

namespace RENNOTIX.Tools.G2Utility
{
	public static class CollectionUtil
	{
		public static void AddRange<T>(this ICollection<T> collection, IEnumerable<T> items)
		{
			foreach (T item in items.ToList())
				collection.Add(item);
		}

		public static void RemoveRange<T>(this ICollection<T> collection, IEnumerable<T> items)
		{
			foreach (T item in items.ToList())
				collection.Remove(item);
		}

		/// <summary>
		/// Removes every item that matches.
		/// </summary>
		public static void RemoveWhere<T>(ICollection<T> collection, Predicate<T> match)
		{
			foreach (T item in collection.Where(item => match(item)).ToList())
				collection.Remove(item);
		}

		/// <summary>
		/// Removes the items one at a time, as the result is enumerated, and yields a Remove
		/// notification with the item's former position for each item that was there.
		/// </summary>
		public static IEnumerable<NotifyCollectionChangedEventArgs> RemoveRangeAndGenerateNotifications<T>(this ICollection<T> collection, IEnumerable<T> items)
		{
			foreach (T item in items.ToList())
			{
				int index = EnumerableUtil.IndexOf(collection, item);
				if (index < 0)
					continue;

				IList<T> list = collection as IList<T>;
				if (list != null)
					list.RemoveAt(index);
				else
					collection.Remove(item);

				yield return new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Remove, item, index);
			}
		}

		/// <summary>
		/// True when there are collections and all hold the same items in the same order.
		/// </summary>
		public static bool AreCollectionsEqual<T>(this IEnumerable<IEnumerable<T>> collections)
		{
			List<IEnumerable<T>> all = collections.ToList();
			if (all.Count == 0)
				return false;

			return all.Skip(1).All(collection => collection.SequenceEqual(all[0]));
		}

		/// <summary>
		/// The value of the key; a new value is made and stored when the key is absent.
		/// </summary>
		public static V GetValueOrAddNew<K, V>(this IDictionary<K, V> dictionary, K key) where V : new()
		{
			V value;
			if (!dictionary.TryGetValue(key, out value))
			{
				value = new V();
				dictionary.Add(key, value);
			}
			return value;
		}

		/// <summary>
		/// The value of the key; a new value (not stored) when the key is absent.
		/// </summary>
		public static V GetValueOrNew<K, V>(this IDictionary<K, V> dictionary, K key) where V : new()
		{
			V value;
			return dictionary.TryGetValue(key, out value) ? value : new V();
		}
	}
}
