/*
 * A custom-painted WinForms button that can act as a one-shot press button or as a toggling
 * switch, where switches that share a group behave like radio buttons among their sibling
 * controls. Mouse input moves the control through StartPress and EndPress, and DoClick turns an
 * accepted press into a Click event, a switch toggle and an optional dialog result. The State
 * property folds the enabled, down, focused, pushed and hover flags into one NxButtonState value.
 * OnPaint and GetActualImage read that value to choose the colours, the focus outline and the
 * image to draw.
 */
using System;
using System.Windows.Forms;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.ComponentModel;

namespace TelmeVex
{
	/// <summary>
	/// Button control.
	/// </summary>
	public class NxButton : NxControl, IButtonControl, INxImageListSource
	{
		#region Data

		/// <summary>
		/// Records how the current press started: None when the button is idle. While it is Mouse,
		/// pointer movement and mouse capture decide whether the press still counts.
		/// </summary>
		protected enum PressMode { None = 0, Mouse = 1, Key = 2 }

		private NxButtonType mButtonType;
		private TelmeVextyle mStyle;
		private bool mIsDown;

		private NxButtonTextStyle mTextStyle;
		private int mRounding = -1;
		private NxButtonColors mCustomColors = NxButtonColors.Empty;

		private ImageList mImageList;
		private NxImageProp mImage;
		private NxImageProp mDownImage;
		private NxImageProp mDisabledImage;
		private Side mImagePosition;
		private int mImageSpacing = 4;

		/// <summary>
		/// When set, IsDown changes do not raise Click.
		/// </summary>
		private bool mSkipIsDownEvents;
		private bool mIsOver;

		/// <summary>
		/// True while a press is in progress and the pointer is over the control; drives the Pushed
		/// state flag.
		/// </summary>
		private bool mPushed;
		private PressMode mPressMode;
		private Keys mPressingKey;


		#endregion
		#region Constructors
		/// <summary>
		/// Constructor.
		/// </summary>
		public NxButton()
			: base( true )
		{
			SetStyle( ControlStyles.ResizeRedraw, true );
			SetStyle( ControlStyles.Selectable, true );
			// Standard click handling is off because Click is raised from DoClick after EndPress
			// decides whether the press was accepted.
			SetStyle( ControlStyles.StandardClick, false );
			SetStyle( ControlStyles.StandardDoubleClick, false );
			SetStyle( ControlStyles.UserMouse, true );
			mImage = new NxImageProp( this );
			mImage.Changed += new EventHandler( mImage_Changed );
			mDownImage = new NxImageProp( this );
			mDisabledImage = new NxImageProp( this );
			// Writes the base colour directly because the BackColor property below is shadowed and
			// stores into mCustomColors.
			base.BackColor = Color.Transparent;
		}
		#endregion
		#region Handle/State

		protected override void OnHandleCreated( EventArgs e )
		{
			HandleDesignPropertyChanges();
			base.OnHandleCreated( e );
		}

		public static ButtonState NxButtonStateToButtonState( NxButtonState state )
		{
			ButtonState wbstate = ButtonState.Normal;
			// Each NxButtonState flag adds one WinForms flag, e.g. Disabled|Down gives
			// Inactive|Checked, and Normal alone stays ButtonState.Normal.
			if ( ( state & NxButtonState.Disabled ) != NxButtonState.Normal )
				wbstate |= ButtonState.Inactive;
			if ( ( state & NxButtonState.Down ) != NxButtonState.Normal )
				wbstate |= ButtonState.Checked;
			if ( ( state & NxButtonState.Pushed ) != NxButtonState.Normal )
				wbstate |= ButtonState.Pushed;
			return wbstate;
		}

		#endregion
		#region Appearance

		[Category( "Behavior" ), DefaultValue( NxButtonType.Press )]
		public NxButtonType ButtonType
		{
			get
			{
				return mButtonType;
			}
			set
			{
				mButtonType = value;
				// A Press button never stays down, so any down state left from Switch mode is
				// cleared.
				if ( mButtonType == NxButtonType.Press )
					mIsDown = false;
				Invalidate();
			}
		}

		[Category( "Appearance" ), DefaultValue( TelmeVextyle.Default )]
		public TelmeVextyle Style
		{
			get
			{
				return mStyle;
			}
			set
			{
				mStyle = value;
				Invalidate();
			}
		}

		[Category( "Appearance" ), DefaultValue( NxButtonTextStyle.Singleline )]
		public NxButtonTextStyle TextStyle
		{
			get
			{
				return mTextStyle;
			}
			set
			{
				mTextStyle = value;
				Invalidate();
			}
		}

		[Category( "Appearance" )]
		public NxButtonColors CustomColors
		{
			get
			{
				return mCustomColors;
			}
			set
			{
				mCustomColors = value;
				Invalidate();
			}
		}

		public bool ShouldSerializeCustomColors()
		{
			return !mCustomColors.IsEmpty;
		}

		public void ResetCustomColors()
		{
			mCustomColors.Clear();
			Invalidate();
		}

		/// <summary>
		/// Negative values, such as the default -1, make painting use NxSysSkin.ButtonRounding.
		/// </summary>
		[Category( "Appearance" ), DefaultValue( -1 )]
		public int Rounding
		{
			get
			{
				return mRounding;
			}
			set
			{
				mRounding = value;
				Invalidate();
			}
		}

		#endregion
		#region Images

		[RefreshProperties( RefreshProperties.Repaint ), DefaultValue( (string)null ), Category( "Appearance" )]
		public ImageList ImageList
		{
			get
			{
				return mImageList;
			}
			set
			{
				mImageList = value;
				Invalidate();
			}
		}

		[Category( "Appearance" ), DesignerSerializationVisibility( DesignerSerializationVisibility.Content )]
		public NxImageProp Image
		{
			get
			{
				return mImage;
			}
		}

		public bool ShouldSerializeImage()
		{
			return !mImage.IsEmpty;
		}

		public void ResetImage()
		{
			mImage.Clear();
		}

		[Category( "Appearance" ), DesignerSerializationVisibility( DesignerSerializationVisibility.Content )]
		public NxImageProp DownImage
		{
			get
			{
				return mDownImage;
			}
		}

		public bool ShouldSerializeDownImage()
		{
			return !mDownImage.IsEmpty;
		}

		public void ResetDownImage()
		{
			mDownImage.Clear();
		}

		[Category( "Appearance" ), DesignerSerializationVisibility( DesignerSerializationVisibility.Content )]
		public NxImageProp DisabledImage
		{
			get
			{
				return mDisabledImage;
			}
		}

		public bool ShouldSerializeDisabledImage()
		{
			return !mDisabledImage.IsEmpty;
		}

		public void ResetDisabledImage()
		{
			mDisabledImage.Clear();
		}

		[Category( "Appearance" ), DefaultValue( Side.Left )]
		public Side ImagePosition
		{
			get
			{
				return mImagePosition;
			}
			set
			{
				mImagePosition = value;
				Invalidate();
			}
		}

		[Category( "Appearance" ), DefaultValue( 4 )]
		public int ImageSpacing
		{
			get
			{
				return mImageSpacing;
			}
			set
			{
				// Negative spacing is clamped, so -3 is stored as 0; repainting happens only when
				// the stored value changes.
				value = Math.Max( 0, value );
				if ( value != mImageSpacing )
				{
					mImageSpacing = value;
					Invalidate();
				}
			}
		}

		private void mImage_Changed( object sender, EventArgs e )
		{
			Invalidate();
		}

		#endregion
		#region Colors

		[Category( "Appearance" ), DefaultValue( typeof( System.Drawing.Color ), "" ), DesignerSerializationVisibility( DesignerSerializationVisibility.Hidden )]
		public new Color BackColor
		{
			get
			{
				// Reads and writes go through the normal-state colour pair of mCustomColors, and
				// designer serialization is hidden so the colour is saved only as part of
				// CustomColors.
				return mCustomColors.Normal.Back;
			}
			set
			{
				mCustomColors.SetBackColor( value );
				Invalidate();
			}
		}

		public new void ResetBackColor()
		{
			BackColor = Color.Empty;
		}

		[Category( "Appearance" ), DefaultValue( typeof( System.Drawing.Color ), "" ), DesignerSerializationVisibility( DesignerSerializationVisibility.Hidden )]
		public new Color ForeColor
		{
			get
			{
				return mCustomColors.Normal.Fore;
			}
			set
			{
				mCustomColors.SetForeColor( value );
				NxButtonColors sysColors = NxSysSkin.ButtonColors;
				sysColors.Customize( mCustomColors );
				Invalidate();
			}
		}

		public new void ResetForeColor()
		{
			ForeColor = Color.Empty;
		}

		#endregion Colors
		#region Switch

		private string mSwitchGroup = "";
		[Category( "Behavior" ), DefaultValue( "" )]
		public string SwitchGroup
		{
			get
			{
				return mSwitchGroup;
			}
			set
			{
				if ( value != mSwitchGroup )
				{
					mSwitchGroup = value;
					// Moving a down switch into a non-empty group releases any sibling that is
					// already down in that group.
					if ( mSwitchGroup != "" && mButtonType == NxButtonType.Switch && mIsDown )
						UpdateOthersInSwitchGroup();
				}
			}
		}

		[Category( "Behavior" ), DefaultValue( false )]
		public bool IsDown
		{
			get
			{
				return mIsDown;
			}
			set
			{
				if ( mButtonType != NxButtonType.Switch )
					return;
				// A down switch in a group cannot be released through this setter; it goes up only
				// when another button in its group is pressed. Without a group, the switch toggles
				// freely.
				if ( mIsDown && mSwitchGroup != "" )
					return;

				mIsDown = value;
				if ( mSwitchGroup != "" )
					UpdateOthersInSwitchGroup();
				Invalidate();
				// Click is raised on every accepted assignment, including one from DoClick, so a
				// switch toggle produces exactly one Click.
				if ( !mSkipIsDownEvents )
					OnClick( EventArgs.Empty );
			}
		}

		public bool ShouldSerializeIsDown()
		{
			return mButtonType == NxButtonType.Switch && mIsDown;
		}

		private void UpdateOthersInSwitchGroup()
		{
			if ( Parent == null )
				return;
			// Only siblings under the same Parent are searched. Their fields are changed directly,
			// so released buttons raise no Click and do not recurse into this method.
			foreach ( Control other in Parent.Controls )
				if ( other != this && other is NxButton )
				{
					NxButton btn = (NxButton)other;
					if ( btn.mButtonType == NxButtonType.Switch && btn.mSwitchGroup == mSwitchGroup && btn.mIsDown )
					{
						btn.mIsDown = false;
						btn.Invalidate();
					}
				}
		}
		#endregion
		#region States

		[Browsable( false )]
		public NxButtonState State
		{
			get
			{
				NxButtonState state = NxButtonState.Normal;
				if ( DesignEnabled )
				{
					if ( mIsDown )
						state |= NxButtonState.Down;
					if ( Focused )
						state |= NxButtonState.Focused;
					if ( mPushed )
						state |= NxButtonState.Pushed;
					if ( mIsOver )
						state |= NxButtonState.MouseOver;
				}
				else
				{
					// A disabled button keeps only its Down flag; focus, push and hover are
					// ignored so it draws as inactive.
					state |= NxButtonState.Disabled;
					if ( mIsDown )
						state |= NxButtonState.Down;
				}
				return state;
			}
		}

		#endregion
		#region Mouse

		protected override void OnMouseEnter( EventArgs e )
		{
			mIsOver = true;
			Invalidate();
			base.OnMouseEnter( e );
		}

		protected override void OnMouseLeave( EventArgs e )
		{
			mIsOver = false;
			Invalidate();
			base.OnMouseLeave( e );
		}

		protected override void OnGotFocus( EventArgs e )
		{
			Invalidate();
			base.OnGotFocus( e );
		}

		protected override void OnLostFocus( EventArgs e )
		{
			Invalidate();
			base.OnLostFocus( e );
		}

		protected override void OnEnter( EventArgs e )
		{
			Invalidate();
			base.OnEnter( e );
		}

		protected override void OnLeave( EventArgs e )
		{
			Invalidate();
			base.OnLeave( e );
		}

		protected override void OnTextChanged( EventArgs e )
		{
			Invalidate();
			base.OnTextChanged( e );
		}

		protected override void OnMouseDown( MouseEventArgs e )
		{
			if ( e.Button == MouseButtons.Left )
			{
				if ( !Focused )
					Focus();
				// Focus is taken before the press starts so the focus outline is drawn during the
				// press.
				StartPress( PressMode.Mouse );
			}
			base.OnMouseDown( e );
		}

		protected override void OnMouseUp( MouseEventArgs e )
		{
			if ( e.Button == MouseButtons.Left && mPressMode == PressMode.Mouse )
				EndPress( ClientRectangle.Contains( e.Location ) );
			base.OnMouseUp( e );
		}

		protected override void OnMouseMove( MouseEventArgs e )
		{
			bool prev = mIsOver;
			// Hover is tested in screen coordinates against the live pointer position. During a
			// mouse press the pushed look follows the pointer on and off the control.
			mIsOver = RectangleToScreen( ClientRectangle ).Contains( Control.MousePosition );
			if ( prev != mIsOver )
			{
				if ( mPressMode == PressMode.Mouse )
					mPushed = mIsOver;
				Invalidate();
			}
			base.OnMouseMove( e );
		}

		protected override void OnMouseCaptureChanged( EventArgs e )
		{
			// Losing capture in the middle of a press, for example to another window, ends it
			// without a click.
			if ( mPressMode != PressMode.None && !Capture )
				EndPress( false );
			base.OnMouseCaptureChanged( e );
		}

		#endregion
		#region Pressing

		protected void StartPress( PressMode mode )
		{
			StartPress( mode, Keys.None );
		}

		protected void StartPress( PressMode mode, Keys key )
		{
			mPressMode = mode;
			mPressingKey = key;
			mPushed = true;
			// Capture makes mouse-up and mouse-move events reach this control even when the
			// pointer leaves it.
			if ( mPressMode == PressMode.Mouse )
				Capture = true;
			Invalidate();
		}

		protected void EndPress()
		{
			EndPress( true );
		}

		protected void EndPress( bool accept )
		{
			// Mode is reset before capture is released, so the capture-changed handler sees no
			// press and does not call EndPress again.
			mPressMode = PressMode.None;
			mPushed = false;
			mPressingKey = Keys.None;
			if ( Capture )
				Capture = false;
			Invalidate();
			if ( accept )
				DoClick();
		}

		#endregion
		#region Paint

		protected override void OnPaint( PaintEventArgs e )
		{
			NxButtonState state = State;

			// Background
			NxControlPaint.PaintButton( e.Graphics, ClientRectangle, state, mCustomColors, mStyle, mRounding );

			// Colors
			NxButtonColors colors = NxSysSkin.ButtonColors;
			colors.Customize( mCustomColors );
			NxColorPair pair = colors.Select( state );

			// Focus
			Rectangle focusRect = ClientRectangle;
			// While focused, the same reduced rounding is also used for the face below.
			int round = mRounding >= 0 ? mRounding : NxSysSkin.ButtonRounding;

			if ( Focused )
			{
				Rectangle r = focusRect;
				// The outline is inset by one pixel with a two-pixel pen so it stays inside the
				// client area. Without rounding, the rectangle also loses one pixel of width and
				// height: a 75x23 client gives 73x21 at (1,1), then 72x20.
				r.Inflate( -1, -1 );
				round = Math.Max( 0, round - 1 );

				GraphicsPath path;
				if ( round > 0 )
					path = NxPaint.RoundedRectPath( r, round );
				else
				{
					r.Width -= 1;
					r.Height -= 1;
					path = new GraphicsPath();
					path.AddRectangle( r );
				}

				// The outline uses the state's text colour at alpha 128, about half opacity.
				Pen pen = new Pen( Color.FromArgb( 128, pair.Fore ), 2 );
				e.Graphics.SmoothingMode = System.Drawing.Drawing2D.SmoothingMode.AntiAlias;
				e.Graphics.DrawPath( pen, path );
				pen.Dispose();
				path.Dispose();
			}

			// Image
			Size imgsize = Size.Empty;
			Image img = GetActualImage( ref imgsize );

			// Content
			if ( Enabled && IsAccept )
			{
				using ( Font f = new Font( Font, FontStyle.Underline ) )
					NxControlPaint.PaintButtonFace( e.Graphics, focusRect, round, state, mCustomColors, img, imgsize, mImageSpacing, mImagePosition, Text, true, mTextStyle, f );
			}
			else
				NxControlPaint.PaintButtonFace( e.Graphics, focusRect, round, state, mCustomColors, img, imgsize, mImageSpacing, mImagePosition, Text, true, mTextStyle, Font );
		}

		protected Image GetActualImage( ref Size imgsize )
		{
			Image img = null;
			imgsize = Size.Empty;

			// Disabled?
			NxButtonState state = State;
			// Priority order: disabled image when disabled, then down image for a down switch,
			// then the normal image. An empty specialised image falls through to the next choice.
			if ( ( state & NxButtonState.Disabled ) != 0 )
			{
				img = mDisabledImage.ActualImage;
				if ( img != null )
				{
					imgsize = mDisabledImage.ImageSize;
					return img;
				}
			}

			// Down?
			if ( mButtonType == NxButtonType.Switch && mIsDown )
			{
				img = mDownImage.ActualImage;
				if ( img != null )
				{
					imgsize = mDownImage.ImageSize;
					return img;
				}
			}

			// Else normal
			imgsize = mImage.ImageSize;
			return mImage.ActualImage;
		}

		#endregion
		#region IButtonControl Members

		private DialogResult mDialogResult;
		[DefaultValue( DialogResult.None )]
		public DialogResult DialogResult
		{
			get
			{
				return mDialogResult;
			}
			set
			{
				mDialogResult = value;
				Invalidate();
			}
		}

		private bool mIsDefault;
		[Browsable( false )]
		public bool IsDefault
		{
			get
			{
				return mIsDefault;
			}
		}

		[Browsable( false )]
		public bool IsAccept
		{
			get
			{
				Form form = FindForm();
				// True only when this instance is the AcceptButton of the form that contains it.
				return form != null && form.AcceptButton == this;
			}
		}

		[Browsable( false )]
		public bool IsCancel
		{
			get
			{
				Form form = FindForm();
				return form != null && form.CancelButton == this;
			}
		}

		/// <summary>
		/// Called through IButtonControl to set or clear default-button status; only the stored
		/// flag and a repaint result.
		/// </summary>
		public void NotifyDefault( bool value )
		{
			mIsDefault = value;
			Invalidate();
		}

		public void PerformClick()
		{
			if ( Enabled )
				DoClick();
		}

		protected void DoClick()
		{
			// Any press still in progress is ended without acceptance, because EndPress(true)
			// would call DoClick again.
			if ( mPressMode != PressMode.None )
				EndPress( false );

			if ( mButtonType == NxButtonType.Switch )
				IsDown = !IsDown;
			else
			{
				Invalidate();
				OnClick( EventArgs.Empty );
			}

			if ( DialogResult != DialogResult.None )
			{
				Form form = FindForm();
				// The result is copied to the containing form only when a form is found.
				if ( form != null )
					form.DialogResult = DialogResult;
			}
		}

		#endregion
		#region INxImageListSource Members

		/// <summary>
		/// The same list is returned for every index.
		/// </summary>
		public ImageList GetImageList( int index )
		{
			return mImageList;
		}

		#endregion
	}
}
