/*
 * Runs the PC engine.exe with the given scene and judges an audio dialog test from trace messages
 * on one channel. Run launches the engine and polls a local TraceSink listener once a second. Each
 * ActorWorldDialogTest message is printed as a pass or an error and restarts a 120-second silence
 * timer. The test ends after that silence or when the engine exits, an exit counting as failure;
 * TryRunInternal then waits 2 s, kills the G2 processes and decides on Printer's error state.
 */
using System;
using System.Net;
using RENNOTIX.Tools.G2Utility;
using RENNOTIX.Tools.TraceViewer;
using RENNOTIX.G2.G2Tester;


namespace RENNOTIX.G2.G2Tester
{
    class G2EngineSushiWorldAudioTest : G2EngineTestBase
    {
        /// <summary>
        /// Time of the last dialog-channel message, or of the engine start; the test ends once more
        /// than 120 s have passed since it.
        /// </summary>
        private DateTime lastMessage;
        private Runner engine;
        private string blockOpen = "";
        private bool dialogTestDone = false;

        internal G2EngineSushiWorldAudioTest(string commandLineArguments, string appPath, ResourceID sceneId, string runtimeFolder, uint? buildId, bool doMemTracking, bool doCheckpointCycle, int timeOut)
            : base(commandLineArguments, appPath, sceneId, Tools.G2Utility.TargetPlatformID.PC, buildId, doMemTracking, runtimeFolder, doCheckpointCycle, timeOut)
        {
            this.CommandLineArguments = String.Format(CommandLineArguments + " -ao SCENE_FILE \"{0}\" -ao QUICK_EXIT false", SceneId);

        }


        protected override bool TryRunInternal(out string errorMessage, out string errorDetails)
        {
            errorMessage = null;
            errorDetails = null;

            Printer.PrintLine("Testing initiated for: G2 Engine.exe (Audio Dialog Test)");
            Printer.PrintLine("Running test for scene: " + this.SceneId);

            this.KillG2Processes();
            this.Run();

            Printer.PrintLine("Waiting 2 seconds before killing the engine");
            System.Threading.Thread.Sleep(2000);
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
            engine = new Runner(this.ApplicationPath + "\\engine.exe", this.CommandLineArguments, "(engine):");
            Printer.PrintLine("Starting: " + this.ApplicationPath + "\\engine.exe");
            engine.Execute();
            Printer.PrintLine("Engine started - starting test");
            lastMessage = DateTime.Now;
            using (TraceSinkListener tracesink = new TraceSinkListener(IPAddress.Loopback))
            {
                while (!dialogTestDone)
                {
                    var messages = tracesink.RetrieveMessages();

                    foreach (var msg in messages)
                    {
                        if (msg.Channel == "ActorWorldDialogTest")
                            HandleActorWorldDialogOutput(msg.Body);
                    }

                    // Silence is measured from the last message on the dialog channel, so other
                    // channels do not keep the test alive; e.g. a last message at t=0 ends the
                    // test on the first poll after t=120 s.
                    double tickCount = DateTime.Now.Subtract(lastMessage).TotalSeconds;
                    if (tickCount > 120)
                    {
                        dialogTestDone = true;
                        Printer.PrintLine("Dialog Test is Done");
                        break;
                    }
                    if (engine.HasExited)
                        break;
                    System.Windows.Forms.Application.DoEvents();
                    System.Threading.Thread.Sleep(1000);
                }
            }
            // Ending by silence leaves the engine running, which is the passing case; an exit at
            // any point, even after every dialog has passed, is reported as failure.
            if (engine.HasExited)
            {
                Printer.PrintError("Engine terminated unexpectedly during execution. Test failed.");
            }
        }

        private void HandleActorWorldDialogOutput(String line)
        {
            // FAILED is checked first, so a line containing both words counts as a failure; lines
            // with neither word still reset the timer below.
            if (line.Contains("FAILED"))
            {
                Printer.PrintError(line);
            }
            else if (line.Contains("SUCCESS"))
            {
                Printer.PrintLine(line);
            }

            lastMessage = DateTime.Now;
        }
    }
}
