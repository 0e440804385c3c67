/*
 * Vertically zooms the value range shown by one item editor area on a track while the mouse is
 * dragged up or down. The constructor finds the item under the press point, the editor area hit
 * and that area's current display range, and records the value shown at the press height. Each
 * move then rescales the original range by the total vertical drag, so that this value stays at
 * the same height. When no zoomable area was hit, zoomTrack stays null and moves do nothing.
 */
using RENNOTIX.Tools.Base;
using TelmeVex;
using System;
using System.Drawing;
using System.Windows.Forms;

namespace RENNOTIX.Tools.SequenceEditorControl.ActiveStates
{
    internal sealed class ZoomingItemEditorState : IActiveState
    {
        private SequenceEditorControl editor;
        private Point dragPos;

        // Zoom data:
        private int zoomEditorArea;
        private ITrack zoomTrack;
        private Type zoomEditorType;
        private double originalMinDispVal;
        private double originalMaxDispVal;
        private int zoomTrackHeight;
        private int zoomEditorFixY;
        private double zoomEditorFixValue;

        public ZoomingItemEditorState(SequenceEditorControl editor, Point pos)
        {
            this.editor = editor;
            this.dragPos = pos;

            // Store zoom data:
            ITrackItem item = editor.HitTestInfo.Item;
            // With no item hit directly, the item is taken from the editor that owns the hit
            // handle.
            if (item == null)
            {
                item = (editor.HitTestInfo.Handle.Editor as ITrackItemEditor).Item;
            }
            G2Debug.Assert(item != null);

            ITrackItemEditor editorHit = item.Editor;
            if ((editorHit != null) && item.Track.CanZoomEditor(editorHit.GetType()))
            {
                // The hit test gets the press point relative to the item's rectangle; -1 means no
                // zoomable area, which leaves the state inactive.
                zoomEditorArea = editorHit.HitTestArea(pos - (Size)editor.TrackLayout.GetItemRect(item, false).Location);
                if (zoomEditorArea != -1)
                {
                    zoomTrack = item.Track;
                    zoomEditorType = editorHit.GetType();
                    editor.TrackLayout.GetDisplayValueRange(zoomTrack, zoomEditorType, zoomEditorArea,
                                                            out originalMinDispVal, out originalMaxDispVal, false);

                    Rectangle nodeRect = editor.TrackLayout.GetNodeRect(zoomTrack);
                    // Track height and top are inset from the node rectangle, and zoomEditorFixY
                    // is the press offset from that top. The fix value interpolates linearly from
                    // max at the top to min at the bottom. Example: range 0..100, height 100 and
                    // offset 25 give 75.
                    zoomTrackHeight = nodeRect.Height - 4;
                    int zoomTrackTopY = nodeRect.Y + 1;
                    zoomEditorFixY = pos.Y - zoomTrackTopY;
                    zoomEditorFixValue = originalMaxDispVal - (((double)zoomEditorFixY) / zoomTrackHeight) * (originalMaxDispVal - originalMinDispVal);
                }
            }
        }

        public void OnMouseMove(MouseEventArgs e)
        {
            ZoomItemEditor(e.Y - dragPos.Y);
        }

        public void OnMouseUp()
        { }


        public string CommandName
        {
            get { return "Zoom Item Editor"; }
        }
        public void ZoomItemEditor(double delta)
        {
            if (zoomTrack != null)
            {
                // Each pixel of drag adds 1 percent, passed through ToRange(1.0, 10.0). Upward
                // drags (negative delta) invert the factor and shrink the range. Example: delta
                // 100 gives 2, delta -100 gives 0.5.
                double zoomDelta = (1.0 + 0.01 * Math.Abs(delta)).ToRange(1.0, 10.0);
                if (delta < 0.0)
                {
                    zoomDelta = 1.0 / zoomDelta;
                }

                // The new max is chosen so the fix value stays at zoomEditorFixY. Continuing the
                // example with factor 2: range 200, max 75 + 25*200/100 = 125, min -75, and 125 -
                // 0.25*200 = 75.
                double dispValRange = (originalMaxDispVal - originalMinDispVal) * zoomDelta;
                double newMaxDispVal = zoomEditorFixValue + zoomEditorFixY * dispValRange / zoomTrackHeight;
                double newMinDispVal = newMaxDispVal - dispValRange;

                editor.TrackItemEditors.SetZoomInfo(zoomTrack, zoomEditorType, zoomEditorArea, newMinDispVal, newMaxDispVal);
            }
        }

        private void Dispose(bool disposing) { }

        public void Dispose()
        {
            Dispose(true);
            System.GC.SuppressFinalize(this);
        }

        ~ZoomingItemEditorState()
        {
            G2Debug.Fail("Dispose() was not called on this object");
        }
    }
}
