/*
 * Makes the protected CollectionChanged event of ReadOnlyObservableCollection public, so handlers
 * can subscribe without casting to INotifyCollectionChanged.
 */
using System.Collections.ObjectModel;
using System.Collections.Specialized;

namespace RENNOTIX.Tools.G2Utility.Collections
{
	/// <summary>
	/// ObservableCollectionクラスを機能強化したクラス
	/// </summary>
	/// <typeparam name="T">コレクションの型</typeparam>
	public class ReadOnlyObservableCollectionEx<T> : ReadOnlyObservableCollection<T>
	{
		#region CollectionChangedイベントハンドラを強制公開
		/// <summary>
		/// コレクションが変更される場合に発生します。
		/// </summary>
		public new event NotifyCollectionChangedEventHandler CollectionChanged
		{
			add
			{
				// Forwarding to base keeps a single handler list, which the base class raises when
				// the wrapped collection changes.
				base.CollectionChanged += value;
			}
			remove
			{
				base.CollectionChanged -= value;
			}
		}
		#endregion

		/// <summary>
		/// コンストラクタ
		/// </summary>
		/// <param name="list">コレクション</param>
		public ReadOnlyObservableCollectionEx(ObservableCollection<T> list) : base(list)
		{
		}
	}
}
