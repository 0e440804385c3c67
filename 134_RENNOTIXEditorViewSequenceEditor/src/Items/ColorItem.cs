/*
 * Keeps a color gradient for an entity in step with the entity's three channel curve properties,
 * m_curveRed, m_curveGreen and m_curveBlue. On construction and on every outside property change,
 * the channels are read into one ColorCurve, which is shared with a ColorItemEditor. When the
 * editor or a trim changes that curve, OnDataChanged splits it back into three channel curves with
 * values from 0 to 1 and writes them to the entity. IgnorePropertyChange is set around those
 * writes so the item's own writes can be told apart from outside changes.
 */
namespace RENNOTIX.Editor.View.SequenceEditor.Items
{
    using System;
    using System.Drawing;
    using RENNOTIX.Editor.EntityCommands;
    using RENNOTIX.Tools.Base;
    using RENNOTIX.Tools.CommandSystem;
    using RENNOTIX.Tools.Editor.Model;
    using RENNOTIX.Tools.G2Utility.CurveModel;
    using JetBrains.Annotations;
    using RENNOTIX.Tools.SequenceEditorControl;

    /// <summary>
    /// The color item
    /// </summary>
    [UsedImplicitly]
    internal sealed class ColorItem : ItemBase
    {
        /// <summary>
        /// One ColorCurve instance, shared by reference with the editor and its handles. A property
        /// reload replaces it and hands the new one to the editor.
        /// </summary>
        private ColorCurve mCurve;
        private ColorItemEditor mEditor;

        /// <summary>
        /// Initializes a new instance of the <see cref="ColorItem"/> class.
        /// </summary>
        /// <param name="track">The color item track.</param>
        /// <param name="entity">The entity instance for the item.</param>
        public ColorItem(ITrack track, Entity entity)
            : base(track, entity)
        {
            // The curve has to exist before the editor is built, because the editor creates one
            // handle per key of it.
            this.UpdateCurveFromProperty();
            this.mEditor = new ColorItemEditor(this, this.mCurve);
            // Every handle move, insert, delete or recolor in the editor raises DataChange, so
            // this subscription is what writes edits back to the entity.
            this.mEditor.DataChange += this.OnDataChanged;
            this.Options = TrackItemOptions.Cutable;  
        }

        /// <summary>
        /// Resizes the item.
        /// </summary>
        /// <param name="newLength">The new item length.</param>
        /// <param name="mode">The resize mode.</param>
        public override void Resize(double newLength, ItemResizeMode mode)
        {
            // An equal length means there is nothing to trim, so neither the curve nor the base
            // length is touched.
            if (newLength == this.Length)
            {
                return; // no change
            }

            switch (mode)
            {
                case ItemResizeMode.TrimRight:
                case ItemResizeMode.TrimLeft:
                    // curve modified
                    CurveItemUtility.TrimColorCurve(this.mCurve, this.Length, newLength, mode);
                    // Trimming changes key times in the shared curve, so the three channel
                    // properties must be rewritten.
                    this.OnDataChanged(this, null);
                    break;

                // Key times are relative to the item length, so scaling leaves them as they are.
                case ItemResizeMode.Scale:
                    // no curve modify (length was same)
                    break;

                default:
                    G2Debug.Fail("Unsupported resize mode");
                    break;
            }

            base.Resize(newLength, mode);
        }

        /// <summary>
        /// A usable source needs all three properties to be curves with at least two keys each.
        /// Otherwise a two-key red-to-blue gradient replaces them and is written straight back, so
        /// the entity then holds three matching channel curves. This path runs from the constructor
        /// before mEditor is assigned, so OnDataChanged must not use the editor.
        /// </summary>
        private void UpdateCurveFromProperty()
        {
            Curve r = this.EntityInstance.GetPropertyValue("m_curveRed") as Curve;
            Curve g = this.EntityInstance.GetPropertyValue("m_curveGreen") as Curve;
            Curve b = this.EntityInstance.GetPropertyValue("m_curveBlue") as Curve;

            if (r != null && g != null && b != null && (r.Count >= 2 && g.Count >= 2 && b.Count >= 2))
            {
                this.mCurve = new ColorCurve(r, g, b);
            }
            else
            {
                this.mCurve = new ColorCurve(Color.Red, Color.Blue);
                this.OnDataChanged(this, null);
            }
        }

        /// <summary>
        /// Builds three fresh curves rather than editing the entity's curves, and scales each 0–255
        /// channel to 0–1. A key at time 0.25 with color (255, 128, 0) gives red 1.0, green about
        /// 0.502 and blue 0, all at time 0.25.
        /// </summary>
        private void OnDataChanged(object sender, EventArgs e)
        {
            Curve[] curves = new Curve[3];
            for (int i = 0; i < curves.Length; ++i)
            {
                curves[i] = new Curve();
            }

            double scale = 1 / 255d;
            for (int i = 0; i < this.mCurve.Count; i++)
            {
                ColorKey key = this.mCurve[i];
                curves[0].AddKey(key.Time, scale * key.Color.R);
                curves[1].AddKey(key.Time, scale * key.Color.G);
                curves[2].AddKey(key.Time, scale * key.Color.B);
            }

            // Every key but the last is set to the linear evaluator. With three color keys, keys 0
            // and 1 are set and key 2 keeps what the new Curve gave it.
            if (this.mCurve.Count > 0)
            {
                Type curveType = typeof(LinearCurveEvaluator);
                for (int i = 0; i < this.mCurve.Count - 1; ++i)
                {
                    curves[0][i].EvaluatorType = curveType;
                    curves[1][i].EvaluatorType = curveType;
                    curves[2][i].EvaluatorType = curveType;
                }
            }

            // The three writes are bracketed by IgnorePropertyChange so they can be told apart
            // from outside changes, which reload the curve and rebuild the editor's handles.
            this.IgnorePropertyChange = true;
            CoreEntityCommands.SetProperty(this.EntityInstance, "m_curveRed", curves[0]);
            CoreEntityCommands.SetProperty(this.EntityInstance, "m_curveGreen", curves[1]);
            CoreEntityCommands.SetProperty(this.EntityInstance, "m_curveBlue", curves[2]);
            this.IgnorePropertyChange = false;

            // The item change is reported only after all three channels are stored.
            this.RaiseItemChange();
        }

        /// <summary>
        /// An outside change re-reads all three channels and gives the editor the new ColorCurve,
        /// which makes it rebuild its handles.
        /// </summary>
        protected override void WhenEntityPropertyChanged(Entity entity, string propertyName, object previousValue)
        {
            base.WhenEntityPropertyChanged(entity, propertyName, previousValue);

            this.UpdateCurveFromProperty();
            this.mEditor.SetCurve(this.mCurve);
        }

        /// <summary>
        /// Gets the track item editor.
        /// </summary>
        /// <value>The track item editor.</value>
        public override ITrackItemEditor Editor
        {
            get
            {
                return this.mEditor;
            }
        }

        protected override void Dispose(bool disposing)
        {
            if (!this.IsDisposed)
            {
                if (disposing)
                {
                    this.mCurve = null;
                    // Unsubscribing drops the editor's reference to this item through its
                    // DataChange event.
                    this.mEditor.DataChange -= this.OnDataChanged;
                    this.mEditor = null;
                }
            }

            base.Dispose(disposing);
        }
    }
}
