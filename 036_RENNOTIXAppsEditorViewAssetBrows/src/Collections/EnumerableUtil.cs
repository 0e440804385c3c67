using System.Collections.Generic;
using System.Linq;

namespace RENNOTIX.Tools.G2Utility
{
	/// <summary>
	/// Sequence helpers the asset browser uses on single items.
	/// </summary>
	public static class AssetBrowserEnumerableUtil
	{
		/// <summary>
		/// The sequence without any element equal to item.
		/// </summary>
		public static IEnumerable<T> Except<T>(this IEnumerable<T> enumerable, T item)
		{
			var comparer = EqualityComparer<T>.Default;
			return enumerable.Where(x => !comparer.Equals(x, item));
		}

		/// <summary>
		/// The position of the first element equal to item, or -1.
		/// </summary>
		public static int IndexOf<T>(this IEnumerable<T> enumerable, T item)
		{
			var comparer = EqualityComparer<T>.Default;
			int index = 0;
			foreach (var x in enumerable)
			{
				if (comparer.Equals(x, item))
					return index;
				++index;
			}
			return -1;
		}
	}
}
