using System;
using System.Collections;
using System.Collections.Specialized;
using System.ComponentModel;

namespace RENNOTIX.Tools.G2Utility.Collections
{
	/// <summary>
	/// Reports the ListChanged events of a binding list as CollectionChanged events. While muted
	/// (see Mute) nothing is reported.
	/// </summary>
	public class NotifyCollectionChangedBindingListAdapter : INotifyCollectionChanged, IEnumerable, IDisposable
	{
		private readonly IBindingList innerList;
		private int muteCount;

		public NotifyCollectionChangedBindingListAdapter(IBindingList innerList)
		{
			this.innerList = innerList;
			innerList.ListChanged += innerList_ListChanged;
		}

		public event NotifyCollectionChangedEventHandler CollectionChanged;

		public IBindingList InnerList
		{
			get { return innerList; }
		}

		public int Count
		{
			get { return innerList.Count; }
		}

		public bool IsReadOnly
		{
			get { return innerList.IsReadOnly; }
		}

		public void Clear()
		{
			innerList.Clear();
		}

		public void RemoveAt(int index)
		{
			innerList.RemoveAt(index);
		}

		/// <summary>
		/// Holds back the events until the returned object is disposed.
		/// </summary>
		public IDisposable Mute()
		{
			return DisposableUtil.CreateDisposable(() => muteCount++, () => muteCount--);
		}

		public void Dispose()
		{
			innerList.ListChanged -= innerList_ListChanged;
		}

		IEnumerator IEnumerable.GetEnumerator()
		{
			return innerList.GetEnumerator();
		}

		protected void RaiseCollectionChangedEvent(NotifyCollectionChangedEventArgs e)
		{
			if (muteCount > 0)
				return;

			NotifyCollectionChangedEventHandler handler = CollectionChanged;
			if (handler != null)
				handler(this, e);
		}

		private void innerList_ListChanged(object sender, ListChangedEventArgs e)
		{
			switch (e.ListChangedType)
			{
				case ListChangedType.ItemAdded:
					RaiseCollectionChangedEvent(new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Add, innerList[e.NewIndex], e.NewIndex));
					break;
				case ListChangedType.ItemMoved:
					RaiseCollectionChangedEvent(new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Move, innerList[e.NewIndex], e.NewIndex, e.OldIndex));
					break;
				default:
					// A removed item is no longer in the list and a changed one keeps no old value,
					// so the other kinds are reported as a Reset.
					RaiseCollectionChangedEvent(new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Reset));
					break;
			}
		}
	}
}
