/*
 * Buffers summary rows in an in-memory DataSet whose four tables copy the server's schema and are
 * linked by DataRelations, then writes them inside one ODBC transaction opened by the constructor.
 * Callers add a data set, its partitions, data points and properties; each add returns the DataRow
 * whose temporary negative ID the child rows refer to. DeleteAll runs against the server
 * immediately, but within that same transaction. Commit inserts the tables parent first and writes
 * each server-assigned ID back into its row, so the relations cascade it into the child foreign
 * keys; it then replaces the configuration entries and commits. The SQL is in MySQL syntax, using
 * backtick quoting, LAST_INSERT_ID and a multi-table DELETE.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Data.Odbc;
using System.Linq;
using System.Text;

using RENNOTIX.Base.Model.Budgets;
using RENNOTIX.Tools.Base;
using RENNOTIX.Tools.G2Utility;
using RENNOTIX.ToolsBase.Model.StatisticsDB;

namespace RENNOTIX.Apps.ResourceGraphSummary
{
    sealed class SummaryDB : DisposableUtil.StrictDisposable
    {
        /// <summary>
        /// Configuration entries by key. They are written only at Commit, and each one replaces the
        /// server row that has the same key.
        /// </summary>
        private readonly Dictionary<string, string> configs = new Dictionary<string, string>();

        const string DATA_SET_TABLE_NAME = "rp_data_sets";
        const string DATA_POINT_TABLE_NAME = "rp_data_points";
        const string PARTITION_TABLE_NAME = "rp_states";
        const string PROPERTY_TABLE_NAME = "rp_properties";
        const string CONFIG_TABLE_NAME = "rp_config";

        /// <summary>
        /// Column width limits for string values. They are checked only by debug asserts before the
        /// value is placed in a row.
        /// </summary>
        const int PROPERTY_KEY_LENGTH = 20;
        const int SCENE_NAME_LENGTH = 255;
        const int STATE_ENTITY_ID_LENGTH = 255;
        const int STATE_NAME_LENGTH = 255;
        const int CONFIG_KEY_LENGTH = 20;
        const int BUILD_LABEL_LENGTH = 20;

        /// <summary>
        /// The tables mirrored in memory. The config table is not among them and is written only by
        /// direct SQL.
        /// </summary>
        static readonly string[] tableNames = { DATA_SET_TABLE_NAME, DATA_POINT_TABLE_NAME, PARTITION_TABLE_NAME, PROPERTY_TABLE_NAME };
        static readonly TypeConverter partitionTypeConverter = TypeConverters.GetTypeConverter(typeof(Partition));

        DataSet dataSet;
        OdbcConnection connection;
        /// <summary>
        /// Every command created by this class is enlisted in this transaction, so neither
        /// DeleteAll nor the inserts become permanent until transaction.Commit.
        /// </summary>
        OdbcTransaction transaction;

        public SummaryDB( string connectionString )
        {
            // If opening the connection, starting the transaction or reading the schema throws,
            // base.Dispose releases what was already created before the exception propagates.
            bool success = false;

            try {
                this.connection = new OdbcConnection(connectionString);
                this.connection.Open();
                this.transaction = this.connection.BeginTransaction();

                this.ReadSchema();
                success = true;
            } finally {
                if (!success) {
                    base.Dispose();
                }
            }
        }

        public void AddConfig( string key, string data )
        {
            G2Debug.Assert(key.Length <= CONFIG_KEY_LENGTH);
            // Dictionary.Add throws if the same key is added twice.
            configs.Add(key, data);
        }

        public void DeleteAll( ResourceID sceneResourceID, string buildLabel, TargetPlatformID? targetPlatform )
        {
            var stmt = new StringBuilder();
            // Deletes the matching data sets together with their data points, partitions and
            // properties in a single statement. Because all four tables are inner-joined, a data
            // set matches only if it has at least one partition and at least one data point that
            // has a property.
            stmt.Append("DELETE FROM ds, dp, s, p ");
            stmt.Append("USING ").Append(DATA_SET_TABLE_NAME).Append(" AS ds ");
            stmt.Append("JOIN ").Append(DATA_POINT_TABLE_NAME).Append(" AS dp ON ds.`ID` = dp.`DataSetID` ");
            stmt.Append("JOIN ").Append(PARTITION_TABLE_NAME).Append(" AS s ON ds.`ID` = s.`DataSetID` ");
            stmt.Append("JOIN ").Append(PROPERTY_TABLE_NAME).Append(" AS p ON dp.`ID` = p.`DataPointID` ");
            stmt.Append("WHERE `BuildLabel` = ? ");
            if (sceneResourceID != null) {
                stmt.Append("AND `SceneName` = ? ");
            }
            if (targetPlatform != null) {
                stmt.Append("AND `TargetPlatform` = ?");
            }

            // ODBC binds ? markers by position, so the parameters are added in the same order in
            // which the conditions were appended: BuildLabel, then SceneName, then TargetPlatform.
            OdbcCommand delete = connection.CreateCommand();
            delete.Transaction = transaction;
            delete.CommandText = stmt.ToString();

            // Setup the data set table parameters.
            OdbcUtil.AddParametersForFields(delete, DataSetTable, "BuildLabel");
            delete.Parameters["@BuildLabel"].Value = buildLabel;
            if (sceneResourceID != null) {
                OdbcUtil.AddParametersForFields(delete, DataSetTable, "SceneName");
                delete.Parameters["@SceneName"].Value = sceneResourceID.ToString();
            }
            if (targetPlatform != null) {
                OdbcUtil.AddParametersForFields(delete, DataSetTable, "TargetPlatform");
                delete.Parameters["@TargetPlatform"].Value = targetPlatform;
            }

            delete.ExecuteNonQuery();
        }

        public DataRow AddDataSet( ResourceID sceneResourceID, string buildLabel,
            TargetPlatform targetPlatform, int autobuildID, int errorCount, int warningCount )
        {
            string sceneName = sceneResourceID.ToString();
            G2Debug.Assert(buildLabel.Length <= BUILD_LABEL_LENGTH);
            G2Debug.Assert(sceneName.Length <= SCENE_NAME_LENGTH);

            DataRow row = DataSetTable.NewRow();
            row["SceneName"] = sceneName;
            row["BuildLabel"] = buildLabel;
            row["TargetPlatform"] = targetPlatform.ID;
            // An autobuild ID of -1 leaves the column unset rather than storing -1.
            if (autobuildID != -1) {
                row["AutobuildID"] = autobuildID;
            }
            row["ErrorCount"] = errorCount;
            row["WarningCount"] = warningCount;
            DataSetTable.Rows.Add(row);

            return row;
        }

        public DataRow AddPartition( DataRow dataSetRow, Partition partition, string friendlyName )
        {
            // The partition's entity ID column holds the text form produced by Partition's type
            // converter.
            string entityID = (string)partitionTypeConverter.ConvertToString(partition);
            G2Debug.Assert(entityID != null);
            G2Debug.Assert(friendlyName.Length <= STATE_NAME_LENGTH);
            G2Debug.Assert(entityID.Length <= STATE_ENTITY_ID_LENGTH);

            DataRow row = PartitionTable.NewRow();
            // Linking the parent row fills DataSetID with the data set's current temporary ID,
            // which the relation later rewrites at Commit.
            row.SetParentRow(dataSetRow);
            row["EntityID"] = entityID;
            row["Name"] = friendlyName;
            PartitionTable.Rows.Add(row);

            return row;
        }

        public DataRow AddDataPoint( DataRow dataSetRow, long partitionDBID, RuntimeResourceOwner owner )
        {
            DataRow row = DataPointTable.NewRow();
            row.SetParentRow(dataSetRow);
            // The partition link is set by value because the single parent link goes to the data
            // set. The partition relation's cascade still rewrites StateID when the partition gets
            // its server ID.
            row["StateID"] = partitionDBID;
            row["Owner"] = owner.ID;
            DataPointTable.Rows.Add(row);

            return row;
        }

        public void AddProperty( DataRow dataPointRow, string key, long value )
        {
            // A zero value stores no row, so the key is simply absent, in the same way the caller
            // skips DBNull values.
            if (value == 0) {
                return;
            }

            var row = PropertyTable.NewRow();
            row.SetParentRow(dataPointRow);
            G2Debug.Assert(key.Length <= PROPERTY_KEY_LENGTH);
            row["xKey"] = key;
            row["xValue"] = value;

            PropertyTable.Rows.Add(row);
        }

        /// <summary>
        /// Commits the current table to the repository.
        /// </summary>
        public void Commit()
        {
            // Parents are committed before children, because each child insert must carry the
            // server IDs its parents received. Reordering these calls would send temporary
            // negative IDs to the server.
            this.CommitDataSets();
            this.CommitPartitions();
            this.CommitDataPoints();
            this.CommitProperties();
            CommitConfigs();

            this.transaction.Commit();
        }

        protected override void Dispose( bool disposing )
        {
            if (disposing) {
                DisposableUtil.DisposeAndNull(ref this.dataSet);
                DisposableUtil.DisposeAndNull(ref this.transaction);
                DisposableUtil.DisposeAndNull(ref this.connection);
            }
        }

        /// <summary>
        /// Fills the table with the expected schema information.
        /// </summary>
        void ReadSchema()
        {
            this.dataSet = new DataSet();

            // create tables
            foreach (string tableName in SummaryDB.tableNames) {
                this.dataSet.Tables.Add(tableName);
            }

            {
                OdbcCommand command = this.connection.CreateCommand();
                command.Transaction = this.transaction;

                // fill out the expected schemas
                using (OdbcDataAdapter adapter = new OdbcDataAdapter()) {
                    adapter.SelectCommand = command;
                    foreach (string tableName in SummaryDB.tableNames) {
                        // WHERE 1=2 matches no rows, so FillSchema only picks up the column
                        // definitions, the primary key and the auto-increment flags.
                        command.CommandText = String.Format("SELECT * FROM `{0}` WHERE 1=2", tableName);
                        adapter.FillSchema(this.dataSet.Tables[tableName], SchemaType.Source);
                        // FillSchema numbers the in-memory keys from 0 up, as the server numbers
                        // its IDs from 1; counting down from -1 keeps the two apart.
                        foreach (DataColumn column in this.dataSet.Tables[tableName].Columns) {
                            if (column.AutoIncrement) {
                                column.AutoIncrementSeed = -1;
                                column.AutoIncrementStep = -1;
                            }
                        }
                    }
                }

                // Adding a relation this way also creates a foreign key constraint whose update
                // rule defaults to Cascade. Assigning a new ID to a parent row therefore rewrites
                // the matching child columns, and Commit depends on this.
                DataSetTable.ChildRelations.Add(DataSetTable.Columns["ID"], DataPointTable.Columns["DataSetID"]);
                DataSetTable.ChildRelations.Add(DataSetTable.Columns["ID"], PartitionTable.Columns["DataSetID"]);
                PartitionTable.ChildRelations.Add(PartitionTable.Columns["ID"], DataPointTable.Columns["StateID"]);
                DataPointTable.ChildRelations.Add(DataPointTable.Columns["ID"], PropertyTable.Columns["DataPointID"]);
            }
        }

        void CommitDataSets()
        {
            // Child foreign keys are captured before the insert, so the cascade can be checked
            // afterwards against remap.
            RecordOldIDs(DataPointTable, "DataSetID");
            RecordOldIDs(PartitionTable, "DataSetID");

            string[] insertParameters = { "SceneName", "BuildLabel", "TargetPlatform", "AutobuildID", "ErrorCount", "WarningCount" };
            CommitTableWithChildRows(DataSetTable, insertParameters);

            VerifyForeignKeyRemapping(DataPointTable, "DataSetID");
            VerifyForeignKeyRemapping(PartitionTable, "DataSetID");
        }

        void CommitPartitions()
        {
            RecordOldIDs(DataPointTable, "StateID");

            string[] insertParameters = { "DataSetID", "EntityID", "Name" };
            CommitTableWithChildRows(PartitionTable, insertParameters);

            VerifyForeignKeyRemapping(DataPointTable, "StateID");
        }

        void CommitDataPoints()
        {
            RecordOldIDs(PropertyTable, "DataPointID");

            string[] insertParameters = { "DataSetID", "StateID", "Owner" };
            CommitTableWithChildRows(DataPointTable, insertParameters);

            VerifyForeignKeyRemapping(PropertyTable, "DataPointID");
        }

        void CommitProperties()
        {
            string[] insertParameters = { "DataPointID", "xKey", "xValue" };
            // Property rows have no children, so no inserted IDs are read back for them.
            CommitTable(PropertyTable, insertParameters);
        }

        void CommitTableWithChildRows( DataTable table, params string[] insertSQLParameters )
        {
            using (OdbcCommand lastIDCommand = connection.CreateCommand())
            using (OdbcCommand insertCommand = connection.CreateCommand()) {
                lastIDCommand.Transaction = transaction;
                // LAST_INSERT_ID returns the auto-increment value produced by the latest insert on
                // this connection, so it is read right after every single insert.
                lastIDCommand.CommandText = "SELECT LAST_INSERT_ID()";

                insertCommand.Transaction = transaction;
                insertCommand.CommandText = GetInsertSQL(table.TableName, insertSQLParameters);
                OdbcUtil.AddParametersForFields(insertCommand, table, insertSQLParameters);

                // remap holds IDs only for the table being committed. Each
                // VerifyForeignKeyRemapping call must therefore come right after its own table's
                // commit, before the next one clears it.
                remap.Clear();
                foreach (DataRow row in table.Rows) {
                    foreach (OdbcParameter param in insertCommand.Parameters) {
                        // Each parameter's SourceColumn names the row column that supplies its
                        // value.
                        param.Value = row[param.SourceColumn];
                    }

                    insertCommand.ExecuteNonQuery();
                    long id = Convert.ToInt64(lastIDCommand.ExecuteScalar());

                    // For example, a row with temporary ID -1 that is inserted as server ID 57
                    // records remap[-1] = 57, and setting ID to 57 cascades 57 into every child
                    // whose key was -1.
                    remap.Add((long)row["ID"], id);
                    // ID is a primary key: should the new ID ever meet another row's key, the
                    // exception is shown with a full data dump.
                    try {
                        row["ID"] = id;
                    } catch (ConstraintException e) {
                        Console.WriteLine("ConstraintException occurred: {0}", e);
                        Console.WriteLine("Contents of source table:");
                        foreach (DataRow sourceRow in table.Rows) {
                            Console.WriteLine(StringUtil.Join("\t", sourceRow.ItemArray));
                        }
                        throw;
                    }
                }
            }
        }

        void CommitTable( DataTable table, params string[] insertSQLParameters )
        {
            using (OdbcCommand insertCommand = connection.CreateCommand()) {
                insertCommand.Transaction = transaction;
                insertCommand.CommandText = GetInsertSQL(table.TableName, insertSQLParameters);
                OdbcUtil.AddParametersForFields(insertCommand, table, insertSQLParameters);

                foreach (DataRow row in table.Rows) {
                    foreach (OdbcParameter param in insertCommand.Parameters) {
                        param.Value = row[param.SourceColumn];
                    }

                    insertCommand.ExecuteNonQuery();
                }
            }
        }

        static string GetInsertSQL( string tableName, params string[] insertSQLParameters )
        {
            // For example, the property table with DataPointID, xKey and xValue gives INSERT INTO
            // `rp_properties` (`DataPointID`, `xKey`, `xValue`) VALUES (?, ?, ?).
            return String.Format("INSERT INTO `{0}` ({1}) VALUES ({2})", tableName,
                StringUtil.Join(", ", insertSQLParameters.Select(param => String.Format("`{0}`", param))),
                StringUtil.Join(", ", ListUtil.Repeat(insertSQLParameters.Length, "?")));
        }

        void VerifyForeignKeyRemapping( DataTable table, string key )
        {
            foreach (DataRow row in table.Rows) {
                long actual = (long)row[key];
                // Throws KeyNotFoundException if a child's old key is not one of the IDs just
                // inserted; otherwise it asserts that the cascade stored the server ID.
                long old = oldIDs[table.TableName][key][row];
                long expected = remap[old];
                G2Debug.Assert(expected == actual);
            }
        }

        void RecordOldIDs( DataTable table, string foreignKeyID )
        {
            var dict = new Dictionary<DataRow, long>();
            foreach (DataRow row in table.Rows) {
                dict[row] = (long)row[foreignKeyID];
            }
            // Replaces any earlier capture for the same table and key.
            oldIDs.GetValueOrAddNew(table.TableName)[foreignKeyID] = dict;
        }

        void CommitConfigs()
        {
            foreach (var config in configs) {
                // One command serves each entry. The delete runs with only xKey bound; xValue is
                // then appended, so the insert's two positional markers receive the key and the
                // value in that order.
                OdbcCommand command = connection.CreateCommand();
                command.Transaction = transaction;
                command.CommandText = String.Format("DELETE FROM `{0}` WHERE `xKey` = ?", CONFIG_TABLE_NAME);
                command.Parameters.Add("@xKey", OdbcType.VarChar).Value = config.Key;
                command.ExecuteNonQuery();

                command.CommandText = String.Format("INSERT INTO `{0}` (`xKey`, `xValue`) VALUES (?, ?)", CONFIG_TABLE_NAME);
                command.Parameters.Add("@xValue", OdbcType.Text).Value = config.Value;
                command.ExecuteNonQuery();
            }
        }

        DataTable DataSetTable {
            get { return this.dataSet.Tables[DATA_SET_TABLE_NAME]; }
        }

        DataTable DataPointTable {
            get { return this.dataSet.Tables[DATA_POINT_TABLE_NAME]; }
        }

        DataTable PartitionTable {
            get { return this.dataSet.Tables[PARTITION_TABLE_NAME]; }
        }

        DataTable PropertyTable {
            get { return this.dataSet.Tables[PROPERTY_TABLE_NAME]; }
        }

        // map from DataTable to foreign key to DataRow ID before save to old ID
        readonly Dictionary<string, Dictionary<string, Dictionary<DataRow, long>>> oldIDs = new Dictionary<string, Dictionary<string, Dictionary<DataRow, long>>>();

        // map from old ID to new ID
        readonly Dictionary<long, long> remap = new Dictionary<long, long>();
    }
}
