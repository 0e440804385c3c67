using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using RENNOTIX.Tools.Base;
using RENNOTIX.Tools.G2Utility;
using RENNOTIX.Tools.Resource;
using System.ServiceModel;
using RENNOTIX.Tools.ResourceServerServices;

namespace resourceserver
{
    /// <summary>
    /// Used to connect up build messages and completion events to
    /// the actual build request.  Not strictly necessary since the
    /// ResourceID would suffice as a key.
    /// </summary>
    internal sealed class UpdateJobInfo
    {
        readonly Guid jobID = Guid.NewGuid();
        readonly ResourceID id;
        readonly string commandLine;
        string output;
        string statusMessage;
        readonly JobStatus initialStatus;
        JobStatus status;
        readonly DateTime started;
        DateTime stopped;
        readonly int priority;

        public Guid JobID
        {
            get { return jobID; }
        }

        public ResourceID ID
        {
            get { return id; }
        }

        public string CommandLine
        {
            get { return commandLine; }
        }

        public string Output
        {
            get { return output; }
        }

        public string StatusMessage
        {
            get { return statusMessage; }
        }

        public JobStatus Status
        {
            get { return status; }
        }

        public JobStatus InitialStatus
        {
            get { return initialStatus; }
        }

        public DateTime Started
        {
            get { return started; }
        }

        public IEnumerable<string> GetOutputLines()
        {
            if (!string.IsNullOrEmpty(output))
            {
                string[] lines = output.Split(new char[] { '\r', '\n' }, StringSplitOptions.RemoveEmptyEntries);

                foreach (string line in lines)
                {
                    // Lines starting with "IDLETIME:" are dropped from the returned output; the
                    // rest are passed through in order, with empty lines removed by the split.
                    if (line.StartsWith("IDLETIME:"))
                    {
                    }
                    else
                    {
                        yield return line;
                    }
                }
            }

            // The status message follows the output lines under an "ERROR:" header when the job
            // failed, otherwise under "WARNING:". This includes the "On hold" message set while a
            // job is pending.
            if (!string.IsNullOrEmpty(statusMessage))
            {
                if (status == JobStatus.Failed)
                {
                    yield return "ERROR:";
                }
                else
                {
                    yield return "WARNING:";
                }

                string[] lines = statusMessage.Split(new char[] { '\r', '\n' }, StringSplitOptions.RemoveEmptyEntries);

                foreach (string line in lines)
                {
                    yield return line;
                }
            }
        }

        public TimeSpan Time
        {
            get
            {
                // A job that is still pending or downloading has no stop time yet, so its time is
                // measured up to now and keeps growing on each read.
                if (status == JobStatus.Pending || status == JobStatus.Downloading)
                {
                    return DateTime.Now - started;
                }
                else
                {
                    G2Debug.Assert(status != JobStatus.Unknown);
                    // This relies on SetStopped having set the stop time. A job created with a
                    // final status and never stopped still has the default stop time, which gives
                    // a negative span and trips the assert.
                    TimeSpan runningTime = stopped - started;
                    G2Debug.Assert(runningTime >= TimeSpan.Zero);
                    return runningTime;
                }
            }
        }

        /// <summary>
        /// Derived resources are named after the resource they are derived from, following the
        /// chain down to a non-derived resource.
        /// </summary>
        private static string GetResourceName(ResourceID id)
        {
            if (id.IsDerived)
            {
                return GetResourceName(id.SourceResourceID);
            }
            else
            {
                return id.CharacteristicName;
            }
        }

        public string GetResourceName()
        {
            return GetResourceName(id);
        }

        public TimeSpan? SelfTime
        {
            get
            {
                // Self time is only known once the job has stopped, so it is null while pending or
                // downloading.
                if (status == JobStatus.Pending || status == JobStatus.Downloading)
                {
                    return null;
                }
                else
                {
                    G2Debug.Assert(status != JobStatus.Unknown);
                    // Idle time reported by the job is taken off the wall time. For example, 10 s
                    // running with 3 s idle gives 7 s. The result is clamped so that idle time
                    // larger than the span gives zero rather than a negative time.
                    TimeSpan runningTime = stopped - started - idleTime;
                    return runningTime <= TimeSpan.Zero ? TimeSpan.Zero : runningTime;
                }
            }
        }

        public int Priority
        {
            get { return priority; }
        }

        public CacheState CacheState
        {
            get { return cacheState; }
        }

        /// <summary>
        /// The initial status is kept separately so the status the job was created with can still
        /// be read after SetStopped changes it.
        /// </summary>
        public UpdateJobInfo(JobStatus status, ResourceID id, string commandLine, int priority)
        {
            this.id = id;
            this.commandLine = commandLine;
            this.started = DateTime.Now;
            this.status = status;
            this.initialStatus = status;
            this.priority = priority;
        }

        /// <summary>
        /// Takes output up front, for jobs that start with output before any SetStopped call.
        /// </summary>
        public UpdateJobInfo(JobStatus status, ResourceID id, string commandLine, int priority, string output)
        {
            this.id = id;
            this.commandLine = commandLine;
            this.started = DateTime.Now;
            this.status = status;
            this.initialStatus = status;
            this.priority = priority;
            this.output = output;
        }

        /// <summary>
        /// Only marks the job through its status message; the status itself stays Pending.
        /// </summary>
        public void OnHold()
        {
            G2Debug.Assert(this.status == JobStatus.Pending);
            this.statusMessage = "On hold";
        }

        public void Resume()
        {
            G2Debug.Assert(this.status == JobStatus.Pending);
            this.statusMessage = "";
        }

        private TimeSpan idleTime;
        private CacheState cacheState;

        /// <summary>
        /// The status passed in must be a final one, not Pending or Unknown. Calling this replaces
        /// any earlier output and status message, including "On hold".
        /// </summary>
        public void SetStopped(JobStatus status, string output, string errorMessage, TimeSpan idleTime, CacheState cacheState)
        {
            G2Debug.Assert(status != JobStatus.Pending && status != JobStatus.Unknown);
            this.stopped = DateTime.Now;
            this.output = output;
            this.statusMessage = errorMessage;
            this.idleTime = idleTime;
            this.status = status;
            this.cacheState = cacheState;
        }
    }

    /// <summary>
    /// Used when a resource request comes for a resource created by half the world
    /// and we don't want the results to cause a deluge of messages flying at the requester.
    /// Currently used in "all_resources" handling.
    /// </summary>
    internal sealed class DummyResourceRequester : ResourceRequester
    {
        /// <summary>
        /// Passes false to the base constructor, as DependencyWalkerResourceRequester does.
        /// </summary>
        public DummyResourceRequester()
            : base(false)
        {
        }

        public override string RequesterInfo
        {
            get { return "user request"; }
        }

        /// <summary>
        /// Results are deliberately ignored so that a request touching many resources sends nothing
        /// back to the requester.
        /// </summary>
        public override void DispatchResult(LoadResourceResult result)
        {
        }
    }

    // this class is placeholder to write the dependency graph after "dependency_graph" command which has been issued.
    internal sealed class DependencyWalkerResourceRequester : ResourceRequester
    {
        private int waitingForResources;
        private ResourceID resID;
        public DependencyWalkerResourceRequester(ResourceID res, int waitCount)
            : base(false)
        {
            waitingForResources = waitCount;
            resID = res;
        }

        public override string RequesterInfo
        {
            get { return "user request"; }
        }

        /// <summary>
        /// Counts successful results only. If any awaited resource fails, the count never reaches
        /// zero and the graph is not written.
        /// </summary>
        public override void DispatchResult(LoadResourceResult result)
        {
            if (result.Succeded)
            {
                waitingForResources--;
            }
            
            // Checked on every result, so the graph is written when the last awaited success
            // arrives. A wait count of zero at construction writes it on the first result of any
            // kind. Further results after that drive the count below zero, and the graph is not
            // written again.
            if (waitingForResources == 0)
            {
                ResourceServer.Instance.OutputDependencyGraph(resID, "resourcedep.dot");
            }
            // Cleared after every result, whether or not the graph was written.
            AnswerTime = null;
        }
    }

    public delegate void ProtocolHandlerCallback(FileSystemChangeType change, ResourceID id, bool isDirectory);

    /// <summary>
    /// For state tracking of result of a build request
    /// </summary>
    internal enum JobStatus
    {
        Unknown,
        Pending,
        Succeeded,
        Failed,
        Downloading,
        Downloaded
    }

    /// <summary>
    /// State of the ResourceServer as a whole.
    /// </summary>
    internal enum ServerState
    {
        Normal,
        Busy,
        Error
    }

    public enum BuildRequestHistory
    {
        NoBuildRule,
        UpToDate,
        Downloaded,
        Packed,
        Touched
    }

    public enum CacheState
    {
        Inconclusive,
        CacheError,
        CacheUnrelatedError,
        UpToDate,
        CacheDisabledInResourceConfig, // resource configured for cache ignore
        CacheDisabledGlobally, // cache disabled in ResourceServer.exe.config
        CacheDisabledInBuildRule, // build rule matching has ignoreCache flag
        BannedByExtension, // build output extensions included in CacheIgnoreExtensions
        BannedByHashMismatch, // the hash in the build rule and download rule and in the on-disk hash file are not consistent
        NotInCache, // local or network cache does not have file; no cache re-train
        NotInCacheUnknownReason, // precise reason could not be determined; no cache re-train
        Downloaded, // file was fetched from cache; no cache re-trin
        MD5Match,// build output hash of downloaded file equals build hash in build rule; do cache re-train
        DownloadFailed, // the build hash check for cache failed since it could not be downloaded
        NotChecked // the cache has not been asked yet
    }
}
