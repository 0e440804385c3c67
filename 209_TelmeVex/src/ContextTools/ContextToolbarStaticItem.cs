/*
 * Toolbar item that shows either a text label or, when built without one, a thin vertical
 * separator line.
 */
using System.Drawing;

namespace TelmeVex.ContextTools
{
    internal class ContextToolbarStaticItem : ContextToolbarItem
    {
        private string mLabel;

        public ContextToolbarStaticItem()
            : this(null)
        {

        }
        public ContextToolbarStaticItem(string label)
        {
            mLabel = label;
        }

        public override int CalculateWidth(Graphics g)
        {
            // A separator takes 5 px, with its line drawn 2 px from the left. A label takes its
            // measured width plus 1 px.
            if (mLabel == null) return 5;
            return 1 + (int)g.MeasureString(mLabel, mToolbar.Font).Width;
        }

        public override void Paint(Graphics g)
        {
            if (mLabel == null)
            {
                Pen p = new Pen(NxColors.LightenColor(mToolbar.BaseColor, 0.6f));
                g.DrawLine(p, mBounds.Left + 2, mBounds.Top + 1, mBounds.Left + 2, mBounds.Bottom - 2);
                p.Dispose();
                return;
            }
            NxPaint.DrawString(g, mBounds, ContentAlignment.MiddleLeft,
                mLabel, mToolbar.Font, NxColors.LightenColor(mToolbar.BaseColor, 0.3f));
        }
    }
}
