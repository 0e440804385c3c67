/*
 * Draws one icon per node, picked from an image list by the node's bound property value, and
 * reports mouse presses on it. Both MeasureSize and Draw go through GetIcon, and GetIcon uses
 * UnpackValue to turn the bound value into a list index. Enums index by their numeric value,
 * booleans by 1 or 0, and ints directly; anything else falls back to 0. A mouse press goes to
 * OnMouseDown subscribers when there are any, and otherwise to the base control; double clicks are
 * always consumed.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using Aga.Controls.Tree;
using Aga.Controls.Tree.NodeControls;
using RENNOTIX.Tools.Base;

namespace RENNOTIX.Editor.TreeViewExt
{
	public class NodeClickableIcon : BindableControl
	{
		// --- PUBLIC ---

		#region PUBLIC

		public delegate void MouseDownHandler(Node node, NodeControl control);

		public event MouseDownHandler OnMouseDown;

		#endregion

		// --- PRIVATE ---

		#region PRIVATE

		////////////////////
		// Member Variables

		private readonly System.Windows.Forms.ImageList.ImageCollection images;

		////////////////
		// Constructors

		public NodeClickableIcon(string propertyName, System.Windows.Forms.ImageList.ImageCollection images, TreeColumn parentColumn)
		{
			this.DataPropertyName = propertyName;
			this.images = images;
			this.ParentColumn = parentColumn;
		}

		////////////////////
		// Member Functions
		public override System.Drawing.Size MeasureSize(TreeNodeAdv node, DrawContext context)
		{
			// The measured size is the chosen icon's own size, so the control's area matches the
			// icon exactly.
			return GetIcon(node).Size;
		}

        public override void Draw(TreeNodeAdv node, DrawContext context)
		{
			// Build data
			Image icon = GetIcon(node);
			Rectangle rect = GetBounds(node, context);

			// Center the icon if the node is set to a small width
			if (icon.Width < rect.Width)
			{
				// For example, with bounds 40 px wide and a 16 px icon, X moves right by 12 and
				// the width becomes 16.
				rect.X += ((rect.Width - icon.Width) / 2);
				rect.Width = icon.Width;
			}

			// Draw!
			context.Graphics.DrawImage(icon, rect.Location);
		}

		public override void MouseDown(TreeNodeAdvMouseEventArgs args)
		{
			// Delegation
			if (OnMouseDown != null)
			{
				// Report
				OnMouseDown(args.Node.Tag as Node, this);

				// Consume
				args.Handled = true;
			}
			else
			{
				// Bubble up
				base.MouseDown(args);
			}
		}

		public override void MouseDoubleClick(TreeNodeAdvMouseEventArgs args)
		{
			// Eat
			args.Handled = true;
		}

		private System.Drawing.Image GetIcon(TreeNodeAdv node)
		{
			return images[UnpackValue(node)];
		}

		private int UnpackValue(TreeNodeAdv node)
		{
			object o = GetValue(node);
            
            if (o is Enum)
            {
				// An enum member with value 2 picks images[2].
				return (int)o;
            }
            else if (o is bool)
            {
				// False picks images[0] and true picks images[1].
				return ((bool)o) ? 1 : 0;
            }

			// Try to convert to a nullable int and get its value, but default to 0 if we failed
			int? retVal = (o as int?);
            G2Debug.Assert(retVal.HasValue, "The property with name {0} that this NodeClickeableIcon is bound to is not convertible to <int>.", DataPropertyName);
			// Values that are not ints, such as null or a string, trip the assert and then pick
			// images[0].
			return retVal ?? 0;
		}

		#endregion
	}
}
