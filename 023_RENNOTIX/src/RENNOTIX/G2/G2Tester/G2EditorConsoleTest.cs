/*
 * Runs an end-to-end check in which the desktop editor connects to an engine running on a durango
 * or orbis console kit, with pass or fail judged by whether errors reached Printer. TryRunInternal
 * stops leftover processes and installs a user settings file, then Run starts the local trace sink
 * and resource server, deploys and launches the engine on the chosen kit, starts the editor, and
 * watches trace messages until TimeOut passes or a crash shows up. Helpers report problems through
 * Printer.PrintError rather than return values, so each stage checks Printer.HasErrors before
 * going on. On orbis, console output is also watched for a core dump, which is then parsed into a
 * call stack.
 */
using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text.RegularExpressions;
using System.Threading;
using System.Windows.Forms;
using RENNOTIX.Tools.Trace;
using RENNOTIX.Tools.TraceViewer;
using RENNOTIX.Tools.G2Utility;
using RENNOTIX.ToolsBase.Model.ConsoleAutomation;

namespace RENNOTIX.G2.G2Tester
{
	internal sealed class G2EditorConsoleTest : G2EngineTestBase
	{
		private const string DURANGO_XDK_PATH = @"c:\program files (x86)\Microsoft Durango XDK\bin\";
		private const string ORBIS_SDK_PATH = @"C:/Program Files (x86)/SCE/ORBIS/Tools/Target Manager Server/bin/";

		#region fields

		/// <summary>
		/// Set once the console engine is up; RunTest measures TimeOut from here, so deploy and
		/// launch time are not counted.
		/// </summary>
		private DateTime startTime;

		private Runner editor;
		/// <summary>
		/// Resource server process; it and the editor report an unexpected exit through
		/// resourceDead while the test runs.
		/// </summary>
		private Runner rs;

		/// <summary>
		/// Written by startRunnerAndWaitTrace; it stays false if the process exits or the wait runs
		/// out before the expected trace line shows up.
		/// </summary>
		private bool runnerInitialized;
		private TraceSinkReader traceReader;
		/// <summary>
		/// Latched by HandleRemoteEngineOutput when an exception banner arrives, and ends RunTest
		/// early.
		/// </summary>
		private bool engineHasCrashed;

		/// <summary>
		/// Set when the console engine traces that scene initialization is complete; if still false
		/// after RunTest, the editor is taken to have never connected.
		/// </summary>
		private bool sceneReadyForGameStart;

		/// <summary>
		/// Both are captured from deploy output by HandleDeployOutput; DeployBinaries fails if
		/// either is still null, and aaumid is what StartEngine launches.
		/// </summary>
		private string aaumid;
		private string packageId;

		/// <summary>
		/// Latched true by HandleRemoteLaunch and never reset, so once a launch succeeds every
		/// later StartEngine call returns true.
		/// </summary>
		private bool engineLaunchSuccessful;

		/// <summary>
		/// Core dump flags come from orbis kit console output: in progress means writing started,
		/// completed means it finished; awaitCrashDump and Run read them.
		/// </summary>
		private bool coreDumpCompleted;
		private bool coreDumpInProgress;

		/// <summary>
		/// Holds the orbis engine run and later the reboot command, since restartOrbisKit reuses
		/// this field.
		/// </summary>
		private Runner kitRunner;
		private Runner consoleRunner;
		/// <summary>
		/// Either "durango" or "orbis"; any other value makes Run stop with an error, and RunTest
		/// matches trace process names against it.
		/// </summary>
		private string console = "";
		private readonly string consoleIp = "";
		private string consoleBuildPath = "";
		/// <summary>
		/// Group 1 takes the dump directory up to its final slash and group 2 the file name ending
		/// in orbisdmp, both from the braces after the named keys.
		/// </summary>
		private readonly Regex rxExtractCoreDumpPath = new Regex(@"notifyAppCrash\(\).+coredumpPath=\{(.+/)\}.+coreFileName=\{(.+orbisdmp)\}", RegexOptions.Compiled | RegexOptions.IgnoreCase | RegexOptions.Multiline);
		private string coreDumpPath = string.Empty;
		/// <summary>
		/// Drive letter the kit file system is mapped to; mapDriveTo replaces it with an empty
		/// string on failure, which PrintCoreDump then rejects.
		/// </summary>
		private string localMountPoint = "o";
		private readonly string dumpParserPath = string.Empty;

		#endregion

		public G2EditorConsoleTest(string commandLineArguments, string appPath, ResourceID sceneId,
			string runtimefolder, uint? buildId, bool doMemTracking, bool doCheckpointCycle, int timeOut,
			string consoleType, string ipConsole, string buildPathConsole, string orbisdumper)
			: base(commandLineArguments, appPath, sceneId, TargetPlatformID.ConsoleEditor, buildId,
				doMemTracking, runtimefolder, doCheckpointCycle, timeOut)
		{
			// Console settings are kept apart from the base arguments because only this class uses
			// them to choose a platform, address the kit and parse dumps.
			console = consoleType;
			consoleIp = ipConsole;
			consoleBuildPath = buildPathConsole;
			dumpParserPath = orbisdumper;
		}

		protected override bool TryRunInternal(out string errorMessage, out string errorDetails)
		{
			errorMessage = null;
			errorDetails = null;

			// Filled by Run and handed back as errorDetails only when the test ends as failed.
			var testerror = "";
			try
			{
				// Errors already on Printer would make the final HasErrors check fail regardless,
				// so starting is refused.
				if (Printer.HasErrors)
				{
					errorMessage = "Unable to start, errors had already occurred.";
					return false;
				}

				Printer.PrintLine("Testing Editor");
				KillG2Processes();
				if (Printer.HasErrors)
				{
					errorMessage = "KillG2Processes failed.";
					return false;
				}

				// The editor reads its settings from the user profile, so the prepared file must
				// be in place before Run starts the editor.
				copyUserConfig("g2tester-editorconsole-user-settings.config");
				if (Printer.HasErrors)
				{
					errorMessage = "could not copy user file";
					return false;
				}

				// Run reports failures both through Printer and through testerror; cleanup below
				// runs whatever the outcome.
				Run(out testerror);

				Printer.PrintLine("Cleaning up editor userfile");
				RemoveUserConfig();

				// The kit is rebooted so that an engine still running there does not carry over
				// into the next run.
				if (console.Equals("orbis"))
				{
					Printer.PrintLine("Restarting Orbis");
					restartOrbisKit();
				}

				// The pause gives processes time to close on their own before KillG2Processes ends
				// whatever is left.
				Printer.PrintLine("Waiting 5 seconds to shutdown G2");
				Thread.Sleep(5000);
				KillG2Processes();
			}
			catch (TargetException e)
			{
				// Only TargetException is caught here; the error it records makes the HasErrors
				// check below report failure, while other exception types go up to the caller.
				Printer.PrintError("Exception Thrown. Aborting execution.\n" + e.Message);
			}

			// Success is judged only by whether any error was printed during the run, not by a
			// single return value.
			if (Printer.HasErrors)
			{
				errorMessage = "TEST COMPLETE: FAILED";
				errorDetails = testerror;
				Printer.PrintLine(errorMessage);
				return false;
			}
			
			Printer.PrintLine("TEST COMPLETE: SUCCESS");
			return true;
		}

		/// <summary>
		/// Polls the local trace sink every 500 ms for up to time milliseconds, echoing non-pinned
		/// messages, and returns as soon as a message from a process whose name contains process
		/// carries trace in its body. On timeout it only prints an error, so callers find out
		/// through Printer.HasErrors.
		/// </summary>
		private void waitForTrace(string trace, string process, int time)
		{
			var start = DateTime.UtcNow;
			using (var traceSinkListener = new TraceSinkListener(IPAddress.Loopback))
			{
				while (start.AddMilliseconds(time) > DateTime.UtcNow)
				{
					TraceMessage[] messages = traceSinkListener.RetrieveMessages();
					foreach (var message in messages)
					{
						if (!message.IsPinnedMessage)
						{
							Printer.PrintLine("[{0}] [{2}] {1}", message.Level, message.Body, message.Channel);
						}
						if (message.ProcessName.Contains(process) && message.Body.Contains(trace))
						{
							Printer.PrintLine("Engine server on console ready and waiting for connection");
							return;
						}
					}
					Application.DoEvents();
					Thread.Sleep(500);
				}
			}
			Printer.PrintError("Engine server on console was not ready in time");
		}

		#region xboxstuff

		private bool DeployBinaries(string path)
		{
			// The /x option targets the kit by consoleIp; each output line goes to
			// HandleDeployOutput, which fills packageId and aaumid.
			var runner = new Runner(DURANGO_XDK_PATH + "xbapp", string.Format("deploy /v {0} /s /x:{1}", path,
																			  consoleIp), "(Deploy) :");
			runner.OutputReceived += HandleDeployOutput;
			runner.SuppressOutput = false;
			runner.Execute();
			// Blocks until the deploy tool exits, because its exit code and captured ids decide
			// the result.
			while (!runner.HasExited)
			{
				Thread.Sleep(200);
			}
			return runner.ExitCode == 0 && aaumid != null && packageId != null;
		}

		/// <summary>
		/// For a line like "Package Full Name : Foo_1.0" the regex drops everything up to the first
		/// colon and spaces are removed, giving "Foo_1.0"; a line ending in "!game" in any case
		/// becomes aaumid with its spaces removed.
		/// </summary>
		private void HandleDeployOutput(string line)
		{
			if (line.ToLower().Contains("package full name"))
			{
				var regex = new Regex("^[^:]*:", RegexOptions.IgnoreCase);
				packageId = regex.Replace(line, "").Replace(" ", string.Empty);
			}
			if (line.ToLower().EndsWith("!game"))
			{
				aaumid = line.Replace(" ", string.Empty);
			}
		}

		private bool StartEngine()
		{
			var hostName = Dns.GetHostName();
			var host = Dns.GetHostEntry(hostName);
			// Tells the engine to use this machine's first resolved IPv4 address as resource server,
			// trace sink and editor. If that entry is not reachable from the kit, connection
			// fails.
			var args = string.Format("-ao RUNTIME_PATH \"\" -ao PROJECT_PATH \"E:\\p4\\PRJ_PRO\\main\" -ao CycleCheckPoints \"0\" -ao NO_RESOURCEDB \"0\" -ao PASSIVE \"1\" -ao RESOURCE_SERVER \"{0}\" -ao TRACE_SINK \"{0}\" -ao EDITOR \"{0}\"", host.AddressList.FirstOrDefault(a => a.AddressFamily == AddressFamily.InterNetwork) ?? host.AddressList[0]);
			// Launch success is read from the tool's output via HandleRemoteLaunch, not from its
			// exit code.
			var runner = new Runner(DURANGO_XDK_PATH + "xbapp", string.Format("launch /x:{1} {0} {2}", aaumid, consoleIp, args), "(Starting engine) :");
			runner.OutputReceived += HandleRemoteLaunch;
			runner.SuppressOutput = true;
			runner.Execute();
			while (!runner.HasExited)
			{
				Thread.Sleep(200);
			}
			return engineLaunchSuccessful;
		}

		private void HandleRemoteLaunch(string line)
		{
			if (line.ToLower().Contains("successfully") && !engineLaunchSuccessful)
			{
				engineLaunchSuccessful = true;
			}
		}
		#endregion

		/// <summary>
		/// Order matters: the trace sink has to be running before TraceSinkReader and the resource
		/// server need it, and the console engine must wait as a passive server before the editor
		/// starts and connects to it.
		/// </summary>
		private void Run(out string errorMessage)
		{
			errorMessage = null;
			Runner traceSink;
			traceSink = new Runner(ApplicationPath + @"\TraceSink.exe", "", "(TS)");
			traceSink.Execute();

			// Gives the trace sink time to start listening before anything sends trace to it.
			Thread.Sleep(4000);

			traceReader = new TraceSinkReader();

			rs = new Runner(ApplicationPath + @"\resourceserver.exe", "", "(RS):");
			// The wait is counted in 100 ms steps, so 9,000,000 allows 90,000 polls, about 150
			// minutes, plus time spent in each poll.
			startRunnerAndWaitTrace(rs, 9000000, "Resource server started.", "ResourceServer");

			if (Printer.HasErrors)
			{
				errorMessage = "Failed during startup";
				return;
			}

			string InitFailed;

			if (console.Equals("durango"))
			{
				addConsoleXB();
				startDurango(out InitFailed);
			}
			else if (console.Equals("orbis"))
			{
				startOrbis(out InitFailed);
			}
			else
			{
				Printer.PrintError("No console selected!");
				errorMessage = "No console selected!";
				return;
			}

			if (Printer.HasErrors)
			{
				errorMessage = InitFailed;
				return;
			}

			// The test clock starts only after the console is ready, so the TimeOut given to
			// RunTest covers the editor session alone.
			startTime = DateTime.UtcNow;

			// The current directory is saved so it can be restored at the end of a normal run.
			var current = Directory.GetCurrentDirectory();
			if (String.IsNullOrEmpty(ApplicationPath))
			{
				errorMessage = "Applicationpath was null or empty";
				return;
			}

			string directoryName = Path.GetDirectoryName(ApplicationPath);
			if (directoryName == null)
			{
				errorMessage = "Applicationpath was null or empty";
				return;
			}
			Directory.SetCurrentDirectory(directoryName);

			if (Printer.HasErrors)
			{
				return;
			}

			editor = new Runner(ApplicationPath + @"\editor64.exe", "-ao NonInteractiveMode 1", "(editor):");
			// An editor exit during the test is reported as an error through resourceDead.
			editor.ExitedReceived += resourceDead;
			Printer.PrintLine("Starting: " + editor.Name);
			editor.Execute();

			if (Printer.HasErrors)
			{
				errorMessage = "Failed during startup";
				return;
			}

			RunTest();

			if (!sceneReadyForGameStart)
			{
				Printer.PrintError("Console engine did not get a connection from editor!");
			}

			// A crash dump is only looked for on orbis, where handleConsoleOutput tracks it from
			// kit console output.
			if (console.Equals("orbis") == true)
			{
				awaitCrashDump();
				if (coreDumpCompleted)
				{
					if (!PrintCoreDump())
					{
						Printer.PrintError("Failed to parse core dump");
						errorMessage = "Failed to parse core dump";
					}
				}
				else if(coreDumpInProgress)
				{
					Printer.PrintLine("Crash dump did not finish in time.");
				}
			}

			// Exit handlers are removed before TryRunInternal shuts processes down, so that
			// deliberate shutdown is not recorded as a failure.
			rs.ExitedReceived -= resourceDead;
			editor.ExitedReceived -= resourceDead;
			if (kitRunner != null)
				kitRunner.ExitedReceived -= processExited;
			Directory.SetCurrentDirectory(current);
		}

		private void addConsoleXB()
		{
			// Registers the kit by consoleIp; it is started without waiting for it to exit.
			var runner = new Runner(DURANGO_XDK_PATH + "xbconnect.exe", consoleIp, "kit Console:");
			runner.SuppressOutput = true;
			runner.Execute();
		}

		private void startDurango(out string errorMessage)
		{
			errorMessage = null;
			if (!DeployBinaries(consoleBuildPath))
			{
				Printer.PrintError("Failed to deploy package to console.");
				errorMessage = "Failed to deploy package to console.";
				return;
			}
			Printer.PrintLine("Successfully deployed package!\nPackage ID: {0}\naaumid:{1}\n\n", packageId, aaumid);
			Thread.Sleep(5000);
			Printer.PrintLine("Attempting to launch title");
			bool launchSuccessful;
			// Counts attempts made: with five as the limit, StartEngine runs at most five times,
			// with a 60 second pause before each retry, so four pauses in the worst case.
			int retriesLeft = 0;
			do
			{
				if (retriesLeft != 0)
				{
					Printer.PrintLine("Failed to start engine. Will try again in 60 seconds.");
					Thread.Sleep(60000);
					Application.DoEvents();
				}
				launchSuccessful = StartEngine();
				retriesLeft++;
			} while (!launchSuccessful && retriesLeft < 5);
			if (!launchSuccessful)
			{
				Printer.PrintError("I'm giving up!");
				errorMessage = "Failed to start the engine";
				return;
			}

			Printer.PrintLine("xbapp launch successful. Awaiting tracesink output...");
			Printer.PrintLine("Waiting for console engine to be ready for connection");

			// Durango gets five minutes (300000 ms) to reach the passive server state; orbis gets
			// one minute.
			waitForTrace("Passive server waiting for editor to connect", "durango", 300000);
			if(Printer.HasErrors)
				errorMessage = "Engine server on console did not respond in time";
		}

		private void startOrbis(out string errorMessage)
		{
			errorMessage = null;
			addTarget(consoleIp);
			// The kit reads its files from the host through the file-serving root, so the engine
			// cannot start without it.
			if (!setFSRoot(ApplicationPath, consoleIp))
			{
				errorMessage = "Failed to set file-serving rootdir";
				Printer.PrintError("Failed to set FS root");
				return;
			}
			localMountPoint = mapDriveTo();
			// The kit console runner has to be running before the engine starts so that crash
			// output is captured from the start.
			runKitConsole();
			runOnKit();
			if(Printer.HasErrors)
			{
				errorMessage = "Could not start on kit.";
				return;
			}
			waitForTrace("Passive server waiting for editor to connect", "orbis", 60000);
			if (Printer.HasErrors)
				errorMessage = "Engine server on console did not respond in time";
		}

		private void runOnKit()
		{
			var hostName = Dns.GetHostName();
			var host = Dns.GetHostEntry(hostName);
			var args = string.Format("-ao RUNTIME_PATH \"\" -ao PROJECT_PATH \"E:\\p4\\PRJ_PRO\\main\" -ao CycleCheckPoints \"0\" -ao NO_RESOURCEDB \"0\" -ao PASSIVE \"1\" -ao RESOURCE_SERVER \"{0}\" -ao TRACE_SINK \"{0}\" -ao EDITOR \"{0}\"", host.AddressList.FirstOrDefault(a => a.AddressFamily == AddressFamily.InterNetwork) ?? host.AddressList[0]);
			// Doubled backslashes in consoleBuildPath are collapsed, so "D:\\build" becomes
			// "D:\build\engine.elf"; the same host address arguments as StartEngine are added.
			var arguments = string.Format(@"/p /console:process /t {0} /da /k /w {1}\engine.elf {2}", consoleIp, consoleBuildPath.Replace(@"\\", @"\"), args);
			Printer.PrintLine(arguments);
			kitRunner = new Runner(ORBIS_SDK_PATH + "orbis-run.exe", arguments, "engine.elf:");
			// Any exit of the engine on the kit is reported as an error through processExited.
			kitRunner.ExitedReceived += processExited;
			if (!kitRunner.Execute())
			{
				Printer.PrintError("Could not connect and run on " + consoleIp);
			}
		}

		private void runKitConsole()
		{
			consoleRunner = new Runner(ORBIS_SDK_PATH + "orbis-ctrl.exe", "console " + consoleIp, "kit Console:");
			consoleRunner.SuppressOutput = true;
			consoleRunner.OutputReceived += handleConsoleOutput;
			consoleRunner.Execute();
		}

		//notifyAppCrash() is: coredumpPath={[/mnt/user]/temp/}, coreFileName={engine.orbisdmp}, version={1.7}, titleId={CUSA00001 }, clientVer={51678513}
		private void handleConsoleOutput(string s)
		{
			if (s.ToLowerInvariant().Contains("notifyappcrash"))
			{
				var match = rxExtractCoreDumpPath.Match(s);
				if (match.Success)
				{
					coreDumpPath = match.Groups[1].Value.Replace("/user", string.Empty);
					coreDumpPath += match.Groups[2].Value;
					coreDumpPath = string.Format("{0}:\\{1}\\{2}", localMountPoint, consoleIp, coreDumpPath.Replace("/", "\\"));
				}
			}
			if (s.ToLowerInvariant().Contains("coredump complete"))
			{
				coreDumpCompleted = true;
			}
			if (s.ToLowerInvariant().Contains("coredump progress"))
			{
				coreDumpInProgress = true;
			}
		}

		private void awaitCrashDump()
		{
			// Waits only if a dump was seen starting, polling the flag set by handleConsoleOutput
			// for up to 300 seconds while pumping messages.
			if (coreDumpInProgress)
			{
				Printer.PrintLine("Crash dump is being written - waiting 300s");
				var stop = DateTime.Now.AddSeconds(300);
				while (stop > DateTime.Now && !coreDumpCompleted)
				{
					Application.DoEvents();
				}
			}
		}

		private bool PrintCoreDump()
		{
			// Both are needed to reach the dump; localMountPoint is empty when mapping the drive
			// failed.
			if (coreDumpPath.IsNullOrEmpty() || localMountPoint.IsNullOrEmpty())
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
			// The engine.map file is preferred when present, otherwise engine.elf, both in
			// ApplicationPath; the parser gets the dump path and then that file.
			var engineFile = string.Format(File.Exists(ApplicationPath + @"\engine.map") ? @"{0}\engine.map" : @"{0}\engine.elf" , ApplicationPath);
			var runner = new Runner(dumpParserPath, string.Format("{0} {1}", coreDumpPath, engineFile), "");
			runner.Execute();
			while (!runner.HasExited)
			{
				Thread.Sleep(200);
			}
			// The parse counts as successful only when the parser exits with code 0.
			return runner.ExitCode == 0;
		}

		private void processExited(Runner runner)
		{
			Printer.PrintError(runner.Name + " exited with code " + runner.ExitCode);
		}

		private void restartOrbisKit()
		{
			var arguments = string.Format("reboot {0}", consoleIp);
			Printer.PrintLine(arguments);
			kitRunner = new Runner(ORBIS_SDK_PATH + "orbis-ctrl.exe", arguments, "kit restart:");
			kitRunner.Execute();
		}

		private void addTarget(string ip)
		{
			var runner = new Runner(ORBIS_SDK_PATH + "orbis-ctrl.exe", "add " + ip, "add target");
			runner.SuppressOutput = true;
			if (!runner.Execute())
			{
				Printer.PrintError("Could not add target orbis!");
			}
		}

		private bool setFSRoot(string path, string ip)
		{
			Printer.PrintLine("Setting {0} as the file-serving root", ApplicationPath);
			var runner = new Runner(ORBIS_SDK_PATH + "orbis-ctrl", string.Format("fsroot {0}", ApplicationPath), "Set FSRoot:");
			runner.SuppressOutput = true;
			runner.Execute();
			while (!runner.HasExited)
			{
				Thread.Sleep(200);
			}
			return runner.ExitCode == 0;
		}

		/// <summary>
		/// Maps the kit file system to drive "o" and returns that letter, or an empty string on
		/// failure so that PrintCoreDump refuses to use it.
		/// </summary>
		private string mapDriveTo()
		{
			var runner = new Runner(ORBIS_SDK_PATH + "orbis-ctrl.exe", "map o", "map drive:");
			runner.SuppressOutput = true;
			if (!runner.Execute())
			{
				Printer.PrintError("Did not succeed in mapping drive");
				return string.Empty;
			}
			return "o";
		}

		/// <summary>
		/// Polls trace once a second until TimeOut milliseconds after startTime; only messages from
		/// processes whose name contains the console value go to HandleRemoteEngineOutput, so
		/// editor and local traces cannot flag a crash.
		/// </summary>
		private void RunTest()
		{
			using (var traceSinkListener = new TraceSinkListener(IPAddress.Loopback))
			{
				while (startTime.AddMilliseconds(TimeOut) > DateTime.UtcNow)
				{
					TraceMessage[] messages = traceSinkListener.RetrieveMessages();
					foreach (TraceMessage message in messages)
					{
						if (message.ProcessName.Contains(console))
						{
							HandleRemoteEngineOutput(message.Body);
						}

						if (!message.IsPinnedMessage)
						{
							Printer.PrintLine("[{3}] [{0}] [{2}] {1}", message.Level, message.Body, message.Channel, message.ProcessName);
						}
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
			// Integer division drops the remainder, so a TimeOut of 90500 prints 90s.
			Printer.PrintLine("Test ran for full duration ({0}s)", TimeOut / 1000);
		}

		/// <summary>
		/// Only the first matching marker in a line counts; the crash marker is the one that stops
		/// RunTest.
		/// </summary>
		private void HandleRemoteEngineOutput(string line)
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

		private void resourceDead(Runner runner)
		{
			// Prints only the part of the name after its last backslash: "C:\x\resourceserver.exe"
			// gives "resourceserver.exe", and a name without a backslash is printed whole because
			// -1 + 1 is 0.
			Printer.PrintError(runner.Name.Substring(runner.Name.LastIndexOf("\\", StringComparison.Ordinal) + 1) + " terminated unexpectedly during execution. Test failed.");
			Printer.PrintError("Exit code: " + runner.ExitCode);
		}

		
		private void startRunnerAndWaitTrace(Runner runner, int wait, string outputInitialized, string channel)
		{
			runnerInitialized = false;
			runner.ExitedReceived += resourceDead;
			Printer.PrintLine("Starting: " + runner.Name);
			runner.Execute();

			// Old trace is cleared first so that a message from an earlier run cannot count as
			// this runner's start.
			traceReader.clearTraceSink();
			while (wait > 0)
			{
				Application.DoEvents();
				Thread.Sleep(100);

				runnerInitialized = traceReader.messageReceivedContains(channel, outputInitialized);
				// Setting wait to -1 ends the loop at once when the process exits or the expected
				// message arrives; otherwise 100 ms is taken off.
				wait = (runner.HasExited || runnerInitialized) ? -1 : wait - 100;
			}

			if (!runnerInitialized)
			{
				Printer.PrintError(runner.Name + " did not start in time. Test will terminate.");
			}
		}

		private void copyUserConfig(string userconfigFile)
		{
			// The settings folder under the user's application data is created if needed, because
			// File.Copy will not create it.
			if (!Directory.Exists(Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "Editor")))
			{
				try
				{
					Directory.CreateDirectory(Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "Editor"));
				}
				catch (Exception)
				{
					Printer.PrintError("Could not create editor settings directory");
					return;
				}
			}
			try
			{
				var path = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData),
										"Editor/user-settings.config");
				// The shipped template overwrites any existing settings file, and its placeholders
				// are then filled in with the kit address and platform name.
				File.Copy(Path.Combine(Application.StartupPath, userconfigFile), path, true);
				var text = File.ReadAllText(path);
				text = text.Replace("**CONSOLEIP**", consoleIp);
				// For a console value other than these two, the type placeholder is left as it is.
				if(console.Equals("durango"))
				{
					text = text.Replace("**CONSOLETYPE**", "XboxOne");
				}
				else if(console.Equals("orbis"))
				{
					text = text.Replace("**CONSOLETYPE**", "PS4");
				}
				File.WriteAllText(path, text);
			}
			catch (Exception ex)
			{
				Printer.PrintError("Could not copy!");
				Printer.PrintError(ex.ToString());
			}
		}

		private void RemoveUserConfig()
		{
			var file = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData),
									"Editor/user-settings.config");
			// Deletion failures are reported as errors, which makes the test fail at its final
			// check.
			if (File.Exists(file))
			{
				try
				{
					File.Delete(file);
				}
				catch (Exception)
				{
					Printer.PrintError("Could not remove userFile");
				}
			}
		}
	}
}
