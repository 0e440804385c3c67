namespace CrashReport.CrashReporter
{
    using System;
    using System.Diagnostics;
    using System.IO;
    using System.Linq;
    using System.ServiceModel;
    using CrashService;
    using RENNOTIX.Tools.Base;
    using RENNOTIX.Tools.WPF.Utils;
    using Properties;

    using Eidos.BaseDotnetExtentions;

    /// <summary>
    /// Basic FileSystem-based experience for the crash reporter.
    /// Resolve and validate crash data from one central directory.
    /// </summary>
    public class CrashReporterModel : ViewModelBase
    {
        /// <summary>
        /// The timeout until the crash data is expected to be determined as missing (2 minutes).
        /// </summary>
        public static readonly TimeSpan CrashDataTimeout = new TimeSpan(0, 2, 0);

        /// <summary>
        /// The timeout until the crash submission is expected to have timed out (5 minutes).
        /// </summary>
        public static readonly TimeSpan CrashReportTimeout = new TimeSpan(0, 5, 0);

        /// <summary>
        /// The crash archive extension.
        /// </summary>
        private const string ArchiveFileExtension = ".logs.zip";

        #region members

        /// <summary>
        /// The report service.
        /// </summary>
        private IReportService _reportService;

        /// <summary>
        /// Temporary content of the log file.
        /// </summary>
        private string _tempCrashLogContent;

        #endregion // members


        #region properties

        /// <summary>
        /// Directory that contains the crash triplet.
        /// </summary>
        private DirectoryInfo _rootDirInfo;
        public const string RootDirInfoPropertyName = "RootDirInfo";
        public DirectoryInfo RootDirInfo
        {
            get
            {
                return _rootDirInfo;
            }
            private set
            {
                // SetValue returns false when the value is unchanged. The derived values are then
                // left as they are.
                if (!SetValue(ref _rootDirInfo, value, RootDirInfoPropertyName))
                {
                    return;
                }

                // The context folder is always "CrashContext" under the root. Setting it also
                // derives the ready, fail, data and log file paths.
                ContextDirInfo = _rootDirInfo != null ? new DirectoryInfo(Path.Combine(_rootDirInfo.FullName, "CrashContext")) : null;
            }
        }

        /// <summary>
        /// Directory that contains the crash data, log and ready files.
        /// </summary>
        private DirectoryInfo _contextDirInfo;
        public const string ContextDirInfoPropertyName = "ContextDirInfo";
        public DirectoryInfo ContextDirInfo
        {
            get
            {
                return _contextDirInfo;
            }
            private set
            {
                if (!SetValue(ref _contextDirInfo, value, ContextDirInfoPropertyName))
                {
                    return;
                }

                if (_contextDirInfo != null)
                {
                    ReadyFileInfo = new FileInfo(Path.Combine(_contextDirInfo.FullName, ".ready"));
                    FailFileInfo = new FileInfo(Path.Combine(_contextDirInfo.FullName, ".fail"));
                    CrashDataFileInfo = new FileInfo(Path.Combine(_contextDirInfo.FullName, "crash.json"));
                    CrashLogFileInfo = new FileInfo(Path.Combine(_contextDirInfo.FullName, "crash.log"));
                }
                else
                {
                    ReadyFileInfo = null;
                    FailFileInfo = null;
                    CrashDataFileInfo = null;
                    CrashLogFileInfo = null;
                }
            }
        }

        /// <summary>
        /// File that notifies that the crash data and log files are ready.
        /// </summary>
        private FileInfo _readyFileInfo;
        public const string ReadyFileInfoPropertyName = "ReadyFileInfo";
        public FileInfo ReadyFileInfo
        {
            get
            {
                return _readyFileInfo;
            }
            private set
            {
                SetValue(ref _readyFileInfo, value, ReadyFileInfoPropertyName);
            }
        }

        /// <summary>
        /// File that notifies a failure in crash data and log files generation.
        /// </summary>
        private FileInfo _failFileInfo;
        public const string FailFileInfoPropertyName = "FailFileInfo";
        public FileInfo FailFileInfo
        {
            get
            {
                return _failFileInfo;
            }
            private set
            {
                SetValue(ref _failFileInfo, value, FailFileInfoPropertyName);
            }
        }

        /// <summary>
        /// Crash data file.
        /// </summary>
        private FileInfo _crashDataFileInfo;
        public const string CrashDataFileInfoPropertyName = "CrashDataFileInfo";
        public FileInfo CrashDataFileInfo
        {
            get
            {
                return _crashDataFileInfo;
            }
            private set
            {
                SetValue(ref _crashDataFileInfo, value, CrashDataFileInfoPropertyName);
            }
        }

        /// <summary>
        /// Crash log file.
        /// </summary>
        private FileInfo _crashLogFileInfo;
        public const string CrashLogFileInfoPropertyName = "CrashLogFileInfo";
        public FileInfo CrashLogFileInfo
        {
            get
            {
                return _crashLogFileInfo;
            }
            private set
            {
                SetValue(ref _crashLogFileInfo, value, CrashLogFileInfoPropertyName);
            }
        }

        /// <summary>
        /// Directory that will contain the crash data for the crash repository.
        /// </summary>
        private DirectoryInfo _crashRepositoryDirInfo;
        public const string CrashRepositoryDirInfoPropertyName = "CrashRepositoryDirInfo";
        public DirectoryInfo CrashRepositoryDirInfo
        {
            get
            {
                return _crashRepositoryDirInfo;
            }
            private set
            {
                SetValue(ref _crashRepositoryDirInfo, value, CrashRepositoryDirInfoPropertyName);
            }
        }

        /// <summary>
        /// Minidump file.
        /// </summary>
        private FileInfo _dumpFileInfo;
        public const string DumpFileInfoPropertyName = "DumpFileInfo";
        public FileInfo DumpFileInfo
        {
            get
            {
                return _dumpFileInfo;
            }
            private set
            {
                SetValue(ref _dumpFileInfo, value, DumpFileInfoPropertyName);
            }
        }

        /// <summary>
        /// Published minidump file.
        /// </summary>
        private FileInfo _repositoryDumpFileInfo;
        public const string RepositoryDumpFileInfoPropertyName = "RepositoryDumpFileInfo";
        public FileInfo RepositoryDumpFileInfo
        {
            get
            {
                return _repositoryDumpFileInfo;
            }
            private set
            {
                if (!SetValue(ref _repositoryDumpFileInfo, value, RepositoryDumpFileInfoPropertyName))
                {
                    return;
                }

                if (_repositoryDumpFileInfo != null)
                {
                    // DirectoryName is null only for a root path. In that case the repository
                    // folder is used as the base instead.
                    RepositoryArchiveFileInfo = new FileInfo(Path.Combine(
                        _repositoryDumpFileInfo.DirectoryName ?? CrashRepositoryDirInfo.FullName,
                        _repositoryDumpFileInfo.NameWithoutExtention() + ArchiveFileExtension));
                }
                else
                {
                    RepositoryArchiveFileInfo = null;
                }
            }
        }

        /// <summary>
        /// Published collected data file (dump, logs, "crash.json").
        /// </summary>
        private FileInfo _repositoryArchiveFileInfo;
        public const string RepositoryArchiveFileInfoPropertyName = "RepositoryArchiveFileInfo";
        public FileInfo RepositoryArchiveFileInfo
        {
            get
            {
                return _repositoryArchiveFileInfo;
            }
            private set
            {
                SetValue(ref _repositoryArchiveFileInfo, value, RepositoryArchiveFileInfoPropertyName);
            }
        }

        /// <summary>
        /// The crash report data.
        /// </summary>
        private CrashData _crashData;
        public const string CrashDataPropertyName = "CrashData";
        public CrashData CrashData
        {
            get
            {
                return _crashData;
            }
            private set
            {
                if (!SetValue(ref _crashData, value, CrashDataPropertyName))
                {
                    return;
                }

                if (_crashData != null)
                {
                    Version = _crashData.Version;
                    // An empty version in the crash data marks the build as not official.
                    IsOfficial = !string.IsNullOrEmpty(_crashData.Version);

                    var ex = _crashData.Exceptions.FirstOrDefault();
                    Message = ex != null ? string.Format(
                        "{0}{1}",
                        ex.Type,
                        !string.IsNullOrEmpty(ex.Message) ? ": " + ex.Message : string.Empty) : "No exception found.";
                    // This is called with false. Other callers may ask for a different form of the
                    // callstack.
                    Callstack = _crashData.GetCallstack(false);
                    CrashLog = _crashData.CrashLog;
                }
                else
                {
                    Version = null;
                    IsOfficial = false;
                    Message = null;
                    Callstack = null;
                    CrashLog = null;
                }
            }
        }

        /// <summary>
        /// The name of the application which crashed.
        /// </summary>
        private string _crashedAppName;
        public const string CrashedAppNamePropertyName = "CrashedAppName";
        public string CrashedAppName
        {
            get
            {
                return _crashedAppName;
            }
            private set
            {
                SetValue(ref _crashedAppName, value, CrashedAppNamePropertyName);
            }
        }

        /// <summary>
        /// The pid of the process that crashed.
        /// </summary>
        private int _crashedAppPid;
        public const string CrashedAppPidPropertyName = "CrashedAppPid";
        public int CrashedAppPid
        {
            get
            {
                return _crashedAppPid;
            }
            private set
            {
                if (!SetValue(ref _crashedAppPid, value, CrashedAppPidPropertyName))
                {
                    return;
                }

                try
                {
                    // The title is read when the pid is set. If the process has already exited, or
                    // the pid is -1, the lookup throws and the title is left empty.
                    Process process = Process.GetProcessById(_crashedAppPid);
                    CrashedAppTitle = process.MainWindowTitle;
                }
                catch (Exception)
                {
                    CrashedAppTitle = string.Empty;
                }
            }
        }

        /// <summary>
        /// The title of the window of the process that crashed.
        /// </summary>
        private string _crashedAppTitle;
        public const string CrashedAppTitlePropertyName = "CrashedAppTitle";
        public string CrashedAppTitle
        {
            get
            {
                return _crashedAppTitle;
            }
            private set
            {
                SetValue(ref _crashedAppTitle, value, CrashedAppTitlePropertyName);
            }
        }

        /// <summary>
        /// Is the application in non-interactive auto mode?
        /// </summary>
        private bool _isNonInteractive;
        public const string IsNonInteractivePropertyName = "IsNonInteractive";
        public bool IsNonInteractive
        {
            get
            {
                return _isNonInteractive;
            }
            private set
            {
                SetValue(ref _isNonInteractive, value, IsNonInteractivePropertyName);
            }
        }

        /// <summary>
        /// Is the disk considered almost full?
        /// </summary>
        private bool _isDiskFull;
        public const string IsDiskFullPropertyName = "IsDiskFull";
        public bool IsDiskFull
        {
            get
            {
                return _isDiskFull;
            }
            private set
            {
                SetValue(ref _isDiskFull, value, IsDiskFullPropertyName);
            }
        }

        /// <summary>
        /// The build version.
        /// </summary>
        private string _version;
        public const string VersionPropertyName = "Version";
        public string Version
        {
            get
            {
                return _version;
            }
            private set
            {
                SetValue(ref _version, value, VersionPropertyName);
            }
        }

        /// <summary>
        /// Official build?
        /// </summary>
        private bool _isOfficial;
        public const string IsOfficialPropertyName = "IsOfficial";
        public bool IsOfficial
        {
            get
            {
                return _isOfficial;
            }
            private set
            {
                SetValue(ref _isOfficial, value, IsOfficialPropertyName);
            }
        }

        /// <summary>
        /// Exception information.
        /// </summary>
        private string _message;
        public const string MessagePropertyName = "Message";
        public string Message
        {
            get
            {
                return _message;
            }
            private set
            {
                SetValue(ref _message, value, MessagePropertyName);
            }
        }

        /// <summary>
        /// Exception callstack.
        /// </summary>
        private string _callstack;
        public const string CallstackPropertyName = "Callstack";
        public string Callstack
        {
            get
            {
                return _callstack;
            }
            private set
            {
                SetValue(ref _callstack, value, CallstackPropertyName);
            }
        }

        /// <summary>
        /// The crash context of the crash.
        /// </summary>
        private string _crashLog;
        public const string CrashLogPropertyName = "CrashLog";
        public string CrashLog
        {
            get
            {
                return _crashLog;
            }
            private set
            {
                SetValue(ref _crashLog, value, CrashLogPropertyName);
            }
        }

        /// <summary>
        /// Description of what happened.
        /// </summary>
        private string _description;
        public const string DescriptionPropertyName = "Description";
        public string Description
        {
            get
            {
                return _description;
            }
            set
            {
                SetValue(ref _description, value, DescriptionPropertyName);
            }
        }

        /// <summary>
        /// Waiting for the crash data to be available.
        /// </summary>
        private bool _isProcessing;
        public const string IsProcessingPropertyName = "IsProcessing";
        public bool IsProcessing
        {
            get
            {
                return _isProcessing;
            }
            private set
            {
                SetValue(ref _isProcessing, value, IsProcessingPropertyName);
            }
        }

        /// <summary>
        /// Submitting the crash report.
        /// </summary>
        private bool _isSubmitting;
        public const string IsSubmittingPropertyName = "IsSubmitting";
        public bool IsSubmitting
        {
            get
            {
                return _isSubmitting;
            }
            private set
            {
                SetValue(ref _isSubmitting, value, IsSubmittingPropertyName);
            }
        }

        /// <summary>
        /// Has the crash report been submitted?
        /// </summary>
        private bool _hasSubmitted;
        public const string HasSubmittedPropertyName = "HasSubmitted";
        public bool HasSubmitted
        {
            get
            {
                return _hasSubmitted;
            }
            private set
            {
                SetValue(ref _hasSubmitted, value, HasSubmittedPropertyName);
            }
        }

        /// <summary>
        /// Fetching additional information.
        /// </summary>
        private bool _isFetchingInfo;
        public const string IsFetchingInfoPropertyName = "IsFetchingInfo";
        public bool IsFetchingInfo
        {
            get
            {
                return _isFetchingInfo;
            }
            private set
            {
                SetValue(ref _isFetchingInfo, value, IsFetchingInfoPropertyName);
            }
        }

        /// <summary>
        /// Have additional information been fetched?
        /// </summary>
        private bool _hasFetchedInfo;
        public const string HasFetchedInfoPropertyName = "HasFetchedInfo";
        public bool HasFetchedInfo
        {
            get
            {
                return _hasFetchedInfo;
            }
            private set
            {
                SetValue(ref _hasFetchedInfo, value, HasFetchedInfoPropertyName);
            }
        }

        /// <summary>
        /// The aggregate fetching error, if any.
        /// </summary>
        private string _fetchingError;
        public const string FetchingErrorPropertyName = "FetchingError";
        public string FetchingError
        {
            get
            {
                return _fetchingError;
            }
            private set
            {
                SetValue(ref _fetchingError, value, FetchingErrorPropertyName);
            }
        }

        /// <summary>
        /// Publishing the logs and the dump.
        /// </summary>
        private bool _isPublishingArchive;
        public const string IsPublishingArchivePropertyName = "IsPublishingArchive";
        public bool IsPublishingArchive
        {
            get
            {
                return _isPublishingArchive;
            }
            private set
            {
                SetValue(ref _isPublishingArchive, value, IsPublishingArchivePropertyName);
            }
        }

        /// <summary>
        /// Is the final archive path valid?
        /// </summary>
        private bool _isArchivePathValid;
        public const string IsArchivePathValidPropertyName = "IsArchivePathValid";
        public bool IsArchivePathValid
        {
            get
            {
                return _isArchivePathValid;
            }
            private set
            {
                SetValue(ref _isArchivePathValid, value, IsArchivePathValidPropertyName);
            }
        }

        /// <summary>
        /// Publishing the minidump file.
        /// </summary>
        private bool _isPublishingDump;
        public const string IsPublishingDumpPropertyName = "IsPublishingDump";
        public bool IsPublishingDump
        {
            get
            {
                return _isPublishingDump;
            }
            private set
            {
                SetValue(ref _isPublishingDump, value, IsPublishingDumpPropertyName);
            }
        }

        /// <summary>
        /// Is the final dump path valid?
        /// </summary>
        private bool _isDumpPathValid;
        public const string IsDumpPathValidPropertyName = "IsDumpPathValid";
        public bool IsDumpPathValid
        {
            get
            {
                return _isDumpPathValid;
            }
            private set
            {
                SetValue(ref _isDumpPathValid, value, IsDumpPathValidPropertyName);
            }
        }

        /// <summary>
        /// The key of the alleged ticket.
        /// </summary>
        private string _jiraKey;
        public const string JiraKeyPropertyName = "JiraKey";
        public string JiraKey
        {
            get
            {
                return _jiraKey;
            }
            private set
            {
                if (!SetValue(ref _jiraKey, value, JiraKeyPropertyName))
                {
                    return;
                }

                // Update the URL.
                if (!string.IsNullOrEmpty(_jiraKey))
                {
                    string server = Settings.Default.JiraServer;
                    // The server setting must end with a slash, because "browse/" is appended to
                    // it directly.
                    JiraUrl = string.Format("{0}browse/{1}", server, _jiraKey);
                }
                else
                {
                    JiraUrl = null;
                }
            }
        }
        
        /// <summary>
        /// The URL to the crash ticket.
        /// </summary>
        private string _jiraUrl;
        public const string JiraUrlPropertyName = "JiraUrl";
        public string JiraUrl
        {
            get
            {
                return _jiraUrl;
            }
            private set
            {
                SetValue(ref _jiraUrl, value, JiraUrlPropertyName);
            }
        }

        /// <summary>
        /// The way the crash ticket was resolved (created, attached).
        /// </summary>
        private string _jiraVerb;
        public const string JiraVerbPropertyName = "JiraVerb";
        public string JiraVerb
        {
            get
            {
                return _jiraVerb;
            }
            private set
            {
                SetValue(ref _jiraVerb, value, JiraVerbPropertyName);
            }
        }

        /// <summary>
        /// The crash ticket response, if any.
        /// </summary>
        private string _response;
        public const string ResponsePropertyName = "Response";
        public string Response
        {
            get
            {
                return _response;
            }
            private set
            {
                SetValue(ref _response, value, ResponsePropertyName);
            }
        }

        /// <summary>
        /// The user notified to take care of the ticket, if any.
        /// </summary>
        private string _notifiedUser;
        public const string NotifiedUserPropertyName = "NotifiedUser";
        public string NotifiedUser
        {
            get
            {
                return _notifiedUser;
            }
            private set
            {
                SetValue(ref _notifiedUser, value, NotifiedUserPropertyName);
            }
        }

        /// <summary>
        /// The username notified, is any.
        /// </summary>
        private string _notifiedUserName;
        public const string NotifiedUsernamePropertyName = "NotifiedUserName";
        public string NotifiedUserName
        {
            get
            {
                return _notifiedUserName;
            }
            private set
            {
                SetValue(ref _notifiedUserName, value, NotifiedUsernamePropertyName);
            }
        }

        /// <summary>
        /// The e-mail notified, if any.
        /// </summary>
        private string _notifiedEmail;
        public const string NotifiedEmailPropertyName = "NotifiedEmail";
        public string NotifiedEmail
        {
            get
            {
                return _notifiedEmail;
            }
            private set
            {
                SetValue(ref _notifiedEmail, value, NotifiedEmailPropertyName);
            }
        }

        /// <summary>
        /// The crash reporter encountered an unrecoverable error?
        /// </summary>
        private bool _isUnrecoverable;
        public const string IsUnrecoverablePropertyName = "IsUnrecoverable";
        public bool IsUnrecoverable
        {
            get
            {
                return _isUnrecoverable;
            }
            private set
            {
                SetValue(ref _isUnrecoverable, value, IsUnrecoverablePropertyName);
            }
        }

        #endregion // properties


        /// <summary>
        /// Locking crash data for read/write, to provide consistent data.
        /// </summary>
        private readonly object _crashDataLock = new object();

        /// <summary>
        /// Initializes a new instance of the model.
        /// </summary>
        public CrashReporterModel(
            IReportService service,
            DirectoryInfo rootDirInfo,
            string appName = null,
            int pid = -1,
            bool isNonInteractive = false,
            bool isDiskFull = false)
        {
            // The property setters below run in order. RootDirInfo derives all context file paths,
            // and CrashedAppPid looks up the window title.
            _reportService = service;

            RootDirInfo = rootDirInfo;
            CrashedAppName = appName;
            CrashedAppPid = pid;
            IsNonInteractive = isNonInteractive;
            IsDiskFull = isDiskFull;
        }

        /// <summary>
        /// General entry point of the model.
        /// </summary>
        public void ProcessCrashFiles()
        {
            IsProcessing = true;

            // The ready file is watched for existence only (checkLock false). Its appearance is
            // the signal, and an open handle on it does not delay processing.
            WatchFileChanges(ReadyFileInfo, OnReadySignaled, 100, false);
            // The crash log is watched with the default lock check, so it is only read once the
            // writer has released it.
            WatchFileChanges(CrashLogFileInfo, OnCrashLogCreated);

            // DateTime.Now is used for the timeout, so a clock change while waiting makes the
            // 2-minute window shorter or longer.
            DateTime startedDateTime = DateTime.Now;

            //  Async to allow user interface action.
            Action work = () =>
            {
                bool isTimeout;

                while (true)
                {
                    isTimeout = DateTime.Now - startedDateTime > CrashDataTimeout;

                    // The poll checks for the ready file independently of the watcher. When the
                    // file appears, this loop just exits, and OnReadySignaled does the work.
                    if (isTimeout
                        || IsReady())
                    {
                        // Time's up, or the crash data is ready.
                        break;
                    }

                    System.Threading.Thread.Sleep(100);
                }

                // Reaching here without a timeout means the ready file exists, and this worker has
                // nothing left to do.
                if (!isTimeout)
                {
                    return;
                }

                IsProcessing = false;

                string msg = string.Format(
                    "Timed out after {0} seconds waiting after crash data to be written by '{1}'.",
                    CrashDataTimeout.TotalSeconds,
                    CrashedAppName);

                // This ends the application with a timeout code even if a watcher is still
                // polling.
                ReportUnrecoverableError(App.ShutdownCode.CrashDataTimeout, msg);
            };
            // BeginInvoke on a delegate runs it on a thread-pool thread. EndInvoke is passed as
            // the callback so the async call is completed and any exception is observed.
            work.BeginInvoke(work.EndInvoke, null);
        }

        /// <summary>
        /// Is the crash data ready?
        /// </summary>
        /// <returns>Is the crash data ready?</returns>
        public bool IsReady()
        {
            if (ReadyFileInfo == null)
            {
                return false;
            }

            // 'Exists' is cached by the FileInfo, so refresh it first.
            ReadyFileInfo.Refresh();
            return ReadyFileInfo.Exists;
        }

        /// <summary>
        /// Can the crash report be submitted?
        /// </summary>
        /// <returns>Can the crash report be submitted?</returns>
        public bool CanSubmitCrashReport()
        {
            // Submitting needs parsed crash data. A submit already in progress blocks a second
            // one.
            return !IsSubmitting
                && CrashData != null;
        }

        /// <summary>
        /// Actually submit the crash report.
        /// </summary>
        /// <returns>Was no error reported during submission?</returns>
        public bool SubmitCrashReport()
        {
            IsSubmitting = true;
            Response = null;

            // result is assigned on both the success path and the catch path, so it is never null
            // below.
            JiraResult result;
            try
            {
                // Use basic HTTP binding to prevent the timeout exception.
                var factory = new ChannelFactory<ICrashService>(
                    new BasicHttpBinding { SendTimeout = CrashReportTimeout },
                    new EndpointAddress(Settings.Default.CrashServiceHostAddress));

                ICrashService service = factory.CreateChannel();

                // The lock keeps OnCrashLogCreated from changing CrashData while the service
                // serialises it. Setting Description here means the text typed by the user is only
                // copied into CrashData at submit time.
                lock (_crashDataLock)
                {
                    // CrashData might be updated on new log content, which leads to InvalidOperationException on List<>/IEnumerable<>.Foreach
                    CrashData.Description = Description;
                    result = service.SubmitCrashReport(CrashData);
                }
            }
            catch (Exception ex)
            {
                // Any failure, including network and serialisation errors, becomes a
                // FatalException result instead of being thrown, so callers only see the boolean.
                this.Log().Error(new SendCrashMailTriggerException(ex), "Failed to submit crash report");
                result = new JiraResult
                {
                    Message = string.Format(
                        "{0}:{1}{2}",
                        "Failed to submit crash report",
                        Environment.NewLine,
                        ex.Message),
                    Code = JiraResult.ResultCode.FatalException,
                };
            }
            finally
            {
                // HasSubmitted becomes true even after a failed attempt. It records that an
                // attempt was made, not that it succeeded.
                IsSubmitting = false;
                HasSubmitted = true;
            }

            bool success = result.Code == JiraResult.ResultCode.Success;
            if (success)
            {
                // Ticket fields are only replaced on success. A failure keeps any key found
                // earlier by FetchCrashAggregateInfo.
                JiraKey = result.JiraKey;
                // This overwrites the URL that the JiraKey setter built from the server setting
                // with the one returned by the service.
                JiraUrl = result.JiraUrl;
                JiraVerb = result.JiraVerb;
                NotifiedUser = result.NotifiedUser;
                NotifiedUserName = result.NotifiedUserName;
                NotifiedEmail = result.NotifiedEmail;
            }
            // The message is shown whether or not the submit succeeded.
            Response = result.Message;

            return success;
        }

        /// <summary>
        /// Proceed to crash data resolution when ready file is created.
        /// If either ready is shipped or a crash.json file has been created,
        /// proceed to data resolution and archive publishing.
        /// Otherwise, trigger unrecoverable error.
        /// </summary>
        private void OnReadySignaled()
        {
            // FileInfo caches Exists, so it is refreshed before the check. The fail file takes
            // priority over crash.json: if both exist, the run ends as a failure.
            FailFileInfo.Refresh();

            // Fail file - Crash data creation failed. EXIT
            if (FailFileInfo.Exists)
            {
                var message = FailFileInfo.ReadAllText();
                IsProcessing = false;

                string msg = string.Format("An error occured while generating crash information:{0}{1}", Environment.NewLine, message);
                ReportUnrecoverableError(App.ShutdownCode.CrashDataFailed, msg);

                return;
            }

            CrashDataFileInfo.Refresh();

            // Crash data
            if (CrashDataFileInfo.Exists)
            {
                if (!ParseCrashData())
                {
                    // Errors while parsing
                    return;
                }

                // Order matters here. ParseCrashData must first set DumpFileInfo and
                // RepositoryDumpFileInfo, because WatchFileChanges returns without watching when
                // the file is null.
                WatchFileChanges(DumpFileInfo, OnDumpCreated);
                // Publication checks poll every 500 ms with impersonation. They only flag the path
                // as valid once the file can be opened exclusively in the repository.
                WatchFileChanges(RepositoryDumpFileInfo, OnDumpPublished, 500, true, true);
                WatchFileChanges(RepositoryArchiveFileInfo, OnArchivePublished, 500, true, true);
                // This runs synchronously on the ready watcher's thread. The archive is published
                // before a non-interactive submit, so its path is already in CrashData.
                PublishCrashContext();

                if (IsNonInteractive)
                {
                    Description = "Reporting crash from non-interactive mode";
                    // Submission and shutdown happen without any user input. The shutdown code
                    // tells callers whether the submit succeeded.
                    bool success = SubmitCrashReport();
                    // Shutdown must run on the dispatcher thread, because this handler runs on a
                    // watcher thread.
                    App.Current.Dispatcher.Invoke(() =>
                    {
                        App.Current.Shutdown(success ? App.ShutdownCode.Completed : App.ShutdownCode.SubmitCrashFailed);
                    });
                }
            }

            // No crash data. EXIT
            else
            {
                IsProcessing = false;
                string msg = string.Format(
                    "The crash directory '{0}' does not contain crash information ({1}).",
                    CrashDataFileInfo.DirectoryName,
                    "crash.json");
                // The FileNotFoundException passed here carries the expected path, so the log and
                // the user report show which file was missing.
                ReportUnrecoverableError(App.ShutdownCode.MissingCrashData, msg, new FileNotFoundException(CrashDataFileInfo.FullName));
            }
        }

        /// <summary>
        /// Update the crash log content when the log file is created.
        /// </summary>
        private void OnCrashLogCreated()
        {
            CrashLogFileInfo.Refresh();

            if (!CrashLogFileInfo.Exists)
            {
                return;
            }

            _tempCrashLogContent = CrashLogFileInfo.ReadAllText();
            // OnCrashLogCreated runs on a watcher thread and can race with ParseCrashData. The
            // content is kept in _tempCrashLogContent first, so a log read before CrashData exists
            // is still applied when parsing happens.
            lock (_crashDataLock)
            {
                if (CrashData != null)
                {
                    // Both the CrashData field and the bound CrashLog property are updated, so the
                    // report and the view show the same log.
                    CrashLog = CrashData.CrashLog = _tempCrashLogContent;
                }
            }
        }

        /// <summary>
        /// Publish the just-created minidump.
        /// </summary>
        private void OnDumpCreated()
        {
            PublishCrashDump();
        }

        /// <summary>
        /// Validate the dump file.
        /// </summary>
        private void OnDumpPublished()
        {
            IsDumpPathValid = true;
        }

        /// <summary>
        /// Validate the archive file.
        /// </summary>
        private void OnArchivePublished()
        {
            IsArchivePathValid = true;
        }

        /// <summary>
        /// Creates a thread waiting for the existence of given files.
        /// </summary>
        /// <param name="file">The concerned file.</param>
        /// <param name="action">The actions to carry out when the file is available.</param>
        /// <param name="interval">The sleeping time before the next file check.</param>
        /// <param name="checkLock">Check if the file is locked, or just check its existence?</param>
        /// <param name="impersonate">Should we impersonate during IO operations?</param>
        private void WatchFileChanges(FileInfo file, Action action, int interval = 100, bool checkLock = true, bool impersonate = false)
        {
            // A null file means the path could not be resolved, and no watcher is started.
            if (file == null)
            {
                // Canceled operation
                return;
            }

            Action<FileInfo, Action, int, bool, bool> watcher = WatchFileAvailability;
            // Each watched file gets its own thread-pool worker. Those workers keep polling with
            // no timeout, so several at once can hold pool threads.
            watcher.BeginInvoke(file, action, interval, checkLock, impersonate, watcher.EndInvoke, null);
        }

        /// <summary>
        /// Waits for the existence and availability of the given file.
        /// </summary>
        /// <param name="file">The concerned file.</param>
        /// <param name="action">The actions to carry out when the file is available.</param>
        /// <param name="interval">The sleeping time before the next file check.</param>
        /// <param name="checkLock">Check if the file is locked, or just check its existence?</param>
        /// <param name="impersonate">Should we impersonate during IO operations?</param>
        private void WatchFileAvailability(FileInfo file, Action action, int interval, bool checkLock, bool impersonate)
        {
            // This loop has no time limit: if the file never appears, the worker keeps polling
            // every interval milliseconds for the life of the process.
            do
            {
                file.Refresh();
                if (file.Exists
                    && (!checkLock || !IsFileLocked(file, impersonate)))
                {
                    // Break out only once the file exists and, when checkLock is set, can also be
                    // opened exclusively. The callback then runs on this worker thread, not on the
                    // UI thread.
                    break; // File is available, victory
                }

                System.Threading.Thread.Sleep(interval);
            } while (true);

            if (action != null)
            {
                action.Invoke();
            }
        }

        /// <summary>
        /// Is the given file being opened with write access by another process?
        /// </summary>
        /// <param name="file">The file to examine.</param>
        /// <param name="impersonate">Should we impersonate during IO operations?</param>
        /// <returns>Is the given file being opened with write access by another process?</returns>
        private bool IsFileLocked(FileInfo file, bool impersonate = false)
        {
            FileStream stream = null;
            // Any impersonation is created before the open and disposed in finally, so the open
            // runs under the publishing identity and the identity ends on every path.
            NetworkImpersonation impersonation = impersonate ? CreatePublishingImpersonation() : null;

            try
            {
                // Opening with FileShare.None fails while any other handle is open on the file.
                // That is how a file still being written by the crashing process is detected.
                stream = file.Open(FileMode.Open, FileAccess.ReadWrite, FileShare.None);
            }
            catch (IOException)
            {
                // The file is unavailable because it is: still being written to or being processed by another thread, or does not exist
                return true;
            }
            finally
            {
                if (stream != null)
                {
                    stream.Close();
                }

                if (impersonation != null)
                {
                    impersonation.Dispose();
                }
            }

            return false;
        }

        /// <summary>
        /// Parse the content of the crash data file.
        /// </summary>
        /// <returns>Was the crash data successfully parsed?</returns>
        private bool ParseCrashData()
        {
            this.Log().Debug("Parsing crash data from '{0}'", CrashDataFileInfo.FullName);

            lock (_crashDataLock)
            {
                try
                {
                    CrashData data = CrashData.Deserialize(CrashDataFileInfo);

                    if (data == null)
                    {
                        ReportUnrecoverableError(App.ShutdownCode.BadCrashData, "Deserialized crash data was empty");
                        return false;
                    }

                    // The log watcher may have fired before the crash data was parsed. Its content
                    // replaces the log text carried in crash.json, and an empty or absent log
                    // leaves the parsed value in place.
                    if (!string.IsNullOrEmpty(_tempCrashLogContent))
                    {
                        // Prioritize content from the dump file *_crash.log.
                        // In the absence of such file, initial value will be used.
                        data.CrashLog = _tempCrashLogContent;
                    }

                    // An empty Version means crash.json carried none, so this tool's own version
                    // details are used instead. IsOfficial is taken from the data before this
                    // fallback is applied.
                    bool isOfficial = !string.IsNullOrEmpty(data.Version);
                    if (string.IsNullOrEmpty(data.Version))
                    {
                        data.Version = VersionHelper.GetFullVersionString();
                        data.VersionKey = VersionHelper.Version;
                        data.VersionChangelist = VersionHelper.Changelist;
                        data.BaseChangelist = VersionHelper.BaseChangelist;
                        data.PatchedChangelists = VersionHelper.PatchedChangelists;
                    }

                    // Assigning CrashData fires its setter, which fills Version, IsOfficial,
                    // Message, Callstack and CrashLog. Those values come from the data as it
                    // stands at this moment.
                    CrashData = data;
                    IsOfficial = isOfficial;
                    // A null user name in the crash data falls back to the account running this
                    // tool.
                    CrashRepositoryDirInfo = CreateRepositoryDirectory(CrashData.VersionKey, CrashData.VersionChangelist, CrashData.UserName ?? Environment.UserName);
                    // MiniDumpPath is combined with RootDirInfo for the local dump and with the
                    // repository folder for the published copy, so it is expected to be a path
                    // relative to both.
                    DumpFileInfo           = new FileInfo(Path.Combine(RootDirInfo.FullName, CrashData.MiniDumpPath));
                    // Setting RepositoryDumpFileInfo also derives RepositoryArchiveFileInfo. For
                    // example, a dump "a.dmp" gives "a.logs.zip" in the same folder.
                    RepositoryDumpFileInfo = new FileInfo(Path.Combine(CrashRepositoryDirInfo.FullName, CrashData.MiniDumpPath));
                }

                catch (Exception ex)
                {
                    ReportUnrecoverableError(App.ShutdownCode.BadCrashData, "Something went wrong while parsing the crash data", ex);
                    return false;
                }
                finally
                {
                    // IsProcessing is cleared on success and on failure alike. Once this finally
                    // has run, the interactive view no longer shows the waiting state.
                    IsProcessing = false;
                }

                // In non-interactive mode the lookup is skipped, because OnReadySignaled submits
                // right away and shuts down. This call still holds _crashDataLock, so log updates
                // wait until the lookup finishes.
                if (!IsNonInteractive)
                {
                    // Fetch backend info silently while waiting for the user to cooperate.
                    var cfp = new CrashFingerPrint(CrashData);
                    FetchCrashAggregateInfo(Settings.Default.JiraProject, cfp.Code, cfp.Subcode);
                }
            }

            return true;
        }

        private void FetchCrashAggregateInfo(string jiraProject, UInt64 code, UInt64 subcode)
        {
            this.Log().Debug("Getting previous crash occurrences: jiraProject = '{0}', code = '{1}', subcode = '{2}'", jiraProject, code, subcode);

            IsFetchingInfo = true;

            try
            {
                var crashRestService = new CrashRestService(Settings.Default.CrashRestService);
                CrashAggregate aggregate = crashRestService.GetCrash(jiraProject, code, subcode, true);
                if (aggregate != null)
                {
                    // The first non-empty key is used. An aggregate with no usable keys leaves
                    // JiraKey unchanged.
                    var firstKey = aggregate.JiraKeys.FirstOrDefault(k => !string.IsNullOrEmpty(k));
                    if (!string.IsNullOrEmpty(firstKey))
                    {
                        JiraKey = firstKey;
                    }
                }
            }
            catch (Exception ex)
            {
                this.Log().Error(ex, "Problems occurred while fetching crash aggregate.");
                // The full exception text is kept for display. A failed lookup does not block
                // submission.
                FetchingError = ex.ToString();
            }
            finally
            {
                IsFetchingInfo = false;
                // HasFetchedInfo is set on success and failure alike. Check FetchingError to tell
                // the two apart.
                HasFetchedInfo = true;
            }
        }

        /// <summary>
        /// Creates a NetworkImpersonation object for publishing
        /// </summary>
        /// <returns>The NetworkImpersonation object.</returns>
        private NetworkImpersonation CreatePublishingImpersonation()
        {
            // Callers wrap this result in using blocks and null checks, so returning null means
            // the IO runs under the current user.
            return null;
        }

        /// <summary>
        /// Create a repository directory for the given version key and user name.
        /// </summary>
        /// <param name="versionKey">The version of the application which generated the crash.</param>
        /// <param name="versionChangelist">The changelist of the application which generated the crash.</param>
        /// <param name="userName">The name of the user who triggered the crash.</param>
        /// <returns>The directory to publish the crash report in.</returns>
        private DirectoryInfo CreateRepositoryDirectory(string versionKey, string versionChangelist, string userName)
        {
            string crashPath = Settings.Default.CrashRepositoryPath_Zenmera;
            if (string.IsNullOrEmpty(crashPath))
            {
                // A missing path stops parsing. ParseCrashData catches this and reports
                // BadCrashData.
                throw new InvalidDataException("Must configure a path to publish crash dumps and associated data, configured path presently null or empty (CrashRepositoryPath)");
            }

            // Each crash will be published in this directory and below.
            var baseDirInfo = new DirectoryInfo(crashPath);

            var repoDirInfo = baseDirInfo; // Initial condition
            if (Settings.Default.BuildRepositoryPathWithVersion)
            {
                repoDirInfo = new DirectoryInfo(Path.Combine(repoDirInfo.FullName, CrashData.GetRepositoryVersionFolderName(versionKey, versionChangelist)));
            }
            if (Settings.Default.BuildRepositoryPathWithUsername)
            {
                repoDirInfo = new DirectoryInfo(Path.Combine(repoDirInfo.FullName, userName));
            }
            
            this.Log().Info("Repository directory: '{0}'", repoDirInfo.FullName);

            try
            {
                // A using block with a null resource is legal in C#; Dispose is simply skipped.
                // That keeps this block valid when CreatePublishingImpersonation returns null.
                using (CreatePublishingImpersonation())
                {
                    repoDirInfo.EnsureExists();
                }
            }
            catch (System.ComponentModel.Win32Exception ex)
            {
                this.Log().Error(new SendCrashMailTriggerException(ex),
                    "Could not create publish directory '{0}'; impersonation error",
                    repoDirInfo.FullName);
            }
            catch (UnauthorizedAccessException ex)
            {
                this.Log().Error(new SendCrashMailTriggerException(ex),
                    "Could not create publish directory '{0}'; {1} doesn't have the rights",
                    repoDirInfo.FullName,
                    Environment.UserName);
            }

            return repoDirInfo;
        }

        /// <summary>
        /// Move the generated dump to the crash repository directory.
        /// </summary>
        public void PublishCrashDump()
        {
            IsPublishingDump = true;
            
            try
            {
                lock (_crashDataLock)
                {
                    // The published path is recorded in CrashData before the move, so the report
                    // carries it even if the move then fails.
                    CrashData.PublishedDumpFilePath = RepositoryDumpFileInfo.FullName;
                }

                // Access network through impersonation credentials depending on configuration
                using (CreatePublishingImpersonation())
                {
                    // This is a move, not a copy. On success the local dump no longer exists.
                    DumpFileInfo.MoveTo(RepositoryDumpFileInfo.FullName);
                }
            }
            // Losing the dump file isn't a big deal.
            catch (Exception ex)
            {
                // All errors are logged and swallowed. Failing to publish the dump does not stop
                // the report.
                this.Log().Error(new SendCrashMailTriggerException(ex), "Could not publish mini dump; crash data is still valid, but dump won't be available");
            }
            finally
            {
                IsPublishingDump = false;
            }
        }

        /// <summary>
        /// Move the current log directory to the new crash directory.
        /// </summary>
        public void PublishCrashContext()
        {
            IsPublishingArchive = true;

            try
            {
                // Archive can't be copied where it is being built.
                lock (_crashDataLock)
                {
                    // The intended archive path is recorded before the archive is built, so it is
                    // in CrashData even if publishing fails.
                    CrashData.PublishedArchivePath = RepositoryArchiveFileInfo.FullName;
                }
                // The crashlogs folder next to this executable is merged into the context folder,
                // so it is included in the zip.
                var appLogsDirInfo = new DirectoryInfo(Path.Combine(GetCurrentDirectory().FullName, "crashlogs"));
                // The zip is built in the root folder, not in ContextDirInfo, because
                // CreateFromDirectory cannot write into the folder it is zipping.
                var tempArchiveFileInfo = new FileInfo(Path.Combine(RootDirInfo.FullName, RepositoryArchiveFileInfo.Name));

                this.Log().Info(() =>
                {
                    var builder = new System.Text.StringBuilder();
                    builder.AppendLine(" -- Gathering logs and publishing them to network share");
                    builder.AppendFormat("\n\t* crashlogs          : {0}", appLogsDirInfo.FullName);
                    builder.AppendFormat("\n\t* Local context      : {0}", ContextDirInfo.FullName);
                    builder.AppendFormat("\n\t* Temp archive       : {0}", tempArchiveFileInfo.FullName);
                    builder.AppendFormat("\n\t* Repository archive : {0}", RepositoryArchiveFileInfo.FullName);
                    return builder.ToString();
                });

                // Extending temp context with app logs
                if (appLogsDirInfo.Exists)
                {
                    appLogsDirInfo.CopyTo(ContextDirInfo);
                }

                // Removing previous
                if (tempArchiveFileInfo.Exists)
                {
                    // CreateFromDirectory throws if the target already exists, so any leftover
                    // temp archive is removed first.
                    tempArchiveFileInfo.ForceDelete();
                }

                // Generating archive
                System.IO.Compression.ZipFile.CreateFromDirectory(ContextDirInfo.FullName, tempArchiveFileInfo.FullName);

                //  Publishing archive
                using (CreatePublishingImpersonation())
                {
                    // The existing repository archive is deleted, and Refresh updates the cached
                    // Exists, so CopyTo does not fail on an existing file.
                    if (RepositoryArchiveFileInfo.Exists)
                    {
                        //  Removing previous
                        RepositoryArchiveFileInfo.ForceDelete();
                        RepositoryArchiveFileInfo.Refresh();
                    }
                    tempArchiveFileInfo.CopyTo(RepositoryArchiveFileInfo.FullName);
                }
                // The temp archive is only deleted after a successful copy. If an earlier step
                // throws, it stays in the root folder and is removed on the next run.
                tempArchiveFileInfo.ForceDelete();
            }
            // Losing the log files isn't a big deal.
            catch (Exception ex)
            {
                // All errors are logged and swallowed. Losing the archive does not stop the
                // report.
                this.Log().Error(new SendCrashMailTriggerException(ex), "Could not gather and publish logs; crash data is still valid, but logs won't be available");
            }
            finally
            {
                IsPublishingArchive = false;
            }
        }

        /// <summary>
        /// Get the current directory.
        /// </summary>
        /// <returns>The current directory.</returns>
        private DirectoryInfo GetCurrentDirectory()
        {
            string currentFilePath;
            try
            {
                // MainModule can throw in some process contexts. Each fallback tries a different
                // source for the executable path.
                currentFilePath = Process.GetCurrentProcess().MainModule.FileName;
            }
            catch (Exception ex1)
            {
                // log out exception, just to know in case of problem.
                // side note: "Operation not supported" can be ignored.
                this.Log().Debug(ex1, "Could not get the currentProcess Main module filename, try something else...");

                try
                {
                    currentFilePath = System.Reflection.Assembly.GetEntryAssembly().ManifestModule.Assembly.Location;
                }
                catch (Exception ex2)
                {
                    // log out exception, just to know in case of problem.
                    // side note: "Operation not supported" can be ignored.
                    this.Log().Debug(ex2, "Could not get the entry Assembly manifest module's location, try something else...");

                    try
                    {
                        currentFilePath = System.Reflection.Assembly.GetExecutingAssembly().Location;
                    }
                    catch (Exception ex3)
                    {
                        // log out exception, just to know in case of problem.
                        // side note: "Operation not supported" can be ignored.
                        this.Log().Debug(ex3, "Could not get the GetExecutingAssembly location, Giving up...");
                        // With this placeholder, GetDirectoryName returns an empty string, which
                        // becomes ".", the working directory.
                        currentFilePath = "unknown.app";
                    }
                }
            }

            string currentDirectoryPath = Path.GetDirectoryName(currentFilePath);
            if (string.IsNullOrEmpty(currentDirectoryPath))
            {
                currentDirectoryPath = ".";
            }

            return new DirectoryInfo(currentDirectoryPath);
        }

        /// <summary>
        /// Something's wrong while during crash resolving.
        /// </summary>
        /// <param name="code">Shutdown code.</param>
        /// <param name="message">The error message to print out.</param>
        /// <param name="ex">The exception, if any.</param>
        private void ReportUnrecoverableError(App.ShutdownCode code, string message, Exception ex = null)
        {
            // The log entry wraps the exception even when ex is null.
            this.Log().Error(new SendCrashMailTriggerException(ex), message);

            IsUnrecoverable = true;

            // Prompt Interactive user only
            if (!IsNonInteractive)
            {
                _reportService.Report(message, ex);
            }

            // This is marshalled to the dispatcher because callers run on worker threads. Invoke
            // blocks until the shutdown call has run.
            App.Current.Dispatcher.Invoke(() => App.Current.Shutdown(code));
        }
    }
}
