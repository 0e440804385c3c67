/*
 * Keeps a vertical scrollbar on the editor in step with its track layout. The scrollbar sits at
 * the editor's right edge below the timeline and is enabled only when the track content is taller
 * than the visible track area. Callers re-run UpdateScrollbarBounds and UpdateScrollbar after
 * layout changes. Scroll requests are clamped to the reachable range, and every value change
 * repaints the editor.
 */
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using TelmeVex;

namespace RENNOTIX.Tools.SequenceEditorControl
{
    class ScrollbarHandling
    {
        readonly SequenceEditorControl editor;

        public VScrollBar VScrollbar { get; private set; }

        public ScrollbarHandling(SequenceEditorControl editor)
        {
            this.editor = editor;
            InitScrollbar();
        }

        public void UpdateScrollbarBounds()
        {
            if (editor.TrackLayout != null)
            {
                // The bar starts at the timeline's bottom and is 35 pixels shorter than the
                // display height. Without a layout the bounds are left unchanged.
                VScrollbar.Bounds = new Rectangle(
                    editor.DisplayRectangle.Right - VScrollbar.Width,
                    editor.TrackLayout.TimeLineRect.Bottom,
                    VScrollbar.Width,
                    editor.DisplayHeight - 35);
            }
        }

        public void UpdateScrollbar()
        {

            if (editor.TrackLayout != null)
            {
                int maximum = editor.TrackLayout.VisibleHeight;
                int largeChange = editor.TrackLayout.TracksRect.Height;

                // If the content fits, the bar is disabled and reset to 0, so VScrollPos reports
                // 0. For example, a visible height of 300 with a 400-pixel track area disables
                // scrolling.
                if (maximum <= largeChange)
                {
                    VScrollbar.Enabled = false;
                    VScrollbar.Value = 0;
                }
                else
                {
                    VScrollbar.Enabled = true;
                    VScrollbar.Maximum = System.Math.Max(0, maximum);
                    // LargeChange is kept at least 1, because WinForms rejects values below that.
                    VScrollbar.LargeChange = System.Math.Max(1, largeChange);
                }
            }
            else
            {
                VScrollbar.Enabled = false;
                VScrollbar.Value = 0;
            }
        }

        public void VScrollTo(int newpos)
        {
            if (VScrollbar.Enabled)
            {
                // The upper bound matches the scrollbar's reachable top value, Maximum minus the
                // page height plus 1. For example, with Maximum 1000 and a track area of 200,
                // positions run from 0 to 801.
                newpos = NxCommon.ToRange(newpos, 0, VScrollbar.Maximum - editor.TrackLayout.TracksRect.Height + 1);
                VScrollbar.Value = newpos;
            }
        }

        public void VScrollDelta(int delta)
        {
            if (VScrollbar.Enabled)
            {
                int value = NxCommon.ToRange(VScrollbar.Value + delta, 0, VScrollbar.Maximum - editor.TrackLayout.TracksRect.Height + 1);
                VScrollbar.Value = value;
            }
        }

        public int VScrollPos
        {
            get
            {
                if (!VScrollbar.Enabled)
                {
                    return 0;
                }
                return VScrollbar.Value;
            }
        }

        private void InitScrollbar()
        {
            VScrollbar = new VScrollBar
            {
                Parent = editor,
                Visible = true
            };
            UpdateScrollbarBounds();
            VScrollbar.Enabled = false;
            VScrollbar.Maximum = 0;
            // The handler is attached after the initial settings, so setting up the bar does not
            // trigger a repaint.
            VScrollbar.ValueChanged += mVScrollbar_ValueChanged;
        }

        private void mVScrollbar_ValueChanged(object sender, System.EventArgs e)
        {
            editor.Invalidate();
        }
    }
}
