/*
 * Hosts a Windows Forms timeline editor for an ISequence. It sends paint, mouse, wheel, keyboard
 * and drag-and-drop events to helper objects, each built with a reference back to this control.
 * While the control is Idle, each mouse move or press hit-tests the pointer into mHitTestInfo.
 * That shared result then decides the cursor, hover feedback, wheel and double-click actions,
 * shortcut targets and context menus. A press may switch to an active-state object, which gets the
 * later moves and the release while the mouse is captured, and then the control returns to Idle.
 * Active states and deletions are wrapped in BeginningChanges/EndedChanges, so a host can veto or
 * record the edit.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Linq;
using System.Linq.Expressions;
using System.Windows.Forms;
using RENNOTIX.ToolsBase.Controls;
using RENNOTIX.Tools.Base;
using RENNOTIX.Tools.G2Utility;
using RENNOTIX.Tools.UserDialog;
using TelmeVex;

namespace RENNOTIX.Tools.SequenceEditorControl
{
    public partial class SequenceEditorControl : Control, IKeyboardShortcutScope
    {
        /// <summary>
        /// Counts user activities: one starts when an active state is entered or a context menu
        /// opens, and ends when the state returns to Idle or the menu closes.
        /// </summary>
        private readonly ActivityCounter activityCounter = new ActivityCounter();
        /// <summary>
        /// Only stored and returned here; the setter has no side effects.
        /// </summary>
        private bool snapCurrentTimeToUnits = true;

        /// <summary>
        /// The helpers are built with this control as owner. Selection changes repaint the control,
        /// and the modifier flags start cleared until the first mouse press sets them.
        /// </summary>
        public SequenceEditorControl()
        {
            NoModifier = false;
            Ctrl = false;
            Shift = false;
            Alt = false;
            AllowItemOverlaps = false;
            trackItems = new TrackItems(this);
            selection = new Selection();
            selection.Changed += SelectionOnChanged;
            timeline = new Timeline(this);
            hitTester = new HitTester(this);
            painter = new Painter(this);
            contextMenus = new ContextMenus(this);
            inplaceEditing = new InplaceEditing(this);
            trackHeaders = new TrackHeaders(this);
            trackItemEditors = new TrackItemEditors(this);
            toolTipManager = new ToolTipManager(this);
            sequenceTime = new Time(this);
            dragScrolling = new DragScrolling(this);
            // UserPaint, AllPaintingInWmPaint and DoubleBuffer together make OnPaint draw the
            // whole frame off-screen in one pass, which avoids flicker; ResizeRedraw repaints on
            // every size change.
            SetStyle(ControlStyles.UserPaint, true);
            SetStyle(ControlStyles.AllPaintingInWmPaint, true);
            SetStyle(ControlStyles.DoubleBuffer, true);
            SetStyle(ControlStyles.ResizeRedraw, true);
            // Selectable lets the control take focus, which OnMouseDown relies on and which
            // keyboard shortcuts need.
            SetStyle(ControlStyles.Selectable, true);
            SetStyle(ControlStyles.Opaque, true); // No erased background
            SetStyle(ControlStyles.SupportsTransparentBackColor, false); // No erased background
            AllowDrop = true;
            ReadOnly = false;
            scrollbarHandling = new ScrollbarHandling(this);
        }

        protected override void Dispose(bool disposing)
        {
            // toolTipManager is set to null after disposal, so a second Dispose call skips it.
            if (disposing && toolTipManager != null)
            {
                toolTipManager.Dispose();
                toolTipManager = null;
            }
            base.Dispose(disposing);
        }

        public bool ReadOnly
        {
            get;
            set;
        }

        /// <summary>
        /// Delegates to the Time helper, which owns the playhead value.
        /// </summary>
        public double CurrentTime
        {
            get { return Time.CurrentTime; }
            set { Time.CurrentTime = value; }
        }
        [DefaultValue(true)]
        public bool SnapCurrentTimeToUnits
        {
            get { return snapCurrentTimeToUnits; }
            set
            {
                snapCurrentTimeToUnits = value;
            }
        }
        /// <summary>
        /// Reads and writes the Time helper's FPS_DEPRECATED value, so snap steps per second and
        /// frames per second are the same number.
        /// </summary>
        public int SnapStepsPerSecond
        {
            get { return sequenceTime.FPS_DEPRECATED; }
            set { sequenceTime.FPS_DEPRECATED = value; }
        }
        /// <summary>
        /// Passing null to UpdateTrackItemEditorSizes recomputes the sizes of the track item
        /// editors.
        /// </summary>
        public void InvalidateTrackItemEditors()
        {
            TrackItemEditors.UpdateTrackItemEditorSizes(null);
        }

        public Time Time
        {
            get { return sequenceTime; }
        }

        /// <summary>
        /// Converts a horizontal offset inside an item's editor into sequence time. The item's
        /// start is turned into a floored client pixel, edx is added, and the sum is converted
        /// back. For example, if the start maps to x=120 and edx=30, the result is the time at
        /// pixel 150, or with snaptoframe the start of the frame floored from pixel 150.
        /// </summary>
        public double ItemEditorTime(ITrackItem item, int edx, bool snaptoframe)
        {
            int x = Time.SecondsToClientPixelXFloor(item.Start) + edx;
            if (snaptoframe)
            {
                return Time.FrameToSeconds_DEPRECATED(Time.ClientPixelXToFrameFloor(x));
            }
            return Time.ClientPixelXToSeconds(x);
        }

        /// <summary>
        /// Swapping sequences disposes the old TrackLayout and clears the selection before the new
        /// one is attached. The player is rebound even when the value is null, and a new layout is
        /// built only for a non-null sequence. OnNodesChanged then resets hit-test data and the
        /// scrollbar.
        /// </summary>
        public ISequence Sequence
        {
            get { return mSequence; }
            set
            {
                if (mSequence != null)
                {
                    mLayout.Dispose();
                    mLayout = null;

                    selection.Clear();
                }
                mSequence = value;
                if (sequencePlayer != null)
                {
                    sequencePlayer.BindToSequence(mSequence, this);
                }
                if (mSequence != null)
                {
                    mLayout = new TrackLayout(this, mSequence);
                }
                OnNodesChanged();
            }
        }

        /// <summary>
        /// Can be assigned only once (asserted). It is bound right away to the current sequence,
        /// and the Sequence setter rebinds it on every later change.
        /// </summary>
        [Browsable(false), DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public ISequencePlayer SequencePlayer
        {
            get { return sequencePlayer; }
            set
            {
                G2Debug.Assert(sequencePlayer == null);
                sequencePlayer = value;
                sequencePlayer.BindToSequence(mSequence, this);
            }
        }

        public void ExpandAll()
        {
            TrackLayout.ExpandAll();
        }

        public void SetExpandState(ISequenceNode node, bool bExpanded)
        {
            TrackLayout.SetExpanded(node, bExpanded, false);
        }

        public Selection Selection
        {
            get { return selection; }
        }

        public bool AllowItemOverlaps
        {
            get;
            set;
        }

        /// <summary>
        /// Every assignment raises StateChanged with the old and new values, even when they are
        /// equal.
        /// </summary>
        public SequenceControlState State
        {
            get { return state; }
            private set
            {
                var oldState = state;
                state = value;
                if (StateChanged != null)
                {
                    StateChanged(oldState, state);
                }
            }
        }

        /// <summary>
        /// True from EnterActiveState until ReturnToIdleState completes.
        /// </summary>
        public bool IsInsideActiveState
        {
            get { return state != SequenceControlState.Idle; }
        }

        public Timeline Timeline
        {
            get { return timeline; }
        }

        /// <summary>
        /// This and the filter methods below do nothing while no sequence is attached, because
        /// mLayout is then null.
        /// </summary>
        public void RefreshVisibleNodes()
        {
            if (mLayout != null)
                mLayout.RefreshVisibleNodes();
        }

        public void ClearSearchFilter()
        {
            if (mLayout != null)
                mLayout.ClearSearchFilter();
        }

        public void AddSearchFilter(string trackName)
        {
            if (mLayout != null)
                mLayout.AddSearchFilter(trackName);
        }

        public void ClearTrackFilter()
        {
            if (mLayout != null)
                mLayout.ClearTrackFilter();
        }

        public void AddTrackFilter(string trackName)
        {
            if (mLayout != null)
                mLayout.AddTrackFilter(trackName);
        }

        public void AddNodeFilter(string nodeName)
        {
            if (mLayout != null)
                mLayout.AddNodeFilter(nodeName);
        }

        public void RemoveNodeFilter(string nodeName)
        {
            if (mLayout != null)
                mLayout.RemoveNodeFilter(nodeName);
        }

        public void ResetItemZoom(ITrackItem item)
        {
            TrackItemEditors.InitializeTrackItemZoomInfo(item);
        }

        /// <summary>
        /// Fills the view with one item. The timeline is zoomed to exactly the item's time span,
        /// and the item's track is made as tall as the visible tracks area. The control then
        /// scrolls vertically to the item's top.
        /// </summary>
        public void MaximizeItem(ITrackItem item)
        {
            Timeline.ZoomToTimeRange(item.Start, item.Start + item.Length);
            TrackLayout.SetTrackHeight(item.Track, TrackLayout.TracksRect.Height);
            Rectangle itemRectAbsolute = TrackLayout.GetItemRectAbsolute(item, false);
            // The scrollbar range is refreshed after the height change so the scroll target can
            // fall inside it.
            ScrollbarHandling.UpdateScrollbarBounds();
            ScrollbarHandling.VScrollTo(itemRectAbsolute.Top);
        }

        public void SetTrackHeight(ITrack track, int height)
        {
            TrackLayout.SetTrackHeight(track, height);
        }

        public Rectangle GetItemRect(ITrackItem item)
        {
            return TrackLayout.GetItemRect(item, false);
        }

        #region Internals

        internal IEnumerable<ITrackItem> AllTrackItems
        {
            get { return TrackItems.ItemsFlatList; }
        }

        internal TrackLayout TrackLayout
        {
            get { return mLayout; }
        }

        internal TrackItems TrackItems
        {
            get { return trackItems; }
        }

        internal ScrollbarHandling ScrollbarHandling
        {
            get { return scrollbarHandling; }
        }

        internal HitTester HitTester
        {
            get { return hitTester; }
        }

        internal TrackHeaders TrackHeaders
        {
            get { return trackHeaders; }
        }

        internal InplaceEditing InplaceEditing
        {
            get { return inplaceEditing; }
        }

        internal Painter Painter
        {
            get { return painter; }
        }

        internal DragScrolling DragScrolling
        {
            get { return dragScrolling; }
        }

        internal TrackItemEditors TrackItemEditors
        {
            get { return trackItemEditors; }
        }

        /// <summary>
        /// The cached hit-test result may refer to nodes that no longer exist or have moved, so it
        /// is cleared before the scrollbar range is recomputed and a repaint is queued.
        /// </summary>
        internal void OnNodesChanged()
        {
            mHitTestInfo.Clear();
            ScrollbarHandling.UpdateScrollbar();
            Invalidate();
        }

        internal VScrollBar VScrollbar
        {
            get { return ScrollbarHandling.VScrollbar; }
        }

        internal ContextMenus ContextMenus
        {
            get { return contextMenus; }
        }

        #endregion

        #region Overriden methods

        protected override Size DefaultSize
        {
            get { return new Size(500, 200); }
        }

        /// <summary>
        /// Scrollbar bounds are laid out first, then its range and value are updated for the new
        /// client size.
        /// </summary>
        protected override void OnSizeChanged(EventArgs e)
        {
            ScrollbarHandling.UpdateScrollbarBounds();
            ScrollbarHandling.UpdateScrollbar();
            base.OnSizeChanged(e);
        }

        protected override void OnEnter(EventArgs e)
        {
            Invalidate(); // Part of the border is the focus cue and needs to be invalidated when the control focus changes.
            base.OnEnter(e);
        }

        protected override void OnLeave(EventArgs e)
        {
            Invalidate(); // Part of the border is the focus cue and needs to be invalidated when the control focus changes.
            base.OnLeave(e);
        }

        internal bool Alt
        {
            get;
            private set;
        }

        internal bool Shift
        {
            get;
            private set;
        }

        internal bool Ctrl
        {
            get;
            private set;
        }

        internal bool NoModifier
        {
            get;
            private set;
        }
        #endregion

        /// <summary>
        /// Returns true when there are no subscribers. Otherwise it returns the handler's answer,
        /// and with several handlers a multicast delegate returns only the last one's result. A
        /// false result vetoes the change.
        /// </summary>
        public bool RaiseBeginningChanges(string description, IEnumerable<object> candidatesForChanges)
        {
            return (BeginningChanges == null || BeginningChanges(description, candidatesForChanges));
        }

        /// <summary>
        /// Same as the overload above, but passes an empty candidate list.
        /// </summary>
        public bool RaiseBeginningChanges(string description)
        {
            return (BeginningChanges == null || BeginningChanges(description, new List<object>()));
        }

        public void RaiseEndedChanges()
        {
            if (EndedChanges != null)
            {
                EndedChanges();
            }
        }

        /// <summary>
        /// Focus is taken first so keyboard shortcuts reach the control after a click. The modifier
        /// flags are captured once per press, for handlers that read Shift, Ctrl, Alt or NoModifier
        /// later.
        /// </summary>
        protected override void OnMouseDown(MouseEventArgs e)
        {
            if (!Focused)
            {
                Focus();
            }
            Shift = (Control.ModifierKeys & Keys.Shift) != 0;
            Ctrl = (Control.ModifierKeys & Keys.Control) != 0;
            Alt = (Control.ModifierKeys & Keys.Alt) != 0;
            NoModifier = !Shift && !Ctrl && !Alt;

            // Presses during an active state are ignored here. Otherwise a fresh hit test is
            // dispatched to a MouseDownHandler, which may call EnterActiveState.
            if (state == SequenceControlState.Idle)
            {
                mHitTestInfo.Clear();
                hitTester.HitTest(e.Location, ref mHitTestInfo);

                MouseDownHandler mdh = new MouseDownHandler(this);
                mdh.OnMouseDown(e, mHitTestInfo.Area);
            }
            base.OnMouseDown(e);
        }

        /// <summary>
        /// Switches from Idle into a mouse-driven state. It starts an activity, publishes the new
        /// State, and takes mouse capture so moves and the release arrive even outside the control.
        /// It then builds the state object, and ResizingItemState is the only one built without the
        /// press position.
        /// </summary>
        internal void EnterActiveState(SequenceControlState newState, Point mousePos)
        {
            G2Debug.Assert(state == SequenceControlState.Idle);
            G2Debug.Assert(newState != SequenceControlState.Idle);
            G2Debug.Assert(activeState == null);
            G2Debug.Assert(!ActiveStateIsExecuting);

            string commandName = newState.ToString();

            // Paired with EndActivity in ReturnToIdleState.
            activityCounter.StartActivity(commandName);

            // Capture is taken before the state object is built, so a capture loss during its
            // construction can be seen at the check below.
            State = newState;
            Capture = true;
            switch (state)
            {
                case SequenceControlState.Panning:
                    activeState = new ActiveStates.PanningState(this, mousePos);
                    break;
                case SequenceControlState.Zooming:
                    activeState = new ActiveStates.ZoomingState(this, mousePos);
                    break;
                case SequenceControlState.MovingActualTime:
                    activeState = new ActiveStates.MovingActualTimeState(this, mousePos);
                    break;
                case SequenceControlState.AdjustingPlayRange:
                    activeState = new ActiveStates.AdjustingPlayRangeState(this, mousePos);
                    break;
                case SequenceControlState.ResizingTrackHeaders:
                    activeState = new ActiveStates.SizingTrackHeadersState(this, mousePos);
                    break;
                case SequenceControlState.ResizingTrack:
                    activeState = new ActiveStates.SizingTrackState(this, mousePos);
                    break;
                case SequenceControlState.MovingTrackHeader:
                    activeState = new ActiveStates.MovingTrackHeaderState(this, mousePos);
                    break;
                case SequenceControlState.DraggingItems:
                    activeState = new ActiveStates.DraggingItemsState(this, mousePos);
                    break;
                case SequenceControlState.SelectingItems:
                    activeState = new ActiveStates.SelectingItemsState(this, mousePos);
                    break;
                case SequenceControlState.ZoomingItemEditor:
                    activeState = new ActiveStates.ZoomingItemEditorState(this, mousePos);
                    break;
                case SequenceControlState.PanningItemEditor:
                    activeState = new ActiveStates.PanningItemEditorState(this, mousePos);
                    break;
                case SequenceControlState.MovingHandles:
                    activeState = new ActiveStates.MovingHandlesState(this, mousePos);
                    break;
                case SequenceControlState.SelectingHandles:
                    activeState = new ActiveStates.SelectingHandlesState(this, mousePos);
                    break;
                case SequenceControlState.ResizingItem:
                    activeState = new ActiveStates.ResizingItemState(this);
                    break;
                default:
                    G2Debug.Fail("Unhandled state case");
                    break;
            }

            // The edit is dropped at once if a BeginningChanges handler vetoes it or if capture
            // was lost in the meantime, for example because a handler opened a dialog.
            if (!RaiseBeginningChanges(activeState.CommandName) || !Capture)
            {
                ReturnToIdleState();
            }
            Invalidate();
        }

        /// <summary>
        /// The active state finishes its work in OnMouseUp while the executing flag is set. A
        /// capture loss during that call is therefore deferred instead of tearing the state down
        /// mid-call.
        /// </summary>
        protected override void OnMouseUp(MouseEventArgs e)
        {
            if (activeState != null)
            {
                ActiveStateIsExecuting = true;
                activeState.OnMouseUp();
                ActiveStateIsExecuting = false;
            }
            ReturnToIdleState();
            base.OnMouseUp(e);
        }

        /// <summary>
        /// With no active state, hovering only refreshes hit-test results and hover feedback.
        /// </summary>
        protected override void OnMouseMove(MouseEventArgs e)
        {
            if (e.Button == MouseButtons.None && IsInsideActiveState)//need to be reset to normal because of some kind of bug caused by modal dialog.
            {
                ReturnToIdleState();
            }

            if (activeState != null)
            {
                ActiveStateIsExecuting = true;
                activeState.OnMouseMove(e);
                ActiveStateIsExecuting = false;
            }
            else
            {
                #region Inactive actions
                // oldHitTestInfo is compared with the fresh result below, so enter/leave
                // notifications and repaints happen only on change.
                HitTestInfo oldHitTestInfo = mHitTestInfo;
                {
                    mHitTestInfo.Clear();

                    // ohasumairu keeps the hit tester's HoverGroup from before HitTest, to detect
                    // whether the hover group changed during this move.
                    var ohasumairu = hitTester.HoverGroup;

                    hitTester.HitTest(e.Location, ref mHitTestInfo);

                    UpdateCursor();

                    // When the pointer moves from one item to another, the old item's editor gets
                    // MouseLeave before the new one gets MouseEnter. Items without an editor are
                    // skipped.
                    if (oldHitTestInfo.EnclosingItem != mHitTestInfo.EnclosingItem)
                    {
                        if (oldHitTestInfo.EnclosingItem != null && oldHitTestInfo.EnclosingItem.Editor != null)
                        {
                            oldHitTestInfo.EnclosingItem.Editor.MouseLeave();
                        }
                        if (mHitTestInfo.EnclosingItem != null && mHitTestInfo.EnclosingItem.Editor != null)
                        {
                            mHitTestInfo.EnclosingItem.Editor.MouseEnter();
                        }
                    }

                    // The whole control is repainted when the hover group changes. Otherwise it is
                    // repainted only when the pointer enters or leaves the title area splitter;
                    // other area changes only update the cursor.
                    if (ohasumairu != hitTester.HoverGroup)
                    {
                        Invalidate();
                    }
                    else
                        if (oldHitTestInfo.Area != mHitTestInfo.Area)
                        {
                            if (oldHitTestInfo.Area == HitTestArea.TitleAreaSplitter || mHitTestInfo.Area == HitTestArea.TitleAreaSplitter)
                            {
                                Invalidate();
                            }
                        }

                    // Handle hover and the tooltip are updated on every move, even when the area
                    // did not change.
                    UpdateHandles(oldHitTestInfo, mHitTestInfo);
                    toolTipManager.UpdateTooltip(mHitTestInfo);
                }
                #endregion
            }
            base.OnMouseMove(e);
        }

        private void SelectionOnChanged(IReadOnlyCollection<ISelectionItem> selectedItems)
        {
            Invalidate();
        }

        /// <summary>
        /// Leaves the active state in a fixed order. The state object is disposed, the activity
        /// ends, State returns to Idle, capture is released and EndedChanges is raised. Releasing
        /// capture raises OnMouseCaptureChanged, which calls back into this method. The
        /// changingToNormalState flag and the Idle check make that nested call return at once.
        /// </summary>
        private void ReturnToIdleState()
        {
            if (changingToNormalState)
                return;//avoid recursive call of this method.

            if (state == SequenceControlState.Idle)
                return;

            // A capture change can arrive between setting State and creating activeState in
            // EnterActiveState; in that case there is nothing to tear down yet.
            if (activeState == null)//not entered to active state yet
                return;

            try
            {
                //avoid recursive call of this method.
                changingToNormalState = true;

                G2Debug.Assert(!ActiveStateIsExecuting);

                activeState.Dispose();
                activeState = null;

                activityCounter.EndActivity();

                State = SequenceControlState.Idle;
                Invalidate();
                Capture = false;
                RaiseEndedChanges();
            }
            finally
            {
                changingToNormalState = false;
            }
        }

        /// <summary>
        /// Maps the hovered area to a cursor. Both ends of the play range and the playhead knob use
        /// a horizontal resize cursor, and item ends use a vertical split.
        /// </summary>
        private void UpdateCursor()
        {
            switch (mHitTestInfo.Area)
            {
                case HitTestArea.ActualTimeKnob:
                    Cursor = Cursors.SizeWE;
                    break;
                case HitTestArea.TitleAreaSplitter:
                    Cursor = Cursors.VSplit;
                    break;
                case HitTestArea.TitleAreaTrackBottom:
                case HitTestArea.TrackBottom:
                    Cursor = Cursors.HSplit;
                    break;
                case HitTestArea.TitleAreaExpandNodeButton:
                case HitTestArea.TrackItemHandle:
                    Cursor = Cursors.Hand;
                    break;
                case HitTestArea.PlayRangeStart:
                case HitTestArea.PlayRangeEnd:
                    Cursor = Cursors.SizeWE;
                    break;
                case HitTestArea.TrackItemEnd:
                    Cursor = Cursors.VSplit;
                    break;
                default:
                    Cursor = Cursors.Arrow;
                    break;
            }
        }

        /// <summary>
        /// Sends hover events to item handles. The previous handle gets OnMouseLeave and the new
        /// one OnMouseEnter only when the handle object changes. Each handle gets them only if it
        /// asks for mouse-over events. OnMouseMove goes to the hovered handle on every call if it
        /// asks for moves.
        /// </summary>
        private void UpdateHandles(HitTestInfo oldhti, HitTestInfo newhti)
        {
            if (oldhti.Area == HitTestArea.TrackItemHandle && !ReferenceEquals(newhti.Handle, oldhti.Handle))
            {
                if (oldhti.Handle.DoesHandleMouseOver())
                    oldhti.Handle.OnMouseLeave();
            }
            if (newhti.Area == HitTestArea.TrackItemHandle)
            {
                if (!ReferenceEquals(newhti.Handle, oldhti.Handle))
                {
                    if (newhti.Handle.DoesHandleMouseOver())
                        newhti.Handle.OnMouseEnter();
                }
                if (newhti.Handle.DoesHandleMouseMove())
                {
                    // The position is made relative to the item's rectangle. For example, a
                    // pointer at (250, 80) over an item whose rect starts at (200, 60) gives (50,
                    // 20).
                    Rectangle i = TrackLayout.GetItemRect(newhti.Handle.Editor.Item, false);
                    Point p = newhti.Pos;
                    p.Offset(-i.Left, -i.Top);
                    newhti.Handle.OnMouseMove(p);
                }
            }
        }

        /// <summary>
        /// When capture is lost while an active state's handler is running, returning to Idle is
        /// only flagged. The ActiveStateIsExecuting setter performs it once the handler returns.
        /// Otherwise the control returns to Idle right away.
        /// </summary>
        protected override void OnMouseCaptureChanged(EventArgs e)
        {
            if (!Capture)
            {
                if (ActiveStateIsExecuting)
                {
                    returnToIdleStateWhenPossible = true;
                }
                else
                {
                    ReturnToIdleState();
                }
            }
            base.OnMouseCaptureChanged(e);
        }

        /// <summary>
        /// An empty HitTestInfo is passed as the new result, so a hovered handle receives
        /// OnMouseLeave when the pointer leaves the control.
        /// </summary>
        protected override void OnMouseLeave(EventArgs e)
        {
            Cursor = Cursors.Arrow;
            UpdateHandles(mHitTestInfo, new HitTestInfo());
            base.OnMouseLeave(e);
        }

        /// <summary>
        /// Wheel input is used only while Idle, and the branches are checked in order: Shift or a
        /// header area scrolls vertically, Ctrl or Alt over an item zooms or pans its editor, and
        /// anything else zooms the timeline.
        /// </summary>
        protected override void OnMouseWheel(MouseEventArgs e)
        {
            if (State == SequenceControlState.Idle)
            {
                if ((Control.ModifierKeys & Keys.Shift) != 0 ||
                    mHitTestInfo.Area == HitTestArea.TitleAreaTrackBottom ||
                    mHitTestInfo.Area == HitTestArea.TrackTitleArea ||
                    mHitTestInfo.Area == HitTestArea.GroupTitleArea ||
                    mHitTestInfo.Area == HitTestArea.TitleAreaIndent ||
                    mHitTestInfo.Area == HitTestArea.TitleAreaExpandNodeButton)
                {
                    // Scrolling applies only below the timeline ruler and when there is something
                    // to scroll.
                    if (e.Y > TrackLayout.TimeLineRect.Bottom && ScrollbarHandling.VScrollbar.Enabled)
                    {
                        // One standard notch (Delta 120) moves the scrollbar up by 24 units, and a
                        // downward notch moves it down by 24.
                        ScrollbarHandling.VScrollTo(ScrollbarHandling.VScrollbar.Value - e.Delta / 5);
                    }
                }
                else if ((Control.ModifierKeys & Keys.Control) != 0)
                {
                    if (mHitTestInfo.Area == HitTestArea.TrackItem || mHitTestInfo.Area == HitTestArea.TrackItemHandle)
                    {
                        // A one-shot active state: it is entered, applied once and left again, so
                        // the zoom is wrapped in BeginningChanges/EndedChanges like a drag would
                        // be.
                        EnterActiveState(SequenceControlState.ZoomingItemEditor, e.Location);
                        // ActiveState is null here when a BeginningChanges handler vetoed the
                        // change and EnterActiveState already returned to Idle.
                        if (ActiveState != null)
                        {
                            ActiveStateIsExecuting = true;
                            ((ActiveStates.ZoomingItemEditorState)ActiveState).ZoomItemEditor(-e.Delta * .25);
                            ActiveStateIsExecuting = false;
                        }
                        ReturnToIdleState();
                    }
                }
                else if ((Control.ModifierKeys & Keys.Alt) != 0)
                {
                    if (mHitTestInfo.Area == HitTestArea.TrackItem || mHitTestInfo.Area == HitTestArea.TrackItemHandle)
                    {
                        // Same one-shot pattern as the Ctrl branch. One notch (Delta 120) pans the
                        // item editor by 30.
                        EnterActiveState(SequenceControlState.PanningItemEditor, e.Location);
                        if (ActiveState != null)
                        {
                            ActiveStateIsExecuting = true;
                            ((ActiveStates.PanningItemEditorState)ActiveState).PanItemEditor(e.Delta * .25);
                            ActiveStateIsExecuting = false;
                        }
                        ReturnToIdleState();
                    }
                }
                else
                {
                    // The zoom is centred on the pointer's X. One notch passes a drag delta of 60
                    // to DragDeltaToFactor.
                    Timeline.ZoomTimeLine(e.X, Timeline.DragDeltaToFactor(e.Delta * .5));
                }
            }
            base.OnMouseWheel(e);
        }

        /// <summary>
        /// Dispatches on the hit area stored by the last move or press, not on e.Location. Other
        /// areas do nothing.
        /// </summary>
        protected override void OnMouseDoubleClick(MouseEventArgs e)
        {
            switch (mHitTestInfo.Area)
            {
                case HitTestArea.TitleAreaSplitter:
                    TrackHeaders.TrackTitleAreaSplitterDoubleClick(e);
                    break;
                case HitTestArea.TrackBottom:
                    TrackHeaders.TrackBottomDoubleClick(e);
                    break;
                case HitTestArea.TrackItemHandle:
                    TrackItemEditors.TrackItemHandleDoubleClick(e);
                    break;
                case HitTestArea.TrackItem:
                    TrackItems.TrackItemDoubleClick(e);
                    break;
                case HitTestArea.TrackBackground:
                    TrackItems.TrackBackgroundDoubleClick(e);
                    break;
            }
            base.OnMouseDoubleClick(e);
        }

        /// <summary>
        /// Repeat count and key state are ignored, so an auto-repeated key runs its command again
        /// on each repeat.
        /// </summary>
        public bool HandleShortcutKeyDown(Keys keys, int repeatCount, bool wasKeyDown)
        {
            return HandleShortcutKey(keys);
        }

        public bool HandleShortcutKeyUp(Keys keys)
        {
            return false;
        }

        /// <summary>
        /// Only key-down events are requested, and HandleShortcutKeyUp always declines.
        /// </summary>
        public KeyboardShortcutScopeEventType SupportedEvents
        {
            get { return KeyboardShortcutScopeEventType.eKEY_DOWN; }
        }

        /// <summary>
        /// Returns true only when a key was handled, so unhandled keys can go to other scopes.
        /// Shortcuts are refused during a mouse-driven state and while CurrentOperations reports
        /// user operations.
        /// </summary>
        public bool HandleShortcutKey(Keys keys)
        {
            if (IsInsideActiveState)
                return false;
            if (CurrentOperations.HasUserOperations)
                return false;

            switch (keys)
            {
                case Keys.I:
                    InsertNewObject();
                    break;
                case Keys.End:
                    Timeline.SlideToPlayEnd();
                    break;
                case Keys.Home:
                    Timeline.SlideToPlayStart();
                    break;
                // Keys values combine a key code with modifier flags, so Home with Shift is a
                // different case from plain Home.
                case Keys.Home | Keys.Shift:
                    Timeline.SlideToActual();
                    break;
                case Keys.L:
                    LockSelection();
                    break;
                case Keys.L | Keys.Shift:
                    UnlockSelection();
                    break;
                case Keys.G:
                    GroupSelection();
                    break;
                case Keys.G | Keys.Shift:
                    UngroupSelection();
                    break;
                case Keys.Home | Keys.Control:
                    Timeline.SlideToItemsStart();
                    break;
                case Keys.End | Keys.Control:
                    Timeline.SlideToItemsEnd();
                    break;
                case Keys.Add:
                case Keys.Oemplus:
                    ChangeItemLoop(1);
                    break;
                case Keys.Subtract:
                case Keys.OemMinus:
                    ChangeItemLoop(-1);
                    break;
                case Keys.Multiply:
                    // Int32.MaxValue is a sticky loop count: ChangeItemLoop leaves it unchanged.
                    SetItemLoop(Int32.MaxValue);
                    break;
                case Keys.Divide:
                    SetItemLoop(1);
                    break;
                case Keys.F2:
                    EditText();
                    break;
                case Keys.F2 | Keys.Control:
                    EditComment();
                    break;
                case Keys.Delete:
                    DeleteSelection();
                    break;
                default:
                    return false;
            }
            return true;
        }

        #region Drag & drop

        private Point mDropPos = Point.Empty;
        private string[] dropNodeLabels;
        internal string[] DropNodeLabels
        {
            get { return dropNodeLabels; }
        }

        private ISequenceNode dropUnderNode;
        internal ISequenceNode DropUnderNode
        {
            get { return dropUnderNode; }
        }

        internal Point DropPos
        {
            get { return mDropPos; }
        }

        internal DropTargetType DropTargetType
        {
            get { return dropTargetType; }
        }

        internal ITrack DropOverTrack
        {
            get { return dropOverTrack; }
        }

        internal TrackItemCreateInfo DropInfo
        {
            get { return dropInfo; }
        }
        #endregion

        /// <summary>
        /// Clears drop feedback when a drag leaves the control. It repaints only if something was
        /// being targeted.
        /// </summary>
        protected override void OnDragLeave(EventArgs e)
        {
            if (dropTargetType != DropTargetType.Nothing)
            {
                if (dropInfo != null)
                {
                    dropInfo = null;
                    dropOverTrack = null;
                }
                dropUnderNode = null;
                dropTargetType = DropTargetType.Nothing;
                Invalidate();
            }
            base.OnDragLeave(e);
        }

        /// <summary>
        /// Works out the drop target again on every drag event. Over the tracks area the target is
        /// the track under the pointer. Over the headers area it is a node that accepts new nodes
        /// from the drag. It then sets the drag effect and repaints only when the feedback may have
        /// changed. The prev values keep the previous event's target for that comparison.
        /// </summary>
        protected override void OnDragOver(DragEventArgs drgevent)
        {
            if (mSequence == null)
            {
                drgevent.Effect = DragDropEffects.None;
                return;
            }

            // Drag coordinates arrive in screen space and are converted to client coordinates.
            mDropPos = PointToClient(new Point(drgevent.X, drgevent.Y));
            ITrack prevDropOverTrack = dropOverTrack;
            TrackItemCreateInfo prevDropInfo = dropInfo;
            ISequenceNode prevDropUnderNode = dropUnderNode;
            DropTargetType prevDropTargetType = dropTargetType;

            dropTargetType = DropTargetType.Nothing;

            Rectangle tracksRect = TrackLayout.TracksRect;
            if (tracksRect.Contains(mDropPos))
            {
                // Only the Y coordinate picks the row. A group row leaves the target as Nothing.
                ISequenceNode nodeUnderCursor = hitTester.GetNodeAtY(mDropPos.Y);

                if (nodeUnderCursor is ITrack)
                {
                    dropOverTrack = (ITrack)nodeUnderCursor;
                    dropInfo = dropOverTrack.CreateItemInfoFromDrag(drgevent);
                    dropTargetType = DropTargetType.Track;
                }
            }
            else if (TrackLayout.TrackHeadersRect.Contains(mDropPos))
            {
                // The header area is hit-tested with a local HitTestInfo, so the hover result in
                // mHitTestInfo is left untouched.
                HitTestInfo hti = new HitTestInfo();
                ISequenceNode nodeToInsertDragInfo = null;
                switch (hitTester.HitTest(mDropPos, ref hti))
                {
                    case HitTestArea.GroupTitleArea:
                    case HitTestArea.TrackTitleArea:
                    case HitTestArea.TitleAreaExpandNodeButton:
                    case HitTestArea.TitleAreaIndent:
                    case HitTestArea.TrackBottom:
                        nodeToInsertDragInfo = hti.Node;
                        break;
                    // Empty space below the headers targets the sequence itself, which means
                    // inserting at the top level.
                    case HitTestArea.TitleAreaEmptySpace:
                        nodeToInsertDragInfo = mSequence;
                        break;
                }
                if (nodeToInsertDragInfo != null)
                {
                    // CanCreateNodesFromDrag is asked only when the node under the pointer
                    // changes. While the pointer stays on the same accepted node, the earlier
                    // answer and dropNodeLabels are reused. After a Nothing target
                    // prevDropUnderNode is null, so the node is always asked again.
                    if (nodeToInsertDragInfo != prevDropUnderNode)
                    {
                        dropNodeLabels = null;
                        // The hovered node is asked first. If it declines, or the pointer is over
                        // empty space, the sequence is asked as a fallback.
                        if (nodeToInsertDragInfo != mSequence)
                        {
                            if (nodeToInsertDragInfo.CanCreateNodesFromDrag(drgevent, ref dropNodeLabels))
                            {
                                G2Debug.Assert(dropNodeLabels != null && dropNodeLabels.Length > 0);
                                dropTargetType = DropTargetType.NodeHeader;
                                dropUnderNode = nodeToInsertDragInfo;
                            }
                        }
                        if (dropTargetType == DropTargetType.Nothing)
                        {
                            if (mSequence.CanCreateNodesFromDrag(drgevent, ref dropNodeLabels))
                            {
                                G2Debug.Assert(dropNodeLabels != null && dropNodeLabels.Length > 0);
                                dropTargetType = DropTargetType.NodeHeader;
                                dropUnderNode = mSequence;
                            }
                        }
                    }
                    else
                    {
                        dropTargetType = DropTargetType.NodeHeader;
                    }
                }
            }

            // The pointer X is converted to time and quantized, and the track decides whether the
            // drop is allowed there. If the source set no effect, an allowed drop defaults to
            // Copy.
            if (dropTargetType == DropTargetType.Track)
            {
                dropUnderNode = null;

                double time = Time.ClientPixelXToSeconds(mDropPos.X);
                time = Time.QuantizeTimeSeconds(time);
                bool result = dropOverTrack.CanDragObjectTo(dropInfo, drgevent, time);
                if (!result)
                {
                    drgevent.Effect = DragDropEffects.None;
                }
                else
                {
                    if (drgevent.Effect == DragDropEffects.None)
                    {
                        drgevent.Effect = DragDropEffects.Copy;
                    }
                }
                Invalidate();
            }
            else if (dropTargetType == DropTargetType.NodeHeader)
            {
                dropOverTrack = null;
                dropInfo = null;
                // Node-header drops default to Link when the source set no effect.
                if (drgevent.Effect == DragDropEffects.None)
                {
                    drgevent.Effect = DragDropEffects.Link;
                }

                // A sequence-level target is repainted on every event, and a node target only when
                // it changes.
                if (dropUnderNode != prevDropUnderNode || dropUnderNode == mSequence)//再描画が必要
                {
                    Invalidate();
                }
            }
            else
            {
                dropOverTrack = null;
                dropInfo = null;
                dropUnderNode = null;
                drgevent.Effect = DragDropEffects.None;

                // Repaints only if there was something to clear, so moving over an invalid area
                // does not repaint on every event.
                if (dropTargetType != prevDropTargetType || !ReferenceEquals(prevDropInfo, dropInfo) || prevDropOverTrack != null || prevDropUnderNode != null)//再描画が必要
                {
                    Invalidate();
                }
            }
            base.OnDragOver(drgevent);
        }

        /// <summary>
        /// Uses the target chosen by the last OnDragOver. The new item or nodes are selected, and
        /// all drop state is reset afterwards whatever the outcome.
        /// </summary>
        protected override void OnDragDrop(DragEventArgs drgevent)
        {
            if (dropTargetType == DropTargetType.Track)
            {
                // DropObject may return null. In that case the selection and zoom are left as they
                // were.
                ITrackItem newItem = dropOverTrack.DropObject(dropInfo, drgevent);
                if (newItem != null)
                {
                    selection.Set(newItem);
                    TrackItemEditors.InitializeTrackItemZoomInfo(newItem);
                }
            }
            else if (dropTargetType == DropTargetType.NodeHeader)
            {
                ISequenceNode[] newNodes = dropUnderNode.CreateNodesFromDrag(drgevent);
                if (newNodes != null && newNodes.Length > 0)
                {
                    // Each new node is inserted before the node that was first before the drop.
                    // The new nodes therefore end up at the top in array order: dropping A and B
                    // above existing F gives A, B, F. With no subnodes, null is passed as the
                    // anchor.
                    ISequenceNode insertBefore = dropUnderNode.SubNodes.IsEmpty() ? null : NxEnum.First(dropUnderNode.SubNodes);

                    foreach (ISequenceNode node in newNodes)
                    {
                        dropUnderNode.InsertNode(node, insertBefore);
                    }

                    mLayout.NodesChanged();

                    // The first new node is scrolled into view, and its ancestors are expanded,
                    // before the nodes are selected.
                    TrackHeaders.EnsureNodeVisible(newNodes[0]);

                    selection.Set(newNodes);
                }
            }

            dropOverTrack = null;
            dropInfo = null;
            dropUnderNode = null;
            dropTargetType = DropTargetType.Nothing;
            Invalidate();

            base.OnDragDrop(drgevent);
        }

        /// <summary>
        /// Locks selected nodes through the layout and selected items through TrackItems. Handle
        /// selections are ignored, and UnlockSelection follows the same rules.
        /// </summary>
        internal void LockSelection()
        {
            switch (selection.Type)
            {
                case SelectionType.Node:
                    mLayout.SetLocked(selection.Nodes, true);
                    break;
                case SelectionType.Item:
                    TrackItems.LockItems(selection.TrackItems);
                    break;
            }
        }

        internal void UnlockSelection()
        {
            switch (selection.Type)
            {
                case SelectionType.Node:
                    mLayout.SetLocked(selection.Nodes, false);
                    break;
                case SelectionType.Item:
                    TrackItems.UnlockItems(selection.TrackItems);
                    break;
            }
        }

        /// <summary>
        /// Groups only apply to items. The flag passed to GroupItems chooses between grouping and
        /// ungrouping.
        /// </summary>
        internal void GroupSelection()
        {
            if (selection.Type == SelectionType.Item)
            {
                TrackItems.GroupItems(selection.TrackItems, true);
            }
        }
        internal void UngroupSelection()
        {
            if (selection.Type == SelectionType.Item)
            {
                TrackItems.GroupItems(selection.TrackItems, false);
            }
        }

        /// <summary>
        /// Acts only when exactly one item is selected and its track accepts the loop count. The
        /// item time range is refreshed afterwards because looping changes the item's length.
        /// </summary>
        private void SetItemLoop(int loop)
        {
            if (selection.Type == SelectionType.Item && selection.Count == 1)
            {
                ITrackItem item = selection.HeadTrackItem;
                if (item.Track.CanLoopItem(item, loop))
                {
                    item.Track.LoopItem(item, loop);
                    TrackItems.UpdateItemTimeRange();
                    Invalidate();
                }
            }
        }

        private void ChangeItemLoop(int delta)
        {
            if (selection.Type == SelectionType.Item && selection.Count == 1)
            {
                ITrackItem item = selection.HeadTrackItem;
                // The count never drops below 1 and Int32.MaxValue stays fixed, which also keeps
                // LoopCount + delta from overflowing. For example, 3 becomes 4 with +1, and 1 with
                // -1 gives 1, which equals the current count, so nothing happens.
                int newLoop = item.LoopCount == Int32.MaxValue ? Int32.MaxValue : Math.Max(1, item.LoopCount + delta);
                if (newLoop != item.LoopCount && item.Track.CanLoopItem(item, newLoop))
                {
                    item.Track.LoopItem(item, newLoop);
                    TrackItems.UpdateItemTimeRange();
                    Invalidate();
                }
            }
        }


        /// <summary>
        /// Right-clicking something outside the selection first replaces the selection with that
        /// node, item or handle. Right-clicking inside it keeps a multi-selection. The menu is then
        /// chosen by the selection's type.
        /// </summary>
        internal void PopupContextMenu(Point pos)
        {
            if (!selection.Contains(mHitTestInfo.Object))
            {
                selection.Clear();

                if (mHitTestInfo.Node != null)
                {
                    TrackHeaders.UpdateNodeSelectionForMouseDown(mHitTestInfo.Node);
                }
                else if (mHitTestInfo.Item != null)
                {
                    TrackItems.ChangeItemSelection(mHitTestInfo.Item, Keys.None);
                }
                else if (mHitTestInfo.Handle != null)
                {
                    TrackItemEditors.ChangeHandleSelection(mHitTestInfo.Handle, Keys.None);
                }
            }
            // The open and close callbacks bracket the menu's lifetime as an activity.
            switch (selection.Type)
            {
                case SelectionType.Node:
                    contextMenus.PopupNodeContextMenu(pos, OnContextMenuOpened, OnContextMenuClosed);
                    break;
                case SelectionType.Item:
                    contextMenus.PopupItemContextMenu(pos, OnContextMenuOpened, OnContextMenuClosed);
                    break;
                case SelectionType.Handle:
                    contextMenus.PopupHandleContextMenu(pos, OnContextMenuOpened, OnContextMenuClosed);
                    break;
            }
        }

        private void OnContextMenuOpened()
        {
            activityCounter.StartActivity("Context menu");
        }

        private void OnContextMenuClosed()
        {
            activityCounter.EndActivity();
        }

        public void ConditionalScrollToActual(double blend)
        {
            Timeline.ConditionalScrollToActual(blend);
        }

        /// <summary>
        /// Makes a node visible. A filter that hides it is replaced by a filter on its ID. Its
        /// ancestors up to the sequence are expanded, and the view is scrolled so the node and its
        /// direct children fit.
        /// </summary>
        public void EnsureVisible(ISequenceNode node)
        {
            if (TrackLayout.IsTrackFiltered(node))
            {
                ClearTrackFilter();
                AddTrackFilter(node.ID);
            }
            for (ISequenceNode parent = node.Parent; parent != Sequence; parent = parent.Parent)
            {
                // The NoUpdate variant defers the layout rebuild to the single NodesChanged call
                // after the loop.
                TrackLayout.SetExpandedNoUpdate(parent, true, false);
            }
            TrackLayout.NodesChanged();

            int nodeTop = TrackLayout.GetVisiblePos(node);
            int nodeHeight = TrackLayout.GetHeight(node);
            // Only direct children are added to the height, and deeper expanded levels are not
            // counted.
            if (TrackLayout.GetExpanded(node))
            {
                foreach (ISequenceNode subNode in node.SubNodes)
                {
                    nodeHeight += TrackLayout.GetHeight(subNode);
                }
            }

            int viewHeight = TrackLayout.TrackHeadersRect.Height;
            // Scrolls down just enough to bring the bottom into view. For example, with top 300,
            // height 50, scroll position 100 and view height 200, 250 > 200, so it scrolls to 150.
            if (nodeTop + nodeHeight - ScrollbarHandling.VScrollPos > viewHeight)
            {
                ScrollbarHandling.VScrollTo(nodeTop + nodeHeight - viewHeight);
            }
            // Checked second, so for a node taller than the view the top is aligned last.
            if (nodeTop < ScrollbarHandling.VScrollPos)
            {
                ScrollbarHandling.VScrollTo(nodeTop);
            }
        }

        private void EditText()
        {
            if (selection.Type == SelectionType.Node)
            {
                TrackHeaders.EditSelectedNodeName();
            }
        }

        private void EditComment()
        {
            if (selection.Type == SelectionType.Node)
            {
                TrackHeaders.EditSelectedNodeComment();
            }
        }

        /// <summary>
        /// Handles need to be deletable and their item unlocked, and items need to pass
        /// IsItemLockedEx. Each node's parent must allow deleting it. An empty handle, item or node
        /// selection passes, and any other selection type fails.
        /// </summary>
        internal bool CanDeleteSelection()
        {
            switch (selection.Type)
            {
                case SelectionType.Handle:
                    foreach (ITrackItemHandle hdl in selection.Handles)
                    {
                        if (!hdl.IsDeletable())
                            return false;

                        if (TrackItems.IsItemLocked(hdl.Editor.Item))
                            return false;
                    }
                    return true;
                case SelectionType.Item:
                    if (selection.Items.Cast<ITrackItem>().Any(item => TrackItems.IsItemLockedEx(item)))
                    {
                        return false;
                    }
                    return true;
                case SelectionType.Node:
                    return selection.Nodes.All(node => node.Parent.CanDeleteChildNode(node));
            }
            return false;
        }

        /// <summary>
        /// Checks deletability first, then lets BeginningChanges veto, and deletes by selection
        /// type.
        /// </summary>
        public void DeleteSelection()
        {
            if (CanDeleteSelection())
            {
                if (RaiseBeginningChanges("Delete Selection"))
                {
                    switch (selection.Type)
                    {
                        case SelectionType.Node:
                            DeleteNodes(selection.Nodes);
                            break;
                        case SelectionType.Item:
                            DeleteItems(selection.TrackItems);
                            break;
                        case SelectionType.Handle:
                            DeleteHandles(selection.Handles);
                            break;
                    }
                }
                RaiseEndedChanges();
            }
        }

        public bool MoveItem(ITrackItem trackItem, double time)
        {
            return TrackItems.MoveItem(trackItem, time);
        }

        public void ResizeItem(ITrackItem item, double size)
        {
            TrackItems.ResizeItem(item, size, ItemResizeMode.Scale);
        }

        /// <summary>
        /// Selected handles are dropped from the selection before deletion. Categorize groups them
        /// by editor, so each editor deletes its own handles in one call.
        /// </summary>
        private void DeleteHandles(IEnumerable<ITrackItemHandle> handles_)
        {
            // The input is copied to a list before the selection is changed, so the loops never
            // enumerate a collection that Selection.Remove alters.
            List<ITrackItemHandle> handles = new List<ITrackItemHandle>(handles_);
            foreach (var hdl in handles)
            {
                selection.Remove(hdl);
            }
            var map = handles.Categorize(h => h.Editor);
            foreach (ITrackItemEditor editor in map.Keys)
            {
                editor.DeleteHandles(map[editor]);
            }
            Invalidate();
        }

        /// <summary>
        /// Runs inside one sequence change scope. Items leave the selection and their item groups
        /// before the sequence deletes them.
        /// </summary>
        private void DeleteItems(IEnumerable<ITrackItem> items_)
        {
            List<ITrackItem> items = new List<ITrackItem>(items_);
            using (Sequence.BeginChange("Deleting track items"))
            {
                foreach (var item in items)
                {
                    selection.Remove(item);
                }
                TrackItems.RemoveItemsFromItemGroups(items);

                // Previewing is turned off during the delete and restored in finally, so an
                // exception from DeleteItems still restores the previous setting.
                bool currentPreviewing = SequencePlayer.IsPreviewing;
                try
                {
                    SequencePlayer.IsPreviewing = false;
                    Sequence.DeleteItems(items);
                }
                finally
                {
                    SequencePlayer.IsPreviewing = currentPreviewing;
                }
            }

            Invalidate();
        }

        /// <summary>
        /// Same pattern as DeleteItems, with a layout rebuild inside the change scope after the
        /// nodes are deleted.
        /// </summary>
        private void DeleteNodes(IEnumerable<ISequenceNode> nodes_)
        {
            List<ISequenceNode> nodes = nodes_.ToList();
            using (Sequence.BeginChange("Deleting tracks/track groups"))
            {
                foreach (var node in nodes)
                {
                    selection.Remove(node);
                }
                Sequence.DeleteNodes(nodes);
                mLayout.NodesChanged();
            }
            Invalidate();
        }

        private void InsertNewObject()
        {
            if (mHitTestInfo.Area == HitTestArea.TrackBackground && mHitTestInfo.Node is ITrack)
            {
                TrackItems.InsertNewItem(mHitTestInfo.Pos);
            }
            else if (mHitTestInfo.Area == HitTestArea.TrackItem)
            {
                TrackItemEditors.InsertNewHandle(mHitTestInfo.Pos);
            }
        }

        #region Painting

        /// <summary>
        /// Scrollbar bounds and range are recomputed before every paint, so they match the current
        /// layout. No background is painted first, so the painter draws the whole frame.
        /// </summary>
        protected override void OnPaint(PaintEventArgs pe)
        {
            ScrollbarHandling.UpdateScrollbarBounds();
            ScrollbarHandling.UpdateScrollbar();
            if (painter != null)
            {
                painter.Paint(pe);
            }
        }
        #endregion

        /// <summary>
        /// The client area minus a one-pixel border on each side. For example, 500x200 gives a
        /// rectangle at (1, 1) sized 498x198, the same as DisplayWidth and DisplayHeight.
        /// </summary>
        public override Rectangle DisplayRectangle
        {
            get
            {
                Rectangle r = ClientRectangle;
                r.Inflate(-1, -1);
                return r;
            }
        }

        public int DisplayWidth
        {
            get { return ClientSize.Width - 2; }
        }

        public int DisplayHeight
        {
            get { return ClientSize.Height - 2; }
        }

        public event NotifyHandler<SequenceEditorControl> HandlesMoved;

        public event ItemsMovedDelegate ItemsMoved;

        public event TimeChangedHandler TimeChanged;

        public event BeginningChangesHandler BeginningChanges;

        public event EndedChangesHandler EndedChanges;

        public event StateChangedHandler StateChanged;

        public event ItemDoubleClickedHandler ItemDoubleClicked;

        readonly Painter painter;
        readonly TrackItems trackItems;

        readonly ContextMenus contextMenus;

        readonly HitTester hitTester;

        readonly InplaceEditing inplaceEditing;

        readonly Timeline timeline;

        readonly TrackHeaders trackHeaders;

        readonly TrackItemEditors trackItemEditors;

        readonly Time sequenceTime;

        readonly DragScrolling dragScrolling;

        readonly ScrollbarHandling scrollbarHandling;

        ToolTipManager toolTipManager;

        /// <summary>
        /// Shared by mouse, wheel, double-click, shortcut and context-menu handling. It is
        /// refreshed only while Idle and cleared when nodes change.
        /// </summary>
        HitTestInfo mHitTestInfo; //!< current hit test information.

        /// <summary>
        /// Set while ReturnToIdleState runs, to turn nested calls from capture changes into no-ops.
        /// </summary>
        bool changingToNormalState;
        SequenceControlState state; //!< current state.

        internal ActiveStates.IActiveState ActiveState
        {
            get { return activeState; }
        }
        /// <summary>
        /// Non-null only between EnterActiveState and ReturnToIdleState.
        /// </summary>
        ActiveStates.IActiveState activeState;

        bool activeStateIsExecuting;
        /// <summary>
        /// Clearing the flag performs a return to Idle that was deferred while a state handler ran.
        /// Every assignment, including setting it to true, then discards the pending request.
        /// </summary>
        bool ActiveStateIsExecuting
        {
            get { return activeStateIsExecuting; }
            set
            {
                activeStateIsExecuting = value;
                if (!value && returnToIdleStateWhenPossible)
                {
                    ReturnToIdleState();
                }
                returnToIdleStateWhenPossible = false;
            }
        }
        bool returnToIdleStateWhenPossible;

        /// <summary>
        /// Null until a sequence is assigned. Drag-over then refuses all drops.
        /// </summary>
        ISequence mSequence; //!< attached timeline.
        TrackLayout mLayout;
        readonly Selection selection; //!< selected items.

        ISequencePlayer sequencePlayer = null;

        //Below for DnD

        DropTargetType dropTargetType = DropTargetType.Nothing;

        /// <summary>
        /// The track under the pointer and the item info it built from the drag, kept from
        /// OnDragOver for painting and for OnDragDrop.
        /// </summary>
        ITrack dropOverTrack = null;
        TrackItemCreateInfo dropInfo = null; //!< information for moving items.
    }
}
