/*
 * Represents one key of a color curve as a handle that can be dragged, deleted and double-clicked.
 * The key is found by controlPointIndex in a ColorCurve shared with the editor. Times are stored
 * relative to the item (0 to 1) but shown and moved in sequence time. The Time setter accepts only
 * times strictly between the neighbouring keys and outside their frames, and never moves the first
 * or last key. MoveTo snaps its target to a frame. Any change writes the key back and raises the
 * editor's data change.
 */
namespace RENNOTIX.Editor.View.SequenceEditor.Items
{
    using System;
    using System.Drawing;
    using RENNOTIX.Tools.CommandSystem;
    using RENNOTIX.Tools.SequenceEditorControl;

    internal sealed class ColorItemHandle : ItemHandleBase
    {
        private readonly ColorCurve mCurve;

        internal ColorItemHandle(ColorItemEditor editor, int index, ColorCurve curve) : base(editor, index)
        {
            this.mCurve = curve;
        }

        public override string Name
        {
            get { return "Color handle"; }
        }

        public override double Time
        {
            get
            {
                // Key time is relative to the item; it is converted to sequence time on the way
                // out.
                var key = this.mCurve[this.controlPointIndex];
                return this.ConvertRelativeItemTimeToTime(key.Time);
            }

            set
            {
                // ColorKey is a struct, so key is a copy and must be stored back into the curve
                // for the change to take effect.
                var key = this.mCurve[this.controlPointIndex];
                // A time that fails the check is ignored silently, and the key stays where it was.
                if (this.CanMoveTo(value))
                {
                    key.Time = this.ConvertTimeToRelativeItemTime(value);
                    this.mCurve[this.controlPointIndex] = key;
                    this.Editor.RaiseDataChange();
                }  
            }
        }

        /// <summary>
        /// Color keys carry no vertical value: the getter always returns zero and assignments are
        /// ignored.
        /// </summary>
        public override double Value
        {
            get
            {
                return 0;
            }

            set
            {
            }
        }

        public override TrackItemHandleOptions Options
        {
            get
            {
                TrackItemHandleOptions retval = TrackItemHandleOptions.Selectable | TrackItemHandleOptions.ShowTipWhileDragging | TrackItemHandleOptions.Deletable |
                       TrackItemHandleOptions.DoubleClickable | TrackItemHandleOptions.HandlesMouseOver;

                // Only inner keys get HorizontallyMovable. With four keys, indices 1 and 2 can
                // move; 0 and 3 cannot.
                if (this.controlPointIndex > 0 && this.controlPointIndex + 1 < this.mCurve.Count)
                {
                    // only control points not in either end can be moved horizontally
                    retval |= TrackItemHandleOptions.HorizontallyMovable;
                }

                return retval;
            }
        }

        public override string Tooltip
        {
            get
            {
                // The absolute time is derived from the handle's pixel x, while "rel" shows the
                // stored 0–1 key time.
                string relativetime = this.Editor.SeqEditor.Time.GetTimeString(this.Editor.SeqEditor.ItemEditorTime(this.trackItemEditor.Item, this.Location.X, true));
                return string.Format("Index: {0}\nTime: {1} (rel {2})\nColor: {3}", 
                    this.controlPointIndex, relativetime, this.mCurve[this.controlPointIndex].Time, this.mCurve[this.controlPointIndex].Color);
            }
        }

        public override Point Location
        {
            // x is the relative key time scaled by the editor's LastX; y is always 0.
            get { return new Point((int)(this.Editor.LastX * this.mCurve[this.controlPointIndex].Time), 0); }
        }

        private bool CanMoveTo(double time)
        {
            // always first and last must be fixed - not movable
            if (this.controlPointIndex == 0 || this.controlPointIndex == this.mCurve.Count - 1)
            {
                return false;
            }

            // Neighbours are compared in sequence time. With the previous key at 1.0 s and the
            // next at 2.0 s, only times strictly between them, and not in the same frame as
            // either, pass.
            double prev = this.ConvertRelativeItemTimeToTime(this.mCurve[this.controlPointIndex - 1].Time);
            if (time <= prev || this.Editor.IsInSameFrame(time, prev))
            {
                // do not jump over the previous nor into the same frame
                return false;
            }

            double next = this.ConvertRelativeItemTimeToTime(this.mCurve[this.controlPointIndex + 1].Time);
            if (time >= next || this.Editor.IsInSameFrame(time, next))
            {
                // do not jump over next nor into the same frame
                return false;
            }

            return true;
        }

        public override bool CanMoveTo(Point location, MoveAxis onaxis)
        {
            if ((onaxis & MoveAxis.X) == MoveAxis.None)
            {
                // only horizontal move allowed
                return false;
            }

            // The pixel is snapped to the nearest frame time before the check, the same snapping
            // that MoveTo uses.
            double time = this.LocalPixelXToNearestFrameTime(location.X);
            return this.CanMoveTo(time);
        }

        public override void MoveTo(Point location, MoveAxis onaxis)
        {
            // Moves only along X. The key's new time is the nearest frame time of the pixel,
            // stored back relative to the item.
            if ((onaxis & MoveAxis.X) != MoveAxis.None)
            {
                ColorKey key = this.mCurve[this.controlPointIndex];
                double time = this.LocalPixelXToNearestFrameTime(location.X);
                key.Time = this.ConvertTimeToRelativeItemTime(time);
                this.mCurve[this.controlPointIndex] = key;
                this.Editor.RaiseDataChange();
            }
        }

        public override void DoubleClick()
        {
            ColorKey key = this.mCurve[this.controlPointIndex];
            var picked = this.Editor.PopupColorDialog(key.Color);
            // A cancelled dialog returns an empty colour, and an unchanged one the same colour, so
            // either ends here without creating an undo step.
            if (picked.IsEmpty || picked == key.Color)
            {
                return;
            }

            // The recolor and the item's resulting property writes are grouped in one command
            // scope. Invalidate repaints the gradient with the new color.
            using (CompositeCommandScope scope = new CompositeCommandScope("Sequence editor: Change color of color handle"))
            {
                key.Color = picked;
                this.mCurve[this.controlPointIndex] = key;
                this.Editor.RaiseDataChange();
                this.Editor.Invalidate();
                scope.Commit();
            }
        }

        public override void OnMouseEnter()
        {
            // Hover is reported by index, so the editor outlines this key in white on the next
            // paint.
            this.Editor.SetOverItemIndex(this.controlPointIndex);
        }

        public override void OnMouseLeave()
        {
            this.Editor.SetOverItemIndex(-1);
        }

        /// <summary>
        /// Typed access to the owning ColorItemEditor for its color dialog, data change and hover
        /// calls.
        /// </summary>
        private ColorItemEditor Editor
        {
            get
            {
                return (ColorItemEditor)this.trackItemEditor;
            }
        }
    }
}
