/*
 * Gives two string helpers: Join turns the sequence into an array before calling String.Join, and
 * Concat appends each value to a StringBuilder in order.
 */
using System;
using System.Linq;
using System.Text;
using System.Collections.Generic;
using RENNOTIX.Tools.G2Utility;

namespace MetaDB
{
	public static class StringExtensions
	{
		public static string Join(string separator, IEnumerable<string> enumerable)
		{
			return String.Join(separator, enumerable.ToArray());
		}

		public static String Concat(IEnumerable<string> values)
		{
			StringBuilder writer = new StringBuilder();
			foreach (string s in values)
				writer.Append(s);

			return writer.ToString();
		}
	}
}
