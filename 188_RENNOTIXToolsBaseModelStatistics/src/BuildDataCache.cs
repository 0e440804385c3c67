/*
 * Caches build statistics read over ODBC. Build labels are read once when the cache is built;
 * metric matrices and messages per build label, graph tables per scene and platform, and budgets
 * per scene are loaded on first request and kept in dictionaries. Each public getter takes the
 * shared mutex and checks its dictionary. On a miss it calls a static loader that runs the queries
 * and turns the rows into model objects. ODBC failures go into the shared errors collection and an
 * empty result stands in. Messages are read over a second connection that the constructor opens
 * and Dispose releases.
 */
using System;
using System.IO;  // MemoryStream
using System.Collections.Generic;  // List
using System.ComponentModel;  // TypeConverter
using System.Data;
using System.Data.Odbc; 
using System.Linq;  // Enumerable.Cast, Enumerable.Select
using System.Text;  // StringBuilder
using System.Text.RegularExpressions;
using System.Threading;  // Monitor
using RENNOTIX.Base.Model.Budgets;  // Budget, BudgetConfiguration, Partition, RuntimeResourceOwnerID
using RENNOTIX.Base.Model.Errors;  // ErrorMessage
using RENNOTIX.Tools.Base;  // G2Debug.Assert
using RENNOTIX.Tools.G2Utility;  // ResourceID, ResourceIDExtension, Singleton, TargetPlatformFactory

namespace RENNOTIX.ToolsBase.Model.StatisticsDB
{

public sealed class BuildDataCache : DataCacheBase
{
    /// <summary>
    /// Key of the rp_config row whose value LoadBudgetConfiguration parses as the budget
    /// configuration.
    /// </summary>
    public const string EDITORSETTINGS_PROJECT_XML_KEY = "editorsettings.proje";
    /// <summary>
    /// Accepts a four-digit year, month and day separated by '.' or '-', then '.' and a changelist
    /// number, such as YYYY-MM-DD.NNNNNN.
    /// </summary>
    private static readonly Regex buildLabelPattern = new Regex(
        @"^(?<year>\d\d\d\d)[.-](?<month>\d\d)[.-](?<day>\d\d)\.(?<CL>\d+)$");
    /// <summary>
    /// The scene group is greedy and may hold underscores, while platform and branch may not, so
    /// the last two segments become platform and branch: "PackResourceGraph_city_hub_pc_main" gives
    /// scene "city_hub", platform "pc" and branch "main".
    /// </summary>
    private static readonly Regex taskNamePattern = new Regex(@"^PackResourceGraph_(?<scene>.+)_(?<platform>[^_]+)_(?<branch>[^_]+)$");
    /// <summary>
    /// Multiline lets ^ match at each line start. A match is one "Error: " or "Warning: " line plus
    /// any following lines that begin with an optional tab and '['.
    /// </summary>
    private static readonly Regex messageLinePattern = new Regex("^(?<severity>Error|Warning): (?<text>.*)\\r?\\n(\\t?(?<continuation>\\[.*)\\r?\\n)*", RegexOptions.Multiline);
    /// <summary>
    /// Captures the text between "Loading " and the trailing "..." on a log line.
    /// </summary>
    private static readonly Regex sceneResourceIDPattern = new Regex("^Loading (?<sceneResourceID>.*)\\.\\.\\.\\r?$", RegexOptions.Multiline);

    /// <summary>
    /// Filled once by the constructor, newest label first. It stays empty if that query fails.
    /// </summary>
    List<string> buildLabels = new List<string>();

    /// <summary>
    /// Keyed by scene first, then by platform. The inner dictionary is created on demand in
    /// GetGraphData.
    /// </summary>
    readonly Dictionary<ResourceID, Dictionary<TargetPlatformID, DataTable>> buildGraphData
        = new Dictionary<ResourceID, Dictionary<TargetPlatformID, DataTable>>();

    /// <summary>
    /// Keyed by build label, like buildData below. Each entry is created on the first request for
    /// its label.
    /// </summary>
    readonly Dictionary<string, BuildMessages> buildMessages = new Dictionary<string, BuildMessages>();
    readonly Dictionary<string, MetricMatrix> buildData = new Dictionary<string, MetricMatrix>();
    readonly Dictionary<ResourceID, Budget> budgets = new Dictionary<ResourceID, Budget>();
    /// <summary>
    /// Used only by GetMessages. The other queries go through Connection.
    /// </summary>
    OdbcConnection autoBuildG2Connection;
    /// <summary>
    /// Loaded at the first cache miss in GetBudget and then shared by every budget built later.
    /// </summary>
    BudgetConfiguration budgetConfig;

    public override bool IsValid
    {
        get
        {
            // Any failed load recorded in errors makes the cache invalid, and so does an age of 15
            // minutes or more.
            return errors.Count == 0 && Age.TotalMinutes < 15;
        }
    }
    
    /// <summary>
    /// A null input returns null. A string accepted as a resource ID is converted directly; any
    /// other string is treated as a scene name and mapped to its resource ID.
    /// </summary>
    public static ResourceID ParseSceneNameOrResourceID(string sceneNameOrResourceID)
    {
        if (sceneNameOrResourceID == null)
        {
            return null;
        }

        if (ResourceID.IsValidResourceID(sceneNameOrResourceID, true))
        {
            return sceneNameOrResourceID.AsResourceID();
        }
        else
        {
            return SceneName.GetResourceIDFromSceneName(sceneNameOrResourceID);
        }
    }

    public static string GetSceneName(ResourceID sceneResourceID)
    {
        string sceneName = SceneName.GetSceneNameFromResourceID(sceneResourceID);
        // Falls back to CharacteristicName when no scene name maps to the ID.
        return sceneName ?? sceneResourceID.CharacteristicName;  // handle levels
    }

    public IEnumerable<string> GetBuildLabels()
    {
        // Returns the stored list itself, not a copy.
        return buildLabels;
    }

    /// <summary>
    /// The local dictionary hides the field of the same name. Each scene goes through GetBudget, so
    /// caching and locking apply per scene, and a repeated scene only overwrites its entry with the
    /// same cached budget.
    /// </summary>
    public Dictionary<ResourceID, Budget> GetBudgets(IEnumerable<ResourceID> sceneResourceIDs)
    {
        var budgets = new Dictionary<ResourceID, Budget>();
        foreach (var sceneResourceID in sceneResourceIDs)
        {
            budgets[sceneResourceID] = GetBudget(sceneResourceID);
        }
        return budgets;
    }

    public Budget GetBudget(ResourceID sceneResourceID)
    {
        Budget budget;
        lock (mutex)
        {
            if (!budgets.TryGetValue(sceneResourceID, out budget))
            {
                // The configuration loads once. If it throws, an empty configuration is stored, so
                // later misses do not retry the query.
                if (budgetConfig == null)
                {
                    try
                    {
                        budgetConfig = LoadBudgetConfiguration(errors, Connection);
                    }
                    catch (OdbcException e)
                    {
                        errors.Add(ErrorMessage.FromException(e, Severity.Error));
                        budgetConfig = new BudgetConfiguration();
                    }
                }

                // The new budget is cached, so later calls for this scene get the same instance.
                budgets[sceneResourceID] = budget = LoadBudget(budgetConfig, sceneResourceID);
            }
        }
        return budget;
    }

    public DataTable GetGraphData(TargetPlatformID targetPlatformID, ResourceID sceneResourceID)
    {
        lock (mutex)
        {
            DataTable data;

            try
            {
                // Load all build data at once, because that involves a smaller number of overall
                // queries (at the cost of a larger data transfer).
                var targetPlatforms = buildGraphData.GetValueOrAddNew(sceneResourceID);
                // If LoadGraphData throws, the empty table from the catch is returned but not
                // cached, so the next call queries again. The inner dictionary created above stays
                // in place.
                if (!targetPlatforms.TryGetValue(targetPlatformID, out data))
                {
                    targetPlatforms[targetPlatformID] = data = LoadGraphData(Connection, targetPlatformID, sceneResourceID);
                }
            }
            catch (OdbcException e)
            {
                errors.Add(ErrorMessage.FromException(e, Severity.Error));

                data = new DataTable();
            }

            return data;
        }
    }

    public MetricMatrix GetData(string buildLabel)
    {
        lock (mutex)
        {
            MetricMatrix data;

            try
            {
                // Load all build data at once, because that involves a smaller number of overall
                // queries (at the cost of a larger data transfer).
                if (!buildData.TryGetValue(buildLabel, out data))
                {
                    // LoadData catches ODBC errors itself and returns an empty MetricMatrix, so a
                    // failed load is cached here too. Later calls for that label return it without
                    // querying again.
                    buildData[buildLabel] = data = LoadData(errors, Connection, buildLabel);
                }
            }
            catch (OdbcException e)
            {
                errors.Add(ErrorMessage.FromException(e, Severity.Error));

                data = new MetricMatrix();
            }

            return data;
        }
    }

    public BuildMessages GetMessages(string buildLabel)
    {
        lock (mutex)
        {
            BuildMessages messages;

            try
            {
                // Load all build data at once, because that involves a smaller number of overall
                // queries (at the cost of a larger data transfer).
                if (!buildMessages.TryGetValue(buildLabel, out messages))
                {
                    // Messages come from the separate connection. LoadMessages also catches ODBC
                    // errors and returns an empty result, which is cached like a real one.
                    buildMessages[buildLabel] = messages = LoadMessages(errors, autoBuildG2Connection, buildLabel);
                }
            }
            catch (OdbcException e)
            {
                errors.Add(ErrorMessage.FromException(e, Severity.Error));

                messages = new BuildMessages(buildLabel);
            }

            return messages;
        }
    }

    public BuildDataCache()
    {
        // Open is outside the try, so a failure to connect here propagates out of the constructor.
        autoBuildG2Connection = new OdbcConnection(ConnectionHelper.AutoBuildG2ConnectionString);
        autoBuildG2Connection.Open();

        try
        {
            // On failure buildLabels stays empty and the recorded error makes IsValid false.
            buildLabels = LoadBuildLabels(Connection);
        }
        catch (OdbcException e)
        {
            errors.Add(ErrorMessage.FromException(e, Severity.Error));
        }
    }

    protected override void Dispose(bool disposing)
    {
        if (disposing)
        {
            // The extra connection is released only on explicit disposal. base.Dispose runs in
            // both cases.
            DisposableUtil.DisposeAndNull(ref autoBuildG2Connection);
        }

        base.Dispose(disposing);
    }

    /// <summary>
    /// Reads the configuration XML string from rp_config, encodes it as UTF-8 and parses it with
    /// BudgetConfiguration.Load. A missing row returns an empty configuration without parsing.
    /// After an ODBC error an empty buffer is passed to Load, and the error is still recorded.
    /// </summary>
    static BudgetConfiguration LoadBudgetConfiguration(ICollection<ErrorMessage> errors,
        OdbcConnection connection)
    {
        byte[] projectXMLBuffer;
        try
        {
            OdbcCommand command = connection.CreateCommand();
            // The key is a constant, so the formatted SQL text never changes.
            command.CommandText = string.Format("SELECT `xValue` FROM rp_config WHERE `xKey` = '{0}'", EDITORSETTINGS_PROJECT_XML_KEY);
            // A missing key or a null value yields no string, and an empty configuration is used.
            var projectXML = command.ExecuteScalar() as string;
            if (projectXML == null)
            {
                return new BudgetConfiguration();
            }
            projectXMLBuffer = Encoding.UTF8.GetBytes(projectXML);
        }
        catch (OdbcException e)
        {
            errors.Add(ErrorMessage.FromException(e, Severity.Error));
            projectXMLBuffer = new byte[0];
        }

        using (var stream = new MemoryStream(projectXMLBuffer))
        {
            return BudgetConfiguration.Load(errors, stream);
        }
    }

    static Budget LoadBudget(BudgetConfiguration budgetConfig, ResourceID sceneResourceID)
    {
        return new Budget(budgetConfig, sceneResourceID);
    }

    /// <summary>
    /// Works in two steps: find the nightly smoke builds that started on the label's day,
    /// optionally matching its changelist, then parse the logs of their PackResourceGraph tasks
    /// into messages grouped by platform and scene.
    /// </summary>
    static BuildMessages LoadMessages(ICollection<ErrorMessage> errors, OdbcConnection connection, string buildLabel)
    {
        try
        {
            DateTime buildDate;
            int changeList;
            // The parse result is only asserted. For a label that does not match, the query runs
            // with DateTime.MinValue and without a changelist filter.
            G2Debug.Assert(ParseBuildLabel(buildLabel, out buildDate, out changeList));

            var autobuildIDs = new List<int>();
            using (var command = connection.CreateCommand())
            {
                command.CommandText = "SELECT `Id`, `Name` FROM `Builds` "
                                    + "WHERE `Name` LIKE '%_smoke_nightly' "
                                    + "AND `StartTime` >= ? "
                                    + "AND `StartTime` < ? ";
                // Together with @MaxDate this selects the half-open range [day, day + 1), one
                // calendar day. ODBC binds '?' by position, so the order in which parameters are
                // added must follow the placeholders.
                command.Parameters.Add("@MinDate", OdbcType.Date).Value = buildDate;
                command.Parameters.Add("@MaxDate", OdbcType.Date).Value = buildDate.AddDays(1);

                // -1 means no usable changelist, which ParseBuildLabel also returns for numbers
                // below 10000.
                if (changeList != -1)
                {
                    // The text above ends with a space, so this clause can be appended directly.
                    // Its parameter is added last to match its placeholder position.
                    command.CommandText += "AND `Changelist` = ?";
                    command.Parameters.Add("@Changelist", OdbcType.Int).Value = changeList;
                }

                using (var reader = command.ExecuteReader())
                {
                    while (reader.Read())
                    {
                        autobuildIDs.Add(reader.GetInt32(0));
                    }
                }
            }

            // With no matching builds the second query is skipped and an empty result is returned.
            if (autobuildIDs.Count == 0)
            {
                return new BuildMessages(buildLabel);
            }

            using (var command = connection.CreateCommand())
            {
                // The IDs are integers read from the database, joined into an IN list such as "in
                // (12, 15)".
                command.CommandText = "SELECT `BuildId`, `TaskName`, `Log`, `TaskID` "
                                    + "FROM `TaskExecutions` "
                                    + "WHERE `TaskName` LIKE 'PackResourceGraph_%' "
                                    + $"AND `BuildId` in ({StringUtil.Join(", ", autobuildIDs)})";

                using (var reader = command.ExecuteReader())
                {
                    var messages = new BuildMessages(buildLabel);

                    while (reader.Read())
                    {
                        var buildID = reader.GetInt32(0);
                        var taskName = reader.GetString(1);

                        TargetPlatformID platformID;
                        // Tasks whose names do not fit taskNamePattern are skipped without reading
                        // their log.
                        if (TryParsePlatform(taskName, out platformID))
                        {
                            var log = reader.GetString(2);
                            var taskExecutionID = reader.GetInt32(3);
                            // The scene comes from the first "Loading ..." line of the log.
                            var sceneResourceID = GetSceneResourceID(log);

                            var origin = new TaskExecutionOrigin(buildID, taskName, taskExecutionID, sceneResourceID, platformID, buildLabel);
                            foreach (var match in messageLinePattern.Matches(log).Cast<Match>())
                            {
                                // The severity group holds only "Error" or "Warning", which are
                                // parsed by name into Severity.
                                var severity = (Severity)Enum.Parse(typeof(Severity), match.Groups["severity"].Value);
                                var message = new StringBuilder();
                                message.Append(match.Groups["text"].Value);
                                // Continuation lines are joined with CRLF: "Error:
                                // bad\n\t[detail]\n" gives "bad\r\n[detail]".
                                foreach (var line in match.Groups["continuation"].Captures.Cast<Capture>())
                                {
                                    message.Append("\r\n");
                                    message.Append(line.Value);
                                }
                                var errorMessage = new ErrorMessage(message.ToString(), origin, severity);
                                messages.AddMessage(platformID, sceneResourceID, errorMessage);
                            }
                        }
                    }

                    return messages;
                }
            }
        }
        catch (OdbcException e)
        {
            errors.Add(ErrorMessage.FromException(e, Severity.Error));
            return new BuildMessages(buildLabel);
        }
    }

    /// <summary>
    /// Returns false with Unknown when the task name does not match. Otherwise the platform segment
    /// is lowercased; "x360" is set to Durango and any other alias is looked up in the
    /// TargetPlatformFactory singleton.
    /// </summary>
    static bool TryParsePlatform(string taskName, out TargetPlatformID targetPlatformID)
    {
        var match = taskNamePattern.Match(taskName);
        if (!match.Success)
        {
            targetPlatformID = TargetPlatformID.Unknown;
            return false;
        }

        var platformAlias = match.Groups["platform"].Value.ToLowerInvariant();
        if (platformAlias == "x360")
        {
            targetPlatformID = TargetPlatformID.Durango;
        }
        else
        {
            targetPlatformID = Singleton<TargetPlatformFactory>.Instance[platformAlias].ID;
        }

        return true;
    }

    /// <summary>
    /// Only the first "Loading" line is used because of the break. If no line matches, null is
    /// returned after the assertion.
    /// </summary>
    static ResourceID GetSceneResourceID(string packResourceGraphLog)
    {
        ResourceID sceneResourceID = null;

        foreach (var match in sceneResourceIDPattern.Matches(packResourceGraphLog).Cast<Match>())
        {
            var value = match.Groups["sceneResourceID"].Value;
            G2Debug.Assert(ResourceID.IsValidResourceID(value));
            sceneResourceID = value.AsResourceID();
            break;
        }

        G2Debug.Assert(sceneResourceID != null);
        return sceneResourceID;
    }

    /// <summary>
    /// On a mismatch it returns false with DateTime.MinValue and -1. An out-of-range month or day
    /// makes the DateTime constructor throw ArgumentOutOfRangeException.
    /// </summary>
    static bool ParseBuildLabel(string buildLabel, out DateTime buildDate, out int changeList)
    {
        var match = buildLabelPattern.Match(buildLabel);
        if (!match.Success)
        {
            buildDate = DateTime.MinValue;
            changeList = -1;
            return false;
        }

        buildDate = new DateTime(int.Parse(match.Groups["year"].Value),
                                   int.Parse(match.Groups["month"].Value),
                                   int.Parse(match.Groups["day"].Value));
        changeList = int.Parse(match.Groups["CL"].Value);
        // A changelist below 10000 is replaced by -1, so LoadMessages leaves out its changelist
        // filter.
        if (changeList < 10000)
        {
            changeList = -1;
        }

        return true;
    }

    /// <summary>
    /// Runs three queries in a fixed order. State names come first, to fill the map from state ID
    /// to partition. The metric rows then look up their partition in that map, and the per-scene
    /// build info with its error and warning counts is read last.
    /// </summary>
    static MetricMatrix LoadData(ICollection<ErrorMessage> errors, OdbcConnection connection, string buildLabel)
    {
        try
        {
            var data = new MetricMatrix();
            var converter = TypeConverters.GetTypeConverter(typeof(Partition));
            var stateIds = new Dictionary<long, Partition>();

            DataTable stateNames = GetNightlyBuildStateNames(connection, buildLabel);
            foreach (DataRow row in stateNames.Rows)
            {
                var targetPlatformId = (TargetPlatformID)(byte)row["TargetPlatform"];
                var sceneResourceID = ParseSceneNameOrResourceID((string)row["SceneName"]);
                var stateId = (long)row["ID"];
                var entityId = (Partition)converter.ConvertFromString((string)row["EntityID"]);
                var name = (string)row["Name"];

                // Metric rows find their partition through this map; a metric whose StateID was
                // not returned here makes the lookup below throw KeyNotFoundException.
                stateIds[stateId] = entityId;

                data.SetStateInfo(targetPlatformId, entityId, sceneResourceID, stateId, name);
            }

            DataTable metrics = GetNightlyBuildData(connection, buildLabel);
            foreach (DataRow row in metrics.Rows)
            {
                var targetPlatformId = (TargetPlatformID)(byte)row["TargetPlatform"];
                var sceneResourceID = ParseSceneNameOrResourceID((string)row["SceneName"]);
                var owner = (RuntimeResourceOwnerID)(byte)row["Owner"];
                var partition = stateIds[(long)row["StateID"]];
                var metricName = (string)row["xKey"];
                var value = new StorageSize((long)row["xValue"]);
                // One value per platform, partition, owner, scene and metric name, stored as a
                // StorageSize built from the raw long.
                data[targetPlatformId, partition, owner, sceneResourceID, metricName] = value;
            }

            DataTable sceneInfo = GetNightlyBuildInfo(connection, buildLabel);
            foreach (DataRow row in sceneInfo.Rows)
            {
                var targetPlatformId = (TargetPlatformID)(byte)row["TargetPlatform"];
                var sceneResourceID = ParseSceneNameOrResourceID((string)row["SceneName"]);
                // Missing values become -1 for the autobuild ID and 0 for the counts. The long
                // columns are narrowed to int.
                var autobuildId = (int)row.GetValueOrDefault<long>("AutobuildID", -1);
                var errorCount = (int)row.GetValueOrDefault<long>("ErrorCount", 0);
                var warningCount = (int)row.GetValueOrDefault<long>("WarningCount", 0);

                data.SetBuildInfo(targetPlatformId, sceneResourceID, autobuildId, errorCount, warningCount);
            }

            return data;
        }
        catch (OdbcException e)
        {
            errors.Add(ErrorMessage.FromException(e, Severity.Error));
            return new MetricMatrix();
        }
    }

    static DataTable LoadGraphData(OdbcConnection connection, TargetPlatformID targetPlatformID, ResourceID sceneResourceID)
    {
        // The tables have the wrong scene name when cooking was done on the command-line, so the
        // alternative scene name is included as well.
        OdbcCommand command = connection.CreateCommand();
        // Holds the resource ID string plus the scene name if one is known, giving one or two
        // values. The SQL gets one '?' per value, for example "in (?, ?)" for two.
        var sceneResourceIDs = new List<string> { sceneResourceID.ToString() };
        var sceneName = SceneName.GetSceneNameFromResourceID(sceneResourceID);
        if (sceneName != null)
        {
            sceneResourceIDs.Add(sceneName);
        }

        // Sums the System and GPU values per build label, partition and key, ordered by label and
        // then by partition descending.
        command.CommandText = string.Format(
              "SELECT `BuildLabel`, `EntityID`, `xKey`, SUM(`xValue`) AS 'Sum' "
            + "FROM rp_data_sets AS ds "
            + "JOIN rp_data_points AS dp ON ds.`ID` = dp.`DataSetID` "
            + "JOIN rp_states AS s ON s.`ID` = dp.`StateID` "
            + "JOIN rp_properties AS p ON dp.`ID` = p.`DataPointID` "
            + "WHERE `SceneName` in ({0}) AND `TargetPlatform`=? AND `xKey` IN ('System', 'GPU') GROUP BY `BuildLabel`, `EntityID`, `xKey` "
            + "ORDER BY `BuildLabel`, `EntityID` DESC"
            , StringUtil.Join(", ", sceneResourceIDs.Select(alias => "?")));
        // The scene parameters are added before the platform parameter, matching the order of the
        // '?' placeholders in the SQL.
        for (int i = 0; i < sceneResourceIDs.Count; i++)
        {
            command.Parameters.Add("@SceneName" + i, OdbcType.VarChar).Value = sceneResourceIDs[i];
        }
        command.Parameters.Add("@TargetPlatform", OdbcType.TinyInt).Value = (byte)targetPlatformID;

        var table = new DataTable();

        table.Load(command.ExecuteReader());
        return table;
    }

    static List<string> LoadBuildLabels(OdbcConnection connection)
    {
        OdbcCommand command = connection.CreateCommand();
        // GROUP BY yields each label once, and DESC sorts the label strings so the latest date
        // comes first.
        command.CommandText = "SELECT `BuildLabel` FROM rp_data_sets GROUP BY `BuildLabel` ORDER BY `BuildLabel` DESC";

        var table = new DataTable();
        table.Load(command.ExecuteReader());

        var buildLabels = new List<string>();
        foreach (DataRow row in table.Rows)
        {
            buildLabels.Add((string)row[0]);
        }

        return buildLabels;
    }

    /// <summary>
    /// One row per scene and platform data set of the label, with the counts that LoadData reads
    /// through GetValueOrDefault.
    /// </summary>
    static DataTable GetNightlyBuildInfo(OdbcConnection connection, string buildLabel)
    {
        var dataTable = new DataTable();
        OdbcCommand command = connection.CreateCommand();
        command.CommandText = "SELECT `SceneName`, `TargetPlatform`, `AutobuildID`, `ErrorCount`, `WarningCount` FROM rp_data_sets WHERE `BuildLabel` = ?";
        command.Parameters.Add("@BuildLabel", OdbcType.VarChar).Value = buildLabel;
        dataTable.Load(command.ExecuteReader(), LoadOption.OverwriteChanges);
        return dataTable;
    }

    static DataTable GetNightlyBuildData(OdbcConnection connection, string buildLabel)
    {
        var dataTable = new DataTable();
        OdbcCommand command = connection.CreateCommand();
        // One row per stored metric value of the label, joined from data set through data point
        // and state to property.
        command.CommandText = "SELECT `SceneName`, `TargetPlatform`, `Owner`, s.`ID` as 'StateID', `xKey`, `xValue` FROM rp_data_sets AS ds JOIN rp_data_points AS dp ON ds.`ID` = dp.`DataSetID` JOIN rp_states AS s ON s.`ID` = dp.`StateID` JOIN rp_properties AS p ON dp.`ID` = p.`DataPointID` WHERE `BuildLabel` = ?";
        command.Parameters.Add("@BuildLabel", OdbcType.VarChar).Value = buildLabel;
        dataTable.Load(command.ExecuteReader(), LoadOption.OverwriteChanges);
        return dataTable;
    }

    static DataTable GetNightlyBuildStateNames(OdbcConnection connection, string buildLabel)
    {
        var dataTable = new DataTable();
        OdbcCommand command = connection.CreateCommand();
        // One row per state of the label, giving the state ID, its EntityID string and its name.
        command.CommandText = "SELECT `SceneName`, `TargetPlatform`, s.`ID` as 'ID', `EntityID`, `Name` FROM rp_data_sets AS ds JOIN rp_states AS s ON ds.`ID` = s.`DataSetID` WHERE `BuildLabel` = ?";
        command.Parameters.Add("@BuildLabel", OdbcType.VarChar).Value = buildLabel;
        dataTable.Load(command.ExecuteReader(), LoadOption.OverwriteChanges);
        return dataTable;
    }
}

}
