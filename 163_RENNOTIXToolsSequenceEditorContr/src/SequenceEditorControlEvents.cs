using System;
using System.Collections.Generic;
using TelmeVex;
using System.Windows.Forms;
using System.Drawing;

namespace RENNOTIX.Tools.SequenceEditorControl
{
    #region Delegate Definitions
    public delegate void ItemsMovedDelegate(Object sender, List<ITrackItem> tlist);

    public delegate void TimeChangedHandler(SequenceEditorControl sender, double previousTime, double currentTime);
    /// <summary>
    /// Returning false refuses the edit; the control calls it with an empty list when there are no
    /// candidates.
    /// </summary>
    public delegate bool BeginningChangesHandler(string description, IEnumerable<Object> candidatesForChanges);
    public delegate void EndedChangesHandler();
    /// <summary>
    /// Raised on every State change, with the previous state first.
    /// </summary>
    public delegate void StateChangedHandler(SequenceControlState previousState, SequenceControlState currentState);
    public delegate void ItemDoubleClickedHandler(Object sender, MouseEventArgs e, ITrackItem item, Rectangle itemRect);
    #endregion

    public partial class SequenceEditorControl
    {
        /// <summary>
        /// Raises ItemsMoved with the list of moved items; it does nothing when there are no
        /// subscribers.
        /// </summary>
        internal virtual void OnItemsMoved(List<ITrackItem> items)
        {
            if (ItemsMoved != null)
            {
                ItemsMoved(this, items);
            }
        }
        internal void RaiseHandlesMoved()
        {
            if (HandlesMoved != null)
            {
                HandlesMoved(this);
            }
        }

        internal HitTestInfo HitTestInfo
        {
            get { return mHitTestInfo; }
        }

        internal void RaiseTimeChanged(double previousTime, double currentTime)
        {
            if (TimeChanged != null)
            {
                TimeChanged(this, previousTime, currentTime);
            }
        }

        internal void RaiseItemDoubleClicked(MouseEventArgs e, ITrackItem item, Rectangle itemRect)
        {
            if (ItemDoubleClicked != null)
            {
                ItemDoubleClicked(this, e, item, itemRect);
            }
        }
    }
}
