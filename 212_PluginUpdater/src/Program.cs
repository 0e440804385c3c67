/*
 * Command-line entry point. It picks an output printer, parses a command, loads every plugin
 * description listed in the settings file next to the executable, and runs updateall, update
 * <application> or print. Settings are loaded before any command runs, so each PluginInfo already
 * has its installation status and file lists. Output is flushed once at the end, and failures end
 * the process with exit code 1.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Xml;
using RENNOTIX.Tools.G2Utility;
using System.IO;

namespace PluginUpdater
{
    /// <summary>
    /// Output sink shared by Program and every PluginInfo. Callers send lines during the run and
    /// call Flush once at the end, which the buffering dialog printer needs to show anything.
    /// </summary>
    interface IPrinter
    {
        void Print(string line);
        void PrintError(string line);
        void Flush();
        void SetVerbosity(bool enable);
        void PrintIfVerbose(string line);
    }

    class Program
    {
        /// <summary>
        /// Filled by LoadConfiguration in the order of the &lt;PluginInclude&gt; entries.
        /// </summary>
        static readonly List<PluginInfo> pluginInfos = new List<PluginInfo>();
        static IPrinter printer;

        static int Main(string[] args)
        {
            var g2 = new G2Application(args, "Code-Tools", false);
            
            // The dialog printer is the default. -console replaces it before verbosity is set, so
            // -verbose applies to whichever printer is used.
            printer = new MessageBoxPrinter();

            if (g2.Args.Contains("-console")) {
                printer = new ConsolePrinter();
            }

            if (g2.Args.Contains("-verbose")) {
                printer.SetVerbosity(true);
            }

            // Help is handled before the configuration is read, so it works even without a valid
            // settings file.
            if (g2.Args.Contains("-?") || g2.Args.Contains("-help")) {
                printer.Print("");
                printer.Print("Usage: PluginUpdater {flags} [<command>] {flags}");
                printer.Print("where <command> can be:");
                printer.Print("   updateall : Update the plugins for all installed applications. This the default command if no command is given.");
                printer.Print("   update <application> : Update only <application>");
                printer.Print("   print : Print list of all applications and their installation status.");
                printer.Print("and flags can be:");
                printer.Print("   -console : Send output to the console. If not given output will be shown as a MessageBox.");
                printer.Print("   -? or -help: Print this message");
                printer.Print("   -verbose : Prints verbose info about files copied/deleted.");
                printer.Print("");
                printer.Flush();
                return 0;
            }

            string command = "updateall";
            string parameter = "";

            // The first argument not starting with "-" is the command, and the next argument,
            // whatever it is, is its parameter. Example: "-console update MyApp -verbose" gives
            // command "update" and parameter "MyApp", while "update -verbose" gives parameter
            // "-verbose".
            for (int i=0; i<g2.Args.Length; i++) {
                if (!g2.Args[i].StartsWith("-")) {
                    command = g2.Args[i];
                    parameter = (i+1 < g2.Args.Length ? g2.Args[i+1] : "");
                    break;
                }
            }

            // Ends the process on a missing include or malformed XML before any command runs.
            LoadConfiguration("PluginUpdater.Settings.xml");

            if (command == "updateall") {
                UpdateAllPlugins();
            } else if (command == "update") {
                if (parameter == "") {
                    printer.PrintError("Error: No application name given to command.");
                    return 1;
                } else {
                    UpdatePlugin(parameter);
                }
            } else if (command == "print") {
                PrintApplicationList();
            } else {
                printer.PrintError("Error: Invalid command.");
                return 1;
            }

            printer.Flush();
            return 0;
        }

        /// <summary>
        /// The settings file and any relative href values are resolved against the executable's
        /// folder, not the working directory.
        /// </summary>
        private static void LoadConfiguration(string configFile)
        {
            var rootDir = Path.GetDirectoryName(Assembly.GetEntryAssembly().Location);
            configFile = Path.Combine(rootDir, configFile);

            try
            {
                using (FileStream configFileStream = new FileStream(configFile, FileMode.Open, FileAccess.Read))
                {
                    var document = new XmlDocument();
                    document.Load(configFileStream);

                    // Each <PluginInclude> names one plugin XML file through its href attribute
                    // and becomes one PluginInfo.
                    var pluginNodes = document.SelectNodes("Settings/PluginInclude");
                    foreach (XmlNode pluginNode in pluginNodes)
                    {
                        var filename = pluginNode.Attributes.GetNamedItem("href").InnerText;
                        if (!Path.IsPathRooted(filename))
                            filename = Path.Combine(rootDir, filename); //relative

                        if (!File.Exists(filename))
                        {
                            // Reported through the printer, so in dialog mode this
                            // message is shown too.
                            printer.PrintError("Could not find config file " + filename);
                            Environment.Exit(1);
                        }

                        var pluginInfo = new PluginInfo(printer);
                        pluginInfo.Load(filename);
                        pluginInfos.Add(pluginInfo);
                    }
                }

            }
            catch (XmlException e)
            {
                printer.PrintError("Malformed XML detected while loading main config file :'" + configFile + "' : " + e.Message);
                Environment.Exit(1);
            }
        }

        /// <summary>
        /// Every plugin is attempted even after one fails; the process exits with 1 afterwards,
        /// after flushing the output.
        /// </summary>
        static void UpdateAllPlugins()
        {
            bool success = true;
            foreach (var pluginInfo in pluginInfos)
            {
                if (!pluginInfo.PerformUpdate())
                    success = false;
            }

            if (!success)
            {
                printer.Flush();
                Environment.Exit(1);
            }
        }

        /// <summary>
        /// Uses the first plugin whose name equals the argument exactly, with case-sensitive
        /// matching; an unknown name exits with code 1.
        /// </summary>
        static void UpdatePlugin(string applicationName)
        {
            foreach (var pluginInfo in pluginInfos)
            {
                if (pluginInfo.ApplicationName == applicationName)
                {
                    if (!pluginInfo.PerformUpdate())
                    {
                        printer.Flush();
                        Environment.Exit(1);
                    }

                    return;
                }
            }
            printer.PrintError("Unknown application name: " + applicationName);
            Environment.Exit(1);
        }

        /// <summary>
        /// Shows the status computed while loading; nothing is checked again here.
        /// </summary>
        static void PrintApplicationList()
        {
            foreach (var pluginInfo in pluginInfos)
            {
                printer.Print("* " + pluginInfo.ApplicationName + " : " + 
                    (pluginInfo.IsInstalled() ? "Installed" : "Not Installed"));
            }
        }
    }
}
