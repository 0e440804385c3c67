/*
 * Abstract base for track item handles: it stores the owning editor and a control point index,
 * leaves position, time, value, name and drag rules to subclasses, and supplies conversions
 * between absolute time, item-relative time and local pixels.
 */
using System.Drawing;
using RENNOTIX.Tools.SequenceEditorControl;

namespace RENNOTIX.Editor.View.SequenceEditor.Items
{
    abstract class ItemHandleBase : ITrackItemHandle
    {
        #region fields

        protected ITrackItemEditor trackItemEditor;
        internal int controlPointIndex;

        #endregion
        #region public

        public abstract Point Location { get; }
        public abstract double Time { get; set; }
        public abstract double Value { get; set; }
        public abstract string Name { get; }
        public abstract bool CanMoveTo( Point location, MoveAxis onaxis );
        public abstract void MoveTo( Point location, MoveAxis onaxis );

        public ItemHandleBase( ITrackItemEditor editor, int index )
        {
            trackItemEditor     = editor;
            controlPointIndex   = index;
        }

        public ITrackItemEditor Editor{get{return trackItemEditor;}}
        public virtual TrackItemHandleOptions Options{get{return TrackItemHandleOptions.None;}}
        public virtual string Tooltip{get{return "";}}

        #region not implemented
        public virtual void Click() {
            throw new System.Exception("The method or operation is not implemented.");
        }

        public virtual void DoubleClick() {
            throw new System.Exception("The method or operation is not implemented.");
        }
        
        public virtual void OnMouseEnter() {}
        
        public virtual void OnMouseLeave() {}
        
        public virtual void OnMouseMove( Point pos ) {}
        #endregion
        #endregion
        #region protected

        /// <summary>
        /// Maps absolute time to a fraction of the item: Start 2, Length 4, time 3 gives 0.25; a
        /// zero Length makes the double division yield infinity or NaN.
        /// </summary>
        protected double ConvertTimeToRelativeItemTime( double time ) { 
            time -= this.trackItemEditor.Item.Start;
            time /= this.trackItemEditor.Item.Length;
            return time;
        }
        
        /// <summary>
        /// Inverse of ConvertTimeToRelativeItemTime: 0.25 on that item gives 3.
        /// </summary>
        protected double ConvertRelativeItemTimeToTime( double time ) { 
            time *= this.trackItemEditor.Item.Length;
            time += this.trackItemEditor.Item.Start;
            return time;
        }

        /// <summary>
        /// Requires a TrackItemEditorBase editor. Adds the item start's floored client pixel to
        /// turn local X into client X, converts that to seconds and quantizes the result with the
        /// sequence editor's time settings.
        /// </summary>
        protected double LocalPixelXToNearestFrameTime(int x) {
            var itemEditor = (TrackItemEditorBase)this.trackItemEditor;
            SequenceEditorControl seqEditor = itemEditor.SeqEditor;
            int clientX = x + seqEditor.Time.SecondsToClientPixelXFloor(itemEditor.Item.Start);
            double time = seqEditor.Time.ClientPixelXToSeconds(clientX);
            time = seqEditor.Time.QuantizeTimeSeconds(time);
            return time;
        }
        #endregion
    }
}
