/*
 * Lets the user collect search locations (the current scene, folders, files or resource ids read
 * from a text file), build a query on one of three panes, and send the results of a scene search
 * into a chosen entity list. Each tagged list view item carries a SearchLocation that is also held
 * in the locations collection; the current-scene item has neither. FindButtonClick validates,
 * builds a SceneSearchOperation from the active pane and locations, runs it against a lazily
 * created DocumentStore and replaces the target list. Named setups are XML strings in
 * searchSetups, persisted through user settings by LoadSettings and SaveSettings. The updating
 * flag silences combo and list view handlers while the code changes those controls itself.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Text;
using System.Windows.Forms;
using System.Xml;
using System.Xml.Serialization;
using RENNOTIX.Base.Model.Progress;
using RENNOTIX.Editor.EntityListModel;
using RENNOTIX.Editor.EntityListWindows;
using RENNOTIX.Editor.Services;
using RENNOTIX.Tools.Base;
using RENNOTIX.Tools.G2Utility;
using RENNOTIX.Tools.Resource;
using RENNOTIX.Tools.SceneSearchEngine;
using RENNOTIX.Tools.Trace;
using RENNOTIX.Tools.UserDialog;
using RENNOTIX.ToolsBase.Controls;
using RENNOTIX.ToolsBase.Docking;
using RENNOTIX.ToolsBase.Model.PluginServices;

namespace RENNOTIX.Editor.SceneSearchService
{
    /// <summary>
    /// Defines the functionality of the window used for searching scenes.
    /// </summary>
    public sealed partial class SceneSearchWindow : DockWindow, IKeyboardShortcutScope
    {
        #region Constants

        /// <summary>
        /// Each user-setting key is this prefix plus one of the keys below; ACTIVE_PANE_KEY is also
        /// the element name for the pane in saved setup XML.
        /// </summary>
        private const string SETTINGS_PREFIX = "SceneSearchWindow.";
        private const string ACTIVE_PANE_KEY = "ActivePane";
        private const string TARGET_WINDOW_KEY = "TargetWindow";
        private const string SEARCH_SETUPS_KEY = "SearchSetups";

        #endregion

        #region Constructors

        /// <summary>
        /// Constructs a <see cref="SceneSearchWindow"/>.
        /// </summary>
        public SceneSearchWindow()
        {
            // Must run first, since the combos, panes and list view used below are created here.
            InitializeComponent();
            Tag = new Tools.G2Utility.WikiHelp.HelpTopic("Scene Searching");
            domService = ServiceManager.Instance.GetServiceInstance<IDOMService>();

            targetWindowCombo.BeginUpdate();
            // One entry per entity list, so combo index i-1 is entity list i-1; with ListCount 3
            // the items are "Send to List 1" to "Send to List 3" at indexes 0 to 2.
            for (int i = 1; i <= Singleton<EntityListManager>.Instance.ListCount; i++)
            {
                targetWindowCombo.Items.Add("Send to List " + i);
            }
            targetWindowCombo.EndUpdate();

            // Root on disc that every added folder or file must lie under, as checked in
            // AddFolderButtonClick and AddFilesButtonClick.
            assemblyPath = Singleton<ResourceDatabase>.Instance.ConvertResourceIDToFilePath(
                RENNOTIX.Tools.G2Utility.ResourceIDExtension.AsResourceID("assembly:/"));

            // The dialogs are kept as fields so each keeps its last folder between uses; Dispose
            // releases them.
            folderDialog = new FolderBrowserDialog {
                Description = "Select an assembly folder to search inside",
                RootFolder = Environment.SpecialFolder.MyComputer,
                SelectedPath = assemblyPath
            };

            openFileDialog = new OpenFileDialog {
                CheckFileExists = true,
                CheckPathExists = true,
                Filter = "Scene files (*.entity;*.template;*.include;*.brick)|*.entity;*.template;*.include;*.brick",
                InitialDirectory = assemblyPath,
                Multiselect = true,
                Title = "Add files to search locations"
            };

            // The Simple tab is selected first, so the active pane matches the visible tab until
            // the user switches.
            activePane = simplePane;

            // A new window starts with the current scene as its only location.
            AddCurrentScene();
        }

        #endregion

        #region Instance fields

        /// <summary>
        /// While set, the setup combo and location selection handlers return at once, so
        /// programmatic changes do not load setups or recompute button states.
        /// </summary>
        private readonly ScopeFlag updating = new ScopeFlag();
        /// <summary>
        /// Holds the SearchLocation of every list item except the current scene; FindButtonClick
        /// takes its search paths from here, not from the list view.
        /// </summary>
        private readonly SearchLocationCollection locations = new SearchLocationCollection();
        /// <summary>
        /// Maps a setup name to the XML written by SaveCurrentSetup; names are matched
        /// case-insensitively everywhere except the exact lookup in
        /// SetupNameComboSelectedIndexChanged.
        /// </summary>
        private readonly Dictionary<string, string> searchSetups = new Dictionary<string, string>();
        private readonly IDOMService domService;
        private FolderBrowserDialog folderDialog;
        private OpenFileDialog openFileDialog;
        private static readonly Color currentSceneForecolor = Color.Blue;
        /// <summary>
        /// Created on the first search and reused by later ones; UpdateLocationListViewItems clears
        /// its brick cache whenever locations change, and OnClosed disposes it.
        /// </summary>
        private DocumentStore documentStore;
        /// <summary>
        /// Both the list text of the current-scene item and its marker in saved setups;
        /// RemoveLocationsButtonClick and LoadSetup recognise the current scene only by this text.
        /// </summary>
        private const string CURRENT_SCENE_TEXT = "(current scene)";
        private readonly string assemblyPath;
        private ISearchWindowPane activePane;

        #endregion

        #region IKeyboardShortcutScope Members

        /// <summary>
        /// Dispatches a keystroke to a window shortcut.
        /// </summary>
        /// <returns>True if the keystroke matches a shortcut and was processed.</returns>
        public bool HandleShortcutKey(Keys keys)
        {
            // Escape is reported as handled with no action taken; every other key is left to other
            // handlers.
            if (keys == Keys.Escape) return true;
            return false;
        }

        /// <summary>
        /// Only key-down events are requested (see SupportedEvents); repeat count and prior state
        /// do not matter.
        /// </summary>
        public bool HandleShortcutKeyDown(Keys keys, int repeatCount, bool wasKeyDown)
        {
            return HandleShortcutKey(keys);
        }

        public bool HandleShortcutKeyUp(Keys keys)
        {
            return false;
        }

        public KeyboardShortcutScopeEventType SupportedEvents
        {
            get { return KeyboardShortcutScopeEventType.eKEY_DOWN; }
        }

        #endregion

        #region Overrides
        /// <summary>
        /// Starts a search when the Return key is pressed.
        /// </summary>
        /// <returns>True if the key was processed.</returns>
        /// <seealso cref="ProcessDialogKey"/>
        protected override bool ProcessDialogKey(Keys keyData)
        {
            // Return starts a search only while the Search button is enabled; otherwise normal
            // dialog-key handling applies.
            if (keyData == Keys.Return && findButton.Enabled)
            {
                findButton.PerformClick();
                return true;
            }
            return base.ProcessDialogKey(keyData);
        }
        #endregion

        #region Control event handlers

        private void UpdateLocationsColumnWidth()
        {
            // Sizes the column to its content, then widens it to fill the view minus 6 pixels;
            // with a client width of 463 and content of 200 the column becomes 457.
            locationColumnHeader.AutoResize(ColumnHeaderAutoResizeStyle.ColumnContent);
            if (locationColumnHeader.Width < locationsListView.ClientSize.Width - 6)
            {
                locationColumnHeader.Width = locationsListView.ClientSize.Width - 6;
            }
        }

        private void locationsListView_SizeChanged(object sender, EventArgs e)
        {
            UpdateLocationsColumnWidth();
        }

        private void ClearButtonClick(object sender, EventArgs e)
        {
            // Inside updating so clearing the combo neither loads a setup nor recomputes buttons;
            // the button states are set explicitly below.
            using (updating.Set())
            {
                setupNameCombo.Text = "";
                setupNameCombo.SelectedIndex = -1;

                locationsListView.Items.Clear();
                locations.Clear();

                addCurrentSceneButton.Enabled = true;
                addFolderButton.Enabled = true;
                removeLocationsButton.Enabled = false;
                saveSetupButton.Enabled = false;
                deleteSetupButton.Enabled = false;

                simplePane.Clear();
                advancedPane.Clear();
                expressionPane.Clear();

                // Re-adding the current scene returns the window to the same state as a new one.
                AddCurrentScene();
            }
        }

        private void SaveSetupButtonClick(object sender, EventArgs e)
        {
            // Saving needs the same checks as a search: at least one location and a valid query on
            // the active pane.
            if (!ValidateSearch())
                return;

            string setupName = setupNameCombo.Text.Trim();

            // If it already exists, confirm overwrite.
            foreach (string existing in searchSetups.Keys)
            {
                // An existing name differing only in case counts as the same setup; on
                // confirmation it is removed and re-added with the new spelling.
                if (existing.Equals(setupName, StringComparison.InvariantCultureIgnoreCase))
                {
                    DialogQuestion dialog = new DialogQuestion(
                        "Confirm overwrite",
                        "Overwrite existing search setup \"" + existing + "\"?",
                        DialogQuestion.YesNo,
                        DialogQuestion.Yes);
                    if (dialog.Buttons[Dialog.Ask(dialog)] != DialogQuestion.Yes)
                        return;

                    searchSetups.Remove(existing);
                    // Inside updating so removing the item does not trigger a setup load.
                    using (updating.Set())
                    {
                        setupNameCombo.Items.Remove(existing);
                    }
                    break;
                }
            }

            // Writes the XML, stores it under the name and puts the name back into the combo.
            SaveCurrentSetup(setupName);

            Dialog.ShowInformation("Current search setup saved.");
        }

        private void DeleteSetupButtonClick(object sender, EventArgs e)
        {
            string setupName = setupNameCombo.Text.Trim();

            DialogQuestion dialog = new DialogQuestion(
                "Confirm delete",
                "Delete search setup \"" + setupName + "\"?",
                DialogQuestion.YesNo,
                DialogQuestion.Yes);
            if (dialog.Buttons[Dialog.Ask(dialog)] != DialogQuestion.Yes) return;

            // Finds the stored spelling of the name; if none matches, the typed name is used and
            // Remove does nothing.
            string storedName = searchSetups.Keys.FirstOrDefault(key => key.Equals(setupName, StringComparison.InvariantCultureIgnoreCase)) ?? setupName;
            searchSetups.Remove(storedName);

            // The delete button is enabled only when a stored setup matches the text, and combo
            // items are the stored names, so a match is expected.
            int index = ListUtil.IndexOf(setupNameCombo.Items, item => item.ToString().Equals(setupName, StringComparison.InvariantCultureIgnoreCase));
            G2Debug.Assert(index >= 0);

            using (updating.Set())
            {
                setupNameCombo.Items.RemoveAt(index);
            }

            // Set outside updating so TextChanged runs and disables the save and delete buttons
            // for the empty name.
            setupNameCombo.Text = "";
        }

        private void SetupNameComboSelectedIndexChanged(object sender, EventArgs e)
        {
            if (updating) return;

            // Combo items are the dictionary keys, so picking an item yields an existing key; any
            // other text would throw here.
            string setupXml = searchSetups[setupNameCombo.Text];
            LoadSetup(setupXml);
        }

        private void SetupNameComboTextChanged(object sender, EventArgs e)
        {
            if (updating) return;

            string name = setupNameCombo.Text.Trim();
            // Save needs a non-blank name; delete also needs a stored setup with that name in any
            // case.
            saveSetupButton.Enabled = name.Length > 0;
            deleteSetupButton.Enabled = name.Length > 0 && searchSetups.Keys.Where(key => key.Equals(name, StringComparison.InvariantCultureIgnoreCase)).Any();
        }

        private void LocationsListViewItemSelectionChanged(object sender, ListViewItemSelectionChangedEventArgs e)
        {
            if (updating) return;
            
            // Removal is possible only while at least one location is selected.
            removeLocationsButton.Enabled = (locationsListView.SelectedItems.Count > 0);
        }

        private void AddCurrentSceneButtonClick(object sender, EventArgs e)
        {
            AddCurrentScene();
        }

        private void AddCurrentScene()
        {
            ListViewItem item = new ListViewItem(CURRENT_SCENE_TEXT) {
                ForeColor = currentSceneForecolor,
                ImageKey = "CurrentScene"
            };
            // Inserted at the top with no Tag, so it is not part of locations; disabling the
            // button keeps it unique and tells FindButtonClick to search the open document.
            locationsListView.Items.Insert(0, item);
            addCurrentSceneButton.Enabled = false;
            UpdateLocationsColumnWidth();
            locationsListView.Items[0].EnsureVisible();
            locationsListView.Items[0].Selected = true;
        }

        private void AddFolderButtonClick(object sender, EventArgs e)
        {
            if (folderDialog.ShowDialog(this) != DialogResult.OK)
                return;

            string dir = folderDialog.SelectedPath;

            // The path must start with the assembly path and be longer than it, so selecting the
            // assembly folder itself or anything outside it is rejected.
            if (!dir.StartsWith(assemblyPath, StringComparison.InvariantCultureIgnoreCase)
                || dir.Length <= assemblyPath.Length) {
                Dialog.ShowError("Selected folder must be under " + assemblyPath);
                return;
            }

            SearchLocation loc = new SearchLocation(dir);
            locations.Add(loc);

            ListViewItem item = new ListViewItem(dir) { ImageKey = "Folder", Tag = loc };
            locationsListView.Items.Add(item);
            // Lets pending messages run before the column width is measured.
            Application.DoEvents();
            UpdateLocationsColumnWidth();
            // A new folder can contain earlier locations, so every item is recoloured and the
            // brick cache cleared.
            UpdateLocationListViewItems();

            item.EnsureVisible();
            item.Selected = true;
        }

        /// <summary>
        /// Greys items whose location lies inside another location and resets the rest; the
        /// current-scene item has no Tag and is skipped.
        /// </summary>
        private void UpdateLocationListViewItems()
        {
            foreach (ListViewItem item in locationsListView.Items)
            {
                SearchLocation loc = item.Tag as SearchLocation;
                if (loc != null) 
                    item.ForeColor = loc.IsIncludedInOtherLocation ? SystemColors.ControlDark : SystemColors.WindowText;
            }
            // The location set has changed, so cached bricks in the store are dropped before the
            // next search.
            if (documentStore != null)
                documentStore.ClearBrickCache();
        }

        private void AddFilesButtonClick(object sender, EventArgs e)
        {
            if (openFileDialog.ShowDialog(this) == DialogResult.OK)
            {
                // Collects one line per rejected file so all rejections are shown in a single
                // warning after the loop.
                StringBuilder sb = new StringBuilder();
                locationsListView.BeginUpdate();
                foreach (string file in openFileDialog.FileNames)
                {
                    string f = file;
                    bool pathOk = true;
                    if (!f.StartsWith(assemblyPath, StringComparison.InvariantCultureIgnoreCase) 
                        || f.Length <= assemblyPath.Length) 
                    {
                        sb.AppendFormat("File {0} is not under assembly path\n", f);
                        pathOk = false;
                    }

                    if (pathOk)
                    {
                        // The next file dialog opens in the folder of the last accepted file.
                        openFileDialog.InitialDirectory = Path.GetDirectoryName(f);
                        SearchLocation loc = new SearchLocation(f);
                        locations.Add(loc);
                        ListViewItem item = new ListViewItem(f) { 
                            Tag = loc, 
                            ImageKey = loc.IsScene ? "File" : "Include",
                            ForeColor = loc.IsIncludedInOtherLocation ? SystemColors.ControlDark : SystemColors.WindowText
                        };
                        locationsListView.Items.Add(item);
                        // Recoloured after each file because a new location can change whether
                        // earlier ones are included in another.
                        UpdateLocationListViewItems();

                        item.EnsureVisible();
                        item.Selected = true;
                    }
                }
                locationsListView.EndUpdate();
                Application.DoEvents();
                UpdateLocationsColumnWidth();
                if (sb.Length > 0) 
                    Dialog.ShowWarning(sb.ToString());
            }
        }

        private void RemoveLocationsButtonClick(object sender, EventArgs e)
        {
            locationsListView.BeginUpdate();
            // Copied first because removing items changes SelectedItems while it is being
            // enumerated.
            List<ListViewItem> selected =
                new List<ListViewItem>(from ListViewItem item in locationsListView.SelectedItems select item);
            foreach (ListViewItem item in selected)
            {
                SearchLocation loc = item.Tag as SearchLocation;
                if (loc != null)
                    locations.Remove(loc);

                // Removing the current scene makes it possible to add it again.
                if (item.Text == CURRENT_SCENE_TEXT)
                    addCurrentSceneButton.Enabled = true;

                locationsListView.Items.Remove(item);
            }
            locationsListView.EndUpdate();
            UpdateLocationListViewItems();

            removeLocationsButton.Enabled = false;
            UpdateLocationsColumnWidth();
        }

        private void LoadLocationsFromListButtonClick(object sender, EventArgs e)
        {
            OpenFileDialog fd = new OpenFileDialog();
            if (fd.ShowDialog() != DialogResult.OK) return;

            // Each line is taken as a resource id and turned into a file path; unlike the other
            // add paths, no assembly-path check is made here.
            string[] lines = File.ReadAllLines(fd.FileName);
            foreach (string line in lines)
            {
                string path = Singleton<ResourceDatabase>.Instance.ConvertResourceIDToFilePath(new ResourceID(line));
                SearchLocation loc = new SearchLocation(path);
                locations.Add(loc);
                ListViewItem item = new ListViewItem(path) {
                    Tag = loc,
                    ImageKey = loc.IsScene ? "File" : "Include",
                    ForeColor = loc.IsIncludedInOtherLocation ? SystemColors.ControlDark : SystemColors.WindowText
                };
                locationsListView.Items.Add(item);

                item.EnsureVisible();
                item.Selected = true;
            }
            UpdateLocationListViewItems();
            UpdateLocationsColumnWidth();
        }

        private bool ValidateSearch()
        {
            // Counts list items, so the current scene alone is enough to pass this check.
            if (locationsListView.Items.Count == 0)
            {
                Dialog.ShowError("First specify the search locations!");
                return false;
            }

            // A pane with no logic cannot produce a search.
            IEntitySearchLogic logic = activePane.SearchLogic;
            if (logic == null)
            {
                Dialog.ShowError("This pane is still under construction, you can not initiate a search from here.");
                return false;
            }

            string msg;
            if (!logic.Validate(out msg))
            {
                Dialog.ShowError(msg);
                return false;
            }

            return true;
        }

        private void FindButtonClick(object sender, EventArgs e)
        {
            if (!ValidateSearch()) return;

            SceneSearchOperation searchOperation = new SceneSearchOperation {
                Name = activePane.PaneName,
                Comments = "",
                SearchLogic = activePane.SearchLogic
            };

            // A disabled add button means the current-scene item is in the list, so the open
            // document is searched too.
            if (!addCurrentSceneButton.Enabled)
                searchOperation.CurrentDocument = domService.CurrentDocument;

            searchOperation.Locations = locations.GetFilteredPathList();

            EntitySearchResult result;

            // The progress log window and progress scope stay open only for the search and are
            // closed even if it throws.
            using (ProgressLogWindow.ShowIfHidden(FindForm()))
            using (Progress.Start("Scene searching", 0, 1))
            {
                // The store is created once and kept, so later searches reuse loaded documents
                // until locations change or the window closes.
                if (documentStore == null)
                {
                    documentStore = new DocumentStore();
                }
                result = SceneSearcher.Search(searchOperation, documentStore, deepSearchCheckbox.Checked);
            }

            // Errors are traced one by one but do not stop the results from being sent to the
            // list.
            if (!result.Errors.IsEmpty())
            {
                foreach (var message in result.Errors)
                {
                    TraceSink.TraceError("SceneSearch", message.ToString());
                }
            }

            // Replaces the chosen entity list with the converted results and brings its window
            // forward.
            int listIndex = TargetWindowIndex;
            Singleton<EntityListManager>.Instance.SetList(
                listIndex,
                SceneSearchService.ConvertSearchResultToEntityListItems(result));
            Singleton<EntityListWindowManager>.Instance.ActivateWindow(listIndex);
        }

        private void panesTabControl_SelectedIndexChanged(object sender, EventArgs e)
        {
            if (panesTabControl.SelectedTab == simpleTabPage)
                SetActivePane(simplePane);
            else if (panesTabControl.SelectedTab == advancedTabPage)
                SetActivePane(advancedPane);
            else if (panesTabControl.SelectedTab == expressionTabPage)
                SetActivePane(expressionPane);
        }

        /// <summary>
        /// Returns null when the pane's query does not validate, so an invalid query is never
        /// carried to another pane.
        /// </summary>
        private static IEntitySearchExpression GetExpressionFromPane(ISearchWindowPane pane)
        {
            string msg;
            IEntitySearchLogic logic = pane.SearchLogic;
            if (!logic.Validate(out msg))
                return null;

            return logic.CreateSearchExpression();
        }

        /// <summary>
        /// Names match PaneName values written by SaveCurrentSetup and SaveSettings; unknown names
        /// leave the pane unchanged.
        /// </summary>
        private void SelectPane(string paneName)
        {
            switch (paneName)
            {
                case "Simple":
                    // Changing the tab raises SelectedIndexChanged, which already switches the
                    // pane; the explicit call covers the case where the tab was already selected
                    // and no event fires.
                    panesTabControl.SelectedTab = simpleTabPage;
                    SetActivePane(simplePane);
                    break;

                case "Advanced":
                    panesTabControl.SelectedTab = advancedTabPage;
                    SetActivePane(advancedPane);
                    break;

                case "Expression":
                    panesTabControl.SelectedTab = expressionTabPage;
                    SetActivePane(expressionPane);
                    break;

                default:
                    G2Debug.Fail("Unknown search pane: " + paneName);
                    break;
            }

            // Repaints so the restored tab and pane show at once.
            panesTabControl.Refresh();
            ((Control)activePane).Refresh();
        }

        private void SetActivePane(ISearchWindowPane pane)
        {
            // A query is carried over only between the Advanced and Expression panes; switching to
            // or from Simple keeps each pane's own content.
            if (activePane == advancedPane && pane == expressionPane)
            {
                IEntitySearchExpression expr = GetExpressionFromPane(advancedPane);
                if (expr != null)
                    expressionPane.SetExpression(expr);
            }
            else if (activePane == expressionPane && pane == advancedPane)
            {
                IEntitySearchExpression expr = GetExpressionFromPane(expressionPane);
                if (expr != null)
                    advancedPane.SetExpression(expr);
            }

            // Set after the conversion above, which needs to know the pane being left.
            activePane = pane;
        }

        #endregion Event handlers

        #region Instance methods

        /// <summary>
        /// Restore the state of the window from a saved search setup.
        /// </summary>
        private void LoadSetup(string setupXml)
        {
            // DTD processing is prohibited and no resolver is set, so the stored XML cannot pull
            // in outside content.
            using (StringReader sr = new StringReader(setupXml))
            using (XmlTextReader reader = new XmlTextReader(sr) { DtdProcessing = DtdProcessing.Prohibit, XmlResolver = null })
            {
                // Elements must come in the order SaveCurrentSetup writes them: Locations,
                // ActivePane, LogicType, TargetWindowIndex, then the logic's own XML.
                reader.ReadStartElement("SearchSetup");

                addCurrentSceneButton.Enabled = true;
                removeLocationsButton.Enabled = false;

                locationsListView.BeginUpdate();
                locationsListView.Items.Clear();
                locations.Clear();
                reader.ReadStartElement("Locations");
                while (reader.IsStartElement("Location"))
                {
                    string path = reader.ReadElementString("Location");
                    ListViewItem item = new ListViewItem(path);

                    // The current-scene item is restored with its colour and icon and disables its
                    // add button; .entity and .template paths get the file icon and all other
                    // paths the folder icon.
                    if (path == CURRENT_SCENE_TEXT)
                    {
                        addCurrentSceneButton.Enabled = false;
                        item.ForeColor = currentSceneForecolor;
                        item.ImageKey = "CurrentScene";
                    }
                    else if (path.EndsWith(".entity", StringComparison.InvariantCultureIgnoreCase) ||
                        path.EndsWith(".template", StringComparison.InvariantCultureIgnoreCase))
                    {
                        item.ImageKey = "File";
                    }
                    else
                    {
                        item.ImageKey = "Folder";
                    }

                    // As in AddCurrentScene, the current scene gets no SearchLocation.
                    if (path != CURRENT_SCENE_TEXT)
                    {
                        SearchLocation loc = new SearchLocation(path);
                        locations.Add(loc);
                        item.Tag = loc;
                    }

                    locationsListView.Items.Add(item);
                }
                reader.ReadEndElement();
                locationsListView.EndUpdate();
                UpdateLocationListViewItems();

                // The pane is switched first, so the logic type below is compared with the newly
                // selected pane.
                SelectPane(reader.ReadElementString(ACTIVE_PANE_KEY));

                string logicType = reader.ReadElementString("LogicType");
                if (logicType != activePane.SearchLogic.GetType().FullName)
                {
                    Dialog.ShowError(this, string.Format(
                        "Invalid search logic found in saved search setup:\n{0} expected but\n{1} found.",
                        activePane.SearchLogic.GetType().FullName, logicType));
                    // On a mismatch, locations and pane stay as loaded but the target list and
                    // query are not restored.
                    return;
                }

                // A stored index outside the combo range falls back to the first list; non-numeric
                // text throws.
                int index = int.Parse(reader.ReadElementString("TargetWindowIndex"));
                if (index >= 0 && index < targetWindowCombo.Items.Count)
                    TargetWindowIndex = index;
                else
                    TargetWindowIndex = 0;

                ((IXmlSerializable)activePane.SearchLogic).ReadXml(reader);
                // The pane's logic has just been filled from XML, and the pane is told so through
                // LogicUpdated.
                activePane.LogicUpdated();

                reader.ReadEndElement();
            }
        }

        /// <summary>
        /// Saves the current search setup.
        /// </summary>
        private void SaveCurrentSetup(string name)
        {
            using (StringWriter sw = new StringWriter())
            using (XmlTextWriter writer = new XmlTextWriter(sw))
            {
                writer.WriteStartElement("SearchSetup");

                writer.WriteStartElement("Locations");
                // List item texts are written, so the current scene is stored as its marker text.
                foreach (var item in locationsListView.Items.Cast<ListViewItem>())
                {
                    writer.WriteElementString("Location", item.Text);
                }
                writer.WriteEndElement();

                writer.WriteElementString(ACTIVE_PANE_KEY, activePane.PaneName);
                writer.WriteElementString("LogicType", activePane.SearchLogic.GetType().FullName);
                writer.WriteElementString("TargetWindowIndex", TargetWindowIndex.ToString());

                ((IXmlSerializable)activePane.SearchLogic).WriteXml(writer);

                writer.WriteEndElement();

                // Flushed so the StringWriter holds the whole document before ToString.
                writer.Flush();
                sw.Flush();

                string setupXml = sw.ToString();
                // Overwrites any entry with the exact same name; SaveSetupButtonClick has already
                // removed a case variant.
                searchSetups[name] = setupXml;
                using (updating.Set())
                {
                    // The combo is sorted, so the name lands in alphabetical order; setting Text
                    // inside updating avoids reloading the setup just saved.
                    setupNameCombo.Items.Add(name);
                    setupNameCombo.Text = name;
                }
            }
        }

        internal void LoadSettings()
        {
            IUserSettingsService settingsService = ServiceManager.Instance.GetServiceInstance<IUserSettingsService>();

            string activePane;
            // Restores the pane that was active when settings were last saved.
            if (settingsService.UserSettings.TryGetSetting(SETTINGS_PREFIX + ACTIVE_PANE_KEY, out activePane))
            {
                SelectPane(activePane);
            }

            string dictionary;
            if (settingsService.UserSettings.TryGetSetting(SETTINGS_PREFIX + SEARCH_SETUPS_KEY, out dictionary))
            {
                searchSetups.LoadFromXml(dictionary, SEARCH_SETUPS_KEY);
            }
            // Inside updating so filling the combo does not load a setup.
            using (updating.Set())
            {
                setupNameCombo.BeginUpdate();
                setupNameCombo.Items.AddRange(searchSetups.Keys.ToArray());
                setupNameCombo.Text = "";
                setupNameCombo.EndUpdate();
            }

            int targetWindow;
            // The saved index is clamped to the current number of lists; with 3 lists a saved 5
            // becomes 2 and a saved -1 becomes 0.
            if (settingsService.UserSettings.TryGetSetting(SETTINGS_PREFIX + TARGET_WINDOW_KEY, out targetWindow))
                TargetWindowIndex = Math.Max(0, Math.Min(Singleton<EntityListManager>.Instance.ListCount - 1, targetWindow));
            else
                TargetWindowIndex = 0;
        }

        /// <summary>
        /// Saves the active pane, target list and all named setups; it also runs on every change of
        /// the target combo.
        /// </summary>
        internal void SaveSettings()
        {
            IUserSettingsService settingsService = ServiceManager.Instance.GetServiceInstance<IUserSettingsService>();

            if (activePane != null)
                settingsService.UserSettings.SetUserSetting(SETTINGS_PREFIX + ACTIVE_PANE_KEY, activePane.PaneName);

            settingsService.UserSettings.SetUserSetting(SETTINGS_PREFIX + TARGET_WINDOW_KEY, TargetWindowIndex);
            settingsService.UserSettings.SetUserSetting(SETTINGS_PREFIX + SEARCH_SETUPS_KEY, searchSetups.ToXmlString(SEARCH_SETUPS_KEY));
        }

        #endregion

        #region Private properties

        /// <summary>
        /// Equals the entity list index because the combo holds one item per list in order; setting
        /// it raises SelectedIndexChanged, which saves settings when the value changes.
        /// </summary>
        private int TargetWindowIndex {
            get { return targetWindowCombo.SelectedIndex; }
            set { targetWindowCombo.SelectedIndex = value; }
        }

        #endregion

        #region Overrides of DockWindow

        /// <summary>
        /// Called when the <see cref="DockWindow"/> has been closed.
        /// </summary>
        public override void OnClosed(EventArgs e)
        {
            // Released when the window closes; a later search would create a new store.
            if (documentStore != null) documentStore.Dispose();
            documentStore = null;
        }

        #endregion

        private void targetWindowCombo_SelectedIndexChanged(object sender, EventArgs e)
        {
            // Every change of target list saves all settings, which is why LoadSettings reads the
            // setups before setting the target index.
            SaveSettings();
        }
    }
}
