/*
 * Keeps a many-to-many relation between keys and values with lookup both ways: keyToValueMap holds
 * each key's value list as given to AddRange, and valueToKeyMap lists the keys that refer to each
 * value.
 */
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using RENNOTIX.Tools.Base;

namespace RENNOTIX.Tools.G2Utility.Collections
{
    public sealed class BiDiMultiMap<K, V>
    {
        public List<K> GetKeys(V value)
        {
            return valueToKeyMap.GetValueOrNew(value);
        }

        public void Clear()
        {
            keyToValueMap.Clear();
            valueToKeyMap.Clear();
        }

        public List<V> this[K key]
        {
            get { return keyToValueMap[key]; }
        }
        
        public bool ContainsValue(V value)
        {
            return valueToKeyMap.ContainsKey(value);
        }

        /// <summary>
        /// Updates only the value-to-key side; the key's forward list is not touched.
        /// </summary>
        public void Add(K key, V value)
        {
            valueToKeyMap.GetValueOrAddNew(value).Add(key);
        }

        /// <summary>
        /// Stores the caller's list itself for the key; Dictionary.Add throws if the key is already
        /// present.
        /// </summary>
        public void AddRange(K key, List<V> values)
        {
            keyToValueMap.Add(key, values);
            foreach (V val in values)
            {
                Add(key, val);
            }
        }

        /// <summary>
        /// Throws KeyNotFoundException for an unknown key. E.g. after AddRange(a,[1,2]) and
        /// AddRange(b,[2]), removing a drops value 1 entirely and leaves 2 mapped to [b].
        /// </summary>
        public void Remove(K key)
        {
            foreach (V val in keyToValueMap[key])
            {
                List<K> list = valueToKeyMap[val];
                list.Remove(key);
                if (list.Count == 0)
                    valueToKeyMap.Remove(val);
            }

            keyToValueMap.Remove(key);
        }

        private readonly Dictionary<K, List<V>> keyToValueMap = new Dictionary<K, List<V>>();
        private readonly Dictionary<V, List<K>> valueToKeyMap = new Dictionary<V, List<K>>();
    }
}
