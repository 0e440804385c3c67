/*
 * Implements a draggable blend-time handle for an animation resource item, whose horizontal
 * position comes from a float entity property holding a blend duration, measured inward from the
 * item's start (Left) or end (Right). Dragging turns the pointer's local X into a time, which the
 * Time setter converts to a duration, clamps and writes through an entity command. Painting draws
 * a diagonal blend line and a knob coloured by selection and mouse-over state.
 */
using System.Drawing;
using RENNOTIX.Editor.EntityCommands;
using RENNOTIX.Tools.Base;
using RENNOTIX.Tools.G2Utility;
using RENNOTIX.Tools.SequenceEditorControl;

namespace RENNOTIX.Editor.View.SequenceEditor.Items
{
    class AnimationResourceItemBaseHandle : ItemHandleBase 
    {
        internal enum Alignment
        {
            Left,
            Right
        }

        /// <summary>
        /// Casts the stored editor on every access, so the handle must be built with an
        /// AnimationResourceItemEditorBase or any use throws InvalidCastException.
        /// </summary>
        AnimationResourceItemEditorBase Editor { get{ return (AnimationResourceItemEditorBase)trackItemEditor; } }
        Rectangle ItemRect { get { return new Rectangle(Point.Empty, Editor.Size); } }

        bool mouseOver;
        bool selected;
        private readonly string propertyName;
        private readonly Alignment alignment;

        public AnimationResourceItemBaseHandle(ITrackItemEditor editor, int index, string propertyName, Alignment alignment )
            : base(editor, index)
        {
            this.propertyName = propertyName;
            this.alignment = alignment;
        }

        public override bool CanMoveTo( Point location, MoveAxis onaxis ) {
            return ItemRect.Contains( location );
        }
        
        /// <summary>
        /// Converts local pixels to seconds after the item start and passes the absolute time to
        /// the Time setter, which applies alignment and clamping.
        /// </summary>
        public override void MoveTo( Point location, MoveAxis onaxis ) {
            Time = Editor.Item.Start + Editor.LocalPixelXToLocalSeconds( location.X );
        }

        public override Point Location { get {
            return new Point(GetBlendLocalPixelX(), 0);
        } }

        /// <summary>
        /// Maps between absolute time and blend duration by alignment. Example: item from 2 to 6 s,
        /// Right alignment, duration 1 gives Time 5; setting Time to 1 gives duration 5, which the
        /// setter clamps to the item length of 4.
        /// </summary>
        public override double Time {
            get {
                switch (alignment)
                {
                    case Alignment.Left:
                        return Editor.AnimationResourceItem.Start + BlendDurationSeconds;
                    case Alignment.Right:
                        return Editor.AnimationResourceItem.End - BlendDurationSeconds;
                    default:
                        G2Debug.Fail(string.Format("Unsupported blend handle alignment {0}", alignment));
                        return 0.0;
                }
            }
            set {
                switch (alignment)
                {
                    case Alignment.Left:
                        BlendDurationSeconds = (float)(value - Editor.AnimationResourceItem.Start);
                        return;
                    case Alignment.Right:
                        BlendDurationSeconds = (float)(Editor.AnimationResourceItem.End - value);
                        return;
                    default:
                        G2Debug.Fail(string.Format("Unsupported blend handle alignment {0}", alignment));
                        return;
                }
            }
        }

        /// <summary>
        /// The handle moves only along the time axis, so Value is always zero and assignments are
        /// ignored.
        /// </summary>
        public override double Value { get { return 0.0; } set {} }
        public override string Name { get { return "Blend Time"; } }

        public override TrackItemHandleOptions Options {
            get {
                        return  TrackItemHandleOptions.Selectable
                                | TrackItemHandleOptions.HorizontallyMovable
                                | TrackItemHandleOptions.HandlesMouseOver;
            }
        }

        public bool MouseOver { get { return mouseOver; } }
        
        public bool Selected { get { return selected; } set { selected = value; } }

        public override void OnMouseEnter() {
            mouseOver = true;
            Editor.Invalidate();
        }

        public override void OnMouseLeave() {
            mouseOver = false;
            Editor.Invalidate();
        }

        internal void Paint(Graphics g)
        {
            PaintBlendLine( g );
            PaintKnob( g );
        }

        /// <summary>
        /// Inflating an empty rectangle at Location by 6 and 4 gives a 12 by 8 knob centred on the
        /// handle point, half of it above the item's top edge.
        /// </summary>
        internal Rectangle KnobRectangle { get { 
            var rect = new Rectangle( Location, new Size(0,0) );
            rect.Inflate(6,4);
            return rect;
        } }

        //////////////////////////////////////////////////////////////////////////
        // private
        private void PaintBlendLine(Graphics g) {
            using( Pen blendLinePen = new Pen(Color.FromArgb(80,0,0,255), 2 ) )
            {
                // Nothing is drawn for a zero duration; the line runs from the bottom corner on
                // the handle's side to the handle's X at the top, and the previous smoothing mode
                // is restored afterwards.
                if( BlendDurationSeconds>0 ) {
                    var prev = g.SmoothingMode;
                    g.SmoothingMode = System.Drawing.Drawing2D.SmoothingMode.AntiAlias;
                    int right = alignment == Alignment.Left ? ItemRect.Left : ItemRect.Right;
                    g.DrawLine(blendLinePen, right, ItemRect.Bottom, GetBlendLocalPixelX(), ItemRect.Top );
                    g.SmoothingMode = prev;
                }
            }
        }

        private void PaintKnob(Graphics g)
        {
            Color outline   = Color.Black;
            Color fill      = Color.White;
            if( Selected ) {fill  = Color.Orange;}
            if( MouseOver ){outline=Color.Yellow;}
            using( Pen outlinePen = new Pen(outline) )
            using( SolidBrush brush = new SolidBrush(fill) ) {
                g.FillRectangle(brush, KnobRectangle);
                g.DrawRectangle(outlinePen, KnobRectangle);
            }
        }

        /// <summary>
        /// Backed by the entity property named at construction; the getter's unboxing cast needs a
        /// boxed float, and the setter clamps to 0 through the item length before writing via
        /// CoreEntityCommands.
        /// </summary>
        private float BlendDurationSeconds
        {
            get{
                return (float)Editor.AnimationResourceItem.EntityInstance.GetPropertyValue(propertyName);
            }
            set{
                float val = (float)G2Math.Clamp(value, 0, Editor.AnimationResourceItem.Length);
                CoreEntityCommands.SetProperty( Editor.AnimationResourceItem.EntityInstance, propertyName, val );
            }
        }

        /// <summary>
        /// Turns Time into seconds after the item start, then into local pixels, for Location and
        /// the blend line.
        /// </summary>
        private int GetBlendLocalPixelX()
        {
            return Editor.LocalSecondsToLocalPixelX( Time - Editor.AnimationResourceItem.Start );
        }

    }
}
