using System;
using System.Collections;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net.NetworkInformation;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using RENNOTIX.Tools.Base;
using RENNOTIX.Tools.Build;
using RENNOTIX.Tools.G2Utility;
using RENNOTIX.Tools.ResourceServerServices;
using RENNOTIX.Tools.Trace;

namespace resourceserver
{
    internal sealed partial class ResourceServer : IResourceServer
    {
        private enum StepOutcome
        {
            ProcessFurther,
            /// <summary>
            /// ShouldWait lets a step pause until outstanding dependency work completes.
            /// </summary>
            ShouldWait,
            NoMoreProcessing
        }

        private async Task<StepOutcome> SetupExtractDynamicDependencies(
            BuildableResourceRequest request
        )
        {
            using (var __ = new ScopeTimer(request.Stats.extractDynamicDependenciesStepTime))
            {
                // An empty file name means the ID could not be mapped. The job is reported as
                // started and then failed immediately so status listeners see a matching start/end
                // pair before finalization.
                if (string.IsNullOrEmpty(request.FileName))
                {
                    var jobInfo = new UpdateJobInfo(
                        JobStatus.Pending,
                        request.resourceId,
                        "",
                        request.Priority
                    );
                    UpdateJobStarted(jobInfo);
                    request.cacheState = CacheState.CacheUnrelatedError;
                    jobInfo.SetStopped(
                        JobStatus.Failed,
                        request.GetRequesterInformation(),
                        "Invalid resource-id",
                        TimeSpan.Zero,
                        request.cacheState
                    );
                    UpdateJobEnded(jobInfo);
                    request.SetSuccess(false, MD5.EmptyMD5, "", "Invalid resource-id");
                    request.BuildState = BuildableResourceRequest.State.ReadyForFinalization;
                    return StepOutcome.ProcessFurther;
                }
                else if (File.Exists(request.FileName))
                {
                    // This step must run only once per request, before any dependencies are
                    // attached.
                    G2Debug.Assert(request.ExistingDependencies == null);
                    // parse any existing sidecar build info file
                    var buildInfoFilePath = protocolWrapper.ConvertResourceIDToFilePath(
                        request.resourceId.CreateBuildInfoResourceID()
                    );
                    try
                    {
                        BuildInfo buildInfo = await BuildInfo
                            .FromFileAsync(buildInfoFilePath)
                            .ConfigureAwait(false);
                        if (buildInfo != null)
                        {
                            // A mismatched ID is only logged and asserted, and the MD5 check below
                            // still runs.
                            if (buildInfo.ResourceVersionID.ID != request.resourceId) {
                                logger.Log(TraceMessage.TraceLevel.Warning, "Build info file {0} inconsistent", buildInfoFilePath);
                                G2Debug.Assert(false);
                            }
                            var md5 = GetResourceMD5(request.resourceId);
                            // Stored dependencies are reused only when the current file checksum
                            // equals the checksum recorded at pack time. Otherwise
                            // ExistingDependencies stays null and the static extraction path below
                            // runs.
                            if (md5 == buildInfo.ResourceVersionID.MD5)
                            {
                                request.ExistingDependencies = buildInfo.Dependencies;
                            }
                            else
                            {
                                logger.Log(
                                    TraceMessage.TraceLevel.Warning,
                                    "Packed resource {0} actual MD5 different from MD5 stored in buildinfo file {1}",
                                    request.resourceId,
                                    buildInfoFilePath
                                );
                            }
                        }
                        // else packed resource but missing buildinfo file? Just pack the resource once more
                    }
                    catch (Exception e)
                    {
                        logger.Log(
                            TraceMessage.TraceLevel.Error,
                            "Failed to read buildinfo file {0}: {1}.\nThis could be caused by an obsolete .buildinfo file. The resource will be repacked/downloaded and a new .buildinfo file written.",
                            buildInfoFilePath,
                            e.Message
                        );
                    }
                    if (request.ExistingDependencies != null)
                    {
                        request.BuildState = BuildableResourceRequest.State.WaitingExistingDependencies;
                        return SetupDependencyExtraction(
                            request,
                            request.ExistingDependencies,
                            waitState: BuildableResourceRequest.State.WaitingExistingDependencies,
                            completeState: BuildableResourceRequest.State.AnalyzeExistingDependencies
                        );
                    }
                }
        
                request.BuildState = BuildableResourceRequest.State.ExtractStaticDependencies;
                return StepOutcome.ProcessFurther;
            }
        }

        public delegate void UpdateQueuedResourceCount(
            int resourceRequestsReceived,
            int resourceRequestsProcessed
        );

        public delegate void UpdateJobStartedHandler(UpdateJobInfo jobInfo);

        public delegate void UpdateJobEndedHandler(UpdateJobInfo jobInfo);

        public enum ECacheConnectionState
        {
            Connected,
            InTransition,
            Disconnected
        }

        public delegate void StatusBarUpdate(string text);

        private void BeginPacking(BuildableResourceRequest request)
        {
            logger.Log(TraceMessage.TraceLevel.Debug, "[STEP] BeginPacking;{0}", request);
        }

        /// <summary>
        /// Async void: exceptions escaping here are not observed by the caller. The request is
        /// re-enqueued only at the end, so an early throw leaves it unqueued.
        /// </summary>
        private async void PackingDone(
            bool succeeded,
            string stdOutput,
            string errOutput,
            string requestFilePath,
            ResourceID buildInfoID,
            string buildInfoFileName,
            string depInfo,
            BuildableResourceRequest request,
            long packStartTime
        )
        {
            // The pack duration is measured in Stopwatch ticks from the timestamp taken when
            // packing began.
            request.Stats.packTime.duration += Stopwatch.GetTimestamp() - packStartTime;
            request.Stats.packCount++;

            using (var packStepScopeTimer = new ScopeTimer(request.Stats.packStepTime))
            {
                string additionalInfo; // additional info string used with GetJobResult command
                string brokenDown;       // breakdown of the status with potentially more info than additioninfo
                logger.Log(TraceMessage.TraceLevel.Debug, "[STEP] PackingDone;{0}", request);
                brokenDown = stdOutput;
                additionalInfo = errOutput;
                // Both outputs are capped at 10 * 1024 * 1024 characters before being stored in
                // job info.
                brokenDown = TrimTextMessageIfLongerThan(brokenDown, 10 * 1024 * 1024); // 10M
                additionalInfo = TrimTextMessageIfLongerThan(additionalInfo, 10 * 1024 * 1024); // 10M
                // this makes sure that if generated, the console output of the packer is UTF-8
                // if only ASCII (0-127), UTF-8 encoding will convert to a text walue of the mesasge
                // that is NOT valid UTF-8 and an error will occur. These always need to be UTF-8
                // to suppost condition which gave errors to begin with.
                additionalInfo = EnsureTextMessageCanBeSerialized(additionalInfo);
                if (succeeded)
                {
                    // The packer may write to a side file. It is moved over the real output path
                    // first so the existence checks below see the final file.
                    if (File.Exists(requestFilePath + ".packer_output"))
                        RetryUtil.MoveFile(
                            requestFilePath + ".packer_output",
                            requestFilePath,
                            logger,
                            1000,
                            5
                        );
                    if (!File.Exists(requestFilePath))
                    {
                        additionalInfo = "PACKER ERROR";
                        brokenDown = "Packer succeeded but output resource does not exist!\n" + brokenDown;
                        succeeded = false;
                    }
                    else if (
                        File.Exists(buildInfoFileName)
                        || File.Exists(buildInfoFileName + ".packer_output")
                    )
                    {
                        additionalInfo = "PACKER ERROR";
                        brokenDown = "Packer succeeded but generated a buildinfo file - this is no longer allowed";
                        succeeded = false;
                    }
                    else
                    {
                        // The cached MD5 is dropped first because the file was just rewritten.
                        // Otherwise the checksum of the previous build could be recorded.
                        InvalidateMD5CacheEntry(request.resourceId);
                        // calling to get MD5 will force recalc if needed
                        var resource_md5 = GetResourceMD5(request.resourceId);
                        if (resource_md5 == MD5.EmptyMD5)
                        {
                            additionalInfo = "Failed to read MD5 of packed resource";
                            brokenDown = "Packer succeeded but the packed file could not be read for MD5 generation";
                            succeeded = false;
                        }
                        else
                        {
                            // Create regular (non-legacy) buildinfo files and send them to the compiled cache.
                            try
                            {
                                // The record pairs this resource's MD5 with each dependency's ID
                                // and MD5. The next build compares against this when deciding to
                                // reuse dependencies.
                                await BuildInfo.ToFileAsync(request.resourceId, resource_md5, request.allDependencies.Values.Select(r => ResourceVersionID.Create(r.resourceId, r.MD5)).ToList(), protocolWrapper.ConvertResourceIDToFilePath(buildInfoID)).ConfigureAwait(false);
                                // The buildinfo file was just written, so any cached MD5 of it is
                                // stale.
                                InvalidateMD5CacheEntry(buildInfoID);
                            }
                            catch (Exception e)
                            {
                                additionalInfo = "Failed to write build info file";
                                brokenDown = e.Message;
                                succeeded = false;
                            }
                        }
                    }

                    // Any failure after the packer reported success removes the output, so no
                    // stale resource is left to match later checks.
                    if (!succeeded)
                    {
                        RetryUtil.DeleteFile(requestFilePath, logger, 1000, 5);
                    }
                }
                else
                {
                    // A failed pack may have left a partial file, so the cached checksum is
                    // discarded.
                    InvalidateMD5CacheEntry(request.resourceId);
                }

                // Try to extract IDLE time from the brokenDown info
                TimeSpan packerIdleTime = new TimeSpan();
                if (!String.IsNullOrEmpty(brokenDown))
                {
                    String[] outputLines = brokenDown.Split(new char[] { '\n', '\r' }, System.StringSplitOptions.RemoveEmptyEntries);

                    foreach (String statLine in outputLines)
                    {
                        const String idlePrefix = "IDLETIME:";
                        // A line such as "IDLETIME:2.5" gives 2.5 s, which is 25,000,000 ticks at
                        // 10^7 ticks per second. If several lines match, the last one wins; lines
                        // that do not parse are skipped.
                        if ((statLine.StartsWith(idlePrefix)) && (Single.TryParse(statLine.Substring(idlePrefix.Length), out var parsedIdleTime)))
                        { 
                            // parsed idle time is in seconds
                            packerIdleTime = new TimeSpan((long)(parsedIdleTime * (10 * 1000 * 1000)));
                        }
                    }
                }
                request.jobInfo.SetStopped(
                succeeded ? JobStatus.Succeeded : JobStatus.Failed,
                depInfo + request.GetRequesterInformation() + brokenDown,
                additionalInfo,
                packerIdleTime,
                request.cacheState);
                UpdateJobEnded(request.jobInfo);
                // Job info is cleared after the end is reported, so a later report cannot reuse
                // it.
                request.jobInfo = null;
                if (succeeded)
                {
                    // recalculate the request md5 so we have it for the resource check code
                    var md5 = GetResourceMD5(request.resourceId);
                    G2Debug.Assert(md5 != MD5.EmptyMD5); // should only happen if HandlePackRequest has a bug
                    request.SetSuccess(true, md5, brokenDown, additionalInfo);
                }
                else
                {
                    request.SetSuccess(false, MD5.EmptyMD5, brokenDown, additionalInfo);
                }

                OnPackRequestCompleted(request);
                request.History = BuildRequestHistory.Packed;
                request.BuildState = BuildableResourceRequest.State.ReadyForFinalization;
                // Finalization happens on the processing loop; this method only hands the request
                // back.
                EnqueueForProcessing(request);
            }
        }
    }

    public class ResourcePriorityQueue<P, V>
    {
        private readonly Comparison<P> comparison;
        private readonly Dictionary<V, int> indexMap = new Dictionary<V, int>();

        private KeyValuePair<P, V>[] items;
        private int capacity;

        private int count;
        private const int DEFAULT_CAPACITY = 16;

        //
        // Constructors
        //

        public ResourcePriorityQueue() : this(DEFAULT_CAPACITY, Comparer<P>.Default) { }

        public ResourcePriorityQueue(int initialCapacity) : this(initialCapacity, Comparer<P>.Default) { }

        public ResourcePriorityQueue(IComparer<P> comparer) : this(DEFAULT_CAPACITY, comparer) { }

        public ResourcePriorityQueue(int initialCapacity, IComparer<P> comparer)
        {
            count = 0;
            comparison = comparer.Compare;
            SetCapacity(initialCapacity);
        }


        //
        // Properties
        //

        // Count
        //
        // Return the number of items in the queue.
        //
        public int Count => count;

        // HeadPriority
        //
        // Return the priority of the item on top of the queue.
        //
        public P HeadPriority
        {
            get
            {
                G2Debug.Assert(count > 0);
                return items[0].Key;
            }
        }

        // Capacity
        //
        // Read or write the capacity of the queue.  The capacity is 
        // the number of items that can be held without incurring
        // an expansion of the underlying array.
        //
        public int Capacity
        {
            get => items.Length;
            set => SetCapacity(value);
        }


        //
        // Methods
        //

        // Clear
        //
        // Remove all items from the queue.  Contingently resets the
        // default capacity of the queue.
        //
        public void Clear()
        {
            count = 0;
            indexMap.Clear();

            SetCapacity(DEFAULT_CAPACITY);
        }

        // Enqueue
        //
        // Add an item to the queue by providing the item value and
        // its priority.  If the underlying array of the queue is
        // filled, it is resized to accomodate at least 1 extra item.
        //
        public void Enqueue(P priority, V value)
        {
            // Growth is by half: 16 becomes 24, then 36, then 54. Capacity is never below 16, so
            // the new size is always strictly larger.
            if (count == capacity)
                SetCapacity(3 * capacity / 2);

            // Values must be unique, because indexMap keeps one index per value. A second enqueue
            // of the same value would overwrite its map entry and break RaisePriority and Dequeue
            // for the first copy.
            G2Debug.Assert(!indexMap.ContainsKey(value));

            BubbleInsertItem(count++, new KeyValuePair<P, V>(priority, value));
        }

        // Dequeue
        //
        // Pop an item off the head of the queue, and return that item's
        // value.
        //
        public V Dequeue()
        {
            G2Debug.Assert(count > 0);

            KeyValuePair<P, V> head = items[0];
            // The last slot is cleared so the array holds no stale reference to the removed entry;
            // count is already one less here, so the loop bounds below exclude it.
            KeyValuePair<P, V> replacement = items[--count];
            items[count] = default(KeyValuePair<P, V>);

            // Bubble the replacement node down
            if (count > 0)
            {
                int emptyLoc = 0;
                // With count > 0 after the decrement, a child at index 1 exists whenever
                // HasChildren(0) is true, so starting at the left child of the root is valid.
                int childLoc = 1;       // must be short-circuited if HasChildren
                                        // is false.  Ok, because count > 1.

                while (HasChildren(emptyLoc))
                {
                    // If we have a right sibling to our left sibling, look right
                    if (HasRightSibling(childLoc) &&
                        comparison(items[childLoc].Key, items[childLoc + 1].Key) < 0)
                        ++childLoc;

                    // If the child is not greater than the node, we're done.
                    if (comparison(items[childLoc].Key, replacement.Key) <= 0)
                        break;

                    // Move the child into the root and move the root down
                    // a level.  Continue running down the tree checking for
                    // a promotion.
                    InsertItem(emptyLoc, items[childLoc]);
                    emptyLoc = childLoc;
                    childLoc = FirstChildIndex(childLoc);
                }

                // Put the replacement into its new location and return
                InsertItem(emptyLoc, replacement);
            }

            // The duplicate is no longer inserted.
            _ = indexMap.Remove(head.Value);

            return head.Value;
        }

        // RaisePriority
        //
        // Reinsert the given value with the given higher priority into queue by bubbling it to its correct position
        public void RaisePriority(P priority, V value)
        {
            // A value that is not queued, such as one already dequeued, is silently ignored.
            // ResourceRequestsQueue relies on this to offer the same request to every queue.
            if (!indexMap.TryGetValue(value, out int index))
            {
                return;
            }
            // Only strictly higher priorities are applied. An equal or lower value returns without
            // change because the item is only bubbled upward, which cannot restore the heap if the
            // priority went down.
            if (comparison(items[index].Key, priority) >= 0)
            {
                return;
            }

            // In place priority raising
            BubbleInsertItem(index, new KeyValuePair<P, V>(priority, value));
        }

        // HELPERS

        // ParentIndex
        //
        // Given the index of an element, return the index of this
        // element's parent.
        //
        private static int ParentIndex(int index) => (index - 1) / 2;

        // FirstChildIndex
        //
        // Given the index of an element, return the index of this
        // element's left child.
        //
        private static int FirstChildIndex(int index) => index * 2 + 1;

        // IsRootIndex
        //
        // Given the index of an element, return true or false
        // indicating whether this element is a root (i.e., without
        // a parent).
        //
        private static bool IsRootIndex(int index) => index == 0;

        // HasChildren
        //
        // Given the index of an element, return true or false
        // indicating whether this element as a left-child.  As the
        // left-child is the first element to fail, it is also the only
        // element that must be checked.
        //
        private bool HasChildren(int index) => FirstChildIndex(index) < count;

        // HasRightSibling
        //
        // If we enterAssign this condition, we're guaranteed to have
        // both a left-child.  We also had better have a starting index
        // that is within the queue's size.
        //
        private bool HasRightSibling(int index) => index < count - 1;

        // InsertItem
        //
        // Atomic operation that simply inserts a copy of the given item into
        // the backing array at the given location, and updates the reverse index into the backing array.
        private void InsertItem(int index, KeyValuePair<P, V> item)
        {
            items[index] = item;
            indexMap[item.Value] = index;
        }

        // BubbleInsertItem
        //
        // The given value is to be inserted into the queue with the
        // given root priority.  Start at the root and bubble downward
        // either inserting or bubbling the root in value downward
        // until a good spot is found.
        //
        private void BubbleInsertItem(int emptyLocation, KeyValuePair<P, V> newItem)
        {
            // This is a max-heap: an item moves up while its parent compares strictly lower, so
            // equal priorities keep the earlier entry above. Each moved parent also has its index
            // map entry rewritten by InsertItem.
            while (!IsRootIndex(emptyLocation) &&
                        comparison(items[ParentIndex(emptyLocation)].Key, newItem.Key) < 0)
            {
                InsertItem(emptyLocation, items[ParentIndex(emptyLocation)]);
                emptyLocation = ParentIndex(emptyLocation);
            }

            InsertItem(emptyLocation, newItem);
        }

        // SetCapacity
        //
        // If the current queue's capacity cannot hold the new value,
        // the underlying array is resized so that it can.
        //
        private void SetCapacity(int newCapacity)
        {
            // Requests below the default are raised to 16. Clear therefore shrinks an enlarged
            // array back to 16 entries.
            if (newCapacity < DEFAULT_CAPACITY)
                newCapacity = DEFAULT_CAPACITY;

            G2Debug.Assert(newCapacity >= count);

            capacity = newCapacity;
            if (items == null)
                items = new KeyValuePair<P, V>[capacity];
            else
                Array.Resize(ref items, newCapacity);
        }

        /// <summary>
        /// Fisher-Yates shuffle: each index is swapped with a uniformly chosen index at or below
        /// it.
        /// </summary>
        private static void Shuffle(List<int> ary, System.Random rng)
        {
            for (int n = ary.Count - 1; n > 0; --n)
            {
                var k = rng.Next(n + 1);
                var temp = ary[n];
                ary[n] = ary[k];
                ary[k] = temp;
            }
        }

        public static void HeapPropertyTest()
        {
            List<int> randomSequence = new List<int>();
            int i;
            for (i = 0; i < 104729; i++)
            {
                randomSequence.Add(i);
            }

            System.Random rng = new System.Random();
            for (i = 0; i < 23; i++)
            {
                Shuffle(randomSequence, rng);

                ResourcePriorityQueue<int, int> pq = new ResourcePriorityQueue<int, int>();
                foreach (int priority in randomSequence)
                {
                    pq.Enqueue(priority, priority);
                }

                // Check that the dequeued priorities are descending (in the reverse order of the ints)
                int prev = 104729;
                while (pq.Count > 0)
                {
                    int cur = pq.Dequeue();
                    G2Debug.Assert(cur == prev - 1);
                    prev = cur;
                }
                G2Debug.Assert(prev == 0);
            }
            Console.WriteLine("Test 1 completed");

            //////////////////////////////////
            // Test 2: the prioritized order was shuffled with the RaisePriority invocations
            for (i = 0; i < 23; i++)
            {
                Shuffle(randomSequence, rng);

                ResourcePriorityQueue<int, int> pq = new ResourcePriorityQueue<int, int>();
                foreach (int priority in randomSequence)
                {
                    pq.Enqueue(priority, priority);
                }

                // Re-arange the priority of all the elements by raising them in the reverse order of their prioritized one in a shuffled order
                foreach (int priority in randomSequence)
                {
                    // Example: priority 0 is raised to 209457 and priority 104728 to 104729. This
                    // reverses the order, and every new value exceeds the old one, so every raise
                    // is applied.
                    pq.RaisePriority(104729 + (104729 - priority - 1), priority);
                }

                // Check that the dequeued priorities are ascending (the original order of the ints)
                int prev = -1;
                while (pq.Count > 0)
                {
                    int cur = pq.Dequeue();
                    G2Debug.Assert(cur == prev + 1);
                    prev = cur;
                }
                G2Debug.Assert(prev == 104728);
            }
            Console.WriteLine("Test 2 completed");
        }
    }

    // Atomic container of pending/processing requests.
    // It is equivalent to a mutex protected array of priority queues ordered from specific to generic configurable requests.
    internal class ResourceRequestsQueue
    {
        public ResourceRequestsQueue(int queueCount)
        {
            // Each queue needs its own bit in the 64-bit dequeue mask, so at most 63 queues are
            // allowed.
            G2Debug.Assert(queueCount < sizeof(ulong) * 8);
            queues = new ResourcePriorityQueue<long, BuildableResourceRequest>[queueCount];
            for (var i = 0; i < queueCount; i++)
            {
                queues[i] = new ResourcePriorityQueue<long, BuildableResourceRequest>();
            }
        }

        public void AtomicEnqueue(int queueIndex, long priority, BuildableResourceRequest request)
        {
            lock (insertionsAndRemovals)
            {
                queues[queueIndex].Enqueue(priority, request);
            }
        }

        public BuildableResourceRequest AtomicDequeue(ulong queueMask, out int sourceQueue)
        {
            lock (insertionsAndRemovals)
            {
                // Starting below every real priority means the first eligible non-empty queue is
                // always taken. A later queue only wins with a strictly higher head priority, so
                // on ties the lowest index wins.
                var headPriority = long.MinValue;
                sourceQueue = -1;
                for (var i = 0; i < queues.Length; i++)
                {
                    // Find the non-empty queue with the highest head priority
                    if (MaskBitIsSet(queueMask, i) && queues[i].Count != 0)
                    {
                        var p = queues[i].HeadPriority;
                        if (p > headPriority)
                        {
                            sourceQueue = i;
                            headPriority = p;
                        }
                    }
                }
                // When no masked queue holds anything, null is returned and sourceQueue stays -1.
                return (sourceQueue == -1) ? null : queues[sourceQueue].Dequeue();
            }
        }

        public void AtomicUpdatePriority(long newPriority, BuildableResourceRequest request)
        {
            lock (insertionsAndRemovals)
            {
                // The request is raised in whichever queue holds it; the other queues ignore it
                // because it is not in their index map.
                foreach (var q in queues)
                {
                    q.RaisePriority(newPriority, request);
                }
            }
        }

        public override string ToString()
        {
            var result = new StringBuilder();
            for (var i = 0; i < queues.Length; i++)
                result.AppendFormat("Q{0}:{1,-3} ", i, queues[i].Count);
            return result.ToString();
        }

        private readonly ResourcePriorityQueue<long, BuildableResourceRequest>[] queues;

        /// <summary>
        /// Example: for i = 3 the mask must contain 0b1000.
        /// </summary>
        private static bool MaskBitIsSet(ulong mask, int i) => (mask & (1UL << i)) == (1UL << i);

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private readonly object insertionsAndRemovals = new object();
    }

    class RetryUtil
    {
        public static bool MoveFile(string sourceFilename, string targetFilename, Logger logger, int msDelay = 1000, uint retries = 1)
        {
            G2Debug.Assert(logger != null);
            // The loop runs retries + 1 times. The default of 1 gives two attempts, and the
            // callers' value of 5 gives six attempts with 1000 ms sleeps, blocking the calling
            // thread for up to about 6 s. Only IOException is retried; other exceptions propagate
            // at once.
            for (int i = 0; i <= retries; i++)
            {
                try
                {
                    File.Move(sourceFilename, targetFilename);
                    return true;
                }
                catch (IOException ioe)
                {
                    logger.Log(TraceMessage.TraceLevel.Error, "[WARNING] unable to move {0} to {1} due to exception: {2}",
                        sourceFilename, targetFilename, ioe);
                    System.Threading.Thread.Sleep(msDelay);
                }
            }
            return false;
        }

        public static bool DeleteFile(string filename, Logger logger, int msDelay = 1000, uint retries = 1)
        {
            G2Debug.Assert(logger != null);
            for (int i = 0; i <= retries; i++)
            {
                try
                {
                    File.Delete(filename);
                    return true;
                }
                catch (IOException ioe)
                {
                    logger.Log(TraceMessage.TraceLevel.Error, "[WARNING] unable to delete {0} due to exception: {1}",
                        filename, ioe);
                    System.Threading.Thread.Sleep(msDelay);
                }
            }
            return false;
        }

        public static bool SetLastWriteTime(string filename, DateTime lastWriteTime, Logger logger, int msDelay = 1000, uint retries = 1)
        {
            G2Debug.Assert(logger != null);
            for (int i = 0; i <= retries; i++)
            {
                try
                {
                    File.SetLastWriteTime(filename, lastWriteTime);
                    return true;
                }
                catch (IOException ioe)
                {
                    logger.Log(TraceMessage.TraceLevel.Error, "[WARNING] unable to set write time for {0} due to exception: {1}",
                        filename, ioe);
                    System.Threading.Thread.Sleep(msDelay);
                }
            }
            return false;
        }
    }
}
