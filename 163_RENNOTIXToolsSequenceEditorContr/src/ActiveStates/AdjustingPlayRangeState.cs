using System;
using System.Drawing;
using System.Windows.Forms;

using static RENNOTIX.Tools.G2Utility.DisposableUtil;
using RENNOTIX.Tools.G2Utility;


namespace RENNOTIX.Tools.SequenceEditorControl.ActiveStates
{
	/// <summary>Represents an <see cref="IActiveState"/> that adjusts the sequence play range.</summary>
	public sealed class AdjustingPlayRangeState : ManagedStrictDisposable, IActiveState
	{
		//***************
		// Private Constants
		//***************
		
		private const int SNAP_RANGE_PIXELS = 5;


		
		//***************
		// Private Fields
		//***************
		
		private readonly SequenceEditorControl editor;

		
		/// <summary>
		/// Which play range edge is being dragged, taken from the hit test at construction;
		/// anything other than PlayRangeStart is treated as the end edge.
		/// </summary>
		private readonly HitTestArea playRangeDrag;

		/// <summary>
		/// Pixel offset from the mouse to the grabbed edge, added back on every move so the edge
		/// keeps its distance from the cursor instead of jumping to it.
		/// </summary>
		private readonly int moveActTimeDX;

		/// <summary>
		/// Seconds added per scroll timer tick; zero whenever no drag scrolling is active.
		/// </summary>
		private double moveActualTimeDT;

		private IDisposable changeScope;

		//***************
		// Public Constructor
		//***************
		
		/// <summary>
		/// Initializes a new instance of the <see cref="AdjustingPlayRangeState"/> class.
		/// </summary>
		/// <param name="editor">The editor control.</param>
		/// <param name="pos">The current mouse position in client coordinates.</param>
		public AdjustingPlayRangeState(SequenceEditorControl editor, Point pos)
		{
			this.editor = editor;

			// Stopping the player is not strictly necessary but makes the visual 
			// designer experience a bit better as the sequence is not playing
			// and does not jump around (since the Time is beeing modified).
			if (editor.SequencePlayer != null)
				editor.SequencePlayer.Stop();

			this.playRangeDrag = editor.HitTestInfo.Area;
			var secX = this.playRangeDrag == HitTestArea.PlayRangeStart ? editor.Sequence.PlayStart
															 : editor.Sequence.PlayStart + editor.Sequence.PlayLength;
			var tickX = editor.Time.SecondsToClientPixelXFloor(secX);
			moveActTimeDX = tickX - pos.X;

            editor.TrackItems.BuildSnapPositions(false);

			// Every play range change made during this drag lands in one undoable change, closed
			// when the state is disposed.
			this.changeScope = editor.Sequence.BeginChange(CommandName);;
		}

		//***************
		// IActiveState Implementation
		//***************
		
		/// <summary>
		/// Called when the mouse moves.
		/// </summary>
		/// <param name="e">The <see cref="MouseEventArgs" /> instance containing the event data.</param>
		public void OnMouseMove(MouseEventArgs e)
		{

			var trackRect = editor.TrackLayout.TimeLineHitRect;
			if (e.X < trackRect.Left)
			{
				// Outside the timeline the speed grows by one for every 20 pixels past the edge,
				// starting at 10; e.g. 45 pixels left of it gives -(10 + 2) = -12.
				StartScrollTimeline(-(10 + (trackRect.Left - e.X) / 20));
				return;
			}
			else if (e.X >= trackRect.Right)
			{
				StartScrollTimeline(10 + (e.X - trackRect.Right) / 20);
				return;
			}
			// Back inside the timeline, so the edge follows the mouse directly and any auto
			// scrolling must stop.
			StopMovePlayRangeTimer();
			AdjustPlayRangeTime(editor.Time.ClientPixelXToSeconds(e.X + moveActTimeDX));
		}
		
		/// <summary>
        /// Called when the mouse button is released.
        /// </summary>
        public void OnMouseUp()
		{
            editor.TrackItems.HideSnapLine();
            editor.Invalidate();
		}

		/// <summary>
		/// Gets the name of the command.
		/// </summary>
		public string CommandName
		{
		    get { return "Adjust Play range"; }
		}

		//***************
		// Protected Methods
		//***************

		/// <summary>
		/// Disposes all managed resources.
		/// </summary>
		protected override void DisposeManagedResources()
		{
		    StopMovePlayRangeTimer();
			DisposableUtil.DisposeAndNull(ref changeScope);
		}
		
		//***************
		// Private Methods
		//***************
		
		private void AdjustPlayRangeTime(double t)
		{
			var curStart = editor.Sequence.PlayStart;
			var curEnd = editor.Sequence.PlayEnd();
			// One frame in seconds; at 30 FPS this is about 0.0333, the smallest play length that
			// is allowed.
			var frameLength = 1.0 / editor.Time.FPS_DEPRECATED;
			// With Control held, the whole range moves and keeps its length instead of one edge
			// being resized.
			bool move = ((Control.ModifierKeys & Keys.Control) != 0);

			t = editor.Time.QuantizeTimeSeconds(t);
			var snap = editor.TrackItems.GetSnapTime(t);

		    editor.TrackItems.HideSnapLine();
			if (snap != null)
			{
				var snapX = editor.Time.SecondsToClientPixelX(snap.Value);
				var posX = editor.Time.SecondsToClientPixelX(t);

				// The snap target is used only when it lies within SNAP_RANGE_PIXELS on screen, so
				// snapping feels the same at any zoom level.
				if (Math.Abs(snapX - posX) <= SNAP_RANGE_PIXELS)
				{
					t = snap.Value;
					editor.TrackItems.ShowSnapLine((int) snapX);
				}
				editor.Invalidate();
			}

			if (playRangeDrag == HitTestArea.PlayRangeStart)
			{
				// When resizing, the start is kept at least one frame before the quantized end, so
				// the length never becomes zero or negative.
				if (!move)
					t = Math.Min(t, editor.Time.QuantizeTimeSeconds(curEnd) - frameLength);
				t = Math.Max(0, t);
				if (t != curStart)
				{
					editor.Sequence.PlayStart = t;
					if (!move)
						editor.Sequence.PlayLength = curEnd - t;
				}
			}
			else
			{
				if (!move)
					t = Math.Max(t, editor.Time.QuantizeTimeSeconds(curStart) + frameLength);
				if (t != curEnd)
					if (move)
						editor.Sequence.PlayStart = Math.Max(0, t - editor.Sequence.PlayLength);
					else
						editor.Sequence.PlayLength = t - curStart;
			}

			// The player time is pulled back into the new range so it never sits outside what can
			// be played.
			if (editor.SequencePlayer != null)
				editor.SequencePlayer.Time = editor.Sequence.ClamptTimeToPlayTime(editor.SequencePlayer.Time);

			editor.Invalidate(editor.TrackLayout.TimeLineRect);
			editor.Update();
		}

		private void StartScrollTimeline(int delta)
		{
			var trackRect = editor.TrackLayout.TracksRect;
			// The edge is first placed at the visible border of the tracks area, and the timer
			// then carries it on from there.
			var x = delta < 0 ? editor.Time.ClientPixelXToSeconds(trackRect.Left + 4)
                              : editor.Time.ClientPixelXToSeconds(trackRect.Right - 5);

			AdjustPlayRangeTime(x);

			// Turns the pixel speed into seconds per tick; e.g. delta 12 at 2 pixels per frame and
			// 30 FPS gives 12 / 2 / 30 = 0.2 s.
			moveActualTimeDT = delta / editor.Time.PixelsPerFrame_DEPRECATED / editor.Time.FPS_DEPRECATED;
            // The view scrolls against the edge's movement so the dragged edge stays near the
            // border in view.
            editor.DragScrolling.StartDragScrolling( -delta, 0, AdjustPlayRange_Tick);
		}

		private void AdjustPlayRange_Tick(object sender, EventArgs e)
        {
            // Holding Shift makes the scroll run three times as fast.
            editor.DragScrolling.DragTimerMoveDeltaFactor = ((Control.ModifierKeys & Keys.Shift) == 0) ? 1.0 : 3.0;

			var x = this.playRangeDrag == HitTestArea.PlayRangeStart ? editor.Sequence.PlayStart
															 : editor.Sequence.PlayEnd();
			AdjustPlayRangeTime(x + moveActualTimeDT * editor.DragScrolling.DragTimerMoveDeltaFactor);
			editor.Invalidate();
		}

		private void StopMovePlayRangeTimer()
		{
            editor.DragScrolling.StopDragScrolling(true, true);
			moveActualTimeDT = 0;
		}
	}
}
