/*
 * Stores one value per distinct enum value in fixed arrays, finding each value's array slot
 * through a static map built once per enum type. A parallel flag array marks which slots hold an
 * entry, and the indexer setter, Remove and Clear keep count in step with those flags. Lookups go
 * through TryGetValue, which treats any value outside the enum as absent, while the setter and Add
 * throw for such a value.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace RENNOTIX.Tools.G2Utility.Collections
{
	/// <summary>
	/// A dictionary keyed by the members of an enum, holding one slot per member. Enumerates in
	/// the order of the enum's values.
	/// </summary>
	public class EnumDictionary<K, V> : IDictionary<K, V> where K : struct
	{
		/// <summary>
		/// K must be an enum type; Enum.GetValues throws for any other struct, so the type cannot
		/// initialize.
		/// </summary>
		private static readonly K[] allKeys = (K[])Enum.GetValues(typeof(K));
		/// <summary>
		/// Members that share a value get one slot: for A = 0, B = 1 and C = 1, GetValues yields 0,
		/// 1, 1, and Distinct leaves two slots, 0 and 1.
		/// </summary>
		private static readonly Dictionary<K, int> slotOfKey = allKeys.Distinct().Select((key, slot) => new KeyValuePair<K, int>(key, slot)).ToDictionary(pair => pair.Key, pair => pair.Value);

		private readonly V[] values = new V[slotOfKey.Count];
		private readonly bool[] present = new bool[slotOfKey.Count];
		private int count;

		public int Count
		{
			get { return count; }
		}

		public bool IsReadOnly
		{
			get { return false; }
		}

		public ICollection<K> Keys
		{
			get { return this.Select(pair => pair.Key).ToList(); }
		}

		public ICollection<V> Values
		{
			get { return this.Select(pair => pair.Value).ToList(); }
		}

		/// <summary>
		/// The value of every enum member, the default value where none was set.
		/// </summary>
		public IEnumerable<V> AllValues
		{
			get { return values; }
		}

		public V this[K key]
		{
			get
			{
				V value;
				if (!TryGetValue(key, out value))
					throw new KeyNotFoundException(key.ToString());
				return value;
			}
			set
			{
				// Indexing slotOfKey throws KeyNotFoundException for a value that no member has,
				// such as (K)99. count rises only when the slot was empty, so overwriting a key
				// leaves it unchanged.
				int slot = slotOfKey[key];
				if (!present[slot])
				{
					present[slot] = true;
					count++;
				}
				values[slot] = value;
			}
		}

		public void Add(K key, V value)
		{
			if (ContainsKey(key))
				throw new ArgumentException("An item with the same key has already been added.");
			this[key] = value;
		}

		public void Add(KeyValuePair<K, V> item)
		{
			Add(item.Key, item.Value);
		}

		public bool ContainsKey(K key)
		{
			int slot;
			return slotOfKey.TryGetValue(key, out slot) && present[slot];
		}

		public bool Remove(K key)
		{
			int slot;
			if (!slotOfKey.TryGetValue(key, out slot) || !present[slot])
				return false;

			present[slot] = false;
			// Resetting the value makes AllValues show the default again for a removed key.
			values[slot] = default(V);
			count--;
			return true;
		}

		public bool TryGetValue(K key, out V value)
		{
			int slot;
			if (slotOfKey.TryGetValue(key, out slot) && present[slot])
			{
				value = values[slot];
				return true;
			}
			value = default(V);
			return false;
		}

		public void Clear()
		{
			Array.Clear(values, 0, values.Length);
			Array.Clear(present, 0, present.Length);
			count = 0;
		}

		public IEnumerator<KeyValuePair<K, V>> GetEnumerator()
		{
			foreach (KeyValuePair<K, int> slot in slotOfKey)
			{
				if (present[slot.Value])
					yield return new KeyValuePair<K, V>(slot.Key, values[slot.Value]);
			}
		}

		IEnumerator IEnumerable.GetEnumerator()
		{
			return GetEnumerator();
		}

		bool ICollection<KeyValuePair<K, V>>.Contains(KeyValuePair<K, V> item)
		{
			V value;
			return TryGetValue(item.Key, out value) && EqualityComparer<V>.Default.Equals(value, item.Value);
		}

		void ICollection<KeyValuePair<K, V>>.CopyTo(KeyValuePair<K, V>[] array, int arrayIndex)
		{
			foreach (KeyValuePair<K, V> pair in this)
				array[arrayIndex++] = pair;
		}

		bool ICollection<KeyValuePair<K, V>>.Remove(KeyValuePair<K, V> item)
		{
			// Contains checks both the key and the value first, so a pair whose value differs
			// removes nothing.
			return ((ICollection<KeyValuePair<K, V>>)this).Contains(item) && Remove(item.Key);
		}
	}
}
