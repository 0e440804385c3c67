/*
 * Keeps filteredList as the elements of a source sequence that pass an optional predicate, in
 * source order. Setting SourceList or Filter rebuilds it in full. After that, if the source raises
 * CollectionChanged, adds and removes are applied incrementally. sourceCount tracks the source
 * length so that an add at the end can be told apart from one in the middle.
 */
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Linq;
using RENNOTIX.Tools.Base;
using RENNOTIX.Tools.G2Utility;

namespace RENNOTIX.Tools.TraceViewer
{
	internal sealed class SimpleListFilter<T>
	{
		private readonly ObservableList<T> filteredList = new ObservableList<T>();

		public Predicate<T> Filter
		{
			get
			{
				return filter;
			}
			set
			{
				filter = value;
				Reset();
			}
		}

		public IEnumerable<T> FilteredList
		{
			get
			{
				return filteredList;
			}
		}

		public IEnumerable<T> SourceList
		{
			get
			{
				return sourceList;
			}
			set
			{
				// Unsubscribe from the old source before switching, so its later changes no longer
				// reach this filter.
				if (sourceList != null && sourceList is INotifyCollectionChanged)
				{
					((INotifyCollectionChanged)sourceList).CollectionChanged -= sourceList_CollectionChanged;
				}
				sourceList = value;
				// Must be set before subscribing, since Add handling compares NewStartingIndex
				// against it.
				sourceCount = sourceList != null ? sourceList.GetCountFast() : 0;
				Reset();
				if (sourceList != null && sourceList is INotifyCollectionChanged)
				{
					((INotifyCollectionChanged)sourceList).CollectionChanged += sourceList_CollectionChanged;
				}
			}
		}

		private void sourceList_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
		{
			switch (e.Action)
			{
			case NotifyCollectionChangedAction.Add:
				{
					List<T> list = e.NewItems.Cast<T>().Where(PassesFilter).ToList();
					if (list.Count > 0)
					{
						// Example: with a source of 5 items, 2 are added at index 5, which equals
						// sourceCount, so the passing ones are appended and sourceCount becomes 7.
						if (e.NewStartingIndex == 0)
						{
							filteredList.InsertRange(0, list);
						}
						else if (e.NewStartingIndex == sourceCount)
						{
							filteredList.AddRange(list);
						}
						else
						{
							G2Debug.Fail("Only suppors adding elements at the start or the end of the list.");
						}
					}
					sourceCount += e.NewItems.Count;
					break;
				}
			case NotifyCollectionChangedAction.Remove:
				{
					// Removal matches by value, not by index: every filtered element equal to a
					// removed item is dropped.
					Set<T> set = new Set<T>(e.OldItems.Cast<T>());
					filteredList.RemoveWhere(set.Contains);
					sourceCount -= e.OldItems.Count;
					break;
				}
			case NotifyCollectionChangedAction.Reset:
				sourceCount = sourceList.GetCountFast();
				Reset();
				break;
			default:
				G2Debug.Fail(string.Format("Unsupported action {0}", e.Action));
				break;
			}
		}

		private bool PassesFilter(T element)
		{
			if (filter == null)
			{
				return true;
			}
			return filter(element);
		}

		private void Reset()
		{
			if (sourceList != null)
			{
				filteredList.Replace(sourceList.Where(PassesFilter));
			}
			else
			{
				filteredList.Clear();
			}
		}

		private int sourceCount;

		private IEnumerable<T> sourceList;

		private Predicate<T> filter;
	}
}
