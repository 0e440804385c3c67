/*
 * Implements a Windows Forms control that draws several curves in a zoomable, pannable
 * value-over-time view and lets the user edit the keys of one active curve. Mouse down picks a
 * drag mode. Mouse moves act on that mode: they pan the view ranges, move keys from their recorded
 * start positions, or grow a selection rectangle. Mouse up finishes the gesture, and for a key
 * drag it closes the change that mouse down opened. Each edit is bracketed by BeginChanges and
 * EndChanges events with CurveChanged in between, so a host can group it as one change.
 * CurveToClient and ClientToCurve map between curve units and pixels of ContentRectangle, and
 * painting, hit testing, panning and zooming all go through them, while changes to the curve
 * collection prune locks and keep the active index in range.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Globalization;
using System.Linq;
using System.Windows.Forms;
using RENNOTIX.Tools.G2Utility;
using RENNOTIX.Tools.G2Utility.CurveModel;
using RENNOTIX.Editor.View.SequenceEditor.Forms;

namespace RENNOTIX.Tools.CurveEditor
{
    /// <summary>
    /// Edits the keys of one or more curves. The active curve is the one edited; the others are
    /// drawn behind it. Keys are picked and dragged with the left button (Ctrl toggles, Shift adds),
    /// a drag over empty space selects by rectangle, a double click adds a key on the active curve
    /// or opens the value form on a key, the middle button pans and the wheel zooms.
    /// </summary>
    public class CurveEditor : Control
    {
        /// <summary>
        /// Side in pixels of the square drawn for a key, and also the largest per-axis distance at
        /// which KeyAt still picks a key.
        /// </summary>
        private const int KeySize = 7;
        /// <summary>
        /// Width of the value labels on the left and height of the time labels at the bottom; both
        /// are taken out of ContentRectangle only when DrawScale is set.
        /// </summary>
        private const int ScaleWidth = 40;
        private const int ScaleHeight = 16;

        /// <summary>
        /// Subscribed to from the constructor until Dispose; Curves_Changed keeps locks, selection
        /// and active index consistent with it.
        /// </summary>
        private readonly CurveCollection mCurves = new CurveCollection();
        /// <summary>
        /// Curves whose keys are drawn but cannot be selected, moved, added or deleted; entries no
        /// longer in mCurves are pruned in Curves_Changed.
        /// </summary>
        private readonly List<Curve> mLockedCurves = new List<Curve>();
        private readonly Selection mSelection;
        /// <summary>
        /// -1 means no active curve; otherwise an index into mCurves.
        /// </summary>
        private int mActiveCurveIndex = -1;

        /// <summary>
        /// Visible time and value ranges, 0..1 until a zoom; zoom and pan replace them with new
        /// ranges.
        /// </summary>
        private RangeD mViewTime = new RangeD(0, 1);
        private RangeD mViewValue = new RangeD(0, 1);
        /// <summary>
        /// Null until set; while null no dashed mark lines are drawn and the public getters return
        /// RangeD.Empty.
        /// </summary>
        private RangeD? mMarkTimeRange;
        private RangeD? mMarkValueRange;

        /// <summary>
        /// Current mouse gesture, chosen in OnMouseDown and reset to None in OnMouseUp; OnMouseMove
        /// and OnPaint act according to it.
        /// </summary>
        private enum DragMode { None, MoveKeys, Select, Pan }
        private DragMode mDragMode;
        /// <summary>
        /// Where the gesture started and where the mouse is now, in client pixels.
        /// </summary>
        private Point mDragStart;
        private Point mDragCurrent;
        /// <summary>
        /// View ranges when a pan started, so each move offsets from them rather than from the
        /// already panned view.
        /// </summary>
        private RangeD mPanStartTime;
        private RangeD mPanStartValue;
        /// <summary>
        /// Key positions when a key drag started; each move places keys at start position plus the
        /// total drag offset, so rounding from earlier moves does not add up.
        /// </summary>
        private Dictionary<CurveKey, CurvePosition> mDragStartPositions;
        /// <summary>
        /// Set by the first move of a key drag; a drag without movement ends with EndChanges told
        /// to cancel.
        /// </summary>
        private bool mDragMoved;
        /// <summary>
        /// Key under the mouse while no gesture runs, drawn in KeyHoverColor; mTooltip and
        /// mTooltipLocation hold the text shown for it and where.
        /// </summary>
        private CurveKey mHoverKey;
        private string mTooltip;
        private Point mTooltipLocation;

        public CurveEditor()
        {
            // Double buffering with all painting in OnPaint avoids flicker, ResizeRedraw repaints
            // on resize because the pixel mapping depends on the size, and Selectable lets the
            // control take focus for Delete and Ctrl+A.
            SetStyle(ControlStyles.AllPaintingInWmPaint | ControlStyles.OptimizedDoubleBuffer | ControlStyles.ResizeRedraw
                | ControlStyles.UserPaint | ControlStyles.Selectable, true);
            mSelection = new Selection(this);
            mCurves.Changed += Curves_Changed;

            // Defaults for display options and colors; a host can replace any of them after
            // construction.
            DrawScale = true;
            ShowHelpIcon = true;
            EnableEditConstraints = true;
            BackColor = Color.FromArgb(200, 200, 200);
            ContentBackColor = Color.FromArgb(220, 220, 220);
            GridColor = Color.Silver;
            ScaleColor = Color.FromArgb(70, 70, 70);
            FrameColor = Color.Black;
            FocusedFrameColor = Color.DarkOrange;
            KeyColor = Color.DeepSkyBlue;
            KeyFrameColor = Color.Navy;
            KeyHoverColor = Color.White;
            KeySelectedColor = Color.Orange;
            KeySelectedFrameColor = Color.DarkOrange;
            SelectionColor = Color.CornflowerBlue;
            SelectionAlpha = 64;
            TimeColor = Color.Blue;
            ValueColor = Color.RoyalBlue;
            TooltipColor = Color.FromArgb(68, 105, 131);
            TooltipTextColor = Color.White;
            ControlPointColors = new Color[] { Color.Gray };
        }

        #region Events
        /// <summary>
        /// CurveChanged fires after a curve's keys or constraints change; BeginChanges and
        /// EndChanges bracket each edit, and EndChanges is told to cancel when nothing changed.
        /// </summary>
        public event CurveEventHandler CurveChanged;
        public event CurveEventHandler ActiveCurveChanged;
        public event CurveEventHandler CurveLockingChanged;
        public event BeginChangesHandler BeginChanges;
        public event EndChangesHandler EndChanges;
        /// <summary>
        /// ExtendContextMenu lets a host add items before the right-click menu shows,
        /// ContentBackgroundPaint draws over the content background before the grid, and
        /// TooltipRequested can replace the hover text.
        /// </summary>
        public event ContextMenuExtendHandler ExtendContextMenu;
        public event CurveEditorContentBackgroundPaintHandler ContentBackgroundPaint;
        public event CurveEditorTooltipEventHandler TooltipRequested;
        #endregion

        #region Properties
        public CurveCollection Curves { get { return mCurves; } }

        public Selection Selection { get { return mSelection; } }

        public int ActiveCurveIndex
        {
            get { return mActiveCurveIndex; }
            set
            {
                // -1 is allowed and leaves no curve active; any other value must index an existing
                // curve.
                if (value < -1 || value >= mCurves.Count)
                    throw new ArgumentOutOfRangeException("value");
                // Setting the same index does nothing, so the selection survives and no event
                // fires.
                if (mActiveCurveIndex == value)
                    return;
                mActiveCurveIndex = value;
                // Cleared so keys selected on the previous curve cannot be deleted or moved while
                // another curve is active.
                mSelection.Clear();
                Invalidate();
                if (ActiveCurveChanged != null)
                    ActiveCurveChanged(this, ActiveCurve);
            }
        }

        public Curve ActiveCurve
        {
            // Null when the index is -1 or out of range.
            get { return mActiveCurveIndex >= 0 && mActiveCurveIndex < mCurves.Count ? mCurves[mActiveCurveIndex] : null; }
            // Null clears the active curve.
            set { ActiveCurveIndex = value == null ? -1 : mCurves.IndexOf(value); }
        }

        /// <summary>Time of the playback marker drawn across the content.</summary>
        public double ActualTime { get; set; }

        public RangeD MarkTimeRange
        {
            get { return mMarkTimeRange ?? RangeD.Empty; }
            set { mMarkTimeRange = value; Invalidate(); }
        }

        public RangeD MarkValueRange
        {
            get { return mMarkValueRange ?? RangeD.Empty; }
            set { mMarkValueRange = value; Invalidate(); }
        }

        public RangeD ViewTimeRange { get { return mViewTime; } }

        public RangeD ViewValueRange { get { return mViewValue; } }

        public bool EnableEditConstraints { get; set; }
        public bool DrawScale { get; set; }
        public bool ShowHelpIcon { get; set; }

        /// <summary>The first and last key of a curve keep their time.</summary>
        public bool LockEndKeys { get; set; }

        public Color ContentBackColor { get; set; }
        public Color[] ControlPointColors { get; set; }
        public Color FocusedFrameColor { get; set; }
        public Color FrameColor { get; set; }
        public Color GridColor { get; set; }
        public Color KeyColor { get; set; }
        public Color KeyFrameColor { get; set; }
        public Color KeyHoverColor { get; set; }
        public Color KeySelectedColor { get; set; }
        public Color KeySelectedFrameColor { get; set; }
        public Color ScaleColor { get; set; }
        public int SelectionAlpha { get; set; }
        public Color SelectionColor { get; set; }
        public Color TimeColor { get; set; }
        public Color TooltipColor { get; set; }
        public Color TooltipTextColor { get; set; }
        public Color ValueColor { get; set; }
        #endregion

        #region Public methods
        public bool IsCurveLocked(int index)
        {
            return mLockedCurves.Contains(mCurves[index]);
        }

        /// <summary>
        /// Toggles: a locked curve is unlocked and an unlocked one is locked.
        /// </summary>
        public void SwitchCurveLock(int index)
        {
            Curve curve = mCurves[index];
            if (!mLockedCurves.Remove(curve))
                mLockedCurves.Add(curve);
            // Keys of a locked curve can no longer be edited, so they leave the selection.
            foreach (CurveKey key in mSelection.Where(k => k.Curve == curve).ToList())
                mSelection.Remove(key);
            Invalidate();
            if (CurveLockingChanged != null)
                CurveLockingChanged(this, curve);
        }

        public void ZoomToRange(double time0, double time1, double value0, double value1)
        {
            // An empty or reversed range is widened to one unit above its start, so the pixel
            // mapping never divides by a zero length; e.g. time 5..5 becomes 5..6.
            if (time1 <= time0)
                time1 = time0 + 1;
            if (value1 <= value0)
                value1 = value0 + 1;
            mViewTime = new RangeD(time0, time1);
            mViewValue = new RangeD(value0, value1);
            Invalidate();
        }

        /// <summary>
        /// Shows the curve's whole time range and its keys' values (or its value limits when set),
        /// with a small margin around the values.
        /// </summary>
        public void ZoomToCurve(Curve curve)
        {
            RangeD time = curve.TimeRange;
            RangeD? keyValues = curve.GetKeyValueRange();
            // Explicit value limits win over the keys' values; a curve with neither uses 0 and 1.
            double v0 = curve.MinValue ?? (keyValues.HasValue ? keyValues.Value.Min : 0);
            double v1 = curve.MaxValue ?? (keyValues.HasValue ? keyValues.Value.Max : 1);
            // A flat range, e.g. all keys at value 3, is widened to 2.5..3.5 so the view keeps a
            // height.
            if (v1 <= v0)
            {
                v0 -= 0.5;
                v1 += 0.5;
            }
            // Five percent on each side: values 0..10 give a view of -0.5..10.5.
            double margin = (v1 - v0) * 0.05;
            ZoomToRange(time.Min, time.Max, v0 - margin, v1 + margin);
        }
        #endregion

        #region Coordinates
        /// <summary>The area the curves are drawn in; the scale takes the left and bottom edges.</summary>
        public Rectangle ContentRectangle
        {
            get
            {
                Rectangle r = ClientRectangle;
                if (DrawScale)
                {
                    // The scale takes the left edge, so X moves right, and the bottom edge, so
                    // only the height shrinks there.
                    r.X += ScaleWidth;
                    r.Width -= ScaleWidth;
                    r.Height -= ScaleHeight;
                }
                // One more pixel on each side leaves room for the frame OnPaint draws just outside
                // the content.
                r.Inflate(-1, -1);
                return r;
            }
        }

        public PointF CurveToClient(double time, double value)
        {
            Rectangle r = ContentRectangle;
            // Linear mapping: with view time 0..10 and content 100 pixels wide starting at x 41,
            // time 5 maps to x 91.
            double x = r.Left + (time - mViewTime.Min) / mViewTime.Length * r.Width;
            // Measured up from the bottom edge because screen y grows downward while values grow
            // upward.
            double y = r.Bottom - (value - mViewValue.Min) / mViewValue.Length * r.Height;
            return new PointF((float)x, (float)y);
        }

        public PointD ClientToCurve(Point p)
        {
            Rectangle r = ContentRectangle;
            // Inverse of CurveToClient; Math.Max keeps a collapsed content of zero size from
            // dividing by zero.
            double time = mViewTime.Min + (p.X - r.Left) * mViewTime.Length / Math.Max(1, r.Width);
            double value = mViewValue.Min + (r.Bottom - p.Y) * mViewValue.Length / Math.Max(1, r.Height);
            return new PointD(time, value);
        }

        private bool IsEditable(Curve curve)
        {
            // Null counts as not editable, so callers can pass ActiveCurve directly.
            return curve != null && !mLockedCurves.Contains(curve);
        }

        /// <summary>The key of the active curve under the point, the nearest one within the key size.</summary>
        private CurveKey KeyAt(Point p)
        {
            Curve curve = ActiveCurve;
            if (curve == null)
                return null;
            CurveKey best = null;
            double bestDist = KeySize;
            foreach (CurveKey key in curve)
            {
                PointF kp = CurveToClient(key.Time, key.Value);
                // The larger of the two axis distances, so the hit area is a square like the drawn
                // key.
                double dist = Math.Max(Math.Abs(kp.X - p.X), Math.Abs(kp.Y - p.Y));
                // With <= a later key at the same distance wins, so of overlapping keys the last
                // one in the curve's order is picked.
                if (dist <= bestDist)
                {
                    bestDist = dist;
                    best = key;
                }
            }
            return best;
        }
        #endregion

        #region Change notification
        private void Curves_Changed(TelmeVex.INxCollection<Curve> collection)
        {
            mLockedCurves.RemoveAll(c => !mCurves.Contains(c));
            mSelection.Check();
            // The index is fixed when it points past the end or when none is active but curves
            // exist: with 3 curves and index 4 it becomes 2, with index -1 and one curve it
            // becomes 0, and with no curves it becomes -1.
            if (mActiveCurveIndex >= mCurves.Count || (mActiveCurveIndex < 0 && mCurves.Count > 0))
            {
                // Assigned directly instead of through ActiveCurveIndex, so the selection is not
                // cleared and the setter's range check is not involved.
                mActiveCurveIndex = mCurves.Count > 0 ? Math.Min(Math.Max(0, mActiveCurveIndex), mCurves.Count - 1) : -1;
                if (ActiveCurveChanged != null)
                    ActiveCurveChanged(this, ActiveCurve);
            }
            Invalidate();
        }

        private void OnBeginChanges(string description)
        {
            if (BeginChanges != null)
                BeginChanges(this, description);
        }

        private void OnEndChanges(bool cancel)
        {
            if (EndChanges != null)
                EndChanges(this, cancel);
        }

        private void OnCurveChanged(Curve curve)
        {
            // Repaints before notifying listeners of the change.
            Invalidate();
            if (CurveChanged != null)
                CurveChanged(this, curve);
        }
        #endregion

        #region Editing
        /// <summary>Adds a key on the active curve at the point's time, with the point's value.</summary>
        public CurveKey AddKeyAt(Point p)
        {
            Curve curve = ActiveCurve;
            if (!IsEditable(curve))
                return null;
            PointD pos = ClientToCurve(p);
            // Points outside the curve's time range add nothing and return null.
            if (!curve.TimeRange.Contains(pos.X))
                return null;
            OnBeginChanges("Adding key");
            // AddKey returns the index where the new key landed, which is used to fetch it.
            int index = curve.AddKey(pos.X, pos.Y);
            CurveKey key = curve[index];
            // The new key becomes the only selected key.
            mSelection.Set(key);
            OnCurveChanged(curve);
            OnEndChanges(false);
            return key;
        }

        /// <summary>Removes the selected keys; with LockEndKeys the first and last keys stay.</summary>
        public void DeleteSelectedKeys()
        {
            // Keys of locked curves, and with LockEndKeys the end keys, are skipped; if none
            // remain no change is opened. The list is a copy because the loop removes keys from
            // the selection.
            List<CurveKey> keys = mSelection.Where(k => IsEditable(k.Curve) && !(LockEndKeys && (k.IsFirst || k.IsLast))).ToList();
            if (keys.Count == 0)
                return;
            OnBeginChanges("Deleting keys");
            // Each changed curve is reported once, after all removals.
            List<Curve> changed = new List<Curve>();
            foreach (CurveKey key in keys)
            {
                Curve curve = key.Curve;
                curve.RemoveKey(key);
                mSelection.Remove(key);
                if (!changed.Contains(curve))
                    changed.Add(curve);
            }
            foreach (Curve curve in changed)
                OnCurveChanged(curve);
            OnEndChanges(false);
        }

        private void MoveSelectedKeys(Point to)
        {
            // Offset from drag start to now in curve units; a drag from time 2 to 2.5 moves every
            // key 0.5 from its start time, not from where the last move left it.
            PointD start = ClientToCurve(mDragStart);
            PointD now = ClientToCurve(to);
            double dt = now.X - start.X;
            double dv = now.Y - start.Y;
            // Keys are moved in time order, towards the drag first, so one key never blocks the next.
            IEnumerable<CurveKey> ordered = dt > 0 ? mSelection.Reverse() : mSelection.AsEnumerable();
            foreach (CurveKey key in ordered.ToList())
            {
                CurvePosition startPos = mDragStartPositions[key];
                double time = startPos.Time + dt;
                // With LockEndKeys end keys keep their start time but still follow the value
                // offset.
                if (LockEndKeys && (key.IsFirst || key.IsLast))
                    time = startPos.Time;
                // The key's index is read at each move and passed to MoveKey.
                key.Curve.MoveKey(key.Index, new CurvePosition(time, startPos.Value + dv));
            }
            mDragMoved = true;
            Invalidate();
        }

        private void ShowSetKeyValueForm(CurveKey[] keys)
        {
            // All keys are edited as keys of the first key's curve; callers pass a single key, or
            // the selection only when its Curve is set.
            Curve curve = keys[0].Curve;
            SetKeyValueForm form = new SetKeyValueForm();
            form.SetValues(curve, keys);
            // The form is modeless, so a change is opened and closed only when it raises
            // KeyValueSet.
            form.KeyValueSet += delegate
            {
                OnBeginChanges("Setting key value");
                OnCurveChanged(curve);
                OnEndChanges(false);
            };
            // Opens at the mouse position on screen.
            form.Location = Cursor.Position;
            form.Show(this);
        }

        private void EditConstraints()
        {
            Curve curve = ActiveCurve;
            if (!IsEditable(curve))
                return;
            using (CurveConstraintsDialog dialog = new CurveConstraintsDialog())
            {
                // The change is opened before the modal dialog and closed as cancelled when the
                // dialog reports no change.
                OnBeginChanges("Editing curve constraints");
                bool changed = dialog.EditCurveConstraints(curve);
                if (changed)
                    OnCurveChanged(curve);
                OnEndChanges(!changed);
            }
        }

        private ContextMenuStrip BuildContextMenu(Point p)
        {
            ContextMenuStrip menu = new ContextMenuStrip();
            Curve curve = ActiveCurve;
            bool editable = IsEditable(curve);
            // The handlers capture the click point p, so Add key places the key where the menu was
            // opened.
            ToolStripMenuItem add = new ToolStripMenuItem("Add key", null, (s, a) => AddKeyAt(p));
            add.Enabled = editable;
            menu.Items.Add(add);
            ToolStripMenuItem delete = new ToolStripMenuItem("Delete keys", null, (s, a) => DeleteSelectedKeys());
            delete.Enabled = editable && !mSelection.IsEmpty;
            menu.Items.Add(delete);
            ToolStripMenuItem setValue = new ToolStripMenuItem("Set value...", null, (s, a) => ShowSetKeyValueForm(mSelection.ToArray()));
            // Also requires the selection's Curve to be set, since ShowSetKeyValueForm works on a
            // single curve.
            setValue.Enabled = editable && !mSelection.IsEmpty && mSelection.Curve != null;
            menu.Items.Add(setValue);
            if (EnableEditConstraints)
            {
                ToolStripMenuItem constraints = new ToolStripMenuItem("Edit constraints...", null, (s, a) => EditConstraints());
                constraints.Enabled = editable;
                menu.Items.Add(constraints);
            }
            if (curve != null)
                menu.Items.Add(new ToolStripMenuItem("Zoom to curve", null, (s, a) => ZoomToCurve(curve)));
            // Raised last so a host sees the built items and can add to them.
            if (ExtendContextMenu != null)
                ExtendContextMenu(this, menu);
            return menu;
        }
        #endregion

        #region Mouse and keyboard
        protected override void OnMouseDown(MouseEventArgs e)
        {
            base.OnMouseDown(e);
            // Taking focus lets Delete and Ctrl+A reach OnKeyDown and switches the frame to the
            // focused color.
            Focus();
            // Both points are reset so a rectangle from the previous gesture is never drawn.
            mDragStart = mDragCurrent = e.Location;
            mDragMoved = false;
            if (e.Button == MouseButtons.Middle)
            {
                mDragMode = DragMode.Pan;
                mPanStartTime = mViewTime;
                mPanStartValue = mViewValue;
                return;
            }
            // The right button leaves the mode at None, which lets OnMouseUp open the context
            // menu.
            if (e.Button != MouseButtons.Left)
                return;
            CurveKey key = KeyAt(e.Location);
            Curve active = ActiveCurve;
            // A click on a key of a locked active curve falls through to rectangle selection, and
            // SelectInRectangle then clears the selection.
            if (key != null && IsEditable(active))
            {
                // Ctrl toggles the key, Shift adds it, and a plain click on an unselected key
                // makes it the only one; a plain click on a selected key keeps the whole selection
                // so it is dragged together.
                if ((ModifierKeys & Keys.Control) != 0)
                    mSelection.Switch(key);
                else if ((ModifierKeys & Keys.Shift) != 0)
                    mSelection.Add(key);
                else if (!mSelection.Contains(key))
                    mSelection.Set(key);
                // Ctrl may have just deselected the key; then no key drag and no change start.
                if (mSelection.Contains(key))
                {
                    mDragMode = DragMode.MoveKeys;
                    // Start positions of every selected key; the change opened here is closed in
                    // OnMouseUp.
                    mDragStartPositions = mSelection.ToDictionary(k => k, k => k.Position);
                    OnBeginChanges("Moving keys");
                }
            }
            else
            {
                mDragMode = DragMode.Select;
            }
            Invalidate();
        }

        protected override void OnMouseMove(MouseEventArgs e)
        {
            base.OnMouseMove(e);
            mDragCurrent = e.Location;
            switch (mDragMode)
            {
            case DragMode.Pan:
                {
                    // The offset is measured in the view the pan started from.
                    RangeD t = mPanStartTime, v = mPanStartValue;
                    Rectangle r = ContentRectangle;
                    // Dragging right shows earlier times and dragging down shows higher values:
                    // with view time 0..10 over 100 pixels, a 20-pixel drag to the right shifts
                    // the view to -2..8.
                    PointD d = new PointD((mDragStart.X - e.X) * t.Length / Math.Max(1, r.Width), (e.Y - mDragStart.Y) * v.Length / Math.Max(1, r.Height));
                    mViewTime = new RangeD(t.Min + d.X, t.Max + d.X);
                    mViewValue = new RangeD(v.Min + d.Y, v.Max + d.Y);
                    Invalidate();
                    break;
                }
            case DragMode.MoveKeys:
                MoveSelectedKeys(e.Location);
                break;
            case DragMode.Select:
                // Only repaints; OnPaint draws the rectangle from mDragStart to mDragCurrent.
                Invalidate();
                break;
            default:
                // Hover only updates while no gesture runs.
                UpdateHover(e.Location);
                break;
            }
        }

        protected override void OnMouseUp(MouseEventArgs e)
        {
            base.OnMouseUp(e);
            // The mode is read and reset first, so the branches and the repaint see the gesture as
            // finished.
            DragMode mode = mDragMode;
            mDragMode = DragMode.None;
            if (mode == DragMode.MoveKeys)
            {
                if (mDragMoved)
                {
                    // The curves of the selected keys are reported once at the end of the drag,
                    // not on each move.
                    foreach (Curve curve in mSelection.Curves)
                        OnCurveChanged(curve);
                }
                // A click on a key without moving closes the change as cancelled.
                OnEndChanges(!mDragMoved);
            }
            else if (mode == DragMode.Select)
            {
                SelectInRectangle(mDragStart, e.Location);
            }
            else if (e.Button == MouseButtons.Right && mode == DragMode.None)
            {
                // Opens only when no gesture ran, which OnMouseDown ensures for the right button.
                BuildContextMenu(e.Location).Show(this, e.Location);
            }
            Invalidate();
        }

        /// <summary>
        /// Selects the active curve's keys inside the rectangle; a click without a drag clears the
        /// selection unless Ctrl or Shift is held.
        /// </summary>
        private void SelectInRectangle(Point a, Point b)
        {
            Curve curve = ActiveCurve;
            bool modified = (ModifierKeys & (Keys.Control | Keys.Shift)) != 0;
            if (!IsEditable(curve))
            {
                mSelection.Clear();
                return;
            }
            // Both corners are converted and then ordered, since the drag can go in any direction
            // and the value axis is flipped.
            PointD c1 = ClientToCurve(a), c2 = ClientToCurve(b);
            RectangleD rect = RectangleD.FromLTRB(Math.Min(c1.X, c2.X), Math.Min(c1.Y, c2.Y), Math.Max(c1.X, c2.X), Math.Max(c1.Y, c2.Y));
            IEnumerable<CurveKey> keys = curve.Select(rect, false).Select(hit => hit.Key);
            // Ctrl toggles the hit keys, Shift adds them, otherwise they replace the selection;
            // Ctrl wins when both are held.
            if ((ModifierKeys & Keys.Control) != 0)
                mSelection.Switch(keys);
            else if (modified)
                mSelection.Add(keys);
            else
                mSelection.Set(keys);
        }

        protected override void OnMouseDoubleClick(MouseEventArgs e)
        {
            base.OnMouseDoubleClick(e);
            // Nothing happens with no active curve or a locked one.
            if (e.Button != MouseButtons.Left || !IsEditable(ActiveCurve))
                return;
            CurveKey key = KeyAt(e.Location);
            if (key != null)
                ShowSetKeyValueForm(new[] { key });
            else
                AddKeyAt(e.Location);
        }

        protected override void OnMouseWheel(MouseEventArgs e)
        {
            base.OnMouseWheel(e);
            // Zooms around the point under the mouse; Ctrl zooms time only, Shift value only.
            double factor = e.Delta > 0 ? 0.8 : 1.25;
            PointD p = ClientToCurve(e.Location);
            if ((ModifierKeys & Keys.Shift) == 0)
                mViewTime = new RangeD(p.X - (p.X - mViewTime.Min) * factor, p.X + (mViewTime.Max - p.X) * factor);
            if ((ModifierKeys & Keys.Control) == 0)
                mViewValue = new RangeD(p.Y - (p.Y - mViewValue.Min) * factor, p.Y + (mViewValue.Max - p.Y) * factor);
            Invalidate();
        }

        protected override void OnMouseLeave(EventArgs e)
        {
            base.OnMouseLeave(e);
            mHoverKey = null;
            mTooltip = null;
            Invalidate();
        }

        private void UpdateHover(Point p)
        {
            CurveKey key = KeyAt(p);
            string tooltip = null;
            if (key != null)
            {
                // Default text uses invariant formatting, e.g. time 1.23456 shows as 1.235;
                // TooltipRequested may replace it, and a null result hides the tooltip.
                tooltip = string.Format(CultureInfo.InvariantCulture, "{0}\ntime: {1:0.###}\nvalue: {2:0.###}", key.Curve.Name, key.Time, key.Value);
                CurveEditorTooltipEventArgs args = new CurveEditorTooltipEventArgs(key.Curve, key, key.Time, key.Value, tooltip);
                if (TooltipRequested != null)
                    TooltipRequested(this, args);
                tooltip = args.Tooltip;
            }
            // Repaints only when the key or text changes, since this runs on every idle mouse
            // move; the tooltip stays where it first appeared for that key.
            if (key != mHoverKey || tooltip != mTooltip)
            {
                mHoverKey = key;
                mTooltip = tooltip;
                mTooltipLocation = p;
                Invalidate();
            }
        }

        protected override bool IsInputKey(Keys keyData)
        {
            // Marks Delete as an input key for this control so it reaches OnKeyDown.
            return keyData == Keys.Delete || base.IsInputKey(keyData);
        }

        protected override void OnKeyDown(KeyEventArgs e)
        {
            base.OnKeyDown(e);
            // A KeyDown event handler can take the key first by setting Handled.
            if (e.Handled)
                return;
            if (e.KeyCode == Keys.Delete)
            {
                // Acts on the selection even without an active curve; locked curves and end keys
                // are filtered inside DeleteSelectedKeys.
                DeleteSelectedKeys();
                e.Handled = true;
            }
            else if (e.KeyCode == Keys.A && e.Control && IsEditable(ActiveCurve))
            {
                mSelection.Set(ActiveCurve);
                Invalidate();
                e.Handled = true;
            }
        }

        protected override void OnGotFocus(EventArgs e)
        {
            // The repaint switches the frame between FocusedFrameColor and FrameColor.
            base.OnGotFocus(e);
            Invalidate();
        }

        protected override void OnLostFocus(EventArgs e)
        {
            base.OnLostFocus(e);
            Invalidate();
        }
        #endregion

        #region Painting
        protected override void OnPaint(PaintEventArgs e)
        {
            Graphics g = e.Graphics;
            g.Clear(BackColor);
            Rectangle content = ContentRectangle;
            // A control too small for any content draws only the background.
            if (content.Width <= 0 || content.Height <= 0)
                return;
            using (SolidBrush brush = new SolidBrush(ContentBackColor))
                g.FillRectangle(brush, content);
            if (ContentBackgroundPaint != null)
                ContentBackgroundPaint(this, g);

            // Clipping to the content keeps grid, curves and markers off the scale; the state is
            // restored before the frame, labels and tooltip, which lie outside the content.
            GraphicsState state = g.Save();
            g.SetClip(content);
            DrawGrid(g, content);
            DrawMarks(g, content);
            g.SmoothingMode = SmoothingMode.AntiAlias;
            // Inactive curves first, so the active curve and its keys lie on top.
            for (int i = 0; i < mCurves.Count; i++)
            {
                if (i != mActiveCurveIndex)
                    DrawCurve(g, content, mCurves[i], false);
            }
            if (ActiveCurve != null)
                DrawCurve(g, content, ActiveCurve, true);
            // Antialiasing is turned off again for the straight marker and rectangle lines.
            g.SmoothingMode = SmoothingMode.None;
            DrawTimeMarker(g, content);
            if (mDragMode == DragMode.Select)
                DrawSelectionRectangle(g);
            g.Restore(state);

            using (Pen frame = new Pen(Focused ? FocusedFrameColor : FrameColor))
                g.DrawRectangle(frame, content.X - 1, content.Y - 1, content.Width + 1, content.Height + 1);
            if (DrawScale)
                DrawScaleLabels(g, content);
            if (ShowHelpIcon)
                DrawHelpIcon(g, content);
            if (mTooltip != null)
                DrawTooltip(g);
        }

        private static double GridStep(double length, int pixels, int minPixels)
        {
            // Smallest curve length spanning minPixels, rounded up to 1, 2, 5 or 10 times a power
            // of ten; length 10 over 100 pixels with minPixels 40 gives raw 4, base 1, and since 2
            // < 4 <= 5 the step is 5.
            double raw = length * minPixels / Math.Max(1, pixels);
            double step = Math.Pow(10, Math.Floor(Math.Log10(raw)));
            if (step * 5 < raw)
                step *= 10;
            else if (step * 2 < raw)
                step *= 5;
            else if (step < raw)
                step *= 2;
            return step;
        }

        private void DrawGrid(Graphics g, Rectangle content)
        {
            using (Pen pen = new Pen(GridColor))
            {
                double ts = GridStep(mViewTime.Length, content.Width, 40);
                // Starts at the first multiple of the step in the view, so lines fall on round
                // values at least 40 pixels apart in time and 25 in value.
                for (double t = Math.Ceiling(mViewTime.Min / ts) * ts; t <= mViewTime.Max; t += ts)
                {
                    float x = CurveToClient(t, 0).X;
                    g.DrawLine(pen, x, content.Top, x, content.Bottom);
                }
                double vs = GridStep(mViewValue.Length, content.Height, 25);
                for (double v = Math.Ceiling(mViewValue.Min / vs) * vs; v <= mViewValue.Max; v += vs)
                {
                    float y = CurveToClient(0, v).Y;
                    g.DrawLine(pen, content.Left, y, content.Right, y);
                }
            }
        }

        private void DrawMarks(Graphics g, Rectangle content)
        {
            if (mMarkTimeRange.HasValue)
            {
                using (Pen pen = new Pen(TimeColor) { DashStyle = DashStyle.Dash })
                {
                    // Dashed lines at both ends of each mark range, across the whole content.
                    foreach (double t in new[] { mMarkTimeRange.Value.Min, mMarkTimeRange.Value.Max })
                    {
                        float x = CurveToClient(t, 0).X;
                        g.DrawLine(pen, x, content.Top, x, content.Bottom);
                    }
                }
            }
            if (mMarkValueRange.HasValue)
            {
                using (Pen pen = new Pen(ValueColor) { DashStyle = DashStyle.Dash })
                {
                    foreach (double v in new[] { mMarkValueRange.Value.Min, mMarkValueRange.Value.Max })
                    {
                        float y = CurveToClient(0, v).Y;
                        g.DrawLine(pen, content.Left, y, content.Right, y);
                    }
                }
            }
        }

        private void DrawCurve(Graphics g, Rectangle content, Curve curve, bool active)
        {
            if (curve.Count == 0)
                return;
            Color color = curve.EditColor;
            // Inactive and locked curves are drawn with partial alpha.
            if (!active || mLockedCurves.Contains(curve))
                color = Color.FromArgb(96, color);
            // The curve is sampled once a pixel across its time range within the view.
            double t0 = Math.Max(mViewTime.Min, curve.StartTime);
            double t1 = Math.Min(mViewTime.Max, curve.EndTime);
            if (t1 > t0)
            {
                // DrawLines needs at least two points; a visible span of 100 pixels gives 101
                // samples, the last one exactly at t1.
                int samples = Math.Max(2, (int)(CurveToClient(t1, 0).X - CurveToClient(t0, 0).X) + 1);
                PointF[] points = new PointF[samples];
                for (int i = 0; i < samples; i++)
                {
                    double t = t0 + (t1 - t0) * i / (samples - 1);
                    points[i] = CurveToClient(t, curve.EvaluateAt(t));
                }
                using (Pen pen = new Pen(color, active ? 2f : 1f))
                    g.DrawLines(pen, points);
            }
            // Keys are drawn only on the active curve.
            if (!active)
                return;
            foreach (CurveKey key in curve)
            {
                PointF p = CurveToClient(key.Time, key.Value);
                RectangleF r = new RectangleF(p.X - KeySize / 2f, p.Y - KeySize / 2f, KeySize, KeySize);
                bool selected = mSelection.Contains(key);
                // A selected key keeps its selected color even while hovered.
                Color fill = selected ? KeySelectedColor : key == mHoverKey ? KeyHoverColor : KeyColor;
                using (SolidBrush brush = new SolidBrush(fill))
                    g.FillRectangle(brush, r);
                using (Pen pen = new Pen(selected ? KeySelectedFrameColor : KeyFrameColor))
                    g.DrawRectangle(pen, r.X, r.Y, r.Width, r.Height);
            }
        }

        private void DrawTimeMarker(Graphics g, Rectangle content)
        {
            // Drawn even when ActualTime is outside the view; the content clip hides it then.
            float x = CurveToClient(ActualTime, 0).X;
            using (Pen pen = new Pen(TimeColor))
                g.DrawLine(pen, x, content.Top, x, content.Bottom);
        }

        private void DrawSelectionRectangle(Graphics g)
        {
            Rectangle r = Rectangle.FromLTRB(Math.Min(mDragStart.X, mDragCurrent.X), Math.Min(mDragStart.Y, mDragCurrent.Y),
                Math.Max(mDragStart.X, mDragCurrent.X), Math.Max(mDragStart.Y, mDragCurrent.Y));
            // Alpha is clamped to 0..255, since Color.FromArgb throws outside that range.
            using (SolidBrush brush = new SolidBrush(Color.FromArgb(Math.Max(0, Math.Min(255, SelectionAlpha)), SelectionColor)))
                g.FillRectangle(brush, r);
            using (Pen pen = new Pen(SelectionColor))
                g.DrawRectangle(pen, r);
        }

        private void DrawScaleLabels(Graphics g, Rectangle content)
        {
            // Same steps as DrawGrid, so the labels line up with the grid lines.
            double ts = GridStep(mViewTime.Length, content.Width, 40);
            for (double t = Math.Ceiling(mViewTime.Min / ts) * ts; t <= mViewTime.Max; t += ts)
            {
                float x = CurveToClient(t, 0).X;
                // Time labels sit under the content, shifted 10 pixels left to sit roughly
                // centered on their line.
                TextRenderer.DrawText(g, t.ToString("0.###", CultureInfo.InvariantCulture), Font, new Point((int)x - 10, content.Bottom + 2), ScaleColor);
            }
            double vs = GridStep(mViewValue.Length, content.Height, 25);
            for (double v = Math.Ceiling(mViewValue.Min / vs) * vs; v <= mViewValue.Max; v += vs)
            {
                float y = CurveToClient(0, v).Y;
                // Value labels are right-aligned in the scale column and centered on their line.
                Rectangle r = new Rectangle(0, (int)y - 7, ScaleWidth - 3, 14);
                TextRenderer.DrawText(g, v.ToString("0.###", CultureInfo.InvariantCulture), Font, r, ScaleColor, TextFormatFlags.Right | TextFormatFlags.VerticalCenter);
            }
        }

        private void DrawHelpIcon(Graphics g, Rectangle content)
        {
            // A 14-pixel circle in the content's top right corner.
            Rectangle r = new Rectangle(content.Right - 16, content.Top + 2, 14, 14);
            using (SolidBrush brush = new SolidBrush(TooltipColor))
                g.FillEllipse(brush, r);
            TextRenderer.DrawText(g, "?", Font, r, TooltipTextColor, TextFormatFlags.HorizontalCenter | TextFormatFlags.VerticalCenter);
        }

        private void DrawTooltip(Graphics g)
        {
            Size size = TextRenderer.MeasureText(mTooltip, Font);
            Rectangle r = new Rectangle(mTooltipLocation.X + 12, mTooltipLocation.Y + 12, size.Width + 6, size.Height + 4);
            // Flips to the left of or above the mouse when it would leave the client area, but
            // never past the left or top edge.
            if (r.Right > ClientSize.Width)
                r.X = Math.Max(0, mTooltipLocation.X - r.Width - 4);
            if (r.Bottom > ClientSize.Height)
                r.Y = Math.Max(0, mTooltipLocation.Y - r.Height - 4);
            using (SolidBrush brush = new SolidBrush(TooltipColor))
                g.FillRectangle(brush, r);
            TextRenderer.DrawText(g, mTooltip, Font, new Point(r.X + 3, r.Y + 2), TooltipTextColor);
        }
        #endregion

        protected override void Dispose(bool disposing)
        {
            if (disposing)
                mCurves.Changed -= Curves_Changed;
            base.Dispose(disposing);
        }
    }
}
