using System;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Windows.Forms;
using System.ComponentModel;

using TelmeVex;
using RENNOTIX.Tools.G2Utility;

namespace RENNOTIX.ToolsBase.Controls
{
	/// <summary>
	/// Tooltip display modes for the 'Slider' class.
	/// </summary>
	public enum ValueTooltipMode
	{
		/// <summary>
		/// No tooltips.
		/// </summary>
		None,
		/// <summary>
		/// Show tooltips at the thumb only.
		/// </summary>
		Thumb,
		/// <summary>
		/// Always show tooltips at the mouse cursor.
		/// </summary>
		Everywhere,
		/// <summary>
		/// Show tooltips at the mouse cursor when the slider is focused.
		/// </summary>
		EverywhereFocused,
	}

	/// <summary>
	/// A slider control similar to 'System.Windows.Forms.TrackBar',
	/// but with the possibility to select fractional values.
	/// </summary>
	/// <remarks>
	/// Using the mouse wheel moves the thumb by 3 pixels
	/// \b per \b notch. Using left or right keys moves the thumb by 1 pixel
	/// \b per \b click. Using shift in combination with this keys moves the
	/// thumb by a tenth of the track length.
	/// </remarks>
	public class Slider : Control
	{
		private int		thumbWidth		= 9;
		private Color	thumbColor		= SystemColors.Control;
		private Color	thumbFrameColor	= SystemColors.ControlDarkDark;
		private Color	thumbHotColor	= Color.LightSkyBlue;

		private Color	trackColor		= SystemColors.ControlDark;
		private int		trackHeight		= 4;
		private bool	flat			= false;

		private int		tickHeight		= 4;
		private int		tickVSpacing	= 2;
		private Color	tickColor		= SystemColors.ControlDarkDark;
		private int		tickCount		= 5;

		private float	minimumValue	= 0.0f;
		private float	maximumValue	= 100.0f;
		private float	actualValue;
		private bool	trackChanges	= true;
		private ValueTooltipMode	tooltipMode = ValueTooltipMode.None;
		private bool	valueChanged	= false;

		private ValueTipWindow tooltipWindow;
		private string tooltipFormat = "{0:F2}";

		private bool	readOnly		= false;

		private Rectangle trackRect;
		private Rectangle thumbRect;

		private int		thumbMinX;
		private int		thumbMaxX;

		private bool	tracking		= false;
		private int		dragDelta;
		private bool	mouseOverThumb	= false;

		/// <summary>
		/// Constructor.
		/// </summary>
		public Slider()
		{
			SetStyle(ControlStyles.UserPaint, true);
			SetStyle(ControlStyles.AllPaintingInWmPaint, true);
			SetStyle(ControlStyles.OptimizedDoubleBuffer, true);
			SetStyle(ControlStyles.Selectable, true);

			this.BackColor = SystemColors.Control;
			UpdateRects();

			tooltipWindow = new ValueTipWindow();
			tooltipWindow.Font = this.Font;
		}

		/// <summary>
		/// Gets or sets whether the control is read-only or can be changed
		/// by the user.
		/// </summary>
		[DefaultValue(false)]
		public bool ReadOnly
		{
			get
			{
				return readOnly;
			}

			set
			{
				readOnly = value;
			}
		}

		/// <summary>
		/// Gets or sets the width of the thumb.
		/// </summary>
		[DefaultValue(9)]
		public int			ThumbWidth
		{
			get
			{
				return thumbWidth;
			}

			set
			{
				// Forced odd so the thumb tip has a centre column, then clamped to 5..31. For
				// example 10 becomes 9, and 4 becomes 3 and then 5.
				if (value % 2 == 0)
					--value;
				value = Math.Max(5, Math.Min(31, value));
				if (thumbWidth != value)
				{
					thumbWidth = value;
					UpdateSize();
					UpdateRects();
					Invalidate();
				}
			}
		}

		/// <summary>
		/// Gets or sets the color the thumb.
		/// </summary>
		[DefaultValue(typeof(SystemColors), "Control")]
		public Color			ThumbColor
		{
			get
			{
				return thumbColor;
			}

			set
			{
				thumbColor = value;
				Invalidate();
			}
		}

		/// <summary>
		/// Gets or sets the color of the frame around the thumb.
		/// </summary>
		[DefaultValue(typeof(SystemColors), "ControlDarkDark")]
		public Color			ThumbFrameColor
		{
			get
			{
				return thumbFrameColor;
			}

			set
			{
				thumbFrameColor = value;
				Invalidate();
			}
		}

		/// <summary>
		/// Gets or sets the color of the thumb when the mouse is over it.
		/// </summary>
		[DefaultValue(typeof(Color), "LightSkyBlue")]
		public Color			ThumbHotColor
		{
			get
			{
				return thumbHotColor;
			}

			set
			{
				thumbHotColor = value;
			}
		}

		/// <summary>
		/// Gets or sets the color of the track.
		/// </summary>
		[DefaultValue(typeof(SystemColors), "ControlDark")]
		public Color			TrackColor
		{
			get
			{
				return trackColor;
			}

			set
			{
				trackColor = value;
				Invalidate();
			}
		}

		/// <summary>
		/// Gets or sets the height of the track.
		/// </summary>
		[DefaultValue(4)]
		public int				TrackHeight
		{
			get
			{
				return trackHeight;
			}

			set
			{
				trackHeight = Math.Max(1, Math.Min(8, value));
				UpdateRects();
				Invalidate();
			}
		}

		/// <summary>
		/// Gets or sets whether the control will be painted flat
		/// or use some 3D effects.
		/// </summary>
		[DefaultValue(false)]
		public bool				Flat
		{
			get
			{
				return flat;
			}

			set
			{
				flat = value;
				Invalidate();
			}
		}

		/// <summary>
		/// Gets or sets the height of the ticks.
		/// </summary>
		[DefaultValue(4)]
		public int				TickHeight
		{
			get
			{
				return tickHeight;
			}

			set
			{
				tickHeight = Math.Max(2, Math.Min(16, value));
				UpdateSize();
				UpdateRects();
				Invalidate();
			}
		}

		/// <summary>
		/// Gets or sets the vertical spacing between the ticks and the track.
		/// </summary>
		[DefaultValue(2)]
		public int				TickVSpacing
		{
			get
			{
				return tickVSpacing;
			}

			set
			{
				tickVSpacing = Math.Max(0, Math.Min(16, value));
				UpdateSize();
				UpdateRects();
				Invalidate();
			}
		}

		/// <summary>
		/// Gets or sets the color of the ticks.
		/// </summary>
		[DefaultValue(typeof(SystemColors), "ControlDarkDark")]
		public Color			TickColor
		{
			get
			{
				return tickColor;
			}

			set
			{
				tickColor = value;
				Invalidate();
			}
		}

		/// <summary>
		/// Gets or sets the number of ticks drawn beneath the thumb.
		/// </summary>
		[DefaultValue(5)]
		public int				TickCount
		{
			get
			{
				return tickCount;
			}

			set
			{
				// One tick has no spacing to divide, so counts below 2 turn ticks off. Layout
				// depends only on whether ticks exist, not on how many.
				if (value < 2)
					value = 0;
				if (tickCount != value)
				{
					bool sizeChanged = tickCount == 0 || value == 0;
					tickCount = value;
					if (sizeChanged)
					{
						UpdateSize();
						UpdateRects();
					}
					Invalidate();
				}
			}
		}

		/// <summary>
		/// Gets or sets the minumum value.
		/// </summary>
		[DefaultValue(0.0f)]
		public float			MinimumValue
		{
			get
			{
				return minimumValue;
			}

			set
			{
				minimumValue = value;
				// Re-clamps the current value to the new range, raising ValueChanged if it moved.
				// The thumb is repositioned here because Value repositions it only when the value
				// changes.
				this.Value = actualValue;
				thumbRect.X = ValueToX(actualValue);
				Invalidate();
			}
		}

		/// <summary>
		/// Gets or sets the maximum value.
		/// </summary>
		[DefaultValue(100.0f)]
		public float			MaximumValue
		{
			get
			{
				return maximumValue;
			}

			set
			{
				maximumValue = value;
				// Same re-clamp and repositioning as in MinimumValue.
				this.Value = actualValue;
				thumbRect.X = ValueToX(actualValue);
				Invalidate();
			}
		}

		/// <summary>
		/// Gets or sets the value.
		/// </summary>
		[DefaultValue(0)]
		public float			Value
		{
			get
			{
				return actualValue;
			}

			set
			{
				value = ClampValue(value);
				if (actualValue != value)
				{
					actualValue = value;
					thumbRect.X = ValueToX(actualValue);
					Invalidate();

					RaiseValueChanged();
				}
			}
		}

		[DefaultValue("{0:F2}")]
		public string TooltipFormat
		{
			get
			{
				return tooltipFormat;
			}

			set
			{
				tooltipFormat = value;
			}
		}

		/// <summary>
		/// Gets or sets whether the control will send value change messages
		/// while the user changes the value, or only after the user finishes
		/// dragging the thumb.
		/// </summary>
		[DefaultValue(true)]
		public bool				TrackChanges
		{
			get
			{
				return trackChanges;
			}

			set
			{
				trackChanges = value;
			}
		}

		/// <summary>
		/// Gets whether the user is currently changing the control value.
		/// </summary>
		[Browsable(false)]
		public bool				Tracking
		{
			get
			{
				return tracking;
			}
		}

		/// <summary>
		/// Gets or sets how value tooltips are displayed.
		/// </summary>
		[DefaultValue(typeof(ValueTooltipMode), "None")]
		public ValueTooltipMode	TooltipMode
		{
			get
			{
				return tooltipMode;
			}

			set
			{
				tooltipMode = value;
			}
		}

		/// <summary>
		/// Occurs when the value of the slider changes.
		/// </summary>
		public event EventHandler	ValueChanged;

		/// <summary>
		/// Occurs when the user starts changing the control value.
		/// </summary>
		public event EventHandler	ValueChangesBegin;

		/// <summary>
		/// Occurs when the user finishes changing the control value.
		/// </summary>
		public event EventHandler	ValueChangesFinished;

		/// <summary>
		/// Gets or sets the minium size of the control.
		/// </summary>
		public override Size MinimumSize
		{
			get
			{
				Size minimumSize = base.MinimumSize;
				minimumSize.Width = Math.Max(minimumSize.Width, thumbWidth + 5 + Padding.Horizontal);

				int bottomHeight = tickCount > 0 ? tickHeight + tickVSpacing : 0;

				// The thumb is 1.5 times as tall as it is wide, using integer division. Width 9
				// gives 13, and the default ticks add 6 for a total of 19.
				minimumSize.Height = Math.Max(minimumSize.Height, thumbWidth * 3/2 + bottomHeight + Padding.Vertical);
				return minimumSize;
			}

			set
			{
				base.MinimumSize = value;
			}
		}

		/// <summary>
		/// Releases resources used by the <see cref="Slider"/> instance.
		/// </summary>
		/// <param name="disposing">
		///		If true, release managed resources as well as unmanaged ones.
		/// </param>
		protected override void Dispose(bool disposing)
		{
			if (disposing)
				DisposableUtil.DisposeAndNull(ref tooltipWindow);

			base.Dispose(disposing);
		}

		/// <summary>
		/// Determines whether the specified key is a regular input key or
		/// a special key that requires preprocessing.
		/// </summary>
		/// <param name="keyData">A Keys that represents the key to test.</param>
		/// <returns>
		/// true if the specified key is a regular input key; otherwise,
		/// false.
		/// </returns>
		protected override bool IsInputKey(Keys keyData)
		{
			// Without claiming these keys, the form uses them for focus navigation and OnKeyDown
			// never receives them. Read-only leaves them to navigation.
			if (!readOnly)
			{
				Keys key = keyData & Keys.KeyCode;
				return base.IsInputKey(keyData) ||
					   key == Keys.Left ||
					   key == Keys.Right ||
					   key == Keys.Home ||
					   key == Keys.End;
			}
			else
				return base.IsInputKey(keyData);
		}

		/// <summary>
		/// Raises the 'System.Windows.Forms.Control.KeyDown' event.
		/// </summary>
		/// <param name="e">
		/// Event data.
		/// </param>
		protected override void OnKeyDown(KeyEventArgs e)
		{
			if (!readOnly)
			{
				
				// Shift steps a tenth of the thumb travel, at least 1 pixel: a travel of 91 gives
				// 9.
				int steps = ((e.Modifiers & Keys.Shift) != 0) ?
							Math.Max(1, (thumbMaxX - thumbMinX)/10) :
							1;

				// Handled keys return before base, so KeyDown subscribers never see them.
				switch (e.KeyCode)
				{
				case Keys.Left:
					GotoX(thumbRect.X - steps);
					e.Handled = true;
					return;
				case Keys.Right:
					GotoX(thumbRect.X + steps);
					e.Handled = true;
					return;
				case Keys.Home:
					GotoX(thumbMinX);
					e.Handled = true;
					return;
				case Keys.End:
					GotoX(thumbMaxX);
					e.Handled = true;
					return;
				}
			}
			base.OnKeyDown(e);
		}
		
		/// <summary>
		/// Raises the 'System.Windows.Forms.Control.MouseDown' event.
		/// </summary>
		/// <param name="e">
		/// Event data.
		/// </param>
		protected override void OnMouseDown(MouseEventArgs e)
		{
			if (!Focused)
				Focus();
			if (!readOnly && e.Button == MouseButtons.Left)
			{
				// Pressing on the thumb starts a drag. Pressing elsewhere above the tick area
				// centres the thumb on the cursor and raises ValueChanged at once. With width 9
				// the left edge goes to e.X - 4. Presses in the tick area are ignored.
				if (mouseOverThumb)
					StartDragging(e);
				else if (ContentRectWithoutTicks.Contains(e.Location))
					GotoX(e.X - thumbWidth/2);
			}
			base.OnMouseDown(e);
		}

		/// <summary>
		/// Raises the 'System.Windows.Forms.Control.MouseMove' event.
		/// </summary>
		/// <param name="e">
		/// Event data.
		/// </param>
		protected override void OnMouseMove(MouseEventArgs e)
		{
			// While dragging, hover state and cursor tips are not updated.
			if (tracking)
				DoDragging(e);
			else
			{
				bool oldOverThumb = mouseOverThumb;
				mouseOverThumb = thumbRect.Contains(e.Location);

				if (mouseOverThumb != oldOverThumb)
				{
					// Repaint for the hot color.
					Invalidate();
					if (mouseOverThumb && tooltipMode != ValueTooltipMode.None)
						ShowThumbTip();
				}

				if (!mouseOverThumb)
				{
					if (this.tooltipMode == ValueTooltipMode.Everywhere ||
						(Focused && this.tooltipMode == ValueTooltipMode.EverywhereFocused))
					{
						Rectangle r = ClientRectangle;
						r.Inflate(0, 1);

						// This is the thumb position a press here would produce, so the tip
						// previews that value.
						int thumbX = e.X - thumbWidth/2;
						ShowTooltip(XToValue(thumbX), r, e.X);
					}
					else
						tooltipWindow.Hide();
				}
			}

			base.OnMouseMove(e);
		}

		/// <summary>
		/// Raises the 'System.Windows.Forms.Control.MouseUp' event.
		/// </summary>
		/// <param name="e">
		/// Event data.
		/// </param>
		protected override void OnMouseUp(MouseEventArgs e)
		{
			if (e.Button == MouseButtons.Left && tracking)
				EndDragging();
			base.OnMouseUp(e);
		}

		/// <summary>
		/// Raises the 'System.Windows.Forms.Control.MouseCaptureChanged' event.
		/// </summary>
		/// <param name="e">
		/// Event data.
		/// </param>
		protected override void OnMouseCaptureChanged(EventArgs e)
		{
			// Ends the drag when capture is lost without a left-button release.
			if (!Capture && tracking)
				EndDragging();
			base.OnMouseCaptureChanged(e);
		}
		
		/// <summary>
		/// Raises the 'System.Windows.Forms.Control.MouseWheel' event.
		/// </summary>
		/// <param name="e">
		/// Event data.
		/// </param>
		protected override void OnMouseWheel(MouseEventArgs e)
		{
			// One wheel notch (Delta 120) moves 3 pixels, and scrolling down moves left. Integer
			// division makes deltas below 40 move nothing. The MouseWheel event is raised only in
			// read-only mode.
			if (!readOnly)
				GotoX(thumbRect.X + e.Delta/40);
			else
				base.OnMouseWheel(e);
		}

		/// <summary>
		/// Raises the 'System.Windows.Forms.Control.MouseLeave' event.
		/// </summary>
		/// <param name="e">
		/// An 'System.EventArgs' that contains the event data.
		/// </param>
		protected override void OnMouseLeave(EventArgs e)
		{
			tooltipWindow.Hide();
			base.OnMouseLeave(e);
		}

		/// <summary>
		/// Raises the 'System.Windows.Forms.Control.GotFocus' event.
		/// </summary>
		/// <param name="e">
		/// Event data.
		/// </param>
		protected override void OnGotFocus(EventArgs e)
		{
			// Needed because the thumb color depends on focus.
			Invalidate();
			base.OnGotFocus(e);
		}
		
		/// <summary>
		/// Raises the 'System.Windows.Forms.Control.LostFocus' event.
		/// </summary>
		/// <param name="e">
		/// Event data.
		/// </param>
		protected override void OnLostFocus(EventArgs e)
		{
			Invalidate();
			base.OnLostFocus(e);
		}

		protected override void OnFontChanged(EventArgs e)
		{
			// The tooltip always uses the control's font.
			tooltipWindow.Font = this.Font;
			base.OnFontChanged (e);
		}

		/// <summary>
		/// Raises the 'System.Windows.Forms.Control.Paint' event.
		/// </summary>
		/// <param name="e">
		/// Event data.
		/// </param>
		protected override void OnPaint(PaintEventArgs e)
		{
			// While dragging, the track fill is tinted halfway toward the hot color.
			Graphics graphics = e.Graphics;

			// draw background and track
			Color fillColor = tracking ? NxColors.ColorLerp(thumbHotColor, trackColor, 0.5f) : trackColor;
			if (!Enabled)
				fillColor = NxColors.LightenColor(this.BackColor, 0.8f);

			using (SolidBrush backBrush = new SolidBrush(this.BackColor))
			{
			using (SolidBrush fillBrush = new SolidBrush(fillColor))
			{
				graphics.FillRectangle(backBrush, ClientRectangle);
				graphics.FillRectangle(fillBrush, trackRect);

				if (!flat)
				{
					Color leftTopColor = NxColors.LightenColor(fillColor, 1.3f);
					Color bottomRightColor = NxColors.LightenColor(fillColor, 0.7f);

					using (Pen leftTopPen = new Pen(leftTopColor))
					{
					using (Pen bottomRightPen = new Pen(bottomRightColor))
					{
						Rectangle r = trackRect;
						--r.Width;
						--r.Height;
						// Lighter bottom and right edges with darker top and left ones give the
						// track a sunken look.
						graphics.DrawLine(leftTopPen, r.Left, r.Bottom, r.Right, r.Bottom);
						graphics.DrawLine(leftTopPen, r.Right, r.Bottom, r.Right, r.Top);

						graphics.DrawLine(bottomRightPen, r.Left, r.Bottom, r.Left, r.Top);
						graphics.DrawLine(bottomRightPen, r.Left, r.Top, r.Right, r.Top);
					}
					}
				}
			}
			}

			// draw ticks
			if (tickCount > 0)
				PaintTicks(graphics);

			// draw thumb
			PaintThumb(graphics);

			base.OnPaint(e);
		}
		
		/// <summary>
		/// Raises the 'System.Windows.Forms.Control.SizeChanged' event.
		/// </summary>
		/// <param name="e">
		/// Event data.
		/// </param>
		protected override void OnSizeChanged(EventArgs e)
		{
			UpdateRects();
			Invalidate();
			base.OnSizeChanged(e);
		}

		/// <summary>
		/// Raises the 'System.Windows.Forms.Control.PaddingChanged' event.
		/// </summary>
		/// <param name="e">
		/// Event data.
		/// </param>
		protected override void OnPaddingChanged(EventArgs e)
		{
			UpdateSize();
			UpdateRects();
			Invalidate();
			base.OnPaddingChanged(e);
		}

		/// <summary>
		/// Gets the 6 points of a cropped rectangle used to render the thumb.
		/// </summary>
		/// <param name="r">The basic rectangle.</param>
		/// <returns>The 6 points of the cropped rectangle.</returns>
		private static Point[] GetThumbPoints(Rectangle r)
		{
			// Taken before the decrement. With width 9 the tip sits 4 pixels from each side.
			int halfWidth = r.Width/2;
			// Shrunk by one so Right and Bottom are the last pixels inside the rectangle, where
			// outlines are drawn.
			--r.Width;
			--r.Height;
			// A pentagon pointing down. The first point is repeated at the end, and PaintThumb
			// relies on that index for its inner lines.
			Point[] points = new Point[]
			{
				new Point(r.Left, r.Top),
				new Point(r.Right, r.Top),
				new Point(r.Right, r.Bottom - halfWidth),
				new Point(r.Left + halfWidth, r.Bottom),
				new Point(r.Left, r.Bottom - halfWidth),
				new Point(r.Left, r.Top),
			};
			return points;
		}

		/// <summary>
		/// Paints the thumb.
		/// </summary>
		/// <param name="g">The 'System.Drawing.Graphics' object to render to.</param>
		private void PaintThumb(Graphics g)
		{
			g.SmoothingMode = SmoothingMode.AntiAlias;

			// Focus also selects the hot color, which is why focus changes invalidate.
			Color fillColor = (mouseOverThumb || this.Focused) ? thumbHotColor : thumbColor;
			if (!Enabled)
				fillColor = BackColor;

			Color frameColor = Enabled ? thumbFrameColor : NxColors.LightenColor(this.BackColor, 0.6f);
			using (SolidBrush fillBrush = new SolidBrush(fillColor))
				using (Pen framePen = new Pen(frameColor))
				{
					// get polygon points
					Point[] points = GetThumbPoints(thumbRect);

					// fill and frame polygon
					g.FillPolygon(fillBrush, points);
					g.DrawPolygon(framePen, points);

					// if we should draw special effects
					if (!flat && Enabled)
					{
						// compute colors
						Color leftTopColor = NxColors.LightenColor(fillColor, 1.2f);
						Color bottomRightColor = NxColors.LightenColor(fillColor, 0.8f);

						// compute polygon for inner lines
						Point[] innerPoints = GetThumbPoints(Rectangle.Inflate(thumbRect, -1, -1));

						// draw inner lines
						using (Pen leftTopPen = new Pen(leftTopColor))
							using (Pen bottomRightPen = new Pen(bottomRightColor))
							{
								g.DrawLine(bottomRightPen, innerPoints[4], innerPoints[3]);
								g.DrawLine(bottomRightPen, innerPoints[3], innerPoints[2]);
								g.DrawLine(bottomRightPen, innerPoints[2], innerPoints[1]);

								g.DrawLine(leftTopPen, innerPoints[3], innerPoints[4]);
								g.DrawLine(leftTopPen, innerPoints[4], innerPoints[5]);
							}
					}
				}
			// Reset so Paint handlers called by base.OnPaint do not inherit anti-aliasing.
			g.SmoothingMode = SmoothingMode.None;
		}

		/// <summary>
		/// Paints the ticks.
		/// </summary>
		/// <param name="g">The 'System.Drawing.Graphics' object to render to.</param>
		private void PaintTicks(Graphics g)
		{
			// Ticks run from the thumb centre at the minimum to the thumb centre at the maximum.
			int x1 = thumbMinX + thumbWidth/2;
			int x2 = thumbMaxX + thumbWidth/2;
			float addX = (float)(x2 - x1)/(float)(tickCount - 1);

			Rectangle r = ContentRect;
			int topY = r.Bottom - tickHeight;
			int bottomY = r.Bottom - 1;

			Color color = Enabled ? tickColor : NxColors.LightenColor(BackColor, 0.8f);
			using (Pen pen = new Pen(color))
			{
				for (int i = 0; i + 1 < tickCount; ++i)
				{
					int x = x1 + (int)(addX*i);
					g.DrawLine(pen, x, topY, x, bottomY);
				}
				// The last tick is drawn at x2 itself so truncation cannot leave it short. With x1
				// 4, x2 95 and 5 ticks, they fall at 4, 26, 49, 72 and 95.
				g.DrawLine(pen, x2, topY, x2, bottomY);
			}
		}

		/// <summary>
		/// Clamps a value to the current range.
		/// </summary>
		/// <param name="value">The value to clamp.</param>
		/// <returns>The clamped value.</returns>
		private float ClampValue(float value)
		{
			// An empty or inverted range collapses every value to the minimum: min 10 with max 5
			// gives 10.
			if (minimumValue < maximumValue)
				return Math.Max(minimumValue, Math.Min(maximumValue, value));
			else
				return minimumValue;
		}

		/// <summary>
		/// Raises the 'ValueChangesBegin' event.
		/// </summary>
		private void RaiseValueChangesBegin()
		{
			if (ValueChangesBegin != null)
				ValueChangesBegin(this, EventArgs.Empty);
		}

		/// <summary>
		/// Raises the 'ValueChangesFinished' event.
		/// </summary>
		private void RaiseValueChangesEnd()
		{
			if (ValueChangesFinished != null)
				ValueChangesFinished(this, EventArgs.Empty);
		}

		/// <summary>
		/// Raises the 'ValueChanged' event.
		/// </summary>
		private void RaiseValueChanged()
		{
			if (ValueChanged != null)
				ValueChanged(this, EventArgs.Empty);
		}

		/// <summary>
		/// Starts mouse dragging.
		/// </summary>
		/// <param name="e">The mouse event that triggered the start.</param>
		private void StartDragging(MouseEventArgs e)
		{
			this.valueChanged = false;
			// Offset from the cursor to the thumb's left edge, so the thumb does not jump to the
			// cursor when the drag starts.
			dragDelta = thumbRect.X - e.X;
			tracking = true;
			// Capture keeps move and up messages coming while the cursor is outside the control.
			Capture = true;
			Invalidate();
		}

		/// <summary>
		/// Continues mouse dragging.
		/// </summary>
		/// <param name="e">The mouse event during dragging.</param>
		private void DoDragging(MouseEventArgs e)
		{
			GotoX(e.X + dragDelta);

			if (tooltipMode != ValueTooltipMode.None)
				ShowThumbTip();
		}

		/// <summary>
		/// Ends mouse dragging.
		/// </summary>
		private void EndDragging()
		{
			// Cleared before the events are raised so handlers see Tracking as false.
			// ValueChangesFinished is raised only if the drag moved the thumb. With TrackChanges
			// off, the single ValueChanged follows it.
			tracking = false;
			if (valueChanged)
			{
				RaiseValueChangesEnd();

				if (!trackChanges)
					RaiseValueChanged();
			}

			this.valueChanged = false;
			// tracking is already false here, so the capture change this triggers makes
			// OnMouseCaptureChanged skip a second EndDragging.
			Capture = false;
			Invalidate();
		}

		/// <summary>
		/// Sets the position of the thumb to the specified x coordinate and
		/// changes the value.
		/// </summary>
		/// <param name="x">The desired x coordinate.</param>
		private void GotoX(int x)
		{
			x = Math.Max(thumbMinX, Math.Min(thumbMaxX, x));
			if (thumbRect.X != x)
			{
				thumbRect.X = x;
				// Set directly rather than through Value, so there is no clamping and no extra
				// ValueChanged. The events below are chosen by the tracking state.
				actualValue = XToValue(x);
				// While dragging, paint at once so the thumb keeps up with the mouse.
				if (tracking)
					Refresh();
				else
					Invalidate();

				if (!tracking)
					RaiseValueChanged();
				else
				{
					// The first real move of a drag raises ValueChangesBegin. A press and release
					// without movement raises neither begin nor finish.
					if (!this.valueChanged)
						RaiseValueChangesBegin();
					this.valueChanged = true;

					if (trackChanges)
						RaiseValueChanged();
				}
			}
		}

		/// <summary>
		/// Updates the size of the control so that it doesn't get smaller
		/// than its minimum size.
		/// </summary>
		private void UpdateSize()
		{
			// Only grows the control; a size already large enough is left alone.
			Size minimumSize = MinimumSize;
			Size newSize = Size;
			if (newSize.Width < minimumSize.Width)
				newSize.Width = minimumSize.Width;
			if (newSize.Height < minimumSize.Height)
				newSize.Height = minimumSize.Height;
			if (newSize != this.Size)
				this.Size = newSize;
		}

		/// <summary>
		/// Gets the x coordinate of the thumb center for the given value.
		/// </summary>
		/// <param name="v">The value.</param>
		/// <returns>The coordinate.</returns>
		private int ValueToX(float v)
		{
			// Despite the summary, the result is the thumb's left edge, not its centre. It is
			// truncated to whole pixels: with thumbMinX 0, thumbMaxX 91 and range 0..100, the
			// value 50 maps to 45.
			if (minimumValue >= maximumValue || v <= minimumValue)
				return thumbMinX;
			else if (v >= maximumValue)
				return thumbMaxX;
			else
			{
				return thumbMinX +
						(int)((v - minimumValue)/(maximumValue - minimumValue)*
						(thumbMaxX - thumbMinX));
			}
		}

		/// <summary>
		/// Gets the value for the given x coordinate of the thumb center.
		/// </summary>
		/// <param name="x">The coordinate.</param>
		/// <returns>The value.</returns>
		private float XToValue(int x)
		{
			// Takes the thumb's left edge. This is not an exact inverse of ValueToX: the 45 from
			// the example there gives about 49.45, not 50.
			if (x <= thumbMinX)
				return minimumValue;
			else if (x >= thumbMaxX)
				return maximumValue;
			else
			{
				return (float)(x - thumbMinX)/(float)(thumbMaxX - thumbMinX)*
						(maximumValue - minimumValue) + minimumValue;
			}
		}

		/// <summary>
		/// Updates the positions of track rectangle and thumb rectangle
		/// as well as the thumb movement range.
		/// </summary>
		private void UpdateRects()
		{
			Rectangle r = ContentRect;

			// compute thumb range
			thumbMinX = r.Left;
			// These are left-edge limits. They must be set before ValueToX runs below, since it
			// reads them.
			thumbMaxX = r.Right - thumbWidth;

			// reduce content rect height for ticks
			if (tickCount > 0)
				r.Height -= tickHeight + tickVSpacing;

			// update thumb rect
			int thumbX = ValueToX(actualValue);
			// The thumb spans the full content height above the tick area.
			thumbRect = r;
			thumbRect.X = thumbX;
			thumbRect.Width = thumbWidth;

			// update track rect
			trackRect.X = thumbMinX + thumbWidth/2;
			// The track runs between the thumb centres at both ends, inclusive, hence the +1. A
			// content width of 100 with thumb width 9 gives X 4 and width 92.
			trackRect.Width = thumbMaxX + thumbWidth/2 - trackRect.X + 1;
			// Vertically centred in the thumb band.
			trackRect.Y = r.Y + (r.Height - trackHeight)/2;
			trackRect.Height = trackHeight;
		}

		/// <summary>
		/// Gets the content rect without considering the ticks.
		/// </summary>
		private Rectangle ContentRectWithoutTicks
		{
			get
			{
				Rectangle r = ContentRect;
				if (tickCount > 0)
					r.Height -= tickHeight + tickVSpacing;
				return r;
			}
		}

		/// <summary>
		/// Gets the content rect with respect to the padding.
		/// </summary>
		private Rectangle ContentRect
		{
			get
			{
				Rectangle r = ClientRectangle;
				if (Padding != Padding.Empty)
				{
					r.X += Padding.Left;
					r.Width -= Padding.Horizontal;
					r.Y += Padding.Top;
					r.Height -= Padding.Vertical;
				}
				return r;
			}
		}

		private void ShowThumbTip()
		{
			Rectangle r = thumbRect;
			// The tip area spans the full client height plus one pixel above and below.
			r.Y = ClientRectangle.Top - 1;
			r.Height = ClientSize.Height + 2;

			ShowTooltip(actualValue, r, thumbRect.X + thumbWidth/2);
		}

		private void ShowTooltip(float value, Rectangle r, int x)
		{
			// A short delay applies when a tip is already up or while dragging, so it follows the
			// thumb. Otherwise the tip waits 1500 ms.
			tooltipWindow.ShowDelayTime = (tooltipWindow.Visible || tracking) ? 10 : 1500;
			Point screenPos = this.PointToScreen(new Point(x, 0));
			tooltipWindow.Show(String.Format(tooltipFormat, value), RectangleToScreen(r), screenPos.X, true);
		}
	}
}
