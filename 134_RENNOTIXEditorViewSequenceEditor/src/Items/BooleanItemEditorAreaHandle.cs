/*
 * Represents the clickable block between two splitters of a BooleanItemEditor, tied to the
 * keyframe at the index given at construction. Double-clicking the block flips that keyframe's
 * value inside a composite command. Mouse enter and leave set the MouseOver flag, which the
 * editor's Paint reads to outline the block in orange. The handle cannot be moved, and it reports
 * a fixed location and zero time and value.
 */
using System;
using System.Drawing;
using RENNOTIX.Tools.SequenceEditorControl;
using RENNOTIX.Tools.CommandSystem;

namespace RENNOTIX.Editor.View.SequenceEditor.Items
{
    internal sealed class BooleanItemEditorAreaHandle : ITrackItemHandle, ISelectionItem
    {
        /// <summary>
        /// The index must match the keyframe's position in the editor's list. The editor rebuilds
        /// every handle after keys are added, removed or replaced, which keeps the indices aligned.
        /// </summary>
        public BooleanItemEditorAreaHandle(BooleanItemEditor editor, int index)
        {
            itemEditor = editor;
            this.index = index;
        }

        #region ISelectionItem Members

        /// <summary>
        /// The getters always return zero and the setters discard their input, so this handle
        /// exposes no time or value to selection.
        /// </summary>
        public double Time { get { return 0.0d; } set { } }
        public double Value { get { return 0.0d; } set { } }

        #endregion

        private BooleanItemEditor itemEditor;
        private int index;
        private bool mouseOver = false;

        /// <summary>
        /// Gets whether or not this handle is moused over.
        /// </summary>
        public bool MouseOver
        {
            get { return mouseOver; }
        }



        #region ITrackItemHandle Members

        ITrackItemEditor ITrackItemHandle.Editor
        {
            get { return itemEditor; }
        }

        TrackItemHandleOptions ITrackItemHandle.Options
        {
            get
            {
                TrackItemHandleOptions options = 
                      TrackItemHandleOptions.Clickable 
                    | TrackItemHandleOptions.DoubleClickable 
                    ;

                return options;
            }
        }

        string ITrackItemHandle.Tooltip
        {
            get { return "Click to toggle true/false."; }
        }

        public string Name
        {
            get { return "Boolean Item Area Handle"; }
        }

        Point ITrackItemHandle.Location
        {
            get { return new Point(0, 0); }
        }

        bool ITrackItemHandle.CanMoveTo( Point location, MoveAxis onaxis )
        {
            return false;
        }

        void ITrackItemHandle.MoveTo( Point location, MoveAxis onaxis )
        {
        }

        void ITrackItemHandle.Click()
        {
        }

        void ITrackItemHandle.DoubleClick()
        {
            // The toggle runs only when RaiseBeginningChanges returns true, but RaiseEndedChanges
            // below is called in either case.
            if( itemEditor.SeqEditor.RaiseBeginningChanges( "Sequence editor: Changed boolean item" ) )
            {
                using( CompositeCommandScope ccs = new CompositeCommandScope( "Sequence editor: Changed boolean item" ) )
                {
                    // KeyFrameData returns the editor's stored list rather than a copy, so this
                    // changes the stored keyframe directly; DataChanged is then raised so
                    // listeners see the flip.
                    itemEditor.KeyFrameData[index].value = !itemEditor.KeyFrameData[index].value;

                    itemEditor.RaiseDataChange();

                    

                    ccs.Commit();
                }

                itemEditor.Invalidate();
            }

            itemEditor.SeqEditor.RaiseEndedChanges();
        }

        void ITrackItemHandle.OnMouseEnter()
        {
            itemEditor.Invalidate();
            mouseOver = true;
        }

        void ITrackItemHandle.OnMouseLeave()
        {
            itemEditor.Invalidate();
            mouseOver = false;
        }

        void ITrackItemHandle.OnMouseMove( Point pos )
        {
        }

        #endregion
    }
}
