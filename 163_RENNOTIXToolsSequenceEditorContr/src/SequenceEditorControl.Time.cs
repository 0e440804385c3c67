/*
 * Converts between seconds, frames at an internal frame rate, the chosen editing time unit and
 * horizontal pixel positions in the owning editor. Zoom is stored as pixelsPerFrame and scroll as
 * ZeroFramePos_DEPRECATED, the timeline pixel where time zero sits. PixelsPerSecond and
 * FirstVisibleTimeInSeconds are derived from these two values and fps. Setting EditingTimeUnit
 * sets SnapStep, which sets the frame rate, which rescales pixelsPerFrame so that the
 * pixels-per-second zoom is kept. Pixel conversions need editor.TrackLayout and return 0 while it
 * is null.
 */
using System;

using RENNOTIX.Tools.Base;
using RENNOTIX.Tools.G2Utility;

namespace RENNOTIX.Tools.SequenceEditorControl
{
	public class Time
	{
		private TimeUnit editingTimeUnit;
		private readonly SequenceEditorControl editor;

		internal Time(SequenceEditorControl editor)
		{
			ZeroFramePos_DEPRECATED = 0;
			this.editor = editor;
		}

		private int fps = 100;

		internal int FPS_DEPRECATED
		{
			get { return fps; }
			set
			{
				// Only frame rates from 10 to 100 are expected.
				G2Debug.Assert(value >= 10 && value <= 100);
				int oldFPS = fps;
				if (value != fps)
				{
					// fps already holds the new rate when the next line runs, so the per-frame
					// zoom becomes old × oldFPS / newFPS. For example, 1 px/frame at 100 fps
					// becomes 4 px/frame at 25 fps, which is still 100 px/s.
					fps = value;

					// Correct PixelsPerFrame so that the actually PixPerSec value stays the same.
					// Note: We cannot use PixelsPerSecond property, since that would cause indirect recursion!
					PixelsPerFrame_DEPRECATED = PixelsPerFrame_DEPRECATED / fps * oldFPS;

					editor.Invalidate();
				}
			}
		}

		private double currentTime = 4.6;

		public double SnapStep
		{
			get { return 1.0 / FPS_DEPRECATED; }
			// The reciprocal of the step is truncated to an int frame rate. For example, a step of
			// 0.01 gives 100 fps.
			private set { FPS_DEPRECATED = (int)(1.0 / value); }
		}

		public double CurrentTime
		{
			get { return currentTime; }
			set
			{
				// Setting the same value does nothing. A change repaints first and then reports
				// the old and new time.
				if (value != currentTime)
				{
					double oldtime = currentTime;
					currentTime = value;
					editor.Invalidate();
					editor.RaiseTimeChanged(oldtime, currentTime);
				}
			}
		}

		private double pixelsPerFrame = 1.0;

		internal double PixelsPerFrame_DEPRECATED
		{
			get { return pixelsPerFrame; }
			private set
			{
				pixelsPerFrame = value;
				// Clamps the zoom so that pixels per second stays between 1 and 10,000,000, then
				// stores it back per frame.
				pixelsPerFrame = G2Math.Clamp(pixelsPerFrame * FPS_DEPRECATED, 1, 10000000) / FPS_DEPRECATED;
			}
		}

		public double PixelsPerSecond
		{
			get { return PixelsPerFrame_DEPRECATED * FPS_DEPRECATED; }
			set { PixelsPerFrame_DEPRECATED = value / FPS_DEPRECATED; }
		}

		internal int ZeroFramePos_DEPRECATED { get; set; }

		public double FirstVisibleTimeInSeconds
		{
			// ZeroFramePos is usually negative once scrolled. At -250 px and 100 px/s, the first
			// visible time is 2.5 s. The setter truncates to whole pixels, so sub-pixel scroll is
			// lost.
			get { return -ZeroFramePos_DEPRECATED / PixelsPerSecond; }
			set { ZeroFramePos_DEPRECATED = (int)(-value * PixelsPerSecond); }
		}

		private TimeUnitChangedHandler timeUnitChanged;

		public event TimeUnitChangedHandler TimeUnitChanged
		{
			add {
				TimeUnitChangedHandler old;
				TimeUnitChangedHandler repl;
				// A lock-free compare-and-swap loop retries until no other thread has changed the
				// handler list in between, so concurrent add or remove calls are not lost.
				do {
					old = timeUnitChanged;
					repl = (TimeUnitChangedHandler)Delegate.Combine(old, value);
				} while (System.Threading.Interlocked.CompareExchange(ref timeUnitChanged, repl, old) != old);
			}
			remove {
				TimeUnitChangedHandler old;
				TimeUnitChangedHandler repl;
				do {
					old = timeUnitChanged;
					repl = (TimeUnitChangedHandler)Delegate.Remove(old, value);
				} while (System.Threading.Interlocked.CompareExchange(ref timeUnitChanged, repl, old) != old);
			}
		}

		public delegate void TimeUnitChangedHandler(TimeUnit previousTimeUnit, TimeUnit newTimeUnit);

		// Note: This affects both mouse snapping as well as how the timeline is displayed.
		public TimeUnit EditingTimeUnit
		{
			get { return editingTimeUnit; }
			set
			{
				// Subscribers are notified even when the unit does not change.
				TimeUnit old = editingTimeUnit;
				editingTimeUnit = value;
				SnapStep = GetSnapStep(value);
				if (timeUnitChanged != null)
					timeUnitChanged(old, value);
			}
		}

		internal int SecondsToFrame_DEPRECATED(double seconds)
		{
			// Floors rather than truncates, so -0.005 s at 100 fps is frame -1, not 0.
			return (int)Math.Floor(seconds * FPS_DEPRECATED);
		}

		internal double FrameToSeconds_DEPRECATED(int frame)
		{
			return (double)frame / FPS_DEPRECATED;
		}

		public double QuantizeTimeSeconds(double seconds)
		{
			// Snaps down to the internal frame grid. For example, 1.237 s at 100 fps gives 1.23 s.
			return FrameToSeconds_DEPRECATED(SecondsToFrame_DEPRECATED(seconds));
		}

		public string GetTimeStringFromFrame_DEPRECATED(int frame)
		{
			return GetTimeString(FrameToSeconds_DEPRECATED(frame));
		}

		public string GetTimeString(double seconds)
		{
			switch (EditingTimeUnit) {
				case TimeUnit.Seconds: {
					// Shows minutes and whole seconds with a leading sign, dropping fractions. For
					// example, -75.9 s gives "-01:15".
					int tsecs = (int)Math.Abs(seconds);
					return String.Format("{0}{1:D2}:{2:D2}",
						seconds < 0 ? "-" : "",
						(tsecs / 60), (tsecs % 60));
				}

				case TimeUnit.Frames25FPS:
				case TimeUnit.Frames30FPS: {
					// Frame units show a truncated frame count at a fixed 25 or 30 fps,
					// independent of the internal fps.
					int time = (int)SecondsToEditingTimeUnit(seconds);
					return time.ToString();
				}
			}

			G2Debug.Fail("Unhandled time unit {0}", EditingTimeUnit);
			return "";
		}

		public double SecondsToEditingTimeUnit(double seconds)
		{
			switch (EditingTimeUnit) {
				case TimeUnit.Seconds:
					return seconds;
				case TimeUnit.Frames25FPS:
					return seconds * 25.0;
				case TimeUnit.Frames30FPS:
					return seconds * 30.0;
			}

			G2Debug.Fail("Unhandled time unit {0}", EditingTimeUnit);
			return 0.0;
		}

		public double EditingTimeUnitToSeconds(double editingTimeValue)
		{
			switch (EditingTimeUnit) {
				case TimeUnit.Seconds:
					return editingTimeValue;
				case TimeUnit.Frames25FPS:
					return editingTimeValue / 25.0;
				case TimeUnit.Frames30FPS:
					return editingTimeValue / 30.0;
			}

			G2Debug.Fail("Unhandled time unit {0}", EditingTimeUnit);
			return 0.0;
		}

		internal double FrameToClientPixelX_DEPRECATED(int frame)
		{
			return SecondsToClientPixelX((double)frame / FPS_DEPRECATED);
		}

		public int SecondsToClientPixelXFloor(double seconds)
		{
			return (int)Math.Floor(SecondsToClientPixelX(seconds));
		}

		public double SecondsToClientPixelX(double seconds)
		{
			if (editor == null || editor.TrackLayout == null)
				return 0.0;

			// For example, with the first visible time at 2 s, 100 px/s and a timeline left edge
			// at 150, a time of 3 s maps to 250.
			return SecondsToTimeLinePixelX(seconds) + editor.TrackLayout.TimeLineRect.Left;
		}

		private double SecondsToTimeLinePixelX(double seconds)
		{
			return (seconds - FirstVisibleTimeInSeconds) * PixelsPerSecond;
		}

		public double ClientPixelXToSeconds(int clientPixelX)
		{
			if (editor == null || editor.TrackLayout == null)
				return 0.0;

			int timelinePixelX = clientPixelX - editor.TrackLayout.TimeLineRect.Left;
			return TimeLinePixelXToSeconds(timelinePixelX);
		}

		public double TimeLinePixelXToSeconds(int timeLinePixelX)
		{
			return FirstVisibleTimeInSeconds + timeLinePixelX / PixelsPerSecond;
		}

		public int ClientPixelXToFrameFloor(int clientPixelX)
		{
			if (editor == null || editor.TrackLayout == null)
				return 0;

			double seconds = TimeLinePixelXToSeconds(clientPixelX - editor.TrackLayout.TimeLineRect.Left);
			double frame = seconds * FPS_DEPRECATED;

			return (int)Math.Floor(frame);
		}

		public double ConvertPixelsToSeconds(int pixels)
		{
			// Converts a length rather than a position: no scroll offset is applied, only division
			// by pixels per second.
			return pixels / pixelsPerFrame / fps;
		}

		public int ConvertSecondsToPixels(double timelength)
		{
			return (int)Math.Floor(timelength * fps * pixelsPerFrame);
		}

		private static double GetSnapStep(TimeUnit timeUnit)
		{
			switch (timeUnit) {
				case TimeUnit.Seconds:
					// A step of 0.01 s makes the internal rate 100 fps.
					return 0.01;
				case TimeUnit.Frames25FPS:
					return 1.0 / 25.0;
				case TimeUnit.Frames30FPS:
					return 1.0 / 30.0;
			}

			G2Debug.Fail("Unhandled time unit {0}", timeUnit);
			return 0.0;
		}
	}
}
