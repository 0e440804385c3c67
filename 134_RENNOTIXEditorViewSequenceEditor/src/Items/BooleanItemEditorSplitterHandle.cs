/*
 * Exposes one keyframe of a BooleanItemEditor as a draggable timeline marker. Keyframe times are
 * stored relative to the item's start, and Time converts them to and from timeline time using
 * Item.Start. The marker moves only horizontally, snapped to whole frames. CanMoveTo keeps each
 * keyframe strictly between its neighbours, which preserves the order of KeyFrameData. MoveTo
 * stores the new time and then raises a data change.
 */
using System.Drawing;
using RENNOTIX.Tools.SequenceEditorControl;

namespace RENNOTIX.Editor.View.SequenceEditor.Items
{
    internal class BooleanItemEditorSplitterHandle : ItemHandleBase
    {
        internal BooleanItemEditorSplitterHandle( BooleanItemEditor editor, int index )
            : base( editor, index )
        {
        }

        public override string Name { get { return "Boolean Splitter"; } }
        public override double Time
        {
            // The stored time is relative to the item, so the getter adds the item's start and the
            // setter subtracts it again.
            get { return Editor.KeyFrameData[ controlPointIndex ].time + trackItemEditor.Item.Start; }
            set { Editor.KeyFrameData[ controlPointIndex ].time = value - trackItemEditor.Item.Start; }
        }

        /// <summary>
        /// A boolean splitter marks only a point in time, so it reports no value and ignores
        /// writes.
        /// </summary>
        public override double Value { get { return 0; } set { } }

        public override TrackItemHandleOptions Options
        {
            get
            {
                var options = TrackItemHandleOptions.Selectable | TrackItemHandleOptions.HorizontallyMovable;
                // Only keyframes after index 0 can be deleted, so the first one always remains.
                if ( controlPointIndex > 0 )
                    options |= TrackItemHandleOptions.Deletable;
                return options;
            }
        }

        public override string Tooltip { get { return ""; } }
        public override Point Location
        {
            get
            {
                // Maps the relative time over the item length onto the pixel width LastX: time 2
                // of length 8 with LastX 400 gives x 100, and y is always 0.
                return new Point( (int) ( ( Editor.KeyFrameData[ controlPointIndex ].time / Editor.Item.Length ) * Editor.LastX ), 0 );
            }
        }

        public override bool CanMoveTo( Point location, MoveAxis onaxis )
        {
            if ( ( onaxis & MoveAxis.X ) == 0 )
                return false;
            var time = LocalPixelXToNearestFrameTime( location.X );
            if ( controlPointIndex == 0 ) //Can't move first control point
                return false;
            // The previous keyframe's timeline time is the lower bound, so a target on or before
            // it, or in the same frame, is refused.
            var minX = Editor.KeyFrameData[ controlPointIndex - 1 ].time + Editor.Item.Start;
            if ( ( time <= minX ) || Editor.IsInSameFrame( time, minX ) )
                return false;

            double maxX;
            // The last keyframe has no next neighbour, so the item's end (Start + Length) serves
            // as its upper bound.
            if ( controlPointIndex != Editor.KeyFrameData.Count - 1 )
                maxX = Editor.KeyFrameData[ controlPointIndex + 1 ].time + Editor.Item.Start;
            else
                maxX = Editor.Item.Start + Editor.Item.Length;
            if ( ( time >= maxX ) || Editor.IsInSameFrame( time, maxX ) )
                return false;
            return true;
        }

        public override void MoveTo( Point location, MoveAxis onaxis )
        {
            RENNOTIX.Tools.Base.G2Debug.Assert( ( onaxis & MoveAxis.X ) != 0 );
            var controlPoint = Editor.KeyFrameData[ controlPointIndex ];
            var time = LocalPixelXToNearestFrameTime( location.X );
            // The snapped timeline time is converted back to item-relative before it is stored.
            controlPoint.time = time - Editor.Item.Start;
            Editor.RaiseDataChange();
        }

        public bool MouseOver { get { return mouseOver; } }

        private bool mouseOver;

        public bool Selected { get { return selected; } set { selected = value; } }
        private bool selected;

        public override void OnMouseEnter()
        {
            Editor.Invalidate();
            mouseOver = true;
        }

        public override void OnMouseLeave()
        {
            Editor.Invalidate();
            mouseOver = false;
        }

        private BooleanItemEditor Editor { get { return (BooleanItemEditor) trackItemEditor; } }
    }
}
