using System;
using System.Drawing;
using System.Windows.Forms;
using TelmeVex;

namespace RENNOTIX.ToolsBase.Controls
{
	/// <summary>
	/// The small value tip of a slider: the text centred on a screen x, just above (or below)
	/// a screen area such as the slider's thumb.
	/// </summary>
	internal sealed class ValueTipWindow : NxTooltipWindow
	{
		public ValueTipWindow()
		{
			MaxShowTime = 0;
			FadeTime = 0;
			Margin = 1;
		}

		/// <summary>
		/// Shows text centred on screenX, above area when above is true, else below it; moved
		/// to the other side when it would leave the screen.
		/// </summary>
		public void Show(string text, Rectangle area, int screenX, bool above)
		{
			Size size = TextRenderer.MeasureText(string.IsNullOrEmpty(text) ? " " : text, Font);
			size = new Size(size.Width + 2 * Margin + 2, size.Height + 2 * Margin + 2);
			Rectangle screen = Screen.FromRectangle(area).WorkingArea;
			int y = above ? area.Top - size.Height : area.Bottom;
			if (y < screen.Top || y + size.Height > screen.Bottom)
				y = above ? area.Bottom : area.Top - size.Height;
			int x = Math.Max(screen.Left, Math.Min(screen.Right - size.Width, screenX - size.Width / 2));
			Show(text, new Point(x, y));
		}
	}
}
