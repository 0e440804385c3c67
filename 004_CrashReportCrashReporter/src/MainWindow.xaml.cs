/*
 * Hosts the crash reporter window and drives the report flow through the shared static App.Model.
 * Six commands are bound from XAML, five of them paired with a Can predicate that guards against a
 * null model or missing resources. Once the native handle exists, the window style is adjusted and
 * a message hook is attached for the help button. On load the model processes the crash files. The
 * user can then browse the dump or logs, attach a debugger, message a hotline, submit in the
 * background, or cancel, and closing unsubmitted asks for confirmation and may auto-submit.
 * _isClosed lets the asynchronous submit path stop touching the window after it closes.
 */
using System;
using System.IO;
using System.Diagnostics;
using System.Windows;
using System.Windows.Input;
using System.Windows.Interop;
using RENNOTIX.Tools.Base;
using RENNOTIX.Tools.WPF.Utils;
using System.ComponentModel;
using System.Windows.Controls;
using System.Text;
using RENNOTIX.Tools.G2Utility;
using System.Threading.Tasks;

namespace CrashReport.CrashReporter
{
    /// <summary>
    /// The main Crash Reporter user interface.
    /// </summary>
    public partial class MainWindow : Window
    {
        /// <summary>
        /// Set in OnClosed and checked after the awaited submit and after the done dialog, because
        /// the window can close while those are pending.
        /// </summary>
        private bool _isClosed;

        //--------------------------------------------------------------------------------------------------
        // ICommands
        //--------------------------------------------------------------------------------------------------
        public ICommand BrowseMiniDumpCommand { get; private set; }

        public ICommand BrowseLogsCommand { get; private set; }

        public ICommand DebugCommand { get; private set; }

        public ICommand SubmitReportCommand { get; private set; }

        public ICommand CancelCommand { get; private set; }

        public ICommand ContactHotlineCommand { get; private set; }

        //--------------------------------------------------------------------------------------------------
        // Constructors
        //--------------------------------------------------------------------------------------------------
        /// <summary>
        /// Initialize a new instance of the <see cref="MainWindow"/> class.
        /// </summary>
        public MainWindow()
        {
            // The commands are created before InitializeComponent, so bindings built from XAML
            // find non-null commands. These properties raise no change notification.
            BrowseMiniDumpCommand = new DelegateCommand(OnBrowseMiniDump, CanBrowseMiniDump);
            BrowseLogsCommand = new DelegateCommand(OnBrowseLogs, CanBrowseLogs);
            DebugCommand = new DelegateCommand(OnDebug, CanDebug);
            SubmitReportCommand = new DelegateCommand(OnSubmitReport, CanSubmitReport);
            CancelCommand = new DelegateCommand(OnCancel);
            ContactHotlineCommand = new DelegateCommand(OnContactHotline, CanContactHotline);

            InitializeComponent();
        }

        //--------------------------------------------------------------------------------------------------
        // Protected members
        //--------------------------------------------------------------------------------------------------
        protected override void OnSourceInitialized(EventArgs e)
        {
            // The base call runs first, and the native handle is valid from this point on.
            base.OnSourceInitialized(e);

            IntPtr hwnd = new WindowInteropHelper(this).Handle;

            // Remove the minimize and maximize buttons for the window
            int value = NativeMethods.GetWindowLong(hwnd, NativeConstants.GWL_STYLE);
            // Clearing these two style bits also matters for the next step, because Win32 only
            // shows the context-help button when the minimize and maximize boxes are absent.
            value = value & ~(0x00020000 | 0x00010000);
            NativeMethods.SetWindowLong(hwnd, NativeConstants.GWL_STYLE, value);

            // Add the context help button
            int getvalue = NativeMethods.GetWindowLong(hwnd, NativeConstants.GWL_EXSTYLE);
            // A bitwise OR sets the extended-style bit and leaves every other extended style as it
            // was.
            getvalue = getvalue | 0x00000400;
            NativeMethods.SetWindowLong(hwnd, NativeConstants.GWL_EXSTYLE, getvalue);

            // Add the help hook
            HwndSource source = (HwndSource) PresentationSource.FromVisual(this);
            // FromVisual can return null, and the cast then yields null, so the hook is only added
            // when a source exists.
            if (source != null)
            {
                source.AddHook(HelpHook);
            }
        }

        //--------------------------------------------------------------------------------------------------
        // Private methods
        //--------------------------------------------------------------------------------------------------
        private void OnLoaded(object sender, EventArgs e)
        {
            // Start to listen to expander size changes so we can increase the window height until we fit the content
            DetailsExpander.SizeChanged += OnDetailsExpanderSizeChanged;

            // Process the crash before we show the window
            if (App.Model != null)
            {
                // This runs synchronously on the UI thread inside Loaded.
                App.Model.ProcessCrashFiles();
            }
        }

        private void OnDetailsExpanderSizeChanged(object sender, SizeChangedEventArgs e)
        {
            // Width-only changes are ignored. For example, at Height 300, an expander growing from
            // 0 to 200 gives 500, and collapsing it back gives 300, clamped to MinHeight.
            if (e.HeightChanged)
            {
                // Adjust heights when the content size changes
                Height = Math.Max(Height + e.NewSize.Height - e.PreviousSize.Height, MinHeight);
            }
        }

        /// <summary>
        /// Runs on every close path, including Close() from OnCancel and from OnSubmitReport.
        /// </summary>
        private void OnClosing(object sender, CancelEventArgs e)
        {
            // Check if we should submit the crash report before the window is closed. The Closing event may be triggerd 
            // after submitting since that submit can close the window itself and cancel should not be necessary then
            if (App.Model == null || App.Model.IsUnrecoverable || App.Model.IsNonInteractive || App.Model.HasSubmitted)
            {
                // No prompt is shown when there is no model, the crash is unrecoverable, the run
                // is non-interactive, or a report was already sent.
                return;
            }

            MessageBoxResult result = MessageBox.Show(this, string.Format("Submitting a crash report can greatly help us fix bugs. You should only cancel if you are fully responsible for what happened.{0}{0}Are you sure you want to exit without submitting?", Environment.NewLine), "Cancel crash report", MessageBoxButton.YesNo, MessageBoxImage.Exclamation);
            // Only Yes lets the close proceed; No keeps the window open.
            e.Cancel = (result != MessageBoxResult.Yes);
            // An automatic submit happens only when the close was confirmed, the build is
            // official, and the model reports it can submit.
            if (e.Cancel || App.Model.IsOfficial == false || App.Model.CanSubmitCrashReport() == false)
            {
                return;
            }

            // Submit the report automatically since this is likely to be the first crash
            string oldDescription = App.Model.Description;
            // A null description becomes empty. For example, "It crashed" becomes "Automatic
            // Report" plus a newline plus "It crashed".
            App.Model.Description = new StringBuilder("Automatic Report").AppendLine().Append(oldDescription ?? string.Empty).ToString();

            // Unlike OnSubmitReport, this call is synchronous on the UI thread, so the window
            // blocks until it returns and then closes.
            bool success = App.Model.SubmitCrashReport();
            // The user's text is restored whether or not the submit succeeded.
            App.Model.Description = oldDescription;

            // The done dialog is shown only when the submit succeeded and a user was notified.
            if (success && !string.IsNullOrEmpty(App.Model.NotifiedUser))
            {
                var dialog = new ReportDoneDialog()
                {
                    Owner = this,
                    JiraKey = App.Model.JiraKey,
                    JiraVerb = App.Model.JiraVerb,
                    JiraUrl = App.Model.JiraUrl,
                    NotifiedUser = App.Model.NotifiedUser,
                    NotifiedUserName = App.Model.NotifiedUserName,
                    NotifiedEmail = App.Model.NotifiedEmail
                };
                // The dialog is modal, so the close waits until it is dismissed.
                dialog.ShowDialog();
            }
        }

        private void OnClosed(object sender, EventArgs e)
        {
            _isClosed = true;
        }

        private IntPtr HelpHook(IntPtr hwnd, int msg, IntPtr wParam, IntPtr lParam, ref bool handled)
        {
            if (msg == NativeConstants.WM_SYSCOMMAND)
            {
                // The low four bits of a WM_SYSCOMMAND wParam are used by the system, so they are
                // masked off before the comparison.
                if (((int) wParam & 0xFFF0) == NativeConstants.SC_CONTEXTHELP)
                {
                    // Opens the configured help address through the shell.
                    Process.Start(Properties.Settings.Default.HelpWikiAddress);
                    // Marking the message handled keeps default processing from entering the
                    // question-mark help mode.
                    handled = true;
                }
            }

            // Zero is returned in every case. Unrelated messages are left unhandled, so WPF
            // processes them normally.
            return IntPtr.Zero;
        }

        private bool CanBrowseMiniDump()
        {
            return (App.Model != null && App.Model.IsDumpPathValid);
        }

        public void OnBrowseMiniDump()
        {
            // Assumes App.Model is non-null, which CanBrowseMiniDump checks for the bound command.
            FileUtil.ShowInExplorer(App.Model.RepositoryDumpFileInfo.FullName);
        }

        private bool CanBrowseLogs()
        {
            return (App.Model != null && App.Model.IsArchivePathValid);
        }

        public void OnBrowseLogs()
        {
            // Assumes App.Model is non-null, which CanBrowseLogs checks for the bound command.
            FileUtil.OpenInExplorer(App.Model.RepositoryArchiveFileInfo.FullName);
        }

        private bool CanDebug()
        {
            try
            {
                // A PID of zero or less skips the lookup and yields false.
                if (App.Model != null && App.Model.CrashedAppPid > 0)
                {
                    // GetProcessById throws when no process has this id, so reaching the next line
                    // means the process was found. This lookup repeats every time command state is
                    // requeried.
                    Process.GetProcessById(App.Model.CrashedAppPid);
                    return true;
                }
            }
            catch (Exception)
            {
                // The process is not running.
                return false;
            }

            return false;
        }

        private void OnDebug()
        {
            // For example, PID 4312 gives "-p 4312".
            string arguments = string.Format("-p {0}", App.Model.CrashedAppPid);

            try
            {
                Process.Start("vsjitdebugger.exe", arguments);
            }
            catch (Exception e)
            {
                // The message shows the full command line and the exception text.
                MessageBox.Show(this, string.Format("Failed to start the debugger with command '{0} {1}'{2}{2}{3}", "vsjitdebugger.exe", arguments, Environment.NewLine, e));
            }
        }

        private bool CanContactHotline()
        {
            // The hotline command stays disabled while the hotline address setting is empty.
            return (App.Model != null && !string.IsNullOrEmpty(Properties.Settings.Default.CrashHotlineAddress));
        }

        private void OnContactHotline()
        {
            StringBuilder messageBuilder = new StringBuilder();

            // An empty crashed-app name is shown as "[unknown]". The PID is always included.
            messageBuilder.AppendFormat("{0} at {1} is in need of assistance for the following crash in {2} ({3}):", Environment.UserName, Environment.MachineName, string.IsNullOrEmpty(App.Model.CrashedAppName) ? "[unknown]" : App.Model.CrashedAppName, App.Model.CrashedAppPid);
            messageBuilder.AppendLine().AppendLine();
            messageBuilder.AppendFormat("Raw crash data located at {0}", App.Model.RootDirInfo.FullName);

            InstantMessagingService imService = new InstantMessagingService();
            // Sends the message to the configured hotline address with the title "Crash Hotline".
            imService.SendMessage(Properties.Settings.Default.CrashHotlineAddress, "Crash Hotline", messageBuilder.ToString(), null);

            // Try to use the remote debugger if present
            if (File.Exists(App.RemoteDebuggerPath))
            {
                // Starts the remote debugger only if that file exists on disk.
                Process.Start(App.RemoteDebuggerPath);
            }
        }

        private bool CanSubmitReport()
        {
            return (App.Model != null && App.Model.CanSubmitCrashReport());
        }

        private async void OnSubmitReport()
        {
            // The submit runs on the thread pool so the UI stays responsive. The continuation
            // resumes on the UI thread.
            bool success = await Task.Run(() => { return App.Model.SubmitCrashReport(); });

            // Return if the window has been closed
            if (_isClosed)
            {
                return;
            }

            if (success)
            {
                var dialog = new ReportDoneDialog()
                {
                    Owner = this,
                    JiraKey = App.Model.JiraKey,
                    JiraVerb = App.Model.JiraVerb,
                    JiraUrl = App.Model.JiraUrl,
                    NotifiedUser = App.Model.NotifiedUser,
                    NotifiedUserName = App.Model.NotifiedUserName,
                    NotifiedEmail = App.Model.NotifiedEmail
                };
                // The done dialog is modal, so code after it runs only once the dialog is
                // dismissed.
                dialog.ShowDialog();

                // Return if the window has been closed
                if (_isClosed)
                {
                    // The window may have closed while the modal dialog was open, so _isClosed is
                    // checked again before calling Close.
                    return;
                }

                // Close the main window since the user can't to much else really
                Close();
            }
            else
            {
                // On failure the window stays open and shows the model's Response text, so the
                // user can retry.
                MessageBox.Show(this, string.Format("An error has occurred while communicating with the Crash Service Host:{0}{0}{1}", Environment.NewLine, App.Model.Response), "Failed to submit crash report", MessageBoxButton.OK, MessageBoxImage.Hand);
            }
        }

        private void OnCancel()
        {
            // Closing raises OnClosing, which may ask for confirmation and auto-submit.
            Close();
        }
    }
}
