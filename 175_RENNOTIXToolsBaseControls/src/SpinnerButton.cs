using System;
using System.ComponentModel;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Windows.Forms;
using RENNOTIX.Tools.G2Utility;
using TelmeVex;
using CrashReport.CrashService;
using RENNOTIX.Tools.Base;

namespace RENNOTIX.ToolsBase.Controls
{
	/// <summary>
	/// A Control which has the functionality of a SpinButton but with better visual appearance.
	/// Also supports some structured dragging behaviors when the mouse is pressed.
	/// </summary>
	[DefaultEvent("Changed")]
	public sealed class SpinnerButton : Control
	{
		#region Enums

		// This enum contains the possible states of the button. Note that some states are bitflags.
		// So you can not check if state == State.Held. _If_ you expect exactly none of the flags
		// to be set you can use equality check, otherwise please use bitwise and operator as in:
		// (state & State.Held) != 0
		[FlagsAttribute]
		private enum State
		{
			Idle = 0,
			Up = 1,
			Down = 2,
			Held = 4,
			UpBtnDown = Up,
			UpBtnHeld = Up | Held,
			DownBtnDown = Down,
			DownBtnHeld = Down | Held,
			Grabbing = 8,
			ButtonStates = UpBtnDown | DownBtnDown | Held,
		}

		#endregion

		#region Constants

		private const int HOLD_DELAY_TIME = 500;
		private const int HOLD_WAIT_TIME = 200;
		private const int HOLD_WAIT_TIME2 = 40;
		private const int HOLD_SPEED_UP_STEPS = 10;
		private const int DRAG_THRESHOLD = 5;	// number of pixels before drag is triggered.
		private const int SCREEN_CLIP_HEIGHT = 15;
		
		#endregion

		#region Fields

		// These are the rectangles of the up and down buttons where the arrows are.
		private Rectangle upBtnRect;
		private Rectangle downBtnRect;

		// The point in client coordinates at which the last mouse-down event occurred.
		private Point dragPoint;

		// The point in client coordinates the mouse was last.
		private Point saveDragPoint;
		private Timer holdDownTimer;
		private int holdSteps;
		private ToolTip toolTip;
		private State state;
		private Cursor saveCursor;
		private int grabAccumulator;

		private decimal smallChange = 1;
		[DefaultValue(1)]
		public decimal SmallChange
		{
			get { return this.smallChange; }
			set { this.smallChange = value; }
		}

		private decimal bigChange = 10;
		[DefaultValue(10)]
		public decimal BigChange
		{
			get { return this.bigChange; }
			set { this.bigChange = value; }
		}

		private int pixelsPerChange = 3;
		[DefaultValue(3)]
		public int PixelsPerChange
		{
			get { return this.pixelsPerChange; }
			// Clamped to 1..10, which also keeps the divisor in UpdateGrabbing from ever being
			// zero.
			set { this.pixelsPerChange = Math.Max(1, Math.Min(SpinnerButton.HOLD_SPEED_UP_STEPS, value)); }
		}

		private SpinnerButtonStyle style = SpinnerButtonStyle.Gradient;
		/// <summary>
		/// Gets and sets the border style of the button
		/// </summary>
		[DefaultValue(typeof(SpinnerButton), "Gradient")]
		public SpinnerButtonStyle Style
		{
			get { return this.style; }
			set
			{
				this.style = value;
				this.Invalidate();
			}
		}

		#endregion

		//*********************************************************************
		// constructor
		//*********************************************************************
		public SpinnerButton()
		{
			this.SetStyle(ControlStyles.AllPaintingInWmPaint, true);
			this.SetStyle(ControlStyles.UserPaint, true);
			this.SetStyle(ControlStyles.OptimizedDoubleBuffer, true);

			toolTip = new ToolTip();
			toolTip.SetToolTip(this, "Drag button to spin.\r\nHold Shift key to use big steps.");
			this.state = State.Idle;
		}

		#region Protected Properties

		protected override Size DefaultSize
		{
			get { return new Size(22, 22); }
		}

		#endregion

		//*********************************************************************
		// Changed event
		//*********************************************************************
		public event SpinningHandler Changed;
		public event EventHandler ChangesStarted;
		public event EventHandler ChangesFinished;

		//*********************************************************************
		// Dispose
		//*********************************************************************
		protected override void Dispose(bool disposing)
		{
			if (disposing)
			{
				DisposableUtil.DisposeAndNull(ref toolTip);
				DisposableUtil.DisposeAndNull(ref holdDownTimer);
			}
			base.Dispose(disposing);
		}

		//*********************************************************************
		// OnSizeChanged
		//*********************************************************************
		protected override void OnSizeChanged(EventArgs e)
		{
			// Initialize button rectangles
			Rectangle r = ClientRectangle;

			// Define up button control area
			upBtnRect = r;
			// With an odd height the bottom pixel row belongs to neither button; e.g. height 23
			// gives two 11-pixel halves at Y 0 and 11.
			upBtnRect.Height = (r.Height / 2);

			// Define down button control area
			downBtnRect = r;
			downBtnRect.Y = upBtnRect.Bottom;
			downBtnRect.Height = upBtnRect.Height;

			this.Invalidate();

			base.OnSizeChanged(e);
		}

		//*********************************************************************
		//OnPaint
		//*********************************************************************
		protected override void OnPaint(PaintEventArgs e)
		{
			// get access to the global graphics object
			Graphics g = e.Graphics;

			// start from a clean background
			NxPaint.FillRect(g, ClientRectangle, BackColor);

			// paint upper button
			PaintBtnBack(g, upBtnRect, (state == State.Up || state == State.UpBtnHeld || state == State.Grabbing));
			PaintArrow(g, upBtnRect, true, (state == State.Up || state == State.UpBtnHeld || state == State.Grabbing));

			// paint lower button
			PaintBtnBack(g, downBtnRect, (state == State.Down || state == State.DownBtnHeld || state == State.Grabbing));
			PaintArrow(g, downBtnRect, false, (state == State.Down || state == State.DownBtnHeld || state == State.Grabbing));
		}

		//*********************************************************************
		// OnMouseDown
		//*********************************************************************
		protected override void OnMouseDown(MouseEventArgs e)
		{
			base.OnMouseDown(e);

			if (e.Button == MouseButtons.Left)
			{
				dragPoint = e.Location;

				bool upBtn = upBtnRect.Contains(dragPoint);
				// A press outside the up half, including the odd leftover bottom row, counts as
				// the down button.
				ExitIdleState(upBtn);
			}
			return;
		}

		//*********************************************************************
		// OnMouseUp
		//*********************************************************************
		protected override void OnMouseUp(MouseEventArgs e)
		{
			if (e.Button == MouseButtons.Left)
			{
				if (state != State.Idle)
				{
					EnterIdleState();
				}
			}
			
			base.OnMouseUp(e);
		}

		//*********************************************************************
		// OnMouseCaptureChanged
		//*********************************************************************
		protected override void OnMouseCaptureChanged(EventArgs e)
		{
			try
			{
				// Losing capture without a mouse-up (for example on focus loss) still ends the
				// gesture, so the hold timer stops and ChangesFinished is raised.
				if (!Capture && state != State.Idle)
				{
					EnterIdleState();
				}

				base.OnMouseCaptureChanged(e);
			}
			catch (System.Exception ex)
			{
				CrashHandler.CrashOnException(ex);
			}
		}

		//*********************************************************************
		// OnMouseMove
		//*********************************************************************
		protected override void OnMouseMove(MouseEventArgs e)
		{
			if (state != State.Idle)
			{
				if (state != State.Grabbing)
				{
					// Only vertical movement counts toward the drag threshold; horizontal motion
					// never starts grabbing.
					if (Math.Abs(e.Location.Y - dragPoint.Y) >= DRAG_THRESHOLD)
					{
						EnterGrabbingState(e.Location);
						// Handling the current point right away lets the move that crossed the
						// threshold already produce steps.
						UpdateGrabbing(e.Location);
					}
				}
				else
				{
					UpdateGrabbing(e.Location);
				}
			}
			base.OnMouseMove(e);
		}

		//*********************************************************************
		// Implementation
		//*********************************************************************
		private void EnterIdleState()
		{
			G2Debug.Assert(state != State.Idle, "Invalid control flow.");

			// Button states own a live hold timer and grabbing owns a swapped cursor, so each is
			// restored before state is reset.
			if (IsButtonState(state))
			{
				StopHoldTimer();
			}
			else if (IsGrabbingState(state))
			{
				Cursor = saveCursor;
				// Puts the pointer back where the button was first pressed, because during a drag
				// it may have been wrapped across the screen.
				Cursor.Position = PointToScreen(saveDragPoint);
			}

			State oldState = state;
			state = State.Idle;
			Capture = false;
			Invalidate();

			// A plain click raises one step and no Started/Finished pair; every other exit raises
			// ChangesFinished to close a started sequence.
			if (IsButtonState(oldState) && !IsHeldButtonState(oldState))
			{
				int signum = GetStateDelta(oldState);
				RaiseChanged(smallChange * signum, bigChange * signum);
			}
			else
			{
				RaiseChangesFinished();
			}
		}

		private void EnterGrabbingState(Point p)
		{
			G2Debug.Assert(IsButtonState(state), "Invalid control flow.");

			State oldState = state;
			StopHoldTimer();
			state = State.Grabbing;
			saveCursor = Cursor;
			Cursor = Cursors.SizeNS;
			grabAccumulator = 0;
			saveDragPoint = dragPoint;
			dragPoint = p;
			Invalidate();

			// If the hold timer already fired, ChangesStarted was raised then, so it must not be
			// raised a second time.
			if (!IsHeldButtonState(oldState))
			{
				RaiseChangesStarted();
			}
		}

		//*********************************************************************
		// UpdateGrabbing
		//*********************************************************************
		private void UpdateGrabbing(Point p)
		{
			G2Debug.Assert(state == State.Grabbing, "Invalid control flow.");

			// Calculate steps to increment by
			// Higher pixelsPerChange values means you have to move mouse farther for each step
			grabAccumulator += dragPoint.Y - p.Y;
			dragPoint = p;
			// Integer division truncates toward zero, so the remainder keeps its sign for downward
			// drags.
			int delta = grabAccumulator / pixelsPerChange;
			if (delta != 0)
			{
				grabAccumulator -= delta * pixelsPerChange;
			}

			// Get screen locations
			Rectangle screenLimits = Screen.GetWorkingArea(this);
			p = PointToScreen(p);

			// Limit the mouse position to the bounds of the screen
			Point point = p;
			// Near either edge of the working area the pointer wraps to the opposite edge, so a
			// drag can continue without limit.
			if (point.Y < screenLimits.Top + SCREEN_CLIP_HEIGHT)
			{
				point.Y = screenLimits.Bottom - SCREEN_CLIP_HEIGHT;
			}
			else if (point.Y > screenLimits.Bottom - SCREEN_CLIP_HEIGHT)
			{
				point.Y = screenLimits.Top + SCREEN_CLIP_HEIGHT;
			}
			if (point != p)
			{
				// Move the mouse
				Cursor.Position = point;
				// the above call to set position invokes UpdateGrabbing with that position and then
				// we also get an asynchronous call
				// the reson for this is that a recent version of windows seems to translate all points
				// as soon as they are out of the current monitor to bring in back in. This is intoluarble
				// But worse having moved the mouse to another screen changes PointsToScreen and leaves the
				// drag point periodically outside the current screen
				// WARNING: Changing which functions access dragPoint might have consequences!
				dragPoint = PointToClient(point);
			}

			if (delta != 0)
			{
				// Raise events
				RaiseChanged(smallChange * delta, bigChange * delta);
			}
		}

		private static bool ShiftDown
		{
			get { return (Control.ModifierKeys & Keys.Shift) != Keys.None; }
		}

		//*********************************************************************
		// ExitIdleState
		//*********************************************************************
		private void ExitIdleState(bool upBtn)
		{
			G2Debug.Assert(state == State.Idle, "Invalid control flow.");

			// Moves to a button state before capturing the mouse, because setting Capture can
			// raise OnMouseCaptureChanged, which needs state already out of Idle.
			state = upBtn ? State.UpBtnDown : State.DownBtnDown;
			StartHoldTimer();
			Capture = true;
			holdSteps = 0;
			Invalidate();
		}

		private void RaiseChanged(decimal small, decimal big)
		{
			if (Changed != null)
			{
				// Shift is read when the event is raised, so holding it down partway through a
				// drag switches the step size at once.
				Changed(this, ShiftDown ? big : small);
			}
		}

		private void RaiseChangesStarted()
		{
			if (ChangesStarted != null)
			{
				ChangesStarted(this, EventArgs.Empty);
			}
		}

		private void RaiseChangesFinished()
		{
			if (ChangesFinished != null)
			{
				ChangesFinished(this, EventArgs.Empty);
			}
		}

		#region Timer Callbacks

		private void StartHoldTimer()
		{
			// Only one hold timer may exist; StopHoldTimer always runs before the state leaves a
			// button state.
			G2Debug.Assert(holdDownTimer == null, "G2Debug.Assert(holdDownTimer == null);");

			// Start hold timer
			holdDownTimer = new Timer();
			holdDownTimer.Interval = HOLD_DELAY_TIME;
			holdDownTimer.Tick += new EventHandler(this.holdDownTimer_Tick);
			holdDownTimer.Start();
		}

		private void StopHoldTimer()
		{
			// Expects a running timer; only call this while in a button state.
			holdDownTimer.Stop();
			holdDownTimer.Tick -= new EventHandler(this.holdDownTimer_Tick);
			DisposableUtil.DisposeAndNull(ref holdDownTimer);
		}

		private void holdDownTimer_Tick(Object sender, EventArgs e)
		{
			G2Debug.Assert(IsButtonState(state), "Invalid control flow");

			State oldState = state;

			// Update timer interval so it will fire after correct amount of time
			if (!IsHeldButtonState(state))
			{
				// It's the first time around
				state |= State.Held;
				// The first tick only marks the button as held and shortens the interval; it still
				// raises a step below.
				holdDownTimer.Interval = (HOLD_WAIT_TIME);
			}
			else
			{
				// It's past the first timer Interval
				holdSteps++;
				// After ten repeats the interval drops to 40 ms, giving about 25 steps a second.
				if (holdSteps == HOLD_SPEED_UP_STEPS)
				{
					holdDownTimer.Interval = (HOLD_WAIT_TIME2);
				}
			}

			if (!IsHeldButtonState(oldState))
			{
				RaiseChangesStarted();
			}

			// Raise a change in the held button's direction
			int signum = GetStateDelta(oldState);
			RaiseChanged(smallChange * signum, bigChange * signum);
		}

		#endregion

		//*********************************************************************
		// PaintBtnBack
		//*********************************************************************
		private void PaintBtnBack(Graphics g, Rectangle r, Boolean down)
		{
			g.SmoothingMode = SmoothingMode.None;
			Color lightColor = NxColors.LightenColor(BackColor, 1.2f);
			Color normalColor = NxColors.LightenColor(BackColor, 0.8f);
			Color shadowColor = NxColors.LightenColor(BackColor, 0.6f);

			if (!Enabled)
			{
				NxPaint.DrawRect(g, r, normalColor);
			}
			else
			{
				switch (style)
				{
					case SpinnerButtonStyle.Bevel:
						{
							if (down)
							{
								NxPaint.DrawBevelRect(g, r, normalColor, lightColor);
							}
							else
							{
								NxPaint.DrawBevelRect(g, r, lightColor, normalColor);
							}
							break;
						}
					case SpinnerButtonStyle.Flat:
						{
							if (down)
							{
								NxPaint.FillRect(g, r, normalColor);
							}
							NxPaint.DrawRect(g, r, shadowColor);
							break;
						}
					case SpinnerButtonStyle.Gradient:
						{
							if (down)
							{
								NxPaint.FillRect(g, r, normalColor, lightColor, LinearGradientMode.Vertical);
							}
							else
							{
								NxPaint.FillRect(g, r, lightColor, normalColor, LinearGradientMode.Vertical);
							}
							NxPaint.DrawRect(g, r, shadowColor);
							break;
						}
					default:
						{
							G2Debug.Fail("Invalid SpinnerButtonStyle");
							break;
						}
				}
			}
		}

		//*********************************************************************
		// PaintArrow
		//*********************************************************************
		private void PaintArrow(Graphics g, Rectangle r, bool upArrow, bool btnDown)
		{
			// Leaf is the arrow's leg length in pixels. It is capped at 5 and at half the usable
			// width, and the loop keeps its parity by stepping by 2.
			int maxLeafSize = (this.Width - 4) / 2;

			// Height and width of each leg in arrow
			// If there's not enough room in the button, the leaf width is clipped
			// to the Button's height
			int leaf = (r.Height >= 7) ? r.Height - 4 : r.Height - 2;
			while ((leaf > 5) || (leaf > maxLeafSize))
			{
				leaf -= 2;
			}

			// cannot go any smaller than this
			if (leaf < 2)
			{
				return;
			}

			// Paint arrow
			// Define arrow rectangle
			int span = leaf + leaf - 1;
			Rectangle arrowRect = new Rectangle(
				r.Left + ((r.Width - span) / 2),
				r.Top + ((r.Height - leaf) / 2),
				span - 1,
				leaf - 1);

			// height of at least seven is needed for down effect.
			if (((r.Height >= 7) && (this.Enabled)) && btnDown)
			{
				arrowRect.Offset(1, 1);
			}

			Color penColor = this.Enabled ? ForeColor : NxColors.LightenColor(BackColor, 0.8f);
			using (Pen pen = new Pen(penColor))
			{
				int xEnd = arrowRect.Left + leaf - 1;
				if (upArrow)
				{
					for (int i = 0; i < leaf; i++)
					{
						g.DrawLine(pen, xEnd - i, arrowRect.Top + i, xEnd + i, arrowRect.Top + i);
					}
				}
				else
				{
					for (int i = 0; i < leaf; i++)
					{
						g.DrawLine(pen, xEnd - i, arrowRect.Bottom - i, xEnd + i, arrowRect.Bottom - i);
					}
				}
				g.DrawLine(pen, xEnd, arrowRect.Top, xEnd, arrowRect.Top + leaf - 1);
			}

		}

		private static int GetStateDelta(State state)
		{
			if ((state & State.Up) != 0)
			{
				return 1;
			}
			if ((state & State.Down) != 0)
			{
				return -1;
			}
			G2Debug.Fail("State has no direction.");
			return 0;
		}

		private static bool IsGrabbingState(State state)
		{
			return state == State.Grabbing;
		}

		private static bool IsHeldButtonState(State state)
		{
			return IsButtonState(state) && (state & State.Held) != 0;
		}

		private static bool IsButtonState(State state)
		{
			// Grabbing (8) shares no bit with ButtonStates, so it never counts as a button state.
			return (state & State.ButtonStates) != 0;
		}
	}
}
