/*
 * Keeps one row of a sorted list view and one DialogItemModel in step in both directions. When the
 * model changes, the row's subitem texts are rewritten in column order. When a cell is edited in
 * the list view, the value is written back into the model and an undo command is pushed, built
 * from a snapshot and the live model. Selection is mirrored both ways, and the recorded-status
 * cell follows the active language. The constructor subscribes to four events, including a static
 * Settings event, so DetachEventObserver must be called before the row is dropped or the static
 * event keeps this object reachable.
 */
using System;
using System.Windows.Forms;
using RENNOTIX.Tools.Base;
using RENNOTIX.Apps.Sweet.SweetDLL.Core;

namespace RENNOTIX.Apps.Sweet.SweetDLL.ConversationListView {
public class DialogItemListView
{
	private SortedListView.SortedListView.SubitemChangedHandler subitemChangedDelegate;
	private EventHandler dialogItemDelegate;
	private ListViewItemSelectionChangedEventHandler itemSelectionChangedDelegate;
	private ConversationModel conversationModel;
	/// <summary>
	/// Snapshot of the model taken at the last selection or edit; it serves as the "before" state
	/// of each ModifyDialogItemCommand. It starts as a fresh DialogItemModel, so a command pushed
	/// before any selection compares against that empty object.
	/// </summary>
	private DialogItemModel lastDialogItemModel;

	public DialogItemModel DialogItemModel
	{
		get { return dialogItemModel; }
	}

	private DialogItemModel dialogItemModel;
	
	private SortedListView.SortedListView listView;
	private ListViewItem item;
	
	public ListViewItem Item
	{
		get { return item; }
	}
	
	public DialogItemListView(SortedListView.SortedListView mylistView, ListViewItem myItem, ConversationModel parentConversationModel, DialogItemModel model)
	{
		item = myItem;
		listView = mylistView;
		conversationModel = parentConversationModel;
		lastDialogItemModel = new DialogItemModel();
		dialogItemModel = model;
		dialogItemDelegate += OnDialogItemChanged;
		dialogItemModel.DialogItemChanged += dialogItemDelegate;
		
		subitemChangedDelegate += OnSubitemChanged;
		listView.SubitemChanged += subitemChangedDelegate;
		
		itemSelectionChangedDelegate += SelectionChanged;
		((System.Windows.Forms.ListView)listView).ItemSelectionChanged += itemSelectionChangedDelegate;
		
		Settings.ActiveLanguageChanged += OnActiveLanguageChanged;
	}

	public void DetachEventObserver()
	{
		dialogItemModel.DialogItemChanged -= dialogItemDelegate;
		listView.SubitemChanged -= subitemChangedDelegate;
		((System.Windows.Forms.ListView)listView).ItemSelectionChanged -= itemSelectionChangedDelegate;
		Settings.ActiveLanguageChanged -= OnActiveLanguageChanged;
	}

	public bool HasEditorControl(Control control)
	{
		return listView.HasEditorControl(control);
	}

	private void SelectionChanged(object sender, ListViewItemSelectionChangedEventArgs e)
	{
		// Every row's view receives the list's selection events, so only events whose item index
		// matches this row are handled.
		if (e.Item == null || e.Item.Index != item.Index)
		{
			return;
		}
		
		item.Selected = e.IsSelected;
		
		if (e.IsSelected)
		{
			((System.Windows.Forms.ListView)listView).EnsureVisible(item.Index);
		}
		dialogItemModel.SetSelected (e.IsSelected);
		// Refreshing the snapshot here makes the next edit's undo command start from the state at
		// selection time.
		lastDialogItemModel.CopyFrom(dialogItemModel);
	}

	public void RefreshPropertiesThatDependOnDialogItemIndex()
	{
		// Subitems are looked up by key, and a missing column is simply skipped.
		ListViewItem.ListViewSubItem subItem = item.SubItems["Sound File"];
		if (subItem != null)
		{
			subItem.Text = dialogItemModel.SoundFile;
		}
		
		subItem = item.SubItems["Unique ID"];
		if (subItem != null)
		{
			subItem.Text = dialogItemModel.UniqueHumanReadableId;
		}
	}

	private void OnActiveLanguageChanged(object sender, EventArgs args)
	{
		// Only the recorded-status cell depends on the language, and only when that custom column
		// exists.
		string columnKey = ConversationListView.GetColumnKeyForCustomColumnName("IsRecorded");
		if (item.SubItems.ContainsKey(columnKey))
		{
			var subItem = item.SubItems[columnKey];
			UpdateRecordedStatus(subItem);
		}
	}

	private void OnDialogItemChanged(object sender, EventArgs eventArgs)
	{
		// Both casts are used without null checks, so this handler expects to be raised by a
		// DialogItemModel with DialogItemChangedEventArgs.
		var args = eventArgs as DialogItemChangedEventArgs;
		var model = sender as DialogItemModel;
		
		if (args.OnlySelectionChanged)
		{
			if (args.IsSelected != item.Selected)
			{
				item.Selected = args.IsSelected;
			}
			return;
		}
			
			
		// Subitems are written by position, so this order must match the list's column order: for
		// Script conversations, Action, Character, Parenthetical and Sound File first; then one
		// column per supported language, then Unique ID, then the enabled custom columns. For
		// example, a Script with two languages and no custom columns fills indices 0-3, then 4-5,
		// then 6.
		int subItemIndex = 0;
		if (conversationModel.ConversationType == ConversationModel.ConversationTypeEnum.Script)
		{
			item.SubItems[subItemIndex++].Text = model.Action;
			item.SubItems[subItemIndex++].Text = model.CharacterName;
			item.SubItems[subItemIndex++].Text = model.Parenthetical;
			item.SubItems[subItemIndex++].Text = model.SoundFile;
		}
		
		foreach (var translationInfo in conversationModel.ParentScript.SupportedLanguages)
		{
			item.SubItems[subItemIndex++].Text = model.ObtainTranslation(translationInfo.Key);
		}
		
		item.SubItems[subItemIndex++].Text = model.UniqueHumanReadableId;
		
		var parameters = conversationModel.Parameters;
		foreach (var customColumn in conversationModel.ParentScript.CustomColumns)
		{
			// A custom column is shown when its parameter is empty or parses as true. bool.Parse
			// throws on any other text. Only shown columns advance the index.
			if (string.IsNullOrEmpty(parameters.ObtainParameterValue(customColumn.Key)) ||
			    bool.Parse(parameters.ObtainParameterValue(customColumn.Key)))
			{
				if (customColumn.Key == "ActorName")
				{
					string actorName = string.Empty;
					var actor = conversationModel.ParentScript.FindActorForCharacter(model.CharacterName);
					if (actor != null)
					{
						actorName = actor.Name;
					}
					item.SubItems[subItemIndex++].Text = actorName;
				} else if (customColumn.Key == "IsRecorded")
				{
					ListViewItem.ListViewSubItem subItem = item.SubItems[subItemIndex];
					UpdateRecordedStatus(subItem);
					subItemIndex++;
				}
				else
				{
					item.SubItems[subItemIndex++].Text = model.ObtainCustomColumnValue(customColumn.Key);
				}
			}
		}
		conversationModel.Modified = true;
		
		// Auto-append: when the last item gains default-language text, a character, an action or a
		// parenthetical, a new empty item is added, so a blank line stays at the end. NoUpdate
		// turns this off during bulk loads.
		if (!conversationModel.NoUpdate && (model == conversationModel[conversationModel.DialogItemCount-1]))
		{
			if
			(
				!string.IsNullOrEmpty(model.ObtainTranslation(conversationModel.ParentScript.DefaultLanguageCode)) ||
				!string.IsNullOrEmpty(model.CharacterName) ||
				!string.IsNullOrEmpty(model.Action) ||
				!string.IsNullOrEmpty(model.Parenthetical)
			)
			{
				conversationModel.AddNewDialogItem(true);
			}
		}
	}

	/// <summary>
	/// Status is checked for Settings.ActiveLanguageName and shown as "True" on green-yellow or
	/// "False" on dark orange.
	/// </summary>
	private void UpdateRecordedStatus(ListViewItem.ListViewSubItem subItem)
	{
		if (dialogItemModel.IsRecorded(Settings.ActiveLanguageName))
		{
			subItem.Text = "True";
			subItem.BackColor = System.Drawing.Color.GreenYellow; ;
		}
		else
		{
			subItem.Text = "False";
			subItem.BackColor = System.Drawing.Color.DarkOrange;
		}
	}

	public void OnSubitemChanged(ListViewItem myItem, string columnKey)
	{
		// Every row's view receives the list's SubitemChanged event, so rows are matched by
		// reference.
		if (item != myItem)
		{
			//not logic required by this particular dialogitem... continue to next action
			return;
		}
		
		string value = myItem.SubItems[columnKey].Text;
		
		if (columnKey == "Action")
		{
			// The change is measured before assignment, and ForceChanged fires only when the text
			// really differs and is not null.
			bool actionModified = dialogItemModel.Action != value;
			if (value != null)
			{
				dialogItemModel.Action = value;
			}
			if (actionModified && value != null)
			{
				dialogItemModel.ForceChanged();
			}
		} 
		else if (columnKey == "Character")
		{
			// New character names are also added to the static ScriptModel.CharacterCollection
			// shared by all items.
			dialogItemModel.CharacterName = value;
			if (!ScriptModel.CharacterCollection.Contains(value))
			{
				ScriptModel.CharacterCollection.Add(value);
			}
		}
		else if (columnKey == "Parenthetical")
		{
			bool parentheticalModified = dialogItemModel.Parenthetical != value;
			if (value != null)
			{
				dialogItemModel.Parenthetical = value;
			}
			if (parentheticalModified && value != null)
			{
				dialogItemModel.ForceChanged();
			}
		}
		else if (columnKey == "Unique ID")
		{
			// The setter may alter the requested ID, so the cell is rewritten with the value
			// actually stored.
			SetNewUniqueIdAndPreventDuplicates (value);
			myItem.SubItems[columnKey].Text = dialogItemModel.UniqueHumanReadableId;
		}
		else if (ConversationListView.IsTranslationColumn(columnKey))
		{
			var translationKey = ConversationListView.GetTranslationKeyFromColumnKey(columnKey);
			dialogItemModel.AssignTranslation(translationKey, value, Settings.EditMode);
		}
		else if (ConversationListView.IsCustomColumn(columnKey))
		{
			var customColumnName = ConversationListView.GetCustomColumnNameFromColumnKey (columnKey);
			if (columnKey != "ActorName")
			{
				dialogItemModel.AssignCustomColumnValue(customColumnName, value);
			}
		} 

		// Every edit that reaches here, including edits to unrecognised columns, pushes a command
		// from snapshot to current state. Updating the snapshot afterwards lets successive
		// commands chain.
		conversationModel.PushCommand(new ModifyDialogItemCommand(lastDialogItemModel, dialogItemModel));
		lastDialogItemModel.CopyFrom(dialogItemModel);
	}

	/// <summary>
	/// Retries until the setter accepts an ID, appending a two-digit suffix after each
	/// DuplicateUniqueHumanReadableIdException. If "INTRO" is taken it tries "INTRO_01", then
	/// "INTRO_02"; past 99 the suffix grows to three digits.
	/// </summary>
	private void SetNewUniqueIdAndPreventDuplicates(string value)
	{
		bool done = false;
		int idSuffix = 0;
		string computedName = value;
		
		while (!done)
		{
			try
			{
				dialogItemModel.UniqueHumanReadableId = computedName;
				done = true;
			}
			catch(DuplicateUniqueHumanReadableIdException)
			{
				//while it hasn't been successfully set
				idSuffix++;
				computedName = string.Format ("{0}_{1:D2}", value, idSuffix);
			}
		}
	}
}
}
