using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

namespace TelmeVex
{
	/// <summary>
	/// A control that shows a part of a larger data area and scrolls it with its own horizontal
	/// and vertical NxScrollbars. Derived classes give DataRange in their own units (pixels, rows,
	/// ...) and convert the visible pixel area to those units in PixelRangeToDataRange.
	/// </summary>
	public class NxDataScroller : NxControl
	{
		private readonly NxHScrollbar mHScrollbar;
		private readonly NxVScrollbar mVScrollbar;
		private NxScrollbarVisibility mHVisibility = NxScrollbarVisibility.WhenNeeded;
		private NxScrollbarVisibility mVVisibility = NxScrollbarVisibility.WhenNeeded;
		private Padding mScrollPadding = Padding.Empty;
		private Size mDataRange = Size.Empty;
		private Point mScrollPos = Point.Empty;
		private bool mLayouting;

		public NxDataScroller()
			: base(true)
		{
			SetStyle(ControlStyles.ResizeRedraw | ControlStyles.Selectable, true);
			mHScrollbar = new NxHScrollbar();
			mVScrollbar = new NxVScrollbar();
			mHScrollbar.Visible = false;
			mVScrollbar.Visible = false;
			mHScrollbar.PositionChanged += Scrollbar_PositionChanged;
			mVScrollbar.PositionChanged += Scrollbar_PositionChanged;
			Controls.Add(mHScrollbar);
			Controls.Add(mVScrollbar);
			InitDataScroller();
			LayoutScrollbars();
		}

		/// <summary>
		/// Called once from the constructor to set the initial range, padding and visibility.
		/// </summary>
		protected virtual void InitDataScroller()
		{
		}

		#region Properties

		/// <summary>
		/// Space between the client edges and the scrolled area.
		/// </summary>
		public Padding ScrollPadding
		{
			get { return mScrollPadding; }
			set { mScrollPadding = value; LayoutScrollbars(); Invalidate(); }
		}

		[DefaultValue(NxScrollbarVisibility.WhenNeeded)]
		public NxScrollbarVisibility HScrollbarVisibility
		{
			get { return mHVisibility; }
			set { mHVisibility = value; LayoutScrollbars(); }
		}

		[DefaultValue(NxScrollbarVisibility.WhenNeeded)]
		public NxScrollbarVisibility VScrollbarVisibility
		{
			get { return mVVisibility; }
			set { mVVisibility = value; LayoutScrollbars(); }
		}

		/// <summary>
		/// Size of the whole data area in data units.
		/// </summary>
		[Browsable(false)]
		public Size DataRange
		{
			get { return mDataRange; }
			set { mDataRange = value; LayoutScrollbars(); Invalidate(); }
		}

		/// <summary>
		/// The data position shown at the top left of ScrollDataArea, in data units, kept within
		/// 0..MaxScrollPos.
		/// </summary>
		[Browsable(false)]
		public Point ScrollPos
		{
			get { return mScrollPos; }
			set
			{
				Point max = MaxScrollPos;
				value = new Point(NxCommon.ToRange(value.X, 0, max.X), NxCommon.ToRange(value.Y, 0, max.Y));
				if (value == mScrollPos)
					return;
				mScrollPos = value;
				mLayouting = true;
				mHScrollbar.Position = value.X;
				mVScrollbar.Position = value.Y;
				mLayouting = false;
				OnScrollPosChanged();
			}
		}

		/// <summary>
		/// The largest ScrollPos: the data range less what is visible, never negative.
		/// </summary>
		[Browsable(false)]
		public Point MaxScrollPos
		{
			get
			{
				Size visible = PixelRangeToDataRange(ScrollDataArea.Size);
				return new Point(Math.Max(0, mDataRange.Width - visible.Width), Math.Max(0, mDataRange.Height - visible.Height));
			}
		}

		/// <summary>
		/// The client area inside the padding, less the shown scrollbars.
		/// </summary>
		[Browsable(false)]
		public Rectangle ScrollDataArea
		{
			get
			{
				Rectangle r = PaddedArea;
				if (mVScrollbar.Visible) r.Width -= mVScrollbar.Width;
				if (mHScrollbar.Visible) r.Height -= mHScrollbar.Height;
				r.Width = Math.Max(0, r.Width);
				r.Height = Math.Max(0, r.Height);
				return r;
			}
		}

		/// <summary>
		/// The square between the two scrollbars; empty unless both are shown.
		/// </summary>
		[Browsable(false)]
		public Rectangle ScrollCornerArea
		{
			get
			{
				if (!mVScrollbar.Visible || !mHScrollbar.Visible)
					return Rectangle.Empty;
				return new Rectangle(mVScrollbar.Left, mHScrollbar.Top, mVScrollbar.Width, mHScrollbar.Height);
			}
		}

		private Rectangle PaddedArea
		{
			get
			{
				Rectangle c = ClientRectangle;
				return Rectangle.FromLTRB(c.Left + mScrollPadding.Left, c.Top + mScrollPadding.Top,
					Math.Max(c.Left + mScrollPadding.Left, c.Right - mScrollPadding.Right),
					Math.Max(c.Top + mScrollPadding.Top, c.Bottom - mScrollPadding.Bottom));
			}
		}

		#endregion

		/// <summary>
		/// Converts a visible area in pixels to data units; pixels by default.
		/// </summary>
		protected virtual Size PixelRangeToDataRange(Size range)
		{
			return range;
		}

		/// <summary>
		/// Call when the conversion done by PixelRangeToDataRange has changed.
		/// </summary>
		protected void OnPixelRangeChanged()
		{
			LayoutScrollbars();
			Invalidate();
		}

		protected virtual void OnScrollPosChanged()
		{
			Invalidate();
		}

		protected override void OnResize(EventArgs e)
		{
			base.OnResize(e);
			LayoutScrollbars();
		}

		void Scrollbar_PositionChanged(object sender, EventArgs e)
		{
			if (mLayouting)
				return;
			ScrollPos = new Point(mHScrollbar.Position, mVScrollbar.Position);
		}

		/// <summary>
		/// Shows, places and ranges the scrollbars for the current size and data range.
		/// </summary>
		private void LayoutScrollbars()
		{
			if (mHScrollbar == null || mLayouting)
				return;
			mLayouting = true;
			Rectangle area = PaddedArea;
			int sw = NxSysSkin.ScrollbarWidth;
			bool showH = mHVisibility == NxScrollbarVisibility.Always;
			bool showV = mVVisibility == NxScrollbarVisibility.Always;
			// Showing one bar narrows the area, which can make the other needed as well.
			for (int pass = 0; pass < 2; pass++)
			{
				Size visible = PixelRangeToDataRange(new Size(area.Width - (showV ? sw : 0), area.Height - (showH ? sw : 0)));
				if (mHVisibility == NxScrollbarVisibility.WhenNeeded)
					showH = mDataRange.Width > visible.Width;
				if (mVVisibility == NxScrollbarVisibility.WhenNeeded)
					showV = mDataRange.Height > visible.Height;
			}
			mHScrollbar.Visible = showH;
			mVScrollbar.Visible = showV;
			mHScrollbar.Bounds = new Rectangle(area.Left, area.Bottom - sw, Math.Max(0, area.Width - (showV ? sw : 0)), sw);
			mVScrollbar.Bounds = new Rectangle(area.Right - sw, area.Top, sw, Math.Max(0, area.Height - (showH ? sw : 0)));

			Size page = PixelRangeToDataRange(ScrollDataArea.Size);
			Point max = MaxScrollPos;
			mScrollPos = new Point(Math.Min(mScrollPos.X, max.X), Math.Min(mScrollPos.Y, max.Y));
			mHScrollbar.SetMinMaxPos(0, max.X, mScrollPos.X);
			mHScrollbar.PageSize = Math.Max(1, page.Width);
			mVScrollbar.SetMinMaxPos(0, max.Y, mScrollPos.Y);
			mVScrollbar.PageSize = Math.Max(1, page.Height);
			mLayouting = false;
		}
	}
}
