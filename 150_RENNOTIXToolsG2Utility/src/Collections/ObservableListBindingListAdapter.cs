using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.ComponentModel;

namespace RENNOTIX.Tools.G2Utility.Collections
{
	/// <summary>
	/// 拡張BindingListをObservableなリストとして提供します。
	/// </summary>
	/// <typeparam name="T">コレクションする型</typeparam>
	/// <typeparam name="U">拡張BindingList</typeparam>
	public class ObservableListBindingListAdapter<T, U> : NotifyCollectionChangedBindingListAdapter, IObservableList<T>
		where U : IBindingList, IList<T>
	{
		/// <summary>
		/// コンストラクタ
		/// </summary>
		/// <param name="innerList">拡張BindingList</param>
		public ObservableListBindingListAdapter(U innerList)
			: base(innerList)
		{
		}

		/// <summary>
		/// コンストラクタ用に渡された拡張BindingListを返します。
		/// </summary>
		public U InnerList
		{
			get
			{
				// The cast holds because the constructor only accepts a U and passes it to the
				// base class as the inner list.
				return (U)base.InnerList;
			}
		}

		/// <summary>
		/// 要素を置き換えます。
		/// </summary>
		/// <param name="collection">新しい要素のコレクション</param>
		public void Replace(IEnumerable<T> collection)
		{
			// Notifications are held back while the list is cleared and refilled, so listeners see
			// one Reset instead of a clear plus one Add per item.
			using (Mute())
			{
				((ICollection<T>)InnerList).Clear();
				// Items are added to the inner list one by one, so a failure partway through
				// leaves the list cleared and partly refilled.
				CollectionUtil.AddRange((ICollection<T>)InnerList, collection);
			}

			// Raised only after the mute scope has been disposed; raising it inside the scope
			// would leave listeners with no notification at all.
			RaiseCollectionChangedEvent(new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Reset));
		}

		/// <summary>
		/// 要素をコレクションに追加する。
		/// </summary>
		/// <param name="collection">新しい要素のコレクション。</param>
		public void AddRange(IEnumerable<T> collection)
		{
			// This call is not muted, so each added item is reported through the inner list's own
			// change path rather than as one range event.
			CollectionUtil.AddRange((ICollection<T>)InnerList, collection);
		}

		/// <summary>
		/// 指定したインデックスの要素を取得または設定します。
		/// </summary>
		/// <param name="index">取得または設定する要素の、0から始まるインデックス。</param>
		/// <returns>指定したインデックスの要素</returns>
		public T this[int index]
		{
			get
			{
				return ((IList<T>)InnerList)[index];
			}
			set
			{
				((IList<T>)InnerList)[index] = value;
			}
		}

		/// <summary>
		/// 指定した項目のインデックスを返します。
		/// </summary>
		/// <param name="item">オブジェクト</param>
		/// <returns>指定した項目のインデックス。</returns>
		public int IndexOf(T item)
		{
			return ((IList<T>)InnerList).IndexOf(item);
		}

		/// <summary>
		/// 指定されたインデックスの位置で、項目をリストに挿入します。
		/// </summary>
		/// <param name="index">新しい項目の挿入先インデックス</param>
		/// <param name="item">リストに挿入するオブジェクト</param>
		public void Insert(int index, T item)
		{
			((IList<T>)InnerList).Insert(index, item);
		}

		/// <summary>
		/// 指定したオブジェクトを IList に追加する。
		/// </summary>
		/// <param name="item">追加する項目</param>
		public void Add(T item)
		{
			((ICollection<T>)InnerList).Add(item);
		}

		/// <summary>
		/// 要素が IList に含まれているかどうかを判断します。
		/// </summary>
		/// <param name="item">IList 内で位置を特定する項目</param>
		/// <returns>true が含まれる</returns>
		public bool Contains(T item)
		{
			return ((ICollection<T>)InnerList).Contains(item);
		}

		/// <summary>
		/// リストの要素を配列に、指定した配列インデックスから始まるようにコピーします。
		/// </summary>
		/// <param name="array">要素のコピー先となる1次元配列</param>
		/// <param name="arrayIndex">配列内でコピーが開始されるインデックス</param>
		public void CopyTo(T[] array, int arrayIndex)
		{
			((ICollection<T>)InnerList).CopyTo(array, arrayIndex);
		}

		/// <summary>
		/// 指定したオブジェクトが IList の最初に見つかった位置を削除します。
		/// </summary>
		/// <param name="item">オブジェクト</param>
		/// <returns>成功するとtrue</returns>
		public bool Remove(T item)
		{
			return ((ICollection<T>)InnerList).Remove(item);
		}

		/// <summary>
		/// このリストでコレクションを操作する列挙子を返します。
		/// </summary>
		/// <returns>逐次列挙子</returns>
		public IEnumerator<T> GetEnumerator()
		{
			// Enumeration goes straight to the inner list, so modifying the list while enumerating
			// behaves as the inner list allows.
			return InnerList.GetEnumerator();
		}
	}
}
