/*
 * Runs a profiling pass of the engine on a Durango kit by driving the XDK command-line tools.
 * TryRunInternal deploys the package with xbapp, launches the title, and watches trace sink
 * messages until the engine reports MICROPROFILE DONE, crashes or runs out of time. It then
 * terminates the title, copies the .csv and .html profile files back, and reboots the kit. The
 * callback handlers set shared flags and strings that the polling loops read. Launch therefore
 * needs the aaumid and packageId captured during deploy. The result depends only on whether any
 * error was printed.
 */
using System;
using System.Linq;
using System.Net.Sockets;
using System.Net;
using System.Threading;
using RENNOTIX.Tools.TraceViewer;
using System.Windows.Forms;
using System.Text.RegularExpressions;
using RENNOTIX.Tools.Base.Wreckit;
using RENNOTIX.Tools.G2Utility;
using RENNOTIX.Tools.Trace;

namespace RENNOTIX.G2.G2Tester
{
    class G2DurangoMicroProfiler : G2EngineTestBase
    {
        private const string DURANGO_XDK_PATH = @"c:\program files (x86)\Microsoft Durango XDK\bin\";

        private string aaumid;
        private string packageId;
        private bool engineLaunchSuccessful;
        private bool engineTerminatedSuccessfully;
        private bool engineHasCrashed;
        private bool sceneReadyForGameStart;
        readonly string xBoneIp;
        private DateTime startTime;
        private string microProfilePath = "";

        internal G2DurangoMicroProfiler(
            string commandLineArguments, 
            string appPath, 
            ResourceID sceneId, 
            string runtimeFolder, 
            uint? buildId, 
            bool doMemTracking, 
            bool doCheckpointCycle,
            bool doTestRendering,
            string XBoneIP,
            int timeOut
            )
            : base(commandLineArguments, appPath, sceneId, TargetPlatformID.Durango, buildId, doMemTracking, runtimeFolder, doCheckpointCycle, timeOut)
        {
            IPAddress[] addresses = Dns.GetHostAddresses(Dns.GetHostName());
            // The TRACE_SINK target is the local IPv4 address the system routes through to reach
            // the kit; if the route cannot be found, the first IPv4 address of this host is used.
            string localIP = (NetworkUtil.FindHostAddressTowards(XBoneIP) ?? addresses.FirstOrDefault(a => a.AddressFamily == AddressFamily.InterNetwork) ?? addresses[0]).ToString();
            // The caller's arguments are replaced, not extended. The title gets the trace sink
            // address ({1}), one capped worker thread, the scene ({0}) and console commands that
            // enable and auto-start the performance profile.
            CommandLineArguments = string.Format("-ao TRACE_SINK {1} -ao CapWorkerThreads 1 -ao SCENE_FILE \"{0}\" ConsoleCmd PerformanceProfile_Enabled 1 ConsoleCmd PerformanceProfile_AutoStart 1 ConsoleCmd debug_DisableTracePrint 0", SceneId, localIP);

            xBoneIp = XBoneIP;
            Printer.PrintLine("Will fetch binaries and assets from {0}, deploy it to {1} and use the TraceSink on loopback for trace sink logs", appPath, XBoneIP);
        }

        protected override bool TryRunInternal(out string errorMessage, out string errorDetails)
        {
            errorMessage = null;
            errorDetails = null;
            Printer.PrintLine("Durango smoketest started");
            if (!DeployBinaries(ApplicationPath))
            {
                errorMessage = "Failed to deploy package to console.";
                errorDetails = "Check the logs for more details";
                return false;
            }

            Printer.PrintLine("Successfully deployed package!\nPackage ID: {0}\naaumid:{1}\n\n", packageId, aaumid);

            // Pauses ten seconds after deploying, before the first launch attempt.
            Thread.Sleep(10000);


            Printer.PrintLine("Attempting to launch title");
            bool engineStarted = false;

            int attemptsMade = 0;
            // Allows at most five launch attempts, with a 60-second wait before each retry. A
            // title that never starts is given up on after four waits, 240 seconds, plus the time
            // of the launches themselves.
            while ((!engineStarted) && (attemptsMade < 5))
            {
                if (attemptsMade != 0)
                {
                    Printer.PrintLine("Failed to start engine. Will try again in 60 seconds.");
                    System.Threading.Thread.Sleep(60000);
                    Application.DoEvents();
                }
                engineStarted = StartEngine();
                attemptsMade++;
            }

            if (!engineStarted)
            {
                Printer.PrintLine("I'm giving up!");
                errorMessage = "Failed to start the engine";
                errorDetails = "Check the logs for further details";
                return false;
            }

            Printer.PrintLine("xbapp launch successful. Awaiting tracesink output...");

            // startTime anchors the time window in Run, so it is set only after a launch has
            // succeeded.
            startTime = DateTime.UtcNow;

            Run();

            Printer.PrintLine("Test has completed, will commence shutdown.");
            Thread.Sleep(1000);
            Printer.PrintLine("Shutdown time!"); 
            // Terminate, copy the profiles, then reboot. This runs whether Run ended by finishing,
            // by timeout or by a crash.
            KillRemoteProcess();
            CopyProfilerFiles();
            rebootXBone();
            
            // Any error printed during the run fails the test, including those from Run and from
            // HandleRemoteEngineOutput. errorDetails stays null on this path.
            if (Printer.HasErrors)
            {
                errorMessage = "TEST COMPLETE: FAILED";
                Printer.PrintLine("TEST COMPLETE: FAILED");
                return false;
            }
            else
            {
                Printer.PrintLine("TEST COMPLETE: SUCCESS");
                return true;
            }
        }

        /// <summary>
        /// Polls the trace sink on the loopback address once a second for up to TimeOut
        /// milliseconds from startTime; DEFAULT_TIMEOUT, 1500000, is 25 minutes. Each message body
        /// goes through HandleRemoteEngineOutput, and messages that are not pinned are also
        /// printed. A crash returns at once and skips the build parameters at the end. MICROPROFILE
        /// DONE breaks out of the loop early.
        /// </summary>
        void Run()
        {
            int testDuration = TimeOut;

            using (var tr = new TraceSinkListener(IPAddress.Loopback))
            {
                while (startTime.AddMilliseconds(testDuration) > DateTime.UtcNow)
                {
                    var messages = tr.RetrieveMessages();
                    //  - Handle trace sink messages
                    foreach (TraceMessage l in messages)
                    {
                        HandleRemoteEngineOutput(l.Body);
                        if (!l.IsPinnedMessage)
                        {
                            Printer.PrintLine("[{0}] [{2}] {1}", l.Level, l.Body, l.Channel);
                        }
                    }

                    if (engineHasCrashed)
                    {
                        Printer.PrintError("\nEngine has crashed.");
                        return;
                    }
                    if (sceneReadyForGameStart)
                    {
                        Printer.PrintLine("Scene has loaded!");
                        break;
                    }
                    Application.DoEvents();
                    Thread.Sleep(1000);
                }

                // Reached after either the break or a timeout; only the timeout is reported as an
                // error.
                if (!sceneReadyForGameStart)
                {
                    Printer.PrintError("\nMicroprofile did not complete before the time limit.");
                }

                // TeamCity service messages set build parameters. microProfilePath may be empty or
                // may hold several comma-separated dump paths.
                Printer.PrintLine("##teamcity[setParameter name='env.microProfilePath' value='" + microProfilePath + "']");
                Printer.PrintLine("##teamcity[setParameter name='env.aaumid' value='" + aaumid + "']");
            }
        }

  

        void rebootXBone()
        {
            // Starts xbreboot for the kit and does not wait for it to exit.
            var xbreboot = new Runner(@"c:\program files (x86)\Microsoft Durango XDK\bin\xbreboot", string.Format(@"/x:{0}", xBoneIp), "(xbreboot): ");
            xbreboot.Execute();
        }

        /// <summary>
        /// Polls every 200 ms, with no time limit, until xbapp deploy exits. Success needs exit
        /// code 0, and HandleDeployOutput must have captured both aaumid and packageId from the
        /// output.
        /// </summary>
        bool DeployBinaries(string path)
        {
            var deployTask = new Runner(
                DURANGO_XDK_PATH + @"xbapp",
                string.Format(@"deploy /v {0} -s /x:{1}", path, xBoneIp),
                "(Deploy) :");
            deployTask.OutputReceived += HandleDeployOutput;
            deployTask.SuppressOutput = false;
            deployTask.Execute();
            while (!deployTask.HasExited)
            {
                Thread.Sleep(200);
            }
            return deployTask.ExitCode == 0 && aaumid != null && packageId != null;
        }

        /// <summary>
        /// Waits at most 10 × 200 ms, 2 seconds, for xbapp terminate. Returns true only if the tool
        /// exited within that wait and HandleRemoteLaunch saw a "successfully" line after the one
        /// that marked the launch.
        /// </summary>
        bool KillRemoteProcess()
        {
            var terminationTask = new Runner(
                DURANGO_XDK_PATH + "xbapp",
                string.Format("/x:{1} terminate {0}", packageId, xBoneIp),
                "(Terminating engine ):");
            terminationTask.OutputReceived += HandleRemoteLaunch;
            terminationTask.Execute();

            int timeout = 10;
            while (!terminationTask.HasExited && timeout != 0)
            {
                Thread.Sleep(200);
                timeout--;
            }
            return engineTerminatedSuccessfully && timeout != 0;
        }

        /// <summary>
        /// Launches the title by aaumid with CommandLineArguments and waits, with no limit, for
        /// xbapp to exit. The result is engineLaunchSuccessful, which is never cleared. After one
        /// successful launch, later calls also return true.
        /// </summary>
        bool StartEngine()
        {
            var launchTask = new Runner(
                DURANGO_XDK_PATH + "xbapp",
                string.Format("/x:{1} launch {0} {2}", aaumid, xBoneIp, CommandLineArguments),
                "(Starting engine) :");
            launchTask.OutputReceived += HandleRemoteLaunch;
            launchTask.SuppressOutput = true;
            launchTask.Execute();

            while (!launchTask.HasExited)
            {
                Thread.Sleep(200);
            }
            return engineLaunchSuccessful;
        }


        /// <summary>
        /// Copies the .csv files and then the .html files from the root of the package's storage,
        /// addressed as {packageId}:, into the profiles folder under ApplicationPath. Each xbcp run
        /// must exit before the next one starts.
        /// </summary>
        void CopyProfilerFiles()
        {
            string destination = ApplicationPath + @"\profiles";

            var copyCsv = new Runner(DURANGO_XDK_PATH + @"xbcp",
               string.Format(@"/x:{1} {0}:\*.csv {2}", "{" + packageId + "}", xBoneIp, destination),
                "(Copy csv's) :");
            copyCsv.Execute();
            while (!copyCsv.HasExited)
            {
                Thread.Sleep(200);
            }
            
            copyCsv = new Runner(DURANGO_XDK_PATH + @"xbcp",
               string.Format(@"/x:{1} {0}:\*.html {2}", "{" + packageId + "}", xBoneIp, destination),
                "(Copy html's) :");
            copyCsv.Execute();
            while (!copyCsv.HasExited)
            {
                Thread.Sleep(200);
            }
    

        }

        #region Callback Handlers
        /// <summary>
        /// For a line containing "package full name" in any case, the regex strips everything up to
        /// and including the first colon, and all spaces are removed. For example, "Package Full
        /// Name: Abc_1.0" becomes "Abc_1.0". A line ending in "!game", with its spaces removed,
        /// becomes aaumid. A later matching line overwrites an earlier one.
        /// </summary>
        void HandleDeployOutput(string line)
        {
            if (line.ToLower().Contains("package full name"))
            {
                Regex rEx = new Regex("^[^:]*:", RegexOptions.IgnoreCase);
                packageId = rEx.Replace(line, "").Replace(" ", string.Empty);
            }

            if (line.ToLower().EndsWith("!game"))
            {
                aaumid = line.Replace(" ", string.Empty);
            }
        }

        /// <summary>
        /// Launch output and terminate output share this handler. The first line containing
        /// "successfully" sets engineLaunchSuccessful, and every later one sets
        /// engineTerminatedSuccessfully. A second such line during launch would therefore also set
        /// the termination flag.
        /// </summary>
        void HandleRemoteLaunch(string line)
        {
            if (line.ToLower().Contains("successfully"))
            {
                if (!engineLaunchSuccessful)
                {
                    engineLaunchSuccessful = true;
                }
                else
                {
                    engineTerminatedSuccessfully = true;
                }
            }
        }

  
        /// <summary>
        /// The checks run in order, and only the first match counts, so a line carrying two markers
        /// triggers only the first. For a dump line, the text from index 24 on is appended as a
        /// path, with a comma first if a path is already stored. Index 24 is the length of "Dumping
        /// microprofile to " with its trailing space, so it lands on the path when the marker
        /// starts the line.
        /// </summary>
        void HandleRemoteEngineOutput(string line)
        {
            if (line.Contains("MICROPROFILE DONE"))
            {
                sceneReadyForGameStart = true;
            }
            else if (line.Contains("Rendering test failed"))
            {
                Printer.PrintError("Rendering test failed.");
            }
            else if (line.Contains("EXCEPTION: -----------"))
            {
                Printer.PrintError("Engine crashed.");
                engineHasCrashed = true;
            }
            else if (line.Contains("Dumping microprofile to"))
            {
                if (!microProfilePath.IsNullOrEmpty())
                {
                    microProfilePath += ",";
                }
                microProfilePath += line.Substring(24);
            }
        }
        #endregion
    }
}
