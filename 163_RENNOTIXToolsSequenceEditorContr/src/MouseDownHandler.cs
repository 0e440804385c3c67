/*
 * Routes a mouse press on the sequence editor to a handler chosen by the hit-test area under the
 * cursor. Each handler either acts at once, by toggling a group's expansion, changing the
 * selection, inserting an item or handle, or opening a context menu, or it calls EnterActiveState
 * with a state and the press location so the editor can follow the drag that comes next. The
 * handlers read the node, item or handle from the editor's HitTestInfo, so that must already
 * describe the pressed point when OnMouseDown runs. Modifier keys come either from the editor's
 * Alt, Ctrl, Shift and NoModifier properties or directly from Control.ModifierKeys.
 */
using System;
using System.Linq;
using System.Windows.Forms;

namespace RENNOTIX.Tools.SequenceEditorControl
{
    internal class MouseDownHandler
    {
        /// <summary>
        /// The one control that every handler reads and changes: its layout, selection, hit-test
        /// result and active state. It is set once in the constructor.
        /// </summary>
        private readonly SequenceEditorControl editor;

        public MouseDownHandler(SequenceEditorControl editor)
        {
            this.editor = editor;
        }

        /// <summary>
        /// Several areas share a handler. PlayRangeStart and PlayRangeEnd both start play-range
        /// adjustment, and TitleAreaTrackBottom and TrackBottom both start track resizing. An area
        /// with no case here does nothing.
        /// </summary>
        public void OnMouseDown(MouseEventArgs e, HitTestArea area)
        {
            switch (area)
            {
                case HitTestArea.Timeline:
                    TimeLineMouseDown(e);
                    break;
                case HitTestArea.ActualTimeKnob:
                    ActualTimeKnobMouseDown(e);
                    break;
                case HitTestArea.PlayRangeStart:
                case HitTestArea.PlayRangeEnd:
                    PlayRangeEndsMouseDown(e);
                    break;
                case HitTestArea.TitleAreaSplitter:
                    TitleAreaSizerMouseDown(e);
                    break;
                case HitTestArea.TitleAreaExpandNodeButton:
                    GroupTitleAreaButtonMouseDown(e);
                    break;
                case HitTestArea.TitleAreaTrackBottom:
                case HitTestArea.TrackBottom:
                    TrackBottomMouseDown(e);
                    break;
                case HitTestArea.GroupTitleArea:
                case HitTestArea.TrackTitleArea:
                    TrackTitleAreaMouseDown(e);
                    break;
                case HitTestArea.Group:
                    GroupMouseDown(e);
                    break;
                case HitTestArea.TrackBackground:
                    TrackBackgroundMouseDown(e);
                    break;
                case HitTestArea.TrackItem:
                    TrackItemMouseDown(e);
                    break;
                case HitTestArea.TrackItemHandle:
                    TrackItemHandleMouseDown(e);
                    break;
                case HitTestArea.TrackItemEnd:
                    TrackItemEndMouseDown(e);
                    break;
                case HitTestArea.TitleAreaIndent:
                    TrackItemHeaderMouseDown(e);
                    break;
                case HitTestArea.Nothing:
                    BackgroundMouseDown(e);
                    break;
            }
        }

        private void TimeLineMouseDown(MouseEventArgs e)
        {
            if (e.Button == MouseButtons.Middle)
            {
                // A middle press pans. With Shift held it zooms instead, so Shift plus middle
                // gives Zooming.
                SequenceControlState state = (Control.ModifierKeys & Keys.Shift) == 0 ? SequenceControlState.Panning : SequenceControlState.Zooming;
                editor.EnterActiveState(state, e.Location);
            }
            // This is a separate check, not an else. A left press on the timeline is passed to the
            // timeline's own click handling at that point.
            if (e.Button == MouseButtons.Left)
                editor.Timeline.ClickTimeline(e.Location);
        }

        private void ActualTimeKnobMouseDown(MouseEventArgs e)
        {
            if (e.Button == MouseButtons.Left)
                editor.EnterActiveState(SequenceControlState.MovingActualTime, e.Location);
        }

        private void PlayRangeEndsMouseDown(MouseEventArgs e)
        {
            if (e.Button == MouseButtons.Left)
                editor.EnterActiveState(SequenceControlState.AdjustingPlayRange, e.Location);
        }

        private void TitleAreaSizerMouseDown(MouseEventArgs e)
        {
            if (e.Button == MouseButtons.Left)
                editor.EnterActiveState(SequenceControlState.ResizingTrackHeaders, e.Location);
        }

        private void GroupTitleAreaButtonMouseDown(MouseEventArgs e)
        {
            // A left press toggles the node's expanded state. A right press is handled like a
            // title-area press, which opens the context menu.
            if (e.Button == MouseButtons.Left)
                editor.TrackLayout.SwitchExpanded(editor.HitTestInfo.Node);
            if (e.Button == MouseButtons.Right)
                TrackTitleAreaMouseDown(e);
        }

        private void TrackBottomMouseDown(MouseEventArgs e)
        {
            if (e.Button == MouseButtons.Left)
                editor.EnterActiveState(SequenceControlState.ResizingTrack, e.Location);
        }

        private void TrackTitleAreaMouseDown(MouseEventArgs e)
        {
            if (e.Button == MouseButtons.Right)
            {
                editor.PopupContextMenu(e.Location);
            }
            else if (e.Button == MouseButtons.Left)
            {
                // The node is scrolled into view and the selection is updated before any drag
                // starts. The header drag is entered only when no modifier is held, so a modified
                // press only changes the selection.
                var node = editor.HitTestInfo.Node;
                editor.TrackHeaders.EnsureNodeVisible(node);
                editor.TrackHeaders.UpdateNodeSelectionForMouseDown(node);
                if (editor.NoModifier)
                    editor.EnterActiveState(SequenceControlState.MovingTrackHeader, e.Location);
            }
        }

        private void GroupMouseDown(MouseEventArgs e)
        {
            // A left press selects the group's node. Any other button is treated as a press on
            // empty background: middle pans or zooms, and right starts a selection drag.
            if (e.Button == MouseButtons.Left)
                editor.TrackHeaders.UpdateNodeSelectionForMouseDown(editor.HitTestInfo.Node);
            else
                BackgroundMouseDown(e);
        }

        private void TrackBackgroundMouseDown(MouseEventArgs e)
        {
            if (e.Button == MouseButtons.Left)
            {
                // Alt plus a left press on an empty part of a track inserts a new item at the
                // cursor instead of changing the selection.
                if(editor.Alt)
                    editor.TrackItems.InsertNewItem(e.Location);
                else
                    editor.TrackHeaders.UpdateNodeSelectionForMouseDown(editor.HitTestInfo.Node);
            }
            else BackgroundMouseDown(e);
        }

        private void TrackItemHeaderMouseDown(MouseEventArgs e)
        {

            // Only nodes that are ITrack are handled. A left press toggles the indent-area flag,
            // and other buttons leave its value as it is. The control is repainted in either case.
            var track = editor.HitTestInfo.Node as ITrack;
            if (track != null)
            {
                if(e.Button == MouseButtons.Left)
                    track.IndentAreaIsActive = !track.IndentAreaIsActive;
                else
                    track.IndentAreaIsActive = track.IndentAreaIsActive;
                editor.Invalidate();
            }
        }

        private void BackgroundMouseDown(MouseEventArgs e)
        {
            if (e.Button == MouseButtons.Middle)
            {
                // This uses the same middle-button rule as the timeline: Shift switches from
                // panning to zooming.
                SequenceControlState state = (Control.ModifierKeys & Keys.Shift) == 0 ? SequenceControlState.Panning : SequenceControlState.Zooming;
                editor.EnterActiveState(state, e.Location);
            }
            else if (e.Button == MouseButtons.Right)
            {
                // A right drag starts a rectangle selection. It selects handles when Alt is held
                // and items otherwise.
                SequenceControlState state = editor.Alt ? SequenceControlState.SelectingHandles : SequenceControlState.SelectingItems;
                editor.EnterActiveState(state, e.Location);
            }
        }

        private void TrackItemMouseDown(MouseEventArgs e)
        {
            // The item's own editor gets the first chance at the press, given the item's
            // rectangle. If HandleMouseDown returns true, the press is consumed and none of the
            // default handling below runs.
            var item = editor.HitTestInfo.Item;
            if (item != null && item.Editor != null)
            {
                var itemRect = editor.TrackLayout.GetItemRect(item, false);
                if (item.Editor.HandleMouseDown(e, itemRect))
                    return;
            }
            if (e.Button == MouseButtons.Left)
            {
                // Alt inserts a handle. In read-only mode the selection changes only when the item
                // is not already selected, so pressing a selected item keeps the current
                // selection. Otherwise the press starts dragging the items.
                if (editor.Alt)
                    editor.TrackItemEditors.InsertNewHandle(e.Location);
                else if (editor.ReadOnly)
                {
                    if (!editor.Selection.Contains(editor.HitTestInfo.Item))
                        editor.TrackItems.ChangeItemSelection(editor.HitTestInfo.Item, Control.ModifierKeys);
                }
                else
                    editor.EnterActiveState(SequenceControlState.DraggingItems, e.Location);
            }

            else if (e.Button == MouseButtons.Middle)
            {
                // The middle-button checks are in priority order: Alt, then Ctrl, then Shift. For
                // example, Alt plus Ctrl pans the item editor rather than zooming it.
                if (editor.Alt)
                    editor.EnterActiveState(SequenceControlState.PanningItemEditor, e.Location);
                else if (editor.Ctrl)
                    editor.EnterActiveState(SequenceControlState.ZoomingItemEditor, e.Location);
                else if (editor.Shift)
                    editor.EnterActiveState(SequenceControlState.Zooming, e.Location);
                else
                    editor.EnterActiveState(SequenceControlState.Panning, e.Location);
            }

            else if (e.Button == MouseButtons.Right)
            {
                // This is the same right-button rule as for the background.
                SequenceControlState state = editor.Alt ? SequenceControlState.SelectingHandles : SequenceControlState.SelectingItems;
                editor.EnterActiveState(state, e.Location);
            }
        }

        private void TrackItemHandleMouseDown(MouseEventArgs e)
        {
            // As with the item body, the item's editor may consume the press before the default
            // handle handling runs.
            var item = editor.HitTestInfo.Item;
            if (item != null && item.Editor != null)
            {
                var itemRect = editor.TrackLayout.GetItemRect(item, false);
                if (item.Editor.HandleMouseDown(e, itemRect))
                    return;
            }
            if (e.Button == MouseButtons.Left)
            {
                // A selectable handle starts a handle move. For any other handle, the selection is
                // cleared, the handle's Click runs if it reports itself clickable, and the control
                // is repainted.
                var handle = editor.HitTestInfo.Handle;
                if (editor.Alt)
                    editor.TrackItemEditors.InsertNewHandle(e.Location);
                else if (handle.IsSelectable())
                    editor.EnterActiveState(SequenceControlState.MovingHandles, e.Location);
                else
                {
                    editor.Selection.Clear();
                    if (handle.IsClickable())
                        handle.Click();
                    editor.Invalidate();
                }
            }
            else if (e.Button == MouseButtons.Middle)
            {
                // These middle-button checks follow the same Alt, Ctrl, Shift priority as for the
                // item body.
                if (editor.Alt)
                    editor.EnterActiveState(SequenceControlState.PanningItemEditor, e.Location);
                else if (editor.Ctrl)
                    editor.EnterActiveState(SequenceControlState.ZoomingItemEditor, e.Location);
                else if (editor.Shift)
                    editor.EnterActiveState(SequenceControlState.Zooming, e.Location);
                else
                    editor.EnterActiveState(SequenceControlState.Panning, e.Location);
            }

            else if (e.Button == MouseButtons.Right)
            {
                // A right drag selects handles when Alt is held and items otherwise.
                SequenceControlState state = editor.Alt ? SequenceControlState.SelectingHandles : SequenceControlState.SelectingItems;
                editor.EnterActiveState(state, e.Location);
            }
        }

        private void TrackItemEndMouseDown(MouseEventArgs e)
        {
            // A left press on an item's end starts resizing it, unless IsItemLockedEx reports the
            // item as locked.
            if (e.Button == MouseButtons.Left && !editor.TrackItems.IsItemLockedEx(editor.HitTestInfo.Item))
                editor.EnterActiveState(SequenceControlState.ResizingItem,e.Location);
        }
    }
}
