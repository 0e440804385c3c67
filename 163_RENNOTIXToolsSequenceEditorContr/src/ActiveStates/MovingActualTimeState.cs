/*
 * Lets the user drag the current-time cursor with the mouse. The constructor records the gap
 * between the cursor and the grab point. While the mouse is inside the timeline hit area, each
 * move sets the current time from the mouse, snapped to a frame if the editor asks for that.
 * Outside that area, a drag-scrolling timer starts instead, and each tick steps the time by a
 * fixed amount. The timer is stopped when the mouse comes back inside or when the state is
 * disposed.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

namespace RENNOTIX.Tools.SequenceEditorControl.ActiveStates
{
	internal sealed class MovingActualTimeState : IActiveState, IDisposable
	{
		#region Fields

		SequenceEditorControl editor;

		int moveActTimeDX;
		double moveActualTimeDT;

		#endregion Fields

		#region Constructors

		public MovingActualTimeState(SequenceEditorControl editor, Point pos)
		{
			this.editor = editor;

			int timeCursorPos = (int) Math.Floor(editor.Time.FrameToClientPixelX_DEPRECATED(editor.Time.SecondsToFrame_DEPRECATED(editor.Time.CurrentTime)));
			// Keeps the cursor from jumping to the mouse on the first move. For example, with the
			// cursor at pixel 200 and a click at 195 the offset is 5, so moving the mouse to 300
			// puts the cursor at 305.
			moveActTimeDX = timeCursorPos - pos.X;
		}

		#endregion Constructors

		public void OnMouseMove(MouseEventArgs e)
		{
			Rectangle timeLineRect = editor.TrackLayout.TimeLineHitRect;
			if (e.X < timeLineRect.Left)
			{
				// The step grows by one for each 20 pixels past the edge. A mouse 45 pixels left
				// of the timeline gives -(10 + 2) = -12.
				StartMoveActualTimeTimer(-(10 + ((timeLineRect.Left - e.X) / 20)));
			}
			else if (e.X >= timeLineRect.Right)
			{
				StartMoveActualTimeTimer(10 + ((e.X - timeLineRect.Right) / 20));
			}
			else
			{
				StopMoveActualTimeTimer();
				int clientPixelX = e.X + moveActTimeDX;
				double newTime;
				if (editor.SnapCurrentTimeToUnits)
				{
					// Floors the pixel to a whole frame and converts it back to seconds, so the
					// time lands on a frame boundary.
					newTime = editor.Time.FrameToSeconds_DEPRECATED(editor.Time.ClientPixelXToFrameFloor(clientPixelX));
				}
				else
				{
					newTime = editor.Time.ClientPixelXToSeconds(clientPixelX);
				}

				editor.Time.CurrentTime = newTime;
			}
		}

		public void OnMouseUp()
		{
			// No-op
		}

		public string CommandName
		{
			get { return "Move Current Time"; }
		}

		#region IDisposable Implementation

		void Dispose(bool disposing)
		{
			if (disposing)
			{
				StopMoveActualTimeTimer();
			}
		}

		public void Dispose()
		{
			Dispose(true);
			GC.SuppressFinalize(this);
		}

		/// <summary>
		/// Reports a debug failure when Dispose was skipped. Dispose calls SuppressFinalize, so
		/// this only runs for states that were never disposed.
		/// </summary>
		~MovingActualTimeState()
		{
			RENNOTIX.Tools.Base.G2Debug.Fail("Dispose() was not called on this object");
		}

		#endregion IDisposable Implementation

		/// <summary>
		/// Pins the time just inside the visible track edge on the side being scrolled: 4 pixels in
		/// on the left, 5 pixels in on the right. It then turns the pixel step into a time step for
		/// the ticks.
		/// </summary>
		void StartMoveActualTimeTimer(int delta)
		{
			double currentTime = editor.Time.CurrentTime;
			Rectangle trackRect = editor.TrackLayout.TracksRect;
			if (delta < 0)
			{
				currentTime = editor.Time.ClientPixelXToSeconds(trackRect.Left + 4);
			}
			else
			{
				currentTime = editor.Time.ClientPixelXToSeconds(trackRect.Right - 5);
			}

			editor.Time.CurrentTime = currentTime;
			// Gives the seconds spanned by delta pixels at the current zoom. The result is
			// negative when delta is negative, so ticks move the time backwards.
			moveActualTimeDT = editor.Time.ClientPixelXToSeconds(trackRect.Left + delta) - editor.Time.ClientPixelXToSeconds(trackRect.Left);

			editor.DragScrolling.StartDragScrolling(-delta, 0, MoveActualTime_Tick);
		}

		void StopMoveActualTimeTimer()
		{
			editor.DragScrolling.StopDragScrolling(true, true);
			// Clears the step so a stray tick after stopping adds nothing.
			moveActualTimeDT = 0;
		}

		void MoveActualTime_Tick(object sender, EventArgs e)
		{
			// Holding Shift triples the time step on each tick.
			editor.DragScrolling.DragTimerMoveDeltaFactor = (Control.ModifierKeys & Keys.Shift) == 0 ? 1 : 3;
			editor.CurrentTime += moveActualTimeDT * editor.DragScrolling.DragTimerMoveDeltaFactor;
		}
	}
}
