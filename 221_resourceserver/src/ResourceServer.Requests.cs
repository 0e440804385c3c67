/*
 * Handles typed user commands, writes resource dependency graphs, and schedules resource build
 * requests onto worker threads. Commands are matched against a regex with named groups, and the
 * first group that succeeded picks the action. Requests live in the shared `requests` map, guarded
 * by `requestsLock`; lookups take a read lock, and creation is double-checked under an upgradeable
 * lock. Buildable requests wait in `requestsQueue` until `StartRequestIfPossible` finds throttling
 * room. It then moves one request into `workQueue` and releases `workSemaphore`, and a worker
 * thread dequeues it and runs one state-machine step in `Process`. A step returning ProcessFurther
 * puts the request back through `EnqueueForProcessing`, and `JoinWorkerThreads` ends the loop
 * through `shutdownEvent`.
 */
using System.Threading;
using System.Threading.Tasks;
using System.IO;
using System.Net.Mail;
using System.Speech.Synthesis;

using RENNOTIX.Tools.Base;
using RENNOTIX.Tools.Build;
using RENNOTIX.Tools.G2Utility;
using RENNOTIX.Tools.Trace;

using System;
using System.Collections.Concurrent;
using System.Diagnostics;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using System.Windows.Forms;


namespace resourceserver
{
    // this class is not reusable/intended to be shared by other projects, so it is marked internal. 
    internal sealed partial class ResourceServer : IResourceServer
    {
        /// <summary>
        /// The group checks run in a fixed order, and each branch returns, so only one action runs
        /// per command. Parse failures from ulong.Parse, Enum.Parse or bool.Parse are caught by the
        /// outer catch and traced as warnings. Text that matches no group ends at the
        /// unknown-command warning.
        /// </summary>
        public void ExecuteUserCommand(string command)
        {
            // A null or empty command returns silently, without any trace.
            if (command.IsNullOrEmpty()) 
                return;

            var match = userCommandsRegex.Match(command.Trim());

            const string tag = USER_COMMAND_TAG;

            try
            {
                // build: loads the resource through a DummyResourceRequester with an empty second
                // ResourceID, the same LoadResource call that rebuild and depgraph make.
                if (match.Groups["build"].Success)
                {
                    var idStr = match.Groups["id"].Value;
                    if (ResourceID.IsValidResourceID(idStr))
                    {
                        // this is a Resource Build Request from user interface
                        var id = new ResourceID(idStr);
                        LoadResource(new DummyResourceRequester(), id, new ResourceID(), -1, -1, null);
                    }
                    else
                    {
                        // invalid resource, we report the error but do nothing else, as we are in no user's thread to provide meaningful feedback
                        tag.TraceError("invalid resource id/command: {0}", command);
                        bq("invalid resource id/command: " + command);

                        // The speech runs on a pool task, so the command caller does not block
                        // while the phrase is spoken.
                        Task.Run(delegate
                        {
                            var synth = new SpeechSynthesizer();
                            synth.Speak("invalid resource id or command, you moron!");
                        });
                    }
                        
                    return;
                }
                // rebuild: ClearResource runs first, so the output files are deleted and any
                // existing request is marked out of date before LoadResource asks for the resource
                // again.
                if (match.Groups["rebuild"].Success)
                {
                    var idStr = match.Groups["id"].Value;
                    if (ResourceID.IsValidResourceID(idStr))
                    {
                        var id = new ResourceID(idStr);
                        ClearResource(id);
                        LoadResource(new DummyResourceRequester(), id, new ResourceID(), -1, -1, null);
                    }
                    else
                        tag.TraceError("invalid resource id: {0}", idStr);
                    return;
                } 
                // break: clears the resource, then starts the build rule's command line directly
                // instead of going through the worker threads.
                if (match.Groups["break"].Success)
                {
                    var idStr = match.Groups["id"].Value;
                    if (ResourceID.IsValidResourceID(idStr))
                    {
                        var id = new ResourceID(idStr);
                        ClearResource(id);
                        var buildRule = BuildManager.Instance.GetBuildRuleFromTarget(id);
                        if (buildRule != null)
                        {
                            var buildCommandLine = buildRule.GetBuildCommandLine(id);
                            // The text before the first space is taken as the executable, and the
                            // extra arguments go in front of the rest. For example, "tool.exe in
                            // out" starts "tool.exe" with "-ao BreakOnStartup true in out". A
                            // command line with no space launches nothing.
                            var outputIndex = buildCommandLine.IndexOf(' ');
                            var fileName = string.Empty;
                            if (outputIndex != -1)
                            {
                                fileName = buildCommandLine.Substring(0, outputIndex);

                                string arguments = "-ao BreakOnStartup true " + buildCommandLine.Substring(outputIndex + 1);
                                try
                                {
                                    System.Diagnostics.Process.Start(fileName, arguments);
                                }
                                catch (Exception e)
                                {

                                }
                            }

                        }
                    }
                    else
                        tag.TraceError("invalid resource id: {0}", idStr);
                    return;
                } 
                // clear validates through the constructed id's IsValid rather than the static
                // string check that the other branches use.
                if (match.Groups["clear"].Success)
                {
                    var id = new ResourceID(match.Groups["id"].Value);
                    if (id.IsValid) 
                        ClearResource(id);
                    else
                        tag.TraceError("invalid resource id: {0}", id);
                    return;
                } 
                // resolve: hex64 is parsed as hexadecimal, so "00000000000000FF" becomes 255, and
                // is then mapped back to a ResourceID. MessageBox.Show blocks the calling thread
                // until the box is dismissed. The trace line repeats the value so it can be
                // copied.
                if (match.Groups["resolve"].Success)
                {
                    var hexStr = match.Groups["hex64"].Value;
                    var hex = ulong.Parse(hexStr, NumberStyles.HexNumber, CultureInfo.InvariantCulture);
                    var rrid = RuntimeResourceID.FromULong(hex);
                    var id = ResourceIDFromRuntimeResourceID(rrid);
                    // An empty ResourceID means the runtime id is not known to the resolver, and
                    // only the "unknown" box is shown.
                    if (!id.IsEmpty)
                    {
                        MessageBox.Show(string.Format("{0}\n{1}\n(you can copy it from the trace viewer)", rrid, id), RESOURCE_SERVER_CHANNEL, MessageBoxButtons.OK, MessageBoxIcon.Information);
                        tag.TraceInfo("{0:X16} = {1}", rrid.AsULong, id);
                    }
                    else
                        MessageBox.Show(string.Format("unknown {0}", rrid), RESOURCE_SERVER_CHANNEL, MessageBoxButtons.OK, MessageBoxIcon.Information);
                    
                        
                    return;
                } 
                // hash: computes the runtime id from the text, but shows and traces it only when
                // the text is a valid ResourceID.
                if (match.Groups["hash"].Success)
                {
                    var idStr = match.Groups["id"].Value;
                    var id = new ResourceID(idStr);
                    var hex = RuntimeResourceIDFromResourceID(id);
                    if (ResourceID.IsValidResourceID(idStr))
                    {
                        MessageBox.Show(string.Format("{0}\n{1}\n(you can copy it from the trace viewer)", id, hex), RESOURCE_SERVER_CHANNEL, MessageBoxButtons.OK, MessageBoxIcon.Information);
                        tag.TraceInfo("{1} = {0:X16}", hex.AsULong, id);
                    }
                    else
                        tag.TraceError("invalid resource id: {0}", idStr);
                    return;
                }         
                if (match.Groups["flush"].Success)
                {
                    resolver.Flush();
                    return;
                }
                if (match.Groups["loglevel"].Success)
                {
                    // The level name is matched case-insensitively, so "warning" and "Warning"
                    // both parse. An unknown name throws and is reported by the outer catch.
                    settings.logFileLevel = (TraceMessage.TraceLevel)Enum.Parse(typeof(TraceMessage.TraceLevel), (match.Groups["level"].Value), true);
                    bq("logFileLevel: " + settings.logFileLevel);
                    return;
                }

                if (match.Groups["cache"].Success)
                {
                    // Upload is forced off whatever the command says; only download follows the
                    // parsed bool, which bool.Parse accepts as "true" or "false" in any case.
                    settings.enableCacheUpload = false; // always false
                    settings.enableCacheDownload = bool.Parse(match.Groups["bool"].Value);
                    tag.TraceInfo("enableCacheUpload = {0}, enabledCacheDownload = {1}", settings.enableCacheUpload, settings.enableCacheDownload);
                    return;
                }

                if (match.Groups["print"].Success)
                {
                    // Without a state group the filter stays null, and PrintRequests lists every
                    // buildable request.
                    BuildableResourceRequest.State? state = null;
                    if (match.Groups["state"].Success)
                        state = (BuildableResourceRequest.State)Enum.Parse(typeof(BuildableResourceRequest.State), match.Groups["state"].Value, true);
                    PrintRequests(state);
                    return;
                }

                if (match.Groups["cachestats"].Success)
                {
                    tag.TraceInfo("[CACHE STATS] {0}", cacheStats);
                    // Only the first line of the statistics text is passed on here; the full text
                    // goes to the trace.
                    bq("cache stats: " + cacheStats.ToString().Split('\n')[0]);
                    return;
                }

                if (match.Groups["depgraph"].Success)
                {
                    var rootIdStr = match.Groups["rootid"].Value;
                    var idStr = match.Groups["resid"].Value;
                    // Both ids must be valid, otherwise the branch returns without any message.
                    if (ResourceID.IsValidResourceID(idStr) && ResourceID.IsValidResourceID(rootIdStr))
                    {
                        var id = new ResourceID(idStr);
                        var rootId = new ResourceID(rootIdStr);
                        var requester = new DependencyWalkerResourceRequester(id, 2);
                        bq("gathering dependencies");

                        
                        // Empties the request map, so the lookups that follow find none of the
                        // requests registered before this point.
                        AtomicUnregisterAllRequests();

                        // The root is loaded before the target id, both through the same walker
                        // requester.
                        LoadResource(requester, rootId, new ResourceID(), -1, -1, null);
                        LoadResource(requester, id, new ResourceID(), -1, -1, null);

                        
                    }
                    return;
                }

                tag.TraceWarning("unknown command: {0}", command);
            }
            catch (Exception e)
            {
                tag.TraceWarning("exception while executing command: {0} exception: {1}", command, e);
                bq("exception executing: " + command);
            }
        }


        /// <summary>
        /// Writes one DOT edge line with both ids quoted, for example "a" -&gt; "b"; and flushes
        /// after every edge.
        /// </summary>
        void OutputResourceDependency(ResourceID parent, ResourceID child, StreamWriter stream)
        {
            var builder = new StringBuilder();
            builder.Append('\"');
            builder.Append(parent);
            builder.Append('\"');
            builder.Append(" -> ");
            builder.Append('\"');
            builder.Append(child);
            builder.Append('\"');
            builder.Append(';'); 

            stream.WriteLine(builder.ToString());
            stream.Flush();
        }

        void OutputResourceDependencies(ResourceRequest req, StreamWriter stream)
        {
            // Edges point from the request to each request in its dependencyFor list, then to each
            // in its packingDependencyFor list.
            foreach (var child in req.dependencyFor)
                OutputResourceDependency(req.resourceId, child.resourceId, stream);

            foreach (var pchild in req.packingDependencyFor)
                OutputResourceDependency(req.resourceId, pchild.resourceId, stream);
        }

        /// <summary>
        /// Depth-first walk from id through dependencyFor and packingDependencyFor, using only
        /// requests already registered in the map. The HashSet keeps each request once, so a
        /// request reached by two paths produces its edges once.
        /// </summary>
        void CollectResourcesRecursive(ResourceID id, HashSet<ResourceRequest> dependencies)
        {
            var req = AtomicFindExistingRequest(id);

            dependencies.Add(req);

            foreach (var child in req.dependencyFor)
                CollectResourcesRecursive(child.resourceId, dependencies);

            foreach (var pchild in req.packingDependencyFor)
                CollectResourcesRecursive(pchild.resourceId, dependencies);

        }

        /// <summary>
        /// Collects the reachable requests, writes them as a DOT digraph of boxes laid out left to
        /// right, then renders a PNG with the dot tool from the project's Tools folder.
        /// </summary>
        public void OutputDependencyGraph(ResourceID id, string fileName)
        {
            var dependenciesSet = new HashSet<ResourceRequest>();

            CollectResourcesRecursive(id, dependenciesSet);

            bq("outputting dependencies");

            // The using block closes the file before dot is started, so dot reads the complete
            // graph.
            using (var stream = new StreamWriter(fileName))
            {
                stream.WriteLine("digraph dependencies {");
                stream.WriteLine("node [shape = box];");
                stream.WriteLine("rankdir=LR;");

                stream.Flush();
                foreach (var item in dependenciesSet)
                    OutputResourceDependencies(item, stream);

                stream.WriteLine("}");
                stream.Flush();
            }

            bq("generating dependency graph");

            try
            {
                string graphviz = Path.Combine(ProjectPath.Path, @"Tools\graphviz\bin\dot.exe");

                var proc = new System.Diagnostics.Process();
                // The file name is quoted so paths with spaces survive. With -O, dot writes its
                // output beside the input with ".png" appended, which is the name opened after
                // WaitForExit.
                proc.StartInfo.Arguments = "\"" + fileName + "\" -O -T png";
                proc.StartInfo.FileName = graphviz;
                proc.StartInfo.RedirectStandardOutput = true;
                proc.StartInfo.CreateNoWindow = true;
                proc.StartInfo.UseShellExecute = false;

                proc.Start();
                proc.WaitForExit();
                System.Diagnostics.Process.Start(fileName + ".png");
                bq("finished generating dependency graph");
            }
            catch (Exception e)
            {
                // A missing dot.exe or a failure to open the PNG ends up here and is only traced.
                USER_COMMAND_TAG.TraceWarning("exception while running graphviz: {0}", e);
                bq("exception while running graphviz");
            }
        }

        /// <summary>
        /// Deletes the resource's output file and its build-info file, then marks any registered
        /// request for the id as out of date.
        /// </summary>
        public void ClearResource(ResourceID id)
        {
            // delete file

            try
            {
                File.Delete(ProtocolWrapper.ConvertResourceIDToFilePath(id));
                File.Delete(ProtocolWrapper.ConvertResourceIDToFilePath(id.CreateBuildInfoResourceID()));
            }
            catch (Exception e)
            {
            }

            // check if there is a request for this resource
            var request = AtomicFindExistingRequest(id);
            request?.MakeOutOfDate(this);
        }

        public void PrintOutstandingRequests()
        {
            PrintRequests(null);
        }

        /// <summary>
        /// Holds the read lock for the whole loop. Non-buildable requests are skipped, and a null
        /// state lists every buildable request.
        /// </summary>
        void PrintRequests(BuildableResourceRequest.State? state)       // no more nesting of lock allowed down this callstack path
        {
            using (requestsLock.ReadLock())
            {
                foreach (var req in requests.Values)
                {
                    var brequest = req as BuildableResourceRequest;
                    if (brequest == null)
                        continue;
                    if (state.HasValue && brequest.BuildState != state.Value)
                        continue;

                    logger.Log(TraceMessage.TraceLevel.Information, "PRINT: {0}", req);
                }
            }
        }

        /// <summary>
        /// Reads requests without taking requestsLock, so it relies on its caller for
        /// synchronization.
        /// </summary>
        List<ResourceRequest>  GetRequestsInState(BuildableResourceRequest.State state)   // because of the lock, to avoid nested lock, I made this private and take a state, with this we can get rid of all similar function we have atm here
        {
            var brequests = new List<ResourceRequest>();
            foreach (var req in requests.Values)
            {
                if (req is BuildableResourceRequest && (req as BuildableResourceRequest).BuildState == state)
                    brequests.Add(req);
            }
            return brequests;
        }

        /// <summary>
        /// Goes through GetRequestsInState and so takes no lock either.
        /// </summary>
        List <ResourceRequest> RequestsBeingPacked
        {
            get
            {
                return GetRequestsInState(BuildableResourceRequest.State.BeingPacked);
            }
        }

        /// <summary>
        /// Flushes the logger first, so the log file read back holds every line logged so far.
        /// </summary>
        void SendMail(string format, params object[] arguments)
        {
            logger.Flush();

            string log;
            try
            {
                // Sharing ReadWrite and Delete lets the file be opened even while another handle
                // still has it open for writing.
                using (var stream = File.Open(settings.logFileName, FileMode.Open, FileAccess.Read, FileShare.ReadWrite | FileShare.Delete))
                using (var reader = new StreamReader(stream))
                {
                    log = "\nLOG:\n" + reader.ReadToEnd();
                    reader.Close();
                    stream.Close();
                }
            }
            catch (Exception e)
            {
                // A log that cannot be read leaves the body without a log section; the mail is
                // still sent.
                log = "";
            }
            try
            {
                // A format string that does not fit its arguments throws here and is logged by the
                // catch below, so no mail is sent.
                var subject = string.Format(format, arguments);
                var body =
                    "Time: " + DateTime.Now +
                    "\nMachine: " + Environment.MachineName + 
                    "\nUser: " + Environment.UserName +
                    "\nStatus String: " + StatusString +
                    "\nThrottling: " + throttling.ToString() +
                    "\nMessage: " + subject +
                    "\n" + log;
                new SmtpClient("mail.company.example").Send(new MailMessage("resourceserver@company.example", "build.admin@company.example", subject, body));
            }
            catch (Exception e)
            {
                logger.Log(TraceMessage.TraceLevel.Error, "exception thrown while sending mail report: {0}", e.ToString());
            }
        }

        /// <summary>
        /// Combines the text forms of the request queue and the throttling state; it is also
        /// written into mail bodies.
        /// </summary>
        public string StatusString => $"{requestsQueue} {throttling}";


        #region Threads
 

        /// <summary>
        /// Each semaphore signal processes exactly one request. WaitAny returns the lowest signaled
        /// index, so a worker keeps taking queued work while the semaphore has count, even after
        /// shutdown is set.
        /// </summary>
        void ResourceRequestWorkerThread()
        {
            var doWork = true;
            while (doWork)
            {
                var newRequest = WaitForBuildRequest();

                if (newRequest)
                    ProcessHighestPriorityBuildRequest();
                else
                {
                    doWork = false;
                    logger.Log(TraceMessage.TraceLevel.Information, "[INFO] shutting down worker thread {0}", Thread.CurrentThread.Name);
                }
            }
        }

        void StartWorkerThreads()
        {
            logger.Log(TraceMessage.TraceLevel.Information, "[INFO] Starting {0} Worker Thread(s)", settings.numberOfWorkerThreads);
            // Starts one named worker per configured count; a count of zero starts none.
            for (var i = 0; i < settings.numberOfWorkerThreads; i++)
            {
                var workerThread = new Thread(ResourceRequestWorkerThread) {Name = $"ResourceRequestWorker{i}"};
                workerThread.Start();
                workerThreads.Add(workerThread);
            }
        }

        /// <summary>
        /// Signals shutdown, waits for every worker to leave its loop, and only then disposes the
        /// logger, so the workers' last log lines are written.
        /// </summary>
        public void JoinWorkerThreads()
        {
            shutdownEvent.Set();
            foreach (var w in workerThreads)
                w.Join();

            logger.Dispose();
        }
        #endregion Threads


        #region Request

        
        public void AtomicUnregisterRequest(ResourceID request)
        {
            using (requestsLock.WriteLock())
                requests.Remove(request);
        }

        public void AtomicUnregisterAllRequests()
        {
            using (requestsLock.WriteLock())
                requests.Clear();
        }

        /// <summary>
        /// Returns null when no request is registered for the id.
        /// </summary>
        ResourceRequest AtomicFindExistingRequest(ResourceID resourceId)
        {
            ResourceRequest existingRequest;
            using (requestsLock.ReadLock())
                requests.TryGetValue(resourceId, out existingRequest);
            return existingRequest;
        }

        /// <summary>
        /// Builds a request without registering it. A build rule gives a BuildableResourceRequest
        /// and sets isNewBuildRequest. A derived id with no rule gives a leaf with an empty MD5 and
        /// a warning. Any other id gives a leaf that reads its root's file path.
        /// </summary>
        ResourceRequest CreateNewRequest(ResourceID resourceId, int basePriority, out bool isNewBuildRequest)
        {
            // The id is lower-cased, so "A/B" and "a/b" produce requests with the same key.
            resourceId = new ResourceID(resourceId.ToString().ToLowerInvariant());

            RecordForResolution(resourceId);

            var rule = BuildManager.Instance.GetBuildRuleFromTarget(resourceId);
            if (rule != null)
            {
                isNewBuildRequest = true;
                return new BuildableResourceRequest(resourceId, rule, basePriority);
            }
            isNewBuildRequest = false;
            
            if (resourceId.IsDerived)
            {
                logger.Log(TraceMessage.TraceLevel.Warning, "Derived resource with no matching build rule: {0}", resourceId);
                return new LeafResourceRequest(resourceId, protocolWrapper.ConvertResourceIDToFilePath(resourceId), MD5.EmptyMD5);
            }

            var root = resourceId.Root;
            // A sub-resource (id differs from its Root) still points at the root's file, but the
            // MD5 comes from the sub-resource id.
            if (root != resourceId)
                logger.Log(TraceMessage.TraceLevel.Warning, "Resource request of non-derived sub-resource : {0} (unnecessary, and slows down build system)", resourceId);

            return new LeafResourceRequest(resourceId, protocolWrapper.ConvertResourceIDToFilePath(root), GetResourceMD5(resourceId));
        }

        /// <summary>
        /// Double-checked creation. The fast path uses a read lock, and the request is then built
        /// with no lock held, since CreateNewRequest may hash files. The map is rechecked under the
        /// upgradeable lock because another thread may have added the same id in between.
        /// </summary>
        ResourceRequest AtomicFindExistingRequestOrCreateNew(ResourceID resourceId, int basePriority, out bool isNewBuildRequest)
        {
            ResourceRequest          existingRequest;
            using (requestsLock.ReadLock())
                if (requests.TryGetValue(resourceId, out existingRequest))
                {
                    isNewBuildRequest = false;
                    return existingRequest;
                }

            var            newRequest    = CreateNewRequest(resourceId, basePriority, out isNewBuildRequest); 

            using (requestsLock.UpgradeableReadLock())
            {
                // The losing thread drops its new request and reports isNewBuildRequest false, so
                // only the thread that inserted schedules the build.
                if (requests.TryGetValue(resourceId, out existingRequest))  // recheck
                {
                    isNewBuildRequest = false;

                    return existingRequest;
                }
                    
                using (requestsLock.WriteLock())
                    requests.Add(newRequest.resourceId, newRequest);
                    

                return newRequest;
            }

        }

        private void OnRequestEnqueued(ResourceRequest request)
        {
            StartRequestIfPossible();
        }

        /// <summary>
        /// Moves at most one request per call from requestsQueue into workQueue. Under the
        /// throttling lock, AtomicDequeue picks a request allowed by the availability mask; queueID
        /// -1 means nothing can start.
        /// </summary>
        private void StartRequestIfPossible()
        {
            BuildableResourceRequest request;
            ulong qav;
            int queueID;
            string desc;
            lock (throttling)
            {
                qav = throttling.QueueAvailability;
                request = requestsQueue.AtomicDequeue(qav, out queueID);   // this is the request I am going to work on
                // Queue 0 claims no packer, queue 1 claims slot -1, and higher queues claim packer
                // queueID - 2. For example, queueID 5 claims packer 3 and logs "N3".
                switch (queueID)
                {
                    case -1:
                        return;
                    case 0:     // tree
                        desc = "T";
                        break;
                    case 1:
                        throttling.ClaimPacker(-1);
                        desc = "P";
                        break;
                    default:
                        {
                            var packerID = queueID - 2;
                            throttling.ClaimPacker(packerID);
                            desc = $"N{packerID}";
                        }
                        break;
                }
            }
            
            G2Debug.Assert(request != null);

            // One semaphore release per enqueued item wakes exactly one worker for this request.
            lock (workQueue)
                workQueue.Enqueue(request.QueuesPriority, request);
            workSemaphore.Release();
            logger.Log(TraceMessage.TraceLevel.Information, "[STEP] {1} ->;{0}", request, desc);
        }

        /// <summary>
        /// Frees the packer slot the request held, then tries to start another request with the
        /// space freed.
        /// </summary>
        private void OnPackRequestCompleted(BuildableResourceRequest request)
        {
            lock (throttling)
                throttling.ReleasePacker(request.NonReentrantPersistentPackerID);
            
            // after updating availability, we may be able to do more work
            StartRequestIfPossible();
            logger.Log(TraceMessage.TraceLevel.Information, "[THROTTLE] Complete();{0}", request);
        }


        /// <summary>
        /// While a pack waits, its slot -1 claim is released so another pack can start. The
        /// timestamp is kept for OnPackRequestResumed.
        /// </summary>
        private void OnPackRequestOnHold(BuildableResourceRequest request)
        {
            G2Debug.Assert(request.BuildState == BuildableResourceRequest.State.BeingPacked);

            request.onHoldStartTime = Stopwatch.GetTimestamp();
            request.jobInfo.OnHold();

            lock (throttling)
                throttling.ReleasePacker(-1);

            // after updating availability, we may be able to do more work
            StartRequestIfPossible();
            logger.Log(TraceMessage.TraceLevel.Information, "[THROTTLE] Inactive();{0}", request);
        }

        private void OnPackRequestResumed(BuildableResourceRequest request)
        {
            G2Debug.Assert(request.BuildState == BuildableResourceRequest.State.BeingPacked);

            G2Debug.Assert(request.jobInfo != null,                                                   "a packer have returned without waiting for async load resource calls to complete! fix the packer!");

            // Resuming claims slot -1 again without checking availability.
            request.jobInfo.Resume();

            lock (throttling)
                throttling.ClaimPacker(-1);
            
            logger.Log(TraceMessage.TraceLevel.Information, "[THROTTLE] Active();{0}", request);

            // The wait time is added in Stopwatch ticks, not milliseconds.
            request.Stats.onHoldTime.duration += Stopwatch.GetTimestamp() - request.onHoldStartTime;
            request.Stats.onHoldCount++;
            request.onHoldStartTime = 0;
        }

        private void OnRequestReceived()
        {
            stats.NewRequestReceived();
            

            // Interlocked.Increment makes the count safe when it runs on several threads at once.
            bp(Interlocked.Increment(ref resourceRequestsReceived), resourceRequestsProcessed);
        }

        static string TimeSpanToString(TimeSpan timespan)
        {
            // Formats as days:hours:minutes:seconds:milliseconds; 1 day 2 h 3 min 4 s 5 ms gives
            // "01:02:03:04:005".
            return string.Format("{0:00}:{1:00}:{2:00}:{3:00}:{4:000}", timespan.Days, timespan.Hours, timespan.Minutes, timespan.Seconds, timespan.Milliseconds);
        }

        private void OnRequestFullfilled(ResourceRequest request, ResourceRequester requester)
        {
            var requestsFulfilled = stats.NewRequestFulfilled();

            // Each requester is answered once; the assert catches a second answer.
            G2Debug.Assert(!requester.AnswerTime.HasValue);
            requester.AnswerTime = DateTime.Now;
            var timespan = requester.AnswerTime.Value - requester.CreationTime;
            lock (stats)
                stats.TotalTimeToFullfillRequests += timespan;

            bp(resourceRequestsReceived, Interlocked.Increment(ref resourceRequestsProcessed));

            var r = request as BuildableResourceRequest;
            // Leaf requests stop here after the counters; only buildable ones get the detailed
            // STATS line.
            if (r == null) return;

            // The average is the total milliseconds divided by the fulfilled count; 3000 ms over 4
            // requests logs 750.0.
            logger.Log(TraceMessage.TraceLevel.Information, "[STATS] {6}; ServingTime:{0}; History:{1,-11}; Success:{8,-9}; [done {2,-5} out of {3,-5} in aggregated {4}, average time to complete: {5:0.0}ms]; from pid:{7,-6}",
                TimeSpanToString(timespan),
                r.History,
                requestsFulfilled, stats.RequestsReceived, TimeSpanToString(stats.TotalTimeToFullfillRequests),
                stats.TotalTimeToFullfillRequests.TotalMilliseconds / requestsFulfilled,
                request,
                requester.RequesterInfo,
                r.Succeeded == true ? "succeeded" : "failed");
        }

      
        private bool WaitForBuildRequest()
        {
            // The semaphore comes first in the array, so when both handles are signaled the work
            // wins.
            var index = WaitHandle.WaitAny(new WaitHandle[] { workSemaphore, shutdownEvent });
            return index == 0;  // work semaphore signaled = action to do, else the shutdownEvent was signaled
        }


        private void ProcessHighestPriorityBuildRequest()
        {
            BuildableResourceRequest resourceRequest;
            lock (workQueue)
                resourceRequest = workQueue.Dequeue();

            // The logged letter follows the state: ReadyForPacking with a packer id gives "C",
            // ReadyForPacking without one gives "P", and any other state gives "T".
            logger.Log(TraceMessage.TraceLevel.Information, "[STEP] {1} ->;{0}", resourceRequest, resourceRequest.BuildState == BuildableResourceRequest.State.ReadyForPacking ? resourceRequest.NonReentrantPersistentPackerID != -1 ? "C" : "P" : "T");
            Process(resourceRequest);
        }


        // this will dispatch the request to the correct queue according to its new state
        private void EnqueueForProcessing(BuildableResourceRequest request)
        {
            G2Debug.Assert(request.IsQueued);

            int queueId;
            string queueName;
            // Queue choice mirrors StartRequestIfPossible. A pack with a persistent packer goes to
            // its own PackQueueID, any other pack goes to queue 1, and every non-pack step goes to
            // queue 0.
            if (request.BuildState == BuildableResourceRequest.State.ReadyForPacking)
            {
                if (request.NonReentrantPersistentPackerID != -1)
                {
                    queueId = request.PackQueueID;
                    queueName = "C";
                }
                else
                {
                    queueId = 1;
                    queueName = "P";
                }
            }
            else
            {
                queueId = 0;
                queueName = "T";
            }

            requestsQueue.AtomicEnqueue(queueId, request.QueuesPriority, request);

            // Enqueueing tries to start work right away, so the request may already be in
            // workQueue when this returns.
            OnRequestEnqueued(request);

            logger.Log(TraceMessage.TraceLevel.Information, "[STEP] {1} <-;{0}", request, queueName);
        }

        /// <summary>
        /// Raises the priority, then passes newPriority + 1 to every buildable dependency, for
        /// example 10, then 11 for direct dependencies, then 12 below them. Recursion stops at any
        /// request whose AtomicUpdatePriority returns false.
        /// </summary>
        private void UpdateRequestPriority(BuildableResourceRequest existingRequest, int newPriority)   // must not be call at the same time the request is updated or dequeued
        {
            // do not raise the priority of a request if its current priority is already higher than the new one
            if (!existingRequest.AtomicUpdatePriority(newPriority)) 
                return;

            // if the request is queued, update its priority in the queue
            if (existingRequest.IsQueued)
                requestsQueue.AtomicUpdatePriority(newPriority, existingRequest);

            // The dependency map stays locked during the recursive calls, so the children's maps
            // are locked while the parent's lock is held.
            lock (existingRequest.allDependencies)
            foreach (var dependency in existingRequest.allDependencies.Values.OfType<BuildableResourceRequest>())
            {
                G2Debug.Assert(dependency != existingRequest, "resource {0} depends on itself", existingRequest.resourceId);
                UpdateRequestPriority(dependency, newPriority + 1);
            }


        }
        #endregion Request
    

    #region State Machine

        /// <summary>
        /// Runs one step of the state machine on a worker thread. Only a ProcessFurther
        /// outcome re-queues the request. Waiting states should never be dequeued here, because
        /// they resume through their own callbacks.
        /// </summary>
        private void Process(BuildableResourceRequest request)
        {
            // The default of NoMoreProcessing means the waiting states and any unlisted state end
            // without being re-queued.
            var stepOutcome = StepOutcome.NoMoreProcessing;

            switch (request.BuildState)
            {
                case BuildableResourceRequest.State.ExtractStaticDependencies:
                    stepOutcome = ExtractStaticDependencies(request);
                    break;

                case BuildableResourceRequest.State.AnalyzeStaticDependencies:
                    stepOutcome = AnalyzeStaticDependencies(request);
                    break;


                case BuildableResourceRequest.State.ExtractExistingDependencies:
                    // Result blocks this worker thread until the asynchronous setup finishes.
                    stepOutcome = SetupExtractDynamicDependencies(request).Result;
                    break;
                case BuildableResourceRequest.State.AnalyzeExistingDependencies:
                    stepOutcome = AnalyzeExistingDependencies(request);
                    break;

                case BuildableResourceRequest.State.CouldQueryCache:
                    stepOutcome = QueryCacheForAvailability(request);
                    break;

                case BuildableResourceRequest.State.CouldBeDownladed:
                    stepOutcome = DownloadFromCache(request);
                    break;

                case BuildableResourceRequest.State.ReadyForPacking:
                    stepOutcome = Pack(request);
                    break;

                case BuildableResourceRequest.State.ReadyForFinalization:
                    stepOutcome = Finalize(request);
                    break;

                case BuildableResourceRequest.State.QueryingCache:
                case BuildableResourceRequest.State.BeingDownloaded:
                case BuildableResourceRequest.State.BeingPacked:
                case BuildableResourceRequest.State.Done:
                    G2Debug.Fail($"request in a waiting state being processed! {request}");
                    break;
            }

            // Only ProcessFurther sends the request back to a queue; other outcomes leave it to
            // callbacks or end it.
            if (stepOutcome == StepOutcome.ProcessFurther)
                EnqueueForProcessing(request);
        }
    #endregion State Machine
        
    }   // end of ResourceServer scope
}       // end of namespace scope
