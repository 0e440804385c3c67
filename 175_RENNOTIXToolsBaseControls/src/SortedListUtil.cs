using System.Collections.Generic;
using System.Runtime.CompilerServices;
using RENNOTIX.Tools.G2Utility;

namespace RENNOTIX.ToolsBase.Controls
{
	/// <summary>
	/// Compares objects by reference only.
	/// </summary>
	internal sealed class ReferenceEqualityComparer<T> : IEqualityComparer<T>
		where T : class
	{
		public static readonly ReferenceEqualityComparer<T> Instance = new ReferenceEqualityComparer<T>();

		public bool Equals(T x, T y)
		{
			return ReferenceEquals(x, y);
		}

		public int GetHashCode(T obj)
		{
			return RuntimeHelpers.GetHashCode(obj);
		}
	}

	/// <summary>
	/// Helpers for lists kept sorted by a comparer.
	/// </summary>
	internal static class SortedListUtil
	{
		/// <summary>
		/// At most the first count items.
		/// </summary>
		public static IEnumerable<T> TakeAtMost<T>(this IEnumerable<T> items, int count)
		{
			if (count <= 0)
				yield break;
			foreach (T item in items)
			{
				yield return item;
				if (--count == 0)
					yield break;
			}
		}

		/// <summary>
		/// The first position in the sorted list whose item does not come before item: where
		/// item is, or where it would be inserted.
		/// </summary>
		public static void IndexOfByBinarySearch<T>(this IList<T> list, T item, IComparer<T> comparer, out int index)
		{
			int lo = 0, hi = list.Count;
			while (lo < hi)
			{
				int mid = lo + (hi - lo) / 2;
				if (comparer.Compare(list[mid], item) < 0)
					lo = mid + 1;
				else
					hi = mid;
			}
			index = lo;
		}

		/// <summary>
		/// Finds item among the items that compare equal to it, by equalityComparer: At and its
		/// index when found, else Before and the position it would be inserted at.
		/// </summary>
		public static void IndexOfByBinarySearch<T>(this IList<T> list, T item, IComparer<T> comparer, IEqualityComparer<T> equalityComparer,
			out int index, out RelativePosition relativePosition)
		{
			IndexOfByBinarySearch(list, item, comparer, out index);
			for (int i = index; i < list.Count && comparer.Compare(list[i], item) == 0; i++)
			{
				if (equalityComparer.Equals(list[i], item))
				{
					index = i;
					relativePosition = RelativePosition.At;
					return;
				}
			}
			relativePosition = RelativePosition.Before;
		}

		/// <summary>
		/// Inserts items[i] at indices[i], the indices (ascending) counted in the list as it was
		/// before the insertion; items with the same index keep their order.
		/// </summary>
		public static void InsertRange<T>(this List<T> list, int[] indices, T[] items)
		{
			for (int i = indices.Length - 1; i >= 0; i--)
				list.Insert(indices[i], items[i]);
		}
	}
}
