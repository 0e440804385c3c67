/*
 * Lays out child controls side by side, sharing the display width evenly with Spacing pixels
 * between neighbours. Adding or removing a child, changing Spacing or resizing reruns the layout.
 * MinimumSize grows to fit the children's minimum widths plus gaps and padding.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using System.ComponentModel;

namespace RENNOTIX.ToolsBase.Controls
{
	public class HorizontalSizerPanel : Panel
	{
		[DefaultValue(0)]
		public int Spacing
		{
			get { return spacing; }
			set
			{
				value = Math.Max(0, value);

				if (spacing != value)
				{
					spacing = value;
					// Assigning Size to itself sends it back through the setter now that the
					// MinimumSize getter returns a different width.
					Size = Size;
					UpdateLayout();
				}
			}
		}
		public override Size MinimumSize
		{
			get
			{
				var min = base.MinimumSize;

				return new Size(Math.Max(min.Width, GetMinWidth()), min.Height);
			}
			set
			{
				base.MinimumSize = value;
			}
		}

		private int spacing = 0;

		protected override void OnControlAdded(ControlEventArgs e)
		{
			Size = Size;
			UpdateLayout();
			base.OnControlAdded(e);
		}
		protected override void OnControlRemoved(ControlEventArgs e)
		{
			Size = Size;
			UpdateLayout();
			base.OnControlRemoved(e);
		}
		protected override void OnSizeChanged(EventArgs e)
		{
			UpdateLayout();
			base.OnSizeChanged(e);
		}

		private void UpdateLayout()
		{
			if (Controls.Count > 0)
			{
				var rect = DisplayRectangle;

				if (Controls.Count == 1)
				{
					var child = Controls[0];
					child.Left = rect.Left;
					child.Width = rect.Width;
				}
				else
				{
					// Example: width 101, three children and spacing 5 give 91/3 = 30.33, so the
					// lefts are 0, 35 and 70 and the widths are 30, 30 and 31; the last child
					// absorbs the rounding.
					var childWidth = (float)(DisplayRectangle.Width - (Controls.Count - 1) * spacing) / Controls.Count;
					var controlLeft = (float)rect.Left;
					for (var i = 0; i < Controls.Count; ++i)
					{
						var child = Controls[i];
						child.Left = (int)controlLeft;
						child.Width = (int)(controlLeft + childWidth) - child.Left;
						controlLeft += childWidth + spacing;
					}
				}
			}
		}
		private int GetMinWidth()
		{
			// Starting at -spacing counts one gap fewer than there are children; an empty panel
			// gets the 4-pixel floor plus padding.
			var totalWidth = -spacing;

			foreach (Control child in Controls)
			{
				totalWidth += Math.Max(4, child.MinimumSize.Width) + spacing;
			}

			return Math.Max(4, totalWidth) + Padding.Horizontal;
		}
	}
}
