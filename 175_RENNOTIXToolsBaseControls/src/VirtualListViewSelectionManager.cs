using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Linq;
using System.Windows.Forms;
using RENNOTIX.Tools.G2Utility;
using RENNOTIX.Tools.G2Utility.Collections;

namespace RENNOTIX.ToolsBase.Controls
{
	/// <summary>
	/// Tracks the indices and items of selected and focused rows in <see cref="VirtualListViewEx"/>. Also
	/// provides a way to set the selected items and the focused item, which will then update the
	/// <see cref="ListViewEx.SelectedIndices"/> and the <see cref="ListViewEx.FocusedItem"/> in the
	/// <see cref="VirtualListViewEx"/> (which may scroll the underlying <see cref="ListView"/> if
	/// neccesary. Since <see cref="VirtualListViewEx.FocusedItem"/> and
	/// <see cref="VirtualListViewEx.SelectedItems"/> uses this class (rather than exposing row
	/// indices directly), the bindings in the data source are preserved even when the data-source
	/// is sorted and re-ordered.
	/// </summary>
	/// <remarks>
	/// This class needs to support both virtual and non-virtual data sources. To support virtual
	/// data, this class cannot track each item in the data source. In the case of a non-virtual
	/// data source, items could be inserted in-between the selected items, so it would be incorrect
	/// to assume only the newly added items can trigger selection change. So, we track the index of
	/// each selected item. The drawback is that if an item is deleted, we need to update all
	/// indices after the removed item; O(n) operation, where n is size of selection. The number of
	/// selected items is usually small (somewhere between 0 and 4), so this seems like a reasonable
	/// compromise.
	/// </remarks>
	internal sealed class VirtualListViewSelectionManager : DisposableUtil.ManagedStrictDisposable, IVirtualListViewSelectionManager
	{
		#region SelectedItemsChanged

		/// <summary>
		/// Invoked when the selected indices and/or items changes.
		/// </summary>
		public event Action<UpdateCause> SelectedItemsChanged;

		#endregion

		#region FocusedItemChanged

		public event Action<UpdateCause> FocusedItemChanged;

		#endregion

		#region Public Methods and Properties

		public IEnumerable<object> SelectedItems
		{
			// The rows are read lazily from the list view's current selected indices when
			// enumerated, not from the tracked sets, so the result reflects the list view at that
			// moment.
			get { return listView.SelectedIndices.Cast<int>().Select(i => dataBinding[i]); }
		}

		/// <summary>
		/// Gets the currently focused item or <c>null</c> if there is none.
		/// </summary>
		public object FocusedItem
		{
			get
			{
				var item = listView.FocusedItem;
				if (item == null) return null;
				return dataBinding[item.Index];
			}
		}

		#endregion

		private ListViewEx listView;

		private IVirtualListViewDataBinding dataBinding;

		#region Selection Tracking

		/// <summary>
		/// Set of selected item indices (with keys representing the indices). This (with respect
		/// to <see cref="selectedItems"/> help track changes in the data binding.
		/// </summary>
		private readonly Map<int, bool> selectedIndices = new Map<int, bool>();

		/// <summary>
		/// Multiset of selected item (with initial count of 1). This (with respect to
		/// <see cref="selectedIndices"/> help track changes in the data source. When data source
		/// change (or data within data source changes), item can moved or deleted, and in the case
		/// of non-virtual binding, duplicate copies of the item can exist. So, counting the
		/// occurance is grossly important.
		/// </summary>
		private readonly CounterSet<object> selectedItems = new CounterSet<object>();

		/// <summary>
		/// Scope flag that ignores <see cref="ListViewEx.ItemSelectionChanged"/> and
		/// <see cref="ListViewEx.VirtualItemsSelectionRangeChanged"/> event when set. This makes
		/// sure that any selection change event when <see cref="ListViewEx.SelectedIndices"/>,
		/// doesn't ultimitely cause itself to change again in an infinite cycle.
		/// </summary>
		private readonly ScopeFlag ignoreSelectionChange = new ScopeFlag();

		#endregion

		#region Focus Tracking

		/// <summary>
		/// Holds at most one index, the index of the currently focused row. It is paired with
		/// focusedItems in the same way the selection sets are paired.
		/// </summary>
		private readonly Map<int, bool> focusedIndices = new Map<int, bool>();

		private readonly CounterSet<object> focusedItems = new CounterSet<object>();

		private readonly ScopeFlag ignoreFocusChange = new ScopeFlag();

		#endregion

		#region Constructors

		public VirtualListViewSelectionManager(ListViewEx listView, IVirtualListViewDataBinding dataBinding)
		{
			this.listView = listView;
			this.dataBinding = dataBinding;
			listView.ItemSelectionChanged += listView_ItemSelectionChanged;
			listView.VirtualItemsSelectionRangeChanged += listView_VirtualItemsSelectionRangeChanged;
			listView.FocusedItemChanged += listView_FocusedItemChanged;
			dataBinding.CollectionChanged += dataBinding_CollectionChanged;
		}

		#endregion

		protected override void DisposeManagedResources()
		{
			if (listView != null)
			{
				listView.ItemSelectionChanged -= listView_ItemSelectionChanged;
				listView.VirtualItemsSelectionRangeChanged -= listView_VirtualItemsSelectionRangeChanged;
				listView.FocusedItemChanged -= listView_FocusedItemChanged;
				listView = null;
			}

			if (dataBinding != null)
			{
				dataBinding.CollectionChanged -= dataBinding_CollectionChanged;
				dataBinding = null;
			}
		}

		/// <summary>
		/// When changes occur in the data source, we want to update our selection to reflect the
		/// data source and raise <see cref="SelectedItemsChanged"/> and
		/// <see cref="FocusedItemChanged"/> as needed.
		/// </summary>
		private void dataBinding_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
		{
			bool isSelectedItemsChanged;
			// Update the selected indices and count the added and removed items.
			var selectedDiffs = ListItemTracker.Update(selectedIndices, selectedItems, dataBinding.DataSource, e, out isSelectedItemsChanged);
			// Mono's ListView drops its whole selection when its row count changes (Windows keeps
			// it), so every tracked row is selected again.
			if (!selectedDiffs.IsEmpty || listView.SelectedIndices.Count != selectedIndices.Count)
			{
				// Suppress any internal updates while changing selection.
				using (ignoreFocusChange.Set())
				using (ignoreSelectionChange.Set())
				{
					// Update the list view selection.
					ListUtil.RemoveRange(listView.SelectedIndices,
						selectedDiffs.Removed.Where(index => index < listView.Items.Count));
					ListUtil.AddRange(listView.SelectedIndices, selectedIndices.Keys);
				}
			}

			//=== Focused ===

			// Similarly, for focused indices/items.
			bool isFocusedItemsChanged;
			var focusedDiffs = ListItemTracker.Update(focusedIndices, focusedItems, dataBinding.DataSource, e, out isFocusedItemsChanged);
			if (!focusedDiffs.IsEmpty)
			{
				// Suppress any internal updates while changing selection.
				using (ignoreFocusChange.Set())
				{
					if (!EnumerableUtil.IsNullOrEmpty(focusedDiffs.Added))
					{
						// Only the first added index gets focus. A focused row that was removed
						// with nothing added leaves no focus.
						listView.FocusedItem = listView.Items[focusedDiffs.Added.First()];
					}
					else if (!EnumerableUtil.IsNullOrEmpty(focusedDiffs.Removed))
					{
						listView.ClearFocus();
					}
				}
			}

			// Raise events after the update caused by the modified data source.
			if (isSelectedItemsChanged) RaiseSelectedItemsChanged(UpdateCause.Data);
			if (isFocusedItemsChanged) RaiseFocusedItemChanged(UpdateCause.Data);
		}

		private void listView_FocusedItemChanged(int newFocusedIndex)
		{
			if (ignoreFocusChange) return;

			focusedIndices.Clear();
			focusedItems.Clear();

			// -1 means no item has focus. The tracked focus is then left empty.
			if (newFocusedIndex != -1)
			{
				focusedIndices.Add(newFocusedIndex, true);
				focusedItems.Add(dataBinding[newFocusedIndex]);
			}

			RaiseFocusedItemChanged(UpdateCause.User);
		}

		#region Event Handlers

		private void listView_ItemSelectionChanged(object sender, ListViewItemSelectionChangedEventArgs e)
		{
			if (ignoreSelectionChange) return;

			if (e.IsSelected)
			{
				SelectItem(e.ItemIndex, e.Item.Tag);
			}
			else
			{
				DeselectItem(e.ItemIndex, e.Item.Tag);
			}
		}

		/// <summary>
		/// This is invoked in virtual mode. Handles bulk change to selection change efficiently.
		/// </summary>
		private void listView_VirtualItemsSelectionRangeChanged(object sender, ListViewVirtualItemsSelectionRangeChangedEventArgs e)
		{
			if (ignoreSelectionChange) return;

			if (e.IsSelected)
			{
				// A range covering every row is handled as select-all, which rebuilds the sets
				// from scratch instead of adding to them.
				if (e.StartIndex == 0 &&
				    e.EndIndex == listView.VirtualListSize - 1)
				{
					SelectAll();
				}
				else
				{
					SelectInterval(e.StartIndex, e.EndIndex);
				}
			}
			else
			{
				// This full-range test uses dataBinding.Count while the select branch uses
				// VirtualListSize. The two must agree for the clear-all shortcut to apply. Mono
				// raises a full range after it selects a clicked row, so rows the list view still
				// holds stay tracked.
				if (e.StartIndex == 0 &&
				    e.EndIndex == dataBinding.Count - 1 &&
				    listView.SelectedIndices.Count == 0)
				{
					ClearSelection();
				}
				else
				{
					for (var i = e.StartIndex; i <= e.EndIndex; ++i)
					{
						// Only rows whose item is tracked and that the list view no longer holds are
						// removed, and one count is taken per row. Nothing is raised from this branch.
						if (selectedItems.GetCount(dataBinding[i]) > 0 && !listView.SelectedIndices.Contains(i))
						{
							selectedItems.Remove(dataBinding[i]);
							selectedIndices.Remove(i);
						}
					}
				}
			}
		}

		#endregion

		private void SelectAll()
		{
			selectedItems.Clear();
			selectedIndices.Clear();
			SelectInterval(0, listView.VirtualListSize - 1);
		}

		private void SelectItem(int index, object item)
		{
			selectedItems.Add(item);
			selectedIndices.Add(index, true);
			RaiseSelectedItemsChanged(UpdateCause.User);
		}

		private void DeselectItem(int index, object item)
		{
			selectedItems.Remove(item);
			selectedIndices.Remove(index);
			RaiseSelectedItemsChanged(UpdateCause.User);
		}

		private void SelectInterval(int start, int end)
		{
			for (var i = start; i <= end; i++)
			{
				// An item already counted is skipped, so a duplicate item that appears at a second
				// index in the range is neither counted again nor has that index recorded.
				if (selectedItems.GetCount(dataBinding[i]) == 0)
				{
					selectedItems.Add(dataBinding[i]);
					selectedIndices[i] = true;
				}
			}
			RaiseSelectedItemsChanged(UpdateCause.User);
		}

		private void ClearSelection()
		{
			if (selectedIndices.Count > 0)
			{
				selectedItems.Clear();
				selectedIndices.Clear();
				RaiseSelectedItemsChanged(UpdateCause.User);
			}
		}

		#region Testing

		/// <summary>
		/// Testing helper to reduce callsite. Place a debug break-point on this method to see when
		/// this was invoked.
		/// </summary>
		private static void ReportSelection()
		{
		}

		/// <summary>
		/// Testing helper to reduce callsite. Place a debug break-point on this method to see when
		/// this was invoked.
		/// </summary>
		private static void ReportFocus()
		{
		}

		#endregion

		#region Event Raising

		private void RaiseSelectedItemsChanged(UpdateCause updateCause)
		{
			ReportSelection();
			if (SelectedItemsChanged != null) SelectedItemsChanged(updateCause);
		}

		private void RaiseFocusedItemChanged(UpdateCause updateCause)
		{
			ReportFocus();
			if (FocusedItemChanged != null) FocusedItemChanged(updateCause);
		}

		#endregion
	}
}
