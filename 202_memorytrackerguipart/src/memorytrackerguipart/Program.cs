/*
 * Starts the memory tracker GUI. It builds the application object and copies four tracking
 * options, each defaulting to true, into memorytracker.Options. It then reads the config path,
 * port and an optional initial snapshot from the arguments, parses the domain memory
 * configuration, and runs the MemoryTracker form with those values. Any argument or configuration
 * error shows a dialog and exits before the form is created.
 */
using System;
using System.Drawing.Drawing2D;
using System.IO;
using System.IO.Compression;
using System.Runtime;
using System.Windows.Forms;

using RENNOTIX.Tools.G2Utility;

namespace memorytrackerguipart
{
    internal static class Program
    {
        const bool INITIALIZE_TRACE_SINK = true;
        const bool RUNNING_FROM_PLUGIN = true;

        [STAThread]
        static void Main(string[] originalArgs)
        {
            G2Application application = new G2Application(
                originalArgs,
                "Code-Core",
                false, false, false
            );

            // Both calls must come before any window is created; SetCompatibleTextRenderingDefault
            // throws once a window exists.
            Application.EnableVisualStyles();
            Application.SetCompatibleTextRenderingDefault(false);
            memorytracker.Options.TrackAllocationState = application.GetApplicationOptionBool("TrackAllocationState", true);
            memorytracker.Options.TrackAllocationScopes = application.GetApplicationOptionBool("TrackAllocationScopes", true);
            memorytracker.Options.TrackAllocationHistory = application.GetApplicationOptionBool("TrackAllocationHistory", true);
            memorytracker.Options.TrackResourceMemory = application.GetApplicationOptionBool("TrackResourceMemory", true);

            // These defaults hold unless -p or -c overrides them; a null snapshot means none was
            // given.
            int port = 15400;
            string initialSnapshot = null;
            string configPath = Path.Combine(ProjectPath.Path, "DomainMemoryConfig.txt");

            // Simple GetOpt
            for (int argIndex = 0; argIndex < application.Args.Length; argIndex++)
            {
                // Only arguments of exactly two characters starting with '-' are switches, so "-p
                // 16000" sets the port while "-port" is taken as the snapshot path.
                if (application.Args[argIndex].Length == 2 && application.Args[argIndex][0] == '-')
                {

                    // Every switch needs a following value; an unrecognized letter is still
                    // accepted and its value silently skipped.
                    if (argIndex + 1 >= application.Args.Length)
                    {
                        RENNOTIX.Tools.UserDialog.Dialog.ShowError(String.Format("Expecting value after switch argument {0}.", application.Args[argIndex]));
                        return;
                    }

                    switch (application.Args[argIndex][1])
                    {
                    case 'c':
                        configPath = application.Args[argIndex + 1];
                        break;
                    case 'p':
                        if (!int.TryParse(application.Args[argIndex + 1], out port))
                        {
                            RENNOTIX.Tools.UserDialog.Dialog.ShowError(String.Format("'{0}' is not a valid port number.", application.Args[argIndex + 1]));
                            return;
                        }
                        break;
                    }

                    ++argIndex;
                }
                else
                {
                    // A second positional argument aborts startup instead of replacing the first.
                    if (initialSnapshot != null)
                    {
                        RENNOTIX.Tools.UserDialog.Dialog.ShowError("Only one initial snapshot can be specified on the command-line.");
                        return;
                    }

                    initialSnapshot = application.Args[argIndex];
                }
            }

            memorytracker.DomainStatistics domStat = new memorytracker.DomainStatistics();
            // Only IOException and FormatException from parsing become a dialog and exit; other
            // exceptions propagate out of Main.
            try
            {
                domStat.ParseConfiguration(configPath);
            }
            catch (IOException ex)
            {
                ShowError(configPath, ex);
                return;
            }
            catch (FormatException ex)
            {
                ShowError(configPath, ex);
                return;
            }

            // Run blocks until the form closes.
            Application.Run(new MemoryTracker(domStat, port, initialSnapshot));
        }

        static void ShowError(string configurationName, Exception e)
        {
            // Formatting the exception through {1} embeds its ToString, so the dialog shows the
            // type, message and stack trace.
            string errmsg = String.Format("Unable to parse config: {0}:\n" +
                        "Exception while parsing configuration!\n" +
                        "Exception:\n" +
                        "{1}", configurationName, e);
            RENNOTIX.Tools.UserDialog.Dialog.ShowError(errmsg);
        }
    }
}
