/*
 * Runs the PC engine.exe standalone and passes it if it reaches a goal in its trace output without
 * exiting. Run starts TraceSink.exe and the engine, then reads the engine's trace messages once a
 * second. The goal is the last test camera when rendering is tested, else the last checkpoint when
 * checkpoints are cycled, else scene load followed by TimeOut milliseconds of running. Output
 * markers set the flags the loops wait on, and an engine exit at any point fails the test.
 * TryRunInternal wraps Run in optional memory tracking, waits 30 s, kills the G2 processes and
 * decides on Printer's error state.
 */
using System;
using RENNOTIX.Tools.G2Utility;
using RENNOTIX.Tools.TraceViewer;
using RENNOTIX.G2.G2Tester;


namespace RENNOTIX.G2.G2Tester
{
    class G2EngineTest : G2EngineTestBase
    {
        TraceSinkReader traceReader;
        Runner engine;
        bool sceneReadyForGameStart = false;
        bool lastCheckPointCycled = false;
        bool lastCameraTested = false;
        /// <summary>
        /// Selects rendering mode in Run, which takes priority over checkpoint cycling.
        /// </summary>
        readonly bool doTestRendering;

        internal G2EngineTest(string commandLineArguments, string appPath, ResourceID sceneId, string runtimeFolder, uint? buildId, bool doMemTracking, bool doCheckpointCycle, bool doTestRendering, int timeOut)
            : base(commandLineArguments, appPath, sceneId, Tools.G2Utility.TargetPlatformID.PC, buildId, doMemTracking, runtimeFolder, doCheckpointCycle, timeOut)
        {
            this.doTestRendering = doTestRendering;
        }


        protected override bool TryRunInternal(out string errorMessage, out string errorDetails)
        {
            errorMessage = null;
            errorDetails = null;

            Printer.PrintLine("Testing initiated for: G2 Engine.exe (STANDALONE)");
            Printer.PrintLine("Running test for scene: " + this.SceneId);

            this.KillG2Processes();

            if (this.DoMemoryTracking)
                this.StartMemoryTracker();

            this.Run();

            if (this.DoMemoryTracking)
                ShutdownMemoryTracker();

            Printer.PrintLine("Waiting 30 seconds for engine to shutdown");
            // Thirty seconds for the engine to close on its own before the G2 processes are
            // killed.
            System.Threading.Thread.Sleep(30000);
            this.KillG2Processes();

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
            // TraceSink.exe is started from the build folder and given 3 s before the engine is
            // launched.
            var tracesink = new Runner(this.ApplicationPath + "\\TraceSink.exe", "", "(TS):");
            tracesink.Execute();
            engine = new Runner(this.ApplicationPath + "\\engine.exe", this.CommandLineArguments, "(engine):");
            System.Threading.Thread.Sleep(3000);
            traceReader = new TraceSinkReader();
            Printer.PrintLine("Starting: " + this.ApplicationPath + "\\engine.exe");
            engine.Execute();
            this.TestStartTime = DateTime.UtcNow;

            if (doTestRendering)
            {
                Printer.PrintLine("Waiting for last test camera to complete (waiting infinitely)...");
                // Rendering and checkpoint modes have no time limit: each waits until its marker
                // appears or the engine exits.
                while (!lastCameraTested && !engine.HasExited)
                {
                    foreach (var s in this.traceReader.getProcessMessages("engine"))
                        this.HandleEngineOutputData(s);
                    System.Windows.Forms.Application.DoEvents();
                    System.Threading.Thread.Sleep(1000);
                }
            }
            else if (this.DoCheckpointCycle)
            {
                Printer.PrintLine("Waiting for last checkpoint to complete (waiting infinitely)...");
                while (!lastCheckPointCycled && !engine.HasExited)
                {
                    foreach(var s in this.traceReader.getProcessMessages("engine"))
                        this.HandleEngineOutputData(s);
                    System.Windows.Forms.Application.DoEvents();
                    System.Threading.Thread.Sleep(1000);
                }
            }
            else
            {
                Printer.PrintLine("Waiting for scene to load (waiting infinitely)...");
                while (!sceneReadyForGameStart && !engine.HasExited)
                {
                    foreach(var s in this.traceReader.getProcessMessages("engine"))
                        this.HandleEngineOutputData(s);
                    System.Windows.Forms.Application.DoEvents();
                    System.Threading.Thread.Sleep(1000);
                }
                // The countdown starts only after the load loop; if the engine has already exited,
                // the loop below is skipped and the exit check reports failure.
                var countDownInMs = this.TimeOut;

                var inSeconds = ((double)countDownInMs) / 1000d;
                Printer.PrintLine("Scene loaded, now running for " + inSeconds + " seconds...");
                while (countDownInMs > 0 && !engine.HasExited)
                {
                    foreach (var s in this.traceReader.getProcessMessages("engine"))
                        this.HandleEngineOutputData(s);
                    System.Windows.Forms.Application.DoEvents();
                    System.Threading.Thread.Sleep(1000);
                    // E.g. TimeOut 12000 counts 11000, 10000, ... down to 0 and prints at 10000,
                    // 5000 and 0, while 2500 goes 1500, 500, -500 and never prints. An engine exit
                    // sets -1 to end the loop.
                    countDownInMs = engine.HasExited ? -1 : countDownInMs - 1000;
                    if (countDownInMs % 5000 == 0)
                        Printer.PrintLine("Running scene... {0} seconds left", countDownInMs / 1000);
                }
            }
            // The reader is disposed in every mode before the exit check.
            this.traceReader.dispose();
            if (engine.HasExited)
            {
                Printer.PrintError("Engine terminated unexpectedly during execution. Test failed.");
                return;
            }

            Printer.PrintLine("Scene was successfully run for the duration of the defined timespan. Terminating engine");

        }

        private void HandleEngineOutputData(string line)
        {
            // Because of the else-if chain, a line sets at most one flag: the first marker it
            // contains, in this order.
            if (line.Contains("Scene initialization complete"))
            {
                this.sceneReadyForGameStart = true;
            }
            else if (line.Contains("Last checkpoint cycled. No more checkpoints."))
            {
                this.lastCheckPointCycled = true;
            }
            else if (line.Contains("Last test camera rendered"))
            {
                this.lastCameraTested = true;
            }
            else if (line.Contains("Rendering test failed"))
                Printer.PrintError("Rendering test failed.");
        }
    }
}
