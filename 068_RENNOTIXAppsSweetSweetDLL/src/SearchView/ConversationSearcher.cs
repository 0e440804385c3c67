/*
 * Searches the dialog items of the script loaded in the main form and can replace text in them.
 * Callers first set the options: search and replacement text, case and whole-value flags,
 * conversation type and column labels. Search then raises NewSearchEvent once and
 * SearchResultEvent for each hit. ReplaceAll and ReplaceOneItem reuse the same options through
 * ReplaceAllOnItem. For each changed conversation they check out its file, then save the script
 * and refresh the solution explorer's Perforce state.
 */
namespace RENNOTIX.Apps.Sweet.SweetDLL.SearchView
{
    using System;
    using System.Globalization;
    using System.Windows.Forms;
    using System.Collections.Generic;
    
    using RENNOTIX.Apps.Sweet.SweetDLL.Core;
    using System.Linq;

    public class ConversationSearcher
    {
        /// <summary>
        /// Source of LoadedScript, which each method reads anew on every call, so the searcher
        /// works on whichever script is loaded at that moment.
        /// </summary>
        private MainForm mainForm;
        /// <summary>
        /// When true, Search reports the items that do not match instead of those that do; the
        /// replace methods do not read it.
        /// </summary>
        private bool reverseFind;
        private bool matchCase;
        private bool matchWholeValue;
        /// <summary>
        /// A null or empty value makes Search report every item of the selected conversations, and
        /// the value "!Empty!" has a special meaning for the Actor custom column.
        /// </summary>
        private string searchString;
        private string replaceString;
        /// <summary>
        /// Either "All", "Custom selection", or a key compared with each conversation's
        /// ConversationTypeKey.
        /// </summary>
        private string conversationType;
        /// <summary>
        /// Column labels to search. Action, Character, Parenthetical and SoundFile are matched
        /// exactly, and any other label is matched by substring against language and custom column
        /// names. Callers fill it through ColumnsName, which returns this list itself.
        /// </summary>
        private List<string> columnsName = new List<string>();
        /// <summary>
        /// Read only when conversationType is "Custom selection", and then it must be non-null
        /// because Contains is called on it.
        /// </summary>
        private List<ConversationModel> specificSearchConversations;

        /// <summary>
        /// Raised once at the start of each Search, before any result, letting listeners clear
        /// earlier results.
        /// </summary>
        public event EventHandler NewSearchEvent;
        /// <summary>
        /// Raised once per reported dialog item, carrying its conversation and its index in that
        /// conversation.
        /// </summary>
        public event EventHandler SearchResultEvent;

        public bool ReverseFind
        {
            get
            {
                return this.reverseFind;
            }

            set
            {
                this.reverseFind = value;
            }
        }

        public bool MatchCase
        {
            get
            {
                return this.matchCase;
            }

            set
            {
                this.matchCase = value;
            }
        }

        public bool MatchWholeValue
        {
            get
            {
                return this.matchWholeValue;
            }

            set
            {
                this.matchWholeValue = value;
            }
        }

        public string SearchString
        {
            get
            {
                return this.searchString;
            }

            set
            {
                this.searchString = value;
            }
        }

        public string ReplaceString
        {
            get
            {
                return this.replaceString;
            }

            set
            {
                this.replaceString = value;
            }
        }

        public string ConversationType
        {
            get
            {
                return this.conversationType;
            }

            set
            {
                this.conversationType = value;
            }
        }

        public List<string> ColumnsName
        {
            get
            {
                return this.columnsName;
            }
        }

        public List<ConversationModel> SpecificSearchConversations
        {
            get
            {
                return this.specificSearchConversations;
            }

            set
            {
                this.specificSearchConversations = value;
            }
        }

        public ConversationSearcher(MainForm mainForm)
        {
            this.mainForm = mainForm;
        }

        /// <summary>
        /// Walks every conversation in script order and every dialog item of each selected one. For
        /// example, with ReverseFind on, an item for which no selected column matches is reported,
        /// and an item with a matching column is not.
        /// </summary>
        public void Search()
        {
            if (this.NewSearchEvent != null)
            {
                this.NewSearchEvent(this, new EventArgs());
            }

            for (int i = 0; i < this.mainForm.LoadedScript.ConversationCount; i++)
            {
                if (this.conversationType == "All" || this.mainForm.LoadedScript[i].ConversationTypeKey == this.conversationType ||
                    (this.conversationType == "Custom selection" && this.SpecificSearchConversations.Contains(this.mainForm.LoadedScript[i])))
                {
                    for (int j = 0; j < this.mainForm.LoadedScript[i].DialogItemCount; j++)
                    {
                        bool searchSuccess = this.IsSearchSuccessfulOnItem(this.mainForm.LoadedScript[i][j]);
                        // Empty search text bypasses the match result, so every item is reported
                        // even when ReverseFind is set.
                        if (string.IsNullOrEmpty(this.searchString) ||
                            (!this.ReverseFind && searchSuccess != false) ||
                            (this.ReverseFind && !searchSuccess))
                        {
                            if (this.SearchResultEvent != null)
                            {
                                this.SearchResultEvent(this, new SearchResultEventArgs(this.mainForm.LoadedScript[i], j));
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Asks for confirmation with Cancel as the default button and does nothing unless OK is
        /// chosen. It then rewrites the selected conversations, shows the count, saves, refreshes
        /// source control state and reruns Search so listeners receive the changed items.
        /// </summary>
        public void ReplaceAll()
        {
            DialogResult dr = MessageBox.Show("Are you sure that you want to replace all occurrences of this string? " +
                "The modified files will be automatically checkouted!",
                "WARNING",
                MessageBoxButtons.OKCancel,
                MessageBoxIcon.Warning,
                MessageBoxDefaultButton.Button2);

            if (dr != DialogResult.OK)
            {
                return;
            }

            this.mainForm.Cursor = Cursors.WaitCursor;
            int affectedFileCount = 0;
            for (int i = 0; i < this.mainForm.LoadedScript.ConversationCount; i++)
            {
                // As in Search, "Custom selection" matches only conversations in SpecificSearchConversations.
                if (this.conversationType == "All" || this.mainForm.LoadedScript[i].ConversationTypeKey == this.conversationType ||
                    (this.conversationType == "Custom selection" && this.SpecificSearchConversations.Contains(this.mainForm.LoadedScript[i])))
                {
                    for (int j = 0; j < this.mainForm.LoadedScript[i].DialogItemCount; j++)
                    {
                        // The count grows once per changed dialog item, and the conversation's
                        // file is checked out for each such item, so two changed items in one
                        // conversation give a count of two.
                        if (this.ReplaceAllOnItem(this.mainForm.LoadedScript[i][j]))
                        {
                            FileManager.CheckoutFile(this.mainForm.LoadedScript[i].FullPath);
                            affectedFileCount++;
                        }
                    }
                }
            }

            this.mainForm.Cursor = Cursors.Default;
            MessageBox.Show(string.Format(
                CultureInfo.InvariantCulture,
                "Replacement done on {0} file(s)!",
                affectedFileCount),
                "Information",
                MessageBoxButtons.OK,
                MessageBoxIcon.Warning,
                MessageBoxDefaultButton.Button1);

            // Saving and refreshing run only after all edits are made; Search then raises
            // NewSearchEvent again followed by fresh results.
            this.mainForm.SaveScriptAsync();
            this.mainForm.SolutionExplorer.FlushCacheAndRefreshPerforce();
            this.Search();
        }

        /// <summary>
        /// Replaces in a single dialog item, located by its conversation's FullPath and its item
        /// index, the pair a SearchResultEventArgs provides. It asks no confirmation, ignores the
        /// conversation type filter and does not rerun Search; index must lie within that
        /// conversation's dialog items.
        /// </summary>
        public void ReplaceOneItem(string fullPath, int index)
        {
            this.mainForm.Cursor = Cursors.WaitCursor;
            int affectedFileCount = 0;
            for (int i = 0; i < this.mainForm.LoadedScript.ConversationCount; i++)
            {
                if (this.mainForm.LoadedScript[i].FullPath == fullPath)
                {
                    if (this.ReplaceAllOnItem(this.mainForm.LoadedScript[i][index]))
                    {
                        FileManager.CheckoutFile(this.mainForm.LoadedScript[i].FullPath);
                        affectedFileCount++;
                    }
                }
            }

            this.mainForm.Cursor = Cursors.Default;

            this.mainForm.SaveScriptAsync();
            this.mainForm.SolutionExplorer.FlushCacheAndRefreshPerforce();
        }

        /// <summary>
        /// Returns true at the first matching column, testing columns in list order; a null Action,
        /// CharacterName, Parenthetical or SoundFile counts as no match for that column.
        /// </summary>
        private bool IsSearchSuccessfulOnItem(DialogItemModel di)
        {
            foreach (string column in this.columnsName)
            {
                if (column == "Action")
                {
                    if (di.Action != null &&
                        Utilities.CompareString(di.Action, this.searchString, this.matchCase, this.matchWholeValue))
                    {
                        return true;
                    }
                }
                else if (column == "Character")
                {
                    if (di.CharacterName != null &&
                        Utilities.CompareString(di.CharacterName, this.searchString, this.matchCase, this.matchWholeValue))
                    {
                        return true;
                    }
                }
                else if (column == "Parenthetical")
                {
                    if (di.Parenthetical != null &&
                        Utilities.CompareString(di.Parenthetical, this.searchString, this.matchCase, this.matchWholeValue))
                    {
                        return true;
                    }
                }
                else if (column == "SoundFile")
                {
                    if (di.SoundFile != null &&
                        Utilities.CompareString(di.SoundFile, this.searchString, this.matchCase, this.matchWholeValue))
                    {
                        return true;
                    }
                }
                else
                {
                    foreach (KeyValuePair<string, string> language in this.mainForm.LoadedScript.SupportedLanguages)
                    {
                        // Substring test: a label matches every supported language whose display
                        // value it contains, so one label can select several languages.
                        if (column.Contains(language.Value) &&
                            Utilities.CompareString(di.ObtainTranslation(language.Key), this.searchString, this.matchCase, this.matchWholeValue))
                        {
                            return true;
                        }
                    }

                    foreach (KeyValuePair<string, string> column_itor in this.mainForm.LoadedScript.CustomColumns)
                    {
                        if (column.Contains(column_itor.Value))
                        {
                            // The actor is not stored on the item but looked up from its character
                            // name.
                            if (column_itor.Value == "Actor")
                            {
                                Actor matchingActor = this.mainForm.LoadedScript.FindActorForCharacter(di.CharacterName);

                                bool found = true;
                                // With search text "!Empty!", an item whose character has no actor
                                // returns true. If an actor exists but its name does not match,
                                // the method returns false at once and skips any later columns.
                                bool isEmpty = this.searchString == "!Empty!";
                                if (matchingActor != null)
                                {
                                    found = false;
                                    if (RENNOTIX.Apps.Sweet.SweetDLL.Core.Utilities.CompareString(matchingActor.Name, this.searchString, this.matchCase, this.matchWholeValue))
                                    {
                                        return true;
                                    }
                                }

                                if (isEmpty)
                                {
                                    return found;
                                }
                            }
                            else
                            {
                                if (Utilities.CompareString(di.ObtainCustomColumnValue(column_itor.Key), this.searchString, this.matchCase, this.matchWholeValue))
                                {
                                    return true;
                                }
                            }
                        }
                    }
                }
            }

            return false;
        }

        /// <summary>
        /// Returns true if at least one selected column was changed. The match test honours
        /// matchCase and matchWholeValue, and the ordinal replacement honours matchCase.
        /// SoundFile and Actor are searchable but never replaced.
        /// </summary>
        private bool ReplaceAllOnItem(DialogItemModel di)
        {
            // Every selected column is visited without early exit, so one item can have several
            // columns rewritten in one call.
            bool result = false;
            var comparison = this.matchCase ? StringComparison.Ordinal : StringComparison.OrdinalIgnoreCase;

            foreach (string column in this.columnsName)
            {
                if (column == "Action")
                {
                    if (di.Action != null &&
                        Utilities.CompareString(di.Action, this.searchString, this.matchCase, this.matchWholeValue))
                    {
                        di.Action = Utilities.Replace(di.Action, this.searchString, this.replaceString, comparison);
                        result = true;
                    }
                }
                else if (column == "Character")
                {
                    if (di.CharacterName != null &&
                        Utilities.CompareString(di.CharacterName, this.searchString, this.matchCase, this.matchWholeValue))
                    {
                        di.CharacterName = Utilities.Replace(di.CharacterName, this.searchString, this.replaceString, comparison);
                        // Enforce character names uppercase
                        di.CharacterName = di.CharacterName.ToUpperInvariant();

                        result = true;
                    }
                }
                else if (column == "Parenthetical")
                {
                    if (di.Parenthetical != null &&
                        Utilities.CompareString(di.Parenthetical, this.searchString, this.matchCase, this.matchWholeValue))
                    {
                        di.Parenthetical = Utilities.Replace(di.Parenthetical, this.searchString, this.replaceString, comparison);
                        result = true;
                    }
                }
                else
                {
                    foreach (KeyValuePair<string, string> language in this.mainForm.LoadedScript.SupportedLanguages)
                    {
                        if (column.Contains(language.Value) &&
                            Utilities.CompareString(di.ObtainTranslation(language.Key), this.searchString, this.matchCase, this.matchWholeValue))
                        {
                            // The value is read again after the match test and written back
                            // through AssignTranslation in FullChange mode.
                            string newTranslation = di.ObtainTranslation(language.Key);
                            newTranslation = Utilities.Replace(newTranslation, this.searchString, this.replaceString, comparison);
                            di.AssignTranslation(language.Key, newTranslation, DialogItemModel.TranslationEditMode.FullChange);
                            result = true;
                        }
                    }

                    foreach (KeyValuePair<string, string> column_itor in this.mainForm.LoadedScript.CustomColumns)
                    {
                        // Actor is excluded, in line with the search, which resolves it through
                        // FindActorForCharacter rather than the item's custom column value.
                        if (column.Contains(column_itor.Value) && 
                            column_itor.Value != "Actor" &&
                            Utilities.CompareString(di.ObtainCustomColumnValue(column_itor.Key), this.searchString, this.matchCase, this.matchWholeValue))
                        {
                            string newTranslation = di.ObtainCustomColumnValue(column_itor.Key);
                            newTranslation = Utilities.Replace(newTranslation, this.searchString, this.replaceString, comparison);
                            di.AssignCustomColumnValue(column_itor.Key, newTranslation);
                            result = true;
                        }
                    }
                }
            }

            return result;
        }
    }
}
