/*
 * Wraps a TreeViewAdv with a filter combo box, a virtual result list and a view-mode menu, moving
 * the tree into the lower split panel on attach. Entering a filter runs ISearchTreeModel.Search
 * synchronously; its callback appends TreePath batches to resultList, pumps UI messages and hands
 * back abortSearch as the cancel flag. That message pumping lets UpdateSearch be re-entered during
 * a search, which then only requests an abort and a restart that runs after Search returns.
 * Selecting or dragging result rows acts on the matching tree nodes, and view mode and filters
 * persist per tree name in user settings.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;
using Aga.Controls.Tree;
using RENNOTIX.Editor.Services;
using RENNOTIX.Editor.TreeViewExt.Properties;
using RENNOTIX.Tools.ActionSystem;
using RENNOTIX.Tools.Base;
using RENNOTIX.Tools.G2Utility;
using RENNOTIX.ToolsBase.Controls;
using TreeView=Aga.Controls.Tree.TreeViewAdv;
using ContextMenu=System.Windows.Forms.ContextMenu;

namespace RENNOTIX.Editor.TreeViewExt
{
    /// <summary>
    /// Extendentiation of the Aga.Controls.Tree.TreeViewAdv.
    /// </summary>
    /// <remarks>
    /// The TreeViewExtend makes some demands concerning the TreeViewModel used
    /// with the tree-view property.
    /// Tree models must be derived from <see cref="ISearchTreeModel"/>.
    /// </remarks>
    public partial class TreeViewExtend : UserControl
    {
        #region ViewMode enum

        private enum ViewMode { Split, Auto, Flat }

        #endregion

        /// <summary>
        /// Starts as Split until LoadSettings restores a stored mode; the menu handlers change it
        /// through UpdateViewMode.
        /// </summary>
        private ViewMode viewMode = ViewMode.Split;
        private TreeView treeView;
        private ISearchTreeModel treeModel;
        private IUserSettingsService userSettingsService;
        private bool disposed = false;
        private string searchPattern;
        /// <summary>
        /// searchRunning, abortSearch and restartSearch coordinate re-entrant calls: a nested
        /// UpdateSearch sets both abort flags, the search callback returns abortSearch to the
        /// model, and the outer call restarts only when both are still set.
        /// </summary>
        private bool searchRunning = false;
        private bool abortSearch = false;
        private bool restartSearch = false;
        private bool includeRootInPath = false;
        private readonly ObservableList<TreePath> resultList = new ObservableList<TreePath>();
        /// <summary>
        /// While this flag is set, OnSearchSelect returns at once, so clearing the result list does
        /// not push a selection change into the tree.
        /// </summary>
        private readonly ScopeFlag clearingSearchResults = new ScopeFlag();
        private bool instantSearch = true;
        /// <summary>
        /// Upper bound on remembered filters; AddSearchFilter drops the oldest entries beyond it.
        /// </summary>
        private int MAX_SAVED_SEARCHES = 12;

        public TreeViewExtend(IUserSettingsService userSettingsService)
        {
            InitializeComponent();

            // The list view reads resultList, so search code only edits resultList and never the
            // list view.
            resultListView.DataSource = resultList;
            this.userSettingsService = userSettingsService;
            stopButton.Visible = false;
        }

        /// <summary>
        /// Use only to get keyboard focus on the quick-filter input box!
        /// </summary>
        public void FocusSearchBox()
        {
            searchCombo.Focus();
        }

        /// <summary>
        /// Forwards directly to the result list view; nothing is stored here.
        /// </summary>
        public ActionGroup CustomShortcuts
        {
            get
            {
                return resultListView.CustomShortcuts;
            }
            set
            {
                resultListView.CustomShortcuts = value;
            }
        }

        public TreeView TreeView
        {
            get { return treeView; }
        }

        /// <summary>
        /// If true an instant-search-as-you-type will be performed. Default true.
        /// </summary>
        public bool InstantSearch
        {
            get { return instantSearch; }
            set { instantSearch = value; }
        }

        /// <summary>
        /// If true the first result of a search is automatically selected. Default false.
        /// </summary>
        public bool AutoSelectFirstSearchResult
        { get; set; }

        /// <summary>
        /// If true the nodes path will be displayed including name of the trees root node.
        /// </summary>
        public bool IncludeRootInPath
        {
            get { return includeRootInPath; }
            set { includeRootInPath = value; }
        }

        /// <summary>
        /// Use this for testing only.
        /// Use <see cref="AttachToTreeview"/> for uses within the editor.
        /// </summary>
        public void SetTreeview(TreeView newInstance, ISearchTreeModel newTreeModel)
        {
            // The tree acts as its own container here, so the tree itself is moved into the split
            // panel.
            AttachToTreeview(newInstance, newInstance, newTreeModel);
        }

        /// <summary>
        /// All-in-one attach method for the normal use-case
        /// </summary>
        public void AttachToTreeview(Control treeViewContainer,
            TreeView newInstance, ISearchTreeModel newTreeModel)
        {
            // Precondition: treeViewContainer must already have a parent, since this control is
            // added to that parent in its place.
            treeView = newInstance;
            treeModel = newTreeModel;

            resultListView.ColumnsProvider = new TreePathColumnsProvider(newTreeModel);
            var oldParent = treeViewContainer.Parent;
            var oldLocation = treeViewContainer.Bounds;
            var oldDock = treeViewContainer.Dock;
            var oldAnchor = treeViewContainer.Anchor;
            // The container moves into the lower panel, and this control takes over its old
            // parent, bounds, anchor and dock, so the layout looks unchanged apart from the added
            // filter UI.
            treeViewContainer.Parent = splitContainer.Panel2;
            treeViewContainer.Dock = DockStyle.Fill;

            oldParent.Controls.Add(this);
            this.Bounds = oldLocation;
            this.Anchor = oldAnchor;
            this.Dock = oldDock;

            progressInfo.Text = "No filter";
            // Settings are keyed by treeView.Name, so two trees with the same name share stored
            // filters and view mode.
            if (userSettingsService != null)
                LoadSettings(treeView.Name, userSettingsService.UserSettings);
        }

        public void ClearFilter()
        {
            // Because the text is now empty, UpdateSearch takes its no-filter branch, which also
            // saves settings.
            searchCombo.Text = "";
            UpdateSearch();
        }

        public void UpdateSearch()
        {
            clearToolStripMenuItem.Enabled = searchCombo.Text.Length > 0;

            // Reached re-entrantly from Application.DoEvents in the search callback; the running
            // outer call sees both flags after Search returns and starts a fresh search with the
            // current text.
            if (searchRunning) {
                restartSearch = true;
                abortSearch = true;
                return;
            }

            using (clearingSearchResults.Set())
                resultList.Clear();
            // Matching uses the trimmed, lower-cased text; for example "  Foo " becomes "foo",
            // while Clear stays enabled because it checks the raw text.
            string updateSearchPattern = searchCombo.Text.Trim().ToLowerInvariant();
            if (updateSearchPattern.Length == 0) {
                searchPattern = "";
                progressInfo.Text = "No filter";
                searchAnim.Image = Resources.information;
                UpdateView();
                // A cleared filter is saved at once, so it stays cleared when settings are loaded
                // again.
                if (treeView != null && userSettingsService != null) {
                    SaveSettings(treeView.Name, userSettingsService.UserSettings);
                }
                return;
            }

            searchPattern = updateSearchPattern;
            searchAnim.Image = Resources.fSEARCH_00;
            progressInfo.Text = "Starting search..";
            searchRunning = true;
            abortSearch = false;
            stopButton.Visible = true;
            // Blocks until the model finishes or the callback reports cancel; results arrive only
            // through the UpdateSearch overload passed here.
            treeModel.Search(searchPattern, UpdateSearch);
            stopButton.Visible = false;
            // The control may be disposed during message pumping inside Search; in that case no
            // control state is touched afterwards.
            if (disposed) return;
            string info = abortSearch ? "Aborted! " : "Done. ";
            info += resultList.Count + " item(s) found";
            progressInfo.Text = info;
            searchAnim.Image = Resources.information;
            searchRunning = false;
            // A restart only happens when a nested call requested it; the Stop button clears
            // restartSearch, so a manual stop ends without restarting.
            if (abortSearch && restartSearch) {
                restartSearch = false;
                abortSearch = false;
                UpdateSearch();
            }
        }

        private void LoadSettings(string instanceId, IUserSettings userSettings)
        {
            int mode;
            // Keys are the instance id plus a suffix; for a tree named "Tree" they are
            // "TreeViewMode", "TreeCurrentSearch" and "TreeSearchPatterns".
            if (userSettings.TryGetSetting(instanceId + "ViewMode", out mode))
                viewMode = (ViewMode)mode;
            switch (viewMode) {
            case ViewMode.Split:
                splitViewToolStripMenuItem.Checked = true;
                viewToolStripMenuItem.Image = splitViewToolStripMenuItem.Image;
                break;
            case ViewMode.Auto:
                autohideTreeToolStripMenuItem.Checked = true;
                viewToolStripMenuItem.Image = autohideTreeToolStripMenuItem.Image;
                break;
            case ViewMode.Flat:
                flatlistViewToolStripMenuItem.Checked = true;
                viewToolStripMenuItem.Image = flatlistViewToolStripMenuItem.Image;
                break;
            }
            UpdateView();

            string curSearch;
            if (userSettings.TryGetSetting(instanceId + "CurrentSearch", out curSearch))
                searchCombo.Text = curSearch;

            List<string> savedSearches;
            if (userSettings.TryGetSetting(instanceId + "SearchPatterns", out savedSearches))
                searchCombo.Items.AddRange(savedSearches.ToArray());

            // The restored text is only searched when InstantSearch is on; otherwise the panels
            // are laid out for whatever searchPattern already holds.
            if (InstantSearch) UpdateSearch(); else UpdateView();
        }

        private void SaveSettings(string instanceId, IUserSettings userSettings)
        {
            List<string> savedSearches = new List<string>();
            foreach (string s in searchCombo.Items) savedSearches.Add(s);
            userSettings.SetUserSetting(instanceId + "SearchPatterns", savedSearches);
            userSettings.SetUserSetting(instanceId + "ViewMode", (int)viewMode);
            // Stores the normalized searchPattern, not the raw text, so a filter typed as "Foo "
            // is restored as "foo".
            userSettings.SetUserSetting(instanceId + "CurrentSearch", searchPattern);
        }

        /// <summary>
        /// Reads the menu check marks that OnUpdateViewMode has just set; if no item is checked the
        /// mode stays unchanged.
        /// </summary>
        private void UpdateViewMode()
        {
            if (splitViewToolStripMenuItem.Checked)
            {
                viewMode = ViewMode.Split;
                UpdateView();
            }
            else if (autohideTreeToolStripMenuItem.Checked)
            {
                viewMode = ViewMode.Auto;
                UpdateView();
            }
            else if (flatlistViewToolStripMenuItem.Checked)
            {
                viewMode = ViewMode.Flat;
                UpdateView();
            }
        }

        /// <summary>
        /// Split shows the tree always and adds the result list only while a filter is active or a
        /// search runs; Auto shows exactly one of the two on the same condition; Flat shows only
        /// the list.
        /// </summary>
        private void UpdateView()
        {
            switch (viewMode) {
            case ViewMode.Split:
                if (!string.IsNullOrEmpty(searchPattern) || searchRunning) {
                    splitContainer.Panel1Collapsed = false;
                } else {
                    splitContainer.Panel1Collapsed = true;
                }

                if (splitContainer.Panel2Collapsed) {
                    splitContainer.Panel2Collapsed = false;
                }
                break;
            case ViewMode.Auto:
                if (!string.IsNullOrEmpty(searchPattern) || searchRunning) {
                    splitContainer.Panel1Collapsed = false;
                    splitContainer.Panel2Collapsed = true;
                } else {
                    splitContainer.Panel1Collapsed = true;
                    splitContainer.Panel2Collapsed = false;
                }
                break;
            case ViewMode.Flat:
                if (splitContainer.Panel1Collapsed) {
                    splitContainer.Panel1Collapsed = false;
                }

                if (!splitContainer.Panel2Collapsed) {
                    splitContainer.Panel2Collapsed = true;
                }
                break;
            }
        }

        /// <summary>
        /// Search callback for treeModel.Search: it is called once per batch and sets cancelSearch
        /// from abortSearch after letting pending UI events run.
        /// </summary>
        private void UpdateSearch(string updatedSearchPattern, IEnumerable<TreePath> results, out bool cancelSearch)
        {
            // The results are copied first, so the enumerable is read only once before the list is
            // changed.
            List<TreePath> newResult = new List<TreePath>(results);
            if (!newResult.IsNullOrEmpty()) {
                // Evaluated before AddRange, so the auto-selection happens only for the first
                // non-empty batch; a first batch of three paths selects resultList[0], and later
                // batches select nothing.
                bool first = resultList.Count == 0;
                resultList.AddRange(newResult);

                if (AutoSelectFirstSearchResult)
                {
                    if (first) {
                        treeView.SelectNodes(new[] { resultList[0] }, true);
                    }
                }
            }
            UpdateView();
            progressInfo.Text = "Searching ...";
            // Pumps messages so typing, Stop or disposal can run mid-search; any of these may
            // change abortSearch before it is returned below.
            Application.DoEvents();
            cancelSearch = abortSearch;
        }

        #region UI Event Handlers

        /// <summary>
        /// Leaving the box in instant mode records the filter in the history, because instant mode
        /// has no Enter press to do it.
        /// </summary>
        private void OnFocusLost(object sender, EventArgs e)
        {
            if (this.instantSearch) AddSearchFilter();
        }

        private void OnSearchSelChange(object sender, EventArgs e)
        {
            UpdateSearch();
        }

        private void OnSearchTextChange(object sender, EventArgs e)
        {
            if (InstantSearch) UpdateSearch();
        }

        /// <summary>
        /// Mirrors the list selection into the tree, touching only nodes whose state differs from
        /// the tree's current selection.
        /// </summary>
        private void OnSearchSelect()
        {
            if (clearingSearchResults) return;
            DiffList<TreeNodeAdv> newSelection = new DiffList<TreeNodeAdv>();
            Cursor = Cursors.WaitCursor;
            foreach (TreePath path in resultListView.SelectedItems)
            {
                // Paths with no matching node in the tree are skipped.
                TreeNodeAdv node = treeView.FindNode(path, true);
                if (node != null)
                    newSelection.Add(node);
            }
            Cursor = Cursors.Default;

            // After this call, Removed and Added hold the nodes to deselect and to select; they
            // are used that way below.
            newSelection.RemoveRange(treeView.SelectedNodes);

            treeView.BeginUpdate();
            foreach (var sel in newSelection.Removed)
                sel.IsSelected = false;
            treeView.EndUpdate();
            TreeNodeAdv lastAdded = null;
            foreach (var added in newSelection.Added)
            {
                added.IsSelected = true;
                // Nodes without a parent are not used for scrolling; the tree is scrolled to the
                // last selected node that has one.
                if (added.Parent != null)
                    lastAdded = added;

            }
            if (lastAdded != null)
                treeView.EnsureVisible(lastAdded);
        }

        private void OnClearFilter(object sender, EventArgs e)
        {
            ClearFilter();
        }

        private void AddSearchFilter()
        {
            // Only new, non-empty text is stored, and it goes to the top; an entry already in the
            // list keeps its place, and the comparison is case-sensitive.
            if (searchCombo.Text.Length > 0 && !searchCombo.Items.Contains(searchCombo.Text))
            {
                searchCombo.Items.Insert(0, searchCombo.Text);
                // With 12 entries, inserting a thirteenth removes the last item, so the oldest
                // filter is dropped.
                while (searchCombo.Items.Count > MAX_SAVED_SEARCHES)
                {
                    searchCombo.Items.RemoveAt(searchCombo.Items.Count - 1);
                }
                if (userSettingsService != null) SaveSettings(treeView.Name, userSettingsService.UserSettings);

            }
        }

        /// <summary>
        /// Only sets flags; the running search sees them at its next callback through cancelSearch.
        /// </summary>
        private void OnStopSearch(object sender, EventArgs e)
        {
            abortSearch = true;
            restartSearch = false;
        }

        /// <summary>
        /// Dragging result rows starts a tree drag with the matching nodes; if none can be
        /// resolved, no drag starts.
        /// </summary>
        private void OnItemDrag(object sender, ItemDragEventArgs e)
        {
            List<TreeNodeAdv> items = new List<TreeNodeAdv>();
            foreach (TreePath path in resultListView.SelectedItems)
            {
                TreeNodeAdv node = treeView.FindNode(path, true);
                if (node != null)
                    items.Add(node);
            }
            if (items.Count > 0)
                treeView.OnItemDrag(e.Button, items.ToArray());
        }

        /// <summary>
        /// The menu items act as radio buttons: all are unchecked, the clicked one is checked and
        /// its icon is shown on the view button. The mode is saved only the next time SaveSettings
        /// runs.
        /// </summary>
        private void OnUpdateViewMode(object sender, EventArgs e)
        {
            var menuItem = (sender as ToolStripMenuItem);
            if (menuItem != null)
            {
                splitViewToolStripMenuItem.Checked = false;
                autohideTreeToolStripMenuItem.Checked = false;
                flatlistViewToolStripMenuItem.Checked = false;
                menuItem.Checked = true;
                menuItem.CheckState = CheckState.Checked;
                viewToolStripMenuItem.Image = menuItem.Image;
                UpdateViewMode();
            }
        }

        /// <summary>
        /// Open context menu when clicking the right mouse button
        /// </summary>
        private void OnMouseDown(object sender, MouseEventArgs e)
        {
            if (e.Button == MouseButtons.Right) { // Context menu
                // Reuses the tree's context menu, shown at the click position in the result list.
                ContextMenuStrip menu = treeView.ContextMenuStrip;
                if (menu != null)
                    menu.Show(resultListView, e.X, e.Y);
            }
        }

        private void OnSearchKeyPressed(object sender, KeyPressEventArgs e)
        {
            // Character 13 is Enter: the text is recorded in the history, the search runs, and the
            // key is marked handled so it is not processed further.
            if (e.KeyChar == 13) {
                AddSearchFilter();
                UpdateSearch();
                e.Handled = true;
            }
        }

        #endregion

        protected override void Dispose(bool disposing)
        {
            if (disposing) {
                // Makes an active search stop at its next callback, and disposed stops the outer
                // UpdateSearch once Search returns.
                abortSearch = true;
                restartSearch = false;
                disposed = true;
                treeModel = null;
                // Settings are saved here before treeView is cleared, because its Name is the
                // settings key.
                if (treeView != null && userSettingsService != null) {
                    SaveSettings(treeView.Name, userSettingsService.UserSettings);
                    treeView = null;
                }
                userSettingsService = null;
                if (components != null)
                    components.Dispose();
            }
            base.Dispose(disposing);
        }
    }
}
