using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;

namespace RENNOTIX.Tools.G2Utility
{
	public static class ListUtil
	{
		public static List<T> GetSingleElementList<T>(T item)
		{
			return new List<T> { item };
		}

		public static List<T> ElementList<T>(params T[] items)
		{
			return new List<T>(items);
		}

		/// <summary>
		/// A list holding the value count times.
		/// </summary>
		public static List<T> Repeat<T>(int count, T value)
		{
			return Enumerable.Repeat(value, count).ToList();
		}

		public static object[] ToArray(ICollection collection)
		{
			object[] array = new object[collection.Count];
			collection.CopyTo(array, 0);
			return array;
		}

		public static void AddRange(this IList list, IEnumerable items)
		{
			foreach (object item in items.Cast<object>().ToList())
				list.Add(item);
		}

		public static void RemoveRange(IList list, IEnumerable items)
		{
			foreach (object item in items.Cast<object>().ToList())
				list.Remove(item);
		}

		/// <summary>
		/// Through the list view's own Add(int)/Remove(int); Mono's SelectedIndexCollection refuses
		/// IList.Add/Remove(object).
		/// </summary>
		public static void AddRange(ListView.SelectedIndexCollection list, IEnumerable<int> items)
		{
			foreach (int item in items.ToList())
				list.Add(item);
		}

		public static void RemoveRange(ListView.SelectedIndexCollection list, IEnumerable<int> items)
		{
			foreach (int item in items.ToList())
				list.Remove(item);
		}

		/// <summary>
		/// The position of the first item that matches, or -1.
		/// </summary>
		public static int IndexOf<T>(this IList<T> list, Predicate<T> match)
		{
			for (int i = 0; i < list.Count; i++)
			{
				if (match(list[i]))
					return i;
			}
			return -1;
		}

		/// <summary>
		/// The first item that matches; false (and default(T)) when none does.
		/// </summary>
		public static bool TryGetValue<T>(this IList<T> list, out T value, Predicate<T> match)
		{
			int index = list.IndexOf(match);
			value = index != -1 ? list[index] : default(T);
			return index != -1;
		}

		/// <summary>
		/// The first item that matches; throws KeyNotFoundException when none does.
		/// </summary>
		public static T GetValue<T>(this IList<T> list, Predicate<T> match)
		{
			T value;
			if (!list.TryGetValue(out value, match))
				throw new KeyNotFoundException();
			return value;
		}

		public static bool Contains<T>(this IList<T> list, Predicate<T> match)
		{
			return list.IndexOf(match) != -1;
		}

		public static int IndexOf(IList list, Predicate<object> match)
		{
			for (int i = 0; i < list.Count; i++)
			{
				if (match(list[i]))
					return i;
			}
			return -1;
		}

		/// <summary>
		/// Removes every item that matches, keeping the order of the others.
		/// </summary>
		public static void RemoveWhere<T>(this IList<T> list, Predicate<T> match)
		{
			for (int i = list.Count - 1; i >= 0; i--)
			{
				if (match(list[i]))
					list.RemoveAt(i);
			}
		}

		/// <summary>
		/// Removes every item that matches, keeping the order of the others, and returns the removed
		/// items in their former order.
		/// </summary>
		public static List<T> RemoveAndReturnWhere<T>(this List<T> list, Func<T, bool> match)
		{
			var removed = new List<T>();
			list.RemoveAll(item =>
			{
				if (!match(item))
					return false;
				removed.Add(item);
				return true;
			});
			return removed;
		}

		public static void RemoveWhere(IList list, Predicate<object> match)
		{
			for (int i = list.Count - 1; i >= 0; i--)
			{
				if (match(list[i]))
					list.RemoveAt(i);
			}
		}

		/// <summary>
		/// Removes count items from index on, keeping the order of the others; the tail is cut
		/// from the end so that no item is moved more than once.
		/// </summary>
		public static void RemoveRangeFast<T>(IList<T> list, int index, int count)
		{
			for (int i = index; i + count < list.Count; i++)
				list[i] = list[i + count];
			for (int i = 0; i < count; i++)
				list.RemoveAt(list.Count - 1);
		}

		/// <summary>
		/// Removes the items at the given positions by moving the last item into each hole, so
		/// the order of the rest is not kept. Positions outside the list are ignored.
		/// </summary>
		public static void RemoveAtFast<T>(this IList<T> list, IEnumerable<int> indices)
		{
			foreach (int index in indices.Distinct().OrderByDescending(index => index))
			{
				if (index < 0 || index >= list.Count)
					continue;

				int last = list.Count - 1;
				list[index] = list[last];
				list.RemoveAt(last);
			}
		}

		/// <summary>
		/// Merges the sorted source list into the sorted destination list, keeping it sorted.
		/// </summary>
		public static void Merge<T>(IList<T> destination, IList<T> source, IComparer<T> comparer)
		{
			var merged = new List<T>(destination.Count + source.Count);
			int d = 0;
			int s = 0;
			while (d < destination.Count && s < source.Count)
			{
				if (comparer.Compare(source[s], destination[d]) < 0)
					merged.Add(source[s++]);
				else
					merged.Add(destination[d++]);
			}
			while (d < destination.Count)
				merged.Add(destination[d++]);
			while (s < source.Count)
				merged.Add(source[s++]);

			for (int i = 0; i < merged.Count; i++)
			{
				if (i < destination.Count)
					destination[i] = merged[i];
				else
					destination.Add(merged[i]);
			}
		}

		/// <summary>
		/// True when both lists hold equal items in the same order (or both are null).
		/// </summary>
		public static bool IListEquals<T>(IList<T> a, IList<T> b)
		{
			if (a == null || b == null)
				return a == null && b == null;
			if (a.Count != b.Count)
				return false;

			EqualityComparer<T> comparer = EqualityComparer<T>.Default;
			for (int i = 0; i < a.Count; i++)
			{
				if (!comparer.Equals(a[i], b[i]))
					return false;
			}
			return true;
		}
	}
}
