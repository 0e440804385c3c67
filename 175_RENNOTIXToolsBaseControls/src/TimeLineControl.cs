/*
 * Paints a time ruler with second ticks, finer frame ticks and minute:second labels, under an
 * optional shaded play range and a cursor line. Setting a marker or color property repaints the
 * control. Moving the cursor while FollowCursor is on scrolls TimelineOffset to keep the cursor in
 * view. Conversion between seconds and pixels, the offset and the frame rate come from
 * TimeLineBaseControl.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

using TelmeVex;


namespace RENNOTIX.ToolsBase.Controls
{
	/// <summary>
	/// A half height timeline control.
	/// </summary>
	public class TimeLineControl : TimeLineBaseControl
	{
		#region -------------------------------- Properties --------------------------------

		/// <summary>
		/// These defaults match the DefaultValue attributes, so the designer only serializes values
		/// that differ from them.
		/// </summary>
		private Color _rulerColor = Color.CornflowerBlue;
		private Color _playRangeColor = Color.MediumAquamarine;
		private Color _playRangeEdgeColor = Color.Teal;
		private double _playRangeLeft = 0f;
		private double _playRangeRight = 0f;
		private bool _showCursor = false;
		private Color _cursorColor = Color.Yellow;
		private double _cursorPosition = 0f;
		private bool _followCursor = false;


		[Category("Appearance")]
		[DefaultValue(typeof(Color), "CornflowerBlue")]
		[Description("The color used for painting the timeline.")]
		public Color RulerColor
		{
			get { return _rulerColor; }
			set
			{
				_rulerColor = value;
				Invalidate();
			}
		}

		[Category("Markers")]
		[DefaultValue(typeof(Color), "MediumAquamarine")]
		[Description("The color used for painting the play range.")]
		public Color PlayRangeColor
		{
			get { return _playRangeColor; }
			set
			{
				_playRangeColor = value;
				Invalidate();
			}
		}
		
		[Category("Markers")]
		[DefaultValue(typeof(Color), "Teal")]
		[Description("The color used for painting the play range edges.")]
		public Color PlayRangeEdgeColor
		{
			get { return _playRangeEdgeColor; }
			set
			{
				_playRangeEdgeColor = value;
				Invalidate();
			}
		}

		[Category("Markers")]
		[DefaultValue(typeof(double), "0")]
		[Description("The left edge of the play range in seconds.")]
		public double PlayRangeLeft
		{
			get { return _playRangeLeft; }
			set
			{
				// Marker setters repaint only on a real change, while the color setters always
				// repaint.
				if (_playRangeLeft != value)
				{
					_playRangeLeft = value;
					Invalidate();
				}
			}
		}

		[Category("Markers")]
		[DefaultValue(typeof(double), "0")]
		[Description("The right edge of the play range in seconds.")]
		public double PlayRangeRight
		{
			get { return _playRangeRight; }
			set
			{
				if (_playRangeRight != value)
				{
					_playRangeRight = value;
					Invalidate();
				}
			}
		}

		[Category("Markers")]
		[DefaultValue(typeof(bool), "false")]
		[Description("The cursor position in seconds.")]
		public bool ShowCursor
		{
			get { return _showCursor; }
			set
			{
				if (_showCursor != value)
				{
					_showCursor = value;
					Invalidate();
				}
			}
		}

		[Category("Markers")]
		[DefaultValue(typeof(double), "0")]
		[Description("The cursor position in seconds.")]
		public double CursorPosition
		{
			get { return _cursorPosition; }
			set
			{
				if (_cursorPosition != value)
				{
					_cursorPosition = value;
					if (FollowCursor)
					{
						// only change the offset if the new cursor position isn't already visible
						int visiblePixels = (int)(Width * 0.8f);
						// Example: if 80% of Width converts to 8 seconds and TimelineOffset is 10,
						// a cursor at 20 moves the offset to 12, which puts the cursor at 80% of
						// the width; a cursor at 5 moves the offset to 5, at the left edge.
						double visibleSeconds = PixelsToSeconds(visiblePixels);
						if (_cursorPosition > TimelineOffset + visibleSeconds)
						{ 
							TimelineOffset = _cursorPosition - visibleSeconds;
						}
						else if (_cursorPosition < TimelineOffset)
						{
							TimelineOffset = _cursorPosition;
						}
					}
					Invalidate();
				}
			}
		}

		[Category("Markers")]
		[DefaultValue(typeof(Color), "Yellow")]
		[Description("The color used for painting the cursor.")]
		public Color CursorColor
		{
			get { return _cursorColor; }
			set
			{
				_cursorColor = value;
				Invalidate();
			}
		}

		[Category("Markers")]
		[DefaultValue(typeof(bool), "false")]
		[Description("Follow cursor.")]
		public bool FollowCursor
		{
			get { return _followCursor; }
			set
			{
				if (_followCursor != value)
				{
					_followCursor = value;
					Invalidate();
				}
			}
		}

		#endregion


		#region -------------------------------- Public Instance Methods --------------------------------

		public TimeLineControl()
		{
			// Painting only in WM_PAINT and into a back buffer keeps the ruler from flickering
			// when it is redrawn often.
			SetStyle(ControlStyles.AllPaintingInWmPaint | ControlStyles.OptimizedDoubleBuffer, true);
			InitializeComponent();
		}


		/// <summary>
		/// Disables all markers and resets the display.
		/// </summary>
		public void ClearMarkers()
		{
			PlayRangeLeft = 0;
			// Setting Right below Left fails the PlayRangeLeft < PlayRangeRight test in OnPaint,
			// which hides the range.
			PlayRangeRight = -1;
			// With FollowCursor on and a positive offset, this may also scroll the timeline back
			// to 0.
			CursorPosition = 0;
			ShowCursor = false;
		}

		/// <summary>
		/// Enables all markers and resets the display.
		/// </summary>
		public void EnableMarkers()
		{
			ShowCursor = true;
		}
		
		#endregion

		#region -------------------------------- Protected Members --------------------------------

		protected override void OnPaint(PaintEventArgs pe)
		{
			base.OnPaint(pe);

			Graphics g = pe.Graphics;
			Region oldClip = g.Clip;
			Rectangle TimeLineRect = new Rectangle(0, 0, Width, Height);
			g.SmoothingMode = System.Drawing.Drawing2D.SmoothingMode.None;
			int fontHeight = Font.Height;
			int textBottom = TimeLineRect.Top + fontHeight + 2;
			// Example: a height of 25 and a font height of 13 give textBottom 15 and markerTop 20,
			// so frame ticks fill the lower half of the area below the labels.
			int markerTop = textBottom + (TimeLineRect.Bottom - textBottom) / 2;
			
			if (PlayRangeLeft < PlayRangeRight)
			{
				Rectangle playRect = TimeLineRect;
				playRect.X = SecondsToControlPixels(PlayRangeLeft);
				// The width is kept at least 1 pixel, and the rectangle reaches 2 pixels past the
				// top and bottom edges.
				playRect.Width = Math.Max(1, SecondsToControlPixels(PlayRangeRight) - playRect.X);
				playRect.Y -= 2;
				playRect.Height += 4;
				// Skips drawing when the rectangle lies outside the region being repainted.
				if (g.Clip.IsVisible(playRect))
				{
					NxPaint.FillRect(g, playRect, PlayRangeColor);
					using (Pen edgePen = new Pen(PlayRangeEdgeColor, 2f))
					{
						g.DrawLine(edgePen, playRect.Left, playRect.Top, playRect.Left, playRect.Bottom);
						g.DrawLine(edgePen, playRect.Right, playRect.Top, playRect.Right, playRect.Bottom);
						edgePen.Dispose();
					}
				}
			}

			if (ShowCursor)
			{
				Rectangle cursorRect = TimeLineRect;
				cursorRect.X = SecondsToControlPixels(CursorPosition);
				cursorRect.Width = 1;
				cursorRect.Y -= 2;
				cursorRect.Height += 4;
				if (g.Clip.IsVisible(cursorRect))
				{
					using (Pen cursorPen = new Pen(CursorColor, 2f))
					{
						g.DrawLine(cursorPen, cursorRect.Left, cursorRect.Top, cursorRect.Left, cursorRect.Bottom);
					}
				}
			}

			// Timecode:
			Pen pen = new Pen(RulerColor);
			float frameTextWidth = GraphicsUtil.SafeMeasureString(g, "300000", this.Font).Width;
			// Labels need at least the width of a six-digit sample string plus 5 pixels between
			// them.
			int minMarkWidth = (int)(5 + frameTextWidth);

			pen.Color = RulerColor;
			SolidBrush textBrush = new SolidBrush(ForeColor);

			double pixelsPerFrame = PixelsPerSecond;
			double x;
			int currentSecond;
			GetFirstVisibleSecond(out x, out currentSecond);

			int secondsPerMark = 1;
			// Finds the smallest whole number of seconds whose span, using pixelsPerFrame as set
			// from PixelsPerSecond, reaches minMarkWidth; for example, 20 pixels per second and a
			// 45-pixel minimum give 3.
			while (secondsPerMark * pixelsPerFrame < minMarkWidth)
			{
				secondsPerMark++;
			}

			int framesPerMark = 1;
			// Grows framesPerMark through the divisors of the integer frame rate until ticks are
			// at least 5 pixels apart, stopping at one tick per second; at 25 fps and 2 pixels per
			// frame it passes 2, 3 and 4 and settles on 5.
			while (framesPerMark * PixelsPerFrame < 5)
			{
				while (framesPerMark < (int)FramesPerSecond)
				{
					framesPerMark++;
					if ((int)FramesPerSecond % framesPerMark == 0)
					{
						break;
					}
				}
				if (framesPerMark >= (int)FramesPerSecond)
				{
					framesPerMark = (int)FramesPerSecond;
					break;
				}
			}

			// The loop treats currentSecond as a frame index and jumps to the next multiple of
			// framesPerMark after it; for example, frame 12 with 5 frames per mark goes to 15 and
			// moves x by 3 frames.
			int nextMarkFrame = (currentSecond / framesPerMark) * framesPerMark + framesPerMark;
			x += PixelsPerFrame * (nextMarkFrame - currentSecond);
			currentSecond = nextMarkFrame;
			// Drawing runs 20 pixels past the right edge so that a tick or label straddling the
			// edge is still painted.
			while (x < TimeLineRect.Right + 20)
			{
				// Frames that fall on a whole second get a tall tick from textBottom; other marks
				// get a short tick from markerTop.
				if (currentSecond % FramesPerSecond == 0)
				{
					g.DrawLine(pen, (int)Math.Floor(x), textBottom, (int)Math.Floor(x), TimeLineRect.Bottom);

					if (currentSecond % (FramesPerSecond * secondsPerMark) == 0)
					{
						// Labels appear only every secondsPerMark seconds, centered on their tick.
						string text = GetTimeString(currentSecond / FramesPerSecond);
						double width = GraphicsUtil.SafeMeasureString(g, text, this.Font).Width;
						g.DrawString(text, this.Font, textBrush, (int)Math.Floor(x - (width * 0.5)), TimeLineRect.Top);
					}
				}
				else
				{
					g.DrawLine(pen, (int)Math.Floor(x), markerTop, (int)Math.Floor(x), TimeLineRect.Bottom);
				}

				x += PixelsPerFrame * framesPerMark;
				currentSecond += framesPerMark;
			}

			pen.Dispose();
			textBrush.Dispose();

			g.SmoothingMode = System.Drawing.Drawing2D.SmoothingMode.None;

			g.Clip = oldClip;
		}

		protected override void OnResize(EventArgs e)
		{
			base.OnResize(e);
			// The tick layout depends on Width, so a resize needs a full repaint.
			Invalidate();
		}

		#endregion

		#region -------------------------------- Private Instance Methods --------------------------------

		private string GetTimeString(double seconds)
		{
			// Minutes are not wrapped into hours: -75.4 gives "-01:15" and 3725 gives "62:05".
			int intSeconds = (int)Math.Abs(seconds);

			return string.Format("{0}{1:D2}:{2:D2}"
					, (seconds < 0) ? "-" : ""
					, intSeconds / 60
					, intSeconds % 60);
		}

		#endregion

		#region Designer Generated Code
		private System.ComponentModel.IContainer components = null;

		protected override void Dispose(bool disposing)
		{
			if (disposing && (components != null))
			{
				components.Dispose();
			}
			base.Dispose(disposing);
		}

		private void InitializeComponent()
		{
			this.SuspendLayout();
			//
			// TimeLineControl
			//
			this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.None;
			this.Name = "TimeLineControl";
			this.Size = new System.Drawing.Size(200, 25);
			this.ResumeLayout(false);
		}

		#endregion
	}}
