using System;
using System.Drawing;
using System.Windows.Forms;

namespace RENNOTIX.ToolsBase.Controls
{
	/// <summary>
	/// Scrolls content larger than an area of its owner control with a horizontal and a vertical
	/// scroll bar placed on the owner. Update fits the bars to the area and the content size and
	/// returns the area left for the content; Scrolled reports every change of Position.
	/// </summary>
	public class ContentScroller
	{
		private readonly Control owner;
		private readonly HScrollBar hScrollBar = new HScrollBar();
		private readonly VScrollBar vScrollBar = new VScrollBar();
		private Size contentSize;
		private Rectangle viewRect;
		private Point position;
		private bool updating;

		public event ContentScrollHandler Scrolled;

		public ContentScroller(Control owner)
		{
			this.owner = owner;
			hScrollBar.Visible = false;
			vScrollBar.Visible = false;
			hScrollBar.Scroll += ScrollBar_Scroll;
			vScrollBar.Scroll += ScrollBar_Scroll;
			owner.Controls.Add(hScrollBar);
			owner.Controls.Add(vScrollBar);
		}

		/// <summary>
		/// Bars shown even when the content fits (they are disabled then).
		/// </summary>
		public ScrollBars AlwaysShowScrollbars { get; set; }

		public bool HScrollBarVisible
		{
			get { return hScrollBar.Visible; }
		}

		public bool VScrollBarVisible
		{
			get { return vScrollBar.Visible; }
		}

		public int HorizontalSmallChange
		{
			get { return hScrollBar.SmallChange; }
			set { hScrollBar.SmallChange = Math.Max(1, value); }
		}

		public int VerticalSmallChange
		{
			get { return vScrollBar.SmallChange; }
			set { vScrollBar.SmallChange = Math.Max(1, value); }
		}

		/// <summary>
		/// The content offset shown at the top left of the view, kept within the content.
		/// </summary>
		public Point Position
		{
			get { return position; }
			set { SetPosition(value); }
		}

		/// <summary>
		/// Places the bars in area for content of the given size and returns the part of area
		/// that is left for the content.
		/// </summary>
		public Rectangle Update(Rectangle area, Size contentSize)
		{
			this.contentSize = contentSize;
			int hHeight = SystemInformation.HorizontalScrollBarHeight;
			int vWidth = SystemInformation.VerticalScrollBarWidth;
			bool alwaysH = (AlwaysShowScrollbars & ScrollBars.Horizontal) != 0;
			bool alwaysV = (AlwaysShowScrollbars & ScrollBars.Vertical) != 0;

			bool showH = alwaysH || contentSize.Width > area.Width;
			bool showV = alwaysV || contentSize.Height > area.Height - (showH ? hHeight : 0);
			// The vertical bar narrows the view, which can make the horizontal bar needed.
			showH = showH || contentSize.Width > area.Width - (showV ? vWidth : 0);

			viewRect = new Rectangle(area.X, area.Y, Math.Max(0, area.Width - (showV ? vWidth : 0)), Math.Max(0, area.Height - (showH ? hHeight : 0)));

			updating = true;
			hScrollBar.Bounds = new Rectangle(viewRect.Left, viewRect.Bottom, viewRect.Width, hHeight);
			vScrollBar.Bounds = new Rectangle(viewRect.Right, viewRect.Top, vWidth, viewRect.Height);
			SetupBar(hScrollBar, contentSize.Width, viewRect.Width);
			SetupBar(vScrollBar, contentSize.Height, viewRect.Height);
			hScrollBar.Visible = showH;
			vScrollBar.Visible = showV;
			updating = false;

			SetPosition(position);
			return viewRect;
		}

		private static void SetupBar(ScrollBar bar, int content, int view)
		{
			int max = Math.Max(0, content - 1);
			bar.Minimum = 0;
			bar.Maximum = max;
			bar.LargeChange = Math.Max(1, view);
			bar.Enabled = content > view;
		}

		private Point MaxPosition
		{
			get { return new Point(Math.Max(0, contentSize.Width - viewRect.Width), Math.Max(0, contentSize.Height - viewRect.Height)); }
		}

		private void SetPosition(Point p)
		{
			Point max = MaxPosition;
			p = new Point(Math.Max(0, Math.Min(max.X, p.X)), Math.Max(0, Math.Min(max.Y, p.Y)));
			updating = true;
			if (hScrollBar.Value != p.X) hScrollBar.Value = Math.Min(p.X, hScrollBar.Maximum);
			if (vScrollBar.Value != p.Y) vScrollBar.Value = Math.Min(p.Y, vScrollBar.Maximum);
			updating = false;
			if (p == position)
				return;
			position = p;
			if (Scrolled != null)
				Scrolled(this, position);
		}

		private void ScrollBar_Scroll(object sender, ScrollEventArgs e)
		{
			if (updating)
				return;
			Point p = position;
			if (sender == hScrollBar)
				p.X = e.NewValue;
			else
				p.Y = e.NewValue;
			SetPosition(p);
		}
	}
}
