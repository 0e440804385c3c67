/*
 * Runs an engine test on a remote Windows host. The constructor builds command lines for a remote
 * launcher, asks the remote host for the user's interactive session, and prepares a detached
 * engine launch in that session. TryRunInternal starts the engine and takes its process ID from
 * the launcher output. It then reads trace messages on the loopback address until a timeout, using
 * the message text to detect scene load, rendering failures and crashes. The timeout clock
 * restarts once the scene loads; afterwards the remote process is killed by PID, and the test
 * passes only if no error was printed.
 */
using RENNOTIX.G2.G2Tester;
using RENNOTIX.Tools.G2Utility;
using System;
using System.Diagnostics;
using System.Linq;
using System.Net;
using System.Text.RegularExpressions;
using System.Windows.Forms;
using RENNOTIX.Tools.TraceViewer;
using RENNOTIX.Tools.Trace;
using System.Threading;

namespace G2Tester
{
    class G2RemoteTest : G2EngineTestBase
    {
        readonly String remoteHost;
        readonly String psexecPath;
        readonly String psexecArgs;
        /// <summary>
        /// Holds the host and credentials shared by the session query and the kill command.
        /// Terminate appends the taskkill command to it, so GetSessionId must run before that.
        /// </summary>
        String pskillArgs;
        /// <summary>
        /// Set by Run when the scene reports initialization; still false after Run means the
        /// timeout hit before loading.
        /// </summary>
        bool hasStarted;
        String sessionIdRx;
        /// <summary>
        /// Start of the current timeout window; Run resets it when the scene loads.
        /// </summary>
        DateTime startTime;
        bool engineHasCrashed;
        /// <summary>
        /// Set by HandleRemoteEngineOutput and cleared by Run once it has restarted the timeout
        /// window.
        /// </summary>
        bool sceneReadyForGameStart;
        /// <summary>
        /// -1 means no PID was seen in the launcher output, and StartRemoteEngine fails on it.
        /// </summary>
        int pid = -1;

        /// <summary>
        /// Regular expression for matching process ID
        /// </summary>
        /// <example>"... with process id 9180"</example>
        readonly Regex pidMatch = new Regex(@"process id (\d+)");
        /// <summary>
        /// Stays -1 until HandleGetSessionId parses a value; GetSessionId reports success by
        /// comparing against it.
        /// </summary>
        int sessionId = -1;

        internal G2RemoteTest(string commandLineArguments, string appPath, ResourceID sceneId, string runtimeFolder,
                            uint? buildId, bool doMemTracking, bool doCheckpointCycle, bool doTestRendering, string remoteHost,
                            string psexecPath, string username, string password, int timeOut)
            : base(commandLineArguments, appPath, sceneId, TargetPlatformID.PC, buildId,
                   doMemTracking, runtimeFolder, doCheckpointCycle, timeOut)
        {
            this.remoteHost = remoteHost;
            this.psexecPath = psexecPath;

            // -d returns without waiting for the engine, -s runs it as the system account and -w
            // sets the remote working directory. The session and engine path are appended later,
            // once the session is known.
            psexecArgs = string.Format(@"-accepteula -d -s \\{0} -w {1}", remoteHost, appPath);
            pskillArgs = string.Format(@"-accepteula \\{0}", remoteHost);

            //Add authentication if supplied...otherwise we're using implicit authentication for the remote host
            if (!username.IsNullOrEmpty() && !password.IsNullOrEmpty())
            {
                var auth = string.Format(" -u {0} -p {1}", username, password);
                psexecArgs += auth;
                pskillArgs += auth;
            }

            // Builds a pattern of the escaped user name followed by whitespace and a number,
            // matched against "query session" output on the remote host. Single quotes are doubled
            // because the pattern is embedded in a single-quoted PowerShell string. Without a user
            // name the implicit authentication logs in as the current user, whose session is used.
            sessionIdRx = string.Format(@"{0}\s+(\d+)",
                                        Regex.Escape((username.IsNullOrEmpty() ? System.Environment.UserName : username).Replace(@"CYLAFEN.COM\", string.Empty)).Replace("'", "''"));
            // The session query reuses pskillArgs, so it needs the host and credentials added
            // above. Without a session the interactive launch cannot be built, so the process
            // exits with code 1.
            if (!GetSessionId())
            {
                Printer.PrintLine("Failed to get session ID from {0}\nUnable to continue.", remoteHost);
                System.Environment.Exit(1);
            }

            // -i runs the engine in the found desktop session. The user arguments are trimmed at
            // both ends, and null becomes an empty string.
            psexecArgs += string.Format(@" -i {0} ""{1}"" {2}", sessionId, appPath + @"\engine.exe",
                                                         (commandLineArguments ?? string.Empty).TrimStart().TrimEnd());

            // Masks the password in the echoed command line by replacing the " -p <password>"
            // fragment.
            Printer.PrintLine(string.IsNullOrEmpty(password)
                                  ? psexecArgs
                                  : psexecArgs.Replace(" -p " + password, " -p ****"));
        }

        protected override bool TryRunInternal(out string errorMessage, out string errorDetails)
        {
            errorDetails = errorMessage = null;

            Printer.PrintLine("Starting remote engine test");
            if (!StartRemoteEngine())
            {
                errorMessage = "Failed to start engine";
                errorDetails = "Failed to start remote engine - please see log for details";
                Printer.PrintError("Failed to launch engine.");
                return false;
            }
            Printer.PrintLine("Successfully started engine with PID {0} on remote host {1}\nAwaiting trace sink messages", pid, remoteHost);
            // Blocks until the timeout window ends or a crash is detected.
            Run();

            // A crash has already printed its own error, so only the plain timeout case adds one
            // here.
            if (!this.hasStarted && !engineHasCrashed)
            {
                errorMessage = "Scene never initialised.";
                errorDetails = "Timeout occured prior to scene being initialised.";
                Printer.PrintError("Scene never loaded before timeout occurred.");
            }

            Printer.PrintLine("Test has completed, killing engine");
            Thread.Sleep(1000); //We have a problem with dangling output from psexec during it's termination, let it finish.
			// The engine is killed whether the run passed, timed out or crashed.
			if (!Terminate())
			{
				Printer.PrintError("Failed to kill remote engine.");
			}

            // Success depends only on whether any error was printed during the run, including
            // rendering failures reported by HandleRemoteEngineOutput, not on errorMessage.
            if (Printer.HasErrors)
            {
                errorMessage = "TEST COMPLETE: FAILED";
                Printer.PrintLine("TEST COMPLETE: FAILED");
                return false;
            }

            Printer.PrintLine("TEST COMPLETE: SUCCESS");
            return true;
        }

        void Run()
        {
            // Trace messages from the engine arrive through a listener bound to the loopback
            // address.
            using (var trace = new TraceSinkListener(IPAddress.Loopback))
            {
                startTime = DateTime.UtcNow;
                // Example: with TimeOut 60000 and the scene loading after 20 s, startTime is reset
                // at that poll, so the loop runs until about 80 s after the start.
                while (startTime.AddMilliseconds(this.TimeOut) > DateTime.UtcNow)
                {
                    var messages = trace.RetrieveMessages();
                    foreach (var msg in messages)
                    {
                        //We can handle engine output immediately in this fashion, I'd imagine.
                        HandleRemoteEngineOutput(msg.Body);
                        // Pinned messages still go through HandleRemoteEngineOutput but are not
                        // echoed.
                        if (!msg.IsPinnedMessage)
                        {
                            Printer.PrintLine("[{0}] [{2}] {1}", msg.Level, msg.Body, msg.Channel);
                        }
                        // A closed trace connection is treated as a silent crash. The
                        // engineHasCrashed check keeps it from being reported twice.
                        if (msg.Level == TraceMessage.TraceLevel.Error &&
                            msg.Channel.ToLowerInvariant() == "tcptracereceiver" && !engineHasCrashed &&
                            msg.Body.ToLowerInvariant() == "connection closed.")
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

                    // The flag is cleared after use, so the window is reset only once per load
                    // report.
                    if (sceneReadyForGameStart)
                    {
                        Printer.PrintLine("Scene has loaded!");
                        sceneReadyForGameStart = false;
                        startTime = DateTime.UtcNow;
                        hasStarted = true;
                    }

                    Application.DoEvents(); //Process UI
                    // Messages are polled every 5 seconds, so a crash or scene load is noticed up
                    // to 5 seconds late and the run can overrun the timeout by up to one poll.
                    Thread.Sleep(5000);
                    Printer.PrintLine("Time remaining: {0}", (startTime.AddMilliseconds(TimeOut) - DateTime.UtcNow));
                }
            }
            Printer.PrintLine("Test ran for full duration ({0}s)", this.TimeOut);
        }

        
        bool StartRemoteEngine()
        {
            // HandlePSexecOutput parses the engine PID from the launcher output as it arrives.
            var pSexec = new Runner(psexecPath + @"\psexec.exe", psexecArgs, "(psexec): ");
            pSexec.OutputReceived += HandlePSexecOutput;
            pSexec.Execute();

            // The launcher gets one minute to return; running detached, it exits as soon as the
            // engine has been started.
            var exitTimestamp = DateTime.Now.AddMinutes(1);

            while (!pSexec.HasExited)
            {
                if (DateTime.Now > exitTimestamp)
                    return false;
                Printer.PrintLine("Waiting for psexec to terminate...");
                System.Threading.Thread.Sleep(1000);
            }

            if (pid == -1)
                return false;

            // In detached mode the launcher's exit code is the started process ID, so a match with
            // the PID parsed from its output confirms the launch.
            return pSexec.ExitCode == this.pid;
        }

        bool Terminate()
        {
            // Runs taskkill on the remote host through the launcher, forcing the engine PID to
            // end.
            pskillArgs += string.Format(" taskkill /PID {0} /F", pid);
            var pSkill = new Runner(psexecPath + @"\psexec.exe", pskillArgs, "(pskill): ");
            pSkill.Execute();
            int timeout = 10; //Attempt tp terminate 10 times. 

            // Waits up to 10 seconds, one second per check.
            while (!pSkill.HasExited && timeout != 0)
            {
                Thread.Sleep(1000);
                timeout--;
                Printer.PrintLine("Waiting for pskill to terminate.");
            }

            //pskill may not successfully kill the process - it may do, but still have something like:
            //"pskill.exe is not recognized as an internal or external command" printed to stderr...?
            return pSkill.ExitCode == 0 && pSkill.ExitCode != timeout;
        }

        bool GetSessionId()
        {
            // Remote PowerShell script that joins every line of "query session" into one string,
            // collapsing double spaces to single. It matches the user pattern and prints "SID:"
            // with the captured number for HandleGetSessionId to read. Braces are doubled for
            // string.Format.
            var query = string.Format(@"$hack=''; query session | % {{ $hack += $_.Replace('  ', ' ')}}; if($hack -match '{0}') {{ Write-Host ""SID:$($matches[1])"" }}", this.sessionIdRx);
            var internalArgs = string.Format("{0} powershell -Command {1}", pskillArgs, query);
            var getSid = new Runner(psexecPath + @"\psexec.exe", internalArgs, "(session): ");
            getSid.OutputReceived += HandleGetSessionId;
            getSid.SuppressOutput = false;
            getSid.Execute();
            // Waits up to about 10 seconds. sessionId is set from the output callback, so the
            // result depends only on whether a value was parsed.
            for (int timeout = 10; timeout != 0 && !getSid.HasExited; timeout--)
            {
                Application.DoEvents(); //Process UI
                Thread.Sleep(1000);
            }

            return sessionId != -1;
        }

        void HandlePSexecOutput(String line)
        {
            // The line is lowercased so that "Process ID" in any casing matches the lowercase
            // pattern.
            var pidMatchResult = this.pidMatch.Match(line.ToLowerInvariant());
            if (pidMatchResult.Success)
            {
                // TryParse writes pid even when it fails, so pid is reset to -1 to keep
                // StartRemoteEngine from treating it as found.
                if (!int.TryParse(pidMatchResult.Groups[1].Value, out pid))
                {
                    Printer.PrintError("Got PID, but failed to parse it. Fatal error.");
                    pid = -1;
                    return;
                }
                Printer.PrintLine("Got PID {0} from remote host\nEngine has started.", pid);
            }
        }

        void HandleGetSessionId(String line)
        {
            // Only lines carrying the "SID:" marker are parsed; everything else the launcher
            // prints is ignored.
            if (line.Contains("SID:") && !int.TryParse(line.Replace("SID:",string.Empty), out sessionId))
            {
                Printer.PrintError("Failed to extract session ID");
            }
        }

        void HandleRemoteEngineOutput(String line)
        {
            // Checks run in order and stop at the first match; checkpoint and camera completion
            // lines are recognised but need no action here.
            if (line.Contains("Scene initialization complete"))
            {
                sceneReadyForGameStart = true;
                return;
            }
            if (line.Contains(@"Last checkpoint cycled. No more checkpoints."))
            {
                return;
            }
            if (line.Contains(@"Last test camera rendered"))
            {
                return;
            }
            if (line.Contains(@"Rendering test failed"))
            {
                Printer.PrintError("Rendering test failed.");
                return;
            }
            // Matched case-insensitively. Setting engineHasCrashed makes Run stop at its next poll
            // and keeps TryRunInternal from adding the timeout error.
            if (line.ToLowerInvariant().Contains("unhandled exception"))
            {
                Printer.PrintError("Engine crashed.");
                engineHasCrashed = true;
                return;
            }
        }
    }
}
