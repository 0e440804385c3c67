/*
 * Shows a conversation as a scrollable panel of DialogItemScriptWriterView controls, one per
 * dialog item, kept in the same order as the model's items. The model's DialogItemInserted and
 * DialogItemDeleted events create, remove and restack these views vertically, and ReloadData
 * rebuilds them all. Find, replace and selection work by index, relying on dialogItemViews[i]
 * matching conversationModel[i]. Toolbar and status text are forwarded to the parent form, and
 * Ctrl+Z and Ctrl+Y on the panel map to model undo and redo. OnClosed must be called to
 * unsubscribe from the model.
 */
using RENNOTIX.Tools.Base;
using System;

namespace RENNOTIX.Apps.Sweet.SweetDLL.ConversationScriptWriterView {
public class ConversationScriptWriterView : System.Windows.Forms.Control
{
	private System.ComponentModel.IContainer components;
	public System.Windows.Forms.Panel MainPanel;
	private MainForm parentForm;
	private Core.ConversationModel conversationModel;

	protected override void Dispose(bool disposing)
	{
		if(disposing && components != null)
		{
			components.Dispose();
		}
		base.Dispose(disposing);
	}

	private void InitializeComponent()
	{
		this.MainPanel = new System.Windows.Forms.Panel();
		this.SuspendLayout();
		// MainPanel
		this.MainPanel.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom)));
		this.MainPanel.AutoScroll = true;
		this.MainPanel.BackColor = System.Drawing.Color.White;
		this.MainPanel.Location = new System.Drawing.Point(27, 27);
		this.MainPanel.Name = "MainPanel";
		this.MainPanel.Size = new System.Drawing.Size(720, 600);
		this.MainPanel.MinimumSize = new System.Drawing.Size(800, 60);
		this.MainPanel.TabIndex = 9;
		// ConversationScriptWriterView
		this.BackColor = System.Drawing.SystemColors.AppWorkspace;
		this.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom)));
		this.ClientSize = new System.Drawing.Size(836, 654);
		this.Controls.Add(this.MainPanel);
		this.Name = "ConversationScriptWriterView";
		this.Text = "ConversationName";
		this.ResumeLayout(false);
		
		MainPanel.KeyDown += ConversationScriptWriterView_KeyDown;
		}
	
	public Core.ConversationModel ConversationModel
	{
		get { return conversationModel; }
	}

	System.Collections.Generic.List<DialogItemScriptWriterView> dialogItemViews =
		new System.Collections.Generic.List<DialogItemScriptWriterView>();

	/// <summary>
	/// While set during InsertDialogItemView, this flag makes AutoAddDialogItems do nothing, so
	/// placing and showing new views cannot append further items.
	/// </summary>
	private readonly Tools.G2Utility.ScopeFlag disableAutoAddDialogItemsScope = new Tools.G2Utility.ScopeFlag ();

	public ConversationScriptWriterView(MainForm myParentForm, Core.ConversationModel model)
	{
		InitializeComponent();
		parentForm = myParentForm;
		conversationModel = model;
		
		// These subscriptions are removed in OnClosed.
		conversationModel.DialogItemDeleted += OnDialogItemDeleted;
		conversationModel.DialogItemInserted += OnDialogItemInserted;
			
		ReloadData();
	}
	
	/// <summary>
	/// Refreshes all the ScriptWriter items
	/// </summary>
	public void ReloadData()
	{
		Clear();
		
		// With NoUpdate set, the rebuild does not trigger the row views' auto-append of a trailing
		// blank item. An empty conversation gets one new item so there is something to edit.
		conversationModel.NoUpdate = true;
		
		if (conversationModel.DialogItemCount == 0)
		{
			//edited file was either empty or dialog item zero was delete
			CreateDialogItem();
		}
		else
		{
			LoadDialogItemsFromModel();
		}
		
		conversationModel.NoUpdate = false;
	}
	
	public void SetToolBarStates(
		DialogItemScriptWriterView di,
		System.Windows.Forms.RichTextBox tb,
		System.Drawing.Font selectedFont
	)
	{
		parentForm.SetToolBarStates (di, tb, selectedFont);
	}
	
	/// <summary>
	/// Finds the next field of that dialog item that contains the search value
	/// </summary>
	/// <param name="matchCase">If true, match case</param>
	/// <param name="findValue">Search value</param>
	public void FindNext(bool matchCase, bool matchWholeValue, string findValue, bool silent)
	{
		// The search starts at the first selected item, which is passed IsSelected so its view can
		// continue past the current match, or at the top when nothing is selected. It does not
		// wrap around: with items 0-4 and item 2 selected, only items 2, 3 and 4 are searched, so
		// a match only in item 0 is reported as not found.
		bool found = false;
		var pastTheSelectedItem = false;
		bool noSelectedItem = true;

		//determine if no items are selected
		for (int index=0; index < conversationModel.DialogItemCount; index++)
		{
			if (conversationModel[index].IsSelected)
			{
				noSelectedItem = false;
			}
		}
		
		//if no selected item, start immediately
		if (noSelectedItem)
		{
			pastTheSelectedItem = true;
		}
		
		for (int index=0; index < conversationModel.DialogItemCount; index++)
		{
			// This assumes dialogItemViews has at least as many entries as the model has items.
			var dialogItemView = dialogItemViews[index];
				
			if (conversationModel[index].IsSelected)
			{
				pastTheSelectedItem = true;
			}

			if (pastTheSelectedItem && dialogItemView.RichFindNext(matchCase, matchWholeValue, findValue, conversationModel[index].IsSelected))
			{
				found = true;
				SelectDialogItem(index);
				break;
			}
		}

		if (!silent && !found)
		{
			System.Windows.Forms.MessageBox.Show(
				"Can't find the text : " +System.Environment.NewLine+ " \"" + findValue + "\"",
				"Find",
				System.Windows.Forms.MessageBoxButtons.OK,
				System.Windows.Forms.MessageBoxIcon.Exclamation
			);
		}
	}
	
	public void SelectDialogItem(int index)
	{
		// The model knows what index it has
		DialogItemScriptWriterView scriptView = dialogItemViews[index];
		if (scriptView == null)
			return;
			
		scriptView.Select();
		MainPanel.ScrollControlIntoView(scriptView);
		
		// Deselect all other DialogItems
		for (int index2=0; index2 < conversationModel.DialogItemCount; index2++)
		{
			// Deselects every other model, then selects this one only if it is not already
			// selected, so exactly one item ends up selected.
			if(conversationModel[index2] != scriptView.DialogItemModel)
			{
				conversationModel[index2].SetSelected(false);
			}
		}
		if (!scriptView.DialogItemModel.IsSelected)
		{
			scriptView.DialogItemModel.SetSelected(true);
		}	
	}
	
	/// <summary>
	/// Replaces the occurance of the selected search value in that dialog item
	/// </summary>
	public void ReplaceSelectedTextInSelectedItem(string findValue, string replaceValue, bool matchCase, bool matchWholeValue)
	{
		// This returns early only when both strings are null or both are empty; other equal pairs
		// go on.
		if (findValue == replaceValue && string.IsNullOrEmpty(findValue))
			return;
			
		bool noSelectedItem = true;
		DialogItemScriptWriterView selectedScriptWriterView = null;
		
		//determine if no items are selected
		for (int index=0; index < conversationModel.DialogItemCount; index++)
		{
			// When several items are selected, the last one is used here, whereas FindNext starts
			// from the first.
			if (conversationModel[index].IsSelected)
			{
				noSelectedItem = false;
				selectedScriptWriterView = dialogItemViews [index];
			}
		}
		
		//if no selected item, just do a Find
		if (noSelectedItem)
		{
			FindNext(matchCase, matchWholeValue, findValue, false);
			return;
		}
		
		
		// Replaces in the view's current text box, then moves on to the next match with a visible
		// not-found message.
		selectedScriptWriterView.ReplaceTextInCurrentTextBox(matchCase, matchWholeValue, findValue, replaceValue);
		
		FindNext (matchCase, matchWholeValue, findValue, false);
	}
	
	/// <summary>
	/// Replaces all occurances of the search value found in dialog items
	/// </summary>
	/// <param name="findValue">Search value</param>
	/// <param name="replaceValue">Replace value</param>
	/// <param name="matchCase">If true, match case</param>
	/// <param name="matchWholeValue">If true, match the whole text (instead of just part).</param>
	public void ReplaceAll(
		string findValue,
		string replaceValue,
		bool matchCase,
		bool matchWholeValue
	)
	{
		if (findValue == replaceValue && string.IsNullOrEmpty(findValue))
			return;

		int replacements = 0;
		// Ordinal comparisons are culture-independent; IgnoreCase folds only case.
		var comparison = matchCase ? StringComparison.Ordinal : StringComparison.OrdinalIgnoreCase;
		
		for (int index = 0; index < conversationModel.DialogItemCount; index++)
		{
			// Both matching and replacement honour matchCase. Only the active language's
			// translation is searched. The count is per field, not per line.
			if (Core.Utilities.CompareString(conversationModel[index].Action, findValue, matchCase, matchWholeValue))
			{
				conversationModel[index].Action = Core.Utilities.Replace(conversationModel[index].Action, findValue, replaceValue, comparison);
				replacements++;
			}
			if (Core.Utilities.CompareString(conversationModel[index].CharacterName, findValue, matchCase, matchWholeValue))
			{
				conversationModel[index].CharacterName = Core.Utilities.Replace(conversationModel[index].CharacterName, findValue, replaceValue, comparison);
				// Character names are forced to upper case after the replacement.
				conversationModel[index].CharacterName = conversationModel[index].CharacterName.ToUpperInvariant();
				replacements++;
			}
			if (Core.Utilities.CompareString(conversationModel[index].Parenthetical, findValue, matchCase, matchWholeValue))
			{
				conversationModel[index].Parenthetical = Core.Utilities.Replace(conversationModel[index].Parenthetical, findValue, replaceValue, comparison);
				replacements++;
			}
			
			string translation = conversationModel[index].ObtainTranslation(Core.Settings.ActiveLanguageCode);
			if (
					Core.Utilities.CompareString(
					translation,
					findValue,
					matchCase,
					matchWholeValue
				)
			)
			{
				conversationModel[index].AssignTranslation(
					Core.Settings.ActiveLanguageCode,
					Core.Utilities.Replace(translation, findValue, replaceValue, comparison),
					Core.DialogItemModel.TranslationEditMode.FullChange
				);
				replacements++;
			}
		}

		System.Windows.Forms.MessageBox.Show(string.Format("{0} lines were affected by the Replace All!", replacements),
			"Information",
			System.Windows.Forms.MessageBoxButtons.OK,
			System.Windows.Forms.MessageBoxIcon.Exclamation
		);
	}
	
	/// <summary>
	/// Clears all the ScriptWriter items
	/// </summary>
	public void Clear()
	{
		foreach (var view in dialogItemViews)
		{
			// Detaching before disposal stops the disposed views from receiving model or list
			// events.
			view.DetachEventObserver();
			view.Dispose();
		}
		dialogItemViews.Clear();
	}

	public void OnClosed()
	{
		Clear();
		conversationModel.DialogItemDeleted -= OnDialogItemDeleted;
		conversationModel.DialogItemInserted -= OnDialogItemInserted;
	}

	//
	// Handles the positions of dialogitems, starting from the choosen dialog item
	//
	public void ReadjustDialogItemPosition(System.Windows.Forms.UserControl firstItemToAdjust)
	{
		// Stacks the views that follow firstItemToAdjust directly beneath it, using their heights.
		// The starting view is pinned to Top 0 only when it is the first view; otherwise its
		// current Top is kept. For example, with heights 100, 80 and 120 and starting at view 0,
		// the tops become 0, 100 and 180. A null entry stops the loop.
		if (firstItemToAdjust == null)
		{
			return; //nothing to do
		}
		
		bool start = false;
		int top = 0;
		
		foreach (var item in dialogItemViews)
		{
			if (item == null)
				break;
			
			if (!start)
			{
				if (item == firstItemToAdjust)
				{
					start = true;
					
					if (item == dialogItemViews[0])
						item.Top = 0;
						
					top = item.Top + item.Height;
				}
			}
			else
			{
				item.Top = top;
				top += item.Height;
			}
		}
	}

	public void SetStatusBarText(string text)
	{
		if (parentForm != null)
		{
			parentForm.SetStatusBarText(text);
		}
	}

	public void AutoAddDialogItems()
	{
		// An item is added only when the last view holds focus and no insertion is in progress.
		if(!disableAutoAddDialogItemsScope)
		{
			if(dialogItemViews.Count == 0)
			{
				return;
			}

			var view = System.Linq.Enumerable.Last(dialogItemViews);
			if (view.ContainsFocus)
			{
				CreateDialogItem();
			}
		}
	}

	private void CreateDialogItem()
	{
		// Guards against re-entering this method while the model's AddNewDialogItem call is still
		// running.
		if(!alreadyCreatingDI)
		{
			alreadyCreatingDI = true;
			conversationModel.AddNewDialogItem(true);
			alreadyCreatingDI = false;
		}
	}
	private bool alreadyCreatingDI;

	private void OnDialogItemDeleted(object sender, Core.DialogItemModel diDeleted)
	{
		// The view is found by model reference; the assert reports a missing view.
		var diViewDeleted = System.Linq.Enumerable.FirstOrDefault(dialogItemViews, v => v.DialogItemModel == diDeleted);
		G2Debug.AssertNotNull(diViewDeleted, "couldn't find view for diDeleted");
		
		diViewDeleted.DetachEventObserver();
		diViewDeleted.Dispose();
		
		dialogItemViews.Remove(diViewDeleted);
		
		//make sure we don't lose the scroll bar somewhere bad
		if (dialogItemViews.Count > 0)
		{
			// The scroll position is reset to 0 before restacking and restored afterwards only if
			// the old value lies strictly between Minimum and Maximum.
			var oldPos = MainPanel.VerticalScroll.Value;
			MainPanel.VerticalScroll.Value = 0;
			ReadjustDialogItemPosition(dialogItemViews[0]);
			
			if (oldPos > MainPanel.VerticalScroll.Minimum &&
			    oldPos < MainPanel.VerticalScroll.Maximum)
			{
				MainPanel.VerticalScroll.Value = oldPos;
				MainPanel.VerticalScroll.Value = oldPos;
			}
		}
		
		// Deleting an item shifts the indices of the items after it, so every view refreshes its
		// index-dependent text.
		foreach (var itemView in dialogItemViews)
		{
			itemView.RefreshPropertiesThatDependOnDialogItemIndex();
		}
	}
	
	private void OnDialogItemInserted(object sender, Core.DialogItemModel diInserted)
	{
		var index = conversationModel.GetIndexOfDialogItem(diInserted);
		G2Debug.Assert(index >= 0, "DialogItemInserted sent as an invalid index");
		InsertDialogItemView(diInserted, index);	
	}
		
	private void InsertDialogItemView(Core.DialogItemModel diInserted, int index)
	{
		using (disableAutoAddDialogItemsScope.Set())
		{
			// An index equal to Count appends a view. A model that already has a view is rejected.
			if (index < 0 || index > dialogItemViews.Count)
			{
				throw new ArgumentException(string.Format("Index {0} out of bounds (count {1})", index, dialogItemViews.Count));
			}
			foreach (var view in dialogItemViews)
			{
				if(view.DialogItemModel == diInserted)
				{
					throw new ArgumentException("Already have a view for this item");
				}
			}
	        
			// The top is the sum of the heights of the preceding views, offset by the current
			// scroll so it lands in content coordinates. Each view is centred horizontally in the
			// panel.
			int topPos = 0;
			
			for(int indexInFor=0; indexInFor < index; indexInFor++)
			{
				topPos += dialogItemViews[indexInFor].Height;
			}
	        
			var item = new DialogItemScriptWriterView(this, parentForm.SolutionExplorer, conversationModel, diInserted);
			item.Parent = MainPanel;
			item.Top = topPos - MainPanel.VerticalScroll.Value;
			item.Left = (MainPanel.Width - item.Width) / 2;
			item.Show();
			
			dialogItemViews.Insert(index, item);
			
			// After each dialog item is inserted, the 
			// index must be adjusted so that underlying
			// key matches the actual index.
			for (int indexInFor=index; indexInFor < dialogItemViews.Count; indexInFor++)
			{
				dialogItemViews[indexInFor].RefreshPropertiesThatDependOnDialogItemIndex();
			}
			
			var oldPos = MainPanel.VerticalScroll.Value;
			MainPanel.VerticalScroll.Value = 0;
			ReadjustDialogItemPosition(dialogItemViews[0]);
			
			if (oldPos > MainPanel.VerticalScroll.Minimum &&
			    oldPos < MainPanel.VerticalScroll.Maximum)
			{
				MainPanel.VerticalScroll.Value = oldPos;
				MainPanel.VerticalScroll.Value = oldPos;
			}
		}
	}

	/// <summary>
	/// Load Command data from each line
	/// </summary>
	private void LoadDialogItemsFromModel()
	{
		// Each view is inserted at its own model index, so the list is built in model order
		// without going through the model's events.
		for(int index=0; index < conversationModel.DialogItemCount; index++)
		{
			InsertDialogItemView(conversationModel[index], index);
		}
	}

	public void PreviousItem()
	{
		// Moves focus to the view before the focused one; nothing happens when the first view or
		// no view has focus.
		System.Windows.Forms.UserControl prev = null;
		
		foreach (var item in dialogItemViews)
		{
			if (item == null)
				break;
			
			if (item.ContainsFocus && prev != null)
			{
				prev.Focus();
				break;
			}
			
			prev = item;
		}
	}
		
	public void NextItem()
	{
		System.Windows.Forms.UserControl next = null;
		
		// Scanning backwards, next holds the view after the current one, so focus moves forward;
		// nothing happens when the last view has focus.
		for (int index=dialogItemViews.Count-1; index >= 0; index--)
		{
			if (dialogItemViews[index] == null)
				continue;
			
			if (dialogItemViews[index].ContainsFocus && next != null)
			{
				next.Focus();
				return;
			}
			
			next = dialogItemViews[index];
		}
	}

	private int ComputeHeightOfAllDialogItems()
	{
		// Sums view heights in list order, stopping at the first null entry.
		int totalHeight = 0;
		
		foreach (var item in dialogItemViews)
		{
			if (item == null)
				break;
				
			totalHeight += item.Height;
		}
		
		return totalHeight;
	}

	private void ConversationScriptWriterView_KeyDown(object sender, System.Windows.Forms.KeyEventArgs e)
	{
		// Modifiers must equal Control alone, so Ctrl+Shift+Z does not trigger undo.
		if (e.Modifiers == System.Windows.Forms.Keys.Control && e.KeyCode == System.Windows.Forms.Keys.Z)
		{
			ConversationModel.Undo();
		}
		if(e.Modifiers == System.Windows.Forms.Keys.Control && e.KeyCode == System.Windows.Forms.Keys.Y)
		{
			ConversationModel.Redo();
		}
	}	
	
}
}
