/*
 * Draws and drives a custom scroll bar. NxScrollbarBase keeps a Minimum/Maximum/Position model,
 * lays out up to four arrow buttons and a thumb along one axis, and maps between values and thumb
 * pixels in both directions. UpdateSlider caches the pixel bounds that CalcSliderPos, hit tests
 * and painting read, so it runs on construction, on resize and whenever the range, buttons or
 * thumb size change. Mouse input drives a small state machine: arrow press or hold, thumb drag, or
 * gutter paging. A WinForms timer repeats presses and pages, and EndMode returns to Normal.
 * NxVScrollbar and NxHScrollbar only fix the orientation and default size.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using System.Windows.Forms.Design;
using System.ComponentModel;
using TelmeVex.Values;

namespace TelmeVex
{
	/// <summary>
	/// Base class for NxCustomScrollbar
	/// </summary>
    [ToolboxItem(false)]
	public class NxScrollbarBase : NxControl
	{
		/// <summary>
		/// Pixel limits. MINSLIDERSIZE is the fallback thumb length and the floor a requested
		/// SliderSize must reach. MAXBTNSIZE caps an arrow button's length. MINBTNSIZE is the
		/// length buttons drop to when they don't fit.
		/// </summary>
		protected static int MINSLIDERSIZE = 16;
		protected static int MAXBTNSIZE = 32;
		protected static int MINBTNSIZE = 4;

		#region Internal types

		/// <summary>
		/// Values line up with mButtonRects: the rect at index i belongs to (SBButton)(i + 1), so
		/// First is index 0 and Last index 3. None (0) means no button.
		/// </summary>
		protected enum SBButton
		{
			None,
			First,
			Prev,
			Next,
			Last,
		}

		/// <summary>
		/// ButtonPressing is the first press of an arrow and ButtonHolding its timer repeats.
		/// Tracking is a thumb drag and Paging a held press on the gutter.
		/// </summary>
		protected enum State
		{
			Normal,
			ButtonPressing,
			ButtonHolding,
			Tracking,
			Paging
		}

		#endregion

		#region Constants

		/// <summary>
		/// Milliseconds: the first repeat waits PAGING_START_TIME, later ones PAGING_DELAY_TIME.
		/// OUTOFCONTROL_DISTANCE is how far in pixels the pointer may stray across the bar during a
		/// drag or paging; it also divides the range for the wheel jump.
		/// </summary>
		protected const int PAGING_START_TIME = 500;
		protected const int PAGING_DELAY_TIME = 40;
		protected const int OUTOFCONTROL_DISTANCE = 32;
		protected const int WHEEL_SENSITIVITY = 80;

		#endregion

		#region Member variables

		protected int mMaximum = 100;
		protected int mMinimum = 0;
		protected int mPageSize = 10;
		protected int mStepSize = 1;
		/// <summary>
		/// Maximum - Minimum, or 0 when Minimum &gt;= Maximum; only UpdateSlider recomputes it.
		/// Zero disables the Position setter, the arrows and the Scroll methods, and the PageSize
		/// and StepSize clamps read it.
		/// </summary>
		protected int mRange = 100;

		/// <summary>
		/// mSliderPos is the thumb's leading pixel, kept between mSliderMinPos (end of the leading
		/// buttons) and mSliderMaxPos (track end minus thumb length). mSliderDrawSize is the
		/// computed thumb length; mSliderSize is the requested one. mStartTrackPos is mSliderPos
		/// when a drag began.
		/// </summary>
		protected int mPosition;
		protected int mSliderPos;
		protected int mSliderMinPos;
		protected int mSliderMaxPos;
		protected int mSliderDrawSize = 100;
		protected int mSliderSize = 0;
		protected int mStartTrackPos;

		protected NxScrollbarButton mButtons = NxScrollbarButton.PrevNext;
		protected NxScrollbarFocusBehavior mFocusBehavior 
			= NxScrollbarFocusBehavior.FocusParent;

		/// <summary>
		/// Indexed as in SBButton; an empty rect is a hidden button. mTimer is created when a press
		/// or paging starts repeating and disposed by EndMode.
		/// </summary>
		protected Rectangle[] mButtonRects = new Rectangle[4];
		protected System.Windows.Forms.Timer mTimer;
		protected NxDragWatcher mTracking = new NxDragWatcher(0);
		protected Point mPagingPos;

		protected State mState;
		protected bool mVertical;
		protected int mButtonSize = 14;

		/// <summary>
		/// Set by TestHit. While mPressingButton is set, TestHit reports nothing for any other
		/// spot.
		/// </summary>
		protected SBButton mOverButton;
		protected SBButton mPressingButton;
		protected bool mOverSlider;

		#endregion

		#region Construction / Destruction

		/// <summary>
		/// Init control
		/// </summary>
		/// <param name="vertical">Whether the scroll bar is a Veriticle scroll bar</param>
		protected NxScrollbarBase(bool vertical)
		{
			// Selectable lets FocusBehavior.Focus take focus. Standard click handling is off;
			// presses are handled in OnMouseDown and OnMouseUp.
			SetStyle(ControlStyles.Selectable, true);
			SetStyle(ControlStyles.StandardClick, false);
			SetStyle(ControlStyles.StandardDoubleClick, false);

			mVertical = vertical;
			UpdateSlider();
		}

		#endregion

		#region Properties

        /// <summary>
        /// The minimum value range
        /// </summary>
		[DefaultValue(0), RefreshProperties(RefreshProperties.Repaint)]
		public int Minimum
		{
			get
			{
				return mMinimum;
			}

			// Only pulls Position up to the new minimum. Minimum above Maximum is accepted and
			// becomes an empty range in UpdateSlider. PositionChanged is raised even when Position
			// did not move.
			set
			{
				mMinimum = value;
				if (mPosition < mMinimum)
				{
					mPosition = mMinimum;
				}

				UpdateSlider();
				OnPositionChanged();
			}
		}

        /// <summary>
        /// The maximum value range
        /// </summary>
		[DefaultValue(100), RefreshProperties(RefreshProperties.Repaint)]
		public int Maximum
		{
			get
			{
				return mMaximum;
			}

			set
			{
				mMaximum = value;
				if (mPosition > mMaximum)
				{
					mPosition = mMaximum;
				}

				UpdateSlider();
				OnPositionChanged();
			}
		}

        /// <summary>
        /// The page size for the slider to increment position when user clicks on the scrollbar's gutter
        /// </summary>
		[DefaultValue(10)]
		public int PageSize
		{
			get
			{
				return mPageSize;
			}

			// Clamped to 1..mRange/2 of the current range, so set Minimum and Maximum first.
			// Example: range 100 and value 80 give 50; range 1 gives 1. StepSize is then cut to at
			// most the page.
			set
			{
				mPageSize = Math.Max(1, Math.Min(mRange / 2, value));
				mStepSize = Math.Min(mPageSize, mStepSize);
			}
		}

        /// <summary>
        /// The value increment to the scrollbar after the user clicks on a scroll arrow
        /// </summary>
		[DefaultValue(1)]
		public int StepSize
		{
			get
			{
				return mStepSize;
			}

			// Clamped to 1..mRange/10, e.g. range 100 and value 20 give 10. PageSize is then
			// raised if needed so a step never exceeds a page.
			set
			{
				mStepSize = Math.Max(1, Math.Min(mRange / 10, value));
				mPageSize = Math.Max(mPageSize, mStepSize);
			}
		}

		[DefaultValue(0)]
		public int SliderSize
		{
			get
			{
				return mSliderSize;
			}
			// Negative requests become 0, and only a real change re-lays out. UpdateSlider honours
			// the value just within its size limits.
			set
			{
				value = Math.Max(0, value);
				if (value != mSliderSize)
				{
					mSliderSize = value;
					UpdateSlider();
				}
			}
		}

        /// <summary>
        /// The scroll buttons display mode
        /// </summary>
		[DefaultValue(NxScrollbarButton.PrevNext)]
		public NxScrollbarButton Buttons
		{
			get
			{
				return mButtons;
			}

			set
			{
				mButtons = value;
				UpdateSlider();
			}
		}

        /// <summary>
        /// The action when the scrollbar is clicked by mouse
        /// </summary>
		[DefaultValue(NxScrollbarFocusBehavior.FocusParent)]
		public NxScrollbarFocusBehavior FocusBehavior
		{
			get
			{
				return mFocusBehavior;
			}

			set
			{
				mFocusBehavior = value;
			}
		}

		/// <summary>
		/// Linear map from value to pixel. Example: range 0..100, pixel bounds 14..114, Position 50
		/// gives 14 + 50 * 100 / 100 = 64. An empty range or a track with no travel pins the thumb
		/// at mSliderMinPos.
		/// </summary>
		protected int CalcSliderPos()
		{
			if (mRange > 0 && mSliderMaxPos > mSliderMinPos)
			{
				return mSliderMinPos + (mPosition - mMinimum) * (mSliderMaxPos - mSliderMinPos) / mRange;
			}
			else
			{
				return mSliderMinPos;
			}
		}

        /// <summary>
        /// The current position of the scroll bar's thumb
        /// </summary>
		[DefaultValue(0)]
		public int Position
		{
			get
			{
				return mPosition;
			}

			// Does nothing while the range is empty. Otherwise it clamps the value, and it
			// repaints and raises PositionChanged only on a real change.
			set
			{
				if (mRange > 0)
				{
					value = Math.Min(mMaximum, Math.Max(mMinimum, value));
					if (value != mPosition)
					{
						mPosition = value;
						mSliderPos = CalcSliderPos();
						Invalidate();
						OnPositionChanged();
					}
				}
			}
		}

        /// <summary>
        /// Set scrollbar range and position in one call
        /// </summary>
		public void SetMinMaxPos(int min, int max, int pos)
		{
			// Minimum and Maximum each raise PositionChanged, so a caller can see up to three
			// events. Position goes last so it is clamped against the new range.
			this.Minimum = min;
			this.Maximum = max;
			this.Position = pos;
		}

		#endregion

		#region Position changed event

        /// <summary>
        /// The event fired when Position property value changed
        /// </summary>
		public event EventHandler PositionChanged;

        /// <summary>
        /// Fire PositionChanged event
        /// </summary>
		protected void OnPositionChanged()
		{
            // The local copy keeps a handler removed after the null check from causing a null
            // call.
            EventHandler handler = PositionChanged;
			if (handler != null)
			{
				handler(this, EventArgs.Empty);
			}
		}

		#endregion

		#region Calculate button rects

		/// <summary>
		/// Buttons is tested as a bit set: PrevNext counts two buttons, and First and Last one
		/// each.
		/// </summary>
		protected int ButtonCount
		{
			get
			{
				int n = 0;
				if ((mButtons & NxScrollbarButton.PrevNext) != 0)
				{
					n += 2; 
				}
				if ((mButtons & NxScrollbarButton.First) != 0)
				{
					++n;
				}
				if ((mButtons & NxScrollbarButton.Last) != 0)
				{
					++n;
				}

				return n;
			}
		}

		/// <summary>
		/// Button length starts at the bar thickness capped at MAXBTNSIZE. If the buttons overrun
		/// the bar it is halved, but not below MINBTNSIZE, and if they still overrun it becomes
		/// MINBTNSIZE. Example: a vertical bar 20 wide and 30 tall with Prev/Next gives 40 &gt; 30,
		/// so the length is 10. First and Prev stack from the leading edge and add to
		/// mSliderMinPos; Last sits at the trailing edge with Next just before it.
		/// </summary>
		protected void UpdateButtonRects()
		{
			int cliLength = mVertical ? ClientSize.Height : ClientSize.Width;

			mButtonSize = Math.Min(MAXBTNSIZE, mVertical ? this.WorkArea.Width : this.WorkArea.Height);
			int buttonCount = ButtonCount;
			if (mButtonSize * buttonCount > cliLength)
			{
				mButtonSize = Math.Max(mButtonSize >> 1, MINBTNSIZE);
			}
			if (mButtonSize * buttonCount > cliLength)
			{
				mButtonSize = MINBTNSIZE;
			}

			Rectangle rect = this.WorkArea;

			// Cleared so buttons switched off take no space and get no hits.
			for (int i = 0; i < mButtonRects.Length; ++i)
			{
				mButtonRects[i] = Rectangle.Empty;
			}

			mSliderMinPos = 0;
			if (mVertical)
			{
				rect.Height = mButtonSize;
				if ((mButtons & NxScrollbarButton.First) != 0)
				{
					mButtonRects[0] = rect;
					rect.Y += mButtonSize;
					mSliderMinPos += mButtonSize;
				}
				if ((mButtons & NxScrollbarButton.PrevNext) != 0)
				{
					mButtonRects[1] = rect;
					mSliderMinPos += mButtonSize;
				}
				rect.Y = this.ClientSize.Height - mButtonSize;
				if ((mButtons & NxScrollbarButton.Last) != 0)
				{
					mButtonRects[3] = rect;
					rect.Y -= mButtonSize;
				}
				if ((mButtons & NxScrollbarButton.PrevNext) != 0)
				{
					mButtonRects[2] = rect;
				}
			}
			else
			{
				rect.Width = mButtonSize;
				if ((mButtons & NxScrollbarButton.First) != 0)
				{
					mButtonRects[0] = rect;
					rect.X += mButtonSize;
					mSliderMinPos += mButtonSize;
				}
				if ((mButtons & NxScrollbarButton.PrevNext) != 0)
				{
					mButtonRects[1] = rect;
					mSliderMinPos += mButtonSize;
				}
				rect.X = this.ClientSize.Width - mButtonSize;
				if ((mButtons & NxScrollbarButton.Last) != 0)
				{
					mButtonRects[3] = rect;
					rect.X -= mButtonSize;
				}
				if ((mButtons & NxScrollbarButton.PrevNext) != 0)
				{
					mButtonRects[2] = rect;
				}
			}
		}

		#endregion

		#region Slider

		/// <summary>
		/// The pixel length slider can move (s), not including
		/// sub button area.
		/// </summary>
		protected virtual int SliderPixelRange
		{
			// Example: height 200 with two 14-pixel buttons leaves 172. Needs current
			// mButtonRects, so UpdateButtonRects runs first.
			get
			{
				int l = mVertical ? ClientSize.Height : ClientSize.Width;
				for (int i = 0; i < mButtonRects.Length; ++i)
				{
					if (!mButtonRects[i].IsEmpty)
					{
						l -= mVertical ? mButtonRects[i].Height : mButtonRects[i].Width;
					}
				}
				return l;
			}
		}

		/// <summary>
		/// Order matters: button rects, then track length, then thumb length, then mSliderMaxPos
		/// and mSliderPos. When Minimum &gt;= Maximum the range and thumb size become 0, which
		/// hides the thumb.
		/// </summary>
		protected virtual void UpdateSlider()
		{
			UpdateButtonRects();

			int l = SliderPixelRange;
			int maxslidersize = l * 9 / 10;

			if (mMinimum < mMaximum)
			{
				mRange = mMaximum - mMinimum;
				
				// The bar's thickness; the thumb prefers three times, then twice, this length.
				int minClassicSliderSize = (mVertical ? this.Width : this.Height);
				int minSmallSliderSize = minClassicSliderSize * 3;
				int minExpressSliderSize = minClassicSliderSize * 2;
				
				// More values than pixels: the thumb takes 3× thickness, else 2×, else
				// MINSLIDERSIZE on a short track. A requested SliderSize wins only if it is at
				// least MINSLIDERSIZE, larger than that choice and under 90% of the track.
				if (mRange >= l)
				{
					mSliderDrawSize = minClassicSliderSize * 3;
					if (mSliderDrawSize >= l)
					{
						mSliderDrawSize = minClassicSliderSize * 2;
						if (mSliderDrawSize >= l)
						{
							mSliderDrawSize = MINSLIDERSIZE;
						}
					}

					if (mSliderSize >= MINSLIDERSIZE && mSliderDrawSize < mSliderSize && mSliderSize < maxslidersize)
					{
						mSliderDrawSize = mSliderSize;
					}
				}
				else
				{
					// Fewer values than pixels: each value gets one pixel and the rest forms the
					// thumb, capped at 90% of the track. Example: track 172, thickness 14, range
					// 100 gives 72, above 3 * 14 = 42, so 72 stays.
					mSliderDrawSize = Math.Min(Math.Max(MINSLIDERSIZE, l - mRange), maxslidersize);
					if (mSliderDrawSize < minSmallSliderSize && minSmallSliderSize <= maxslidersize)
					{
						mSliderDrawSize = minSmallSliderSize;
					}
					else if (mSliderDrawSize < minExpressSliderSize && minExpressSliderSize < maxslidersize)
					{
						mSliderDrawSize = minExpressSliderSize;
					}

					if (mSliderSize > MINSLIDERSIZE)
					{
						if (mSliderDrawSize > mSliderSize)
						{
							mSliderDrawSize = mSliderSize;
						}
						else if (mSliderDrawSize < mSliderSize && mSliderSize < maxslidersize)
						{
							mSliderDrawSize = mSliderSize;
						}
					}
				}
								
				// Continuing: 14 + 172 - 72 = 114, so the thumb travels one pixel per value.
				mSliderMaxPos = mSliderMinPos + l - mSliderDrawSize;
				mSliderPos = CalcSliderPos();
			}
			else
			{
				mRange = 0;
				mSliderDrawSize = 0;
				mSliderMaxPos = mSliderPos = mSliderMinPos;
			}

			Invalidate();
		}

		protected override void OnResize(EventArgs args)
		{
			UpdateSlider();
			base.OnResize(args);
		}

		protected override void OnMouseDown(MouseEventArgs args)
		{
			// Ignores new presses while a mode is active.
			if (mState != State.Normal)
			{
				return;
			}

			if (!this.Focused)
			{
				// Applies to any mouse button. FocusParent focuses the parent only if it can take
				// focus and holds none yet.
				switch (this.mFocusBehavior)
				{
					case NxScrollbarFocusBehavior.Focus:
						this.Focus();
						break;
					case NxScrollbarFocusBehavior.FocusParent:
						if (Parent != null && !Parent.ContainsFocus && Parent.CanFocus)
						{
							Parent.Focus();
						}
						break;
				}
			}

			if (args.Button == MouseButtons.Left)
			{
				if (mOverButton != SBButton.None)
				{
					PressButton();
				}
				else if (mOverSlider)
				{
					// Only arms drag detection; OnMouseMove enters Tracking once
					// mTracking.TestDrag reports a drag.
					mTracking.Watch(args.X, args.Y);
					mStartTrackPos = mSliderPos;
				}
				else
				{
					// Pages once at once, then the timer repeats. Capture keeps moves and the
					// release arriving from outside the control.
					mPagingPos = new Point(args.X, args.Y);
					mState = State.Paging;
					DoPaging();
					mTimer = new System.Windows.Forms.Timer();
					mTimer.Interval = PAGING_START_TIME;
					mTimer.Tick += new EventHandler(mTimer_Tick);
					mTimer.Enabled = true;
					Capture = true;
					Invalidate();
				}
			}

			base.OnMouseDown(args);
		}

		/// <summary>
		/// Called when the left mouse button is pressed while the cursor is 
		/// over one of the arrow buttons,
		/// or mouse is holding on one of the arrow buttons
		/// </summary>
		protected void PressButton()
		{
			// Runs on the press and on each timer tick. An empty range, or an arrow at its limit
			// (First/Prev at Minimum, Next/Last at Maximum), does nothing.
			if (mRange <= 0)
			{
				return;	// No effect
			}

			if ((mOverButton == SBButton.First || mOverButton == SBButton.Prev) ? mPosition <= mMinimum : mPosition >= mMaximum)
			{
				return;	// Button is disabled
			}

			State oldState = mState;
			int oldPosition = mPosition;

			// A call from Normal is the first press; timer ticks arrive in a non-Normal state and
			// become holds.
			mState = mState == State.Normal ? State.ButtonPressing : State.ButtonHolding;
			if (mState == State.ButtonPressing)
			{
				mPressingButton = mOverButton;

				// Only Prev and Next repeat. First and Last jump once and return to Normal below.
				if (mOverButton != SBButton.First && mOverButton != SBButton.Last)
				{
					mTimer = new System.Windows.Forms.Timer();
					mTimer.Interval = PAGING_START_TIME;
					mTimer.Tick += new EventHandler(mTimer_Tick);
					mTimer.Enabled = true;
					Capture = true;
				}
			}
			else if (mOverButton != mPressingButton)
			{
				// The repeat pauses while the pointer is off the held arrow, because TestHit then
				// reports None.
				return;
			}

			// Example: Position 5, step 10, Prev gives Max(0, -5) = 0.
			switch (mPressingButton)
			{
				case SBButton.First:
					mPosition = mMinimum;
					mPressingButton = SBButton.None;
					mState = State.Normal;
					break;
				case SBButton.Last:
					mPosition = mMaximum;
					mPressingButton = SBButton.None;
					mState = State.Normal;
					break;
				case SBButton.Prev:
					mPosition = Math.Max(mMinimum, mPosition - mStepSize);
					break;
				case SBButton.Next:
					mPosition = Math.Min(mMaximum, mPosition + mStepSize);
					break;
			}

			// A state change alone still repaints, since the arrow's pressed look depends on it.
			if (oldPosition != mPosition || mState != oldState)
			{
				mSliderPos = CalcSliderPos();
				Invalidate();

				if (oldPosition != mPosition)
				{
					OnPositionChanged();
				}
			}
		}

		/// <summary>
		/// the rectangle (client coordinate) of the slider, or Empty if the slider is disabled.
		/// </summary>
		protected Rectangle SliderRect
		{
			// Spans the full thickness. A zero-size thumb or one with no travel yields Empty,
			// which never contains a point.
			get
			{
				if (mSliderDrawSize > 0 && mSliderMaxPos > mSliderMinPos)
				{
					Rectangle rect = this.ClientRectangle;
					if (mVertical)
					{
						rect.Y = mSliderPos;
						rect.Height = mSliderDrawSize;
					}
					else
					{
						rect.X = mSliderPos;
						rect.Width = mSliderDrawSize;
					}
					return rect;
				}
				else
				{
					return Rectangle.Empty;
				}
			}
		}		

		/// <summary>
		/// Test whether the cursor is resting on the slider or any sub scroll button
		/// </summary>
		protected void TestHit(Point p)
		{
			// The thumb wins over the buttons, and index i maps to SBButton i + 1. Repaints only
			// when the hover target changes.
			bool oldOverSlider = mOverSlider;
			SBButton oldOverButton = mOverButton;

			mOverButton = SBButton.None;
			mOverSlider = false;

			if (this.SliderRect.Contains(p))
			{
				mOverSlider = true;
			}
			else
			{
				for (int i = 0; i < mButtonRects.Length; ++i)
				{
					if (!mButtonRects[i].IsEmpty && mButtonRects[i].Contains(p))
					{
						mOverButton = (SBButton)(i + 1);
						break;
					}
				}
			}

			if (mPressingButton != SBButton.None && mOverButton != mPressingButton)
			{
				mOverSlider = false;
				mOverButton = SBButton.None;
			}

			if (oldOverSlider != mOverSlider || oldOverButton != mOverButton)
			{
				this.Invalidate();
			}
		}

		/// <summary>
		/// Paging only records the pointer here; the timer does the paging.
		/// </summary>
		protected override void OnMouseMove(MouseEventArgs args)
		{
			switch (mState)
			{
				case State.Normal:
					TestHit(args.Location);
					if (mTracking.Watching && mTracking.TestDrag(args.X, args.Y))
					{
						mState = State.Tracking;
						Capture = true;
						Invalidate();
					}
					break;
				case State.Tracking:
					DoTracking(args.X, args.Y);
					break;
				case State.Paging:
					mPagingPos = new Point(args.X, args.Y);
					break;
				case State.ButtonPressing:
				case State.ButtonHolding:
					TestHit(args.Location);
					break;
			}
			base.OnMouseMove(args);
		}

		protected override void OnMouseLeave(EventArgs args)
		{
			mOverButton = SBButton.None;
			mOverSlider = false;
			Invalidate();
			base.OnMouseLeave(args);
		}

		/// <summary>
		/// The thumb moves by the pointer's travel along the bar since mTracking.DragPos, clamped.
		/// Example: start 64, pointer from y 70 to 90 gives 84. Straying more than
		/// OUTOFCONTROL_DISTANCE across the bar snaps it back to its start, and returning resumes
		/// the drag.
		/// </summary>
		protected void DoTracking(int x, int y)
		{
			int oldPos = mSliderPos;
			int coordAcross = mVertical ? x : y;
			int cliLength = mVertical ? this.Width : this.Height;
			int coordAlong = mVertical ? y : x;
			int oldCoordAlong = mVertical ? mTracking.DragPos.Y : mTracking.DragPos.X;
			if (coordAcross < -OUTOFCONTROL_DISTANCE || coordAcross >= cliLength + OUTOFCONTROL_DISTANCE)
			{
				mSliderPos = mStartTrackPos;
			}
			else
			{
				mSliderPos = Math.Max(mSliderMinPos, Math.Min(mStartTrackPos + coordAlong - oldCoordAlong, mSliderMaxPos));
			}
			if (oldPos != mSliderPos)
			{
				UpdatePositionForSliderPos();
			}
		}

		protected void UpdatePositionForSliderPos()
		{
			// Inverse of CalcSliderPos: 0 + (84 - 14) * 100 / 100 = 70. With more values than
			// pixels, integer division skips values while dragging.
			int pos = mSliderMaxPos <= mSliderMinPos || mRange <= 0 ? mMinimum
				: (mMinimum + (mSliderPos - mSliderMinPos) * mRange / (mSliderMaxPos - mSliderMinPos));
			bool changed = pos != mPosition;
			// mSliderPos stays where it was dragged, so rounding doesn't move the thumb. Refresh
			// paints at once.
			mPosition = pos;
			this.Refresh();
			if (changed)
			{
				OnPositionChanged();
			}
		}

		protected override void OnMouseUp(MouseEventArgs args)
		{
			if (args.Button == MouseButtons.Left)
			{
				EndMode();
			}
			base.OnMouseUp(args);
		}

		/// <summary>
		/// End any track or paging mode
		/// </summary>
		protected void EndMode()
		{
			// State is reset before Capture is released, so OnMouseCaptureChanged then finds
			// Normal and doesn't call EndMode again.
			if (mTimer != null)
			{
				mTimer.Enabled = false;
				mTimer.Dispose();
				mTimer = null;
			}
			mTracking.Stop();
			mState = State.Normal;
			mPressingButton = SBButton.None;
			Invalidate();
			Cursor = Cursors.Arrow;
			Capture = false;
		}

		protected override void OnMouseCaptureChanged(EventArgs args)
		{
			// Losing capture mid-mode, e.g. to another window, ends it as a release would.
			if (mState != State.Normal && !Capture)
			{
				EndMode();
			}
			base.OnMouseCaptureChanged(args);
		}

		protected override void OnMouseWheel(MouseEventArgs args)
		{
			// A standard 120 notch gives 120 / 80 = 1 step, and deltas under 80 are dropped. A
			// positive delta moves toward Minimum. Each step moves range / 32 values, at least 1:
			// range 100 moves 3.
			int steps = -args.Delta / WHEEL_SENSITIVITY;
			if (steps != 0)
			{
				this.Position += steps * Math.Max(1, mRange / OUTOFCONTROL_DISTANCE);
			}
			base.OnMouseWheel(args);
		}

		protected override void Dispose(bool disposing)
		{
			if (disposing && mTimer != null)
			{
				mTimer.Dispose();
			}
			base.Dispose(disposing);
		}

		protected void DoPaging()
		{
			// Paging stops while the pointer is far off the bar across and resumes on return.
			int coordAcross = mVertical ? mPagingPos.X : mPagingPos.Y;
			int cliLength = mVertical ? this.Width : this.Height;

			if (coordAcross < -OUTOFCONTROL_DISTANCE || coordAcross >= cliLength + OUTOFCONTROL_DISTANCE)
			{
				return;
			}

			int oldSliderPos = mSliderPos;
			int oldPosition = mPosition;
			int coordAlong = mVertical ? mPagingPos.Y : mPagingPos.X;
			// Before the thumb pages back, past its far edge pages forward, and over it does
			// nothing, so ticks stop once the thumb reaches the pointer. Example: Position 95,
			// page 10, forward gives 100.
			if (coordAlong < mSliderPos)
			{
				mPosition = Math.Max(mMinimum, mPosition - mPageSize);
			}
			else if (coordAlong > mSliderPos + mSliderDrawSize)
			{
				mPosition = Math.Min(mMaximum, mPosition + mPageSize);
			}

			mSliderPos = CalcSliderPos();

			// The event fires whenever the position changes, even when a small page change maps
			// to the same thumb pixel.
			if (oldSliderPos != mSliderPos || oldPosition != mPosition)
			{
				Invalidate();
				if (oldPosition != mPosition)
				{
					OnPositionChanged();
				}
			}
		}

		protected void mTimer_Tick(object sender, EventArgs args)
		{
			// The first tick switches to the short interval, so only the first wait is
			// PAGING_START_TIME.
			if (mState == State.Paging)
			{
				Cursor = mVertical ? Cursors.NoMoveVert : Cursors.NoMoveHoriz;
				DoPaging();
			}
			else
			{
				PressButton();
			}
			mTimer.Interval = PAGING_DELAY_TIME;
		}

		#endregion

		#region Painting

		/// <summary>
		/// The client rectangle's origin is 0,0, matching mSliderMinPos starting at 0.
		/// </summary>
		protected Rectangle WorkArea
		{
			get
			{
				Rectangle rect = this.ClientRectangle;
				return rect;
			}
		}

		protected override void OnPaint(PaintEventArgs args)
		{
			Graphics g = args.Graphics;

			// The background looks pressed during a hold, drag or paging, but not on an arrow's
			// first press.
			NxControlPaint.PaintScrollbarBackground(g, ClientRectangle, mVertical, mState != State.Normal && mState != State.ButtonPressing);

			if (!Enabled || mMaximum <= mMinimum)
			{
				return;
			}

			// Buttons are drawn after the thumb, so they paint over any overlap.
			PaintSlider(g);

			for (int i = 0; i < mButtonRects.Length; ++i)
			{
				if (!mButtonRects[i].IsEmpty)
				{
					PaintButton(g, (SBButton)(i + 1), mButtonRects[i]);
				}
			}
		}

		/// <summary>
		/// Get state of a sub button
		/// </summary>
		protected virtual NxButtonState GetButtonState(SBButton btn)
		{
			// Later checks override earlier ones: hover, then held press, then Disabled at the
			// limit, the same test PressButton uses.
			NxButtonState state = NxButtonState.Normal;
			if (mOverButton == btn)
			{
				state = NxButtonState.Focused;
			}
			if (mPressingButton == btn && (mState == State.ButtonPressing || mState == State.ButtonHolding))
			{
				state = NxButtonState.Down | NxButtonState.Focused;
			}
			if ((btn == SBButton.First || btn == SBButton.Prev) ? mPosition <= mMinimum : mPosition >= mMaximum)
			{
				state = NxButtonState.Disabled;
			}

			return state;
		}
				
		protected virtual void PaintButton(Graphics g, SBButton btn, Rectangle r)
		{
			NxButtonState state = GetButtonState(btn);
			NxControlPaint.PaintScrollbarButton(g, r, mVertical, state);
			// A face too small after the 2-pixel inset gets no arrow.
			r.Inflate(-2, -2);
			if (r.Width <= 1 || r.Height <= 1)
			{
				return;
			}

			NxArrowType arrowType = NxArrowType.SingleArrow;
			
			switch (btn)
			{
				case SBButton.First:
				case SBButton.Last:
					arrowType = NxArrowType.DoubleArrow;
					break;
			}

			Direction dir = Direction.Up;
			if (mVertical)
			{
				switch (btn)
				{
					case SBButton.Next:
					case SBButton.Last:
						dir = Direction.Down;
						break;
				}
			}
			else
			{
				switch (btn)
				{
					case SBButton.Prev:
					case SBButton.First:
						dir = Direction.Left;
						break;
					case SBButton.Next:
					case SBButton.Last:
						dir = Direction.Right;
						break;
				}
			}
			
			// Example: a 14-pixel vertical button shrinks to 10 wide, giving (1 + 10 - 4) >> 1 =
			// 3.
			int offset = (1 + (mVertical ? r.Width : r.Height) - 4) >> 1;
			NxPaint.DrawArrow(g, arrowType, dir, r, offset, NxSysSkin.ScrollbarButtonColors.Select(state).Fore);
		}
		
		protected virtual void PaintSlider(Graphics g)
		{
			if (mSliderDrawSize == 0 || mSliderMaxPos <= mSliderMinPos)
			{
				return; // No valid slider to be drawn
			}

			Rectangle rect = this.WorkArea;
			if (mVertical)
			{
				rect.Y += mSliderPos;
				rect.Height = mSliderDrawSize;
			}
			else
			{
				rect.X += mSliderPos;
				rect.Width = mSliderDrawSize;
			}

			NxButtonState state = mOverSlider || mState == State.Tracking || mState == State.Paging ? NxButtonState.Pressed : NxButtonState.Normal;
			NxControlPaint.PaintScrollbarSlider(g, rect, mVertical, state);
		}

		protected override void OnEnabledChanged(EventArgs e)
		{
			// OnPaint skips the thumb and buttons when disabled.
			Invalidate();
			base.OnEnabledChanged(e);
		}

		#endregion

		#region API of NxCustomScrollbar

		/// <summary>
		/// pSteps may be negative. Example: Position 98, step 1, pSteps 5 gives 100.
		/// </summary>
		public void ScrollSteps(int pSteps)
		{
			if (mRange > 0)
			{
				int oldPos = mPosition;
				mPosition = Math.Max(mMinimum, Math.Min(mMaximum, mPosition + pSteps * mStepSize));
				if (mPosition != oldPos)
				{
					mSliderPos = CalcSliderPos();
					Invalidate();
					this.OnPositionChanged();
				}
			}
		}

		/// <summary>
		/// Example: Position 30, page 10, pPages -4 gives Max(0, -10) = 0.
		/// </summary>
		public void ScrollPages(int pPages)
		{
			if (mRange > 0)
			{
				int oldPos = mPosition;
				mPosition = Math.Max(mMinimum, Math.Min(mMaximum, mPosition + pPages * mPageSize));
				if (mPosition != oldPos)
				{
					mSliderPos = CalcSliderPos();
					Invalidate();
					this.OnPositionChanged();
				}
			}
		}

		public void NextPage()
		{
			ScrollPages(1);
		}

		public void PrevPage()
		{
			ScrollPages(-1);
		}

		/// <summary>
		/// Goes through Position, so PositionChanged fires on a move.
		/// </summary>
		public void ScrollToFirst()
		{
			this.Position = mMinimum;
		}

		public void ScrollToLast()
		{
			this.Position = mMaximum;
		}

		/// <summary>
		/// Clamps and moves the thumb but raises no PositionChanged, unlike Position.
		/// </summary>
		public void ScrollTo(int pPos)
		{
			if (mRange > 0)
			{
				int oldPos = mPosition;
				mPosition = Math.Max(mMinimum, Math.Min(mMaximum, pPos));
				if (mPosition != oldPos)
				{
					mSliderPos = CalcSliderPos();
					Invalidate();
				}
			}
		}

		#endregion
	}

    /// <summary>
    /// TelmeVex Vertical scrollbar
    /// </summary>
	[ToolboxItem(true)]
	public class NxVScrollbar : NxScrollbarBase
	{
		public NxVScrollbar()
			: base(true)
		{
		}

		/// <summary>
		/// Thickness comes from NxSysSkin.ScrollbarWidth.
		/// </summary>
		protected override Size DefaultSize
		{
			get
			{
				return new Size(NxSysSkin.ScrollbarWidth, 200);
			}
		}
	}

    /// <summary>
    /// TelmeVex Horizontal scrollbar
    /// </summary>
	[ToolboxItem(true)]
	public class NxHScrollbar : NxScrollbarBase
	{
		public NxHScrollbar()
			: base(false)
		{
		}

		protected override Size DefaultSize
		{
			get
			{
				return new Size(200, NxSysSkin.ScrollbarWidth);
			}
		}
	}
}
