/*
 * Adds a string to a list only when it is neither null nor empty.
 */
using System.Collections.Generic;
using RENNOTIX.Tools.Base;

namespace RENNOTIX.Tools.G2Utility
{
	internal static class ListExtensions
	{
		public static void AddIfNonEmpty(this List<string> list, string addee)
		{
			G2Debug.AssertNotNull(list);
			if (!string.IsNullOrEmpty(addee))
				list.Add(addee);
		}
	}
}
