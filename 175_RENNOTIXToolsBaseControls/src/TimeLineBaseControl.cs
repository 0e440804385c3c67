namespace RENNOTIX.ToolsBase.Controls
{
	using System;
	using System.ComponentModel;
	using System.Windows.Forms;
	using RENNOTIX.ToolsBase;

	public partial class TimeLineBaseControl : UserControl
	{
		#region Constants
		/// <summary>
		/// Indiciates the minimum pixel distance between two line scales
		/// </summary>
		protected const int MIN_SCALE_DISTANCE = 5;

		/// <summary>
		/// Indicates the minimum left and right distance between a label text and a text of it's neighbour
		/// </summary>
		protected const int GAP_TEXT_MARGIN_PIXELS = 5;

		/// <summary>
		/// Indicates the minimum pixel width for the range text to be shown
		/// </summary>
		protected const int MIN_RANGE_TEXT_PIXELWIDTH = 20;
		#endregion

		#region Attributes
		/// <summary>
		/// <see cref="ZoomFactor"/>
		/// </summary>
		private double _zoomFactor = 1.0;

		/// <summary>
		/// <see cref="TimelineOffset"/>
		/// </summary>
		private double _timelineOffset = 0;
		#endregion
		
		#region Properties
		/// <summary>
		/// The zoom factor applied to the timeline
		/// </summary>
		[DefaultValue(typeof(double), "1")]
		[Description("The zoom factor applied to the timeline")]
		[Category("Appearance")]
		public double ZoomFactor
		{
			get { return _zoomFactor; }
			set
			{
				// Factors below 0.01, or the same factor, are ignored with no redraw, so Zoom may
				// leave the scale unchanged.
				if (_zoomFactor != value && value >= 0.01)
				{
					_zoomFactor = value;
					Invalidate();
				}
			}
		}

		/// <summary>
		/// The offset applied to the Timeline.
		/// </summary>
		[DefaultValue(typeof(double), "0")]
		[Description("The offset applied to the Timeline.")]
		[Category("Appearance")]
		public double TimelineOffset
		{
			get { return _timelineOffset; }
			set
			{ 
				_timelineOffset = value; 
				Invalidate();
			}
		}

		public double FramesPerSecond
		{
			get { return 25.0; }
		}

		public double PixelsPerSecond
		{
			get { return 75.0 * ZoomFactor; }
		}

		public double PixelsPerFrame
		{
			// At zoom 1 this is 75 / 25 = 3 pixels per frame.
			get { return PixelsPerSecond / FramesPerSecond; }
		}
		#endregion

		public TimeLineBaseControl()
		{
			SetStyle(ControlStyles.AllPaintingInWmPaint | ControlStyles.OptimizedDoubleBuffer, true);
			InitializeComponent();
		}

		#region Public Methods
		/// <summary>
		/// Converts a time in seconds on the timeline into a 
		/// pixel value which represents the point on the horizontal line of the
		/// control.
		/// </summary>
		/// <param name="timeInSeconds">the time value in seconds</param>
		/// <returns>horizontal pixel position</returns>
		public int SecondsToControlPixels(double timeInSeconds)
		{
			return SecondsToPixels(timeInSeconds - this.TimelineOffset);
		}

		/// <summary>
		/// Converts a pixel value which represents the point on the horizontal
		/// line of the control into a time value in seconds on the timeline.
		/// </summary>
		/// <param name="timeInPixels">horizontal pixel position</param>
		/// <returns>the time value in seconds</returns>
		public double PixelsToControlSeconds(int timeInPixels)
		{
			return PixelsToSeconds(timeInPixels) + this.TimelineOffset;
		}

		public int SecondsToPixels(double timeInSeconds)
		{
			// Floor, not truncation, so slightly negative times land one pixel left: -0.01s gives
			// -1.
			return (int)Math.Floor(timeInSeconds * PixelsPerSecond);
		}

		public double PixelsToSeconds(int timeInPixels)
		{
			return timeInPixels / PixelsPerSecond;
		}

		public void Zoom(int centerX, double zoomFactor)
		{
			double oldSecond = PixelsToControlSeconds(centerX);
			ZoomFactor *= zoomFactor;
			// Shift the offset so the second under centerX stays there after zooming; oldSecond
			// must be read before ZoomFactor changes. At offset 0, pixel 150 is 2s; zooming 2x
			// makes it 1s, so the offset grows by 1.
			TimelineOffset += oldSecond - PixelsToControlSeconds(centerX);
		}

		#endregion

		#region Private Methods
		protected override void OnResize(EventArgs e)
		{
			base.OnResize(e);
			Invalidate();
		}

		private string GetTimeString(double seconds)
		{
			// Only whole seconds are shown and the sign is added apart, so -0.5 prints "-00:00".
			// Minutes never wrap into hours: 3725 prints "62:05".
			int iSeconds = (int)Math.Abs(seconds);
			return String.Format("{0}{1:D2}:{2:D2}", seconds < 0.0 ? "-" : "", iSeconds / 60, iSeconds % 60);
		}

		protected void GetFirstVisibleSecond(out double timeLinePixelXOffset, out int startOfFirstSecond)
		{
			startOfFirstSecond = 0;
			// Moves the start to the first whole second at or left of pixel 0. startOfFirstSecond
			// counts frames, not seconds. Offset 2.4s at 75 px/s gives -30 px and frame 50.
			timeLinePixelXOffset = -TimelineOffset * PixelsPerSecond;
			if (timeLinePixelXOffset + PixelsPerSecond < 0)
			{
				int fullSeconds = (int)Math.Floor(timeLinePixelXOffset / PixelsPerSecond);
				timeLinePixelXOffset -= PixelsPerSecond * fullSeconds;
				startOfFirstSecond -= fullSeconds * (int)FramesPerSecond;
			}
			if (timeLinePixelXOffset > 0)
			{
				int fullSeconds = 1 + (int)Math.Floor(timeLinePixelXOffset / PixelsPerSecond);
				timeLinePixelXOffset -= PixelsPerSecond * fullSeconds;
				startOfFirstSecond -= fullSeconds * (int)FramesPerSecond;
			}
		}
		#endregion
	}
}
