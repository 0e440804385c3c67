/*
 * Records heap-allocation summaries from memory snapshot files into a memory tracker database, and
 * can first delete older data sets. Main purges when the day-count option is given, then handles
 * the two positional arguments: a build root and a search pattern. DumpSnapshots keeps only
 * existing files whose parent folder and file name match the two static patterns, and it sends
 * each one to DumpSnapshot. DumpSnapshot parses scene, build, state and platform from the path and
 * loads the snapshot, letting values stored in the snapshot replace them. It then groups
 * allocations by call site into counts and byte sums, stores them with resolved symbols, and
 * commits once after all files.
 */
using RENNOTIX.Base.Model.Budgets;
using RENNOTIX.Tools.G2Utility;
using memorytracker;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;

namespace RENNOTIX.Apps.MemoryTrackerSummary
{
    internal class Program
    {
        /// <summary>
        /// Passed as the first MemoryTrackerDB constructor argument when dumping; the purge path
        /// passes false in that position instead.
        /// </summary>
        private const bool USE_TRANSACTION = true;
        /// <summary>
        /// AppState key read by OverrideFromSnapshot; its value may replace the scene ID parsed
        /// from the folder name.
        /// </summary>
        private const string SCENE_RESOURCE_ID_APP_STATE_KEY = "SceneResourceID";
        private const string STREAMING_STATE_NAME_APP_STATE_KEY = "StreamingStateName";
        /// <summary>
        /// A snapshot whose streaming state name equals this value does not override the state name
        /// taken from the file name.
        /// </summary>
        private const string DEFAULT_STREAMING_STATE_NAME = "state";
        /// <summary>
        /// Application option holding a whole number of days; when present, the purge runs before
        /// any snapshot is dumped.
        /// </summary>
        private const string PURGE_OLDER_THAN_APPLICATION_OPTION = "purgeOlderThan";

        /// <summary>
        /// SceneName is greedy, so the split happens at the last hyphen: "Forest-Level-1234" gives
        /// SceneName "Forest-Level" and BuildID "1234". A folder name with no hyphen does not
        /// match.
        /// </summary>
        private static readonly Regex autoDumpFolderPattern = new Regex(@"^(?<SceneName>.*)-(?<BuildID>[^-]*)$");
        /// <summary>
        /// Matched case-insensitively; the platform is the text after the last hyphen. For example,
        /// "state-Intro-Alpha.mtsnapshot.gz" gives StateName "Intro" and Platform "Alpha", and
        /// "state-a-b-c.mtsnapshot.gz" gives StateName "a-b".
        /// </summary>
        private static readonly Regex autoDumpFilePattern = new Regex(@"^state-(?<StateName>.*)-(?<Platform>[^-]*)\.mtsnapshot\.gz$", RegexOptions.IgnoreCase);

        /// <summary>
        /// Returns 0 on success and 1 on any reported error. The purge always comes before dumping,
        /// so a failed purge also prevents dumping.
        /// </summary>
        static int Main(string[] rawArgs)
        {
            G2Application application = new G2Application(rawArgs, "Code-Editor Bugs", false);

            string[] dateArgs = application.Args;
            string purgeOlderDaysParam = application.GetApplicationOption(PURGE_OLDER_THAN_APPLICATION_OPTION);

            DateTime? purgeOlderThanDate = default(DateTime?);

            if (!String.IsNullOrEmpty(purgeOlderDaysParam))
            {
                int purgeOlderThanDays;
                // A day count that is not a whole number ends the run with 1 before the database
                // is opened.
                if (!Int32.TryParse(purgeOlderDaysParam, out purgeOlderThanDays))
                {
                    Console.Error.WriteLine(@"Error: Cannot parse given day count: ""{0}"".", purgeOlderDaysParam);
                    return 1;
                }

                // The cutoff is the current local time minus whole days; with 30 it is 30 days
                // before now. A negative count moves the cutoff into the future.
                DateTime purgeDate = DateTime.Now - new TimeSpan( purgeOlderThanDays, 0, 0, 0 );
                Console.Out.WriteLine("Will purge database entries older than {0}", purgeDate.ToLongDateString());
                purgeOlderThanDate = purgeDate;
            }

            if (purgeOlderThanDate != null)
            {
                if (!PurgeDataPointsOlderThan(purgeOlderThanDate.Value))
                {
                    return 1;
                }

                // With the purge option and no positional arguments, the run ends here with 0. If
                // positional arguments follow, dumping continues after the purge.
                if (dateArgs.Length == 0)
                {
                    // No more commands, purging is the only task.
                    return 0;
                }
            }

            // A single positional argument also lands here, even when a purge has already run.
            if (dateArgs.Length < 2)
            {
                Console.Error.WriteLine(
                    "Syntax: {0} <build root path> <snapshot search pattern>\nApplication options:\n-ao {1} <number of days>\n-ao {2} <true|false>",
                    "MemoryTrackerSummary",
                    PURGE_OLDER_THAN_APPLICATION_OPTION,
                    "pauseAtEnd"
                );
                return 1;
            }

            string buildRootPath = dateArgs[0];
            string snapshotSearchPattern = dateArgs[1];

            if (!DumpSnapshots(buildRootPath, snapshotSearchPattern))
            {
                return 1;
            }

            Console.Out.WriteLine("Done.");
            // Only reached on the success path; every error return above skips the pause.
            application.PauseAtEnd();

            return 0;
        }

        /// <summary>
        /// Returns false only when the typed confirmation does not match; finding nothing older
        /// than the cutoff still counts as success.
        /// </summary>
        private static bool PurgeDataPointsOlderThan(DateTime purgeOlderThanDate)
        {
            using (var db = new MemoryTrackerDB(false, new ConsoleErrorContext()))
            {
                uint upToAndIncludingBuildID;
                DateTime mostRecentDateTime;

                // The newest data point older than the cutoff provides a build ID. From here on
                // the deletion is expressed as "up to and including" that build ID rather than by
                // date.
                if (!db.TryGetMostRecentOlderDataPoint(purgeOlderThanDate, out upToAndIncludingBuildID, out mostRecentDateTime))
                {
                    Console.Out.WriteLine("No database entries older than {0}.", purgeOlderThanDate.ToLongDateString());
                    return true;
                }

                Console.Out.WriteLine("Purging database entries from {0} ({1:yyyy-MM-dd hh:mm:ss.fff}) and backwards...", upToAndIncludingBuildID, mostRecentDateTime);

                int troveCount;
                // The deleted count and total count are only used for the message shown before
                // confirmation.
                int doomedCount = db.GetUpToAndIncludingCount(upToAndIncludingBuildID,out troveCount);

                Console.Out.WriteLine("{0}/{1} data sets will be deleted.", doomedCount, troveCount);

                // In interactive mode the reply must equal the sentence exactly, including case
                // and the final period, or nothing is deleted.
                if (!G2Application.Instance.NonInteractiveMode)
                {
                    Console.Out.WriteLine(@"Are you certain? (Type ""I am certain."" and press enter to continue.)");
                    string answer = Console.ReadLine();

                    if (answer != "I am certain.")
                    {
                        Console.Error.WriteLine(
                            "Error: Intent check failed. Stopping.");
                        return false;
                    }
                }
                else
                {
                    Console.Out.WriteLine("Skipping confirmation: Running in non-interactive mode.");
                }

                // Reached only after a matching confirmation or in non-interactive mode.
                db.PurgeDataPointsUpToAndIncluding(upToAndIncludingBuildID);
            }

            return true;
        }

        /// <summary>
        /// Returns false only when nothing matches. A snapshot that fails to parse or load is
        /// logged and skipped, and the other files are still stored and committed.
        /// </summary>
        private static bool DumpSnapshots(string rootPath, string searchPattern)
        {
            // Enumerate matching paths in root build folder and filter out anything that is not an existing file.
            List<string> searchResults;

            try
            {
                // A missing root folder is treated as zero matches, so it produces the "No
                // matches" error instead of an exception.
                searchResults = PathUtil.GetFileSystemEntries(rootPath, searchPattern).ToList();
            }
            catch (DirectoryNotFoundException)
            {
                searchResults = new List<string>();
            }

            // Directories and any entry that is not an existing file are dropped before counting.
            searchResults.RemoveAll(delegate(string path)
                    {
                        return !File.Exists( path );
                    }
            );

            if (searchResults.Count == 0)
            {
                Console.Error.WriteLine(
                    "Error: No matches found for '{0}'.",
                    Path.Combine(rootPath, searchPattern));

                return false;
            }

            // Sorting fixes the order for both the printed list and the processing loop.
            searchResults.Sort();

            using (var db = new MemoryTrackerDB(USE_TRANSACTION,new ConsoleErrorContext()))
            {
                Console.WriteLine("Processing {0} matches in {1}:", searchResults.Count, rootPath);

                foreach (string resultPath in searchResults)
                {
                    Console.WriteLine("\t{0}", resultPath);
                }

                Console.WriteLine();

                foreach (string resultPath in searchResults)
                {
                    // Files outside the expected folder or file-name format are skipped without a
                    // message. Because of this filter, TryParseSnapshotPath can then fail only on
                    // the build ID or the platform.
                    if (!autoDumpFolderPattern.IsMatch(Path.GetFileName(Path.GetDirectoryName(resultPath)))) continue;
                    if (!autoDumpFilePattern.IsMatch(Path.GetFileName(resultPath))) continue;

                    // This relative path is the one stored with the data set.
                    string relativeSnapshotPath = GetRelativePath(rootPath, resultPath);

                    DumpSnapshot(db, rootPath, relativeSnapshotPath);
                }

                Console.WriteLine("Committing changes to database...");
                // Commit runs once, after every matching file has been handled in the same
                // database session.
                db.Commit();
            }

            return true;
        }

        /// <summary>
        /// Cuts the root plus one separator from the front of the target, and requires that the
        /// target starts with the root. For example, root "C:\b" (length 4) and target "C:\b\x\y"
        /// give start 5 and the result "x\y". When the root already ends with a backslash, no extra
        /// character is skipped.
        /// </summary>
        static string GetRelativePath(string sourceAbsolutePath, string targetAbsolutePath)
        {
            int start = sourceAbsolutePath.Length;
            if (!sourceAbsolutePath.EndsWith("\\"))
                start++;
            return targetAbsolutePath.Substring(start, targetAbsolutePath.Length - start);
        }

        /// <summary>
        /// Any parse or load failure returns before the database is touched, so a bad file adds no
        /// strings and no data set.
        /// </summary>
        private static void DumpSnapshot(MemoryTrackerDB db, string snapshotRootPath, string relativeSnapshotPath)
        {
            string snapshotPath = Path.Combine(snapshotRootPath, relativeSnapshotPath);

            // Step 1: Parse the game data from the snapshot's file and path names.
            Console.WriteLine("Analyzing path {0}...", snapshotPath);

            ResourceID sceneID;
            uint buildID;
            string stateName;

            TargetPlatform platform;
            if (!TryParseSnapshotPath(snapshotPath, out sceneID, out buildID, out stateName, out platform))
            {
                return;
            }

            Console.WriteLine("\tScene ID: {0}", sceneID);
            Console.WriteLine("\tBuild ID: {0}", buildID);
            Console.WriteLine("\tState Name: {0}", stateName);
            Console.WriteLine("\tPlatform: {0}", platform.ID);

            // Step 2: Load the snapshot for analysis.
            Console.WriteLine("Loading {0}...", snapshotPath);
            ProcessState state;
            try
            {
                // Any exception while loading is printed together with the path, and only this
                // file is skipped.
                state = DiskStorage.LoadProcessStateFrom(snapshotPath);
            }
            catch (Exception e)
            {
                Console.Error.Write(
                    "Error: Failed reading snapshot {0}:\n{1}",
                    snapshotPath, e);
                return;
            }

            // Must run after loading and before CreateSet, because the snapshot's own values
            // replace the path-derived ones that CreateSet stores.
            OverrideFromSnapshot(state, ref sceneID, ref stateName, ref platform);

            // Step 3: Analyze the memory snapshot.
            Console.WriteLine("Processing...");

            // "dictionary" of each unique allocation stack (an array of instruction pointers)
            // to its aggregate allocations' usage counter (count & sum).
            Dictionary<MemoryTrackerDB.CallSite, MemoryTrackerDB.CallSiteData> allocations;

            // Dictionary of each unique symbol address to its human-readable
            // string representation.
            Dictionary<ulong, string> symbols;

            // Dictionary of each unique scope ID (uint in C#, stored as ulong here) to its human-readable
            // string representation.
            Dictionary<ulong, string> scopes;

            GetAllocations(state,
                out allocations,
                out symbols,
                out scopes);

            Console.WriteLine("Storing results in database...");

            // Only the scope names are passed to AddStrings, and MapStrings then runs before the
            // set is created and the call sites and symbols are inserted.
            db.AddStrings(scopes.Values);

            Console.WriteLine("Mapping strings...");
            db.MapStrings();

            Console.WriteLine("Creating data set...");

            int dataSetID = db.CreateSet(sceneID.ToString(), platform.ID, stateName, buildID, relativeSnapshotPath);

            Console.WriteLine("Data set ID: {0}", dataSetID);

            Console.WriteLine("Storing call sites...");
            db.InsertCallSites(allocations, dataSetID);
            Console.WriteLine("Storing symbols...");
            db.InsertSymbols(symbols, dataSetID);
        }

        /// <summary>
        /// Makes a single pass over AllocationMap. Each distinct frame address is resolved to text
        /// once, and each scope ID is looked up in ScopeIDs the first time it is seen. Each
        /// allocation is then added to the entry for its call site key.
        /// </summary>
        private static void GetAllocations(
            ProcessState state,
            out Dictionary<MemoryTrackerDB.CallSite,MemoryTrackerDB.CallSiteData> allocations,
            out Dictionary<ulong, string> symbols,
            out Dictionary<ulong, string> scopes)
        {
            scopes = new Dictionary<ulong, string>();
            // Entry 0 is the fallback name used for scope IDs that ScopeIDs does not contain.
            scopes[0] = "Unknown";

            symbols = new Dictionary<ulong, string>();

            allocations = new Dictionary<MemoryTrackerDB.CallSite, MemoryTrackerDB.CallSiteData>();

            // Passed by reference to every FindPoolByAddress call, so its value carries over from
            // one allocation to the next.
            int scopeLine = 0;

            // Track relative progress.
            using (ProgressReporter reporter = ProgressReporter.Start(
                "Processing allocations", 5000, state.AllocationMap.Count, null))
            {
                int numAllocationsProcessed = 0;
                foreach (KeyValuePair<ulong, AllocationEvent> allocation in state.AllocationMap)
                {
                    // Called before the counter is incremented, so each update reports the number
                    // of allocations already finished.
                    reporter.Update(numAllocationsProcessed);

                    foreach (ulong frame in allocation.Value.stack.Frames)
                    {
                        // Frame addresses shared by many stacks are resolved only once for the
                        // whole snapshot.
                        if (symbols.ContainsKey(frame))
                            continue;

                        Module module = state.FindModuleByAddress(frame);
                        if (module == null)
                        {
                            // An address outside every module is still recorded, as "Unknown".
                            symbols[frame] = "Unknown";
                            continue;
                        }

                        Symbol symbol = module.FindSymbolByAddress(frame);
                        if (symbol != null)
                        {
                            symbols[frame] = symbol.text;
                        }
                        else
                        {
                            // When a module has no symbol for the address, only the module's file
                            // name is kept; "C:\bin\game.dll" becomes "game.dll".
                            var value = String.Format("{0}",
                                Path.GetFileName(module.filename));
                            symbols[frame] = value;
                        }
                    }

                    // Store lookup in map.
                    uint scopeId = allocation.Value.scopeID;
                    // A scope ID with no entry in ScopeIDs is never added here, so the lookup
                    // below falls back to the name seeded for ID 0, "Unknown".
                    if (!scopes.ContainsKey(scopeId))
                    {
                        // A linear scan of the name-to-ID map that stops at the first name whose
                        // ID matches.
                        foreach (KeyValuePair<string, uint> scopeKey in state.ScopeIDs)
                        {
                            if (scopeKey.Value == scopeId)
                            {
                                scopes[scopeId] = scopeKey.Key;
                                break;
                            }
                        }
                    }

                    PoolInfo pool = state.FindPoolByAddress(allocation.Key, ref scopeLine);

                    string scopeName;
                    if (!scopes.TryGetValue(scopeId, out scopeName))
                        scopeName = scopes[0];
                    // The key combines the hex-encoded stack, the pool name ("Unknown" when no
                    // pool contains the address) and the scope name. Allocations that share all
                    // three are merged.
                    MemoryTrackerDB.CallSite callSite = new MemoryTrackerDB.CallSite(CompressStack(allocation.Value.stack.Frames), pool != null ? pool.Name : "Unknown", scopeName);

                    MemoryTrackerDB.CallSiteData dataSet;
                    if (!allocations.TryGetValue(callSite, out dataSet))
                    {
                        // The entry is written back after updating, so new and existing call sites
                        // are handled by the same lines.
                        dataSet = new MemoryTrackerDB.CallSiteData();
                    }

                    // Two allocations of 16 and 48 bytes from one call site give count 2 and sum
                    // 64.
                    dataSet.count++;
                    dataSet.sum += allocation.Value.size;

                    allocations[callSite] = dataSet;

                    numAllocationsProcessed++;
                }
            }
        }

        /// <summary>
        /// Every output is set first, so each failure path returns with defined values. Each
        /// failure is reported on the error stream.
        /// </summary>
        private static bool TryParseSnapshotPath(
            string snapshotPath,
            out ResourceID sceneID, out uint buildID, out string stateName, out TargetPlatform platform)
        {
            sceneID = null;
            buildID = 0;
            stateName = null;
            platform = null;

            // Parse file name.
            string snapshotDirectory = Path.GetFileName(Path.GetDirectoryName(snapshotPath));
            string snapshotFilename = Path.GetFileName(snapshotPath);

            Match folderMatch = autoDumpFolderPattern.Match(snapshotDirectory);
            if (!folderMatch.Success)
            {
                Console.Error.WriteLine("Error: Unknown build path format: {0}",
                    snapshotDirectory);
                return false;
            }

            sceneID = SceneName.GetResourceIDFromSceneName(folderMatch.Groups["SceneName"].Value);

            string buildIDString = folderMatch.Groups["BuildID"].Value;
            // The build ID must parse as an unsigned 32-bit number; "1234" works, while "-5" or
            // "abc" rejects the file.
            if (!UInt32.TryParse(buildIDString, out buildID))
            {
                Console.Error.WriteLine("Error: Malformed build ID: {0}", buildIDString);
                return false;
            }

            Match fileMatch = autoDumpFilePattern.Match(snapshotFilename);
            if (!fileMatch.Success){
                Console.Error.WriteLine("Error: Unknown file name format: {0}", snapshotFilename);
                return false;
            }

            stateName = fileMatch.Groups["StateName"].Value;
            string platformName = fileMatch.Groups["Platform"].Value;

            try
            {
                // Attempt to resolve name into target platform.
                platform = Singleton<TargetPlatformFactory>.Instance[platformName];
            }
            catch (IndexOutOfRangeException e)
            {
                Console.Error.Write(
                    "Error: Cannot resolve target platform {0}:\n{1}",
                    platformName, e);
                return false;
            }

            return true;
        }

        /// <summary>
        /// Each of the three values is replaced only when the snapshot supplies a usable one.
        /// Unusable values are logged and the path-derived value is kept.
        /// </summary>
        private static void OverrideFromSnapshot(ProcessState state, 
            ref ResourceID sceneID, ref string stateName, ref TargetPlatform platform)
        {
            if (state.Platform != null)
            {
                string rawPlatform = state.Platform;
                try
                {
                    TargetPlatform statePlatform = Singleton<TargetPlatformFactory>.Instance[rawPlatform];

                    Console.WriteLine("Platform specified in snapshot, overrides filename: {0}", rawPlatform);
                    platform = statePlatform;
                }
                catch (IndexOutOfRangeException)
                {
                    Console.WriteLine("Ignoring invalid platform specified in snapshot: {0}", rawPlatform);
                }
            }

            if (state.AppState.ContainsKey(SCENE_RESOURCE_ID_APP_STATE_KEY))
            {
                string rawSceneID = state.AppState[SCENE_RESOURCE_ID_APP_STATE_KEY];
                if (ResourceID.IsValidResourceID(rawSceneID))
                {
                    ResourceID layoutConfig = rawSceneID.AsResourceID();
                    // The extension check on the innermost source ID is case-insensitive and
                    // decides whether the scene comes from the layoutconfig's first parameter or
                    // is this ID itself.
                    ResourceID tGB = layoutConfig.InnermostSourceResourceID;

                    if (tGB.PlatformNeutralExtension.Equals("layoutconfig", StringComparison.OrdinalIgnoreCase))
                    {
                        // The scene is the first of the layoutconfig's parameters.
                        sceneID = layoutConfig.Parameters[0].AsResourceID();
                    }
                    // Otherwise it's the scene file itself.
                    else
                    {
                        sceneID = tGB;
                    }

                    Console.WriteLine("Scene ID specified in snapshot, overrides filename: {0}", sceneID);
                    Console.WriteLine("\t(Actual: {0})", rawSceneID);
                }
                else
                {
                    Console.WriteLine("Ignoring invalid Scene ID specified in snapshot: {0}", rawSceneID);
                }
            }

            if (state.AppState.ContainsKey(STREAMING_STATE_NAME_APP_STATE_KEY))
            {
                string stateNameFromApp = state.AppState[STREAMING_STATE_NAME_APP_STATE_KEY];
                // The literal default name is treated as carrying no information, so the name from
                // the file is kept.
                if (stateNameFromApp != DEFAULT_STREAMING_STATE_NAME)
                {
                    Console.WriteLine("State name specified in snapshot, overrides filename: {0}", stateNameFromApp);
                    stateName = stateNameFromApp;
                }
                else
                {
                    Console.WriteLine("Ignoring invalid state name specified in snapshot: {0}", stateNameFromApp);
                }
            }
        }

        /// <summary>
        /// Concatenates each address as at least eight uppercase hex digits with no separator;
        /// frames 0x1A and 0x2B give "0000001A0000002B".
        /// </summary>
        private static string CompressStack(ulong[] stack)
        {
            StringBuilder builder = new StringBuilder();

            foreach (ulong instructionPointer in stack)
            {
                builder.Append(instructionPointer.ToString("X8"));
            }

            return builder.ToString();
        }
    }
}
