using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace RENNOTIX.Tools.G2Utility
{
	public static class EnumerableUtil
	{
		/// <summary>
		/// The number of items, without enumerating when the sequence is a collection.
		/// </summary>
		public static int GetCountFast<T>(this IEnumerable<T> enumerable)
		{
			var collection = enumerable as ICollection<T>;
			return collection != null ? collection.Count : enumerable.Count();
		}

		public static bool IsEmpty(this IEnumerable enumerable)
		{
			IEnumerator enumerator = enumerable.GetEnumerator();
			try
			{
				return !enumerator.MoveNext();
			}
			finally
			{
				IDisposable disposable = enumerator as IDisposable;
				if (disposable != null)
					disposable.Dispose();
			}
		}

		public static bool IsEmpty<T>(this IEnumerable<T> enumerable)
		{
			return !enumerable.Any();
		}

		public static bool IsNullOrEmpty(this IEnumerable enumerable)
		{
			return enumerable == null || IsEmpty(enumerable);
		}

		public static bool IsNullOrEmpty<T>(this IEnumerable<T> enumerable)
		{
			return enumerable == null || !enumerable.Any();
		}

		/// <summary>
		/// True when there is exactly one item.
		/// </summary>
		public static bool IsSingle<T>(this IEnumerable<T> enumerable)
		{
			return enumerable.Take(2).Count() == 1;
		}

		public static bool IsSingle(this IEnumerable enumerable)
		{
			return enumerable.Cast<object>().IsSingle();
		}

		public static bool IsSingleOrEmpty<T>(this IEnumerable<T> enumerable)
		{
			return enumerable.Take(2).Count() <= 1;
		}

		/// <summary>
		/// A sequence holding just the given item.
		/// </summary>
		public static IEnumerable<T> SingleValue<T>(this T item)
		{
			yield return item;
		}

		/// <summary>
		/// Calls the action on every item, at once.
		/// </summary>
		public static void Run<T>(this IEnumerable<T> enumerable, Action<T> action)
		{
			foreach (T item in enumerable)
				action(item);
		}

		public static void ForEach<T>(IEnumerable<T> enumerable, Action<T> action)
		{
			foreach (T item in enumerable)
				action(item);
		}

		/// <summary>
		/// The position of the first item equal to the given one, or -1.
		/// </summary>
		public static int IndexOf<T>(IEnumerable<T> enumerable, T item)
		{
			EqualityComparer<T> comparer = EqualityComparer<T>.Default;
			int index = 0;
			foreach (T current in enumerable)
			{
				if (comparer.Equals(current, item))
					return index;
				index++;
			}
			return -1;
		}

		public static HashSet<T> ToHashSet<T>(IEnumerable<T> enumerable)
		{
			return new HashSet<T>(enumerable);
		}

		public static HashSet<T> ToHashSet<T>(IEnumerable<T> enumerable, IEqualityComparer<T> comparer)
		{
			return new HashSet<T>(enumerable, comparer);
		}

		/// <summary>
		/// True when every value is true, also for none.
		/// </summary>
		public static bool AllTrue(this IEnumerable<bool> values)
		{
			return values.All(value => value);
		}

		/// <summary>
		/// Compares the lists item by item with the given comparer.
		/// </summary>
		public static bool SequenceEqual(IList a, IList b, IEqualityComparer<object> comparer)
		{
			if (a.Count != b.Count)
				return false;
			for (int i = 0; i < a.Count; i++)
			{
				if (!comparer.Equals(a[i], b[i]))
					return false;
			}
			return true;
		}

		/// <summary>
		/// True when both hold the same distinct items, in any order.
		/// </summary>
		public static bool ContainsSameItems<T>(this IEnumerable<T> a, IEnumerable<T> b)
		{
			return new HashSet<T>(a).SetEquals(b);
		}

		/// <summary>
		/// True when both hold the same items equally often, in any order.
		/// </summary>
		public static bool IsPermutationOf<T>(this IEnumerable<T> a, IEnumerable<T> b)
		{
			var counts = new CounterSet<T>(a);
			foreach (T item in b)
			{
				if (counts.GetCount(item) == 0)
					return false;
				counts.Remove(item);
			}
			return counts.Keys.Count == 0;
		}

		/// <summary>
		/// The items that are not null.
		/// </summary>
		public static IEnumerable<T> ExceptNull<T>(this IEnumerable<T> enumerable) where T : class
		{
			return enumerable.Where(item => item != null);
		}

		/// <summary>
		/// Each item that occurs more than once, reported once.
		/// </summary>
		public static IEnumerable<T> Duplicates<T>(this IEnumerable<T> enumerable)
		{
			return enumerable.GroupBy(item => item).Where(group => group.Count() > 1).Select(group => group.Key);
		}
	}
}
