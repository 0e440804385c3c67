/*
 * Raises the public ItemsMoved, HandlesMoved, TimeChanged and ItemDoubleClicked events for code
 * inside the assembly, and exposes the current hover hit-test result. Each raise checks for
 * subscribers first, so nothing happens when none are attached.
 */
using System;
using System.Collections.Generic;
using TelmeVex;
using System.Windows.Forms;
using System.Drawing;

namespace RENNOTIX.Tools.SequenceEditorControl
{

    public partial class SequenceEditorControl
    {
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

        /// <summary>
        /// Passes both the old and new time, so subscribers can tell the direction and size of the
        /// change.
        /// </summary>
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
