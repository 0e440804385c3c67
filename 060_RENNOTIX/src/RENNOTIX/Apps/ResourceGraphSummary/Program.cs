/*
 * Command-line tool that turns resource-graph snapshots from one or more build output directories
 * into summary rows in a statistics database, or deletes those rows instead. Main checks the
 * arguments, loads the budget configuration and then opens a SummaryDB held in the static field
 * db. Every write goes through that field, including those made by Process and DumpTotals, so
 * those methods may run only inside Main's using block. For each matching build directory, each
 * new snapshot goes to Process, which computes runtime resource totals and hands them to
 * DumpTotals to replace the rows for that scene, build and platform. Nothing is committed until
 * db.Commit at the end.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.IO;
using System.Diagnostics;

using RENNOTIX.Base.Model.Errors;
using RENNOTIX.Base.Model.Budgets;
using RENNOTIX.Base.Model.EngineResourceGraph;
using RENNOTIX.Tools.Base;
using RENNOTIX.Tools.G2Utility;
using RENNOTIX.Tools.Trace;
using RENNOTIX.ToolsBase.Model.EngineResourceGraphFile;
using RENNOTIX.ToolsBase.Model.StatisticsDB;

namespace RENNOTIX.Apps.ResourceGraphSummary
{
    class Program
    {
        /// <summary>
        /// Assigned only by Main's using statement and read by DumpTotals, so it is null before
        /// that block and disposed after it.
        /// </summary>
        static SummaryDB db;

        static int Main( string[] rawArgs )
        {
            G2Application app = new G2Application(rawArgs, "Code-Editor Bugs", false);
            string[] args = app.Args;
            if (args.Length < 2) {
                Console.Error.WriteLine("Syntax: {0} <build robot output path> <editorsettings.project.xml> [scene resource ID|*] [/delete]", "ResourceGraphSummary");
                Console.Error.WriteLine("To only update the budget configuration, don't specify any scenes.");
                return 1;
            }

            // The /delete flag is recognized at any position, but the scene argument is always
            // read from args[2], so the scene must come before the flag.
            bool delete = args.Contains("/delete");
            string buildPath = args[0];
            string editorSettingsProjectXmlPath = args[1];
            bool onlyBudgetConfiguration = false;

            ResourceID requestedSceneID = null;
            // With only the two required arguments no build directories are scanned, and the run
            // only stores the project settings file as configuration and commits.
            if (args.Length < 3) {
                onlyBudgetConfiguration = true;
            }
            else if (args[2] != "*") {
                // filter to a particular scene, using the source of a derived resource
                requestedSceneID = new ResourceID(args[2]);
                if (requestedSceneID.IsDerived) {
                    requestedSceneID = requestedSceneID.SourceResourceID;
                }
            }

            string[] buildPaths;
            if (!onlyBudgetConfiguration) {
                // Search for matching build paths.  Note that the wildcard will also match the path itself, so this works out too.
                buildPaths = Directory.GetDirectories(Path.GetDirectoryName(buildPath), Path.GetFileName(buildPath));
                // Sorting fixes the order in which builds are visited. That order decides which
                // build keeps a snapshot that is found in several builds: the first one to reach
                // it, through snapshotToBuildMap.
                Array.Sort(buildPaths);

                // Make sure we have snapshots, as well.
                if (buildPaths.Length == 0) {
                    Console.Error.WriteLine("Error: No snapshots found in build robot output path '" + buildPath + "'.");
                    return 1;
                }
            } else {
                buildPaths = new string[0];
            }

            ICollection<ErrorMessage> errors = new List<ErrorMessage>();
            // Any load error ends the run with exit code 1 before the database is opened.
            BudgetConfiguration config = BudgetConfiguration.Load(errors, editorSettingsProjectXmlPath);
            if (errors.Count > 0) {
                foreach (ErrorMessage error in errors) {
                    Console.Error.WriteLine(error);
                }
                return 1;
            }
            // One pool description is built from the configuration and shared by every snapshot
            // processed below.
            ResourceTypePoolInfo poolInfo = new ResourceTypePoolInfo(config);

            // Generate the summary.
            using (db = new SummaryDB(ConnectionHelper.ConnectionString)) {
                using (var stream = new StreamReader(editorSettingsProjectXmlPath, Encoding.Default)) {
                    // The key is exactly 20 characters, the CONFIG_KEY_LENGTH limit asserted by
                    // AddConfig. The file text is only buffered here and is written at Commit.
                    db.AddConfig("editorsettings.proje", stream.ReadToEnd());
                }

                // Note the data points we've included, because we don't want to accidentally double-report.
                var snapshotToBuildMap = new Dictionary<SnapshotMatch, string>();

                // sceneToSnapshotsMap is recreated for each build, so each scene and platform pair
                // may supply one data point per build.
                foreach (string buildSubPath in buildPaths) {
                    // Note the snapshots we've included based on scene, platform, and build.
                    var sceneToSnapshotsMap = new Dictionary<Pair<string, string>, SnapshotMatch>();

                    var buildPathPortion = Path.GetFileName(buildSubPath);
                    if (delete) {
                        // Remove all previous instances, so we can re-add them.
                        Console.WriteLine("Deleting data points for {0} in build {1}...", requestedSceneID != null ? requestedSceneID.ToString() : "all scenes", buildPathPortion);
                        // Delete mode removes rows for every platform of the chosen scene, or of
                        // all scenes, in this build, and adds no data. The deletion takes effect
                        // only through the Commit below.
                        db.DeleteAll(requestedSceneID, buildPathPortion, null);
                    } else {
                        var manager = new GraphSnapshotManager(buildSubPath);
                        foreach (SnapshotMatch match in manager.GetSnapshots(requestedSceneID)) {
                            string prevBuild;
                            // The lookup relies on SnapshotMatch equality. A snapshot already
                            // recorded for an earlier build is only warned about and is not
                            // processed again.
                            if (!snapshotToBuildMap.TryGetValue(match, out prevBuild)) {
                                var sceneAndPlatform = new Pair<string, string>(match.SceneName, match.Platform);
                                SnapshotMatch prevMatch;
                                if (!sceneToSnapshotsMap.TryGetValue(sceneAndPlatform, out prevMatch)) {
                                    // Only create a data point for this if we haven't already created a data point for this snapshot in
                                    // this build.
                                    Process(match, buildPathPortion, poolInfo);
                                    sceneToSnapshotsMap.Add(sceneAndPlatform, match);
                                } else {
                                    Console.Error.WriteLine("Error: Duplicate snapshot {0} in build {4}:\nData point (sceneName = {1}, platform = {2}) has already been covered by snapshot {3}",
                                        match.Path, sceneAndPlatform.First, sceneAndPlatform.Second, prevMatch.Path, buildPathPortion);
                                }
                                // The snapshot is recorded even when it was rejected as a
                                // duplicate, so later builds skip it as well.
                                snapshotToBuildMap.Add(match, buildPathPortion);
                            } else {
                                // We've already written this specific snapshot out in a different build, so don't bother trying.
                                Console.Out.WriteLine("Warning: Skipping \"{0}\", as is already in build {1}.", match.Path, prevBuild);
                            }
                        }
                    }
                }

                // Commit also runs in delete-only and configuration-only runs, because it is what
                // makes the deletions and the configuration permanent.
                db.Commit();
            }

            Console.Out.WriteLine("Done.");
            app.PauseAtEnd();

            return 0;
        }

        /// <summary>
        /// Loads the snapshot's graph file and computes runtime totals for its target platform. It
        /// prints any errors from that computation, then stores the totals under the given build
        /// label through the shared db.
        /// </summary>
        static void Process( SnapshotMatch match, string buildLabel, ResourceTypePoolInfo poolInfo )
        {
            TargetPlatform platform = match.TargetPlatform;
            Console.Out.WriteLine("Creating summary for build={3}, scene={0}, platform={1}, time={2}...", match.SceneName, platform.Name, match.Time, buildLabel);
            Console.Out.WriteLine("(Using PackResourceGraph file {0}.)", match.Path);

            ResourceGraphDocument doc = ResourceInfoMap.Load(match.Path);

            ICollection<ErrorMessage> errors = new List<ErrorMessage>();
            // Whether global resources count toward the totals is decided per scene by the budget.
            bool includeGlobals = Budget.GetIncludeGlobalResources(doc.SceneID);
            using (RuntimeResourceList runtimeResources = doc.GetRuntimeResourceList(errors, poolInfo, platform)) {
                // write out the errors we encountered when calculating runtime details
                WriteErrors(errors);

                // Write the summary information out.
                DumpTotals(doc.SceneID, buildLabel, platform, runtimeResources.Totals, doc.GetPartitionEntityNames(), doc.AutobuildID, doc.ErrorCount, doc.WarningCount, includeGlobals);
            }
        }

        private static void WriteErrors( IEnumerable<ErrorMessage> errors )
        {
            foreach (ErrorMessage msg in errors) {
                TextWriter writer;
                // Only warnings, which go to standard error, and informational messages, which go
                // to standard output, are printed. Any other level raises a debug failure and that
                // message is dropped.
                if (msg.TraceLevel == TraceMessage.TraceLevel.Warning) {
                    writer = Console.Error;
                } else if (msg.TraceLevel == TraceMessage.TraceLevel.Information) {
                    writer = Console.Out;
                } else {
                    G2Debug.Fail(String.Format("Unsupported trace level {0}.", msg.TraceLevel));
                    continue;
                }

                writer.WriteLine("{0}: {1}: {2}", msg.TraceLevel, msg.SubjectName, msg.Description);
            }
        }

        static void DumpTotals( ResourceID sceneResourceID, string buildLabel, TargetPlatform targetPlatform,
            ITotalsMatrix totals, Dictionary<EntityID, string> entityNames, int autobuildID, int errorCount, int warningCount, bool includeGlobals )
        {
            // Clearing the rows for this scene, build and platform first makes a rerun replace the
            // earlier data instead of adding a second data set for the same snapshot.
            db.DeleteAll(sceneResourceID, buildLabel, targetPlatform.ID);
            var dataSetRow = db.AddDataSet(sceneResourceID, buildLabel, targetPlatform, autobuildID, errorCount, warningCount);

            // The totals lookup receives null when global resources are included, and false when
            // they are excluded.
            bool? filterGlobals = includeGlobals ? (bool?)null : false;

            foreach (Partition partition in totals.Partitions) {
                // The ID read here is the in-memory key assigned by SummaryDB, a negative number
                // until Commit. It is stored in each data point's StateID and is rewritten when
                // the partition receives its server ID.
                long partitionDBID = (long)db.AddPartition(dataSetRow, partition, partition.GetFriendlyName(entityID => GetEntityName(entityNames, entityID)))["ID"];

                // Every partition gets one data point per known owner, even when all of that
                // owner's values are zero or blank.
                foreach (RuntimeResourceOwner owner in Singleton<RuntimeResourceOwnerFactory>.Instance.Owners) {
                    var row = totals[targetPlatform.ID, partition, owner.ID, filterGlobals];
                    var dataPointRow = db.AddDataPoint(dataSetRow, partitionDBID, owner);

                    // Dump the breakdown by memory type.
                    var table = row.Table;
                    // The loop assumes the key columns come first and that every column after them
                    // holds a value. With a two-column primary key, for example, it starts reading
                    // at index 2.
                    for (int i = table.PrimaryKey.Length; i < table.Columns.Count; i++) {
                        object value = row[i];
                        if (value is DBNull) {
                            // leave the property blank, as is intepreted as the same thing.
                            continue;
                        }

                        string key = table.Columns[i].ColumnName;
                        // StorageSize values are stored as byte counts. Any other value is unboxed
                        // as an int, so a column of another type would throw InvalidCastException.
                        // AddProperty then drops zeros.
                        if (value is StorageSize) {
                            db.AddProperty(dataPointRow, key, ((StorageSize)row[i]).Bytes);
                        } else {
                            db.AddProperty(dataPointRow, key, (int)row[i]);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Used as the naming callback for partition friendly names, so a partition without an
        /// entry in entityNames is labelled by its raw ID.
        /// </summary>
        private static string GetEntityName( Dictionary<EntityID, string> entityNames, EntityID entityID )
        {
            string name;
            if (!entityNames.TryGetValue(entityID, out name)) {
                // The partition is not named, so write the ID.
                return entityID.ToString();
            }
            return name;
        }
    }
}
