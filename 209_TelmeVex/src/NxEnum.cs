using System;
using System.Collections;
using System.Collections.Generic;

namespace TelmeVex
{
	/// <summary>
	/// Helpers over plain and typed sequences.
	/// </summary>
	public static class NxEnum
	{
		public static IEnumerable<T> Cast<T>(IEnumerable items)
		{
			foreach (object o in items)
				yield return (T)o;
		}

		public static int Count(IEnumerable items)
		{
			int n = 0;
			foreach (object o in items)
				n++;
			return n;
		}

		public static int Count<T>(IEnumerable<T> items)
		{
			int n = 0;
			foreach (T o in items)
				n++;
			return n;
		}

		public static bool IsEmpty(IEnumerable items)
		{
			IEnumerator e = items.GetEnumerator();
			return !e.MoveNext();
		}

		/// <summary>
		/// The first item, or the default value of T for an empty sequence.
		/// </summary>
		public static T First<T>(IEnumerable<T> items)
		{
			foreach (T o in items)
				return o;
			return default(T);
		}

		/// <summary>
		/// The items for which match returns true.
		/// </summary>
		public static IEnumerable<T> Select<T>(IEnumerable<T> items, Predicate<T> match)
		{
			foreach (T o in items)
				if (match(o))
					yield return o;
		}

		/// <summary>
		/// Removes every entry whose key matches.
		/// </summary>
		public static void RemoveAll<TKey, TValue>(IDictionary<TKey, TValue> dict, Predicate<TKey> match)
		{
			List<TKey> keys = new List<TKey>();
			foreach (TKey key in dict.Keys)
				if (match(key))
					keys.Add(key);
			foreach (TKey key in keys)
				dict.Remove(key);
		}
	}
}
