/*
 * ListView for Details view that reports which item is at the top and which item has focus,
 * scrolls on request so a given item ends at the top, and asks a handler for tooltip text per
 * cell. WndProc drives it: a tooltip request is answered before anything else, drags that start
 * below the last item are swallowed, and after the base handling the focus and top-item checks run
 * on the same message. prevTopItemIndex and prevFocusedItemIndex hold the last reported state, so
 * events are raised only on a change.
 */
using System;
using System.Drawing;
using System.Runtime.InteropServices;
using System.Windows.Forms;
using RENNOTIX.Tools.G2Utility;
using RENNOTIX.Tools.Trace;

namespace RENNOTIX.ToolsBase.Controls
{
    public sealed class ListViewEx : ListView
    {
        /// <summary>
        /// Last top index seen or requested, compared in CheckForScroll to detect scrolling.
        /// </summary>
        private int prevTopItemIndex;
        /// <summary>
        /// -1 means no item is known to have focus, and it is also the value FocusedItemChanged
        /// handlers receive in that case.
        /// </summary>
        private int prevFocusedItemIndex = -1;

        public ListViewEx()
        {
            // EnableNotifyMessage makes WinForms call OnNotifyMessage for incoming messages.
            SetStyle(ControlStyles.AllPaintingInWmPaint | ControlStyles.OptimizedDoubleBuffer, true);
            SetStyle(ControlStyles.EnableNotifyMessage, true);
        }
        protected override void OnNotifyMessage(Message m)
        {
            if (m.Msg == (int) WindowsMessage.WM_ERASEBKGND)
            { 
                // Ignored.
                return;
            }

            base.OnNotifyMessage(m);
        }
        protected override void WndProc(ref Message m)
        {
            // N.B. Important to always call CheckForToolTip first!!!
            if (CheckForToolTip(m))
            {
                // Message was handled.
                return;
            }

            // Drags starting beyond the last item are not passed on to the standard handling.
            if (m.Msg == (int) WindowsMessage.WM_REFLECT_NOTIFY)
            {
                NativeMethods.NMHDR notification = NativeMethods.GetLParam<NativeMethods.NMHDR>(m);
                if (notification.code == (int) Notification.LVN_BEGINDRAG ||
                    notification.code == (int) Notification.LVN_BEGINRDRAG)
                {
                    NativeMethods.NMLISTVIEW listView = NativeMethods.GetLParam<NativeMethods.NMLISTVIEW>(m);
                    // An iItem at or beyond Items.Count means the drag began below the last item.
                    // Returning here skips base.WndProc and the checks that follow it.
                    if (listView.iItem >= Items.Count)
                    {
                        return;
                    }
                }
            }

            base.WndProc(ref m);

            // These run after base.WndProc, so TopItem and the focus state already reflect the
            // message.
            CheckForFocusChange(m);
            CheckForScroll(m);
        }

        public event Action<int>      TopItemChanged;
        public event Action<int>      FocusedItemChanged;
        public event ToolTipRequestedHandler ToolTipRequested;

        /// <summary>
        /// Returns true only when it started a scroll. It returns false when there is no handle,
        /// nothing to scroll, or the item is already at the top, and it throws outside Details
        /// view.
        /// </summary>
        public bool ScrollToIndex(int newTopItemIndex)
        {
            if (!IsHandleCreated)
            {
                return false;
            }

            if (View != View.Details)
            {
                throw new InvalidOperationException("Scrolling can only be done in Details view.");
            }

            int itemCountPerPage = ControlUtil.GetItemCountPerPage(this); // Partially shown items included.
            if (itemCountPerPage <= 0)
            {
                // Can't be scrolled. There's nothing to scroll.
                return false;
            }

            int totalItemCount = Items.Count;

            // Largest index that can be at the top with a full page below it. Example: 100 items
            // with 10 per page give 99 - 9 = 90. 10 items with 10 per page give 0, so nothing
            // scrolls.
            int maxTopItemIndex = totalItemCount-1 - (itemCountPerPage-1);
            if (maxTopItemIndex <= 0)
            {
                // Can't be scrolled. Everything can be seen at once with room below.
                return false;
            }

            newTopItemIndex = Math.Min(maxTopItemIndex, newTopItemIndex);
            // Recorded before scrolling, so when the list ends at this index CheckForScroll sees
            // no change and raises no TopItemChanged for this call.
            prevTopItemIndex = newTopItemIndex;

            int curTopItemIndex = TopItem != null ? TopItem.Index : 0;
            if (curTopItemIndex == newTopItemIndex)
            {
                // Already showing this index at the top.
                return false;
            }

            if (newTopItemIndex < curTopItemIndex)
            {
                // Short-cut: Ensure the new top index is visible.
                EnsureVisible(newTopItemIndex);
            }
            else
            {
                // Short-cut: Ensure the last visible item is visible. This will cause the view to scroll and the desired
                // top item will then be top at last. I.e. get to the right position with a minimal amount of drawing.
                int newLastItem = Math.Min(totalItemCount-1, newTopItemIndex + (itemCountPerPage-1));
                // Example: a target of 90 with 10 per page makes item 99 visible, which scrolls
                // the list down. ShortScroll then corrects any remaining offset.
                EnsureVisible(newLastItem);
            }

            ShortScroll(newTopItemIndex);

            return true;
        }
        private void ShortScroll(int newTopItemIndex)
        {
            // Pre-condition:
            //   The wanted item will become the top item after scrolling.

            int curTopItemIndex = TopItem.Index;

            if (curTopItemIndex == newTopItemIndex)
            {
                // No scrolling needed.
                return;
            }

            int curItemIndex = curTopItemIndex;
            int newItemIndex = newTopItemIndex;

            Rectangle curDisplayRectangle = GetItemRect(curItemIndex);
            Rectangle newDisplayRectangle = GetItemRect(newItemIndex);

            // Pixel distance between the two rows. Example: rows 17 pixels high, a current top of
            // 85 and a target of 90 give 5 × 17 = 85 pixels.
            int scrollHeight = newDisplayRectangle.Y - curDisplayRectangle.Y;

            ControlUtil.Scroll(this, 0, scrollHeight);
        }

        public void ClearFocus()
        {
            if (FocusedItem != null)
            {
                FocusedItem.Focused = false;
            }
        }

        /// <summary>
        /// Returns true when it has written tooltip text into the notification, so WndProc skips
        /// the base handling. Otherwise the standard tooltip processing runs.
        /// </summary>
        private bool CheckForToolTip(Message m)
        {
            if (m.Msg != (int)WindowsMessage.WM_NOTIFY)
            {
                return false;
            }

            NativeMethods.NMHDR pnmhdr = NativeMethods.GetLParam<NativeMethods.NMHDR>(m);
            if (pnmhdr.code != (int)Notification.TTN_GETDISPINFOW)
            {
                return false;
            }

            // The ToolTip text is determined here from the item and sub item under the mouse cursor,
            // so that each sub item can get its own ToolTip.
            ListViewHitTestInfo hitTestInfo = HitTest(PointToClient(Cursor.Position));
            if (hitTestInfo.Item == null || hitTestInfo.SubItem == null)
            {
                // Nothing there. Nothing to show.
                return false;
            }

            int itemIndex = hitTestInfo.Item.Index;
            // The column index is the sub item's position in the row, with 0 for the first column.
            int columnIndex = hitTestInfo.Item.SubItems.IndexOf(hitTestInfo.SubItem);
            string toolTipText = RaiseToolTipRequested(itemIndex, columnIndex);
            if (String.IsNullOrEmpty(toolTipText))
            {
                return false;
            }

            NativeMethods.NMTTDISPINFO nmttdispinfo = NativeMethods.GetLParam<NativeMethods.NMTTDISPINFO>(m);
            nmttdispinfo.lpszText = toolTipText;
            // Writes the structure back into the memory LParam points to, so the tooltip control
            // reads the new text.
            Marshal.StructureToPtr(nmttdispinfo, m.LParam, false);
            return true;
        }
        private void CheckForFocusChange(Message m)
        {
            if (m.Msg != (int) WindowsMessage.WM_REFLECT_NOTIFY)
            {
                return;
            }

            NativeMethods.NMHDR pnmhdr = NativeMethods.GetLParam<NativeMethods.NMHDR>(m);
            if (pnmhdr.code != (int) Notification.LVN_ITEMCHANGED)
            {
                return;
            }

            NativeMethods.NMLISTVIEW NMLISTVIEW = NativeMethods.GetLParam<NativeMethods.NMLISTVIEW>(m);
            // On focus loss, the tracked index is cleared to -1 before the event, so handlers
            // receive -1. A mismatch with the tracked item is only traced.
            if ( ( NMLISTVIEW.uOldState & NativeMethods.ListItemStateFlags.LVIS_FOCUSED ) != 0 &&
                 ( NMLISTVIEW.uNewState & NativeMethods.ListItemStateFlags.LVIS_FOCUSED ) == 0 )
            {
                if (NMLISTVIEW.iItem != prevFocusedItemIndex)
                {
                    TraceSink.TraceWarning
                    (
                        GetType().Name + " " + Name,

                        "Received focus loss message for item {0} when we thought focus was at {1}.",
                        NMLISTVIEW.iItem, prevFocusedItemIndex
                    );
                }

                prevFocusedItemIndex = -1;
                RaiseFocusedItemChanged();
            }
            else if ( ( NMLISTVIEW.uOldState & NativeMethods.ListItemStateFlags.LVIS_FOCUSED ) == 0 &&
                      ( NMLISTVIEW.uNewState & NativeMethods.ListItemStateFlags.LVIS_FOCUSED ) != 0 )
            {
                // On focus gain, the new index is stored first, because RaiseFocusedItemChanged
                // passes the stored value.
                prevFocusedItemIndex = NMLISTVIEW.iItem;
                RaiseFocusedItemChanged();
            }
        }
        private void CheckForScroll(Message m)
        {
            if (View != View.Details)
            {
                return;
            }

            // Only messages that can move the list are checked: the scrollbar, the mouse-button
            // auto-repeat timer, the wheel and the keyboard.
            switch ((WindowsMessage) m.Msg)
            {
            case WindowsMessage.WM_VSCROLL: // the scrollbar
                CheckForScroll("Scrollbar");
                break;

            case WindowsMessage.WM_TIMER: // auto repeat by mouse button
                CheckForScroll("Timer");
                break;

            case WindowsMessage.WM_MOUSEWHEEL: // the wheel
                CheckForScroll("Mouse wheel");
                break;

            case WindowsMessage.WM_KEYFIRST: // keyboard auto repeat
                CheckForScroll("Keyboard repeat");
                break;

            case WindowsMessage.WM_KEYUP: // single keyboard press
                CheckForScroll("Keyboard");
                break;
            }
        }
        private void CheckForScroll(string source)
        {
            // A null TopItem counts as index 0. The index is stored after the comparison, so each
            // change is reported once.
            int topItemIndex = TopItem != null ? TopItem.Index : 0;
            if (topItemIndex != prevTopItemIndex)
            {
                RaiseTopItemChanged(topItemIndex);
            }

            prevTopItemIndex = topItemIndex;
        }

        private void RaiseTopItemChanged(int newTopItemIndex)
        {
            if (TopItemChanged != null)
            {
                TopItemChanged(newTopItemIndex);
            }
        }
        private void RaiseFocusedItemChanged()
        {
            if (FocusedItemChanged != null)
            {
                FocusedItemChanged(prevFocusedItemIndex);
            }
        }

        /// <summary>
        /// Returns the text the handlers left in ToolTipText, or null when no handler is attached
        /// or none sets it. With several handlers, the last one to set it wins.
        /// </summary>
        private string RaiseToolTipRequested(int itemIndex, int columnIndex)
        {
            ToolTipRequestedEventArgs e = new ToolTipRequestedEventArgs(itemIndex, columnIndex);

            if (ToolTipRequested != null)
            {
                ToolTipRequested(e);
            }

            return e.ToolTipText;
        }
    }
}
