/*
 * Runs one smoke test of a scene on the local engine. The engine starts with memory-debug,
 * checkpoint-cycle and rendering-test options, and its output is scanned while the process waits
 * for the gameplay start event. After that event the scene keeps running for ten more seconds.
 * Output lines naming deprecated aspects are collected and appended to a text file after shutdown,
 * and the result depends only on whether Printer recorded an error.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Windows.Forms;
using RENNOTIX.Tools.G2Utility;

namespace RENNOTIX.G2.G2Tester
{
	internal class G2EngineSushiTest : G2EngineTestBase
	{
		private Runner engine;
		private bool sceneReadyForGameStart;
		/// <summary>
		/// Text from each deprecated-aspect output line; HandleEngineOutputData fills it and
		/// DoDeprecations writes it out.
		/// </summary>
		private List<string> deprecated;

		internal G2EngineSushiTest(string commandLineArguments,
						  string appPath, ResourceID sceneId,
						  string runtimeFolder, uint? buildId,
						  bool doMemTracking, bool doCheckpointCycle, bool doTestRendering, int timeOut) : base(commandLineArguments, appPath, sceneId, TargetPlatformID.PC, buildId, doMemTracking, runtimeFolder, doCheckpointCycle, timeOut)
		{
			// The boolean options are formatted as True or False.
			CommandLineArguments = string.Format(@"{0} -ao SCENE_FILE ""{1}"" " +
												 @"-ao MEMDEBUG {2} -ao CycleCheckPoints {3} -ao TEST_RENDERING {4} -ao QUICK_EXIT false " +
												 @" ConsoleCmd debug_disableTracePrint 0",
												 CommandLineArguments,
												 SceneId,
												 doMemTracking,
												 DoCheckpointCycle,
												 doTestRendering).Trim();
			deprecated = new List<string>();
		}

		protected override bool TryRunInternal(out string errorMessage, out string errorDetails)
		{
			errorMessage = null;
			errorDetails = null;

			Printer.PrintLine("Testing initiated for: G2 Engine.exe (SUSHIBUILD)");
			Printer.PrintLine("Running test for scene: " + SceneId);
			KillG2Processes();

			// The memory tracker runs only around the engine run, before the final process kill.
			if (DoMemoryTracking)
			{
				StartMemoryTracker();
			}

			Run();

			if (DoMemoryTracking)
			{
				ShutdownMemoryTracker();
			}

			Printer.PrintLine("Waiting 2 seconds for engine to shutdown");
			System.Threading.Thread.Sleep(2000);

			KillG2Processes();
			DoDeprecations();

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

		private void Run()
		{
			engine = new Runner(ApplicationPath + @"\engine.exe", CommandLineArguments, "(engine):");
			engine.OutputReceived += HandleEngineOutputData;

			Printer.PrintLine("Starting: " + ApplicationPath + @"\engine.exe");
			engine.Execute();

			TestStartTime = DateTime.UtcNow;
			// TimeOut is in milliseconds; e.g. 60000 gives up to 600 polls of 100 ms, with
			// countdown lines at 55000, 50000 and so on.
			int wait = TimeOut;

			int toOut = wait / 1000;
			Printer.PrintLine("Engine started - running for {0}", toOut);
			while (wait > 0 && !engine.HasExited)
			{
				Application.DoEvents();
				System.Threading.Thread.Sleep(100);
				wait = (!engine.HasExited && !sceneReadyForGameStart) ? (wait - 100) : -1;
				if (wait % 5000 == 0)
				{
					Printer.PrintLine("Waiting for scene to load... {0} seconds left", wait / 1000);
				}
			}

			// Once the scene has started, the engine must stay alive for 10 more seconds; an exit
			// during that time is caught by the check below.
			if (sceneReadyForGameStart && !engine.HasExited)
			{
				Printer.PrintLine("Running scene for 10 seconds");
				wait = 10000;
				while (wait > 0 && !engine.HasExited)
				{
					Application.DoEvents();
					System.Threading.Thread.Sleep(100);
					wait = (!engine.HasExited) ? (wait - 100) : -1;
				}
			}
			else if (!sceneReadyForGameStart && !engine.HasExited)
			{
				Printer.PrintError("Scene didn't load in time.");
			}

			if (engine.HasExited)
			{
				Printer.PrintError("Engine terminated unexpectedly during execution. Test failed.");
				return;
			}
			else if (!Printer.HasErrors)
			{
				Printer.PrintLine("Scene was successfully run for the duration of the defined timespan. Terminating engine");
			}
		}


		private void DoDeprecations()
		{
			if (EnumerableUtil.IsEmpty(deprecated))
			{
				return;
			}

			// Appends the scene id and then one entry per line to deprecated.txt in the working
			// directory, so repeated runs accumulate.
			using (StreamWriter sw = new StreamWriter("deprecated.txt", true))
			{
				sw.WriteLine(SceneId.ToString());
				foreach (string s in deprecated)
				{
					sw.WriteLine(s);
				}
					
			}
		}

		private void HandleEngineOutputData(string line)
		{
			if (line.Contains("Game event fired GameplayStart()"))
			{
				sceneReadyForGameStart = true;
			}
			else if (line.Contains("Rendering test failed"))
			{
				Printer.PrintError("Rendering test failed.");
			}
			else if (line.StartsWith("ZDeprecatedAspect::Init:"))
			{
				// Skips the 24-character prefix plus the one character after it.
				deprecated.Add(line.Substring(25));
			}
		}
	}
}
