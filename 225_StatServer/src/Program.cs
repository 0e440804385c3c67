/*
 * Runs a statistics collection service that accepts WCF calls over net.tcp and records client
 * sessions and per-build-rule request timings in a SQL Server database. Main takes a named mutex
 * so a second start exits early, builds one StatServer, and blocks on its Terminated handle. The
 * constructor resolves the connection strings, describes three tables, starts a single logger
 * worker, creates the database and its tables when absent, and opens the WCF endpoint last.
 * Clients call Connect to register a session and receive its id, then call UpdateStats with that
 * id; build rule names become BuildRules ids through a locked in-memory cache backed by the
 * database. Log calls from any thread are queued to the logger worker, which alone touches the log
 * file.
 */
using System;
using System.IO;
using System.Reflection;
using System.ServiceModel;
using System.ServiceModel.Channels;
using System.Text;
using System.Threading;
using System.Collections.Generic;
using System.Data.SqlClient;
using RENNOTIX.Tools.StatServerServices;
using RENNOTIX.Tools.Base;
using System.ServiceModel.Description;

namespace StatServer
{
    /// <summary>
    /// Process entry point: it only guards against a second running instance and keeps the process
    /// alive while the service object handles calls.
    /// </summary>
    static class Program
    {
        /// <summary>
        /// Returns 1 when the mutex already exists and 0 once the server's Terminated handle is
        /// signaled; exceptions thrown while constructing StatServer (SQL or WCF failures) are not
        /// caught here.
        /// </summary>
        static int Main()
        {
            // Registered first so failures during server construction are also reported on the
            // console.
            AppDomain.CurrentDomain.UnhandledException += AppDomainUnhandledExceptionHandler;

            // The mutex lives for the whole using block, so it exists while the server runs; isNew
            // is false when another process had already created a mutex with this name, and the
            // "Local\" prefix limits the name to the current session.
            using (new System.Threading.Mutex(false, "Local\\StatServer_" + Assembly.GetExecutingAssembly().Location.GetHashCode(), out bool isNew))
            {
                if (!isNew)
                {
                    Console.WriteLine("another instance is already running");
                    return 1;
                }

                Console.WriteLine("StatServer running...");

                StatServer server = new StatServer();
                // The main thread does nothing but wait here; WCF dispatches Connect and
                // UpdateStats on its own threads, so the process stays up until terminatedEvent is
                // set.
                server.Terminated.WaitOne();

                return 0;
            }
        }

        /// <summary>
        /// Writes only the message to the console; for a non-terminating exception the runtime
        /// still ends the process after this handler returns.
        /// </summary>
        static void AppDomainUnhandledExceptionHandler(object sender, UnhandledExceptionEventArgs args)
        {
            Exception ex = (Exception)args.ExceptionObject;
            Console.WriteLine("AppDomain Unhandled Exception: {0}", ex.Message);
        }
    }

    /// <summary>
    /// Single instance with Multiple concurrency means every client call runs against this one
    /// object and calls may overlap, which is why the build rule cache is guarded by a lock while
    /// the SQL methods open their own connection per call. Exception details are returned to
    /// clients inside faults.
    /// </summary>
    [ServiceBehavior(InstanceContextMode = InstanceContextMode.Single, IncludeExceptionDetailInFaults = true,
    ConcurrencyMode = ConcurrencyMode.Multiple)]
    sealed class StatServer : IStatServer
    {
        /// <summary>
        /// The order matters: connection strings are needed by the database check, table
        /// definitions must exist before CreateDatabase uses them, and WCF is opened last so no
        /// client call can arrive before the database is ready. Any exception here propagates out
        /// to Main.
        /// </summary>
        public StatServer()
        {
            // StatServer.exe.config may name the SQL Server to use (here: the stand-in on loopback).
            masterDBConnectionString = System.Configuration.ConfigurationManager.AppSettings["ConnectionString"] ?? string.Format(@"server={0};Trusted_Connection=yes", sqlServerName);
            // The application setting, when present, replaces the built-in server string entirely;
            // the catalog is then appended, giving "<master string>;Initial
            // Catalog=ResourceServerStats" for all per-call work.
            connectionString = string.Format(@"{0};Initial Catalog={1}", masterDBConnectionString, databaseName);

            // database definition
            sessionsTable = new TableDefinition(
                tableName: "Sessions",
                columnDefinitions: new string[] 
                {
                    "id INT IDENTITY",                                                                        // Auto incrementing primary key, starting at 1
                    "connect_time BIGINT",                                                                    // DateTime.Now.Ticks
                    "machine_name NVARCHAR(128)",                                                             // Name of client machine
                    "user_name NVARCHAR(128)",                                                                // Name of the user
                    "graphics_card NVARCHAR(256)",                                                            // Name of graphics device driver
                    "processor_name NVARCHAR(256)",                                                           // Name of processor
                    "physical_processor_count INT",                                                           // Number of physical processors
                    "core_count INT",                                                                         // Total number of cores
                    "logical_core_count INT",                                                                 // Total number of cores with hyperthreads included
                    "operating_system NVARCHAR(128)",                                                         // Name of the operating system
                    "bits INT",                                                                               // number of bits of the architecture (32 or 64)
                    "total_physical_memory BIGINT",                                                           // Total memory
                    "project_path NVARCHAR(256)",                                                             // The absolute path to the project in perforce
                    "build_path NVARCHAR(256)",                                                               // The relative path assets get packed into
                    "max_simultaneous_requests_being_packed_setting INT",                                     // MaxSimultaneousRequestsBeingPacked setting
                    "number_of_worker_threads_setting INT",                                                   // WorkerThreadCount setting
                    "enable_cache_upload_setting BIT",                                                        // EnableDependencyCacheUpload setting
                    "enable_cache_download_setting BIT",                                                      // EnableDependencyCacheDownload setting
                    "cache_hostname_setting NVARCHAR(128)",                                                   // DependencyCacheHostname setting
                    "use_distributed_cache_setting BIT",                                                      // UseDistributedDependencyCache setting
                },
                primaryKey: new string[] { "id" },
                indices: new string[] { });

            // Rules are configurations/*.bat files that give rise to packing builds
            // Because the list of build rules is pretty long, we get better
            // storage efficiency and query speed by storing them in a separate
            // table and referring to the rows in the table rather than storing
            // the name of the build rule for each row in the stats table.
            buildRulesTable = new TableDefinition(
                tableName: "BuildRules",
                columnDefinitions: new string[]
                {
                    "id INT IDENTITY",                                                                      // Auto incrementing primary key, starting at 1
                    "name NVARCHAR(128) NOT NULL",                                                          // Name of build rule
                },
                primaryKey: new string[] { "id" },
                indices: new string[] { "name" });

            // One row per UpdateStats call; session_id and build_rule_id hold ids from Sessions
            // and BuildRules, but only the primary key is declared, so the database does not
            // enforce those links.
            statsTable = new TableDefinition(
                tableName: "Stats",
                columnDefinitions: new string[]
                {
                    "id INT IDENTITY",                                                                      // Auto incrementing primary key, starting at 1
                    "session_id INT",                                                                       // The RequestStats.SessionID value
                    "begin_time BIGINT",                                                                    // The RequestStats.BeginTime value
                    "end_time BIGINT",                                                                      // The RequestStats.EndTime value
                    "build_rule_id INT",                                                                    // Reference to the row in the BuildRules table
                    "requestCount INT",                                                                     // The RequestStats.RequestCount value
                    "downloadFromCacheCount INT",                                                           // The RequestStats.DownloadFromCacheCount value
                    "packCount INT",                                                                        // The RequestStats.PackCount value
                    "extractStaticDependenciesStepTime BIGINT",                                             // The RequestStats.ExtractStaticDependenciesStepTime value
                    "waitingForStaticDependenciesTime BIGINT",                                              // The RequestStats.WaitingForStaticDependenciesTime value
                    "analyzeStaticDependenciesStepTime BIGINT",                                             // The RequestStats.AnalyzeStaticDependenciesStepTime value
                    "extractDynamicDependenciesStepTime BIGINT",                                            // The RequestStats.ExtractDynamicDependenciesStepTime value
                    "waitingForDynamicDependenciesTime BIGINT",                                             // The RequestStats.WaitingForDynamicDependenciesTime value
                    "analyzeDynamicDependenciesStepTime BIGINT",                                            // The RequestStats.AnalyzeDynamicDependenciesStepTime value
                    "waitingForCacheDependenciesTime BIGINT",                                               // The RequestStats.WaitingForCacheDependenciesTime value
                    "queryCacheForAvailabilityStepTime BIGINT",                                             // The RequestStats.QueryCacheForAvailabilityStepTime value
                    "queryCacheTime BIGINT",                                                                // The RequestStats.QueryCacheTime value
                    "downloadFromCacheStepTime BIGINT",                                                     // The RequestStats.DownloadFromCacheStepTime value
                    "downloadFromCacheTime BIGINT",                                                         // The RequestStats.DownloadFromCacheTime value
                    "packStepTime BIGINT",                                                                  // The RequestStats.PackStepTime value
                    "finalizeStepTime BIGINT",                                                              // The RequestStats.FinalizeStepTime value
                    "onHoldTime BIGINT",                                                                    // The RequestStats.OnHoldTime value
                    "packTime BIGINT",                                                                      // The RequestStats.PackTime value
                    "downloadFromCacheSize BIGINT",                                                         // The RequestStats.DownloadFromCacheSize value
                },
                primaryKey: new string[] { "id" },
                indices: new string[] { });

            // create log file
            this.logFilename = Path.ChangeExtension(Path.GetFileName(Assembly.GetExecutingAssembly().Location), ".log");

            // create a logging thread
            this.logThread = new WorkerThreads("Logger", 1, WorkerThreads.Option.SingleQueue);

            // create termination event which may be triggered by WCF
            this.terminatedEvent = new ManualResetEvent(false);

            // init build rule cache used for faster look-ups
            this.buildRuleLockObj = new object();
            // Lookups ignore case, so names differing only in letter case resolve to whichever id
            // was cached first in this process.
            this.buildRuleCache = new Dictionary<string, int>(StringComparer.OrdinalIgnoreCase);

            // init log
            Log("[SERVER] starting...");

            // create the logger thread
            this.logThread.Start();

            // Tables are created only together with a new database; an existing database is used
            // as it is.
            if(!DoesDatabaseExist())
            {
                CreateDatabase();
            }

            // init wcf
            InitWCFHosting();
        }

        /// <summary>
        /// Exposed as a WaitHandle so callers can wait on it but cannot set or reset it.
        /// </summary>
        public WaitHandle Terminated
        {
            get
            {
                return this.terminatedEvent;
            }
        }

        /// <summary>
        /// Inserts one Sessions row describing the client machine and its settings, and returns the
        /// new row id together with an update interval of 60 seconds; the client is expected to
        /// pass that id as RequestStats.SessionID in later UpdateStats calls.
        /// </summary>
        public ServerSideStatsConfig Connect(ClientInfo clientInfo)
        {
            Log($"New client connected. Machine: {clientInfo.MachineName} User: {clientInfo.UserName}");

            ServerSideStatsConfig result = null;

            // use database
            {
                // A fresh connection per call keeps concurrent calls independent; SqlClient pools
                // the underlying connections.
                using (SqlConnection connection = new SqlConnection(connectionString))
                {
                    using (SqlCommand command = connection.CreateCommand())
                    {
                        connection.Open();

                        // If any step throws before Commit, disposing the transaction rolls the
                        // insert back, and the exception goes back to the client as a fault.
                        using (SqlTransaction transaction = connection.BeginTransaction())
                        {
                            // build result structure
                            result = new ServerSideStatsConfig()
                            {
                                UpdateFrequency = 60.0f, // seconds
                            };

                            command.Transaction = transaction;
                            command.CommandType = System.Data.CommandType.Text;
                            // The INSERT and the SCOPE_IDENTITY query run as one batch, so the id
                            // returned is the one generated by this insert and not by another
                            // session's concurrent insert.
                            command.CommandText = "INSERT INTO Sessions (connect_time, machine_name, user_name, graphics_card, processor_name, physical_processor_count, core_count, logical_core_count, operating_system, bits, total_physical_memory, project_path, build_path, max_simultaneous_requests_being_packed_setting, number_of_worker_threads_setting, enable_cache_upload_setting, enable_cache_download_setting, cache_hostname_setting, use_distributed_cache_setting) VALUES (@connect_time, @machine_name, @user_name, @graphics_card, @processor_name, @physical_processor_count, @core_count, @logical_core_count, @operating_system, @bits, @total_physical_memory, @project_path, @build_path, @max_simultaneous_requests_being_packed_setting, @number_of_worker_threads_setting, @enable_cache_upload_setting, @enable_cache_download_setting, @cache_hostname_setting, @use_distributed_cache_setting); SELECT SCOPE_IDENTITY()";
                            // Local time in ticks, that is 100-nanosecond units counted from
                            // midnight of 1 January of year 1.
                            command.Parameters.AddWithValue("connect_time", DateTime.Now.Ticks);
                            // A parameter whose value is null would be treated as not supplied and
                            // the command would fail, so null strings are replaced by DBNull to
                            // store SQL NULL.
                            command.Parameters.AddWithValue("machine_name", (object)clientInfo.MachineName ?? DBNull.Value);
                            command.Parameters.AddWithValue("user_name", (object)clientInfo.UserName ?? DBNull.Value);
                            command.Parameters.AddWithValue("graphics_card", (object)clientInfo.GraphicsCard ?? DBNull.Value);
                            command.Parameters.AddWithValue("processor_name", (object)clientInfo.ProcessorName ?? DBNull.Value);
                            command.Parameters.AddWithValue("physical_processor_count", clientInfo.PhysicalProcessorCount);
                            command.Parameters.AddWithValue("core_count", clientInfo.CoreCount);
                            command.Parameters.AddWithValue("logical_core_count", clientInfo.LogicalCoreCount);
                            command.Parameters.AddWithValue("operating_system", (object)clientInfo.OperatingSystem ?? DBNull.Value);
                            command.Parameters.AddWithValue("bits", clientInfo.Bits);
                            // Explicitly converted to long, matching the BIGINT column.
                            command.Parameters.AddWithValue("total_physical_memory", (long)clientInfo.TotalPhysicalMemory);
                            command.Parameters.AddWithValue("project_path", (object)clientInfo.ProjectPath ?? DBNull.Value);
                            command.Parameters.AddWithValue("build_path", (object)clientInfo.BuildPath ?? DBNull.Value);
                            command.Parameters.AddWithValue("max_simultaneous_requests_being_packed_setting", clientInfo.MaxSimultaneousRequestsBeingPackedSetting);
                            command.Parameters.AddWithValue("number_of_worker_threads_setting", clientInfo.NumberOfWorkerThreadsSetting);
                            command.Parameters.AddWithValue("enable_cache_upload_setting", clientInfo.EnableCacheUploadSetting);
                            command.Parameters.AddWithValue("enable_cache_download_setting", clientInfo.EnableCacheDownloadSetting);
                            command.Parameters.AddWithValue("cache_hostname_setting", (object)clientInfo.CacheHostnameSetting ?? DBNull.Value);
                            command.Parameters.AddWithValue("use_distributed_cache_setting", clientInfo.UseDistributedCacheSetting);
                            // SCOPE_IDENTITY yields a numeric value that arrives boxed as decimal;
                            // it must be unboxed to decimal first, because a direct (int) cast of
                            // the boxed object throws InvalidCastException.
                            result.SessionID = (int)(decimal)command.ExecuteScalar();

                            transaction.Commit();
                        }
                    }
                }
            }

            // Stays null only if an exception was thrown, in which case this line is not reached.
            return result;
        }

        /// <summary>
        /// Appends one Stats row per call with the caller's timings and counts copied column for
        /// column; nothing checks that SessionID came from Connect, so any integer is stored as
        /// given.
        /// </summary>
        public void UpdateStats(RequestStats stats)
        {
            Log($"Session {stats.SessionID} updating stats for rule {stats.BuildRule}");

            using (SqlConnection connection = new SqlConnection(connectionString))
            {
                using (SqlCommand command = connection.CreateCommand())
                {
                    connection.Open();

                    using (SqlTransaction transaction = connection.BeginTransaction())
                    {
                        command.Transaction = transaction;
                        command.CommandType = System.Data.CommandType.Text;
                        command.CommandText = "INSERT INTO Stats (session_id, begin_time, end_time, build_rule_id, requestCount, downloadFromCacheCount, packCount, extractStaticDependenciesStepTime, waitingForStaticDependenciesTime, analyzeStaticDependenciesStepTime, extractDynamicDependenciesStepTime, waitingForDynamicDependenciesTime, analyzeDynamicDependenciesStepTime, waitingForCacheDependenciesTime, queryCacheForAvailabilityStepTime, queryCacheTime, downloadFromCacheStepTime, downloadFromCacheTime, packStepTime, finalizeStepTime, onHoldTime, packTime, downloadFromCacheSize) VALUES (@session_id, @begin_time, @end_time, @build_rule_id, @requestCount, @downloadFromCacheCount, @packCount, @extractStaticDependenciesStepTime, @waitingForStaticDependenciesTime, @analyzeStaticDependenciesStepTime, @extractDynamicDependenciesStepTime, @waitingForDynamicDependenciesTime, @analyzeDynamicDependenciesStepTime, @waitingForCacheDependenciesTime, @queryCacheForAvailabilityStepTime, @queryCacheTime, @downloadFromCacheStepTime, @downloadFromCacheTime, @packStepTime, @finalizeStepTime, @onHoldTime, @packTime, @downloadFromCacheSize);";
                        command.Parameters.AddWithValue("session_id", stats.SessionID);
                        command.Parameters.AddWithValue("begin_time", stats.BeginTime);
                        command.Parameters.AddWithValue("end_time", stats.EndTime);
                        // GetBuildRuleID runs while the parameters are being filled, using its own
                        // connection and transaction that commit on their own, so a newly inserted
                        // build rule stays in BuildRules even if this stats insert later fails.
                        command.Parameters.AddWithValue("build_rule_id", GetBuildRuleID(stats.BuildRule));
                        command.Parameters.AddWithValue("requestCount", stats.RequestCount);
                        command.Parameters.AddWithValue("downloadFromCacheCount", stats.DownloadFromCacheCount);
                        command.Parameters.AddWithValue("packCount", stats.PackCount);
                        command.Parameters.AddWithValue("extractStaticDependenciesStepTime", stats.ExtractStaticDependenciesStepTime);
                        command.Parameters.AddWithValue("waitingForStaticDependenciesTime", stats.WaitingForStaticDependenciesTime);
                        command.Parameters.AddWithValue("analyzeStaticDependenciesStepTime", stats.AnalyzeStaticDependenciesStepTime);
                        command.Parameters.AddWithValue("extractDynamicDependenciesStepTime", stats.ExtractDynamicDependenciesStepTime);
                        command.Parameters.AddWithValue("waitingForDynamicDependenciesTime", stats.WaitingForDynamicDependenciesTime);
                        command.Parameters.AddWithValue("analyzeDynamicDependenciesStepTime", stats.AnalyzeDynamicDependenciesStepTime);
                        command.Parameters.AddWithValue("waitingForCacheDependenciesTime", stats.WaitingForCacheDependenciesTime);
                        command.Parameters.AddWithValue("queryCacheForAvailabilityStepTime", stats.QueryCacheForAvailabilityStepTime);
                        command.Parameters.AddWithValue("queryCacheTime", stats.QueryCacheTime);
                        command.Parameters.AddWithValue("downloadFromCacheStepTime", stats.DownloadFromCacheStepTime);
                        command.Parameters.AddWithValue("downloadFromCacheTime", stats.DownloadFromCacheTime);
                        command.Parameters.AddWithValue("packStepTime", stats.PackStepTime);
                        command.Parameters.AddWithValue("finalizeStepTime", stats.FinalizeStepTime);
                        command.Parameters.AddWithValue("onHoldTime", stats.OnHoldTime);
                        command.Parameters.AddWithValue("packTime", stats.PackTime);
                        command.Parameters.AddWithValue("downloadFromCacheSize", stats.DownloadFromCacheSize);
                        // No identity is read back, so a plain ExecuteNonQuery suffices.
                        command.ExecuteNonQuery();

                        transaction.Commit();
                    }
                }
            }
        }

        /// <summary>
        /// Maps a build rule name to its BuildRules id: a cache hit returns at once, otherwise the
        /// table is searched and, if the name is absent, a new row is inserted; either result is
        /// cached. The lock is held across the database round trip, so two calls in this process
        /// introducing the same new name run one after the other, and the second finds the cached
        /// id. Example: the first "a.bat" misses the cache and the table, gets inserted as id 1 and
        /// cached; every later "a.bat" or "A.BAT" returns 1 from the cache.
        /// </summary>
        private int GetBuildRuleID(string buildRule)
        {
            // use cache
            lock(buildRuleLockObj)
            {
                // A null buildRule makes TryGetValue throw ArgumentNullException, which reaches
                // the client as a fault.
                if (buildRuleCache.TryGetValue(buildRule, out int cachedID))
                {
                    return cachedID;
                }

                using (SqlConnection connection = new SqlConnection(connectionString))
                {
                    connection.Open();

                    using (SqlTransaction transaction = connection.BeginTransaction())
                    {
                        // do a lookup first
                        int id;

                        using (SqlCommand command = connection.CreateCommand())
                        {
                            command.Transaction = transaction;
                            command.CommandType = System.Data.CommandType.Text;
                            command.CommandText = "SELECT BuildRules.id FROM BuildRules WHERE BuildRules.name = @name";
                            command.Parameters.AddWithValue("@name", buildRule);

                            using (SqlDataReader reader = command.ExecuteReader())
                            {
                                if (reader.Read())
                                {
                                    id = reader.GetInt32(0);
                                    // Add and not an indexer assignment: the lock ensures the name
                                    // was checked and missed just above, so no duplicate key can
                                    // be present.
                                    buildRuleCache.Add(buildRule, id);

                                    // Returning here disposes the transaction without a commit; it
                                    // only read data, so the rollback changes nothing.
                                    return id;
                                }
                            }
                        }

                        // didn't exist, create it
                        using (SqlCommand command = connection.CreateCommand())
                        {
                            command.Transaction = transaction;
                            command.CommandType = System.Data.CommandType.Text;
                            command.CommandText = "INSERT INTO BuildRules (name) VALUES (@name); SELECT SCOPE_IDENTITY()";
                            command.Parameters.AddWithValue("name", buildRule);
                            // Same decimal unboxing as in Connect, since SCOPE_IDENTITY also
                            // returns numeric here.
                            id = (int)(decimal)command.ExecuteScalar();
                            buildRuleCache.Add(buildRule, id);
                        }

                        // The insert becomes permanent only here; if Commit throws, the id has
                        // already been added to the cache above.
                        transaction.Commit();

                        return id;
                    }
                }
            }
        }

        /// <summary>
        /// Hosts this very object as the service: passing an instance to ServiceHost requires
        /// InstanceContextMode.Single, otherwise opening the host fails. Throttling falls back to
        /// code defaults, and the endpoint is built in code with binary encoding over TCP.
        /// </summary>
        private void InitWCFHosting()
        {
            // create service host
            this.wcfHost = new ServiceHost(this);

            // Add behavior for controling threading, if running without a behavior in the config file
            var serviceThrottlingBehavior = this.wcfHost.Description.Behaviors.Find<ServiceThrottlingBehavior>();
            // A throttling behavior supplied by the configuration file is kept untouched; the
            // defaults below apply only when none exists.
            if (serviceThrottlingBehavior == null)
            {
                serviceThrottlingBehavior = new ServiceThrottlingBehavior();
                // Scales with the machine, for example 8 logical processors allow 128 calls at
                // once.
                serviceThrottlingBehavior.MaxConcurrentCalls = 16 * Environment.ProcessorCount;
                serviceThrottlingBehavior.MaxConcurrentSessions = 10000;
                // One instance is all there is, since the single service object serves every
                // session.
                serviceThrottlingBehavior.MaxConcurrentInstances = 1;
                this.wcfHost.Description.Behaviors.Add(serviceThrottlingBehavior);
            }
            else
            {
                Log("[SERVER] using WCF throttling behavior from configuration file");
            }

            // channel initialization -- in real world app probably better done in app/web config
            var binaryMessageEncodingBindingElement = new BinaryMessageEncodingBindingElement()
            {
                ReaderQuotas =
                {
                    MaxStringContentLength = 32 * 1024
                },
            };

            // Streamed transfer lets large messages through without buffering them whole; in this
            // mode MaxBufferSize bounds only the buffered part, at 16 MiB (16777216 bytes).
            // MaxReceivedMessageSize is 4 GiB, 4294967296 bytes, computed in long because 4 * 1024
            // * 1024 * 1024 does not fit in an int.
            var tcpTransportBindingElement = new TcpTransportBindingElement()
            {
                TransferMode = TransferMode.Streamed,
                MaxBufferSize = 16 * 1024 * 1024,
                MaxReceivedMessageSize = 4L * 1024L * 1024L * 1024L,
                MaxPendingConnections = 1000,
                MaxPendingAccepts = 1000,
                ListenBacklog = 10 * 1000,
            };

            var binding = new CustomBinding(binaryMessageEncodingBindingElement, tcpTransportBindingElement);
            Uri serviceAddress = new Uri(String.Format("net.tcp://localhost:{0}/{1}", 15600, "StatServer"));
            wcfHost.AddServiceEndpoint(typeof(IStatServer), binding, serviceAddress);

            // From here on WCF threads can call Connect and UpdateStats concurrently with
            // everything else.
            this.wcfHost.Open();
            Log("[SERVER] WCF initialized");
        }

        /// <summary>
        /// Short form used throughout: severity INFO, the message as the operation column, and the
        /// remaining columns empty.
        /// </summary>
        void Log(string message)
        {
            Log("INFO", message, null, null, "");
        }

        /// <summary>
        /// Pads each field to a fixed width (severity bracketed and padded to 9 characters,
        /// operation 35, details 45, host 26) so entries line up in columns; null fields become
        /// empty strings so the format never prints blanks unevenly.
        /// </summary>
        void Log(string severity, string operation, string details, string host, object verboseInfo)
        {
            QueueLogEntry("{0,-9} {1,-35} {2,-45} {3,-26} {4}", "[" + severity + "]", operation ?? "", details ?? "", host ?? "", verboseInfo ?? "");
        }

        /// <summary>
        /// Time and calling thread id are captured now on the caller's thread, so the entry shows
        /// who logged it rather than the logger thread; the message text itself is formatted later
        /// on the logger thread.
        /// </summary>
        void QueueLogEntry(string format, params object[] args)
        {
            DateTime time = DateTime.UtcNow;
            string statusString = string.Format("(T:{0,-4})", Thread.CurrentThread.ManagedThreadId);

            // queue writing to log file
            this.logThread.Queue(() =>
            {
                // The file is opened lazily by the logger thread on its first entry; because only
                // that thread runs these lambdas, logFile needs no lock.
                if(this.logFile == null)
                {
                    try
                    {
                        // delete previous file
                        if (File.Exists(this.logFilename))
                        {
                            // Each run starts with a fresh file, since the previous log is removed
                            // before CreateNew, which would otherwise throw on an existing file.
                            File.Delete(this.logFilename);
                        }

                        // create exclusive file share for reading
                        this.logFile = new StreamWriter(new FileStream(this.logFilename, FileMode.CreateNew, System.IO.FileAccess.Write, System.IO.FileShare.Read | System.IO.FileShare.Delete));
                    }
                    catch (System.IO.IOException)
                    {
                        // ignore
                        return;
                    }
                    catch (UnauthorizedAccessException)
                    {
                        // ignore
                        return;
                    }
                }

                // args are formatted only now, so objects passed in are read on the logger thread
                // at write time.
                string message = string.Format(format, args);
                // Placeholders are used out of order: {0} is the local timestamp, {2} the thread
                // tag and {1} the message, giving lines shaped like "yyyy/MM/dd HH:mm:ss.fff: (T:7
                // ) [INFO]    message".
                string fullMessage = string.Format("{0}: {2} {1}\r\n", time.ToLocalTime().ToString("yyyy/MM/dd HH:mm:ss.fff"), message, statusString);

                // dump to file
                try
                {
                    this.logFile.Write(fullMessage);
                    // Flushing after every entry keeps the file current for anyone reading it
                    // while the server runs.
                    this.logFile.Flush();
                }
                catch (IOException)
                {
                    // shut down logging, as it's no use anyway
                    this.logFile.Close();
                    // Clearing logFile sends the next entry back through the open path, which
                    // deletes the file and starts a new one.
                    this.logFile = null;
                }
            });
        }

        /// <summary>
        /// Runs against the server without a catalog, because the catalog may not exist yet;
        /// ExecuteScalar returns null when the query finds no row, so a null means the database is
        /// missing.
        /// </summary>
        bool DoesDatabaseExist()
        {
            using (SqlConnection connection = new SqlConnection(masterDBConnectionString))
            {
                using (SqlCommand command = new SqlCommand($"SELECT database_id FROM sys.databases WHERE Name = '{databaseName}'", connection))
                {
                    connection.Open();
                    object scalar = command.ExecuteScalar();
                    return scalar != null;
                }
            }
        }

        /// <summary>
        /// Two phases: the database is created through the master connection, then the tables
        /// through a connection bound to the new catalog, in the order Sessions, BuildRules, Stats.
        /// </summary>
        void CreateDatabase()
        {
            // create the database
            using (SqlConnection connection = new SqlConnection(masterDBConnectionString))
            {
                using (SqlCommand command = new SqlCommand($"CREATE DATABASE {databaseName}", connection))
                {
                    connection.Open();
                    command.ExecuteNonQuery();

                    Log("Database created successfully");
                }
            }

            // create the tables
            using (SqlConnection connection = new SqlConnection(connectionString))
            {
                connection.Open();

                sessionsTable.CreateTable(connection);
                buildRulesTable.CreateTable(connection);
                statsTable.CreateTable(connection);

                Log("Database tables created successfully");
            }
        }

        /// <summary>
        /// Holds the DDL pieces of one table and turns them into CREATE TABLE and CREATE INDEX
        /// statements on an open connection.
        /// </summary>
        private sealed class TableDefinition
        {
            public TableDefinition(string tableName, string[] columnDefinitions, string[] primaryKey, string[] indices)
            {
                this.Name = tableName;
                this.ColumnDefinitions = columnDefinitions;
                this.PrimaryKey = primaryKey;
                this.Indices = indices;
            }

            /// <summary>
            /// Builds one statement from the column list plus an optional named primary key, then
            /// one index per entry. Example for BuildRules: "CREATE TABLE BuildRules (id INT
            /// IDENTITY, name NVARCHAR(128) NOT NULL, CONSTRAINT PK_BuildRules PRIMARY KEY(id))"
            /// followed by "CREATE INDEX BuildRules_index_name ON BuildRules(name)".
            /// </summary>
            public void CreateTable(SqlConnection connection)
            {
                // rows
                StringBuilder columns = new StringBuilder();
                // The separator goes only between items, so no trailing comma is left before the
                // constraint or the closing parenthesis.
                for(int i = 0; i != ColumnDefinitions.Length; ++i)
                {
                    columns.Append(ColumnDefinitions[i]);
                    if(i < ColumnDefinitions.Length - 1)
                    {
                        columns.Append(", ");
                    }
                }

                // add primary key
                if (PrimaryKey.Length > 0)
                {
                    // A leading comma is needed only when column definitions precede the
                    // constraint.
                    if(ColumnDefinitions.Length > 0)
                    {
                        columns.Append(", ");
                    }

                    columns.AppendFormat("CONSTRAINT {0} PRIMARY KEY(", PrimaryKeyName);
                    for (int i = 0; i != PrimaryKey.Length; ++i)
                    {
                        columns.Append(PrimaryKey[i]);
                        if (i < PrimaryKey.Length - 1)
                        {
                            columns.Append(", ");
                        }
                    }
                    // Closes the key column list opened in the CONSTRAINT clause.
                    columns.AppendFormat(")");
                }

                // create table
                using (SqlCommand command = connection.CreateCommand())
                {
                    command.CommandText = $"CREATE TABLE {Name} ({columns})";
                    command.ExecuteNonQuery();

                    // create indices
                    foreach(string index in Indices)
                    {
                        // An index entry may list several comma-separated columns; commas become
                        // underscores in the name, so "a,b" on Stats yields Stats_index_a_b.
                        string indexName = $"{Name}_index_{index.Replace(',','_')}";
                        command.CommandText = $"CREATE INDEX {indexName} ON {Name}({index})";
                        command.ExecuteNonQuery();
                    }
                }
            }

            /// <summary>
            /// These properties are private and set only by the constructor.
            /// </summary>
            string Name { get; set; }
            string[] ColumnDefinitions { get; set; }
            string[] PrimaryKey { get; set; }
            string[] Indices { get; set; }

            /// <summary>
            /// Named after the table, for example PK_Sessions, so each table's constraint name
            /// differs.
            /// </summary>
            string PrimaryKeyName
            {
                get
                {
                    return $"PK_{Name}";
                }
            }
        }

        /// <summary>
        /// Used only when the configuration file has no ConnectionString setting.
        /// </summary>
        const string sqlServerName = "sqlserver.example";
        /// <summary>
        /// Appears both in the connection string and directly in the existence check and CREATE
        /// DATABASE text.
        /// </summary>
        const string databaseName = "ResourceServerStats";

        /// <summary>
        /// Has no catalog, so it works before the database exists.
        /// </summary>
        readonly string masterDBConnectionString; // Used to initialize the database
        /// <summary>
        /// Same server string plus Initial Catalog; used by every call after startup.
        /// </summary>
        readonly string connectionString; // Used after the database is initialized
            
        readonly TableDefinition sessionsTable; // acts as a header for stats, containing information about the environment of the statistics
        readonly TableDefinition buildRulesTable; // Build rules are files like release_client_shaders.bat that are used for packing
        readonly TableDefinition statsTable; // Essentially, a raw dump of what StatCapture gives as output

        // logging
        readonly string logFilename;
        /// <summary>
        /// Opened, written and reset only from lambdas running on the logger thread.
        /// </summary>
        StreamWriter logFile;
        /// <summary>
        /// One worker with a single queue, so entries are written one at a time in the order
        /// queued.
        /// </summary>
        readonly WorkerThreads logThread;

        // wcf
        ServiceHost wcfHost;

        // termination event that may be triggered by WCF
        readonly ManualResetEvent terminatedEvent;

        // Cache of query results for faster lookups
        readonly object buildRuleLockObj; // Lock used just for the query cache
        /// <summary>
        /// Filled only under buildRuleLockObj and never cleared, so it grows with each distinct
        /// rule name seen in this process.
        /// </summary>
        readonly Dictionary<string, int> buildRuleCache;
    }
}
