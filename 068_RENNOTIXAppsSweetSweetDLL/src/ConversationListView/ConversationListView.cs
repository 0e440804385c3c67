/*
 * Shows one conversation's dialog lines as a dockable, editable grid. Each dialog item gets one
 * row, with columns for the Script fields, every supported language, the unique ID and the visible
 * custom columns. The constructor builds the columns, restores any saved column order and calls
 * ReloadData, which turns model items into rows through InsertNewItem. Each row is paired with a
 * DialogItemListView at the same index in dialogItemViews, and the model's insert and delete
 * events keep rows and views in step until OnClosed unsubscribes. Find, replace and value
 * assignment edit row cells directly, then call OnSubitemChanged on every view while the model's
 * NoUpdate flag is raised. The context menu sends delete, cut, copy, paste, new line and approve
 * to the model and its undo stack.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using RENNOTIX.Apps.Sweet.SortedListView;
using RENNOTIX.Apps.Sweet.SweetDLL.Core;
using RENNOTIX.Apps.Sweet.WinFormsUI.Docking;
using RENNOTIX.Tools.Base;
using RENNOTIX.Tools.G2Utility;

namespace RENNOTIX.Apps.Sweet.SweetDLL.ConversationListView {
    public partial class ConversationListView : DockContent {
        /// <summary>
        /// Each of these is both the key and the header text of its column, and the same string
        /// names the matching subitem on every row, so lookups by header and by subitem key both
        /// find it.
        /// </summary>
        public const string SoundFileColumnName = "Sound File";
        public const string UniqueIdColumnName = "Unique ID";
        public const string ActionColumnName = "Action";
        public const string ParentheticalColumnName = "Parenthetical";
        public const string CharacterNameColumnName = "Character";
        /// <summary>
        /// This is the subitem key that AddActorSubItem gives the actor cell, while the constructor
        /// creates that column under the custom-column key built from "ActorName".
        /// </summary>
        public const string ActorNameColumnName = "Actor";
        /// <summary>
        /// These prefixes go in front of a language code or custom column name to form a column
        /// key, so "de" becomes "$TRANSLATION$de"; the static helpers below add, detect and strip
        /// them.
        /// </summary>
        private const string TRANSLATION_MARKER = "$TRANSLATION$";
        private const string CUSTOM_COLUMN_MARKER = "$CUSTOMCOLUMN$";
        private readonly ConversationModel conversationModel;
        /// <summary>
        /// Created with the control and parented to it in the constructor, before any column is
        /// added.
        /// </summary>
        private readonly SortedListView.SortedListView listView = new SortedListView.SortedListView();
        /// <summary>
        /// Holds one view per grid row, at the same index as listView.Items; InsertNewItem,
        /// OnDialogItemDeleted and Clear always change both lists together.
        /// </summary>
        private readonly System.Collections.Generic.List<DialogItemListView> dialogItemViews = new System.Collections.Generic.List<DialogItemListView>();

        public ConversationListView(ConversationModel model) {
            conversationModel = model;
            SuspendLayout();

            //InitializeComponent() does not do the labels columns on the listview
            InitializeComponent();

            // These subscriptions are undone in OnClosed, so the model stops calling into a closed
            // view.
            conversationModel.DialogItemDeleted += OnDialogItemDeleted;
            conversationModel.DialogItemInserted += OnDialogItemInserted;
            listView.Parent = this;
            // Columns must be created in the same order InsertNewItem adds subitems: Script
            // fields, one column per language, Unique ID, then the visible custom columns. A
            // different order would put cells under the wrong headers.
            if (conversationModel.ConversationType == ConversationModel.ConversationTypeEnum.Script) {
                listView.Columns.Add(ActionColumnName, ActionColumnName, 100);
                listView.Columns.Add(CharacterNameColumnName, CharacterNameColumnName, 120);
                listView.Columns.Add(ParentheticalColumnName, ParentheticalColumnName, 100);
                listView.Columns.Add(SoundFileColumnName, SoundFileColumnName, 120);
            }

            // The key is the language code, used in the column key; the value is the display name
            // shown in the header.
            foreach (KeyValuePair<string, string> keyvalue in conversationModel.ParentScript.SupportedLanguages) {
                listView.Columns.Add(
                    GetTranslationColumnKeyForTranslationKey(keyvalue.Key), 
                    "Dialog (" + keyvalue.Value + ")",
                    150);
            }

            listView.Columns.Add(UniqueIdColumnName, UniqueIdColumnName, 100);

            var conversationParameters = conversationModel.Parameters;
            foreach (var kvp in conversationModel.ParentScript.CustomColumns) {
                var parameterVisible = conversationParameters.ObtainParameterValue(kvp.Key);
                // A custom column is shown when its parameter is missing or empty or parses as
                // true. bool.Parse accepts only true or false in any letter case, so other text
                // throws here. InsertNewItem repeats the same test, so each row gets cells for
                // exactly the shown columns.
                if (string.IsNullOrEmpty(parameterVisible) || bool.Parse(parameterVisible)) {
                    listView.Columns.Add(GetColumnKeyForCustomColumnName(kvp.Key), kvp.Value, 150);
                }
            }
            // Called only after every column exists, so comparers can cover all of them.
            listView.SetListComparers();
            listView.HideSelection = false;
            listView.Dock = DockStyle.Fill;
            listView.MultiSelect = true;
            listView.Show();

            // The ColumnMoved handler persists the new order, which the constructor reads back
            // below on the next open.
            listView.KeyDown += TextBoxKeyDown;
            listView.MouseDown += OnEventListView_MouseDown;
            listView.ColumnMoved += listView_ColumnReordered;

            // A null order means none was saved, and the creation order stays.
            if (conversationParameters.GetColumnOrder() != null) {
                listView.SetColumnOrder(conversationParameters.GetColumnOrder());
            }
           
            // Rows are loaded before ResumeLayout, so the columns and all rows are laid out in a
            // single pass.
            ReloadData();
            ResumeLayout();
        }

        public SortedListView.SortedListView ListView {
            get { return listView; }
        }

        public ConversationModel ConversationModel {
            get { return conversationModel; }
        }

        /// <summary>
        /// Returns the first selected row's model in display order, or null when nothing is
        /// selected; the delete and new line handlers pass it to the model as it is.
        /// </summary>
        private DialogItemModel SelectedItem {
            get { return SelectedItems.FirstOrDefault(); }
        }

        /// <summary>
        /// Walks dialogItemViews in row order, so selected models come back in display order; views
        /// without a model are skipped.
        /// </summary>
        private IEnumerable<DialogItemModel> SelectedItems {
            get {
                return dialogItemViews.Where(d => d.Item.Selected && !(null == d.DialogItemModel))
                                        .Select(d => d.DialogItemModel);
            } 
        }

        /// <summary>
        /// Uses Contains, not a prefix check, so the marker is found anywhere in the key.
        /// </summary>
        public static bool IsTranslationColumn(string columnKey) {
            return columnKey.Contains(TRANSLATION_MARKER);
        }

        public static string GetTranslationColumnKeyForTranslationKey(string languageKey) {
            return TRANSLATION_MARKER + languageKey;
        }

        /// <summary>
        /// Replace removes every occurrence, so "$TRANSLATION$de" gives "de", and a key without the
        /// marker comes back unchanged.
        /// </summary>
        public static string GetTranslationKeyFromColumnKey(string columnKey) {
            return columnKey.Replace(TRANSLATION_MARKER, string.Empty);
        }

        public static bool IsCustomColumn(string columnKey) {
            return columnKey.Contains(CUSTOM_COLUMN_MARKER);
        }

        public static string GetColumnKeyForCustomColumnName(string customColumnName) {
            return CUSTOM_COLUMN_MARKER + customColumnName;
        }

        public static string GetCustomColumnNameFromColumnKey(string columnKey) {
            return columnKey.Replace(CUSTOM_COLUMN_MARKER, string.Empty);
        }

        /// <summary>
        /// Rebuilds every row from scratch; Clear first drops all rows and detaches every existing
        /// view.
        /// </summary>
        public void ReloadData() {
            Clear();

            // An empty conversation gets one blank line so the grid always has a row to edit.
            // NoUpdate is raised around the add, and the method returns without building any row
            // itself for that line.
            if (conversationModel.DialogItemCount == 0) {
                conversationModel.NoUpdate = true;
                conversationModel.AddNewDialogItem(true); //we always create an empty line
                conversationModel.NoUpdate = false;
                return;
            }


            CreateSubItemsFromModel();

        }

        #region column reordering
        /// <summary>
        /// Stores the display order in the conversation's parameters, which is where the
        /// constructor restores it from.
        /// </summary>
        private void listView_ColumnReordered() {
            ConversationParameters conversationParameters = conversationModel.Parameters;
            int[] order = listView.GetColumnOrder();
            conversationParameters.SaveColumnOrder(order);
        }
        #endregion


        /// <summary>
        /// Moves the selection one row down past the selected run. With rows 1 and 2 of 0..4
        /// selected, row 2 is deselected and row 3 selected, while row 1 stays selected. When the
        /// last row is selected nothing changes.
        /// </summary>
        public void GotoNextItem() {
            if (listView.Items.Count == 0) {
                return;
            }

            ListViewItem prev = null;

            foreach (ListViewItem item in listView.Items) {
                if (item.Selected) {
                    prev = item;
                } else if (prev != null) {
                    prev.Selected = false;
                    item.Selected = true;
                    break;
                }
            }

            // With nothing selected, the first row is selected instead.
            if (prev == null) {
                listView.Items[0].Selected = true;
            }
        }

        public void AssignValueInSelectedItem(string columnName, string value) {
            ListViewItem lineToEditInListView = null;

            // Only the first selected row is edited, even when several are selected.
            foreach (ListViewItem item in listView.Items) {
                if (lineToEditInListView == null) {
                    if (item.Selected) {
                        lineToEditInListView = item;
                        break;
                    }
                }
            }

            int index = 0;
            if (lineToEditInListView != null) {
                // Subitems are matched to columns by position and compared by header text, so
                // columnName must be a header such as "Character" or "Dialog (" plus the language
                // name plus ")". Only the first matching column is written.
                foreach (ListViewItem.ListViewSubItem subItem in lineToEditInListView.SubItems) {
                    if ((index < listView.Columns.Count) && (listView.Columns[index].Text == columnName)) {
                        var oldText = subItem.Text;
                        subItem.Text = value;

                        //manually call into all the dialog item views to update the model
                        conversationModel.NoUpdate = true;
                        foreach (var dialogItemView in dialogItemViews) {
                            dialogItemView.OnSubitemChanged(lineToEditInListView, subItem.Name);
                        }
                        conversationModel.NoUpdate = false;

                        // Modified is set only when the text really changed, so assigning the same
                        // value leaves the conversation unmodified.
                        if (oldText != value) {
                            conversationModel.Modified = true;
                        }

                        // Advancing the selection after each write lets repeated calls fill
                        // successive rows.
                        GotoNextItem();
                        break;
                    }

                    ++index;
                }
            }
        }

        /// <summary>
        /// Searches only the rows below the first selected row and moves the selection to the first
        /// row that matches. It doesn't wrap to the top, and the first row is never tested when the
        /// search starts from no selection.
        /// </summary>
        public void FindNext(bool matchCase, bool matchWholeValue, string findValue, bool silent) {
            if (listView.Items.Count == 0) {
                return;
            }

            bool foundLine = false; //we can't stop as soon as the first hit but need to stop when we reach the next item
            ListViewItem previouslySelectedItem = null;
            foreach (ListViewItem item in listView.Items) {
                if (foundLine) {
                    break;
                }
                if (previouslySelectedItem == null) {
                    if (item.Selected) {
                        previouslySelectedItem = item;
                    }
                } else {
                    // Every cell of the row is tested, including non-editable ones; the loop stops
                    // only when the next row begins, so several hits in one row select the same
                    // row again.
                    foreach (ListViewItem.ListViewSubItem subItem in item.SubItems) {
                        if (Utilities.CompareString(subItem.Text, findValue, matchCase, matchWholeValue)) {
                            previouslySelectedItem.Selected = false;
                            item.Selected = true;
                            foundLine = true;
                        }
                    }
                }
            }

            // With no selected row, the first row is selected and the search is run again. Because
            // a selected row now exists, the recursion runs just once more and searches from the
            // second row down.
            if (previouslySelectedItem == null) {
                listView.Items[0].Selected = true;
                FindNext(matchCase, matchWholeValue, findValue, silent);
                return;
            }

            // The message appears only when a start row existed and no row below it matched.
            if (!silent) {
                if (previouslySelectedItem != null && !foundLine) {
                    MessageBox.Show(
                        "Can't find the text : " + Environment.NewLine + " \"" + findValue + "\"", "Find",
                        MessageBoxButtons.OK,
                        MessageBoxIcon.Exclamation,
                        MessageBoxDefaultButton.Button1,
                        0);
                }
            }
        }

        /// <summary>
        /// Selects only the row at index and deselects all others; an index at or past the row
        /// count leaves the selection unchanged.
        /// </summary>
        public void SelectItem(int index) {
            if (index < listView.Items.Count) {
                foreach (ListViewItem item in listView.Items) {
                    if (listView.Items[index] == item) {
                        item.Selected = true;
                    } else {
                        item.Selected = false;
                    }
                }
            }
        }

        /// <summary>
        /// Returns early only when both values are null or empty, so an empty find text with a
        /// non-empty replacement still goes on.
        /// </summary>
        public void ReplaceTextInSelectedItem(string findValue, string replaceValue, bool matchCase, bool matchWholeValue) {
            if (findValue == replaceValue && (string.IsNullOrEmpty(findValue))) {
                return;
            }

            if (listView.Items.Count == 0) {
                return;
            }

            ListViewItem lineToEditInListView = null;

            foreach (ListViewItem item in listView.Items) {
                if (lineToEditInListView == null) {
                    if (item.Selected) {
                        lineToEditInListView = item;
                        break;
                    }
                }
            }

            // With nothing selected, the first row becomes the row to edit.
            if (lineToEditInListView == null) {
                listView.Items[0].Selected = true;
                lineToEditInListView = listView.Items[0];
            }

            int index = 0;
            bool atLeastOneReplace = false;
            // A cell is replaced only when its text matches, it has a column, and that column's
            // header is editable.
            foreach (ListViewItem.ListViewSubItem subItem in lineToEditInListView.SubItems) {
                if (Utilities.CompareString(subItem.Text, findValue, matchCase, matchWholeValue) &&
                    (index < listView.Columns.Count) && listView.IsColumnEditable(listView.Columns[index].Text)) {
                    atLeastOneReplace = true;

                    var oldText = subItem.Text;
                    // matchCase picks ordinal or ordinal ignore-case comparison for the
                    // replacement, matching how CompareString was asked to match.
                    subItem.Text = Utilities.Replace(subItem.Text, findValue, replaceValue,
                        matchCase ? StringComparison.Ordinal : StringComparison.OrdinalIgnoreCase);
                    var newText = subItem.Text;

                    //manually call into all the dialog item views to update the model
                    conversationModel.NoUpdate = true;
                    foreach (var dialogItemView in dialogItemViews) {
                        dialogItemView.OnSubitemChanged(lineToEditInListView, subItem.Name);
                    }
                    conversationModel.NoUpdate = false;

                    if (oldText != newText) {
                        conversationModel.Modified = true;
                    }
                } //end if
                ++index;
            }

            // After a replacement, the search moves on silently. When nothing here could be
            // replaced, FindNext runs non-silently, so the user sees a message if there is no
            // further match either.
            if (atLeastOneReplace) {
                FindNext(matchCase, matchWholeValue, findValue, true);
            } else {
                FindNext(matchCase, matchWholeValue, findValue, false);
            }
        }

        /// <summary>
        /// Replaces in every row and column that passes the same match and editability tests as
        /// single replace. affectedValues counts cells, so a row with hits in two columns adds two.
        /// </summary>
        public void ReplaceAll(string findValue, string replaceValue, bool matchCase, bool matchWholeValue) {
            if (findValue == replaceValue && (string.IsNullOrEmpty(findValue))) {
                return;
            }

            int affectedValues = 0;
            foreach (ListViewItem line in listView.Items) {
                int index = 0;
                foreach (ListViewItem.ListViewSubItem subItem in line.SubItems) {
                    if (Utilities.CompareString(subItem.Text, findValue, matchCase, matchWholeValue) &&
                        (index < listView.Columns.Count) && listView.IsColumnEditable(listView.Columns[index].Text)) {
                        subItem.Text = Utilities.Replace(subItem.Text, findValue, replaceValue,
                            matchCase ? StringComparison.Ordinal : StringComparison.OrdinalIgnoreCase);
                        ++affectedValues;

                        //manually call into all the dialog item views to update the model
                        for (int i = 0; i < dialogItemViews.Count; ++i) {
                            dialogItemViews[i].OnSubitemChanged(line, subItem.Name);
                        }
                    } //end if
                    ++index;
                }
            }

            MessageBox.Show(string.Format("{0} lines were affected by the Replace All!", affectedValues), "Information",
                MessageBoxButtons.OK, MessageBoxIcon.Exclamation, MessageBoxDefaultButton.Button1, 0);
        }

        /// <summary>
        /// Rows are removed first, then every view is detached before the list drops them.
        /// </summary>
        public void Clear() {
            listView.Items.Clear();

            for (int i = 0; i < dialogItemViews.Count; ++i) {
                dialogItemViews[i].DetachEventObserver();
            }
            dialogItemViews.Clear();
        }

        protected override void OnClosed(EventArgs e) {
            Clear();
            conversationModel.DialogItemDeleted -= OnDialogItemDeleted;
            conversationModel.DialogItemInserted -= OnDialogItemInserted;
            base.OnClosed(e);
        }

        #region private functions
        //currently only called by CreateSubItemsFromModel, but could be called from several other places
        private void CreateNewSubItem(object sender, EventArgs e) {
            // Any sender that isn't a DialogItemModel comes through as null.
            var dialogItemModel = sender as DialogItemModel;
            InsertNewItem(dialogItemModel);
        }

        /// <summary>
        /// Colours each language cell. White is the default; a dirty translation is Yellow when its
        /// text changed and LightSkyBlue otherwise. A clean translation that is out of date
        /// relative to the approve-to language is Khaki.
        /// </summary>
        private void UpdateLanguageBackColors(DialogItemModel model, ListViewItem item) {
            string approveToLanguage = conversationModel.ParentScript.ApproveToLanguage;
            foreach (string key in conversationModel.ParentScript.SupportedLanguageCodes) {
                string columnKey = GetTranslationColumnKeyForTranslationKey(key);
                // Only languages that actually have a cell on this row are coloured.
                if (item.SubItems.ContainsKey(columnKey)) {
                    Color backColor = Color.White;

                    DialogItemTranslations translations = model.Translations;
                    DialogItemTranslation t = translations[key];
                    ListViewItem.ListViewSubItem subItem = item.SubItems[columnKey];
                    // A missing translation for this language keeps the cell white.
                    if (t != null) {
                        if (t.IsDirty) {
                            backColor = (t.HasChangedText) ? Color.Yellow : Color.LightSkyBlue;
                        } else if (translations.IsOutOfDate(key, approveToLanguage)) {
                            backColor = Color.Khaki;
                        }
                    }

                    subItem.BackColor = backColor;
                }
            }
        }

        /// <summary>
        /// Builds one row from a model item and inserts it at index or at the end. It then inserts
        /// the paired view at the same index and refreshes the index-based properties of the views
        /// after it.
        /// </summary>
        private void InsertNewItem(DialogItemModel dialogItemModel, int? index = null) {
            //Begin/EndUpdate is used to avoid multiple updates and
            //multiple horizontal scrollbar recalculations when lots of SubItems are added
            listView.BeginUpdate();
            // With no index the row goes after the last one, as the model's lines are read in order.
            // Rows after a given index get their index-based properties refreshed further down.
            int realIndex = index.GetValueOrDefault(listView.Items.Count);

            // UseItemStyleForSubItems is turned off so the per-cell BackColor values set below
            // (language states, white custom cells, orange or green IsRecorded) actually show.
            var item = new ListViewItem {UseItemStyleForSubItems = false};
            if (conversationModel.ConversationType == ConversationModel.ConversationTypeEnum.Script) {
                listView.AddSubItem(item, ActionColumnName, dialogItemModel.Action, null);
                listView.AddSubItem(item, CharacterNameColumnName, dialogItemModel.CharacterName, null);
                listView.AddSubItem(item, ParentheticalColumnName, dialogItemModel.Parenthetical, null);
                listView.AddSubItem(item, SoundFileColumnName, dialogItemModel.SoundFile, null);
            }

            foreach (KeyValuePair<string, string> languageKey in conversationModel.ParentScript.SupportedLanguages) {
                string key = languageKey.Key;
                string columnKey = GetTranslationColumnKeyForTranslationKey(key);
                string translation = dialogItemModel.ObtainTranslation(key);

                listView.AddSubItem(item, columnKey, translation, null);
            }
            // Colours are applied once the language cells exist; the DialogItemChanged handler
            // added below applies them again whenever the item changes.
            UpdateLanguageBackColors(dialogItemModel, item);


            // The validator receives this row's model so its own current ID doesn't count as a
            // clash.
            listView.AddSubItem(item, UniqueIdColumnName, dialogItemModel.UniqueHumanReadableId,
                (valueToCheck, alreadyValidatedValues) =>  HumanReadableIdValidator(dialogItemModel, valueToCheck, alreadyValidatedValues)
            );

            //add all the custom columns
            {
                var conversationParameters = conversationModel.Parameters;
                foreach (var kvp in conversationModel.ParentScript.CustomColumns) {
                    var parameterVisible = conversationParameters.ObtainParameterValue(kvp.Key);
                    if (string.IsNullOrEmpty(parameterVisible) || bool.Parse(parameterVisible)) {
                        // ActorName and IsRecorded get dedicated cells and no editor call, while
                        // every other custom column gets a value cell and an editor matched to its
                        // type.
                        if (kvp.Key == "ActorName") {
                            AddActorSubItem(dialogItemModel, item);
                        } else if (kvp.Key == "IsRecorded") {
                            AddIsRecordedSubItem(dialogItemModel, item, kvp);
                        } else {
                            AddCustomValueSubItem(dialogItemModel, kvp, item);
                            SetCustomColumEditorType(kvp);
                        }
                    }
                }
            }

            {
                // now fix the editor
                // i'm not sure why we need to start editors at 1 instead of 0, 
                // but that's what the sortlistview does and seems to work
                item.SubItems.RemoveAt(0); //because our enum is 1 based
                // The cast assumes every remaining subitem carries a SortedListView SubItemInfo
                // tag; a subitem without one would throw here.
                foreach (ListViewItem.ListViewSubItem subItem in item.SubItems) {
                    ((SortedListView.SortedListView.SubItemInfo)subItem.Tag).ColumnIndex -= 1;
                }

                // Editors are looked up by header text, so the language headers are rebuilt
                // exactly as the constructor made them.
                if (conversationModel.ConversationType == ConversationModel.ConversationTypeEnum.Script) {
                    listView.SetEditorForColumn(ActionColumnName, SortedListView.SortedListView.EditorType.Text);
                    listView.SetEditorForColumn(CharacterNameColumnName, SortedListView.SortedListView.EditorType.Text);
                    listView.SetEditorForColumn(ParentheticalColumnName, SortedListView.SortedListView.EditorType.Text);
                    listView.SetEditorForColumn(SoundFileColumnName, SortedListView.SortedListView.EditorType.Text);
                }

                foreach (KeyValuePair<string, string> kvp in conversationModel.ParentScript.SupportedLanguages) {
                    listView.SetEditorForColumn("Dialog (" + kvp.Value + ")", SortedListView.SortedListView.EditorType.Text);
                }

                listView.SetEditorForColumn(UniqueIdColumnName, SortedListView.SortedListView.EditorType.Text);

                // Inserting at the same index in listView.Items and dialogItemViews keeps the two
                // lists parallel; the row's selection is copied from the model.
                listView.Items.Insert(realIndex, item);
                item.Selected = dialogItemModel.IsSelected;
                dialogItemViews.Insert(realIndex, new DialogItemListView(listView, item, conversationModel, dialogItemModel));

                // The handler captures this row, so later changes to the item recolour this row's
                // language cells.
                dialogItemModel.DialogItemChanged += (s, e) => UpdateLanguageBackColors(dialogItemModel, item);

                // finally update the views for dialog item views whose auto asigned labels need updating...
                for (int j = realIndex + 1; j < dialogItemViews.Count; ++j) {
                    var dlgView = dialogItemViews[j];
                    dlgView.RefreshPropertiesThatDependOnDialogItemIndex();
                }
                listView.EndUpdate();
            }
        }

        /// <summary>
        /// Maps the script's column type to an editor: "CheckBox" gives Checkbox, "ComboBox" gives
        /// List, and any other type keeps Text. The editor is registered under the column's header
        /// text.
        /// </summary>
        private void SetCustomColumEditorType(KeyValuePair<string, string> kvp) {
            var editorType = SortedListView.SortedListView.EditorType.Text;

            switch (conversationModel.ParentScript.CustomColumnsTypes[kvp.Key]) {
                case "CheckBox":
                    editorType = SortedListView.SortedListView.EditorType.Checkbox;
                    break;
                case "ComboBox":
                    editorType = SortedListView.SortedListView.EditorType.List;
                    break;
            }

            listView.SetEditorForColumn(kvp.Value, editorType);
            List<string> enumValues;
            // Choice values go to the column's new combo box (another editor takes none), only when
            // the script defines a list for this column.
            if (conversationModel.ParentScript.CustomColumnsEnums.TryGetValue(kvp.Key, out enumValues)) {
                listView.RegisterEditorValues(kvp.Value, enumValues);
            }
        }

        /// <summary>
        /// Fills a custom column from the model's stored value under the marked column key, with an
        /// explicit white background.
        /// </summary>
        private void AddCustomValueSubItem(DialogItemModel dialogItemModel, KeyValuePair<string, string> kvp, ListViewItem item) {
            var value = dialogItemModel.ObtainCustomColumnValue(kvp.Key);
            var columnKey = GetColumnKeyForCustomColumnName(kvp.Key);
            var subItem = listView.AddSubItem(item, columnKey, value, null);
            subItem.BackColor = Color.White;
        }

        /// <summary>
        /// Starts as "False" on DarkOrange, and switches to "True" on GreenYellow when the item is
        /// recorded for Settings.ActiveLanguageName.
        /// </summary>
        private void AddIsRecordedSubItem(DialogItemModel dialogItemModel, ListViewItem item,
            KeyValuePair<string, string> kvp) {
            var subItem = new ListViewItem.ListViewSubItem(
                item,
                false.ToString()) {
                    BackColor = Color.DarkOrange,
                    Name = GetColumnKeyForCustomColumnName(kvp.Key)
                };

            if (dialogItemModel.IsRecorded(Settings.ActiveLanguageName)) {
                subItem.Text = true.ToString();
                subItem.BackColor = Color.GreenYellow;
            }

            listView.AddSubItem(item, subItem, null);
        }

        /// <summary>
        /// The cell stays empty when the line has no character or the script finds no actor for it.
        /// </summary>
        private void AddActorSubItem(DialogItemModel dialogItemModel, ListViewItem item) {
            var value = String.Empty;
            if (dialogItemModel.CharacterName != null) {
                Actor actor = conversationModel.ParentScript.FindActorForCharacter(dialogItemModel.CharacterName);
                if (actor != null) {
                    value = actor.Name;
                }
            }
            listView.AddSubItem(item, ActorNameColumnName, value, null);
        }

        /// <summary>
        /// Returns valueToCheck, or the first free suffixed form of it. The IDs of all other items
        /// plus alreadyValidatedValues count as taken. With "Intro" and "Intro_01" taken, j reaches
        /// 2 and "Intro_02" is returned; from j = 100 the D2 format gives three digits.
        /// </summary>
        private string HumanReadableIdValidator(
            DialogItemModel dialogItemModel,
            string valueToCheck,
            IEnumerable<string> alreadyValidatedValues) {

            var uniqueIds = EnumerableUtil.ToHashSet(
                conversationModel.DialogItems
                    .Where(di => di != dialogItemModel)
                    .Select(di => di.UniqueHumanReadableId));

            uniqueIds.AddRange(alreadyValidatedValues);

            string newValueToCheck = valueToCheck;
            int j = 0;
            while (uniqueIds.Contains(newValueToCheck)) {
                ++j;
                newValueToCheck = string.Format("{0}_{1:D2}", valueToCheck, j);
            }
            return newValueToCheck;
        }

        /// <summary>
        /// Returns the first view whose editor is control, or null when no view owns it.
        /// </summary>
        private DialogItemListView FindDialogItemViewWithEditorControl(Control control) {
            return dialogItemViews.FirstOrDefault(view => view.HasEditorControl(control));
        }

        #endregion

        #region event handlers
        /// <summary>
        /// The row goes in at the model's own index for the item, so the grid order follows the
        /// model's list; the index check is only a debug assertion.
        /// </summary>
        private void OnDialogItemInserted(object sender, DialogItemModel diInserted) {
            int index = conversationModel.GetIndexOfDialogItem(diInserted);
            G2Debug.Assert(index >= 0, "OnItemInserted was passed a dialog item that doesn't exist");
            InsertNewItem(diInserted, index);
        }

        /// <summary>
        /// Removes the row and its paired view, then refreshes every remaining view, since their
        /// indexes may have shifted.
        /// </summary>
        private void OnDialogItemDeleted(object sender, DialogItemModel diDeleted) {
            DialogItemListView diView = 
                dialogItemViews.FirstOrDefault(view => view.DialogItemModel == diDeleted);

            G2Debug.AssertNotNull(diView, "couldn't find view for diDeleted");

            listView.Items.Remove(diView.Item);
            dialogItemViews.Remove(diView);

            foreach (DialogItemListView view in dialogItemViews) {
                view.RefreshPropertiesThatDependOnDialogItemIndex();
            }
        }
        #endregion

        /// <summary>
        /// Create the sublines of serialized data read in from file
        /// </summary>
        private void CreateSubItemsFromModel() {
            // No index is passed, so rows are appended in model order.
            for (int i = 0; i < conversationModel.DialogItemCount; ++i) {
                CreateNewSubItem(conversationModel[i], new EventArgs());
            }

            //We set all the column sizes to maximum
            for (int column = 0; column < listView.Columns.Count; ++column) {
                // A column fits its content only when some non-blank cell is longer in characters
                // than the header, and otherwise fits the header. For header "Actor" (5) and cell
                // "Narrator" (8), ColumnContent is chosen.
                ColumnHeaderAutoResizeStyle resizeStyle = ColumnHeaderAutoResizeStyle.HeaderSize;
                foreach (var view in dialogItemViews) {
                    // Indexing SubItems by column relies on every row having one subitem per
                    // column in creation order.
                    if (!string.IsNullOrWhiteSpace(view.Item.SubItems[column].Text) &&
                        view.Item.SubItems[column].Text.Length > listView.Columns[column].Text.Length) {
                        resizeStyle = ColumnHeaderAutoResizeStyle.ColumnContent;
                    }
                }
                listView.AutoResizeColumn(column, resizeStyle);
            }
        }

        #region ListView events
        private void TextBoxKeyDown(object sender, KeyEventArgs e) {
            // Modifiers must equal Control exactly, so Ctrl+Shift+Z or Ctrl+Alt+Y do nothing here.
            if (e.Modifiers == Keys.Control && e.KeyCode == Keys.Z) {
                conversationModel.Undo();
            }
            if (e.Modifiers == Keys.Control && e.KeyCode == Keys.Y) {
                conversationModel.Redo();
            }
        }

        private void OnEventListView_MouseDown(object sender, MouseEventArgs e) {
            // The menu opens only for a right click that lands on a row.
            if (e.Button == MouseButtons.Right) {
                // Find the item clicked on, if any...
                var info = listView.HitTest(e.X, e.Y);
                if (info.Item != null) {
                    cmsOptions.Show(this, e.X, e.Y);
                }
            }
        }

        /// <summary>
        /// Deletes the first selected line directly, then pushes a command holding the removed item
        /// and its former index onto the undo stack.
        /// </summary>
        private void deleteToolStripMenuItem_Click(object sender, EventArgs e) {
            var diToDelete = SelectedItem;
            int diIndexToDelete = conversationModel.GetIndexOfDialogItem(diToDelete);
            conversationModel.DeleteDialogItem(diIndexToDelete);
            conversationModel.PushCommand(new DeleteDialogItemCommand(conversationModel, diToDelete, diIndexToDelete));
        }

        private void cutToolStripMenuItem_Click(object sender, EventArgs e) {
            // Paste is enabled right away; the Opening handler recomputes the state from the
            // clipboard anyway.
            pasteToolStripMenuItem.Enabled = true;
            conversationModel.CutSelectedDialogItemToClipboard();
        }

        private void copyToolStripMenuItem_Click(object sender, EventArgs e) {
            pasteToolStripMenuItem.Enabled = true;
            conversationModel.CopySelectedDialogItemToClipboard();
        }

        private void pasteToolStripMenuItem_Click(object sender, EventArgs e) {
            conversationModel.PasteItemBeforeSelectedItem();
        }

        private void DialogItemContextMenuStrip_Opening(object sender, CancelEventArgs e) {
            // Recomputed each time the menu opens, so paste follows the model's clipboard rather
            // than any earlier click.
            pasteToolStripMenuItem.Enabled = (!ConversationModel.IsClipboardEmpty);
        }

        private void newLineToolStripMenuItem_Click(object sender, EventArgs e) {
            // The new empty line takes the selected line's index, so it lands above that line,
            // which moves down by one.
            var insertedAt = conversationModel.GetIndexOfDialogItem(SelectedItem);
            var di = new DialogItemModel();
            conversationModel.InsertDialogItem(insertedAt, di);

            // The new line is recorded with the same command type a paste uses, together with its
            // index.
            conversationModel.PushCommand(new PasteDialogItemCommand(conversationModel, di, insertedAt));
        }

        /// <summary>
        /// For each selected line, copies the default-language text into the approve-to language as
        /// a full change.
        /// </summary>
        private void approveToolStripMenuItem_Click(object sender, EventArgs e) {
            foreach (var di in SelectedItems) {
                ScriptModel model = conversationModel.ParentScript;
                di.AssignTranslation(
                    conversationModel.ParentScript.ApproveToLanguage, 
                    di.ObtainTranslation(model.DefaultLanguageCode),
                    DialogItemModel.TranslationEditMode.FullChange);
            }
        }

        #endregion
    }
}
