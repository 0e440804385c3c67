/*
 * Keeps scrolling the editor on a 15 ms timer while a nonzero move delta is set.
 * StartDragScrolling stores the per-tick X and Y deltas and creates the timer. Each tick scrolls
 * vertically by Y and shifts the timeline by X, both times DragTimerMoveDeltaFactor, then calls an
 * optional handler. StopDragScrolling zeroes one or both axes. Once both deltas are zero, the
 * timer is disposed and the delta, handler and factor go back to their defaults.
 */
namespace RENNOTIX.Tools.SequenceEditorControl
{
    using System;
    using System.Drawing;
    using System.Windows.Forms;

    internal class DragScrolling
    {
        private Timer mDragTimer;
        private EventHandler mDragTimerHandler;
        private SequenceEditorControl editor;
        /// <summary>
        /// Per-tick scroll amount: X shifts the timeline and Y scrolls vertically; empty means no
        /// scrolling.
        /// </summary>
        private Point mDragTimerMoveDelta = Point.Empty;
        private double mDragTimerMoveDeltaFactor = 1.0;

        public DragScrolling(SequenceEditorControl editor)
        {
            this.editor = editor;
        }

        public double DragTimerMoveDeltaFactor
        {
            get { return mDragTimerMoveDeltaFactor; }
            set { mDragTimerMoveDeltaFactor = value; }
        }

        public bool Enabled
        {
            get { return mDragTimer != null && mDragTimer.Enabled; }
        }

        public void StartDragScrolling(int dx, int dy)
        {
            StartDragScrolling(dx, dy, null);
        }

        public void StartDragScrolling(int dx, int dy, EventHandler handler)
        {
            mDragTimerMoveDelta.X = dx;
            mDragTimerMoveDelta.Y = dy;
            // Passing 0,0 stops scrolling, just as StopDragScrolling does for both axes.
            if (mDragTimerMoveDelta.IsEmpty)
            {
                KillDragTimer();
                return;
            }
            // If the timer already runs, only the deltas change; the handler given here is stored
            // only when the timer is created, so a later call does not replace it.
            if (mDragTimer == null)
            {
                mDragTimer = new Timer();
                mDragTimer.Interval = 15;
                mDragTimerHandler = handler;
                mDragTimer.Tick += new EventHandler(mDragTimer_Tick);
                mDragTimer.Enabled = true;
            }
        }

        public void StopDragScrolling(bool horizontal, bool vertical)
        {
            if (horizontal)
            {
                mDragTimerMoveDelta.X = 0;
            }
            if (vertical)
            {
                mDragTimerMoveDelta.Y = 0;
            }
            if (mDragTimerMoveDelta.IsEmpty)
            {
                KillDragTimer();
            }
        }

        private void mDragTimer_Tick(object sender, EventArgs e)
        {
            if (mDragTimerMoveDelta.Y != 0)
            {
                // Deltas are scaled and then truncated toward zero, e.g. Y = 10 with factor 0.35
                // gives 3.5, which scrolls by 3.
                editor.ScrollbarHandling.VScrollDelta((int)
                    (mDragTimerMoveDelta.Y * mDragTimerMoveDeltaFactor));
            }
            if (mDragTimerMoveDelta.X != 0)
            {
                editor.Timeline.OffsetTimeLine((int)(mDragTimerMoveDelta.X * mDragTimerMoveDeltaFactor));
            }

            if (mDragTimerHandler != null)
            {
                mDragTimerHandler(mDragTimer, EventArgs.Empty);
            }
        }

        private void KillDragTimer()
        {
            if (mDragTimer != null)
            {
                mDragTimer.Dispose();
                mDragTimer = null;
            }
            mDragTimerHandler = null;
            mDragTimerMoveDelta = Point.Empty;
            // The factor is reset to 1.0 here, so a factor set earlier must be set again after
            // every stop.
            mDragTimerMoveDeltaFactor = 1.0;
        }
    }
}
