/*
 * Manages one engine connection from start to finish. Connect first finds and claims a matching
 * kit target when the engine info has a target type. It then starts a ConnectionAttempt whose
 * callbacks update the detailed status and, on completion, either clean up or store the connection
 * and engine process. Disconnect reverses this: it cancels an unfinished attempt, or moves the
 * status from connected to disconnecting with a locked compare-and-set, asks an active engine to
 * quit, breaks the connection and finishes the UI-bound teardown on the main thread. The detailed
 * status is the state shared between threads, and every change to it goes through
 * SetDetailedConnectionStatusInterlocked, which raises DetailedConnectionStatusChanged on the main
 * thread. Remote calls go to the RemoteCallManager under this controller's site name only while a
 * connection object is held, and target errors collect in a list announced through
 * TargetErrorsChanged with the owning EngineController as sender.
 */
namespace RENNOTIX.ToolsBase.Model.Engine
{
    using Diag = System.Diagnostics;
    using RENNOTIX.ToolsBase.Controls;
    using RENNOTIX.Base.Model.Errors;
    using RENNOTIX.ToolsBase.Model.EngineInterface;
    using RENNOTIX.Tools.G2Utility;
    using static RENNOTIX.Tools.G2Utility.GenericDelegates;
    using RENNOTIX.Tools.Trace;
    using RENNOTIX.Tools.Base;
    using RENNOTIX.Tools.Connection;
    using RENNOTIX.ToolsBase.Model.ConsoleAutomation;
    using RENNOTIX.ToolsBase.Model.PluginServices;
    using System;
    using System.Collections.Generic;
    using System.ComponentModel;
    using System.Linq;
    using System.Net.Sockets;
    using System.Runtime.CompilerServices;
    using System.Threading;
    using System.Windows.Forms;

    /// <summary>
    /// Kit connection component.
    /// </summary>
    public sealed class EngineConnectionController : DisposableUtil.ManagedStrictDisposable, IEngineConnectionController, IEngineConnectionControllerList, INotifyPropertyChanged
    {
        // INotifyPropertyChanged
        public event PropertyChangedEventHandler PropertyChanged
        {
            add { propertyChanged += value; }
            remove { propertyChanged -= value; }
        }
        /// <summary>
        /// Backing delegate for the explicit PropertyChanged accessors; it stays null until
        /// something subscribes.
        /// </summary>
        private PropertyChangedEventHandler propertyChanged;

        #region Interactions with Engine UI
        /// <summary>
        /// INTERNAL USE ONLY.  
        /// This method is used by the EngineController. Client applications should retrieve
        /// properties values through that interface, not directly through this class'
        /// implementation.
        /// 
        /// Will raise the PropertyChanged event for this object.
        /// </summary>
        /// <param name="propertyName"></param>
        internal void RaisePropertyChanged(string propertyName)
        {
            // Validate the property against reflection on debug builds since the compiler
            // can't do it at compile time.
            G2Debug.Assert(this.GetType().GetProperty(propertyName) != null);

            // With no subscribers the delegate field is null, so the event is simply not raised.
            if (propertyChanged != null)
            {
                propertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
        }

        // See IEngineUserInterface interface
        public event EngineConnectionStateChangedHandler EngineConnectionChanged
        {
            add { engineConnectionChanged += value; }
            remove { engineConnectionChanged -= value; }
        }
        /// <summary>
        /// Backing delegate for EngineConnectionChanged; raised only through
        /// RaiseEngineConnectionChanged, with the EngineController as sender.
        /// </summary>
        private EngineConnectionStateChangedHandler engineConnectionChanged;

        // See IEngineUserInterface interface
        public event DetailedConnectionStatusChangedHandler DetailedConnectionStatusChanged
        {
            add { detailedConnectionStatusChanged += value; }
            remove { detailedConnectionStatusChanged -= value; }
        }
        /// <summary>
        /// Backing delegate for DetailedConnectionStatusChanged; raised only through
        /// RaiseDetailedConnectionStatusChanged.
        /// </summary>
        private DetailedConnectionStatusChangedHandler detailedConnectionStatusChanged;

        // See IEngineUserInterface interface
        public event QueryAcceptIncomingConnectionHandler QueryAcceptIncomingConnection
        {
            // Subscriptions are passed straight to the owner's Connection object, so this
            // controller keeps no list of these handlers; the engine field is set in the
            // constructor before any subscription can happen.
            add { this.engine.Owner.Connection.QueryAcceptIncomingConnection += value; }
            remove { this.engine.Owner.Connection.QueryAcceptIncomingConnection -= value; }
        }
        public event IncomingConnectionFailedHandler IncomingConnectionFailed
        {
            add { this.engine.Owner.Connection.IncomingConnectionFailed += value; }
            remove { this.engine.Owner.Connection.IncomingConnectionFailed -= value; }
        }

        /// <summary>
        /// Guards detailedConnectionStatus, which is read and compared-and-set from the UI thread
        /// and from other threads, as SetDetailedConnectionStatusInterlocked allows.
        /// </summary>
        private readonly object detailedConnectionStateMutex = new object();
        /// <summary>
        /// Starts disconnected, the only state from which Connect will proceed.
        /// </summary>
        private DetailedConnectionStatus detailedConnectionStatus = DetailedConnectionStatus.disconnectedState;

        public DetailedConnectionStatus DetailedConnectionStatus
        {
            get { lock (this.detailedConnectionStateMutex) { return this.detailedConnectionStatus; } }
            // The private setter is an unconditional change (expected status null), and it still
            // raises DetailedConnectionStatusChanged.
            private set { this.SetDetailedConnectionStatusInterlocked(null, value); }
        }

        #endregion // Interactions with Engine UI

        public static int DefaultServerPort
        {
            // Fixed value exposed to callers; nothing in this class reads it.
            get { return 16000; }
        }

        // This is the name the EngineConnectionController tracks
        // for the active engine
        public static string ActiveEngineName
        {
            // The constructor compares engineInfo.id with this name to decide which site name the
            // controller uses.
            get { return "Editor"; }
        }

        // This is the 'siteName' used by both the active 
        // and passive engines that have been launched
        // internally as part of the editor (a-lá Xbox1)
        public static string ActiveEngineSiteName
        {
            // Site name given to the engine whose id equals ActiveEngineName; every other engine
            // gets "PEngine[key]" instead.
            get { return "ActiveEngine"; }
        }

        #region Deexported/shim functions

        internal void Connect(Socket existingConnectionSocket)
        {
            // This compare-and-set is the entry guard: if the status is anything but disconnected
            // (connecting, connected or disconnecting), nothing changes and the exception below is
            // thrown.
            bool changed = this.SetDetailedConnectionStatusInterlocked(DetailedConnectionStatus.disconnectedState, DetailedConnectionStatus.GetConnectingState("Initializing"));
            if (!changed)
            {
                throw new EngineConnectionException("Engine must be fully disconnected to connect.");
            }

            // The wait cursor covers only the synchronous part, meaning target lookup, claiming
            // and setup up to StartAsync, and is removed when the using block ends.
            using (WaitCursor waitCursor = WaitCursor.Show())
            {
                // Only engines whose info carries a target type go through target lookup and
                // claiming; other engines connect without a claim.
                if (this.engineInfo.targetType.HasValue)
                {
                    try
                    {
                        // GetMatchingTarget can return null; the Target setter then only releases
                        // any old target, and ClaimTarget returns false for a null target.
                        this.Target = EngineConnectionController.GetMatchingTarget(this.engineInfo);

                        // SmartConnect both allows a forced claim and makes a failed claim fatal;
                        // with it off, claim failures are only traced and the connection goes on.
                        bool forceIfNecessary = EngineUserOptions.Instance.SmartConnect;
                        if (!this.ClaimTarget(forceIfNecessary))
                        {
                            if (EngineUserOptions.Instance.SmartConnect)
                            {
                                // The status is reset before throwing, so a later Connect can pass
                                // the disconnected-state check again.
                                this.DetailedConnectionStatus = DetailedConnectionStatus.disconnectedState;
                                throw new EngineConnectionException("Failed claiming the target for exclusive access.") { HelpLink = "Help: Engine Connections#Sharing a kit" };
                            }
                            else
                            {
                                // With SmartConnect off, a failed claim is logged and the
                                // connection attempt continues.
                                TraceSink.TraceWarning(GetType().Name, "Cannot claim target {0}, but continuing with connection since SmartConnect is disabled", engineInfo.Label);
                            }
                        }
                    }
                    catch (TargetException e)
                    {
                        // A TargetException from lookup or from claiming is treated the same way
                        // as a failed claim: fatal under SmartConnect, only traced otherwise.
                        if (EngineUserOptions.Instance.SmartConnect)
                        {
                            this.DetailedConnectionStatus = DetailedConnectionStatus.disconnectedState;
                            // The message lists every target manager description joined by " or ",
                            // for example "A or B" when two managers exist.
                            throw new EngineConnectionException("Problem communicating with the " + StringUtil.Join(" or ", GetTargetManagerDescriptions()) + ".", e);
                        }
                        else
                        {
                            TraceSink.TraceWarning(GetType().Name, "Cannot find target {0}, but continuing with connection since SmartConnect is disabled. Error: {1}", engineInfo.Label, e);
                        }
                    }
                }

                // The attempt receives the target (possibly null), the site name, the active flag,
                // an optional existing socket and the event handler the Target setter created,
                // which is null when no target is set.
                this.connectionAttempt = new ConnectionAttempt(this.engineInfo, this.target, this.siteName, this.engine.IsActive, existingConnectionSocket, EngineUserOptions.Instance.AutodetectHostAddress, this.targetEventHandler);
                // All three handlers are attached before StartAsync, so they are in place before
                // the attempt begins.
                this.connectionAttempt.ConnectionAttemptCompleted += connectionAttempt_ConnectionAttemptCompleted;
                this.connectionAttempt.ConnectionErrorsReported += connectionAttempt_ConnectionErrorsReported;
                this.connectionAttempt.ConnectionStatusDetailChanged += connectionAttempt_ConnectionStatusDetailChanged;
                this.connectionAttempt.StartAsync();
            }
        }

        /// <returns>We could not find a target that has the indicated type and ID.  Caller should handle null.</returns>
        private static ITarget GetMatchingTarget(RENNOTIX.ToolsBase.Model.EngineInterface.PassiveEngineInfo info)
        {
            // Stays null when no target's key matches.
            ITarget ret = null;

            foreach (ITarget target in TargetManager.Instance.Targets)
            {
                try
                {
                    // Each target's key is built from its cached type and ID and compared with the
                    // engine info's key.
                    PassiveEngineKey key = new PassiveEngineKey(target.CachedTargetInfo.Type, target.ID);

                    if (key == info.Key)
                    {
                        // Duplicates are only asserted in debug builds; in release builds the last
                        // matching target wins.
                        G2Debug.Assert(ret == null, "Multiple targets found with key {0}.", info.Key);

                        ret = target;
                    }
                }
                catch (TargetException e)
                {
                    // A target that throws is logged and skipped, and enumeration goes on with the
                    // next one.
                    TraceSink.TraceError("EngineConnection", "Unable to enumerate names of all {0} targets:\n{1}", TargetManager.Instance.GetTargetManagerDescription(target.CachedTargetInfo.Type), e);
                }
            }

            return ret;
        }


        private void connectionAttempt_ConnectionStatusDetailChanged(string detail)
        {
            // Callbacks that arrive after the attempt was disposed, by completion or by
            // Disconnect, are ignored.
            if (this.connectionAttempt == null)
            {
                return;
            }

            this.DetailedConnectionStatus = DetailedConnectionStatus.GetConnectingState(detail);
        }

        private void connectionAttempt_ConnectionErrorsReported(IEnumerable<ErrorMessage> errors)
        {
            // Errors from an attempt that is no longer current are dropped.
            if (this.connectionAttempt == null)
            {
                return;
            }

            this.ReportTargetErrors(errors);
        }

        private void connectionAttempt_ConnectionAttemptCompleted(ConnectionResult result, EngineConnectionException error)
        {
            // A completion that arrives after Disconnect cancelled the attempt is dropped;
            // Disconnect has already cleaned up.
            if (this.connectionAttempt == null)
            {
                return;
            }

            // The field is cleared first, so any further callbacks from this attempt hit the null
            // checks above and are ignored.
            DisposableUtil.DisposeAndNull(ref this.connectionAttempt);

            // Connection attempt failed.
            if (result == null)
            {
                // A null result means the attempt failed; the error is reported and the state is
                // reset to disconnected.
                this.CleanupFailedConnectionAttempt(error);
                return;
            }

            // Connection success
            result.connection.Disconnected += connection_Disconnected;
            // The Disconnected handler is attached before the connection is stored; Disconnect
            // detaches it only after its status compare-and-set succeeds.
            this.connection = result.connection;
            this.engineProcess = result.engineProcess;

            // The window handle comes from the attempt, which may have received it through
            // HandleEngineReady.
            this.engine.SetEngineWindowHandle(result.engineWindowHandle);
            // The status must be connected before the check below, because Disconnect proceeds
            // only from connectedState.
            this.DetailedConnectionStatus = DetailedConnectionStatus.connectedState;

            TraceSink.TraceInfo(EngineConnectionController.TRACESINK_CHANNEL, "Connected to engine on {0}.", this.EngineInfo);
            
            TraceSink.TraceInfo("G2Testers", "Connection to " + (this.engine.IsActive ? "active" : "passive") + " engine succeeded");


            // The link can drop between completion and this point; Disconnect then runs the normal
            // teardown, and the error is reported only if this call did the work.
            if (!result.connection.Connected)
            {
                if (this.Disconnect())
                {
                    this.ReportTargetErrors(new ErrorMessage[]{ new ErrorMessage("Network connection to engine broken during connection.", new PassiveEngineOrigin(this.EngineInfo), Severity.Error) });
                }

                return;
            }

            try
            {
                // Either step can throw RemoteCallException; the connection is then torn down and
                // reported as a finalization failure.
                this.engine.SetupWindow();
                // Fills the fields exposed by ProcessName, ProcessID and HostName.
                this.engine.GetProcessInfo(out this.processName, out this.processID, out this.hostName);
            }
            catch (RemoteCallException e)
            {
                this.Disconnect();

                this.ReportTargetErrors(new ErrorMessage[] { new ErrorMessage("Engine connection finalization failed.", new PassiveEngineOrigin(this.EngineInfo), Severity.Error, e) });
                
                return;
            }

            // Fire the 'connectionChanged' event
            this.RaiseEngineConnectionChanged(EngineConnectionStatus.Connected);
       
            // Fire 'connectionChanged' for the active engine
            if (engine.IsActive)
            {
                // Only for the active engine: the owner re-sends the remote property and
                // IsConnected, now true, is announced.
                this.engine.Owner.RaiseTransmitRemoteProperty(this.engine);
                this.RaisePropertyChanged("IsConnected");
            }
        }

        /// <summary>
        /// Shared by a failed completion and by Disconnect during an attempt. The error is reported
        /// first and Target is cleared, which releases the claim. The status is reset before
        /// NotConnected is raised, so a handler can call Connect again.
        /// </summary>
        private void CleanupFailedConnectionAttempt(EngineConnectionException error)
        {
            this.ReportTargetErrors(new ErrorMessage[] { new ErrorMessage("Engine connection failed.", new PassiveEngineOrigin(this.EngineInfo), Severity.Error, error) });

            this.Target = null;

            this.DetailedConnectionStatus = DetailedConnectionStatus.disconnectedState;
            this.RaiseEngineConnectionChanged(EngineConnectionStatus.NotConnected);
        }

        /// <summary>
        /// Gets the names of the targets that we support connections to, localized and proper cased.
        /// </summary>
        /// <seealso cref="TargetManager.GetTargetManagerDescription"/>
        internal static IEnumerable<string> GetTargetManagerDescriptions()
        {
            // Select is deferred, so the target managers are queried again each time the result is
            // enumerated.
            return TargetManager.Instance.TargetManagers.Select(name => { return TargetManager.Instance.GetTargetManagerDescription(name); });
        }

        /// <summary>
        /// Trace channel used for connection success messages.
        /// </summary>
        public const string TRACESINK_CHANNEL = "EngineConnect";

        /// <summary>
        /// Milliseconds ShutdownEngineProcess waits for an active engine to drop the connection
        /// after Quit.
        /// </summary>
        private const int ENGINE_SHUTDOWN_TIMEOUT = 2000;

        /// <summary>
        /// Returns true when it did teardown work, either cancelling an attempt or leaving the
        /// connected state, and false when nothing was connected or another disconnect is already
        /// under way.
        /// </summary>
        public bool Disconnect()
        {
            // Is connection attempt still in progress?
            if (this.connectionAttempt != null)
            {
                G2Debug.Assert(EngineConnectionController.RunningOnMainThread(), "Connection.Disconnect event fired during connection attempt.");

                DisposableUtil.DisposeAndNull(ref this.connectionAttempt);

                // A cancelled attempt is reported and cleaned up like a failed one, with its own
                // message.
                this.CleanupFailedConnectionAttempt(new EngineConnectionException("Connection attempt interrupted."));

                return true;
            }

            // Only one of several concurrent callers (the UI, connection_Disconnected, a crash
            // report) gets past this compare-and-set.
            bool changed = this.SetDetailedConnectionStatusInterlocked(DetailedConnectionStatus.connectedState, DetailedConnectionStatus.GetDisconnectingState("Initializing"));

            if (!changed)
            {
                return false;
            }

            // Detached before connection.Disconnect below, so the break this method causes is not
            // handled again by connection_Disconnected.
            this.connection.Disconnected -= connection_Disconnected;

            this.DetailedConnectionStatus = DetailedConnectionStatus.GetDisconnectingState("Shutting down engine");
            // Does anything only for an active engine whose connection is still up.
            EngineConnectionController.ShutdownEngineProcess(this.engine.IsActive, this.connection, this.siteName, this.engineInfo);

            this.DetailedConnectionStatus = DetailedConnectionStatus.GetDisconnectingState("Breaking connection");
            this.connection.Disconnect();

            // When queued, the rest of the teardown runs later; until then IsConnected stays true
            // and the status stays disconnecting.
            if (!EngineConnectionController.RunningOnMainThread())
            {
                // Remoting likes to fire events twice and get deadlocked over them...
                // WinForms likes to mandate that notification take place in the UI thread.
                // You can't call Connection.Disconnect in the UI thread, therefore, both win sometimes.
                SafeAsyncOperationManager.Synchronizer.BeginInvoke(new Action(this.DisconnectMainThreadOnlyPart), new object[0]);
            }
            else
            {
                this.DisconnectMainThreadOnlyPart();
            }

            return true;
        }

        /// <summary>
        /// Sends Quit to the active engine's site, then polls every 100 ms until the connection
        /// drops or 2000 ms pass, about 20 polls at most. A timeout is not an error; the method
        /// simply returns.
        /// </summary>
        internal static void ShutdownEngineProcess(bool isActive, Connection connection, string sitename, PassiveEngineInfo engineInfo)
        {
            // If the engine is running, then we need to shutdown the engine
            if (isActive)
            {
                if (connection != null && connection.Connected)
                {
                    // The outer operation covers both the quit signal and the wait that follows
                    // it.
                    using ((Operation.Start(string.Format("Shutting down {0}", engineInfo.Label))))
                    {
                        using ((Operation.Start(string.Format("Sending quit signal to {0}", engineInfo.Label))))
                        {
                            Singleton<RemoteCallManager>.Instance.CallNoReturn(sitename, "Quit");
                        }

                        Diag::Stopwatch sw = Diag::Stopwatch.StartNew();
                        while (connection.Connected && sw.ElapsedMilliseconds < ENGINE_SHUTDOWN_TIMEOUT)
                        {
                            Thread.Sleep(100);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Waits up to 10 seconds in 100 ms steps for the process to exit, then kills it. Nothing
        /// happens when there is no process or a debugger is attached; in that case the caller's
        /// reference is left unchanged.
        /// </summary>
        internal static void KillEngineProcess(ref Diag::Process engineProcess, PassiveEngineInfo engineInfo)
        {
            // Actively-connected non-active engines will start with the editor as a child process.
            // If the application is destroyed while the passive engine is being debugged,
            // then the command to shutdown the engine will be ignored by the engine.  We can't
            // seem to tell that the engine is in the middle of this state, so we're going to
            // make the engine get stuck into this state and then kill it.
            if (engineProcess != null && !EngineConnectionController.IsDebuggerPresent(engineProcess))
            {
                using ((Operation.Start(string.Format("Killing engine '{0}'", engineInfo.Label))))
                {
                    DateTime timeStarted = DateTime.Now;
                    while (!engineProcess.HasExited && DateTime.Now - timeStarted < TimeSpan.FromSeconds(10))
                    {
                        Thread.Sleep(100);
                    }

                    if (!engineProcess.HasExited)
                    {
                        TraceSink.TraceWarning("EngineControl", "Engine timeout during disconnect, killing process");
                        engineProcess.Kill();
                    }

                    // Clears the caller's field through the ref parameter, so a second call does
                    // nothing.
                    engineProcess = null;
                }
            }
        }

        private static bool RunningOnMainThread()
        {
            // Application.MessageLoop is true only on a thread running a WinForms message loop,
            // which serves here as the test for the UI thread.
            return Application.MessageLoop;
        }

        private void DisconnectMainThreadOnlyPart()
        {
            if (this.connection != null)
            {
                // Clearing the connection makes IsConnected false, so the remote call helpers stop
                // forwarding from here on.
                this.connection.Disconnect();
                this.connection = null;
            }

            this.DetailedConnectionStatus = DetailedConnectionStatus.GetDisconnectingState("Killing engine if still running");
            // engineProcess may be null, for example when the attempt returned no process.
            EngineConnectionController.KillEngineProcess(ref this.engineProcess, this.engineInfo);

            this.DetailedConnectionStatus = DetailedConnectionStatus.GetDisconnectingState("Cleaning up");

            // Mirrors the connect path: the active engine's remote property and IsConnected, now
            // false, are announced again.
            if (this.engine.IsActive)
            {
                this.engine.Owner.RaiseTransmitRemoteProperty(this.engine);
                this.RaisePropertyChanged("IsConnected");

                // Drop back to edit mode if the engine was playing
                this.engine.Owner.PlayMode = PlayMode.Stopped;
            }

            // Setting Target to null releases the kit claim and the target event handler. This
            // comes first, so a Connect started from the NotConnected event keeps its own.
            this.Target = null;

            // Disconnected is set before NotConnected is raised, so Connect called from a handler
            // passes its entry check.
            this.DetailedConnectionStatus = DetailedConnectionStatus.disconnectedState;
            this.RaiseEngineConnectionChanged(EngineConnectionStatus.NotConnected);

            // Reset to the same defaults as the field initializers.
            this.processID = -1;
            this.processName = null;
            this.hostName = null;
        }

        #endregion // Deexported/shim functions

        #region Target functions

        // Events
        public event TargetErrorsChangedHandler TargetErrorsChanged
        {
            add { targetErrorsChanged += value; }
            remove { targetErrorsChanged -= value; }
        }
        /// <summary>
        /// Backing delegate for TargetErrorsChanged; raised only by ReportTargetErrors.
        /// </summary>
        private TargetErrorsChangedHandler targetErrorsChanged;

        // Target Errors
        private readonly List<ErrorMessage> targetErrors = new List<ErrorMessage>();
        /// <summary>
        /// Returns the live list, not a copy. In this class errors are only appended, never
        /// removed.
        /// </summary>
        public IEnumerable<ErrorMessage> TargetErrors { get { return this.targetErrors; } }

        public event TargetActivityHandler TargetActivity
        {
            add { targetActivity += value; }
            remove { targetActivity -= value; }
        }
        /// <summary>
        /// Backing delegate for TargetActivity, raised for engine heartbeats and target activity.
        /// </summary>
        private TargetActivityHandler targetActivity;

        public event QueryForceClaimTargetHandler QueryForceClaimTarget
        {
            add { queryForceClaimTarget += value; }
            remove { queryForceClaimTarget -= value; }
        }
        /// <summary>
        /// Backing delegate for QueryForceClaimTarget; its handlers decide whether ClaimTarget may
        /// force other clients off.
        /// </summary>
        private QueryForceClaimTargetHandler queryForceClaimTarget;
        

        #endregion // Target functions

        #region Remote Information

        private string processName;
        /// <summary>
        /// -1 marks "no process"; GetProcessInfo sets it after connecting, and
        /// DisconnectMainThreadOnlyPart resets it.
        /// </summary>
        private int processID = -1;
        private string hostName;

        public string ProcessName { get { return this.processName; } }
        public int ProcessID { get { return this.processID; } }
        public string HostName { get { return this.hostName; } }

        #endregion // Remote Information

        internal EngineConnectionController(EngineController engine, PassiveEngineInfo engineInfo)
        {
            this.engine = engine;
            this.engineInfo = engineInfo;
            // The active engine uses the shared ActiveEngineSiteName; other engines get their key
            // inside brackets, as in "PEngine[k]" for key k.
            this.siteName = (this.engineInfo.id == ActiveEngineName) ? ActiveEngineSiteName : string.Format("PEngine[{0}]", this.engineInfo.Key);
            // Label passed to Operation.Start around each remote call made through this
            // controller.
            this.communicationOperationDescription = string.Format("Engine communication with {0}", engineInfo.Label);
        }

        #region PassiveEngine Population Changes

        // IEngineConnectionController
        public PassiveEngineInfo EngineInfo { get { return this.engineInfo; } }
    
        #endregion // PassiveEngine Population Changes
        // See IEngineUserInterface interface
        public bool IsConnected { get { return this.connection != null; } }

        #region Details

        public string SiteName { get { return this.siteName; } }

        #endregion

        #region Private Data

        private readonly string communicationOperationDescription;

        private readonly PassiveEngineInfo engineInfo;
        private readonly string siteName;
        /// <summary>
        /// Non-null only while an attempt is running; callbacks and Disconnect test it to tell
        /// whether an attempt is current.
        /// </summary>
        private ConnectionAttempt connectionAttempt;

        /// <summary>
        /// Claim handle from ClaimTarget; released by the Target setter.
        /// </summary>
        private IDisposable targetClaim;
        private ITarget target;

        // Handles target events on our behalf
        private TargetEventHandler targetEventHandler;

        private readonly EngineController engine;
        private Diag::Process engineProcess;
        /// <summary>
        /// Read from other threads, for example by IsConnected in the remote call helpers.
        /// </summary>
        private volatile Connection connection; // N.B.  This needs to be thread-safe for ManagedStrictDisposable to work
        #endregion // Private Data

        #region Utility Methods

        private static bool IsDebuggerPresent(Diag::Process process)
        {
            // If CheckRemoteDebuggerPresent itself fails, the process is treated as having no
            // debugger, and KillEngineProcess may then kill it.
            bool retVal = false;
            if (Win32.CheckRemoteDebuggerPresent(process.Handle, ref retVal))
            {
                return retVal;
            }

            return false;
        }

        /// <summary>
        /// This is the kit that we're connected to.
        /// </summary>
        internal ITarget Target
        {
            get
            {
                return this.target;
            }
            // The old claim is released, and the old event handler is unhooked and disposed,
            // before the new value is stored; a new handler is created only for a non-null target.
            // Setting null therefore releases everything.
            private set
            {
                if (this.target != null)
                {
                    DisposableUtil.DisposeAndNull(ref this.targetClaim);

                    this.targetEventHandler.TargetErrorsReported -= targetEventHandler_TargetErrorsReported;
                    this.targetEventHandler.TargetActivity -= targetEventHandler_TargetActivity;
                    this.targetEventHandler.EngineCrashed -= targetEventHandler_EngineCrashed;

                    DisposableUtil.DisposeAndNull(ref this.targetEventHandler);
                }

                this.target = value;

                if (this.target != null)
                {
                    this.targetEventHandler = new TargetEventHandler(value);
                    this.targetEventHandler.TargetErrorsReported += targetEventHandler_TargetErrorsReported;
                    this.targetEventHandler.TargetActivity += targetEventHandler_TargetActivity;
                    this.targetEventHandler.EngineCrashed += targetEventHandler_EngineCrashed;
                }
            }
        }

        internal bool ClaimTarget(bool forceIfNecessary)
        {
            if (this.Target == null)
            {
                return false;
            }

            // A TRY claim is attempted first and does not disturb other clients.
            Result<IDisposable> result = this.Target.Claim(ClaimMode.TRY);
            if (result.HasSucceeded)
            {
                this.targetClaim = result.Payload;
                return true;
            }

            // A forced claim needs both the caller's permission and a QueryForceClaimTarget
            // handler that sets Force, given the first claim's failure text.
            if (!forceIfNecessary || !this.RaiseQueryForceClaimTarget(result.Information.ToString()))
            {
                return false;
            }

            // This claim disconnects other clients of the target.
            result = this.Target.Claim(ClaimMode.FORCE_DISCONNECT_CLIENTS);
            if (result.HasSucceeded)
            {
                this.targetClaim = result.Payload;
                return true;
            }

            return false;
        }

        internal void RegisterFunction(string functionName, Delegate function)
        {
            // By default, registered functions are called on the main thread.
            RegisterFunction(functionName, function, RemoteCallManager.CallThreadPolicy.MainThread);
        }

        internal void RegisterFunction(string functionName, Delegate function, RemoteCallManager.CallThreadPolicy callPolicy)
        {
            // Functions are registered under this controller's site name, so each engine's
            // registrations are kept apart.
            RemoteCallManager.Instance.RegisterFunction(functionName, function, this.siteName, callPolicy);
        }

        internal void UnregisterFunction(string functionName)
        {
            RemoteCallManager.Instance.UnregisterFunction(functionName, this.siteName);
        }

        #region Connection Event Handling

        private void connection_Disconnected()
        {
            // Disconnect's compare-and-set ensures only one teardown per break; the error report
            // is queued through the synchronizer for the UI thread.
            if (this.Disconnect())
            {
                SafeAsyncOperationManager.Synchronizer.BeginInvoke(new Action(
                    delegate
                    {
                        this.ReportTargetErrors(new ErrorMessage[] { new ErrorMessage("Network connection to engine broken.", new PassiveEngineOrigin(this.EngineInfo), Severity.Error)});
                    }), new object[0]);
            }
        }

        #endregion // Connection Event Handling

        #region Remoting Callbacks

        internal void HandleEngineReady(long windowHandle)
        {
            // Only a ready call from this controller's own engine site is accepted.
            if (RemoteCallManager.GetCallingSiteName() == this.siteName)
            {
                // A local copy is taken, so the attempt cannot be cleared by another thread
                // between the null check and the call.
                ConnectionAttempt currentConnectionAttempt = this.connectionAttempt;
                if (currentConnectionAttempt != null)
                {
                    currentConnectionAttempt.SetEngineReady(new IntPtr(windowHandle));
                }
            }
        }

        internal void HandleEngineHeartbeat()
        {
            // Heartbeats are passed on as target activity.
            this.RaiseTargetActivity();
        }

        #endregion // Remoting Callbacks

        #region Remoting Calls

        /// <summary>
        /// Convenience function that packs up function, args and maybe more.
        /// Event thrown for error
        /// </summary>
        /// <returns>Return value, or null if !IsConnected</returns>
        public object CallWithErrors(string functionName, params object[] args)
        {
            // Returns null when not connected, just as for a remote null result; exceptions from
            // the call reach the caller.
            if (!this.IsConnected)
            {
                return null;
            }

            object result;
            using ((Operation.Start(this.communicationOperationDescription)))
            {
                result = Singleton<RemoteCallManager>.Instance.Call(this.siteName, functionName, args);
            }

            return result;
        }

        public void BeginCallWithErrors(string functionName, RemoteCallManager.RemoteCallCompleteHandler completeHandler, params object[] args)
        {
            // When not connected, BeginCall is not issued, so completeHandler is never called.
            if (!this.IsConnected)
            {
                return;
            }

            using ((Operation.Start(this.communicationOperationDescription)))
            {
                Singleton<RemoteCallManager>.Instance.BeginCall(this.siteName, functionName, completeHandler, args);
            }
        }

        /// <summary>
        /// Convenience function that packs up function, args and maybe more.
        /// Exceptions are trace warning.
        /// </summary>
        /// <returns>Return value, or null if !IsConnected</returns>
        public object CallIgnoreErrors(string functionName, params object[] args)
        {
            if (!this.IsConnected)
            {
                return null;
            }

            // Only RemoteCallException is caught and traced; other exceptions still reach the
            // caller.
            try
            {
                object result;

                using ((Operation.Start(this.communicationOperationDescription)))
                {
                    result = Singleton<RemoteCallManager>.Instance.Call(this.siteName, functionName, args);
                }

                return result;
            }
            catch (RemoteCallException e)
            {
                TraceSink.TraceWarning("EngineConnectionController", "Failed Call to {0} for function {1} due to {2}", this.siteName, functionName, e);
                return null;
            }
        }

        /// <summary>
        /// Returns true only when BeginCall was issued without a RemoteCallException.
        /// </summary>
        public bool BeginCallIgnoreErrors(string functionName, RemoteCallManager.RemoteCallCompleteHandler completeHandler, params object[] args)
        {
            if (!this.IsConnected)
            {
                return false;
            }

            try
            {
                using ((Operation.Start(this.communicationOperationDescription)))
                {
                    Singleton<RemoteCallManager>.Instance.BeginCall(this.siteName, functionName, completeHandler, args);
                }

                return true;
            }
            catch (RemoteCallException e)
            {
                TraceSink.TraceWarning("EngineConnectionController", "Failed BeginCall to {0} for function {1} due to {2}", this.siteName, functionName, e);
                return false;
            }
        }

        /// <summary>
        /// This function provided for faster calls.  Caller is responsible for handling exceptions,
        /// and should not expect return value.
        /// </summary>
        public void CallNoReturn(string functionName, params object[] args)
        {
            using ((Operation.Start(this.communicationOperationDescription)))
            {
                this.CallNoReturn(false, functionName, args);
            }
        }

        /// <summary>
        /// useBinarySerializer is passed unchanged to the RemoteCallManager.
        /// </summary>
        public void CallNoReturn(bool useBinarySerializer, string functionName, params object[] args)
        {
            if (!this.IsConnected)
            {
                return;
            }

            using ((Operation.Start(this.communicationOperationDescription)))
            {
                Singleton<RemoteCallManager>.Instance.CallNoReturn(this.siteName, useBinarySerializer, functionName, args);
            }
        }

        #endregion // Remoting Calls

        #region Helpers

        /// <summary>
        /// Because of the Conditional attribute, calls to this method are compiled only when
        /// LOG_CALLS is defined; callType defaults to the calling member's name.
        /// </summary>
        [Diag::Conditional("LOG_CALLS")]
        private void LogCall(string functionName, object[] args, [CallerMemberName] string callType = "")
        {
            TraceSink.TraceInfo("EngineConnection." + callType, "{0}({1})", functionName, string.Join(", ", args.Select(a => a.ToString())));
        }

        #endregion // Helpers
        #endregion // Utility Methods

        #region Event Marshalling
        protected override void DisposeManagedResources()
        {
            ;
        }
        private void targetEventHandler_TargetErrorsReported(IEnumerable<ErrorMessage> errors)
        {
            this.ReportTargetErrors(errors);
        }
        private void targetEventHandler_TargetActivity()
        {
            this.RaiseTargetActivity();
        }
        private void targetEventHandler_EngineCrashed(EngineCrashInfo crashInfo)
        {
            // The crash is reported before Disconnect, so it appears even when Disconnect does
            // nothing because the engine was already disconnecting.
            this.ReportTargetErrors(new[] { new ErrorMessage(string.Format("Engine crashed:\n{0}", crashInfo), new PassiveEngineOrigin(this.EngineInfo), Severity.Error) });
            this.Disconnect();
        }
        #region Handling for EngineConnectionChanged event
        
        /// <summary>
        /// EngineConnectionChanged is weird.  We need to fire it from EngineConnectionController so we have one
        /// for every passive engine connection, but the "sender" object is supposed to be an EngineController
        /// instead one.
        /// </summary>
        private void RaiseEngineConnectionChanged(EngineConnectionStatus status)
        {
            // The sender is the EngineController, not this controller, as the summary above
            // requires.
            if (this.engineConnectionChanged != null)
            {
                this.engineConnectionChanged(this.engine, status);
            }
        }
        #endregion

        #region Handling for DetailedConnectionStatusChanged event

        private void RaiseDetailedConnectionStatusChanged()
        {
            if (this.detailedConnectionStatusChanged != null)
            {
                // Runs on the main thread, because SetDetailedConnectionStatusInterlocked queues
                // it there when called elsewhere.
                this.detailedConnectionStatusChanged(this.engine);
            }
        }

        #endregion
        #region Handling for TargetActivity event
        private void RaiseTargetActivity()
        {
            if (this.targetActivity != null)
            {
                this.targetActivity(this.engine);
            }
        }
        #endregion

        #region Handling for QueryForceClaimTarget event

        private bool RaiseQueryForceClaimTarget(string errorMessage)
        {
            // The event args carry the failed claim's text; a handler sets Force to approve
            // forcing.
            QueryForceClaimTargetEventArgs eventArgs = new QueryForceClaimTargetEventArgs(errorMessage);

            if (this.queryForceClaimTarget != null)
            {
                this.queryForceClaimTarget(eventArgs);
            }

            // The returned value is whatever Force holds after all handlers have run, or its
            // initial value if none subscribed.
            return eventArgs.Force;
        }

        #endregion

        #region Handling for TargetErrorsChanged event
        private void ReportTargetErrors(IEnumerable<ErrorMessage> errors)
        {
            // Errors are appended before the event is raised, so handlers reading TargetErrors see
            // them.
            this.targetErrors.AddRange(errors);

            if (this.targetErrorsChanged != null)
            {
                this.targetErrorsChanged(this.engine);
            }
        }
        #endregion
        /// <param name="expectedStatus">null for unconditional change.</param>
        /// <returns>True if the status was set, false it the expected status was not the current status.</returns>
        private bool SetDetailedConnectionStatusInterlocked(DetailedConnectionStatus expectedStatus, DetailedConnectionStatus newStatus)
        {
            // The lock covers only the compare and the write; the event is raised after the lock
            // is released.
            lock (this.detailedConnectionStateMutex)
            {
                // A null expected status means the change happens whatever the current status is.
                if (expectedStatus != null && this.detailedConnectionStatus != expectedStatus)
                {
                    return false;
                }

                this.detailedConnectionStatus = newStatus;
            }

            // Off the UI thread the event is queued, so handlers may read a later status than the
            // one set here.
            if (!EngineConnectionController.RunningOnMainThread())
            {
                SafeAsyncOperationManager.Synchronizer.BeginInvoke(new Action(this.RaiseDetailedConnectionStatusChanged), new object[0]);
            }
            else
            {
                this.RaiseDetailedConnectionStatusChanged();
            }

            return true;
        }
        #endregion // Event Marshalling
    }
}
