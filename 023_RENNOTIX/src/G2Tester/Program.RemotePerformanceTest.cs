/*
 * Runs the engine on a remote Windows host through psexec as a timed profiling test. The
 * constructor assembles the psexec and kill argument strings and, before anything runs, looks up
 * the remote user's session ID with a PowerShell query; if none is found, the whole process exits.
 * TryRunInternal then launches engine.exe in that session and reads its PID from psexec's output,
 * and Run polls local trace messages until MicroProfile reports done, a crash is seen or TimeOut
 * expires. Finally Terminate kills the remote PID, and the result depends only on whether Printer
 * logged errors. The output handlers share state with these steps through pid, sessionId and the
 * crash and ready flags.
 */
namespace G2Tester
{
    using System;
    using System.Net;
    using System.Threading;
    using System.Windows.Forms;

    using RENNOTIX.G2.G2Tester;
    using System.Linq;

    using RENNOTIX.Tools.G2Utility;
    using System.Text.RegularExpressions;
    using System.IO;
    using RENNOTIX.Tools.TraceViewer;

    class G2RemotePerformanceTest : G2EngineTestBase
    {
        private readonly string remoteHost;
        private readonly string psexecPath;
        private readonly string psexecArgs;
        /// <summary>
        /// Extended once by Terminate with the taskkill command; GetSessionId uses it earlier as
        /// the plain host-and-credentials prefix.
        /// </summary>
        private string pskillArgs;

        /// <summary>
        /// Set when the ready marker arrives before the timeout; TryRunInternal uses it to tell a
        /// load timeout from a normal run.
        /// </summary>
        private bool hasStarted;

        /// <summary>
        /// -1 means no PID has been read; HandlePSexecOutput fills it in from psexec output.
        /// </summary>
        private int pid = -1;
        /// <summary>
        /// Matched against the lower-cased psexec line; for example, "started with process id
        /// 4242." gives 4242.
        /// </summary>
        private readonly Regex pidMatch = new Regex(@"process id (\d+)");
        /// <summary>
        /// A user name followed by whitespace and a number; the remote PowerShell query uses it to
        /// pick that user's session ID.
        /// </summary>
        string sessionIdRx;

        /// <summary>
        /// Stays -1 until HandleGetSessionId parses a SID: line.
        /// </summary>
        int sessionId = -1;

        private DateTime startTime;
        private bool engineHasCrashed;
        private bool sceneReadyForGameStart;

        /// <summary>
        /// Initialises a new instance of the <see cref="G2RemotePerformanceTest"/> class.
        /// </summary>
        /// <param name="commandLineArguments">Command line arguments</param>
        /// <param name="appPath">Path of application</param>
        /// <param name="sceneId">Resource Id of scene</param>
        /// <param name="runtimeFolder">Runtime folder</param>
        /// <param name="buildId">Build Id</param>
        /// <param name="doMemTracking">True to run memory tracking</param>
        /// <param name="doCheckpointCycle">True to run checkpoint cycling</param>
        /// <param name="doTestRendering">True to enable rendering</param>
        /// <param name="remoteHost">Remote host to spawn process on</param>
        /// <param name="psexecPath">Path to psexec file</param>
        /// <param name="username">Username for logging into remote host</param>
        /// <param name="password">Password for logging into remote host</param>
        /// <param name="timeOut">Time out in millis</param>
        internal G2RemotePerformanceTest(string commandLineArguments, string appPath, ResourceID sceneId, string runtimeFolder, uint? buildId, bool doMemTracking, bool doCheckpointCycle, bool doTestRendering,
                                         string remoteHost, string psexecPath, string username, string password, int timeOut)
            : base(commandLineArguments, appPath, sceneId, TargetPlatformID.PS4, buildId, doMemTracking, runtimeFolder, doCheckpointCycle, timeOut)
        {
            this.remoteHost = remoteHost;
            this.psexecPath = psexecPath;

            // -d returns without waiting for the engine, -s runs as the system account and -w sets
            // the remote working directory to appPath; the host is given in \\host form.
            psexecArgs = string.Format("-accepteula -d -s \\\\{0} -w {1}", remoteHost, appPath);
            pskillArgs = string.Format("-accepteula \\\\{0}", remoteHost);

            if (!username.IsNullOrEmpty() && !password.IsNullOrEmpty())
            {
                // Credentials are added to both strings only when the user name and the password
                // are both non-empty.
                var temp = string.Format(" -u {0} -p {1}", username, password);
                psexecArgs += temp;
                pskillArgs += temp;
            }

            // Without a user name the implicit authentication logs in as the current user, whose
            // session is used. Only the given domain prefix is stripped before matching.
            sessionIdRx = string.Format(@"{0}\s+(\d+)", (username.IsNullOrEmpty() ? Environment.UserName : username).Replace(@"CYLAFEN.COM\", string.Empty));
            // The session lookup runs inside the constructor and needs pskillArgs already built;
            // on failure the whole process exits with code 1 instead of throwing.
            if (!GetSessionId())
            {
                Printer.PrintLine("Failed to get session ID from {0}\nUnable to continue.", remoteHost);
                Environment.Exit(1);
            }

            // Add specific args
            psexecArgs += string.Format(" -i {0} \"{1}\" {3} {2} ", sessionId, appPath + "\\engine.exe", 
                     "-ao CapWorkerThreads 1 ConsoleCmd PerformanceProfile_Enabled 1 ConsoleCmd PerformanceProfile_AutoStart 1 ConsoleCmd debug_DisableTracePrint 0",
                     (commandLineArguments ?? string.Empty).TrimStart().TrimEnd());
            // The printed command line masks every occurrence of the password.
            Printer.PrintLine(string.IsNullOrEmpty(password) ? psexecArgs : psexecArgs.Replace(password, "********"));
        }

        protected override bool TryRunInternal(out string errorMessage, out string errorDetails)
        {
            errorDetails = errorMessage = null;

            Printer.PrintLine("Starting remote engine test");
            // If the launch fails, the method returns before Terminate is reached.
            if (!StartRemoteEngine())
            {
                errorMessage = "Failed to start engine";
                errorDetails = "Failed to start remote engine - please see log for details";
                Printer.PrintError("Failed to launch engine.");
                return false;
            }
            Printer.PrintLine("Successfully started engine with PID {0} on remote host {1}\nAwaiting trace sink messages", pid, remoteHost);
           
            Run();
            // Run reports a crash itself, so only a run that neither crashed nor saw the ready
            // marker is flagged here as a load timeout.
            if (!hasStarted && !engineHasCrashed)
            {
                errorMessage = "Scene never initialised.";
                errorDetails = "Timeout occured prior to scene being initialised.";
                Printer.PrintError("Scene never loaded before timeout occurred.");
            }

            Printer.PrintLine("Test has completed, killing engine");
            Thread.Sleep(1000);
            // Terminate is called after every launched run, whether it crashed or not.
            if (!Terminate())
                Printer.PrintError("Failed to kill remote engine.");

            // errorDetails stays null on this path; failure is decided only by whether any error
            // was logged.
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

        private void Run()
        {
            // Checks TimeOut ms from startTime and wakes every 5 seconds; the loop ends early on a
            // crash (return) or when the ready marker arrives (break).
            using (var listener = new TraceSinkListener(IPAddress.Loopback))
            {
                startTime = DateTime.UtcNow;
                while (startTime.AddMilliseconds(TimeOut) > DateTime.UtcNow)
                {
                    var messages = listener.RetrieveMessages();

                    foreach (var msg in messages)
                    {
                        HandleRemoteEngineOutput(msg.Body);
                        if (!msg.IsPinnedMessage)
                            Printer.PrintLine("[{0}] [{2}] {1}", msg.Level, msg.Body, msg.Channel);

                        // An information message "connection closed." on the tcptracereceiver
                        // channel, before any crash was seen, is treated as the engine dying
                        // without output.
                        if (msg.Level == RENNOTIX.Tools.Trace.TraceMessage.TraceLevel.Information && msg.Channel.ToLowerInvariant() == "tcptracereceiver" &&
                            !engineHasCrashed && msg.Body.ToLowerInvariant() == "connection closed.")
                        {
                            Printer.PrintError("TraceSink connection has terminated, engine likely died without a (stack-)trace");
                            engineHasCrashed = true;
                        }
                    }

                    if (engineHasCrashed)
                    {
                        Printer.PrintError("\nEngine has crashed");
                        return;
                    }

                    // The ready marker ends the wait at once; hasStarted records it, and the flag
                    // is cleared.
                    if (sceneReadyForGameStart)
                    {
                        Printer.PrintLine("MicroProfile done!");
                        sceneReadyForGameStart = false;
                        startTime = DateTime.UtcNow;
                        hasStarted = true;
                        break;
                    }
                    Application.DoEvents();
                    Thread.Sleep(5000);
                    Printer.PrintLine("Time remaining: {0}", startTime.AddMilliseconds(TimeOut) - DateTime.UtcNow);
                }
            }

            // Printed after a break or a full timeout, but not after a crash, which returns
            // earlier.
            Printer.PrintLine("Test ran for full duration ({0}s)", TimeOut);
        }

        private bool StartRemoteEngine()
        {
            var psexec = new Runner(psexecPath + "\\psexec.exe", psexecArgs, "(psexec): ");
            // HandlePSexecOutput reads the PID from psexec's output while it runs.
            psexec.OutputReceived += HandlePSexecOutput;
            psexec.Execute();

            // psexec gets one minute to exit; if it is still running then, the launch counts as
            // failed.
            var timeOut = DateTime.Now.AddMinutes(1);

            while (!psexec.HasExited)
            {
                if (DateTime.Now > timeOut)
                    return false;

                Printer.PrintLine("Waiting for psexec to terminate...");
                Thread.Sleep(1000);
            }

            // Success needs a parsed PID and a psexec exit code equal to it, since with -d psexec
            // exits with the started process's ID.
            return pid != -1 && psexec.ExitCode == pid;
        }

        private bool Terminate()
        {
            // The taskkill command is appended to the pskillArgs field itself, so a second call
            // would append it again.
            pskillArgs += string.Format(" taskkill /PID {0} /F", pid);

            var pskill = new Runner(psexecPath + "\\psexec.exe", pskillArgs, "(pskill): ");
            pskill.Execute();

            // Waits at most about 10 seconds, in one-second steps.
            var timeOut = 10;
            while (!pskill.HasExited && timeOut != 0)
            {
                Thread.Sleep(1000);
                Printer.PrintLine("Waiting for pskill to terminate.");
                timeOut--;
            }

            // True only for exit code 0 with the countdown not at 0: when the full ten seconds run
            // down, timeOut is 0, and an exit code of 0 then gives false.
            return pskill.ExitCode == 0 && !(pskill.ExitCode == timeOut);
        }

        private bool GetSessionId()
        {
            // The PowerShell command runs on the remote host. It replaces double spaces in each
            // line of query session output and joins the lines, matches the text against
            // sessionIdRx and prints the first match's number as SID:<n>. Single quotes are
            // doubled for the quoted PowerShell string, and braces are doubled for string.Format.
            var hackyConsoleHack = string.Format("$hack=''; query session | % {{ $hack += $_.Replace('  ', ' ')}}; if($hack -match '{0}') {{ Write-Host \"SID:$($matches[1])\" }}",
                sessionIdRx.Replace("'", "''"));
            // pskillArgs supplies the host and credentials, so the query runs on the same machine
            // as the engine.
            var hackyHackery = string.Format("{0} powershell -Command {1}", pskillArgs, hackyConsoleHack);

            var quser = new Runner(psexecPath + "\\psexec.exe", hackyHackery, "(session): ");
            quser.OutputReceived += HandleGetSessionId;
            quser.SuppressOutput = false;
            quser.Execute();

            // Waits up to about 10 seconds; the result depends only on whether HandleGetSessionId
            // set sessionId in the meantime.
            for (int i = 10; i != 0 && !quser.HasExited; i--)
            {
                Application.DoEvents();
                Thread.Sleep(1000);
            }

            return sessionId != -1;
        }

        private void HandlePSexecOutput(string line)
        {
            var match = pidMatch.Match(line.ToLowerInvariant());
            if (match.Success)
            {
                // TryParse writes 0 on failure, for example on an overflowing number, so pid is
                // set back to -1, the value StartRemoteEngine treats as no PID.
                if (!Int32.TryParse(match.Groups[1].Value, out pid))
                {
                    Printer.PrintError("Got PID, but failed to parse it. Fatal error.");
                    pid = -1;
                    return;
                }
                Printer.PrintLine("Got PID {0} from remote host\nEngine has started.", pid);
            }
        }

        private void HandleGetSessionId(string line)
        {
            if (!line.Contains("SID:"))
                return;

            // The text left after removing SID: is parsed, with surrounding spaces allowed; for
            // example, "SID:2" sets sessionId to 2. On failure, TryParse leaves sessionId at 0.
            if (!Int32.TryParse(line.Replace("SID:", string.Empty), out sessionId))
                Printer.PrintError("Failed to extract session ID");
        }

        private void HandleRemoteEngineOutput(string line)
        {
            // The ready marker is matched case-sensitively in capitals, while the crash text is
            // matched in any case.
            if (line.Contains("MICROPROFILE DONE"))
            {
                sceneReadyForGameStart = true;
                return;
            }

            if (line.ToLowerInvariant().Contains("unhandled exception"))
            {
                Printer.PrintError("Engine crashed.");
                engineHasCrashed = true;
            }
        }
    }
}
