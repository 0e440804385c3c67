/*
 * Zooms the timeline while the mouse is dragged left or right. It passes the press pixel and the
 * time shown there at press as the fixed point of every zoom step.
 */
using RENNOTIX.Tools.Base;
using System.Drawing;
using System.Windows.Forms;

namespace RENNOTIX.Tools.SequenceEditorControl.ActiveStates
{
    internal sealed class ZoomingState : IActiveState
    {
        // Zoom speed in percent of the form width per second of mouse zoomer speed:
        private const double ZOOM_SPEED = 3.0;

        private SequenceEditorControl editor;

        // Start zoom data:
        private Point mouseFixPoint;
        /// <summary>
        /// Taken once at press, so every step refers to the same anchor rather than to the current
        /// mouse position.
        /// </summary>
        private double fixPointTimeSeconds;
        private Point lastMousePosition;

        public ZoomingState(SequenceEditorControl editor, Point pos)
        {
            this.editor = editor;
            this.mouseFixPoint = pos;
            this.fixPointTimeSeconds = editor.Time.ClientPixelXToSeconds(pos.X);
            this.lastMousePosition = pos;
        }

        public void OnMouseMove(MouseEventArgs e)
        {
            // Steps are incremental, unlike the item editor zoom. Only the horizontal movement
            // since the last event, scaled by ZOOM_SPEED, becomes a factor, and lastMousePosition
            // is then advanced so no movement counts twice.
            double factor = Timeline.DragDeltaToFactor(ZOOM_SPEED * (e.X - lastMousePosition.X));
            editor.Timeline.ZoomTimeLine(mouseFixPoint.X, fixPointTimeSeconds, factor);
            lastMousePosition = e.Location;
        }

        public void OnMouseUp()
        { }


        public string CommandName
        {
            get { return "Zoom Timeline"; }
        }

        private void Dispose(bool disposing) { }

        public void Dispose()
        {
            Dispose(true);
            System.GC.SuppressFinalize(this);
        }

        ~ZoomingState()
        {
            G2Debug.Fail("Dispose() was not called on this object");
        }
    }
}
