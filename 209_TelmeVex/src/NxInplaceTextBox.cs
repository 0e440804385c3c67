/*
 * An editing box laid over an owner control to edit one string in place. The constructor sizes it
 * to the text, keeps it inside the owner's client area and hooks the owner's resizing; Start then
 * shows and focuses it. Escape cancels, Enter accepts when the validator passes, and losing focus
 * accepts or cancels depending on validity. Accepting calls setFunc only if the text changed, and
 * both paths call closeFunc, hide the box and return focus to the owner.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

namespace TelmeVex
{
    [ToolboxItem( false )]
    public sealed class NxInplaceTextBox : TextBox
    {
        /// <summary>
        /// When on, and the box is not Multiline, the width follows the text and the owner's size.
        /// </summary>
        private bool allowAutoGrow = true;

        /// <summary>
        /// Set once the edit ends either way, so the Leave raised by hiding and refocusing the
        /// owner does not finish the edit a second time.
        /// </summary>
        bool cancelled = false;
        bool accepted = false;
        Color originalForeColor = SystemColors.WindowText;
        readonly string startText = "";
        readonly Action closeFunc;
        readonly Action<string> setFunc;
        readonly Predicate<string> validator;
        readonly Control owner;
        
        public NxInplaceTextBox( Control owner, Rectangle r, string text,
            Predicate<string> validator, Action<string> setFunc, Action closeFunc )
        {
            this.owner = owner;

            owner.SizeChanged += new EventHandler( owner_SizeChanged );

            WordWrap = false;
            BorderStyle = BorderStyle.FixedSingle;
            Font = owner.Font;
            Parent = owner;

            // Width is fitted to the text first, so the clamping below works with the real width.
            r.Width = GetTextWidth( text );

            Rectangle rTest = owner.ClientRectangle;
            // Right and bottom overflow are pulled back first, then left and top, so a box wider
            // than the client area keeps its left edge visible. For example, with client right
            // 200, X 150 and width 100, X becomes 100.
            if ( r.Right > rTest.Right )
                r.X -= r.Right - rTest.Right;
            if ( r.Bottom > rTest.Bottom )
                r.Y -= r.Bottom - rTest.Bottom;

            if ( r.Left < rTest.Left )
                r.X += rTest.Left - r.Left;
            if ( r.Top < rTest.Top )
                r.Y += rTest.Top - r.Top;

            Bounds = r;

            // validator is assigned afterwards, so any text change raised by this assignment sees
            // no validator and keeps the normal color.
            startText = text;
            Text = startText;

            this.validator = validator;
            this.setFunc = setFunc;
            this.closeFunc = closeFunc;
        }

        protected override void Dispose( bool disposing )
        {
            // A new delegate on the same method and instance compares equal, so this removes the
            // handler added in the constructor and the owner stops calling into a disposed box.
            if ( disposing )
                owner.SizeChanged -= new EventHandler( owner_SizeChanged );
            base.Dispose( disposing );
        }

        public bool AllowAutoGrow
        {
            get
            {
                return allowAutoGrow;
            }
            set
            {
                allowAutoGrow = value;
            }
        }

        public void Start()
        {
            // Captured here so invalid text can turn red and valid text can return to this color.
            originalForeColor = this.ForeColor;
            Visible = true;
            Focus();
        }

        public bool IsValid
        {
            get
            {
                return validator == null || validator( Text );
            }
        }
        
        protected override void OnTextChanged( EventArgs e )
        {
            if ( allowAutoGrow && !Multiline )
                UpdateWidth();
            ForeColor = IsValid ? originalForeColor : Color.Red;

            base.OnTextChanged( e );
        }

        protected override bool IsInputKey( Keys keyData )
        {
            Keys tKey = keyData & Keys.KeyCode;
            // Escape and Return are claimed as input keys so they reach OnKeyDown instead of being
            // handled by the form.
            return tKey == Keys.Escape || tKey == Keys.Return || base.IsInputKey( keyData );
        }

        protected override void OnKeyDown( KeyEventArgs e )
        {
            if ( e.KeyCode == Keys.Escape )
            {
                Cancel();
                e.Handled = true;
            }
            else if ( e.KeyCode == Keys.Return )
            {
                // Enter with invalid text is swallowed and editing continues.
                if ( IsValid )
                    Accept();
                e.Handled = true;
            }
            else
                base.OnKeyDown( e );
        }

        protected override void OnLeave( EventArgs e )
        {
            OnExit();
            base.OnLeave( e );
        }

        private void Cancel()
        {
            cancelled = true;

            if ( closeFunc != null )
                closeFunc();
            Hide();
            owner.Focus();
        }

        private void Accept()
        {
            accepted = true;
            // Unchanged text skips setFunc.
            if ( Text != startText )
            {
                if ( setFunc != null )
                    setFunc( Text );
            }
            if ( closeFunc != null )
                closeFunc();
            Hide();
            owner.Focus();
        }

        private void OnExit()
        {
            if ( !accepted && !cancelled )
            {
                if ( IsValid )
                    Accept();
                else
                    Cancel();
            }
        }

        private void UpdateWidth()
        {
            // Clamped between 32 pixels and the room left to the owner's right edge minus 3. With
            // a measured width of 120, owner right 300 and Left 200, min(120, 97) gives 97.
            Width = Math.Max( 32, Math.Min( GetTextWidth( Text ), owner.ClientRectangle.Right - Left - 3 ) );
        }

        private int GetTextWidth( string text )
        {
            using ( var g = CreateGraphics() )
            {
                // Adds 20 pixels of padding to the measured string width.
                return (int)g.MeasureString( text, this.Font ).Width + 20;
            }
        }

        private void owner_SizeChanged( object sender, EventArgs e )
        {
            if ( allowAutoGrow && !Multiline )
                UpdateWidth();
        }

    }
}
