using System;
using System.Drawing;

namespace RENNOTIX.Tools.SequenceEditorControl
{
	public sealed class Timeline
	{
		private readonly SequenceEditorControl editor;

		public void ZoomToTimeRange(double startTimeSeconds, double endTimeSeconds)
		{
			var seconds = endTimeSeconds - startTimeSeconds;

			int width;
			// The 20 px margin keeps the end of the range from touching the right edge.
			width = editor.TrackLayout.TimeLineRect.Right - 20 - editor.TrackLayout.TimeLineRect.Left;
			// A zero-length range divides by zero; the resulting infinity is then clamped by the
			// PixelsPerFrame setter.
			editor.Time.PixelsPerSecond = width / seconds;
			editor.Time.FirstVisibleTimeInSeconds = startTimeSeconds;

			editor.Invalidate();
		}

		internal Timeline(SequenceEditorControl editor)
		{
			this.editor = editor;
		}

		internal void OffsetTimeLine(int dx)
		{
			editor.Time.ZeroFramePos_DEPRECATED += dx;
			editor.Invalidate();
		}

		// NOTE: factor > 1 increases pixelsperframe, factor < 1 decreases pixpersec
		internal void ZoomTimeLine(int fixPointClientPixelX, double factor)
		{
			double fixPointTimeSeconds = editor.Time.ClientPixelXToSeconds(fixPointClientPixelX);
			ZoomTimeLine(fixPointClientPixelX, fixPointTimeSeconds, factor);
		}

		internal void ZoomTimeLine(int fixPointClientPixelX, double fixPointTimeSeconds, double factor)
		{
			// The zoom is applied first, then the view is shifted so that the fix-point time sits
			// under the same pixel again.
			editor.Time.PixelsPerSecond = editor.Time.PixelsPerSecond * factor;

			MoveTimeToFixPoint(fixPointClientPixelX, fixPointTimeSeconds);
			editor.Invalidate();
			editor.TrackItemEditors.UpdateTrackItemEditorSizes();
		}

		// Intention of mouse movement -> zoom factor
		public static double DragDeltaToFactor(double delta)
		{
			// Example: a delta of 100 gives 1.1 and -100 gives 1/1.1, so equal drags in both
			// directions cancel.
			double factor = 1.0 + 0.001 * Math.Abs(delta);
			if (delta < 0)
				factor = 1.0 / factor;

			return factor;
		}

		// The clip is too short to fill the window, so just place
		// it at the left edge
		internal void SlideToPlayStart()
		{
			int epx = editor.Time.SecondsToClientPixelXFloor(editor.Sequence.PlayStart);
			OffsetTimeLine(editor.TrackLayout.TracksRect.Left + 10 - epx);
		}

		// The clip is long enough to fill the window, so try
		// foo fill the window while keeping the editor inside the clip range.
		internal void SlideToPlayEnd()
		{
			int epx = editor.Time.SecondsToClientPixelXFloor(editor.Sequence.PlayEnd());
			int spx = editor.Time.SecondsToClientPixelXFloor(editor.Sequence.PlayStart);
			Rectangle r = editor.TrackLayout.TracksRect;
			// If the range is narrower than the track area minus 20 px, aligning the end to the
			// right would push the start off screen.
			if (epx - spx < r.Width - 20) {
				SlideToPlayStart();
				return;
			}
			OffsetTimeLine(r.Right - 10 - epx);
		}

		// The clip is too short to fill the window, so just place
		// it at the left edge
		internal void SlideToItemsStart()
		{
			int epx = editor.Time.SecondsToClientPixelXFloor(editor.TrackItems.ItemsStartTime);
			OffsetTimeLine(editor.TrackLayout.TracksRect.Left + 10 - epx);
		}

		// The clip is long enough to fill the window, so try
		// foo fill the window while keeping the editor inside the clip range.
		internal void SlideToItemsEnd()
		{
			int epx = editor.Time.SecondsToClientPixelXFloor(editor.TrackItems.ItemsEndTime);
			int spx = editor.Time.SecondsToClientPixelXFloor(editor.TrackItems.ItemsStartTime);
			Rectangle r = editor.TrackLayout.TracksRect;
			if (epx - spx < r.Width - 20) {
				SlideToItemsStart();
				return;
			}
			OffsetTimeLine(r.Right - 10 - epx);
		}

		internal void SlideToActual()
		{
			int tpx = editor.Time.SecondsToClientPixelXFloor(editor.CurrentTime);
			Rectangle r = editor.TrackLayout.TracksRect;
			OffsetTimeLine(r.Left + 10 - tpx);
		}

		internal void ConditionalScrollToActual(double blend)
		{
			int cpx = editor.Time.SecondsToClientPixelXFloor(editor.CurrentTime);
			Rectangle r = editor.TrackLayout.TracksRect;
			// With a blend of 0.8 the threshold sits 80% across the track area; the playhead is
			// only scrolled back once it passes that point.
			int t = (int)(r.Left * (1.0 - blend) + r.Right * blend);
			if (cpx > t) {
				OffsetTimeLine(t - cpx);
			}
			if (cpx < r.Left) {
				OffsetTimeLine(r.Left - cpx);
			}
		}

		internal void ClickTimeline(Point mousePos)
		{
			editor.Time.CurrentTime = editor.SnapCurrentTimeToUnits
				? editor.Time.FrameToSeconds_DEPRECATED(editor.Time.ClientPixelXToFrameFloor(mousePos.X))
				: editor.Time.ClientPixelXToSeconds(mousePos.X);
		}

		private void MoveTimeToFixPoint(int fixPointClientPixelX, double timeSeconds)
		{
			double oldTimeSeconds = editor.Time.ClientPixelXToSeconds(fixPointClientPixelX);
			editor.Time.FirstVisibleTimeInSeconds += timeSeconds - oldTimeSeconds;
		}
	}
}
