/*
 * Drives a scripted controller test against a locally started engine process. The engine is
 * launched and awaited until it reports scene initialization. Then each line of a test definition
 * file runs the controller simulator and waits for an expected engine output line. All waits share
 * mutable fields (listenFor, testDone, runnerInitialized, testStartFound): output event handlers
 * write them, and polling loops read them while pumping Windows Forms events every 100 ms.
 * Progress and failures go to Printer, and per-test start, failure and finish markers go to
 * standard output as build-server service messages; the final result depends only on whether
 * Printer recorded an error.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Windows.Forms;
using RENNOTIX.Tools.G2Utility;

namespace RENNOTIX.G2.G2Tester
{
    internal class G2EngineSushiControllerTest : G2EngineTestBase
    {
        /// <summary>
        /// Substring the currently subscribed output handler looks for; it holds the engine start
        /// marker first and then each test's expected output, and resourceDead also checks it.
        /// </summary>
        private string listenFor;
        private Runner engine;
        private bool runnerInitialized;
        private bool testDone;
        /// <summary>
        /// Seconds component of the clock read right after the controller command returned; test
        /// durations are computed from it.
        /// </summary>
        private double testStartTime;
        private string listenForStart;
        private bool testStartFound;
        private string controllerPath;
        private string testDefinitionPath;
        /// <summary>
        /// One "name: N kb" entry per executed definition line, printed after all tests.
        /// </summary>
        List<string> memUsage;

        internal G2EngineSushiControllerTest(string commandLineArguments,
           string appPath, ResourceID sceneId,
           string runtimeFolder, uint? buildId,
           bool doMemTracking, bool doCheckpointCycle, int timeOut, string controllerPath, string testDefinitionPath) : base(commandLineArguments, appPath, sceneId, TargetPlatformID.PC,
               buildId, doMemTracking, runtimeFolder, doCheckpointCycle, timeOut)
        {
            // Appends the scene file and a console command to the base arguments; Trim removes
            // surrounding blanks when the base arguments are empty.
            CommandLineArguments = string.Format(@"{0} -ao SCENE_FILE ""{1}"" " +
                                                  @" ConsoleCmd debug_disableTracePrint 0", CommandLineArguments, SceneId).Trim();
            this.controllerPath = controllerPath;
            this.testDefinitionPath = testDefinitionPath;
        }

        protected override bool TryRunInternal(out string errorMessage, out string errorDetails)
        {
            errorMessage = null;
            errorDetails = null;

            Printer.PrintLine("Testing initiated for: G2 Engine.exe (SUSHIBUILD)");
            // Processes are killed before the run so a leftover engine cannot interfere, and again
            // after the 2 second pause.
            KillG2Processes();
            Run();

            Printer.PrintLine("Waiting 2 seconds for engine to shutdown");
            System.Threading.Thread.Sleep(2000);
            KillG2Processes();

            // Every failure in Run and the test helpers is reported through Printer, so this flag
            // alone decides the outcome.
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
            // 9,000,000 ms allows up to 2.5 hours for the engine to print its initialization line.
            startRunnerAndWait(engine, 9000000, "Scene initialization complete");

            System.Threading.Thread.Sleep(3500);

            if (!System.IO.File.Exists(testDefinitionPath))
            {
                Printer.PrintError("Test Definition File does not exist");
            }

            // Each non-comment line needs four colon-separated fields: test name, controller
            // argument, expected engine output and seconds to pause afterwards. For example,
            // "testJump:a:Jumped:3" runs the controller with "a", waits for a line containing
            // "Jumped", then pauses 3 s.
            string[] allLines = File.ReadAllLines(testDefinitionPath);

            memUsage = new List<string>();
            foreach (var line in allLines)
            {
                // Lines starting with '#' are skipped; a blank line splits into one field and so
                // ends processing with an error.
                if (!line.StartsWith("#")) //allow comments in the definition file
                {
                    string[] parameters = line.Split(':');
                    if (parameters.Length != 4)
                    {
                        Printer.PrintError("Parameters for test is not correct: " + line);
                        // A malformed line stops processing the rest of the file, and the recorded
                        // error marks the whole run as failed.
                        break;
                    }

                    int duration;
                    if (!int.TryParse(parameters[3], out duration))
                    {
                        Printer.PrintError("Could not determine time for running test. Setting to 5 seconds");
                        duration = 5;
                    }

                    // Seconds to milliseconds for the pause below, e.g. "3" becomes 3000.
                    duration *= 1000;

                    // Names beginning with "test" must first be announced by the engine (see
                    // findTestStart) and get a 20 s timeout; all other names run directly with a
                    // 420 s timeout.
                    if (parameters[0].StartsWith("test"))
                    {
                        runTestFindTest(20000, parameters[0], parameters[2], runControllerSim, parameters[1]);
                    }
                    else
                    {
                        runTest(420000, parameters[0], parameters[2], runControllerSim, parameters[1]);
                    }



                    // The pause happens after every test, whatever its result.
                    System.Threading.Thread.Sleep(duration);

                    // Refresh is needed so WorkingSet64 reflects the current process state;
                    // dividing by 1024 gives kilobytes.
                    if (engine != null && engine.getProcess() != null)
                    {
                        engine.getProcess().Refresh();
                        memUsage.Add(parameters[0] + ": " + engine.getProcess().WorkingSet64 / 1024 + " kb");
                    }

                    // Once the engine has exited no later entry can run, so the loop stops.
                    if (engine.HasExited)
                    {
                        break;
                    }
                }
            }

            if (Printer.HasErrors)
            {
                Printer.PrintError("Error happened during test");
                if (engine.HasExited)
                {
                    Printer.PrintError("Engine terminated unexpectedly during execution. Test failed.");
                }
            }
            else
            {
                Printer.PrintLine("Scene was successfully run for the duration of the defined timespan. Terminating engine");
            }

            Printer.PrintLine("Memory usage after each test:");
            foreach (var memory in memUsage)
            {
                Printer.PrintLine(memory);
            }
            // Detaches the exit handler attached in startRunnerAndWait, so the engine exiting
            // afterwards is not reported as an unexpected termination.
            engine.ExitedReceived -= resourceDead;

        }

        /// <summary>
        /// Runs one entry without waiting for the engine to announce it. It subscribes the output
        /// handler, runs the controller simulator with the given argument, then polls until the
        /// expected output appears, any Printer error exists, or wait milliseconds pass. Returns
        /// the duration in seconds, or 0 when skipped because of an earlier error.
        /// </summary>
        private double runTest(int wait, string testName, string listenForOutput, Func<string, bool> commandToStartTest, string functionArgument)
        {
            if (Printer.HasErrors)
            {
                Printer.PrintError("One or more tests failed. Will not perform test: " + testName);
                return 0;
            }
            // Reset before subscribing so a true left over from the previous test cannot end this
            // one at once.
            testDone = false;
            listenFor = listenForOutput;
            double testEndTime;

            //Inform TeamCity that a test started. with name = test function
            Console.Out.WriteLine("##teamcity[testStarted name='" + testName + "']");
            engine.OutputReceived += HandleEngineTestOutput;

            // A false result (simulator missing or nonzero exit code) is reported as a failed test
            // without waiting.
            bool testStarted = commandToStartTest(functionArgument);
            testStartTime = DateTime.Now.Second;

            if (!testStarted)
            {
                engine.OutputReceived -= HandleEngineTestOutput;
                testEndTime = DateTime.Now.Second - testStartTime;
                //inform about failed output in TeamCity and that the test is complete.
                Console.Out.WriteLine("##teamcity[testFailed name='" + testName + "']");
                Console.Out.WriteLine("##teamcity[testFinished name='" + testName + "' duration='" + testEndTime + "']");
                return testEndTime;
            }

            // The special expected value "!nooutput" marks the test done as soon as the controller
            // has run. The exit handler is also detached, so a later engine exit is not reported
            // as an error.
            if (listenFor.Equals("!nooutput"))
            {
                testDone = true;
                engine.ExitedReceived -= resourceDead;
            }

            Printer.PrintLine("Running " + testName + " Test with a timeout of " + wait / 1000 + " seconds...");
            while (wait > 0)
            {
                Application.DoEvents();
                System.Threading.Thread.Sleep(100);
                // Setting wait to -1 ends the loop at once; e.g. with wait 420000 and no matching
                // output the loop runs 4200 times before timing out.
                wait = (!Printer.HasErrors && !testDone) ? (wait - 100) : -1;
            }

            if (testDone)
            {
                //inform about successful test in TeamCity
                testEndTime = DateTime.Now.Second - testStartTime;
                Console.Out.WriteLine("##teamcity[testFinished name='" + testName + "' duration='" + testEndTime + "']");
            }
            else
            {
                testEndTime = DateTime.Now.Second - testStartTime;
                //inform about failed test in TeamCity
                Printer.PrintError(testName + " did not finish in time!");
                Console.Out.WriteLine("##teamcity[testFailed name='" + testName + "']");
                Console.Out.WriteLine("##teamcity[testFinished name='" + testName + "' duration='" + testEndTime + "']"); 
            }
            // Unsubscribing keeps this handler from setting testDone during the next test's setup.
            engine.OutputReceived -= HandleEngineTestOutput;
            return testEndTime;

            
        }

       

        /// <summary>
        /// Like runTest, but findTestStart first drives the controller until the engine prints the
        /// test name, followed by a 1 s pause. It does not check earlier errors, its wait ends on
        /// engine exit instead of on Printer errors, and it returns -1 when the name never appears.
        /// </summary>
        private double runTestFindTest(int wait, string testName, string listenForOutput, Func<string, bool> commandToStartTest, string functionArgument)
        {
            if (!findTestStart(testName))
            {
                Printer.PrintError("Could not find '" + testName + "' in the scene.");
                return -1;
            }
            System.Threading.Thread.Sleep(1000);
            testDone = false;
            listenFor = listenForOutput;
            double testEndTime;

            //Inform TeamCity that a test started. with name = test function
            Console.Out.WriteLine("##teamcity[testStarted name='" + testName + "']");
            engine.OutputReceived += HandleEngineTestOutput;

            bool testStarted = commandToStartTest(functionArgument);
            testStartTime = DateTime.Now.Second;

            if (!testStarted)
            {
                engine.OutputReceived -= HandleEngineTestOutput;
                testEndTime = DateTime.Now.Second - testStartTime;
                //inform about failed output in TeamCity and that the test is complete.
                Console.Out.WriteLine("##teamcity[testFailed name='" + testName + "']");
                Console.Out.WriteLine("##teamcity[testFinished name='" + testName + "' duration='" + testEndTime + "']");
                return testEndTime;
            }

            Printer.PrintLine("Running " + testName + " Test with a timeout of " + wait / 1000 + " seconds...");
            while (wait > 0)
            {
                Application.DoEvents();
                System.Threading.Thread.Sleep(100);
                // An engine exit ends the wait; unless resourceDead set testDone for a "Game Quit"
                // entry, the test is then reported as not finishing in time.
                wait = (!engine.HasExited && !testDone) ? (wait - 100) : -1;
            }

            if (testDone)
            {
                //inform about successful test in TeamCity
                testEndTime = DateTime.Now.Second - testStartTime;
                Console.Out.WriteLine("##teamcity[testFinished name='" + testName + "' duration='" + testEndTime + "']");
            }
            else
            {
                //inform about failed test in TeamCity
                testEndTime = DateTime.Now.Second - testStartTime;
                Printer.PrintError(testName + " did not finish in time!");
                Console.Out.WriteLine("##teamcity[testFailed name='" + testName + "']");
                Console.Out.WriteLine("##teamcity[testFinished name='" + testName + "' duration='" + testEndTime + "']");
            }
            engine.OutputReceived -= HandleEngineTestOutput;
            return testEndTime;
        }

        /// <summary>
        /// Runs the controller with "y" up to 50 times, until the engine prints a line containing
        /// the test name or exits; each run waits for the simulator to exit.
        /// </summary>
        private bool findTestStart(string testName)
        {
            // Subscribed before the first controller run so a name printed in response to it is
            // not missed.
            engine.OutputReceived += HandleEngineTestStartOutput;
            listenForStart = testName;
            testStartFound = false;
            int i = 0;
            do
            {
                runControllerSim("y");
                i++;
            } while (!testStartFound && i < 50 && !engine.HasExited);

            engine.OutputReceived -= HandleEngineTestStartOutput;
            return testStartFound;
        }

        /// <summary>
        /// Starts the runner and polls every 100 ms until a line containing outputInitialized
        /// arrives, the process exits, or wait milliseconds pass. The exit handler stays attached
        /// after this returns, so later unexpected exits are still reported.
        /// </summary>
        private void startRunnerAndWait(Runner runner, int wait, string outputInitialized)
        {

            runnerInitialized = false;
            listenFor = outputInitialized;
            runner.OutputReceived += HandleRunnerStartOutput;
            runner.ExitedReceived += resourceDead;
            Printer.PrintLine("Starting: " + runner.Name);
            
            runner.Execute();

            while (wait > 0)
            {
                Application.DoEvents();
                System.Threading.Thread.Sleep(100);
                wait = (!runner.HasExited && !runnerInitialized) ? (wait - 100) : -1;
                // A countdown line appears whenever the remaining wait is a multiple of 5000; the
                // final -1 has remainder -1 and prints nothing.
                if (wait % 5000 == 0)
                {
                    // The runner name is shortened to the part after its last backslash.
                    Printer.PrintLine("Waiting for " + runner.Name.Substring(runner.Name.LastIndexOf(@"\", StringComparison.Ordinal) + 1) + "... " + wait / 1000 + " seconds left");
                }
            }
            runner.OutputReceived -= HandleRunnerStartOutput;

            if (!runnerInitialized)
            {
                Printer.PrintError(runner.Name + " did not start in time. Test will terminate.");
            }
        }

        /// <summary>
        /// Engine exit handler: an exit while the expected output is "Game Quit" counts as that
        /// test finishing; any other exit is recorded as an error together with the exit code.
        /// </summary>
        private void resourceDead(Runner runner)
        {
            if (listenFor == "Game Quit") //This runner might have already terminated the engine when it is done.
            {
                testDone = true;
                return;
            }
            Printer.PrintError(runner.Name.Substring(runner.Name.LastIndexOf(@"\", StringComparison.Ordinal) + 1) + " terminated unexpectedly during execution. Test failed.");
            Printer.PrintError("Exit code: " + runner.ExitCode);
        }

        /// <summary>
        /// Runs the controller simulator with 'input' as its arguments and reports whether it exited with code 0
        /// </summary>
        private bool runControllerSim(string input)
        {
            // A missing simulator counts as a failed start and also records an error.
            if (!File.Exists(controllerPath))
            {
                Printer.PrintError("Could not find maxControllerApi");
                return false;
            }
            var controllerRunner = new Runner(controllerPath, input, "(con):");
            controllerRunner.Execute();
            //con does only need to run for a limited time
            //wait for termination
            do
            {
                // Polls every 300 ms with no upper bound, so a simulator that never exits blocks
                // the whole test.
                System.Threading.Thread.Sleep(300);
            } while (!controllerRunner.HasExited);

            if (controllerRunner.ExitCode == 0)
                return true;
            return false;
        }


        /// <summary>
        /// These three handlers only set flags for the polling loops to read, and each is
        /// subscribed only while its loop runs.
        /// </summary>
        private void HandleRunnerStartOutput(string line)
        {
            if (line.Contains(listenFor))
                runnerInitialized = true;
        }

        private void HandleEngineTestOutput(string line)
        {
            if (line.Contains(listenFor))
            {
                testDone = true;
            }
        }

        private void HandleEngineTestStartOutput(string line)
        {
            if (line.Contains(listenForStart))
            {
                testStartFound = true;
            }
        }
    }
}
