/*
 * Base for sequence items that edit one or more numeric curves stored in entity properties, one
 * property per curve index as the subclass chooses. The constructor builds a CurveItemEditor with
 * a single area and reads cloned curves from the properties. For any curve that is absent or has
 * fewer than two keys, it creates and stores a two-key default, then adds each curve to the area.
 * Edits in the editor come back through OnEditorDataChange, which writes clones of all curves to
 * the entity. Outside property changes reload the clones and reassign them to the editor; the
 * curves list, the properties and the editor's curves are all matched by index.
 */
namespace RENNOTIX.Editor.View.SequenceEditor.Items
{
    using System;
    using System.Collections.Generic;
    using System.Drawing;
    using RENNOTIX.Editor.EntityCommands;
    using RENNOTIX.Tools.CommandSystem;
    using RENNOTIX.Tools.Editor.Model;
    using RENNOTIX.Tools.G2Utility;
    using RENNOTIX.Tools.G2Utility.CurveModel;
    using JetBrains.Annotations;
    using RENNOTIX.Tools.SequenceEditorControl;
    using RENNOTIX.Tools.Base;
    using RENNOTIX.Tools.TypeSystem;

    /// <summary>
    /// The curve item base.
    /// </summary>
    [UsedImplicitly]
    internal abstract class CurveItemBase : ItemBase
    {
        /// <summary>
        /// The curve item editor.
        /// </summary>
        private CurveItemEditor curveItemEditor;

        /// <summary>
        /// Gets the property name for curve.
        /// </summary>
        /// <param name="curveIndex">The curve index.</param>
        /// <returns>The property name.</returns>
        protected abstract string GetPropertyNameForCurve(int curveIndex);

        /// <summary>
        /// Called only when the track is an EntityPropertyTrackWrapper with a target entity and
        /// property info. The lists arrive with one 1.0 entry per curve, and the subclass
        /// overwrites entries in place. These values feed the curves created when a property holds
        /// no usable curve.
        /// </summary>
        protected abstract void GetDefaultCurveValues(Entity targetEntity, PropertyInfo propertyInfo, List<double> startValues, List<double> endValues);

        /// <summary>
        /// Gets the track item editor.
        /// </summary>
        /// <value>The track item editor.</value>
        public override ITrackItemEditor Editor
        {
            get
            {
                return this.curveItemEditor;
            }
        }
        
        /// <summary>
        /// Resizes the item.
        /// </summary>
        /// <param name="newLength">The new item length.</param>
        /// <param name="mode">The resize mode.</param>
        public override void Resize(double newLength, ItemResizeMode mode)
        {
            // An equal length returns before both the trim and the Length update.
            if (newLength == this.Length)
            {
                return; // no change
            }

            switch (mode)
            {
                case ItemResizeMode.TrimRight:
                case ItemResizeMode.TrimLeft:
                    // Each curve is trimmed from the old length to the new one, then all curves
                    // are written back to the entity.
                    foreach (var curve in this.curves)
                    {
                        CurveItemUtility.TrimCurve(curve, this.Length, newLength, mode);
                    }

                    this.OnEditorDataChange();
                    break; 
            }

            // Modes other than the two trims only change Length.
            this.Length = newLength;
        }

        /// <summary>
        /// Gets a value indicating whether this <see cref="ItemBase" /> is maximizable.
        /// </summary>
        /// <value><c>true</c> if maximizable; otherwise, <c>false</c>.</value>
        public override bool Maximizable
        {
            get
            {
                return true;
            }
        }

        /// <summary>
        /// One slot per curve index, in the same order as GetPropertyNameForCurve and the editor
        /// area's curves.
        /// </summary>
        protected readonly List<Curve> curves = new List<Curve>();
        
        /// <summary>
        /// Initializes a new instance of the <see cref="CurveItemBase" /> class.
        /// </summary>
        /// <param name="track">The item track.</param>
        /// <param name="entity">The entity instance.</param>
        /// <param name="numCurves">The num curves.</param>
        /// <param name="treatAsInteger">if set to <c>true</c> [treat as integer].</param>
        protected CurveItemBase(ITrack track, Entity entity, int numCurves, bool treatAsInteger)
            : base(track, entity)
        {
            this.curveItemEditor = new CurveItemEditor(this, true);

            // One unnamed area holds every curve of the item; WhenEntityPropertyChanged reaches it
            // as area 0.
            CurveItemEditorArea area = new CurveItemEditorArea(string.Empty);
            this.curveItemEditor.AddArea(area);            
            this.curveItemEditor.DataChanged += this.OnEditorDataChange;
            this.Options = TrackItemOptions.Cutable;

            List<double> startValues = new List<double>();
            List<double> endValues = new List<double>();
            // The null placeholders must exist first, because UpdateCurvesFromProperty walks
            // curves.Count and would read no properties from an empty list. Defaults start at 1.0
            // for each curve.
            for (int i = 0; i < numCurves; ++i)
            {
                this.curves.Add(null);
                startValues.Add(1d);
                endValues.Add(1d);
            }

            // Only a track bound to a target entity property lets the subclass replace the 1.0
            // defaults.
            EntityPropertyTrackWrapper epTrack = this.Track as EntityPropertyTrackWrapper;
            if (epTrack != null)
            {
                Entity targetEntity = epTrack.GetTargetEntity();
                PropertyInfo propertyInfo = epTrack.GetTargetPropertyInfo();
                if (targetEntity != null && propertyInfo != null)
                {
                    this.GetDefaultCurveValues(targetEntity, propertyInfo, startValues, endValues);
                }
            }        

            this.UpdateCurvesFromProperty();

            List<Color> defaultColors = new List<Color>() { Color.Red, Color.Green, Color.Blue, Color.Black };
            for (int i = 0; i < numCurves; ++i)
            {
                if (this.curves[i] == null)
                {
                    // A missing or too-short curve gets a two-key default. Integer curves use the
                    // linear evaluator; the rest use the spline evaluator.
                    this.CreateMissingCurve(i, startValues[i], endValues[i], 
                        treatAsInteger ? typeof(LinearCurveEvaluator) : typeof(SplineCurveEvaluator));
                }

                // Curve i is drawn in color i of red, green, blue and black.
                CurveItemEditorCurve curvearea = new CurveItemEditorCurve(this.curves[i], defaultColors[i]);
                curvearea.DisplayAsIntegerValues = treatAsInteger;
                area.AddCurve(curvearea);
            }
        }

        protected override void Dispose(bool disposing)
        {
            if (!this.IsDisposed)
            {
                if (disposing)
                {
                    for (int i = 0; i < this.curves.Count; ++i)
                    {
                        this.curves[i] = null;
                    }

                    // Unsubscribing drops the editor's reference to this item through its
                    // DataChanged event.
                    this.curveItemEditor.DataChanged -= this.OnEditorDataChange;
                    this.curveItemEditor = null;
                }
            }

            base.Dispose(disposing);
        }

        /// <summary>
        /// Outside changes reload cloned curves. Curves that are now missing are recreated from 0
        /// to 0 with a spline, not with the constructor's defaults. Each editor curve is reassigned
        /// because the reload made new Curve objects.
        /// </summary>
        protected override void WhenEntityPropertyChanged(Entity entity, string propertyName, object previousValue)
        {
            base.WhenEntityPropertyChanged(entity, propertyName, previousValue);

            this.UpdateCurvesFromProperty();
            for (int i = 0; i < this.curves.Count; ++i)
            {
                if (this.curves[i] == null)
                {
                    this.CreateMissingCurve(i, 0, 0, typeof(SplineCurveEvaluator));
                }

                this.curveItemEditor.GetArea(0).GetEditorCurve(i).Curve = this.curves[i];
            }
        }

        /// <summary>
        /// Builds a two-key curve spanning relative time 0 to 1. It is written to the entity with
        /// SetPropertyValue directly, not through CoreEntityCommands, with IgnorePropertyChange set
        /// around the write.
        /// </summary>
        private void CreateMissingCurve(int curveIndex, double startValue, double endValue, Type evaluatorType)
        {
            this.curves[curveIndex] = new Curve("Curve" + curveIndex);
            this.curves[curveIndex].DefaultEvaluatorType = evaluatorType;
            this.curves[curveIndex].DefaultContinuity = CurveContinuityKind.C1;
            this.curves[curveIndex].AddKey(this.CreateCurveKey(this.curves[curveIndex], 0d, startValue, evaluatorType));
            this.curves[curveIndex].AddKey(this.CreateCurveKey(this.curves[curveIndex], 1d, endValue, evaluatorType));
            this.IgnorePropertyChange = true;
            this.EntityInstance.SetPropertyValue(this.GetPropertyNameForCurve(curveIndex), this.curves[curveIndex]);
            this.IgnorePropertyChange = false;
        }

        private void UpdateCurvesFromProperty()
        {
            for (int i = 0; i < this.curves.Count; ++i)
            {
                Curve curve = this.EntityInstance.GetPropertyValue(this.GetPropertyNameForCurve(i)) as Curve;
                // The slot is cleared first, so a property that is missing, is not a Curve, or has
                // fewer than two keys leaves it null for the caller to refill.
                this.curves[i] = null;

                if (curve != null && curve.Count >= 2)
                {
                    // A clone is kept so editor changes do not alter the entity's curve object
                    // until OnEditorDataChange writes them back.
                    this.curves[i] = curve.Clone();
                }
            }
        }

        private CurveKey CreateCurveKey(Curve curve, double time, double value, Type curveEvaluatorType)
        {
            // Both control points sit at the key's value, 0.05 either side in time. A key at (0,
            // 1) gets control points at (-0.05, 1) and (0.05, 1).
            CurveKey key = new CurveKey(
                curve, 
                new CurvePosition(time, value),
                CurveContinuityKind.C1,
                curveEvaluatorType)
            {
                ControlPoints = new[]
                {
                    new CurvePosition(time - 0.05, value),
                    new CurvePosition(time + 0.05, value)
                }
            };

            return key;
        }

        /// <summary>
        /// Writes every curve back, not only the changed ones. Each is a fresh clone, so the entity
        /// never shares the instance the editor keeps editing. IgnorePropertyChange is set around
        /// the writes, as in CreateMissingCurve.
        /// </summary>
        private void OnEditorDataChange()
        {
            this.IgnorePropertyChange = true;
            for (int i = 0; i < this.curves.Count; ++i)
            {
                CoreEntityCommands.SetProperty(this.EntityInstance, this.GetPropertyNameForCurve(i), this.curves[i].Clone());
            }

            this.IgnorePropertyChange = false;
        }
    }
}
