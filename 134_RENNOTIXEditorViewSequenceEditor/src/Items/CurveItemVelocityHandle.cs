using System.Drawing;

namespace RENNOTIX.Editor.View.SequenceEditor.Items {
    using Tools.G2Utility.CurveModel;
    using Tools.SequenceEditorControl;


    /// <summary>
    /// A draggable handle for one control point of one key on a curve. The inherited key index
    /// picks the key and the stored index picks the control point within it.
    /// </summary>
    internal class CurveItemVelocityHandle : ItemHandleBase {
        private Curve curve;                // The curve that this handle lives on.
        private CurveItemEditorCurve editorCurve; // The CurveItemEditorCurve this handle lives on.
        private int velocityHandleIndex;    // Keeps track of which CurvePosition within the Curve's Key's ControlPoints.

        public CurveItemVelocityHandle(CurveItemEditor editor, CurveItemEditorCurve editorCurve, Curve curve, int keyindex, int cpindex) : base(editor, keyindex) {
            this.curve = curve;
            this.velocityHandleIndex = cpindex;
            this.editorCurve = editorCurve;
        }

        public override string Name {
            get { return "Curve Control Handle"; }
        }

        // Time of the handle relative to the item in which it appears
        public override double Time {
            // The curve stores time normalised to the item, so 0..1 maps onto Start..Start+Length.
            // For example, 0.5 on an item starting at 10 with length 4 gives 12.
            get { return CurvePosition.Time * trackItemEditor.Item.Length + trackItemEditor.Item.Start; }
            // This routes through MoveTo so the change goes to the curve and the editor curve is
            // told it moved.
            set { MoveTo(value, Value); }
        }

        // Value of the handle
        public override double Value {
            get { return CurvePosition.Value; }
            set { MoveTo(Time, value); }
        }

        public override TrackItemHandleOptions Options {
            get {
                TrackItemHandleOptions option = TrackItemHandleOptions.HorizontallyMovable | TrackItemHandleOptions.VerticallyMovable | TrackItemHandleOptions.Selectable
                    | TrackItemHandleOptions.ShowTipWhileDragging;

                return option;
            }
        }

        // The graphical location in the timeline. X is time, Y is value
        public override Point Location {
            get {
                CurvePosition pos = CurvePosition;
                return editorCurve.Owner.GetPointFor(pos.Time, pos.Value);
            }
        }

        public override bool CanMoveTo(Point location, MoveAxis onaxis) {
            return true;
        }

        public override void MoveTo(Point location, MoveAxis onaxis) {

            // The starting point is the current position in absolute time, so an axis that is not
            // being dragged keeps its value.
            CurvePosition cp = curve[controlPointIndex].ControlPoints[velocityHandleIndex];
            var newTime = cp.Time * trackItemEditor.Item.Length + trackItemEditor.Item.Start;
            var newValue = cp.Value;

            // If we are moving on the X access, use the new location
            if ((onaxis & MoveAxis.X) != 0) {
                // The pixel is made local to the owning area before it is converted, because
                // LocalPixelXToTime works in area-local pixels.
                newTime = Editor.LocalPixelXToTime(location.X - editorCurve.Owner.Pos.X);
            }

            // If we are moving on the Y access, use the new location
            if ((onaxis & MoveAxis.Y) != 0) {
                newValue = editorCurve.Owner.GetYValue(location.Y - editorCurve.Owner.Pos.Y);
            }

            MoveTo(newTime, newValue);
        }

        public override void OnMouseEnter() {
            editorCurve.SetMouseOverVelocityHandle(this);
        }

        public override void OnMouseLeave() {
            editorCurve.SetMouseOverVelocityHandle(null);
        }

        private CurveItemEditor Editor {
            get { return (CurveItemEditor)trackItemEditor; }
        }

        private CurvePosition CurvePosition {
            get {
                return curve[controlPointIndex].ControlPoints[velocityHandleIndex];
            }
        }

        /// <summary>
        /// The time arrives in absolute timeline units and is turned back into item-relative time
        /// before it is stored.
        /// </summary>
        private void MoveTo(double time, double value) {
            time = ConvertTimeToRelativeItemTime(time);
            curve[controlPointIndex].MoveControlPoint(velocityHandleIndex, new CurvePosition(time, value));

            // The editor curve is notified after the curve has changed, so a redraw reads the new
            // position.
            editorCurve.HandleMoved();
        }
    }
}
