/*
 * Runs an engine build on a networked Orbis dev kit by driving the SDK's orbis-ctrl tool, and
 * watches the run through the kit console and a TraceSink listener. TryRunInternal switches the
 * working directory and calls Run, then kills the runners and the engine on the kit and reboots
 * the kit. Run registers the kit, sets the file-serving root, maps a drive and starts the console.
 * It then installs and spawns the package and polls trace messages until the scene is ready and
 * has run on. Console lines set crash and core-dump flags, which Run reads afterwards to decide
 * whether the external parser reads a dump.
 */
namespace G2Tester
{
    using RENNOTIX.Tools.G2Utility;
    using System;
    using System.Linq;
    using System.Net;
    using System.IO;
    using System.Text.RegularExpressions;
    using System.Threading;
    using RENNOTIX.Tools.TraceViewer;
    using System.Windows.Forms;
    using RENNOTIX.G2.G2Tester;

    internal sealed class G2EngineSushiTestOrbis : G2EngineTestBase
    {
        /// <summary>
        /// Folder holding orbis-ctrl, the tool that each kit command in this class runs with a verb
        /// such as add, fsroot, pkg-install or spawn-app.
        /// </summary>
        private const string ORBIS_SDK_PATH = "C:/Program Files (x86)/SCE/ORBIS/Tools/Target Manager Server/bin/";

        /// <summary>
        /// Local path of the crash's core dump, built by handleConsoleOutput from a notifyAppCrash
        /// console line; it stays empty until such a line matches, and PrintCoreDump refuses to run
        /// while it is empty.
        /// </summary>
        private string coreDumpPath = string.Empty;
        private readonly string dumpParserPath = string.Empty;
        /// <summary>
        /// Drive letter through which the kit's files are reached locally; mapDriveTo overwrites it
        /// with "o", or with an empty string when orbis-ctrl cannot be started, which also makes
        /// PrintCoreDump refuse.
        /// </summary>
        private string localMountPoint = "o";

        /// <summary>
        /// Holds the most recent orbis-ctrl command, and each uninstall, install, spawn or reboot
        /// replaces it; after a full Run it is the spawn-app runner, which TryRunInternal kills.
        /// </summary>
        private Runner kitRunner;
        private Runner consoleRunner;
        private Runner procKiller;

        private bool deploy = true;
        private readonly string orbisIp;
        /// <summary>
        /// Group 1 captures the dump folder inside coredumpPath={...}, ending in a slash; group 2
        /// captures the file name ending in orbisdmp inside coreFileName={...}.
        /// </summary>
        private readonly Regex rxExtractCoreDumpPath = new Regex(@"notifyAppCrash\(\).+coredumpPath=\{(.+/)\}.+coreFileName=\{(.+orbisdmp)\}",
                                                 RegexOptions.Compiled | RegexOptions.IgnoreCase | RegexOptions.Multiline);

        /// <summary>
        /// These flags are set by handleConsoleOutput and HandleRemoteEngineOutput and read by the
        /// polling loops in test and awaitCrashDump; nothing in this class resets them, so they
        /// carry over if one instance runs twice.
        /// </summary>
        private bool coreDumpCompleted;
        private bool coreDumpInProgress;
        /// <summary>
        /// Set when the title is spawned and used as the base of the load timeout; test later
        /// reuses it as the deadline of the run-on phase.
        /// </summary>
        private DateTime startTime;
        private bool engineHasCrashed;
        private bool sceneReadyForGameStart;
        private bool traceConnectionLost;

        /// <summary>
        /// orbisIp is the kit address passed to the orbis-ctrl commands, dumpParserPath is the
        /// executable PrintCoreDump runs, and deploy false skips uninstall and install so the
        /// package already on the kit is spawned.
        /// </summary>
        public G2EngineSushiTestOrbis(string commandLineArguments,
            string appPath,
            ResourceID sceneId,
            string runtimefolder,
            uint? buildId,
            bool doMemTracking,
            bool doCheckpointCycle,
            int timeOut,
            string orbisIp,
            string dumpParserPath,
            bool deploy = true) 
            : base(commandLineArguments, appPath, sceneId, TargetPlatformID.PC, buildId, doMemTracking, runtimefolder, doCheckpointCycle, timeOut)
        {
            this.orbisIp = orbisIp;
            this.dumpParserPath = dumpParserPath;
            this.deploy = deploy;
        }

        /// <summary>
        /// Returns false with a specific errorMessage on the early checks. When Printer reports
        /// errors after the run, it returns the generic failed text, with Run's message as
        /// errorDetails.
        /// </summary>
        protected override bool TryRunInternal(out string errorMessage, out string errorDetails)
        {
            errorMessage = null;
            errorDetails = null;

            var errors = string.Empty;
            try
            {
                // The final result is read from Printer's error state, so errors left from earlier
                // steps would be blamed on this run; the test refuses to start instead.
                if (Printer.HasErrors)
                {
                    errorMessage = "Unable to start, errors had already occurred.";
                    return false;
                }

                Printer.PrintLine("Testing Orbis");

                this.KillG2Processes();

                if (Printer.HasErrors)
                {
                    errorMessage = "KillG2Processes failed.";
                    return false;
                }


                var currentFolder = Directory.GetCurrentDirectory();
                if (String.IsNullOrEmpty(ApplicationPath))
                {
                    errorMessage = "Applicationpath was null or empty";
                    return false;
                }
                
                // GetDirectoryName gives null for a root path such as C:\, so that case is
                // rejected as well.
                var appPath = System.IO.Path.GetDirectoryName(ApplicationPath);
                if (appPath == null)
                {
                    errorMessage = "Applicationpath was null or empty";
                    return false;
                }

                // Run executes with the parent folder of ApplicationPath as working directory; the
                // previous folder is restored only after the kit has been rebooted.
                Directory.SetCurrentDirectory(appPath);

                // errors receives Run's own failure text, and it becomes errorDetails only when
                // the test ends as failed.
                this.Run(out errors);

                Printer.PrintLine("Kill Orbis runners");

                // kitRunner is null when Run returned before any uninstall, install or spawn
                // command, and consoleRunner is null when Run stopped before starting the console.
                if (this.kitRunner != null)
                {
                    this.kitRunner.ExitedReceived -= this.processExited;
                    this.kitRunner.Kill();
                }
                if (this.consoleRunner != null)
                    this.consoleRunner.Kill();

                this.killRunningProcess();

                // Gives the pkill command, which killRunningProcess does not wait for, two seconds
                // before the reboot is issued.
                System.Threading.Thread.Sleep(2000);

                Printer.PrintLine("Will restart kit");
                this.restartKit();

                Directory.SetCurrentDirectory(currentFolder);
                this.KillG2Processes();
            }
            catch (RENNOTIX.ToolsBase.Model.ConsoleAutomation.TargetException e)
            {
                Printer.PrintError("Exception Thrown. Aborting execution.\n" + e.Message);
            }

            if (Printer.HasErrors)
            {
                errorMessage = "TEST COMPLETE: FAILED";
                errorDetails = errors;
                Printer.PrintLine(errorMessage);
                return false;
            }

            Printer.PrintLine("TEST COMPLETE: SUCCESS");
            return true;
        }

        /// <summary>
        /// Runs the dump parser on the core dump plus engine.map, or engine.elf when no map exists
        /// in ApplicationPath, and polls every 200 ms until it exits; true only for exit code 0.
        /// </summary>
        private bool PrintCoreDump()
        {
            // The path comes from a crash line and the mount letter from mapDriveTo; without
            // either, the dump cannot be reached through the mapped drive.
            if (String.IsNullOrEmpty(coreDumpPath) || String.IsNullOrEmpty(localMountPoint))
            {
                Printer.PrintError("No local mountpoint/core dump path");
                return false;
            }

            if (!File.Exists(coreDumpPath))
            {
                Printer.PrintError("Core dump does not exist in {0}", coreDumpPath);
                return false;
            }
            Printer.PrintError("Fetching call stack");

            // The chosen name is a format string whose {0} is replaced by ApplicationPath, e.g.
            // <ApplicationPath>\engine.elf when engine.map is absent.
            var mapFile = File.Exists(ApplicationPath + "\\engine.map")
                              ? "{0}\\engine.map"
                              : "{0}\\engine.elf";

            var r = String.Format(mapFile, ApplicationPath);

            var runner = new Runner(dumpParserPath,
                                    string.Format("{0} {1}", coreDumpPath, r),
                                    "");
            
            runner.Execute();

            while (!runner.HasExited)
                System.Threading.Thread.Sleep(200);

            return runner.ExitCode == 0;
        }


        /// <summary>
        /// Drives one session on the kit. Only the fsroot and dump-parse failures set errorMessage;
        /// the other early exits just print an error, so TryRunInternal judges the run by Printer's
        /// state.
        /// </summary>
        private void Run(out string errorMessage)
        {
            errorMessage = String.Empty;

            // A failed add is only printed; the run goes on to fsroot, whose exit code decides
            // whether setup continues.
            this.addTarget(this.orbisIp);

            // Unlike addTarget and mapDriveTo, a failure here stops Run.
            if (!this.setFSRoot(this.ApplicationPath, this.orbisIp))
            {
                errorMessage = "Failed to set file-serving rootdir";
                Printer.PrintError("Failed to set FS root");
                return;
            }

            this.localMountPoint = this.mapDriveTo();
            var path = Application.StartupPath;

            if (!File.Exists(path + "\\TraceSink.exe"))
            {
                Printer.PrintLine(path + "\\TraceSink.exe");
                Printer.PrintLine("Could not find a TraceSink. Will not print output.");
            }
            else
            {
                var tracesink = new Runner(path + "\\TraceSink.exe", "", "(TS)");
                tracesink.Execute();
                // Three seconds for TraceSink to start before the console and the title are
                // launched.
                System.Threading.Thread.Sleep(3000);
            }

            // The console is opened before install and spawn, so crash and core-dump lines from
            // this launch reach handleConsoleOutput.
            this.runKitConsole();
            
            // Only the first *.pkg, in GetFiles order, supplies the title ID; when deploy is set,
            // every package is installed.
            var packages = Directory.GetFiles(ApplicationPath, "*.pkg");

            if (packages.Length < 1)
            {
                Printer.PrintError("No packagages found in app path");
                return;
            }

            //Extract title ID from package
            var fileInfo = new FileInfo(packages[0]).Name;
            // Keeps the text between the first '-' and the next '_': for
            // AB1234-CDEF00001_00-NAME.pkg the result is CDEF00001. Without a '-', IndexOf gives
            // -1 and the cut starts at 0; without a later '_', Substring(0, -1) throws
            // ArgumentOutOfRangeException.
            fileInfo = fileInfo.Substring(fileInfo.IndexOf('-') + 1);
            fileInfo = fileInfo.Substring(0, fileInfo.IndexOf('_'));

            var titleId = fileInfo;

            // Empty when '_' comes right after the cut point, e.g. for A-_B.pkg.
            if (String.IsNullOrEmpty(titleId))
            {
                Printer.PrintError("Title ID is not set");
                return;
            }

            if (deploy)
            {
                // Uninstall failures are only printed, so installation goes ahead either way.
                this.uninstallOldPKG(titleId);
                // Any stops at the first package whose install fails, so later packages are not
                // installed and Run returns before spawning.
                if (packages.Any(pkg => !this.deployToKit(pkg)))
                    return;
            }

            // spawn-app is not waited for; startTime marks the launch, and test measures its load
            // timeout from there.
            this.runOnKit(titleId);
            this.startTime = DateTime.UtcNow;

            // TimeOut is in milliseconds, since test adds it with AddMilliseconds; test returns
            // early on a crash or a lost trace connection.
            this.test(this.TimeOut);

            // Two seconds for late console lines, such as the start of a core dump, to arrive
            // before the dump state is checked.
            System.Threading.Thread.Sleep(2000);

            // Waits up to 500 seconds, but only once a progress line has been seen; a completed
            // dump is then parsed, and one still being written is only reported.
            awaitCrashDump(500);
            if (coreDumpCompleted)
            {
                if (!PrintCoreDump())
                {
                    Printer.PrintError("Failed to parse core dump");
                    errorMessage = "Failed to parse core dump";
                    return;
                }
            }
            else if (coreDumpInProgress)
            {
                Printer.PrintLine("Crash dump did not finish in time.");
            }
        }

        /// <summary>
        /// Reboots the kit and blocks until orbis-ctrl exits, pumping Windows Forms messages every
        /// 100 ms; the exit code does not affect the result.
        /// </summary>
        private void restartKit()
        {
            var args = String.Format("reboot {0}", orbisIp);
            Printer.PrintLine(args);
            this.kitRunner = new Runner(ORBIS_SDK_PATH + "orbis-ctrl.exe", 
                             args,
                             "kit restart:");

            kitRunner.Execute();
            do
            {
                Thread.Sleep(100);
                Application.DoEvents();
            } 
            while (!kitRunner.HasExited);
        }

        /// <summary>
        /// Installs one package and blocks until orbis-ctrl exits; it returns false, with an error
        /// printed, if the command cannot be started or exits non-zero. The format's index order
        /// gives pkg-install &lt;pkg&gt; &lt;ip&gt;.
        /// </summary>
        private bool deployToKit(string pkg)
        {
            var args = String.Format("pkg-install {1} {0}",orbisIp, pkg);
            Printer.PrintLine(args);
            this.kitRunner = new Runner(ORBIS_SDK_PATH + "orbis-ctrl.exe",
                             args,
                             "(Deploying):");

            
            if (!kitRunner.Execute())
            {
                Printer.PrintError("Could not connect and run on " + orbisIp);
                return false;
            }

            do
            {
                Thread.Sleep(100);
                Application.DoEvents();
            } 
            while (!kitRunner.HasExited);

            if(kitRunner.ExitCode != 0)
            {
                Printer.PrintError("Failed deploying build!");
                return false;
            }

            return true;
        }

        /// <summary>
        /// Uninstalls the title with /type:all before installation; every failure is only printed
        /// with PrintLine and returns, so it never stops the caller.
        /// </summary>
        private void uninstallOldPKG(string titleId)
        {
            Printer.PrintLine("Trying to uninstall old pkgs (titleId: {0}", titleId);

            var args = String.Format("pkg-uninstall {0} /type:all {1}", titleId,orbisIp);
            Printer.PrintLine(args);
            this.kitRunner = new Runner(ORBIS_SDK_PATH + "orbis-ctrl.exe",
                             args,
                             "(Uninstall):");
            


            if (!kitRunner.Execute())
            {
                Printer.PrintLine("Could not connect and run on " + orbisIp);
                return;
            }

            do
            {
                Thread.Sleep(100);
                Application.DoEvents();
            } 
            while (!kitRunner.HasExited);

            if (kitRunner.ExitCode != 0)
            {
                Printer.PrintLine("Failed uninstalling old build!");
                return;
            }

            Printer.PrintLine("Uninstall successful!");
        }

        /// <summary>
        /// Launches the title and returns at once, leaving the runner alive for TryRunInternal to
        /// kill; a failed start is printed as an error, but Run still enters test.
        /// </summary>
        private void runOnKit(string titleId)
        {
            var args = string.Format("spawn-app {0} {1}", titleId,orbisIp);
            Printer.PrintLine(args);
            kitRunner = new Runner(ORBIS_SDK_PATH + "orbis-ctrl.exe",
                             args,
                             "(Package):");

            if (!kitRunner.Execute())
                Printer.PrintError("Could not connect and run on " + orbisIp);
        }

        /// <summary>
        /// Waits only after a core-dump progress line. It spins without sleeping, pumping messages,
        /// until the given seconds pass on the local clock or handleConsoleOutput sets
        /// coreDumpCompleted; a dump that completed earlier ends the loop at once.
        /// </summary>
        private void awaitCrashDump(int seconds)
        {
            if (coreDumpInProgress)
            {
                Printer.PrintLine("Crash dump is being written - waiting {0}s", seconds);
                DateTime end = DateTime.Now.AddSeconds(seconds);
                while (end > DateTime.Now && !coreDumpCompleted)
                {
                    Application.DoEvents();
                }
            }
        }


        /// <summary>
        /// Opens the kit console with output kept off the printer; each line goes to
        /// handleConsoleOutput instead, and the runner lives until TryRunInternal kills it.
        /// </summary>
        private void runKitConsole()
        {
            this.consoleRunner = new Runner(ORBIS_SDK_PATH + "orbis-ctrl.exe",
                                      "console " + orbisIp,
                                      "kit Console:");

            consoleRunner.SuppressOutput = true;
            consoleRunner.OutputReceived += handleConsoleOutput;

            consoleRunner.Execute();
        }



        private void processExited(Runner runner)
        {
            Printer.PrintError(runner.Name + " exited with code " + runner.ExitCode);
        }


        /// <summary>
        /// Polls the TraceSink listener once a second in two phases: first until the scene is ready
        /// or TimeOut ms have passed since startTime, then for a run-on period. Every message goes
        /// to HandleRemoteEngineOutput, pinned ones are not printed, and a crash or a lost trace
        /// connection ends the test at once.
        /// </summary>
        private void test(int wait)
        {
            using (var tracesink = new TraceSinkListener(IPAddress.Loopback))
            {
                // E.g. with TimeOut 60000 the first phase gives up one minute after the spawn; the
                // loop can end on either condition, and the check after it tells which.
                while (startTime.AddMilliseconds(TimeOut) > DateTime.UtcNow && !sceneReadyForGameStart)
                {
                    var messages = tracesink.RetrieveMessages();

                    foreach (var msg in messages)
                    {
                        this.HandleRemoteEngineOutput(msg.Body);

                        if (!msg.IsPinnedMessage)
                            Printer.PrintLine("[{0}] [{2}] {1}", msg.Level, msg.Body, msg.Channel);
                    }

                    if (engineHasCrashed)
                    {
                        Printer.PrintError("\nEngine has crashed.");
                        return;
                    }

                    // The loop exits after this print, because its condition no longer holds.
                    if (sceneReadyForGameStart)
                        Printer.PrintLine("Scene has loaded!");

                    if (traceConnectionLost)
                    {
                        Printer.PrintLine("Tracesink connection is lost. Quitting test. No more usuable output will be produced.");
                        return;
                    }

                    Application.DoEvents();
                    Thread.Sleep(1000);
                }
                if (sceneReadyForGameStart)
                {
                    //G2OrbisProfiler does not need to run another 30seconds
                    startTime = DateTime.UtcNow.AddSeconds(GetType() == typeof(G2OrbisProfiler) ? 1 : 30);

                    while (startTime > DateTime.UtcNow)
                    {
                        var messages = tracesink.RetrieveMessages();

                        foreach (var msg in messages)
                        {
                            this.HandleRemoteEngineOutput(msg.Body);

                            if (!msg.IsPinnedMessage)
                                Printer.PrintLine("[{0}] [{2}] {1}", msg.Level, msg.Body, msg.Channel);
                        }

                        if (engineHasCrashed)
                        {
                            Printer.PrintError("\nEngine has crashed.");
                            return;
                        }

                        if (this.traceConnectionLost)
                        {
                            Printer.PrintLine("Tracesink connection is lost. Quitting test. No more usuable output will be produced.");
                            return;
                        }
                        Application.DoEvents();
                        Thread.Sleep(1000);
                    }
                }
                else
                    Printer.PrintError("\nScene did not load in time.");

                // Printer's error state covers the whole run, including a rendering failure
                // reported by HandleRemoteEngineOutput, not only this method.
                if(!Printer.HasErrors)
                    Printer.PrintLine("Scene ran succesfully in the predestined time.");	

            }
        }

        /// <summary>
        /// Markers are matched on lower-cased text, so case does not matter, and the three
        /// independent checks let one line set several flags.
        /// </summary>
        private void handleConsoleOutput(string s)
        {
            if (s.ToLowerInvariant().Contains("notifyappcrash"))
            {
                // A crash line that the regex does not match is printed but leaves
                // engineHasCrashed false, so test keeps waiting.
                var match = this.rxExtractCoreDumpPath.Match(s);
                if (match.Success)
                {
                    // With group 1 /user/dumps/ and group 2 a.orbisdmp, removing every /user gives
                    // /dumps/, and appending gives /dumps/a.orbisdmp. The result is the current
                    // mount letter, a colon, a backslash, the kit IP, another backslash, then
                    // \dumps\a.orbisdmp.
                    this.coreDumpPath = match.Groups[1].Value.Replace("/user", string.Empty);
                    this.coreDumpPath += match.Groups[2].Value;
                    this.coreDumpPath = string.Format("{0}:\\{1}\\{2}", this.localMountPoint, this.orbisIp, this.coreDumpPath.Replace("/", @"\")); // mapped to 'o'
                    this.engineHasCrashed = true;
                }
                Printer.PrintLine("Console Output: {0}", s);
            }

            if (s.ToLowerInvariant().Contains("coredump complete"))
            {
                this.coreDumpCompleted = true;
                Printer.PrintLine("Console Output: {0}", s);
            }

            if (s.ToLowerInvariant().Contains("coredump progress"))
            {
                Printer.PrintLine("Console Output: {0}", s);
                this.coreDumpInProgress = true;
            }
        }

        /// <summary>
        /// Maps the kit's file system to drive o and returns "o", or returns an empty string if
        /// orbis-ctrl cannot be started; the command is not waited for.
        /// </summary>
        private string mapDriveTo()
        {
            var mapDrive = new Runner(ORBIS_SDK_PATH + "orbis-ctrl.exe",
                                      "map o",
                                      "map drive:") { SuppressOutput = true };

            if (!mapDrive.Execute())
            {
                Printer.PrintError("Did not succeed in mapping drive");
                return string.Empty;
            }

            return "o";
        }

        /// <summary>
        /// Registers the kit with the target manager; a failure to start orbis-ctrl is only
        /// printed.
        /// </summary>
        private void addTarget(string ip)
        {
            var addTarget = new Runner(ORBIS_SDK_PATH + "orbis-ctrl.exe",
                                       "add " + ip,
                                       "add target") { SuppressOutput = true };

            if (!addTarget.Execute())
                Printer.PrintError("Could not add target orbis!");
        }

        /// <summary>
        /// Kills engine.elf on the kit without waiting; its output goes to the process console with
        /// a [pkill] prefix rather than to the printer.
        /// </summary>
        private void killRunningProcess()
        {
            procKiller = new Runner(ORBIS_SDK_PATH + "orbis-ctrl.exe",
                                    string.Format("pkill engine.elf {0}", this.orbisIp),
                                    "kill -9");

            procKiller.SuppressOutput = true;
            procKiller.OutputReceived += line => Console.WriteLine("[pkill]: {0}", line);
            procKiller.Execute();
        }

        /// <summary>
        /// Blocks, polling every 200 ms, until orbis-ctrl exits; success means exit code 0.
        /// </summary>
        private bool setFSRoot(string path, string ip)
        {
            Printer.PrintLine("Setting {0} as the file-serving root", path);
            Runner fsroot = new Runner(ORBIS_SDK_PATH + "orbis-ctrl", string.Format("fsroot {0} {1}", path, ip), "Set FSRoot:") { SuppressOutput = true };
            fsroot.Execute();


            while (!fsroot.HasExited)
                System.Threading.Thread.Sleep(200);

            return fsroot.ExitCode == 0;
        }

        /// <summary>
        /// The readiness marker depends on the runtime type: G2OrbisProfiler waits for
        /// "microprofile done" in any case, while any other type waits for the GameplayStart event
        /// and also reports rendering failures. "Connection closed." is checked for every type and
        /// makes test stop.
        /// </summary>
        private void HandleRemoteEngineOutput(string line)
        {
            if (this.GetType() == typeof(G2OrbisProfiler))
            {
                if (line.ToLowerInvariant().Contains("microprofile done"))
                {
                    this.sceneReadyForGameStart = true;
                }
            }
            else
            {
                if (line.Contains("Game event fired GameplayStart"))
                    this.sceneReadyForGameStart = true;
                else if (line.Contains("Rendering test failed"))
                    Printer.PrintError("Rendering test failed.");
            }
            if (line.Contains("Connection closed."))
                traceConnectionLost = true;
        }

    }
}
