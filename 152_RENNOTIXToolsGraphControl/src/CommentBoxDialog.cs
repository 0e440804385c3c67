/*
 * Modal Windows Forms dialog for editing the title, text, colours, background image and
 * aspect-ratio flag of an ElementCommentBox. EditCommentBox creates the dialog and calls Edit.
 * Edit copies the box into the controls and places the window at the cursor. It then shows the
 * dialog modally and, only on OK, writes the controls back into the box. The colour buttons
 * preview changes live and undo them on cancel. Title and text edits are checked as typed: invalid
 * text turns red and OK is disabled. The static savedSize carries the last window size from one
 * opening to the next.
 */
using System;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Windows.Forms;

using RENNOTIX.ToolsBase.View.ColorPickerDialog;
using RENNOTIX.Tools.Base;
using RENNOTIX.Tools.G2Utility;

namespace RENNOTIX.Tools.GraphControl
{
	public sealed class CommentBoxDialog : Form
	{
		/// <summary>
		/// Designer container, disposed with the form only when it is not null.
		/// </summary>
		private System.ComponentModel.IContainer components = null;
		private Label label1;
		private TextBox edTitle;
		private Button btnBC;
		private Button btnOK;
		private Button btnCancel;
		private Button btnFC;
		private Label label2;
		private ImageTextBox edText;
		private Panel panel1;
		private Button btnBI;
		private CheckBox maintainAspectCheck;
		private Button btnClearBI;

		protected override void Dispose (bool disposing)
		{
			if (disposing && (components != null))
			{
				components.Dispose ();
			}
			base.Dispose (disposing);
		}

		/// <summary>
		/// The Back image and Clear image buttons sit at the same spot (427, 328). The
		/// BackgroundImageFilename setter keeps exactly one of them visible.
		/// </summary>
		private void InitializeComponent ()
		{
			this.label1 = new Label ();
			this.edTitle = new TextBox ();
			this.btnBC = new Button ();
			this.btnOK = new Button ();
			this.btnCancel = new Button ();
			this.btnFC = new Button ();
			this.label2 = new Label ();
			this.panel1 = new Panel ();
			this.btnBI = new Button ();
			this.maintainAspectCheck = new CheckBox ();
			this.btnClearBI = new Button ();
			this.edText = new ImageTextBox ();
			this.SuspendLayout ();
			//
			// label1
			//
			this.label1.AutoSize = true;
			this.label1.Location = new Point (12, 15);
			this.label1.Name = "label1";
			this.label1.Size = new Size (27, 13);
			this.label1.TabIndex = 0;
			this.label1.Text = "Title";
			//
			// edTitle
			//
			this.edTitle.Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right;
			this.edTitle.Location = new Point (53, 12);
			this.edTitle.Name = "edTitle";
			this.edTitle.Size = new Size (596, 20);
			this.edTitle.TabIndex = 0;
			this.edTitle.TextChanged += new EventHandler (this.edTitle_TextChanged);
			// The title box shares the text box's KeyDown handler so Ctrl-A works in both.
			this.edTitle.KeyDown += new KeyEventHandler (this.edText_KeyDown);
			//
			// btnBC
			//
			this.btnBC.Anchor = AnchorStyles.Bottom | AnchorStyles.Left;
			this.btnBC.Location = new Point (53, 328);
			this.btnBC.Name = "btnBC";
			this.btnBC.Size = new Size (75, 23);
			this.btnBC.TabIndex = 2;
			this.btnBC.Text = "Back color..";
			this.btnBC.UseVisualStyleBackColor = true;
			this.btnBC.Click += new EventHandler (this.btnBC_Click);
			//
			// btnOK
			//
			this.btnOK.Anchor = AnchorStyles.Bottom | AnchorStyles.Right;
			// DialogResult.OK makes this button close the form and end ShowDialog with OK without
			// needing a Click handler.
			this.btnOK.DialogResult = DialogResult.OK;
			this.btnOK.Location = new Point (493, 365);
			this.btnOK.Name = "btnOK";
			this.btnOK.Size = new Size (75, 23);
			this.btnOK.TabIndex = 4;
			this.btnOK.Text = "OK";
			this.btnOK.UseVisualStyleBackColor = true;
			//
			// btnCancel
			//
			this.btnCancel.Anchor = AnchorStyles.Bottom | AnchorStyles.Right;
			this.btnCancel.DialogResult = DialogResult.Cancel;
			this.btnCancel.Location = new Point (574, 365);
			this.btnCancel.Name = "btnCancel";
			this.btnCancel.Size = new Size (75, 23);
			this.btnCancel.TabIndex = 5;
			this.btnCancel.Text = "Cancel";
			this.btnCancel.UseVisualStyleBackColor = true;
			//
			// btnFC
			//
			this.btnFC.Anchor = AnchorStyles.Bottom | AnchorStyles.Left;
			this.btnFC.Location = new Point (134, 328);
			this.btnFC.Name = "btnFC";
			this.btnFC.Size = new Size (75, 23);
			this.btnFC.TabIndex = 3;
			this.btnFC.Text = "Fore color..";
			this.btnFC.UseVisualStyleBackColor = true;
			this.btnFC.Click += new EventHandler (this.btnFC_Click);
			//
			// label2
			//
			this.label2.AutoSize = true;
			this.label2.Location = new Point (12, 41);
			this.label2.Name = "label2";
			this.label2.Size = new Size (28, 13);
			this.label2.TabIndex = 6;
			this.label2.Text = "Text";
			//
			// panel1
			//
			this.panel1.Anchor = AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
			this.panel1.BackColor = SystemColors.ControlDark;
			this.panel1.Location = new Point (15, 357);
			this.panel1.Name = "panel1";
			this.panel1.Size = new Size (634, 2);
			this.panel1.TabIndex = 8;
			//
			// btnBI
			//
			this.btnBI.Anchor = AnchorStyles.Bottom | AnchorStyles.Right;
			this.btnBI.Location = new Point (427, 328);
			this.btnBI.Name = "btnBI";
			this.btnBI.Size = new Size (86, 23);
			this.btnBI.TabIndex = 9;
			this.btnBI.Text = "Back image..";
			this.btnBI.UseVisualStyleBackColor = true;
			this.btnBI.Click += new EventHandler (this.btnBI_Click);
			//
			// maintainAspectCheck
			//
			this.maintainAspectCheck.Anchor = AnchorStyles.Bottom | AnchorStyles.Right;
			this.maintainAspectCheck.AutoSize = true;
			this.maintainAspectCheck.Location = new Point (519, 332);
			this.maintainAspectCheck.Name = "maintainAspectCheck";
			this.maintainAspectCheck.Size = new Size (130, 17);
			this.maintainAspectCheck.TabIndex = 10;
			this.maintainAspectCheck.Text = "Maintain Aspect Ratio";
			this.maintainAspectCheck.UseVisualStyleBackColor = true;
			this.maintainAspectCheck.CheckedChanged += new EventHandler (this.maintainAspectCheck_CheckedChanged);
			//
			// btnClearBI
			//
			this.btnClearBI.Anchor = AnchorStyles.Bottom | AnchorStyles.Right;
			this.btnClearBI.Location = new Point (427, 328);
			this.btnClearBI.Name = "btnClearBI";
			this.btnClearBI.Size = new Size (86, 23);
			this.btnClearBI.TabIndex = 11;
			this.btnClearBI.Text = "Clear image";
			this.btnClearBI.UseVisualStyleBackColor = true;
			// Hidden at start. The setter shows it once a background image name is set.
			this.btnClearBI.Visible = false;
			this.btnClearBI.Click += new EventHandler (this.btnClearBI_Click);
			//
			// edText
			//
			this.edText.AcceptsReturn = true;
			this.edText.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
			this.edText.Image = null;
			this.edText.Location = new Point (53, 38);
			this.edText.MaintainAspectRatio = false;
			this.edText.Multiline = true;
			this.edText.Name = "edText";
			this.edText.ScrollBars = ScrollBars.Both;
			this.edText.Size = new Size (596, 284);
			this.edText.TabIndex = 1;
			this.edText.TextChanged += new EventHandler (this.edText_TextChanged);
			this.edText.KeyDown += new KeyEventHandler (this.edText_KeyDown);
			//
			// CommentBoxDialog
			//
			this.AcceptButton = this.btnOK;
			this.AutoScaleDimensions = new SizeF (6F, 13F);
			this.AutoScaleMode = AutoScaleMode.Font;
			this.CancelButton = this.btnCancel;
			this.ClientSize = new Size (661, 400);
			// No title-bar close box, so the dialog ends through OK, Cancel or Esc (the
			// CancelButton).
			this.ControlBox = false;
			this.Controls.Add (this.maintainAspectCheck);
			this.Controls.Add (this.btnBI);
			this.Controls.Add (this.panel1);
			this.Controls.Add (this.edText);
			this.Controls.Add (this.label2);
			this.Controls.Add (this.btnFC);
			this.Controls.Add (this.btnCancel);
			this.Controls.Add (this.btnOK);
			this.Controls.Add (this.btnBC);
			this.Controls.Add (this.edTitle);
			this.Controls.Add (this.label1);
			this.Controls.Add (this.btnClearBI);
			this.FormBorderStyle = FormBorderStyle.SizableToolWindow;
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.MinimumSize = new Size (467, 171);
			this.Name = "CommentBoxDialog";
			this.ShowIcon = false;
			this.ShowInTaskbar = false;
			// Manual positioning is needed because Edit sets Bounds itself before showing the
			// form.
			this.StartPosition = FormStartPosition.Manual;
			this.Text = "Comment Box Properties";
			this.ResumeLayout (false);
			this.PerformLayout ();
		}

		/// <summary>
		/// Display a comment box dialog
		/// </summary>
		/// <param name="box">in/out</param>
		/// <returns>true if changes were made</returns>
		public static bool EditCommentBox (ref ElementCommentBox box)
		{
			// The using block disposes the form once the modal call has returned its result.
			using (var dlg = new CommentBoxDialog ())
			{
				return dlg.Edit (ref box);
			}
		}

		/// <summary>
		/// Used when cancel is picked before OK
		/// </summary>
		static Size savedSize = Size.Empty;

		/// <summary>
		/// Name relative to ElementCommentBox.DefaultImageDirectory. An empty string means no
		/// background image.
		/// </summary>
		string backgroundImageFilename = "";

		/// <summary>
		/// Background image under the text
		/// </summary>
		string BackgroundImageFilename
		{
			get { return backgroundImageFilename; }
			// Each assignment swaps the two image buttons and reloads the preview image. For
			// example, setting "a.png" shows Clear image, hides Back image and loads
			// DefaultImageDirectory\a.png if it exists.
			set
			{
				backgroundImageFilename = value;
				var noImage = string.IsNullOrEmpty (backgroundImageFilename);
				btnBI.Visible = noImage;
				btnClearBI.Visible = !noImage;
				if (noImage)
				{
					edText.Image = null;
				}
				else
				{
					var fullPath = Path.Combine (ElementCommentBox.DefaultImageDirectory, backgroundImageFilename);
					// A missing file only blanks the preview. The name itself is kept and is still
					// written back on OK.
					edText.Image = File.Exists (fullPath) ? new Bitmap (fullPath) : null;
				}
				edText.Refresh ();
			}
		}

		private CommentBoxDialog ()
		{
			InitializeComponent ();
		}

		/// <summary>
		/// Returns true only when the user confirms with OK. On cancel the box is left as it was
		/// passed in.
		/// </summary>
		private bool Edit (ref ElementCommentBox box)
		{
			// Populate from the input box
			edTitle.Text = box.Title;
			edText.Text = box.Text;
			edText.BackColor = box.BackColor;
			edText.ForeColor = box.ForeColor;
			maintainAspectCheck.Checked = box.MaintainAspectRatio;
			edText.MaintainAspectRatio = box.MaintainAspectRatio;
			// Goes through the property setter so the buttons and preview image match the stored
			// name.
			BackgroundImageFilename = box.BackgroundImageFilename;
			// Puts the top-left corner at the cursor, then shifts up or left only by the overflow.
			// Example: cursor Y 900, form height 400, working-area bottom 1040 gives Bottom 1300,
			// so Y moves up by 260 to 640. The top and left edges are not clamped.
			var desiredBounds = new Rectangle (Cursor.Position, this.Size);
			var workingArea = Screen.GetWorkingArea (this);
			if (desiredBounds.Bottom > workingArea.Bottom)
				desiredBounds.Y += workingArea.Bottom - desiredBounds.Bottom;
			if (desiredBounds.Right > workingArea.Right)
				desiredBounds.X += workingArea.Right - desiredBounds.Right;
			Bounds = desiredBounds;
			// The clamping above uses the current size. The saved size is applied afterwards and
			// keeps the clamped location.
			if (!savedSize.IsEmpty)
				this.Size = savedSize;
			// Do the modal dialog
			if (this.ShowDialog () == DialogResult.OK)
			{
				// OK - return stuff
				box.Title = edTitle.Text;
				box.Text = edText.Text;
				box.BackColor = edText.BackColor;
				box.ForeColor = edText.ForeColor;
				// Uses the field, i.e. the relative name, not a full path.
				box.BackgroundImageFilename = backgroundImageFilename;
				box.MaintainAspectRatio = maintainAspectCheck.Checked;
				savedSize = Size;
				return true;
			}
			// The size is remembered on cancel as well, so the next dialog opens at the size the
			// user last left.
			savedSize = Size;
			return false;
		}

		// ---- event handlers

		private void SetTextBoxColor (TextBox textBox, bool foreColor)
		{
			var oldColor = foreColor ? textBox.ForeColor : textBox.BackColor;
			var dialog = new ColorPickerDialogForm (oldColor)
			{
				StartPosition = FormStartPosition.CenterScreen,
				DisplayName = "Comment Box Color",
			};
			// Invalidate plus Update repaints at once, so the preview follows the picker before it
			// closes.
			EventHandler<ColorPickerDialogForm.ColorEventArgs> onChanged =
				(sender, e) =>
				{
					if (foreColor)
						textBox.ForeColor = e.Color;
					else
						textBox.BackColor = e.Color;
					textBox.Invalidate ();
					textBox.Update ();
				};
			dialog.ColorChanged += onChanged;
			// Any result other than OK puts back the colour captured before the picker opened,
			// undoing the live preview.
			if (dialog.ShowDialog () != DialogResult.OK)
			{
				if (foreColor)
					textBox.ForeColor = oldColor;
				else
					textBox.BackColor = oldColor;
			}
			// Detached after the modal call returns, so the handler no longer refers to the text
			// box.
			dialog.ColorChanged -= onChanged;
		}

		private void btnBC_Click (object sender, EventArgs e)
		{
			// Backcolor
			SetTextBoxColor (edText, foreColor: false);
		}

		private void btnFC_Click (object sender, EventArgs e)
		{
			// Forecolor
			SetTextBoxColor (edText, foreColor: true);
		}

		private void btnBI_Click (object sender, EventArgs e)
		{
			// The dialog opens in the comment-box image folder, since only files inside it are
			// accepted.
			var fileDialog = new OpenFileDialog
			{
				Title = "Select image to use as comment box background",
				Filter = "Image files|*.bmp;*.png;*.jpg;*.gif",
				Multiselect = false,
				InitialDirectory = ElementCommentBox.DefaultImageDirectory,
			};
			var result = fileDialog.ShowDialog (this);
			if (result == DialogResult.OK)
			{
				// Case-insensitive prefix test on the chosen path. Files outside the folder only
				// raise a message, and the current image stays.
				if (!fileDialog.FileName.StartsWith (ElementCommentBox.DefaultImageDirectory, StringComparison.OrdinalIgnoreCase))
				{
					MessageBox.Show (string.Format ("The file\n   {0}\nmust exist in the folder\n   {1}",
						fileDialog.FileName, ElementCommentBox.DefaultImageDirectory),
						"Invalid Directory", MessageBoxButtons.OK, MessageBoxIcon.Error);
				}
				else
					BackgroundImageFilename = PathUtil.GetRelativePath (ElementCommentBox.DefaultImageDirectory, fileDialog.FileName);
			}
		}

		private void btnClearBI_Click (object sender, EventArgs e)
		{
			// The empty name makes the setter drop the preview image and bring back the Back image
			// button.
			BackgroundImageFilename = "";
		}

		private void edTitle_TextChanged (object sender, EventArgs e)
		{
			// Dynamic display of bad characters
			HandleTextBoxChange (edTitle);
		}

		private void edText_TextChanged (object sender, EventArgs e)
		{
			// Dynamic display of bad characters
			HandleTextBoxChange (edText);
		}

		private void maintainAspectCheck_CheckedChanged (object sender, EventArgs e)
		{
			// Affects only the preview. The box's flag is written from the checkbox in Edit, and
			// only on OK.
			edText.MaintainAspectRatio = maintainAspectCheck.Checked;
			edText.Refresh ();
		}

		/// <summary>
		/// Shows bad text in red, and allows OK only while both title and text are valid.
		/// The fore colour in use before the red is kept in Tag and put back once the text is valid.
		/// </summary>
		private void HandleTextBoxChange (TextBox textBox)
		{
			// Also runs when Edit first assigns Title and Text, so invalid stored text shows red
			// from the start.
			var validString = ElementCommentBox.IsStringValid (textBox.Text);
			if (!validString)
			{
				// Saves the colour only when it is not already red. Repeated invalid edits
				// therefore keep the original colour in Tag instead of overwriting it with red.
				if (textBox.ForeColor != Color.Red)
					textBox.Tag = textBox.ForeColor;
				textBox.ForeColor = Color.Red;
			}
			else if (textBox.ForeColor == Color.Red && textBox.Tag is Color)
				textBox.ForeColor = (Color)textBox.Tag;
			// Both boxes are checked on every change, so fixing one while the other is still
			// invalid leaves OK disabled.
			btnOK.Enabled = ElementCommentBox.IsStringValid (edTitle.Text) && ElementCommentBox.IsStringValid (edText.Text);
			textBox.Refresh ();
		}

		/// <summary>
		/// Shared by the title and text boxes through their KeyDown events.
		/// </summary>
		private void edText_KeyDown (object sender, KeyEventArgs e)
		{
			// Ctrl-A to select all
			if (e.KeyData == (Keys.Control | Keys.A))
			{
				var textBox = sender as TextBox;
				G2Debug.Assert (textBox != null);
				// TextBox.Select clamps the length to the text, so 10000 selects all text up to
				// that many characters.
				textBox.Select (0, 10000);
			}
		}
	}
}
