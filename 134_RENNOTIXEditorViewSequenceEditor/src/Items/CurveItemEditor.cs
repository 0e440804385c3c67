/*
 * Edits one track item as a set of curve areas, each holding one or more curves, and forwards
 * painting, mouse input, hit testing and selection to those areas after shifting points into
 * item-local or area-local coordinates. It reads optional MinValue and MaxValue constraints from
 * the target property, then uses them to widen display ranges and clamp new values. When control
 * points are linked, adding, moving or deleting a key acts on the same key index in every curve of
 * every area. Edits are grouped in composite command scopes, and change notifications from areas
 * are re-raised through this editor's DataChanged event. A context menu lets the user set the
 * evaluator and continuity of selected keys, and copy or paste a keyframe value through the
 * clipboard.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using RENNOTIX.Tools.Base;
using RENNOTIX.Tools.CommandSystem;
using RENNOTIX.Tools.G2Utility;
using RENNOTIX.Tools.G2Utility.CurveModel;
using static RENNOTIX.Tools.G2Utility.GenericDelegates;
using RENNOTIX.Tools.SequenceEditorControl;
using RENNOTIX.Tools.TypeSystem;
using RENNOTIX.ToolsBase.Controls;
using RENNOTIX.Tools.UserDialog;
using Math = System.Math;

namespace RENNOTIX.Editor.View.SequenceEditor.Items
{
    /// <summary>
    /// The areas list is the only store of curves. EditorCurves flattens it in area order, and
    /// several methods index areas[0] or EditorCurves[0], so at least one area with one curve must
    /// be added before those methods run.
    /// </summary>
    internal sealed class CurveItemEditor : TrackItemEditorBase
    {
        #region Fields

        /// <summary>
        /// Backing store for the public DataChanged event, whose add and remove accessors forward
        /// here. RaiseDataChanged invokes it.
        /// </summary>
        private event VoidFunc dataChanged;
        /// <summary>
        /// Order matters here. HitTestArea and the mouse handlers stop at the first matching area,
        /// and SetKeyFrame maps newValues to curves in this same order.
        /// </summary>
        private readonly List<CurveItemEditorArea> areas = new List<CurveItemEditorArea>();

        /// <summary>
        /// Time tolerance used by IsSinglePoint. For example, handles at 2.0 and 2.0000005 count as
        /// one point, while 2.0 and 2.00001 do not.
        /// </summary>
        private const double PARALLEL_HANDLES_DELTA = 0.000001;
        /// <summary>
        /// When true, every curve is treated as having a key at the same index. Adding and deleting
        /// then act on all curves at once, and SetKeyFrame asserts this flag.
        /// </summary>
        private readonly bool linkControlPoints;

        #endregion

        #region Initialitation

        /// <summary>
        /// Both limits stay null unless the track is an EntityPropertyTrackWrapper with target
        /// property info. With null limits, ClampValue and GetValueRange leave values unchanged.
        /// </summary>
        public CurveItemEditor(ITrackItem item, bool linkControlPoints) : base(item)
        {
            this.linkControlPoints = linkControlPoints;

            // Check if we have a min and/or max value, if so, set that
            EntityPropertyTrackWrapper track = Item.Track as EntityPropertyTrackWrapper;
            if (track == null)
                return;

            PropertyInfo trackInfo = track.GetTargetPropertyInfo();
            if (trackInfo == null)
                return;

            Dictionary<string, string> constraints = trackInfo.ParsedConstraintText;
            if (constraints.ContainsKey("MinValue"))
            {
                string value = constraints["MinValue"];
                double minValue;
                // double.TryParse with no culture argument uses the current culture. A value that
                // does not parse leaves the limit null without any error.
                if (double.TryParse(value, out minValue))
                    PropertyMinValue = minValue;
            }

            if (constraints.ContainsKey("MaxValue"))
            {
                string value = constraints["MaxValue"];
                double maxValue;
                if (double.TryParse(value, out maxValue))
                    PropertyMaxValue = maxValue;
            }
        }
        /// <summary>
        /// Sets the owner and subscribes OnDataChanged, so the area's changes reach this editor's
        /// subscribers. Adding the same area twice would list it and subscribe it twice.
        /// </summary>
        public void AddArea(CurveItemEditorArea area)
        {
            areas.Add(area);
            area.Owner = this;

            // Forward event
            area.DataChanged += OnDataChanged;
        }
        /// <summary>
        /// Indexes the list directly, so an index outside 0..NumAreas-1 throws.
        /// </summary>
        public CurveItemEditorArea GetArea(int index) { return areas[index]; }

        #endregion

        #region Properties

        /// <summary>
        /// AsReadOnly wraps the live list, so areas added later also show up through this view.
        /// </summary>
        public ReadOnlyCollection<CurveItemEditorArea> Sections { get { return areas.AsReadOnly(); } }

        public bool IsControlPointsLinked { get { return linkControlPoints; } }

        public event VoidFunc DataChanged
        {
            add { dataChanged += value; }
            remove { dataChanged -= value; }
        }

        #region Constraints support
        public double? PropertyMinValue { get; private set; }

        public double? PropertyMaxValue { get; private set; }
        #endregion

        #endregion

        #region Public methods

        /// <summary>
        /// Constraints only ever widen the range. For example, an area range of [0.2, 0.8] with
        /// MinValue 0 and MaxValue 10 becomes [0, 10], while a range of [-5, 3] with MinValue 0
        /// keeps -5.
        /// </summary>
        public override void GetValueRange(int area, out double minValue, out double maxValue)
        {
            areas[area].GetValueRange(out minValue, out maxValue);
            // Widen range to include constraints
            if (PropertyMinValue != null)
                minValue = Math.Min(minValue, (double)PropertyMinValue);
            if (PropertyMaxValue != null)
                maxValue = Math.Max(maxValue, (double)PropertyMaxValue);
        }

        public override bool HandleMouseDown(MouseEventArgs e, Rectangle itemRect)
        {
            var pos = e.Location;
            // Subtracting the item rectangle's origin turns the control-space mouse position into
            // item space. The areas receive both this position and the raw event.
            pos.Offset(-itemRect.Location.X, -itemRect.Location.Y);
            foreach (var area in areas)
                if (area.HandleMouseDown(e, pos))
                    return true;
            return false;
        }

        public override bool HandleMouseDoubleClick(MouseEventArgs e, Rectangle itemRect)
        {
            var pos = e.Location;
            pos.Offset(-itemRect.Location.X, -itemRect.Location.Y);
            foreach (var area in areas)
                if (area.HandleMouseDoubleClick(e, pos))
                    return true;
            return false;
        }

        public override int NumAreas { get { return areas.Count; } }

        public override void SetZoom(int area, double minDisplayValue, double maxDisplayValue)
        {
            areas[area].SetZoom(minDisplayValue, maxDisplayValue);
        }

        /// <summary>
        /// Returns one value per curve, in EditorCurves order. For example, with Start 10 and
        /// Length 4, time 12 maps to 0.5, and time 20 maps to 2.5, which is clamped to 1.
        /// </summary>
        public double[] GetValue(double time)
        {
            double relativeTime = G2Math.Clamp(ConvertTimeToRelativeItemTime(time), 0.0, 1.0);
            return EditorCurves.Select(curve => curve.Curve.EvaluateAt(relativeTime)).ToArray();
        }
        /// <summary>
        /// newValues must hold one value per curve, in EditorCurves order. The existing-key lookup
        /// uses only the first curve of the first area, and relies on linking so that the same
        /// index names the same key in every curve.
        /// </summary>
        public void SetKeyFrame(double time, double[] newValues)
        {
            G2Debug.Assert(linkControlPoints);
            G2Debug.Assert(newValues.Length == EditorCurves.Count());
            double relativeTime = Math.Max(0, Math.Min(1, ConvertTimeToRelativeItemTime(time)));

            var items = new List<ITrackItemHandle>(areas[0].EditorCurves[0].GetPositionHandles());
            int existing = GetNearestExistingKeyInSameFrame(time, items);
            if (existing != -1)
            {
                // moving one key is as easy as moving all others:
                double testTime = areas[0].EditorCurves[0].Curve[existing].Time;

                int i = 0;
                foreach (var curve in EditorCurves)
                {
                    curve.Curve.MoveKey(existing, new CurvePosition(testTime, newValues[i]));
                    ++i;
                }
            }
            else // just add a new control point
            {
                int i = 0;
                foreach (var curve in EditorCurves)
                {
                    curve.AddControlPoint(relativeTime, newValues[i]);
                    ++i;
                }
            }

            // Areas grow their value range to fit the new values before listeners are notified and
            // the view is invalidated.
            foreach (CurveItemEditorArea area in areas)
                area.ExpandValueRangeToFit();

            RaiseDataChanged();
            Invalidate();
        }

        /// <summary>
        /// The result is not clamped. For example, with Start 10 and Length 4, time 8 gives -0.5
        /// and time 16 gives 1.5, so callers clamp it themselves.
        /// </summary>
        private double ConvertTimeToRelativeItemTime(double time)
        {
            // convert from absolute time to relative [0, 1] in item
            time -= Item.Start;
            time /= Item.Length;
            return time;
        }
        public override void Paint(Graphics g, bool loop)
        {
            foreach (var area in areas)
                area.Paint(g, loop);
        }

        /// <summary>
        /// Each area's candidate is combined with the best hit found so far through
        /// GetClosestHandle. The method returns null when no area reports a handle.
        /// </summary>
        public override ITrackItemHandle HitTest(Point itemSpacePos)
        {
            ITrackItemHandle hit = null;
            foreach (var area in areas)
                hit = ItemEditorUtils.GetClosestHandle(hit, area.HitTest(itemSpacePos), itemSpacePos);
            return hit;
        }
        /// <summary>
        /// Area rectangles are in item space and are built from each area's Pos and Size. The first
        /// containing area wins, and -1 means the point lies outside all of them.
        /// </summary>
        public override int HitTestArea(Point pos)
        {
            for (int n = 0; n < areas.Count; ++n)
            {
                var rect = new Rectangle(areas[n].Pos, areas[n].Size);
                if (rect.Contains(pos))
                    return n;
            }
            return -1;
        }

        public int GetAreaIndex(CurveItemEditorArea area)
        {
            return areas.IndexOf(area);
        }

        /// <summary>
        /// A lazy iterator, so nothing is tested until the caller enumerates it. The rectangle is
        /// moved into each area's local space by subtracting that area's Pos.
        /// </summary>
        public override IEnumerable<ITrackItemHandle> Select(Rectangle selectionRect)
        {
            foreach (var area in areas)
            {
                var correctedRect = new Rectangle(selectionRect.Location - new Size(area.Pos), selectionRect.Size);
                foreach (var hit in area.Select(correctedRect))
                    yield return hit;
            }
        }
        /// <summary>
        /// Sent to every curve, because a handle may belong to any of them. Each curve handles the
        /// call itself.
        /// </summary>
        public override void Select(ITrackItemHandle handle)
        {
            foreach (CurveItemEditorCurve curveEditor in EditorCurves)
                curveEditor.Select(handle);
        }
        public override void Unselect(ITrackItemHandle handle)
        {
            foreach (CurveItemEditorCurve curveEditor in EditorCurves)
                curveEditor.Unselect(handle);
        }

        /// <summary>
        /// Returns null when the point is outside every area, or when a key is found near that time
        /// in the area's first curve. Otherwise it returns the handle of the new control point.
        /// </summary>
        public override ITrackItemHandle CreateNewControlPointAt(Point pos)
        {
            int area = HitTestArea(pos);
            if (area == -1)
                return null;

            CurveItemEditorCurve firstCurveInArea = areas[area].EditorCurves[0];

            var items = new List<ITrackItemHandle>(areas[area].EditorCurves[0].GetPositionHandles());
            
            // snap to big grid
            double time = LocalPixelXToTime(pos.X);
            // The existing-key check uses the unquantized time. Quantizing happens only
            // afterwards, for the insert position.
            int existing = GetNearestExistingKeyInSameFrame(time, items);
            time = SeqEditor.Time.QuantizeTimeSeconds(time);


            // add at the temporary key frame time
            // 1a. Frame time is absolute time in the sequence --> convert to relative item time,
            //     for inserting the control point in the curve at the right place
            double relativeTime = (time - Item.Start) / Item.Length;



            // 1b. With channel linking there will only be one handle, so the positions of all channels needs is applied, 
            //     according to each value of each channel

            ITrackItemHandle newPoch;
            // 2. set an initial y value for the new handle at the position the mouse is, so it doesn't need to jump if moved in y.
            if (existing == -1)
            {
                if (linkControlPoints)
                {
                    // One scope groups the additions to all curves into a single command.
                    // DataChanged is raised before Commit.
                    using (var cmd = new CompositeCommandScope("Sequence editor: Create new curve control point"))
                    {
                        ITrackItemHandle newPoc = null;
                        foreach (CurveItemEditorCurve editorCurve in EditorCurves)
                            newPoc = editorCurve.AddControlPoint(relativeTime);
                        RaiseDataChanged();
                        cmd.Commit();
                        newPoch = newPoc;
                    }

                }
                else 
                {
                    // In unlinked mode the area must hold exactly one curve. The key's value comes
                    // from the mouse's y position, clamped to the constraints.
                    double yValue = areas[area].GetYValue(pos.Y);
                    yValue = ClampValue(yValue);

                    using (var cmd = new CompositeCommandScope("Sequence editor: Create new curve control point"))
                    {
                        G2Debug.Assert(areas[area].EditorCurves.Count == 1);
                        ITrackItemHandle newPoc = firstCurveInArea.AddControlPoint(relativeTime, yValue);
                        RaiseDataChanged();
                        cmd.Commit();
                        newPoch = newPoc;
                    }
                }

            }
            else
                return null;

        return newPoch;
        }
        /// <summary>
        /// Null limits pass the value through unchanged. For example, with MinValue 0 and MaxValue
        /// 1, 1.3 becomes 1 and -0.2 becomes 0.
        /// </summary>
        public double ClampValue(double value)
        {
            // Clamp values to constraints
            if (PropertyMinValue != null)
                value = Math.Max(value, (double)PropertyMinValue);
            if (PropertyMaxValue != null)
                value = Math.Min(value, (double)PropertyMaxValue);
            return value;
        }
        public IEnumerable<CurveItemEditorCurve> EditorCurves
        {
            // A deferred query that is rebuilt on each enumeration, so it reflects the current
            // areas. Curves are ordered by area first, then by their order within the area.
            get { return from area in areas from curveEditor in area.EditorCurves select curveEditor; }
        }

        #region Command Interface
        public override void DeleteHandles(IEnumerable<ITrackItemHandle> handles)
        {
            using (var cmd = new CompositeCommandScope("Sequence editor: Delete curve handle(s)"))
            {
                List<ITrackItemHandle> toDelete;
                // Linked deletion collects each distinct key index any given handle has in any
                // curve. It then looks up the handle at each such index in every curve, so
                // removing a point on one channel removes it from all channels.
                if (linkControlPoints)
                {
                    toDelete = new List<ITrackItemHandle>();
                    List<int> allIndices = new List<int>();
                    foreach (var curveEditor in EditorCurves)
                    {
                        foreach (var handle in handles)
                        {
                            int index = curveEditor.GetPositionHandleIndex(handle);
                            if (index > -1 && !allIndices.Contains(index))
                                allIndices.Add(index);
                        }
                    }
                    // Indices are gathered in a first pass and handles looked up in a second, both
                    // before any deletion. The lookups therefore see the curves unchanged.
                    foreach (var curveEditor in EditorCurves)
                        foreach (int index in allIndices)
                            toDelete.Add(curveEditor.GetPositionHandle(index));
                }
                else
                    toDelete = new List<ITrackItemHandle>(handles);
                
                // Every curve receives the full list and deletes whichever handles are its own.
                foreach (var curveEditor in EditorCurves)
                    curveEditor.DeletePositionHandles(toDelete);
                
                cmd.CommitIfNonEmpty();
            }
        }
        #endregion

        public override IEnumerable<ToolStripItem> GetContextCommands(SequenceEditorControl editor)
        {
            List<ToolStripItem> contextMenu = new List<ToolStripItem>();

            bool selectionContainsHandle = false;
            // Evaluator entries appear only if the selection holds at least one curve position
            // handle. That handle may come from another item's editor.
            foreach (ITrackItemHandle handle in SeqEditor.Selection.Handles)
            {
                if (handle is CurveItemPositionHandle)
                {
                    selectionContainsHandle = true;
                    break;
                }
            }

            if (selectionContainsHandle)
            {
                AddEvaluatorToContextMenu(contextMenu, "Constant", typeof(ConstantCurveEvaluator), CurveContinuityKind.C0);
                AddEvaluatorToContextMenu(contextMenu, "Linear", typeof(LinearCurveEvaluator), CurveContinuityKind.C0);
                AddEvaluatorToContextMenu(contextMenu, "Spline - Free form", typeof(SplineCurveEvaluator), CurveContinuityKind.C0);
                AddEvaluatorToContextMenu(contextMenu, "Spline - Constant direction in point", typeof(SplineCurveEvaluator), CurveContinuityKind.C1);
                AddEvaluatorToContextMenu(contextMenu, "Spline - Constant speed in point", typeof(SplineCurveEvaluator), CurveContinuityKind.C2);
                // Add custom evaluators
                foreach (Type type in Singleton<CurveEvaluatorRegistry>.Instance.EvaluatorTypes)
                    if (!standardEvaluators.Contains(type))
                        AddEvaluatorToContextMenu(contextMenu, Singleton<CurveEvaluatorRegistry>.Instance.GetDisplayName(type), type, CurveContinuityKind.C0);
            }

            contextMenu.Add(new ToolStripSeparator());

            // The Enabled state is computed once, when the menu is built. The click handlers check
            // the same condition again before acting.
            contextMenu.Add(new ToolStripMenuItem("Copy Keyframe Value", null, CopyValueAtSelectedTimeToClipboard)
            {
                Enabled = CanCopyValueAtSelectedTimeToClipboard(),
            });
            contextMenu.Add(new ToolStripMenuItem("Paste Keyframe Value", null, PasteValueAtSelectedTimeFromClipboard)
            {
                Enabled = CanPasteValueAtSelectedTimeFromClipboard(),
            });

            return contextMenu;
        }

        #endregion

        #region Private methods

        /// <summary>
        /// Holds the distinct items that own selected curve handles, along with the earliest and
        /// latest handle time. IsSinglePoint requires exactly one item and a time span below
        /// PARALLEL_HANDLES_DELTA.
        /// </summary>
        private sealed class TimeRangeDescription
        {
            private readonly HashSet<ITrackItem> items;
            private readonly double minTime;
            private readonly double maxTime;
            public TimeRangeDescription(HashSet<ITrackItem> items, double minTime, double maxTime)
            {
                this.items = items;
                this.minTime = minTime;
                this.maxTime = maxTime;
            }
            public IEnumerable<ITrackItem> Items { get { return items; } }
            public double MaxTime { get { return maxTime; } }
            public double MinTime { get { return minTime; } }
            public bool IsSinglePoint
            {
                get
                {
                    return items.IsSingle() && (maxTime - minTime) < PARALLEL_HANDLES_DELTA;
                }
            }
        }

        /// <summary>
        /// The evaluators that have fixed menu entries. They are excluded from the registry loop so
        /// they are not listed twice.
        /// </summary>
        private static readonly List<Type> standardEvaluators = ListUtil.ElementList(
            typeof(ConstantCurveEvaluator),
            typeof(LinearCurveEvaluator),
            typeof(SplineCurveEvaluator));

        /// <summary>
        /// Returns null when no curve position handle is selected. Items are taken from each
        /// handle's own editor, not from this editor.
        /// </summary>
        private TimeRangeDescription GetSelectedTimeRange()
        {
            var curveHandles = new List<CurveItemPositionHandle>(SeqEditor.Selection.Handles.OfType<CurveItemPositionHandle>());
            if (curveHandles.IsEmpty())
                return null;
            return new TimeRangeDescription(
                new HashSet<ITrackItem>(curveHandles.Select(handle => handle.Editor.Item)),
                curveHandles.Min(handle => handle.Time),
                curveHandles.Max(handle => handle.Time));
        }

        private bool CanCopyValueAtSelectedTimeToClipboard()
        {
            var timeRange = GetSelectedTimeRange();
            return timeRange != null && timeRange.IsSinglePoint;
        }

        /// <summary>
        /// The check is repeated because the selection can change between building the menu and the
        /// click. Only a CurveTrajectoryItem is supported; its value at MinTime goes to the
        /// clipboard as an invariant Matrix43 string.
        /// </summary>
        private void CopyValueAtSelectedTimeToClipboard(object sender, EventArgs args)
        {
            if (!CanCopyValueAtSelectedTimeToClipboard())
                return;
            var timeRange = GetSelectedTimeRange();
            var item = timeRange.Items.Single() as CurveTrajectoryItem;
            if (item == null)
            {
                Dialog.ShowError("Copying non-trajectory keys is not yet supported.");
                return;
            }
            Matrix43 keyframeValue = item.GetValue(timeRange.MinTime);
            var typeConverter = TypeConverters.GetTypeConverter(typeof(Matrix43));
            ClipboardUtil.SafeSetText(SeqEditor, typeConverter.ConvertToInvariantString(keyframeValue));
        }

        /// <summary>
        /// Enabled only when a single point is selected and the clipboard text parses as a
        /// Matrix43. An empty string is used as the fallback text when reading the clipboard.
        /// </summary>
        private bool CanPasteValueAtSelectedTimeFromClipboard()
        {
            var timeRange = GetSelectedTimeRange();
            if (timeRange == null || !timeRange.IsSinglePoint)
                return false;
            Matrix43 clipboardMatrix;
            return TypeConverters.TryParse(ClipboardUtil.SafeQuietGetText(SeqEditor, string.Empty), out clipboardMatrix);
        }

        private void PasteValueAtSelectedTimeFromClipboard(object sender, EventArgs args)
        {
            if (!CanPasteValueAtSelectedTimeFromClipboard())
                return;
            Matrix43 clipboardMatrix;
            // Parsed again at click time, since the clipboard may have changed after the menu was
            // built. The write is wrapped in one command scope.
            TypeConverters.TryParse(ClipboardUtil.SafeQuietGetText(SeqEditor, string.Empty), out clipboardMatrix);
            var timeRange = GetSelectedTimeRange();
            var item = timeRange.Items.Single() as CurveTrajectoryItem;
            if (item == null)
            {
                Dialog.ShowError("Pasting into non-trajectory keys is not yet supported.");
                return;
            }
            using (var cmd = new CompositeCommandScope("Paste Keyframe Value"))
            {
                item.SetKeyFrame(timeRange.MinTime, clipboardMatrix);
                cmd.Commit();
            }
        }

        /// <summary>
        /// On click, the evaluator and continuity are applied to every selected curve position
        /// handle at its own key index, but only if RaiseBeginningChanges returns true.
        /// RaiseEndedChanges runs either way.
        /// </summary>
        private void AddEvaluatorToContextMenu(List<ToolStripItem> cm, string name, Type evaluatorType, CurveContinuityKind continuity)
        {
            ToolStripMenuItem item = new ToolStripMenuItem(name, null,
                (sender, e) =>
                {
                    if (SeqEditor.RaiseBeginningChanges("CurveItemEditor.SetEvaluatorOnSelection"))
                    {
                        foreach (ITrackItemHandle handle in SeqEditor.Selection.Handles)
                        {
                            CurveItemPositionHandle curveHandle = handle as CurveItemPositionHandle;
                            if (curveHandle != null)
                                curveHandle.CurveItemEditorCurve.SetEvaluatorAndContinuity(curveHandle.ControlPointIndex, evaluatorType, continuity);
                        }
                    }
                    SeqEditor.RaiseEndedChanges();
                });
                
            cm.Add(item);

            // Add check
            bool isChecked = true;
            foreach (ITrackItemHandle handle in SeqEditor.Selection.Handles)
            {
                CurveItemPositionHandle curveHandle = handle as CurveItemPositionHandle;
                if (curveHandle != null)
                {
                    CurveKey key = curveHandle.CurveItemEditorCurve.Curve[curveHandle.ControlPointIndex];
                    if (key.EvaluatorType != evaluatorType || key.Continuity != continuity)
                    {
                        isChecked = false;
                        break;
                    }
                }
            }

            if (isChecked)
                item.Checked = true;
        }

        /// <summary>
        /// Does nothing when there are no subscribers. OnDataChanged is the handler attached to
        /// each area, so area changes are re-raised here.
        /// </summary>
        private void RaiseDataChanged()
        {
            if (dataChanged != null)
                dataChanged();
        }
        private void OnDataChanged()
        {
            RaiseDataChanged();
        }
        #endregion
    }
}
