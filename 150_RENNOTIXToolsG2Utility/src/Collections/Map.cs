using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace RENNOTIX.Tools.G2Utility.Collections
{
	/// <summary>
	/// A dictionary kept sorted by key, on a red-black tree. Enumerates in ascending key order.
	/// </summary>
	public class Map<K, V> : IDictionary<K, V> where K : IComparable<K>
	{
		private readonly RedBlackTree<Node> tree = new RedBlackTree<Node>();

		public int Count
		{
			get { return tree.Count; }
		}

		public bool IsReadOnly
		{
			get { return false; }
		}

		/// <summary>
		/// The keys in ascending order.
		/// </summary>
		public ICollection<K> Keys
		{
			get { return this.Select(pair => pair.Key).ToList(); }
		}

		public ICollection<V> Values
		{
			get { return this.Select(pair => pair.Value).ToList(); }
		}

		public V this[K key]
		{
			get
			{
				V value;
				if (!TryGetValue(key, out value))
					throw new KeyNotFoundException();
				return value;
			}
			set
			{
				BinaryTreeIterator<Node> where = tree.Find(new Node(key, default(V)));
				if (where == tree.End())
					tree.Insert(new Node(key, value));
				else
					where.Current.Value = value;
			}
		}

		public void Add(K key, V value)
		{
			if (ContainsKey(key))
				throw new ArgumentException("An item with the same key has already been added.");
			tree.Insert(new Node(key, value));
		}

		public void Add(KeyValuePair<K, V> item)
		{
			Add(item.Key, item.Value);
		}

		public bool Remove(K key)
		{
			BinaryTreeIterator<Node> where = tree.Find(new Node(key, default(V)));
			if (where == tree.End())
				return false;
			tree.Erase(where);
			return true;
		}

		public bool ContainsKey(K key)
		{
			return tree.Find(new Node(key, default(V))) != tree.End();
		}

		public bool TryGetValue(K key, out V value)
		{
			BinaryTreeIterator<Node> where = tree.Find(new Node(key, default(V)));
			if (where == tree.End())
			{
				value = default(V);
				return false;
			}
			value = where.Current.Value;
			return true;
		}

		public void Clear()
		{
			tree.Clear();
		}

		/// <summary>
		/// Exchanges the contents of the two maps.
		/// </summary>
		public void Swap(Map<K, V> other)
		{
			tree.Swap(other.tree);
		}

		/// <summary>
		/// The entries with the given key.
		/// </summary>
		public NodeRange FindRange(K key)
		{
			BinaryTreeIterator<Node> begin, end;
			tree.FindRange(out begin, out end, new Node(key, default(V)));
			return new NodeRange(begin, end);
		}

		/// <summary>
		/// The entries with keys from first to last, both included.
		/// </summary>
		public NodeRange FindRange(K first, K last)
		{
			BinaryTreeIterator<Node> begin, end;
			tree.FindRange(out begin, out end, new Node(first, default(V)), new Node(last, default(V)));
			return new NodeRange(begin, end);
		}

		public void RemoveRange(NodeRange range)
		{
			BinaryTreeIterator<Node> where = new BinaryTreeIterator<Node>(range.begin);
			while (where != range.end)
			{
				where = tree.Erase(where);
			}
		}

		/// <summary>
		/// Gives the entry at the enumerator's position (an enumerator of a NodeRange of this
		/// map) a new key. The new key must keep the entry's place in the key order.
		/// </summary>
		public void SetKey(IEnumerator<KeyValuePair<K, V>> enumerator, K newKey)
		{
			((NodeRange.Enumerator)enumerator).Node.Key = newKey;
		}

		public IEnumerator<KeyValuePair<K, V>> GetEnumerator()
		{
			return new NodeRange(tree.Begin(), tree.End()).GetEnumerator();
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
			return ((ICollection<KeyValuePair<K, V>>)this).Contains(item) && Remove(item.Key);
		}

		/// <summary>
		/// A span of entries, from begin up to (not including) end.
		/// </summary>
		public sealed class NodeRange : IEnumerable<KeyValuePair<K, V>>
		{
			internal readonly BinaryTreeIterator<Node> begin;
			internal readonly BinaryTreeIterator<Node> end;

			internal NodeRange(BinaryTreeIterator<Node> begin, BinaryTreeIterator<Node> end)
			{
				this.begin = new BinaryTreeIterator<Node>(begin);
				this.end = new BinaryTreeIterator<Node>(end);
			}

			public IEnumerator<KeyValuePair<K, V>> GetEnumerator()
			{
				return new Enumerator(this);
			}

			IEnumerator IEnumerable.GetEnumerator()
			{
				return GetEnumerator();
			}

			internal sealed class Enumerator : IEnumerator<KeyValuePair<K, V>>
			{
				private readonly NodeRange range;
				private BinaryTreeIterator<Node> current;

				public Enumerator(NodeRange range)
				{
					this.range = range;
				}

				internal Node Node
				{
					get { return current.Current; }
				}

				public KeyValuePair<K, V> Current
				{
					get { return new KeyValuePair<K, V>(Node.Key, Node.Value); }
				}

				object IEnumerator.Current
				{
					get { return Current; }
				}

				public bool MoveNext()
				{
					if ((object)current == null)
						current = new BinaryTreeIterator<Node>(range.begin);
					else if (current != range.end)
						current.Increment();
					return current != range.end;
				}

				public void Reset()
				{
					current = null;
				}

				public void Dispose()
				{
				}
			}
		}

		internal sealed class Node : IComparable<Node>
		{
			public K Key;
			public V Value;

			public Node(K key, V value)
			{
				Key = key;
				Value = value;
			}

			/// <summary>
			/// Orders by key; every node comes after null.
			/// </summary>
			public int CompareTo(Node other)
			{
				return other == null ? 1 : Key.CompareTo(other.Key);
			}
		}
	}
}
