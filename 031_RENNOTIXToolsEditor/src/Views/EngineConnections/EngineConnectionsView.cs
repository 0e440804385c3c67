/*
 * Shows the editor's engine connection targets in a docked tool window and keeps that list in step
 * with the passive engine settings and with the targets reported by the target manager checker. It
 * also offers connect, disconnect, reconnect, edit, remove, copy and filter commands. The
 * constructor wires the list box to an EngineConnectionPainter and an EngineConnectionsBinder, and
 * builds an action tree whose enabled state depends on SimpleConditions. It also subscribes to
 * connection, checker and ping events, which feed status into the binder by PassiveEngineKey. Two
 * timers drive polling: one pings development addresses, and the other marks connected entries
 * that stop sending heartbeats. Edits go straight into engineView's PassiveEngineInfos list and
 * are pushed back into the binder with UpdateListFromSettings, and Dispose undoes the
 * constructor's subscriptions.
 */
using System.Collections.Generic;
using ClipboardUtil = RENNOTIX.Tools.G2Utility.ClipboardUtil;
using System.Drawing;
using System.Linq;
using System.Text;
using RENNOTIX.Apps.Editor.Model.Errors;
using RENNOTIX.Tools.ActionSystem;
using RENNOTIX.Tools.Editor.Help;
using RENNOTIX.Tools.Editor.Views.Engine;
using RENNOTIX.Tools.G2Utility;
using RENNOTIX.Tools.G2Utility.Net;
using RENNOTIX.Tools.G2Utility.WikiHelp;
using RENNOTIX.Tools.UserDialog;
using System.Net.Sockets;
using System.Net.NetworkInformation;
using System;
using System.Collections;
using System.Windows.Forms;
using RENNOTIX.Base.Model.Errors;
using RENNOTIX.Editor.Services;
using RENNOTIX.Tools.Base;
using RENNOTIX.Tools.Editor.Properties;
using RENNOTIX.ToolsBase.Controls;
using RENNOTIX.ToolsBase.Docking;
using RENNOTIX.ToolsBase.Model.ConsoleAutomation;
using RENNOTIX.ToolsBase.Model.Engine;
using RENNOTIX.ToolsBase.Model.EngineInterface;
using Action = RENNOTIX.Tools.ActionSystem.Action;

namespace RENNOTIX.Tools.Editor.Views.EngineConnections
{
    /// <summary>
    /// Dock window that draws its help topics from the selected entry's errors and saves and
    /// restores its filter and expanded entries as user settings.
    /// </summary>
    internal sealed class EngineConnectionsView : DockWindow, IHasHelpTopics, IUserCustomizable
    {
        /// <summary>
        /// Seconds without a heartbeat before an entry that is not disconnected is flagged as not
        /// responding; the heartbeat tooltip quotes the same value, so both stay in step.
        /// </summary>
        const int MAX_TICK_INTERVAL_SECONDS = 10;
        /// <summary>
        /// Cap on the error message lines shown in a tooltip before the rest is cut with "...".
        /// </summary>
        const int MAX_TOOLTIP_ERRORMESSAGE_LINES = 8;
        /// <summary>
        /// Passed to the DelegateAction constructor of the filter action so that action becomes a
        /// checkable toggle.
        /// </summary>
        const bool CHECKABLE = true;

        /// <summary>
        /// Container that owns the context menu and both timers, so disposing it releases them.
        /// </summary>
        System.ComponentModel.IContainer components;
        EngineConnectionsListBox enginesList;
        ToolStripEx toolStrip;
        System.Windows.Forms.Timer targetPingTimer;
        System.Windows.Forms.ContextMenuStrip contextMenuStrip;
        LinkLabel getStartedLink;
        System.Windows.Forms.Timer targetUnresponsiveTimer;
        ActionGroup toolbarGroup;
        EngineView engineView;
        EngineConnectionPainter painter;
        EngineConnectionsBinder binder;
        /// <summary>
        /// Local ErrorManager list holding target-manager errors; it is created in the constructor,
        /// kept current by SyncErrors and handed back with DestroyLocalList on dispose.
        /// </summary>
        ICollection<ErrorMessage> targetManagerCheckerErrorMessages;
        DelegateAction connectAction;
        DelegateAction copyConnectionToClipboardAction;
        /// <summary>
        /// Shared by the painter, HelpTopics and the clipboard copy to look up the errors of an
        /// entry.
        /// </summary>
        EngineConnectionsDiagnostics diagnostics;

    	/// <summary>
    	/// Removes every handler the constructor attached to engineView, its connection, the
    	/// checker singleton, the binder and the ping collection, so those sources no longer call
    	/// into a disposed view.
    	/// </summary>
    	protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                if (components != null)
                    components.Dispose();

                if (pings != null)
                {
                    // Detaching PingCompleted before disposal keeps late ping replies from
                    // reaching the binder.
                    pings.PingCompleted -= pings_PingCompleted;
                    DisposableUtil.DisposeAndNull(ref pings);
                }

                if (enginesList != null)
                {
                    // The painter is detached from the list before it is disposed.
                    enginesList.Painter = null;
                    DisposableUtil.DisposeAndNull(ref painter);
                    binder.ListEmpty.ValueChanged -= binder_ListEmpty_ValueChanged;
                    DisposableUtil.DisposeAndNull(ref binder);
                }

                if (engineView != null)
                {
                    engineView.Engines.Connection.PassiveEngineConnectionChanged -= OnEngineConnectionChanged;
                    engineView.Engines.Connection.TargetErrorsChanged -= OnTargetErrorsChanged;
                    engineView.Engines.Connection.TargetActivity -= OnTargetActivity;
                    engineView.Engines.Connection.DetailedConnectionStatusChanged -= OnDetailedConnectionStatusChanged;
                    engineView.Engines.Connection.QueryForceClaimTarget -= OnQueryForceClaimTarget;
                    engineView.Engines.Connection.QueryAcceptIncomingConnection -= OnQueryAcceptIncomingConnection;
                    engineView.Engines.Connection.IncomingConnectionFailed -= OnIncomingConnectionFailed;

                    diagnostics = null;
                    engineView.PassiveEnginesSettingsChanged -= engineView_PassiveEnginesSettingsChanged;
                    engineView = null;
                }

                if (targetManagerCheckerErrorMessages != null)
                {
                    // The list came from ErrorManager.CreateLocalList, so it is returned to the
                    // same manager rather than merely dropped.
                    DisposableSingleton<ErrorManager>.Instance.DestroyLocalList(targetManagerCheckerErrorMessages);
                    targetManagerCheckerErrorMessages = null;
                }

                // The checker is a singleton that outlives this view, so these handlers are
                // removed outside the null checks above.
                DisposableSingleton<TargetManagerStatusChecker>.Instance.TargetsChanged -= TargetManagerStatusChecker_Instance_TargetsChanged;
                DisposableSingleton<TargetManagerStatusChecker>.Instance.ErrorsChanged -= TargetManagerStatusChecker_Instance_ErrorsChanged;
            }
            base.Dispose(disposing);
        }

    	/// <summary>
    	/// Builds the child controls. The list box and getStartedLink share the same location and
    	/// size below the tool strip, and UpdateListVisibility shows only one of them.
    	/// targetPingTimer is set to 5000 ms and targetUnresponsiveTimer to 250 ms; both stay off
    	/// until the constructor enables them.
    	/// </summary>
    	private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(EngineConnectionsView));
            this.enginesList = new RENNOTIX.Tools.Editor.Views.EngineConnections.EngineConnectionsListBox();
            this.contextMenuStrip = new System.Windows.Forms.ContextMenuStrip(this.components);
            this.toolStrip = new RENNOTIX.ToolsBase.Controls.ToolStripEx();
            this.targetPingTimer = new System.Windows.Forms.Timer(this.components);
            this.getStartedLink = new System.Windows.Forms.LinkLabel();
            this.targetUnresponsiveTimer = new System.Windows.Forms.Timer(this.components);
            this.SuspendLayout();
            // 
            // enginesList
            // 
            this.enginesList.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
            | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.enginesList.ContextMenuStrip = this.contextMenuStrip;
            this.enginesList.DrawMode = System.Windows.Forms.DrawMode.OwnerDrawVariable;
            this.enginesList.FormattingEnabled = true;
            this.enginesList.Location = new System.Drawing.Point(0, 26);
            this.enginesList.Name = "enginesList";
            this.enginesList.Painter = null;
            this.enginesList.SelectedConnection = null;
            this.enginesList.Size = new System.Drawing.Size(165, 86);
            this.enginesList.TabIndex = 0;
            this.enginesList.SelectedConnectionCopied += new System.Action(this.enginesList_SelectedConnectionCopied);
            this.enginesList.LinkClicked += new LinkClickedHandler(this.enginesList_LinkClicked);
            this.enginesList.SelectedConnectionRefreshed += new System.Action(this.enginesList_SelectedConnectionRefreshed);
            this.enginesList.LinkDoubleClicked += new LinkClickedHandler(this.enginesList_LinkDoubleClicked);
            this.enginesList.GetToolTipText += new GetToolTipTextHandler(this.enginesList_GetToolTipText);
            this.enginesList.SelectedConnectionChanged += new System.Action(this.enginesList_SelectedConnectionChanged);
            // 
            // contextMenuStrip
            // 
            this.contextMenuStrip.Name = "contextMenuStrip";
            this.contextMenuStrip.Size = new System.Drawing.Size(61, 4);
            // 
            // toolStrip
            // 
            this.toolStrip.ClickThrough = true;
            this.toolStrip.Location = new System.Drawing.Point(0, 0);
            this.toolStrip.Name = "toolStrip";
            this.toolStrip.Size = new System.Drawing.Size(165, 25);
            this.toolStrip.TabIndex = 14;
            this.toolStrip.Text = "toolStrip1";
            // 
            // targetPingTimer
            // 
            this.targetPingTimer.Interval = 5000;
            this.targetPingTimer.Tick += new System.EventHandler(this.targetPingTimer_Tick);
            // 
            // getStartedLink
            // 
            this.getStartedLink.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
            | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.getStartedLink.AutoEllipsis = true;
            this.getStartedLink.ContextMenuStrip = this.contextMenuStrip;
            this.getStartedLink.Location = new System.Drawing.Point(0, 26);
            this.getStartedLink.Name = "getStartedLink";
            this.getStartedLink.Size = new System.Drawing.Size(165, 86);
            this.getStartedLink.TabIndex = 15;
            this.getStartedLink.TabStop = true;
            this.getStartedLink.Text = "No targets to show.\r\n\r\nClick here to show getting started help.";
            this.getStartedLink.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
            this.getStartedLink.LinkClicked += new System.Windows.Forms.LinkLabelLinkClickedEventHandler(this.getStartedLink_LinkClicked);
            // 
            // targetUnresponsiveTimer
            // 
            this.targetUnresponsiveTimer.Interval = 250;
            this.targetUnresponsiveTimer.Tick += new System.EventHandler(this.targetUnresponsiveTimer_Tick);
            // 
            // EngineConnectionsView
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(this.getStartedLink);
            this.Controls.Add(this.toolStrip);
            this.Controls.Add(this.enginesList);
            this.Name = "EngineConnectionsView";
            this.Size = new System.Drawing.Size(165, 112);
            this.Tag = resources.GetString("$this.Tag");
            this.Text = "Engine Connections";
            this.Load += new System.EventHandler(this.EngineConnectionsDialog_Load);
            this.ResumeLayout(false);
            this.PerformLayout();

        }

        /// <summary>
        /// Conditions that gate the actions: UpdateButtonsEnabled sets all of them but hasErrors
        /// from the selected entry, and SyncErrors sets hasErrors.
        /// </summary>
        readonly SimpleCondition hasSelection = new SimpleCondition("EngineConnectionsView.HasSelection");
        readonly SimpleCondition currentConnectionConnected = new SimpleCondition("EngineConnectionsView.CurrentConnectionConnectedCondition");
        readonly SimpleCondition currentConnectionDisconnected = new SimpleCondition("EngineConnectionsView.CurrentConnectionDisconnectedCondition");
        readonly SimpleCondition currentConnectionModifiable = new SimpleCondition("EngineConnectionsView.CurrentConnectionModifiableCondition");
        readonly SimpleCondition currentConnectionConnectable = new SimpleCondition("EngineConnectionsView.CurrentConnectionConnectableCondition");
        readonly SimpleCondition hasErrors = new SimpleCondition("EngineConnectionsView.HasErrors");

        /// <summary>
        /// Pings are keyed by PassiveEngineKey so that each reply in pings_PingCompleted can be
        /// routed to its list entry.
        /// </summary>
        PingCollection<PassiveEngineKey> pings = new PingCollection<PassiveEngineKey>();

        /// <summary>
        /// InitializeComponent must run before the painter is attached because it creates
        /// enginesList. The binder must exist before CreateActions, which reads
        /// binder.FilterUnavailableEntries and binder.ContextMenuActions, and toolbarGroup exists
        /// only once CreateActions has run.
        /// </summary>
        public EngineConnectionsView(EngineView engineView)
        {
            this.engineView = engineView;
            InitializeComponent();

            diagnostics = new EngineConnectionsDiagnostics(engineView.Engines);
            // The painter depends on diagnostics and takes the view's current ForeColor and Font.
            painter = new EngineConnectionPainter(diagnostics, ForeColor, Font);
            enginesList.Painter = painter;
            binder = new EngineConnectionsBinder(enginesList);
            binder.ListEmpty.ValueChanged += binder_ListEmpty_ValueChanged;

            engineView.PassiveEnginesSettingsChanged += engineView_PassiveEnginesSettingsChanged;

            CreateActions();
            toolbarGroup.RegisterToolStrip(toolStrip);

            engineView.Engines.Connection.PassiveEngineConnectionChanged += OnEngineConnectionChanged;
            engineView.Engines.Connection.TargetErrorsChanged += OnTargetErrorsChanged;
            engineView.Engines.Connection.TargetActivity += OnTargetActivity;
            engineView.Engines.Connection.DetailedConnectionStatusChanged += OnDetailedConnectionStatusChanged;
            engineView.Engines.Connection.QueryForceClaimTarget += OnQueryForceClaimTarget;
            engineView.Engines.Connection.QueryAcceptIncomingConnection += OnQueryAcceptIncomingConnection;
            engineView.Engines.Connection.IncomingConnectionFailed += OnIncomingConnectionFailed;

            DisposableSingleton<TargetManagerStatusChecker>.Instance.TargetsChanged += TargetManagerStatusChecker_Instance_TargetsChanged;
            DisposableSingleton<TargetManagerStatusChecker>.Instance.ErrorsChanged += TargetManagerStatusChecker_Instance_ErrorsChanged;

            pings.PingCompleted += pings_PingCompleted;

            // The local error list must exist before UpdateTargetManagerCheckerErrors syncs into
            // it; the three Update calls set the conditions, list visibility and error state
            // before any event arrives.
            targetManagerCheckerErrorMessages = DisposableSingleton<ErrorManager>.Instance.CreateLocalList();

            UpdateButtonsEnabled();
            UpdateListVisibility();
            UpdateTargetManagerCheckerErrors();

            // Timers start only once all handlers and the binder are in place;
            // OnToolWindowClientAreaVisibleChanged later switches them on and off with visibility.
            targetPingTimer.Enabled = true;
            targetUnresponsiveTimer.Enabled = true;
        }

        /// <summary>
        /// Help topics of the selected entry, gathered from its diagnostics errors and all their
        /// nested inner messages; empty when nothing is selected.
        /// </summary>
        public IEnumerable<HelpTopic> HelpTopics
        {
            get
            {
                if (enginesList.SelectedConnection == null)
                    return new HelpTopic[0];

                return GetHelpTopicsRecursive(diagnostics.GetErrorMessages(enginesList.SelectedConnection));
            }
        }

        /// <summary>
        /// Reads the EngineConnectionsViewSettings stored under prefix + "Settings", using a fresh
        /// instance when none exists. It then applies the unavailable-entry filter and marks the
        /// saved keys as expanded.
        /// </summary>
        public void LoadSettings(string prefix, IUserSettings settings)
        {
            EngineConnectionsViewSettings viewSettings;
            if (!settings.TryGetSetting(prefix + "Settings", out viewSettings))
                viewSettings = new EngineConnectionsViewSettings();

            binder.FilterUnavailableEntries.Value = viewSettings.FilterUnavailable;
            binder.SetExpanded(viewSettings.ExpandedEntries.Select(info => info.Key), true);
        }

        /// <summary>
        /// Writes the filter state and the Info of every currently expanded entry under the same
        /// key that LoadSettings reads.
        /// </summary>
        public void SaveSettings(string prefix, IUserSettings settings)
        {
            settings.SetUserSetting(prefix + "Settings", new EngineConnectionsViewSettings
            {
                FilterUnavailable = binder.FilterUnavailableEntries,
                ExpandedEntries = binder.Entries.Where(entry => entry.Expanded).Select(entry => entry.Info).ToList(),
            });
        }

        /// <summary>
        /// Polling follows visibility: the shared TargetManagerStatusChecker singleton and both
        /// timers are enabled only while the client area is shown.
        /// </summary>
        public override void OnToolWindowClientAreaVisibleChanged(bool newValue)
        {
            DisposableSingleton<TargetManagerStatusChecker>.Instance.Enabled = newValue;

            targetPingTimer.Enabled = newValue;
            targetUnresponsiveTimer.Enabled = newValue;

            base.OnToolWindowClientAreaVisibleChanged(newValue);
        }

        /// <summary>
        /// Builds the action tree. The toolbar gets the current-connection, edit, filter and
        /// indicator groups, and the context menu gets the current-connection, edit-connections and
        /// filter groups. editGroup sits inside editConnectionsGroup, so edit and copy appear in
        /// both places. Adding and removing connections appear only in the context menu, and Show
        /// errors only on the toolbar.
        /// </summary>
        void CreateActions()
        {
            var currentConnectionGroup = new ActionGroup("EngineConnectionsView.CurrentConnectionGroup")
            {
                IsSeparated = true,
            };

            // Connect needs a selected, connectable, disconnected entry; the action is kept in a
            // field so that a double-click on an entry can run it.
            connectAction = new DelegateAction(
                "EngineConnectionsView.Connect",
                "Connect to engine",
                CompoundCondition.AND(new Condition[]
                {
                    hasSelection,
                    currentConnectionConnectable,
                    currentConnectionDisconnected
                }),
                OnConnect)
            {
                Image = GetAsTransparent(Properties.Resources.EngineConnectionsView_Connect, Color.Magenta)
            };
            currentConnectionGroup.AddAction(connectAction, true);

            // Disconnect needs only a selected, connected entry.
            currentConnectionGroup.AddAction(new DelegateAction(
                "EngineConnectionsView.Disconnect",
                "Disconnect from engine",
                CompoundCondition.AND(new Condition[]
                {
                    hasSelection,
                    currentConnectionConnected
                }),
                OnDisconnect)
            {
                Image = Properties.Resources.EngineConnectionsView_Disconnect
            }, true);

            // Reconnect needs a connectable entry that is either connected or disconnected, so any
            // other detailed status leaves it disabled.
            currentConnectionGroup.AddAction(new DelegateAction(
                "EngineConnectionsView.Reconnect",
                "Reconnect to engine",
                CompoundCondition.AND(new Condition[]
                {
                    hasSelection,
                    currentConnectionConnectable,
                    CompoundCondition.OR(new Condition[] { currentConnectionConnected, currentConnectionDisconnected })
                }),
                OnReconnect)
            {
                Description = "Disconnects and reconnects to the selected engine.",
                Image = GetAsTransparent(Properties.Resources.Refresh, Color.Magenta)
            }, true);

            var editConnectionsGroup = new ActionGroup("EngineConnectionsView.EditConnectionsGroup")
            {
                IsSeparated = true,
            };

            // Always enabled; the handler asks for confirmation before adding anything.
            editConnectionsGroup.AddAction(new DelegateAction(
                "EngineConnectionsView.AddDebuggingConnection",
                "Add debugging connection",
                Condition.True,
                OnAddDebuggingConnection)
            {
                Image = Properties.Resources.EngineConnectionsView_AddDebuggingConnection
            }, true);

            // Removal requires the modifiable flag that UpdateButtonsEnabled computes, plus a
            // connected or disconnected state.
            editConnectionsGroup.AddAction(new DelegateAction(
                "EngineConnectionsView.RemoveConnection",
                "Remove connection",
                CompoundCondition.AND(new Condition[]
                {
                    hasSelection,
                    currentConnectionModifiable,
                    CompoundCondition.OR(new Condition[] { currentConnectionConnected, currentConnectionDisconnected })
                }),
                OnRemoveConnection)
            {
                Image = GetAsTransparent(Properties.Resources.DeleteHS, Color.Magenta)
            }, true);

            var editGroup = new ActionGroup(null);

            // Editing is allowed only while the selected entry is disconnected.
            editGroup.AddAction(new DelegateAction(
                "EngienConnectionsView.EditConnection",
                "Edit connection",
                CompoundCondition.AND(new Condition[]
                {
                    hasSelection,
                    currentConnectionDisconnected
                }),
                OnEditConnection)
            {
                Image = Properties.Resources.EngineConnectionsView_EditConnection
            }, true);

            // Kept in a field so the list's copy gesture, raised as SelectedConnectionCopied, runs
            // this same action.
            copyConnectionToClipboardAction = new DelegateAction(
                "EngienConnectionsView.CopyConnectionToClipboard",
                "Copy connection details to clipboard",
                hasSelection,
                OnCopyConnectionToClipboard)
            {
                Image = Properties.Resources.CopyHS
            };
            editGroup.AddAction(copyConnectionToClipboardAction, true);

            editConnectionsGroup.AddAction(editGroup, true);

            var filtersGroup = new ActionGroup("EngineConnectionsView.FiltersGroup")
            {
                IsSeparated = true,
            };

            // Has no execute delegate; its checked state is the binder's FilterUnavailableEntries
            // condition, which LoadSettings, SaveSettings and AddConnection also read or write.
            filtersGroup.AddAction(new DelegateAction(
                "EngineConnectionsView.FilterUnavailable",
                "Hide entries unavailable for connection",
                CHECKABLE,
                Condition.True,
                null)
            {
                Image = Properties.Resources.EngineConnectionsView_FilterUnavailable,
                CheckedCondition = binder.FilterUnavailableEntries,
            }, true);

            filtersGroup.AddAction(new DelegateAction(
                "EngineConnectionsView.ExpandAll",
                "Expand all entries",
                Condition.True,
                OnExpandAll)
            {
                Image = Properties.Resources.EngineConnectionsView_ExpandAll
            }, true);

            filtersGroup.AddAction(new DelegateAction(
                "EngineConnectionsView.CollapseAll",
                "Collapse all entries",
                Condition.True,
                OnCollapseAll)
            {
                Image = Properties.Resources.EngineConnectionsView_CollapseAll
            }, true);

            var indicatorsGroup = new ActionGroup("EngineConnectionsView.IndicatorsGroup")
            {
                IsSeparated = true,
            };

            // HideWhenDisabled makes this button visible only while hasErrors is true, that is,
            // while target-manager errors are held in the local list.
            indicatorsGroup.AddAction(new DelegateAction(
                "EngienConnectionsView.ShowErrors",
                "Show errors",
                hasErrors,
                OnShowErrors)
            {
                Description = "There are problems with one or more targets. Click to open error browser.",
                Image = Singleton<RENNOTIX.Base.Model.Errors.ErrorMessageIconMap>.Instance[Severity.Error],
                HideWhenDisabled = true,
                IsUserOperationStackAction = false,
            }, true);

            // Root group, registered with the tool strip in the constructor.
            toolbarGroup = new ActionGroup("EngineConnectionsView.ToolBarGroup");
            toolbarGroup.AddAction(currentConnectionGroup, true);
            toolbarGroup.AddAction(editGroup, true);
            toolbarGroup.AddAction(filtersGroup, true);
            toolbarGroup.AddAction(indicatorsGroup, true);

            binder.ContextMenuActions.AddAction(currentConnectionGroup, true);
            binder.ContextMenuActions.AddAction(editConnectionsGroup, true);
            binder.ContextMenuActions.AddAction(filtersGroup, true);
        }

        /// <summary>
        /// The live list inside engineView's passive engine settings, or null when no settings are
        /// loaded. Add and RemoveAll calls on it change the settings themselves, so callers check
        /// for null first.
        /// </summary>
        List<PassiveEngineInfo> PassiveEngineInfos
        {
            get
            {
                if (engineView.PassiveEnginesSettings == null)
                    return null;

                return engineView.PassiveEnginesSettings.passiveEngineInfos;
            }
        }

        /// <summary>
        /// Makes transparentColor transparent on the bitmap it is given and returns that same
        /// bitmap.
        /// </summary>
        static Bitmap GetAsTransparent(Bitmap tmp, Color transparentColor)
        {
            tmp.MakeTransparent(transparentColor);
            return tmp;
        }

        /// <summary>
        /// A refresh or a change of selection both recompute the action conditions from the
        /// selected entry.
        /// </summary>
        void enginesList_SelectedConnectionRefreshed()
        {
            UpdateButtonsEnabled();
        }

        void enginesList_SelectedConnectionCopied()
        {
            // Runs through the action so the copy gesture shares the hasSelection gate and the
            // handler used by the toolbar and menu.
            copyConnectionToClipboardAction.ExecuteOnly();
        }

        /// <summary>
        /// The link data decides the response. The indicator icon tag, compared by reference,
        /// toggles the entry's expansion. An ErrorMessageIgnoreTimeWrapper opens a dialog showing
        /// the full error text with a single Close button, and a help topic list opens help.
        /// </summary>
        void enginesList_LinkClicked(int itemIndex, object linkData)
        {
            if (linkData == EngineConnectionPainter.indicatorIconTag)
            {
                var entry = enginesList[itemIndex];
                binder.SetExpanded(new[] { entry.Info.Key }, !entry.Expanded);
                return;
            }

            if (linkData is ErrorMessageIgnoreTimeWrapper)
            {
                var errorMessage = ((ErrorMessageIgnoreTimeWrapper)linkData).ErrorMessage;
                var buttons = new[]
                {
                    "Close",
                };
                Dialog.Ask(this, new DialogQuestion("Error Details", errorMessage.ToString(FormatFlags.None), buttons, buttons[0]));
                return;
            }

            if (linkData is ByValueList<HelpTopic>)
            {
                System.Action showHelpTopicChooserAction = null;

                var helpTopics = (ByValueList<HelpTopic>)linkData;
                // With more than one topic, the chooser is posted with BeginInvoke so it opens
                // after the click handling returns, and IsOpen prevents a second chooser. Exactly
                // one topic opens directly; an empty list does nothing.
                if (helpTopics.Count > 1)
                {
                    if (showHelpTopicChooserAction == null)
                        showHelpTopicChooserAction = () =>
                        {
                            if (!HelpTopicChooserDialog.IsOpen)
                                HelpTopicChooserDialog.ShowDialog(this, helpTopics);
                        };
                    BeginInvoke(showHelpTopicChooserAction);
                }
                else if (helpTopics.Count == 1)
                {
                    DisposableSingleton<HelpTopicDispatcher>.Instance.Open(this, helpTopics[0]);
                }
            }
        }

        void enginesList_LinkDoubleClicked(int itemIndex, object linkData)
        {
            // A null link means the double-click landed on the entry body rather than on an icon
            // or link, so it runs the connect action.
            if (linkData == null)
                connectAction.ExecuteOnly();
        }

        /// <summary>
        /// Builds the tooltip from whatever link lies under the cursor. On the entry body, a
        /// connectable, disconnected entry gets a connect hint. The description line is added only
        /// when it overflows the width, and the address line when it overflows or the entry is
        /// collapsed. For example, a collapsed, connectable, disconnected entry that fits shows the
        /// hint, a blank line and the address line.
        /// </summary>
        void enginesList_GetToolTipText(GetToolTipTextEventArgs args)
        {
            var entry = enginesList[args.ItemIndex];
            var toolTip = new StringBuilder();
            if (args.LinkData is ErrorMessageIgnoreTimeWrapper)
            {
                var errorMessage = ((ErrorMessageIgnoreTimeWrapper)args.LinkData).ErrorMessage;
                toolTip.Append(GetErrorMessageTextForToolTip(errorMessage));
                toolTip.Append("\nClick to show error information dialog.");
            }
            else if (args.LinkData is ByValueList<HelpTopic>)
            {
                toolTip.Append("Click to show troubleshooting help.");
            }
            else if (args.LinkData == null)
            {
                if (entry.IsConnectable && entry.ConnectionStatus == DetailedConnectionStatus.disconnectedState)
                {
                    toolTip.AppendLine("Double-click to connect.");
                    toolTip.AppendLine();
                }
                if (args.WidthOverflow)
                    toolTip.AppendLine(EngineConnectionPainter.GetDescriptionLine(entry));
                if (args.WidthOverflow || !entry.Expanded)
                    toolTip.AppendLine(EngineConnectionPainter.GetAddressLine(entry));
            }
            else if (args.LinkData == EngineConnectionPainter.indicatorIconTag)
            {
                if (entry.Expanded)
                    toolTip.Append("Click to collapse.");
                else
                    toolTip.Append("Click to expand.");
            }
            else if (args.LinkData == EngineConnectionPainter.heartbeatIconTag)
            {
                // With MAX_TICK_INTERVAL_SECONDS at 10, the text reads "in the last 10 seconds".
                if (entry.IsNotResponding)
                    toolTip.AppendLine(string.Format("No engine heartbeat registered in the last {0} seconds.\nIt may be necessary to reconnect.", MAX_TICK_INTERVAL_SECONDS));
                else
                    toolTip.AppendLine("Engine is alive.");
            }

            args.ToolTipText = toolTip.ToString();
        }

        void TargetManagerStatusChecker_Instance_TargetsChanged()
        {
            // A change in the checker's target list is merged into the passive engine settings.
            UpdateSettingsFromTargets();
        }

        void TargetManagerStatusChecker_Instance_ErrorsChanged()
        {
            // Errors affect both the painted entries and the toolbar error indicator, so both are
            // refreshed.
            enginesList.RefreshItems();
            UpdateTargetManagerCheckerErrors();
        }

        /// <summary>
        /// Each tick queues a ping to the development address of every pingable entry, and the
        /// replies arrive through pings_PingCompleted. The IsDisposed check stops work on ticks
        /// that arrive after disposal.
        /// </summary>
        void targetPingTimer_Tick(object sender, EventArgs e)
        {
            if (IsDisposed)
                return;

            foreach (var entry in binder.Entries)
            {
                if (entry.IsPingable)
                    pings.Add(entry.Info.Key, entry.Info.devAddr);
            }
        }

        /// <summary>
        /// Runs every 250 ms and flags each entry that is not disconnected and whose last heartbeat
        /// is more than MAX_TICK_INTERVAL_SECONDS old. For example, a connected entry last updated
        /// 10.3 seconds ago is flagged, while one at 9.8 seconds is left alone. The age is measured
        /// from DateTime.UtcNow, so LastTickUpdate must hold a UTC time.
        /// </summary>
        void targetUnresponsiveTimer_Tick(object sender, EventArgs e)
        {
            if (IsDisposed)
                return;

            foreach (var entry in binder.Entries)
            {
                // Only need to care about changes if we're connected
                if (entry.ConnectionStatus == DetailedConnectionStatus.disconnectedState)
                    continue;

                var secondsSinceLastHeartbeat = (DateTime.UtcNow - entry.LastTickUpdate).TotalSeconds;
                if (secondsSinceLastHeartbeat > MAX_TICK_INTERVAL_SECONDS)
                    binder.SetNotResponding(entry.Info.Key);
            }
        }

        /// <summary>
        /// A ping that throws leaves the entry's availability unchanged. A reply sets it to true
        /// for IPStatus.Success and to false for any other status.
        /// </summary>
        void pings_PingCompleted(PassiveEngineKey key, PingReply reply, Exception exception)
        {
            if (exception != null)
                // Ignore failures.
                return;

            var available = reply.Status == IPStatus.Success;
            binder.SetPingAvailability(key, available);
        }

        void binder_ListEmpty_ValueChanged(bool newValue, bool oldValue)
        {
            // Swaps between the list and the getting-started link whenever the binder's list
            // becomes empty or non-empty.
            UpdateListVisibility();
        }

        void getStartedLink_LinkClicked(object sender, LinkLabelLinkClickedEventArgs e)
        {
            DisposableSingleton<HelpTopicDispatcher>.Instance.Open(this, new HelpTopic("Engine Connections"));
        }

        /// <summary>
        /// On new settings the list is rebuilt and target manager targets are merged in, which may
        /// rebuild it again. Each entry is then bound to its matching running engine.
        /// </summary>
        void engineView_PassiveEnginesSettingsChanged(object sender, System.EventArgs e)
        {
            binder.UpdateListFromSettings(PassiveEngineInfos);
            UpdateSettingsFromTargets();

            InitializeEngineStatus();
        }

        void OnEngineConnectionChanged(EngineController engine, EngineConnectionStatus connectionStatus)
        {
            // Routed by the engine's EngineInfo key, so the binder updates the entry with that
            // key.
            binder.SetEngine(engine.Connection.EngineInfo.Key, engine);
        }

        void OnTargetErrorsChanged(IEngineController source)
        {
            // An error change only needs the entries repainted.
            enginesList.RefreshItems();
        }

        void OnTargetActivity(IEngineController source)
        {
            // Each activity event raises the progress tick count of the entry with the source's
            // key.
            binder.IncreaseProgressTickCount(source.Connection.EngineInfo.Key);
        }

        void OnDetailedConnectionStatusChanged(IEngineController source)
        {
            // Pushes the connection's detailed status into the binder entry with the same key.
            binder.SetConnectionStatus(source.Connection.EngineInfo.Key, source.Connection.DetailedConnectionStatus);
        }

        /// <summary>
        /// Shows the engine's error and asks whether to retry with force; args.Force carries the
        /// answer back to the caller of the event.
        /// </summary>
        void OnQueryForceClaimTarget(QueryForceClaimTargetEventArgs args)
        {
            var text = new StringBuilder();
            text.AppendLine(args.ErrorMessage);
            text.AppendLine();
            text.AppendLine("Do you want to retry the operation with force?");

            args.Force = Dialog.Confirm(this, text.ToString());
        }

        /// <summary>
        /// Identifies which passive engine an engine-initiated connection belongs to by setting
        /// args.SuppliedEngineInfo; every early return leaves it unset. The first choice is the
        /// settings entry whose game address (addr) resolves to an IPv4 address equal to the remote
        /// one, then args.ExistingEngineInfo. When no settings are loaded it returns at once
        /// without trying either.
        /// </summary>
        void OnQueryAcceptIncomingConnection(QueryAcceptIncomingConnectionEventArgs args)
        {
            if (PassiveEngineInfos == null)
                return;

            PassiveEngineInfo matchingInfo;
            try
            {
                // Resolving addr can throw ArgumentException or SocketException; either one is
                // reported and the attempt is abandoned.
                matchingInfo = PassiveEngineInfos.FirstOrDefault(info =>
                    NetworkUtil.GetIPv4Addresses(info.addr).Contains(args.RemoteEndPoint.Address));
            }
            catch (ArgumentException e)
            {
                Dialog.ShowError(this, string.Format("Engine-initiated connection attempt from {0} failed. Could not identify connecting engine: {1}", args.RemoteEndPoint, e.Message));
                return;
            }
            catch (SocketException e)
            {
                Dialog.ShowError(this, string.Format("Engine-initiated connection attempt from {0} failed. Could not identify connecting engine: {1}", args.RemoteEndPoint, e.Message));
                return;
            }
            if (matchingInfo == null)
                matchingInfo = args.ExistingEngineInfo;
            if (matchingInfo == null)
            {
                Dialog.ShowError(this, string.Format("Engine-initiated connection attempt from {0} ignored. Could not identify connecting engine.\n\nPlease add the console to your {1}, or add a debugging connection to enable connection from this engine.", args.RemoteEndPoint, StringUtil.Join(" or ", GetAllTargetManagerDescriptions())));
                return;
            }

            // If the matched engine is already connected, the user must agree to reconnect, and
            // declining leaves SuppliedEngineInfo unset.
            var engine = engineView.Engines.Engines.FirstOrDefault(
                candidateEngine => candidateEngine.Connection.EngineInfo == matchingInfo);
            if (engine != null &&
                engine.Connection.IsConnected &&
                !Dialog.Confirm(string.Format("{0} is trying to connect, but is already connected. Do you want to reconnect?", matchingInfo)))
            {
                return;
            }

            args.SuppliedEngineInfo = matchingInfo;
        }

        void OnIncomingConnectionFailed(IncomingConnectionFailedEventArgs args)
        {
            // Reports a failure after SuppliedEngineInfo was chosen, naming that info and the
            // exception message.
            Dialog.ShowError(this, string.Format("Engine-initiated connection attempt from {0} failed: {1}", args.SuppliedEngineInfo, args.EngineConnectionException.Message));
        }

        void EngineConnectionsDialog_Load(object sender, EventArgs e)
        {
            // Fills the list from the settings when the window loads.
            binder.UpdateListFromSettings(PassiveEngineInfos);
        }

        /// <summary>
        /// Checks the selection and state again and does nothing unless the selected entry is
        /// connected.
        /// </summary>
        void OnDisconnect(Action a)
        {
            if (enginesList.SelectedConnection == null ||
                enginesList.SelectedConnection.ConnectionStatus != DetailedConnectionStatus.connectedState)
            {
                return;
            }

            engineView.Engines.Connection.DisconnectPassive(enginesList.SelectedConnection.Engine);
        }

        /// <summary>
        /// A connected entry is disconnected and then connected again, a disconnected entry is just
        /// connected, and any other status does nothing.
        /// </summary>
        void OnReconnect(Action a)
        {
            var connection = enginesList.SelectedConnection;
            if (connection == null ||
                (connection.ConnectionStatus != DetailedConnectionStatus.connectedState &&
                connection.ConnectionStatus != DetailedConnectionStatus.disconnectedState))
            {
                return;
            }

            if (connection.ConnectionStatus == DetailedConnectionStatus.connectedState)
                engineView.Engines.Connection.DisconnectPassive(connection.Engine);

            Connect(connection);
        }

        void enginesList_SelectedConnectionChanged()
        {
            UpdateButtonsEnabled();
        }

        /// <summary>
        /// Removes the selected entry from the passive engine settings, disconnecting it first if
        /// it is connected, and then rebuilds the list. An entry whose target type the
        /// TargetManager supports is refused unless it is marked modifiable, which matches
        /// currentConnectionModifiable.
        /// </summary>
        void OnRemoveConnection(Action a)
        {
            var connection = enginesList.SelectedConnection;
            if (connection == null ||
                (!connection.IsModifiable && DisposableSingleton<TargetManager>.Instance.IsTargetTypeSupported(connection.Info.targetType)) ||
                (connection.ConnectionStatus != DetailedConnectionStatus.connectedState &&
                connection.ConnectionStatus != DetailedConnectionStatus.disconnectedState))
            {
                return;
            }

            if (connection.ConnectionStatus == DetailedConnectionStatus.connectedState)
                connection.Engine.Connection.Disconnect();

            // Removal is by key, so every settings entry sharing that key is dropped.
            PassiveEngineInfos.RemoveAll(info => info.Key == connection.Info.Key);
            binder.UpdateListFromSettings(PassiveEngineInfos);
        }

        /// <summary>
        /// After confirmation, adds an entry that has only the default port filled in.
        /// </summary>
        void OnAddDebuggingConnection(Action a)
        {
            var targetManagerDescriptions = StringUtil.Join(" or ", GetAllTargetManagerDescriptions());
            if (!Dialog.Confirm(this,
                string.Format("For regular use, you should add connections through {0}.\n\nDebugging connections are intended only for engine development.\n\nDo you still want to add a new debugging connection?", targetManagerDescriptions)))
            {
                return;
            }

            AddConnection(CreateDefaultInfo());
        }

        /// <summary>
        /// Opens the connection dialog on the selected entry and repaints the list unless the
        /// dialog was cancelled.
        /// </summary>
        void OnEditConnection(Action a)
        {
            using (var dialog = new EngineConnectionDialog())
            {
                var selected = enginesList.SelectedConnection;
                dialog.Entry = selected;
                var result = dialog.ShowDialog(this);
                if (result == DialogResult.Cancel)
                    return;

                enginesList.RefreshItems();
            }
        }

        /// <summary>
        /// Copies the description line, the address line and, if there are any, all diagnostics
        /// error messages under an "Errors:" heading, one per line.
        /// </summary>
        void OnCopyConnectionToClipboard(Action a)
        {
            var connection = enginesList.SelectedConnection;
            if (connection == null)
                return;

            var builder = new StringBuilder();
            builder.AppendLine(EngineConnectionPainter.GetDescriptionLine(connection));
            builder.AppendLine(EngineConnectionPainter.GetAddressLine(connection));

            var errorMessages = diagnostics.GetErrorMessages(connection).ToList();
            
            if (!errorMessages.IsNullOrEmpty())
            {
                builder.AppendLine("Errors:");
                
                foreach (var errorMessage in errorMessages)
                    builder.AppendLine(errorMessage.ToString(FormatFlags.None));
            }

            ClipboardUtil.SafeSetText(this, builder.ToString());
        }

        /// <summary>
        /// Collapse all and expand all act on every entry key the binder currently holds.
        /// </summary>
        void OnCollapseAll(Action a)
        {
            binder.SetExpanded(binder.Entries.Select(entry => entry.Info.Key), false);
        }

        void OnExpandAll(Action a)
        {
            binder.SetExpanded(binder.Entries.Select(entry => entry.Info.Key), true);
        }

        /// <summary>
        /// Connect reads entry.Info, so this needs a selected entry.
        /// </summary>
        void OnConnect(Action a)
        {
            Connect(enginesList.SelectedConnection);
        }

        /// <summary>
        /// Static because it only asks the ActionManager to run the error browser action.
        /// </summary>
        static void OnShowErrors(Action a)
        {
            Singleton<ActionManager>.Instance.ExecuteAction("View.ErrorBrowser");
        }

        /// <summary>
        /// Merges the checker's cached targets into the passive engine settings. Each target
        /// becomes an info with its type, ID, name and addresses. An existing info with the same
        /// key is updated in place; otherwise the new one is added. A target-typed info that no
        /// target matched is removed only when its type's group reported a complete result. For
        /// example, with infos A and B of type X, info C with no type, and a complete group X
        /// holding only A, B is removed and C is kept; if group X were incomplete, B would stay.
        /// </summary>
        void UpdateSettingsFromTargets()
        {
            if (PassiveEngineInfos == null)
                return;

            // Starts as the keys of all target-typed infos; each key seen among the targets is
            // taken out, leaving the candidates for removal.
            var updateSettingsList = new Set<PassiveEngineKey>(PassiveEngineInfos
                .Where(info => info.targetType.HasValue)
                .Select(info => info.Key));
            var newSettings = new List<PassiveEngineKey>();
            // Only types whose group returned a complete result may delete settings, so a partial
            // listing does not drop infos it simply did not report.
            var selectedTargetTypes = new Set<TargetType>();
            var changed = false;
            foreach (var targetGroup in DisposableSingleton<TargetManagerStatusChecker>.Instance.CachedTargetGroups)
            {
                if (targetGroup.CompleteResult)
                    selectedTargetTypes.Add(targetGroup.TargetType);
                foreach (var target in targetGroup.Targets)
                {
                    var newInfo = CreateDefaultInfo();

                    newInfo.targetType = target.CachedTargetInfo.Type;
                    newInfo.id = target.ID;
                    newInfo.name = target.CachedTargetInfo.Name;
                    var networkSettings = target.CachedTargetInfo.NetworkSettings;
                    // A missing adapter gives string.Empty rather than null, so UpgradeInfo will
                    // overwrite a stored address with it.
                    newInfo.devAddr = networkSettings.HasDevelopmentAdapter() ? networkSettings.DevelopmentAdapter.Address.ToString() : string.Empty;
                    newInfo.addr = networkSettings.HasGameAdapter() ? networkSettings.GameAdapter.Address.ToString() : string.Empty;

                    updateSettingsList.Remove(newInfo.Key);
                    var existingInfoIndex = PassiveEngineInfos.IndexOf(info => info.Key == newInfo.Key);
                    if (existingInfoIndex != -1)
                        UpgradeInfo(PassiveEngineInfos[existingInfoIndex], newInfo, ref changed);
                    else
                    {
                        PassiveEngineInfos.Add(newInfo);
                        changed = true;
                    }
                    // Collects every key the target manager reported; these are passed to
                    // SetTargetManagerAvailability.
                    newSettings.Add(newInfo.Key);
                }
            }

            // If any settings are still in the 'remove' list, remove them.
            if (!updateSettingsList.IsEmpty)
            {
                foreach (var obsoleteSettingKey in updateSettingsList)
                {
                    G2Debug.Assert(obsoleteSettingKey.TargetType.HasValue);
                    if (selectedTargetTypes.Contains(obsoleteSettingKey.TargetType.Value))
                    {
                        PassiveEngineInfos.RemoveAll(info => info.Key == obsoleteSettingKey);
                        changed = true;
                    }
                }
            }

            // The list is rebuilt only when the settings changed, but availability is set on every
            // call.
            if (changed)
                binder.UpdateListFromSettings(PassiveEngineInfos);
            binder.SetTargetManagerAvailability(newSettings);
        }

        /// <summary>
        /// Copies name, addr and devAddr from newInfo when they differ and the new value is not
        /// null, and sets changed for each copy. A null name therefore keeps the old name, while an
        /// empty address replaces the stored one.
        /// </summary>
        static void UpgradeInfo(
            PassiveEngineInfo existingInfo,
            PassiveEngineInfo newInfo,
            ref bool changed)
        {
            if (existingInfo.name != newInfo.name &&
                newInfo.name != null)
            {
                existingInfo.name = newInfo.name;
                changed = true;
            }

            if (!ObjectUtil.SafeEquals(existingInfo.addr, newInfo.addr) &&
                newInfo.addr != null)
            {
                existingInfo.addr = newInfo.addr;
                changed = true;
            }

            if (!ObjectUtil.SafeEquals(existingInfo.devAddr, newInfo.devAddr) &&
                newInfo.devAddr != null)
            {
                existingInfo.devAddr = newInfo.devAddr;
                changed = true;
            }
        }

        /// <summary>
        /// New infos start with only the controller's default server port set.
        /// </summary>
        static PassiveEngineInfo CreateDefaultInfo()
        {
            return new PassiveEngineInfo
            {
                port = EngineConnectionController.DefaultServerPort,
            };
        }

        /// <summary>
        /// Binds each entry to the first running engine whose EngineInfo key matches it; entries
        /// without a match are left untouched.
        /// </summary>
        void InitializeEngineStatus()
        {
            foreach (var entry in binder.Entries)
            {
                foreach (var engine in engineView.Engines.Engines)
                {
                    var key = entry.Info.Key;
                    if (engine.Connection.EngineInfo.Key == key)
                    {
                        binder.SetEngine(key, engine);
                        break;
                    }
                }
            }
        }

        /// <summary>
        /// Recomputes the selection conditions from the selected entry and clears all of them to
        /// false when nothing is selected. An entry counts as modifiable if it is flagged so or if
        /// its target type is not one the TargetManager supports.
        /// </summary>
        void UpdateButtonsEnabled()
        {
            var selected = enginesList.SelectedConnection;
            hasSelection.Value = selected != null;
            if (selected == null)
            {
                currentConnectionConnected.Value = false;
                currentConnectionDisconnected.Value = false;
                currentConnectionModifiable.Value = false;
                currentConnectionConnectable.Value = false;
                return;
            }

            currentConnectionConnected.Value = selected.ConnectionStatus == DetailedConnectionStatus.connectedState;
            currentConnectionDisconnected.Value = selected.ConnectionStatus == DetailedConnectionStatus.disconnectedState;
            currentConnectionModifiable.Value = selected.IsModifiable || !DisposableSingleton<TargetManager>.Instance.IsTargetTypeSupported(selected.Info.targetType);
            currentConnectionConnectable.Value = selected.IsConnectable;
        }

        /// <summary>
        /// Adds the info to the settings, rebuilds the list, and turns off the unavailable filter
        /// so the new entry cannot be hidden, then selects it. It does nothing when no settings are
        /// loaded, and First throws if the rebuilt list lacks the new key.
        /// </summary>
        void AddConnection(PassiveEngineInfo newInfo)
        {
            if (PassiveEngineInfos == null)
                return;

            PassiveEngineInfos.Add(newInfo);
            binder.UpdateListFromSettings(PassiveEngineInfos);
            binder.FilterUnavailableEntries.Value = false;
            enginesList.SelectedConnection = binder.Entries.First(entry => entry.Info.Key == newInfo.Key);
        }

        /// <summary>
        /// Only EngineConnectionException is caught and shown; the format puts the info ({1}) on
        /// the first line and each exception message on the lines after. Any other exception
        /// reaches the caller.
        /// </summary>
        void Connect(EngineConnectionsEntry entry)
        {
            var info = entry.Info;
            try
            {
                engineView.Engines.Connection.ConnectPassive(info);
            }
            catch (EngineConnectionException e)
            {
                var message = string.Format("Failed connecting to {1}:\n{0}",
                    ExceptionFormatter.GetMessagesAsLines(e),
                    info);
                Dialog.ShowError(message);
            }
        }
        
        void UpdateTargetManagerCheckerErrors()
        {
            // Keeps only the checker errors whose subject is a TargetManagerOrigin.
            SyncErrors(targetManagerCheckerErrorMessages, DisposableSingleton<RENNOTIX.ToolsBase.Model.ConsoleAutomation.TargetManagerStatusChecker>.Instance.Errors.Where(error => error.Subject is TargetManagerOrigin));
        }

        /// <summary>
        /// Makes list match newErrors by adding what DiffList reports as added and removing what it
        /// reports as removed, so unchanged errors stay in place. hasErrors is then read from
        /// targetManagerCheckerErrorMessages, the only list passed here.
        /// </summary>
        void SyncErrors(ICollection<ErrorMessage> list, IEnumerable<ErrorMessage> newErrors)
        {
            var diff = new DiffList<ErrorMessage>(newErrors, list);
            list.AddRange(diff.Added);
            CollectionUtil.RemoveWhere(list, diff.Removed.Contains);

            hasErrors.Value = targetManagerCheckerErrorMessages.Any();
        }

        void UpdateListVisibility()
        {
            // The two controls overlap, so exactly one is visible: the getting-started link when
            // the binder list is empty, and the list otherwise.
            getStartedLink.Visible = binder.ListEmpty;
            enginesList.Visible = !binder.ListEmpty;
        }

        /// <summary>
        /// Flattens help topics depth-first and lazily, placing each message's own topics before
        /// those of its inner messages. For example, E1 with topic T1 and an inner E2 with topic T2
        /// gives T1, T2.
        /// </summary>
        static IEnumerable<HelpTopic> GetHelpTopicsRecursive(IEnumerable<ErrorMessage> errorMessages)
        {
            return errorMessages.SelectMany(
                errorMessage => errorMessage.HelpTopics.Concat(
                    GetHelpTopicsRecursive(errorMessage.InnerMessages)));
        }

        static string GetErrorMessageTextForToolTip(ErrorMessage errorMessage)
        {
            // Keeps tooltips short by capping the error text at MAX_TOOLTIP_ERRORMESSAGE_LINES
            // lines.
            return GetLineEllipsedText(errorMessage.ToString(FormatFlags.None), MAX_TOOLTIP_ERRORMESSAGE_LINES);
        }

        static string GetLineEllipsedText(string text, int maxLines)
        {
            // Splits on '\n', lets TakeWithEllipsis limit the pieces to maxLines with "..." as the
            // marker, and joins them again with '\n'.
            return string.Join("\n", text.Split('\n').TakeWithEllipsis(maxLines, "...").ToArray());
        }

        /// <summary>
        /// One description for each target manager; callers join them with " or " inside user
        /// messages.
        /// </summary>
        static IEnumerable<string> GetAllTargetManagerDescriptions()
        {
            var targetManager = DisposableSingleton<TargetManager>.Instance;
            return targetManager.TargetManagers.Select(targetManager.GetTargetManagerDescription);
        }
    }
}
