/*
 * Shows the hits of a ConversationSearcher as rows in a dockable list, and lets the user jump from
 * a hit to its conversation and dialog line. The constructor hooks the searcher's events. A new
 * search empties the list, and each result adds one row whose cells follow the column order that
 * Init builds from the loaded script's languages and custom columns, so Init must run before
 * results arrive. Each row's first cell holds the conversation's full path and its Tag holds the
 * dialog item index; the selection handlers and the public getters read these back. Changing the
 * active language clears the results.
 */
using System;
using RENNOTIX.Apps.Sweet.SweetDLL.Core;
using System.Windows.Forms;
using SysDraw = System.Drawing;
using RENNOTIX.Apps.Sweet.SortedListView;
using RENNOTIX.Apps.Sweet.WinFormsUI.Docking;

namespace RENNOTIX.Apps.Sweet.SweetDLL.SearchView
{
	public class SearchListView : DockContent
	{
		private System.ComponentModel.IContainer components = null;
		/// <summary>
		/// Set once in the constructor, which subscribes to its new-search and result events.
		/// </summary>
		private ConversationSearcher			searcher	= null;
		    
		protected override void Dispose(bool disposing)
		{
			if (disposing && (components != null))
			{
				components.Dispose();
			}
			base.Dispose(disposing);
		}
				
		private void InitializeComponent()
		{
			this.SuspendLayout();
			// 
			// SearchListView
			// 
			this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 15F);
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			this.ClientSize = new System.Drawing.Size(292, 307);
			this.DockAreas = ((RENNOTIX.Apps.Sweet.WinFormsUI.Docking.DockAreas)(((((RENNOTIX.Apps.Sweet.WinFormsUI.Docking.DockAreas.Float | RENNOTIX.Apps.Sweet.WinFormsUI.Docking.DockAreas.DockLeft) 
            | RENNOTIX.Apps.Sweet.WinFormsUI.Docking.DockAreas.DockRight) 
            | RENNOTIX.Apps.Sweet.WinFormsUI.Docking.DockAreas.DockTop) 
            | RENNOTIX.Apps.Sweet.WinFormsUI.Docking.DockAreas.DockBottom)));
            this.Font = new System.Drawing.Font("Arial Unicode MS", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.HideOnClose = true;
            this.Name = "SearchListView";
			this.TabText = "Find Results";
			this.Text = "Find Results";
            this.ResumeLayout(false);

		}

        /// <summary>
        /// Read through the main form on each access, so every member here works on whichever
        /// script is loaded when it runs.
        /// </summary>
        private ScriptModel LoadedScript
        {
            get
            {
                return m_mainForm.LoadedScript;
            }
        }

        private SortedListView.SortedListView listView = new SortedListView.SortedListView();
        private MainForm m_mainForm;
        /// <summary>
        /// Guards Init so the columns are built once; Uninit clears it so the next Init rebuilds
        /// them.
        /// </summary>
        private bool m_initialized;

        public SearchListView(MainForm mainForm, ConversationSearcher searcherRef)
        {
        	InitializeComponent();

        	this.TabText = "Find Results";
            m_mainForm = mainForm;

			searcher										= searcherRef;
			searcher.SearchResultEvent		+= searcher_searchResultEvent;
			searcher.NewSearchEvent			+= searcher_newSearchEvent;

            // Parenting the list to this form puts it on screen; Init later docks it to fill the
            // form.
            listView.Parent                 = this;
            listView.MultiSelect            = false;
            listView.MouseDoubleClick       += listView_MouseDoubleClick;
            listView.SelectedIndexChanged   += listView_SelectedIndexChanged;

            Settings.ActiveLanguageChanged += OnActiveLanguageChanged;
        }

        public void Init()
        {
            if (m_initialized)
                return;

            // Columns are cleared first because Init can run again after Uninit. The five fixed
            // columns must match the first five cells that searcher_searchResultEvent gives each
            // row.
            listView.Columns.Clear();
            listView.Columns.Add("Path", 500);
            listView.Columns.Add("Action", 120);
            listView.Columns.Add("Character", 120);
            listView.Columns.Add("Parenthetical", 120);
            listView.Columns.Add("SoundFile", 120);
            // One dialog column per supported language, labelled by the entry's value; result rows
            // fill these columns in the same enumeration order, looking translations up by the
            // entry's key.
            foreach (var language in LoadedScript.SupportedLanguages)
            {
                listView.Columns.Add(string.Format("Dialog ({0})", language.Value), 150);
            }
            // Custom columns.
            foreach (var customColumn in LoadedScript.CustomColumns)
            {
                // The IsRecorded header names the active language at the time Init runs, because
                // the cell values are computed for that same language setting.
                if (customColumn.Key == "IsRecorded")
                {
                    var columnHead = string.Format(
                        "{0} ({1})",
                        "IsRecorded",
                        Settings.ActiveLanguageName);

                    listView.Columns.Add(columnHead, 150);
                }
                else
                {
                    listView.Columns.Add(customColumn.Value, 150);
                }
            }

            listView.SetListComparers();

            listView.HideSelection = false;
            listView.Dock = DockStyle.Fill;

            m_initialized = true;
        }

        public void Uninit()
        {
            m_initialized = false;
        }

        public void SelectNextItem()
        {
            if (listView.Items.Count == 0)
                return;

            // The loop leaves index at the selected item's position, or at Count when nothing is
            // selected. Example with 3 items: selection at 1 moves to 2; selection at 2, or no
            // selection, gives index >= 2, so selection wraps to item 0. With MultiSelect off,
            // selecting the new item clears the old one.
            var index = 0;
            foreach (ListViewItem item in listView.Items)
            {
                if(item.Selected)
                    break;
                index++;
            }

            if (listView.Items.Count - 1 <= index)
            {
                listView.Items[0].Selected = true;
                return;
            }

            listView.Items[++index].Selected = true;
        }

        public void RemoveSelectedItem()
        {
            if (listView.Items.Count == 0)
                return;

            ListViewItem selectedItem = null;
            var index = 0;
            foreach (ListViewItem item in listView.Items)
            {
                if (item.Selected)
                {
                    selectedItem = item;
                    break;
                }
                index++;
            }
            
            // The next item is picked before removal and wraps to the first when the last item is
            // removed. Example with 3 items: removing index 1 picks the item at 2, which becomes
            // index 1 afterwards. With a single item the pick is the removed item itself, so
            // selection is skipped once the list is empty.
            ListViewItem nextSelectedItem = (listView.Items.Count - 1 <= index)
                ? listView.Items[0] : listView.Items[++index];

            listView.Items.Remove(selectedItem);

            if (listView.Items.Count != 0)
                nextSelectedItem.Selected = true;
        }

        public string GetSelectedItemPath()
        {
            if (listView.Items.Count == 0)
                return string.Empty;

            ListViewItem selectedItem = null;
            foreach (ListViewItem item in listView.Items)
            {
                if (item.Selected)
                {
                    selectedItem = item;
                    break;
                }
            }

            if (selectedItem == null)
                return string.Empty;

            // The first cell is the conversation path, because the result handler drops the
            // default empty sub-item.
            return selectedItem.SubItems[0].Text;
        }

		public int GetSelectedItemDialogItemIndex()
		{
			if (listView.Items.Count == 0)
				return -1;

			ListViewItem selectedItem = null;
			foreach (ListViewItem item in listView.Items)
			{
				if (item.Selected)
				{
					selectedItem = item;
					break;
				}
			}

			if (selectedItem == null)
				return -1;

			// Tag holds the dialog item index stored by searcher_searchResultEvent; -1 is returned
			// when the list is empty or nothing is selected.
			return (int)selectedItem.Tag;
		}

        private void listView_MouseDoubleClick(object sender, MouseEventArgs e)
        {
            // HitTest resolves the clicked row; a double-click on empty space leaves info.Item
            // null, and nothing happens.
            var info = listView.HitTest(e.X, e.Y);
            
            if (info.Item != null)
            {
                var path = info.Item.SubItems[0].Text;
                // Matches the row's path against each conversation's FullPath and stops at the
                // first match.
                for (int j = 0; j < LoadedScript.ConversationCount; ++j)
                {
                    var conversation = LoadedScript[j];
                    if (conversation.FullPath == path)
                    {
                        m_mainForm.CurrentViewChanged(conversation, null);

                        var p = conversation.Parameters;

                        // The conversation's ScriptWriterView parameter, parsed as a bool, decides
                        // whether the line opens in a script-writer view or a list view. In either
                        // case the view is found or created first, and the line is then selected
                        // through the active view of that kind.
                        if (bool.Parse(p.ObtainParameterValue("ScriptWriterView")))
                        {
                            m_mainForm.ViewManager.FindOrCreateScriptView(conversation);
                            if (m_mainForm.ViewManager.ActiveScriptWriterView != null)
                            {
                                m_mainForm.ViewManager.ActiveScriptWriterView.View.SelectDialogItem((int)info.Item.Tag);
                            }
                        }
                        else
                        {
                            m_mainForm.ViewManager.FindOrCreateListView(conversation);
                            if (m_mainForm.ViewManager.ActiveListView != null)
                            {
                                m_mainForm.ViewManager.ActiveListView.SelectItem((int)info.Item.Tag);
                            }
                        }
                        break;
                    }
                }
            }
        }

		private void searcher_newSearchEvent(object sender, EventArgs e)
		{
			Clear(); 
		}
	
		private void searcher_searchResultEvent(object sender, EventArgs e)
		{
			var args = e as SearchResultEventArgs;

			// UseItemStyleForSubItems is off so that the colors set on the IsRecorded cell show
			// instead of the row style.
			ListViewItem lvi				= new ListViewItem();
            lvi.UseItemStyleForSubItems     = false;
			lvi.Tag							= args.DialogItemIndex;

			listView.Items.Add(lvi);

            var dialogitem = args.Conversation[args.DialogItemIndex];
			// Cells are appended in the column order Init builds: the path, the four dialog
			// fields, one translation per language, then the custom columns.
			lvi.SubItems.Add(new ListViewItem.ListViewSubItem(lvi, args.Conversation.FullPath));
			lvi.SubItems.Add(new ListViewItem.ListViewSubItem(lvi, dialogitem.Action));
			lvi.SubItems.Add(new ListViewItem.ListViewSubItem(lvi, dialogitem.CharacterName));
			lvi.SubItems.Add(new ListViewItem.ListViewSubItem(lvi, dialogitem.Parenthetical));
			lvi.SubItems.Add(new ListViewItem.ListViewSubItem(lvi, dialogitem.SoundFile));

            foreach (var language in LoadedScript.SupportedLanguages)
			{
				lvi.SubItems.Add(new ListViewItem.ListViewSubItem(lvi, args.Conversation[args.DialogItemIndex].ObtainTranslation(language.Key)));
			}

			foreach (var customColumn in LoadedScript.CustomColumns)
			{
				// ActorName shows the name of the actor found for the line's character, or an
				// empty cell when no actor is found.
				if (customColumn.Key == "ActorName")
				{
					var aName = string.Empty;
				
					var actor = LoadedScript.FindActorForCharacter(dialogitem.CharacterName);
					if (actor != null)
						aName = actor.Name;
					
					lvi.SubItems.Add(new ListViewItem.ListViewSubItem(lvi, aName));
				}
                else if (customColumn.Key == "IsRecorded")
                {
                    // When the active language is the script's default language the cell reads
                    // n/a; otherwise it shows true or false for that language on a green or red
                    // background.
                    if (Settings.ActiveLanguageCode == LoadedScript.DefaultLanguageCode)
                    {
                        lvi.SubItems.Add(
                            new ListViewItem.ListViewSubItem(
                            lvi, "n/a"));
                    }
                    else
                    {
                        bool isRecorded = dialogitem.IsRecorded(Settings.ActiveLanguageName);
                        string isRecordedAsString = isRecorded ? "true" : "false";

                        var subItem = new ListViewItem.ListViewSubItem(
                            lvi, isRecordedAsString);

                        subItem.ForeColor = System.Drawing.Color.White;
                        subItem.BackColor = isRecorded ? System.Drawing.Color.Green : System.Drawing.Color.Red;

                        lvi.SubItems.Add(subItem);
                    }
                }
				else
				{
					lvi.SubItems.Add(new ListViewItem.ListViewSubItem(lvi, dialogitem.ObtainCustomColumnValue(customColumn.Key)));
				}
			}

            // A new ListViewItem starts with one empty sub-item. Removing it after the others are
            // added makes the path the first sub-item and the item's Text, which the getters and
            // the selection handler read.
            lvi.SubItems.RemoveAt(0);

			TabText = "Find Results (" + listView.Items.Count + "items)";
		}

		private void listView_SelectedIndexChanged(object sender, EventArgs e)
		{
			ListViewItem item;

			if (listView.SelectedItems.Count > 0)
				item = listView.SelectedItems[0];
			else
				return;
			// A single click only switches the main form to the row's conversation; selecting the
			// dialog line itself is left to the double-click handler.
			var path = item.Text;
			for (int j = 0; j < LoadedScript.ConversationCount; j++)
			{
				if (LoadedScript[j].FullPath == path)
				{
					m_mainForm.CurrentViewChanged(LoadedScript[j], null);
					return;
				}
			}
		}

		private void Clear()
		{
			listView.Items.Clear();
			// Resets the item count in the tab title along with the rows.
			TabText = "Find Results (" + listView.Items.Count + "items)";
		}

        private void OnActiveLanguageChanged(
            object sender, EventArgs args)
        {
            // IsRecorded cells depend on the active language, so results built under the old
            // language are dropped.
            Clear();
        }
	}
}
