/*
 * Drags the boundary between the track headers and the rest of the display, resizing
 * TrackLayout.TrackHeaderWidth live while the mouse moves. Each move is measured from the press
 * position and the width stored at construction, so the result does not drift across moves.
 * Nothing happens on mouse up.
 */
using RENNOTIX.Tools.Base;
using System.Drawing;
using System.Windows.Forms;

namespace RENNOTIX.Tools.SequenceEditorControl.ActiveStates
{
    internal sealed class SizingTrackHeadersState : IActiveState
    {
        /// <summary>
        /// Lower bound both for the header and for the area left beside it.
        /// </summary>
        private const int trackHeaderMinWidth = 50;

        private SequenceEditorControl editor;
        private Point dragPos;
        private int originalTrackHeaderWidth;

        public SizingTrackHeadersState(SequenceEditorControl editor, Point pos)
        {
            this.editor = editor;
            this.dragPos = pos;
            this.originalTrackHeaderWidth = editor.TrackLayout.TrackHeaderWidth;
        }

        public void OnMouseMove(MouseEventArgs e)
        {
            // Width before this move; used to undo a resize that cannot fit and to decide whether
            // to repaint.
            int originalWidth = editor.TrackLayout.TrackHeaderWidth;
            editor.TrackLayout.TrackHeaderWidth = originalTrackHeaderWidth + (e.X - dragPos.X);

            if (editor.TrackLayout.TrackHeaderWidth < trackHeaderMinWidth)
            {
                editor.TrackLayout.TrackHeaderWidth = trackHeaderMinWidth;
            }

            // If the area beside the headers would drop under the minimum, the header is shrunk to
            // leave exactly that minimum. If that makes it too narrow, or narrower than before
            // this move, the move is discarded. Example: DisplayWidth 300 and a request of 350
            // gives 250, kept unless the width was already above 250; with DisplayWidth 80 the
            // result 30 is rejected.
            int otherWidth = editor.DisplayWidth - editor.TrackLayout.TrackHeaderWidth;
            if (otherWidth < trackHeaderMinWidth)
            {
                editor.TrackLayout.TrackHeaderWidth = editor.DisplayWidth - trackHeaderMinWidth;

                if ((editor.TrackLayout.TrackHeaderWidth < trackHeaderMinWidth) ||
                    (editor.TrackLayout.TrackHeaderWidth < originalWidth))
                {
                    editor.TrackLayout.TrackHeaderWidth = originalWidth;
                }
            }

            // Repaints only on a net change, even though the property may have been set several
            // times above.
            if (editor.TrackLayout.TrackHeaderWidth != originalWidth)
            {
                editor.Invalidate();
            }
        }

        public void OnMouseUp()
        { }


        public string CommandName
        {
            get { return "Resize track header"; }
        }

        private void Dispose(bool disposing) { }

        public void Dispose()
        {
            Dispose(true);
            System.GC.SuppressFinalize(this);
        }

        ~SizingTrackHeadersState()
        {
            G2Debug.Fail("Dispose() was not called on this object");
        }
    }
}
