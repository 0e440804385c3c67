/*
 * Draws each tree node as a single line of text and reports that text's measured size for layout.
 * Both MeasureSize and Draw get the node through ExtractNode, which reads it from the
 * TreeNodeAdv's Tag. Draw picks a text colour from the node's Tag and the selection state. It
 * paints any selection background and an optional dotted focus frame before drawing the text last.
 */
using System;
using System.Drawing;
using System.Drawing.Drawing2D;
using Aga.Controls.Tree;
using Aga.Controls.Tree.NodeControls;
using RENNOTIX.Tools.Editor.Model;
using RENNOTIX.Tools.Base;

namespace RENNOTIX.Tools.Editor.FrozenState
{
  class UnfreezeTreeNodeControl : BindableControl
  {
    public override System.Drawing.Size MeasureSize(TreeNodeAdv nodeAdv, DrawContext context)
    {
      Node node = ExtractNode(nodeAdv);
      SizeF size = context.Graphics.MeasureString(node.Text, context.Font);
      // Both sides are rounded up so the text is not clipped: a measured 40.2 x 13.1 becomes 41 x
      // 14.
      Size retSize = new Size((int)Math.Ceiling(size.Width), (int)Math.Ceiling(size.Height));
      return retSize;
    }
    public override void Draw(TreeNodeAdv node, DrawContext context)
    {
      Node treeNode = ExtractNode(node);
      Entity entity = treeNode.Tag as Entity;
      string s = treeNode.Text;
      Rectangle r = context.Bounds;
      // The text origin is taken before the focus frame shrinks r, so shrinking never moves the
      // text.
      System.Drawing.Point p = r.Location;
      Color color = SystemColors.WindowText;

      // A node whose Tag is not an Entity, including a null Tag, is grayed unless a selection
      // state below overrides the colour.
      if (null == entity)
        color = SystemColors.GrayText;

      if (context.DrawSelection == Aga.Controls.Tree.DrawSelectionMode.Active)
      {
        context.Graphics.FillRectangle(SystemBrushes.Highlight, r);
        color = SystemColors.HighlightText;
      }
      else if (context.DrawSelection == Aga.Controls.Tree.DrawSelectionMode.Inactive)
      {
        context.Graphics.FillRectangle(SystemBrushes.InactiveBorder, r);
        color = SystemColors.ControlText;
      }

      if (context.DrawFocus)
      {
        // DrawRectangle covers width + 1 by height + 1 pixels, so shrinking by one keeps the
        // dotted frame's right and bottom edges inside the bounds.
        r.Height -= 1;
        r.Width -= 1;
        Pen p1 = new Pen(Color.Black);
        p1.DashStyle = System.Drawing.Drawing2D.DashStyle.Dot;
        context.Graphics.DrawRectangle(p1, r);
      }
      using (SolidBrush brush = new SolidBrush(color))
      {
        context.Graphics.DrawString(s, context.Font, brush, p);
      }
    }
    private static Node ExtractNode(TreeNodeAdv treeNodeAdv)
    {
      // A Tag that is not a Node gives null after the assertion call.
      Node node = treeNodeAdv.Tag as Node;
      G2Debug.Assert(null != node, "Unexpected node type");
      return node;
    }
  }
}
