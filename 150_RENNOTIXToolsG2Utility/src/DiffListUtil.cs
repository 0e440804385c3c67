using System.Collections.Generic;

namespace RENNOTIX.Tools.G2Utility
{
	public static class DiffListUtil
	{
		public static bool IsNullOrEmpty<T>(DiffList<T> diff)
		{
			return diff == null || diff.IsEmpty;
		}

		/// <summary>
		/// The difference from the old items to the new items.
		/// </summary>
		public static DiffList<T> CompareLists<T>(IEnumerable<T> newItems, IEnumerable<T> oldItems)
		{
			return new DiffList<T>(newItems, oldItems);
		}

		/// <summary>
		/// The change from one value to another: the old value removed and the new one added, a
		/// null value taking no part. Equal values give an empty diff.
		/// </summary>
		public static DiffList<T> GetValueChange<T>(T oldValue, T newValue)
		{
			var diff = new DiffList<T>();
			if (!EqualityComparer<T>.Default.Equals(oldValue, newValue))
			{
				if (oldValue != null)
					diff.Remove(oldValue);
				if (newValue != null)
					diff.Add(newValue);
			}
			return diff;
		}

		public static DiffList<T> Add<T>(T item)
		{
			var diff = new DiffList<T>();
			diff.Add(item);
			return diff;
		}

		public static DiffList<T> Remove<T>(T item)
		{
			var diff = new DiffList<T>();
			diff.Remove(item);
			return diff;
		}

		/// <summary>
		/// A diff that adds all the items.
		/// </summary>
		public static DiffList<T> AddRange<T>(this IEnumerable<T> items)
		{
			var diff = new DiffList<T>();
			diff.AddRange(items);
			return diff;
		}

		/// <summary>
		/// A diff that removes all the items.
		/// </summary>
		public static DiffList<T> RemoveRange<T>(this IEnumerable<T> items)
		{
			var diff = new DiffList<T>();
			diff.RemoveRange(items);
			return diff;
		}
	}
}
