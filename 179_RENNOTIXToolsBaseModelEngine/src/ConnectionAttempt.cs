using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.Diagnostics.CodeAnalysis;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Runtime.InteropServices;
using System.Threading;
using System.Windows.Forms;

using RENNOTIX.Base.Model.Errors;
using RENNOTIX.Base.Model.Progress;

using RENNOTIX.Tools.Base;
using RENNOTIX.Tools.Connection;
using RENNOTIX.Tools.EntityModel;
using RENNOTIX.Tools.Exchange;
using RENNOTIX.Tools.G2Utility;
using RENNOTIX.Tools.Selection;
using RENNOTIX.Tools.Trace;

using RENNOTIX.ToolsBase.Controls;
using RENNOTIX.ToolsBase.Model.ConsoleAutomation;
using RENNOTIX.ToolsBase.Model.EngineInterface;
using RENNOTIX.ToolsBase.Model.LiveDebug;
using RENNOTIX.ToolsBase.Model.PluginServices;
using WikiHelp = RENNOTIX.Tools.G2Utility.WikiHelp;

namespace RENNOTIX.ToolsBase.Model.Engine
{
    /// <summary>
    /// A single attempt to connect to a game engine, performed on a separate thread.
    /// </summary>
    sealed class ConnectionAttempt : DisposableUtil.ManagedStrictDisposable
    {
        // Timeouts in milliseconds.
        const int REGISTER_REMOTE_SITE_TIMEOUT_MS = 10000;
        const int CONNECTION_FROM_ENGINE_TIMEOUT_MS = 60000;
        const int ENGINE_READY_TIMEOUT_MS = 20000;

        const string APPLICATION_OPTION_INI_FILENAME = "editor-connection.ini";

        /// <summary>
        /// Raised when the connection attempt completes, either successfully or with errors.
        /// </summary>
        public event ConnectionAttemptCompletedHandler ConnectionAttemptCompleted;

        /// <summary>
        /// Raised to update the connection status detail. The detail will be shown to the user.
        /// </summary>
        public event ConnectionStatusDetailChangedHandler ConnectionStatusDetailChanged;

        /// <summary>
        /// Raised when certain connection errors are encountered and continuing the connection
        /// attempt might be worthwhile.
        /// </summary>
        public event ConnectionErrorsReportedHandler ConnectionErrorsReported;

        ITarget target;
        readonly string siteName;
        IntPtr engineWindowHandle;
        readonly bool isActive;
        Socket existingConnectionSocket;
        readonly bool autodetectHostAddress;
        volatile bool cancel;
        Thread connectionThread;
        PassiveEngineInfo newEngineInfo;
        TargetEventHandler targetEventHandler;

        /// <summary>
        /// Operating system level function for permitting a foreign process to take focus.
        /// </summary>
        /// <param name="processID">The foreign process. Get this value from the
        /// engine.System.Process.Id property.</param>
        [DllImport("user32.dll")]
        static extern bool AllowSetForegroundWindow(Int32 processID);

        /// <summary>
        /// AllowSetForegroundWindow where there is a user32; elsewhere (not Windows) no foreground
        /// lock exists, so there is nothing to allow.
        /// </summary>
        static void TryAllowSetForegroundWindow(Int32 processID)
        {
            try
            {
                AllowSetForegroundWindow(processID);
            }
            catch (DllNotFoundException)
            {
            }
            catch (EntryPointNotFoundException)
            {
            }
        }

        ManualResetEvent engineReadyEvent = new ManualResetEvent(false);


        /// <summary>
        /// Creates a connection attempt object, which can later be started using the
        /// <see cref="StartAsync"/> method.
        /// </summary>
        /// <param name="target">The target on which to attempt the connection (or null for editor-side engines).</param>
        /// <param name="newEngineInfo">Config information about the ready engine to connect to, or null if a new engine instance should be started.</param>
        /// <param name="siteName">The RPC connection name that the new engine should use, or null if the new engine is not meant to set up an RPC connection.</param>
        /// <param name="isActive">If true then the engine will be created using the project files specified on the target.  If false then the engine
        /// will be created using the files specified in the build folder</param>
        /// <param name="existingConnectionSocket">Present if engine is expected to connect to us itself.</param>
        /// <param name="autodetectHostAddress">If true and the engine is not active, override the engine.ini RESOURCE_SERVER and EDITOR options with the
        /// address of the host computer as seen from the target.  If false or the engine is active, don't override.</param>
        /// <param name="targetEventHandler">Used to check if the target has experienced any crashes during the connection attempt.</param>
        public ConnectionAttempt(PassiveEngineInfo newEngineInfo, ITarget target, string siteName, bool isActive, Socket existingConnectionSocket, bool autodetectHostAddress, TargetEventHandler targetEventHandler)
        {
			this.newEngineInfo = newEngineInfo;
            this.siteName = siteName;
            this.targetEventHandler = targetEventHandler;
            this.autodetectHostAddress = autodetectHostAddress;
            this.isActive = isActive;
            this.existingConnectionSocket = existingConnectionSocket;
            this.target = target;
        }


        /// <summary>
        /// Starts a thread that attempts to connect to the engine.
        /// </summary>
        public void StartAsync()
        {
            // StartAsync may be called only once per attempt; a second call would start a second
            // thread over the same fields.
            G2Debug.Assert(connectionThread == null);
            TraceSink.TraceInfo("EngineConnect", "Starting asynchronous engine connection attempt to {0}.", newEngineInfo);

            connectionThread = new Thread(this.Connect);
            connectionThread.Name = "Connection Attempt Thread";
            connectionThread.Start();
        }


        /// <summary>
        /// Signals that the engine is ready to host connections.
        /// </summary>
        /// <param name="newEngineWindowHandle">The windows handle of the running engine, or 0 if the engine is running remotely.</param>
        public void SetEngineReady(IntPtr newEngineWindowHandle)
        {
            // The handle is stored before the event is set, so the connection thread reads the new
            // value once its wait on engineReadyEvent returns.
            this.engineWindowHandle = newEngineWindowHandle;
            engineReadyEvent.Set();
        }


        protected override void DisposeManagedResources()
        {
            if (connectionThread != null)
            {
                // cancel is volatile so the worker sees it without a lock. It is polled only in
                // the 50 ms wait loops, so Join can also wait out a blocking connect (up to 15 s)
                // or site registration (up to 10 s).
                cancel = true;

                // Joining before disposing engineReadyEvent and the socket keeps the worker from
                // using them after disposal.
                connectionThread.Join();
                connectionThread = null;
            }

            // Dispose other resources.
            DisposableUtil.DisposeAndNull(ref engineReadyEvent);

            // Drop unneeded references.
            targetEventHandler   = null;
			newEngineInfo    = null;
            target               = null;
            // Disposes the socket only while this object still owns it. Connect clears the field
            // once the socket has been handed to a Connection.
            DisposableUtil.DisposeAndNull(ref existingConnectionSocket);
        }


        /// <summary>
        /// Runs on the connection thread. It always ends in exactly one completion report for an
        /// EngineConnectionException or for success. On failure it shuts down and kills whatever
        /// engine it connected to or started.
        /// </summary>
        void Connect()
        {
            bool targetManagerTarget = (this.target != null);
            
            bool success = false;

            Connection newConnection    = null;
            Process    engineProcess    = null;

            try
            {
                bool connectionEstablished = false;

                // With an engine-initiated socket there is nothing to dial, so the ready-engine
                // attempt is skipped.
                if (existingConnectionSocket == null)
                {
                    connectionEstablished = TryConnectToReadyEngine(out newConnection);
                }

				if (!connectionEstablished)
				{
					newConnection = ReceiveConnectionFromEngine(targetManagerTarget, existingConnectionSocket, ref engineProcess);
                    // The socket now belongs to newConnection. Clearing the field keeps Dispose
                    // from closing a socket that the live connection uses.
                    existingConnectionSocket = null;
				}
                
                // Both paths wait for the ready signal. A network connection alone does not mean
                // the engine can take requests.
                WaitForReadySignalFromNewEngine(ENGINE_READY_TIMEOUT_MS);

                ConnectionResult result = new ConnectionResult();
                result.connection = newConnection;
                result.engineProcess = engineProcess;
                result.engineWindowHandle = this.engineWindowHandle;

                RaiseConnectionAttemptCompleted(result, null);

                success = true;
            }
            catch (EngineConnectionException connectionError)
            {
                RaiseConnectionAttemptCompleted(null, connectionError);
            }
            finally
            {
                // Runs for any exception, not only EngineConnectionException, so a half-made
                // connection or a started process is never left running.
                if (!success)
                {
                    if (newConnection != null)
                    {
                        // The engine is asked to shut down over the connection before the
                        // connection is dropped. The kill below then covers a local process that
                        // did not exit.
                        EngineConnectionController.ShutdownEngineProcess(isActive, newConnection, siteName, newEngineInfo);
                        newConnection.Disconnect();
                    }

                    EngineConnectionController.KillEngineProcess(ref engineProcess, newEngineInfo);
                }
            }
        }

        /// <summary>
        /// Returns false when no engine answers, so the caller falls back to starting one. It
        /// throws only when the address cannot be found or site registration fails.
        /// </summary>
        bool TryConnectToReadyEngine(out Connection newConnection)
        {
            //Use the target's game address if the config information has no IP address
            if (String.IsNullOrEmpty(newEngineInfo.addr))
            {
                RaiseConnectionStatusDetailChanged("Getting game address");

                //Get the target
                if (target == null)
                {
                    throw new EngineConnectionException("No game IP address specified in connection information.");
                }

                //Get the target's address
                NetworkSettings targetAddresses = target.CachedTargetInfo.NetworkSettings;
                // Without a game adapter on the target there is no address to dial. This is
                // treated as fatal, not as a cue to start an engine.
                if (!targetAddresses.HasGameAdapter())
                {
                    throw new EngineConnectionException("No game IP address specified in connection information.");
                }

                //Set the engine info
                newEngineInfo.addr = targetAddresses.GameAdapter.Address.ToString();
            }

			RaiseConnectionStatusDetailChanged("Looking up IP address");
			// Only the first IPv4 address of the name is tried.
			IPAddress newEngineAddress = NetworkUtil.GetIPv4Addresses(newEngineInfo.addr).FirstOrDefault();
			if (newEngineAddress == null)
			{
				throw new EngineConnectionException(string.Format("No IPv4 address found for '{0}'.", newEngineInfo.addr));
			}

            RaiseConnectionStatusDetailChanged("Connecting to ready engine");
            TraceSink.TraceInfo("EngineConnect", "Connecting to ready engine {0}...", newEngineInfo);

            Stopwatch stopwatch = new  Stopwatch();

            stopwatch.Start();
			// 15000 ms is the limit for the TCP connect alone. Site registration has its own 10 s
			// limit below.
			newConnection = Singleton<ConnectionManager>.Instance.CreateConnection(newEngineAddress.ToString(), newEngineInfo.port, 15000 /* 15 seconds */);
            if (newConnection == null)
			{
                TraceSink.TraceInfo("EngineConnect", "Failed connecting to ready engine {0} after {1} ms.", newEngineInfo, stopwatch.ElapsedMilliseconds);
				return false;
			}

			try
			{
                // 10000 ms times 10000 ticks per ms gives 100,000,000 ticks, which is 10 seconds.
                TimeSpan registerRemoteSiteTimeout = new TimeSpan(REGISTER_REMOTE_SITE_TIMEOUT_MS * TimeSpan.TicksPerMillisecond);
				Singleton<RemoteCallManager>.Instance.RegisterOutgoingRemoteSite(newConnection, siteName, registerRemoteSiteTimeout);
			}
			catch (RemoteCallException e)
			{
				throw new EngineConnectionException(string.Format("Connection to engine failed : {0}", e.Message), e);
			}
            
			return true;
        }

		/// <summary>
		/// Either starts an engine and waits for it to call back on a fresh listening socket, or
		/// wraps the socket the engine already opened. Both paths then register the incoming RPC
		/// site.
		/// </summary>
		Connection ReceiveConnectionFromEngine(bool targetManagerTarget, Socket existingConnectionSocket, ref Process engineProcess)
		{
			Connection	newConnection;

			if (existingConnectionSocket == null)
			{
				// Decide if we have to start the engine remotely or if we can skip that
				// step because the target was set up by the user.
				bool startEngineOnTarget =
						!Singleton<EngineUserOptions>.Instance.SmartConnect ||  // Not using smart connect.
						!targetManagerTarget;                                   // Non-attended target.

				// A non-active engine is only started on the target when SmartConnect is on and
				// the target comes from the target manager. In every other case the attempt stops
				// here with a message saying why.
				if (!isActive && startEngineOnTarget)
				{
					// Throw an error to notify the user that no engine will be started on the target.
					throw new EngineConnectionException(string.Format(
						"Connection to ready engine failed.\nWill not attempt to start engine on console: {0}",
						Singleton<EngineUserOptions>.Instance.SmartConnect ? "The target has been setup manually." : "SmartConnect is disabled."));
				}
                
                RaiseConnectionStatusDetailChanged("Listening for new engine");
                TraceSink.TraceInfo("EngineConnect", "Listening for connections from {0}...", newEngineInfo);

				// Open socket for new engine to call back on.
				Socket listenSocket = OpenListeningSocket();

			    try
			    {
                    // Start new engine on target, telling it on which port to listen.
				    engineProcess = StartNewEngine(((IPEndPoint) listenSocket.LocalEndPoint).Port);

				    // Wait for incoming connection.
				    IAsyncResult acceptAsyncResult = WaitForIncomingConnection(listenSocket, CONNECTION_FROM_ENGINE_TIMEOUT_MS);

				    // Accept connection.
			        newConnection = AcceptIncomingConnection(listenSocket, acceptAsyncResult);
			    }
			    finally
			    {
			        // Only the listening socket is closed here. The accepted socket lives on
			        // inside the returned Connection.
			        if (listenSocket != null) { listenSocket.Dispose(); }
			    }
			}
			else
			{
                RaiseConnectionStatusDetailChanged("Accepting engine-initiated connection");
                TraceSink.TraceInfo("EngineConnect", "Accepting incoming connection from {0}...", newEngineInfo);

				// Non-dynamically discovered engine; create Connection object for it.
				newConnection = new Connection(existingConnectionSocket);
			}

            RaiseConnectionStatusDetailChanged("Registering RPC site");

			// Register RPC connection.
			try
			{
                TimeSpan registerRemoteSiteTimeout = new TimeSpan(REGISTER_REMOTE_SITE_TIMEOUT_MS * TimeSpan.TicksPerMillisecond);
				// An engine that called us back is registered as an incoming site, while a ready
				// engine that we dialed is registered as outgoing.
				Singleton<RemoteCallManager>.Instance.RegisterIncomingRemoteSite(newConnection, siteName, registerRemoteSiteTimeout);
			}
			catch (RemoteCallException e)
			{
				newConnection.Disconnect();
				throw new EngineConnectionException(string.Format("Connection to engine failed : {0}", e.Message), e);
			}
			catch
			{
				newConnection.Disconnect();
				throw;
			}

			// Signal to application that it may take focus (this is needed because the engine has potentially been opening keyboard devices).
			if (engineProcess != null) TryAllowSetForegroundWindow(engineProcess.Id);
            
			return newConnection;
		}

        static Socket OpenListeningSocket()
        {
            Socket listenSocket = new Socket(AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp);

            try
            {
                // Port 0 lets the OS choose a free port on all IPv4 interfaces.
                listenSocket.Bind(new IPEndPoint(IPAddress.Any, 0));
                // The backlog is 1 because only a single engine is expected to call back.
                listenSocket.Listen(1);
            }
            catch (SocketException e)
            {
                listenSocket.Close();
                throw new EngineConnectionException("Cannot open listening socket.", e);
            }

            return listenSocket;
        }

        /// <summary>
        /// Returns the local process for an active engine. It returns null when the engine is
        /// rebooted on a target, since no local process exists then.
        /// </summary>
        Process StartNewEngine(int listeningPort)
        {
            RaiseConnectionStatusDetailChanged("Starting new engine");
            TraceSink.TraceInfo("EngineConnect", "Starting engine on {0}...", newEngineInfo);

			Process engineProcess;

            // Launch engine, telling it callback port and inform it that it was started automatically by the editor.
            Dictionary<String, String> applicationOptions = new Dictionary<String, String>
            {
                { "CON_PORT", listeningPort.ToString() },
                { "RUNTIME_PATH", "" },
                { "PROJECT_PATH", ProjectPath.Path },
                { "CycleCheckPoints", "0" },            // these options make it easier to test ezvis on pure checkpoints (the engine will
                { "NO_RESOURCEDB" , "0" },              // find its ezvis file in the ezvis folder instead of in the resourcedb as it's not aware that we do not
                                                        // care about strict synchronization when running tests)
                { "SkipSteamAuthentication", "1" }
            };
            
            string cmdline;
            // PASSIVE is always set, to 0 or 1, so the engine never falls back to its own default.
            if (this.isActive == true)
            {
                applicationOptions["PASSIVE"] = "0";
            }
            else
            {
                applicationOptions["PASSIVE"] = "1";
                // The host address is overridden only for passive engines with autodetection on.
                // RESOURCE_SERVER, TRACE_SINK and EDITOR all point to the same host address.
                if (autodetectHostAddress)
                {
                    // If we have any address in the same subnet as the game adapter, we use that.  Otherwise we use the first
                    // local host address.
                    NetworkSettings networkSettings = target.CachedTargetInfo.NetworkSettings;
                    string desiredIP;

                    if (networkSettings.Has(NetworkSettings.Adapter.Type.GAME) && networkSettings.GameAdapter.IsValid)
                    {
                        // An editor address in the game adapter's subnet is preferred, as that is
                        // the address the target is most likely to reach.
                        desiredIP = NetworkUtil.FindHostAddressInSubnet(networkSettings.GameAdapter.NetAddress).ToString();
                    }
                    else
                    {
                        IPAddress firstHostIPv4Address = NetworkUtil.GetLocalHostIPv4Addresses().FirstOrDefault();
                        if (firstHostIPv4Address != null)
                        {
                            desiredIP = firstHostIPv4Address.ToString();
                        }
                        else
                        {
                            // That should not happen under normal circumstances.
                            throw new EngineConnectionException("Connection to engine FAILED: Could not retrieve editor host IP address.");
                        }
                    }
                    TraceSink.TraceInfo("EngineConnect", "Setting up PASSIVE engine to report back to host '{0}'", desiredIP);

                    applicationOptions["RESOURCE_SERVER"] = desiredIP;
                    applicationOptions["TRACE_SINK"] = desiredIP;
                    applicationOptions["EDITOR"] = desiredIP;
                }
            }
            
            string engineCommandLineOptions = "";

			// --swap=0 is added only for PC targets whose config turns virtual memory off. A null
			// target gets no swap option.
			if (!newEngineInfo.enableVirtualMemory && target != null && target.CachedTargetInfo.Type == TargetType.Pc)
			{
				engineCommandLineOptions += " --swap=0";
			}

            try
            {
                if (this.isActive == true)
                {
                    cmdline = engineCommandLineOptions + " " + GetCommandLine(applicationOptions);

                    engineProcess = Process.Start(Path.Combine(BuildPath.Path, "engine.exe"), cmdline);
                }
                else
                {
                    Reboot(engineCommandLineOptions, applicationOptions);
                    engineProcess = null;
                }
            }
            catch (Exception e)
            {
                TraceSink.TraceError("G2Testers", "Connection to engine failed: " + e);

                throw new EngineConnectionException("Connection to engine failed.", e);
            }

            return engineProcess;
        }

        IAsyncResult WaitForIncomingConnection(Socket listenSocket, int connectionFromEngineTimeout)
        {
            RaiseConnectionStatusDetailChanged("Awaiting connection from new engine");

            ManualResetEvent connectionAcceptedEvent = new ManualResetEvent(false);

            IAsyncResult result = listenSocket.BeginAccept(
                delegate(IAsyncResult acceptResult)
                {
                    connectionAcceptedEvent.Set();
                }, listenSocket);

            Stopwatch stopwatch = new Stopwatch();
            stopwatch.Start();

            // The 50 ms poll keeps crash, timeout and cancel checks running while the accept is
            // pending. This means a timeout can fire up to one poll interval late.
            while (!connectionAcceptedEvent.WaitOne(50))
            {
                CheckForCrashes("waiting for connection");

                if (stopwatch.ElapsedMilliseconds > connectionFromEngineTimeout)
                {
                    TraceSink.TraceError("G2Testers", "The engine connection could not be established in time.");

                    throw new EngineConnectionException("The engine connection could not be established in time.");
                }

                if (cancel)
                {
                    throw new EngineConnectionException("Connection attempt cancelled.");
                }
            }

            return result;
        }

        static Connection AcceptIncomingConnection(Socket listenSocket, IAsyncResult acceptAsyncResult)
        {
            try
            {
                // EndAccept is called only after the callback has signalled, so it returns without
                // blocking.
                return new Connection(listenSocket.EndAccept(acceptAsyncResult));
            }
            catch (SocketException e)
            {
                TraceSink.TraceError("G2Testers", "Unexpected error when accepting connection from engine: {0}", e);

                throw new EngineConnectionException("Unexpected error when accepting connection from engine", e);
            }
        }

        /// <summary>
        /// Blocks until the engine signals readiness, or throws an exception on timeout or failure.
        /// </summary>
        void WaitForReadySignalFromNewEngine(int engineReadyTimeout)
        {
            RaiseConnectionStatusDetailChanged("Awaiting ready signal from new engine");
            TraceSink.TraceInfo("EngineConnect", "Network connection established to engine on {0}. Waiting for engine to become ready...", newEngineInfo);

            Stopwatch stopwatch = new Stopwatch();
            stopwatch.Start();

            // Same 50 ms polling as the accept wait. Crashes and cancellation end the wait early
            // with an exception.
            while (!engineReadyEvent.WaitOne(50))
            {
                CheckForCrashes("waiting for ready signal");

                if (stopwatch.ElapsedMilliseconds > engineReadyTimeout)
                {
                    TraceSink.TraceError("G2Testers", "The engine did not signal readiness in time.");

                    throw new EngineConnectionException("The engine did not signal readiness in time.");
                }

                if (cancel)
                {
                    throw new EngineConnectionException("Connection attempt cancelled.");
                }
            }
        }

        /// <summary>
        /// Checks for crashes of the connection target.
        /// </summary>
        void CheckForCrashes(string operation)
        {
            if (targetEventHandler == null)
            {
                return;
            }

            // A copy is taken so the count and the joined text come from the same set of crashes.
            List<EngineCrashInfo> targetCrashes = targetEventHandler.TargetCrashes.ToList();

            if (targetCrashes.Count > 0)
            {
                string message = string.Format("The engine experienced {0} crash(es) while {1}:\n{2}",
                    targetCrashes.Count,
                    operation,
                    StringUtil.Join("\n---\n\n", targetCrashes));

                TraceSink.TraceError("G2Testers", message);

                throw new EngineConnectionException(message);
            }
        }

        /// <summary>
        /// Copies the engine and its config files to the target and runs it there. Throws
        /// TargetException when there is no target, when the ini file cannot be written, or when
        /// the run fails.
        /// </summary>
        public void Reboot( string cmdline, Dictionary<string, string> applicationOptions )
        {
			if (target == null)
			{
				string message = string.Format(
					@"Cannot relaunch the engine on the target: Target {0} not found in {1}.",
					newEngineInfo.Key,
					StringUtil.Join(" and ", EngineConnectionController.GetTargetManagerDescriptions()));
				throw new TargetException(message);
			}

            string BuildFolderName = "";

            string buildStyle = Path.GetFileName(BuildPath.Path).ToLowerInvariant();
            // A build path that ends in a debug or release folder is two levels below the folder
            // that holds the platform builds. For example, a path ending in ".../bin/release"
            // resolves to ".../durango/...".
            if (buildStyle == "debug" || buildStyle == "release")
            {
                BuildFolderName = "../../";
            }

            switch (target.CachedTargetInfo.Type)
            {
                case TargetType.XboxOne:
                    BuildFolderName += "durango/Layout/Release/Image/Loose/engine.exe";
                    break;
                case TargetType.PS4:
                    BuildFolderName += "orbis/Release/engine.elf"; 
                    break;
                default:
                    // For other target types the path stays the bare folder prefix, so Run gets a
                    // folder, not an executable.
                    G2Debug.Fail("Unsupported target type {0}.", target.CachedTargetInfo.Type);
                    break;
            }

            string engineExecutable = Path.GetFullPath(Path.Combine(BuildPath.Path, BuildFolderName));
            List<string> dependentFiles = new List<string>();
            // The editor's engine.ini and the engine's user.ini are sent only if they exist. A
            // missing file is reported as a warning rather than an error.
            AddConfigFileIfExists(dependentFiles, Path.Combine(Path.GetDirectoryName(Application.ExecutablePath), "engine.ini"));
            AddConfigFileIfExists(dependentFiles, Path.Combine(Path.GetDirectoryName(engineExecutable), "user.ini"));
            string temporaryUserIniPath = null;
            
            // Player targets read application options from an ini file sent with the engine. Other
            // targets get them as -ao arguments.
            if (target.CachedTargetInfo.Type != TargetType.Player)
            {
                // Players get the options from an ini file, other targets take them on the command line.
                cmdline += " " + GetCommandLine(applicationOptions);
            }
            else
            {
                // write the options to an ini file and use it
                try
                {
                    temporaryUserIniPath = CreateTemporaryIniFile(APPLICATION_OPTION_INI_FILENAME, applicationOptions);
                }
                catch (IOException e)
                {
                    string message = string.Format(@"Cannot relaunch the engine on the target: Unable to create {0}.", APPLICATION_OPTION_INI_FILENAME);
                    throw new TargetException(message, e);
                }

                // The @ argument points the engine at the copy of the ini file on the target's D:
                // drive.
                cmdline += string.Format(" @D:/{0}", APPLICATION_OPTION_INI_FILENAME);

                AddConfigFileIfExists(dependentFiles, Path.Combine(Path.GetDirectoryName(temporaryUserIniPath), APPLICATION_OPTION_INI_FILENAME));

            }

            Result<IProcess> runResult = target.Run(engineExecutable, cmdline, dependentFiles);

            if (runResult.HasFailed)
            {
                throw new TargetException(runResult.Information.ToString());
            }
            else if (Result.ContainsResultInformation(runResult.Information))
            {
                ReportTargetErrors(EnumerableUtil.SingleValue(new ErrorMessage(
                    runResult.Information.ToString(),
                    new PassiveEngineOrigin(newEngineInfo), Severity.Warning,
                    new WikiHelp.HelpTopic("Engine Connections/Will not use 'engine.ini'."))));
            }
            // The temporary ini file is deleted only after Run has returned. A failed cleanup is
            // only traced, because the engine has already been launched.
            if (temporaryUserIniPath != null)
            {
                try
                {
                    DeleteTemporaryIniFile(temporaryUserIniPath);
                }
                catch (IOException e)
                {
                    TraceSink.TraceWarning("EngineConnect", "Failed cleaning up temporary .ini file \"{0}\": {1}", temporaryUserIniPath, e.Message);
                }
            }
        }

        
        static string GetCommandLine(Dictionary<string, string> applicationOptions)
        {
            // Each option becomes a quoted -ao pair. For example, CON_PORT=4000 and
            // RUNTIME_PATH="" give: -ao CON_PORT "4000" -ao RUNTIME_PATH "".
            return StringUtil.Join(" ",
                applicationOptions.Select(delegate(KeyValuePair<string, string> ao) { return String.Format("-ao {0} \"{1}\"", ao.Key, ao.Value); }));
        }
        
        static string CreateTemporaryIniFile(string filename, Dictionary<string, string> applicationOptions)
        {
            // The returned name is used as a fresh directory, so the ini file can keep its fixed
            // name without clashing with other attempts.
            string tempDir = FileUtil.GetTempFileName();
            Directory.CreateDirectory(tempDir);
            // options in the [application] section will be the default for this platform, unless overridden later
            string targetUserIniPath = Path.Combine(tempDir, filename);
            using (StreamWriter tempStream = new StreamWriter(targetUserIniPath))
            {
                tempStream.WriteLine("[application]");
                foreach (KeyValuePair<string, string> s in applicationOptions)
                {
                    // Each option becomes a key=value line. CON_PORT with 4000 is written as
                    // "CON_PORT=4000".
                    tempStream.WriteLine("{0}={1}", s.Key, s.Value);
                }
                tempStream.Close();
            }
            return targetUserIniPath;
        }

        static void DeleteTemporaryIniFile(string tempIniPath)
        {
            // delete the file first
            File.Delete(tempIniPath);

            // then delete the folder; it will throw if it's not empty
            Directory.Delete(Path.GetDirectoryName(tempIniPath));
        }

        void AddConfigFileIfExists(ICollection<string> dependentFiles, string configFilePath)
        {
            if (File.Exists(configFilePath))
            {
                dependentFiles.Add(configFilePath);
            }
            else
            {
                ReportTargetErrors(EnumerableUtil.SingleValue(new ErrorMessage(
                        String.Format("Will not use File '{0}': It does not exist.", configFilePath),
                        new PassiveEngineOrigin(newEngineInfo), Severity.Warning,
                        new WikiHelp.HelpTopic(String.Format("Engine Connections/Will not use '{0}'.", Path.GetFileName(configFilePath))))));
            }
        }

        void RaiseConnectionStatusDetailChanged(string detail)
        {
            // Handlers always run on the GUI thread. Because the post can arrive after Dispose,
            // IsDisposed is checked when it runs, not when it is posted.
            PostIfNotOnMainThread(delegate() {
                if (IsDisposed) return;
                if (ConnectionStatusDetailChanged != null) ConnectionStatusDetailChanged(detail);
            });
        }

        void RaiseConnectionAttemptCompleted(ConnectionResult result, EngineConnectionException error)
        {
            PostIfNotOnMainThread(delegate() {
                if (IsDisposed) return;
                if (ConnectionAttemptCompleted != null) ConnectionAttemptCompleted(result, error);
            });
        }

        void ReportTargetErrors(IEnumerable<ErrorMessage> errors)
        {
            PostIfNotOnMainThread(delegate() {
                if (IsDisposed) return;
                if (ConnectionErrorsReported != null) ConnectionErrorsReported(errors);
            });
        }

        /// <summary>
        /// Executes a method on the main GUI thread.
        /// </summary>
        static void PostIfNotOnMainThread(Action action)
        {
            ISynchronizeInvoke synchronizer = SafeAsyncOperationManager.Synchronizer;
            if (synchronizer.InvokeRequired)
            {
                // BeginInvoke queues the call and returns at once, so the connection thread never
                // waits for the GUI.
                synchronizer.BeginInvoke(action, new object[0]);
            }
            else
            {
                action();
            }
        }
    }
}
