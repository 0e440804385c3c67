/*
 * Draws rows of a tree view of entity nodes. Each row's size is its measured text, rounded up.
 * Drawing fills any selection background, adds a dotted focus box and paints the text. Rows whose
 * node Tag is not an Entity get grey text unless they are selected.
 */
using System;
using System.Drawing;
using System.Drawing.Drawing2D;
using Aga.Controls.Tree;
using Aga.Controls.Tree.NodeControls;
using RENNOTIX.Tools.Base;
using RENNOTIX.Tools.Editor.Model;

namespace RENNOTIX.Tools.Editor.HideState
{
    class UnhideTreeNodeControl : BindableControl
    {
        public override Size MeasureSize(TreeNodeAdv nodeAdv, DrawContext context)
        {
            Node node = ExtractNode(nodeAdv);
            SizeF size = context.Graphics.MeasureString(node.Text, context.Font);
            // Rounding up keeps the text from being clipped; for example, 40.2 by 13.6 becomes 41
            // by 14.
            Size nodeSize = new Size((int)Math.Ceiling(size.Width), (int)Math.Ceiling(size.Height));
            
            return nodeSize;
        }

        public override void Draw(TreeNodeAdv node, DrawContext context)
        {
            Node treeNode = ExtractNode(node);
            Entity entity = treeNode.Tag as Entity;
            string str = treeNode.Text;

            Rectangle rect = context.Bounds;
            Point point = rect.Location;
            Color color = SystemColors.WindowText;

            if(entity == null)
            {
                color = SystemColors.GrayText;
            }

            // Draw selection
            if (context.DrawSelection == DrawSelectionMode.Active)
            {
                context.Graphics.FillRectangle(SystemBrushes.Highlight, rect);
                // Selection colours are applied after the grey check, so a selected non-entity row
                // uses the selection text colour.
                color = SystemColors.HighlightText;
            }
            else if(context.DrawSelection == DrawSelectionMode.Inactive)
            {
                context.Graphics.FillRectangle(SystemBrushes.InactiveBorder, rect);
                // An inactive selection uses a lighter fill with the normal control text colour.
                color = SystemColors.ControlText;
            }

            // Draw focus
            if (context.DrawFocus)
            {
                // DrawRectangle covers one pixel beyond the width and height, so shrinking by one
                // keeps the dotted border inside the bounds.
                rect.Height -= 1;
                rect.Width -= 1;
                Pen pen = new Pen(Color.Black);
                pen.DashStyle = DashStyle.Dot;
                context.Graphics.DrawRectangle(pen, rect);
            }

            // Draw text
            using (SolidBrush brush = new SolidBrush(color))
            {
                context.Graphics.DrawString(str, context.Font,
                    brush, point);
            }
        }

        static Node ExtractNode(TreeNodeAdv treeNodeAdv)
        {
            Node node = treeNodeAdv.Tag as Node;
            // Both MeasureSize and Draw rely on every row's Tag being a Node.
            G2Debug.Assert(node != null, "Unexpected node type");
            
            return node;
        }
    }
}
