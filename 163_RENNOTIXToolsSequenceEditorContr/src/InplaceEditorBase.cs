/*
 * A single-line text box laid over the sequence editor to edit one value. Text turns red while the
 * validator rejects it; Enter accepts valid text, Escape cancels, and losing focus accepts or
 * cancels by validity and then disposes the box. Accepting calls the setter only if the text
 * changed, and both paths hide the box and refocus the editor.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

namespace RENNOTIX.Tools.SequenceEditorControl
{
	internal class InplaceEditorBase : TextBox
	{
		public InplaceEditorBase(SequenceEditorControl editor, Rectangle rect, string value, Predicate<string> validator, Action<string> setfunc)
		{
			this.mEditor = editor;
			base.WordWrap = false;
			base.BorderStyle = BorderStyle.FixedSingle;
			base.Font = this.mEditor.Font;
			base.Parent = this.mEditor;
			base.Bounds = rect;
			base.Text = (this.mStartValue = value);
			this.mValidator = validator;
			this.mSetFunc = setfunc;
		}

		public virtual void Start()
		{
			// Captured at start, after callers may have set ForeColor, so valid text gets back the
			// caller's colour.
			this.mOriginalColor = base.ForeColor;
			base.Visible = true;
			base.Focus();
		}

		public bool IsValid
		{
			get
			{
				return this.mValidator == null || this.mValidator(base.Text);
			}
		}

		protected override void OnTextChanged(EventArgs e)
		{
			if (this.IsValid)
			{
				base.ForeColor = this.mOriginalColor;
			}
			else
			{
				base.ForeColor = Color.Red;
			}
			base.OnTextChanged(e);
		}

		protected override bool IsInputKey(Keys keyData)
		{
			Keys key = keyData & Keys.KeyCode;
			// Claiming Escape and Return as input keys lets OnKeyDown receive them.
			return key == Keys.Escape || key == Keys.Return || base.IsInputKey(keyData);
		}

		protected override void OnKeyDown(KeyEventArgs e)
		{
			if (e.KeyCode == Keys.Escape)
			{
				this.Cancel();
				e.Handled = true;
				return;
			}
			if (e.KeyCode == Keys.Return)
			{
				// Invalid text on Return is swallowed and the box stays open.
				if (this.IsValid)
				{
					this.Accept();
				}
				e.Handled = true;
				return;
			}
			base.OnKeyDown(e);
		}

		protected void Cancel()
		{
			this.mCancelled = true;
			base.Hide();
			this.mEditor.Focus();
		}

		protected void Accept()
		{
			this.mAccepted = true;
			if (base.Text != this.mStartValue && this.mSetFunc != null)
			{
				this.mSetFunc(base.Text);
			}
			base.Hide();
			this.mEditor.Focus();
		}

		/// <summary>
		/// On leaving, valid text is accepted unless already accepted or cancelled; invalid text is cancelled
		/// unless already cancelled.
		/// </summary>
		protected void OnExit()
		{
			if (this.IsValid)
			{
				if (!this.mAccepted && !this.mCancelled)
				{
					this.Accept();
				}
			}
			else if (!this.mCancelled)
			{
				this.Cancel();
				return;
			}
		}

		protected override void OnLeave(EventArgs e)
		{
			this.OnExit();
			base.OnLeave(e);
			// Disposal comes after the accept or cancel step and raises Disposed, which
			// InplaceEditing uses to drop its reference.
			base.Dispose();
		}

		private SequenceEditorControl mEditor;

		private Predicate<string> mValidator;

		private Action<string> mSetFunc;

		private Color mOriginalColor = SystemColors.WindowText;

		private bool mCancelled;

		private bool mAccepted;

		private string mStartValue = "";
	}
}
