/*
 * Implements several stages of a resource build pipeline on a partial ResourceServer. Each step
 * takes a BuildableResourceRequest, updates its BuildState and returns a StepOutcome telling the
 * caller to keep processing, wait for an asynchronous callback, or stop. A request can move from
 * dependency analysis to a cache availability query, a cache download, a local pack, and finally
 * Finalize. Finalize settles files, wakes dependent parent requests, may queue an upload and hands
 * results to requesters. The query, download and pack steps return ShouldWait and continue through
 * callbacks, for example by re-queuing via EnqueueForProcessing. CacheStats and
 * CongestionController keep counters and a back-off deadline that several threads update, and the
 * remaining nested types are small helpers.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading;
using RENNOTIX.Tools.Base;
using RENNOTIX.Tools.Build;
using RENNOTIX.Tools.Connection;
using RENNOTIX.Tools.G2Utility;
using RENNOTIX.Tools.Resource;
using RENNOTIX.Tools.Trace;
using RENNOTIX.Tools.UserDialog;

namespace resourceserver
{
    sealed partial class ResourceServer : IResourceServer
    {
        #region Special Resource IDs

        /// <summary>
        /// Parsed once when the type is initialized and shared by every instance.
        /// </summary>
        private static readonly ResourceID banResourceId = new ResourceID("assembly:/common/cacheban.dummy");

        #endregion

        #region Configuration

        /// <summary>
        /// Back-off gate: Choke pushes a deadline into the future, and ShouldChoke reports whether
        /// the current tick count is still before it.
        /// </summary>
        sealed class CongestionController
        {
            /// <summary>
            /// Holds the Environment.TickCount value until which choking lasts. It starts at
            /// construction time, so ShouldChoke returns false until the first Choke.
            /// </summary>
            private int timeOfLastError = Environment.TickCount;

            public void Choke(int minSeconds, int maxSeconds)
            {
                // Picks a random extra delay in [0, maxSeconds - minSeconds). For example, min 5
                // and max 10 give 0 to 4 extra seconds, so 5 to 9 seconds in total. A new Random
                // seeded from the clock is created on each call.
                var delaySeconds = new Random((int)DateTime.UtcNow.Ticks).Next(maxSeconds - minSeconds);
                // Converts the chosen total to milliseconds to match TickCount units, so 7 seconds
                // becomes 7000.
                var ms_to_delay = (int)TimeSpan.FromSeconds(minSeconds + delaySeconds).TotalMilliseconds;

                int o, n;
                // The compare-exchange loop always stores a new deadline and retries only if
                // another thread wrote in between. The last Choke to complete wins, even if its
                // deadline is earlier than a concurrent one's.
                do {
                    o = timeOfLastError;
                    n = Environment.TickCount + ms_to_delay;
                }
                while (Interlocked.CompareExchange(ref timeOfLastError, n, o) != o);
            }

            public bool ShouldChoke() {
                // Subtracting and comparing with zero, instead of comparing the two values
                // directly, keeps the check correct when TickCount wraps past Int32.MaxValue,
                // provided the delay is below about 24.8 days.
                return Environment.TickCount - timeOfLastError < 0;
            }
        }

        #endregion

        #region Stats

        /// <summary>
        /// Aggregates query, download and failure statistics from many threads. Query and failure
        /// counters use Interlocked operations, and download timing is guarded by downloadLockObj.
        /// ToString renders everything as one summary line plus detail lines.
        /// </summary>
        public sealed class CacheStats
        {
            // Manual locking needed to avoid locking around every QPC() call.
            private object downloadLockObj = new object();
            /// <summary>
            /// Runs only while at least one download is in flight, so it measures the wall time of
            /// busy periods rather than the sum of individual download times.
            /// </summary>
            private Stopwatch downloadStopwatch = new Stopwatch();
            private int currentDownloadCount = 0;
            /// <summary>
            /// Bytes finished during the current busy period. They move into the totals when the
            /// last active download ends.
            /// </summary>
            private long tempDownloadedBytes = 0;

            private long totalQueryTicks = 0, totalQueryCount = 0;
            private long queryHits = 0, queryMisses = 0;
            /// <summary>
            /// Sentinel start values, so the first sample always replaces them. The ToString
            /// helpers report 0 while no query has been counted, so the sentinels never show.
            /// </summary>
            private long minQueryTicks = Int64.MaxValue, maxQueryTicks = Int64.MinValue;
            private long totalDownloadTicks = 0, totalDownloadsCount = 0;
            private long bytesDownloaded = 0;
            /// <summary>
            /// Same sentinel scheme for speeds. They are reported as 0 while totalDownloadsCount is
            /// zero.
            /// </summary>
            private double minDownloadSpeed = Double.MaxValue, maxDownloadSpeed = Double.MinValue;
            private long timeouts = 0, connectionErrors = 0;
            private long chokedOps = 0;

            public void OnSuccessfulQuery(long ticks, ResourceCacheServer.QueryResult.Outcome queryOutcome)
            {
                Interlocked.Increment(ref totalQueryCount);
                Interlocked.Add(ref totalQueryTicks, ticks);

                // Lock-free minimum: read, compute, and publish only if no other thread changed
                // the field meanwhile, otherwise retry. When the field already holds the minimum,
                // the exchange writes the same value back.
                long min, min_new;
                do
                {
                    min = minQueryTicks;
                    min_new = Math.Min(min, ticks);
                }
                while (Interlocked.CompareExchange(ref minQueryTicks, min_new, min) != min);

                // Lock-free maximum with the same read, compute and compare-exchange retry as the
                // minimum above.
                long max, max_new;
                do
                {
                    max = maxQueryTicks;
                    max_new = Math.Max(max, ticks);
                }
                while (Interlocked.CompareExchange(ref maxQueryTicks, max_new, max) != max);

                // Outcomes other than Available and Unavailable are counted as queries but belong to neither
                // the hit nor the miss total.
                switch (queryOutcome)
                {
                    case ResourceCacheServer.QueryResult.Outcome.Available:
                        Interlocked.Increment(ref queryHits);
                        break;
                    case ResourceCacheServer.QueryResult.Outcome.Unavailable:
                        Interlocked.Increment(ref queryMisses);
                        break;
                }
            }

            public void OnException(Exception exception)
            {
                // Type patterns also match derived types, so subclasses of CommunicationException
                // count as connection errors. Any other exception type leaves every counter
                // unchanged.
                switch (exception)
                {
                    case TimeoutException _:
                        Interlocked.Increment(ref timeouts);
                        break;
                    case System.ServiceModel.CommunicationException _:
                        Interlocked.Increment(ref connectionErrors);
                        break;
                }
            }

            public void OnChoke()
            {
                Interlocked.Increment(ref chokedOps);
            }

            /// <summary>
            /// StartDownload and EndDownload must be paired for each download. The counter tracks
            /// overlap, so concurrent downloads share one stopwatch period.
            /// </summary>
            public void StartDownload()
            {
                lock (downloadLockObj) {
                    if (currentDownloadCount == 0) {
                        // Start download stopwatch when there is at least one active download
                        downloadStopwatch.Start();
                    }
                    currentDownloadCount++;
                }
            }

            /// <summary>
            /// Example: download A runs from 0 to 2 s and B from 1 to 3 s. The stopwatch runs 3 s,
            /// and when B ends one period of 3 s with A's plus B's bytes is recorded as a single
            /// entry in totalDownloadsCount.
            /// </summary>
            public void EndDownload(long byteCount)
            {
                lock (downloadLockObj) {
                    currentDownloadCount--;
                    tempDownloadedBytes += byteCount;
                    if (currentDownloadCount == 0) {
                        // Stop download stopwatch when all downloads are completed
                        downloadStopwatch.Stop();
                        UpdateDownloadStats(downloadStopwatch.ElapsedTicks, tempDownloadedBytes);
                        // Cleanup temp structures
                        downloadStopwatch.Reset();
                        tempDownloadedBytes = 0;
                    }
                }
            }

            /// <summary>
            /// Called only from EndDownload while downloadLockObj is held, which is why these plain
            /// updates need no Interlocked calls.
            /// </summary>
            private void UpdateDownloadStats(long ticks, long bytes)
            {
                totalDownloadsCount++;
                bytesDownloaded += bytes;
                totalDownloadTicks += ticks;

                double sec = (double)ticks / Stopwatch.Frequency;
                // Speed in units of 1024 * 1024 bytes per second. For example, 52,428,800 bytes
                // over 2 s give 25 MB/s.
                double speed = ((bytes / sec) / (1024 * 1024));
                minDownloadSpeed = Math.Min(minDownloadSpeed, speed);
                maxDownloadSpeed = Math.Max(maxDownloadSpeed, speed);
            }

            #region ToString() Helpers

            /// <summary>
            /// Stopwatch ticks are converted using Stopwatch.Frequency. At 10,000,000 ticks per
            /// second, 25,000 ticks give 0.0025 s, which is 2.5 ms.
            /// </summary>
            double MinQueryMs => (totalQueryCount == 0) ? 0 :
                MillisecondsFromSeconds(SecondsFromStopwatchTicks(minQueryTicks));

            /// <summary>
            /// Total ticks are turned into seconds and then divided by the query count, giving the
            /// mean time per query.
            /// </summary>
            double AverageQueryMs => (totalQueryCount == 0) ? 0 :
                MillisecondsFromSeconds(SecondsFromStopwatchTicks(totalQueryTicks) / totalQueryCount);

            double MaxQueryMs => (totalQueryCount == 0) ? 0 :
                MillisecondsFromSeconds(SecondsFromStopwatchTicks(maxQueryTicks));

            public double MinDownloadMBps => (totalDownloadsCount == 0) ? 0 : minDownloadSpeed;

            /// <summary>
            /// Divides all bytes by all busy time, so a long slow period weighs more than in a
            /// plain mean of per-period speeds. For example, 100 MB in 2 s plus 10 MB in 8 s gives
            /// 11 MB/s, not about 25.6 MB/s.
            /// </summary>
            public double AverageDownloadMBps => (totalDownloadsCount == 0) ? 0 :
                MegabytesFromBytes(bytesDownloaded) / SecondsFromStopwatchTicks(totalDownloadTicks);

            public double MaxDownloadMBps => (totalDownloadsCount == 0) ? 0 : maxDownloadSpeed;

            /// <summary>
            /// Sum of the three failure kinds. Exceptions that OnException does not count are not
            /// part of it.
            /// </summary>
            long TotalFailures => timeouts + connectionErrors + chokedOps;

            long TimeoutFailures => timeouts;

            long ConnectionFailures => connectionErrors;

            long ChokeFailures => chokedOps;

            long CacheQueries => totalQueryCount;

            long CacheHits => queryHits;

            long CacheMisses => queryMisses;

            long Downloads => totalDownloadsCount;

            private static double MillisecondsFromSeconds(double seconds)
            {
                return 1000.0 * seconds;
            }

            private static double SecondsFromStopwatchTicks(long ticks)
            {
                return ((double)ticks) / Stopwatch.Frequency;
            }

            private static double MegabytesFromBytes(double bytes)
            {
                // Divides by 1024 * 1024, so "MB" throughout this class means units of 1,048,576
                // bytes.
                return bytes / (1024 * 1024);
            }

            #endregion

            public override string ToString()
            {
                // The first line is a compact form of the detail lines and reuses their indices: Q
                // queries with H hits and M misses, average query ms, D download periods at
                // average speed, and F failures split into T timeouts, C connection errors and W
                // chokes. Outcomes other than Available and Unavailable are not split out, so hits
                // plus misses can be less than the query total.
                return String.Format(
                    "{0}Q({1}H/{2}M)@{4:0.##}ms, {6}D@{8:0.#}MBps, {10}F({11}T|{12}C|{13}W)\n" +
                    "{0} queries of which {1} hits + {2} misses.\n" +
                    "{3:0.##} ms for the fastest, {4:0.##} ms on average, {5:0.##} ms for the slowest.\n" +
                    "{6} downloads, {7:0.#} MB/s slowest speed, {8:0.#} MB/s average speed, {9:0.#} MB/s max speed.\n" +
                    "{10} failed operations = {11} timeouts + {12} connection errors + {13} chokes.",
                    CacheQueries, CacheHits, CacheMisses, MinQueryMs, AverageQueryMs, MaxQueryMs,
                    Downloads, MinDownloadMBps, AverageDownloadMBps, MaxDownloadMBps,
                    TotalFailures, TimeoutFailures, ConnectionFailures, ChokeFailures);
            }
        }

        #endregion

        #region Singleton Pattern

        /// <summary>
        /// Holds the single ResourceServer instance. The CLR runs the nested type's static
        /// initializer once, thread-safely, before the field is first used.
        /// </summary>
        class InternalInstance
        {
            internal static readonly ResourceServer Instance = new ResourceServer();
        }

        #endregion

        #region Step: Analyze Existing Dependencies

        /// <summary>
        /// Compares the MD5 recorded for each previous dependency with the MD5 its completed
        /// request produced. If every one matches, including when there are none, the resource is
        /// marked up to date with its current MD5 and skips ahead to finalization. Otherwise each
        /// changed dependency ID is added to modifiedDependencies, and the request continues with
        /// static dependency extraction.
        /// </summary>
        StepOutcome AnalyzeExistingDependencies(BuildableResourceRequest request)
        {
            using (new ScopeTimer(request.Stats.analyzeDynamicDependenciesStepTime)) {
                bool allUpdated = true;
                foreach (ResourceVersionID dep in request.ExistingDependencies) {
                    // Precondition checked by the asserts: every existing dependency has a request
                    // in allDependencies that has already completed and has an MD5.
                    ResourceRequest depRequest = request.allDependencies.GetValueOrDefault(dep.ID);
                    G2Debug.Assert(depRequest != null);
                    G2Debug.Assert(depRequest.Succeeded.HasValue);
                    G2Debug.Assert(depRequest.MD5 != null);
                    // A mismatch means a rebuild is needed, but the loop keeps going so every
                    // changed dependency gets listed.
                    if (dep.MD5 != depRequest.MD5) {
                        allUpdated = false;
                        request.modifiedDependencies.Add(dep.ID);
                    }
                }

                if (allUpdated) {
                    // The resource's stored MD5 becomes the result, since none of its recorded
                    // dependencies changed.
                    MD5 md5 = GetResourceMD5(request.resourceId);
                    G2Debug.Assert(md5 != MD5.EmptyMD5); // GetResourceMD5() in the Succeeded case
                    request.SetSuccess(true, md5, "Resource is up to date", "");
                    request.History = BuildRequestHistory.UpToDate;
                    request.BuildState = BuildableResourceRequest.State.ReadyForFinalization;
                    return StepOutcome.ProcessFurther;
                }

                request.BuildState = BuildableResourceRequest.State.ExtractStaticDependencies;
                return StepOutcome.ProcessFurther;
            }
        }

        #endregion

        #region Step: Query Cache for Availability

        /// <summary>
        /// Decides whether to look the result up in the cache. Global settings, the build rule and
        /// per-resource exclusion are checked in that order. The first one that disables the cache
        /// sends the request straight to packing, with a cacheState naming the reason. Otherwise it
        /// builds a versioned dependency list and starts an asynchronous query.
        /// </summary>
        private StepOutcome QueryCacheForAvailability(BuildableResourceRequest request)
        {

            using (new ScopeTimer(request.Stats.queryStepCheckCacheTime)) {
                if (!settings.enableCacheDownload) {
                    request.cacheState = CacheState.CacheDisabledGlobally;
                    request.BuildState = BuildableResourceRequest.State.ReadyForPacking;
                    return StepOutcome.ProcessFurther;
                }
                if (!request.BuildRule.IsResultCacheable) {
                    request.cacheState = CacheState.CacheDisabledInBuildRule;
                    request.BuildState = BuildableResourceRequest.State.ReadyForPacking;
                    return StepOutcome.ProcessFurther;
                }
                if (IsDownloadExcluded(request.resourceId)) {
                    request.cacheState = CacheState.CacheDisabledInResourceConfig;
                    request.BuildState = BuildableResourceRequest.State.ReadyForPacking;
                    return StepOutcome.ProcessFurther;
                }

                // All dependencies (and they must be rooted by now) need to be confirmed for their availability.
                var queryDependencies = new HashSet<ResourceID>(request.cacheQueryingDependencies);
                // The set union removes duplicates, so a dependency present in both collections is
                // listed once. Each entry is then paired with the MD5 of its completed request.
                queryDependencies.UnionWith(request.staticDependencies);
                G2Debug.Assert(queryDependencies.All(id => id.IsRooted));
                var fullQueryDeps = new List<ResourceVersionID>();
                foreach (var depId in queryDependencies) {
                    // The indexer throws if a dependency has no request in allDependencies, so
                    // every queried dependency must already be registered there.
                    var depRequest = request.allDependencies[depId];
                    G2Debug.Assert(depRequest.Succeeded.HasValue);
                    fullQueryDeps.Add(ResourceVersionID.Create(depId, depRequest.MD5));
                }

                logger.Log(TraceMessage.TraceLevel.Information, "[STEP] QueryingCache;{0}", request);

                // If a query cannot be started, the request takes the CacheError path below and is
                // packed locally rather than failing.
                if (CouldQueryCacheForAvailability(request)) {
                    request.BuildState = BuildableResourceRequest.State.QueryingCache;
                    // No outcome processing or state updates may happen after this point because this request
                    // could already have been finalized by the asynchronous call just started.
                    AsyncQueryCacheForAvailability(request, fullQueryDeps);
                    return StepOutcome.ShouldWait;

                }
                // Could not query the cache
                request.cacheState = CacheState.CacheError;
                request.BuildState = BuildableResourceRequest.State.ReadyForPacking;
                return StepOutcome.ProcessFurther;
            }
        }

        #endregion

        #region Step: Download from Cache

        /// <summary>
        /// Starts an asynchronous download of the resource and its build-info file on the download
        /// threads, then returns ShouldWait. The completion callback checks that both files exist.
        /// On success it records the cache server's MD5; otherwise it deletes any partial files and
        /// routes the request to local packing. In both cases it re-queues the request for the
        /// worker loop.
        /// </summary>
        private StepOutcome DownloadFromCache(BuildableResourceRequest request)
        {
            using (new ScopeTimer(request.Stats.downloadFromCacheStepTime)) {
                string depInfo = request.GetModifiedDependenciesInformation();
                // The list is reset after being read, so a Pack that follows a failed download
                // reports no modified dependencies again.
                request.modifiedDependencies = new List<ResourceID>();
                var jobInfo = new UpdateJobInfo(JobStatus.Downloading, request.resourceId, "",
                    request.Priority, depInfo + request.GetRequesterInformation());
                bn(jobInfo);

                // Both paths are computed up front, so the callback checks and cleans the same
                // paths that are passed to AsyncDownloadFromCache.
                string localFileName = protocolWrapper.CreateFilePathFromResourceID(request.resourceId);
                string localBuildInfoFileName =
                    protocolWrapper.CreateFilePathFromResourceID(request.resourceId.CreateBuildInfoResourceID());

                Action<bool, string, long, long> onCompletion = (
                    (succeeded, failReason, downloadTime, totalSize) =>
                    {
                        // Download time, count and size are added even when the download failed.
                        request.Stats.downloadFromCacheTime.duration += downloadTime;
                        request.Stats.downloadFromCacheCount++;
                        request.Stats.downloadFromCacheSize += totalSize;

                        using (new ScopeTimer(request.Stats.downloadFromCacheStepTime)) {
                            if (succeeded) {
                                // A reported success is downgraded when either file is missing. If
                                // both are missing, the build-info message overwrites the first
                                // one.
                                if (!File.Exists(localFileName)) {
                                    succeeded = false;
                                    failReason = "ResourceCacheServer error: Download succeeded, but file does not exist afterwards";
                                }
                                if (!File.Exists(localBuildInfoFileName)) {
                                    succeeded = false;
                                    failReason = "ResourceCacheServer error: Download succeeded, but build-info file does not exist afterwards";
                                }
                            }

                            if (succeeded) {
                                // Existing messages are kept when set; otherwise "Downloaded"
                                // becomes the output message.
                                request.SetSuccess(true, request.cacheServerInfo.MD5, (request.OutputMessage ?? "Downloaded"), (request.ErrorMessage ?? ""));
                                request.History = BuildRequestHistory.Downloaded;
                                request.BuildState = BuildableResourceRequest.State.ReadyForFinalization;
                                request.cacheState = CacheState.Downloaded;

                                jobInfo.SetStopped(JobStatus.Downloaded,
                                    depInfo + request.GetRequesterInformation() + request.OutputMessage,
                                    request.ErrorMessage, TimeSpan.Zero, request.cacheState);
                                logger.Log(TraceMessage.TraceLevel.Information, "[STEP] Downloaded;{0}", request);
                            }
                            else {
                                var builder = new StringBuilder();
                                builder.AppendLine(failReason);

                                // Only IOException is caught. The outcome of each deletion is
                                // appended to the failure text for the job info.
                                Action<string> deleteFileIfExists = fileName =>
                                {
                                    if (File.Exists(fileName))
                                    {
                                        try {
                                            File.Delete(fileName);
                                            builder.AppendLine(String.Format("Deleted {0}", fileName));
                                        }
                                        catch (IOException) {
                                            builder.AppendLine(String.Format("Failed to delete {0}", fileName));
                                        }
                                    }
                                };

                                deleteFileIfExists(localFileName);
                                deleteFileIfExists(localBuildInfoFileName);

                                builder.AppendLine();
                                builder.AppendLine(request.GetRequesterInformation());

                                request.cacheState = CacheState.DownloadFailed;
                                jobInfo.SetStopped(JobStatus.Failed, builder.ToString(), "Download failed (auto repack locally)",
                                    TimeSpan.Zero, request.cacheState);
                                // A failed download is not a failed build: the request continues
                                // with local packing.
                                request.BuildState = BuildableResourceRequest.State.ReadyForPacking;
                                logger.Log(TraceMessage.TraceLevel.Information, "[STEP] Download failed;{0}", request);
                            }
                            bo(jobInfo);

                            /*
                             * Instead of directly returning via request.Succeed() or RequestPacking(), we enqueue it again for processing so that
                             * this method can exit immediately.
                             * This in turn allows this worker thread to get to its event loop to process other mesages.
                             */
                            EnqueueForProcessing(request);
                        }
                    }
                );

                logger.Log(TraceMessage.TraceLevel.Information, "[STEP] BeginDownload;{0}", request);
                // Set before queuing, so the state already reads BeingDownloaded when the
                // callback, possibly on another thread, changes it.
                request.BuildState = BuildableResourceRequest.State.BeingDownloaded;

                downloadThreads.Queue(
                    () => AsyncDownloadFromCache(request, localFileName, localBuildInfoFileName, onCompletion),
                    request.QueuesPriority);

                return StepOutcome.ShouldWait;
            }
        }

        #endregion

        #region Step: Pack

        /// <summary>
        /// Starts a local build of the resource through its build rule and returns ShouldWait.
        /// Results arrive through PackResultHook and PackingDone. The job info is stored on the
        /// request rather than in a local variable.
        /// </summary>
        private StepOutcome Pack(BuildableResourceRequest request)
        {
            using (new ScopeTimer(request.Stats.packStepTime)) {
                string depInfo = request.GetModifiedDependenciesInformation();
                request.modifiedDependencies = new List<ResourceID>();
                request.jobInfo = new UpdateJobInfo(JobStatus.Pending, request.resourceId,
                    request.BuildRule.GetBuildCommandLine(request.resourceId), request.Priority, depInfo + request.GetRequesterInformation());
                bn(request.jobInfo);

                request.BuildState = BuildableResourceRequest.State.BeingPacked;
                // A raw Stopwatch timestamp, passed to PackingDone as the start of the pack.
                long packStartTime = Stopwatch.GetTimestamp();

                string requestFilePath = request.FileName;
                ResourceID buildInfoID = request.resourceId.CreateBuildInfoResourceID();
                string buildInfoFileName = protocolWrapper.ConvertResourceIDToFilePath(buildInfoID);
                // Creates the output directory if needed; Directory.CreateDirectory does nothing
                // when the directory already exists.
                Directory.CreateDirectory(Path.GetDirectoryName(requestFilePath));

                // Delete stale files to prevent the AppTrace.dll's in Packer from outputting weird file-not-found errors on startup
                RetryUtil.DeleteFile(requestFilePath + ".packer_output", logger, 1000, 5);
                RetryUtil.DeleteFile(buildInfoFileName + ".packer_output", logger, 1000, 5);
                // The outputs themselves are removed as well, so no file from an earlier build
                // remains when the build rule starts.
                RetryUtil.DeleteFile(requestFilePath, logger, 1000, 5);
                RetryUtil.DeleteFile(buildInfoFileName, logger, 1000, 5);

                // The first callback forwards intermediate values to PackResultHook. The second
                // receives the success flag and messages and hands them to PackingDone, along with
                // the paths and start time captured above.
                request.BuildRule.AsyncUpdateTarget(request.resourceId, (val) => PackResultHook(request, val), (succeeded, outputMessage, errorMessage) =>
                    PackingDone(succeeded, outputMessage, errorMessage, requestFilePath, buildInfoID, buildInfoFileName, depInfo, request, packStartTime));
                return StepOutcome.ShouldWait;
            }
        }

        #endregion

        #region Step: Finalize

        /// <summary>
        /// Shortens long text by keeping its head and tail around a marker. Example: with maxLength
        /// 11 and a 20-character text, halfLength is 5, so the first 5 and last 5 characters
        /// surround the marker, and the result exceeds maxLength by the marker's length minus one.
        /// Null, empty or short enough text is returned unchanged.
        /// </summary>
        private static string TrimTextMessageIfLongerThan(string text, int maxLength)
        {
            if (String.IsNullOrEmpty(text) || text.Length <= maxLength) {
                return text;
            }
            int halfLength = maxLength / 2; // Same for odd and even max lengths
            // Keep first and last halves of the original text
            return text.Substring(0, halfLength) + "\n\n[...MIDDLE CUT DUE TO LENGTH CAPPING...]\n\n" + text.Substring(text.Length - halfLength, halfLength);
        }

        /// <summary>
        /// NUL is not a legal character in XML 1.0, so it is stripped before the text is saved as
        /// XML.
        /// </summary>
        private static string EnsureTextMessageCanBeSerialized(string text)
        {
            // Wild workaround for Ticket:635523: XmlDocument.Save to packer_outputs causes soft crash
            return text.Replace("\0", "");
        }

        /// <summary>
        /// Settles a finished request. On failure it deletes the output and build-info files and
        /// drops their cached MD5s. It then wakes parent requests waiting on this one, starts
        /// monitoring, marks the request Done, queues a cache upload when allowed, and returns the
        /// result to every waiting requester. The version bump runs after the lock is released, and
        /// the finally block always records stats and clears intermediate data.
        /// </summary>
        StepOutcome Finalize(BuildableResourceRequest request)
        {
            try {
                using (new ScopeTimer(request.Stats.finalizeStepTime)) {
                    bool updateVersions;
                    lock (request.finalizationLock) { // Make sure parents don't add themselves right now, messing with our resumption logic.
                        logger.Log(TraceMessage.TraceLevel.Information, "STEP: Finalizing;{0}", request);
                        // A Succeeded value of null counts as failure here.
                        if (!(request.Succeeded ?? false)) {
                            // Ensure no file remains from the finished request (no matter if it's a "dummy" or a real file).

                            try {
                                if (File.Exists(request.FileName)) {
                                    File.Delete(request.FileName);
                                }
                            }
                            catch (IOException e) {
                                logger.Log(TraceMessage.TraceLevel.Error, "Failed to delete {0}! exception: {1}", request.FileName, e.ToString());
                            }
                            // The cached MD5 is dropped together with the file, so later lookups
                            // do not return a hash for a deleted resource.
                            InvalidateMD5CacheEntry(request.resourceId);

                            var buildInfoId = request.resourceId.CreateBuildInfoResourceID();
                            var buildInfoPath = ConvertResourceIDToFilePath(buildInfoId);

                            try {
                                if (File.Exists(buildInfoPath)) {
                                    File.Delete(buildInfoPath);
                                }
                            }
                            catch (IOException e) {
                                logger.Log(TraceMessage.TraceLevel.Error, "Failed to delete {0}! exception: {1}", buildInfoPath, e.ToString());
                            }
                            InvalidateMD5CacheEntry(buildInfoId);
                        }
                        // Resume dependent requests
                        lock (request.dependencyFor) {
                            foreach (var parentRequest in request.dependencyFor) {
                                // The returned flag is true when this completion ends the parent's
                                // last outstanding wait, and only then is the parent resumed.
                                bool lastDependency = parentRequest.NotifyNonPackingDependentRequestHasCompleted(request);
                                if (lastDependency) {
                                    logger.Log(TraceMessage.TraceLevel.Information, "[STEP] Resumed;{0}", parentRequest);
                                    // The time since dependencyWaitStartTime is added to the
                                    // statistic for the kind of wait the parent was in. Any other
                                    // state is unexpected here.
                                    switch (parentRequest.BuildState) {
                                        case BuildableResourceRequest.State.WaitingExistingDependencies:
                                            parentRequest.Stats.waitingForDynamicDependenciesTime.duration += Stopwatch.GetTimestamp() - parentRequest.dependencyWaitStartTime;
                                            break;
                                        case BuildableResourceRequest.State.WaitingStaticDependencies:
                                            parentRequest.Stats.waitingForStaticDependenciesTime.duration += Stopwatch.GetTimestamp() - parentRequest.dependencyWaitStartTime;
                                            break;
                                        case BuildableResourceRequest.State.WaitingCacheDependencies:
                                            parentRequest.Stats.waitingForCacheDependenciesTime.duration += Stopwatch.GetTimestamp() - parentRequest.dependencyWaitStartTime;
                                            break;
                                        default:
                                            G2Debug.Fail("Invalid build state for parent request");
                                            break;
                                    }
                                    parentRequest.dependencyWaitStartTime = 0;
                                    // The parent continues from the state it saved before waiting
                                    // and is queued for the worker loop.
                                    parentRequest.BuildState = parentRequest.resumeState;
                                    EnqueueForProcessing(parentRequest);
                                }
                            }
                        }
                        lock (request.packingDependencyFor) {
                            foreach (var parentRequest in request.packingDependencyFor) {
                                bool lastDependency = parentRequest.NotifyPackingDependentRequestHasCompleted(request);
                                if (lastDependency) {
                                    // Parents that depend on this request for packing are resumed
                                    // through OnPackRequestResumed instead.
                                    OnPackRequestResumed(parentRequest);
                                }
                            }
                        }
                        // Read inside the lock; the version bump that uses it runs after the lock
                        // is released.
                        updateVersions = request.isOutOfDate;

                        // Fixed order of statements to avoid deadlocks.
                        // Monitoring must be put up before unblocking requesters to ensure that notifications are not missed even at the very edge case when a requester
                        // wants to refresh notifications in its GetResult() result call's closure.
                        request.BeginMonitoring(this);
                        request.BuildState = BuildableResourceRequest.State.Done; // Prevents dependencies from monitoring us after we just signaled them earlier.

                        // Only successful, cacheable results that were packed locally are
                        // uploaded. Up-to-date and downloaded results are not sent back to the
                        // cache.
                        if (request.BuildRule.IsResultCacheable && (request.Succeeded ?? false) && settings.enableCacheUpload && request.History == BuildRequestHistory.Packed) {
                            if (CanUploadToCache(request)) {
                                uploadThreads.Queue(() => AsyncUploadToCache(request), request.QueuesPriority);
                            }
                        }

                        lock (request.requesters) {
                            foreach (var req in request.requesters) {
                                ReturnResultToRequester(req, request);
                            }
                            // Each requester receives the result once, and then the list is
                            // dropped.
                            request.requesters = null;
                        }
                    }

                    if (updateVersions) {
                        // So if A depends on B which is outdated, we force A and its parents to update their BuildInfo in a sense by reassigning A a new version number.
                        request.BumpVersion(this);
                    }

                    return StepOutcome.NoMoreProcessing;
                }
            }
            // Final cleanup, no matter if everything was successful or unsuccessful
            finally {
                // Runs on every exit path, including when a step above throws.
                stats.AppendToBuildruleStats(request.BuildRule.Name, request.Stats);
                request.CleanIntermediateData();
            }

        }

        #endregion

        #region Stats, Parallel Builds, Plumbing etc.

        #region GetResource() to anyone

        /// <summary>
        /// One slot of a batch request. Each instance writes its result into its own index of a
        /// shared array and then releases the shared semaphore once. A caller that issues N
        /// requests can wait on the semaphore N times and then read all the results.
        /// </summary>
        sealed class MultipleResourceRequester : ResourceRequester
        {
            private readonly LoadResourceResult[] results;
            private readonly Semaphore semaphore;
            private readonly int index;
            private readonly string requesterProcessName;

            public MultipleResourceRequester(LoadResourceResult[] results, Semaphore semaphore, int index, string requesterProcessName, bool hasAncestor) :
                base(hasAncestor)
            {
                this.results = results;
                this.semaphore = semaphore;
                this.index = index;
                this.requesterProcessName = requesterProcessName;
            }

            public override string RequesterInfo => requesterProcessName;

            public override void DispatchResult(LoadResourceResult result)
            {
                base.DispatchResult(result);  // Takes care of dispatching potentially cached inputs or outputs as needed
                // The result is stored before Release, so a thread woken by the semaphore finds
                // its slot filled.
                results[index] = result;
                semaphore.Release();
            }
        }
        #endregion

        #region Misc

        /// <summary>
        /// Deletes *.buildrule files in the build-info cache that no current build rule maps to. It
        /// then clears the processed build-rule cache and the served build-rule list, logs and
        /// prints the outcome, and saves the served data.
        /// </summary>
        public void CleanupOtherBuildRules()
        {
            // This is not async so it assumes both the unit testing env and the PowerShell Remoting Session is synchronously waiting for return results before doing anything else like ending the PS session

            var currentBuildRuleFiles = new HashSet<string>();
            // Only file names are kept, so a cached file in any subdirectory whose name matches a
            // current rule's file name is kept.
            buildRules.ForEach(br => currentBuildRuleFiles.Add(Path.GetFileName(ConvertResourceIDToFilePath(br.ResourceID))));

            string cachePath = protocolWrapper.GetBuildInfoCachePath();
            var toBeDeleted = new DirectoryInfo(cachePath).GetFiles("*.buildrule", SearchOption.AllDirectories).Where(fi => !currentBuildRuleFiles.Contains(fi.Name));
            // The Where query is lazy: Count enumerates it, and SilentlyDelete runs as the
            // predicate on each stale file during that enumeration.
            int count = -toBeDeleted.Count(ProtocolWrapper.SilentlyDelete);
            ClearProcessedBuildRuleCache();
            App.ServedData.currentBuildRules.Clear();
            logger.Log($"Cleaned up {count} other build rules, clearing caches…");
            logger.Log($"{cachePath}");
            Console.WriteLine($"Cleaned up {count} other build rules, clearing caches…");
            Console.WriteLine(cachePath);
            App.ServedData.WriteData();
        }

        #endregion

        #endregion

        #region Skip Unnecessary Delayed Monitors

        /// <summary>
        /// The lock object and the set are static and shared across all ResourceServer instances.
        /// </summary>
        private static readonly object signalMonitorDelayedResourcesLock = new object();
        private static Set<ResourceID> signalMonitorDelayedResources = new Set<ResourceID>();
        /// <summary>
        /// The arguments are days, hours, minutes and seconds, so this is one second.
        /// </summary>
        private static readonly TimeSpan signalMonitorDelay = new TimeSpan(0, 0, 0, 1);

        /// <summary>
        /// Immutable record of one delayed signal: an integer ID, the resource ID and the signal
        /// time.
        /// </summary>
        private sealed class DelayedSignalMonitor
        {
            public readonly int GlobalID;
            public readonly ResourceID ID;
            public readonly DateTime SignalTime;

            public DelayedSignalMonitor(int globalID, ResourceID id, DateTime signalTime) {
                GlobalID = globalID;
                ID = id;
                SignalTime = signalTime;
            }
        }

        #endregion

        /// <summary>
        /// A cached hash with its timestamp and a Validated flag. Empty is one shared instance with
        /// EmptyMD5, timestamp 0 and Validated set to true.
        /// </summary>
        class MD5CacheInfo
        {
            public long Timestamp;
            public MD5 MD5;
            public bool Validated;
            public static readonly MD5CacheInfo Empty = new MD5CacheInfo
            {
                MD5 = MD5.EmptyMD5,
                Timestamp = 0,
                Validated = true
            };
        }

        /// <summary>
        /// Data holder for a packed dependency: whether it is static, its ID, and its MD5 as a
        /// string.
        /// </summary>
        class PackedDependencyInfo
        {
            public bool isStatic;
            public ResourceID id;
            public string md5;
        }
    }
}
