using System;
using System.Collections.Generic;
using System.Linq;

namespace RENNOTIX.Tools.Editor.Model
{
	/// <summary>
	/// Sequence and string helpers the model uses.
	/// </summary>
	internal static class Extensions
	{
		public static bool IsNotEmpty<T>(this IEnumerable<T> enumerable)
		{
			return enumerable.Any();
		}

		public static IEnumerable<T> Concat<T>(this IEnumerable<T> enumerable, T item)
		{
			return enumerable.Concat(new[] { item });
		}

		public static IEnumerable<T> Except<T>(this IEnumerable<T> enumerable, T item)
		{
			return enumerable.Except(new[] { item });
		}

		public static string EmptyIfNull(this string s)
		{
			return s ?? string.Empty;
		}

		/// <summary>
		/// Cuts the text to at most maxLines lines and maxChars characters, ending it with "..."
		/// where something was cut.
		/// </summary>
		public static string Limit(this string s, int maxChars, int maxLines)
		{
			bool cut = false;
			string[] lines = s.Split('\n');
			if (lines.Length > maxLines)
			{
				s = string.Join("\n", lines, 0, maxLines);
				cut = true;
			}
			if (s.Length > maxChars)
			{
				s = s.Substring(0, maxChars);
				cut = true;
			}
			return cut ? s + "..." : s;
		}
	}
}
