using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Linq;

namespace RENNOTIX.Tools.G2Utility.Collections
{
	/// <summary>
	/// 変更通知を行うSetを提供します。
	/// </summary>
	public sealed class ObservableSet<T> : ICollection<T>, INotifyCollectionChanged
	{
		#region private

		private readonly HashSet<T> items;

		#endregion

		#region public

		/// <summary>
		/// コンストラクタ。
		/// HashSetを初期化します。
		/// </summary>
		public ObservableSet()
		{
			this.items = new HashSet<T>();
		}

		/// <summary>
		/// コンストラクタ。
		/// HashSetを初期化し、指定したコレクションから要素をコピーします。
		/// </summary>
		/// <param name="collection">コピーするコレクション</param>
		public ObservableSet(IEnumerable<T> collection)
		{
			this.items = new HashSet<T>(collection);
		}

		/// <summary>
		/// コンストラクタ。
		/// HashSetを初期化し、指定したコレクションから要素をコピーし、指定した等値比較機能をセットの型に対して使用します。
		/// </summary>
		/// <param name="collection">コピーするコレクション</param>
		/// <param name="comparer">等値比較機能</param>
		public ObservableSet(IEnumerable<T> collection, IEqualityComparer<T> comparer)
		{
			this.items = new HashSet<T>(collection, comparer);
		}

		/// <summary>
		/// コンストラクタ。
		/// HashSetを初期化し、指定した等値比較機能をセットの型に対して使用します。
		/// </summary>
		/// <param name="comparer">等値比較機能</param>
		public ObservableSet(IEqualityComparer<T> comparer)
		{
			this.items = new HashSet<T>(comparer);
		}

		/// <summary>
		/// ObservableSetへ新しい要素を追加します。（複数）
		/// </summary>
		/// <param name="newItems">新しく追加する要素</param>
		public void AddRange(IEnumerable<T> newItems)
		{
			// The sequence is materialised once so it is enumerated a single time and can be
			// passed to the event as an IList.
			AddRange(newItems.ToList());
		}

		/// <summary>
		/// ObservableSetへ新しい要素を追加します。（複数）
		/// </summary>
		/// <param name="newItems">新しく追加する要素</param>
		public void AddRange(IList<T> newItems)
		{
			// An empty range returns early so that no Add event is raised with an empty item list.
			if (newItems.Count == 0)
			{
				return;
			}
			CollectionUtil.AddRange(this.items, newItems);
			// The event reports every item passed in, including any the set already held, so
			// listeners may be told of items that were not newly added.
			RaiseCollectionChanged(new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Add, (System.Collections.IList)newItems));
		}

		/// <summary>
		/// ObservableSetから要素を削除します。（複数）
		/// </summary>
		/// <param name="oldItems">元コレクションから削除する要素</param>
		public void RemoveRange(IEnumerable<T> oldItems)
		{
			RemoveRange(oldItems.ToList());
		}

		/// <summary>
		/// ObservableSetから要素を削除します。（複数）
		/// </summary>
		/// <param name="oldItems">元コレクションから削除する要素</param>
		public void RemoveRange(IList<T> oldItems)
		{
			if (oldItems.Count == 0)
			{
				return;
			}
			CollectionUtil.RemoveRange(this.items, oldItems);
			// The event reports every item passed in, including any the set did not hold.
			RaiseCollectionChanged(new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Remove, (System.Collections.IList)oldItems));
		}

		/// <summary>
		/// ObservableSetの要素を置き換えます。
		/// </summary>
		public void Replace(IEnumerable<T> newItems)
		{
			// A null argument is ignored instead of clearing the set.
			if (newItems == null)
			{
				return;
			}
			// The old contents are copied before Clear so they can be reported as the replaced
			// items.
			var old = this.items.ToList();
			var added = newItems.ToList();
			this.items.Clear();
			CollectionUtil.AddRange(this.items, added);
			// Listeners receive the argument, materialised once as a list, as the new items.
			RaiseCollectionChanged(new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Replace, (System.Collections.IList)added, (System.Collections.IList)old));
		}

		/// <summary>
		/// ObservableSetから指定条件で要素を削除します。
		/// </summary>
		/// <param name="match">要素の条件</param>
		public void RemoveWhere(Func<T, bool> match)
		{
			// The matches are collected into a list before removal so the HashSet is not modified
			// while it is being enumerated.
			var toRemove = this.items.Where(match).ToList();
			CollectionUtil.RemoveRange(this.items, toRemove);
			// The event is raised even when nothing matched, with an empty item list.
			RaiseCollectionChanged(new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Remove, (System.Collections.IList)toRemove));
		}

		/// <summary>
		/// ICollection&lt;T&gt; に項目を追加します。
		/// </summary>
		public void Add(T item)
		{
			if (!this.items.Add(item))
			{
				return;
			}
			// The Add event is raised only when the set actually changed.
			RaiseCollectionChanged(new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Add, item));
		}

		/// <summary>
		/// ICollection&lt;T&gt; からすべての項目を削除します。 
		/// </summary>
		public void Clear()
		{
			// Clear is reported as a Remove of every item, not as Reset; an empty set raises no
			// event.
			RemoveRange(items.ToList());
		}

		/// <summary>
		/// ICollection&lt;T&gt; に特定の値が入っているかどうかを確認します。
		/// </summary>
		public bool Contains(T item)
		{
			return this.items.Contains(item);
		}

		/// <summary>
		/// ICollection&lt;T&gt; の要素を System.Array にコピーします。このとき、System.Array の特定の System.Array.Index から要素のコピーが開始します。
		/// </summary>
		public void CopyTo(T[] array, int arrayIndex)
		{
			this.items.CopyTo(array, arrayIndex);
		}

		/// <summary>
		/// ICollection&lt;T&gt; の要素数を取得します。
		/// </summary>
		public int Count
		{
			get { return this.items.Count; }
		}

		/// <summary>
		/// ICollection&lt;T&gt; が読み取り専用であるかどうかを示す値を取得します。 
		/// </summary>
		public bool IsReadOnly
		{
			get { return false; }
		}

		/// <summary>
		/// ICollection&lt;T&gt; から項目を削除します。
		/// </summary>
		public bool Remove(T item)
		{
			var ret = this.items.Remove(item);
			if (ret)
			{
				// Only a removal that actually happened is reported.
				RaiseCollectionChanged(new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Remove, item));
			}
			return ret;
		}

		/// <summary>
		/// コレクションの列挙子を展開します。
		/// </summary>
		/// <returns>逐次列挙子</returns>
		public IEnumerator<T> GetEnumerator()
		{
			return this.items.GetEnumerator();
		}

		/// <summary>
		/// コレクションの列挙子を展開します。
		/// </summary>
		/// <returns>逐次列挙子</returns>
		System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
		{
			return this.items.GetEnumerator();
		}

		/// <summary>
		/// コレクションが変更されたときに発生します。
		/// </summary>
		public event NotifyCollectionChangedEventHandler CollectionChanged;

		private void RaiseCollectionChanged(NotifyCollectionChangedEventArgs args)
		{
			if (this.CollectionChanged != null)
			{
				this.CollectionChanged(this, args);
			}
		}

		#endregion
	}
}
