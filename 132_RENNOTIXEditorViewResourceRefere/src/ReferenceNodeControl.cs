/*
 * Draws each row of the reference tree as read-only text. The node's name is measured and rendered
 * with a private copy of the tree's font. A selected row gets a highlight or control-colored
 * background, and the focused row gets a one-pixel black frame. MeasureSize and Draw both cast the
 * row's Tag to ReferenceNode without checking, so every row must carry one. Editing is always
 * refused.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using Aga.Controls.Tree;
using RENNOTIX.Editor.Model.ResourceReferences;
using Aga.Controls.Tree.NodeControls;
using RENNOTIX.Tools.G2Utility;

namespace RENNOTIX.Editor.View.ResourceReferences
{
	public class ReferenceNodeControl : NodeTextBox
	{
		private Font normalFont;
		private Pen focusPen;

		public ReferenceNodeControl(TreeViewAdv tree)
		{
			// Cloned so the control owns this font and can dispose it without affecting the tree's
			// own font.
			normalFont = (Font)tree.Font.Clone();
			focusPen = new Pen(Color.Black);
		}

		/// <summary>
		/// Releases the cloned font and the focus pen only on explicit disposal, nulling the fields
		/// through the helper.
		/// </summary>
		protected override void Dispose(bool disposing)
		{
			if (disposing)
			{
				DisposableUtil.DisposeAndNull(ref normalFont);
				DisposableUtil.DisposeAndNull(ref focusPen);
			}
		}

		public override Size MeasureSize(TreeNodeAdv treeNode, DrawContext context)
		{
			ReferenceNode node = (ReferenceNode)treeNode.Tag;
			SizeF stringSize = context.Graphics.MeasureString(node.Name, normalFont);
			// Rounds each dimension up to whole pixels; for example, a measured 40.2 by 13.1
			// becomes 41 by 14.
			Size componentSize = new Size((int)Math.Ceiling(stringSize.Width), (int)Math.Ceiling(stringSize.Height));

			return (componentSize);
		}

		public override void Draw(TreeNodeAdv treeNode, DrawContext context)
		{
			ReferenceNode node = (ReferenceNode)treeNode.Tag;

			Rectangle bounds = context.Bounds;
			Point position = bounds.Location;

			Color textColor = Color.Black;

			// Apply selection effect if needed
			if (context.DrawSelection == DrawSelectionMode.Active)
			{
				context.Graphics.FillRectangle(SystemBrushes.Highlight, bounds);
				textColor = SystemColors.HighlightText;
			}
			else if (context.DrawSelection == DrawSelectionMode.Inactive)
			{
				context.Graphics.FillRectangle(SystemBrushes.Control, bounds);
				textColor = SystemColors.ControlText;
			}

			// Apply focus effect if needed
			if (context.DrawFocus)
			{
				// DrawRectangle paints one pixel beyond width and height, so shrinking first keeps
				// the right and bottom edges inside the row bounds.
				bounds.Height -= 1;
				bounds.Width -= 1;
				context.Graphics.DrawRectangle(focusPen, bounds);
			}

			// Highlight testing
			if (node.ID.ToString().Contains("_TEST"))
				textColor = Color.Orange;

			// Draw the component
			TextRenderer.DrawText(context.Graphics, node.Name, normalFont, position, textColor,
				TextFormatFlags.PreserveGraphicsClipping | TextFormatFlags.PreserveGraphicsTranslateTransform);
		}

		/// <summary>
		/// Returning false stops the inherited text box from opening an in-place editor on these
		/// rows.
		/// </summary>
		protected override bool CanEdit(TreeNodeAdv node)
		{
			return (false);
		}
	}
}
