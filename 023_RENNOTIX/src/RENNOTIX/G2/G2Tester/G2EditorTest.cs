/*
 * Drives an end-to-end editor test on PC. It starts a trace sink, the resource server, the editor
 * and the engine as separate processes, and waits for each one to report readiness through trace
 * messages. It then loads a scene and runs a comma-separated list of editor actions. Actions are
 * triggered by posting function-key presses to the editor's main window or by typing into its Open
 * Scene dialog, and each is judged by polling the shared TraceSinkReader for an expected message
 * on a given channel. Results go out as TeamCity service messages, while failure is tracked
 * through Printer.HasErrors, which each step checks before doing more work.
 */
using System;
using System.Runtime.InteropServices;
using System.Threading;
using System.Collections.Generic;
using System.IO;
using System.Text;
using System.Diagnostics;
using RENNOTIX.Tools.G2Utility;
using RENNOTIX.ToolsBase.Model.ConsoleAutomation;
using System.Windows.Forms;
using RENNOTIX.Tools.TraceViewer;

namespace RENNOTIX.G2.G2Tester
{
    internal sealed class G2EditorTest : G2EngineTestBase
    {
        /// <summary>
        /// Win32 keyboard message codes and virtual-key codes posted to the editor; the F-key codes
        /// are the shortcuts that the press* methods send.
        /// </summary>
        private const uint WM_KEYDOWN = 0x0100;
        private const uint WM_KEYUP = 0x0101;
        private const int WM_F12 = 0x7B;
        private const int WM_F22 = 0x85;
        private const int WM_F23 = 0x86;
        private const int WM_F24 = 0x87;
        private const int WM_ENTER = 0x0D;

        /// <summary>
        /// PostMessageA queues the message and returns without waiting, so every key press here is
        /// asynchronous and its effect is only observed later through traces or window enumeration.
        /// </summary>
        [DllImport("User32.Dll", EntryPoint = "PostMessageA")]
        private static extern bool PostMessage(IntPtr hWnd, uint msg, int wParam, int lParam);

        public const uint WM_SETTEXT = 0x000C;

        [DllImport("user32.dll", CharSet = CharSet.Auto)]
        public static extern IntPtr GetDlgItem(IntPtr hDlg, int nIdDlgItem);
        /// <summary>
        /// SendMessage is synchronous, which is why it is used for WM_SETTEXT: the text is in place
        /// before Enter is posted to the dialog.
        /// </summary>
        [DllImport("USER32")]
        public static extern IntPtr SendMessage(HandleRef hWnd, UInt32 msg, IntPtr wParam, string lParam);

        /// <summary>
        /// Processes started by Run, kept so the exit handler can be detached after the tests and
        /// key presses can target the editor's main window.
        /// </summary>
        private Runner editor;
        private Runner rs;
        private Runner engine;
        /// <summary>
        /// Polled flags set from trace checks by startRunnerAndWaitTrace and runTest, and reset to
        /// false at the start of each wait.
        /// </summary>
        private bool runnerInitialized;
        private bool testDone;
        /// <summary>
        /// Passed into every child process's NonInteractiveMode option, formatted differently for
        /// each process.
        /// </summary>
        private bool supressCrashDialogue;
        /// <summary>
        /// Created in Run only after the trace sink process has been started; all readiness and
        /// test checks read from it, and it is disposed at the end of Run.
        /// </summary>
        private TraceSinkReader traceReader;

        public G2EditorTest(string commandLineArguments, string appPath, ResourceID sceneId, string runtimefolder,uint? buildId, bool doMemTracking, bool doCheckpointCycle, int timeOut, bool supressCrashDialogue)
            : base(commandLineArguments, appPath, sceneId, TargetPlatformID.PC, buildId, doMemTracking, runtimefolder, doCheckpointCycle, timeOut)
        {
            this.supressCrashDialogue = supressCrashDialogue;
        }

        /// <summary>
        /// The early guards return false with errorMessage set; after Run, success is decided only
        /// by Printer.HasErrors, so an error printed by any step fails the test.
        /// </summary>
        protected override bool TryRunInternal(out string errorMessage, out string errorDetails)
        {
            errorMessage = null;
            errorDetails = null;

            string runOutput = "";

            try
            {
                // Refuses to start if errors were already recorded before this test began.
                if (Printer.HasErrors)
                {
                    errorMessage = "Unable to start, errors had already occurred.";
                    return false;
                }

                Printer.PrintLine("Testing Editor");

                // The base cleanup runs before anything is started; any error it prints stops the
                // test here.
                KillG2Processes();
                if (Printer.HasErrors)
                {
                    errorMessage = "KillG2Processes failed.";
                    return false;
                }

                string currentfolder = Directory.GetCurrentDirectory();
                if (string.IsNullOrEmpty(this.ApplicationPath))
                {
                    errorMessage = "Applicationpath was null or empty";
                    return false;
                }
               

                // GetDirectoryName returns null for a root path such as C:\, which is reported
                // below with the same message.
                string applicationFolder = Path.GetDirectoryName(this.ApplicationPath);

                if (applicationFolder == null)
                {
                    errorMessage = "Applicationpath was null or empty";
                    return false;
                }

                // The settings copy and the child processes run with the application folder as
                // current directory, and the original folder is restored after Run returns.
                Directory.SetCurrentDirectory(applicationFolder);
                copyUserConfig();

                // copyUserConfig reports failure only through Printer, so its errors are checked
                // here.
                if (Printer.HasErrors)
                {
                    return false;
                }

                // Start processes and tests
                Run(out runOutput);

                // Waits 5 seconds, then restores the original directory and ends any processes
                // that remain.
                Printer.PrintLine("Waiting 5 seconds for editor to shutdown");
                Thread.Sleep(5000);
                Directory.SetCurrentDirectory(currentfolder);

                KillG2Processes();
            }
            catch (TargetException ex)
            {
                // Only TargetException is caught and turned into a printed error; any other
                // exception leaves this method.
                Printer.PrintError("Exception Thrown. Aborting execution.\n" + ex.Message);
            }

            // runOutput carries Run's startup message into errorDetails; it is null if startup
            // succeeded.
            if (Printer.HasErrors)
            {
                errorMessage = "TEST COMPLETE: FAILED";
                errorDetails = runOutput;
                Printer.PrintLine(errorMessage);
                return false;
            }

            Printer.PrintLine("TEST COMPLETE: SUCCESS");
            return true;
        }



        /// <summary>
        /// Starts the four processes in order, each only after the previous one reported readiness.
        /// It then runs the pre-test scene load and the requested actions inside a TeamCity test
        /// suite; the out parameter is set only when startup fails.
        /// </summary>
        private void Run(out string errorMessage)
        {
            errorMessage = null;

            // The suite name drops the last 7 characters of the scene's display name, so a
            // 20-character name keeps its first 13.
            string scene = SceneId.DisplayName.Substring(0,SceneId.DisplayName.Length - 7);


            // TraceSink and the resource server get the bool as string.Format renders it (True or
            // False), while the editor gets 1 or 0 and the engine true or false.
            Runner traceSink = new Runner(ApplicationPath + "\\TraceSink.exe", string.Format("-ao NonInteractiveMode {0}",supressCrashDialogue), "(TS)");

            traceSink.Execute();
            // The 4 second sleep lets TraceSink start before the reader is created, and every
            // later readiness check reads through that reader.
            Thread.Sleep(4000);
            traceReader = new TraceSinkReader();

            rs = new Runner(ApplicationPath + "\\resourceserver.exe", string.Format("-ao NonInteractiveMode {0}",supressCrashDialogue), "(RS):");

            // Each startup wait lasts at most 9,000,000 ms (2.5 hours) and ends early once the
            // expected text appears on the named channel or the process exits.
            startRunnerAndWaitTrace(rs, 9000000, "Resource server started.", "ResourceServer");

            if (Printer.HasErrors)
            {
                errorMessage = "Failed during startup";
                return;
            }

            // The editor is passed donotlaunchengineexecutable 1, and engine.exe is started by
            // this method next, with console port 16001.
            editor = new Runner(ApplicationPath + "\\editor64.exe", string.Format("-ao NonInteractiveMode {0} -ao donotlaunchengineexecutable 1",supressCrashDialogue ? 1 : 0), "(editor):");

            startRunnerAndWaitTrace(editor, 9000000, "Initialization done", "Editor");

            if (Printer.HasErrors)
            {
                errorMessage = "Failed during startup";
                return;
            }

            engine = new Runner(ApplicationPath + "\\engine.exe", string.Format("-ao CON_PORT 16001 -ao NonInteractiveMode {0} ConsoleCmd debug_disableTracePrint 0 ",supressCrashDialogue ? "true" : "false"), "(engine):");

            startRunnerAndWaitTrace(engine, 9000000, "Scene initialization complete", "g2testers");

            if (Printer.HasErrors)
            {
                errorMessage = "Failed during startup";
                return;
            }
            // Turns the scene root into a file path: 'assembly:/a/b' becomes '\Assembly\a\b',
            // appended to ProjectPath.Path.
            string scenePath = ProjectPath.Path + SceneId.Root.ToString().Replace("assembly:", "\\Assembly").Replace("/", "\\");

            // The scene is loaded once as a pre-test, with the full TimeOut as the editor wait
            // afterwards; if it fails, every later runTest skips itself.
            runTest(7200000, "loadScene pre-test", "Scene initialization complete", openLoadAndEnterString,scenePath,TimeOut,"g2testers");

            Console.Out.WriteLine("##teamcity[testSuiteStarted name='" + scene + "']");
            runTests(CommandLineArguments,scene,scenePath);
            Console.Out.WriteLine("##teamcity[testSuiteFinished name='" + scene + "']");

            // Detaching resourceDead here keeps the kills in TryRunInternal from being reported as
            // unexpected terminations.
            rs.ExitedReceived -= resourceDead;
            editor.ExitedReceived -= resourceDead;
            engine.ExitedReceived -= resourceDead;
            traceReader.dispose();

            if (!Printer.HasErrors)
            {
                Printer.PrintLine("Scene was successfully run for the duration of the defined timespan. Terminating Editor");
            }
            Application.DoEvents();
        }

        /// <summary>
        /// Runs the actions in order, each as its own TeamCity test named from the scene and a
        /// per-action ordinal, so 'play,stop,play' yields 'Play 1st', 'Stop 1st' and 'Play 2nd'.
        /// </summary>
        private void runTests(string testString, string sceneName, string scene)
        {
            string[] actions = testString.Split(',');
            int play = 1;
            int stop = 1;
            int reload = 1;
            int newScene = 1;
            int restart = 1;

            for (int i = 0; i < actions.Length; i++)
            {
                // Each test waits up to 2,400,000 ms (40 minutes) for its trace message.
                // Afterwards the editor keeps running for TimeOut ms, except after the last
                // action, which gets 10 seconds.
                int waitTime = TimeOut;
                if (i == actions.Length - 1)
                {
                    waitTime = 10000;
                }
                // Matching is exact and case-sensitive. An entry with a space after the comma,
                // such as ' stop', falls to the default, records an error and makes every later
                // action skip.
                switch (actions[i])
                {
                    case ("play"):
                        string playTest = sceneName + ": Play " + testNumber(play);
                        // Play and stop both send F12 but wait for different GameLoopManager
                        // events, GameplayStart and PostStop.
                        runTest(2400000, playTest, "Game event fired GameplayStart", pressPlay, "", waitTime,"GameLoopManager");
                        play++;
                        break;
                    case ("stop"):
                        string stopTest = sceneName + ": Stop " + testNumber(stop);
                        runTest(2400000, stopTest, "Game event fired PostStop", pressStop, "", waitTime,"GameLoopManager");
                        stop++;
                        break;
                    case ("reload"):
                        string reloadTest = sceneName + ": Reload " + testNumber(reload);
                        // Reload goes through the Open Scene dialog with the full scene path, the
                        // same way as the pre-test.
                        runTest(2400000, reloadTest, "Scene initialization complete", openLoadAndEnterString, scene, waitTime, "g2testers");
                        reload++;
                        break;
                    case ("new"):
                        string newSceneTest = sceneName + ": New " + testNumber(newScene);
                        runTest(2400000, newSceneTest, "Scene initialization complete", pressNewScene, "", waitTime, "g2testers");
                        newScene++;
                        break;
                    case ("restart"):
                        string restartTest = sceneName + ": Restart " + testNumber(restart);
                        runTest(2400000, restartTest, "Scene initialization complete", pressRestartLevel, "", waitTime, "g2testers");
                        restart++;
                        break;
                    default:
                        Printer.PrintError("'" + actions[i] + "' is not recognized as a g2tester editor test. The following can be used: 'play', 'stop', 'reload'");
                        break;
                }
            }
        }

        /// <summary>
        /// Ordinal suffix for test names: 1, 2 and 3 get st, nd and rd, and any other value gets
        /// th, so 4 gives '4th'.
        /// </summary>
        private string testNumber(int number)
        {
            if (number == 1)
            {
                return "1st";
            }
            if (number == 2)
            {
                return "2nd";
            }
            if (number == 3)
            {
                return "3rd";
            }
            return number + "th";
        }

        /// <summary>
        /// Attached to ExitedReceived of each started process. It prints the process name after the
        /// last backslash and the exit code as errors, which fails the test.
        /// </summary>
        private void resourceDead(Runner runner)
        {
            Printer.PrintError(runner.Name.Substring(runner.Name.LastIndexOf("\\", StringComparison.Ordinal) + 1) + " terminated unexpectedly during execution. Test failed.");
            Printer.PrintError("Exit code: " + runner.ExitCode);

        }

        /// <summary>
        /// Resets runnerInitialized, attaches the exit handler, starts the process and clears the
        /// trace sink. It then polls every 100 ms until outputInitialized appears on channel, the
        /// process exits, or wait runs out.
        /// </summary>
        private void startRunnerAndWaitTrace(Runner runner, int wait, string outputInitialized, string channel)
        {
            runnerInitialized = false;
            runner.ExitedReceived += resourceDead;
            Printer.PrintLine("Starting: " + runner.Name);
            
            runner.Execute();
            // Clearing right after Execute means only messages read from here on can satisfy the
            // check, not leftovers from an earlier process.
            traceReader.clearTraceSink();

            while (wait > 0)
            {
                Application.DoEvents();
                Thread.Sleep(100);

                runnerInitialized = traceReader.messageReceivedContains(channel, outputInitialized);

                // Setting wait to -1 ends the loop at once; otherwise each pass takes 100 off, so
                // 9,000,000 allows about 90,000 passes.
                wait = (!runner.HasExited && !runnerInitialized) ? wait - 100 : -1;
            }

            // A process that exited also leaves runnerInitialized false and gets this error,
            // besides any error printed by resourceDead.
            if (!runnerInitialized)
            {
                Printer.PrintError(runner.Name + " did not start in time. Test will terminate.");
            }
        }

        /// <summary>
        /// Keeps the editor running for wait ms after a test, pumping messages every 100 ms and
        /// stopping early once any error is printed. Progress prints when wait is a multiple of
        /// 5000, so a wait of 10000 prints at 5 and 0 seconds left; an error sets wait to -1 and
        /// ends the loop without printing.
        /// </summary>
        private void runTestEditorWait(int wait)
        {
            if (Printer.HasErrors)
            {
                Printer.PrintError("One or more module failed. Will not perform test");
                return;
            }
            Console.Out.WriteLine("##teamcity[blockOpened name='EditorRun']");
            Printer.PrintLine("Running Editor Test with a timeout of " + (wait / 1000) + " seconds...");
            while (wait > 0)
            {
                Application.DoEvents();
                Thread.Sleep(100);

                wait = !Printer.HasErrors ? wait - 100 : -1;

                if (wait % 5000 == 0)
                {
                    Printer.PrintLine("Running test for editor... " + (wait / 1000) + " seconds left");
                }

            }
            Console.Out.WriteLine("##teamcity[blockClosed name='EditorRun']");
        }

        /// <summary>
        /// Runs one action as a TeamCity test: calls commandToStartTest with functionArgument, then
        /// polls every second for up to wait ms for listenForOutput on channel. It returns the
        /// milliseconds elapsed until success, timeout or the first error, reports them as the test
        /// duration and, on success, as a build statistic. It returns 0 without reporting anything
        /// if errors already exist.
        /// </summary>
        private double runTest(int wait, string testName, string listenForOutput, Func<string, bool> commandToStartTest,string functionArgument,int waitForEditor, string channel)
        {
            if (Printer.HasErrors)
            {
                Printer.PrintError("One or more tests failed. Will not perform test: " + testName);
                return 0;
            }

            testDone = false;

            Console.Out.WriteLine("##teamcity[testStarted name='" + testName + "']");

            double result;

            // The timer starts only after the command returns, so the time spent opening the Open
            // Scene dialog is not counted.
            bool testStarted = commandToStartTest(functionArgument);
            Stopwatch timer = new Stopwatch();
            timer.Start();

            // A command that could not start is failed at once with a near-zero duration, and
            // runTestEditorWait is skipped.
            if (!testStarted)
            {
                timer.Stop();

                result = timer.ElapsedMilliseconds;
                Console.Out.WriteLine("##teamcity[testFailed name='" + testName + "']");

                Console.Out.WriteLine("##teamcity[testFinished name='" + testName + "' duration='" + result + "']");
                return result;
            }
            // Only trace messages read after this clear count toward completion.
            traceReader.clearTraceSink();

            Printer.PrintLine("Running " + testName + " Test with a timeout of " + wait / 1000 + " seconds...");
            while (wait > 0)
            {
                Thread.Sleep(1000);
                Application.DoEvents();

                testDone = traceReader.messageReceivedContains(channel, listenForOutput);

                // Any printed error, from this test or from a process exit, ends the wait at once,
                // and the test is then failed as not finished in time.
                wait = !Printer.HasErrors && !testDone ? wait - 1000 : -1;
            }

            if (testDone)
            {
                timer.Stop();
                result = timer.ElapsedMilliseconds;

                Console.Out.WriteLine("##teamcity[buildStatisticValue key='" + testName + "' value='" + result + "']");
                Console.Out.WriteLine("##teamcity[testFinished name='" + testName + "' duration='" + result + "']");
            }
            else
            {
                timer.Stop();
                result = timer.ElapsedMilliseconds;
                Printer.PrintError(testName + " did not finish in time!");
                Console.Out.WriteLine("##teamcity[testFailed name='" + testName + "']");
                Console.Out.WriteLine("##teamcity[testFinished name='" + testName + "' duration='" + result + "']");
            }
            // Also runs after a failed test, but then returns at once because the failure already
            // printed an error.
            runTestEditorWait(waitForEditor);

            return result;
        }

        /// <summary>
        /// Opens the Open Scene dialog by posting F24 every 500 ms until a window titled exactly
        /// 'Open Scene' exists, then types the scene path into it and presses Enter. It returns
        /// false only if the dialog never appears; the load itself is confirmed later by runTest
        /// through the trace.
        /// </summary>
        private bool openLoadAndEnterString(string scene)
        {
            int counter = 0;
            do
            {
                PostMessage(editor.getProcess().MainWindowHandle, WM_KEYDOWN, WM_F24, 0);
                PostMessage(editor.getProcess().MainWindowHandle, WM_KEYUP, WM_F24, 0);

                Thread.Sleep(500);
                counter++;

                // counter reaches 21 on the 21st attempt, so the dialog gets about 10.5 seconds of
                // sleeps before the method gives up.
                if (counter > 20)
                {
                    Printer.PrintError("Could not open 'Open Scene' dialog");
                    return false;
                }
            } while (!GetOpenWindowsFromHandle(editor.getProcess().Handle).Values.Contains("Open Scene"));

            // After a short pause the windows are enumerated again, and this time a title only
            // needs to contain 'Open Scene'.
            Thread.Sleep(100);

            // Send scene name to file dialog
            foreach (KeyValuePair<IntPtr, string> window in GetOpenWindowsFromHandle(editor.getProcess().Handle))
            {
                if (window.Value.Contains("Open Scene"))
                {
                    // The control with id 1148 is looked up inside the dialog and its text
                    // replaced through WM_SETTEXT before Enter is posted to the dialog window.
                    IntPtr button = GetDlgItem(window.Key, 1148);
                    HandleRef HWND_button = new HandleRef(null, button);

                    SendMessage(HWND_button, WM_SETTEXT, IntPtr.Zero, scene);

                    PostMessage(window.Key, WM_KEYDOWN, WM_ENTER, 0);
                    PostMessage(window.Key, WM_KEYUP, WM_ENTER, 0);
                    break;
                }
            }

            // Returns true even if no matching window was found in the second enumeration and
            // nothing was typed.
            return true;
        }

        /// <summary>
        /// Posts F23; the argument is ignored and the result is always true, so success rests only
        /// on the trace message runTest waits for.
        /// </summary>
        private bool pressNewScene(string input)
        {
            PostMessage(editor.getProcess().MainWindowHandle, WM_KEYDOWN, WM_F23, 0);
            PostMessage(editor.getProcess().MainWindowHandle, WM_KEYUP, WM_F23, 0);
            return true;
        }

        /// <summary>
        /// Posts F22; like the other key helpers it ignores its argument and always returns true.
        /// </summary>
        private bool pressRestartLevel(string input)
        {
            PostMessage(editor.getProcess().MainWindowHandle, WM_KEYDOWN, WM_F22, 0);
            PostMessage(editor.getProcess().MainWindowHandle, WM_KEYUP, WM_F22, 0);
            return true;
        }

        /// <summary>
        /// Posts F12 to start play; the GameplayStart event waited for in runTests confirms it.
        /// </summary>
        private bool pressPlay(string input)
        {
            PostMessage(editor.getProcess().MainWindowHandle, WM_KEYDOWN, WM_F12, 0);
            PostMessage(editor.getProcess().MainWindowHandle, WM_KEYUP, WM_F12, 0);
            return true;
        }

        /// <summary>
        /// Sends the same F12 key as pressPlay; only the awaited PostStop event tells the two
        /// apart.
        /// </summary>
        private bool pressStop(string input)
        {
            PostMessage(editor.getProcess().MainWindowHandle, WM_KEYDOWN, WM_F12, 0);
            PostMessage(editor.getProcess().MainWindowHandle, WM_KEYUP, WM_F12, 0);
            return true;
        }

        // Copy our custom user settings to please the gods
        private void copyUserConfig()
        {
            // Copies g2tester-editor-user-settings.config from the tester's startup folder over
            // user-settings.config in the Editor folder under roaming application data, creating
            // that folder if needed.
            if (!Directory.Exists(System.IO.Path.Combine(System.Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "Editor")))
            {
                try
                {
                    Directory.CreateDirectory(System.IO.Path.Combine(System.Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "Editor"));
                }
                catch (Exception)
                {
                    Printer.PrintError("Could not create editor settings directory");
                    return;
                }
                
            }
            try
            {
                string filename = System.IO.Path.Combine(System.Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "Editor/user-settings.config");
                // GetAttributes throws if the file doesn't exist yet, which only prints a line,
                // and the copy below then creates the file. A read-only target is made writable
                // first so the overwriting copy can replace it.
                FileAttributes attributes = File.GetAttributes(filename);

                if ((attributes & FileAttributes.ReadOnly) == FileAttributes.ReadOnly)
                {
                    File.SetAttributes(filename, attributes & ~FileAttributes.ReadOnly);
                }
            }
            catch (Exception)
            {
                Printer.PrintLine("Failed to change attributes on settings file");
            }
            try
            {
                // A failed copy is a printed error, which TryRunInternal checks right after this
                // returns.
                File.Copy(System.IO.Path.Combine(Application.StartupPath, "g2tester-editor-user-settings.config"), System.IO.Path.Combine(System.Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "Editor/user-settings.config"), true);
            }
            catch (Exception)
            {
                Printer.PrintError("Could not copy!");
            }
        }

        /// <summary>
        /// Callback for EnumWindows; returning true continues the enumeration.
        /// </summary>
        delegate bool EnumWindowsProc(IntPtr hWnd, int lParam);

        [DllImport("USER32.DLL")]
        static extern bool EnumWindows(EnumWindowsProc enumFunc, int lParam);

        [DllImport("USER32.DLL")]
        static extern int GetWindowText(IntPtr hWnd, StringBuilder lpString, int nMaxCount);

        [DllImport("USER32.DLL")]
        static extern int GetWindowTextLength(IntPtr hWnd);

        [DllImport("USER32.DLL")]
        static extern bool IsWindowVisible(IntPtr hWnd);

        /// <summary>
        /// Collects the handle and title of every visible top-level window with a non-empty title,
        /// skipping the window equal to handle. Keys are window handles, so each window appears
        /// once.
        /// </summary>
        public static IDictionary<IntPtr, string> GetOpenWindowsFromHandle(IntPtr handle)
        {
            var windows = new Dictionary<IntPtr, string>();
            EnumWindows(delegate(IntPtr hWnd, int lParam)
            {
                if (hWnd == handle)
                    return true;

                if (!IsWindowVisible(hWnd)) return true;

                var length = GetWindowTextLength(hWnd);
                if (length == 0) return true;

                // GetWindowText counts the terminating null in nMaxCount, so length + 1 is passed
                // to receive the whole title.
                var builder = new StringBuilder(length);
                GetWindowText(hWnd, builder, length + 1);

                windows[hWnd] = builder.ToString();
                return true;
            }, 0);

            return windows;
        }
    }
}
