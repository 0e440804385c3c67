/*
 * Wraps a private Dictionary and forwards every read straight to it. Each member that changes the
 * contents changes the inner dictionary first and only then raises CollectionChanged through
 * Raise, so handlers already see the new state. Add and Remove events carry the value alone, never
 * the key, and a set through the indexer on a new key becomes an Add. AddRange adds every pair
 * before raising a single Add event that carries the list of added values.
 */
using System.Collections;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Linq;

namespace RENNOTIX.Tools.G2Utility.Collections
{
	/// <summary>
	/// A dictionary that reports its changes. The items of the change events are the values.
	/// </summary>
	public class ObservableDictionary<TKey, TValue> : IDictionary<TKey, TValue>, INotifyCollectionChanged
	{
		private readonly Dictionary<TKey, TValue> dictionary = new Dictionary<TKey, TValue>();

		public event NotifyCollectionChangedEventHandler CollectionChanged;

		public TValue this[TKey key]
		{
			get { return dictionary[key]; }
			set
			{
				TValue oldValue;
				// An existing key is overwritten and raises Replace with the new and the old
				// value. The casts to object pick the single-item constructor overload. A key not
				// yet present goes through Add, so the indexer never throws on a new key.
				if (dictionary.TryGetValue(key, out oldValue))
				{
					dictionary[key] = value;
					Raise(new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Replace, (object)value, (object)oldValue));
				}
				else
				{
					Add(key, value);
				}
			}
		}

		public ICollection<TKey> Keys => dictionary.Keys;
		public ICollection<TValue> Values => dictionary.Values;
		public int Count => dictionary.Count;
		public bool IsReadOnly => false;

		public void Add(TKey key, TValue value)
		{
			dictionary.Add(key, value);
			Raise(new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Add, (object)value));
		}

		public void Add(KeyValuePair<TKey, TValue> item)
		{
			Add(item.Key, item.Value);
		}

		public void AddRange(IEnumerable<KeyValuePair<TKey, TValue>> items)
		{
			var added = new List<TValue>();
			foreach (var item in items)
			{
				// A duplicate key, either already stored or repeated within items, throws from
				// Dictionary.Add, just as in the single Add.
				dictionary.Add(item.Key, item.Value);
				added.Add(item.Value);
			}
			// An empty sequence raises no event. Otherwise one Add event lists every added value;
			// three pairs, for example, give one event with three items.
			if (added.Any())
				Raise(new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Add, added));
		}

		public bool Remove(TKey key)
		{
			TValue value;
			// A missing key returns false and raises nothing. The value is read before the removal
			// because the Remove event carries it.
			if (!dictionary.TryGetValue(key, out value))
				return false;
			dictionary.Remove(key);
			Raise(new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Remove, (object)value));
			return true;
		}

		public bool Remove(KeyValuePair<TKey, TValue> item)
		{
			// Removes the entry only when both key and value match. A matching key with a
			// different value leaves the entry in place and returns false.
			return Contains(item) && Remove(item.Key);
		}

		public void Clear()
		{
			dictionary.Clear();
			// Reset is raised even when the dictionary was already empty.
			Raise(new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Reset));
		}

		public bool Contains(KeyValuePair<TKey, TValue> item)
		{
			return ((ICollection<KeyValuePair<TKey, TValue>>)dictionary).Contains(item);
		}

		public bool ContainsKey(TKey key)
		{
			return dictionary.ContainsKey(key);
		}

		public bool TryGetValue(TKey key, out TValue value)
		{
			return dictionary.TryGetValue(key, out value);
		}

		public void CopyTo(KeyValuePair<TKey, TValue>[] array, int arrayIndex)
		{
			((ICollection<KeyValuePair<TKey, TValue>>)dictionary).CopyTo(array, arrayIndex);
		}

		public IEnumerator<KeyValuePair<TKey, TValue>> GetEnumerator()
		{
			return dictionary.GetEnumerator();
		}

		IEnumerator IEnumerable.GetEnumerator()
		{
			return GetEnumerator();
		}

		private void Raise(NotifyCollectionChangedEventArgs args)
		{
			CollectionChanged?.Invoke(this, args);
		}
	}
}
