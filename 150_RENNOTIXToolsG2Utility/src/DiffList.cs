using System.Collections.Generic;
using System.Linq;

namespace RENNOTIX.Tools.G2Utility
{
	/// <summary>
	/// A record of added and removed items. Adding an item that is recorded as removed cancels
	/// the removal, and removing an item recorded as added cancels the addition, so the record
	/// always holds the net change.
	/// </summary>
	public class DiffList<T>
	{
		private readonly HashSet<T> added = new HashSet<T>();
		private readonly HashSet<T> removed = new HashSet<T>();

		public DiffList()
		{
		}

		/// <summary>
		/// The difference from oldItems to newItems: items only in newItems are added, items only
		/// in oldItems are removed.
		/// </summary>
		public DiffList(IEnumerable<T> newItems, IEnumerable<T> oldItems)
		{
			HashSet<T> newSet = new HashSet<T>(newItems);
			HashSet<T> oldSet = new HashSet<T>(oldItems);
			foreach (T item in newSet)
			{
				if (!oldSet.Contains(item))
					added.Add(item);
			}
			foreach (T item in oldSet)
			{
				if (!newSet.Contains(item))
					removed.Add(item);
			}
		}

		public ICollection<T> Added
		{
			get { return added; }
		}

		public ICollection<T> Removed
		{
			get { return removed; }
		}

		/// <summary>
		/// Added and removed items together.
		/// </summary>
		public IEnumerable<T> Changed
		{
			get { return added.Concat(removed); }
		}

		public bool IsEmpty
		{
			get { return added.Count == 0 && removed.Count == 0; }
		}

		public int Count
		{
			get { return added.Count + removed.Count; }
		}

		public void Add(T item)
		{
			if (!removed.Remove(item))
				added.Add(item);
		}

		public void Remove(T item)
		{
			if (!added.Remove(item))
				removed.Add(item);
		}

		public void AddRange(IEnumerable<T> items)
		{
			foreach (T item in items)
				Add(item);
		}

		public void RemoveRange(IEnumerable<T> items)
		{
			foreach (T item in items)
				Remove(item);
		}

		/// <summary>
		/// Applies another diff on top of this one.
		/// </summary>
		public void Update(DiffList<T> other)
		{
			RemoveRange(other.removed.ToList());
			AddRange(other.added.ToList());
		}

		public void Clear()
		{
			added.Clear();
			removed.Clear();
		}
	}
}
