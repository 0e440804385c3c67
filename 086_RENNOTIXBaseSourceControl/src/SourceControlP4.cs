using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.IO;
using System.Timers;
using RENNOTIX.Tools.G2Utility;
using RENNOTIX.Tools.Base;

namespace RENNOTIX.Base.SourceControl
{
    class SourceControlP4 : DisposableUtil.ManagedStrictDisposable, ISourceControl
    {
        public SourceControlP4()
        {
            disabledInSettings = ProjectPath.GetSettingsBool("Perforce", "Disable", false);

            timeoutTimer.Elapsed += new ElapsedEventHandler(OnTimeOut);
            timeoutTimer.AutoReset = false;

            Connect(defaultErrorContext);
        }

        /// <summary>
        /// An object we use to lock our methods. This object is required because many methods may reestablish connection.
        /// Here we make sure they have mutually exclusive access to it.
        /// </summary>
        private readonly object lockObject = new object();

        /// <summary>
        /// Our communication connection.
        /// </summary>
        private p4dn.ClientApi clientApi;

        /// <summary>
        /// Our timer that will let us know when we have timed out. When we time out, we need to close
        /// and reopen our commuication connection to the Perforce server before attempting a connection.
        /// </summary>
        /// <remarks>Unfortunately, p4dn doesn't allow us to modify this. It will always be 5 seconds.</remarks>
        private Timer timeoutTimer = new Timer(5000);       // in milliseconds

        /// <summary>
        /// True if Perforce has been disabled in the settings file.
        /// We use this setting so that people can work in a non-Perforce mode if they need to and so
        /// that we can continue to run our tests even if Perforce is down.
        /// </summary>
        private readonly bool disabledInSettings;

        /// <summary>
        /// The error received when Connect() is called. Null if none.
        /// </summary>
        private string connectionError;

        private const char DEPOT_DIRECTORY_SEPARATOR = '/';
        private const string DEPOT_PATH_PREFIX = "//";
        private const string FILE_HAS_NO_STATUS_MESSAGE = "File has no status.";
        private static readonly TraceSinkErrorContext defaultErrorContext = new TraceSinkErrorContext("SourceControlP4");
        private static readonly char nonDepotDirectorySeparator = Path.DirectorySeparatorChar;

        #region short path <-> long path
#pragma warning disable 1591

        [System.Runtime.InteropServices.DllImport("Kernel32.dll")]
        private static extern int GetShortPathName(String lpszLongPath, StringBuilder lpszShortPath, int cchBuffer);

        [System.Runtime.InteropServices.DllImport("Kernel32.dll")]
        private static extern int GetLongPathName(String lpszLongPath, StringBuilder lpszShortPath, int cchBuffer);

#pragma warning restore 1591

        private static IEnumerable<string> GetLongFilePathsWithCorrectCasing(IEnumerable<string> filePaths)
        {
            return filePaths.Select(filePath => GetLongFilePathWithCorrectCasing(filePath));
        }

        private static string GetLongFilePathWithCorrectCasing(string filePath)
        {
            // From the path we get the short path. And from the short path we get the long path ... 
            // with correct casing. C# is case sensitive, so we have to do this.

            StringBuilder longPath = new StringBuilder(260);
            // The path is upper-cased before shortening so that the casing passed in never reaches
            // the result; GetLongPathName then rebuilds the casing stored on disk.
            try
            {
                if (0 == GetShortPathName(filePath.ToUpper(), longPath, longPath.Capacity))
                {
                    // Happens when the file path does not exist. In this case, we return the original path and hope 
                    // the caller can either create the needed file or catch and expect the exception:
                    return filePath;
                }
            }
            catch (Exception e) when (e is DllNotFoundException || e is EntryPointNotFoundException)
            {
                // No Kernel32 outside Windows: paths there are case sensitive, so the given casing is the one on disk.
                return filePath;
            }

            StringBuilder sbPath = new StringBuilder(260);
            var shortPath = longPath.ToString(); // in capital letters!
            if (0 == GetLongPathName(shortPath, sbPath, sbPath.Capacity))
            {
                // Shouldn't happen, but could if the underlying shortPath has been deleted by another thread
                // between the time we got it and now. Return the orginal path for safety and hope the caller
                // can handle it.
                return filePath;
            }

            return sbPath.ToString();
        }

        #endregion short path <-> long path

        public string ConnectionError
        {
            get { return connectionError; }
        }

        #region Query methods

        public bool GetFileContents(string depotPath, out byte[] fileContents,
            IErrorContext errorContextOrNull)
        {
            G2Debug.Assert(IsDepotPath(depotPath), "Path argument must be a depot path.");

            lock (lockObject)
            {
                var grabber = new FileContentsGrabber("print", errorContextOrNull ?? defaultErrorContext);
                if (!Execute(grabber, depotPath))
                {
                    fileContents = null;
                    return false;
                }

                // Attempt it as text first:
                string textData = grabber.GetStringData();
                // Text output is preferred; binary data is used only when no text came back, so an
                // empty text file also ends up on the binary branch.
                if (textData.Length > 0)
                {
                    fileContents = StringUtil.GetRawBytes(textData);
                }
                else
                {
                    // but use binary data if the file is actually binary.
                    fileContents = grabber.GetBinaryData();
                }

                return true;
            }
        }

        public bool GetClientPaths(IEnumerable<string> depotPaths, out MultiMap<string, string> filePaths,
            IErrorContext errorContextOrNull)
        {
            G2Debug.Assert(depotPaths.All(IsDepotPath), "Path arguments must be depot paths.");

            var depotPathMap = GetCanonicalPathMap(depotPaths, DEPOT_DIRECTORY_SEPARATOR);

            List<Dictionary<string, string>> results;
            lock (lockObject)
            {
                var grabber = new StatGrabber("where", errorContextOrNull ?? defaultErrorContext);
                if (!Execute(grabber, depotPathMap.Keys.ToArray()))
                {
                    filePaths = null;
                    return false;
                }

                results = grabber.Results.ToList();
            }

            filePaths = GetResultPathMap(results,
                "depotFile", "path",
                depotPathMap,
                DEPOT_DIRECTORY_SEPARATOR, Path.DirectorySeparatorChar);

            return true;
        }

        public bool GetDepotPaths(IEnumerable<string> filePaths, out Dictionary<string, string> depotPaths,
            IErrorContext errorContextOrNull)
        {
            G2Debug.Assert(filePaths.All(IsFilePath), "Path arguments must be file paths.");

            var filePathMap = GetCanonicalPathMap(filePaths, Path.DirectorySeparatorChar);

            List<Dictionary<string, string>> results;
            lock (lockObject)
            {
                var grabber = new StatGrabber("where", errorContextOrNull ?? defaultErrorContext);
                if (!Execute(grabber, filePathMap.Keys.ToArray()))
                {
                    depotPaths = null;
                    return false;
                }

                results = grabber.Results.ToList();
            }

            depotPaths = GetResultPathMap(results,
                    "path", "depotFile",
                    filePathMap,
                    Path.DirectorySeparatorChar,
                    DEPOT_DIRECTORY_SEPARATOR)
                .ToDictionary(pair => pair.Key, pair => pair.Value);

            return true;
        }

        public bool GetChangeLists(IDictionary<string, int> depotPathToRevisionMap,
            out IDictionary<string, Interval> changeListsMap,
            IErrorContext errorContextOrNull)
        {
            changeListsMap = new Dictionary<string, Interval>(depotPathToRevisionMap.Count);
            Interval changeLists;
            foreach (var kvp in depotPathToRevisionMap)
            {
                if (!GetChangeLists(kvp.Key, kvp.Value, out changeLists, errorContextOrNull))
                {
                    return false;
                }

                changeListsMap.Add(kvp.Key, changeLists);
            }

            return true;
        }

        private bool GetChangeLists(string depotPath, int revision, out Interval changeLists,
            IErrorContext errorContextOrNull)
        {
            G2Debug.Assert(IsDepotPath(depotPath), "Path argument must be a depot path.");

            IErrorContext errorContext = errorContextOrNull ?? defaultErrorContext;

            // The default, bad, value to return if we come across some error:
            changeLists = Interval.Empty;

            // For revision 4 this gives "path#4,5", a revision range covering both revisions.
            string revisionRangeString = string.Format("{0}#{1},{2}", depotPath, revision, revision + 1);

            lock (lockObject)
            {
                // Ask for the changes from the given revision to one past the last revision:
                var grabber = new StatGrabber("changes", errorContext);
                if (!Execute(grabber, "-s", "submitted", revisionRangeString))
                {
                    return false;
                }

                // Results are copied while the lock is held because the grabber belongs to the
                // shared connection.
                var results = grabber.Results.ToList(); // evaluate it while we have the lock

                // If we've got no results, then this means that the given revision was not found:
                if (results.Count == 0)
                {
                    return false;
                }

                G2Debug.Assert(results.Count <= 2, "Unexpected result count from p4 changes.");

                // The range asks for changes touching revision N and N+1, so at most two rows come
                // back, newest first; the last row is the change that submitted revision N.
                int start = int.Parse(results[results.Count - 1]["change"]);

                int end;
                if (results.Count == 1)
                {
                    // Weird case: the given revision is already the last revision:
                    var grabber2 = new StatGrabber("changes", errorContext);
                    // With no later revision, the newest submitted change on the whole server
                    // stands in as the end, so the interval reaches up to and including it.
                    if (!Execute(grabber2, "-s", "submitted", "-m", "1"))
                    {
                        return false;
                    }

                    end = int.Parse(grabber2.Results.First()["change"]);
                }
                else
                {
                    // The next revision's change minus one: e.g. rev 4 in change 120 and rev 5 in
                    // change 135 give end 134, so the interval is [120, 135).
                    end = int.Parse(results[0]["change"]) - 1;
                }

                // The interval end is exclusive, hence the added one.
                changeLists = new Interval(start, end + 1);
            }

            return true;
        }

        public bool GetRevisionInChangeList(IEnumerable<string> depotPaths, int changeList,
            out IDictionary<string, int> revisionInChangeListMap, IErrorContext errorContextOrNull)
        {
            G2Debug.Assert(depotPaths.All(IsDepotPath), "Path arguments must be depot paths.");

            var args = new List<string> { "-m", "1" };
            args.AddRange(depotPaths.Select(
                depotPath => string.Format("{0}@{1}", depotPath, changeList)));

            List<Dictionary<string, string>> results;
            lock (lockObject)
            {
                var grabber = new StatGrabber("filelog", errorContextOrNull ?? defaultErrorContext);
                if (!Execute(grabber, args.ToArray()))
                {
                    revisionInChangeListMap = null;
                    return false;
                }

                results = grabber.Results.ToList(); // evaluate it while we have the lock
            }

            // Might have fewer results than depotPaths, since p4 filelog does not return anything if
            // the change list and path do not match up:
            var depotPathMap = new MultiMap<string, Dictionary<string, string>>();
            foreach (var result in results)
            {
                // Keys are the depot paths Perforce reports, so a caller path written differently
                // (casing, separators) will not match and counts as missing.
                depotPathMap.Add(result["depotFile"], result);
            }

            bool gotResultsForAll = true;
            revisionInChangeListMap = new Dictionary<string, int>();
            foreach (var depotPath in depotPaths)
            {
                // if not found in p4, the map returns an empty list rather than null:
                var revisions = depotPathMap[depotPath];
                // A path with no filelog result makes the whole call return false, but the map
                // still holds the paths that did resolve.
                if (revisions.Count == 0)
                {
                    gotResultsForAll = false;
                }
                else
                {
                    // According to doc, p4 filelog should only return the last revision and so should only return
                    // one result for each depot path. However, we've seen at least one case where
                    // two results are returned.
                    G2Debug.Assert(revisions.Count == 1, "Unexpected result count from p4 filelog.");
                    // "rev0" is the first revision entry of the filelog record, which with "-m 1"
                    // is the latest revision at or before the change list.
                    revisionInChangeListMap[depotPath] = int.Parse(revisions[0]["rev0"]);
                }
            }

            return gotResultsForAll;
        }

        public bool GetStatusOfCheckedOutFiles(out List<ResourceSourceControlStatus> statuses,
            IErrorContext errorContextOrNull)
        {
            List<Dictionary<string, string>> results;
            string errorMessage;
            IErrorContext errorContext = errorContextOrNull ?? defaultErrorContext;

            lock (lockObject)
            {
                // Ask for the checked out files:
                var grabber = new StatGrabber("opened", errorContext);
                if (!Execute(grabber))
                {
                    statuses = null;
                    return false;
                }

                // If there are no checked out files, return early:
                if (EnumerableUtil.IsNullOrEmpty(grabber.Results))
                {
                    statuses = new List<ResourceSourceControlStatus>();
                    return true;
                }

                // Ask for the full p4 status of the collected files.
                string[] filePaths = grabber.Results.Select(result => result["clientFile"]).ToArray();

                var grabber2 = new StatGrabber("fstat", errorContext);
                if (!Execute(grabber2, filePaths))
                {
                    statuses = null;
                    return false;
                }

                results = grabber2.Results.ToList();
                errorMessage = grabber2.ErrorMessage;
            }

            statuses = GetStatusList(results, errorMessage).ToList();
            return true;
        }

        /// <summary>
        /// Convenience function to construct a couple of common error statuses.
        /// </summary>
        private static ResourceSourceControlStatus CreateStatus(string filePath, string errorMessage)
        {
            var status = new ResourceSourceControlStatus
            {
                valid = false,
                errorMessage = errorMessage,
                clientFile = filePath,
            };
            return status;
        }

        public ResourceSourceControlStatus GetStatus(string filePath, IErrorContext errorContextOrNull)
        {
            List<Dictionary<string, string>> results;
            string errorMessage;

            lock (lockObject)
            {
                // Ask for the status:
                var grabber = new StatGrabber("fstat", errorContextOrNull ?? defaultErrorContext);
                if (!Execute(grabber, GetLongFilePathWithCorrectCasing(filePath)))
                {
                    return CreateStatus(filePath, grabber.ErrorMessage);
                }

                results = grabber.Results.ToList();
                errorMessage = grabber.ErrorMessage;
            }

            // Perforce only returns status if this file exists:
            if (EnumerableUtil.IsNullOrEmpty(results))
            {
                // An empty status means no error text and valid false, so callers can tell it from
                // a failed command, which carries the grabber's error.
                return CreateStatus(filePath, string.Empty);
            }
            else
            {
                // One path was asked for, so Single throws if fstat ever returns more than one
                // record.
                return GetStatusList(results, errorMessage).Single();
            }
        }

        public bool GetStatus(IEnumerable<string> filePaths, out List<ResourceSourceControlStatus> statuses,
            IErrorContext errorContextOrNull)
        {
            List<Dictionary<string, string>> results;
            string errorMessage;

            if (EnumerableUtil.IsNullOrEmpty(filePaths))
            {
                statuses = new List<ResourceSourceControlStatus>();
                return true;
            }

            var args = filePaths
                .Select(filePath => GetLongFilePathWithCorrectCasing(filePath))
                .ToArray();

            lock (lockObject)
            {
                // Ask for the status:
                var grabber = new StatGrabber("fstat", errorContextOrNull ?? defaultErrorContext);
                if (!Execute(grabber, args))
                {
                    statuses = null;
                    return false;
                }

                results = grabber.Results.ToList();
                errorMessage = grabber.ErrorMessage;
            }

            statuses = GetStatusList(results, errorMessage).ToList();

            // Perforce only returns results for files it knows about. We would like
            // to return a status for everything so remove any which have status and then
            // report in as being in an error status:
            Set<string> missingPaths = new Set<string>(filePaths);
            foreach (var statusResult in results)
            {
                missingPaths.Remove(statusResult["clientFile"]);
            }

            // Every status here has valid set to false, which keeps such paths out of
            // IsUnderSourceControl.
            statuses.AddRange(missingPaths.Select(missingPath => CreateStatus(missingPath, FILE_HAS_NO_STATUS_MESSAGE)));

            return true;
        }

        private static ResourceSourceControlStatus CreateStatus(
            Dictionary<string, string> result,
            string errorMessage)
        {
            var hasActionField = result.ContainsKey("action");
            var hasOtherOpenField = result.ContainsKey("otherOpen");
            var hasOurLockField = result.ContainsKey("ourLock");
            var hasOtherLockField = result.ContainsKey("otherLock");

            var status = new ResourceSourceControlStatus
            {
                // Could have errors if the file is not in source control:
                // these errors are ignored by us and we regard these queries as valid regardless.
                clientFile = result["clientFile"],
                depotFile = result["depotFile"],
                headAction = result.GetValueOrDefault("headAction"),
                headType = result.GetValueOrDefault("headType"),
                headRevision = ParseRevision(result, "headRev"),
                headChange = ParseRevision(result, "headChange"),
                action = result.GetValueOrDefault("action") ?? string.Empty,
                type = result.GetValueOrDefault("type"),
                haveRevision = ParseRevision(result, "haveRev"),
                inOurChangeList = hasActionField,
                inChangeList = hasActionField || hasOtherOpenField,
                otherOpenUser = result.GetValueOrDefault("otherOpen0"),
                ourSubmitLock = hasOurLockField,
                submitLocked = hasOurLockField || hasOtherLockField,
                otherSubmitLockUser = result.GetValueOrDefault("otherLock0"),
                valid = true,
                errorMessage = errorMessage,
            };

            // A submit lock takes precedence over an exclusive lock when both apply; if neither
            // holds, locked and its related fields keep their defaults.
            if (status.submitLocked == true)
            {
                status.locked = true;
                status.ourLock = status.ourSubmitLock;
                status.otherLockUser = status.otherSubmitLockUser;
            }
            else if (status.ExclusiveLocked == true)
            {
                status.locked = true;
                status.ourLock = status.OurExclusiveLock;
                status.otherLockUser = status.OtherExclusiveLockUser;
            }

            return status;
        }

        private static IEnumerable<ResourceSourceControlStatus> GetStatusList(
            IEnumerable<Dictionary<string, string>> results, string errorMessage)
        {
            return results.Select(result => CreateStatus(result, errorMessage));
        }

        private static int ParseRevision(Dictionary<string, string> result, string key)
        {
            var str = result.GetValueOrDefault(key);
            if (str == null)
            {
                // Missing the entry for this key probably because the file is not in source control
                // of is not checked out.
                return -1;
            }

            // Both a missing field and "none" map to -1, so callers cannot tell them apart.
            if (str == "none")
            {
                // If p4 fstat returns "none" as the head revision, it means that the file is
                // being added:
                return -1;
            }

            return int.Parse(str);
        }

        public bool GetTextFileResolveRevisions(out List<ResolveRevisionTriple> resolveRevisions,
            IErrorContext errorContextOrNull)
        {
            List<Dictionary<string, string>> results;

            lock (lockObject)
            {
                var grabber = new StatGrabber("resolve", errorContextOrNull ?? defaultErrorContext);
                if (!Execute(grabber, "-o", "-n"))
                {
                    resolveRevisions = null;
                    return false;
                }

                results = grabber.Results.ToList();
            }

            // We parse the results: The object results are revision triples that represent the latest common
            // descendant merge (either real or virtual).

            resolveRevisions = new List<ResolveRevisionTriple>();
            foreach (var result in results)
            {
                // p4 resolve will not return latest common descendants for binary files:
                bool isBinary = !result.ContainsKey("baseFile");
                if (!isBinary)
                {
                    resolveRevisions.Add(new ResolveRevisionTriple(
                        result["clientFile"],
                        result["fromFile"],
                        int.Parse(result["startFromRev"]),
                        int.Parse(result["endFromRev"]),
                        result["baseFile"],
                        int.Parse(result["baseRev"])));
                }
            }

            return true;
        }

        #endregion

        #region Source control commands

        public bool AddToSourceControl(IEnumerable<string> filePaths, IErrorContext errorContextOrNull)
        {
            return ExecuteSimpleBatch("add", filePaths, errorContextOrNull);
        }

        public bool CheckOut(IEnumerable<string> filePaths, GetLatestAction getLatestAction,
            IErrorContext errorContextOrNull)
        {
            // All stops at the first failing path, so later paths are not checked out; Lock,
            // Unlock and GetLatest behave the same.
            return filePaths.All(filePath => CheckOut(filePath, getLatestAction, errorContextOrNull));
        }

        private bool CheckOut(string filePath, GetLatestAction getLatestAction, IErrorContext errorContextOrNull)
        {
            // use the given error context or if none, use the default one. We need our own error context
            //  because this method uses multiple p4 commands where some call other methods and we need to gather
            //  up the error text for all of them and prevent them from calling the real supplied error context.
            IErrorContext errorContext = errorContextOrNull ?? defaultErrorContext;

            string workspacePath = GetLongFilePathWithCorrectCasing(filePath);

            lock (lockObject)
            {
                switch (getLatestAction)
                {
                    case GetLatestAction.GetLatestIfNotLatest:
                    case GetLatestAction.IfNotLockedByMeNoOverwriteIfWriteable:
                    case GetLatestAction.FailIfNotLatest:
                        ResourceSourceControlStatus status = GetStatus(filePath, errorContext);
                        if (getLatestAction == GetLatestAction.IfNotLockedByMeNoOverwriteIfWriteable && status.ourLock)
                        {
                            break;
                        }
                        // A haveRevision of -1 means the file is not synced or not in source
                        // control; it is treated like an out-of-date file.
                        if (status.haveRevision != status.headRevision || status.haveRevision == -1)
                        {
                            // Either wrong file version, or not under source control:
                            if (getLatestAction == GetLatestAction.FailIfNotLatest)
                            {
                                ErrorContextUtil.ReportError(errorContext,
                                    "{0} - will not open for edit: There is a later version on the server.", filePath);
                                return false;
                            }

                            // The sync must finish before "edit" so the opened file is the head
                            // revision.
                            if (!Execute("sync", errorContext, workspacePath))
                            {
                                return false;
                            }
                        }

                        break;
                    case GetLatestAction.AllowNotLatest:
                        // do nothing, user gets what they are clobbering
                        break;
                    // An unknown action only asserts and then falls through to "edit" as if
                    // AllowNotLatest had been given.
                    default:
                        G2Debug.Fail(string.Format("Unknown get latest action {0}", getLatestAction));
                        break;
                }

                return Execute("edit", errorContext, workspacePath);
            }
        }


        public bool GetLatest(IEnumerable<string> filePaths, IErrorContext errorContextOrNull)
        {
            return filePaths.All(filePath => GetLatest(filePath, errorContextOrNull));
        }

        private bool GetLatest(string filePath, IErrorContext errorContextOrNull)
        {
            lock (lockObject)
            {
                return Execute("sync", errorContextOrNull, GetLongFilePathWithCorrectCasing(filePath));
            }
        }

        public bool SyncToChangeList(IEnumerable<string> filePaths, int changeList, IErrorContext errorContextOrNull)
        {
            // Each path gets "@changeList" appended before the casing lookup; since such a path
            // does not exist on disk, it passes through unchanged.
            return ExecuteSimpleBatch("sync", filePaths.Select(path => string.Format("{0}@{1}", path, changeList)),
                errorContextOrNull);
        }

        public bool Revert(IEnumerable<string> filePaths, IErrorContext errorContextOrNull)
        {
            return ExecuteSimpleBatch("revert", filePaths, errorContextOrNull);
        }

        public bool RevertIfUnchanged(IEnumerable<string> filePaths, IErrorContext errorContextOrNull)
        {
            // "-a" reverts only files that have not been changed.
            return ExecuteSimpleBatch("revert", filePaths, errorContextOrNull, "-a");
        }

        public bool Delete(IEnumerable<string> filePaths, IErrorContext errorContextOrNull)
        {
            return ExecuteSimpleBatch("delete", filePaths, errorContextOrNull);
        }

        public bool MarkAsResolved(IEnumerable<string> filePaths, IErrorContext errorContextOrNull)
        {
            // "-ay" accepts the workspace version of each file.
            var args = new List<string>() { "-ay" };
            args.AddRange(filePaths.Select(filePath => GetLongFilePathWithCorrectCasing(filePath)));

            lock (lockObject)
            {
                var grabber = new StatGrabber("resolve", errorContextOrNull ?? defaultErrorContext);
                if (!Execute(grabber, args.ToArray()))
                {
                    return false;
                }
            }

            return true;
        }

        public bool Lock(IEnumerable<string> filePaths, IErrorContext errorContextOrNull)
        {
            return filePaths.All(filePath => Lock(filePath, errorContextOrNull));
        }

        public bool Unlock(IEnumerable<string> filePaths, IErrorContext errorContextOrNull)
        {
            return filePaths.All(filePath => Unlock(filePath, errorContextOrNull));
        }

        public bool SetExclusiveLock(IEnumerable<string> filePaths, bool exclusiveLock,
            IErrorContext errorContextOrNull)
        {
            return filePaths.All(filePath => SetExclusiveLock(filePath, exclusiveLock, errorContextOrNull));
        }

        private bool Lock(string filePath, IErrorContext errorContextOrNull)
        {
            lock (lockObject)
            {
                return Execute("lock", errorContextOrNull, GetLongFilePathWithCorrectCasing(filePath));
            }
        }

        private bool Unlock(string filePath, IErrorContext errorContextOrNull)
        {
            lock (lockObject)
            {
                return Execute("unlock", errorContextOrNull, GetLongFilePathWithCorrectCasing(filePath));
            }
        }

        /// <summary>
        /// Always reports success without contacting the server.
        /// </summary>
        private bool SetExclusiveLock(string filePath, bool exclusiveLock, IErrorContext errorContextOrNull)
        {
            // Not actually implementable until p4d version 2010.2. Currently, we are on 2010.1.
            return true;
        }

        #endregion

        #region IsXxx methods

        public bool IsUnderSourceControl(string filePath, out bool isUnderSourceControl,
            IErrorContext errorContextOrNull)
        {
            List<string> filePathsUnderSourceControl;
            if (!IsUnderSourceControl((new string[] { filePath }), out filePathsUnderSourceControl, errorContextOrNull))
            {
                isUnderSourceControl = false;
                return false;
            }

            isUnderSourceControl = filePathsUnderSourceControl.Any();
            return true;
        }

        public bool IsUnderSourceControl(IEnumerable<string> filePaths, out List<string> filePathsUnderSourceControl,
            IErrorContext errorContextOrNull)
        {
            List<ResourceSourceControlStatus> statuses;
            if (!GetStatus(filePaths, out statuses, errorContextOrNull))
            {
                filePathsUnderSourceControl = null;
                return false;
            }

            filePathsUnderSourceControl = new List<string>();
            foreach (ResourceSourceControlStatus status in statuses)
            {
                if (status.valid == true)
                {
                    bool wasDeleted = status.headAction == "delete";
                    bool isToBeSubmitted = status.action == "add" || status.action == "branch";

                    // headAction will be "delete" if the file has been deleted and sync'd.
                    // To be extra careful, we will also check the client "action" value to see if it's "add" or "branch",
                    // which case we will say that the file is under source control:
                    bool isUnderSourceControl = !wasDeleted || isToBeSubmitted;

                    if (isUnderSourceControl)
                    {
                        filePathsUnderSourceControl.Add(status.clientFile);
                    }
                }
            }

            return true;
        }

        public bool IsConnected
        {
            get
            {
                lock (lockObject)
                {
                    // A nonzero Dropped means the server link has gone, even though the client
                    // object still exists.
                    return clientApi != null && clientApi.Dropped() == 0;
                }
            }
        }

        #endregion IsXxx methods

        protected override void DisposeManagedResources()
        {
            // Disconnect stops the timer first, so the timer is disposed only after it can no
            // longer fire.
            Disconnect();
            timeoutTimer.Dispose();
        }

        /// <summary>
        /// (Re)establishes a connection with the Perforce server. If a connection currently exists, it will be
        /// destroyed first.
        /// </summary>
        private bool Connect(IErrorContext errorContext)
        {
            // This is checked outside the lock and leaves clientApi null, so every later command
            // tries Connect again and reports the same error.
            if (disabledInSettings)
            {
                connectionError = String.Format("Perforce has been disabled in {0} (or included settings files).", ProjectPath.MainSettingsFilePath);
                errorContext.ReportError(connectionError);
                return false;
            }

            lock (lockObject)
            {
                // Initialize everything for p4:
                clientApi = new p4dn.ClientApi();
                connectionError = "No error";
                p4dn.Error error = new p4dn.Error(Encoding.Default);
                clientApi.Init(error);
                // Tagged mode makes results come back as key/value records, which the grabbers
                // read by field name.
                clientApi.SetProtocol("tag", "yes, please.");
                if (error.IsFailed())
                {
                    connectionError = error.Fmt();
                    errorContext.ReportError(connectionError);
                    // The failed client is finalized and cleared so the next command starts a
                    // fresh connection.
                    Disconnect();
                    return false;
                }

                // This timer is just something that p4dn demands, but it's really designed for the C++ version
                // of P4API. We just use it to know when to Disconnect. Otherwise, the server disconnects
                // automatically by default.
                timeoutTimer.Start();
            }

            return true;
        }

        /// <summary>
        /// Close the communication link with the Perforce server.
        /// </summary>
        private void Disconnect()
        {
            lock (lockObject)
            {
                timeoutTimer.Stop();

                if (clientApi != null)
                {
                    p4dn.Error error = new p4dn.Error(Encoding.Default);
                    clientApi.Final(error);
                    DisposableUtil.DisposeAndNull(ref clientApi);
                }
            }
        }

        /// <summary>
        /// Convenience function to execute a simple command that does not need
        /// special per-file handling.
        /// </summary>
        private bool ExecuteSimpleBatch(string command, IEnumerable<string> filePaths, IErrorContext errorContextOrNull,
            params string[] additionalArgs)
        {
            // We don't want to fire an error if we get an empty list. The caller has no obligation to
            // check for an empty list and bail first.
            if (EnumerableUtil.IsNullOrEmpty(filePaths))
            {
                return true;
            }

            var args = new List<string>(additionalArgs);
            args.AddRange(GetLongFilePathsWithCorrectCasing(filePaths));

            lock (lockObject)
            {
                if (!Execute(command, errorContextOrNull, args.ToArray()))
                {
                    return false;
                }
            }

            return true;
        }

        /// <summary>
        /// Convenience function to be used when you have a list of arguments but you don't
        /// care about getting the result.
        /// </summary>
        private bool Execute(string command, IErrorContext errorContextOrNull, params string[] args)
        {
            var errorContext = errorContextOrNull ?? defaultErrorContext;
            return Execute(new ResultHandler(command, errorContext), args);
        }

        /// <summary>
        /// Basic verison of our method that executes any given command using the given HandlerClass to
        /// handle results. Checks the communication connection first and reconnects if needed.
        /// </summary>
        private bool Execute(ResultHandler handler, params string[] args)
        {
            // Execute relies on its callers holding lockObject; it reads and uses clientApi
            // without taking the lock itself.
            using (Operation operation = Operation.Start("Communicating with Perforce server"))
            {
                DateTime startTime = DateTime.Now;
                AdHocFileLog.Trace("{0} {1} started", handler.Command, StringUtil.Join(" ", args));

                if (!CheckConnectionAndAttemptReconnect(handler.ErrorContext))
                {
                    handler.ErrorMessage = "No connection to Perforce server.";
                    return false;
                }

                // Arguments are set on the shared client right before Run, so two commands must
                // never interleave here.
                clientApi.SetArgv(args);
                clientApi.Run(handler.Command, handler);

                // sanity checks: not sure if this can actually fail without me raising some exception
                if (!handler.Success)
                {
                    handler.ErrorContext.ReportError(string.Format("{0} {1} failed: {2}", handler.Command,
                        StringUtil.Join(" ", args), handler.ErrorMessage));
                }

                // dubious that this can occur
                if (clientApi.Dropped() != 0)
                {
                    handler.ErrorContext.ReportError(string.Format("Connection to Perforce server lost: {0} {1}",
                        handler.Command, StringUtil.Join(" ", args)));

                    // Only fills in a message when the handler has none, so an error from the
                    // server is kept.
                    if (!handler.Success && EnumerableUtil.IsNullOrEmpty(handler.ErrorMessage))
                    {
                        handler.ErrorMessage = "No connection to Perforce server.";
                    }
                }

                DateTime endTime = DateTime.Now;
                TimeSpan duration = endTime - startTime;
                // One asterisk per whole second taken: 2.7s gives "** " in front of the log line,
                // so slow commands stand out.
                string slowFlag = new String('*', (int)duration.TotalSeconds);
                slowFlag = slowFlag.IsNullOrEmpty() ? "" : string.Format("{0} ", slowFlag);
                AdHocFileLog.Trace("{4}{0} {1} ended, duration = {2:F3}s, success = {3}", handler.Command,
                    StringUtil.Join(" ", args), duration.TotalSeconds, handler.Success, slowFlag);
                return handler.Success;
            }
        }

        #region Close / reestablish communication link with Perforce server if it closed (by timeout) itself.

        /// <summary>
        /// Called with lockObject held; the timer restart pushes the 5-second timeout forward from
        /// the last command.
        /// </summary>
        private bool CheckConnectionAndAttemptReconnect(IErrorContext errorContext)
        {
            if (clientApi == null)
            {
                // The Perforce client is not connected yet:
                return Connect(errorContext);
            }

            if (clientApi.Dropped() != 0)
            {
                // Perforce is connected, but the connection has timed out:
                Disconnect();
                return Connect(errorContext);
            }

            // Communication already established. So restart the timer.
            timeoutTimer.Stop();
            timeoutTimer.Start();
            return true;
        }

        /// <summary>
        /// Runs on a timer thread; Disconnect takes the lock, so it waits for any running command
        /// to finish first.
        /// </summary>
        private void OnTimeOut(Object source, ElapsedEventArgs e)
        {
            Disconnect();
        }

        #endregion

        #region Depot/file path helpers

        private static bool IsDepotPath(string depotPath)
        {
            // A depot path starts with "//" and contains no local directory separator (where the
            // local separator differs from the depot one).
            return depotPath.StartsWith(DEPOT_PATH_PREFIX) &&
                   (nonDepotDirectorySeparator == DEPOT_DIRECTORY_SEPARATOR || !depotPath.Contains(nonDepotDirectorySeparator));
        }

        private static bool IsFilePath(string filePath)
        {
            return nonDepotDirectorySeparator == DEPOT_DIRECTORY_SEPARATOR
                ? !filePath.StartsWith(DEPOT_PATH_PREFIX)
                : !filePath.Contains(DEPOT_DIRECTORY_SEPARATOR);
        }

        /// <summary>
        /// Creates a map from canonicalized paths to raw paths.
        /// </summary>
        private static MultiMap<string, string> GetCanonicalPathMap(IEnumerable<string> rawPaths,
            char directorySeparator)
        {
            var canonicalPathMap = new MultiMap<string, string>();
            // Duplicates are dropped first, yet different raw paths that share one canonical form
            // still map to the same key, so one result fills all of them.
            foreach (string rawDepotPath in rawPaths.Distinct())
            {
                string path = rawDepotPath;
                if (directorySeparator == Path.DirectorySeparatorChar)
                {
                    path = GetLongFilePathWithCorrectCasing(rawDepotPath);
                }

                string canonicalDepotPath = PathUtil.GetCanonicalPath(path, directorySeparator);
                // Canonicalizing appears to drop the leading "//", which is put back so keys match
                // the depot paths Perforce returns.
                if (directorySeparator == DEPOT_DIRECTORY_SEPARATOR && rawDepotPath.StartsWith(DEPOT_PATH_PREFIX))
                {
                    canonicalDepotPath = DEPOT_PATH_PREFIX + canonicalDepotPath;
                }

                canonicalPathMap.Add(canonicalDepotPath, rawDepotPath);
            }

            return canonicalPathMap;
        }

        /// <summary>
        /// Processes the result path field from a Perforce result and returns the raw paths.
        /// If the canonicalized path ends in a path separator, then the raw path also has
        /// a path separator at the end. This behavior helps us handle directories.
        /// </summary>
        private static MultiMap<string, string> GetResultPathMap(
            IEnumerable<Dictionary<string, string>> results,
            string inputFieldName, string resultFieldName,
            MultiMap<string, string> canonicalPathMap,
            char inputPathSeparator, char resultPathSeparator)
        {
            var rawResultPathMap = new MultiMap<string, string>();
            foreach (var result in results)
            {
                // Unmapped entries are skipped, so such an input gets no entry in the result map.
                if (result.ContainsKey("unmap"))
                {
                    // this file has been explicitly excluded from the client view
                    continue;
                }

                string inputPath = result[inputFieldName];
                string resultPath = result[resultFieldName];

                // Lookups use the path exactly as Perforce reports it; a result whose path does
                // not equal a canonical key yields nothing.
                foreach (string rawInputPath in canonicalPathMap[inputPath])
                {
                    // A raw input ending in a separator names a directory, so the separator is
                    // restored on the result side, e.g. "//depot/art/" maps to "C:\ws\art\".
                    if (rawInputPath.EndsWith(inputPathSeparator.ToString()))
                    {
                        // This is a directory!
                        // Add back in the final path separator.
                        rawResultPathMap.Add(rawInputPath, resultPath + resultPathSeparator);
                    }
                    else
                    {
                        rawResultPathMap.Add(rawInputPath, resultPath);
                    }
                }

            }

            return rawResultPathMap;
        }

        #endregion
    }
}
