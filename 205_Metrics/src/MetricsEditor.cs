/*
 * Loads metric tables and their columns from a database into an in-memory list of Metric and Stat
 * objects, shows them in two linked grids, and writes the user's edits back as SQL DDL when Commit
 * is pressed. Edits never touch the database directly: each object carries Added, Changed and
 * Removed flags that the grids colour and that CommitButton_Click turns into CREATE, DROP, ALTER
 * and sp_rename commands before reloading. The metric grid drives the stat grid: whatever metric
 * row is selected has its stats copied into StatView by UpdateStatView, and most handlers find
 * their Metric by matching the name in the selected row. CellEnter handlers record a cell's value
 * before an edit so the matching CellValueChanged handler can still find the object by its
 * pre-edit name. GenerateButton_Click separately runs an external text-template generator and
 * registers its output files in a project file and in version control.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using System.Diagnostics;
using System.Security.Principal;

using System.IO;

namespace Metrics
{
    public partial class MetricsEditor : Form
    {
        /// <summary>
        /// Builds the grids, fills the two combo-box columns with the allowed type and template
        /// names, then loads the metrics. MetricList must exist before LoadMetrics, which clears
        /// and refills it.
        /// </summary>
        public MetricsEditor()
        {
            InitializeComponent();
            // The form's BindingContext, otherwise made on its first read, is made before any edit:
            // Mono's combo-box cell reads it as its drop-down opens, and a context made then rebinds
            // the grids, which ends that edit and clears the current cell.
            BindingContext = new BindingContext();
            // Set before any setting is read, because LoadMetrics reads the connection string and
            // exception lists from this file.
            MetricsConfig.Instance.ConfigFile = "Metrics.config";


            // Only these names can be chosen in the stat Type column; LoadMetrics and the template
            // code put type names into that column too.
            StatType.Items.AddRange(TypeConverter.Instance.G2Types.ToArray());
            MetricCurrentTemplate.Items.AddRange(MetricTemplateManager.Instance.GetTemplateNames());

            MetricList = new List<Metric>();

            LoadMetrics();
        }

        // Quit the App
        private void ExitButton_Click(object sender, EventArgs e)
        {
            // Pending edits exist only in MetricList, so quitting is confirmed only when some
            // metric or stat still carries a flag.
            if (CheckIfMetricsHaveChanged() == true)
            {
                string message = "All uncommitted changes will be lost. Do you really want to quit?";
                string caption = "Confirm quit";
                if (MessageBox.Show(message, caption, MessageBoxButtons.YesNo) == DialogResult.Yes)
                {
                    Application.Exit();
                }
            }
            else
            {
                Application.Exit();
            }
        }

        // Generate new entity files
        private void GenerateButton_Click(object sender, EventArgs e)
        {
            string message = "You will now generate new entity files for G2. Are you sure you want to do that?";
            string caption = "Confirm entity generation";

            if (MessageBox.Show(message, caption, MessageBoxButtons.YesNo) == DialogResult.No)
            {
                return;
            }

            // Every existing file in the entities folder is reverted and marked for delete in
            // version control before the folder is emptied. This way the generator's output
            // replaces the old set instead of being merged with it.
            var Files = new DirectoryInfo(MetricsConfig.Instance.GetAppSetting("MetricEntitiesFolder")).GetFiles("*");

             foreach (FileInfo file in Files)
             {
                 ProjectUpdater.Instance.RevertFileFromPerforce(file.Name, file.DirectoryName);
                 ProjectUpdater.Instance.DeleteFileFromPerforce(file.Name, file.DirectoryName);
             }
            // Delete all files
            ProjectUpdater.Instance.DeleteAllFilesInFolder(MetricsConfig.Instance.GetAppSetting("MetricEntitiesFolder"));
            Output.AppendText("Generating metric entities...");

            // Call generator program
            Process myProcess = new Process();
            // These paths are relative to the process's working directory, so the generator is
            // found only when the editor is started from the expected folder.
            myProcess.StartInfo.FileName = @"..\..\..\src\apps\Metrics\MetricsGenerator\TextTransform.exe";
            myProcess.StartInfo.Arguments = @"..\..\..\src\apps\Metrics\MetricsGenerator\GenerateMetrics.tt";
            myProcess.StartInfo.WindowStyle = ProcessWindowStyle.Hidden;
            myProcess.Start();
            // Blocks the UI thread until the generator exits; the folder is read only after that,
            // so the listing holds the new files.
            myProcess.WaitForExit();
            Output.AppendText("Done\n");

            // Find all new files
            var dir = new DirectoryInfo(MetricsConfig.Instance.GetAppSetting("MetricEntitiesFolder"));

            FileInfo[] fileInfo = dir.GetFiles("*");
            string projFile = MetricsConfig.Instance.GetAppSetting("ProjectFolder") + "//" + MetricsConfig.Instance.GetAppSetting("ProjectFile");
            string projPath = MetricsConfig.Instance.GetAppSetting("MetricsPath");
            Output.AppendText("Adding new metrics to project: " + projFile + " ...");
            // Remove all old files first
            ProjectUpdater.Instance.CheckoutFileFromPerforce(MetricsConfig.Instance.GetAppSetting("ProjectFile"), MetricsConfig.Instance.GetAppSetting("ProjectFolder"));
            // The project's list of metric files is emptied first so that files the generator no
            // longer produces drop out of the project.
            ProjectUpdater.Instance.ClearProjectNode(projFile);

            // For each generated file the sequence is: add it to the project, keep a temporary
            // copy, revert and check out the file, restore the copy, then add it. The copy keeps
            // the new contents across the revert.
            foreach (FileInfo file in fileInfo)
            {
                // Add to project
                ProjectUpdater.Instance.AddFileToProject(".\\" + projPath + "\\" + file.Name);
                // make writeable
                ProjectUpdater.Instance.MakeTempFile(file.Name, file.DirectoryName);

                ProjectUpdater.Instance.RevertFileFromPerforce(file.Name, file.DirectoryName);
                ProjectUpdater.Instance.CheckoutFileFromPerforce(file.Name, file.DirectoryName);

                ProjectUpdater.Instance.RevertTempFile(file.Name, file.DirectoryName);

                // Add to perforce
                ProjectUpdater.Instance.AddFileToPerforce(file.Name, MetricsConfig.Instance.GetAppSetting("MetricEntitiesFolder"));

            }
 
            Output.AppendText("Done\n");

        }

        // Exit from menu
        private void exitToolStripMenuItem_Click(object sender, EventArgs e)
        {
            Application.Exit();
        }

        /// <summary>
        /// Keeps StatView in step with the metric grid. With MultiSelect off there is at most one
        /// selected row, and when nothing is selected the stat grid is left as it was.
        /// </summary>
        private void MetricView_SelectionChanged(object sender, EventArgs e)
        {
            if (MetricView.SelectedRows.Count > 0)
            {
                int index = MetricView.SelectedRows[0].Index;
                string name = (string)MetricView.Rows[index].Cells[0].Value;

                UpdateStatView(name);
            }
        }

        // Reload the metrics from the database
        private void ReloadButton_Click(object sender, EventArgs e)
        {
            // With no pending flags Reload does nothing at all and does not re-query the database.
            // It reloads only after the user agrees to drop their edits.
            if (!CheckIfMetricsHaveChanged())
            {
                return;
            }

            string message = "All changes will be deleted. Do you really want to reload?";
            string caption = "Confirm reload";

            if (MessageBox.Show(message, caption, MessageBoxButtons.YesNo) == DialogResult.No)
            {
                return;
            }

            // Find all metrics in the database
            LoadMetrics();

        }

        // Update the database with any changes that have been made
        private void CommitButton_Click(object sender, EventArgs e)
        {
            string message = "";
            string caption = "";


            // A commit with nothing flagged is reported and abandoned before any connection is
            // opened.
            if (CheckIfMetricsHaveChanged() == false)
            {
                message = "No metrics have been changed. Aborting commit";
                caption = "Aborting";

                if (MessageBox.Show(message, caption, MessageBoxButtons.OK) == DialogResult.OK)
                {
                    return;
                }
            }

            message = "All changes will be committed to the database. Do you really want to commit?";
            caption = "Confirm commit";

            if (MessageBox.Show(message, caption, MessageBoxButtons.YesNo) == DialogResult.No)
            {
                return;
            }
            Output.AppendText("Starting commit\n");


            DBConnection.Instance.ConnectionString = MetricsConfig.Instance.GetAppSetting("ConnectionString");
            DBConnection.Instance.CreateConnection();
            string user = WindowsIdentity.GetCurrent().Name.ToString();
            if (DBConnection.Instance.UserHasWritePermission(user) == false)
            {
                Output.AppendText("Commit denied!!\n");
                Output.AppendText(user + " does not have write access to database.");
                return;
            }
            // The checks are ordered Added, then Removed, then Changed, so each metric gets at
            // most one table-level action.
            foreach (Metric metric in MetricList)
            {
                if (metric.Added == true)
                {
                    AddMetricToDatabase(metric);
                }
                else if (metric.Removed == true)
                {
                    RemoveMetricFromDatabase(metric);
                }
                else if (metric.Changed == true)
                {
                    ChangeMetricInDatabase(metric);
                }

                // New tables are created with all their columns in AddMetricToDatabase, and
                // dropped tables take their columns with them. So the per-stat actions run only
                // for metrics that already existed and still exist.
                if (metric.Removed == false && metric.Added == false)
                {
                    foreach (Stat stat in metric.StatList)
                    {
                        if (stat.Added == true)
                        {
                            AddStatToDatabase(metric, stat);
                        }
                        else if (stat.Removed == true)
                        {
                            RemoveStatFromDatabase(metric, stat);
                        }
                        else if (stat.Changed == true)
                        {
                            ChangeStatInDatabase(metric, stat);
                        }
                    }
                }

            }
            DBConnection.Instance.CloseConnection();
            Output.AppendText("Commit done...\n");

            // Reload from database
            LoadMetrics();
        }

        /// <summary>
        /// New metrics start as "DefaultMetric" and get a numeric suffix that is unused. The count
        /// starts at the number of names whose part before the first '_' is "DefaultMetric", then
        /// steps up while the name is taken. For example, with DefaultMetric_0 and DefaultMetric_2
        /// present, the count starts at 2, DefaultMetric_2 exists, and the result is
        /// DefaultMetric_3.
        /// </summary>
        private void AddMetricButton_Click(object sender, EventArgs e)
        {
            Metric metric = new Metric();
            metric.Added = true;

            int metricCount = 0;
            foreach (Metric m in MetricList)
            {
                if (metric.Name == m.Name.Split('_')[0])
                {
                    metricCount++;
                }
            }

            while (MetricList.Any(x => x.Name == metric.Name + "_" + metricCount))
            {
                metricCount++;
            }
            metric.Name = metric.Name + "_" + metricCount;

            MetricList.Add(metric);

            UpdateMetricsView();
        }

        /// <summary>
        /// Needs a selected metric row, since SelectedRows[0] is read without a check. The new stat
        /// is named "DefaultStat" with type "ZString" and is added to each metric whose name
        /// matches the row.
        /// </summary>
        private void AddStatButton_Click(object sender, EventArgs e)
        {
            int index = MetricView.SelectedRows[0].Index;
            string name = (string)MetricView.Rows[index].Cells[0].Value;

            foreach (Metric metric in MetricList)
            {
                if (metric.Name == name)
                {
                    Stat stat = new Stat();
                    stat.Added = true;

                    metric.StatList.Add(stat);

                    UpdateStatView(name);
                }
            }
        }

        /// <summary>
        /// A metric added since the last load is simply dropped from the list. A loaded one is only
        /// flagged, so it stays visible in crimson until a commit drops its table. Removing from
        /// MetricList inside the foreach is followed at once by break, so the loop never advances
        /// over the changed list.
        /// </summary>
        private void RemoveMetricButton_Click(object sender, EventArgs e)
        {
            int index = MetricView.SelectedRows[0].Index;
            string name = (string)MetricView.Rows[index].Cells[0].Value;

            foreach (Metric metric in MetricList)
            {
                if (metric.Name == name)
                {
                    if (metric.Added == true)
                    {
                        MetricList.Remove(metric);
                    }
                    else
                    {
                        metric.Removed = true;
                    }
                    break;
                }
            }

            UpdateMetricsView();

            // After the rebuild the selection may be gone, for example when the only added metric
            // was removed. In that case the stat grid is cleared rather than left showing the
            // removed metric's stats.
            if (MetricView.SelectedRows.Count <= 0)
            {
                StatView.Rows.Clear();
                return;
            }

            index = MetricView.SelectedRows[0].Index;
            name = (string)MetricView.Rows[index].Cells[0].Value;

            UpdateStatView(name);
        }

        /// <summary>
        /// Needs a selected row in both grids. If no metric matches the name, mMetric is a fresh
        /// empty Metric, so the stat loop does nothing. Only the first stat with the selected name
        /// is affected, which matters when several stats still share the default name.
        /// </summary>
        private void RemoveStatButton_Click(object sender, EventArgs e)
        {
            int index = MetricView.SelectedRows[0].Index;
            string name = (string)MetricView.Rows[index].Cells[0].Value;

            Metric mMetric = new Metric();
            for (int i = 0; i < MetricList.Count; i++)
            {
                if (MetricList[i].Name == name)
                {
                    mMetric = MetricList[i];
                    break;
                }
            }

            index = StatView.SelectedRows[0].Index;
            name = (string)StatView.Rows[index].Cells[0].Value;
            foreach (Stat stat in mMetric.StatList)
            {
                if (stat.Name == name)
                {
                    if (stat.Added == true)
                    {
                        mMetric.StatList.Remove(stat);
                    }
                    else
                    {
                        stat.Removed = true;
                    }
                    break;
                }
            }

            UpdateStatView(mMetric.Name);
        }

        /// <summary>
        /// Records the pre-edit value of the entered cell. By the time CellValueChanged fires the
        /// grid already holds the new value, and the old name is the only key left for finding the
        /// Metric.
        /// </summary>
        private void MetricView_CellEnter(object sender, DataGridViewCellEventArgs e)
        {
            if (e.ColumnIndex == 0)
            {
                OldMetricName = (string)MetricView.Rows[e.RowIndex].Cells[e.ColumnIndex].Value;
            }
            else if (e.ColumnIndex == 1)
            {
                OldMetricTemplate = (string)MetricView.Rows[e.RowIndex].Cells[e.ColumnIndex].Value;
            }
        }

        private void MetricView_CellValueChanged(object sender, DataGridViewCellEventArgs e)
        {
            string newValue;
            // Negative indexes come from header cells and are ignored.
            if (e.RowIndex < 0 || e.ColumnIndex < 0)
            {
                return;
            }
            
            if (e.ColumnIndex == 0)
            {
                // The name was changed
                newValue = (string)MetricView.Rows[e.RowIndex].Cells[0].Value;
                foreach (Metric metric in MetricList)
                {
                    // Matches on the name captured in MetricView_CellEnter. Re-entering the same
                    // value leaves the metric unflagged. OldName keeps the database name for the
                    // sp_rename in ChangeMetricInDatabase.
                    if (metric.Name == OldMetricName && metric.Name != newValue)
                    {
                        // Ok, we need to change the metric in the MetricList
                        metric.Name = newValue;
                        metric.Changed = true;
                        UpdateMetricsView();
                        break;
                    }
                }
            }
            else if (e.ColumnIndex == 1)
            {
                // Template was changed
                Metric metric = new Metric();
                // If no metric carries the row's name, metric stays a fresh Metric that is not in
                // MetricList, and the template change lands on that throwaway object.
                string currentName = (string)MetricView.Rows[e.RowIndex].Cells[0].Value;
                foreach (Metric m in MetricList)
                {
                    if (m.Name == currentName)
                    {
                        metric = m;
                        break;
                    }
                }

                newValue = (string)MetricView.Rows[e.RowIndex].Cells[1].Value;
                // Choosing the template already assigned changes nothing. This check also stops
                // the handler's own write-back to the cell below from repeating the work when that
                // write raises this event again.
                if (metric.Template != null && newValue == metric.Template.Name)
                {
                    return;
                }
                metric.Template = MetricTemplateManager.Instance.GetTemplate(newValue);
                metric.Changed = true;
                // The template's stats are merged by name: any stat the metric lacks is added with
                // the template's type and flagged Added. Existing stats, including ones the
                // template doesn't list, are kept unchanged.
                foreach (MetricTemplateStat ts in metric.Template.StatList)
                {
                    bool found = false;
                    foreach (Stat stat in metric.StatList)
                    {
                        if (stat.Name == ts.Name)
                        {
                            found = true;
                            break;
                        }
                    }

                    if (!found)
                    {
                        Stat newStat = new Stat();
                        newStat.Name = ts.Name;
                        newStat.DataType = ts.Type;
                        newStat.Added = true;
                        metric.StatList.Add(newStat);
                    }
                }

                MetricView.Rows[e.RowIndex].Cells[1].Value = metric.Template.Name;

                UpdateStatView(metric.Name);
            }
        }

        /// <summary>
        /// Captures the entered cell's value, which is the stat name in column 0 or the type in
        /// column 1. StatView_CellValueChanged tests this one value against both the name and the
        /// type.
        /// </summary>
        private void StatView_CellEnter(object sender, DataGridViewCellEventArgs e)
        {
            OldStatName = (string)StatView.Rows[e.RowIndex].Cells[e.ColumnIndex].Value;
        }

        private void StatView_CellValueChanged(object sender, DataGridViewCellEventArgs e)
        {
            // Table row / and cell
            if (e.RowIndex < 0 || e.ColumnIndex < 0 || MetricView.SelectedRows.Count <= 0)
            {
                return;
            }
            int index = MetricView.SelectedRows[0].Index;
            string name = (string)MetricView.Rows[index].Cells[0].Value;
            Metric mMetric = new Metric();
            for (int i = 0; i < MetricList.Count; i++)
            {
                if (MetricList[i].Name == name)
                {
                    mMetric = MetricList[i];
                    break;
                }
            }

            string newName = (string)StatView.Rows[e.RowIndex].Cells[0].Value;
            string newType = (string)StatView.Rows[e.RowIndex].Cells[1].Value;
            foreach (Stat stat in mMetric.StatList)
            {
                // The first clause matches a rename: the stat's name equals the captured value and
                // differs from the new one. The second clause matches a type change: the captured
                // value was this stat's type, the name is unchanged and the type differs. For
                // example, entering Type on "Hits" of type "int" captures "int"; picking "float"
                // then matches the second clause.
                if ((stat.Name == OldStatName && stat.Name != newName) || (stat.DataType == OldStatName && stat.Name == newName && stat.DataType != newType))
                {
                    // Ok, we need to change the stat in the MetricList
                    stat.Name = newName;
                    stat.DataType = newType;
                    stat.Changed = true;

                    // The rows are rebuilt once the grid has moved on: under Mono this handler runs
                    // while Tab or an arrow key moves the current cell, which needs the rows as they are.
                    BeginInvoke((MethodInvoker)delegate { UpdateStatView(mMetric.Name); UpdateMetricsView(); });
                    break;
                }
            }
        }

        /// <summary>
        /// Keeps the log scrolled to its newest line by moving the caret to the end after each
        /// append.
        /// </summary>
        private void Output_TextChanged(object sender, EventArgs e)
        {
            Output.SelectionStart = Output.Text.Length;
            Output.ScrollToCaret();

        }

        // Load metrics to a list
        private void LoadMetrics()
        {
            Output.AppendText("Reload metrics... ");
            // Clears first, so the list holds only what the database now reports, and every flag
            // from earlier edits is dropped.
            MetricList.Clear();


            DBConnection.Instance.ConnectionString = MetricsConfig.Instance.GetAppSetting("ConnectionString");
            DBConnection.Instance.CreateConnection();
            string user = WindowsIdentity.GetCurrent().Name.ToString();
            // On a read failure the method returns early, leaving the list empty, the grids
            // unrefreshed and this connection not closed.
            if (DBConnection.Instance.UserHasReadPermission(user) == false)
            {
                Output.AppendText("Denied!!\n");
                Output.AppendText(user + " does not have read access to the database.");
                return;
            }

            // Start by getting the list of tables in the database
            List<string> View = DBConnection.Instance.GetTables();

            // Go through the list of tables
            foreach (string table in View)
            {
                // Tables on the configured exception list are not treated as metrics.
                if (MetricsConfig.Instance.GetTableExceptionList().Contains(table))
                {
                    continue;
                }
                Metric m = new Metric();
                m.Name = table;
                m.OldName = m.Name;

                // The template is looked up by the name stored for the table. Metric.Template may
                // therefore be null, which is why display and save code test it.
                m.Template = MetricTemplateManager.Instance.GetTemplate(DBConnection.Instance.GetTemplate(m.Name));

                // Ok, gather all of the stats for the table
                List<string> Stats = DBConnection.Instance.GetColumns(table);
                // GetColumns returns a flat list of name and type pairs, so the loop steps by two.
                // For example, ["Score","int","Tag","varchar"] gives Score/int and Tag/varchar,
                // and an excepted name skips its type along with it.
                for (int i = 0; i < Stats.Count; i += 2)
                {
                    if (MetricsConfig.Instance.GetColumnExceptionList().Contains(Stats[i]))
                    {
                        continue;
                    }
                    Stat s = new Stat();

                    s.Name = Stats[i];
                    s.OldName = s.Name;

                    // Default Translation from sql types to G2 types
                    s.DataType = TypeConverter.Instance.ConvertDBTypeToG2Type(Stats[i + 1]);

                    // But if it is a UDDT, the sql type changes
                    string fieldDesc = DBConnection.Instance.GetFieldDesc(DBConnection.Instance.GetFieldDescList(table), Stats[i]);

                    // A non-empty description overrides the converted SQL type. For complex types,
                    // AddMetricToDatabase and ChangeStatInDatabase store the type name as the
                    // column's MS_Description property.
                    if (fieldDesc != "")
                    {
                        // It was a UDDT
                        s.DataType = fieldDesc;
                    }

                    // OldName and OldDataType record the database state. ChangeStatInDatabase
                    // compares against them to decide whether to rename and whether to alter the
                    // column.
                    s.OldDataType = s.DataType;

                    // Add the stat to the metric
                    m.StatList.Add(s);
                }
                // Add the metric to the list
                MetricList.Add(m);
            }

            // Update the GUI
            UpdateMetricsView();

            // Rebuilding the grid can leave a row selected, so the stat grid is filled for it
            // straight away.
            if (MetricView.SelectedRows.Count > 0)
            {
                int index = MetricView.SelectedRows[0].Index;
                string name = (string)MetricView.Rows[index].Cells[0].Value;
                UpdateStatView(name);
            }

            DBConnection.Instance.CloseConnection();

            Output.AppendText("Done!\n");
        }

        // Update the Metrics part of the GUI
        private void UpdateMetricsView()
        {
            // The selection is kept by row index, not by name. After a rename or removal that
            // shifts rows, the same position is reselected, which may be a different metric.
            int selectedRow = -1;
            if (MetricView.SelectedRows.Count > 0)
            {
                selectedRow = MetricView.SelectedRows[0].Index;
            }

            MetricView.Rows.Clear();


            foreach (Metric m in MetricList)
            {
                int rowNumber = MetricView.Rows.Add();
                MetricView.Rows[rowNumber].Cells[0].Value = m.Name;
                MetricView.Rows[rowNumber].Cells[1].Value = m.Template != null ? m.Template.Name : "";


                // These checks run in order, so a row flagged more than once shows the last colour
                // that applies: Removed over Added over Changed.
                if (m.Changed == true)
                {
                    MetricView.Rows[rowNumber].DefaultCellStyle.BackColor = Color.LightYellow;
                }
                if (m.Added == true)
                {
                    MetricView.Rows[rowNumber].DefaultCellStyle.BackColor = Color.LightGreen;
                }
                if (m.Removed == true)
                {
                    MetricView.Rows[rowNumber].DefaultCellStyle.BackColor = Color.Crimson;
                }
            }

            // If there was a selected row, then reselect it
            if (selectedRow != -1 && MetricView.Rows.Count > selectedRow)
            {
                // The old index is restored only if the rebuilt grid still has that many rows;
                // otherwise the grid keeps whatever selection Rows.Add produced.
                MetricView.CurrentCell = MetricView.Rows[selectedRow].Cells[0];
            }
            
        }
        /// <summary>
        /// Clears and refills StatView from each metric whose name equals the given name. An
        /// unknown name leaves the grid empty. The same colour precedence as the metric grid
        /// applies.
        /// </summary>
        private void UpdateStatView(string name)
        {
            StatView.Rows.Clear();


            // Find the right metric
            foreach (Metric m in MetricList)
            {
                if (m.Name == name)
                {
                    // Ok, go through all the stats and add them to the view
                    foreach (Stat stat in m.StatList)
                    {
                        // Add new row
                        int rowNumber = StatView.Rows.Add();
                        StatView.Rows[rowNumber].Cells[0].Value = stat.Name;
                        StatView.Rows[rowNumber].Cells[1].Value = stat.DataType;
                        if (stat.Changed == true)
                        {
                            StatView.Rows[rowNumber].DefaultCellStyle.BackColor = Color.LightYellow;
                        }
                        if (stat.Added == true)
                        {
                            StatView.Rows[rowNumber].DefaultCellStyle.BackColor = Color.LightGreen;
                        }
                        if (stat.Removed == true)
                        {
                            StatView.Rows[rowNumber].DefaultCellStyle.BackColor = Color.Crimson;
                        }
                    }
                }
            }
        }

        // Escapes a name for use inside a bracketed SQL identifier
        private static string EscapeIdentifier(string name)
        {
            // Doubling ']' keeps a name inside [ ] as one identifier; for example, "a]b" becomes
            // "a]]b". A null name becomes an empty string.
            return (name ?? "").Replace("]", "]]");
        }

        // Escapes a value for use inside a SQL string literal
        private static string EscapeLiteral(string value)
        {
            // Doubling a single quote keeps the value inside '...'; for example, "O'Neil" becomes
            // "O''Neil".
            return (value ?? "").Replace("'", "''");
        }

        private void AddMetricToDatabase(Metric metric)
        {
            Output.AppendText("Adding metric: " + metric.Name + " ... ");
            List<string> descriptions = new List<string>();

            // Ok, we need to create the table first
            string query = "";
            // Every metric table gets two fixed leading columns, MetadataId and SessionID,
            // followed by one column per stat.
            query = query + "CREATE TABLE [dbo].[" + EscapeIdentifier(metric.Name) + "](";
            query = query + " [MetadataId] [varchar](50) NULL,";
            query = query + " [SessionID] [bigint] NOT NULL,";

            // add all the columns to the query
            foreach (Stat stat in metric.StatList)
            {
                query = query + " [" + EscapeIdentifier(stat.Name) + "] [" + TypeConverter.Instance.ConvertG2TypeToDBType(stat.DataType) + " ]";
                // A type that converts to varchar gets a (max) length, both here and when adding
                // or altering a column.
                if (TypeConverter.Instance.ConvertG2TypeToDBType(stat.DataType) == "varchar")
                {
                    query = query + "(max)";
                }
                query = query + " NULL,";

                // Complex-type stats also get an MS_Description extended property holding the type
                // name. These commands are collected and run only after CREATE TABLE, because the
                // property needs the column to exist.
                if (TypeConverter.Instance.IsG2ComplexType(stat.DataType))
                {
                    string query2 = "";
                    query2 = query2 + "EXEC sys.sp_addextendedproperty @name=N'MS_Description', @value=N'" + EscapeLiteral(stat.DataType) + "', ";
                    query2 = query2 + "@level0type=N'SCHEMA',@level0name=N'dbo', @level1type=N'TABLE',@level1name=N'" + EscapeLiteral(metric.Name) + "', ";
                    query2 = query2 + "@level2type=N'COLUMN',@level2name=N'" + EscapeLiteral(stat.Name) + "'";
                    descriptions.Add(query2);
                }
            }
            query = query + " ) ON [PRIMARY]";

            // Ok, we needs to create a key reference too
            string keytable = "";
            // The foreign key is named FK_ plus the table name and ties MetadataId to the Metadata
            // table. RemoveMetricFromDatabase drops a constraint by this same name.
            keytable = keytable + "ALTER TABLE [dbo].[" + EscapeIdentifier(metric.Name) + "]  WITH NOCHECK ADD  CONSTRAINT [FK_" + EscapeIdentifier(metric.Name) + "] FOREIGN KEY([MetadataId])\n";
            keytable = keytable + "REFERENCES [dbo].[Metadata] ([MetadataId])";

            DBConnection.Instance.RunCommand(query);
            foreach (string description in descriptions)
            {
                DBConnection.Instance.RunCommand(description);
            }
            DBConnection.Instance.RunCommand(keytable);
            DBConnection.Instance.AddTemplate(metric.Name, metric.Template != null ? metric.Template.Name : null);
            // done!
            Output.AppendText("Done!\n");
        }
        private void RemoveMetricFromDatabase(Metric metric)
        {
            Output.AppendText("Removing metric: " + metric.Name + " ... ");
            string keyquery = "";
            // The name is bracket-escaped as an identifier and then quote-escaped, because the
            // bracketed name sits inside an N'...' string passed to OBJECT_ID.
            keyquery = keyquery + "IF  EXISTS (SELECT * FROM sys.foreign_keys WHERE object_id = OBJECT_ID(N'[dbo].[FK_" + EscapeLiteral(EscapeIdentifier(metric.Name)) + "]')";
            keyquery = keyquery + " AND parent_object_id = OBJECT_ID(N'[dbo].[" + EscapeLiteral(EscapeIdentifier(metric.Name)) + "]'))\n";
            keyquery = keyquery + "ALTER TABLE [dbo].[" + EscapeIdentifier(metric.Name) + "] DROP CONSTRAINT [FK_" + EscapeIdentifier(metric.Name) + "]";


            string query = "";
            query = query + "IF  EXISTS (SELECT * FROM sys.objects WHERE object_id = OBJECT_ID(N'[dbo].[" + EscapeLiteral(EscapeIdentifier(metric.Name)) + "]') AND type in (N'U'))\n" ;
            query = query + "DROP TABLE [dbo].[" + EscapeIdentifier(metric.Name) + "]";

            // The foreign key is dropped before the table. Each statement is guarded by an
            // existence test, so a missing key or table is skipped rather than reported.
            DBConnection.Instance.RunCommand(keyquery);
            DBConnection.Instance.RunCommand(query);
            Output.AppendText("Done!\n");
        }
        private void ChangeMetricInDatabase(Metric metric)
        {
            Output.AppendText("Changing metric: " + metric.Name + " ... ");

            string query = "";
            // Renames from OldName, the name loaded from the database, to the current name.
            // UpdateTemplate then records the template under the new name and reads Template.Name
            // without a null check.
            query = query + "exec sp_rename @objname = 'dbo.[" + EscapeLiteral(EscapeIdentifier(metric.OldName)) + "]', @newname = '" + EscapeLiteral(metric.Name) + "' ";
            DBConnection.Instance.RunCommand(query);
            DBConnection.Instance.UpdateTemplate(metric.Name, metric.Template.Name);
            Output.AppendText("Done!\n");
        }
        /// <summary>
        /// Adds a nullable column to the existing table. No description property is written here.
        /// </summary>
        private void AddStatToDatabase(Metric metric, Stat stat)
        {
            Output.AppendText("Adding new stat: " + stat.Name + " to metric: " + metric.Name + "... ");
            string query = "";
            query = query + "ALTER TABLE dbo.[" + EscapeIdentifier(metric.Name) + "]\n";
            query = query + "ADD [" + EscapeIdentifier(stat.Name) + "] " + TypeConverter.Instance.ConvertG2TypeToDBType(stat.DataType);
            if (TypeConverter.Instance.ConvertG2TypeToDBType(stat.DataType) == "varchar")
            {
                query = query + "(max)";
            }
            DBConnection.Instance.RunCommand(query);
            Output.AppendText("Done!\n");
        }
        private void RemoveStatFromDatabase(Metric metric, Stat stat)
        {
            Output.AppendText("Removing stat: " + stat.Name + " from metric: " + metric.Name + "... ");
            string query = "";
            query = query + "ALTER TABLE dbo.[" + EscapeIdentifier(metric.Name) + "]\n";
            query = query + "DROP COLUMN [" + EscapeIdentifier(stat.Name) + "]";
            DBConnection.Instance.RunCommand(query);
            Output.AppendText("Done!\n");
        }
        private void ChangeStatInDatabase(Metric metric, Stat stat)
        {
            // An empty OldName marks a stat that was never loaded from the database; such a stat
            // can't be found in the table to rename or alter.
            if (stat.OldName == "")
            {
                Output.AppendText("Cannot change the stat's name. The old name is not known!");
                return;
            }
            Output.AppendText("Changing stat: " + stat.Name + " in metric: " + metric.Name + "... ");

            string query = "";


            // The rename runs first. All later statements therefore refer to the column by its new
            // name, stat.Name.
            if (stat.OldName != stat.Name)
            {

                // Try to change the table field name
                query = query + "exec sp_rename @objname = 'dbo.[" + EscapeLiteral(EscapeIdentifier(metric.Name)) + "].[" + EscapeLiteral(EscapeIdentifier(stat.OldName)) + "]', ";
                query = query + "@newname = '" + EscapeLiteral(stat.Name) + "', @objtype = 'COLUMN'";
            }


            // Ok, check if the datatype has changed
            string query3 = "";
            string query2 = "";
            string query4 = "";
            // On a type change the old description is dropped if the old type was complex, the
            // column type is altered, and a new description is added if the new type is complex.
            // Unchanged parts stay empty strings and are still passed to RunCommand.
            if (stat.OldDataType != stat.DataType)
            {
                if (TypeConverter.Instance.IsG2ComplexType(stat.OldDataType))
                {
                    query3 = query3 + "EXEC sys.sp_dropextendedproperty @name=N'MS_Description', @level0type=N'SCHEMA', ";
                    query3 = query3 + "@level0name=N'dbo', @level1type=N'TABLE',@level1name=N'" + EscapeLiteral(metric.Name) + "', ";
                    query3 = query3 + "@level2type=N'COLUMN',@level2name=N'" + EscapeLiteral(stat.Name) + "'";
                }

                query2 = query2 + "ALTER TABLE dbo.[" + EscapeIdentifier(metric.Name) + "]\n";
                query2 = query2 + "ALTER COLUMN [" + EscapeIdentifier(stat.Name) + "] " + TypeConverter.Instance.ConvertG2TypeToDBType(stat.DataType);
                if (TypeConverter.Instance.ConvertG2TypeToDBType(stat.DataType) == "varchar")
                {
                    query2 = query2 + "(max)";
                }

                if (TypeConverter.Instance.IsG2ComplexType(stat.DataType))
                {
                    query4 = query4 + "EXEC sys.sp_addextendedproperty @name=N'MS_Description', @value=N'" + EscapeLiteral(stat.DataType) + "', ";
                    query4 = query4 + "@level0type=N'SCHEMA',@level0name=N'dbo', @level1type=N'TABLE',@level1name=N'" + EscapeLiteral(metric.Name) + "', ";
                    query4 = query4 + "@level2type=N'COLUMN',@level2name=N'" + EscapeLiteral(stat.Name) + "'";
                }
            }

            DBConnection.Instance.RunCommand(query);
            DBConnection.Instance.RunCommand(query3);
            DBConnection.Instance.RunCommand(query2);
            DBConnection.Instance.RunCommand(query4);

            Output.AppendText("Done!\n");
        }


        /// <summary>
        /// Returns true at the first metric or stat with any flag set, so a Removed flag on a
        /// metric not yet committed counts as a change.
        /// </summary>
        private Boolean CheckIfMetricsHaveChanged()
        {
            foreach (Metric metric in MetricList)
            {
                if (metric.Added || metric.Changed || metric.Removed)
                {
                    return true;
                }
                foreach (Stat stat in metric.StatList)
                {
                    if (stat.Added || stat.Changed || stat.Removed)
                    {
                        return true;
                    }
                }
            }

            return false;
        }


        // The list containing all metrics
        private List<Metric> MetricList
        {
            get;
            set;
        }

        /// <summary>
        /// Set when a metric cell is entered; holds the name or template value as it was before the
        /// edit.
        /// </summary>
        private string OldMetricName
        {
            get ;
            set ;
        }

        private string OldMetricTemplate
        {
            get;
            set;
        }

        /// <summary>
        /// Holds either a stat's name or its type, depending on which column was last entered.
        /// </summary>
        private string OldStatName
        {
            get;
            set;
        }

        // A class representing a Metric
        private class Metric
        {
            public Metric()
            {
                Name = "DefaultMetric";
                StatList = new List<Stat>();
                Added = false;
                Removed = false;
                Changed = false;

                OldName = "";
            }

            public String Name
            {
                get;
                set;
            }

            /// <summary>
            /// Null when no template is known for the table or none has been chosen yet.
            /// </summary>
            public MetricTemplate Template
            {
                get;
                set;
            }

            public List<Stat> StatList
            {
                get;
                set;
            }

            public Boolean Added
            {
                get;
                set;
            }

            public Boolean Removed
            {
                get;
                set;
            }

            public Boolean Changed
            {
                get;
                set;
            }

            public String OldName
            {
                get;
                set;
            }
        }

        // A class representing a Stat
        private class Stat
        {
            public Stat()
            {
                Name = "DefaultStat";
                // The default type, also given to stats created with Add Stat before the user
                // picks another.
                DataType = "ZString";
                Added = false;
                Removed = false;
                Changed = false;

                OldName = "";
                OldDataType = "";
            }

            public String Name
            {
                get;
                set;
            }

            public String DataType
            {
                get;
                set;
            }

            public Boolean Added
            {
                get;
                set;
            }

            public Boolean Removed
            {
                get;
                set;
            }

            public Boolean Changed
            {
                get;
                set;
            }

            // in case the name has been changed
            public String OldName
            {
                get;
                set;
            }

            public String OldDataType
            {
                get;
                set;
            }
        
        }
    }
}
