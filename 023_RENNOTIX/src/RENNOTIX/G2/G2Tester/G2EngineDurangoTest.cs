/*
 * Runs a smoke test of the engine on a Durango kit through the XDK command-line tools: deploy,
 * launch, watch trace sink output, then terminate and reboot. Deploy output fills packageId and
 * aaumid, which launch and terminate then read. Launch and terminate output set the success flags
 * through one shared handler. Run waits up to TimeOut for the scene to finish initialising and
 * then lets the engine run 30 seconds more. The test fails if any error was printed along the way.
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
    class G2EngineDurangoTest : G2EngineTestBase
    {
        private const string DURANGO_XDK_PATH = @"c:\program files (x86)\Microsoft Durango XDK\bin\";

        private bool sceneLoaded;
        private string aaumid;
        private string packageId;
        private bool engineLaunchSuccessful;
        private bool engineTerminatedSuccessfully;
        private bool engineHasCrashed;
        private bool sceneReadyForGameStart;
        private readonly bool doTestRendering;
        readonly string xBoneIp;
        private DateTime startTime;

        internal G2EngineDurangoTest(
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
            this.doTestRendering = doTestRendering;
            // The flags are appended to the caller's arguments, and StartEngine passes this string
            // to the title at launch.
            CommandLineArguments = string.Format(CommandLineArguments + " -ao MEMDEBUG {0} -ao CycleCheckPoints {1} -ao TEST_RENDERING {2} -ao QUICK_EXIT false", doMemTracking, DoCheckpointCycle, doTestRendering).Trim();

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

            // Waits ten seconds after deploying before the first launch.
            Thread.Sleep(10000);


            Printer.PrintLine("Attempting to launch title");
            bool engineStarted = false;

            int attemptsMade = 0;
            // Up to five launch attempts with a 60-second wait before each retry, four waits in
            // total before giving up.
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

            // Sets the start of Run's first time window.
            startTime = DateTime.UtcNow;

            Run();

            Printer.PrintLine("Test has completed, will commence shutdown.");
            Thread.Sleep(1000);
            Printer.PrintLine("Shutdown time!");
            KillRemoteProcess();
            // Reboots the kit once the termination attempt has returned, whatever its result.
            rebootXBone();
            
            // Errors printed by Run, such as a crash, a failed rendering test or a scene that
            // never loaded, all fail the test here.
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
        /// Both phases share one loop. Until the scene is ready, the window is TimeOut milliseconds
        /// from launch. When "Scene initialization complete" arrives, sceneLoaded is set and the
        /// ready flag is cleared so the switch happens once per signal. startTime is then reset and
        /// the window cut to 30000 ms, so messages keep being handled for 30 more seconds. A crash
        /// returns at once and skips the final report.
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
                        sceneLoaded = true;
                        sceneReadyForGameStart = false;
                        startTime = DateTime.UtcNow;
                        testDuration = 30000;
                    }
                    Application.DoEvents();
                    Thread.Sleep(1000);
                }
            }

            // Reached only when the window runs out; a crash has already returned from inside the
            // loop.
            if (sceneLoaded)
            {
                Printer.PrintLine("Test ran for full duration ({0}s)", TimeOut);
            }
            else
            {
                Printer.PrintError("Scene did not load in time");
            }
        }

  

        void rebootXBone()
        {
            // Starts xbreboot for the kit without waiting for it to exit.
            var xbreboot = new Runner(@"c:\program files (x86)\Microsoft Durango XDK\bin\xbreboot", string.Format(@"/x:{0}", xBoneIp), "(xbreboot): ");
            xbreboot.Execute();
        }

        /// <summary>
        /// Polls every 200 ms until xbapp deploy exits. Needs exit code 0 and both ids captured by
        /// HandleDeployOutput.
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
        /// Gives xbapp terminate at most 2 seconds, ten polls of 200 ms. Success needs a second
        /// "successfully" line, counted by HandleRemoteLaunch.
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
        /// Blocks until xbapp launch exits. engineLaunchSuccessful is never reset, so once true it
        /// stays true for any later attempt.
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

        #region Callback Handlers
        /// <summary>
        /// Everything up to the first colon is removed, and then all spaces, to get packageId. A
        /// line ending in "!game", without its spaces, becomes aaumid; later matches overwrite
        /// earlier ones.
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
        /// The first "successfully" marks the launch, and any later one marks termination.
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
        /// Only the first matching marker is acted on. "Scene initialization complete" starts the
        /// 30-second phase in Run, and the exception banner ends Run as a crash.
        /// </summary>
        void HandleRemoteEngineOutput(string line)
        {
            if (line.Contains("Scene initialization complete"))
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
        }
        #endregion
    }
}
