/*
 * Sizes a strip text box to the width the strip's other visible items leave over, split evenly
 * when several such boxes share one strip; the result never falls below the default width.
 */
using System.Drawing;
using System.Windows.Forms;

namespace RENNOTIX.ToolsBase.Controls
{
	/// <summary>
	/// A tool strip text box that takes up the width the other items of its strip leave free.
	/// </summary>
	public class ToolStripSpringTextBox : ToolStripTextBox
	{
		public override Size GetPreferredSize(Size constrainingSize)
		{
			// Overflow menus and vertical strips have no free width to fill.
			if (IsOnOverflow || Owner == null || Owner.Orientation == Orientation.Vertical)
			{
				return DefaultSize;
			}

			int width = Owner.DisplayRectangle.Width;
			if (Owner.OverflowButton.Visible)
			{
				width -= Owner.OverflowButton.Width + Owner.OverflowButton.Margin.Horizontal;
			}

			int springBoxCount = 0;
			foreach (ToolStripItem item in Owner.Items)
			{
				if (item.IsOnOverflow || !item.Visible)
				{
					continue;
				}
				if (item is ToolStripSpringTextBox)
				{
					springBoxCount++;
					// Other spring boxes subtract only their margins, since they share what
					// remains.
					width -= item.Margin.Horizontal;
				}
				else
				{
					width -= item.Width + item.Margin.Horizontal;
				}
			}

			if (springBoxCount > 1)
			{
				width /= springBoxCount;
			}

			Size size = base.GetPreferredSize(constrainingSize);
			size.Width = System.Math.Max(width, DefaultSize.Width);
			return size;
		}
	}
}
