/*
 * Tracks the item the user is looking at in a virtual list view, so that data changes and resizes
 * keep it at the same row on screen. UpdateViewedItemFromView reads the view into the tracked
 * item, its index and its row offset. It picks the last item under scroll lock, otherwise the
 * focused item when on screen, otherwise the top item. UpdateViewFromViewedItem scrolls the list
 * so the tracked item returns to that row. Handlers for the list view, selection manager, data
 * binding and scroll lock condition choose which direction runs. Scroll lock pins the view to the
 * end of the data; user scrolls, focus and selection release it. Disposing unhooks the external
 * handlers.
 */
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Linq;
using System.Windows.Forms;

using RENNOTIX.Tools.G2Utility;
using static RENNOTIX.Tools.G2Utility.DisposableUtil;

namespace RENNOTIX.ToolsBase.Controls
{
    internal sealed class VirtualListViewViewedItemManager : ManagedStrictDisposable
    {
        private ListViewEx listView;
        private IVirtualListViewDataBinding dataBinding;
        private IVirtualListViewSelectionManager selectionManager;
        private readonly RENNOTIX.Tools.ActionSystem.SimpleCondition scrollLocked               = new RENNOTIX.Tools.ActionSystem.SimpleCondition((string)null);
        /// <summary>
        /// Map and counter set hold the tracked index and item object. ListItemTracker.Update keeps
        /// them consistent on collection changes; UpdateViewedItemFromView leaves a single entry in
        /// each.
        /// </summary>
        private readonly RENNOTIX.Tools.G2Utility.Collections.Map<int, bool> viewedItemIndices = new RENNOTIX.Tools.G2Utility.Collections.Map<int, bool>();
        private readonly RENNOTIX.Tools.G2Utility.CounterSet<Object>  viewedItems              = new RENNOTIX.Tools.G2Utility.CounterSet<Object>();
        /// <summary>
        /// Published index of the tracked item; -1 means the data is empty.
        /// </summary>
        private readonly RENNOTIX.Tools.G2Utility.ObservableProperty<int> indexInList          = new RENNOTIX.Tools.G2Utility.ObservableProperty<int>(-1);
        /// <summary>
        /// Row of the tracked item counted from the top visible item, restored by
        /// UpdateViewFromViewedItem; -1 when the data is empty.
        /// </summary>
        private int indexInView;
        /// <summary>
        /// True while this manager scrolls the list itself.
        /// </summary>
        private bool scrollingFromViewedItem;
        ////////////////////////////////////////////////////////////////////////

        public VirtualListViewViewedItemManager(ListViewEx listView, IVirtualListViewSelectionManager selectionManager, IVirtualListViewDataBinding dataBinding)
        {
            this.listView = listView;
            this.selectionManager = selectionManager;
            this.dataBinding = dataBinding;

            listView.TopItemChanged += listView_TopItemChanged;
            listView.Resize += listView_Resize;

            selectionManager.FocusedItemChanged += selectionManager_FocusedItemChanged;
            selectionManager.SelectedItemsChanged += selectionManager_SelectedItemsChanged;

            dataBinding.CollectionChanged += dataBinding_CollectionChanged;

            scrollLocked.Changed += scrollLocked_Changed;

            // Computed at construction so ViewedItemIndex is valid before any event arrives.
            UpdateViewedItemFromView("Initialization");
        }

        ////////////////////////////////////////////////////////////////////////

        public RENNOTIX.Tools.G2Utility.ReadOnlyObservableProperty<int> ViewedItemIndex
        {
            get
            {
                return indexInList;
            }
        }

        public RENNOTIX.Tools.ActionSystem.SimpleCondition ScrollLocked
        {
            get
            {
                return scrollLocked;
            }
            set
            {
                scrollLocked.Value = value;
            }
        }

        ////////////////////////////////////////////////////////////////////////

        protected override void DisposeManagedResources()
        {
            if (listView != null)
            {
                listView.TopItemChanged -= listView_TopItemChanged;
                listView.Resize -= listView_Resize;
                listView = null;
            }

            if (selectionManager != null)
            {
                selectionManager.FocusedItemChanged -= selectionManager_FocusedItemChanged;
                selectionManager.SelectedItemsChanged -= selectionManager_SelectedItemsChanged;
                selectionManager = null;
            }

            if (dataBinding != null)
            {
                dataBinding.CollectionChanged -= dataBinding_CollectionChanged;
                dataBinding = null;
            }
        }

        private void scrollLocked_Changed(RENNOTIX.Tools.ActionSystem.Condition sender)
        {
            // Selection is cleared before the lock takes effect. SelectedItemsChanged then sees an
            // empty selection and does not cancel the new lock.
            if (scrollLocked)
            {
                listView.SelectedIndices.Clear();
            }

            UpdateViewedItemFromView("Scroll lock");

            if (scrollLocked)
            {
                // Only a newly set lock scrolls, to show the last item; releasing the lock merely
                // re-reads the current view.
                UpdateViewFromViewedItem();
            }
        }

        private void selectionManager_FocusedItemChanged(UpdateCause updateCause)
        {
            // Data-caused changes are ignored here because dataBinding_CollectionChanged handles
            // them.
            if (updateCause == UpdateCause.Data)
            {
                return;
            }

            // If focus releases the lock, scrollLocked_Changed has already re-read the view, so it
            // is not repeated.
            if (selectionManager.FocusedItem != null && CancelScrollLock())
            {
                return;
            }

            UpdateViewedItemFromView("Focused index changed");
        }

        private void selectionManager_SelectedItemsChanged(UpdateCause updateCause)
        {
            if (updateCause == UpdateCause.Data)
            {
                return;
            }

            // Any non-empty selection releases the lock; the viewed item is left to the other
            // handlers.
            if (System.Linq.Enumerable.Any(selectionManager.SelectedItems))
            {
                CancelScrollLock();
            }
        }

        private bool CancelScrollLock()
        {
            if (scrollLocked)
            {
                scrollLocked.Value = false;
                return true;
            }
            return false;
        }

        private void listView_TopItemChanged(int newTopItemIndex)
        {
            // Any scroll of the top item releases the lock, except scrolls started by
            // UpdateViewFromViewedItem itself.
            if (!scrollingFromViewedItem)
            {
                // Every top item change not caused by this class releases the lock, even while
                // unlocked.
                scrollLocked.Value = false;
            }
            UpdateViewedItemFromView("User scroll");
        }

        void listView_Resize(object sender, EventArgs e)
        {
            UpdateViewFromViewedItem();
        }

        private void dataBinding_CollectionChanged(Object sender, NotifyCollectionChangedEventArgs e)
        {
            // Example: Count was 10, three items are added at index 10, and 10 + 3 equals the new
            // Count 13. Under lock the tracked item is recomputed as the new last item.
            if (scrollLocked && e.Action == NotifyCollectionChangedAction.Add &&
                e.NewStartingIndex + e.NewItems.Count == dataBinding.Count)
            {
                UpdateViewedItemFromView("Data added at end");
            }
            else
            {
                bool itemsChangedPosition;
                // Otherwise the tracker remaps the tracked item's index to its new position.
                ListItemTracker.Update(viewedItemIndices, viewedItems, dataBinding.DataSource, e, out itemsChangedPosition);

                // An empty set means the tracked item was removed, so the view picks a new one.
                if (viewedItems.IsNullOrEmpty())
                {
                    UpdateViewedItemFromView("Item lost");
                }
                else
                {
                    var firstViewedItem = viewedItemIndices.FirstOrDefault();
                    // Entries are always stored with true, so the default pair (0, false) only
                    // comes from an empty map and must not be published.
                    if (!firstViewedItem.Equals(new KeyValuePair<int, bool>()))
                    {
                        indexInList.Value = firstViewedItem.Key;
                    }
                }
            }

            // Runs on both paths, so after any data change the tracked item is scrolled back to
            // its row.
            UpdateViewFromViewedItem();
        }

        private void UpdateViewFromViewedItem()
        {
            if (viewedItems.IsNullOrEmpty() || viewedItemIndices.IsNullOrEmpty())
            {
                return;
            }

            int firstViewedItemIndex = viewedItemIndices.First().Key;
            int itemsPerPage         = ControlUtil.GetItemCountPerPage(listView);
            // Keeps the row on the page if the page shrank. Example: indexInView 12, 10 rows per
            // page, tracked index 50: row 9, offset 41. With Count 45 the clamp to [0, 35] gives
            // 35.
            int clampedIndexInView   = Math.Min(indexInView, itemsPerPage - 1);
            int verticalOffset       = firstViewedItemIndex - clampedIndexInView;

            verticalOffset = RENNOTIX.Tools.G2Utility.G2Math.Clamp(verticalOffset, 0, Math.Max(dataBinding.Count - itemsPerPage, 0));
            // Scrolling only on a real change avoids a needless TopItemChanged event.
            if (verticalOffset != GetVerticalOffset())
            {
                // Set during ScrollToIndex so listView_TopItemChanged keeps the lock; finally
                // clears it even if scrolling throws.
                scrollingFromViewedItem = true;
                try
                {
                    listView.ScrollToIndex(verticalOffset);
                }
                finally
                {
                    scrollingFromViewedItem = false;
                }
            }
        }

        private void UpdateViewedItemFromView(String reason)
        {
            // Empty data resets all tracking to "none" and returns before any indexing.
            if (dataBinding.Count == 0)
            {
                viewedItemIndices.Clear();
                viewedItems.Clear();
                indexInList.Value = -1;
                indexInView = -1;
                return;
            }

            int itemsPerPage       = ControlUtil.GetItemCountPerPage(listView);
            String source;
            int newViewedItemIndex, newIndexInView;
            if (scrollLocked)
            {
                // Under lock the last item is tracked at the bottom row of the page.
                newViewedItemIndex = dataBinding.Count - 1;
                newIndexInView     = itemsPerPage - 1;
                source             = "scroll lock";
            }
            else
            {
                int focusedItemIndex = listView.FocusedItem != null ? listView.FocusedItem.Index : -1;
                int verticalOffset   = GetVerticalOffset();
                // Focus counts only when on the visible page. Example: top 20, 10 rows: focused 25
                // gives index 25 at row 5; focused 40 falls back to the top item 20 at row 0.
                if (focusedItemIndex != -1 && focusedItemIndex >= verticalOffset && focusedItemIndex < verticalOffset + itemsPerPage)
                {
                    newViewedItemIndex = focusedItemIndex;
                    source             = "focused item";
                }
                else
                {
                    newViewedItemIndex = verticalOffset;
                    source             = "top item";
                }
                newIndexInView = newViewedItemIndex - verticalOffset;
            }

            Object newViewedItem = null;
            // An index outside the data stores a null item but still records the index.
            if (newViewedItemIndex >= 0 && newViewedItemIndex < dataBinding.Count)
            {
                newViewedItem = dataBinding[newViewedItemIndex];
            }

            viewedItems.Clear();
            viewedItems.Add(newViewedItem);

            viewedItemIndices.Clear();
            viewedItemIndices.Add(newViewedItemIndex, true);
            indexInList.Value = newViewedItemIndex;
            indexInView = newIndexInView;

            TraceViewedItemUpdate(newViewedItem, newViewedItemIndex, newIndexInView, reason, source);
        }

        private static void TraceViewedItemUpdate(Object newViewedItem, int newIndexInList, int newIndexInView, String reason, String source)
        {
        }

        private int GetVerticalOffset()
        {
            // A list without a top item is treated as scrolled to 0.
            if (listView.TopItem == null)
            {
                return 0;
            }

            return listView.TopItem.Index;
        }

        ////////////////////////////////////////////////////////////////////////
    }
}
