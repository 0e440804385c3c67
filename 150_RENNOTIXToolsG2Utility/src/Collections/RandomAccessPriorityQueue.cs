/*
 * Keeps each value at a single priority, indexed both ways: a dictionary gives a value's current
 * priority, and a Map groups values into per-priority buckets. Enqueue, EnqueueOrAdjust and Remove
 * look up the dictionary first, then call the private Add and Remove, which keep both maps and the
 * count in step.
 */
using RENNOTIX.Tools.Base;
using System.Collections.Generic;
using System.Linq;

namespace RENNOTIX.Tools.G2Utility.Collections
{
	public sealed class RandomAccessPriorityQueue<V, C> : IEnumerable<KeyValuePair<long, V>>
		where C : ICollection<V>, new()
	{
		private readonly Dictionary<V, long> priorityMap;
		private readonly Map<long, C> priorityGroupMap;
		private int count;

		public RandomAccessPriorityQueue()
		{
			this.priorityMap = new Dictionary<V, long>();
			this.priorityGroupMap = new Map<long, C>();
		}

		public IEnumerator<KeyValuePair<long, V>> GetEnumerator()
		{
			foreach (var bucket in priorityGroupMap)
			{
				foreach (var value in bucket.Value)
				{
					yield return new KeyValuePair<long, V>(bucket.Key, value);
				}
			}
		}

		System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
		{
			return GetEnumerator();
		}

		public int Count
		{
			get
			{
				return this.count;
			}
		}

		/// <summary>
		/// Push to queue.
		/// </summary>
		public bool Enqueue(long priority, V value)
		{
			long tmpPriorityDelta;
			bool ret = priorityMap.TryGetValue(value, out tmpPriorityDelta);
			if (ret)
			{
				if (priority == tmpPriorityDelta)
					return false;
				else
					// Remove
					Remove(tmpPriorityDelta, value);
			}

			// This line is reached for a new value or for one being moved. It returns true only
			// for a new value, so moving a value from priority 2 to 5 returns false.
			Add(priority, value);
			return !ret;
		}

		/// <summary>
		/// Push to queue or adjust priority;
		/// </summary>
		public bool EnqueueOrAdjust(long priorityDelta, V value)
		{
			long tmpPriorityDelta;
			bool ret = priorityMap.TryGetValue(value, out tmpPriorityDelta);
			if (ret)
			{
				if (priorityDelta == 0L)
					return false;
				else
					// Remove
					Remove(tmpPriorityDelta, value);
			}

			// When the value is absent, TryGetValue leaves tmpPriorityDelta at 0, so the delta
			// becomes the priority. A value at 5 adjusted by 3 is removed and re-added at 8.
			Add(tmpPriorityDelta + priorityDelta, value);
			return !ret;
		}

		public bool Remove(V value)
		{
			long tmpPriorityDelta;
			if (priorityMap.TryGetValue(value, out tmpPriorityDelta))
			{
				// Remove
				Remove(tmpPriorityDelta, value);
				return true;
			}
			return false;
		}

		public V Peek(out long priority)
		{
			// Returns the first value of the first bucket that Map enumerates. This relies on the
			// private Remove dropping emptied buckets.
			var peeked = priorityGroupMap.First();
			var value = peeked.Value.First();
			priority = peeked.Key;
			return value;
		}

		private void Add(long priority, V value)
		{
			// Dictionary.Add throws on a duplicate key, so callers must remove an existing value
			// before re-adding it.
			this.priorityMap.Add(value, priority);
			this.priorityGroupMap.GetValueOrAddNew(priority).Add(value);
			count++;
		}

		private void Remove(long priority, V value)
		{
			this.priorityMap.Remove(value);
			var list = this.priorityGroupMap[priority];
			list.Remove(value);
			if (list.Count == 0)
				this.priorityGroupMap.Remove(priority);

			count--;
		}
	}
}
