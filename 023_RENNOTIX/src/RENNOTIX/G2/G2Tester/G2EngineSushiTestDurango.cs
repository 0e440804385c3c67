/*
 * Runs a scene smoke test on a remote console. The constructor builds launch arguments that send
 * the engine's trace output back to this host. TryRunInternal launches the package through console
 * command-line tools with retries, and Run reads trace messages from a local listener until the
 * scene starts or time runs out. The scene is then watched for 30 more seconds, after which the
 * title is terminated, or the console is rebooted when termination is not confirmed. One handler
 * detects both launch and termination through a pair of flags, so StartEngine must run before
 * KillRemoteProcess.
 */
namespace RENNOTIX.G2.G2Tester
{
    #region Using

    using System;
    using System.Linq;
    using System.Net;
    using System.Net.Sockets;
    using System.Windows.Forms;

    using RENNOTIX.Tools.G2Utility;
    using RENNOTIX.Tools.Trace;
    using RENNOTIX.Tools.TraceViewer;

    #endregion

    internal class G2EngineSushiTestDurango : G2EngineTestBase
    {
        /// <summary>
        /// Folder of the console tools; each tool method appends a tool name to it.
        /// </summary>
        private const string DURANGO_XDK_PATH = @"c:\program files (x86)\Microsoft Durango XDK\bin\";

        private bool sceneLoaded, engineLaunchSuccessful, engineTerminatedSuccessfully, engineHasCrashed, userError;
        private bool sceneReadyForGameStart;
        private readonly string xBoneIp;
        private DateTime startTime;
        /// <summary>
        /// Default application and package ids; setIDs replaces both using the package file name
        /// found under the application path.
        /// </summary>
        private string aaumid = @"00000000-0000-0000-0000-000000000000_PUBLISHERHASH!Game";
        private string packageId = @"00000000-0000-0000-0000-000000000000_1.0.0.0_x64__PUBLISHERHASH";
        private string publisherHash = @"PUBLISHERHASH";

        internal G2EngineSushiTestDurango(string commandLineArguments, string appPath, ResourceID sceneId,
            string runtimeFolder,
            uint? buildId, bool doMemTracking, bool doCheckpointCycle, bool doTestRendering, string XBoneIP, int timeOut)
            : base(commandLineArguments, appPath, sceneId, TargetPlatformID.PC, buildId, doMemTracking, runtimeFolder,
                doCheckpointCycle, timeOut)
        {
            // The first IPv4 address of this host is passed as TRACE_SINK.
            IPAddress[] ipAddresses = Dns.GetHostAddresses(Dns.GetHostName());
            // When the host has no IPv4 address, the first address of any family is used.
            string myCurrentIpAddress = (ipAddresses.FirstOrDefault(a => a.AddressFamily == AddressFamily.InterNetwork) ?? ipAddresses[0]).ToString();

            CommandLineArguments = string.Format(@"{0} -ao SCENE_FILE ""{1}"" " +
                                                 @"-ao TRACE_SINK ""{2}""",
                CommandLineArguments,
                sceneId,
                myCurrentIpAddress);

            this.xBoneIp = XBoneIP;

            Printer.PrintLine("Will fetch binaries and assets from {0}, deploy it to {1} and use the TraceSink on loopback for trace sink logs", appPath, XBoneIP);
        }

        protected override bool TryRunInternal(out string errorMessage, out string errorDetails)
        {
            errorMessage = null;
            errorDetails = null;
            GetXBUserInfo();
            Printer.PrintLine("Durango smoketest started");
            // A failed lookup records an error and leaves the default ids in place, but the launch
            // is still attempted.
            setIDs(ApplicationPath);
            System.Threading.Thread.Sleep(10000);
            Printer.PrintLine("Attempting to launch title");
            bool engineStarted;
            int i = 0;
            // Up to five launch attempts with a 60 second pause between them, so a title that
            // never starts is given up on after about four minutes of pauses.
            do
            {
                if (i != 0)
                {
                    Printer.PrintLine("Failed to start engine. Will try again in 60 seconds.");
                    System.Threading.Thread.Sleep(60000);
                    Application.DoEvents();
                }
                engineStarted = StartEngine();
                i++;
            } while (!engineStarted && i < 5);

            if (!engineStarted)
            {
                Printer.PrintLine("I'm giving up!");
                errorMessage = "Failed to start the engine";
                errorDetails = "Check the logs for further details";
                return false;
            }

            Printer.PrintLine("xbapp launch successful. Awaiting tracesink output...");
            startTime = DateTime.UtcNow;
            Run();


            Printer.PrintLine("Test has completed, will commence shutdown.");
            System.Threading.Thread.Sleep(1000);
            Printer.PrintLine("Shutdown time!");
            // When termination is not confirmed, the console is rebooted and given two minutes
            // before the test returns.
            if (!KillRemoteProcess())
            {
                rebootXBone();
                System.Threading.Thread.Sleep(120000);
            }

            if (Printer.HasErrors)
            {
                errorMessage = "TEST COMPLETE: FAILED";
                Printer.PrintLine(@"TEST COMPLETE: FAILED");
                return false;
            }
            else
            {
                Printer.PrintLine(@"TEST COMPLETE: SUCCESS");
                return true;

            }
        }

        private void setIDs(string path)
        {
            string[] packageFiles = System.IO.Directory.GetFiles(path, string.Format("*.*{0}", this.publisherHash));
            if (packageFiles.Length == 0)
            {
                Printer.PrintError("No packages with publisherHash ({0}) found", this.publisherHash);
                return;
            }

            this.packageId = new System.IO.FileInfo(packageFiles[0]).Name;
            string guid = this.packageId.Substring(0, this.packageId.IndexOf('_'));
            this.aaumid = string.Format("{0}_{1}!Game", guid, this.publisherHash);
            Printer.PrintLine("Setting package id: {0}", this.packageId);
            Printer.PrintLine("Setting aaumid id: {0}", this.aaumid);
        }

        private void Run()
        {
            int timeout = TimeOut;
            // The listener is bound to loopback, and its messages are drained once per second.
            using (var listener = new TraceSinkListener(IPAddress.Loopback))
            {
                // The deadline is startTime plus timeout; both are reset when the scene loads, so
                // the window becomes 30 seconds from that moment.
                while (startTime.AddMilliseconds(timeout) > DateTime.UtcNow)
                {
                    TraceMessage[] messages = listener.RetrieveMessages();
                    foreach (TraceMessage message in messages)
                    {
                        HandleRemoteEngineOutput(message.Body);
                        // Pinned messages are still checked for markers but are not printed.
                        if (!message.IsPinnedMessage)
                        {
                            Printer.PrintLine("[{0}] [{2}] {1}", message.Level, message.Body, message.Channel);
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
                        // Clearing the flag means each later gameplay start message restarts the
                        // 30 second window.
                        sceneReadyForGameStart = false;
                        sceneLoaded = true;
                        startTime = DateTime.UtcNow;
                        timeout = 30000;
                    }

                    Application.DoEvents();
                    System.Threading.Thread.Sleep(1000);
                }
            }
            // A timeout after the scene loaded is a pass; without a loaded scene it is a warning
            // when userError is set and an error otherwise.
            if (sceneLoaded)
            {
                Printer.PrintLine("Test ran for full duration ({0}s)", TimeOut);
                return;
            }
            else if (!sceneLoaded && userError)
            {
                Printer.PrintLine("WARNING: It seems Durango user was not logged in to active account. Scene did not load in time!");
                return;
            }
            Printer.PrintError("Scene did not load in time");

        }

        #region XDK Methods

        /// <summary>
        /// Starts the reboot tool for the console and returns without waiting for it.
        /// </summary>
        private void rebootXBone()
        {
            var xbApp = String.Format(DURANGO_XDK_PATH + "xbreboot", Environment.CurrentDirectory);

            var runner = new Runner(xbApp, string.Format(@"/x:{0}", xBoneIp), "(xbreboot): ");
            runner.Execute();
            
        }

        /// <summary>
        /// Runs the terminate command and waits at most ten 200 ms polls, about two seconds.
        /// Success needs both a confirmation line and the tool exiting before the polls run out.
        /// </summary>
        private bool KillRemoteProcess()
        {
            var xbApp = String.Format(DURANGO_XDK_PATH + "xbapp", Environment.CurrentDirectory);

            var runner = new Runner(xbApp, string.Format("/x:{1} terminate {0}", packageId, xBoneIp), "(Terminating engine ):");
            runner.OutputReceived += HandleRemoteLaunch;
            
            runner.Execute();


            int timeOut = 10;
            while (!runner.HasExited && timeOut != 0)
            {
                System.Threading.Thread.Sleep(200);
                --timeOut;
            }
            return engineTerminatedSuccessfully && timeOut != 0;
        }

        private bool StartEngine()
        {
            Printer.PrintLine("Starting package with arguments: " + CommandLineArguments);
            var xbApp = String.Format(DURANGO_XDK_PATH + "xbapp.exe", Environment.CurrentDirectory);

            var runner = new Runner(xbApp, string.Format("/x:{1} launch {0} {2}", aaumid, xBoneIp, CommandLineArguments), "(Starting engine) :");
            runner.OutputReceived += HandleRemoteLaunch;
            // The launch tool's output is not echoed, but the handler still receives it.
            runner.SuppressOutput = true;
            runner.Execute();
            // Waits for the launch tool with no time limit.
            while (!runner.HasExited)
            {
                System.Threading.Thread.Sleep(200);
            }

            return engineLaunchSuccessful;
        }

        private void GetXBUserInfo()
        {
            Printer.PrintLine("Getting XB User info on console.");
            var xbApp = String.Format(DURANGO_XDK_PATH + "xbuser.exe", Environment.CurrentDirectory);

            var runner = new Runner(xbApp, string.Format("/x:{0} list", xBoneIp), "(User) :");
            runner.Execute();
            
            while (!runner.HasExited)
            {
                System.Threading.Thread.Sleep(200);
            }
        }

        

        #endregion XDK methods

        #region Handlers

        /// <summary>
        /// The first line containing "successfully", in any letter case, counts as launch
        /// confirmation and every later one as termination confirmation. The flag stays true across
        /// launch retries, so only one launch confirmation is ever recorded.
        /// </summary>
        private void HandleRemoteLaunch(string line)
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
        /// Checks each trace body for three markers in order, and the first match wins. The crash
        /// marker makes Run stop after the current batch of messages.
        /// </summary>
        private void HandleRemoteEngineOutput(string line)
        {
            if (line.Contains("Game event fired GameplayStart"))
            {
                sceneReadyForGameStart = true;
                return;
            }

            if (line.Contains("Rendering test failed"))
            {
                Printer.PrintError("Rendering test failed.");
                return;
            }

            if (line.Contains("EXCEPTION: -----------"))
            {
                Printer.PrintError("Engine crashed.");
                engineHasCrashed = true;
                return;
            }
        }

        #endregion Handlers
    }
}
