/*
 * Shows a small borderless edit box over an area of the editor to let a value be typed in place.
 * The caller builds it with an optional validator and a setter, then calls Start with the area and
 * the initial text. While typing, invalid text turns red. Escape cancels, and Ctrl+Return accepts
 * only valid text. Leaving the box accepts valid text and cancels invalid text. The setter is
 * called only on accept and only when the text changed. Either outcome raises Finished, on which
 * the form hides, disposes itself and returns focus to the editor.
 */
namespace RENNOTIX.Tools.SequenceEditorControl
{
    using System;
    using System.Drawing;
    using System.Windows.Forms;
    using TelmeVex;
    
    /// <summary>
	/// A Floating TextedInCell like this in Excel.
	/// </summary>
    internal class FloatingTextEdit : Form
    {
        private SequenceEditorControl mEditor;
        private FTETextBox mTextBox;
        private Color mFrameColor = Color.Black;

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="editor">The editor that owns the edit box.</param>
        /// <param name="validator">Checks the entered text.</param>
        /// <param name="setfunc">Applies the accepted text.</param>
        public FloatingTextEdit(SequenceEditorControl editor, Predicate<string> validator,
            Action<string> setfunc)
        {
            // Borderless, top-most window kept out of the taskbar and owned by the editor's form,
            // so Bounds given to Start are in screen coordinates.
            ShowInTaskbar = false;
            ControlBox = false;
            Parent = null;
            TopLevel = true;
            TopMost = true;
            FormBorderStyle = FormBorderStyle.None;
            StartPosition = FormStartPosition.Manual;
            WindowState = FormWindowState.Normal;
            Owner = editor.FindForm();
            this.Visible = false;
            this.SetStyle(ControlStyles.AllPaintingInWmPaint, true);
            this.SetStyle(ControlStyles.UserPaint, true);

            mEditor = editor;

            mTextBox = new FTETextBox(validator, setfunc);
            mTextBox.Font = Font;
            mTextBox.BackColor = BackColor;
            mTextBox.ForeColor = ForeColor;
            mTextBox.Visible = true;
            // The text box sits at (1,1) so that the one-pixel frame OnPaint draws around the
            // client area stays visible around it.
            mTextBox.Location = new Point(1, 1);
            Controls.Add(mTextBox);
            mTextBox.SizeChanged += new EventHandler(mTextBox_SizeChanged);
            mTextBox.Finished += new EventHandler(mTextBox_Finished);
        }

        /// <summary>
        /// set or query the frame color.
        /// </summary>
        public Color FrameColor
        {
            get { return mFrameColor; }
            set { mFrameColor = value; }
        }

        /// <summary>
        /// Start the edit process.
        /// </summary>
        /// <param name="rect">The edit area</param>
        /// <param name="value">The value with which to start</param>
        public void Start(Rectangle rect, string value)
        {
            // Bounds are set before Show so the form appears on the edit area; any later size
            // change of the text box resizes the form through mTextBox_SizeChanged.
            Bounds = rect;
            mTextBox.Size = rect.Size;
            Show();
            mTextBox.StartEdit(value, rect.Size);
        }

        #region Overrides

        /// <summary>
        /// The TextBox is finished...
        /// </summary>
        /// <param name="sender">The sender</param>
        /// <param name="e">The arguments</param>
        private void mTextBox_Finished(object sender, EventArgs e)
        {
            // The form disposes itself once editing ends, so each instance serves a single edit;
            // focus then returns to the editor, which is repainted.
            Hide();
            Dispose();
            mEditor.Focus();
            mEditor.Refresh();
        }

        /// <summary>
        /// Size has changed.
        /// </summary>
        /// <param name="sender">Sender</param>
        /// <param name="e">Arguments</param>
        private void mTextBox_SizeChanged(object sender, EventArgs e)
        {
            Size size = mTextBox.Size;
            // For example, a 100×20 text box gives a 102×22 form, leaving one pixel of frame on
            // each side.
            size.Width += 2;
            size.Height += 2;
            Size = size;
        }

        /// <summary>
        /// Paint us...
        /// </summary>
        /// <param name="e">Arguments</param>
        protected override void OnPaint(PaintEventArgs e)
        {
            NxPaint.DrawRect(e.Graphics, ClientRectangle, mFrameColor);
            base.OnPaint(e);
        }

        /// <summary>
        /// Reroute the dispose so we can destroy the text box.
        /// </summary>
        /// <param name="disposing">True if we are called from Dispose</param>
        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                if (mTextBox != null)
                {
                    mTextBox.Dispose();
                }
                mTextBox = null;
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Font has changed.
        /// </summary>
        /// <param name="e">Arguments</param>
        protected override void OnFontChanged(EventArgs e)
        {
            mTextBox.Font = Font;
            base.OnFontChanged(e);
        }
        /// <summary>
        /// Back color has changed.
        /// </summary>
        /// <param name="e">Arguments</param>
        protected override void OnBackColorChanged(EventArgs e)
        {
            mTextBox.BackColor = BackColor;
            base.OnBackColorChanged(e);
        }

        /// <summary>
        /// Fore color has changed.
        /// </summary>
        /// <param name="e">Arguments</param>
        protected override void OnForeColorChanged(EventArgs e)
        {
            mTextBox.ForeColor = ForeColor;
            base.OnForeColorChanged(e);
        }

        #endregion

        #region FTETextBox Class

        private class FTETextBox : AutoResizeTextBox
        {
            /// <summary>
            /// Foreground color captured in StartEdit and restored whenever the text becomes valid
            /// again after being shown red.
            /// </summary>
            private Color mOriginalColor = SystemColors.WindowText;
            private string mStartValue = "";
            private Predicate<string> mValidator;
            private Action<string> mSetFunc;
            /// <summary>
            /// Set by Cancel and Accept so that OnExit, reached from both OnLostFocus and OnLeave,
            /// ends the edit only once.
            /// </summary>
            private bool mCancelled;
            private bool mAccepted;

            public FTETextBox(Predicate<string> validator, Action<string> setfunc)
            {
                mValidator = validator;
                mSetFunc = setfunc;
                BorderStyle = BorderStyle.None;
            }

            public override void StartEdit(string text, Size size)
            {
                mOriginalColor = ForeColor;
                mStartValue = text;
                base.StartEdit(text, size);
            }

            public bool IsValid
            {
                // With no validator, any text counts as valid.
                get { return mValidator == null || mValidator(Text); }
            }

            protected override void OnTextChanged(EventArgs e)
            {
                if (IsValid)
                {
                    ForeColor = mOriginalColor;
                }
                else
                {
                    ForeColor = Color.Red;
                }
                base.OnTextChanged(e);
            }

            protected override bool IsInputKey(Keys keyData)
            {
                Keys key = (keyData & Keys.KeyCode);
                // Escape and Return are claimed as input keys so they reach OnKeyDown instead of
                // being processed as dialog keys.
                return key == Keys.Escape || key == Keys.Return || base.IsInputKey(keyData);
            }

            protected override void OnKeyDown(KeyEventArgs e)
            {
                if (e.KeyCode == Keys.Escape)
                {
                    Cancel();
                    e.Handled = true;
                }
                else if (e.KeyData == (Keys.Return | Keys.Control))
                {
                    if (IsValid)
                    {
                        Accept();
                    }
                    e.Handled = true;
                }
                else
                {
                    base.OnKeyDown(e);
                }
            }

            protected void Cancel()
            {
                mCancelled = true;
                Finish();
            }

            protected void Accept()
            {
                mAccepted = true;

                // Accepting unchanged text only ends the edit without calling the setter.
                if (Text != mStartValue && mSetFunc != null)
                {
                    mSetFunc(Text);
                }

                Finish();
            }

            protected void OnExit()
            {
                if (mCancelled || mAccepted)
                {
                    return;
                }
                // On leaving the box, valid text is kept and invalid text is discarded.
                if (IsValid)
                {
                    if (!mAccepted)
                    {
                        Accept();
                    }
                }
                else
                {
                    if (!mCancelled)
                    {
                        Cancel();
                    }
                }
            }

            protected override void OnLostFocus(EventArgs e)
            {
                OnExit();
                base.OnLostFocus(e);
            }

            protected override void OnLeave(EventArgs e)
            {
                OnExit();
                base.OnLeave(e);
            }

            public event EventHandler Finished;
            private void Finish()
            {
                // Raised with null event arguments; FloatingTextEdit subscribes in its constructor
                // and closes itself in response.
                Finished(this, null);
            }
        }

        #endregion
    }
}
