/*
 * A dockable editor window that reads gameplay metrics from a database, shows them in two grids
 * and draws chosen records as markers in the active engine. Loading fills metricsDataList with one
 * Metric per table; selecting a metric rebuilds StatList from that Metric's Stat columns and Data
 * rows. Row index in StatList always equals the index in the Metric's DataList, so every handler
 * reaches a record through the grid row number. The user must pick which column holds positions
 * (metricSpatialDataIndex) before drawing, jumping or grouping; grouping replaces a metric's rows
 * with k-means clusters per room, and engine draw calls are tracked per record by DrawID.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;

using RENNOTIX.Tools.Resource;
using RENNOTIX.Tools.G2Utility;
using RENNOTIX.ToolsBase.Docking;
using RENNOTIX.ToolsBase.Model.PluginServices;

using RENNOTIX.ToolsBase.Model.Engine;
using RENNOTIX.Editor.Services;

using Metrics;

namespace RENNOTIX.Editor.MetricsViewerServices
{
    public partial class MetricsViewer : DockWindow
    {
        /// <summary>
        /// One database table: its visible columns, its rows, and two per-metric toggles that
        /// survive switching between metrics until the next full load.
        /// </summary>
        private class Metric
        {
            /// <summary>
            /// Both lists start empty so callers can loop over a fresh Metric, such as the
            /// placeholders from GetSelectedMetric, without null checks.
            /// </summary>
            public Metric(string name)
            {
                Name = name;
                StatList = new List<Stat>();
                DataList = new List<Data>();
                DrawAll = false;
                GroupSpatial = false;
            }

            /// <summary>
            /// Table name; also used to find this Metric again from the text in MetricsList and to
            /// build the SQL in LoadMetric.
            /// </summary>
            public string Name { get; set; }
            /// <summary>
            /// Column descriptions in display order; each Data.Values list is read with the same
            /// indexes.
            /// </summary>
            public List<Stat> StatList { get; set; }
            public List<Data> DataList { get; set; }
            /// <summary>
            /// True while the Draw All button is in its "Draw None" state for this metric.
            /// </summary>
            public bool DrawAll { get; set; }
            /// <summary>
            /// When true, StatList and DataList hold cluster rows (Group, RoomID, Count, Positions)
            /// instead of the table rows.
            /// </summary>
            public bool GroupSpatial { get; set; }
        }
        /// <summary>
        /// One column of a metric; Name becomes both the grid column name and the selected SQL
        /// column.
        /// </summary>
        private class Stat
        {
            public Stat(string name, string datatype)
            {
                Name = name;
                // Set from the database type in LoadMetric, or to "Not important" for columns
                // added by the code.
                DataType = datatype;
            }

            public string Name { get; set; }
            public string DataType { get; set; }
        }
        /// <summary>
        /// One row of a metric plus the state of its marker in the engine.
        /// </summary>
        private class Data
        {
            public Data()
            {
                Values = new List<string>();
                Draw = false;
                // uint.MaxValue marks a record that has never received an engine draw call.
                DrawID = uint.MaxValue;
                // Default marker color; GroupSpatialToolStripButton_Click overwrites it for
                // cluster rows.
                Color = 0x4C0000FF;
            }

            /// <summary>
            /// Cell texts, one per Stat in the same order; for cluster rows index 3 holds all
            /// positions joined by ';'.
            /// </summary>
            public List<string> Values { get; set; }
            /// <summary>
            /// Mirrors the Draw checkbox column and whether an engine draw call is believed to
            /// exist for this record.
            /// </summary>
            public bool Draw { get; set; }
            /// <summary>
            /// Handle returned by AddMetricDrawCall and later passed to RemoveMetricDrawCall.
            /// </summary>
            public uint DrawID { get; set; }
            public uint Color { get; set; }
        }
        private enum DrawMode
        {
            None,
            Point,
            Line
        }
        // Members
        List<Metric> metricsDataList = new List<Metric>();
        /// <summary>
        /// Stays -1 until LoadAllMetrics runs with an active engine, which sets it to 0; the level
        /// filter in LoadMetric compares against this value.
        /// </summary>
        int levelIndex = -1;
        /// <summary>
        /// One direction flag shared by all columns: each header click sorts the opposite way from
        /// the previous click, whichever column it was.
        /// </summary>
        bool sortAscending = true;
        bool filterCurrentLevel = false;
        /// <summary>
        /// Index into Data.Values of the column holding "x,y,z" text; -1 means none chosen, which
        /// blocks drawing, jumping and grouping.
        /// </summary>
        int metricSpatialDataIndex = -1;
        DrawMode metricDrawMode = DrawMode.None;
        /// <summary>
        /// Last metric shown in StatList; UpdateStatList compares names with it to decide whether
        /// the spatial column choice must be reset.
        /// </summary>
        Metric oldMetric;

        // Constructor
        public MetricsViewer()
        {
            // Controls must exist before anything else; the config path set next has to be in
            // place before LoadAllMetrics asks MetricsConfig for the connection string.
            InitializeComponent();

            // The resource ID is turned into a file path so MetricsConfig reads its settings,
            // including ConnectionString and the table and column exception lists, from that file.
            ResourceID modulesConfigResourceID = new ResourceID("modules:/Metrics.config");
            MetricsConfig.Instance.ConfigFile = Singleton<ResourceDatabase>.Instance.ConvertResourceIDToFilePath(modulesConfigResourceID);
        }

        private void MetricsList_SelectionChanged(object sender, EventArgs e)
        {
            // Clearing MetricsList also raises this event with no selected rows; the guard keeps
            // that from rebuilding StatList for a placeholder metric.
            if (MetricsList.SelectedRows.Count > 0)
            {
                UpdateStatList(GetSelectedMetric());
            }
        }

        private void StatList_SelectionChanged(object sender, EventArgs e)
        {
            if (StatList.SelectedRows.Count > 0)
            {
                Metric selectedMetric = GetSelectedMetric();
                // Relies on grid rows and DataList staying in the same order; only the first
                // selected row is used for the highlight.
                Data selectedData = selectedMetric.DataList[StatList.SelectedRows[0].Index];
                // Records without a marker get no highlight, so selecting an undrawn row leaves
                // any earlier highlight in place.
                if (selectedData.Draw) // selects metric under selected data
                {
                    SetMetricSelectedDraw(selectedData);
                }
            }
        }

        private void LoadMetricsToolStripButton_Click(object sender, EventArgs e)
        {
            // LoadAllMetrics fills the data and clears both grids; UpdateMetricsList then shows
            // the table names again, keeping the earlier row index selected if it still exists.
            LoadAllMetrics();
            UpdateMetricsList();
        }

        private void FilterCurrentLevelToolStripButton_Click(object sender, EventArgs e)
        {
            // The flag is read inside LoadMetric, so a full reload is needed for the new filter to
            // take effect.
            filterCurrentLevel = !filterCurrentLevel;
            LoadAllMetrics();
            UpdateMetricsList();
        }

        private void GroupSpatialToolStripButton_Click(object sender, EventArgs e)
        {
            // Without a selected row this gets a placeholder Metric, so the toggle then changes an
            // object that is not in metricsDataList.
            Metric metric = GetSelectedMetric();
            metric.GroupSpatial = !metric.GroupSpatial;
            metric.DrawAll = false;
            // Existing markers are removed first because the records they belong to are about to
            // be replaced or reloaded, which would leave their DrawIDs pointing at nothing.
            RemoveAllMetricDraws(metric);

            if (metric.GroupSpatial)
            {
                // A null result means the user was already warned (no spatial column or a
                // non-vector value); an empty list, returned when no engine is active, still
                // switches the metric to grouped mode with no rows.
                List<string> groupedSpatialData = GroupSpatialData(metric);
                if (groupedSpatialData == null)
                {
                    metric.GroupSpatial = false;
                    UpdateMetricsList();
                    return;
                }

                // The grouped view has exactly four columns, matching the four fields of each
                // string built by GroupSpatialData.
                metric.StatList.Clear();
                Stat stat;
                stat = new Stat("Group", "Not important"); metric.StatList.Add(stat);
                stat = new Stat("RoomID", "Not important"); metric.StatList.Add(stat);
                stat = new Stat("Count", "Not important"); metric.StatList.Add(stat);
                stat = new Stat("Positions", "Not important"); metric.StatList.Add(stat);

                // min starts high so the first count replaces it; max starts at 0 so the first
                // count replaces it as well.
                uint min = 0xFFFF;
                uint max = 0;
                metric.DataList.Clear();
                foreach (string itData in groupedSpatialData)
                {
                    // Each group string is "group;roomID;count;pos1;pos2;...", so fields 0 to 2
                    // are fixed and every later field is one position.
                    string[] itSplitData = itData.Split(';');
                    Data data = new Data();
                    data.Values.Add(itSplitData[0]); // group
                    data.Values.Add(itSplitData[1]); // roomID
                    data.Values.Add(itSplitData[2]); // count

                    // positions
                    string positions = "";
                    // Parentheses are stripped from each position so the stored text is plain
                    // comma-separated numbers, which the later Split(',') parsers expect; each
                    // cluster has at least one position, so the trailing ';' removed below always
                    // exists.
                    for (int i = 3; i < itSplitData.Length; i++)
                    {
                        positions += itSplitData[i] + ";";
                        positions = positions.Replace("(", "");
                        positions = positions.Replace(")", "");
                    }
                    positions = positions.Remove(positions.Length - 1);
                    data.Values.Add(positions);
                    metric.DataList.Add(data);

                    // Tracks the range of counts across all groups so colors can be scaled between
                    // the smallest and largest group.
                    if (Convert.ToInt32(data.Values[2]) > max)
                    {
                        max = Convert.ToUInt32(data.Values[2]);
                    }
                    if (Convert.ToInt32(data.Values[2]) < min)
                    {
                        min = Convert.ToUInt32(data.Values[2]);
                    }
                }

                // figure out color depending on data count (more count => redder color)
                float colorConstant = (max > min) ? (255) / (max - min) : 0;
                // The division above is done on uint values before conversion, so min 2 and max 12
                // give 255 / 10 = 25; a group of 12 then gets r = 250 and g = 5, a group of 2 gets
                // r = 0 and g = 255. When all counts are equal the constant is 0 and every group
                // gets r = 0, g = 255.
                foreach (Data itData in metric.DataList)
                {
                    uint r = (uint)((Convert.ToInt32(itData.Values[2]) - min) * colorConstant);
                    uint g = (uint)((255) - (uint)((Convert.ToInt32(itData.Values[2]) - min) * colorConstant));
                    // r goes in the low byte, g in the next byte and 0x4C in the top byte, leaving
                    // the third byte zero.
                    itData.Color = (uint)0x4C000000 | (g << 8) | r;
                }
            }
            else
            {
                // Turning grouping off reloads the table rows from the database, since the cluster
                // rows replaced them in memory.
                LoadMetric(metric.Name);
            }
            // UpdateMetricsList re-selects the same metric row, which raises
            // MetricsList_SelectionChanged and rebuilds StatList with the new columns.
            UpdateMetricsList();
        }

        private void DrawSelectedToolStripButton_Click(object sender, EventArgs e)
        {
            // Checked before the engine so the user sees the warning even when no level is open.
            if (metricSpatialDataIndex == -1)
            {
                MessageBox.Show("You haven't selected what part of the metric contains the spatial data!\n\nAborting draw", "Metric Viewer Warning");
                return;
            }
            IEngineService engineService = ServiceManager.Instance.GetServiceInstance<IEngineService>();
            if (engineService.ActiveEngine == null)
            {
                return;
            }
            Metric selectedMetric = GetSelectedMetric();
            // Each selected grid row maps to the DataList entry at the same index; rows already
            // drawn are skipped so no second draw call is created for them.
            foreach (DataGridViewRow it in StatList.SelectedRows)
            {
                Data data = selectedMetric.DataList[it.Index];
                if (!data.Draw)
                {
                    if (selectedMetric.GroupSpatial)
                    {
                        DrawMetricDataGroupedSpatial(data);
                    }
                    else
                    {
                        DrawMetricData(data);
                    }
                }
            }
            // Rebuilding the grid refreshes the Draw checkboxes from the Draw flags set by the
            // draw methods.
            UpdateStatList(selectedMetric);
        }

        private void ClearDrawSelectedToolStripButton_Click(object sender, EventArgs e)
        {
            IEngineService engineService = ServiceManager.Instance.GetServiceInstance<IEngineService>();
            if (engineService.ActiveEngine == null)
            {
                return;
            }
            Metric selectedMetric = GetSelectedMetric();
            foreach (DataGridViewRow it in StatList.SelectedRows)
            {
                Data data = selectedMetric.DataList[it.Index];
                // Only records believed drawn have a valid DrawID to remove; Draw is reset here
                // because RemoveMetricDraw does not change it.
                if (data.Draw)
                {
                    RemoveMetricDraw(data);
                    data.Draw = false;
                }
            }
            UpdateStatList(selectedMetric);
        }

        private void DrawAllToolStripButton_Click(object sender, EventArgs e)
        {
            if (metricSpatialDataIndex == -1)
            {
                MessageBox.Show("You haven't selected what part of the metric contains the spatial data!\n\nAborting draw", "Metric Viewer Warning");
                return;
            }
            IEngineService engineService = ServiceManager.Instance.GetServiceInstance<IEngineService>();
            if (engineService.ActiveEngine == null)
            {
                return;
            }
            Metric selectedMetric = GetSelectedMetric();
            // DrawAll is kept per metric, so the button caption is updated here and again by
            // UpdateStatList whenever another metric is shown.
            selectedMetric.DrawAll = !selectedMetric.DrawAll;
            if (selectedMetric.DrawAll)
            {
                DrawAllToolStripButton.Text = "Draw None";
            }
            else
            {
                DrawAllToolStripButton.Text = "Draw All";
            }

            if (selectedMetric.DrawAll)
            {
                // Draws every record not yet drawn, so records drawn one by one earlier keep their
                // existing markers.
                foreach (Data it in selectedMetric.DataList)
                {
                    if (!it.Draw)
                    {
                        if (selectedMetric.GroupSpatial)
                        {
                            DrawMetricDataGroupedSpatial(it);
                        }
                        else
                        {
                            DrawMetricData(it);
                        }
                    }
                }
            }
            else
            {
                // Turning Draw All off removes all engine markers and resets every Draw flag of
                // this metric, including those drawn one by one.
                RemoveAllMetricDraws(selectedMetric);
            }
            UpdateStatList(selectedMetric);
        }

        private void StatList_CellValueChanged(object sender, DataGridViewCellEventArgs e)
        {
            // Header cells report -1 indexes, so only real cells are handled.
            if (e.RowIndex >= 0 && e.ColumnIndex >= 0)
            {
                // The last column is always the Draw checkbox added by UpdateStatList; edits in
                // other columns are ignored.
                if (e.ColumnIndex == (StatList.Columns.Count - 1))
                {
                    Metric metric = GetSelectedMetric();
                    // The old value is kept so a marker is removed only when the box really went
                    // from checked to unchecked.
                    bool oldData = metric.DataList[e.RowIndex].Draw;
                    // The checkbox value is copied into the record before drawing; DrawMetricData
                    // sets it back to false when it cannot draw.
                    metric.DataList[e.RowIndex].Draw = (bool)StatList.Rows[e.RowIndex].Cells[e.ColumnIndex].Value;
                    if (metric.DataList[e.RowIndex].Draw)
                    {
                        if (metric.GroupSpatial)
                        {
                            DrawMetricDataGroupedSpatial(metric.DataList[e.RowIndex]);
                        }
                        else
                        {
                            DrawMetricData(metric.DataList[e.RowIndex]);
                        }
                    }
                    else
                    {
                        if (oldData != metric.DataList[e.RowIndex].Draw)
                        {
                            RemoveMetricDraw(metric.DataList[e.RowIndex]);
                        }
                    }
                }
            }
        }

        void StatList_CellMouseDoubleClick(object sender, DataGridViewCellMouseEventArgs e)
        {
            if (e.RowIndex >= 0 && e.ColumnIndex >= 0)
            {
                Metric metric = GetSelectedMetric();
                string[] vector;
                // Grouped rows jump to the first position of the cluster (field 3 holds all
                // positions), so no spatial column is needed in that mode.
                if (metric.GroupSpatial)
                {
                    string first = metric.DataList[e.RowIndex].Values[3].Split(';')[0];
                    vector = first.Split(',');
                }
                else
                {
                    if (metricSpatialDataIndex == -1)
                    {
                        MessageBox.Show("You haven't selected what part of the metric contains the spatial data!\n\nAborting jump", "Metric Viewer Warning");
                        return;
                    }
                    vector = metric.DataList[e.RowIndex].Values[metricSpatialDataIndex].Split(',');
                }
                // Anything but three comma-separated parts is refused; for example "1.5,2,3" gives
                // three parts and is accepted.
                if (vector.Length != 3)
                {
                    MessageBox.Show("You have clicked data which isn't a vector. Please select something different\n\nAborting jump", "Metric Viewer Warning");
                    return;
                }
                Vector3 pos = new Vector3((float)Convert.ToDouble(vector[0]), (float)Convert.ToDouble(vector[1]), (float)Convert.ToDouble(vector[2]));

                IEngineService engineService = ServiceManager.Instance.GetServiceInstance<IEngineService>();
                // The camera move goes through engineService.Master, not ActiveEngine, so it is
                // skipped only when Master is null.
                if (engineService.Master != null)
                {
                    engineService.Master.Camera.MoveCameraToPosition(pos);
                }
            }
        }

        private void StatList_ColumnHeaderMouseClick(object sender, DataGridViewCellMouseEventArgs e)
        {
            Metric metric;
            metric = GetSelectedMetric();
            // Clicks on the Draw checkbox column, always the last, do not sort.
            if (e.ColumnIndex >= StatList.Columns.Count - 1)
            {
                return;
            }
            if (sortAscending)
            {
                // Sorting is on the strings, not numbers, so "10" sorts before "9"; sorting
                // DataList itself and rebuilding the grid keeps row indexes and records aligned.
                metric.DataList.Sort((d1, d2) => d1.Values[e.ColumnIndex].CompareTo(d2.Values[e.ColumnIndex]));
                sortAscending = false;
            }
            else
            {
                metric.DataList.Sort((d1, d2) => -d1.Values[e.ColumnIndex].CompareTo(d2.Values[e.ColumnIndex]));
                sortAscending = true;
            }
            UpdateStatList(metric);
        }

        private void SpatialDataSelectorButton_MenuItemClick(object sender, EventArgs e)
        {
            // Only one spatial column can be chosen, so every item is unchecked before the clicked
            // one is checked.
            foreach (ToolStripMenuItem it in SpatialDataSelectorButton.DropDownItems)
            {
                it.Checked = false;
            }

            ToolStripMenuItem menuItem = (ToolStripMenuItem)sender;
            menuItem.Checked = true;
            SpatialDataSelectedToolStripLabel.Text = menuItem.Text;

            // Finds the grid column whose name equals the chosen text; the menu is built from the
            // same Stat list as the columns, so a match normally exists. If none is found the
            // previous index is kept.
            for (int i = 0; i < StatList.ColumnCount; i++)
            {
                if (StatList.Columns[i].Name == SpatialDataSelectedToolStripLabel.Text)
                {
                    metricSpatialDataIndex = i;
                    break;
                }
            }
        }

        private void DrawModeToolStripButton_MenuItemClick(object sender, EventArgs e)
        {
            foreach (ToolStripMenuItem it in DrawModeToolStripDropDownButton.DropDownItems)
            {
                it.Checked = false;
            }

            ToolStripMenuItem menuItem = (ToolStripMenuItem)sender;
            menuItem.Checked = true;
            DrawModeToolStripLabel.Text = menuItem.Text;

            // The mode is taken from the item text, so these strings must match the menu item
            // texts exactly.
            if (menuItem.Text == "None")
            {
                metricDrawMode = DrawMode.None;
            }
            else if (menuItem.Text == "Point")
            {
                metricDrawMode = DrawMode.Point;
            }
            else if (menuItem.Text == "Line")
            {
                metricDrawMode = DrawMode.Line;
            }

            // The mode is sent to the engine only if one is active; otherwise it is only stored
            // and shown in the label.
            IEngineService engineService = ServiceManager.Instance.GetServiceInstance<IEngineService>();
            if (engineService.ActiveEngine != null)
            {
                engineService.ActiveEngine.SetMetricDrawMode((int)metricDrawMode);
            }
        }

        private void LoadAllMetrics()
        {
            // Markers from the old data are removed before the list is cleared, while their
            // records are still reachable.
            foreach (Metric itMetric in metricsDataList)
            {
                RemoveAllMetricDraws(itMetric);
            }
            metricsDataList.Clear();
            MetricsList.Rows.Clear();
            StatList.Columns.Clear();
            StatList.Rows.Clear();
            // A fresh load starts the shared sort direction at ascending again.
            sortAscending = true;
            IEngineService engineService = ServiceManager.Instance.GetServiceInstance<IEngineService>();
            if (engineService.ActiveEngine != null)
            {
                levelIndex = 0;
            }

            // The connection here only serves to list the tables; LoadMetric opens its own
            // connection for each table.
            DBConnection.Instance.ConnectionString = MetricsConfig.Instance.GetAppSetting("ConnectionString");
            DBConnection.Instance.CreateConnection();
            List<string> metrics = DBConnection.Instance.GetTables();
            DBConnection.Instance.CloseConnection();
            foreach (string itMetric in metrics)
            {
                LoadMetric(itMetric);
            }
        }

        /// <summary>
        /// Loads or reloads one table into metricsDataList; a table that no longer exists or is on
        /// the config exception list is skipped without change.
        /// </summary>
        private void LoadMetric(string metric)
        {
            DBConnection.Instance.ConnectionString = MetricsConfig.Instance.GetAppSetting("ConnectionString");
            DBConnection.Instance.CreateConnection();
            List<string> metrics = DBConnection.Instance.GetTables();
            if (!(metrics.Exists(str => str == metric)))
            {
                return;
            }
            if (MetricsConfig.Instance.GetTableExceptionList().Contains(metric))
            {
                return;
            }

            // An existing Metric object is reused, so its DrawAll and GroupSpatial flags survive a
            // reload while its columns and rows are replaced.
            Metric existingMetric = metricsDataList.Find(m => m.Name == metric);
            if (existingMetric == null)
            {
                existingMetric = new Metric(metric);
                metricsDataList.Add(existingMetric);
            }
            else
            {
                existingMetric.StatList.Clear();
                existingMetric.DataList.Clear();
            }
            List<string> columns = DBConnection.Instance.GetColumns(existingMetric.Name);
            // GetColumns returns a flat list of name and type pairs, so the loop steps by two; for
            // example ["Pos","nvarchar","RoomID","int"] gives two Stats.
            for (int i = 0; i < columns.Count; i += 2)
            {
                if (!MetricsConfig.Instance.GetColumnExceptionList().Contains(columns[i]))
                {
                    existingMetric.StatList.Add(new Stat(columns[i], columns[i + 1]));
                }
            }
            // These three columns come from the joined Metadata and Session tables, so they are
            // always appended after the table's own columns.
            existingMetric.StatList.Add(new Stat("Timestamp", "Not important"));
            existingMetric.StatList.Add(new Stat("GamerTag", "Not important"));
            existingMetric.StatList.Add(new Stat("Session.SessionID", "Not important"));

            string command = "";
            // The SELECT list follows StatList order, which is what lets the flat result be cut
            // back into rows below.
            command += " SELECT " + existingMetric.StatList[0].Name;
            for (int i = 1; i < existingMetric.StatList.Count; i++)
            {
                command += ", " + existingMetric.StatList[i].Name;
            }
            command += " FROM dbo." + metric;
            command += " INNER JOIN Metadata ON " + metric + ".MetadataId = Metadata.MetadataId";
            command += " INNER JOIN Session ON " + metric + ".SessionID = Session.SessionID";
            // The WHERE clause is added only if the table has a LevelIndex column; otherwise
            // filtering has no effect on this table.
            if (filterCurrentLevel)
            {
                foreach (Stat it in existingMetric.StatList)
                {
                    if (it.Name == "LevelIndex")
                    {
                        command += " WHERE dbo." + metric + ".LevelIndex = " + levelIndex;
                        break;
                    }
                }
            }

            // RunCommand returns all cells as one flat list, row after row.
            List<String> values = DBConnection.Instance.RunCommand(command);

            int itValues = 0;
            // The flat list is cut into chunks of StatList.Count; with 4 columns and 12 values
            // this makes 3 Data rows.
            while (itValues < values.Count)
            {
                Data data = new Data();
                existingMetric.DataList.Add(data);
                for (int itSpecificStat = 0; itSpecificStat < existingMetric.StatList.Count; itSpecificStat++)
                {
                    data.Values.Add(values[itValues + itSpecificStat]);
                }
                itValues += existingMetric.StatList.Count;
            }
            DBConnection.Instance.CloseConnection();
        }

        private void UpdateMetricsList()
        {
            // The selected row index is remembered so the same position can be selected again
            // after the rows are rebuilt.
            int selectedIndex = -1;
            if (MetricsList.SelectedRows.Count > 0)
            {
                selectedIndex = MetricsList.SelectedRows[0].Index;
            }
            MetricsList.Rows.Clear();
            // All rows are built first and added in one AddRange call.
            DataGridViewRow [] rows = new DataGridViewRow[metricsDataList.Count];
            for (int i = 0; i < metricsDataList.Count; i++)
            {
                rows[i] = new DataGridViewRow();
                rows[i].Cells.Add(new DataGridViewTextBoxCell());
                rows[i].Cells[0].Value = metricsDataList[i].Name;
            }
            MetricsList.Rows.AddRange(rows);
            // Restores the old selection only when that index still exists; setting CurrentCell
            // selects the row and so triggers MetricsList_SelectionChanged.
            if (MetricsList.Rows.Count > selectedIndex && selectedIndex >= 0)
            {
                MetricsList.CurrentCell = MetricsList.Rows[selectedIndex].Cells[0];
            }
        }

        /// <summary>
        /// Rebuilds StatList, the toolbar states and the spatial-column menu from one Metric, so it
        /// must run after any change to that metric's columns, rows or Draw flags.
        /// </summary>
        private void UpdateStatList(Metric selectedmetric)
        {
            StatList.Rows.Clear();
            StatList.Columns.Clear();

            // The button caption and Group Spatially check state are stored per metric and
            // restored here when switching metrics.
            if (selectedmetric.DrawAll)
            {
                DrawAllToolStripButton.Text = "Draw None";
            }
            else
            {
                DrawAllToolStripButton.Text = "Draw All";
            }

            if (selectedmetric.GroupSpatial)
            {
                GroupSpatialToolStripButton.CheckState = CheckState.Checked;
            }
            else
            {
                GroupSpatialToolStripButton.CheckState = CheckState.Unchecked;
            }

            foreach (Stat it in selectedmetric.StatList)
            {
                DataGridViewTextBoxColumn colText = new DataGridViewTextBoxColumn();
                colText.AutoSizeMode = DataGridViewAutoSizeColumnMode.Fill;
                colText.HeaderText = it.Name;
                colText.Name = it.Name;
                // Programmatic sort mode stops the grid from sorting rows by itself, which would
                // break the link between row index and DataList index;
                // StatList_ColumnHeaderMouseClick sorts instead.
                colText.SortMode = DataGridViewColumnSortMode.Programmatic;
                StatList.Columns.Add(colText);
            }
            // The Draw checkbox column is always last, which CellValueChanged and the header-click
            // handler depend on.
            DataGridViewCheckBoxColumn colCheckbox = new DataGridViewCheckBoxColumn();
            colCheckbox.AutoSizeMode = DataGridViewAutoSizeColumnMode.ColumnHeader;
            colCheckbox.HeaderText = "Draw";
            colCheckbox.Name = "DrawColumnCheckBox";
            StatList.Columns.Add(colCheckbox);

            DataGridViewRow[] rows = new DataGridViewRow[selectedmetric.DataList.Count];
            for (int i = 0; i < selectedmetric.DataList.Count; i++)
            {
                rows[i] = new DataGridViewRow();
                // Cells are filled from Values in Stat order, then one checkbox cell is added; its
                // index equals the checkbox column index.
                for (int j = 0; j < selectedmetric.DataList[i].Values.Count; j++)
                {
                    rows[i].Cells.Add(new DataGridViewTextBoxCell());
                    rows[i].Cells[j].Value = selectedmetric.DataList[i].Values[j];
                }
                rows[i].Cells.Add(new DataGridViewCheckBoxCell());
                rows[i].Cells[StatList.Columns.Count - 1].Value = selectedmetric.DataList[i].Draw;
            }
            StatList.Rows.AddRange(rows);

            // The spatial-column menu is rebuilt to list this metric's columns, each wired to
            // SpatialDataSelectorButton_MenuItemClick.
            SpatialDataSelectorButton.DropDownItems.Clear();
            foreach (Stat it in selectedmetric.StatList)
            {
                ToolStripMenuItem itemButton = new ToolStripMenuItem();
                itemButton.Text = it.Name;
                itemButton.Click += new System.EventHandler(SpatialDataSelectorButton_MenuItemClick);
                SpatialDataSelectorButton.DropDownItems.Add(itemButton);
            }

            // reset spatial data selection if a different metric is shown
            if (oldMetric == null ||
                (oldMetric != null && oldMetric.Name != selectedmetric.Name))
            {
                // Showing the same metric again, such as after sorting or drawing, keeps the
                // chosen spatial column.
                SpatialDataSelectedToolStripLabel.Text = "None";
                metricSpatialDataIndex = -1;
                oldMetric = selectedmetric;
            }
        }

        /// <summary>
        /// Callers never get null: with no selection this returns a new Metric named "Empty", and a
        /// name not found in metricsDataList gives a new Metric with an empty name.
        /// </summary>
        private Metric GetSelectedMetric()
        {
            if (MetricsList.SelectedRows.Count == 0)
            {
                return new Metric("Empty");
            }

            int index = MetricsList.SelectedRows[0].Index;
            string selected = (string)MetricsList.Rows[index].Cells[0].Value;
            Metric metric = new Metric("");
            foreach (Metric it in metricsDataList)
            {
                if (it.Name == selected)
                {
                    metric = it;
                    break;
                }
            }

            return metric;
        }

        /// <summary>
        /// Straight-line distance between two points; for (0,0,0) and (3,4,0) it returns 5.
        /// </summary>
        double VectorDistance(Vector3 p1, Vector3 p2)
        {
            double dist = 0;
            dist += Math.Pow(p2.x - p1.x, 2);
            dist += Math.Pow(p2.y - p1.y, 2);
            dist += Math.Pow(p2.z - p1.z, 2);
            dist = Math.Sqrt(dist);
            return dist;
        }

        /// <summary>
        /// Groups positions by room and clusters each room with KMeansClustering, returning one
        /// string per non-empty cluster; returns null after a warning, and an empty list when no
        /// engine is active.
        /// </summary>
        private List<string> GroupSpatialData(Metric metric)
        {
            IEngineService engineService = ServiceManager.Instance.GetServiceInstance<IEngineService>();
            if (engineService.ActiveEngine == null)
            {
                return new List<string>();
            }

            // get roomID index
            ushort roomIDIndex = 0xFFFF;
            int loopIndex;
            // 0xFFFF means no RoomID column; if several columns are named RoomID the last one
            // wins.
            for (loopIndex = 0; loopIndex < metric.StatList.Count; loopIndex++)
            {
                if (metric.StatList[loopIndex].Name == "RoomID")
                {
                    roomIDIndex = (ushort)loopIndex;
                }
            }

            // there must be a spatial data index
            if (metricSpatialDataIndex == -1)
            {
                MessageBox.Show("You haven't selected what part of the metric contains the spatial data!\n\nAborting spatial grouping", "Metric Viewer Warning");
                return null;
            }

            // group by roomID
            Dictionary<ushort, List<Vector3>> sortMetricRoomID = new Dictionary<ushort, List<Vector3>>();
            foreach (Data itData in metric.DataList)
            {
                // data check
                string[] vectorSplit = itData.Values[metricSpatialDataIndex].Split(',');
                // One non-vector value aborts the whole grouping, not just that record.
                if (vectorSplit.Length != 3) // check for invalid data
                {
                    MessageBox.Show("You have selected invalid spatial data!\n\nAborting spatial grouping", "Metrics Viewer Warning");
                    return null;
                }

                // set data
                Vector3 pos = new Vector3((float)Convert.ToDouble(vectorSplit[0]), (float)Convert.ToDouble(vectorSplit[1]), (float)Convert.ToDouble(vectorSplit[2]));
                ushort roomID = 0xFFFF;
                // Records with no RoomID column or an empty RoomID value are filed under 0xFFFF,
                // which the loop below leaves out.
                if (roomIDIndex != 0xFFFF && itData.Values[roomIDIndex] != "") { roomID = Convert.ToUInt16(itData.Values[roomIDIndex]); }

                // add
                if (sortMetricRoomID.ContainsKey(roomID))
                {
                    sortMetricRoomID[roomID].Add(pos);
                }
                else
                {
                    sortMetricRoomID.Add(roomID, new List<Vector3>());
                    sortMetricRoomID[roomID].Add(pos);
                }
            }

            uint count = 0; // used for listing data
            List<string> groups = new List<string>();
            foreach (KeyValuePair<ushort, List<Vector3>> itRoomID in sortMetricRoomID)
            {
                if (itRoomID.Key != 0xFFFF) // skip data without roomID
                {
                    // Each room gets its own clustering run, started from the bounding box of that
                    // room's positions.
                    KMeansClustering algorithm = new KMeansClustering(KMeansClustering.CreateBoundingBox(itRoomID.Value));

                    algorithm.Data = itRoomID.Value;
                    // Both settings are read from the toolbar text boxes; Convert.ToInt32 throws a
                    // FormatException when the text is not a whole number.
                    algorithm.MinimumData = Convert.ToInt32(MinDataToolStripTextBox.Text);
                    algorithm.NrOfClusters = Convert.ToInt32(NrOfClustersToolStripTextBox.Text);
                    // clusters
                    List<KMeansClustering.Cluster> clusters = algorithm.Start();
                    if (clusters != null)
                    {
                        foreach (KMeansClustering.Cluster itCluster in clusters)
                        {
                            // Empty clusters produce no row, so every group string has at least
                            // one position.
                            if (itCluster.Data.Count > 0)
                            {
                                string groupString = "";
                                // The group number counts across all rooms, so numbers are unique
                                // in the result; for example the first cluster of room 3 with 2
                                // points starts "0;3;2;".
                                groupString += count++ + ";";
                                groupString += itRoomID.Key + ";";
                                groupString += itCluster.Data.Count + ";";
                                foreach (Vector3 itSpatialData in itCluster.Data)
                                {
                                    groupString += itSpatialData.ToString() + ";";
                                }
                                groupString = groupString.Remove(groupString.Length - 1); // remove last semicolon
                                groups.Add(groupString);
                            }
                        }
                    }
                }
            }
            return groups;
        }

        /// <summary>
        /// Draws one non-grouped record as a small cube at the position in its spatial column and
        /// stores the engine handle in DrawID.
        /// </summary>
        private void DrawMetricData(Data data)
        {
            IEngineService engineService = ServiceManager.Instance.GetServiceInstance<IEngineService>();
            if (engineService.ActiveEngine == null)
            {
                return;
            }
                // Nothing is drawn without a spatial column; Draw is reset so the checkbox and
                // later redraw checks stay correct.
                if (metricSpatialDataIndex == -1)
                {
                    MessageBox.Show("You haven't selected what part of the metric contains the spatial data!\n\nAborting draw", "Metric Viewer Warning");
                    // Draw is set to false because nothing was drawn, so the record does not count
                    // as drawn and DrawID keeps its earlier value.
                    data.Draw = false;
                    return;
                }
                string[] vector = data.Values[metricSpatialDataIndex].Split(',');
                if (vector.Length != 3)
                {
                    MessageBox.Show("You have selected data which isn't a vector. Please select something different\n\nAborting draw", "Metric Viewer Warning");
                    // Same as above: a failed parse leaves the record marked as not drawn so it
                    // can be tried again.
                    data.Draw = false;
                    return;
                }
                Vector3 pos = new Vector3((float)Convert.ToDouble(vector[0]), (float)Convert.ToDouble(vector[1]), (float)Convert.ToDouble(vector[2]));

                Vector3 scale = new Vector3(0.5f, 0.5f, 0.5f);
                // The color is reinterpreted as int for the engine call; the returned handle is
                // kept for later removal.
                data.DrawID = (uint)engineService.ActiveEngine.AddMetricDrawCall(pos, scale, (int)data.Color, "");
                data.Draw = true;
        }

        /// <summary>
        /// Draws one cluster row as a single flat box covering all its positions, using field 3 for
        /// the positions.
        /// </summary>
        private void DrawMetricDataGroupedSpatial(Data data)
        {
            IEngineService engineService = ServiceManager.Instance.GetServiceInstance<IEngineService>();
            if (engineService.ActiveEngine == null)
            {
                return;
            }
            string[] vectors = data.Values[3].Split(';');
            List<Vector3> realVectors = new List<Vector3>();
            for (int i = 0; i < vectors.Length; i++)
            {
                string[] vector = vectors[i].Split(',');
                Vector3 pos = new Vector3((float)Convert.ToDouble(vector[0]), (float)Convert.ToDouble(vector[1]), (float)Convert.ToDouble(vector[2]));
                realVectors.Add(pos);
            }

            RectangleF boundingBox = KMeansClustering.CreateBoundingBox(realVectors);
            // The box is centred on the bounding rectangle, e.g. X 2 and Width 4 give centre x 4;
            // the z of the first position is used for the whole box.
            Vector3 pos3 = new Vector3(boundingBox.X + boundingBox.Width / 2, boundingBox.Y + boundingBox.Height / 2, realVectors[0].z);
            // Depth is fixed at 1, so the box has the rectangle's footprint and a constant height.
            Vector3 scale = new Vector3(boundingBox.Width, boundingBox.Height, 1);
            data.DrawID = (uint)engineService.ActiveEngine.AddMetricDrawCall(pos3, scale, (int)data.Color, "");
            data.Draw = true;
        }

        /// <summary>
        /// Removes the engine marker by its stored handle; callers reset Data.Draw themselves.
        /// </summary>
        private void RemoveMetricDraw(Data data)
        {
            IEngineService engineService = ServiceManager.Instance.GetServiceInstance<IEngineService>();
            if (engineService.ActiveEngine == null)
            {
                return;
            }
            engineService.ActiveEngine.RemoveMetricDrawCall((int)data.DrawID);
        }

        /// <summary>
        /// The engine calls take no metric argument, so they clear the selection highlight and the
        /// markers in the engine; only this metric's Draw flags are reset, and DrawID values are
        /// left as they were.
        /// </summary>
        private void RemoveAllMetricDraws(Metric metric)
        {
            IEngineService engineService = ServiceManager.Instance.GetServiceInstance<IEngineService>();
            if (engineService.ActiveEngine == null)
            {
                return;
            }
            engineService.ActiveEngine.ClearMetricSelectedDrawCall();
            engineService.ActiveEngine.RemoveAllMetricDrawCalls();

            foreach (Data it in metric.DataList)
            {
                it.Draw = false;
            }
        }

        /// <summary>
        /// Shows a highlight around a drawn record, slightly larger than its marker: +0.3 on each
        /// axis for a cluster box, 0.7 instead of 0.5 for a single point.
        /// </summary>
        private void SetMetricSelectedDraw(Data data)
        {
            IEngineService engineService = ServiceManager.Instance.GetServiceInstance<IEngineService>();
            if (engineService.ActiveEngine == null)
            {
                return;
            }
            uint NoAlpha_Red_Color = 0xFFFFFFFF;
            Metric metric = GetSelectedMetric();
            // The grouped flag is read from the currently selected metric, which must be the one
            // that owns data so the right value fields are parsed.
            if (metric.GroupSpatial) // draw cluster
            {
                string[] vectors = data.Values[3].Split(';');
                List<Vector3> realVectors = new List<Vector3>();
                for (int i = 0; i < vectors.Length; i++)
                {
                    string[] vector = vectors[i].Split(',');
                    Vector3 pos = new Vector3((float)Convert.ToDouble(vector[0]), (float)Convert.ToDouble(vector[1]), (float)Convert.ToDouble(vector[2]));
                    realVectors.Add(pos);
                }

                RectangleF boundingBox = KMeansClustering.CreateBoundingBox(realVectors);
                Vector3 pos3 = new Vector3(boundingBox.X + boundingBox.Width / 2, boundingBox.Y + boundingBox.Height / 2, realVectors[0].z);
                // The extra 0.3 in width and height and depth of 1.3 instead of 1 make the
                // highlight enclose the cluster box drawn by DrawMetricDataGroupedSpatial.
                Vector3 scale = new Vector3(boundingBox.Width + 0.3f, boundingBox.Height + 0.3f, 1.3f);
                engineService.ActiveEngine.SetMetricSelectedDrawCall(pos3, scale, (int)NoAlpha_Red_Color);
            }
            else
            {
                // Reads the spatial column the same way DrawMetricData did when this record was
                // drawn.
                string[] vector = data.Values[metricSpatialDataIndex].Split(',');
                Vector3 pos = new Vector3((float)Convert.ToDouble(vector[0]), (float)Convert.ToDouble(vector[1]), (float)Convert.ToDouble(vector[2]));

                Vector3 scale = new Vector3(0.7f, 0.7f, 0.7f);
                engineService.ActiveEngine.SetMetricSelectedDrawCall(pos, scale, (int)NoAlpha_Red_Color);
            }
        }

        /// <summary>
        /// Removes only the engine's selection highlight and leaves all metric markers and Draw
        /// flags as they are.
        /// </summary>
        private void ClearMetricSelected()
        {
            IEngineService engineService = ServiceManager.Instance.GetServiceInstance<IEngineService>();
            if (engineService.ActiveEngine != null)
            {
                engineService.ActiveEngine.ClearMetricSelectedDrawCall();
            }
        }
    }
}
