/*
 * Runs one engine test on an Orbis devkit by driving the SDK's orbis-ctrl and orbis-run tools
 * through Runner processes. TryRunInternal moves into the application's parent folder and calls
 * Run, which registers the kit, maps the kit drive, starts the local resource server and TraceSink
 * programs, attaches the kit console and spawns engine.elf. test then polls trace messages until
 * the scene is ready, the engine crashes or TimeOut runs out. Two handlers share state with those
 * loops: handleConsoleOutput sets the crash and core dump flags and the dump path from kit console
 * lines, and HandleRemoteEngineOutput sets sceneReadyForGameStart from engine messages. Afterwards
 * the runners are killed, engine.elf is stopped on the kit and the kit is rebooted, and the result
 * is simply whether Printer recorded any error.
 */
using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text.RegularExpressions;
using System.Threading;
using System.Reflection;
using System.Windows.Forms;
using RENNOTIX.Tools.TraceViewer;
using RENNOTIX.G2.G2Tester;
using RENNOTIX.Tools.G2Utility;

namespace G2Tester
{
    internal class G2OrbisTester : G2EngineTestBase
    {
        /// <summary>
        /// Folder of the SDK tools; every kit command except setFSRoot builds its executable path
        /// by appending the tool name to this.
        /// </summary>
        const string ORBIS_SDK_PATH = @"C:/Program Files (x86)/SCE/ORBIS/Tools/Target Manager Server/bin/";
        /// <summary>
        /// Holds the orbis-run engine process while the test runs; restartKit later replaces it
        /// with the reboot command.
        /// </summary>
        Runner kitRunner;
        Runner consoleRunner;
        Runner procKiller;
        /// <summary>
        /// Windows path of the dump on the mapped drive, built by handleConsoleOutput; it stays
        /// empty when no crash line matched, and PrintCoreDump then gives up.
        /// </summary>
        private string coreDumpPath = string.Empty;
        private readonly string dumpParserPath = string.Empty;
        /// <summary>
        /// Replaced in Run by the result of mapDriveTo, which is empty when mapping fails; an empty
        /// value also stops PrintCoreDump.
        /// </summary>
        private string localMountPoint = "o"; //should not contain any slashes.
        private readonly string orbisIp;
        /// <summary>
        /// Set by handleConsoleOutput from kit console lines; awaitCrashDump waits only if progress
        /// was seen, and Run parses the dump only once it is complete.
        /// </summary>
        private bool coreDumpCompleted;
        private bool coreDumpInProgress;
        /// <summary>
        /// Start of the timed window in test: first the base of the load deadline, then reused as
        /// the end time of the post-load run.
        /// </summary>
        private DateTime startTime;
        private bool sceneReadyForGameStart;
        private bool engineHasCrashed;
        /// <summary>
        /// Group 1 captures the directory, ending in a slash, inside coredumpPath={...}; group 2
        /// captures the file name ending in orbisdmp inside coreFileName={...}. Both must follow
        /// notifyAppCrash() on the same line.
        /// </summary>
        Regex rxExtractCoreDumpPath = new Regex("notifyAppCrash\\(\\).+coredumpPath=\\{(.+/)\\}.+coreFileName=\\{(.+orbisdmp)\\}", RegexOptions.Compiled | RegexOptions.Multiline | RegexOptions.IgnoreCase);
        public G2OrbisTester(string commandLineArguments, string appPath, ResourceID sceneId, string runtimefolder, uint? buildId, bool doMemTracking, bool doCheckpointCycle, int timeOut, string orbisIp, string dumpParserPath)
            : base(commandLineArguments, appPath, sceneId, TargetPlatformID.PS4, buildId, doMemTracking, runtimefolder, doCheckpointCycle, timeOut)
        {
            this.orbisIp = orbisIp;
            this.dumpParserPath = dumpParserPath;
        }

        protected override bool TryRunInternal(out string errorMessage, out string errorDetails)
        {
            errorMessage = null;
            errorDetails = null;
            string errors = "";
            try
            {
                // Success is judged at the end by Printer.HasErrors, so a run started after
                // earlier errors could only end as failed.
                if (Printer.HasErrors)
                {
                    errorMessage = "Unable to start, errors had already occurred.";
                    return false;
                }

                Printer.PrintLine("Testing Orbis");
                // A failure here is detected through the error log, not through a return value.
                KillG2Processes();
                if (Printer.HasErrors)
                {
                    errorMessage = "KillG2Processes failed.";
                    return false;
                }
                // Saved so the working directory can be put back after the run.
                var currentDir = Directory.GetCurrentDirectory();
                if (string.IsNullOrEmpty(ApplicationPath))
                {
                    errorMessage = "Applicationpath was null or empty";
                    return false;
                }
                // The working directory becomes the parent of ApplicationPath, while
                // ApplicationPath itself is used as the folder holding engine.elf;
                // GetDirectoryName gives null for a root path.
                var appDir = Path.GetDirectoryName(ApplicationPath);
                if(appDir == null)
                {
                    errorMessage = "Applicationpath was null or empty";
                    return false;
                }
                Directory.SetCurrentDirectory(appDir);
                // Run's error text becomes errorDetails if the test fails; Run reports most
                // problems through Printer instead.
                Run(out errors);

                Printer.PrintLine("Kill Orbis runners");
                // The exit handler is detached before killing, so the forced exit of orbis-run is
                // not logged as a non-zero exit error that would fail the test.
                if (kitRunner != null)
                {
                    kitRunner.ExitedReceived -= processExited;
                    kitRunner.Kill();
                }

                if (consoleRunner != null)
                    consoleRunner.Kill();
                // Also asks the kit itself to kill engine.elf, separately from stopping the local
                // runner processes.
                killRunningProcess();
                Printer.PrintLine("Waiting 5 seconds for engine to shutdown");
                Thread.Sleep(5000);
                Printer.PrintLine("Will restart kit");
                // The reboot is only started here; its runner is not waited on.
                restartKit();
                Directory.SetCurrentDirectory(currentDir);
                KillG2Processes();
            }
            catch (RENNOTIX.ToolsBase.Model.ConsoleAutomation.TargetException ex)
            {
                // Target automation failures become a logged error, so the HasErrors check below
                // reports failure; other exception types are not caught here.
                Printer.PrintError("Exception Thrown. Aborting execution.\n" + ex.Message);
            }
            // The outcome depends only on whether anything printed an error during the whole run,
            // including the handlers and Run.
            if (Printer.HasErrors)
            {
                errorMessage = "TEST COMPLETE: FAILED";
                errorDetails = errors;
                Printer.PrintLine(errorMessage);
                return false;
            }
            else
            {
                Printer.PrintLine("TEST COMPLETE: SUCCESS");
                return true;
            }
        }

        /// <summary>
        /// Runs the dump parser on the core dump together with the engine map (or elf)
        /// to create the call-stack from the produced core dump.
        /// </summary>
        /// <returns>True if the dump parser exited with code 0.</returns>
        bool PrintCoreDump()
        {
            if (coreDumpPath.IsNullOrEmpty() || localMountPoint.IsNullOrEmpty())
            {
                Printer.PrintError("No local mountpoint/core dump path");
                return false;
            }

            // Checked through the mapped kit drive, so this fails if mapping failed or the dump
            // never appeared there.
            if (!File.Exists(coreDumpPath))
            {
                Printer.PrintError("Core dump does not exist in {0}", coreDumpPath);
                return false;
            }
            Printer.PrintError("Fetching call stack");
            
            // The format string is chosen first and then filled with ApplicationPath: engine.map
            // when that folder holds one, otherwise engine.elf.
            string engineMap = string.Format(
                File.Exists(string.Format("{0}\\engine.map", ApplicationPath)) ? "{0}\\engine.map" : "{0}\\engine.elf"
                , ApplicationPath);
            var dCmd = new Runner(dumpParserPath, string.Format("{0} {1}", coreDumpPath, engineMap), "");
            dCmd.Execute();
            // Polls every 200 ms with no upper bound, so a parser that never exits blocks the test
            // here.
            while (!dCmd.HasExited)
                Thread.Sleep(200);
            return dCmd.ExitCode == 0;
        }

        /// <summary>
        /// Main- to do all the stuff.
        /// </summary>
        void Run(out string errorMessage)
        {
            errorMessage = string.Empty;
            // The kit must be registered before the drive mapping, console and run commands that
            // target it.
            addTarget(orbisIp);
            // localMountPoint must be set before any crash line arrives, because
            // handleConsoleOutput builds the dump path with it.
            localMountPoint = mapDriveTo();
            // Helper programs are looked up next to this tester's executable; a missing one only
            // prints a note, and the test continues.
            string path = Application.StartupPath;
            if (!File.Exists(path + "\\resourceserver.exe"))
            {
                Printer.PrintLine(path + "\\resourceserver.exe");
                Printer.PrintLine("Could not find a resourceserver. Will not print output.");
            }
            else
            {
                // Started and given 3 seconds before the engine spawns, since the engine is told
                // to use this host as its resource server and trace sink.
                var rs = new Runner(path + "\\resourceserver.exe", "", "(RS)");
                rs.Execute();
                Thread.Sleep(3000);
            }
            if (!File.Exists(path + "\\TraceSink.exe"))
            {
                Printer.PrintLine(path + "\\TraceSink.exe");
                Printer.PrintLine("Could not find a TraceSink. Will not print output.");
            }
            else
            {
                var ts = new Runner(path + "\\TraceSink.exe", "", "(TS)");
                ts.Execute();
                Thread.Sleep(3000);
            }
            // The console is attached before the engine is spawned, so crash notifications from
            // the start of the run reach handleConsoleOutput.
            runKitConsole();
            runOnKit();
            
            // The timer starts only after launch, so setup time does not count against TimeOut.
            startTime = DateTime.UtcNow;
            test(TimeOut);
            
            // Gives late console lines about a dump time to arrive before awaitCrashDump checks
            // coreDumpInProgress.
            Thread.Sleep(2000);
            awaitCrashDump();
            // A completed dump is parsed; a dump still in progress after the wait is only
            // reported, not treated as an error.
            if (coreDumpCompleted)
            {
                if (!PrintCoreDump())
                {
                    Printer.PrintError("Failed to parse core dump");
                    errorMessage = "Failed to parse core dump";
                }
            }
            else if (coreDumpInProgress)
                Printer.PrintLine("Crash dump did not finish in time.");
            Thread.Sleep(5000);
        }

        /// <summary>
        /// Well. It's a function that restarts kit.
        /// </summary>
        void restartKit()
        {
            // kitRunner is reassigned to the reboot command without the exit handler; the earlier
            // orbis-run runner has already been killed by then.
            string rebootCmd = string.Format("reboot {0}", orbisIp);
            Printer.PrintLine(rebootCmd);
            kitRunner = new Runner(ORBIS_SDK_PATH + "orbis-ctrl.exe", rebootCmd, "kit restart:");
            kitRunner.Execute();
        }

        /// <summary>
        /// Runs the engine on the kit, using orbis-run.exe.
        /// </summary>
        void runOnKit()
        {
            string hostname = Dns.GetHostName();
            IPHostEntry IPs = Dns.GetHostEntry(hostname);
            // The local address of the interface that routes to the kit is passed as both the
            // TraceSink host and the ResourceServer host; if the route cannot be found, the first
            // IPv4 address of this host is used. Double backslashes in the path are collapsed to
            // single ones.
            IPAddress hostIp = NetworkUtil.FindHostAddressTowards(orbisIp) ?? IPs.AddressList.FirstOrDefault(a => a.AddressFamily == AddressFamily.InterNetwork && !IPAddress.IsLoopback(a)) ?? IPs.AddressList[0];
            // The caller's extra arguments come last, after the TRACE_SINK and RESOURCE_SERVER
            // options; a null CommandLineArguments adds nothing.
            string runCmd = string.Format("/console:process /t:{0} /spawn /forceConnect /noDisconnect /elf {1}\\engine.elf -ao TRACE_SINK {2} -ao RESOURCE_SERVER {2} {3}", orbisIp, ApplicationPath.Replace("\\\\", "\\"), hostIp, CommandLineArguments ?? string.Empty);
            Printer.PrintLine(runCmd);
            kitRunner = new Runner(ORBIS_SDK_PATH + "orbis-run.exe", runCmd, "engine.elf:");
            // processExited logs a non-zero exit of orbis-run as an error; TryRunInternal detaches
            // it before killing the runner.
            kitRunner.ExitedReceived += processExited;
            // A failed launch is only logged; Run continues into the timed wait, which then
            // reports that the scene did not load.
            if(!kitRunner.Execute())
                Printer.PrintError("Could not connect and run on " + orbisIp);
        }

        void awaitCrashDump()
        {
            // Waits only when a dump was reported in progress, pumping Windows messages for up to
            // 300 seconds until the console handler sets coreDumpCompleted.
            if (coreDumpInProgress)
            {
                const int timeOut = 300;
                Printer.PrintLine(string.Format("Crash dump is being written - waiting {0}s", timeOut));
                DateTime newTimeOut = DateTime.Now.AddSeconds(timeOut);
                // The loop does not sleep between checks.
                while (newTimeOut > DateTime.Now && coreDumpCompleted == false)
                {
                    Application.DoEvents();
                }
            }
        }

        /// <summary>
        /// Runs the kit console and hands it over to the local one. 
        /// Will die when the program exits.
        /// </summary>
        void runKitConsole()
        {     
            consoleRunner = new Runner(ORBIS_SDK_PATH + "orbis-ctrl.exe", "console " + orbisIp, "kit Console:");
            // Console lines are not echoed; they go only to handleConsoleOutput, which extracts
            // crash and dump information.
            consoleRunner.SuppressOutput = true;
            consoleRunner.OutputReceived += handleConsoleOutput;
            consoleRunner.Execute();
        }

        /// <summary>
        /// Runs the pkill command.
        /// </summary>
        void killRunningProcess()
        {
            procKiller = new Runner(ORBIS_SDK_PATH + "orbis-ctrl.exe",
                string.Format("pkill engine.elf {0}", orbisIp), "kill -9");
            procKiller.SuppressOutput = true;
            // Output goes straight to the console with a [pkill] prefix instead of through
            // Printer.
            procKiller.OutputReceived += line => Console.WriteLine("[pkill]: {0}", line);
            procKiller.Execute();
        }

        /// <summary>
        /// Prints the exitcode of the exited process
        /// </summary>
        /// <param name="runner"></param>
        void processExited(Runner runner)
        {
            // A non-zero exit is logged as an error, which fails the whole test; the exit line is
            // printed in every case.
            if (runner.ExitCode != 0)
            {
                Printer.PrintError(runner.Name + " exited with code " + runner.ExitCode);
            }
            Printer.PrintLine(string.Format("{0} exited with code: {1}",
                              runner.Name, runner.ExitCode));
        }

        /// <summary>
        /// Runs a test until the time out. It stops waiting for the load earlier if it finds the scene being loaded.
        /// </summary>
        /// <param name="wait">Time in <b>milliseconds</b></param>
        void test(int wait)
        {
            // The printed length comes from wait, but both loops below measure against startTime
            // and the TimeOut property.
            Printer.PrintLine("Running orbis test for " + wait/1000 + " seconds");
            using (var listener = new TraceSinkListener(IPAddress.Loopback))
            {
                // First phase: once a second, drain messages, pass each body to
                // HandleRemoteEngineOutput and print the non-pinned ones, until the scene is ready
                // or TimeOut ms have passed since startTime.
                while (startTime.AddMilliseconds(TimeOut) > DateTime.UtcNow && !sceneReadyForGameStart)
                {
                    var messages = listener.RetrieveMessages();
                    foreach (var msg in messages)
                    {
                        HandleRemoteEngineOutput(msg.Body);
                        if(!msg.IsPinnedMessage)
                            Printer.PrintLine("[{0}] [{2}] {1}", msg.Level, msg.Body, msg.Channel);
                    }
                    // engineHasCrashed can also be set by the kit console handler; the method
                    // returns at once, and Run then handles any core dump.
                    if (engineHasCrashed)
                    {
                        Printer.PrintError("\nEngine has crashed.");
                        return;
                    }
                    if (sceneReadyForGameStart)
                    {
                        Printer.PrintLine("Scene has loaded!");
                    }
                    Application.DoEvents();
                    Thread.Sleep(1000);
                }
                if (sceneReadyForGameStart)
                {
                    // Second phase: startTime is reused as an end time, 1 second ahead for the
                    // profiler type and 30 seconds otherwise, so the loaded scene keeps running
                    // while crashes are still watched.
                    startTime = DateTime.UtcNow.AddSeconds(GetType() == typeof(G2OrbisProfiler) ? 1 : 30);
                    while (startTime > DateTime.UtcNow)
                    {
                        var messages = listener.RetrieveMessages();
                        foreach (var msg in messages)
                        {
                            HandleRemoteEngineOutput(msg.Body);
                            if (!msg.IsPinnedMessage)
                                Printer.PrintLine("[{0}] [{2}] {1}", msg.Level, msg.Body, msg.Channel);
                        }
                        if (engineHasCrashed)
                        {
                            Printer.PrintError("\nEngine has crashed.");
                            return;
                        }
                        Application.DoEvents();
                        Thread.Sleep(1000);
                    }
                }
                else
                {
                    // Reaching the timeout before the scene is ready is an error, which fails the
                    // test.
                    Printer.PrintError("\nScene did not load in time.");
                }
                // Success is printed only if nothing logged an error, even outside this method.
                if (!Printer.HasErrors)
                    Printer.PrintLine("Scene ran succesfully in the predestined time.");
            }
        }


        /// <summary>
        /// Analyses one line of output of orbis console, it is specifically reading the output of NotifyAppCrash and look for the coredump path.
        /// </summary>
        void handleConsoleOutput(string s)
        {

            // Any notifyappcrash line marks the engine as crashed, whether or not the regex finds
            // a dump path in it.
            if (s.ToLowerInvariant().Contains("notifyappcrash"))
            {
                var mG = rxExtractCoreDumpPath.Match(s);
                if (mG.Success)
                {
                    // Every /user occurrence is removed and the file name is appended; then
                    // slashes become backslashes and the result is placed under the mapped drive
                    // and a folder named after the kit IP. For directory /user/data/ and file
                    // a.orbisdmp, the relative part becomes \data\a.orbisdmp.
                    coreDumpPath = mG.Groups[1].Value.Replace("/user", string.Empty);
                    coreDumpPath += mG.Groups[2].Value;
                    //new line: add mountpoint.
                    coreDumpPath = string.Format(@"{0}:\{1}\{2}", localMountPoint, orbisIp, coreDumpPath.Replace("/", @"\"));
                }
                engineHasCrashed = true;
            }
            // The checks are independent and case-insensitive, so one line can set more than one
            // flag.
            if (s.ToLowerInvariant().Contains("coredump complete"))
            {
                coreDumpCompleted = true;
            }
            if (s.ToLowerInvariant().Contains("coredump progress"))
                coreDumpInProgress = true;

        }

        string mapDriveTo()
        {
            // The drive letter is fixed; the returned value becomes localMountPoint, and the empty
            // string returned on failure disables core dump parsing.
            const string driveLetter = "o";
            var map = new Runner(
                ORBIS_SDK_PATH + "orbis-ctrl.exe",
                string.Format(@"map {0}", driveLetter),
                "map drive:") { SuppressOutput = true };
            if (!map.Execute())
            {
                Printer.PrintError("Did not succeed in mapping drive");
                return string.Empty;
            }
            return driveLetter;
        }

        void addTarget(string ip)
        {
            var addTarget = new Runner(ORBIS_SDK_PATH + "orbis-ctrl.exe",
                "add " + ip, "add target") { SuppressOutput = true };

            // Failure is logged as an error, so the test ends as failed even if later steps
            // succeed.
            if(!addTarget.Execute())
                Printer.PrintError("Could not add target orbis!");
        }

        bool setFSRoot(string path, string ip)
        {
            Printer.PrintLine("Setting {0} as the file-serving root", ApplicationPath);
            const string orbisSdkPath = @"C:/Program Files (x86)/SCE/ORBIS/Tools/Target Manager Server/bin/";
            var setFSR = new Runner(orbisSdkPath + "orbis-ctrl",
                string.Format("fsroot {0} {1}", path, ip), 
                "Set FSRoot:") { SuppressOutput = true };
            setFSR.Execute();
            while (!setFSR.HasExited)
                Thread.Sleep(200);
            return setFSR.ExitCode == 0;
        }

        /// <summary>
        /// Analyses the engine output, for signs completion.
        /// </summary>
        /// <param name="line"></param>
        void HandleRemoteEngineOutput(string line)
        {
            // This is an exact type check, so only a G2OrbisProfiler instance, not a further
            // subclass, uses the profiler marker.
            if (GetType() == typeof(G2OrbisProfiler))
            {
                // Profiler runs count as ready when MicroProfile finishes; the match ignores case.
                if (line.ToLowerInvariant().Contains("microprofile done"))
                {
                    sceneReadyForGameStart = true;
                    return;
                }
            }
            else
            {
                // Other runs wait for scene initialization, matched case-sensitively; a rendering
                // failure is logged as an error but does not stop the run.
                if (line.Contains("Scene initialization complete"))
                {
                    sceneReadyForGameStart = true;
                    return;
                }
                if (line.Contains("Rendering test failed"))
                    Printer.PrintError("Rendering test failed.");
            }

        }
    }
}
