using System;
using System.Collections.Generic;

namespace RENNOTIX.Tools.EntityTemplate
{
	/// <summary>
	/// Merges the data of an entity and of its type template into a new entity.
	/// </summary>
	public static class MergeUtil
	{
		/// <summary>
		/// Adds the items of first, then those of second (either may be null), each passed through
		/// map when one is given.
		/// </summary>
		public static void MergeCollection<T>(this ICollection<T> target, IEnumerable<T> first, IEnumerable<T> second, Func<T, T> map = null)
		{
			foreach (var items in new[] { first, second })
			{
				if (items == null)
					continue;
				foreach (var item in items)
					target.Add(map != null ? map(item) : item);
			}
		}

		/// <summary>
		/// Sets the entries of second first, then those of first, so first wins where both hold a
		/// key; values are passed through map.
		/// </summary>
		public static void MergeDictionary<TKey, TValue>(this IDictionary<TKey, TValue> target, IDictionary<TKey, TValue> first, IDictionary<TKey, TValue> second, Func<TValue, TValue> map)
		{
			foreach (var items in new[] { second, first })
			{
				if (items == null)
					continue;
				foreach (var kv in items)
					target[kv.Key] = map(kv.Value);
			}
		}
	}
}
