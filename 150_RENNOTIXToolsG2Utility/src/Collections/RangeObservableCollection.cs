/*
 * Adds bulk add, replace and remove to ObservableCollection. During each bulk call a scope flag
 * suppresses the per-item CollectionChanged events, and a single Reset is raised after the scope
 * ends.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;

namespace RENNOTIX.Tools.G2Utility.Collections
{
	/// <summary>
	/// ObservableCollectionの範囲編集クラス
	/// </summary>
	/// <typeparam name="T">コレクションの型</typeparam>
	public class RangeObservableCollection<T> : ObservableCollection<T>
	{
		private readonly ScopeFlag _suppressNotification = new ScopeFlag();

		/// <summary>
		/// コレクション変更イベントを無効にする機能追加
		/// </summary>
		protected override void OnCollectionChanged(NotifyCollectionChangedEventArgs e)
		{
			// Only CollectionChanged is filtered; the Count and indexer PropertyChanged
			// notifications from each inner Add, Remove or Clear still fire.
			if (!_suppressNotification.IsSet)
				base.OnCollectionChanged(e);
		}

		/// <summary>
		/// コレクションのクリアと作り直し
		/// </summary>
		public void ReplaceAll(IEnumerable<T> list)
		{
			AddRangeInternal(list, true);
		}

		/// <summary>
		/// コレクションの追加
		/// </summary>
		public void AddRange(IEnumerable<T> list)
		{
			AddRangeInternal(list, false);
		}

		/// <summary>
		/// 範囲コレクション追加処理
		/// </summary>
		public void AddRangeInternal(IEnumerable<T> list, bool clearFirst)
		{
			if (list == null)
				throw new ArgumentNullException("list");

			// イベント通知を停止
			using (_suppressNotification.Set())
			{
				if (clearFirst)
					this.Clear();

				// A Reset follows even for an empty list, because it is raised after the scope
				// whether or not anything changed.
				foreach (T item in list)
					Add(item);
			}

			// コレクション変更イベント発行
			OnCollectionChanged(new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Reset));
		}

		/// <summary>
		/// 範囲コレクション削除処理
		/// </summary>
		public void RemoveRange(IEnumerable<T> list)
		{
			if (list == null)
				throw new ArgumentNullException("list");

			// イベント通知を停止
			using (_suppressNotification.Set())
			{
				// Remove ignores items that are not present, so a Reset may be raised with no
				// change.
				foreach (T item in list)
					Remove(item);
			}

			// コレクション変更イベント発行
			OnCollectionChanged(new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Reset));
		}
	}
}
