/*
 * Caches one asynchronous result per key, creating it on first lookup through the settable
 * ValueFactory delegate and handing the same Task to every later caller of that key. Each entry is
 * wrapped in Lazy, so when threads race on a new key only the Lazy that GetOrAdd stores is
 * evaluated. The factory therefore runs once for that key, and ValueFactory has to be set before
 * the first lookup of a new key.
 */
using System;
using System.Collections.Concurrent;
using System.Threading.Tasks;
using System.Linq;

namespace RENNOTIX.Tools.G2Utility
{
    public class AsyncCache<TKey, TValue>
    {
        private readonly System.Collections.Concurrent.ConcurrentDictionary<TKey, System.Lazy<System.Threading.Tasks.Task<TValue>>> dictionary = new System.Collections.Concurrent.ConcurrentDictionary<TKey, System.Lazy<System.Threading.Tasks.Task<TValue>>>();
        public System.Func<TKey, System.Threading.Tasks.Task<TValue>> ValueFactory { get; set; }

        public System.Threading.Tasks.Task<TValue> this[TKey key]
        {
            get
            {
                // A faulted or cancelled task stays stored like any other and is returned again
                // for that key.
                return dictionary.GetOrAdd(key, new System.Func<TKey, System.Lazy<System.Threading.Tasks.Task<TValue>>>((keyToAdd) =>
                {
                    return new System.Lazy<System.Threading.Tasks.Task<TValue>>(new System.Func<System.Threading.Tasks.Task<TValue>>(() =>
                    {
                        return ValueFactory(keyToAdd);
                    }));
                })).Value;
            }
        }

        public bool ContainsKey(TKey key)
        {
            return dictionary.ContainsKey(key);
        }

        public System.Collections.Generic.IEnumerator<System.Collections.Generic.KeyValuePair<TKey, System.Threading.Tasks.Task<TValue>>> GetEnumerator()
        {
            // Reading kvp.Value.Value starts the factory for any entry whose Lazy has not been
            // evaluated yet.
            return dictionary.Select(new System.Func<System.Collections.Generic.KeyValuePair<TKey, System.Lazy<System.Threading.Tasks.Task<TValue>>>, System.Collections.Generic.KeyValuePair<TKey, System.Threading.Tasks.Task<TValue>>>((kvp) =>
            {
                return new System.Collections.Generic.KeyValuePair<TKey, System.Threading.Tasks.Task<TValue>>(kvp.Key, kvp.Value.Value);
            })).GetEnumerator();
        }
    }
}
