/*
 * Shows a filtered runtime resource list in an Xceed grid with two totals footer rows, lets each
 * row be drilled into through nested detail grids, and drives tooltips, the context menu selection
 * and arrow-key expand and collapse. The constructor sets up cell renderers, the footer rows, the
 * detail grid template and grid events once; Bind then attaches a service, a filter binding, a
 * list model and a snapshot manager, and Unbind detaches them again. Filter, owner, partition and
 * snapshot events are routed to UpdateTotalsRowFilter, UpdateDrillDownFilter and
 * UpdateColumnVisibility. Expanding a row creates or reuses a ResourceProfilerNode, kept per
 * resource in rootDrillDownNodes, and collapsing the row, disposing its grid or removing the
 * resource from the list unloads and disposes that node. Column width and order changes are copied
 * into columnSettings, which LoadSettings and SaveSettings read and write under a caller-given
 * prefix.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Drawing;
using System.Linq;
using System.Text;
using System.Windows.Forms;
using Xceed.Grid;
using Xceed.Grid.Collections;
using Xceed.Grid.Viewers;
using Xceed.UI;
using RENNOTIX.Apps.Editor.View.ResourceProfiler.CellViewerManagers;
using RENNOTIX.Apps.Editor.XceedGrid;
using RENNOTIX.Base.Model.Budgets;
using RENNOTIX.Base.Model.EngineResourceGraph;
using RENNOTIX.ToolsBase.EngineResourceGraph.RuntimeResourceIO;
using RENNOTIX.ToolsBase.Model.PluginServices;
using RENNOTIX.Tools.ActionSystem;
using RENNOTIX.Tools.Base;
using RENNOTIX.Tools.Editor.Model;
using RENNOTIX.Tools.G2Utility;
using RENNOTIX.Editor.Services;
using RENNOTIX.Tools.Resource;
using RENNOTIX.Tools.Services;
using RENNOTIX.Tools.UserDialog;
using Resources = RENNOTIX.Apps.Editor.View.ResourceProfiler.Properties.Resources;
using DataRow = Xceed.Grid.DataRow;
using RENNOTIX.Base.Model.Errors;

namespace RENNOTIX.Apps.Editor.View.ResourceProfiler {
    internal sealed partial class RuntimeResourceGrid : UserControl, CellViewerManagers.IRuntimeResourceGraphNodeCellViewerManagerHost {
        #region Private members

        /// <summary>
        /// Controls how many nodes can be expanded from a selection before we warn the user that this will take a while.
        /// </summary>
        private const int EXPAND_SELECTED_ROWS_THRESHOLD = 200;

        /// <summary>
        /// Set in rootGrid_CurrentRowChanged to whether the grid control currently has a current
        /// grid; public so other code can observe the condition.
        /// </summary>
        public readonly SimpleCondition GridsSelected = new SimpleCondition(null);

        /// <summary>
        /// Resolved from ServiceManager in the constructor and set to null in Dispose; the count
        /// tooltip uses it to look up entity paths in the current scene.
        /// </summary>
        private IDOMService domService;
        /// <summary>
        /// Receives the resource IDs of the selected rows each time the context menu opens.
        /// </summary>
        private IResourceActionsService resourceActionsService;
        /// <summary>
        /// Set by Bind and cleared by Unbind; SelectResources, UpdateEntityNames, the column-added
        /// handler and the tooltip code use it without a null check, so they expect Bind to have
        /// run.
        /// </summary>
        private RuntimeResourceService service;
        /// <summary>
        /// Created in InitializeRootGrid and added to the fixed footer rows; Bind and Unbind only
        /// swap its Manager and Totals, and Dispose removes and disposes it.
        /// </summary>
        private TotalsRow viewTotalsRow;
        private TotalsRow selectionTotalsRow;
        /// <summary>
        /// Set by Bind and cleared by Unbind; its filter events drive the totals row, the
        /// drill-down partition filter and column visibility.
        /// </summary>
        private RuntimeResourceListFilterBinding filterBinding;
        /// <summary>
        /// Supplies the FilteredView that becomes the root grid's data source, plus the selection
        /// and view totals shown in the two footer rows.
        /// </summary>
        private RuntimeResourceListFilter model;
        /// <summary>
        /// IsRelevant reads its old and new snapshot selections to decide which versioned columns
        /// are shown, so it must be set before columns are added.
        /// </summary>
        private SnapshotManager snapshotManager;

        #endregion

        #region Private Fonts and Resources

        /// <summary>
        /// Fonts are owned by the control and disposed in Dispose, which first resets every column
        /// font to the system default so no column keeps a disposed font.
        /// </summary>
        private Font oldFieldFont = new Font(SystemFonts.DefaultFont, FontStyle.Strikeout);
        private Font diffFieldFont = new Font(SystemFonts.DefaultFont, FontStyle.Italic);
        /// <summary>
        /// Shared by reference with selectionTotalsRow and viewTotalsRow through their Font
        /// property, so these fonts must outlive the rows.
        /// </summary>
        private Font selectionTotalsFont = new Font(SystemFonts.DefaultFont, FontStyle.Bold | FontStyle.Italic);
        private Font viewTotalsFont = new Font(SystemFonts.DefaultFont, FontStyle.Bold);
        /// <summary>
        /// Placeholder data source given to every collapsed detail grid; grid_CollapsedChanged
        /// compares against this exact instance to tell an unloaded grid from a loaded one.
        /// </summary>
        private ResourceProfilerNode emptyDetailGridDataSource = new ResourceProfilerNode();

        /// <summary>
        /// One profiler node per expanded root row, keyed by resource ID; entries are added in
        /// grid_CollapsedChanged and removed only through DisposeRootDrillDownNode.
        /// </summary>
        private readonly Dictionary<ResourceID, ResourceProfilerNode> rootDrillDownNodes = new Dictionary<ResourceID, ResourceProfilerNode>();
        /// <summary>
        /// Passed to every root profiler node; its PartitionFilter follows the binding's partition
        /// filter and its IgnorePartitionFilter follows filterOtherStreamingStateUsers.
        /// </summary>
        private readonly RuntimeResourceFilterProvider drillDownFilterProvider = new RuntimeResourceFilterProvider();
        /// <summary>
        /// Not readonly because LoadSettings replaces it with the saved instance.
        /// </summary>
        private GridUserSettings columnSettings = new GridUserSettings();
        /// <summary>
        /// When its state changes, the drill-down provider ignores the partition filter whenever
        /// the condition is off.
        /// </summary>
        private readonly SimpleCondition filterOtherStreamingStateUsers = new SimpleCondition(null);

        #endregion

        /// <summary>
        /// InitializeComponent must run first because it creates rootGrid, which InitializeRootGrid
        /// then configures.
        /// </summary>
        public RuntimeResourceGrid() {
            InitializeComponent();

            resourceActionsService = ServiceManager.Instance.GetServiceInstance<IResourceActionsService>();
            domService = ServiceManager.Instance.GetServiceInstance<IDOMService>();

            InitializeRootGrid();

            // Subscribed once for the control's life; no matching unsubscribe appears here.
            filterOtherStreamingStateUsers.Changed += filterOtherStreamingStateUsers_Changed;
        }

        /// <summary>
        /// Unbind runs first so a rebind detaches every handler from the previous objects and no
        /// handler is attached twice.
        /// </summary>
        public void Bind(RuntimeResourceService newService, RuntimeResourceListFilterBinding newFilterBinding, RuntimeResourceListFilter newModel, SnapshotManager newSnapshotManager) {
            Unbind();

            // Bind RRG service
            service = newService;
            // A budget change re-derives the FilterGlobalFiles flag from the new budget.
            service.LiveManager.BudgetChanged += service_LiveManager_BudgetChanged;
            service.DiffManager.List.CollectionChanged += service_DiffManager_List_CollectionChanged;
            // Initializing and Initialized detach and reattach the grid data source around a list
            // rebuild.
            service.DiffManager.List.Initializing += service_DiffManager_List_Initializing;
            service.DiffManager.List.Initialized += service_DiffManager_List_Initialized;
            // Both totals rows read their values from the diff manager.
            selectionTotalsRow.Manager = service.DiffManager;
            viewTotalsRow.Manager = service.DiffManager;

            // Bind List filter model (from RRG view)
            filterBinding = newFilterBinding;
            filterBinding.FilterChanged += filterBinding_FilterChanged;
            filterBinding.PartitionFilterChanged += filterBinding_PartitionFilterChanged;
            filterBinding.OwnerFilterChanged += filterBinding_OwnerFilterChanged;

            // Bind List view (model) to grid and totals row
            model = newModel;
            // The selection row sums the selected rows and the view row sums all rows in the
            // filtered view.
            selectionTotalsRow.Totals = model.SelectionTotals;
            viewTotalsRow.Totals = model.ViewTotals;

            // Bind Snapshot manager (from main dialog)
            snapshotManager = newSnapshotManager;
            // Snapshot selection changes recompute which old, new and diff columns are visible.
            snapshotManager.SnapshotSelectionChanged += snapshotManager_SnapshotSelectionChanged;

            // Do initial update
            UpdateTotalsRowFilter();
            // The data source is attached last, after all other fields are set, because attaching
            // it raises ColumnAdded, whose handler calls service.FormatPartition and, through
            // UpdateColumnVisibility, reads filterBinding and snapshotManager.
            BindRootGrid(true);
        }

        /// <summary>
        /// Clears the data source first, then detaches each part behind its own null check, so
        /// calling it before any Bind or twice in a row only clears the data source.
        /// </summary>
        public void Unbind() {
            BindRootGrid(false);

            if (service != null) {
                service.LiveManager.BudgetChanged -= service_LiveManager_BudgetChanged;
                service.DiffManager.List.CollectionChanged -= service_DiffManager_List_CollectionChanged;
                service.DiffManager.List.Initializing -= service_DiffManager_List_Initializing;
                service.DiffManager.List.Initialized -= service_DiffManager_List_Initialized;
                // Totals rows stop reading from the service before it is released.
                selectionTotalsRow.Manager = null;
                viewTotalsRow.Manager = null;
                service = null;
            }

            if (filterBinding != null) {
                filterBinding.FilterChanged -= filterBinding_FilterChanged;
                filterBinding.PartitionFilterChanged -= filterBinding_PartitionFilterChanged;
                filterBinding.OwnerFilterChanged -= filterBinding_OwnerFilterChanged;
                filterBinding = null;
            }

            if (model != null) {
                selectionTotalsRow.Totals = null;
                viewTotalsRow.Totals = null;
                model = null;
            }

            if (snapshotManager != null) {
                snapshotManager.SnapshotSelectionChanged -= snapshotManager_SnapshotSelectionChanged;
                snapshotManager = null;
            }
        }

        /// <summary>
        /// False while unbound.
        /// </summary>
        public bool IsShowingDiff { get { return snapshotManager == null ? false : snapshotManager.IsShowingDiff; } }

        /// <summary>
        /// While unbound this returns a new partition built from EntityID.Empty and null rather
        /// than null.
        /// </summary>
        public Partition PartitionFilter { get { return filterBinding == null ? new Partition(EntityID.Empty, null) : filterBinding.PartitionFilter; } }

        internal event NodeDoubleClickedHandler NodeDoubleClicked;

        public SimpleCondition FilterOtherStreamingStateUsers { get { return filterOtherStreamingStateUsers; } }

        public ActionGroup RootGridTreeActions { get { return rootGrid.TreeActions; } }

        /// <summary>
        /// For a non-empty set, narrows the filters to one platform, at most one partition and at
        /// most one owner, warning when the IDs span more than one platform or partition, then
        /// selects the matching root rows. For an empty set the filters are left as they are and
        /// the selection is simply cleared.
        /// </summary>
        public void SelectResources(Set<ResourceID> ids) {
            if (ids.Count > 0) {
                Set<TargetPlatformID> platformIDs = new Set<TargetPlatformID>();
                // The platform comes from each ID's PlatformFromExtension through the platform
                // factory, and the set removes duplicates.
                platformIDs.AddRange(ids.Select(id => Singleton<TargetPlatformFactory>.Instance[id.PlatformFromExtension].ID));

                Set<RuntimeResourceOwnerID> ownerIDs = new Set<RuntimeResourceOwnerID>();
                ownerIDs.AddRange(ids.Select(id => Singleton<RuntimeResourceOwnerFactory>.Instance[id].ID));

                var partitions = new Set<Partition>();
                foreach (var id in ids) {
                    // Partitions are gathered only from IDs present in the list as diff nodes, and
                    // only from their New version source nodes.
                    var resourceNode = service.DiffManager.List[id] as DiffRuntimeResourceNode;
                    if (resourceNode != null) {
                        foreach (var version in resourceNode.SourceNodes) {
                            if (version.Key == DataVersion.New) {
                                partitions.AddRange(version.Value.GetPartitionMatrix().Partitions);
                            }
                        }
                    }
                }

                // With more than one platform the user is warned and the first platform in the set
                // is used below.
                if (platformIDs.Count > 1) {
                    Dialog.ShowWarning(string.Format(
                        "Cannot show resources from more than one platform at a time. Selected resources are from the following platforms: {0}. Showing only {1}.",
                        StringUtil.Join(", ", platformIDs),
                        platformIDs.First()));
                }

                if (partitions.Count > 1) {
                    Dialog.ShowWarning(string.Format(
                        "Cannot show resources from more than one partition at a time. Selected resources are from the following partitions: {0}. Showing only {1}.",
                        StringUtil.Join(", ", partitions.Select(service.FormatPartition)),
                        service.FormatPartition(partitions.First())));
                }

                // If no partitions were found, the partition filter keeps its current value.
                filterBinding.TargetPlatformFilter = Singleton<TargetPlatformFactory>.Instance[platformIDs.First()];
                if (partitions.Count > 0) {
                    filterBinding.PartitionFilter = partitions.First();
                }

                // Example: IDs owned by two owners clear the owner filter; a single owner fixes it
                // to that owner, which makes IsRelevant hide the owner column once
                // UpdateColumnVisibility runs.
                if (ownerIDs.Count > 1) {
                    filterBinding.OwnerFilter = null;
                } else {
                    filterBinding.OwnerFilter = Singleton<RuntimeResourceOwnerFactory>.Instance[ownerIDs.First()];
                }
            }

            // Only root-level data rows are scanned, so rows inside expanded detail grids are
            // never selected here.
            var rows = new List<DataRow>();
            foreach (DataRow row in rootGrid.DataRows) {
                if (ids.Contains(GetResourceID(row))) {
                    rows.Add(row);
                }
            }
            rootGrid.SelectedRows.Clear();
            rootGrid.SelectedRows.AddRange(rows);
            if (rows.Count > 0) {
                // The first matching row becomes current; with no matches the selection stays
                // empty and the current row is unchanged.
                rootGrid.CurrentRow = rows[0];
            }
        }

        /// <summary>
        /// Reorders columns by CompareColumnsByDefaultOrder, with the fixed splitter set to 0 while
        /// visible indexes are reassigned and to 1 afterward, so only the first column in default
        /// order stays fixed.
        /// </summary>
        public void ResetColumnOrder() {
            if (rootGrid.Columns.Count == 0) {
                return;
            }

            rootGrid.FixedColumnSplitter.Position = 0;

            var columns = new List<Column>(rootGrid.Columns.Cast<Column>());
            // Sorting a copy of the column list leaves the grid's column collection untouched;
            // only VisibleIndex is written back.
            columns.Sort(CompareColumnsByDefaultOrder);
            for (int i = 0; i < columns.Count; i++) {
                columns[i].VisibleIndex = i;
            }

            rootGrid.FixedColumnSplitter.Position = 1;
        }

        internal GridControlEx RootGrid { get { return rootGrid; } }

        internal ContextMenuStrip GridContextMenuStrip { get { return gridContextMenuStrip; } }

        /// <summary>
        /// The grid whose commands should receive events from the context menu.
        /// </summary>
        internal DetailGrid CurrentGrid { get { return rootGrid.CurrentGrid; } }

        /// <summary>
        /// Footer rows are exposed only while the root grid is current; for a detail grid an empty
        /// array is returned.
        /// </summary>
        internal IEnumerable<Row> CurrentGridFooterRows {
            get { return rootGrid.IsRootGridCurrent ? rootGrid.FooterRows.Cast<Row>().Concat(rootGrid.FixedFooterRows.Cast<Row>()) : new Row[0]; }
        }

        /// <summary>
        /// When no saved settings exist under the key, the current columnSettings are kept.
        /// </summary>
        public void LoadSettings(string prefix, IUserSettings settings) {
            GridUserSettings savedColumnSettings;
            if (settings.TryGetSetting(prefix + "ColumnSettings", out savedColumnSettings)) {
                columnSettings = savedColumnSettings;
            }
        }

        /// <summary>
        /// Saved under the same prefix-plus-key name that LoadSettings reads.
        /// </summary>
        public void SaveSettings(string prefix, IUserSettings settings) {
            settings.SetUserSetting(prefix + "ColumnSettings", columnSettings);
        }

        /// <summary>
        /// Update any partition headings, in case they've changed since initialization.
        /// </summary>
        internal void UpdateEntityNames() {
            // Recomputes the title of every partition column present in the grid; GetColumn
            // returns null for partition columns the grid does not show, and those are skipped.
            foreach (System.Data.DataColumn dataColumn in service.DiffManager.List.PartitionColumns) {
                Column column = GetColumn(dataColumn);
                if (column != null) {
                    DataVersion version;
                    Partition partition = RuntimeResourceList.GetColumnPartition(dataColumn, out version);
                    column.Title = service.FormatPartition(partition, version);
                }
            }
            // Refreshes the partition selectors so they show the same names as the column titles.
            filterBinding.UpdatePartitionSelectors();
        }

        /// <summary>
        /// Update any partition headings which reference the given entity.
        /// </summary>
        /// <param name="entity"></param>
        internal void UpdateEntityName(Entity entity) {
            // Example: renaming an entity that is the streaming state or template root of one
            // partition column retitles that column and then refreshes the selectors; if no shown
            // column references the entity, the selectors are left alone.
            bool update = false;
            foreach (System.Data.DataColumn dataColumn in service.DiffManager.List.PartitionColumns) {
                DataVersion version;
                Partition partition = RuntimeResourceList.GetColumnPartition(dataColumn, out version);
                if (partition.StreamingStateID == entity.ID || partition.TemplateRootID == entity.ID) {
                    Column column = GetColumn(dataColumn);
                    if (column != null) {
                        column.Title = service.FormatPartition(partition, version);
                        update = true;
                    }
                }
            }
            if (update) {
                filterBinding.UpdatePartitionSelectors();
            }
        }

        #region Xceed Root Grid Setup and Binding

        /// <summary>
        /// BeginInit and EndInit bracket the setup, with EndInit in a finally block so the grid
        /// leaves init mode even if a step throws.
        /// </summary>
        private void InitializeRootGrid() {
            rootGrid.BeginInit();
            try {
                // Basic settings
                rootGrid.ReadOnly = true;
                // GetGroupByRow throws when no GroupByRow exists, which relies on
                // InitializeComponent having added one to the fixed header rows.
                GetGroupByRow(rootGrid).Visible = false;

                // Cell/group renderers
                rootGrid.CellViewerManagerMapping.Add(
                    typeof(bool),
                    new BoolCellViewerManager("Yes", "No", RuntimeResourceView.NULL_STRING));
                // The same viewer manager type serves list items with false and graph nodes with
                // true, and gets this control as its host.
                rootGrid.CellViewerManagerMapping.Add(
                    typeof(IRuntimeResourceListItem),
                    new RuntimeResourceGraphNodeCellViewerManager(false, this));
                rootGrid.CellViewerManagerMapping.Add(
                    typeof(IRuntimeResourceGraphNode),
                    new RuntimeResourceGraphNodeCellViewerManager(true, this));
                rootGrid.CellViewerManagerMapping.Add(
                    typeof(LoadState),
                    new LoadStateCellViewerManager());
                rootGrid.CellViewerManagerMapping.Add(
                    typeof(StorageSize),
                    new StorageSizeCellViewerManager(StorageUnit.MB, false));
                rootGrid.CellViewerManagerMapping.Add(
                    typeof(TargetPlatformID),
                    new TargetPlatformCellViewerManager(Singleton<TargetPlatformFactory>.Instance.All));
                rootGrid.CellViewerManagerMapping.Add(
                    typeof(RuntimeResourceOwnerID),
                    new RuntimeResourceOwnerCellViewerManager());
                rootGrid.CellViewerManagerMapping.Add(
                    typeof(IList<StreamingPolicy>),
                    new StreamingPolicyListCellViewerManager());
                rootGrid.CellViewerManagerMapping.Add(
                    typeof(StreamingPolicy?),
                    new StreamingPolicyCellViewerManager());
                rootGrid.CellViewerManagerMapping.Add(
                    typeof(IList<EntityID>),
                    new StreamingStatesCellViewerManager());

                // The selection totals row never shows budgets; the view totals row has its budget
                // display switched by UpdateTotalsRowFilter.
                selectionTotalsRow = new TotalsRow("Sum (Selected Rows)", RuntimeResourceList.ID) {
                    Font = selectionTotalsFont,
                    ShowBudgets = false
                };
                rootGrid.FixedFooterRows.Add(selectionTotalsRow);

                viewTotalsRow = new TotalsRow("Sum (All)", RuntimeResourceList.ID) {
                    Font = viewTotalsFont
                };
                rootGrid.FixedFooterRows.Add(viewTotalsRow);

                // A single collapsed detail grid template hangs under each root row; deeper
                // templates are added lazily when a detail grid is first expanded.
                rootGrid.DetailGridTemplates.Add(CreateDetailGrid());
                rootGrid.UpdateDetailGrids();

                // Behavior
                rootGrid.AllowCellNavigation = false;

                // Events
                rootGrid.ColumnAdded += rootGrid_ColumnAdded;
                // Only mouse-up on the splitter records its position, so the stored index changes
                // when the user drags it.
                rootGrid.FixedColumnSplitter.MouseUp += OnFixedColumnSplitterMouseUp;
                // Lets a recursive expand of many rows be confirmed or cancelled before it starts.
                rootGrid.ExpandingRowsRecursively += rootGrid_ExpandingRowsRecursively;

                // The group template starts collapsed, so any groups appear collapsed.
                rootGrid.DataRowTemplate.Height = 18;
                GetGroupByRow(rootGrid).GroupTemplate.Collapsed = true;
            }
            finally {
                rootGrid.EndInit();
            }
        }

        /// <summary>
        /// With no model the data source is cleared whatever bind asks for.
        /// </summary>
        public void BindRootGrid(bool bind) {
            if (model != null) {
                rootGrid.DataSource = bind ? model.FilteredView : null;
            } else {
                rootGrid.DataSource = null;
            }
        }

        /// <summary>
        /// Returns the first GroupByRow among the fixed header rows.
        /// </summary>
        private static GroupByRow GetGroupByRow(GridControl grid) {
            foreach (Row row in grid.FixedHeaderRows) {
                if (row is GroupByRow)
                    return (GroupByRow)row;
            }
            throw new InvalidOperationException("Grid has no GroupByRow.");
        }

        /// <summary>
        /// Records the splitter position that ResetColumnOrder and saved settings also use.
        /// </summary>
        private void OnFixedColumnSplitterMouseUp(object sender, MouseEventArgs e) {
            FixedColumnSplitter splitter = (FixedColumnSplitter)sender;
            columnSettings.FixedColumnSplitterIndex = splitter.Position;
        }

        /// <summary>
        /// False when no grid is current, for example when no row is current.
        /// </summary>
        private void rootGrid_CurrentRowChanged(object sender, EventArgs e) {
            GridsSelected.Value = rootGrid.CurrentGrid != null;
        }

        /// <summary>
        /// Configures each root grid column as the data source adds it: sort and comparer for the
        /// first column, fonts for old and diff fields, title, special viewers, cell event
        /// handlers, then saved settings and visibility.
        /// </summary>
        private void rootGrid_ColumnAdded(object sender, ColumnAddedEventArgs e) {
            GridControl grid = (GridControl)sender;
            // The first column holds the node object and is sorted ascending with the graph node
            // comparer.
            if (e.Column.Index == 0) {
                e.Column.SortDirection = SortDirection.Ascending;
                e.Column.DataComparer = RuntimeResourceGraphNodeCellViewerManager.Comparer;
            }

            // Old-version fields are checked before diff fields, so a field name matching both
            // gets the strikeout font.
            if (DiffRuntimeResourceNode.IsOldFieldName(e.Column.FieldName)) {
                e.Column.Font = oldFieldFont;
            } else if (RuntimeResourceList.IsDiffFieldName(e.Column.FieldName)) {
                e.Column.Font = diffFieldFont;
            }

            // Reads the DataColumn from the grid's DataView table; the storage size, partition and
            // caption branches below all depend on it.
            DataColumn dataColumn = GetDataColumn(e.Column);

            DataVersion version;
            Partition partition = RuntimeResourceList.GetColumnPartition(dataColumn, out version);

            // Example: a storage size column whose caption is Size gets the title Size (MB), since
            // the mapping registers MB as the storage unit, and is right-aligned.
            var storageSizeViewerManager = e.Column.CellViewerManager as StorageSizeCellViewerManager;
            if (storageSizeViewerManager != null) {
                e.Column.HorizontalAlignment = Xceed.Grid.HorizontalAlignment.Right;
                e.Column.Title = string.Format(
                    "{0} ({1})",
                    dataColumn.Caption,
                    storageSizeViewerManager.StorageUnit);
            } else if (partition != null) {
                e.Column.Title = service.FormatPartition(partition, version);
            } else {
                e.Column.Title = dataColumn.Caption;
            }

            // The version part of the field name is removed, so old and new variants of the same
            // field get the same viewer and comparer.
            string nonVersionedFieldName = DiffRuntimeResourceNode.GetNonVersionedFieldName(e.Column.FieldName);
            if (nonVersionedFieldName == RuntimeResourceNode.GLOBAL.Name) {
                BoolCellViewerManager viewerManager = new BoolCellViewerManager(Resources.Global, "Global", Resources.SceneSpecific, "Scene");
                viewerManager.ImageArea = ImageArea.Image;
                e.Column.CellViewerManager = viewerManager;

            } else if (nonVersionedFieldName == RuntimeResourceNode.STREAMING_POLICY.Name) {
                e.Column.DataComparer = StreamingPolicyListCellViewerManager.Comparer;

            } else if (nonVersionedFieldName == TextureMetricHelper.BITMAP_FORMAT.Name) {
                RenderFormatCellViewerManager viewerManager = new RenderFormatCellViewerManager();
                e.Column.CellViewerManager = viewerManager;
                e.Column.DataComparer = viewerManager.Comparer;
            }

            ((VisualGridElement)grid.DataRowTemplate.Cells[e.Column.Index]).DoubleClick += OnCellDoubleClick;
            ((VisualGridElement)grid.DataRowTemplate.Cells[e.Column.Index]).MouseEnter += OnCellMouseEnter;
            ((VisualGridElement)grid.DataRowTemplate.Cells[e.Column.Index]).MouseLeave += OnCellMouseLeave;
            // Header and footer cells get tooltip handlers only; double-click is wired on data row
            // cells alone.
            foreach (CellRow footerRow in AllFooterAndHeaderRows.OfType<CellRow>()) {
                ((VisualGridElement)footerRow.Cells[e.Column.Index]).MouseEnter += OnCellMouseEnter;
                ((VisualGridElement)footerRow.Cells[e.Column.Index]).MouseLeave += OnCellMouseLeave;
            }

            // Saved settings are applied again as each column arrives, so stored widths and order
            // take effect for columns added after the first, and visibility is recomputed for all
            // columns.
            columnSettings.Apply(grid);
            UpdateColumnVisibility();
            // These handlers are attached after Apply, so Apply's changes to this new column do
            // not fire them for it.
            e.Column.WidthChanged += OnColumnWidthChanged;
            e.Column.VisibleIndexChanged += OnColumnVisibleIndexChanged;
        }

        /// <summary>
        /// Built fresh on every call by concatenating the four footer and header row collections.
        /// </summary>
        private IEnumerable<Row> AllFooterAndHeaderRows {
            get {
                var result = new List<Row>();
                result.AddRange(rootGrid.FooterRows);
                result.AddRange(rootGrid.FixedFooterRows);
                result.AddRange(rootGrid.HeaderRows);
                result.AddRange(rootGrid.FixedHeaderRows);
                return result;
            }
        }

        /// <summary>
        /// Uses the column's field name as the table column name; the DataColumnCollection indexer
        /// returns null for a name it does not hold, which the callers check.
        /// </summary>
        private static DataColumn GetDataColumn(Column column) {
            return ((DataView)column.ParentGrid.DataSource).Table.Columns[column.FieldName];
        }

        /// <summary>
        /// Checks IndexOf first so a data column with no grid column gives null.
        /// </summary>
        private Column GetColumn(DataColumn dataColumn) {
            if (rootGrid.Columns.IndexOf(dataColumn.ColumnName) == -1) {
                return null;
            }
            return rootGrid.Columns[dataColumn.ColumnName];
        }

        /// <summary>
        /// Any order change copies the whole grid layout into columnSettings.
        /// </summary>
        private void OnColumnVisibleIndexChanged(object sender, EventArgs e) {
            columnSettings.Copy(((Column)sender).ParentGrid);
        }

        private void OnColumnWidthChanged(object sender, EventArgs e) {
            columnSettings.Copy(((Column)sender).ParentGrid);
        }

        /// <summary>
        /// Keeps rootDrillDownNodes in step with the list: a Reset disposes nodes whose resource
        /// has disappeared, and a Remove disposes the node for the removed resource if it had one.
        /// </summary>
        private void service_DiffManager_List_CollectionChanged(object sender, System.Collections.Specialized.NotifyCollectionChangedEventArgs e) {
            switch (e.Action) {
                case System.Collections.Specialized.NotifyCollectionChangedAction.Reset: {
                        // Remove rootDrillDownNodes which no longer have a resource.
                        List<KeyValuePair<ResourceID, ResourceProfilerNode>> pairsToRemove = new List<KeyValuePair<ResourceID, ResourceProfilerNode>>();
                        // Pairs are collected first and disposed afterward because
                        // DisposeRootDrillDownNode removes from the dictionary, and changing a
                        // dictionary while enumerating it throws.
                        foreach (var pair in rootDrillDownNodes) {
                            if (service.DiffManager.List[pair.Key] == null) {
                                pairsToRemove.Add(pair);
                            }
                        }
                        foreach (var pair in pairsToRemove) {
                            DisposeRootDrillDownNode(pair.Key, pair.Value);
                        }
                    }
                    break;

                case System.Collections.Specialized.NotifyCollectionChangedAction.Remove: {
                        // Only one item per Remove event is handled; the assert flags ranges in
                        // debug builds.
                        G2Debug.Assert(e.OldItems.Count == 1, "RuntimeResourceView does not yet support range events.");
                        IRuntimeResourceListItem resource = (IRuntimeResourceListItem)e.OldItems[0];
                        ResourceProfilerNode node;
                        if (rootDrillDownNodes.TryGetValue(resource.ID, out node)) {
                            DisposeRootDrillDownNode(resource.ID, node);
                        }
                    }
                    break;
            }
        }

        /// <summary>
        /// The grid is unbound while the list rebuilds and rebound with the model's filtered view
        /// when the rebuild finishes.
        /// </summary>
        private void service_DiffManager_List_Initializing(object sender, EventArgs e) {
            BindRootGrid(false);
        }

        private void service_DiffManager_List_Initialized(object sender, EventArgs e) {
            BindRootGrid(true);
        }

        /// <summary>
        /// Asserts both that the entry existed and that the node was not already disposed, then
        /// disposes it.
        /// </summary>
        private void DisposeRootDrillDownNode(ResourceID id, ResourceProfilerNode node) {
            bool removed = rootDrillDownNodes.Remove(id);
            G2Debug.Assert(removed, string.Format("Attempted to remove non-existent node for {0}.", id));
            node.AssertIfDisposed();
            node.Dispose();
        }

        /// <summary>
        /// Opens only over a data cell; the hovered cell is selected first so the selection
        /// includes the row under the mouse, and rows without a resource ID, such as entity rows,
        /// are left out of the list given to the actions service.
        /// </summary>
        private void gridContextMenuStrip_Opening(object sender, CancelEventArgs e) {
            if (!(rootGrid.HoveredCell is Xceed.Grid.DataCell)) {
                e.Cancel = true;
                return;
            }

            rootGrid.SelectHoveredCell();

            List<ResourceID> ids = new List<ResourceID>();

            foreach (DataRow row in rootGrid.SelectedRows.OfType<DataRow>()) {
                ResourceID id = GetResourceID(row);
                if (id != null)
                    ids.Add(id);
            }

            resourceActionsService.SelectedResources = ids;
        }

        /// <summary>
        /// Looks only at the first version node of the row; if that node is not a resource node the
        /// result is null.
        /// </summary>
        private static ResourceID GetResourceID(DataRow row) {
            var storageBudgetItemDataNode = GetRowGraphNodes(row).First().Value as IRuntimeResourceNode;
            return storageBudgetItemDataNode == null ? null : storageBudgetItemDataNode.ID;
        }

        /// <summary>
        /// Null when the first version node of the row is not an entity node.
        /// </summary>
        private static EntityID GetEntityID(DataRow row) {
            var entityNode = GetRowGraphNodes(row).First().Value as EntityNode;
            return entityNode == null ? null : entityNode.ID;
        }

        /// <summary>
        /// An entity ID is preferred; the resource ID is used only when the row holds no entity,
        /// and nothing is raised when neither exists.
        /// </summary>
        private void OnCellDoubleClick(object sender, EventArgs e) {
            Cell cell = (Cell)sender;
            Column column = cell.ParentColumn;
            DataRow row = (DataRow)cell.ParentRow;

            EntityID entityID = GetEntityID(row);
            if (entityID != null) {
                RaiseNodeDoubleClicked(new RuntimeResourceGraphNodeID(entityID), column.FieldName);
            } else {
                ResourceID resourceID = GetResourceID(row);
                if (resourceID != null) {
                    RaiseNodeDoubleClicked(new RuntimeResourceGraphNodeID(resourceID), column.FieldName);
                }
            }
        }

        private static string GetEntityPaths(DataRow parentRow) {
            IDictionary<DataVersion, string> result = new Dictionary<DataVersion, string>();
            foreach (var node in GetRowGraphNodes(parentRow)) {
                if (node.Value is EntityNode)
                    result[node.Key] = ((EntityNode)node.Value).Path;
            }

            if (result.Count == 2 && result[DataVersion.Old] == result[DataVersion.New]) {
                return result[DataVersion.Old];
            } else if (result.ContainsKey(DataVersion.Old)) {
                result[DataVersion.Old] += " (old)";
            }

            return StringUtil.Join(", ", result.Values);
        }

        /// <summary>
        /// Each detail grid starts collapsed on the shared placeholder source; real data is
        /// attached only when the user expands it.
        /// </summary>
        private DetailGrid CreateDetailGrid() {
            DetailGrid result = new DetailGrid();
            result.Collapsed = true;
            result.CollapsedChanged += new EventHandler(grid_CollapsedChanged);
            result.ColumnAdded += new ColumnAddedEventHandler(grid_ColumnAdded);
            result.DataSource = emptyDetailGridDataSource;
            result.AllowCellNavigation = false;
            result.BottomMargin.Height = 1;
            result.TopMargin.Height = 1;
            result.DataRowTemplate.Height = 18;
            return result;
        }

        /// <summary>
        /// Detail grid columns get the same first-column sort and comparer as the root grid, an
        /// icon viewer for the install-time field, no grouping, and cell event handlers.
        /// </summary>
        private void grid_ColumnAdded(object sender, ColumnAddedEventArgs e) {
            if (e.Column.Index == 0) {
                e.Column.SortDirection = SortDirection.Ascending;
                e.Column.DataComparer = RuntimeResourceGraphNodeCellViewerManager.Comparer;
            }

            string nonVersionedFieldName = DiffRuntimeResourceNode.GetNonVersionedFieldName(e.Column.FieldName);
            if (nonVersionedFieldName == "InstallTime") {
                BoolCellViewerManager viewerManager = new BoolCellViewerManager(Resources.InstallTime, "Install-time", Resources.NonInstallTime, "Dynamic");
                viewerManager.ImageArea = ImageArea.Image;
                e.Column.CellViewerManager = viewerManager;
            }

            e.Column.CanBeGrouped = false;
            var detailGrid = (DetailGrid)sender;
            ((VisualGridElement)detailGrid.DataRowTemplate.Cells[e.Column.Index]).DoubleClick += OnCellDoubleClick;
            ((VisualGridElement)detailGrid.DataRowTemplate.Cells[e.Column.Index]).MouseEnter += OnCellMouseEnter;
            ((VisualGridElement)detailGrid.DataRowTemplate.Cells[e.Column.Index]).MouseLeave += OnCellMouseLeave;
        }

        /// <summary>
        /// Right expands a collapsed child grid or, if already expanded, moves to its first sorted
        /// child row; Left collapses an expanded row or else moves to the parent row. Only the
        /// first detail grid of a row is used, and leaf rows ignore Right.
        /// </summary>
        private void rootGrid_KeyDown(object sender, KeyEventArgs e) {
            var currentRow = rootGrid.CurrentRow as DataRow;
            if (currentRow != null) {
                switch (e.KeyCode) {
                    case Keys.Right: {
                            if (!IsLeaf(currentRow)) {
                                if (currentRow.DetailGrids[0].Collapsed) {
                                    currentRow.DetailGrids[0].Collapsed = false;
                                } else {
                                    if (currentRow.DetailGrids[0].DataRows.Count > 0) {
                                        // If the expanded grid has no rows the key is still marked
                                        // handled but the current row stays.
                                        rootGrid.CurrentRow = currentRow.DetailGrids[0].GetSortedDataRows(false)[0];
                                    }
                                }
                                e.Handled = true;
                            }
                        }
                        break;

                    case Keys.Left: {
                            if (!IsLeaf(currentRow) && !currentRow.DetailGrids[0].Collapsed) {
                                currentRow.DetailGrids[0].Collapsed = true;
                                e.Handled = true;
                            } else if (currentRow.ParentGrid.ParentDataRow != null) {
                                rootGrid.CurrentRow = currentRow.ParentGrid.ParentDataRow;
                                e.Handled = true;
                            }
                        }
                        break;
                }
            }
        }

        /// <summary>
        /// A row counts as a leaf when it has no detail grid or its plus/minus sign is hidden,
        /// which grid_AddingDataRow sets for leaf profiler nodes.
        /// </summary>
        private static bool IsLeaf(DataRow row) {
            return row.DetailGrids.Count == 0 || row.ShowPlusMinus == ShowPlusMinus.False;
        }

        /// <summary>
        /// On expand of a placeholder grid, adds a nested template so children can expand too,
        /// picks the profiler node, loads it and binds it; on collapse of a loaded grid, detaches
        /// it again.
        /// </summary>
        private void grid_CollapsedChanged(object sender, EventArgs e) {
            var detailGrid = (DetailGrid)sender;
            object sourceObject = GetRowSourceObject(detailGrid.ParentDataRow);
            G2Debug.Assert(sourceObject != null);

            // Both conditions test the placeholder, so repeated events in the same state do
            // nothing.
            if (!detailGrid.Collapsed && detailGrid.DataSource == emptyDetailGridDataSource) {
                ResourceProfilerNode profilerNode;
                if (detailGrid.DetailGridTemplates.Count == 0) {
                    detailGrid.DetailGridTemplates.Add(CreateDetailGrid());
                    detailGrid.UpdateDetailGrids();
                }

                // Root rows carry a diff node; a profiler node is created per resource ID, and an
                // existing one is reused with a warning trace.
                var node = sourceObject as DiffRuntimeResourceNode;
                if (node != null) {
                    if (rootDrillDownNodes.TryGetValue(node.ID, out profilerNode) == false) {
                        profilerNode = new ResourceProfilerNode(drillDownFilterProvider, node);
                        rootDrillDownNodes.Add(node.ID, profilerNode);
                    } else {
                        RENNOTIX.Tools.Trace.TraceSink.TraceWarning(this.GetType().Name, "Warning: Dispose was not called on detail grid for {0}.", node.ID);
                    }
                } else if (sourceObject is ResourceProfilerNode) {
                    profilerNode = (ResourceProfilerNode)sourceObject;
                } else {
                    G2Debug.Fail("Unknown node type.");
                    profilerNode = emptyDetailGridDataSource;
                }

                // Sets the plus/minus sign on each row added to this grid.
                detailGrid.AddingDataRow += grid_AddingDataRow;
                // The anonymous handler captures this profilerNode and cannot be detached;
                // DetachDetailGrid's disposed check stops it from acting on a node that was
                // already released.
                detailGrid.Disposed += delegate(Object disposee, EventArgs args) {
                    // Child grids must be unbound in case of disposal before collapsing.
                    DetachDetailGrid((DetailGrid)disposee, profilerNode, true);
                };

                // Loaded before it becomes the data source, so the grid binds to loaded data.
                profilerNode.Load();
                detailGrid.DataSource = profilerNode;
                // Column widths are fitted to the newly loaded content, capped at 800.
                AutoFitColumns(detailGrid.Columns);
            } else if (detailGrid.Collapsed && detailGrid.DataSource != emptyDetailGridDataSource) {
                DetachDetailGrid(detailGrid, (ResourceProfilerNode)detailGrid.DataSource, false);
            }
        }

        /// <summary>
        /// Removes the row handler, restores the placeholder unless the grid is being disposed, and
        /// unloads the node; only root nodes are also removed from rootDrillDownNodes and disposed.
        /// </summary>
        private void DetachDetailGrid(DetailGrid grid, ResourceProfilerNode profilerNode, bool isGridDisposed) {
            // This early-exit is important, since disposal can call this function on grids already expanded.
            if (profilerNode.IsDisposed)
                return;

            grid.AddingDataRow -= grid_AddingDataRow;
            if (!isGridDisposed) {
                grid.DataSource = emptyDetailGridDataSource;
            }

            profilerNode.Unload();

            if (profilerNode.IsRoot) {
                // Root nodes are keyed by resource ID, so the node's resource ID finds its
                // dictionary entry.
                ResourceID id = profilerNode.NodeID.ResourceID;
                G2Debug.Assert(id != null);
                DisposeRootDrillDownNode(id, profilerNode);
            }
        }

        /// <summary>
        /// Returns null when the row has no node for the requested version.
        /// </summary>
        internal static IRuntimeResourceGraphNode GetRowGraphNode(DataRow row, DataVersion version) {
            foreach (var node in GetRowGraphNodes(row)) {
                if (node.Key == version) {
                    return node.Value;
                }
            }

            return null;
        }

        /// <summary>
        /// Root rows yield the diff node's source nodes per version; detail rows yield each
        /// profiler version's source node; any other source asserts and yields nothing.
        /// </summary>
        private static IEnumerable<KeyValuePair<DataVersion, IRuntimeResourceGraphNode>> GetRowGraphNodes(DataRow row) {
            object sourceObject = GetRowSourceObject(row);

            if (sourceObject is DiffRuntimeResourceNode) {
                return ((DiffRuntimeResourceNode)sourceObject).SourceNodes.Select(
                    item => new KeyValuePair<DataVersion, IRuntimeResourceGraphNode>(item.Key, item.Value));
            }
            if (sourceObject is ResourceProfilerNode) {
                return ((ResourceProfilerNode)sourceObject).Versions.Select(
                    item => new KeyValuePair<DataVersion, IRuntimeResourceGraphNode>(item.Key, item.Value.Source));
            }
            G2Debug.Fail(string.Format("Unknown node type {0}.", sourceObject == null ? "null" : sourceObject.GetType().Name));
            return new KeyValuePair<DataVersion, IRuntimeResourceGraphNode>[0];
        }

        /// <summary>
        /// Root rows are bound through a DataView, so their source is a DataRowView whose first
        /// column holds the node object; detail rows are bound directly to the node.
        /// </summary>
        private static object GetRowSourceObject(DataRow row) {
            object sourceObject = row.SourceObject;
            if (sourceObject is System.Data.DataRowView) {
                sourceObject = ((System.Data.DataRowView)sourceObject).Row[0];
            }
            return sourceObject;
        }

        /// <summary>
        /// Leaf profiler nodes hide the plus/minus sign, which IsLeaf then reads.
        /// </summary>
        private static void grid_AddingDataRow(object sender, AddingDataRowEventArgs e) {
            var profilerNode = (ResourceProfilerNode)e.DataRow.SourceObject;
            e.DataRow.ShowPlusMinus = profilerNode.IsLeaf ? ShowPlusMinus.False : ShowPlusMinus.True;
        }

        /// <summary>
        /// Example: a fitted width of 1200 is set to 800, and a fitted width of 150 stays 150.
        /// </summary>
        private static void AutoFitColumns(ColumnList columns) {
            foreach (Column column in columns) {
                column.Width = Math.Min(column.GetFittedWidth(), 800);
            }
        }

        /// <summary>
        /// Clears every tooltip on the grid control when the mouse leaves a cell.
        /// </summary>
        private void OnCellMouseLeave(object sender, EventArgs e) {
            gridToolTip.RemoveAll();
        }

        /// <summary>
        /// Builds the tooltip text by cell kind: header cells give the column description, failed
        /// load state cells the matching error message, count cells the user entity paths, node
        /// cells the resource or entity ID, size cells the byte count, and streaming policy cells a
        /// streamability explanation.
        /// </summary>
        private void OnCellMouseEnter(object sender, EventArgs e) {
            Cell cell = (Cell)sender;
            CellRow row = cell.ParentRow;
            ColumnManagerRow headingRow = row as ColumnManagerRow;
            Column column = cell.ParentColumn;

            // The version is read from the field name, so old-field columns describe the old node
            // and all others the new one.
            DataVersion version = DiffRuntimeResourceNode.IsOldFieldName(column.FieldName) ? DataVersion.Old : DataVersion.New;
            string toolTipText = null;
            if (headingRow != null) {
                DataColumn dataColumn = GetDataColumn(column);
                if (dataColumn != null) {
                    string description = RuntimeResourceList.GetColumnDescription(dataColumn);
                    if (description != null) {
                        toolTipText = description;
                    }
                }

            } else if (column.DataType == typeof(LoadState)) {
                if (cell.Value is LoadState && (LoadState)cell.Value == LoadState.Failed) {
                    // The error message is read from the same row's field with the same version,
                    // and only when that field exists and is not DBNull.
                    string errorMessageFieldName = DiffRuntimeResourceNode.GetVersionedFieldName(RuntimeResourceNode.ERROR_MESSAGE.Name, version);
                    if (row.Cells.IndexOf(errorMessageFieldName) != -1) {
                        object rawErrorMessage = row.Cells[errorMessageFieldName].Value;
                        if ((rawErrorMessage is DBNull) == false) {
                            toolTipText = (string)rawErrorMessage;
                        }
                    }
                }

            }else {
                DataRow rrgDataRow = row as DataRow;
                // Example: a node with 20 user entities lists 16 paths, one per line, then a line
                // with an ellipsis; entities not found in the current scene are shown by ID.
                if (DiffRuntimeResourceNode.GetNonVersionedFieldName(column.FieldName) == RuntimeResourceNode.COUNT.Name) {
                    if (rrgDataRow != null) {
                        var rrgNode = GetRowGraphNode(rrgDataRow, version);
                        if (rrgNode != null) {
                            // Starting from an empty string puts newlines only between entries.
                            toolTipText = "";
                            int maxUsers = 0;
                            foreach (EntityID id in rrgNode.UserEntities.Keys) {
                                if (toolTipText != "") {
                                    toolTipText += "\n";
                                }
                                Entity entity = domService.CurrentScene.FindEntity(id);
                                toolTipText += entity != null ? entity.Path : id.ToString();

                                if (++maxUsers > 15) {
                                    toolTipText += "\n...";
                                    break;
                                }
                            }
                        }
                    }

                } else if (column.DataType == typeof(IRuntimeResourceListItem) || column.DataType == typeof(IRuntimeResourceGraphNode)) {
                    if (rrgDataRow != null) {
                        var sb = new System.Text.StringBuilder();

                        // Old/new resource ids are always the same.
                        ResourceID resourceID = GetResourceID(rrgDataRow);
                        // The resource ID is tried first and the entity ID only when the row holds
                        // no resource.
                        if (resourceID != null) {
                            sb.AppendLine(resourceID.ToString());
                        } else {
                            // OR if the node is an Entity, use it.
                            EntityID entityID = GetEntityID(rrgDataRow);
                            if (entityID != null) {
                                sb.AppendLine(entityID.ToString());
                            }
                        }

                        toolTipText = sb.ToString();
                    }

                } else if (cell.Value is StorageSize) {
                    // Example: a size of 1048576 bytes shows as 1,048,576 bytes under a culture
                    // that groups with commas.
                    toolTipText = string.Format("{0:N0} bytes", ((StorageSize)cell.Value).Bytes);

                } else if (DiffRuntimeResourceNode.GetNonVersionedFieldName(column.FieldName) == RuntimeResourceNode.STREAMING_POLICY.Name
                    || column.FieldName == "NewReferenceStreamingPolicy" || column.FieldName == "OldReferenceStreamingPolicy") {
                    // The two reference streaming policy columns also list the resource's own
                    // policies before the explanation.
                    bool isStreamingPolicyColumn = column.FieldName == "NewReferenceStreamingPolicy" || column.FieldName == "OldReferenceStreamingPolicy";
                    if (rrgDataRow != null) {
                        DataVersion dataVersion = DiffRuntimeResourceNode.IsOldFieldName(column.FieldName) ? DataVersion.Old : DataVersion.New;
                        var rrgNode = GetRowGraphNode(rrgDataRow, dataVersion);
                        if (rrgNode != null) {
                            var sb = new StringBuilder();
                            if (isStreamingPolicyColumn) {
                                sb.AppendFormat("Streaming Policy on Resource:\n{0}\n", StringUtil.Join(" and ", RuntimeResourceGraphNode.GetStreamingPolicies(rrgNode)));
                            }
                            sb.AppendLine("Explanation:");
                            StreamabilityDiagnostics.PrintStreamabilityDiagnostics(rrgNode, service.FormatNodeID, service.FormatStreamingStateID, service.GetStreamingStateTrackerNode, 10, sb);
                            toolTipText = sb.ToString();
                        }
                    }
                }
            }

            // When the cell text is truncated or the cell shows only an image, the display text is
            // put in front of any other tooltip text.
            bool validImageArea = cell.CellViewerManager != null && cell.CellViewerManager.ImageArea == ImageArea.Image;
            if (cell.GetFittedWidth() > cell.Bounds.Width || validImageArea) {
                toolTipText = cell.GetDisplayText() + (toolTipText == null ? "" : "\n" + toolTipText);
            }

            // In grids that report no column headings the column title is added so the user can
            // tell which column the cell belongs to.
            if (!row.ParentGrid.HasColumnHeadings()) {
                if (string.IsNullOrEmpty(toolTipText)) {
                    toolTipText = column.Title;
                } else {
                    toolTipText = column.Title + ":\n" + toolTipText;
                }
            }
            // The tooltip is set on the whole grid control, and OnCellMouseLeave removes it.
            gridToolTip.SetToolTip(cell.GridControl, toolTipText);
        }
        #endregion

        #region Service queries

        /// <summary>
        /// Default column order by group name; GetColumnGroupNameOrdinal ranks groups by their
        /// index here and puts unlisted groups after all of them.
        /// </summary>
        private static readonly string[] columnGroupNameOrder = new[] {
            DataColumnFactory.GetGroupName(RuntimeResourceList.ID),
            DataColumnFactory.GetGroupName(RuntimeResourceList.TARGET_PLATFORM),
            RuntimeResourceNode.LOAD_STATE.GroupName,
            DataColumnFactory.GetGroupName(RuntimeResourceList.OWNER),
            RuntimeResourceNode.TYPE.GroupName,
            RuntimeResourceNode.STREAMING_POLICY.GroupName,
            RuntimeResourceNode.GLOBAL.GroupName,
            "InitValue",
            RuntimeResourceNode.COUNT.GroupName,
            "Memory pools",
            RuntimeResourceNode.FILESIZE.GroupName,
            "Texture.Size",
            "Texture",
            RuntimeResourceList.PARTITION_COLUMN_GROUP_NAME,
            RuntimeResourceNode.PACK_TIME.GroupName,
            RuntimeResourceNode.ERROR_MESSAGE.GroupName
        };

        /// <summary>
        /// A budget that excludes global resources turns the global files filter on; no budget or
        /// one that includes them turns it off.
        /// </summary>
        private void service_LiveManager_BudgetChanged(object sender, Budget newBudget) {
            filterBinding.FilterGlobalFiles.Value = newBudget != null && !newBudget.IncludeGlobalResources;
        }

        /// <summary>
        /// Budgets are shown in the view totals row only when no filter narrows the view; the
        /// global files filter counts as active only when it differs from what the budget implies.
        /// Example: a budget excluding global resources with FilterGlobalFiles on is not an active
        /// filter.
        /// </summary>
        private void UpdateTotalsRowFilter() {
            bool filtersActive = filterBinding.SmallFilesThresholdActive
                || filterBinding.SubstringFilterActive
                || filterBinding.FilterModuleOnlyFiles
                || filterBinding.FilterGlobalFiles != (service.LiveManager.Budget != null && !service.LiveManager.Budget.IncludeGlobalResources)
                || filterBinding.FilterLoadedFiles
                || filterBinding.PartitionFilter.ContainsWildcards;

            viewTotalsRow.ShowBudgets = !filtersActive;
            // A null owner filter passes a null owner, so the budget filter is by platform alone.
            viewTotalsRow.SetBudgetFilter(filterBinding.TargetPlatformFilter.ID, filterBinding.OwnerFilter == null ? null : (RuntimeResourceOwnerID?)filterBinding.OwnerFilter.ID);
        }

        private void filterBinding_FilterChanged() {
            UpdateTotalsRowFilter();
        }

        private void filterBinding_PartitionFilterChanged(Partition newValue, Partition oldValue) {
            UpdateDrillDownFilter();
        }

        private void filterBinding_OwnerFilterChanged(RuntimeResourceOwner newValue, RuntimeResourceOwner oldValue) {
            UpdateColumnVisibility();
        }

        /// <summary>
        /// With the condition on, drill-down nodes apply the partition filter; with it off they
        /// ignore it.
        /// </summary>
        private void filterOtherStreamingStateUsers_Changed(Condition sender) {
            drillDownFilterProvider.IgnorePartitionFilter = !sender.State;
        }

        private void snapshotManager_SnapshotSelectionChanged() {
            UpdateColumnVisibility();
        }

        #endregion

        /// <summary>
        /// When expanding a list of selected rows, we can have thousands of nodes to load, which may take a while. Since the app becomes
        /// unresponsive during this process, we warn the user and provide an opportunity to cancel.
        /// </summary>
        private static void rootGrid_ExpandingRowsRecursively(ExpandingRowsRecursivelyEventArgs e) {
            // Counts every distinct node reachable from the rows, and if it exceeds 200 asks the
            // user and cancels on refusal; the node ID lookup is handed to the grid only when the
            // expansion goes ahead.
            int totalNodeCount = GetSelectedRowsExpandedNodeCount(e.RowsToExpand);
            if (totalNodeCount > EXPAND_SELECTED_ROWS_THRESHOLD) {
                if (Dialog.Confirm(
                        string.Format("The selection you are about to expand contains {0} nodes. This can take a long time. Do you want to continue?", totalNodeCount)) == false) {
                    e.Cancel = true;
                    return;
                }
            }

            e.GetNodeID = GetNodeID;
        }

        /// <summary>
        /// Uses the node ID of the row's first version node.
        /// </summary>
        private static object GetNodeID(DataRow row) {
            return GetRowGraphNodes(row).First().Value.NodeID;
        }

        /// <summary>
        /// Counts distinct node IDs across all versions of each row plus all users reached
        /// recursively; the shared visited set counts each node once. Example: two rows used by the
        /// same entity count that entity once.
        /// </summary>
        private static int GetSelectedRowsExpandedNodeCount(IEnumerable<DataRow> rows) {
            Set<RuntimeResourceGraphNodeID> visitedNodeIDs = new Set<RuntimeResourceGraphNodeID>();
            foreach (DataRow row in rows) {
                foreach (var graphNodePair in GetRowGraphNodes(row)) {
                    if (!visitedNodeIDs.Contains(graphNodePair.Value.NodeID)) {
                        visitedNodeIDs.Add(graphNodePair.Value.NodeID);
                        var node = graphNodePair.Value as IRuntimeResourceNode;
                        if (node != null) {
                            VisitUsersRecursively(node.Users, visitedNodeIDs);
                        }
                    }
                }
            }

            return visitedNodeIDs.Count;
        }

        /// <summary>
        /// Nodes already visited are skipped before recursing, so shared users and reference cycles
        /// are not walked again.
        /// </summary>
        private static void VisitUsersRecursively(IEnumerable<ResourceReference> references, ICollection<RuntimeResourceGraphNodeID> visitedNodeIDs) {
            foreach (ResourceReference reference in references) {
                if (!visitedNodeIDs.Contains(reference.Source.NodeID)) {
                    visitedNodeIDs.Add(reference.Source.NodeID);
                    var node = reference.Source as IRuntimeResourceNode;
                    if (node != null) {
                        VisitUsersRecursively(node.Users, visitedNodeIDs);
                    }
                }
            }
        }

        #region Helpers for streaming resource profiler

        /// <summary>
        /// Copies the binding's partition filter into the provider shared by all drill-down nodes.
        /// </summary>
        private void UpdateDrillDownFilter() {
            drillDownFilterProvider.PartitionFilter = filterBinding.PartitionFilter;
        }

        #endregion

        #region Column management

        /// <summary>
        /// A column is shown only when its data column exists, is not hidden by the list and
        /// IsRelevant accepts its field; Visible is assigned only when the value changes.
        /// </summary>
        private void UpdateColumnVisibility() {
            foreach (Xceed.Grid.Column column in rootGrid.Columns) {
                bool isVisible = false;
                DataColumn dataColumn = GetDataColumn(column);
                if (dataColumn != null) {
                    isVisible =
                        !RuntimeResourceList.IsHidden(dataColumn) &&
                        IsRelevant(column.FieldName);
                }
                if (column.Visible != isVisible) {
                    column.Visible = isVisible;
                }
            }
        }

        /// <summary>
        /// Old fields need an old snapshot, diff fields need both snapshots, the owner column is
        /// hidden while a single owner is filtered, and the target platform column is always
        /// hidden. Example: with no old snapshot selected, old and diff columns are hidden and new
        /// ones stay.
        /// </summary>
        private bool IsRelevant(string fieldName) {
            if (DiffRuntimeResourceNode.IsOldFieldName(fieldName) &&
                InfoFileSelector.IsNoSnapshotSelection(snapshotManager.OldSnapshotSelection)) {
                return false;
            }
            if (RuntimeResourceList.IsDiffFieldName(fieldName) &&
                (
                    InfoFileSelector.IsNoSnapshotSelection(snapshotManager.OldSnapshotSelection) ||
                    InfoFileSelector.IsNoSnapshotSelection(snapshotManager.NewSnapshotSelection)
                )) {
                return false;
            }

            if (DiffRuntimeResourceNode.GetNonVersionedFieldName(fieldName) == RuntimeResourceList.OWNER &&
                filterBinding.OwnerFilter != null) {
                return false;
            }

            if (fieldName == RuntimeResourceList.TARGET_PLATFORM) {
                return false;
            }

            return true;
        }

        /// <summary>
        /// Orders by group rank, then by plain title ignoring case, then by version with old before
        /// new before diff; for example old, new and diff columns of the same field end up in that
        /// order.
        /// </summary>
        private static int CompareColumnsByDefaultOrder(Column a, Column b) {
            int aColumnNameOrdinal = GetColumnGroupNameOrdinal(a);
            int bColumnNameOrdinal = GetColumnGroupNameOrdinal(b);
            if (aColumnNameOrdinal != bColumnNameOrdinal) {
                return aColumnNameOrdinal.CompareTo(bColumnNameOrdinal);
            }

            string aColumnName = DataColumnFactory.GetPlainFieldName(a.Title);
            string bColumnName = DataColumnFactory.GetPlainFieldName(b.Title);
            int columnNameComparison = string.Compare(aColumnName, bColumnName, StringComparison.OrdinalIgnoreCase);
            if (columnNameComparison != 0) {
                return columnNameComparison;
            }

            int aColumnNameVersionOrdinal = GetColumnNameVersionOrdinal(a.FieldName);
            int bColumnNameVersionOrdinal = GetColumnNameVersionOrdinal(b.FieldName);
            return aColumnNameVersionOrdinal.CompareTo(bColumnNameVersionOrdinal);
        }

        /// <summary>
        /// The diff check runs first, so a name matching both the diff and old tests ranks 2.
        /// </summary>
        private static int GetColumnNameVersionOrdinal(string text) {
            if (RuntimeResourceList.IsDiffFieldName(text)) {
                return 2;
            } else if (DiffRuntimeResourceNode.IsOldFieldName(text)) {
                return 0;
            } else {
                return 1;
            }
        }

        /// <summary>
        /// Columns without a data column or with a group missing from columnGroupNameOrder rank
        /// after every listed group.
        /// </summary>
        private static int GetColumnGroupNameOrdinal(Column column) {
            DataColumn dataColumn = GetDataColumn(column);
            if (dataColumn == null) {
                return columnGroupNameOrder.Length;
            }

            string groupName = RuntimeResourceList.GetColumnGroupName(dataColumn);
            int result = columnGroupNameOrder.IndexOf(groupName);
            if (result == -1) {
                return columnGroupNameOrder.Length;
            }
            return result;
        }

        #endregion

        /// <summary>
        /// Does nothing when no handler is attached.
        /// </summary>
        private void RaiseNodeDoubleClicked(RuntimeResourceGraphNodeID nodeID, string fieldName) {
            if (NodeDoubleClicked != null) {
                NodeDoubleClicked(nodeID, fieldName);
            }
        }
    }
}
