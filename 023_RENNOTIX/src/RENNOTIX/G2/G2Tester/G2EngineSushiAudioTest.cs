/*
 * Runs engine.exe on a scene and follows a dialog test through trace messages read from a
 * TraceSinkListener on the loopback address. Messages on the ActorDialogTest channel become
 * errors, progress lines and TeamCity blocks, and messages on other channels are checked for the
 * completion marker. Run loops until the test finishes, no dialog message has arrived for 300
 * seconds, or the engine exits. TryRunInternal then kills the processes and decides the result
 * from Printer.HasErrors.
 */
using System;
using RENNOTIX.Tools.G2Utility;
using RENNOTIX.ToolsBase.Model.ConsoleAutomation;
using System.Windows.Forms;
using RENNOTIX.Tools.TraceViewer;
using RENNOTIX.Tools.Trace;

namespace RENNOTIX.G2.G2Tester
{
    class G2EngineSushiAudioTest : G2EngineTestBase
    {
        /// <summary>
        /// Time of the last ActorDialogTest message, first set when the engine starts; messages on
        /// other channels don't refresh it.
        /// </summary>
        private DateTime lastMessage;
        private Runner engine;
        private bool dialogTestDone;
        /// <summary>
        /// Name of the last TeamCity block opened by a START line, closed when a SUMMARY line
        /// arrives.
        /// </summary>
        private string blockOpen = "";
        internal G2EngineSushiAudioTest(string commandLineArguments, string appPath, ResourceID sceneId, string runtimeFolder,uint? buildId, bool doMemTracking, bool doCheckpointCycle, int timeOut)
            : base(commandLineArguments, appPath, sceneId, TargetPlatformID.PC, buildId, doMemTracking, runtimeFolder, doCheckpointCycle, timeOut)
        {
            // Adds the scene and QUICK_EXIT false to the caller's arguments; SceneId is inserted
            // through its ToString.
            CommandLineArguments = string.Format(CommandLineArguments + " -ao SCENE_FILE \"{0}\" -ao QUICK_EXIT false", SceneId);
        }

        protected override bool TryRunInternal(out string errorMessage, out string errorDetails)
        {
            errorMessage = null;
            errorDetails = null;

            Printer.PrintLine("Testing initiated for: G2 Engine.exe (Audio Dialog Test)");
            Printer.PrintLine("Running test for scene: " + SceneId);

            KillG2Processes();
            Run();
            Printer.PrintLine("Waiting 2 seconds before killing the engine");
            System.Threading.Thread.Sleep(2000);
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

            Printer.PrintLine("Starting: " + ApplicationPath + "\\engine.exe");

            engine.Execute();
            Printer.PrintLine("Engine started - starting test");
            lastMessage = DateTime.Now;

            // The listener is disposed when the loop ends, whichever way it ends.
            using (TraceSinkListener listener = new TraceSinkListener(System.Net.IPAddress.Loopback))
            {
                while (!dialogTestDone)
                {
                    // Polls once per second, and each batch is dispatched by channel before the
                    // end conditions are checked.
                    TraceMessage[] newMessages = listener.RetrieveMessages();
                    foreach (TraceMessage newMessage in newMessages)
                    {
                        if (newMessage.Channel == "ActorDialogTest")
                        {
                            HandleActorDialogOutput(newMessage.Body);
                        }
                        else
                        {
                            HandleEngineOutputData(newMessage.Body);
                        }
                    }
                    if (dialogTestDone)
                    {
                        Printer.PrintLine("Dialog Test is Done");
                        break;
                    }
                    double timeSinceLastOutput = DateTime.Now.Subtract(lastMessage).TotalSeconds;

                    // 300 seconds without an ActorDialogTest message ends the test with an error,
                    // and setting the done flag stops the loop.
                    if (timeSinceLastOutput > 300)
                    {
                        dialogTestDone = true;
                        Printer.PrintError("Dialog didn't finish correctly");
                        break;
                    }

                    // An exited engine ends the loop without waiting for the stall timeout; its
                    // error is printed after the listener is disposed.
                    if (engine.HasExited)
                    {
                        break;
                    }

                    Application.DoEvents();
                    System.Threading.Thread.Sleep(1000);
                }
            }
            if (engine.HasExited)
            {
                Printer.PrintError("Engine terminated unexpectedly during execution. Test failed.");
            }
        }

        /// <summary>
        /// The completion marker is looked for only in messages from channels other than
        /// ActorDialogTest.
        /// </summary>
        private void HandleEngineOutputData(string line)
        {
            if (line.Contains("DIALOG_TEST_DONE"))
            {
                dialogTestDone = true;
            }
        }
            
        /// <summary>
        /// The checks run in order, so a line containing both FAILED and SUMMARY is printed as an
        /// error and does not close the open block. Every dialog message, matching or not, resets
        /// the stall timer.
        /// </summary>
        private void HandleActorDialogOutput(string line)
        {
            if(line.Contains("FAILED"))
            {
                Printer.PrintError(line);
            }
            else if(line.Contains("SUCCESS"))
            {
                Printer.PrintLine(line);
            }
            else if(line.Contains("SUMMARY"))
            {
                Console.Out.WriteLine(string.Format("##teamcity[blockClosed name='{0}']", blockOpen));
                Printer.PrintLine(line);
            }
            else if(line.StartsWith("START"))
            {
                // Drops the first 8 characters and keeps the text up to one character before the
                // first '|': 'START - abc |x' gives 'abc |x' and then 'abc'.
                string substring = line.Substring(8);
                blockOpen = substring.Substring(0, (substring.IndexOf('|') - 1));
                Console.Out.WriteLine(string.Format("##teamcity[blockOpened name='{0}']", blockOpen));
                Printer.PrintLine(line);
            }
            lastMessage = DateTime.Now;
        }
    }
}
