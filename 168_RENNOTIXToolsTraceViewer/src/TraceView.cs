/*
 * Hosts a trace viewer control that shows trace messages in two lists, a main list and a pinned
 * list, each fed by its own MessageModel on one shared TraceSinkMonitor. Messages arrive either
 * live from the monitor or through LoadMessages from log files, which clears both models and
 * refills them. Model filters decide which messages a model keeps: the main model keeps transient
 * messages, and the pinned model keeps pinned messages not hidden by the cleared-board filter.
 * View filters for level, text and sign-on/sign-off are rebuilt whenever a toolbar button, the
 * search box or the settings change. The search query and any forced process end times are saved
 * to files in the working directory and read back at startup.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics.CodeAnalysis;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Text;
using System.Windows.Forms;
using System.Xml.Serialization;
using RENNOTIX.Tools.Base;
using RENNOTIX.Tools.G2Utility;
using RENNOTIX.Tools.Trace;
using RENNOTIX.Tools.TraceViewer.Properties;
using RENNOTIX.Tools.UserDialog;
using RENNOTIX.ToolsBase.Controls;
using Action = RENNOTIX.Tools.ActionSystem.Action;

namespace RENNOTIX.Tools.TraceViewer
{
    /// <summary>
    /// Wires toolbar buttons, the two message views, the monitor and the Actions object together,
    /// and routes keyboard shortcuts into the actions' keyboard group.
    /// </summary>
    [SuppressMessage("Microsoft.Maintainability", "CA1506:AvoidExcessiveClassCoupling", Justification = "Yeah, this class has a lot of dependencies.")]
    public class TraceView : UserControl, IKeyboardShortcutScope 
    {
        public TraceView()
        {
            InitializeComponent();

            // Actions receives this control so its commands can act on the views; the selection
            // handlers below keep its SelectedItems current.
            actions = new Actions(this);

            settings = new TraceViewerSettings();

            messagesView.SelectedMessagesChanged += messagesView_SelectedMessagesChanged;
            pinnedMessagesView.SelectedMessagesChanged += pinnedMessagesView_SelectedMessagesChanged;

            // The monitor must exist before SetupModels, because both models are built on it and
            // subscribe to it.
            monitor = new TraceSinkMonitor();
            monitor.TraceSinkDisconnected += monitor_TraceSinkDisconnected;

            // Order matters: SetupModelFilters creates clearedMessageBoardsFilter, which
            // SetupViewFilters needs when it loads forced end times, and UpdateViewFilters needs
            // both models and settings.
            SetupModels();
            SetupModelFilters();
            SetupViewFilters();

            messagesView.RowContextMenuActions.AddAction(actions.ContextMenuGroup, true);
            messagesView.CopyAction = actions.CopySelectedMessages;

            pinnedMessagesView.RowContextMenuActions.AddAction(actions.ContextMenuGroup, true);
            pinnedMessagesView.CopyAction = actions.CopySelectedMessages;

            captureButton.Checked = true;
            // The scroll-lock button and the view's ScrollLocked condition mirror each other; the
            // Changed handler is attached only after this first copy.
            scrollLockButton.Checked = messagesView.ScrollLocked;
            messagesView.ScrollLocked.Changed += messagesView_ScrollLocked_Changed;

            messagesView.CustomShortcuts = actions.KeyboardGroup;
        }

        public TraceViewerSettings Settings
        {
            get { return settings; }
            // Replacing the settings rebuilds the view filters, because the sign-on/sign-off
            // filter reads ShowSignOnSignOffMessages only when it is built.
            set
            {
                settings = value;
                UpdateViewFilters();
            }
        }

        public void LoadMessages(LoadMode loadMode, string logFileDirectoryAbsolutePath)
        {
            G2Debug.AssertHasValue(logFileDirectoryAbsolutePath);
            // Loads every message from every log file in the directory, then replaces both models'
            // contents with them.
            var logMessages = SafeLoadMessages(() => FileTraceLogger.LoadLogFiles(logFileDirectoryAbsolutePath, FileTraceLogger.LoadMessageMode.ALL_MESSAGES));
            PopulateWithMessages(loadMode, logMessages);
        }

        public void LoadMessages(LoadMode loadMode, IEnumerable<string> logFileAbsolutePaths)
        {
            G2Debug.AssertNotNull(logFileAbsolutePaths);
            var logMessages = SafeLoadMessages(() => FileTraceLogger.LoadLogFiles(logFileAbsolutePaths));
            PopulateWithMessages(loadMode, logMessages);
        }

        /// <summary>
        /// Runs the loader and returns its result; if it throws, it shows an error dialog and
        /// returns an empty sequence, so callers still clear and refill the models.
        /// </summary>
        private IEnumerable<TraceMessage> SafeLoadMessages(Func<IEnumerable<TraceMessage>> loadFunction)
        {
            G2Debug.AssertNotNull(loadFunction);
            var logMessages = Enumerable.Empty<TraceMessage>();
            try
            {
                logMessages = loadFunction();
            }
            catch (Exception ex)
            {
                Dialog.ShowError(TopLevelControl, string.Format("Loading log messages from FAILED: {0}", ex));
            }
            return logMessages;
        }

        public VirtualListViewExSettings PinnedMessagesViewSettings
        {
            get { return pinnedMessagesView.Settings; }
            set { pinnedMessagesView.Settings = value; }
        }

        public VirtualListViewExSettings MessagesViewSettings
        {
            get { return messagesView.Settings; }
            set { messagesView.Settings = value; }
        }

        public string DisplaySettings
        {
            // Builds a semicolon-joined list of the checked toggles, for example
            // "Capturing;ShowErrors" when only the capture and error buttons are checked.
            get
            {
                var displayProperties = new List<string>();
                if (captureButton.Checked) displayProperties.Add("Capturing");
                if (scrollLockButton.Checked) displayProperties.Add("ScrollLocked");
                if (warningsToolStripButton.Checked) displayProperties.Add("ShowWarnings");
                if (errorsToolStripButton.Checked) displayProperties.Add("ShowErrors");
                if (messagesToolStripButton.Checked) displayProperties.Add("ShowInfos");
                if (printsToolStripButton.Checked) displayProperties.Add("ShowPrints");

                return StringUtil.Join(";", displayProperties);
            }
            // The value must not be null; an empty string splits to a single empty entry and so
            // unchecks all six toggles. Setting Checked raises each button's CheckedChanged
            // handler where the state changes, which reapplies capture, scroll lock and level
            // filters.
            set
            {
                var settings = value.Split(';');
                captureButton.Checked = settings.Contains("Capturing");
                scrollLockButton.Checked = settings.Contains("ScrollLocked");
                warningsToolStripButton.Checked = settings.Contains("ShowWarnings");
                errorsToolStripButton.Checked = settings.Contains("ShowErrors");
                messagesToolStripButton.Checked = settings.Contains("ShowInfos");
                printsToolStripButton.Checked = settings.Contains("ShowPrints");
            }
        }

        public bool HandleShortcutKey(Keys keys)
        {
            return actions.KeyboardGroup.HandleShortcut(keys);
        }

        /// <summary>
        /// Repeat count and previous key state are ignored, so a held key triggers the shortcut
        /// again on each repeat.
        /// </summary>
        public bool HandleShortcutKeyDown(Keys keys, int repeatCount, bool wasKeyDown)
        {
            return HandleShortcutKey(keys);
        }

        /// <summary>
        /// Returns false because SupportedEvents lists only key-down events.
        /// </summary>
        public bool HandleShortcutKeyUp(Keys keys)
        {
            return false;
        }

        public KeyboardShortcutScopeEventType SupportedEvents
        {
            get { return KeyboardShortcutScopeEventType.eKEY_DOWN; }
        }

        public void Connect()
        {
            TryConnect();
        }

        public bool IsConnected
        {
            // The monitor field is set to null in Dispose, so this reports false after disposal.
            get { return (monitor != null) && monitor.IsConnected; }
        }

        /// <summary>
        /// Proposes an end time for the process and applies it only if the user confirms.
        /// </summary>
        public void MarkProcessAsTerminated(ProcessKey process)
        {
            // The proposed time starts at the current UTC time and is raised to the latest
            // timestamp of that process's messages in either model. For example, with now at 10:00
            // and a latest message at 10:05, 10:05 is offered; if all messages are older, 10:00 is
            // offered.
            var mostRecentMessageTime = DateTime.Now.ToUniversalTime();
            foreach (TraceMessage message in pinnedMessages.Concat(messages).Where(message => ProcessKeyUtil.IsFromProcess(message, process)))
            {
                if (mostRecentMessageTime < message.TimeStamp)
                {
                    mostRecentMessageTime = message.TimeStamp;
                }
            }
            if (Dialog.Confirm(TopLevelControl, string.Format("Mark process {0} with ID {1} and hostname {2} as terminated at {3} (UTC)?", process.ProcessName, process.ProcessID, process.HostName, mostRecentMessageTime)))
            {
                ForceProcessEndTime(process, mostRecentMessageTime);
            }
        }

        public void Reload()
        {
            // Reload always reads the build path without the load condition.
            LoadMessages(LoadMode.UNFILTERED, BuildPath.Path);
        }

        /// <summary>
        /// Applies the end time to the cleared-board filter, then rebuilds the pinned model filter
        /// so the pinned list re-evaluates it.
        /// </summary>
        private void ForceProcessEndTime(ProcessKey process, DateTime mostRecentMessageTime)
        {
            clearedMessageBoardsFilter.ForceProcessEndTime(process, mostRecentMessageTime);
            UpdatePinnedMessagesModelFilter();
            // Appends one line to the end-times file in the form name;id;host;UTC file time, which
            // ReadProcessEndTimes parses back at the next start or load.
            using (StreamWriter sw = new StreamWriter(PROCESS_END_TIMES_FILE, true))
            {
                sw.WriteLine("{0};{1};{2};{3}", process.ProcessName, process.ProcessID, process.HostName, mostRecentMessageTime.ToFileTimeUtc());
                sw.Close();
            }
        }

        public void Clear()
        {
            // Empties only the two models; the cleared-board filter and its forced end times stay
            // as they are.
            messages.Clear();
            pinnedMessages.Clear();
        }

        private void PopulateWithMessages(LoadMode loadMode, IEnumerable<TraceMessage> logMessages)
        {
            G2Debug.AssertNotNull(logMessages);

            // In FILTERED mode the main model receives messages under settings.LoadCondition,
            // starting from index 0 and the current UTC time; the state is kept in a field so the
            // index can be advanced by reference.
            if (loadMode == LoadMode.FILTERED)
            {
                conditionedLoadState = new FirstLoadState {messageIndex = 0, startTime = DateTime.Now.ToUniversalTime()};
            }
            else
            {
                conditionedLoadState = null;
            }

            // Both models and the cleared-board filter are reset before anything is inserted; the
            // forced end times stored on disk are then re-applied to the fresh filter.
            messages.Clear();
            pinnedMessages.Clear();
            clearedMessageBoardsFilter.Reset(new TraceMessage[0]);
            LoadForcedProcessEndTimes();
            // The filter is updated from the loaded messages before insertion, so the pinned
            // model's filter already reflects them when the messages go in. The sequence is
            // enumerated up to three times here.
            UpdateFiltersFromMessages(logMessages);
            if (conditionedLoadState != null)
            {
                messages.InsertFirst(logMessages, ref conditionedLoadState.messageIndex, conditionedLoadState.startTime, settings.LoadCondition);
            }
            else
            {
                messages.InsertFirst(logMessages);
            }
            // The pinned model always receives the full sequence; only the main model is subject
            // to the load condition.
            pinnedMessages.InsertFirst(logMessages);
        }

        //----------------------------------------------------------------------------------------------
        // Events

        //----------------------------------------------------------------------------------------------

        private void pinnedMessagesView_SelectedMessagesChanged()
        {
            // Only the view that has focus drives the actions' selection, so selection changes in
            // the other list do not overwrite it.
            if (pinnedMessagesView.ContainsFocus)
                actions.SelectedItems = pinnedMessagesView.SelectedMessages;
        }

        /// <summary>
        /// Entering a view hands its current selection to the actions, which covers focus moves
        /// that do not change the selection.
        /// </summary>
        private void pinnedMessagesView_Enter(object sender, EventArgs e)
        {
            actions.SelectedItems = pinnedMessagesView.SelectedMessages;
        }

        private void messagesView_SelectedMessagesChanged()
        {
            if (messagesView.ContainsFocus)
                actions.SelectedItems = messagesView.SelectedMessages;
        }

        private void messagesView_Enter(object sender, EventArgs e)
        {
            actions.SelectedItems = messagesView.SelectedMessages;
        }

        private void messagesView_ScrollLocked_Changed(RENNOTIX.Tools.ActionSystem.Condition sender)
        {
            scrollLockButton.Checked = messagesView.ScrollLocked;
        }

        private void clearButton_Clicked(object sender, EventArgs args)
        {
            Clear();
        }

        private void captureButton_CheckedChanged(object sender, EventArgs e)
        {
            // Both models follow the single capture toggle.
            messages.Capturing = captureButton.Checked;
            pinnedMessages.Capturing = captureButton.Checked;
            UpdateCaptureButton();
        }

        private void scrollLockButton_CheckedChanged(object sender, EventArgs e)
        {
            // This writes back to the condition whose Changed handler updates this button; the
            // exchange stops because setting Checked to an unchanged value raises no further
            // event.
            messagesView.ScrollLocked.Value = scrollLockButton.Checked;
        }

        private void settingsButton_Click(object sender, EventArgs e)
        {
            actions.ShowSettings.ExecuteOnly();
        }

        private void OnReconnect(object sender, EventArgs e)
        {
            // Connect runs synchronously on the UI thread, so the wait cursor is shown for its
            // duration and reset afterwards.
            Cursor = Cursors.WaitCursor;
            Connect();
            Cursor = null;
        }

        private void OnFilterButtonCheckedChanged(object sender, EventArgs e)
        {
            UpdateButtonFilters();
        }

        private void OnSearchTextBoxTextChanged(object sender, EventArgs e)
        {
            UpdateTextFilter();
            // The set of visible messages changes with the text filter, so any previous selection
            // held by the actions is dropped.
            actions.SelectedItems = null;
        }

        private void clearSearchButton_Click(object sender, EventArgs e)
        {
            searchTextBox.Clear();
        }

        private void OnRefreshClicked(object sender, EventArgs e)
        {
            Reload();
        }

        private void reloadToolStripMenuItem_Click(object sender, EventArgs e)
        {
            Reload();
        }

        private void pinnedMessagesView_MessageDoubleClicked(TraceMessage obj)
        {
            actions.ShowFocusedMessage.ExecuteOnly();
        }

        private void messagesView_MessageDoubleClicked(TraceMessage obj)
        {
            actions.ShowFocusedMessage.ExecuteOnly();
        }

        //----------------------------------------------------------------------------------------------

        private void TryConnect()
        {
            // If connecting fails, the monitor is explicitly disconnected so it is left in a
            // disconnected state.
            if (!ConnectMonitor())
            {
                DisconnectMonitor();
            }
        }

        //----------------------------------------------------------------------------------------------
        // Monitor

        private void monitor_TraceSinkDisconnected()
        {
            // Shows the maroon reconnect bar and disables capture until ConnectMonitor hides it
            // again.
            ShowReconnectPanel();
            UpdateCaptureButton();
        }

        private void monitor_MessagesReceived(IEnumerable<TraceMessage> newMessages)
        {
            // Only the cleared-board filter is updated here; both models are built on the same
            // monitor.
            UpdateFiltersFromMessages(newMessages);
        }

        private void UpdateFiltersFromMessages(IEnumerable<TraceMessage> newMessages)
        {
            // Update returns true only when the filter's state changed, and only then is the
            // pinned model filter rebuilt.
            if (clearedMessageBoardsFilter.Update(newMessages))
            {
                UpdatePinnedMessagesModelFilter();
            }
        }

        private bool ConnectMonitor()
        {
            // The designer leaves the reconnect panel visible with the split container below it,
            // so each connect attempt first hides it, even if the attempt fails.
            HideReconnectPanel();
            if (!monitor.Connect())
                return false;

            UpdateCaptureButton();
            return true;
        }

        private void DisconnectMonitor()
        {
            if (monitor != null)
            {
                monitor.Disconnect();
            }
        }

        //----------------------------------------------------------------------------------------------
        // Counters

        private void OnCountersChanged(Counters counters)
        {
            // Counter events can arrive off the UI thread; in that case the call is re-posted to
            // the UI thread with BeginInvoke and the current call returns.
            if (InvokeRequired)
            {
                BeginInvoke(new CountersDelegate(OnCountersChanged), counters);
                return;
            }
            UpdateCountersOnButtons();
        }

        private void UpdateCountersOnButtons()
        {
            // Each button shows the sum over both models; for example, 2 errors in the main model
            // and 1 in the pinned model give "3 Errors".
            UpdateCounterOnButton(printsToolStripButton, "Prints", messages.Counters.prints + pinnedMessages.Counters.prints);
            UpdateCounterOnButton(warningsToolStripButton, "Warnings", messages.Counters.warnings + pinnedMessages.Counters.warnings);
            UpdateCounterOnButton(errorsToolStripButton, "Errors", messages.Counters.errors + pinnedMessages.Counters.errors);
            UpdateCounterOnButton(messagesToolStripButton, "Messages", messages.Counters.messages + pinnedMessages.Counters.messages);
        }

        private static void UpdateCounterOnButton(ToolStripButton button, string caption, int value)
        {
            // The Tag caches the last count shown, so the button text is rewritten only when the
            // count changes; on the first call the Tag is null and the text is always set.
            if ((button.Tag == null) || ((int)button.Tag != value))
            {
                button.Text = CounterButtonText(caption, value);
                button.Tag = value;
            }
        }

        private static string CounterButtonText(string caption, int count)
        {
            return count + " " + caption;
        }

        //----------------------------------------------------------------------------------------------

        private void ShowReconnectPanel()
        {
            // Each call moves the split container down by the panel height (27 in the designer)
            // and shrinks it by the same amount; HideReconnectPanel undoes this, so the two are
            // expected to alternate.
            reconnectPanel.Visible = true;
            captureButton.Enabled = false;
            splitContainer.Top += reconnectPanel.Height;
            splitContainer.Height -= reconnectPanel.Height;
        }
        private void HideReconnectPanel()
        {
            reconnectPanel.Visible = false;
            splitContainer.Top -= reconnectPanel.Height;
            splitContainer.Height += reconnectPanel.Height;
            captureButton.Enabled = true;
        }

        private void UpdateCaptureButton()
        {
            // A checked button shows the stop icon, since clicking it stops capturing; an
            // unchecked button shows the play icon.
            if (captureButton.Checked)
            {
                captureButton.Image = Resources.control_stop_blue;
                captureButton.Text = "Capturing";
            }
            else
            {
                captureButton.Image = Resources.control_play_blue;
                captureButton.Text = "Stopped";
            }
        }

        private void SetupModels()
        {
            // Each model exposes a FilteredView that the matching view displays, and both report
            // counter changes to the same handler.
            messages = new MessageModel(monitor);
            messagesView.ItemsSource = messages.FilteredView;
            messages.CountersChanged += OnCountersChanged;

            pinnedMessages = new MessageModel(monitor);
            pinnedMessages.CountersChanged += OnCountersChanged;
            pinnedMessagesView.ItemsSource = pinnedMessages.FilteredView;

            monitor.MessagesReceived += monitor_MessagesReceived;
        }

        private void SetupModelFilters()
        {
            clearedMessageBoardsFilter = new ClearedMessageBoardMessageFilter();
            // The main model keeps only transient messages; its model filter is set once here and
            // never rebuilt.
            messages.SetModelFilters(new IMessageFilter[] { new PersistenceFilter(MessagePersistence.Transient) });
            UpdatePinnedMessagesModelFilter();
        }

        private void SetupViewFilters()
        {
            // All four levels start enabled, matching the designer's checked buttons until
            // DisplaySettings says otherwise.
            traceLevelsFilter = new TraceLevelsFilter
                                    {
                                        Errors = true,
                                        Warnings = true,
                                        Messages = true,
                                        Prints = true
                                    };
            textFilter = new TraceMessageTextFilter();
            UpdateViewFilters();

            // textFilter must exist before this runs, because setting the search box text triggers
            // UpdateTextFilter.
            LoadSearchQuery();
            LoadForcedProcessEndTimes();
        }

        private void LoadSearchQuery()
        {
            // Reads the saved query as an XML-serialized string; a missing or unreadable file
            // leaves the search box empty.
            string query;
            try
            {
                using (StreamReader sr = new StreamReader(QUERY_STRING_FILE))
                {
                    XmlSerializer serializer = new XmlSerializer(typeof(string));
                    query = (string)serializer.Deserialize(sr);
                    sr.Close();
                }
            }
            catch (Exception)
            {
                query = null;
            }
            searchTextBox.Text = query ?? String.Empty;
        }

        private void LoadForcedProcessEndTimes()
        {
            // Forces every stored end time into the cleared-board filter, then rebuilds the pinned
            // model filter once for all of them.
            var processEndTimes = ReadProcessEndTimes();
            foreach (ProcessEndTime processEndTime in processEndTimes)
            {
                clearedMessageBoardsFilter.ForceProcessEndTime(processEndTime.process, processEndTime.timeStamp);
            }
            UpdatePinnedMessagesModelFilter();
        }

        private struct ProcessEndTime
        {
            public ProcessKey process;
            public DateTime timeStamp;
        }

        /// <summary>
        /// Lines that do not split into exactly four fields are skipped, for example a process name
        /// containing a semicolon. A number that fails to parse ends the read, but entries already
        /// collected are still returned.
        /// </summary>
        private static IEnumerable<ProcessEndTime> ReadProcessEndTimes()
        {
            var result = new List<ProcessEndTime>();
            try
            {
                using (StreamReader sr = new StreamReader(PROCESS_END_TIMES_FILE))
                {
                    while (true)
                    {
                        var line = sr.ReadLine();
                        if (line == null)
                        {
                            break;
                        }
                        var split = line.Split(';');
                        if (split.Length == 4)
                        {
                            var processEndTime = new ProcessEndTime
                                {
                                    process = new ProcessKey(split[0].Trim(), int.Parse(split[1].Trim()), split[2].Trim()),
                                    timeStamp = DateTime.FromFileTimeUtc(long.Parse(split[3].Trim()))
                                };
                            result.Add(processEndTime);
                        }
                    }
                    sr.Close();
                }
            }
            catch (Exception)
            {
            }
            return result;
        }

        private void UpdateButtonFilters()
        {
            // Copies the four toggle states into the shared level filter, which both models use
            // after the rebuild.
            traceLevelsFilter.Errors = errorsToolStripButton.Checked;
            traceLevelsFilter.Warnings = warningsToolStripButton.Checked;
            traceLevelsFilter.Messages = messagesToolStripButton.Checked;
            traceLevelsFilter.Prints = printsToolStripButton.Checked;
            UpdateViewFilters();
        }

        private void UpdateTextFilter()
        {
            // The query is saved to the session file on every text change; a failed write is
            // ignored and filtering is unaffected.
            textFilter.Text = searchTextBox.Text;
            UpdateViewFilters();
            try
            {
                using (StreamWriter sw = new StreamWriter(QUERY_STRING_FILE))
                {
                    XmlSerializer serializer = new XmlSerializer(typeof(string));
                    serializer.Serialize(sw, searchTextBox.Text);
                    sw.Close();
                }
            }
            catch (Exception)
            {
            }
        }

        private void UpdateViewFilters()
        {
            // The sign-on/sign-off filter is new on each call and applies only to the main list;
            // the pinned list uses only the level and text filters.
            var signOnSignOffFilter = new SignOnSignOffMessageFilter {ShowSignOnSignOffMessages = settings.ShowSignOnSignOffMessages};
            messages.SetViewFilters(new IMessageFilter[] { traceLevelsFilter, textFilter, signOnSignOffFilter });
            pinnedMessages.SetViewFilters(new IMessageFilter[] { traceLevelsFilter, textFilter });
        }

        private void UpdatePinnedMessagesModelFilter()
        {
            // The filter array is rebuilt each time, but the same clearedMessageBoardsFilter
            // instance is reused, so its accumulated state carries over.
            pinnedMessages.SetModelFilters(new IMessageFilter[] { new PersistenceFilter(MessagePersistence.Pinned), clearedMessageBoardsFilter });
        }

        /// <summary>
        /// Lays out the toolstrip at the top, the reconnect panel at Y 28, and the split container
        /// at Y 59 with pinned messages above the main list. A hidden menu strip carries the F5
        /// shortcut that triggers Reload.
        /// </summary>
        [SuppressMessage("Microsoft.Maintainability", "CA1502:AvoidExcessiveComplexity", Justification = "This method will likely not be extended.")]
        [SuppressMessage("Microsoft.Maintainability", "CA1506:AvoidExcessiveClassCoupling", Justification = "This method is complex because it involves many controls and actions.")]
        private void InitializeComponent()
        {
                System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(TraceView));
                System.Windows.Forms.GroupBox messagesGroupBox;
                System.Windows.Forms.GroupBox pinnedMessagesGroupBox;
                System.Windows.Forms.ToolStripLabel toolStripLabel1;
                this.messagesView = new MessagesView();
                this.pinnedMessagesView = new MessagesView();
                this.splitContainer = new System.Windows.Forms.SplitContainer();
                this.reconnectPanel = new System.Windows.Forms.Panel();
                this.label1 = new System.Windows.Forms.Label();
                this.reconnectButton = new System.Windows.Forms.Button();
                this.toolStripSeparator4 = new System.Windows.Forms.ToolStripSeparator();
                this.toolStripSeparator1 = new System.Windows.Forms.ToolStripSeparator();
                this.searchTextBox = new RENNOTIX.ToolsBase.Controls.ToolStripSpringTextBox();
                this.toolStrip = new RENNOTIX.ToolsBase.Controls.ToolStripEx();
                this.errorsToolStripButton = new System.Windows.Forms.ToolStripButton();
                this.warningsToolStripButton = new System.Windows.Forms.ToolStripButton();
                this.messagesToolStripButton = new System.Windows.Forms.ToolStripButton();
                this.printsToolStripButton = new System.Windows.Forms.ToolStripButton();
                this.reloadButton = new System.Windows.Forms.ToolStripButton();
                this.clearButton = new System.Windows.Forms.ToolStripButton();
                this.scrollLockButton = new System.Windows.Forms.ToolStripButton();
                this.captureButton = new System.Windows.Forms.ToolStripButton();
                this.clearSearchButton = new System.Windows.Forms.ToolStripButton();
                this.toolStripSeparator2 = new System.Windows.Forms.ToolStripSeparator();
                this.settingsButton = new System.Windows.Forms.ToolStripButton();
                this.reloadMenuStrip = new System.Windows.Forms.MenuStrip();
                this.reloadToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
                messagesGroupBox = new System.Windows.Forms.GroupBox();
                pinnedMessagesGroupBox = new System.Windows.Forms.GroupBox();
                toolStripLabel1 = new System.Windows.Forms.ToolStripLabel();
                messagesGroupBox.SuspendLayout();
                pinnedMessagesGroupBox.SuspendLayout();
                this.splitContainer.Panel1.SuspendLayout();
                this.splitContainer.Panel2.SuspendLayout();
                this.splitContainer.SuspendLayout();
                this.reconnectPanel.SuspendLayout();
                this.toolStrip.SuspendLayout();
                this.reloadMenuStrip.SuspendLayout();
                this.SuspendLayout();
                // 
                // messagesGroupBox
                // 
                messagesGroupBox.Controls.Add(this.messagesView);
                messagesGroupBox.Dock = System.Windows.Forms.DockStyle.Fill;
                messagesGroupBox.Location = new System.Drawing.Point(3, 3);
                messagesGroupBox.Name = "messagesGroupBox";
                messagesGroupBox.Size = new System.Drawing.Size(656, 438);
                messagesGroupBox.TabIndex = 9;
                messagesGroupBox.TabStop = false;
                messagesGroupBox.Text = "Messages";
                // 
                // messagesView
                // 
                this.messagesView.Dock = System.Windows.Forms.DockStyle.Fill;
                this.messagesView.ItemsSource = null;
                this.messagesView.Location = new System.Drawing.Point(3, 16);
                this.messagesView.Name = "messagesView";
                this.messagesView.Size = new System.Drawing.Size(650, 419);
                this.messagesView.TabIndex = 0;
                this.messagesView.MessageDoubleClicked += new System.Action<RENNOTIX.Tools.Trace.TraceMessage>(this.messagesView_MessageDoubleClicked);
                this.messagesView.Enter += new System.EventHandler(this.messagesView_Enter);
                // 
                // pinnedMessagesGroupBox
                // 
                pinnedMessagesGroupBox.AutoSizeMode = System.Windows.Forms.AutoSizeMode.GrowAndShrink;
                pinnedMessagesGroupBox.Controls.Add(this.pinnedMessagesView);
                pinnedMessagesGroupBox.Dock = System.Windows.Forms.DockStyle.Fill;
                pinnedMessagesGroupBox.Location = new System.Drawing.Point(3, 3);
                pinnedMessagesGroupBox.Name = "pinnedMessagesGroupBox";
                pinnedMessagesGroupBox.Size = new System.Drawing.Size(656, 162);
                pinnedMessagesGroupBox.TabIndex = 12;
                pinnedMessagesGroupBox.TabStop = false;
                pinnedMessagesGroupBox.Text = "Pinned messages";
                // 
                // pinnedMessagesView
                // 
                this.pinnedMessagesView.Dock = System.Windows.Forms.DockStyle.Fill;
                this.pinnedMessagesView.ItemsSource = null;
                this.pinnedMessagesView.Location = new System.Drawing.Point(3, 16);
                this.pinnedMessagesView.Name = "pinnedMessagesView";
                this.pinnedMessagesView.Size = new System.Drawing.Size(650, 143);
                this.pinnedMessagesView.TabIndex = 1;
                this.pinnedMessagesView.EnableScrollLockHotKey = false;
                this.pinnedMessagesView.MessageDoubleClicked += new System.Action<RENNOTIX.Tools.Trace.TraceMessage>(this.pinnedMessagesView_MessageDoubleClicked);
                this.pinnedMessagesView.Enter += new System.EventHandler(this.pinnedMessagesView_Enter);
                // 
                // toolStripLabel1
                // 
                toolStripLabel1.Name = "toolStripLabel1";
                toolStripLabel1.Size = new System.Drawing.Size(36, 22);
                toolStripLabel1.Text = "Filter:";
                // 
                // splitContainer
                // 
                this.splitContainer.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) | System.Windows.Forms.AnchorStyles.Left) | System.Windows.Forms.AnchorStyles.Right)));
                this.splitContainer.Location = new System.Drawing.Point(0, 59);
                this.splitContainer.Name = "splitContainer";
                this.splitContainer.Orientation = System.Windows.Forms.Orientation.Horizontal;
                // 
                // splitContainer.Panel1
                // 
                this.splitContainer.Panel1.Controls.Add(pinnedMessagesGroupBox);
                this.splitContainer.Panel1.Padding = new System.Windows.Forms.Padding(3);
                // 
                // splitContainer.Panel2
                // 
                this.splitContainer.Panel2.Controls.Add(messagesGroupBox);
                this.splitContainer.Panel2.Padding = new System.Windows.Forms.Padding(3);
                this.splitContainer.Size = new System.Drawing.Size(662, 616);
                this.splitContainer.SplitterDistance = 168;
                this.splitContainer.TabIndex = 14;
                // 
                // reconnectPanel
                // 
                this.reconnectPanel.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
                | System.Windows.Forms.AnchorStyles.Right)));
                this.reconnectPanel.BackColor = System.Drawing.Color.Maroon;
                this.reconnectPanel.Controls.Add(this.label1);
                this.reconnectPanel.Controls.Add(this.reconnectButton);
                this.reconnectPanel.Location = new System.Drawing.Point(0, 28);
                this.reconnectPanel.Name = "reconnectPanel";
                this.reconnectPanel.Size = new System.Drawing.Size(662, 27);
                this.reconnectPanel.TabIndex = 13;
                // 
                // label1
                // 
                this.label1.AutoSize = true;
                this.label1.ForeColor = System.Drawing.Color.White;
                this.label1.Location = new System.Drawing.Point(4, 7);
                this.label1.Name = "label1";
                this.label1.Size = new System.Drawing.Size(123, 13);
                this.label1.TabIndex = 1;
                this.label1.Text = "TraceSink disconnected";
                // 
                // reconnectButton
                // 
                this.reconnectButton.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
                this.reconnectButton.Location = new System.Drawing.Point(587, -1);
                this.reconnectButton.Name = "reconnectButton";
                this.reconnectButton.Size = new System.Drawing.Size(75, 26);
                this.reconnectButton.TabIndex = 0;
                this.reconnectButton.Text = "Reconnect";
                this.reconnectButton.UseVisualStyleBackColor = true;
                this.reconnectButton.Click += new System.EventHandler(this.OnReconnect);
                // 
                // toolStripSeparator4
                // 
                this.toolStripSeparator4.Name = "toolStripSeparator4";
                this.toolStripSeparator4.Size = new System.Drawing.Size(6, 25);
                // 
                // toolStripSeparator1
                // 
                this.toolStripSeparator1.Name = "toolStripSeparator1";
                this.toolStripSeparator1.Size = new System.Drawing.Size(6, 25);
                // 
                // searchTextBox
                // 
                this.searchTextBox.AutoToolTip = true;
                this.searchTextBox.Name = "searchTextBox";
                this.searchTextBox.Size = new System.Drawing.Size(116, 25);
                this.searchTextBox.ToolTipText = resources.GetString("searchTextBox.ToolTipText");
                this.searchTextBox.TextChanged += new System.EventHandler(this.OnSearchTextBoxTextChanged);
                // 
                // toolStrip
                // 
                this.toolStrip.ClickThrough = true;
                this.toolStrip.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
                this.errorsToolStripButton,
                this.warningsToolStripButton,
                this.messagesToolStripButton,
                this.printsToolStripButton,
                this.toolStripSeparator4,
                this.reloadButton,
                this.clearButton,
                this.scrollLockButton,
                this.captureButton,
                this.toolStripSeparator1,
                toolStripLabel1,
                this.searchTextBox,
                this.clearSearchButton,
                this.toolStripSeparator2,
                this.settingsButton});
                this.toolStrip.Location = new System.Drawing.Point(0, 0);
                this.toolStrip.Margin = new System.Windows.Forms.Padding(0, 0, 3, 0);
                this.toolStrip.Name = "toolStrip";
                this.toolStrip.Size = new System.Drawing.Size(662, 25);
                this.toolStrip.TabIndex = 12;
                this.toolStrip.Text = "toolStrip1";
                // 
                // errorsToolStripButton
                // 
                this.errorsToolStripButton.Checked = true;
                this.errorsToolStripButton.CheckOnClick = true;
                this.errorsToolStripButton.CheckState = System.Windows.Forms.CheckState.Checked;
                this.errorsToolStripButton.Image = global::RENNOTIX.Tools.TraceViewer.Properties.Resources.TraceLevel_Error;
                this.errorsToolStripButton.ImageTransparentColor = System.Drawing.Color.Magenta;
                this.errorsToolStripButton.Margin = new System.Windows.Forms.Padding(0, 1, 2, 2);
                this.errorsToolStripButton.Name = "errorsToolStripButton";
                this.errorsToolStripButton.Size = new System.Drawing.Size(66, 22);
                this.errorsToolStripButton.Text = "0 Errors";
                this.errorsToolStripButton.ToolTipText = "Toggle inclusion of trace errors";
                this.errorsToolStripButton.CheckedChanged += new System.EventHandler(this.OnFilterButtonCheckedChanged);
                // 
                // warningsToolStripButton
                // 
                this.warningsToolStripButton.Checked = true;
                this.warningsToolStripButton.CheckOnClick = true;
                this.warningsToolStripButton.CheckState = System.Windows.Forms.CheckState.Checked;
                this.warningsToolStripButton.Image = global::RENNOTIX.Tools.TraceViewer.Properties.Resources.TraceLevel_Warning;
                this.warningsToolStripButton.ImageTransparentColor = System.Drawing.Color.Magenta;
                this.warningsToolStripButton.Margin = new System.Windows.Forms.Padding(0, 1, 2, 2);
                this.warningsToolStripButton.Name = "warningsToolStripButton";
                this.warningsToolStripButton.Size = new System.Drawing.Size(86, 22);
                this.warningsToolStripButton.Text = "0 Warnings";
                this.warningsToolStripButton.ToolTipText = "Toggle inclusion of trace warnings";
                this.warningsToolStripButton.CheckedChanged += new System.EventHandler(this.OnFilterButtonCheckedChanged);
                // 
                // messagesToolStripButton
                // 
                this.messagesToolStripButton.Checked = true;
                this.messagesToolStripButton.CheckOnClick = true;
                this.messagesToolStripButton.CheckState = System.Windows.Forms.CheckState.Checked;
                this.messagesToolStripButton.Image = global::RENNOTIX.Tools.TraceViewer.Properties.Resources.TraceLevel_Information;
                this.messagesToolStripButton.ImageTransparentColor = System.Drawing.Color.Magenta;
                this.messagesToolStripButton.Margin = new System.Windows.Forms.Padding(0, 1, 2, 2);
                this.messagesToolStripButton.Name = "messagesToolStripButton";
                this.messagesToolStripButton.Size = new System.Drawing.Size(87, 22);
                this.messagesToolStripButton.Text = "0 Messages";
                this.messagesToolStripButton.ToolTipText = "Toggle inclusion of trace messages";
                this.messagesToolStripButton.CheckedChanged += new System.EventHandler(this.OnFilterButtonCheckedChanged);
                // 
                // printsToolStripButton
                // 
                this.printsToolStripButton.Checked = true;
                this.printsToolStripButton.CheckOnClick = true;
                this.printsToolStripButton.CheckState = System.Windows.Forms.CheckState.Checked;
                this.printsToolStripButton.Image = global::RENNOTIX.Tools.TraceViewer.Properties.Resources.TraceLevel_Print;
                this.printsToolStripButton.ImageTransparentColor = System.Drawing.Color.Magenta;
                this.printsToolStripButton.Name = "printsToolStripButton";
                this.printsToolStripButton.Size = new System.Drawing.Size(66, 22);
                this.printsToolStripButton.Text = "0 Prints";
                this.printsToolStripButton.ToolTipText = "Toggle inclusion of trace prints";
                this.printsToolStripButton.CheckedChanged += new System.EventHandler(this.OnFilterButtonCheckedChanged);
                // 
                // reloadButton
                // 
                this.reloadButton.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
                this.reloadButton.Image = global::RENNOTIX.Tools.TraceViewer.Properties.Resources.arrow_refresh;
                this.reloadButton.ImageTransparentColor = System.Drawing.Color.Magenta;
                this.reloadButton.Name = "reloadButton";
                this.reloadButton.Size = new System.Drawing.Size(23, 22);
                this.reloadButton.Text = "Reload";
                this.reloadButton.ToolTipText = "Reloads the view with the contents of the event log (F5)";
                this.reloadButton.Click += new System.EventHandler(this.OnRefreshClicked);
                // 
                // clearButton
                // 
                this.clearButton.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
                this.clearButton.Image = global::RENNOTIX.Tools.TraceViewer.Properties.Resources.cross;
                this.clearButton.ImageTransparentColor = System.Drawing.Color.Magenta;
                this.clearButton.Name = "clearButton";
                this.clearButton.Size = new System.Drawing.Size(23, 22);
                this.clearButton.Text = "Clear";
                this.clearButton.ToolTipText = "Clear received values and messages";
                this.clearButton.Click += new System.EventHandler(this.clearButton_Clicked);
                // 
                // scrollLockButton
                // 
                this.scrollLockButton.CheckOnClick = true;
                this.scrollLockButton.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
                this.scrollLockButton.Image = global::RENNOTIX.Tools.TraceViewer.Properties.Resources.ScrollLock;
                this.scrollLockButton.ImageTransparentColor = System.Drawing.Color.Magenta;
                this.scrollLockButton.Name = "scrollLockButton";
                this.scrollLockButton.Size = new System.Drawing.Size(23, 22);
                this.scrollLockButton.Text = "Tail";
                this.scrollLockButton.ToolTipText = "Follow tail: Scrolls automatically to show new items.";
                this.scrollLockButton.CheckedChanged += new System.EventHandler(this.scrollLockButton_CheckedChanged);
                // 
                // captureButton
                // 
                this.captureButton.Checked = true;
                this.captureButton.CheckOnClick = true;
                this.captureButton.CheckState = System.Windows.Forms.CheckState.Checked;
                this.captureButton.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
                this.captureButton.Image = global::RENNOTIX.Tools.TraceViewer.Properties.Resources.control_stop_blue;
                this.captureButton.ImageTransparentColor = System.Drawing.Color.Magenta;
                this.captureButton.Name = "captureButton";
                this.captureButton.Size = new System.Drawing.Size(23, 22);
                this.captureButton.Text = "Capturing";
                this.captureButton.ToolTipText = "Toggle capturing of new messages and values";
                this.captureButton.CheckedChanged += new System.EventHandler(this.captureButton_CheckedChanged);
                // 
                // clearSearchButton
                // 
                this.clearSearchButton.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
                this.clearSearchButton.Image = global::RENNOTIX.Tools.TraceViewer.Properties.Resources.cancel;
                this.clearSearchButton.ImageTransparentColor = System.Drawing.Color.Magenta;
                this.clearSearchButton.Name = "clearSearchButton";
                this.clearSearchButton.Size = new System.Drawing.Size(23, 22);
                this.clearSearchButton.Text = "Clear";
                this.clearSearchButton.ToolTipText = "Clear the search";
                this.clearSearchButton.Click += new System.EventHandler(this.clearSearchButton_Click);
                // 
                // toolStripSeparator2
                // 
                this.toolStripSeparator2.Name = "toolStripSeparator2";
                this.toolStripSeparator2.Size = new System.Drawing.Size(6, 25);
                // 
                // settingsButton
                // 
                this.settingsButton.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
                this.settingsButton.Image = global::RENNOTIX.Tools.TraceViewer.Properties.Resources.Action_Settings;
                this.settingsButton.ImageTransparentColor = System.Drawing.Color.Magenta;
                this.settingsButton.Name = "settingsButton";
                this.settingsButton.Size = new System.Drawing.Size(23, 22);
                this.settingsButton.Text = "Settings";
                this.settingsButton.ToolTipText = "Open settings dialog.";
                this.settingsButton.Click += new System.EventHandler(this.settingsButton_Click);
                // 
                // reloadMenuStrip
                // 
                this.reloadMenuStrip.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
                this.reloadToolStripMenuItem});
                this.reloadMenuStrip.Location = new System.Drawing.Point(0, 0);
                this.reloadMenuStrip.Name = "reloadMenuStrip";
                this.reloadMenuStrip.Size = new System.Drawing.Size(662, 24);
                this.reloadMenuStrip.TabIndex = 15;
                this.reloadMenuStrip.Text = "menuStrip1";
                this.reloadMenuStrip.Visible = false;
                // 
                // reloadToolStripMenuItem
                // 
                this.reloadToolStripMenuItem.Name = "reloadToolStripMenuItem";
                this.reloadToolStripMenuItem.ShortcutKeys = System.Windows.Forms.Keys.F5;
                this.reloadToolStripMenuItem.Size = new System.Drawing.Size(55, 20);
                this.reloadToolStripMenuItem.Text = "Reload";
                this.reloadToolStripMenuItem.Click += new System.EventHandler(this.reloadToolStripMenuItem_Click);
                // 
                // TraceView
                // 
                this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
                this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
                this.Controls.Add(this.reconnectPanel);
                this.Controls.Add(this.splitContainer);
                this.Controls.Add(this.toolStrip);
                this.Controls.Add(this.reloadMenuStrip);
                this.Name = "TraceView";
                this.Size = new System.Drawing.Size(662, 675);
                messagesGroupBox.ResumeLayout(false);
                pinnedMessagesGroupBox.ResumeLayout(false);
                this.splitContainer.Panel1.ResumeLayout(false);
                this.splitContainer.Panel2.ResumeLayout(false);
                this.splitContainer.ResumeLayout(false);
                this.reconnectPanel.ResumeLayout(false);
                this.reconnectPanel.PerformLayout();
                this.toolStrip.ResumeLayout(false);
                this.toolStrip.PerformLayout();
                this.reloadMenuStrip.ResumeLayout(false);
                this.reloadMenuStrip.PerformLayout();
                this.ResumeLayout(false);
                this.PerformLayout();
        }

        /// <summary>
        /// Event handlers are detached before each object is disposed, and each view's ItemsSource
        /// is cleared before its model is disposed.
        /// </summary>
        [SuppressMessage("Microsoft.Maintainability", "CA1506:AvoidExcessiveClassCoupling", Justification="This is auto-generated.")]
        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                // It appears that Dispose can be called more than once
                if (!IsDisposed)
                {
                    // Dispose code may throw an exception if the resource it accesses has been disposed of
                    messagesView.RowContextMenuActions.RemoveAction(actions.ContextMenuGroup, true);
                    pinnedMessagesView.RowContextMenuActions.RemoveAction(actions.ContextMenuGroup, true);
                }
                // DisposeAndNull sets the field to null, which IsConnected and later Dispose calls
                // check.
                if (monitor != null)
                {
                    monitor.TraceSinkDisconnected -= monitor_TraceSinkDisconnected;
                    monitor.MessagesReceived -= monitor_MessagesReceived;

                    DisposableUtil.DisposeAndNull(ref monitor);
                }

                if (messages != null)
                {
                    messagesView.ItemsSource = null;
                    messages.CountersChanged -= OnCountersChanged;

                    DisposableUtil.DisposeAndNull(ref messages);
                }

                if (pinnedMessages != null)
                {
                    pinnedMessagesView.ItemsSource = null;
                    pinnedMessages.CountersChanged -= OnCountersChanged;

                    DisposableUtil.DisposeAndNull(ref pinnedMessages);
                }

                if (components != null)
                {
                    components.Dispose();
                }
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// FILTERED applies settings.LoadCondition to the main model during a load; UNFILTERED
        /// inserts every loaded message.
        /// </summary>
        public enum LoadMode { FILTERED, UNFILTERED };

        /// <summary>
        /// Both file names are relative, so they resolve against the process's current working
        /// directory.
        /// </summary>
        private const string QUERY_STRING_FILE = "traceviewer_session.xml";
        private const string PROCESS_END_TIMES_FILE = "traceviewer_process_end_times.txt";

        /// <summary>
        /// Set by PopulateWithMessages in FILTERED mode and null otherwise; it holds the index that
        /// InsertFirst advances by reference.
        /// </summary>
        private FirstLoadState conditionedLoadState;
        private sealed class FirstLoadState
        {
            public int messageIndex;
            public DateTime startTime;
        }

        private IContainer components;
        private MessagesView messagesView;
        private SplitContainer splitContainer;
        private Panel reconnectPanel;
        private Label label1;
        private Button reconnectButton;

        private ToolStripButton errorsToolStripButton;
        private ToolStripButton warningsToolStripButton;
        private ToolStripButton messagesToolStripButton;
        private ToolStripButton printsToolStripButton;
        private ToolStripSeparator toolStripSeparator4;
        private ToolStripButton clearButton;
        private ToolStripButton captureButton;
        private ToolStripSeparator toolStripSeparator1;
        private ToolStripButton clearSearchButton;
        private ToolStripSpringTextBox searchTextBox;
        private ToolStripEx toolStrip;
        private ToolStripButton reloadButton;
        private MenuStrip reloadMenuStrip;
        private ToolStripMenuItem reloadToolStripMenuItem;

        /// <summary>
        /// The models subscribe to this monitor, so Dispose releases the monitor first, then the
        /// models.
        /// </summary>
        private TraceSinkMonitor monitor;
        private MessageModel messages;
        private MessageModel pinnedMessages;
        /// <summary>
        /// Holds the forced process end times and the state derived from received messages; it is
        /// shared across every rebuild of the pinned model filter.
        /// </summary>
        private ClearedMessageBoardMessageFilter clearedMessageBoardsFilter;
        /// <summary>
        /// Shared by both models' view filters, so a toggle change affects both lists.
        /// </summary>
        private TraceLevelsFilter traceLevelsFilter;
        private TraceMessageTextFilter textFilter;
        private MessagesView pinnedMessagesView;
        private ToolStripButton scrollLockButton;
        private ToolStripButton settingsButton;

        private readonly Actions actions;
        private ToolStripSeparator toolStripSeparator2;

        private TraceViewerSettings settings;
    }
}
