using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace RENNOTIX.ToolsBase.Controls
{
	/// <summary>
	/// A set that may be changed from several threads; enumerating it walks a snapshot, so the
	/// set may be changed while it is being enumerated.
	/// </summary>
	public class ConcurrentSet<T> : IEnumerable<T>
	{
		private readonly HashSet<T> items = new HashSet<T>();

		public bool Add(T item)
		{
			lock (items)
				return items.Add(item);
		}

		public void AddRange(IEnumerable<T> range)
		{
			lock (items)
				foreach (T item in range)
					items.Add(item);
		}

		public bool Remove(T item)
		{
			lock (items)
				return items.Remove(item);
		}

		public bool Contains(T item)
		{
			lock (items)
				return items.Contains(item);
		}

		public void Clear()
		{
			lock (items)
				items.Clear();
		}

		public int Count
		{
			get { lock (items) return items.Count; }
		}

		public IEnumerator<T> GetEnumerator()
		{
			List<T> snapshot;
			lock (items)
				snapshot = items.ToList();
			return snapshot.GetEnumerator();
		}

		IEnumerator IEnumerable.GetEnumerator()
		{
			return GetEnumerator();
		}
	}
}
