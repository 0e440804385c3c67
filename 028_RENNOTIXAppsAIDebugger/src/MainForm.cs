/*
 * Hosts a Windows Forms window that connects to a remote process, forwards the debugger view's
 * requests to it and fills the view with the events the remote process sends back. The Connection
 * menu opens a dialog whose entry list is loaded from and saved to the current user's registry. A
 * successful connect starts a worker dispatcher, registers an outgoing remote site and fourteen
 * named callbacks, and the connection's Disconnected event unregisters them again. View events
 * become fire-and-forget remote calls that are dropped while no connection is up, and nine toggles
 * share one bitmask that is resent whole on each change. Incoming callbacks are queued onto the UI
 * thread with BeginInvoke before they touch the view or the shared event sequences, converting
 * microsecond game times to seconds and to display strings.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using RENNOTIX.ToolsBase.View.AIDebugger;
using RENNOTIX.Tools.Connection;
using RENNOTIX.Tools.G2Utility;
using RENNOTIX.Tools.Exchange;
using RENNOTIX.Tools.Resource;

using BehaviorTreePacker;

using System.ComponentModel;

using Microsoft.Win32;

using IO = System.IO;

namespace RENNOTIX.Apps.AIDebugger
{
    /// <summary>
    /// Holds one connection at a time. The connect menu item is disabled after a successful connect
    /// and re-enabled on disconnect, through OnConnect and OnDisconnect.
    /// </summary>
    public class MainForm : Form
    {
        IContainer components = null;

        private MenuStrip menuStrip1;
        private ToolStripMenuItem connectionToolStripMenuItem;
        private ToolStripMenuItem connectToolStripMenuItem;
        private ToolStripMenuItem disconnectToolStripMenuItem;

        /// <summary>
        /// Name of the remote site registered at connect. The same value is passed when the
        /// callbacks are unregistered, so it stays set for the life of the connection.
        /// </summary>
        private String siteName;

        private AIFlightRecorderWindow aiDebuggerWindow;

        /// <summary>
        /// Null until the first successful CreateConnection. IsConnected checks both that it is set
        /// and that it reports Connected.
        /// </summary>
        private Tools.Connection.Connection connection = null;
        /// <summary>
        /// Bitmask of debug toggles, one bit per toggle from bit 0 (AI channel) to bit 8 (infinite
        /// ammo). SetDebugDrawFlags sends it whole to the remote side after every change. It starts
        /// at zero, and OnInitialDebugFlags does not write to it.
        /// </summary>
        private int nDebugFlags = 0;

        /// <summary>
        /// Shared by reference with connectionDialog, so the entries loaded here or edited in the
        /// dialog are the ones StoreConnectionList writes back.
        /// </summary>
        private BindingList<ConnectionItem> connectionList;
        private ConnectionDialog connectionDialog;

        /// <summary>
        /// Created and started for each successful connection and installed as RemoteCallManager's
        /// main dispatcher. Disconnect uninstalls it and stops it.
        /// </summary>
        private WorkerThreadDispatcher mainDispatcher;

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            this.menuStrip1 = new System.Windows.Forms.MenuStrip();
            this.connectionToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.connectToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.disconnectToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();

            this.aiDebuggerWindow = new AIFlightRecorderWindow();

            this.menuStrip1.SuspendLayout();
            this.SuspendLayout();

            //
            // MenuStrip
            //
            this.menuStrip1.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
                this.connectionToolStripMenuItem});
            this.menuStrip1.Location = new System.Drawing.Point(0, 0);
            this.menuStrip1.Name = "menuStrip1";
            this.menuStrip1.Size = new System.Drawing.Size(1264, 24);
            this.menuStrip1.TabIndex = 0;
            this.menuStrip1.Text = "menuStrip1";
            //
            // connectionToolStripMenuItem
            //
            this.connectionToolStripMenuItem.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[] {
                this.connectToolStripMenuItem,
                this.disconnectToolStripMenuItem});
            this.connectionToolStripMenuItem.Name = "connectionToolStripMenuItem";
            this.connectionToolStripMenuItem.Size = new System.Drawing.Size(81, 20);
            this.connectionToolStripMenuItem.Text = "Connection";
            //
            // connectToolStripMenuItem
            //
            this.connectToolStripMenuItem.Name = "connectToolStripMenuItem";
            this.connectToolStripMenuItem.Size = new System.Drawing.Size(119, 22);
            this.connectToolStripMenuItem.Text = "Connect...";
            this.connectToolStripMenuItem.Click += new System.EventHandler(this.connectToolStripMenuItem_Click);
            //
            // disconnectToolStripMenuItem
            //
            this.disconnectToolStripMenuItem.Name = "disconnectToolStripMenuItem";
            this.disconnectToolStripMenuItem.Size = new System.Drawing.Size(119, 22);
            this.disconnectToolStripMenuItem.Text = "Disconnect";
            this.disconnectToolStripMenuItem.Enabled = false;
            this.disconnectToolStripMenuItem.Click += new System.EventHandler(this.disconnectToolStripMenuItem_Click);

            //
            // AIDebuggerWindow
            //
            this.aiDebuggerWindow.Dock = System.Windows.Forms.DockStyle.Fill;
            this.aiDebuggerWindow.Location = new System.Drawing.Point(0, 24);
            this.aiDebuggerWindow.Name = "AIDebuggerWindow";
            this.aiDebuggerWindow.Size = new System.Drawing.Size(1264, 962);
            this.aiDebuggerWindow.TabIndex = 1;
            this.aiDebuggerWindow.Text = "AIDebuggerWindow";

            //
            // MainWindow
            //
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(1264, 986);
            this.Controls.Add(this.aiDebuggerWindow);
            this.Controls.Add(this.menuStrip1);
            this.MainMenuStrip = this.menuStrip1;
            this.Name = "MainForm";
            this.Text = "AI Debugger";
            this.menuStrip1.ResumeLayout(false);
            this.menuStrip1.PerformLayout();
            this.ResumeLayout(false);
            this.PerformLayout();

        }

        /// <summary>
        /// InitializeComponent must run first because it creates aiDebuggerWindow, whose events are
        /// then wired to handlers that turn them into remote calls or local flag changes.
        /// </summary>
        public MainForm()
        {
            // Hook up the UI events
            this.InitializeComponent();

            this.aiDebuggerWindow.ActorSelected += new SelectActorHandler(this.AIDebuggerActorSelected);
            this.aiDebuggerWindow.PauseRequested += new RequestPauseHandler(this.AIDebuggerPauseRequested);
            this.aiDebuggerWindow.RecordingStateChanged += new RecordingStateChangeHandler(this.AIDebuggerRecordingStateChanged);
            this.aiDebuggerWindow.DumpKnowledge += new DumpKnowledgeHandler(this.AIDebuggerDumpKnowledge);
            this.aiDebuggerWindow.DumpGoals += new DumpAllGoalsHandler(this.AIDebuggerDumpGoals);
            this.aiDebuggerWindow.DumpAnimState += new DumpAnimStateHandler(this.AIDebuggerDumpAnimState);
            this.aiDebuggerWindow.DumpAllShared += new DumpAllSharedHandler(this.AIDebuggerDumpAllShared);
            this.aiDebuggerWindow.DumpCompact += new DumpCompactHandler(this.AIDebuggerDumpCompact);
            this.aiDebuggerWindow.EvaluateBehaviorTree += new EvaluateBehaviorTreeHandler(this.AIDebuggerEvaluateBehaviorTree);

            this.aiDebuggerWindow.GenericTrackActivated += new ActivateGenericTrackHandler(this.AIDebuggerActivateGenericTrack);

            this.aiDebuggerWindow.AIChannelDebugStateChanged += new AIChannelDebugStateChangeHandler(this.AIChannelDebugStateChanged);
            this.aiDebuggerWindow.AIGridDebugStateChanged += new AIGridDebugStateChangeHandler(this.AIGridDebugStateChanged);
            this.aiDebuggerWindow.AISituationDebugStateChanged += new AISituationDebugStateChangeHandler(this.AISituationDebugStateChanged);
            this.aiDebuggerWindow.AIGridShowAllLoadedGridsStateChanged += new AIGridShowAllLoadedGridsStateChangeHandler(this.AIGridShowAllLoadedGridsStateChanged);
            this.aiDebuggerWindow.NavMeshDebugStateChanged += new NavMeshDebugStateChangeHandler(this.NavMeshDebugStateChanged);
            this.aiDebuggerWindow.AIGridShowRatingDebugStateChanged += new AIGridShowRatingDebugStateChangeHandler(this.AIGridShowRatingDebugStateChanged);
            this.aiDebuggerWindow.GodModeDebugStateChanged += new GodModeDebugStateChangeHandler(this.GodModeDebugStateChanged);
            this.aiDebuggerWindow.InvisibilityDebugStateChanged += new InvisibilityDebugStateChangeHandler(this.InvisibilityDebugStateChanged);
            this.aiDebuggerWindow.InfAmmoDebugStateChanged += new InfAmmoDebugStateChangeHandler(this.InfAmmoDebugStateChanged);

            this.aiDebuggerWindow.TrackControllerStateChanged += new TrackControllerStateChangeHandler(this.TrackControllerStateChanged);

            this.aiDebuggerWindow.ActorAssertSet += new ActorAssertSetHandler(this.AIDebuggerActorAssertSet);
            this.aiDebuggerWindow.GenericAssertSet += new GenericAssertSetHandler(this.AIDebuggerGenericAssertSet);
            this.aiDebuggerWindow.ActorChecked += new ActorCheckedHandler(this.AIDebuggerActorChecked);

            // The list is created before the dialog so the dialog binds to it, and
            // LoadConnectionList fills it afterwards. Because it is a BindingList, the dialog is
            // notified of the added items.
            this.connectionList = new BindingList<ConnectionItem>();
            this.connectionDialog = new ConnectionDialog(this.connectionList);

            // Actions that need a live connection stay disabled until OnConnect enables them.
            this.aiDebuggerWindow.EnableActiveActions(false);

            LoadConnectionList();
        }

        /// <summary>
        /// Base handling runs first. Then any live connection is torn down, so the dispatcher
        /// thread is stopped when the window closes.
        /// </summary>
        protected override void OnClosed(EventArgs args)
        {
            base.OnClosed(args);
            Disconnect();
        }

        /// <summary>
        /// Does nothing when no connection was ever made. Otherwise it disconnects, uninstalls and
        /// stops the dispatcher, then closes the ConnectionManager singleton. Resetting the menus
        /// and unregistering callbacks is left to connection_Disconnected.
        /// </summary>
        private void Disconnect()
        {
            if (connection != null)
            {
                connection.Disconnect();
                RemoteCallManager.SetMainDispatcher(null);
                mainDispatcher.Stop();
                ConnectionManager.Instance.Close();
            }
        }

        /// <summary>
        /// Shows a modal wait dialog that attempts the connection to connectionItem. Returns true
        /// only when a connection was obtained and the outgoing site was registered. On success the
        /// order matters: the Disconnected handler is attached, the dispatcher is installed and
        /// started, and the site is registered before any callback is registered against siteName.
        /// </summary>
        private bool CreateConnection(ConnectionItem connectionItem)
        {
            WaitConnectionDialog waitConnectionDialog = new WaitConnectionDialog(connectionItem);
            waitConnectionDialog.StartPosition = FormStartPosition.CenterParent;
            // ShowDialog blocks until the wait dialog closes, leaving a Connection on success or
            // null on failure or cancel.
            waitConnectionDialog.ShowDialog();
            if (waitConnectionDialog.Connection != null)
            {
                connection = waitConnectionDialog.Connection;
                connection.Disconnected += new GenericDelegates.VoidFunc(connection_Disconnected);

                mainDispatcher = new WorkerThreadDispatcher();
                RemoteCallManager.SetMainDispatcher(mainDispatcher);
                mainDispatcher.Start();

                // Makes this form the synchronizer that SafeAsyncOperationManager uses for the
                // lifetime of the connection.
                SafeAsyncOperationManager.Synchronizer = this;

                siteName = "DebugSite";

                try
                {
                    // Throws RemoteCallException on failure. In that case none of the callbacks
                    // below are registered and false is returned.
                    RemoteCallManager.Instance.RegisterOutgoingRemoteSite(connection, siteName);
                }
                catch (RemoteCallException)
                {
                    MessageBox.Show("Could not register outgoing remote site '" + siteName + "'!", "AI Debugger Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
                    return false;
                }

                // Each callback is registered under the name the remote side calls, with a
                // delegate whose type arguments match the arguments sent, in order. All of them
                // use the MainThread policy, and the handlers still marshal view work through
                // ExecuteOnUIThread. Every name registered here is removed in
                // connection_Disconnected, so a new callback must be added in both places.
                RemoteCallManager.Instance.RegisterFunction("ActorInfoTextDump", new GenericDelegates.VoidFunc<string, string>(this.OnActorInfoTextDump), siteName, RemoteCallManager.CallThreadPolicy.MainThread);
                RemoteCallManager.Instance.RegisterFunction("OnTrackGroupBegin", new GenericDelegates.VoidFunc<string>(this.OnTrackGroupBegin), siteName, RemoteCallManager.CallThreadPolicy.MainThread);
                RemoteCallManager.Instance.RegisterFunction("OnTrackGroupEnd", new GenericDelegates.VoidFunc<string>(this.OnTrackGroupEnd), siteName, RemoteCallManager.CallThreadPolicy.MainThread);
                RemoteCallManager.Instance.RegisterFunction("OnTrackBeginBlock", new GenericDelegates.VoidFunc<ER64, string, string, long, ER64>(this.OnTrackBeginBlock), siteName, RemoteCallManager.CallThreadPolicy.MainThread);
                RemoteCallManager.Instance.RegisterFunction("OnTrackEndBlock", new GenericDelegates.VoidFunc<ER64, string, long>(this.OnTrackEndBlock), siteName, RemoteCallManager.CallThreadPolicy.MainThread);
                RemoteCallManager.Instance.RegisterFunction("OnTrackFailBlock", new GenericDelegates.VoidFunc<ER64, string, long>(this.OnTrackFailBlock), siteName, RemoteCallManager.CallThreadPolicy.MainThread);
                RemoteCallManager.Instance.RegisterFunction("OnTrackLog", new GenericDelegates.VoidFunc<ER64, string, string, long>(this.OnTrackLog), siteName, RemoteCallManager.CallThreadPolicy.MainThread);
                RemoteCallManager.Instance.RegisterFunction("OnBehaviorTreeEvaluated", new GenericDelegates.VoidFunc<ER64, SBehaviorTreeEvaluationLog>(this.OnBehaviorTreeEvaluated), siteName, RemoteCallManager.CallThreadPolicy.MainThread);

                RemoteCallManager.Instance.RegisterFunction("OnGenericTrackBeginBlock", new GenericDelegates.VoidFunc<String, String, Int32, Int64>(this.OnGenericTrackBeginBlock), siteName, RemoteCallManager.CallThreadPolicy.MainThread);
                RemoteCallManager.Instance.RegisterFunction("OnGenericTrackEndBlock", new GenericDelegates.VoidFunc<String, Int32, Int64>(this.OnGenericTrackEndBlock), siteName, RemoteCallManager.CallThreadPolicy.MainThread);
                RemoteCallManager.Instance.RegisterFunction("OnGenericTrackLog", new GenericDelegates.VoidFunc<String, String, Int32, Int64>(this.OnGenericTrackLog), siteName, RemoteCallManager.CallThreadPolicy.MainThread);
                RemoteCallManager.Instance.RegisterFunction("OnPlayModeChange", new GenericDelegates.VoidFunc<Int32>(this.OnPlayModeChange), siteName, RemoteCallManager.CallThreadPolicy.MainThread);
                RemoteCallManager.Instance.RegisterFunction("OnSceneReset", new GenericDelegates.VoidFunc(this.OnSceneReset), siteName, RemoteCallManager.CallThreadPolicy.MainThread);
                RemoteCallManager.Instance.RegisterFunction("OnInitialDebugFlags", new GenericDelegates.VoidFunc<int>(this.OnInitialDebugFlags), siteName, RemoteCallManager.CallThreadPolicy.MainThread);

                return true;
            }
            else
            {
                // A cancel by the user closes silently. Only a failed attempt shows an error
                // naming the selected connection.
                if (waitConnectionDialog != null && !waitConnectionDialog.UserCancelled)
                {
                    MessageBox.Show("Could not establish connection to " + connectionDialog.SelectedConnection, "AI Debugger Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
                }
                return false;
            }
        }

        /// <summary>
        /// Runs when the connection raises Disconnected. OnDisconnect queues the UI reset, then the
        /// same fourteen names registered in CreateConnection are removed for siteName.
        /// </summary>
        void connection_Disconnected()
        {
            OnDisconnect();

            RemoteCallManager.Instance.UnregisterFunction("ActorInfoTextDump", siteName);
            RemoteCallManager.Instance.UnregisterFunction("OnTrackGroupBegin", siteName);
            RemoteCallManager.Instance.UnregisterFunction("OnTrackGroupEnd", siteName);
            RemoteCallManager.Instance.UnregisterFunction("OnTrackBeginBlock", siteName);
            RemoteCallManager.Instance.UnregisterFunction("OnTrackEndBlock", siteName);
            RemoteCallManager.Instance.UnregisterFunction("OnTrackFailBlock", siteName);
            RemoteCallManager.Instance.UnregisterFunction("OnTrackLog", siteName);
            RemoteCallManager.Instance.UnregisterFunction("OnBehaviorTreeEvaluated", siteName);
            RemoteCallManager.Instance.UnregisterFunction("OnGenericTrackBeginBlock", siteName);
            RemoteCallManager.Instance.UnregisterFunction("OnGenericTrackEndBlock", siteName);
            RemoteCallManager.Instance.UnregisterFunction("OnGenericTrackLog", siteName);
            RemoteCallManager.Instance.UnregisterFunction("OnPlayModeChange", siteName);
            RemoteCallManager.Instance.UnregisterFunction("OnSceneReset", siteName);
            RemoteCallManager.Instance.UnregisterFunction("OnInitialDebugFlags", siteName);
        }

        /// <summary>
        /// Every outgoing call uses this as a guard. While it is false, view requests are dropped
        /// rather than queued.
        /// </summary>
        private bool IsConnected()
        {
            return connection != null && connection.Connected;
        }

        /// <summary>
        /// A checked actor sends ActorChecked and an unchecked one sends ActorUnchecked, each with
        /// the actor as its only argument.
        /// </summary>
        private void AIDebuggerActorChecked(ER64 Actor, bool bValue)
        {
            if (IsConnected())
            {
                if (bValue)
                {
                    RemoteCallManager.Instance.CallNoReturn(connection, "ActorChecked", new Object[] { Actor });
                }
                else
                {
                    RemoteCallManager.Instance.CallNoReturn(connection, "ActorUnchecked", new Object[] { Actor });
                }
            }
        }

        /// <summary>
        /// Forwards the assert toggle as actor, id and state, in the positional order the remote
        /// SetActorAssert receives them.
        /// </summary>
        private void AIDebuggerActorAssertSet(ER64 Actor, String id, Boolean bValue)
        {
            if (IsConnected())
            {
                RemoteCallManager.Instance.CallNoReturn(connection, "SetActorAssert", new Object[] { Actor, id, bValue });
            }
        }

        /// <summary>
        /// Works like the actor variant but is keyed by a track type string instead of an actor.
        /// </summary>
        private void AIDebuggerGenericAssertSet(String trackType, String id, Boolean bValue)
        {
            if (IsConnected())
            {
                RemoteCallManager.Instance.CallNoReturn(connection, "SetGenericAssert", new Object[] { trackType, id, bValue });
            }
        }

        /// <summary>
        /// Sends PauseRequested with an empty argument array, since the request carries no data.
        /// </summary>
        private void AIDebuggerPauseRequested()
        {
            if (IsConnected())
            {
                RemoteCallManager.Instance.CallNoReturn(this.connection, "PauseRequested", new object[] { });
            }
        }

        private void AIDebuggerActorSelected(ER64 Actor)
        {
            if (IsConnected())
            {
                RemoteCallManager.Instance.CallNoReturn(connection, "ActorSelected", new Object[] { Actor });
            }
        }

        /// <summary>
        /// Passes the new recording state to the remote side through EnableFlightRecorder.
        /// </summary>
        private void AIDebuggerRecordingStateChanged(bool bEnabled)
        {
            if (IsConnected())
            {
                RemoteCallManager.Instance.CallNoReturn(connection, "EnableFlightRecorder", new object[] { bEnabled });
            }
        }

        /// <summary>
        /// CallNoReturn gives back no result, so this request cannot report the dump's outcome to
        /// the view by itself.
        /// </summary>
        private void AIDebuggerDumpKnowledge(ER64 Actor)
        {
            if (IsConnected())
            {
                RemoteCallManager.Instance.CallNoReturn(connection, "DumpActorKnowledge", new Object[] { Actor });
            }
        }

        private void AIDebuggerDumpGoals(ER64 Actor)
        {
            if (IsConnected())
            {
                RemoteCallManager.Instance.CallNoReturn(connection, "DumpActorGoals", new Object[] { Actor });
            }
        }


        private void AIDebuggerDumpAnimState(ER64 Actor)
        {
            if (IsConnected())
            {
                RemoteCallManager.Instance.CallNoReturn(connection, "DumpActorAnimationState", new Object[] { Actor });
            }
        }

        /// <summary>
        /// Unlike the per-actor dumps, this one sends an empty argument array.
        /// </summary>
        private void AIDebuggerDumpAllShared()
        {
            if (IsConnected())
            {
                RemoteCallManager.Instance.CallNoReturn(connection, "DumpAllSharedKnowledge", new Object[] { });
            }
        }

        private void AIDebuggerDumpCompact(ER64 Actor)
        {
            if (IsConnected())
            {
                RemoteCallManager.Instance.CallNoReturn(connection, "DumpActorKnowledgeCompact", new Object[] { Actor });
            }
        }

        /// <summary>
        /// Requests an evaluation for one actor. Nothing is returned to the caller.
        /// </summary>
        private void AIDebuggerEvaluateBehaviorTree(ER64 Actor)
        {
            if (IsConnected())
            {
                RemoteCallManager.Instance.CallNoReturn(connection, "EvaluateBehaviorTree", new Object[] { Actor });
            }
        }

        /// <summary>
        /// Both ids are passed as strings, in group then track order.
        /// </summary>
        private void AIDebuggerActivateGenericTrack(String groupId, String trackId)
        {
            if (IsConnected())
            {
                RemoteCallManager.Instance.CallNoReturn(connection, "ActivateGenericTrack", new Object[] { groupId, trackId });
            }
        }

        /// <summary>
        /// Sends the whole current mask rather than the changed bit, so each call carries the full
        /// toggle state. While disconnected the mask still changes locally, and its full value goes
        /// out with the next toggle after reconnecting.
        /// </summary>
        private void SetDebugDrawFlags()
        {
            if (IsConnected())
            {
                RemoteCallManager.Instance.CallNoReturn(connection, "SetDebugFlags", new Object[] { nDebugFlags });
            }
        }

        /// <summary>
        /// Each of the nine toggle handlers clears or sets one bit and then resends the mask. For
        /// example, with nDebugFlags = 6 (bits 1 and 2), enabling this toggle gives 6 | 1 = 7, and
        /// disabling it again gives 7 &amp; ~1 = 6.
        /// </summary>
        private void AIChannelDebugStateChanged(bool bState)
        {
            if (!bState)
            {
                nDebugFlags = nDebugFlags & ~(1 << 0);
            }
            else
            {
                nDebugFlags = nDebugFlags | (1 << 0);
            }

            SetDebugDrawFlags();
        }

        /// <summary>
        /// Bit 1, value 2, matching the (nFlags &amp; 2) test in OnInitialDebugFlags.
        /// </summary>
        private void AIGridDebugStateChanged(bool bState)
        {
            if (!bState)
            {
                nDebugFlags = nDebugFlags & ~(1 << 1);
            }
            else
            {
                nDebugFlags = nDebugFlags | (1 << 1);
            }

            SetDebugDrawFlags();
        }

        /// <summary>
        /// Bit 2, value 4, matching the (nFlags &amp; 4) test in OnInitialDebugFlags.
        /// </summary>
        private void AISituationDebugStateChanged(bool bState)
        {
            if (!bState)
            {
                nDebugFlags = nDebugFlags & ~(1 << 2);
            }
            else
            {
                nDebugFlags = nDebugFlags | (1 << 2);
            }

            SetDebugDrawFlags();
        }

        /// <summary>
        /// Bit 3, value 8.
        /// </summary>
        private void AIGridShowAllLoadedGridsStateChanged(bool bState)
        {
            if (!bState)
            {
                nDebugFlags = nDebugFlags & ~(1 << 3);
            }
            else
            {
                nDebugFlags = nDebugFlags | (1 << 3);
            }

            SetDebugDrawFlags();
        }

        /// <summary>
        /// Bit 4, value 16.
        /// </summary>
        private void NavMeshDebugStateChanged(bool bState)
        {
            if (!bState)
            {
                nDebugFlags = nDebugFlags & ~(1 << 4);
            }
            else
            {
                nDebugFlags = nDebugFlags | (1 << 4);
            }

            SetDebugDrawFlags();
        }

        /// <summary>
        /// Bit 5, value 32.
        /// </summary>
        private void AIGridShowRatingDebugStateChanged(bool bState)
        {
            if (!bState)
            {
                nDebugFlags = nDebugFlags & ~(1 << 5);
            }
            else
            {
                nDebugFlags = nDebugFlags | (1 << 5);
            }

            SetDebugDrawFlags();
        }

        /// <summary>
        /// Bit 6, value 64.
        /// </summary>
        private void GodModeDebugStateChanged(bool bState)
        {
            if (!bState)
            {
                nDebugFlags = nDebugFlags & ~(1 << 6);
            }
            else
            {
                nDebugFlags = nDebugFlags | (1 << 6);
            }

            SetDebugDrawFlags();
        }

        /// <summary>
        /// Bit 7, value 128.
        /// </summary>
        private void InvisibilityDebugStateChanged(bool bState)
        {
            if (!bState)
            {
                nDebugFlags = nDebugFlags & ~(1 << 7);
            }
            else
            {
                nDebugFlags = nDebugFlags | (1 << 7);
            }

            SetDebugDrawFlags();
        }

        /// <summary>
        /// Bit 8, value 256, the highest bit these handlers use, so the mask stays within 0 to 511.
        /// </summary>
        private void InfAmmoDebugStateChanged(bool bState)
        {
            if (!bState)
            {
                nDebugFlags = nDebugFlags & ~(1 << 8);
            }
            else
            {
                nDebugFlags = nDebugFlags | (1 << 8);
            }

            SetDebugDrawFlags();
        }

        private void TrackControllerStateChanged(bool bState)
        {

        }

        /// <summary>
        /// Game times arrive in microseconds. The first division is integer division, so the
        /// sub-millisecond part is dropped before the conversion to seconds: 1,234,567 becomes
        /// 1,234 ms and then 1.234 s.
        /// </summary>
        private double ConvertGameTimeToDouble(long inTime)
        {
            double milliseconds = inTime / 1000L;   // micro(us)->ms conversion
            double seconds = milliseconds / 1000.0; // ms->seconds conversion
            return seconds;
        }

        /// <summary>
        /// Uses the same millisecond truncation as ConvertGameTimeToDouble, so the label and the
        /// numeric time agree. For example, 90,500,000 becomes 90,500 ms, a TimeSpan of 1 minute
        /// 30.5 seconds, and StringUtil.FormatTimeSpan chooses the text format.
        /// </summary>
        private string ConvertGameTimeToString(long inTime)
        {
            TimeSpan time = TimeSpan.FromMilliseconds(inTime / (1000L));
            return StringUtil.FormatTimeSpan(time);
        }

        /// <summary>
        /// BeginInvoke posts the action to the thread that owns the form's handle and returns at
        /// once. Remote callbacks therefore never wait on the UI and never touch controls from
        /// another thread. It needs the form's handle to exist.
        /// </summary>
        private void ExecuteOnUIThread(Action action)
        {
            this.BeginInvoke(new MethodInvoker(action));
        }

        /// <summary>
        /// Mirrors the remote side's starting flags into the view's toggles, using the same bit per
        /// toggle as the handlers above. For example, nFlags = 5 turns on the AI channel (1) and
        /// situation (4) toggles and turns all the others off.
        /// </summary>
        private void OnInitialDebugFlags(int nFlags)
        {
            this.ExecuteOnUIThread(() =>
                {
                    this.aiDebuggerWindow.SetAIChannel((nFlags & 1) != 0);
                    this.aiDebuggerWindow.SetGrid((nFlags & 2) != 0);
                    this.aiDebuggerWindow.SetSituation((nFlags & 4) != 0);
                    this.aiDebuggerWindow.SetShowAllLoadedGrids((nFlags & 8) != 0);
                    this.aiDebuggerWindow.SetNavMesh((nFlags & 16) != 0);
                    this.aiDebuggerWindow.SetShowRatingDebug((nFlags & 32) != 0);
                    this.aiDebuggerWindow.SetGodMode((nFlags & 64) != 0);
                    this.aiDebuggerWindow.SetInvisibility((nFlags & 128) != 0);
                    this.aiDebuggerWindow.SetInfAmmo((nFlags & 256) != 0);
                });
        }

        /// <summary>
        /// Clears everything the view has collected so far.
        /// </summary>
        private void OnSceneReset()
        {
            this.ExecuteOnUIThread(() =>
                {
                    this.aiDebuggerWindow.Clear();
                });
        }

        /// <summary>
        /// Play mode codes as compared in OnPlayModeChange.
        /// </summary>
        const Int32 kPMReset = 0;
        const Int32 kPMStart = 1;
        const Int32 kPMStop = 2;
        const Int32 kPMPause = 3;

        /// <summary>
        /// Each known mode calls one recording method on the view and returns. Any other value
        /// falls through all the checks and changes nothing. Reset passes true to StartRecording.
        /// </summary>
        private void OnPlayModeChange(int nMode)
        {
            this.ExecuteOnUIThread(() =>
            {
                if (nMode == kPMReset)
                {
                    this.aiDebuggerWindow.StartRecording(true);
                    return;
                }
                if (nMode == kPMStart)
                {
                    this.aiDebuggerWindow.PauseRecording();
                    return;
                }

                if (nMode == kPMStop)
                {
                    this.aiDebuggerWindow.ResumeRecording();
                    return;
                }

                if (nMode == kPMPause)
                {
                    this.aiDebuggerWindow.StopRecording();
                    return;
                }
            });
        }


        /// <summary>
        /// Group begin and end markers go to the situations sequence, while actor blocks below go
        /// to the characters sequence.
        /// </summary>
        private void OnTrackGroupBegin(string name)
        {
            this.ExecuteOnUIThread(() =>
            {
                EventSequence.InstanceSituations.TrackGroupBegin(name);
            });
        }

        private void OnTrackGroupEnd(string name)
        {
            this.ExecuteOnUIThread(() =>
            {
                EventSequence.InstanceSituations.TrackGroupEnd(name);
            });
        }

        /// <summary>
        /// Converts the microsecond game time twice, to seconds for placement and to a label, and
        /// adds an actor item with an empty third argument. A non-null item is offered to the view
        /// for auto-selection.
        /// </summary>
        private void OnTrackBeginBlock(ER64 actor, string name, string track, long gameTime, ER64 entity)
        {
            this.ExecuteOnUIThread(() =>
            {
                EventTrackItem newEvent = EventSequence.InstanceCharacters.AddActorItem(actor, actor.exposedEntity, "", track, name, ConvertGameTimeToDouble(gameTime), ConvertGameTimeToString(gameTime), entity);
                if (newEvent != null)
                {
                    this.aiDebuggerWindow.CheckAutoSelectItem(newEvent);
                }
            });
        }

        /// <summary>
        /// Closes the actor's open item on the track as successful (true). It then raises
        /// PlayLength to the latest end time seen, so PlayLength never shrinks: ends at 4.2 s and
        /// then 3.9 s leave it at 4.2 s.
        /// </summary>
        private void OnTrackEndBlock(ER64 actor, string track, long gameTime)
        {
            this.ExecuteOnUIThread(() =>
            {
                double time = ConvertGameTimeToDouble(gameTime);
                EventSequence.InstanceCharacters.EndActorItem(actor, track, time, true, ConvertGameTimeToString(gameTime));
                EventSequence.InstanceCharacters.PlayLength = Math.Max(EventSequence.InstanceCharacters.PlayLength, time);
            });
        }

        /// <summary>
        /// Closes the item as failed (false). Unlike a successful end, this does not extend
        /// PlayLength.
        /// </summary>
        private void OnTrackFailBlock(ER64 actor, string track, long gameTime)
        {
            this.ExecuteOnUIThread(() =>
            {
                EventSequence.InstanceCharacters.EndActorItem(actor, track, ConvertGameTimeToDouble(gameTime), false, ConvertGameTimeToString(gameTime));
            });
        }

        /// <summary>
        /// Generic items are keyed by group and by nID turned into a string, so the begin, end and
        /// log calls for one item must use the same pair. They carry ER64.Null as their entity.
        /// </summary>
        private void OnGenericTrackBeginBlock(String groupID, String name, Int32 nID, Int64 gameTime)
        {
            this.ExecuteOnUIThread(() =>
                {
                    EventTrackItem newEvent = EventSequence.InstanceSituations.AddGenericItem(groupID, "" + nID, name, ConvertGameTimeToDouble(gameTime), ConvertGameTimeToString(gameTime), ER64.Null, false);
                    if (newEvent != null)
                    {
                        this.aiDebuggerWindow.CheckAutoSelectItem(newEvent);
                    }
                });
        }

        /// <summary>
        /// Finds the item by the same group and string id used in OnGenericTrackBeginBlock.
        /// </summary>
        private void OnGenericTrackEndBlock(String groupID, Int32 nID, Int64 gameTime)
        {
            this.ExecuteOnUIThread(() =>
                {
                    EventSequence.InstanceSituations.EndGenericItem(groupID, "" + nID, ConvertGameTimeToDouble(gameTime), ConvertGameTimeToString(gameTime));
                });
        }

        /// <summary>
        /// Only the text reaches the view.
        /// </summary>
        private void OnActorInfoTextDump(String actor, String text)
        {
            this.ExecuteOnUIThread(() =>
                {
                    this.aiDebuggerWindow.SetActorInfoDump(text);
                });
        }

        /// <summary>
        /// Prefixes every non-empty line with the game-time label and appends the result to the
        /// item currently open for this group and id, if any. A null message is dropped.
        /// </summary>
        private void OnGenericTrackLog(String groupID, String message, Int32 nID, Int64 gameTime)
        {
            this.ExecuteOnUIThread(() =>
            {
                if (message == null)
                {
                    return;
                }

                // A guaranteed trailing newline makes the last line end like the others, and the
                // empty piece Split leaves after it is dropped by the length check. For example, a
                // CR LF b becomes a LF b LF, splits into "a", "b" and "", and yields "[t] a" and
                // "[t] b", each ended by CR LF.
                if (!message.EndsWith("\n"))
                {
                    message += '\n';
                }

                // Removing CR before splitting on LF turns CR LF endings into plain line breaks
                // and drops lone CRs.
                message = message.Replace("\r", "");
                string[] lines = message.Split('\n');
                message = "";
                foreach (string l in lines)
                {
                    if (l.Length > 0)
                    {
                        message += ("[" + ConvertGameTimeToString(gameTime) + "] " + l + "\r\n");
                    }
                }

                if (EventSequence.InstanceSituations != null)
                {
                    EventTrackItem activeItem = EventSequence.InstanceSituations.GetCurrentGenericItem(groupID, "" + nID, true);
                    if (activeItem != null)
                    {
                        aiDebuggerWindow.AppendLog(activeItem, message);
                    }
                }
            });
        }

        /// <summary>
        /// Formats lines the same way as OnGenericTrackLog, but appends to the actor's current item
        /// on the track and skips null actors and null messages.
        /// </summary>
        private void OnTrackLog(ER64 actor, string message, string track, long gameTime)
        {
            this.ExecuteOnUIThread(() =>
            {
                if (message != null)
                {
                    if (!message.EndsWith("\n"))
                    {
                        message += '\n';
                    }

                    message = message.Replace("\r", "");
                    string[] lines = message.Split('\n');
                    message = "";
                    foreach (string l in lines)
                    {
                        if (l.Length > 0)
                        {
                            message += ("[" + ConvertGameTimeToString(gameTime) + "] " + l + "\r\n");
                        }
                    }

                    if (EventSequence.InstanceCharacters != null && !actor.IsNull)
                    {
                        EventTrackItem activeItem = EventSequence.InstanceCharacters.GetCurrentActorItem(actor, track, true);
                        if (activeItem != null)
                        {
                            aiDebuggerWindow.AppendLog(activeItem, message);
                        }
                    }
                }
            });
        }

        /// <summary>
        /// Builds everything the view needs to show a behavior tree evaluation: the deserialized
        /// maps for each evaluated tree and the text of every tree and source file, keyed by
        /// resource ID.
        /// </summary>
        private void OnBehaviorTreeEvaluated(ER64 actor, SBehaviorTreeEvaluationLog log)
        {
            this.ExecuteOnUIThread(() =>
            {
                if (aiDebuggerWindow != null)
                {
                    // A set, so a source shared by several trees is loaded only once in the loop
                    // below.
                    Set<ResourceID> allTextSourcesSet = new Set<ResourceID>();
                    allTextSourcesSet.AddRange(log.m_BehaviorTrees);

                    var serializer = new BinarySerializer();
                    serializer.RegisterCustomSerializer(new ListToArrayCustomSerializer());

                    // These three steps are deferred LINQ queries: no resource is loaded or
                    // deserialized until behaviorTreesMap is enumerated.
                    IEnumerable<ResourceID> mapIds = log.m_BehaviorTrees.Select(x => x.CreateDerivedResourceID("aibm", "", "pc"));
                    var mapStreams = mapIds.Select(x =>
                    {
                        IO.Stream stream = ResourceDatabase.Instance.LoadResource(x, 100);
                        // The header object is not kept. It is constructed on the stream before
                        // the stream is passed on for deserialization.
                        new ResourceHeader(stream, true);
                        return stream;
                    });
                    var behaviorTreesMap = mapStreams.Select(x => serializer.Deserialize(typeof(BehaviorTreeMap), x) as BehaviorTreeMap);

                    // add also all the source NPS.
                    foreach (BehaviorTreeMap treeMap in behaviorTreesMap)
                    {
                        // Source files named by the maps join the evaluated trees themselves in
                        // the set of texts to load.
                        allTextSourcesSet.AddRange(treeMap.SourceFiles);
                    }

                    // Go through all unique text-sources, load them all up, and add them to the textSources dictionary
                    Dictionary<ResourceID, string> textSources = new Dictionary<ResourceID, string>();

                    foreach (ResourceID sourceId in allTextSourcesSet)
                    {
                        // Resources that load as null are skipped, so textSources may lack entries
                        // for some IDs. The using block disposes the reader and, with it, the
                        // stream.
                        IO.Stream resource = ResourceDatabase.Instance.LoadResource(sourceId, 100);
                        if (resource != null)
                        {
                            using (IO.StreamReader reader = new IO.StreamReader(resource))
                            {
                                textSources[sourceId] = reader.ReadToEnd();
                            }
                        }
                    }

                    aiDebuggerWindow.SetEvaluatedBehaviorTreeData(behaviorTreesMap.ToArray(), log, textSources);
                }
            });
        }

        //
        // Connection Menu
        //
        private void connectToolStripMenuItem_Click(object sender, EventArgs e)
        {
            connectionDialog.StartPosition = FormStartPosition.CenterParent;
            connectionDialog.ShowDialog();
            // The list is saved after every close of the dialog, whether or not a connection is
            // then requested, so edits made in the dialog are kept.
            StoreConnectionList();

            // Connection setup starts only when the dialog asked for it and an entry is selected.
            if (connectionDialog.ConnectRequested && connectionDialog.SelectedConnection != null)
            {
                if (CreateConnection(connectionDialog.SelectedConnection))
                {
                    OnConnect();
                }
            }
        }

        /// <summary>
        /// Enables the actions that need a live connection and swaps which menu item is available.
        /// The change is queued through BeginInvoke like the remote callbacks.
        /// </summary>
        private void OnConnect()
        {
            this.ExecuteOnUIThread(() =>
            {
                this.aiDebuggerWindow.EnableActiveActions(true);
                this.disconnectToolStripMenuItem.Enabled = true;
                this.connectToolStripMenuItem.Enabled = false;
            });
        }

        /// <summary>
        /// Besides disabling the connected actions and swapping the menu items, this also stops
        /// recording in the view.
        /// </summary>
        private void OnDisconnect()
        {
            this.ExecuteOnUIThread(() =>
            {
                this.aiDebuggerWindow.EnableActiveActions(false);
                this.aiDebuggerWindow.StopRecording();
                this.disconnectToolStripMenuItem.Enabled = false;
                this.connectToolStripMenuItem.Enabled = true;
            });
        }

        private void disconnectToolStripMenuItem_Click(object sender, EventArgs e)
        {
            Disconnect();
        }

        /// <summary>
        /// Reads every value under the per-user key as a name;address;port string. Values without
        /// exactly three parts, or whose port fails int.Parse, are skipped without a message. A
        /// missing key leaves the list empty.
        /// </summary>
        private void LoadConnectionList()
        {
            connectionList.Clear();

            using (RegistryKey registryKey = Registry.CurrentUser.OpenSubKey("Software\\TelneBex\\G2\\AIDebugger\\Connections"))
            {
                if (registryKey != null)
                {
                    foreach (string s in registryKey.GetValueNames())
                    {
                        string connection = registryKey.GetValue(s).ToString();
                        string[] vals = connection.Split(';');
                        if (vals.Length == 3)
                        {
                            ConnectionItem connectionItem = null;
                            try
                            {
                                connectionItem = new ConnectionItem(vals[0], vals[1], int.Parse(vals[2]));
                            }
                            catch (Exception)
                            {
                            }

                            if (connectionItem != null)
                            {
                                connectionList.Add(connectionItem);
                            }
                        }

                    }
                }
            }
        }

        /// <summary>
        /// Writes at most the first 32 entries, as values named 0 to 31 that hold
        /// name;address;port, the format LoadConnectionList splits. CreateSubKey opens the key, or
        /// creates it if it is absent.
        /// </summary>
        private void StoreConnectionList()
        {
            using (RegistryKey registryKey = Registry.CurrentUser.CreateSubKey("Software\\TelneBex\\G2\\AIDebugger\\Connections"))
            {
                for (int i = 0; i < connectionList.Count && i < 32; ++i)
                {
                    string connection = connectionList[i].ConnectionName + ";" + connectionList[i].ConnectionAddress + ";" + connectionList[i].ConnectionPort;
                    registryKey.SetValue(string.Format("{0}", i), connection);
                }
            }
        }
    }
}
