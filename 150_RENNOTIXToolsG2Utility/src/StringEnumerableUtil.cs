using System.Collections.Generic;
using System.Linq;

namespace RENNOTIX.Tools.G2Utility
{
	public static class StringEnumerableUtil
	{
		/// <summary>
		/// At most <paramref name="count"/> strings; when there are more, the ellipsis follows them,
		/// e.g. ("a","b","c").TakeWithEllipsis(2, "...") gives "a","b","...".
		/// </summary>
		public static IEnumerable<string> TakeWithEllipsis(this IEnumerable<string> strings, int count, string ellipsis)
		{
			int taken = 0;
			foreach (var s in strings)
			{
				if (taken == count)
				{
					yield return ellipsis;
					yield break;
				}

				taken++;
				yield return s;
			}
		}

		public static IEnumerable<string> ExceptNullOrEmpty(this IEnumerable<string> strings)
		{
			return strings.Where(s => !string.IsNullOrEmpty(s));
		}
	}
}
