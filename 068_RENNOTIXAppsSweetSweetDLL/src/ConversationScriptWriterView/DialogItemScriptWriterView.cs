/*
 * Shows one dialog item as five stacked rich text boxes and keeps boxes and model in step both
 * ways. A keystroke writes its field to the model, pushes a ModifyDialogItemCommand built from a
 * snapshot taken before the edit, then renews the snapshot. Model events redraw the boxes unless
 * this view caused them. The updatingFromModel flag breaks the loop between TextChanged and the
 * model's change event. DetachEventObserver is needed when the view is dropped, or the model keeps
 * calling into it.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using RENNOTIX.Apps.Sweet.SweetDLL.Core;

namespace RENNOTIX.Apps.Sweet.SweetDLL.ConversationScriptWriterView
{
	/// <summary>
	/// One dialog item on the script page, laid out like a screenplay: action, character name
	/// (upper case), parenthetical, the line in the active language and (read-only) the sound file name.
	/// Edits go to the model as undoable commands; model changes are shown back.
	/// </summary>
	public class DialogItemScriptWriterView : UserControl
	{
		const int ItemWidth = 700;
		readonly ConversationScriptWriterView parentView;
		readonly SolutionExplorer.SolutionExplorer solutionExplorer;
		readonly ConversationModel conversationModel;
		/// <summary>
		/// Copy of the item as it stood before the latest edit; it is the "before" half of each
		/// undo command.
		/// </summary>
		readonly DialogItemModel lastDialogItemModel = new DialogItemModel();
		readonly RichTextBox actionTextBox;
		readonly RichTextBox characterTextBox;
		readonly RichTextBox parentheticalTextBox;
		readonly RichTextBox dialogueTextBox;
		readonly RichTextBox soundFileTextBox;
		readonly Label indexLabel = new Label { AutoSize = true, ForeColor = Color.Gray, Location = new Point(2, 2) };
		/// <summary>
		/// The box last entered or matched by a search. It is null until then, and it is where find
		/// continues and replace acts.
		/// </summary>
		RichTextBox currentTextBox;
		/// <summary>
		/// True while boxes are filled from the model or the model from a box, so neither side
		/// echoes the other's change.
		/// </summary>
		bool updatingFromModel;

		public DialogItemScriptWriterView(ConversationScriptWriterView parentView, SolutionExplorer.SolutionExplorer solutionExplorer,
			ConversationModel conversationModel, DialogItemModel dialogItemModel)
		{
			this.parentView = parentView;
			this.solutionExplorer = solutionExplorer;
			this.conversationModel = conversationModel;
			DialogItemModel = dialogItemModel;
			Width = ItemWidth;
			BackColor = Color.White;
			Controls.Add(indexLabel);
			int top = 2;
			// Each box is 22 high with a gap of 2, so the tops run 2, 26, 50, 74, 98; top ends at
			// 122 and the control is 128 high.
			actionTextBox = AddTextBox(ref top, 40, ItemWidth - 80, HorizontalAlignment.Left);
			characterTextBox = AddTextBox(ref top, 250, 200, HorizontalAlignment.Center);
			parentheticalTextBox = AddTextBox(ref top, 220, 260, HorizontalAlignment.Center);
			dialogueTextBox = AddTextBox(ref top, 150, 400, HorizontalAlignment.Left);
			soundFileTextBox = AddTextBox(ref top, 150, 400, HorizontalAlignment.Left);
			soundFileTextBox.ForeColor = Color.DarkBlue;
			soundFileTextBox.ReadOnly = true;
			Height = top + 6;
			ShowModel();
			// The snapshot is taken after the first display and before subscribing, so the first
			// edit's undo restores the loaded state.
			lastDialogItemModel.CopyFrom(dialogItemModel);
			DialogItemModel.DialogItemChanged += DialogItemModelChanged;
		}

		public DialogItemModel DialogItemModel { get; private set; }

		RichTextBox AddTextBox(ref int top, int left, int width, HorizontalAlignment alignment)
		{
			var textBox = new RichTextBox
			{
				Location = new Point(left, top),
				Width = width,
				Height = 22,
				BorderStyle = BorderStyle.None,
				ScrollBars = RichTextBoxScrollBars.None,
				Multiline = true,
				SelectionAlignment = alignment,
			};
			textBox.TextChanged += TextBoxTextChanged;
			textBox.Enter += TextBoxEnter;
			textBox.SelectionChanged += (s, e) => parentView.SetToolBarStates(this, textBox, textBox.SelectionFont);
			Controls.Add(textBox);
			top += textBox.Height + 2;
			return textBox;
		}

		void ShowModel()
		{
			updatingFromModel = true;
			actionTextBox.Text = DialogItemModel.Action ?? string.Empty;
			characterTextBox.Text = DialogItemModel.CharacterName ?? string.Empty;
			parentheticalTextBox.Text = DialogItemModel.Parenthetical ?? string.Empty;
			dialogueTextBox.Text = DialogItemModel.ObtainTranslation(Settings.ActiveLanguageCode) ?? string.Empty;
			soundFileTextBox.Text = DialogItemModel.SoundFile ?? string.Empty;
			BackColor = DialogItemModel.IsSelected ? Color.LightYellow : Color.White;
			updatingFromModel = false;
		}

		void DialogItemModelChanged(object sender, EventArgs e)
		{
			var args = e as DialogItemChangedEventArgs;
			// A change to the selection alone only recolours the background; the boxes and the
			// snapshot stay as they are.
			if (args != null && args.OnlySelectionChanged)
			{
				BackColor = args.IsSelected ? Color.LightYellow : Color.White;
				return;
			}
			// Skipped while TextBoxTextChanged is writing the model. Renewing the snapshot here
			// would make the pending undo command record the new text as its old state.
			if (!updatingFromModel)
			{
				ShowModel();
				lastDialogItemModel.CopyFrom(DialogItemModel);
			}
		}

		void TextBoxEnter(object sender, EventArgs e)
		{
			currentTextBox = (RichTextBox)sender;
			var viewManager = MainForm.mainForm != null ? MainForm.mainForm.ViewManager : null;
			if (viewManager != null)
			{
				viewManager.CurrentRichTextBox = currentTextBox;
				viewManager.CurrentDialogItemModelView = this;
			}
			parentView.SelectDialogItem(conversationModel.GetIndexOfDialogItem(DialogItemModel));
			parentView.AutoAddDialogItems();
		}

		void TextBoxTextChanged(object sender, EventArgs e)
		{
			if (updatingFromModel)
			{
				return;
			}
			updatingFromModel = true;
			if (sender == actionTextBox)
			{
				DialogItemModel.Action = actionTextBox.Text;
			}
			else if (sender == characterTextBox)
			{
				// Stored in upper case, but the box keeps the text as typed, because the model
				// event this causes is ignored under the flag: "bob" is stored as "BOB" while the
				// box still shows "bob".
				DialogItemModel.CharacterName = characterTextBox.Text.ToUpperInvariant();
			}
			else if (sender == parentheticalTextBox)
			{
				DialogItemModel.Parenthetical = parentheticalTextBox.Text;
			}
			else if (sender == dialogueTextBox)
			{
				DialogItemModel.AssignTranslation(Settings.ActiveLanguageCode, dialogueTextBox.Text, Settings.EditMode);
			}
			else
			{
				// Reached for the read-only sound file box, whose text
				// RefreshPropertiesThatDependOnDialogItemIndex sets without the flag. Nothing is
				// written back and no undo step is made.
				updatingFromModel = false;
				return;
			}
			updatingFromModel = false;
			// Each keystroke in an editable box becomes one command from the previous snapshot to
			// the current state. The snapshot is then renewed so the next command starts here.
			conversationModel.PushCommand(new ModifyDialogItemCommand(lastDialogItemModel, DialogItemModel));
			lastDialogItemModel.CopyFrom(DialogItemModel);
		}

		/// <summary>
		/// Finds the text in this item's boxes, after the caret of the focused box when the item is
		/// selected; selects it and returns whether it was found.
		/// </summary>
		public bool RichFindNext(bool matchCase, bool matchWholeValue, string findValue, bool isSelected)
		{
			var options = (matchCase ? RichTextBoxFinds.MatchCase : RichTextBoxFinds.None)
				| (matchWholeValue ? RichTextBoxFinds.WholeWord : RichTextBoxFinds.None);
			// If the item is not selected or no box is current, every box is searched from its
			// start. Otherwise, boxes before the current one are skipped and the current one is
			// searched from the end of its selection: a selection at 3 of length 5 starts the
			// search at 8.
			bool pastCurrent = !isSelected || currentTextBox == null;
			foreach (var textBox in new[] { actionTextBox, characterTextBox, parentheticalTextBox, dialogueTextBox, soundFileTextBox })
			{
				int start = 0;
				if (!pastCurrent)
				{
					if (textBox != currentTextBox)
					{
						continue;
					}
					pastCurrent = true;
					start = Math.Min(textBox.TextLength, textBox.SelectionStart + textBox.SelectionLength);
				}
				// Empty boxes are skipped without calling Find, and boxes after the current one
				// are searched from 0. A match becomes the current box, so the next call continues
				// after it.
				int index = textBox.TextLength == 0 ? -1 : textBox.Find(findValue, start, options);
				if (index >= 0)
				{
					textBox.Focus();
					textBox.Select(index, findValue.Length);
					currentTextBox = textBox;
					return true;
				}
			}
			return false;
		}

		/// <summary>
		/// Replaces the selected text of the focused box when it is the text searched for.
		/// </summary>
		public void ReplaceTextInCurrentTextBox(bool matchCase, bool matchWholeValue, string findValue, string replaceValue)
		{
			// Replaces only when the selection matches the search text under the same options, as
			// judged by Utilities.CompareString. The new text then passes through
			// TextBoxTextChanged and becomes an undo step.
			if (currentTextBox != null && Utilities.CompareString(currentTextBox.SelectedText, findValue, matchCase, matchWholeValue))
			{
				currentTextBox.SelectedText = replaceValue;
			}
		}

		public void RefreshPropertiesThatDependOnDialogItemIndex()
		{
			// Shown one-based; an item not found in the conversation has index -1 and shows 0.
			indexLabel.Text = (conversationModel.GetIndexOfDialogItem(DialogItemModel) + 1).ToString();
			soundFileTextBox.Text = DialogItemModel.SoundFile ?? string.Empty;
		}

		public void DetachEventObserver()
		{
			DialogItemModel.DialogItemChanged -= DialogItemModelChanged;
		}
	}
}
