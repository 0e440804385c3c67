using System;
using System.Collections.Generic;
using System.Drawing;
using Aga.Controls.Tree.NodeControls;
using Aga.Controls.Tree;
using System.ComponentModel;

namespace RENNOTIX.Editor.TreeViewExt
{
	/// <summary>
	/// Draws zero or more images side by side, taken from a bound Image or IEnumerable of Image.
	/// </summary>
	public class NodeMultiIcon : BindableControl
	{
		#region LEFT SPACING
		////////////////////////
		// Member Initialization

		private int leftSpacing = 4;

		////////////////////////
		// Member Implementation

		[DefaultValue(4)]
		public int LeftSpacing
		{
			get { return leftSpacing; }
			set { leftSpacing = value; }
		}
		#endregion
		#region RIGHT SPACING
		////////////////////////
		// Member Initialization

		private int rightSpacing = 0;

		////////////////////////
		// Member Implementation

		[DefaultValue(0)]
		public int RightSpacing
		{
			get { return rightSpacing; }
			set { rightSpacing = value; }
		}
		#endregion


		#region PUBLIC

		////////////////////
		// Member Functions
		public override System.Drawing.Size MeasureSize(TreeNodeAdv node, DrawContext context)
		{
			List<Image> icons = GetIcons(node);

			// Add up the width of all icons we are responsible for, and add our spacing
			// Keep track of the greatest height we find that any is
			Size size = Size.Empty;
			foreach (Image icon in icons)
			{
				size.Width += icon.Width;
				size.Height = Math.Max(size.Height, icon.Height);
			}

			// If we have any icons, add our padding
			if (size.Width > 0)
			{
				// Spacing is added only when some icon has width, so an empty row measures zero.
				// Example: icons 16 and 20 wide with spacing 4 and 0 measure 40.
				size.Width += (LeftSpacing + RightSpacing);
			}

			return size;
		}

		public override void Draw(TreeNodeAdv node, DrawContext context)
		{
			// Build data
			List<Image> icons = GetIcons(node);
			Rectangle rect = GetBounds(node, context);

			// Nudge rect to start off with our left padding
			rect.X += LeftSpacing;

			// Draw each one laid out horizontally
			foreach (Image icon in icons)
			{
				// Each icon keeps the cell's height but takes its own width, so shorter icons are
				// stretched to the cell height.
				rect.Width = icon.Width;
				context.Graphics.DrawImage(icon, rect);
				rect.X += rect.Width;
			}
		}

		////////////////
		// Constructors

		public NodeMultiIcon()
		{
		}

		#endregion
		#region PROTECTED

		////////////////////
		// Member Functions

		protected virtual List<Image> GetIcons(TreeNodeAdv node)
		{
			// Null or any other value type gives an empty list, which draws nothing.
			object value = GetValue(node);

			List<Image> retVal = new List<Image>();

			if (value != null)
			{
				if (value is Image)
				{
					retVal.Add(value as Image);
				}
				else if (value is IEnumerable<Image>)
				{
					retVal = new List<Image>(value as IEnumerable<Image>);
				}
			}

			return retVal;
		}

		#endregion
	}
}
