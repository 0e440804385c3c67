/*
 * Holds at most one in-place text box and one floating comment editor for the sequence editor,
 * created on demand. Each editor's Disposed event clears its reference here, so the properties
 * return null once editing ends. Before a new comment editor is created, the previous one is
 * hidden and disposed; it takes fixed static colours and the editor's font.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

namespace RENNOTIX.Tools.SequenceEditorControl
{
	internal class InplaceEditing
	{
		public InplaceEditing(SequenceEditorControl editor)
		{
			this.editor = editor;
		}

		/// <summary>
		/// The box becomes a child of the editor, so rect is in the editor's client coordinates;
		/// the validator and setter go straight to the box.
		/// </summary>
		public void StartInplaceEdit(Rectangle rect, string value, Predicate<string> validator, Action<string> setfunc)
		{
			this.mInplaceEditor = new InplaceEditorBase(this.editor, rect, value, validator, setfunc);
			this.mInplaceEditor.Disposed += this.mInplaceEditor_Disposed;
			this.mInplaceEditor.Start();
		}

		public FloatingTextEdit CommentEditor
		{
			get
			{
				return this.mCommentEditor;
			}
		}

		public InplaceEditorBase InplaceEditor
		{
			get
			{
				return this.mInplaceEditor;
			}
		}

		/// <summary>
		/// The rectangle here is passed to the floating editor's Start rather than used as child
		/// bounds.
		/// </summary>
		public void StartCommentEditor(Rectangle screenrect, string value, Predicate<string> validator, Action<string> setfunc)
		{
			if (this.mCommentEditor != null)
			{
				this.mCommentEditor.Hide();
				this.mCommentEditor.Dispose();
			}
			this.mCommentEditor = new FloatingTextEdit(this.editor, validator, setfunc);
			this.mCommentEditor.BackColor = InplaceEditing.mCommentEditBackColor;
			this.mCommentEditor.ForeColor = InplaceEditing.mCommentEditForeColor;
			this.mCommentEditor.Font = this.editor.Font;
			this.mCommentEditor.FrameColor = InplaceEditing.mCommentEditFrameColor;
			this.mCommentEditor.Disposed += this.mCommentEditor_Disposed;
			this.mCommentEditor.Start(screenrect, value);
		}

		/// <summary>
		/// Like the shorter overload but with colours; bold builds a new font from the editor's
		/// font with bold added to its style.
		/// </summary>
		public void StartInplaceEdit(Rectangle rect, Color back, Color fore, bool bold, string value, Predicate<string> validator, Action<string> setfunc)
		{
			this.mInplaceEditor = new InplaceEditorBase(this.editor, rect, value, validator, setfunc);
			this.mInplaceEditor.BackColor = back;
			this.mInplaceEditor.ForeColor = fore;
			if (bold)
			{
				this.mInplaceEditor.Font = new Font(this.editor.Font, this.editor.Font.Style | FontStyle.Bold);
			}
			this.mInplaceEditor.Disposed += this.mInplaceEditor_Disposed;
			this.mInplaceEditor.Start();
		}

		private void mInplaceEditor_Disposed(object sender, EventArgs e)
		{
			this.mInplaceEditor = null;
		}

		private void mCommentEditor_Disposed(object sender, EventArgs e)
		{
			this.mCommentEditor = null;
		}

		private static Color mCommentEditBackColor = Color.White;

		private static Color mCommentEditForeColor = Color.Black;

		private static Color mCommentEditFrameColor = Color.SteelBlue;

		private InplaceEditorBase mInplaceEditor;

		private SequenceEditorControl editor;

		private FloatingTextEdit mCommentEditor;
	}
}
