using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace RENNOTIX.Tools.G2Utility
{
	/// <summary>
	/// Maps each key to a list of values. Enumerates one pair per value; Count counts the pairs.
	/// A key is dropped when its last value is removed.
	/// </summary>
	public class MultiMap<K, V> : ICollection<KeyValuePair<K, V>>
	{
		private readonly Dictionary<K, List<V>> map = new Dictionary<K, List<V>>();

		public MultiMap()
		{
		}

		public MultiMap(IEnumerable<KeyValuePair<K, V>> pairs)
		{
			AddRange(pairs);
		}

		/// <summary>
		/// The values of the key, stored: an absent key gets an empty list that callers add to.
		/// </summary>
		public List<V> this[K key]
		{
			get
			{
				List<V> values;
				if (!map.TryGetValue(key, out values))
				{
					values = new List<V>();
					map.Add(key, values);
				}
				return values;
			}
		}

		public int Count
		{
			get { return map.Values.Sum(values => values.Count); }
		}

		public ICollection<K> Keys
		{
			get { return map.Keys; }
		}

		/// <summary>
		/// All values of all keys.
		/// </summary>
		public IEnumerable<V> Values
		{
			get { return map.Values.SelectMany(values => values); }
		}

		/// <summary>
		/// Each key with its list of values.
		/// </summary>
		public IEnumerable<KeyValuePair<K, List<V>>> Groups
		{
			get { return map; }
		}

		public void Add(K key, V value)
		{
			List<V> values;
			if (!map.TryGetValue(key, out values))
			{
				values = new List<V>();
				map.Add(key, values);
			}
			values.Add(value);
		}

		public void Add(KeyValuePair<K, V> pair)
		{
			Add(pair.Key, pair.Value);
		}

		public void AddRange(K key, IEnumerable<V> values)
		{
			foreach (V value in values)
			{
				Add(key, value);
			}
		}

		public void AddRange(IEnumerable<KeyValuePair<K, V>> pairs)
		{
			foreach (KeyValuePair<K, V> pair in pairs)
			{
				Add(pair.Key, pair.Value);
			}
		}

		/// <summary>
		/// Replaces the contents with a copy of the given pairs.
		/// </summary>
		public void Assign(IEnumerable<KeyValuePair<K, V>> pairs)
		{
			List<KeyValuePair<K, V>> copy = pairs.ToList();
			Clear();
			AddRange(copy);
		}

		/// <summary>
		/// Removes the key with all its values.
		/// </summary>
		public bool Remove(K key)
		{
			List<V> values;
			if (!map.TryGetValue(key, out values))
			{
				return false;
			}
			return map.Remove(key);
		}

		/// <summary>
		/// Removes one occurrence of the value under the key.
		/// </summary>
		public bool Remove(K key, V value)
		{
			List<V> values;
			if (!map.TryGetValue(key, out values) || !values.Remove(value))
			{
				return false;
			}
			if (values.Count == 0)
			{
				map.Remove(key);
			}
			return true;
		}

		public bool Remove(KeyValuePair<K, V> pair)
		{
			return Remove(pair.Key, pair.Value);
		}

		public bool ContainsKey(K key)
		{
			return map.ContainsKey(key);
		}

		public bool HasKey(K key)
		{
			return map.ContainsKey(key);
		}

		public bool Contains(K key, V value)
		{
			List<V> values;
			return map.TryGetValue(key, out values) && values.Contains(value);
		}

		public bool Contains(KeyValuePair<K, V> pair)
		{
			return Contains(pair.Key, pair.Value);
		}

		public bool TryGetValues(K key, out List<V> values)
		{
			return map.TryGetValue(key, out values);
		}

		public void Clear()
		{
			map.Clear();
		}

		bool ICollection<KeyValuePair<K, V>>.IsReadOnly
		{
			get { return false; }
		}

		public void CopyTo(KeyValuePair<K, V>[] array, int arrayIndex)
		{
			foreach (KeyValuePair<K, V> pair in this)
			{
				array[arrayIndex++] = pair;
			}
		}

		public IEnumerator<KeyValuePair<K, V>> GetEnumerator()
		{
			foreach (KeyValuePair<K, List<V>> group in map)
			{
				foreach (V value in group.Value)
				{
					yield return new KeyValuePair<K, V>(group.Key, value);
				}
			}
		}

		IEnumerator IEnumerable.GetEnumerator()
		{
			return GetEnumerator();
		}
	}
}
