/*
 * A toolbox-visible tab bar that inherits all layout and painting from NxTabBarBase and adds a set
 * of tab colour defaults plus a helper that builds a tab outline. The outline has a small rounded
 * top-left corner, a straight top, and a right edge curved by two arcs down to the bottom line.
 */
using System;
using System.Windows.Forms;
using System.Drawing;
using System.Drawing.Imaging;
using System.Drawing.Drawing2D;
using System.ComponentModel;

namespace TelmeVex
{
    [System.ComponentModel.ToolboxItem(true)]
    public class NxTabBar : NxTabBarBase
    {
        #region privates
        private Color mBackColor2 = Color.Empty;
        private Color mTabBackColor = Color.Silver;
        private Color mTabFrameColor = Color.Black;
        private Color mTabShadowColor = Color.DimGray;
        private Color mTabForeColor = Color.Black;
        private Color mSelectedTabBackColor = Color.Gainsboro;
        private Color mSelectedTabFrameColor = Color.White;
        private Color mSelectedTabForeColor = Color.Black;
        #endregion

        #region constructor
        public NxTabBar()
            : base()
        {
        }
        #endregion

        #region privates
        /// <summary>
        /// Builds a closed outline for the rectangle. AddArc joins each new segment to the end of
        /// the previous one with a straight line, so the three arcs and the bottom line form one
        /// figure.
        /// </summary>
        private GraphicsPath GetTabPath(Rectangle r)
        {
            GraphicsPath path = new GraphicsPath();

            RectangleF r2 = r;
            float cr = 2f;
            float r22 = cr + cr;
            float slh = 10f;
            float slw = slh + slh;
            float h = (float)(slh * Math.Cos(45.0 * Math.PI / 180.0));
            // With slh = 10, h = 10 * cos 45° ≈ 7.07, so asx ≈ 2 * 7.07 - 10 ≈ 4.14.
            float asx = h + h - slh;

            // A 4x4 arc from 180° to 270° rounds the top-left corner.
            path.AddArc(r2.Left, r2.Top, r22, r22, 180f, 90f);

            path.AddArc(r2.Right - r2.Height - asx - slh, r2.Top, slw, slw, 270f, 45f);

            // The sweep runs backwards from 135° to 90°, so it ends at the bottom of its 20x20
            // circle, at about r.Right + asx.
            path.AddArc(r2.Right + asx - slh, r2.Bottom - slw, slw, slw, 135f, -45f);


            path.AddLine(r2.Right, r2.Bottom, r2.Left, r2.Bottom);
            path.CloseAllFigures();
            return path;
        }

        #endregion
    }
}
