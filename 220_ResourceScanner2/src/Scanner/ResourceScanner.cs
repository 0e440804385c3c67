/*
 * Keeps a metadata database in step with the files under a set of registered root directories, and
 * reports each change to registered monitors. Start runs Initialize, which builds the
 * extension-to-scanner-version table from the build rules, creates or upgrades the database,
 * attaches file-system monitors and queues a full scan of each root; only then do the two job
 * processors start. File-system events become scan jobs, and UpdateDirectory compares disk with
 * the database, requests derived "pc_scan" resources, reads their scan data and writes resource
 * rows. Changes collect as notifications and go out when the scan queue drains, while atomic
 * counters feed a timer that logs job count and scan rate.
 */
#region uses

using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using RENNOTIX.Tools.Trace;
using RENNOTIX.Tools.G2Utility;
using RENNOTIX.Tools.Build;
using RENNOTIX.Tools.Resource;
using RENNOTIX.ToolsBase.Controls;
using System.IO;
using System.Windows.Forms;
using RENNOTIX.Tools.Connection;
using MetaDB;

#endregion

namespace ResourceScanner2.Scanner
{
    /// <summary>
    /// Only changeMonitors is guarded by a lock, and the progress counters use Interlocked; the
    /// other mutable fields are read and written without synchronisation.
    /// </summary>
    internal sealed class ResourceScanner
    {
        //--------------------------------------------------------------------------
        #region Constants, Enums and Delegates

        /// <summary>
        /// Controls the frequency at which the server will log information about current progress.
        /// </summary>
        private const int progressTimeSpan = 5000;

        #endregion

        //--------------------------------------------------------------------------
        #region Constants and Fields

        private readonly TimeSpan discoveryToScanTimeSpan;
        /// <summary>
        /// Created in the constructor to fire at once and then every progressTimeSpan milliseconds,
        /// before Start is called; Stop disposes it and sets it to null.
        /// </summary>
        private System.Threading.Timer progressTimer;

        /// <summary>
        /// Maps a source extension, compared case-insensitively, to the number read from that
        /// rule's "-scanner.version" file; for example, an entry "tex" → 3 makes GetScannerInfo
        /// return RunScanner true with ScannerVersion 3, and a missing extension means no scanner
        /// runs.
        /// </summary>
        private readonly Dictionary<string, int> scannerVersions = new Dictionary<string, int>(StringComparer.OrdinalIgnoreCase);
        /// <summary>
        /// Keys are resource-ID prefixes matched with StartsWith, so the case of the key matters;
        /// each value holds the extensions excluded under that prefix.
        /// </summary>
        private readonly Dictionary<string, Set<string>> exclusions = new Dictionary<string, Set<string>>();

        /// <summary>
        /// Filled by SendNotification and emptied by SubmitNotifications; it has no lock of its
        /// own.
        /// </summary>
        private readonly List<Notification> queuedNotifications = new List<Notification>();

        /// <summary>
        /// Set to 1 by every Track method and swapped back to 0 by the timer, so a tick logs only
        /// when a job was added, a job finished or a file was scanned since the previous tick.
        /// </summary>
        private long printProgress;
        /// <summary>
        /// Number of outstanding scan jobs: AddNewJob adds one and each completed job takes one
        /// away; load jobs are not counted.
        /// </summary>
        private long totalJobCount;
        /// <summary>
        /// Files written since the last progress print; the timer reads and zeroes it in one
        /// Interlocked.Exchange.
        /// </summary>
        private long fileScanProgress;
        /// <summary>
        /// Start of the current busy period; Start and TrackJobCompletion reset it whenever the job
        /// count reaches zero, giving the logged scan duration.
        /// </summary>
        private DateTime lastNoJobTime = DateTime.Now;
        /// <summary>
        /// Only the timer callback reads and writes this, inside progressPrintingLock, so the
        /// elapsed time covers exactly one print interval.
        /// </summary>
        private DateTime lastProgressPrintTime = DateTime.Now;

        /// <summary>
        /// Keeps timer ticks from overlapping, and Stop takes it without releasing it so that every
        /// later tick's TryEnter fails.
        /// </summary>
        private readonly object progressPrintingLock = new object();

        /// <summary>
        /// Runs ExecuteScanJob; every directory and file change goes through this queue.
        /// </summary>
        private readonly JobProcessor<ScanJob> scanJobProcessor;
        /// <summary>
        /// Runs ExecuteLoadResourceJob, which may sleep and poll, so a delayed load job does not
        /// hold up the scan queue.
        /// </summary>
        private readonly JobProcessor<LoadResourceJob> loadJobProcessor;

        /// <summary>
        /// Roots added through AddDirectory; Initialize attaches monitors only to those present
        /// when Start runs, and InitialDelayScanJob passes the list to FixInvalidRootIDs.
        /// </summary>
        private readonly List<ResourceID> directories = new List<ResourceID>();

        /// <summary>
        /// Keyed by monitor ID; every access takes a lock on the dictionary itself.
        /// </summary>
        private readonly Dictionary<int, RemoteMonitorCallback> changeMonitors = new Dictionary<int, RemoteMonitorCallback>();

        #endregion

        //--------------------------------------------------------------------------
        #region Constructor

        internal ResourceScanner(TimeSpan discoveryToScanTimeSpan)
        {
            this.discoveryToScanTimeSpan = discoveryToScanTimeSpan;

            // The load callback is static, so load jobs touch no scanner state.
            this.loadJobProcessor = new JobProcessor<LoadResourceJob>(ExecuteLoadResourceJob, "LoadResourceJobProcessor");
            this.scanJobProcessor = new JobProcessor<ScanJob>(ExecuteScanJob, "ScanJobProcessor");

            // Queued before Start, so it is already waiting when the scan processor starts, and it
            // counts toward totalJobCount like any other job.
            var initialDelayScanJob = new InitialDelayScanJob(RENNOTIX.Tools.G2Utility.ResourceID.Empty);
            AddNewJob(initialDelayScanJob);

            // With due time 0 the first tick comes at once, but nothing is logged until a Track
            // method sets printProgress.
            this.progressTimer = new System.Threading.Timer(ProgressPrinterCallback, null, 0, progressTimeSpan);

            //G2 specific configuration
            exclusions.Add("assembly:/", new Set<string> { "tmp" });
            // With these entries "modules:/x/y.pdb" and "assembly:/z.tmp" are excluded, while
            // "modules:/z.tmp" is not, because each set applies only under its own prefix.
            exclusions.Add("modules:/", new Set<string> { "lib", "version", "null", "o", "exp", "pdb", "dll", "ilk" });
        }

        #endregion

        //--------------------------------------------------------------------------
        #region Scanner Thread Callbacks

        private void ExecuteScanJob(ScanJob job, int jobsLeft)
        {
            // A null job returns before TrackJobCompletion, so the count is not decremented for
            // it.
            if (job == null)
            {
                return;
            }

            // The job receives this scanner so it can call UpdateDirectory, UpdateResourceFile or
            // DeleteResourceFile.
            job.Execute(this);

            // Notifications are sent in one batch when the queue is empty; while new jobs keep
            // arriving, queued changes wait.
            if (jobsLeft == 0)
            {
                SubmitNotifications();
            }

            // Called after SubmitNotifications, so a zero job count is logged only after that
            // batch has been delivered.
            TrackJobCompletion();
        }

        private static void ExecuteLoadResourceJob(LoadResourceJob job, int jobsLeft)
        {
            if (job == null)
            {
                return;
            }

            DateTime now = DateTime.Now;
            // Waits until the job's earliest time; for example, a job due 2.5 s from now logs the
            // delay and sleeps 2.5 s, while one due in 0.4 s sleeps without logging.
            if (now < job.EarliestExecutionTime)
            {
                TimeSpan delayTime = job.EarliestExecutionTime - now;
                if (delayTime > TimeSpan.FromSeconds(1))
                {
                    TraceSink.TraceInfo("resourceserver", String.Format("Delaying scans for : {0}", delayTime));
                }
                Thread.Sleep(delayTime);
            }

            // Polls every 100 ms for as long as the resource cannot be read, with no time limit.
            while (!ResourceScanner2.CanReadResource(job.ID))
            {
                TraceSink.TraceInfo("resourceserver", String.Format("Delaying scan while resource is locked : {0}", job.ID));
                Thread.Sleep(100);
            }

            job.Execute();
        }

        #endregion

        //--------------------------------------------------------------------------
        #region Scan methods

        internal ScanInfo GetScannerInfo(ResourceID id)
        {
            // Exclusion is checked before the version table, so an excluded file always reports
            // RunScanner false and version 0, even if its extension has a scanner.
            var x = new ScanInfo();
            foreach (var kvp in exclusions)
            {
                // Matches on the full ID string prefix plus the extension; for example,
                // "modules:/a/b.dll" matches the "modules:/" key because "dll" is in its set.
                if (id.ToString().StartsWith(kvp.Key) && kvp.Value.Contains(id.Extension))
                {
                    x.Exclude = true;
                    x.RunScanner = false;
                    x.ScannerVersion = 0;
                    return x;
                }
            }

            x.Exclude = false;
            int scannerVersion;
            // An extension with no scanner still gets Exclude false, so it is tracked in the
            // database without scan results.
            if (!scannerVersions.TryGetValue(id.Extension, out scannerVersion))
            {
                x.RunScanner = false;
                x.ScannerVersion = 0;
            }
            else
            {
                x.RunScanner = true;
                x.ScannerVersion = scannerVersion;
            }
            return x;
        }

        private void Initialize()
        {
            //Scan build rules for scanners and cache their versions.
            List<BuildRuleBase> scanRules = BuildManager.Instance.GetBuildRulesForTargetExtension("pc_scan") ?? new List<BuildRuleBase>();
            // Only rules whose target extension is "pc_scan" are read; a null list from the
            // BuildManager is treated as empty.
            foreach (var scanRule in scanRules)
            {
                // -1 stands for "no version file found"; a rule without a "-scanner.version"
                // dependency adds nothing to the table.
                int scannerVersion = -1;
                Set<ResourceID> dependencies = new Set<ResourceID>();
                scanRule.GetTargetIndependentDependencies(dependencies);

                //Look for a dependency on the any version file.
                foreach (ResourceID dependency in dependencies)
                {
                    // The first dependency whose ID ends with "-scanner.version" is used, and the
                    // loop stops there.
                    if (dependency.ToString().EndsWith("-scanner.version"))
                    {
                        string filePath = Singleton<RENNOTIX.Tools.Resource.ResourceDatabase>.Instance.ConvertResourceIDToFilePath(dependency);
                        string versionString = File.ReadAllText(filePath);

                        // Int32.Parse accepts surrounding whitespace, so a file holding "3\n"
                        // gives 3; any non-integer text throws and ends Initialize.
                        scannerVersion = Int32.Parse(versionString);
                        break;
                    }
                }

                //If we found the version file, record the version.
                if (scannerVersion != -1)
                {
                    Set<string> extensions = new Set<string>();
                    scanRule.GetSourceExtensions(extensions);

                    foreach (string extension in extensions)
                    {
                        // Dictionary.Add throws if two rules list the same extension, regardless
                        // of case, so each source extension must belong to one scan rule.
                        this.scannerVersions.Add(extension, scannerVersion);
                    }
                }
            }

            // The window appears only when the database is being upgraded, not when it is being
            // created.
            NotificationWindow notificationWindow = null;
            ManualResetEvent windowReady = null;
            if (DisposableSingleton<MetaData2>.Instance.GetCreateMethod() == MetaData2.CreateMethod.Upgrade)
            {
                windowReady = new ManualResetEvent(false);
                // The window runs its own message loop on a separate thread, because
                // CreateOrUpgradeDB blocks this thread until the upgrade ends.
                Thread notificationWindowThread = new Thread(
                    delegate ()
                    {
                        notificationWindow = new NotificationWindow("ResourceScanner", "Upgrading meta-database.\nPlease do not close resourseserver before completion");
                        // Subscribing to HandleCreated and also checking IsHandleCreated makes
                        // sure windowReady is set even if the handle already exists before the
                        // subscription.
                        notificationWindow.HandleCreated += delegate { windowReady.Set(); };
                        if (notificationWindow.IsHandleCreated)
                        {
                            windowReady.Set();
                        }
                        Application.Run(notificationWindow);
                    }
                                    );
                notificationWindowThread.Start();
            }
            // Runs for every create method, with or without the window.
            DisposableSingleton<MetaData2>.Instance.CreateOrUpgradeDB();

            if (windowReady != null)
            {
                // BeginInvoke needs a window handle, so this waits until the handle exists before
                // asking the window's own thread to close it, which ends Application.Run there.
                windowReady.WaitOne();
                notificationWindow.BeginInvoke((Action)delegate () { notificationWindow.Close(); });
                windowReady.Close();
            }

            // Each root gets a change monitor and a full directory scan; roots added after Start
            // get neither.
            foreach (ResourceID directory in directories)
            {
                ProtocolHandler protocol = DisposableSingleton<ProtocolManager>.Instance.GetProtocol(directory);
                protocol.AddProtocolResourceMonitor(directory, ProtocolResourceMonitor);

                AddNewJob(new UpdateDirectoryScanJob(directory));
            }
        }

        /// <summary>
        /// Load jobs skip TrackNewJobs, so they are not included in the logged job count or scan
        /// duration.
        /// </summary>
        internal void AddNewLoadJob(LoadResourceJob job)
        {
            loadJobProcessor.AddNewJob(job);
        }

        private void AddNewJob(ScanJob job)
        {
            // The count is raised before the job is enqueued, so a job that finishes at once
            // cannot take totalJobCount to zero or below before its own increment.
            TrackNewJobs(1);

            scanJobProcessor.AddNewJob(job);
        }

        /// <summary>
        /// Strips the last path segment; for example, "data:/a/b.txt" gives "data:/a", while
        /// "data:/a" gives an empty ResourceID because the remainder "data:" ends with ':', and an
        /// ID with no '/' also gives an empty one.
        /// </summary>
        private static ResourceID GetParentResource(ResourceID id)
        {
            string X = id.ToString();

            int index = X.LastIndexOf('/');
            if (index == -1)
            {
                return new ResourceID();
            }

            X = X.Substring(0, index);
            if (X.EndsWith(":"))
            {
                return new ResourceID();
            }

            return new ResourceID(X);
        }

        /// <summary>
        /// Turns file-system events into scan jobs: a directory event queues a full rescan of that
        /// directory, and a file event queues add or delete jobs unless the file is excluded.
        /// </summary>
        private void ProtocolResourceMonitor(FileSystemChangeType change, ResourceID id, bool isDirectory)
        {
            switch (change)
            {
                case FileSystemChangeType.Added:
                    if (isDirectory)
                    {
                        AddNewJob(new UpdateDirectoryScanJob(id));
                    }
                    else
                    {
                        //Queue the file to get scanned in a few moment.
                        var scanInfo = GetScannerInfo(id);
                        if (!scanInfo.Exclude)
                        {
                            // The add job is not due until discoveryToScanTimeSpan after
                            // discovery.
                            AddNewJob(AddScanJob.CreateNew(this, id, GetParentResource(id), DateTime.Now + discoveryToScanTimeSpan));
                        }
                    }
                    break;
                case FileSystemChangeType.Removed:
                    if (isDirectory)
                    {
                        // UpdateDirectory finds that the directory no longer exists on disk and
                        // deletes its database entry.
                        AddNewJob(new UpdateDirectoryScanJob(id));
                    }
                    else
                    {
                        var scanInfo = GetScannerInfo(id);
                        if (!scanInfo.Exclude)
                        {
                            AddNewJob(DeleteScanJob.CreateNew(id));
                        }
                    }
                    break;
                case FileSystemChangeType.Modified:
                    // Modified has no directory branch; a directory event passes through
                    // GetScannerInfo and queues the same delete-then-add pair.
                    var info = GetScannerInfo(id);
                    if (!info.Exclude)
                    {
                        // Delete and add are queued back to back, so the add replaces rows that
                        // the delete has just removed.
                        AddNewJob(DeleteScanJob.CreateNew(id));
                        AddNewJob(AddScanJob.CreateNew(this, id, GetParentResource(id), DateTime.Now + discoveryToScanTimeSpan));
                    }
                    break;
            }
        }

        /// <summary>
        /// Must be called before Start, because Initialize reads the list only once.
        /// </summary>
        internal void AddDirectory(ResourceID id)
        {
            directories.Add(id);
        }

        internal bool IsRunning()
        {
            // True only when both processors report that they are running.
            return scanJobProcessor.IsRunning() && loadJobProcessor.IsRunning();
        }

        internal void Start()
        {
            // Initialize runs on the caller's thread before either processor starts, so the
            // version table is complete and the upgrade has finished before any queued job runs.
            Initialize();

            loadJobProcessor.Start();
            scanJobProcessor.Start();

            // Resets the busy-period start so the first logged duration is measured from Start,
            // not from construction.
            lastNoJobTime = DateTime.Now;
        }

        internal void Stop()
        {
            scanJobProcessor.Stop();
            loadJobProcessor.Stop();
            // Disposing does not cancel a tick that is already running, so Stop also takes
            // progressPrintingLock and keeps it; after Stop the timer field is null.
            progressTimer.Dispose();
            progressTimer = null;

            //Make sure no progress is printed after server stops
            Monitor.Enter(progressPrintingLock);
        }

        /// <summary>
        /// Only queues the change; monitors see it when SubmitNotifications next runs.
        /// </summary>
        private void SendNotification(ResourceChange change, ResourceID id)
        {
            Notification notification = new Notification()
            {
                Change = change,
                ID = id,
            };

            queuedNotifications.Add(notification);
        }

        /// <summary>
        /// Delivers every queued notification to every monitor, in queue order.
        /// </summary>
        private void SubmitNotifications()
        {
            Dictionary<int, RemoteMonitorCallback> monitors;

            lock (changeMonitors)
            {
                // Callbacks run on a snapshot taken under the lock, so they can add or remove
                // monitors without changing the collection being enumerated.
                monitors = new Dictionary<int, RemoteMonitorCallback>(changeMonitors);
            }

            foreach(Notification notification in queuedNotifications)
            {
                foreach (KeyValuePair<int, RemoteMonitorCallback> idToCallback in monitors)
                {
                    idToCallback.Value(idToCallback.Key, notification.Change, notification.ID);
                }
            }

            // The queue is cleared only after all callbacks return; an exception from a callback
            // leaves it uncleared.
            queuedNotifications.Clear();
        }

        internal static List<ResourceID> GetResourceChildren(ResourceID id)
        {
            // ToList copies the result into a new list the caller can keep.
            return DisposableSingleton<MetaData2>.Instance.GetResourceChildren(id).ToList();
        }

        internal static List<ResourceID> GetReferencedResources(ResourceID id)
        {
            return DisposableSingleton<MetaData2>.Instance.GetReferencedResources(id).ToList();
        }

        internal static List<ResourceID> GetReferencingResources(ResourceID id)
        {
            return DisposableSingleton<MetaData2>.Instance.GetReferencingResources(id).ToList();
        }

        internal static Dictionary<string, string> GetResourceProperties(ResourceID id)
        {
            return DisposableSingleton<MetaData2>.Instance.GetResourceProperties(id);
        }

        internal void AddChangeMonitor(int nMonitorID, RemoteMonitorCallback callBack)
        {
            lock (changeMonitors)
            {
                // Adding an ID that is already registered throws.
                changeMonitors.Add(nMonitorID, callBack);
            }
        }

        internal void RemoveChangeMonitor(int nMonitorID)
        {
            lock (changeMonitors)
            {
                // Removing an unknown ID does nothing.
                changeMonitors.Remove(nMonitorID);
            }
        }

        internal delegate void RemoteMonitorCallback(int monitorID, ResourceChange change, ResourceID resource);

        #endregion

        //--------------------------------------------------------------------------
        #region Progress printing

        private void ProgressPrinterCallback(object state)
        {
            // TryEnter fails when another tick is still running or after Stop has taken the lock,
            // and that tick is skipped.
            if (!Monitor.TryEnter(progressPrintingLock))
            {
                return;
            }

            try
            {
                // Exchange reads and clears the flag in one step, so a Track call during printing
                // sets it again for the next tick.
                if (Interlocked.Exchange(ref printProgress, 0) != 0)
                {
                    long totalJobCount = Interlocked.Read(ref this.totalJobCount);
                    long scansComplete = Interlocked.Exchange(ref fileScanProgress, 0);
                    DateTime now = DateTime.Now;
                    TimeSpan elapsedTime = now - lastProgressPrintTime;
                    lastProgressPrintTime = now;

                    double elapsedSeconds = elapsedTime.TotalSeconds;
                    // The value is scans per second: for example, 40 files over 5.0 s logs "8.00".
                    double secondsPerScan = scansComplete / elapsedSeconds;
                    TraceSink.TraceInfo("Scanner", String.Format("Job count: {0}", totalJobCount));
                    TraceSink.TraceInfo("Scanner", String.Format("Scan speed: {0:0.00} scans per second", secondsPerScan));
                }
            }
            finally
            {
                Monitor.Exit(progressPrintingLock);
            }
        }

        private void TrackNewJobs(int newJobCount)
        {
            Interlocked.Exchange(ref printProgress, 1);

            Interlocked.Add(ref totalJobCount, newJobCount);
        }

        private void TrackJobCompletion()
        {
            Interlocked.Exchange(ref printProgress, 1);

            // When the count reaches zero, the busy period ends; for example, with 12 outstanding
            // jobs, the twelfth completion logs the seconds since lastNoJobTime and resets it.
            long outstandingJobCount = Interlocked.Decrement(ref this.totalJobCount);
            if (outstandingJobCount != 0)
            {
                return;
            }

            DateTime now = DateTime.Now;
            TimeSpan scanDuration = now - lastNoJobTime;
            lastNoJobTime = now;
            TraceSink.TraceInfo("Scanner", String.Format("Scan duration: {0}", scanDuration.TotalSeconds));
        }

        private void TrackFileScanned()
        {
            Interlocked.Exchange(ref printProgress, 1);

            // Counted once for each UpdateResourceFile call, whether or not scan data was present.
            Interlocked.Increment(ref fileScanProgress);
        }

        #endregion

        //--------------------------------------------------------------------------
        #region Scanning operations

        public void UpdateDirectory(ResourceID folderID)
        {
            // First syncs the folder's own entry with disk, then compares the folder's protocol
            // children with the database rows below it, and applies the changes in a fixed order:
            // new folders, deletions, time updates, unscanned files, and last the files that need
            // a scanner.
            ProtocolHandler protocol = DisposableSingleton<ProtocolManager>.Instance.GetProtocol(folderID);

            if (protocol.DirectoryExists(folderID))
            {
                if (!DisposableSingleton<MetaData2>.Instance.DoesResourceFileExist(folderID))
                {
                    DisposableSingleton<MetaData2>.Instance.CreateDirectory(folderID, GetParentResource(folderID));

                    SendNotification(ResourceChange.Added, folderID);
                }
            }
            else
            {
                if (DisposableSingleton<MetaData2>.Instance.DoesResourceFileExist(folderID))
                {
                    DisposableSingleton<MetaData2>.Instance.DeleteResourceFile(folderID);

                    SendNotification(ResourceChange.Removed, folderID);
                }
            }

            //Get the folder contents.
            var actualItems = GetProtocolChildren(folderID);

            //Get the db contents
            DateTime scanTime = DateTime.Now + discoveryToScanTimeSpan;
            // scanTime, now plus the discovery delay, is stored as LastScanned, so a file last
            // written before that future time counts as up to date on the next pass.
            Dictionary<ResourceID, ProtocolResourceInfo> itemsToScan = new Dictionary<ResourceID, ProtocolResourceInfo>();
            TraceSink.TraceInfo("Scanner", string.Format("Reading database content"));
            var dbItems = DisposableSingleton<MetaData2>.Instance.GetResourcesFileChildren(folderID).ToList();
            TraceSink.TraceInfo("Scanner", string.Format("Comparing database with disk content"));
            // Database children that no longer exist on disk, directories included, are removed.
            var itemsToRemove = new HashSet<ResourceID>(dbItems.Where(child => !actualItems.ContainsKey(child.ID)).Select(child => child.ID));
            TraceSink.TraceInfo("Scanner", string.Format("Comparing disk content with database"));
            // ToDictionary throws if the database returns the same ID twice.
            var dbDict = dbItems.ToDictionary(child => child.ID, child => child);

            Dictionary<ResourceID, ProtocolResourceInfo> dirsToCreate = new Dictionary<ResourceID, ProtocolResourceInfo>();
            Dictionary<ResourceID, ProtocolResourceInfo> filesToCreate = new Dictionary<ResourceID, ProtocolResourceInfo>();
            HashSet<ResourceID> itemsToUpdateTime = new HashSet<ResourceID>();
            foreach (var actualItem in actualItems)
            {
                ResourceID resourceID = actualItem.Key;
                ProtocolResourceInfo fileInfo = actualItem.Value;
                if (fileInfo.isDirectory)
                {
                    // Directories already in the database are left unchanged.
                    if (!dbDict.ContainsKey(resourceID))
                    {
                        dirsToCreate.Add(actualItem.Key, actualItem.Value);
                    }
                }
                else
                {
                    MetaData2.ResourceFile item;
                    if (!dbDict.TryGetValue(resourceID, out item))
                    {
                        // New files skip the version checks and are sorted into scanned or
                        // unscanned below.
                        filesToCreate.Add(resourceID, fileInfo);
                        continue;
                    }
                    ScanInfo scanInfo = GetScannerInfo(resourceID);
                    if (scanInfo.Exclude)
                    {
                        itemsToRemove.Add(resourceID);
                    }
                    else if (item.ScannerVersion != scanInfo.ScannerVersion || fileInfo.lastWriteTime > item.LastScanned)
                    {
                        // A stale file is fully re-added when a scanner exists now or it was
                        // scanned before; for example, table version 3 against stored version 2
                        // triggers a rescan, a file with no scanner and stored version 0 only gets
                        // a new time, and stored version 2 with the scanner gone is re-added
                        // without scan results.
                        if (scanInfo.RunScanner || item.ScannerVersion != 0)
                        {
                            itemsToRemove.Add(resourceID);
                            filesToCreate.Add(resourceID, fileInfo);
                        }
                        else
                        {
                            itemsToUpdateTime.Add(resourceID);
                        }
                    }
                }
            }

            // Pairs of file ID and parent ID for files that are written with version 0 and no
            // references or properties.
            List<KeyValuePair<ResourceID, ResourceID>> filesWithoutScanResults = new List<KeyValuePair<ResourceID, ResourceID>>();
            foreach (KeyValuePair<ResourceID, ProtocolResourceInfo> kvp in filesToCreate)
            {
                ResourceID fileID = kvp.Key;
                ProtocolResourceInfo fileInfo = kvp.Value;
                ScanInfo scanInfo = GetScannerInfo(fileID);
                if (scanInfo.RunScanner)
                {
                    // File type has a scanner so add it to the list to queue it up for scanning.
                    itemsToScan.Add(fileID, fileInfo);
                }
                else
                {
                    filesWithoutScanResults.Add(new KeyValuePair<ResourceID, ResourceID>(fileID, fileInfo.parentId));
                }
            }

            //Create missing folders
            if (!dirsToCreate.IsEmpty())
            {
                TraceSink.TraceInfo("Scanner", String.Format("Creating {0} directories in database", dirsToCreate.Count));
                dirsToCreate.Run(kvp =>
                                {
                                    DisposableSingleton<MetaData2>.Instance.CreateDirectory(kvp.Key, kvp.Value.parentId);
                                    SendNotification(ResourceChange.Added, kvp.Key);
                                });
            }

            //Delete removed resources.
            if (!itemsToRemove.IsEmpty())
            {
                TraceSink.TraceInfo("Scanner", String.Format("Deleting {0} resource files from database", itemsToRemove.Count));
                itemsToRemove.Run(resourceFileToDelete =>
                                 {
                                    // DeleteResourceFile returns every ID it removed, and each one
                                    // is notified.
                                    var deletedIDs = DisposableSingleton<MetaData2>.Instance.DeleteResourceFile(resourceFileToDelete);
                                    deletedIDs.Run(deletedResource => SendNotification(ResourceChange.Removed, deletedResource));
                                });
            }

            //Update updated resource files.
            if (!itemsToUpdateTime.IsEmpty())
            {
                TraceSink.TraceInfo("Scanner", String.Format("Updating scan-time on {0} resource files in database", itemsToUpdateTime.Count));
                itemsToUpdateTime.Run(resourceToUpdate =>
                                {
                                    DisposableSingleton<MetaData2>.Instance.UpdateResourceFileLastScannedTime(resourceToUpdate, scanTime);
                                });
            }

            //Insert filesWithoutScanResults
            if (!filesWithoutScanResults.IsEmpty())
            {
                TraceSink.TraceInfo("Scanner", String.Format("Adding {0} unscanned resource files to database", filesWithoutScanResults.Count));
                filesWithoutScanResults.Run(resourceToAdd =>
                                 {
                                     // The file row takes version 0; its returned index links the
                                     // single resource row to it.
                                     int nextFileIndex = DisposableSingleton<MetaData2>.Instance.AddResourceFile(resourceToAdd.Key, resourceToAdd.Value, 0, scanTime);
                                     DisposableSingleton<MetaData2>.Instance.AddResource(resourceToAdd.Key, resourceToAdd.Value, nextFileIndex, resourceToAdd.Key.Extension,
                                                                                                null, null);
                                     SendNotification(ResourceChange.Added, resourceToAdd.Key);
                                 });
            }

            // Returning here skips the semaphore and loading steps when nothing needs a scanner.
            if (itemsToScan.IsNullOrEmpty())
            {
                return;
            }

            //Allocate system resources for scanning
            int workItemsForLoading = itemsToScan.Count;

            // Lock to protect:
            //   loadedResources
            object loadLockObj = new object();
            // Filled by load callbacks, which may run on other threads, and drained by the loop
            // below; loadLockObj guards it.
            Queue<ResourceToScan> loadedResources = new Queue<ResourceToScan>();

            TraceSink.TraceInfo("Scanner", String.Format("Scanning {0} resources", workItemsForLoading));
            // Starts at zero with a maximum equal to the number of files, so each callback's
            // single Release allows one dequeue.
            using (Semaphore loadSemaphore = new Semaphore(0, workItemsForLoading))
            {
                //Load scan data serially, so that priority is respected.
                TraceSink.TraceInfo("Scanner", String.Format("Queueing"));
                foreach (KeyValuePair<ResourceID, ProtocolResourceInfo> kvp in itemsToScan)
                {
                    ResourceID fileID = kvp.Key;
                    ProtocolResourceInfo protocolInfo = kvp.Value;
                    // Requests the derived "pc_scan" resource of each file at priority -100;
                    // results are handled in the order their callbacks fire, not the order they
                    // were queued.
                    Singleton<RENNOTIX.Tools.Resource.ResourceDatabase>.Instance.BeginLoadResource(fileID.CreateDerivedResourceID("pc_scan"),
                                                                                                delegate(ResourceLoadedCallbackInfo info)
                                                                                                {
                                                                                                    //Store the loaded scan data.
                                                                                                    lock (loadLockObj)
                                                                                                    {
                                                                                                        loadedResources.Enqueue(new ResourceToScan() {filePath = info.path, id = fileID, info = protocolInfo});
                                                                                                    }
                                                                                                    loadSemaphore.Release();
                                                                                                },
                                                                                                -100);
                }
                TraceSink.TraceInfo("Scanner", String.Format("Scans queued"));

                TraceSink.TraceInfo("Scanner", String.Format("Adding {0} resources to DB", workItemsForLoading));

                // Waits exactly as many times as files were queued, so it blocks until every
                // callback has fired.
                while (workItemsForLoading > 0)
                {
                    loadSemaphore.WaitOne();
                    --workItemsForLoading;
                    ResourceToScan resourceData;
                    lock (loadLockObj)
                    {
                        resourceData = loadedResources.Dequeue();
                    }
                    ResourceScanData scanData = null;
                    // A null path leaves scanData null, and the file is written without scan
                    // results.
                    if (resourceData.filePath != null)
                    {
                        scanData = LoadScanData(resourceData.filePath);
                    }
                    var scanInfo = GetScannerInfo(resourceData.id);
                    UpdateResourceFile(resourceData.id, resourceData.info.parentId, scanInfo.ScannerVersion, scanTime, scanData);
                }
            }
        }

        /// <summary>
        /// Replaces any existing rows for the file: it deletes them with notifications, then adds
        /// either a bare row with version 0 or, with scan data, the file resource plus each
        /// sub-resource, all sharing the new file index.
        /// </summary>
        public void UpdateResourceFile(ResourceID id, ResourceID parent, int scannerVersion, DateTime scanTime, ResourceScanData scanData)
        {
            if (DisposableSingleton<MetaData2>.Instance.DoesResourceFileExist(id))
            {
                var resoucesToRemove = DisposableSingleton<MetaData2>.Instance.DeleteResourceFile(id);
                foreach (ResourceID deletedResource in resoucesToRemove)
                {
                    SendNotification(ResourceChange.Removed, deletedResource);
                }
            }
            if (scanData == null)
            {
                int nextFileIndex = DisposableSingleton<MetaData2>.Instance.AddResourceFile(id, parent, 0, scanTime);
                DisposableSingleton<MetaData2>.Instance.AddResource(id, parent, nextFileIndex, id.Extension,
                                                                           null, null);
                SendNotification(ResourceChange.Added, id);
            }
            else
            {
                // The given scanner version is stored only when scan data exists, so a failed load
                // is saved as version 0.
                int nextFileIndex = DisposableSingleton<MetaData2>.Instance.AddResourceFile(id, parent, scannerVersion,
                                                                                            scanTime);
                DisposableSingleton<MetaData2>.Instance.AddResource(id, parent, nextFileIndex, id.Extension,
                                                                           scanData.fileReferencedResources,
                                                                           scanData.fileProperties);
                SendNotification(ResourceChange.Added, id);

                foreach (SubResourceScanData subData in scanData.subResources)
                {
                    DisposableSingleton<MetaData2>.Instance.AddResource(subData.id, subData.parent, nextFileIndex, subData.id.Extension, subData.referencedResources, subData.properties);
                    SendNotification(ResourceChange.Added, subData.id);
                }
            }
            TrackFileScanned();
        }

        public void DeleteResourceFile(ResourceID id)
        {
            // Notifies every resource removed with the file, including sub-resources.
            var resoucesToRemove = DisposableSingleton<MetaData2>.Instance.DeleteResourceFile(id);
            foreach (ResourceID deletedResource in resoucesToRemove)
            {
                SendNotification(ResourceChange.Removed, deletedResource);
            }
        }

        private Dictionary<ResourceID, ProtocolResourceInfo> GetProtocolChildren(ResourceID folderID)
        {
            ProtocolHandler protocol = DisposableSingleton<ProtocolManager>.Instance.GetProtocol(folderID);

            //Get the folder contents.
            Dictionary<ResourceID, ProtocolResourceInfo> allProtocolItems = new Dictionary<ResourceID, ProtocolResourceInfo>();

            TraceSink.TraceInfo("Scanner", String.Format("Enumerating files in folder: {0}", folderID));
            // Fills allProtocolItems in place; the trace lines mark how long enumeration takes.
            protocol.GetChildren(folderID, true, allProtocolItems);
            TraceSink.TraceInfo("Scanner", String.Format("Files enumerated"));

            //Remove excluded items
            Dictionary<ResourceID, ProtocolResourceInfo> output = new Dictionary<ResourceID, ProtocolResourceInfo>();
            foreach (KeyValuePair<ResourceID, ProtocolResourceInfo> item in allProtocolItems)
            {
                ScanInfo scanInfo = GetScannerInfo(item.Key);
                // Excluded items are dropped here, so UpdateDirectory never sees them on the disk
                // side.
                if (!scanInfo.Exclude)
                {
                    output.Add(item.Key, item.Value);
                }
            }
            return output;
        }

        #endregion

        //--------------------------------------------------------------------------
        #region Internal Structs

        internal struct ScanInfo
        {
            /// <summary>
            /// True only for a non-excluded extension that has an entry in scannerVersions.
            /// </summary>
            public bool RunScanner;
            public bool Exclude;
            /// <summary>
            /// 0 when excluded or when no scanner exists; otherwise the version read during
            /// Initialize.
            /// </summary>
            public int ScannerVersion;
        }

        /// <summary>
        /// Carries one finished load from its callback to the loop in UpdateDirectory.
        /// </summary>
        private struct ResourceToScan
        {
            public ResourceID id;
            public string filePath;
            public ProtocolResourceInfo info;
        }

        /// <summary>
        /// Queued once from the constructor, with an empty ID.
        /// </summary>
        private class InitialDelayScanJob : ScanJob
        {
            public InitialDelayScanJob(ResourceID id) : base(id)
            {
            }

            public override void Execute(ResourceScanner scanner)
            {
                // Sleeps 30 s inside a scan job before running the database repair calls, so every
                // scan job queued behind it waits too.
                Thread.Sleep(30000);
                DisposableSingleton<MetaData2>.Instance.RemoveInvalidResourceIDs();
                DisposableSingleton<MetaData2>.Instance.ValidateResourceIDs();
                // Receives the root list through the scanner it is passed.
                DisposableSingleton<MetaData2>.Instance.FixInvalidRootIDs(scanner.directories);
            }
        }

        /// <summary>
        /// One queued change, delivered later by SubmitNotifications.
        /// </summary>
        private struct Notification
        {
            public ResourceChange Change;
            public ResourceID ID;
        }

        #endregion

        #region Data verification

        /// <summary>
        /// Returns null for the invalid-path marker and for any failure to open or deserialize, so
        /// callers treat it the same as missing scan data.
        /// </summary>
        internal static ResourceScanData LoadScanData(string fileName)
        {
            if (fileName == ResourceScanner2.GetInvalidPath())
            {
                return null;
            }

            // FileNotFoundException is caught before IOException, which it derives from; any other
            // exception, including deserialization errors, is logged with its details.
            try
            {
                using (Stream scanDataStream = File.OpenRead(fileName))
                {
                    return ResourceScanData.Deserialize(scanDataStream);
                }
            }
            catch (FileNotFoundException)
            {
                TraceSink.TraceInfo("Scanner", String.Format("Unable to open scan data: {0}", fileName));
            }
            catch (IOException)
            {
                TraceSink.TraceInfo("Scanner", String.Format("Unable to open scan data (IOException): {0}", fileName));
            }
            catch (Exception exception)
            {
                TraceSink.TraceInfo("Scanner", String.Format("Unable to open scan data: {0}, exception: {1}", fileName, exception));
            }
            return null;
        }

        #endregion
    }
}
