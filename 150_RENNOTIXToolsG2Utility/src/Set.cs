using System.Collections.Generic;

namespace RENNOTIX.Tools.G2Utility
{
	/// <summary>
	/// A hash set with range operations.
	/// </summary>
	public class Set<T> : HashSet<T>
	{
		public Set()
		{
		}

		public Set(IEnumerable<T> items)
			: base(items)
		{
		}

		public bool IsEmpty
		{
			get { return Count == 0; }
		}

		public void AddRange(IEnumerable<T> items)
		{
			UnionWith(items);
		}

		public void RemoveRange(IEnumerable<T> items)
		{
			ExceptWith(items);
		}

		/// <summary>
		/// Sets are equal when they hold the same items.
		/// </summary>
		public override bool Equals(object obj)
		{
			Set<T> other = obj as Set<T>;
			return other != null && SetEquals(other);
		}

		public override int GetHashCode()
		{
			int hash = 0;
			foreach (T item in this)
				hash ^= Comparer.GetHashCode(item);
			return hash;
		}
	}
}
