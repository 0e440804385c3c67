/*
 * Runs engine.exe on a scene with performance profiling switched on and waits for two stages in
 * its output: scene initialization, then the microprofile dump. HandleEngineOutputData sets the
 * flags that Run polls and captures the dump path, which Run publishes as a TeamCity parameter.
 * Failure is reported through Printer, and TryRunInternal checks it after killing the processes.
 */
using System;
using RENNOTIX.Tools.G2Utility;
using RENNOTIX.ToolsBase.Model.ConsoleAutomation;
using System.Threading;
using System.Windows.Forms;
using Path = System.IO.Path;

namespace RENNOTIX.G2.G2Tester
{
    class G2EngineMicroProfiler : G2EngineTestBase
    {
        private Runner engine;
        private bool sceneReadyForGameStart;
        private bool microProfileDumped;
        private string microProfilePath = "";
        internal G2EngineMicroProfiler(string commandLineArguments, string appPath, ResourceID sceneId, string runtimeFolder,uint? buildId, bool doMemTracking, bool doCheckpointCycle, int timeOut)
            : base(commandLineArguments, appPath, sceneId, TargetPlatformID.PC, buildId, doMemTracking, runtimeFolder, doCheckpointCycle, timeOut)
        {
            // Appends the scene and the profiling console commands to the caller's arguments;
            // SceneId is inserted through its ToString.
            CommandLineArguments = string.Format(CommandLineArguments + "-ao CapWorkerThreads 1 -ao SCENE_FILE \"{0}\" ConsoleCmd PerformanceProfile_Enabled 1 ConsoleCmd PerformanceProfile_AutoStart 1 ConsoleCmd debug_DisableTracePrint 0", SceneId);
        }

        protected override bool TryRunInternal(out string errorMessage, out string errorDetails)
        {
            errorMessage = null;
            errorDetails = null;

            Printer.PrintLine("Testing initiated for: G2 Engine.exe (MicroProfile)");
            Printer.PrintLine("Running test for scene: " + SceneId);

            KillG2Processes();
            Run();

            Printer.PrintLine("Waiting 2 seconds for engine to shutdown");
            Thread.Sleep(2000);
            KillG2Processes();

            if (Printer.HasErrors)
            {
                errorMessage = "TEST COMPLETE: FAILED";
                Printer.PrintLine("TEST COMPLETE: FAILED");
                return false;
            }

            Printer.PrintLine("TEST COMPLETE: SUCCESS");
            return true;
        }

        private void Run()
        {
            engine = new Runner(ApplicationPath + "\\engine.exe", CommandLineArguments, "(engine):");
            engine.OutputReceived += HandleEngineOutputData;

            Printer.PrintLine("Starting: " + ApplicationPath + "\\engine.exe");
            engine.Execute();
            TestStartTime = DateTime.UtcNow;
            int waitTime = TimeOut;
            int waitTimeInSeconds = waitTime / 1000;
            Printer.PrintLine("Engine started - running for {0}", waitTimeInSeconds);

            // First stage: polls every 100 ms for up to TimeOut ms until the scene is ready or the
            // engine exits.
            while (waitTime > 0 && !engine.HasExited)
            {
                Application.DoEvents();
                Thread.Sleep(100);
                waitTime = (!engine.HasExited && !sceneReadyForGameStart) ? waitTime - 100 : -1;
            }
            if (!sceneReadyForGameStart)
            {
                Printer.PrintError("Scene never loaded.");
                return;
            }

            // The second stage gets a fresh TimeOut for the profile to finish, counted from when
            // the scene became ready.
            waitTime = TimeOut;
            microProfileDumped = false;
            while (waitTime > 0 && !engine.HasExited)
            {
                Application.DoEvents();
                Thread.Sleep(100);
                waitTime = !engine.HasExited && !microProfileDumped ? waitTime - 100 : -1;
            }
            // The path is published even when the dump never finished, in which case it may still
            // be empty.
            Printer.PrintLine("##teamcity[setParameter name='env.microProfilePath' value='" + microProfilePath + "']");
            if (!microProfileDumped)
            {
                Printer.PrintError("For some reason the Profiler didn't finish in time!");
            }
            // An engine that exited fails the test even if the profile was dumped.
            if (engine.HasExited)
            {
                Printer.PrintError("Engine terminated unexpectedly during execution. Test failed.");
                return;
            }


            Printer.PrintLine("Scene was successfully run for the duration of the defined timespan. Terminating engine");
        }

        /// <summary>
        /// Called for each output line. Scene readiness needs an exact line match, while the two
        /// microprofile markers may appear anywhere in the line.
        /// </summary>
        private void HandleEngineOutputData(string line)
        {
            if(line.Equals("Scene initialization complete"))
            {
                sceneReadyForGameStart = true;
            }
            else if (line.Contains("Dumping microprofile to"))
            {
                // Skips 24 characters, the length of 'Dumping microprofile to ' with its trailing
                // space, so the rest of the line becomes the path when the marker starts the line.
                microProfilePath = line.Substring(24);
            }
            else if (line.Contains("MICROPROFILE DONE"))
            {
                microProfileDumped = true;
            }
        }
    }
}
