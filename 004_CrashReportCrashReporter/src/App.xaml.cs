/*
 * Runs the crash reporter's WPF startup: it configures logging, turns the command line into a
 * shared static CrashReporterModel, picks the first window and starts a background purge of old
 * crash folders. OnStartup fixes the order: logging is set up first, then Current is set, then
 * ParseArguments builds Model, and only when that returns None does it choose the window and run
 * the cleanup, both of which read Model. Unhandled exceptions from the dispatcher or the AppDomain
 * are logged as fatal and end the process with exit code 0xDEAD.
 */
using CrashReport.CrashService;
using Eidos.BaseDotnetExtentions;
using RENNOTIX.Tools.Base;
using RENNOTIX.Tools.G2Utility;
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using System.Windows;

namespace CrashReport.CrashReporter
{
    public partial class App : Application
    {
        public static App Current { get; private set; }
        /// <summary>
        /// Stays null until ParseArguments succeeds, so code reached after a failed parse must not
        /// read it.
        /// </summary>
        public static CrashReporterModel Model { get; private set; }

        public static string RemoteDebuggerPath
        {
            get
            {
                // With no valid project path the result is an empty string; otherwise the relative
                // path from the settings is joined onto the project path.
                if (!ProjectPath.IsValid) return string.Empty;
                return Path.Combine(ProjectPath.Path, CrashReport.CrashReporter.Properties.Settings.Default.RemoteDebuggerPath);
            }
        }

        /// <summary>
        /// Cast to int and used as the process exit code: Usage is positive, failures are negative.
        /// None and Completed share the value 0, so they compare equal.
        /// </summary>
        public enum ShutdownCode
        {
            Usage = 1,
            None = 0,
            UnknownArgument = -1,
            MissingArgument = -2,
            MissingCrashDir = -3,
            MissingCrashData = -4,
            BadCrashData = -5,
            NoCrashingApp = -6,
            CrashReportFailed = -7,
            CrashDataFailed = -8,
            CrashDataTimeout = -9,
            SubmitCrashFailed = -10,
            Completed = 0
        }

        /// <summary>
        /// Registered in the constructor, before OnStartup runs, so failures during argument
        /// parsing and window creation are also caught.
        /// </summary>
        public App()
        {
            // Catch any unhandled exception that reaches the WPF's Dispatcher
            Dispatcher.UnhandledException += (sender, args) => {
                            HandleException(args.Exception);
            };

            // Catch any unhandled exception that reaches the AppDomain
            AppDomain.CurrentDomain.UnhandledException += (sender, args) => {
                            // If the thrown object is not an Exception, the 'as' cast yields null,
                            // and that null is what HandleException receives.
                            HandleException(args.ExceptionObject as Exception);
            };
        }

        internal void Shutdown(ShutdownCode rc)
        {
            Shutdown((int)rc);
        }

        protected override void OnStartup(StartupEventArgs e)
        {
            base.OnStartup(e);

            LogManager.Instance.InternalLogsEnabled = false;

            // Configure CrashReporter's failure mail recipient
            string mailRecipient = string.Join(",", CrashReport.CrashReporter.Properties.Settings.Default.FailureEmailAddress.Cast<string>());
            // The setting is a collection that is joined with commas, so two entries become one
            // comma-separated string. An empty collection gives an empty string, and the property
            // is then left unset.
            if (!string.IsNullOrEmpty(mailRecipient))
                LogManager.Instance.SetProperty("FailureMailRecipient", mailRecipient);

            // A relative FileInfo path resolves against the current working directory, not against
            // the executable's folder.
            LogManager.ConfigureFromXMLFile(new FileInfo(@"DawnToolsLogConfig.xml"));

            this.Log().Info(() =>
            {
                string version = VersionHelper.GetFullVersionString();
                if (string.IsNullOrEmpty(version)) version = "<unknown version>";

                var builder = new StringBuilder();

                return builder
                    .Append("---- App Information ----")
                    .AppendFormat("\n\t* Version : {0}", version)
                    .AppendFormat("\n\t* UserName: {0}", Environment.UserName)
                    .AppendFormat("\n\t* Machine : {0}", Environment.MachineName)
                    .AppendFormat("\n\t* CMD     : {0}", Environment.CommandLine)
                    .ToString();
            });

            Current = this;

            // Any result other than None, including Usage from /? or /help, prints the usage text
            // and exits with that code. The return keeps the code below from reading Model, which
            // may still be null.
            ShutdownCode rc = ParseArguments(e.Args);
            if (rc != ShutdownCode.None)
            {
                PrintUsage();
                Shutdown(rc);
                return;
            }

            // If the user is on the disk full window, don't start the regular one.
            if (Model?.IsDiskFull ?? false)
            {
                // The disk-full flag comes from the /diskfull switch that ParseArguments stored in
                // the model.
                this.StartupUri = new Uri("DiskFullWindow.xaml", UriKind.RelativeOrAbsolute);
            }
            else
            {
                this.StartupUri = new Uri("MainWindow.xaml", UriKind.RelativeOrAbsolute);
            }

            // Passes the parent of the model's root directory, so sibling crash folders are the
            // candidates for deletion. CleanupOldData handles a null or missing directory itself.
            CleanupOldData(Model.RootDirInfo.Parent);
        }

        private void HandleException(Exception ex)
        {
            this.Log().Fatal(new SendCrashMailTriggerException(ex), "Unhandled exception in CrashReporter ({0})", VersionHelper.GetFullVersionString());
            // Environment.Exit ends the process at once with code 0xDEAD (57005), without the
            // usual WPF shutdown.
            Environment.Exit(0xDEAD);
        }

        /// <summary>
        /// Returns the first failure it meets. Switches are matched case-insensitively after the
        /// leading slash is removed. Every argument without a slash is taken as the crash
        /// directory, and a later one replaces an earlier one.
        /// </summary>
        private ShutdownCode ParseArguments(string[] args)
        {
            if (args.Length == 0)
            {
                this.Log().Fatal(new SendCrashMailTriggerException(), "Invalid number of arguments!");
                return ShutdownCode.MissingArgument;
            }

            string crashedAppTitle = string.Empty;
            int crashedAppPID = -1;

            bool noPrompt = false;
            bool diskFull = false;

            DirectoryInfo crashDir = null;

            for (int crtArg = 0; crtArg < args.Length; ++crtArg)
            {
                string switchOrDir = args[crtArg];
                if (switchOrDir.StartsWith("/", StringComparison.InvariantCulture))
                {
                    string swch = switchOrDir.Substring(1).ToLower();
                    switch (swch)
                    {
                        case "noprompt":
                            noPrompt = true;
                            break;
                        case "diskfull":
                            diskFull = true;
                            break;
                        case "appname":
                            // The bounds check comes before reading the value. The ++crtArg then
                            // steps past that value so the loop does not treat it as a directory.
                            if (crtArg + 1 >= args.Length)
                            {
                                this.Log().Error(new SendCrashMailTriggerException(), @"Expected crashed application's name after '{0}' switch.", switchOrDir);
                                return ShutdownCode.MissingArgument;
                            }
                            crashedAppTitle = args[++crtArg];
                            break;
                        case "apppid":
                            if (crtArg + 1 >= args.Length)
                            {
                                this.Log().Error(new SendCrashMailTriggerException(), @"Expected crashed application's Process ID (PID) after '{0}' switch.", switchOrDir);
                                return ShutdownCode.MissingArgument;
                            }
                            string pid = args[++crtArg];
                            // A bad PID is only logged, and parsing goes on. TryParse sets
                            // crashedAppPID to 0 on failure, so the model gets 0 rather than the
                            // default -1.
                            if (!int.TryParse(pid, out crashedAppPID))
                            {
                                this.Log().Error(new SendCrashMailTriggerException(), @"Invalid crashed application's PID '{0}'.", pid);
                            }
                            break;

                        case "?": case "help":
                            // Help returns at once, so any arguments after it are ignored.
                            return ShutdownCode.Usage;

                        default:
                            this.Log().Error(new SendCrashMailTriggerException(), @"Unknown argument '{0}'.", switchOrDir);
                            return ShutdownCode.UnknownArgument;
                    }
                }
                else
                {
                    try
                    {
                        // Only malformed paths fail here, because the DirectoryInfo constructor
                        // does not touch the disk. Whether the folder exists is checked later.
                        crashDir = new DirectoryInfo(switchOrDir);
                    }
                    catch (Exception e)
                    {
                        this.Log().Error(new SendCrashMailTriggerException(e), @"Invalid crash directory '{0}'", switchOrDir);
                        return ShutdownCode.MissingCrashDir;
                    }
                }
            }

            // In Disk Full scenario, we won't have a crash directory.
            if (!diskFull)
            {
                // At this point we must have the crash directory, or bail out
                if (crashDir == null)
                {
                    this.Log().Error(new SendCrashMailTriggerException(), @"Unspecified crash directory");
                    return ShutdownCode.MissingCrashDir;
                }

                // This check is skipped with /diskfull, so in that mode crashDir may be null or
                // missing when the model is built.
                if (!crashDir.Exists)
                {
                    this.Log().Error(new SendCrashMailTriggerException(), @"Crash directory '{0}' does not exist.", crashDir.FullName);
                    return ShutdownCode.MissingCrashDir;
                }
            }

            // The model is created only after every check has passed, so Model is never set to a
            // half-validated state.
            Model = new CrashReporterModel(new MessageBoxService(), crashDir, crashedAppTitle, crashedAppPID, noPrompt, diskFull);

            this.Log().Info(@"Crashed App Title: {0}", Model.CrashedAppTitle);
            return ShutdownCode.None;
        }

        private static void PrintUsage()
        {
            Console.WriteLine();
            Console.WriteLine(@"This tool will report and publish the crash information to the Crash Service Host.");
            Console.WriteLine();
            Console.WriteLine(@"CRASHREPORTER crashdir [/noprompt] [/diskfull] [/appname name] [/apppid pid]");
            Console.WriteLine();
            Console.WriteLine(@"  crashdir           The directory in which to find the crash data. (.json, .ready, etc)");
            Console.WriteLine(@"  /noprompt          When specified, CrashReporter will not display any UI elements on screen. [OPTIONAL]");
            Console.WriteLine(@"  /diskfull          When specified, CrashReporter will display a specific disk full UI instead of the traditional one. [OPTIONAL]");
            Console.WriteLine(@"  /appname           The crashed application's name. [OPTIONAL]");
            Console.WriteLine(@"  /apppid            The crashed application's Process ID (PID) [OPTIONAL]");
        }

        private void CleanupOldData(DirectoryInfo dirInfo)
        {
            if (Debugger.IsAttached)
            {
                // This allows debug mode to purge if it's attached.
                dirInfo = new DirectoryInfo(Path.Combine(Path.GetTempPath(), "DawnCrashes"));
            }

            if (dirInfo == null || !dirInfo.Exists)
            {
                this.Log().Warn(@"Cannot clean-up old crash data because the specified directory is null or does not exist");
                return;
            }

            // The age limit comes from the settings. With a 7-day threshold, a folder created 8
            // days ago is deleted and one created 6 days ago is kept.
            TimeSpan ageThreshold = CrashReport.CrashReporter.Properties.Settings.Default.OldDataCleanupAgeThreshold;
            this.Log().Info(@"Cleaning-up old crash data in '{0}' that is older than {1} day(s)", dirInfo.FullName, ageThreshold.TotalDays);
            // We don't need the clean-up to be synchronous. 
            Task.Run(() =>
            {
                // The task is not awaited, so OnStartup returns before the purge finishes. An
                // exception from GetDirectories or Delete ends the task without reaching this
                // method.
                foreach (DirectoryInfo subDir in dirInfo.GetDirectories())
                {
                    // Compares local creation time, not last-write time, so a folder that was
                    // written to recently can still be removed.
                    if (DateTime.Now - subDir.CreationTime > ageThreshold)
                    {
                        subDir.Delete(recursive: true);
                    }
                }
            });
        }
    }
}
