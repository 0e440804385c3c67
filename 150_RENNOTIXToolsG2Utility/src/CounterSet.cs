using System.Collections;
using System.Collections.Generic;

namespace RENNOTIX.Tools.G2Utility
{
	/// <summary>
	/// A multiset: counts how often each key was added. A key whose count drops to zero is gone.
	/// Enumerates each key with its count.
	/// </summary>
	public class CounterSet<T> : IEnumerable<KeyValuePair<T, int>>
	{
		private readonly Dictionary<T, int> counts = new Dictionary<T, int>();

		public CounterSet()
		{
		}

		public CounterSet(IEnumerable<T> items)
		{
			foreach (T item in items)
				Add(item);
		}

		public CounterSet(IEnumerable<KeyValuePair<T, int>> items)
		{
			foreach (KeyValuePair<T, int> item in items)
				Add(item.Key, item.Value);
		}

		/// <summary>
		/// The keys with a count above zero.
		/// </summary>
		public ICollection<T> Keys
		{
			get { return counts.Keys; }
		}

		public int GetCount(T item)
		{
			int count;
			return counts.TryGetValue(item, out count) ? count : 0;
		}

		/// <summary>
		/// Returns the new count.
		/// </summary>
		public int Add(T item)
		{
			return Add(item, 1);
		}

		/// <summary>
		/// Returns the new count; 0 means the key is gone (or was never there).
		/// </summary>
		public int Remove(T item)
		{
			return Remove(item, 1);
		}

		public void RemoveRange(IEnumerable<KeyValuePair<T, int>> items)
		{
			foreach (KeyValuePair<T, int> item in items)
				Remove(item.Key, item.Value);
		}

		public void Clear()
		{
			counts.Clear();
		}

		/// <summary>
		/// Each key repeated as often as its count.
		/// </summary>
		public IEnumerable<T> Flatten()
		{
			foreach (KeyValuePair<T, int> item in counts)
			{
				for (int i = 0; i < item.Value; i++)
					yield return item.Key;
			}
		}

		/// <summary>
		/// Applies the diff (one removal or addition per item) and returns the keys that vanished
		/// or appeared through it.
		/// </summary>
		public DiffList<T> UpdateComputeKeyDiff(DiffList<T> diff)
		{
			var keyDiff = new DiffList<T>();
			foreach (T item in diff.Removed)
			{
				if (counts.ContainsKey(item) && Remove(item) == 0)
					keyDiff.Remove(item);
			}
			foreach (T item in diff.Added)
			{
				if (Add(item) == 1)
					keyDiff.Add(item);
			}
			return keyDiff;
		}

		public IEnumerator<KeyValuePair<T, int>> GetEnumerator()
		{
			return counts.GetEnumerator();
		}

		IEnumerator IEnumerable.GetEnumerator()
		{
			return GetEnumerator();
		}

		private int Add(T item, int n)
		{
			int count;
			counts.TryGetValue(item, out count);
			count += n;
			counts[item] = count;
			return count;
		}

		private int Remove(T item, int n)
		{
			int count;
			if (!counts.TryGetValue(item, out count))
				return 0;
			count -= n;
			if (count <= 0)
			{
				counts.Remove(item);
				return 0;
			}
			counts[item] = count;
			return count;
		}
	}
}
